/*
 * Code-behind for a parameter list window that has no logic of its own beyond loading its XAML
 * layout.
 */
using System.Windows;
using System.Windows.Controls;
using Seldelio.AP.Inverter.AC30Common.plugin;

namespace Seldelio.AP.Inverter.AC30Common.plugin.View
{
    /// <summary>
    /// Interaction logic for ParameterListDialog.xaml
    /// </summary>
    public partial class ParameterListDialog : Window
    {

         public ParameterListDialog()
        {

            InitializeComponent();
        }

     }
}
