using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using Seldelio.AP.Common;
using System.Timers;

namespace Seldelio.AP.Inverter.AC30Common.plugin.View
{
    /// <summary>
    /// Interaction logic for LoginManagerUC.xaml
    /// </summary>
    public partial class LoginManagerUC : UserControl
    {
        public LoginManagerUC()
        {
            InitializeComponent();
         
        }

        private void TabControl_Loaded(object sender, RoutedEventArgs e)
        {
            var tabControl = sender as TabControl;

            // If there are no tabs or nothing is selected, nothing to do
            if (tabControl == null || tabControl.SelectedIndex == -1)
            {
                return;
            }

            // Get all of the tabs in a collection we can use
            var allTabs = tabControl.Items.Cast<TabItem>().ToList();

            // First tab with Visible, or null when every tab is Hidden or Collapsed.
            var firstVisibleTab = allTabs.FirstOrDefault(t => t.Visibility == Visibility.Visible);

            // Make sure we have a visible tab we can go to before overriding the selection
            if (firstVisibleTab != null && allTabs[tabControl.SelectedIndex].Visibility == Visibility.Collapsed)
            {                
                // Only a Collapsed selection moves. Example: tab 0 selected and collapsed, tab 2
                // first visible, index becomes 2.
                tabControl.SelectedIndex = allTabs.IndexOf(firstVisibleTab);
            }
        }
    }
}
