using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Seldelio.AP.Scope.Plugin.Resources
{
    /// <summary>
    /// Converts between boolean values and Visibility values.
    /// True maps to Visibility.Visible, False maps to Visibility.Collapsed.
    /// </summary>
    public class VisToBool : IValueConverter
    {
        /// <summary>
        /// Gets or sets whether the conversion logic is inverted.
        /// </summary>
        public bool Inverted { get; set; } = false;
        
        /// <summary>
        /// Gets or sets whether the result should be negated (NOT).
        /// </summary>
        public bool Not { get; set; } = false;

        private object VisibilityToBool(object value)
        {
            // Anything that is not a Visibility yields UnsetValue, so the binding falls back to
            // its default instead of receiving a wrong bool.
            if (!(value is Visibility)) return DependencyProperty.UnsetValue;
            // Only Visible counts as true, so both Hidden and Collapsed give false; Not flips the
            // result, e.g. Collapsed with Not set gives true.
            return ((Visibility)value == Visibility.Visible) ^ Not;
        }
        private object BoolToVisibility(object value)
        {
            // A null source is treated as false and collapses the element; with Not set it still
            // collapses, because the negation is never applied here.
            if (value == null) return Visibility.Collapsed;
            if (!(value is Boolean)) return DependencyProperty.UnsetValue;
            // Not is applied before mapping, so true with Not set gives Collapsed, and false with
            // Not set gives Visible.
            return (bool)value ^ Not ? Visibility.Visible : Visibility.Collapsed;
        }



        /// <summary>
        /// Converts a value to type while keeping truth.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // With Inverted false the source is expected to be a Visibility and the target a bool;
            // setting Inverted swaps the two directions.
            if (!Inverted) return VisibilityToBool(value);
            else return BoolToVisibility(value);
        }

        /// <summary>
        /// Converts a value back to type while keeping truth.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!Inverted) return BoolToVisibility(value);
            else return VisibilityToBool(value);
        }


    }
}
