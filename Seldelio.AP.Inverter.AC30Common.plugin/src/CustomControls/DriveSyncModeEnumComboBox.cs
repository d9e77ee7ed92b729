/*
 * A ComboBox whose constructor fills it with every DriveSyncMode value, in the order
 * Enum.GetValues returns them.
 */
using Seldelio.AP.Common;
using System;
using System.Windows.Controls;

namespace Seldelio.AP.Inverter.AC30Common.plugin.CustomControls
{
	public class DriveSyncModeEnumComboBox : ComboBox
	{
		public DriveSyncModeEnumComboBox()
		{
			ItemsSource = Enum.GetValues(typeof(DriveSyncMode));
		}
	}
}
