/*
 * Declares the contracts through which a device editor reaches one device's parameters. A
 * parameter set provider hands out the device object, its parameter set and the parameter nodes. A
 * set of factory interfaces each exposes one manager: changes, defaults, groups, menus, view
 * levels, validity rules, wizard pages, or one of the two toolboxes. Each numbered interface
 * extends the one before it, so code holding the base type has to test or cast for the numbered
 * one before it can use the added members. Visibility is decided by one manager that holds several
 * modifiers, and each modifier raises VisibleChanged with an optional identifier.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using _3S.CoDeSys.DeviceEditor;
using _3S.CoDeSys.DeviceObject;

namespace Seldelio.AP.Common
{
    /// <summary>
    /// The parameter set of one device, as parameter nodes, and the managers that work on it.
    /// </summary>
    public interface IParameterSetProvider
    {
        IDeviceEditorFrame DeviceEditorFrame { get; set; }

        IDeviceObject GetDevice(bool toModify);

        IParameterSet GetParameterSet(bool bToModify);

        /// <summary>
        /// This returns an ObservableCollection, so WPF bindings to it follow items being added and
        /// removed. GetDataElement looks up a single node by its long id.
        /// </summary>
        ObservableCollection<IDataElementNode> GetDataElements();

        IDataElementNode GetDataElement(long id);

        /// <summary>
        /// This property is write-only. Callers can push the online state in, but nothing can read
        /// it back through this interface.
        /// </summary>
        bool IsDeviceOnline { set; }

        bool Save();
    }

    /// <summary>
    /// IParameterSetProvider1, 2 and 3 add no members. They only extend the chain, and
    /// UseCompactParameterSet is reachable only through IParameterSetProvider4.
    /// </summary>
    public interface IParameterSetProvider1 : IParameterSetProvider
    {
    }

    public interface IParameterSetProvider2 : IParameterSetProvider1
    {
    }

    public interface IParameterSetProvider3 : IParameterSetProvider2
    {
    }

    public interface IParameterSetProvider4 : IParameterSetProvider3
    {
        bool UseCompactParameterSet();
    }

    /// <summary>
    /// Each factory below exposes one manager through a get-only property. A single object may
    /// implement several of these factories.
    /// </summary>
    public interface IParameterChangeManagerFactory
    {
        IParameterChangeManager ParameterChangeManager { get; }
    }

    public interface IParameterDefaultsManagerFactory
    {
        IParameterDefaultsManager ParameterDefaultsManager { get; }
    }

    public interface IParameterGroupManagerFactory
    {
        IParameterGroupManager ParameterGroupManager { get; }
    }

    public interface IParameterMenuManagerFactory
    {
        IParameterMenuManager ParameterMenuManager { get; }
    }

    public interface IViewLevelManagerFactory
    {
        IViewLevelManager ViewLevelManager { get; }
    }

    public interface IValidityRuleManagerFactory
    {
        IValidityRuleManager ValidityRuleManager { get; }
    }

    public interface IWizardPageManagerFactory
    {
        IWizardPageManager WizardPageManager { get; }
    }

    public interface ICFCCustomToolBoxManagerFactory
    {
        ICFCCustomToolBoxManager CFCCustomToolBoxManager { get; }
    }

    public interface IDseToolBoxItemManagerFactory
    {
        IDseToolBoxItemManager DseToolBoxItemManager { get; }
    }

    /// <summary>Adds and removes the soft parameters of a device.</summary>
    public interface IManageSoftParameters
    {
        /// <summary>
        /// Soft parameters are removed by a long tag, whereas IMenuItem and IDseToolBoxItem hold
        /// their ParameterTag as int.
        /// </summary>
        void RemoveSoftParameter(long tag);

        void RemoveAllSoftParameters();
    }

    public interface IManageSoftParameters1 : IManageSoftParameters
    {
        /// <summary>
        /// Adding a soft parameter enum returns a bool, but removing one returns nothing.
        /// </summary>
        bool AddSoftParameterEnum(SoftParameters.ISoftParameterEnum softParameterEnum);

        void RemoveSoftParameterEnum(SoftParameters.ISoftParameterEnum softParameterEnumToRemove);
    }

    /// <summary>Decides the visibility of objects from the verdicts of its modifiers.</summary>
    public interface IVisibilityManager : IDisposable
    {
        void AddVisibilityModifier(IVisibilityModifier visibilityModifier);

        /// <summary>
        /// Initialise receives the objects as plain object, while IVisibilityManager1 adds and
        /// removes single objects typed as IHasIsVisibleProperty.
        /// </summary>
        void Initialise(IEnumerable<object> objectsToManage);
    }

    public interface IVisibilityManager1 : IVisibilityManager
    {
        void AddObjectToManage(IHasIsVisibleProperty objectToManage);

        void RemoveObjectToManage(IHasIsVisibleProperty objectToManage);
    }

    /// <summary>One reason to hide objects, by identifier.</summary>
    public interface IVisibilityModifier
    {
        /// <summary>
        /// A listener gets an identifier it can pass to GetIsVisibleForIdentifier. The modifier can
        /// also judge a whole object through SetIsVisible.
        /// </summary>
        event EventHandler<VisibilityChangedEventArgs> VisibleChanged;

        void Initialise(IEnumerable<object> objectsToManage);

        void SetIsVisible(IHasIsVisibleProperty objectWithIsVisibleProperty);

        bool GetIsVisibleForIdentifier(long identifier);
    }

    public interface IVisibilityModifier1 : IVisibilityModifier
    {
        void AddObjectToManage(IHasIsVisibleProperty objectToManage);

        void RemoveObjectToManage(IHasIsVisibleProperty objectToManage);
    }

    /// <summary>
    /// Identifier has a public setter and defaults to null. Args built without setting it therefore
    /// stand for every object.
    /// </summary>
    public class VisibilityChangedEventArgs : EventArgs
    {
        /// <summary>The object whose visibility changed, or null for all objects.</summary>
        public long? Identifier { get; set; }
    }

    /// <summary>Hides the parameters above the selected operator level.</summary>
    public interface IViewLevelManager
    {
        ViewLevel SelectedOperatorLevel { get; set; }
    }

    /// <summary>Hides the parameters whose validity rule does not hold.</summary>
    public interface IValidityRuleManager
    {
    }

    /// <summary>
    /// The base validity rule manager has no members, so rules can be added only through
    /// IValidityRuleManager1.
    /// </summary>
    public interface IValidityRuleManager1 : IValidityRuleManager
    {
        void AddRule(IValidityRule rule);
    }

    /// <summary>Lists the parameters whose value differs from the saved one.</summary>
    public interface IParameterChangeManager
    {
        event EventHandler ParameterValueChange;

        bool PendingParameterWrites { get; }

        /// <summary>
        /// The changed parameters are exposed twice: as the ObservableCollection itself and as a
        /// WPF CollectionViewSource. The CollectionViewSource is what bindings use to get sorted or
        /// filtered views.
        /// </summary>
        ObservableCollection<IDataElementNode> ChangedParametersInternal { get; }

        CollectionViewSource ChangedParameters { get; }

        void UndoChange(IDataElementNode dataElementNode);

        void ResetParameterChanges();

        /// <summary>
        /// This addresses the parameter by its long id rather than by its node, unlike UndoChange.
        /// </summary>
        void SetValueAndResetChange(long parameterId, object parameterValue);
    }

    public interface IParameterChangeManager3 : IParameterChangeManager
    {
        /// <summary>
        /// IParameterChangeManager3 lets the caller attach and detach the change handler one node
        /// at a time, or remove all of them at once.
        /// </summary>
        void InitialiseChangedParameters();

        void AddChangedEventForDataElementNode(IDataElementNode node);

        void RemoveChangedEventForDataElementNode(IDataElementNode node);

        void RemoveChangedEvents();
    }

    /// <summary>Sets the children's defaults from the values of their parent parameters.</summary>
    public interface IParameterDefaultsManager
    {
        List<IDefault> Defaults { get; }

        IDefault SelectedDefault { get; }

        void CommitChanges();

        void UndoChange(IDataElementNode dataElementNode);

        void RedoChange(IDataElementNode dataElementNode);

        void UndoAllChanges();

        void ReInitialise();

        /// <summary>
        /// The parameter name is capitalised as declared. An implementing class may use its own
        /// parameter name.
        /// </summary>
        void SetSelectedDrive(IInverterDrive SelectedDrive);
    }

    public interface IParameterDefaultsManager4 : IParameterDefaultsManager
    {
        event EventHandler<ChildDefaultValueChangedEventArgs> ChildDefaultValuesChanged;

        event EventHandler ChildDefaultsChanged;

        List<IDataElementNode6> AllDefaultParameters { get; }

        bool EnableDefaultManager { get; set; }

        bool QueryAutoDefaults { get; set; }

        /// <summary>
        /// These overloads limit a commit or undo to one parent parameter and the child list given,
        /// while the base versions take no scope.
        /// </summary>
        void CommitChanges(IDataElementNode6 defaultParent, List<IDataElementNode6> childDefaultChangeList);

        void UndoAllChanges(IDataElementNode6 defaultParent, List<IDataElementNode6> childDefaultChangeList);

        void SetParametersToDefault();

        void SetParametersToDefaultValue(List<IDataElementNode6> childParameters);

        void SetParametersToOriginalValue(List<IDataElementNode6> childParameters);
    }

    /// <summary>A parent parameter changed the defaults of its children.</summary>
    public class ChildDefaultValueChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The constructor stores the list reference without copying it. A handler therefore sees
        /// later changes the sender makes to the same list.
        /// </summary>
        public ChildDefaultValueChangedEventArgs(bool nonDefaultValueSetByUser, IDataElementNode6 parentParameter, List<IDataElementNode6> childDefaultChangeList)
        {
            NonDefaultValueSetByUser = nonDefaultValueSetByUser;
            ParentParameter = parentParameter;
            ChildDefaultChangeList = childDefaultChangeList;
        }

        /// <summary>
        /// All three properties are get-only and set only by the constructor, so a handler cannot
        /// change what other handlers receive.
        /// </summary>
        public bool NonDefaultValueSetByUser { get; }

        public IDataElementNode6 ParentParameter { get; }

        public List<IDataElementNode6> ChildDefaultChangeList { get; }
    }

    /// <summary>The parameter menus of the device.</summary>
    public interface IParameterMenuManager : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Through INotifyPropertyChanged, bindings pick up replaced menu lists via
        /// PropertyChanged. Being IDisposable, the manager must be disposed by whoever owns it.
        /// </summary>
        List<IMenuItem> ParameterMenuItems { get; }

        List<IMenuItem> TopLevelMenuItems { get; }

        bool AddMenuItem(IMenuItem menuItem);

        /// <summary>
        /// The parent id is nullable here, although IMenuItem.ParentId is a plain int.
        /// </summary>
        IMenuItem NewMenuItem(string name, int? parentId);

        IMenuItem NewParameterMenuItem(int? parentId, int parameterTag);

        bool RemoveMenuItem(IMenuItem menuItem);
    }

    public interface IParameterMenuManager2 : IParameterMenuManager
    {
        void SetReGenerateMenuFlag();
    }

    /// <summary>A menu folder, or a parameter in a menu.</summary>
    public interface IMenuItem : IHasIsVisibleProperty
    {
        int Id { get; }

        int ParentId { get; }

        int Index { get; }

        string Name { get; }

        /// <summary>
        /// ParameterTag is read together with IsParameter, since folders and parameter entries
        /// share this one type.
        /// </summary>
        bool IsParameter { get; }

        int ParameterTag { get; }

        string SoftMenuEntryPoint { get; }

        IDataElementNode DataElementNode { get; set; }

        List<IMenuItem> Children { get; }

        List<IMenuItem> MenuChildren { get; }

        List<IMenuItem> ParameterChildren { get; }
    }

    public interface IWizardPageManager
    {
        List<IWizardPage> WizardPages { get; }
    }

    /// <summary>A page of the set-up wizard and its parameters.</summary>
    public interface IWizardPage
    {
        string Name { get; set; }

        List<IDataElementNode> Parameters { get; }
    }

    public interface IParameterGroupManager
    {
        List<IParameterGroup> ParameterGroups { get; }
    }

    /// <summary>A named group of parameters that are downloaded together.</summary>
    public interface IParameterGroup
    {
        string Name { get; set; }

        /// <summary>
        /// The ids of a group are held as one string, not as a list.
        /// </summary>
        string ParameterIds { get; set; }

        void AddDownloadParameter(IDownloadToDrive parameter);
    }

    /// <summary>The device-specific (DSE) toolbox items of a device.</summary>
    public interface IDseToolBoxItemManager : IDisposable
    {
        List<IDseToolBoxItem> DseToolBoxItems { get; }

        List<IDseToolBoxItem> TopLevelDseToolBoxItems { get; }
    }

    /// <summary>A DSE toolbox item: a function block, or one of its parameters.</summary>
    public interface IDseToolBoxItem
    {
        int Id { get; }

        int Index { get; }

        string Name { get; set; }

        string Description { get; set; }

        /// <summary>
        /// ParentId is nullable here, unlike in IMenuItem.
        /// </summary>
        int? ParentId { get; }

        bool IsParameter { get; }

        /// <summary>
        /// An item carries both an int ParameterTag and a long ParameterId.
        /// </summary>
        int ParameterTag { get; }

        long ParameterId { get; }

        bool IsCodesysEntity { get; set; }

        bool OverrideName { get; }

        bool ShowAsOutputOnly { get; }

        int NoOfInstances { get; set; }

        ArrayBitFieldDisplayMode ArrayDisplayMode { get; }

        ArrayBitFieldDisplayMode BitFieldDisplayMode { get; }

        IDataElementNode DataElementNode { get; set; }

        List<IDseToolBoxItem> Children { get; }

        /// <summary>
        /// Children is a List, while the tool-box and parameter children are ObservableCollections
        /// that bindings can follow.
        /// </summary>
        ObservableCollection<IDseToolBoxItem> ToolBoxChildren { get; }

        ObservableCollection<IDseToolBoxItem> ParameterChildren { get; }
    }

    /// <summary>The CFC toolbox items generated for a device.</summary>
    public interface ICFCCustomToolBoxManager : IDisposable
    {
        /// <summary>
        /// The item type is fully qualified because no using directive brings in
        /// _3S.CoDeSys.CFCObject.
        /// </summary>
        List<_3S.CoDeSys.CFCObject.ICFCCustomToolBoxItem> CustomToolBoxItems { get; }
    }

    public interface ICFCCustomToolBoxManager2 : ICFCCustomToolBoxManager
    {
        IAC30Common12 Common { get; }

        Dictionary<string, List<IDataElementNode6>> ParameterLists { get; }

        void RegenerateParameterLists();

        void RefreshCfcToolBoxForLibraries();

        void RemoveDseFolder();

        void RemoveDseLibFolder();
    }

    /// <summary>A short description of one parameter of a drive, with its value as text.</summary>
    public interface IBasicParameterInfo
    {
        long ParameterId { get; }

        string Value { get; }

        ushort MaxBytes { get; }

        /// <summary>
        /// The text Value is read-only, but RawValue and Error can be set. MaxBytes is a ushort, so
        /// it ranges from 0 to 65535.
        /// </summary>
        byte[] RawValue { get; set; }

        string Error { get; set; }
    }
}
