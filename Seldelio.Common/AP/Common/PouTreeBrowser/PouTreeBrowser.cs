using System;
using System.Collections.Generic;
using System.ComponentModel;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Objects;

namespace Seldelio.AP.Common.PouTreeBrowser
{
    /// <summary>
    /// An item of the POU tree: a POU, a global variable list, a variable or an array element.
    /// </summary>
    public interface IPouTreeItem
    {
        string InstanceName { get; set; }

        string InstanceType { get; set; }

        string Comment { get; set; }

        string POUType { get; set; }

        string KindOfCall { get; set; }

        string ImplementationType { get; set; }

        IPouTreeItem TreeParentItem { get; set; }

        IPouTreeItem PouParentItem { get; set; }

        bool HideColonSeparator { get; set; }

        List<IPouTreeItem> Items { get; }
    }

    /// <summary>
    /// What every POU tree item holds: its names, its parents in the tree and its child items.
    /// </summary>
    public abstract class BasePouTreeItem : IPouTreeItem, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected List<IPouTreeItem> items = new List<IPouTreeItem>();

        public string InstanceName { get; set; }

        public string InstanceType { get; set; }

        public string Comment { get; set; }

        public string POUType { get; set; }

        public string KindOfCall { get; set; }

        public string ImplementationType { get; set; }

        public IPouTreeItem TreeParentItem { get; set; }

        public IPouTreeItem PouParentItem { get; set; }

        public bool HideColonSeparator { get; set; }

        public List<IPouTreeItem> Items => this.items;

        /// <summary>The IEC class of the item's type, in capitals.</summary>
        public string InstanceClass { get; set; }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>The object of the given name below the parent object, searched depth first.</summary>
        protected IMetaObjectStub GetMetaObjectByName(IMetaObjectStub parent, string name)
        {
            if (parent == null)
            {
                return null;
            }
            foreach (Guid childGuid in parent.SubObjectGuids)
            {
                IMetaObjectStub child = SystemInstances.ObjectMgr.GetMetaObjectStub(parent.ProjectHandle, childGuid);
                if (string.Equals(child.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return child;
                }
                child = GetMetaObjectByName(child, name);
                if (child != null)
                {
                    return child;
                }
            }
            return null;
        }

        public override string ToString()
        {
            return HideColonSeparator ? InstanceType : InstanceName + " : " + InstanceType;
        }
    }
}
