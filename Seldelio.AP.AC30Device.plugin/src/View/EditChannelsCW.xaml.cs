using System.Windows;
using System.Xml;
using Seldelio.AP.AC30Device.plugin.ViewModel;

namespace Seldelio.AP.AC30Device.plugin.View
{
    /// <summary>
    /// Sets the scope's channel count, each channel's parameter and its appearance; a parameter
    /// picked in the drive's menus becomes the tag to set on the selected channel.
    /// </summary>
    public partial class EditChannelsCW : Window
    {
        public EditChannelsCW()
        {
            InitializeComponent();
        }

        private void DriveMenus_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var parameter = e.NewValue as XmlElement;
            if (parameter != null && parameter.Name == "parameter")
            {
                ((DriveScopeVM)DataContext).SelectedParameterTag = parameter.GetAttribute("pno");
            }
        }
    }
}
