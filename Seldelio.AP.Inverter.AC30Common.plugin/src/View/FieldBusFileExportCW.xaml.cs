/*
 * Code-behind for a modal dialog that only reports confirm or cancel. The OK button and the Return
 * key set DialogResult to true, while the Cancel button and the Escape key go through CloseWindow
 * to set it to false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Seldelio.AP.Inverter.AC30Common.plugin;


namespace Seldelio.AP.Inverter.AC30Common.plugin.View
{
    /// <summary>
    /// Interaction logic for FieldBusFileExportCW.xaml
    /// </summary>
    public partial class FieldBusFileExportCW : Window
    {
        public FieldBusFileExportCW()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Escape and Return are checked separately, and any other key leaves the dialog open.
        /// </summary>
        private void NewEditNeedCW_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                CloseWindow();
            }
            if (e.Key == Key.Return)
            {
                // Setting DialogResult closes a window opened with ShowDialog and makes that call
                // return the value.
                DialogResult = true;
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }

        /// <summary>
        /// Close the dialog without confirming
        /// </summary>
        private void CloseWindow()
        {
            DialogResult = false;
        }
    }
}
