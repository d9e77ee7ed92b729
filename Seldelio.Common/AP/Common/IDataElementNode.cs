/*
 * Declares the tool's model of one parameter: IDataElementNode wraps a device-description
 * IParameter and its data element. It carries the parameter's display text, type and range, its
 * value with original, default, online and at-login copies, its monitoring state, and its
 * signatures in the tool and in the drive. It raises INotifyPropertyChanged so that bound views
 * update. The small IHas interfaces let other code ask for one trait, such as visibility or write
 * level, without needing the whole node.
 */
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
        object this[int index] { get; }

        object this[int index, bool getValueInDriveAtLogin] { get; }

        long ParameterId { get; }

        IParameter Parameter { get; }

        IDataElement2 DataElement { get; }

        IParameterSection3 ParentSection { get; }

        string VisibleName { get; }

        string TagAndName { get; }

        string Description { get; }

        string HelpKeyWord { get; }

        string Path { get; }

        string PathName { get; }

        string SubPathName { get; }

        string BaseType { get; }

        string Type { get; }

        string TypeTerse { get; }

        string Unit { get; }

        string Min { get; }

        string Max { get; }

        string RangeHint { get; }

        /// <summary>
        /// Nullable and settable, so a node can carry no precision at all.
        /// </summary>
        int? Precision { get; set; }

        int StringLength { get; }

        /// <summary>
        /// A ushort, so a value's size is held within 0 to 65535 bytes.
        /// </summary>
        ushort MaxBytes { get; }

        long IndexInDevDesc { get; }

        bool IsEnum { get; }

        IEnumerationValue[] EnumerationValues { get; }

        /// <summary>
        /// Takes the value as object, so it accepts whatever type Value holds for an enum
        /// parameter.
        /// </summary>
        string GetEnumIndex(object enumValue);

        bool IsBitfield { get; }

        uint BitOffset { get; }

        List<IBitFieldElement> BitFieldOnlineElements { get; }

        bool HasChildren { get; }

        List<IDataElementNode> Children { get; }

        bool ChildrenVisible { get; set; }

        uint ChildIndex { get; }

        bool IsDependantChild { get; set; }

        bool IsReadOnly { get; }

        bool Download { get; set; }

        /// <summary>
        /// Typed object, so callers cast it to the parameter's type; OriginalValue, DefaultValue,
        /// OnlineValue and ValueInDriveAtLogin are further values of the same parameter kept beside
        /// it.
        /// </summary>
        object Value { get; set; }

        string DisplayValue { get; }

        string TimeValue { get; set; }

        object OriginalValue { get; }

        object DefaultValue { get; }

        void SetValueToDefault();

        void SetValueToDefault(bool resetOriginalValue);

        void SetBitFieldDefault(object value);

        void SetArrayTypeDefault(object value);

        bool HasError { get; set; }

        string Error { get; set; }

        string Timestamp { get; }

        bool IsOnline { get; set; }

        bool IsMonitored { get; set; }

        IOnlineVarRef OnlineVarRef { get; set; }

        object OnlineValue { get; }

        object PreparedOnlineValue { get; set; }

        string PreparedOnlineParameter { get; set; }

        void SetPrepareOnlineValue();

        /// <summary>
        /// Accepts raw bytes alongside the object setter of Value, so a caller holding only bytes
        /// need not convert them first.
        /// </summary>
        void SetValue(byte[] bytes);

        void OnlineWriteUpdate();

        void StartMonitoring();

        void StopMonitoring();

        void SuspendMonitoring();

        /// <summary>
        /// Both signatures are uint, the same type as ICloneParameterInfo.ParameterSignature; the
        /// drive's signature is set from a byte buffer through SetParameterSignatureInDrive.
        /// </summary>
        uint ParameterSignatureInDrive { get; }

        uint ParameterSignatureInTool { get; }

        bool IsSignatureMatching { get; }

        void SetParameterSignatureInDrive(byte[] buffer);

        object ValueToWrite { get; set; }

        object ValueInDriveAtLogin { get; }

        void SetValueInDriveAtLogin(object value);

        /// <summary>
        /// Three setters exist: one from an object, one from raw bytes, and one that sets the value
        /// to null.
        /// </summary>
        void SetValueInDriveAtLogin(byte[] bytes);

        void SetValueInDriveAtLoginToNull();

        bool ParameterSynchronized { get; }

        void SetParameterSynchronized(bool isSynchronized);

        ParameterSyncMode ParameterSyncMode { get; set; }

        /// <summary>
        /// Also declared by IHasIsIpAddress, which IDataElementNode does not extend; a single
        /// public property in an implementation satisfies both.
        /// </summary>
        bool IsIpAddress { get; }

        /// <summary>
        /// Takes a long id, the same type as ParameterId.
        /// </summary>
        IDataElementNode GetDataElement(long id);

        IParameterSetProvider GetParameterSetProvider();

        /// <summary>
        /// Public, so code outside the node can raise PropertyChanged for a named property.
        /// </summary>
        void OnPropertyChanged(string propertyName);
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
        /// <summary>
        /// A long, the same type as ParameterId, and settable, so a bit can be pointed at the node
        /// it belongs to; Index gives the bit's place within that node.
        /// </summary>
        long ParentId { get; set; }

        uint Index { get; }

        string Name { get; }

        bool Value { get; }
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

        bool InsideVirtualizingStackPanel { get; set; }
    }

    public interface IDownloadToDrive
    {
        event EventHandler DownloadToDriveChanged;

        /// <summary>
        /// A bool? holds a third, null state beside true and false; SetDownloadToDrive takes the
        /// same bool? together with flags that say whether to update children and parent.
        /// </summary>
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
        /// <summary>
        /// An int mask, so several write-disabling conditions can be set at once as separate bits.
        /// </summary>
        int WriteDisabledMask { get; }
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
        SaveLevel SaveLevel { get; }
    }

    public interface IHasCloneCategory
    {
        CloneCategory CloneCategory { get; set; }
    }

    public interface IHasIsAutotune
    {
        bool IsAutotune { get; set; }
    }

    /// <summary>Holds back the change notification of one property while it is set.</summary>
    public interface ISuspendNotifyPropertyChanged
    {
        /// <summary>
        /// Both methods take the property name, so a suspend and its resume must name the same
        /// property.
        /// </summary>
        void SuspendNotifyPropertyChanged(string propertyName);

        void ResumeNotifyPropertyChanged(string propertyName);
    }
}
