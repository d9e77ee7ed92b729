/*
 * Shows an element when its bound value is null and collapses it otherwise; setting Not reverses
 * this so that non-null values are shown. The conversion works in one direction only.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Resources
{
    public class VisToNull : IValueConverter
    {
        private bool _not = false;

        public bool Not
        {
            get { return _not; }
            set { _not = value; }
        }

        private object NullToVisibility(object value)
        {
            // "==" binds tighter than "^", so the null test is made first and then flipped by Not.
            return value == null ^ Not ? Visibility.Visible : Visibility.Collapsed;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return NullToVisibility(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
