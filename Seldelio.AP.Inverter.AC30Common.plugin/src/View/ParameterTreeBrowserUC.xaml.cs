namespace Seldelio.AP.Inverter.AC30Common.plugin.View
{
    using System.Windows;
    using System.Windows.Controls;
    using Seldelio.AP.Inverter.AC30Common.plugin.ViewModel;
    using Telerik.Windows.Controls;

    /// <summary>
    /// Interaction logic for ParameterTreeBrowserUC.xaml.
    /// </summary>
    public partial class ParameterTreeBrowserUC
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterTreeBrowserUC"/> class.
        /// </summary>
        public ParameterTreeBrowserUC()
        {
            this.InitializeComponent();
            Loaded += new RoutedEventHandler(ParameterTreeBrowserUC_Loaded);
        }

        private void ParameterTreeBrowserUC_Loaded(object sender, RoutedEventArgs e)
        {
            // When the tree loads with a selection already made, it is scrolled into view.
            RadTreeViewItem selectedContainer = this.tvMain.SelectedContainer;
            if (selectedContainer != null)
            {
                selectedContainer.BringIntoView();
            }
        }

        private void RadTreeView_PreviewSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0 && e.AddedItems[0] is ParameterTreeNodeVM)
            {
                // Only parameter nodes may become the selection.
                e.Handled = false;
            }
            else if (e.AddedItems.Count > 0 && e.AddedItems[0] is ParameterSectionTreeNodeVM)
            {
                ((ParameterSectionTreeNodeVM)e.AddedItems[0]).IsExpanded = !((ParameterSectionTreeNodeVM)e.AddedItems[0]).IsExpanded;
                e.Handled = true;
            }
            else
            {
                // Any other item, or a change that adds nothing, is suppressed so the current
                // selection stays.
                e.Handled = true;
            }
        }
    }
}
