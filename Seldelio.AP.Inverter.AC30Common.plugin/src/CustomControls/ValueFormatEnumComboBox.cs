/*
 * A ComboBox whose constructor lists ValueFormat values by reading every public static field of
 * ValueFormat through reflection. The items follow the order GetFields returns.
 */
using Seldelio.AP.Common.SoftParameters;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Controls;

namespace Seldelio.AP.Inverter.AC30Common.plugin.CustomControls
{
	public class ValueFormatEnumComboBox : ComboBox
	{
		public ValueFormatEnumComboBox()
		{
			Type type = typeof(ValueFormat);

			FieldInfo[] fieldInfoArray =
					type.GetFields(BindingFlags.Static | BindingFlags.Public);

			List<ValueFormat> valueFormats = new List<ValueFormat>();

			foreach (FieldInfo fi in fieldInfoArray)
			{
				// GetValue takes null because the fields are static. A field of another type makes
				// this cast throw.
				ValueFormat valueFormat = (ValueFormat)fi.GetValue(null);
				valueFormats.Add(valueFormat);
			}

			ItemsSource = valueFormats;
		}
	}
}
