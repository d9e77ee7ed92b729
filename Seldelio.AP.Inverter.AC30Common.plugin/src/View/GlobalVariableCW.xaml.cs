using System.Windows;
using Seldelio.AP.Common.Plugin.DriveCustomization.ViewModels;

namespace Seldelio.AP.Inverter.AC30Common.plugin.View
{
    /// <summary>
    /// Asks for a new variable of a global variable list; OK adds it when it is valid.
    /// </summary>
    public partial class GlobalVariableCW : Window
    {
        public GlobalVariableCW()
        {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (((GlobalVariableVM)DataContext).AddVariable())
            {
                DialogResult = true;
            }
        }
    }
}
