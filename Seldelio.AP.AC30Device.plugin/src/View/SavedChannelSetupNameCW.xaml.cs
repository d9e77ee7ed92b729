using System.Windows;

namespace Seldelio.AP.AC30Device.plugin.View
{
    /// <summary>
    /// Asks for the name a channel setup is saved under; OK is accepted only for a name that is
    /// not empty.
    /// </summary>
    public partial class SavedChannelSetupNameCW : Window
    {
        public SavedChannelSetupNameCW(string defaultName)
        {
            InitializeComponent();
            ChannelSetupNameText.Text = defaultName;
        }

        public string ChannelSetupName { get; private set; }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(ChannelSetupNameText.Text))
            {
                ChannelSetupName = ChannelSetupNameText.Text.Trim();
                DialogResult = true;
            }
        }
    }
}
