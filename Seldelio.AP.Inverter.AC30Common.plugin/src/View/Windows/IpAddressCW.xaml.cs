using System.Net;
using System.Windows;

namespace Seldelio.AP.Inverter.AC30Common.plugin.View.Windows
{
    /// <summary>
    /// Asks for the IP address of a drive; OK is accepted only for a valid address.
    /// </summary>
    public partial class IpAddressCW : Window
    {
        public IpAddressCW(string title, string defaultIp)
        {
            InitializeComponent();
            Title = title;
            IpAddressText.Text = defaultIp;
        }

        public IPAddress IpAddress { get; private set; }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            IPAddress address;
            if (IPAddress.TryParse(IpAddressText.Text, out address))
            {
                IpAddress = address;
                DialogResult = true;
            }
        }
    }
}
