/*
 * Converts between Visibility and bool in either direction. Inverted decides which way Convert
 * goes, with ConvertBack doing the reverse, and Not flips the logical sense of both mappings.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Resources
{
    public class VisToBool : IValueConverter
    {
        private bool _inverted = false;
        private bool _not = false;

        public bool Inverted
        {
            get
            {
                return _inverted;
            }
            set
            {
                _inverted = value;
            }
        }

        public bool Not
        {
            get { return _not; }
            set { _not = value; }
        }

        private object VisibilityToBool(object value)
        {
            // Only Visible counts as true, so Hidden and Collapsed both give false before Not is
            // applied. A non-Visibility input returns UnsetValue so the binding uses its fallback.
            if (!(value is Visibility)) return DependencyProperty.UnsetValue;

            return (Visibility)value == Visibility.Visible ^ Not;
        }

        private object BoolToVisibility(object value)
        {
            if (!(value is bool)) return DependencyProperty.UnsetValue;
            
            // With Not set, false shows the element and true collapses it. The result is only ever
            // Visible or Collapsed, never Hidden.
            return (bool)value ^ Not ? Visibility.Visible : Visibility.Collapsed;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Inverted ? BoolToVisibility(value) : VisibilityToBool(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Inverted ? VisibilityToBool(value) : BoolToVisibility(value);
        }
    }
}
