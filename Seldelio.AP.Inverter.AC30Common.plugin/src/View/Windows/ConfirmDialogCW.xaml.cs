using System.Windows;

namespace Seldelio.AP.Inverter.AC30Common.plugin.View
{
    /// <summary>
    /// Asks the user to confirm; the dialog result is true for Yes and false for No.
    /// </summary>
    public partial class ConfirmDialogCW : Window
    {
        public ConfirmDialogCW(string title, string message)
        {
            InitializeComponent();
            Title = title;
            MessageText.Text = message;
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
