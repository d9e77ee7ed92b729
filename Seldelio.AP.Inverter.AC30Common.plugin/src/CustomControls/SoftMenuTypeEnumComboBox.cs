/*
 * A ComboBox whose constructor lists SoftMenuType values by reading every public static field of
 * SoftMenuType through reflection. The items follow the order GetFields returns.
 */
using Seldelio.AP.Common.SoftParameters;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Controls;

namespace Seldelio.AP.Inverter.AC30Common.plugin.CustomControls
{
	public class SoftMenuTypeEnumComboBox : ComboBox
	{
		public SoftMenuTypeEnumComboBox()
		{
			Type type = typeof(SoftMenuType);

			FieldInfo[] fieldInfoArray =
					type.GetFields(BindingFlags.Static | BindingFlags.Public);

			List<SoftMenuType> softMenuTypes = new List<SoftMenuType>();

			foreach (FieldInfo fi in fieldInfoArray)
			{
				// A static field needs no instance, so GetValue takes null. A field of another
				// type makes this cast throw.
				SoftMenuType softMenuType = (SoftMenuType)fi.GetValue(null);
				softMenuTypes.Add(softMenuType);
			}

			ItemsSource = softMenuTypes;
		}
	}
}
