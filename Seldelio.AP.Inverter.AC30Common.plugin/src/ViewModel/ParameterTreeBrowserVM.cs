/*
 * Builds and filters the root of a parameter tree for a browser view, where the root is itself the
 * list of top-level section nodes. On construction, PopulateTree reads the provider's data
 * elements in ParameterId order. AddSections then walks the parameter set's sections recursively,
 * creating a node for each section and a leaf for each matching data element, and keeps only
 * sections that end up with children. Setting SearchText or ApplicationParameterFilter reruns
 * ApplyFilter, which walks the built tree and sets ShowTreeItem and IsExpanded on the nodes. The
 * selected item can be preset by tag at build time, cleared by command, or handed to subscribers
 * of AddTreeNodeEvent.
 */
using Seldelio.AP.Common;
using Seldelio.AP.Common.ParameterTreeBrowser;
using Seldelio.Common.Command;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace Seldelio.AP.Inverter.AC30Common.plugin.ViewModel
{
    /// <summary>
    /// Acts as the root node. Children returns this list itself, Id is -1 and ParentNode is never
    /// assigned, so it stays null and every ancestor walk stops after reaching the root.
    /// </summary>
    public class ParameterTreeBrowserVM : List<ITreeNode>, ITreeNode, INotifyPropertyChanged
    {
        #region Properties And Backing Fields

        /// <summary>
        /// Raised by AddTreeNode with the selected item as sender; having any subscriber makes
        /// ProvideAddButtonAsEvent true.
        /// </summary>
        public event EventHandler AddTreeNodeEvent;

        private RelayCommand addTreeNodeCommand;
        private RelayCommand clearSelectedItemCommand;
        /// <summary>
        /// Filled once by PopulateTree in ascending ParameterId order. AddSections picks from it
        /// the parameters whose section Id equals each section's Id, so leaves within a section
        /// keep that order.
        /// </summary>
        List<_3S.CoDeSys.DeviceObject.IParameter16> parameterList = new List<_3S.CoDeSys.DeviceObject.IParameter16>();
        private IParameterSetProvider parameterSetProvider;
        /// <summary>
        /// Parameter id whose leaf is selected and revealed while the tree is built; the
        /// constructors default it to -1.
        /// </summary>
        private long preSelectedTag;
        private ITreeNode selectedItem;
        private string searchText;
        private bool applicationParameterFilter;
        private bool hideReadOnlyParameters;
        private bool isModbusMapping;
        private bool showClearButton;
        /// <summary>
        /// When true, AddSections skips CommsMappingExclusions, so hideReadOnlyParameters and
        /// isModbusMapping then have no effect.
        /// </summary>
        private bool showAllParameters;

        public bool ApplicationParameterFilter
        {
            get { return applicationParameterFilter; }
            set
            {
                // Filtering reruns on every set, even when the value is unchanged.
                applicationParameterFilter = value;
                ApplyFilter();
                OnPropertyChanged("ApplicationParameterFilter");
            }
        }

        /// <summary>
        /// The root's children are the items of this list, so the filters can recurse into the root
        /// like any other node.
        /// </summary>
        public List<ITreeNode> Children => this;

        public int Id => -1;

        public bool IsExpanded { get; set; }

        public string Name { get; set; }

        public string NodeType => "RootNode";

        public ITreeNode ParentNode { get; private set; }

        public bool ProvideAddButtonAsEvent => AddTreeNodeEvent != null;

        public string SearchText
        {
            get { return searchText; }
            set
            {
                searchText = value;
                ApplyFilter();
                OnPropertyChanged("SearchText");
            }
        }

        public ITreeNode SelectedItem
        {
            get
            {
                return selectedItem;
            }

            set
            {
                selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }

        public bool ShowClearButton
        {
            get { return showClearButton; }
            set
            {
                showClearButton = value;
                OnPropertyChanged("ShowClearButton");
            }
        }

        /// <summary>
        /// Plain auto-property: unlike TreeNodeVM nodes, the root raises no change notification
        /// when the filters set it.
        /// </summary>
        public bool ShowTreeItem { get; set; }

        #endregion

        #region Constructors

        public ParameterTreeBrowserVM(IParameterSetProvider parameterSetProvider, bool showAllParameters, bool hideReadOnlyParameters, bool isModbusMapping, long preselectedTag = -1)
        {
            this.showAllParameters = showAllParameters;
            this.hideReadOnlyParameters = hideReadOnlyParameters;
            this.isModbusMapping = isModbusMapping;
            this.parameterSetProvider = parameterSetProvider;
            preSelectedTag = preselectedTag;
            ShowClearButton = true;
            // The tree is fully built, and any preselected leaf selected, before the constructor
            // returns.
            PopulateTree();
        }

        /// <summary>
        /// Shows every parameter, because showAllParameters is true and no exclusion is applied.
        /// </summary>
        public ParameterTreeBrowserVM(IParameterSetProvider parameterSetProvider, long preselectedTag = -1)
            : this(parameterSetProvider, true, false, false, preselectedTag)
        {
        }

        #endregion

        #region Methods

        private void PopulateTree()
        {
            var dataElements = parameterSetProvider.GetDataElements();

            foreach (var item in dataElements.OrderBy(p => p.ParameterId))
            {
                parameterList.Add(item.Parameter as _3S.CoDeSys.DeviceObject.IParameter16);
            }

            // parameterList must be filled first, because AddSections filters it per section.
            AddSections(this, parameterSetProvider.GetParameterSet(false).GetTopLevelSections());
        }

        private void AddSections(ITreeNode parentTreeNode, IEnumerable<_3S.CoDeSys.DeviceObject.IParameterSection> sections)
        {
            foreach (_3S.CoDeSys.DeviceObject.IParameterSection3 section in sections)
            {
                var sectionVm = new ParameterSectionTreeNodeVM(section.Name, section.Id, parentTreeNode);

                // Subsections are built and added before this section's own parameters, so child
                // sections come before leaves.
                AddSections(sectionVm, section.SubSections);

                var parametersToAdd = parameterList.Where(p => ((_3S.CoDeSys.DeviceObject.IParameterSection3)p.Section).Id == section.Id);

                foreach (_3S.CoDeSys.DeviceObject.IParameter16 parameter16 in parametersToAdd)
                {
                    // An element the provider doesn't return as an IDataElementNode6, or doesn't
                    // return at all, produces no leaf.
                    if (!(parameterSetProvider.GetDataElement(parameter16.Id) is IDataElementNode6 dataElementNode))
                    {
                        continue;
                    }

                    if (!showAllParameters)
                    {
                        if (CommsMappingExclusions(dataElementNode))
                        {
                            continue;
                        }
                    }

                    // The leaf's value text is the default value, or an empty string when there is
                    // none. An enumeration default is replaced by the value GetValueForEnumeration
                    // maps it to before ToString is called.
                    object value = dataElementNode.DefaultValue != null ? dataElementNode.DefaultValue : string.Empty;

                    if (value is _3S.CoDeSys.DeviceObject.IEnumerationValue)
                    {
                        value = ((_3S.CoDeSys.DeviceObject.IEnumerationDataElement)dataElementNode.DataElement).GetValueForEnumeration(value as _3S.CoDeSys.DeviceObject.IEnumerationValue);
                    }

                    var parameterVM = new ParameterTreeNodeVM(dataElementNode.VisibleName, dataElementNode.Description, value.ToString(), dataElementNode.ParameterId, dataElementNode.TypeTerse, dataElementNode.Unit, ((IHasViewLevel)dataElementNode).ViewLevel.ToString(), sectionVm);

                    sectionVm.Add(parameterVM);

                    // Sets the field rather than the property, so no SelectedItem notification is
                    // raised. Expanding ancestors works here, before the section is attached,
                    // because each node's ParentNode was fixed at construction.
                    if (dataElementNode.ParameterId == preSelectedTag)
                    {
                        selectedItem = parameterVM;
                        ExpandSelectedNode();
                    }
                }

                // Prunes sections left empty after exclusions. A section whose only children are
                // non-empty subsections is still kept.
                if (sectionVm.Children.Count > 0)
                {
                    parentTreeNode.Add(sectionVm);
                }
            }
        }

        /// <summary>
        /// Walks ParentNode links up from the selected item and expands every ancestor, including
        /// the root; the selected node itself is left unchanged. Does nothing when nothing is
        /// selected.
        /// </summary>
        private void ExpandSelectedNode()
        {
            if (selectedItem != null)
            {
                var ancestor = selectedItem.ParentNode;

                while (ancestor != null)
                {
                    ancestor.IsExpanded = true;
                    ancestor = ancestor.ParentNode;
                }
            }
        }

        /// <summary>
        /// The application filter takes precedence: while it is on, SearchText is ignored, and
        /// turning it off reapplies the text search.
        /// </summary>
        private void ApplyFilter()
        {
            if (ApplicationParameterFilter)
            {
                FilterApplicationParameter(this);
            }
            else
            {
                FilterCollection(this);
            }
        }

        /// <summary>
        /// Each section is hidden before its children are visited. Any passing leaf below it then
        /// shows and expands all its ancestors again, so a section stays hidden only when no leaf
        /// beneath it passes. This filter never collapses ancestors it expanded.
        /// </summary>
        private void FilterApplicationParameter(ITreeNode parent)
        {
            parent.ShowTreeItem = false;

            foreach (var node in parent.Children)
            {
                //This is a tag
                if (node.NodeType == "ParameterTreeNodeVM")
                {
                    // A leaf passes when its Id in decimal has exactly four digits and starts with
                    // 19 or 2. For example, 1905 and 2001 pass, while 1800, 200 and 20001 don't.
                    node.ShowTreeItem = node.Id.ToString().Length == 4 && (node.Id.ToString().StartsWith("19") || node.Id.ToString().StartsWith("2"));
                    if (node.ShowTreeItem)
                    {
                        var ancestor = node.ParentNode;

                        while (ancestor != null)
                        {
                            ancestor.ShowTreeItem = true;
                            ancestor.IsExpanded = true;
                            ancestor = ancestor.ParentNode;
                        }
                    }
                }
                else//Thjis is a node so continue down the tree.
                {
                    node.ShowTreeItem = false;
                    FilterApplicationParameter(node);
                }
            }
        }

        /// <summary>
        /// With SearchText empty, every node is shown and collapsed, then the path to the selected
        /// item is expanded again. With text, leaves are matched, and a section is hidden unless a
        /// matching leaf lies beneath it.
        /// </summary>
        private void FilterCollection(ITreeNode parent)
        {
            parent.ShowTreeItem = string.IsNullOrEmpty(SearchText);

            foreach (var node in parent.Children)
            {
                if (!string.IsNullOrEmpty(SearchText))
                {
                    //This is a tag
                    if (node.NodeType == "ParameterTreeNodeVM")
                    {
                        // Matches a case-insensitive substring of Name, or a prefix of the decimal
                        // Id. For example, "spe" matches a name containing "Speed", and "12"
                        // matches Id 1234 but not 3124.
                        node.ShowTreeItem = node.Name.ToLowerInvariant().Contains(SearchText.ToLowerInvariant()) || node.Id.ToString().StartsWith(SearchText.ToLowerInvariant());
                        if (node.ShowTreeItem)
                        {
                            var ancestor = node.ParentNode;

                            while (ancestor != null)
                            {
                                ancestor.ShowTreeItem = true;
                                ancestor = ancestor.ParentNode;
                            }
                        }
                    }
                    else//This is a node so continue down the tree.
                    {
                        node.ShowTreeItem = false;
                        FilterCollection(node);
                    }
                }
                else
                {
                    // Clearing the search also collapses every node, and the recursion walks into
                    // leaves as well.
                    node.ShowTreeItem = true;
                    node.IsExpanded = false;
                    FilterCollection(node);
                }
            }

            if (string.IsNullOrEmpty(SearchText))
            {
                // Runs at every level of the recursion. The last call, at the root, comes after
                // all nodes are collapsed, so the selected item's path ends up expanded.
                ExpandSelectedNode();
            }
        }
        #endregion

        /// <summary>
        /// Returns true when a data element should be left out of the tree. String parameters are
        /// dropped unless mapping for Modbus; in Modbus mapping, elements with children that aren't
        /// bitfields are dropped; passwords are dropped in every case. Read-only, Appl-write-level
        /// and reserved elements are dropped only when hideReadOnlyParameters is set. A null
        /// element, or any exception such as a failed interface cast, yields false, so the element
        /// is kept.
        /// </summary>
        private bool CommsMappingExclusions(IDataElementNode dataElementNode)
        {
            try
            {
                if (dataElementNode != null)
                {
                    if (dataElementNode.StringLength > 0 && !isModbusMapping) { return true; }

                    if (isModbusMapping && dataElementNode.HasChildren && !dataElementNode.IsBitfield) { return true; }

                    if (((IHasIsPassword)dataElementNode).IsPassword) { return true; }

                    if (!hideReadOnlyParameters) { return false; }

                    if (dataElementNode.IsReadOnly) { return true; }

                    if (dataElementNode.WriteLevel == SoftParameters.WriteLevel.Appl) { return true; }

                    if (((IHasIsReserved)dataElementNode).IsReserved) { return true; }
                }
            }
            catch { }

            return false;
        }

        #region Commands

        /// <summary>
        /// Created on first access and reused afterwards; it can execute only while an item is
        /// selected.
        /// </summary>
        public ICommand ClearSelectedItemCommand
        {
            get
            {
                if (clearSelectedItemCommand == null)
                {
                    clearSelectedItemCommand = new RelayCommand(() => ClearSelectedItem(), () => CanClearSelectedItem);
                }

                return clearSelectedItemCommand;
            }
        }

        bool CanClearSelectedItem => SelectedItem != null;

        /// <summary>
        /// Clears the selected item.
        /// </summary>
        public void ClearSelectedItem()
        {
            SelectedItem = null;
        }

        public ICommand AddTreeNodeCommand
        {
            get
            {
                if (addTreeNodeCommand == null)
                {
                    // Created lazily like ClearSelectedItemCommand and enabled only while an item
                    // is selected.
                    addTreeNodeCommand = new RelayCommand(() => AddTreeNode(), () => CanAddTreeNode);
                }

                return addTreeNodeCommand;
            }
        }

        bool CanAddTreeNode => SelectedItem != null;

        public void AddTreeNode()
        {
            // The selected node, not this view model, is passed as the event sender; with no
            // subscriber nothing happens.
            AddTreeNodeEvent?.Invoke(SelectedItem, new EventArgs());
        }

        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the handler first means a subscriber removed between the null check and the
            // call can't cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler) handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
