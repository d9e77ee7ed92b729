/*
 * Produces the zero-based position of a ListView row as text.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Resources
{
    public class ListViewItemIndexConverter : IValueConverter
    {
        public object Convert(object value, Type TargetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ListViewItem item = (ListViewItem)value;
            // The value must be a ListViewItem hosted by a ListView. The index comes from that
            // list's container generator, which reports -1 for a container it did not generate.
            ListView listView = ItemsControl.ItemsControlFromItemContainer(item) as ListView;
            return listView.ItemContainerGenerator.IndexFromContainer(item).ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
