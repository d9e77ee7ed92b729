using System.Windows;

namespace Seldelio.AP.Inverter.AC30Common.plugin.View
{
    /// <summary>
    /// Asks the user for one line of text, starting from a default.
    /// </summary>
    public partial class TextBoxDialogCW : Window
    {
        public TextBoxDialogCW(string title, string defaultText)
        {
            InitializeComponent();
            Title = title;
            ResponseTextBox.Text = defaultText;
        }

        /// <summary>The text the user confirmed with OK.</summary>
        public string ResponseText { get; private set; }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            ResponseText = ResponseTextBox.Text;
            DialogResult = true;
        }
    }
}
