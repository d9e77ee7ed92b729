using System;
using System.Collections.Generic;
using System.ComponentModel;
using _3S.CoDeSys.Core.Online;
using _3S.CoDeSys.DeviceObject;
using Seldelio.AP.Common.SoftParameters;

namespace Seldelio.AP.Common
{
    /// <summary>
    /// One parameter of the device's parameter set, as the tool shows and edits it.
    /// </summary>
    public interface IDataElementNode : INotifyPropertyChanged, IHasIsVisibleProperty, IHasVisibleOnScreen, IHasWriteLevel1
    {
        long ParameterId { get; }

        IParameter Parameter { get; }

        IDataElement2 DataElement { get; }

        IParameterSection3 ParentSection { get; }

        string VisibleName { get; }

        string Description { get; }

        string PathName { get; }

        string BaseType { get; }

        string Type { get; }

        string TypeTerse { get; }

        string Unit { get; }

        string Min { get; }

        string Max { get; }

        int? Precision { get; set; }

        int StringLength { get; }

        ushort MaxBytes { get; }

        bool IsEnum { get; }

        IEnumerationValue[] EnumerationValues { get; }

        string GetEnumIndex(object enumValue);

        bool IsBitfield { get; }

        uint BitOffset { get; }

        bool HasChildren { get; }

        List<IDataElementNode> Children { get; }

        uint ChildIndex { get; }

        bool IsDependantChild { get; set; }

        bool IsReadOnly { get; }

        bool Download { get; set; }

        object Value { get; set; }

        object OriginalValue { get; }

        object DefaultValue { get; }

        void SetValueToDefault();

        void SetValueToDefault(bool resetOriginalValue);

        bool HasError { get; set; }

        string Error { get; set; }

        bool IsOnline { get; set; }

        bool IsMonitored { get; set; }

        object OnlineValue { get; }

        object PreparedOnlineValue { get; set; }

        void SetPrepareOnlineValue();

        void SetValue(byte[] bytes);

        void StopMonitoring();

        uint ParameterSignatureInTool { get; }

        bool IsSignatureMatching { get; }

        void SetParameterSignatureInDrive(byte[] buffer);

        object ValueToWrite { get; set; }

        object ValueInDriveAtLogin { get; }

        void SetValueInDriveAtLogin(object value);

        void SetValueInDriveAtLogin(byte[] bytes);

        bool ParameterSynchronized { get; }

        ParameterSyncMode ParameterSyncMode { get; set; }

        bool IsIpAddress { get; }
    }

    public interface IDataElementNode1 : IDataElementNode
    {
    }

    public interface IDataElementNode2 : IDataElementNode1
    {
    }

    public interface IDataElementNode3 : IDataElementNode2
    {
    }

    public interface IDataElementNode4 : IDataElementNode3
    {
    }

    public interface IDataElementNode5 : IDataElementNode4
    {
    }

    public interface IDataElementNode6 : IDataElementNode5
    {
    }

    /// <summary>One bit of a bit-field parameter.</summary>
    public interface IBitFieldElement
    {
    }

    /// <summary>An object whose visibility the visibility manager decides, by its identifier.</summary>
    public interface IHasIsVisibleProperty
    {
        long Identifier { get; }

        bool IsVisible { get; set; }
    }

    public interface IHasVisibleOnScreen
    {
        bool VisibleOnScreen { get; set; }

        bool IgnoreVisibleOnScreen { get; set; }
    }

    public interface IDownloadToDrive
    {
        bool? DownloadToDrive { get; set; }

        void SetDownloadToDrive(bool? value, bool updateChildren, bool updateParent);
    }

    public interface IHasValidityRuleId
    {
        int? ValidityRuleId { get; }

        bool ValidityRuleValid { get; set; }
    }

    public interface IHasViewLevel
    {
        ViewLevel ViewLevel { get; }
    }

    public interface IHasWriteLevel
    {
        WriteLevel WriteLevel { get; }
    }

    public interface IHasWriteLevel1 : IHasWriteLevel
    {
    }

    public interface IHasIsPassword
    {
        bool IsPassword { get; }
    }

    public interface IHasIsIpAddress
    {
        bool IsIpAddress { get; }
    }

    public interface IHasValueChanged
    {
        bool ValueChanged { get; }

        void SetOriginalValueToValue();
    }

    public interface IHasIsPref
    {
        bool IsPref { get; set; }
    }

    public interface IHasIsReserved
    {
        bool IsReserved { get; }
    }

    public interface IHasSaveLevel
    {
    }

    public interface IHasCloneCategory
    {
        CloneCategory CloneCategory { get; set; }
    }

    public interface IHasIsAutotune
    {
    }

    /// <summary>Holds back the change notification of one property while it is set.</summary>
    public interface ISuspendNotifyPropertyChanged
    {
    }
}
