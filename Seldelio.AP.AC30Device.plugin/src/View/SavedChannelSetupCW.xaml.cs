using System.Windows;

namespace Seldelio.AP.AC30Device.plugin.View
{
    /// <summary>
    /// Lists the saved channel setups to pick one to apply, or to delete.
    /// </summary>
    public partial class SavedChannelSetupCW : Window
    {
        public SavedChannelSetupCW()
        {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
