/*
 * A ComboBox whose constructor fills it with ViewLevel values. It reads every public static field
 * of ViewLevel through reflection and casts each value to ViewLevel. The items follow the order
 * GetFields returns.
 */
using Seldelio.AP.Common;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Controls;

namespace Seldelio.AP.Inverter.AC30Common.plugin.CustomControls
{
    public class ViewLevelEnumComboBox : ComboBox
    {
        public ViewLevelEnumComboBox()
        {
            Type type = typeof(ViewLevel);

            FieldInfo[] fieldInfoArray =
                type.GetFields(BindingFlags.Static | BindingFlags.Public);

            List<ViewLevel> viewLevels = new List<ViewLevel>();

            foreach (FieldInfo fi in fieldInfoArray)
            {
                // GetValue takes null because the fields are static. A public static field of
                // another type would make this cast throw during construction.
                ViewLevel viewLevel = (ViewLevel)fi.GetValue(null);
                viewLevels.Add(viewLevel);
            }


            ItemsSource = viewLevels;
        }
    }
}
