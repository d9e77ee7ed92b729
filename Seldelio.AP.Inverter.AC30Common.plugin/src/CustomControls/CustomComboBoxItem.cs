/*
 * A ComboBoxItem that keeps the stock ComboBoxItem style and selects itself whenever it receives
 * keyboard focus.
 */
using System.Windows;
using System.Windows.Controls;

namespace Seldelio.AP.Inverter.AC30Common.plugin.CustomControls
{
	public class CustomComboBoxItem : ComboBoxItem
	{
		public CustomComboBoxItem()
		{
			DefaultStyleKey = typeof(ComboBoxItem);
		}

		protected override void OnGotFocus(RoutedEventArgs e)
		{
			base.OnGotFocus(e);
			// Moving focus through the items therefore changes the selection as it goes.
			IsSelected = true;
		}
	}
}
