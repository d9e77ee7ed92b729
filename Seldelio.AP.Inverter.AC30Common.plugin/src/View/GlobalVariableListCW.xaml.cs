using System.Windows;

namespace Seldelio.AP.Inverter.AC30Common.plugin.View
{
    /// <summary>
    /// Shows the application's global variable lists and their variables, to create and delete
    /// both.
    /// </summary>
    public partial class GlobalVariableListCW : Window
    {
        public GlobalVariableListCW()
        {
            InitializeComponent();
        }
    }
}
