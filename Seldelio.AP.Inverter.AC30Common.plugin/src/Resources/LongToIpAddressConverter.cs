/*
 * Formats an IPv4 address held as an integer into dotted-decimal text, highest byte first; any
 * parse failure yields an empty string.
 */
using System;
using System.Windows.Data;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Resources
{
    public class LongToIpAddressConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string ipString = string.Empty;
            try
            {
                long intIP = long.Parse(value.ToString());
                for (Int32 i = 0; i < 4; i++)
                {
                    Int32 partIp = (Int32)(intIP / Math.Pow(256, (3 - i)));
                    intIP = intIP - (long)(partIp * Math.Pow(256, (3 - i)));
                    if (i == 0)
                        ipString = partIp.ToString();
                    else
                        ipString = ipString + "." + partIp.ToString();
                }
            }
            catch
            {
                //do nothing
            }

            return ipString;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
