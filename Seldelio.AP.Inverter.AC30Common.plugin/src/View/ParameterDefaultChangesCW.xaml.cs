using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Runtime.InteropServices;
using Seldelio.Common.Interfaces;

namespace Seldelio.AP.Inverter.AC30Common.plugin.View
{
    /// <summary>
    /// Interaction logic for ParameterDefaultChangesCW.xaml
    /// </summary>
    public partial class ParameterDefaultChangesCW : Window
    {
        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;

        private IRequestCloseViewModel vm;

        public ParameterDefaultChangesCW()
        {
            this.InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.Loaded += this.ParameterDefaultChangesCW_Loaded;
        }

        // Remove the close button from the window 
        private void ParameterDefaultChangesCW_Loaded(object sender, RoutedEventArgs e)
        {
            var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            // Clearing WS_SYSMENU from the style removes the system menu and with it the close
            // button. The window then closes through RequestClose.
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);

            // Adjust the Y position so more of the window is displayed on the 4K screen (otherwise the bottom is cutoff and can't see the "Sync Parameters" button)
            this.WindowStartupLocation = WindowStartupLocation.Manual;
            // Halves whatever Top holds when Loaded runs; for example, 600 becomes 300.
            this.Top = this.Top * 0.5;

            // Hook up event handler so we can close the window from the ChangesContoller
            if (this.vm == null)
            {
                // Loaded can fire more than once, and the null check keeps RequestClose from being
                // subscribed twice.
                this.vm = this.DataContext as IRequestCloseViewModel;

                if (this.vm != null)
                {
                    this.vm.RequestClose += ParameterDefaultChangesCW_RequestClose;
                }
            }
        }

        private void ParameterDefaultChangesCW_RequestClose(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ExpandFirstGroup(ListView listView)
        {
            try
            {
                // Takes the first StackPanel found and treats its children as the group items. If
                // any element is missing, the exception is swallowed and the group stays
                // collapsed.
                var stackPanel = (StackPanel)GetDescendantByType(listView, typeof(StackPanel));
                var groupItem = stackPanel.Children[0] as GroupItem;
                var expander = (Expander)GetDescendantByType(groupItem, typeof(Expander));
                expander.IsExpanded = true;
            }
            catch
            {
            }
        }

        private void ExpandSecondGroup(ListView listView)
        {
            try
            {
                var stackPanel = (StackPanel)GetDescendantByType(listView, typeof(StackPanel));
                // With fewer than two groups the index throws and nothing is expanded.
                var groupItem = stackPanel.Children[1] as GroupItem;
                var expander = (Expander)GetDescendantByType(groupItem, typeof(Expander));
                expander.IsExpanded = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the first descendant element of a parent element which matches a given type.
        /// 
        /// This method recursively searches the visual tree for the first element of the given type.
        /// </summary>
        /// <param name="element">The parent element to search through.</param>
        /// <param name="type">The type of element to look for.</param>
        /// <returns>The first child element which was of the given type. null if none found.</returns>
        public static Visual GetDescendantByType(Visual element, Type type)
        {
            if (element == null) return null;
            // Matches the exact type only; subclasses of the given type are not returned.
            if (element.GetType() == type) return element;
            Visual foundElement = null;
            // Applying the template first puts template children into the visual tree before they
            // are searched.
            if (element is FrameworkElement)
                (element as FrameworkElement).ApplyTemplate();
            // The search is depth-first with children in order, so the first match in that walk is
            // returned.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                Visual visual = VisualTreeHelper.GetChild(element, i) as Visual;
                foundElement = GetDescendantByType(visual, type);
                if (foundElement != null)
                    break;
            }
            return foundElement;
        }

    }
}
