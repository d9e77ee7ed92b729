/*
 * Builds and caches a device's parameter menu as one flat list of items linked by ParentId,
 * merging entries deserialized from XML with soft menu fragments. It also binds menu parameters to
 * the provider's data elements. The first read of ParameterMenuItems, while the list is empty,
 * runs the build in order: it queries the soft menu providers, then calls
 * GetParameterMenuItemsFromXml only if no top menu was defined, grafts soft fragments, links
 * parents to children and data elements, and initialises the visibility manager. Aliased
 * parameters forward each value change from one data element to another. ResetMenuItems removes
 * the event hookups and empties the list, so the next read rebuilds it.
 */
namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Xml.Linq;
    using System.Xml.Serialization;

    using Seldelio.AP.Common;
    using Seldelio.AP.Common.SoftParameters;

    using _3S.CoDeSys.Core.Components;

    public partial class ParameterMenuManager : IParameterMenuManager2
    {
        /// <summary>
        /// Cached flat list of every menu item. An empty list is the signal for the
        /// ParameterMenuItems getter to build it.
        /// </summary>
        private List<IMenuItem> parameterMenuItems = new List<IMenuItem>();

        public IParameterSetProvider parameterSetProvider;

        /// <summary>
        /// Soft menu fragments waiting to be grafted. A root fragment names its attachment point in
        /// SoftMenuEntryPoint, and its descendants are found through ParentId.
        /// </summary>
        public List<IMenuItem> softParameterMenuItems = new List<IMenuItem>();

        public ISeldelioSystemInstance seldelioSystemInstance = ComponentManager.Singleton.InstanceFactory.GetSystemInstance<ISeldelioSystemInstance>();

        public int softMenuMenuItemStartId;

        /// <summary>
        /// When true, root soft fragments are grafted at the top level with parent -1, and the XML
        /// menu is not loaded.
        /// </summary>
        public bool topMenuDefined = false;

        /// <summary>
        /// Maps a source parameter id to the parameter id whose data element receives the source's
        /// value in ParameterValueChange.
        /// </summary>
        public Dictionary<long, long> aliasedParameters = new Dictionary<long, long>();

        public List<IMenuItem> ParameterMenuItems
        {
            get
            {
                // The build runs only while the list is empty. If a build yields no items, the
                // next read builds again.
                if (this.parameterMenuItems.Count == 0)
                {
                    this.GetSoftMenus();

                    if (!this.topMenuDefined)
                    {
                       this.GetParameterMenuItemsFromXml();
                    }
                    // Grafting must come before SetupMenuHierarchy so that grafted items also get
                    // Children and data element bindings. The visibility manager then receives the
                    // finished list.
                    this.GraftSoftMenus();
                    this.SetupMenuHierarchy();

                    // SetupMenuVisibilityManagement
                    this.SetupMenuVisibilityManagement();

                }

                return this.parameterMenuItems;

            }
        }

        public List<IMenuItem> TopLevelMenuItems
        {
            get
            {
                // Roots are items whose ParentId is -1, ordered by Index. Reading this property
                // also triggers the build.
                return this.ParameterMenuItems.Where(mi => mi.ParentId == -1).OrderBy(o => o.Index).ToList();
            }
        }

        public ParameterMenuManager(IParameterSetProvider parameterSetProvider)
        {
            this.parameterSetProvider = parameterSetProvider;
        }

        private bool GetSoftMenus()
        {
            // V3 is asked first and V2 is set as its successor. Both receive this manager, and the
            // getter ignores the returned flag.
            SoftMenuProviderV3 softMenuProviderV3 = new SoftMenuProviderV3(this);

            SoftMenuProviderV2 softMenuProviderV2 = new SoftMenuProviderV2(this);
            softMenuProviderV3.SetSuccessor(softMenuProviderV2);

            // Add other successors as need be

            return softMenuProviderV3.GetSoftMenus();
        }

        private void GraftSoftMenus()
        {
            List<IMenuItem> menuItemsToGraft = new List<IMenuItem>();

            if (topMenuDefined)
            {
                // Only want to graft soft menus from top-level
                // Look for menu point option id with base value
                List<IMenuItem> topLevelSoftMenuFragments = this.softParameterMenuItems.Where(sm => sm.SoftMenuEntryPoint == SoftMenuType.SOFT_MENU_ROOT_APOption600000.ToString()).ToList();


                // Only fragments whose entry point is the full SOFT_MENU_ROOT_APOption600000 name
                // are grafted here. Each one is copied as a new root with parent -1.
                foreach (IMenuItem softMenuFragment in topLevelSoftMenuFragments)
                {
                    IMenuItem softMenu = new MenuItem(softMenuFragment, softMenuFragment.Id, -1);

                    // Graft recursive method
                    this.AddGraftedMenuChildren(softMenuFragment.Id, menuItemsToGraft);
                    // Descendants are added before their parent, so the flat list is not in
                    // display order. SetupMenuHierarchy sorts siblings by Index.
                    menuItemsToGraft.Add(softMenu);
                }
            }
            else
            {
                // There are no convenient id values for softmenu part of the xml so we have to go hunting
                foreach (IMenuItem parameterMenuItem in parameterMenuItems)
                {
                    // XML items store the entry point without the SOFT_MENU_ROOT_ prefix, while
                    // fragments store the full enum name. For example, an XML item with entry
                    // point APOption600000 matches the member SOFT_MENU_ROOT_APOption600000. The
                    // fragments carrying that full name are then grafted under that XML item.
                    if (parameterMenuItem.SoftMenuEntryPoint != null)
                    {
                        foreach (object entryPoint in Enum.GetValues(typeof(SoftMenuType)))
                        {
                            if (parameterMenuItem.SoftMenuEntryPoint == entryPoint.ToString().Replace(@"SOFT_MENU_ROOT_", ""))
                            {
                                List<IMenuItem> topLevelSoftMenuFragments = this.softParameterMenuItems.Where(sm => sm.SoftMenuEntryPoint == entryPoint.ToString()).ToList();

                                foreach (IMenuItem softMenuFragment in topLevelSoftMenuFragments)
                                {
                                    // The copy keeps the fragment's Id but takes the matching XML
                                    // item's Id as its parent.
                                    IMenuItem softMenu = new MenuItem(softMenuFragment, softMenuFragment.Id, parameterMenuItem.Id);

                                    // Graft recursive method
                                    this.AddGraftedMenuChildren(softMenuFragment.Id, menuItemsToGraft);
                                    menuItemsToGraft.Add(softMenu);
                                }
                            }
                        }
                    }
                }
            }

            this.parameterMenuItems.AddRange(menuItemsToGraft);
        }

        /// <summary>
        /// Copies, depth first, every fragment whose ParentId equals parentId, along with its whole
        /// subtree. Ids are kept, so the parent links between the copies still match.
        /// </summary>
        private void AddGraftedMenuChildren(int parentId, List<IMenuItem> menuItemsToGraft)
        {
            List<IMenuItem> childItems = this.softParameterMenuItems.Where(sm => sm.ParentId == parentId).ToList();

            foreach (var childItem in childItems)
            {
                IMenuItem softMenu = new MenuItem(childItem, childItem.Id, parentId);

                // Recursive call
                this.AddGraftedMenuChildren(childItem.Id, menuItemsToGraft);
                menuItemsToGraft.Add(softMenu);
            }
        }

        private void SetupMenuVisibilityManagement()
        {
            // The provider must be a DeviceParameterSetProvider, otherwise the cast throws.
            IVisibilityManager1 visibilityManager = ((DeviceParameterSetProvider)this.parameterSetProvider).VisibilityManager as IVisibilityManager1;
            visibilityManager.Initialise(this.parameterMenuItems);
        }

        private void AddParameterMenuItems(XElement xmlFragment)
        {
            // The element name is compared case-insensitively. Any other element is ignored.
            if (xmlFragment.Name.LocalName.ToLowerInvariant() == "parametermenuitems")
            {
                try
                {
                    // Existing items are reset only after deserialization succeeds, so a fragment
                    // that fails to convert leaves the current menu in place. The catch swallows
                    // the exception.
                    ParameterMenuItems menuItems = (ParameterMenuItems)NetSerialization.Deserialize(typeof(ParameterMenuItems), xmlFragment);
                    this.ResetMenuItems();
                    foreach (MenuItem menuItem in menuItems)
                    {
                        // Items named Update Firmware are not added to the menu.
                        if(menuItem.Name == "Update Firmware")
                        {
                            
                        }
                        else
                        this.parameterMenuItems.Add(menuItem);
                    }
                }
                catch (Exception)
                {
                    // Imported type could not be converted for some reason.
                }

            }
        }

        private void aliasSoftDataElementNode_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to Value are forwarded to the aliased destination.
            if (e.PropertyName == "Value")
            {
                this.ParameterValueChange(sender as IDataElementNode);
            }
        }

        private void ParameterValueChange(IDataElementNode sourceDataElementNode)
        {
            if (sourceDataElementNode != null)
            {
                if (sourceDataElementNode != null && this.aliasedParameters.ContainsKey(sourceDataElementNode.ParameterId))
                {
                    // Looks up the destination through the alias map. If the provider has no such
                    // element, nothing is written.
                    IDataElementNode destinationDataElementNode = parameterSetProvider.GetDataElement(this.aliasedParameters[sourceDataElementNode.ParameterId]);

                    if (destinationDataElementNode != null)
                    {
                        // For an enum source, the destination receives the index returned by
                        // GetEnumIndex rather than the value itself. Any other type is copied as
                        // is.
                        if (sourceDataElementNode.IsEnum)
                        {
                            destinationDataElementNode.Value = sourceDataElementNode.GetEnumIndex(sourceDataElementNode.Value);
                        }
                        else
                        {
                            destinationDataElementNode.Value = sourceDataElementNode.Value;
                        }
                    }
                }
            }
        }

        private void SetupMenuHierarchy()
        {
            // Walks the menu from each root down, sorted by Index, filling Children and binding
            // parameters as it goes.
            List<IMenuItem> topLevelMenus = this.parameterMenuItems.Where(m => m.ParentId == -1).OrderBy(o => o.Index).ToList();

            foreach (IMenuItem topLevelMenu in topLevelMenus)
            {
                this.GetChildren(topLevelMenu);
            }
        }

        private void GetChildren(IMenuItem parentMenuItem)
        {
            // Get children of this parent
            List<IMenuItem> children = this.parameterMenuItems.Where(m => m.ParentId == parentMenuItem.Id).OrderBy(o => o.Index).ToList();

            foreach (IMenuItem child in children)
            {
                // Add child
                parentMenuItem.Children.Add(child);

                // Hook up event handlers
                if (child.IsParameter)
                {
                    // Binds to the first data element whose ParameterId equals the item's
                    // ParameterTag. When there is no match, DataElementNode keeps its previous
                    // value.
                    IDataElementNode dataElementNode = this.parameterSetProvider.GetDataElements().Where(p => p.ParameterId == child.ParameterTag).ToList().
                        FirstOrDefault();
                    if (dataElementNode != null)
                    {
                        child.DataElementNode = dataElementNode;
                    }


                    // Is this an aliased parameter for a Apply New Configuration
                    if (this.aliasedParameters.ContainsKey(child.ParameterTag))
                    {
                        if (child.DataElementNode != null)
                        {
                            // After subscribing, the code pushes the current value once, so the
                            // destination matches before any change occurs.
                            child.DataElementNode.PropertyChanged += this.aliasSoftDataElementNode_PropertyChanged;

                            this.ParameterValueChange(child.DataElementNode);
                        }
                    }

                }
                else
                {
                    ((MenuItem)child).PropertyChanged += this.ParameterMenuManager_PropertyChanged;
                }

                // Recursive call
                this.GetChildren(child);
            }
        }

        private void ParameterMenuManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsVisible")
            {
                MenuItem menuItem = sender as MenuItem;
            }

        }

        /// <summary>
        /// Release all resources used by the class
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// The provider is set to null after the reset, so a second Dispose call does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {           
            // Release managed resources
            if (this.parameterSetProvider != null)
            {
               // The reset must run before the provider is cleared, because ResetMenuItems reads
               // the provider to reach the visibility manager.
               ResetMenuItems();
               this.parameterSetProvider = null;
            }
           
        }

        private void ResetMenuItems()
        {
            foreach (IMenuItem parameterMenuItem in parameterMenuItems)
            {
                // For a bound aliased item, the handler is unsubscribed and the alias entry is
                // removed. That alias then no longer applies unless it is added again.
                if (this.aliasedParameters.ContainsKey(parameterMenuItem.ParameterTag))
                {
                    if (parameterMenuItem.DataElementNode != null)
                    {
                        parameterMenuItem.DataElementNode.PropertyChanged -= this.aliasSoftDataElementNode_PropertyChanged;

                        this.aliasedParameters.Remove(parameterMenuItem.DataElementNode.ParameterId);
                    }
                }


                if (!parameterMenuItem.IsParameter)
                {
                    ((MenuItem)parameterMenuItem).PropertyChanged -= this.ParameterMenuManager_PropertyChanged;
                }
                else
                {
                    IMenuItem parentMenu = this.parameterMenuItems.Where(m => m.Id == parameterMenuItem.ParentId).FirstOrDefault();

                }
            }

            // Every item is unregistered from the visibility manager when one is available. Each
            // item must implement IHasIsVisibleProperty, or the foreach cast throws.
            IVisibilityManager1 visibilityManager = ((DeviceParameterSetProvider)this.parameterSetProvider).VisibilityManager as IVisibilityManager1;
            if (visibilityManager != null)
            {
                foreach (IHasIsVisibleProperty item in parameterMenuItems)
                {
                    visibilityManager.RemoveObjectToManage(item);
                }
            }
            // Emptying the list makes the next read of ParameterMenuItems rebuild the whole menu.
            this.parameterMenuItems.Clear();
        }

        public void SetReGenerateMenuFlag()
        {
            ResetMenuItems();

            // Listeners bound to TopLevelMenuItems will read it again, and that read triggers the
            // rebuild.
            OnPropertyChanged("TopLevelMenuItems");
        }

        public bool AddMenuItem(IMenuItem menuItem)
        {
            throw new NotImplementedException();
        }

        public IMenuItem NewMenuItem(string name, int? parentId)
        {
            throw new NotImplementedException();
        }

        public IMenuItem NewParameterMenuItem(int? parentId, int parameterTag)
        {
            throw new NotImplementedException();
        }

        public bool RemoveMenuItem(IMenuItem menuItem)
        {
            throw new NotImplementedException();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local so that an unsubscription between the null check
            // and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
