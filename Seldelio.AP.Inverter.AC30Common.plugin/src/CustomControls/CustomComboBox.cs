/*
 * A ComboBox that adds one dependency property, ListViewItemSource, which holds any IEnumerable.
 * It also points its default style key at its own type, so its look comes from a style keyed to
 * CustomComboBox rather than to ComboBox.
 */
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Seldelio.AP.Inverter.AC30Common.plugin.CustomControls
{
    public class CustomComboBox : ComboBox
    {
        /// <summary>
        /// Registered with null metadata, so the property defaults to null and has no change
        /// callback.
        /// </summary>
        public static readonly DependencyProperty ListViewItemSourceProperty =
                DependencyProperty.Register("ListViewItemSource", typeof(IEnumerable), typeof(CustomComboBox), null);

        [Category("ListViewItemSource")]
        public IEnumerable ListViewItemSource
        {
            get
            {
                return (IEnumerable)GetValue(ListViewItemSourceProperty);
            }
            set
            {
                SetValue(ListViewItemSourceProperty, value);
            }
        }

        public CustomComboBox()
        {
            DefaultStyleKey = typeof(CustomComboBox);
        }
    }
}
