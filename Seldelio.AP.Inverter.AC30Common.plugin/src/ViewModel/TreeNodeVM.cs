/*
 * Base class for browser tree nodes. Each node holds its Id, a parent link fixed at construction
 * and a list of children, and raises PropertyChanged when its expansion or visibility is set.
 */
using Seldelio.AP.Common.ParameterTreeBrowser;
using System.Collections.Generic;
using System.ComponentModel;

namespace Seldelio.AP.Inverter.AC30Common.plugin.ViewModel
{
    public abstract class TreeNodeVM : ITreeNode, INotifyPropertyChanged
    {
        private bool isExpanded;

        public abstract string NodeType { get; }

        public List<ITreeNode> Children { get; set; }
        public int Id { get; private set; }
        public bool IsExpanded
        {
            get => isExpanded;
            set
            {
                isExpanded = value;
                // Notifies on every set, even when the value doesn't change.
                OnPropertyChanged("IsExpanded");
            }
        }
        public string Name { get; set; }
        public ITreeNode ParentNode { get; private set; }
        public bool ShowTreeItem
        {
            get => showTreeItem;
            set
            {
                showTreeItem = value;
                OnPropertyChanged("ShowTreeItem");
            }
        }

        /// <summary>
        /// Nodes start visible, so a newly built tree shows everything until a filter runs.
        /// </summary>
        private bool showTreeItem = true;

        public TreeNodeVM(int id, ITreeNode parentNode)
        {
            Children = new List<ITreeNode>();
            Id = id;
            ParentNode = parentNode;
        }

        /// <summary>
        /// Only appends to Children. The child's ParentNode stays whatever its constructor was
        /// given, so ancestor walks follow that argument, not this call.
        /// </summary>
        public void Add(ITreeNode treeNode)
        {
            Children.Add(treeNode);
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler) handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
