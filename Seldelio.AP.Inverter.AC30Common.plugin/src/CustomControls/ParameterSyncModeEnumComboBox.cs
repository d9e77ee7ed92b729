/*
 * A ComboBox whose constructor fills it with every ParameterSyncMode value, in the order
 * Enum.GetValues returns them.
 */
using Seldelio.AP.Common;
using System;
using System.Windows.Controls;

namespace Seldelio.AP.Inverter.AC30Common.plugin.CustomControls
{
	public class ParameterSyncModeEnumComboBox : ComboBox
	{
		public ParameterSyncModeEnumComboBox()
		{
			ItemsSource = Enum.GetValues(typeof(ParameterSyncMode));

		}
	}
}
