using System.Windows.Controls;

namespace Seldelio.AP.AC30Device.plugin.View
{
    /// <summary>
    /// The device page: the drives of the network, the drive scope and the drive firmware, bound
    /// to <see cref="Seldelio.AP.AC30Device.plugin.ViewModel.AC30DeviceVM"/>.
    /// </summary>
    public partial class AC30DeviceUC : UserControl
    {
        public AC30DeviceUC()
        {
            this.InitializeComponent();
        }
    }
}
