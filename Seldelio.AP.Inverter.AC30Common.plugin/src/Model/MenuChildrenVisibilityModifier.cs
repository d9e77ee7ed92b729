using System;
using System.Collections.Generic;
using System.ComponentModel;
using Seldelio.AP.Common;
using Seldelio.AP.Common.SoftParameters;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    /// <summary>
    /// Hides menu folders that have no visible child menu or visible parameter. Identifiers that
    /// are not tracked are reported visible.
    /// </summary>
    public class MenuChildrenVisibilityModifier : IVisibilityModifier1
    {
        public event EventHandler<VisibilityChangedEventArgs> VisibleChanged;

        private IParameterMenuManager2 parameterMenuManager;

        private Dictionary<long, bool> objectDictionary = new Dictionary<long, bool>();

        public MenuChildrenVisibilityModifier()
        {
        }

        /// <summary>
        /// Joins the modifier to the menu manager of its parameter set, which the parameter set
        /// creates after the modifier.
        /// </summary>
        public void SetParameterMenuManager(IParameterMenuManager2 parameterMenuManager)
        {
            this.parameterMenuManager = parameterMenuManager;
            Initialize();
        }

        /// <summary>
        /// Watches the nodes of the menu manager's parameter menu items.
        /// </summary>
        private void Initialize()
        {
            foreach (var item in parameterMenuManager.ParameterMenuItems)
            {
                if (item.DataElementNode != null)
                {
                    item.DataElementNode.PropertyChanged += DataElementNode_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Any change to IsVisible on a watched node raises VisibleChanged so consumers can query
        /// visibility again.
        /// </summary>
        private void DataElementNode_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsVisible")
            {
                OnVisibleChanged();
            }
        }

        public bool GetIsVisibleForIdentifier(long identifier)
        {
            if (objectDictionary.ContainsKey(identifier))
                return objectDictionary[identifier];
            else return true;
        }

        /// <summary>
        /// Only objects that are both IHasIsVisibleProperty and IMenuItem are tracked. One change
        /// notification is raised after the whole batch rather than one per item.
        /// </summary>
        public void Initialise(IEnumerable<object> objectsToManage)
        {
            if (objectsToManage != null)
            {
                foreach (var item in objectsToManage)
                {
                    if (item is IHasIsVisibleProperty && item is IMenuItem)
                    {
                        AddObjectToManageInternal(item as IHasIsVisibleProperty);
                    }
                }

                OnVisibleChanged();
            }
        }

        /// <summary>
        /// Parameter items are not changed and keep the IsVisible value stored when they were
        /// added.
        /// </summary>
        public void SetIsVisible(IHasIsVisibleProperty objectWithIsVisibleProperty)
        {
            if (objectWithIsVisibleProperty != null)
            {
                try
                {
                    var menuItem = objectWithIsVisibleProperty as IMenuItem;
                    if (menuItem != null)
                    {
                        if (!menuItem.IsParameter)
                        {
                            var visible = false;
                            // A folder is visible if any child menu or parameter node is visible.
                            // A folder with neither is hidden.
                            if (menuItem.MenuChildren.Count > 0)
                            {
                                // The cast to MenuItem throws for other IMenuItem types. The catch
                                // then leaves the earlier stored value unchanged.
                                foreach (MenuItem childMenu in menuItem.MenuChildren)
                                {
                                    if (childMenu.IsVisible)
                                        visible = true;
                                }
                            }
                            
                            foreach (var parameterMenuItem in menuItem.ParameterChildren)
                            {
                                if (parameterMenuItem.DataElementNode != null)
                                {
                                    if (parameterMenuItem.DataElementNode.IsVisible)
                                        visible = true;
                                }
                            }

                            // This writes the dictionary without raising VisibleChanged. Callers
                            // raise it themselves.
                            objectDictionary[objectWithIsVisibleProperty.Identifier] =
                                visible;
                        }
                    }
                }
                catch
                {
                }
            }
        }

        public void AddObjectToManage(IHasIsVisibleProperty objectToManage)
        {
            AddObjectToManageInternal(objectToManage);
            OnVisibleChanged();
        }

        /// <summary>
        /// Adding again overwrites the entry, so duplicate identifiers are allowed. It also
        /// subscribes to the node again, so the handler can run more than once.
        /// </summary>
        private void AddObjectToManageInternal(IHasIsVisibleProperty objectToManage)
        {
            if (objectToManage is IMenuItem)
            {
                if (objectDictionary.ContainsKey(objectToManage.Identifier))
                {
                    objectDictionary[objectToManage.Identifier] = objectToManage.IsVisible;
                }
                else
                {
                    objectDictionary.Add(objectToManage.Identifier, objectToManage.IsVisible);
                }

                if (((IMenuItem)objectToManage).DataElementNode != null)
                {
                    ((IMenuItem)objectToManage).DataElementNode.PropertyChanged += DataElementNode_PropertyChanged;
                }

                SetIsVisible(objectToManage);
            }
        }

        /// <summary>
        /// Removing does not unsubscribe from the node and raises no notification. The identifier
        /// then reports visible by default.
        /// </summary>
        public void RemoveObjectToManage(IHasIsVisibleProperty objectToManage)
        {
            if (objectDictionary.ContainsKey(objectToManage.Identifier))
            {
                objectDictionary.Remove(objectToManage.Identifier);
            }
        }

        private void OnVisibleChanged()
        {
            if (VisibleChanged != null)
            {
                VisibilityChangedEventArgs args = new VisibilityChangedEventArgs();
                VisibleChanged(this, args);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Unsubscribes only through parameterMenuManager's items. Handlers attached in
        /// AddObjectToManageInternal are not removed here.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (parameterMenuManager != null)
            {
                if (parameterMenuManager.ParameterMenuItems != null)
                {
                    foreach (var item in parameterMenuManager.ParameterMenuItems)
                    {
                        if (item.DataElementNode != null)
                        {
                            item.DataElementNode.PropertyChanged -= DataElementNode_PropertyChanged;
                        }
                    }
                }
            }
            this.parameterMenuManager = null;
        }
    }
}
