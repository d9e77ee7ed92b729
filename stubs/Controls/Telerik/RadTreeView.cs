// Stand-in for Telerik's RadTreeView and RadTreeViewItem (Telerik.Windows.Controls): a WPF tree
// view with a bindable selected item, the selected item's container, and a selection change that
// its handler may refuse before it takes effect.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A tree view whose <see cref="SelectedItem"/> can be bound both ways. Before a selection made
    /// in the tree takes effect, <see cref="PreviewSelectionChanged"/> is raised; when a handler marks
    /// it handled, the previous selection stays.
    /// </summary>
    public class RadTreeView : TreeView
    {
        /// <summary>The routed event raised before the selection changes.</summary>
        public static readonly RoutedEvent PreviewSelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "PreviewSelectionChanged", RoutingStrategy.Direct, typeof(SelectionChangedEventHandler), typeof(RadTreeView));

        /// <summary>The selected data item, bound both ways by default.</summary>
        public static new readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            "SelectedItem", typeof(object), typeof(RadTreeView),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemPropertyChanged));

        private bool syncing;

        /// <summary>Raised before a selection made in the tree takes effect.</summary>
        public event SelectionChangedEventHandler PreviewSelectionChanged
        {
            add { this.AddHandler(PreviewSelectionChangedEvent, value); }
            remove { this.RemoveHandler(PreviewSelectionChangedEvent, value); }
        }

        /// <summary>Gets or sets the selected data item.</summary>
        public new object SelectedItem
        {
            get { return this.GetValue(SelectedItemProperty); }
            set { this.SetValue(SelectedItemProperty, value); }
        }

        /// <summary>Gets the container of the selected item, or null when it is not generated.</summary>
        public RadTreeViewItem SelectedContainer => FindContainer(this, this.SelectedItem);

        /// <inheritdoc/>
        protected override DependencyObject GetContainerForItemOverride() => new RadTreeViewItem();

        /// <inheritdoc/>
        protected override bool IsItemItsOwnContainerOverride(object item) => item is RadTreeViewItem;

        /// <inheritdoc/>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            this.Prepare((RadTreeViewItem)element, item);
        }

        /// <summary>
        /// Joins a new container to the tree and selects it when it holds the selected item.
        /// </summary>
        internal void Prepare(RadTreeViewItem container, object item)
        {
            container.Tree = this;
            if (item != null && Equals(item, this.SelectedItem))
            {
                this.syncing = true;
                container.IsSelected = true;
                this.syncing = false;
            }
        }

        /// <inheritdoc/>
        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            if (!this.syncing && !Equals(e.NewValue, this.SelectedItem))
            {
                var args = new SelectionChangedEventArgs(
                    PreviewSelectionChangedEvent,
                    this.SelectedItem == null ? new object[0] : new[] { this.SelectedItem },
                    e.NewValue == null ? new object[0] : new[] { e.NewValue });
                this.RaiseEvent(args);
                if (args.Handled)
                {
                    this.ShowSelection(e.NewValue, this.SelectedItem);
                }
                else
                {
                    this.SelectedItem = e.NewValue;
                }
            }

            base.OnSelectedItemChanged(e);
        }

        private static void OnSelectedItemPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RadTreeView)d).ShowSelection(e.OldValue, e.NewValue);
        }

        private static RadTreeViewItem FindContainer(ItemsControl parent, object item)
        {
            if (item == null)
            {
                return null;
            }

            foreach (object child in (IEnumerable)parent.Items)
            {
                if (parent.ItemContainerGenerator.ContainerFromItem(child) is RadTreeViewItem container)
                {
                    if (Equals(child, item))
                    {
                        return container;
                    }

                    RadTreeViewItem found = FindContainer(container, item);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }

        private void ShowSelection(object oldItem, object newItem)
        {
            this.syncing = true;
            try
            {
                RadTreeViewItem oldContainer = FindContainer(this, oldItem);
                if (oldContainer != null)
                {
                    oldContainer.IsSelected = false;
                }

                RadTreeViewItem newContainer = FindContainer(this, newItem);
                if (newContainer != null)
                {
                    newContainer.IsSelected = true;
                }
            }
            finally
            {
                this.syncing = false;
            }
        }
    }

    /// <summary>
    /// An item of a <see cref="RadTreeView"/>.
    /// </summary>
    public class RadTreeViewItem : TreeViewItem
    {
        /// <summary>Gets the tree the item stands in.</summary>
        internal RadTreeView Tree { get; set; }

        /// <inheritdoc/>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            this.Tree?.Prepare((RadTreeViewItem)element, item);
        }

        /// <inheritdoc/>
        protected override DependencyObject GetContainerForItemOverride() => new RadTreeViewItem();

        /// <inheritdoc/>
        protected override bool IsItemItsOwnContainerOverride(object item) => item is RadTreeViewItem;
    }
}
