/*
 * A ComboBox whose items show their Name property, while SelectedValue is taken from their Id
 * property.
 */
using System.Windows.Controls;

namespace Seldelio.AP.Inverter.AC30Common.plugin.CustomControls
{	
	public class ParameterUnitSelectorsComboBox : ComboBox
	{
		public ParameterUnitSelectorsComboBox()
			: base()
		{
			DisplayMemberPath = "Name";
			SelectedValuePath = "Id";
		}
	}
}
