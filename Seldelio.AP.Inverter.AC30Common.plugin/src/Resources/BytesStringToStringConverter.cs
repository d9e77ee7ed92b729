/*
 * Turns a byte count into a short size label in binary units (1024 bytes per KB) for a binding;
 * null and the "<DIR>" marker both show "0 KB".
 */
using System;
using System.Windows.Data;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Resources
{
    public class BytesStringToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string ret = "0 KB";
            if (value != null && value.ToString() != "<DIR>")
            {
                double dSize = 0;
                dSize = System.Convert.ToDouble(value);

                // Thresholds are tested from the largest down, so 1536 falls to the KB branch and
                // "{0:##.##}" gives "1.5 KB". Sizes from 1 to 1023 round up to "1 KB", while zero
                // or negative sizes keep "0 KB".
                if (dSize >= 1073741824.0)
                    ret = string.Format("{0:##.##}", dSize / 1073741824.0) + " GB";
                else if (dSize >= 1048576.0)
                    ret = string.Format("{0:##.##}", dSize / 1048576.0) + " MB";
                else if (dSize >= 1024.0)
                    ret = string.Format("{0:##.##}", dSize / 1024.0) + " KB";
                else if (dSize > 0 && dSize < 1024.0)
                    ret = "1 KB";
            }
            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
