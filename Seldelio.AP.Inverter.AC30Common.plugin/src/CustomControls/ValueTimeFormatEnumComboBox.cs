/*
 * A ComboBox whose constructor lists TimeFormat values by reading every public static field of
 * TimeFormat through reflection. The items follow the order GetFields returns.
 */
using Seldelio.AP.Common.SoftParameters;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Controls;

namespace Seldelio.AP.Inverter.AC30Common.plugin.CustomControls
{
	public class ValueTimeFormatEnumComboBox : ComboBox
	{
		public ValueTimeFormatEnumComboBox()
		{
			Type type = typeof(TimeFormat);

			FieldInfo[] fieldInfoArray =
					type.GetFields(BindingFlags.Static | BindingFlags.Public);

			List<TimeFormat> timeFormats = new List<TimeFormat>();

			foreach (FieldInfo fi in fieldInfoArray)
			{
				// GetValue takes null because the fields are static. A field of another type makes
				// this cast throw.
				TimeFormat timeFormat = (TimeFormat)fi.GetValue(null);
				timeFormats.Add(timeFormat);
			}

			ItemsSource = timeFormats;
		}
	}
}
