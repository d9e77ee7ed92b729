/*
 * A ComboBox whose constructor fills it with ParameterType values found by reflection. It reads
 * each public static field of ParameterType and casts the field's value to ParameterType. The
 * items appear in the order GetFields returns the fields.
 */
using Seldelio.AP.Common.SoftParameters;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Controls;

namespace Seldelio.AP.Inverter.AC30Common.plugin.CustomControls
{
    public class ParameterTypeEnumComboBox : ComboBox
    {
        public ParameterTypeEnumComboBox()
        {
            Type type = typeof(ParameterType);

            FieldInfo[] fieldInfoArray =
                type.GetFields(BindingFlags.Static | BindingFlags.Public);

            List<ParameterType> parameterTypes = new List<ParameterType>();

            foreach (FieldInfo fi in fieldInfoArray)
            {
                // GetValue takes null because the fields are static and need no instance. A public
                // static field of any other type would make this cast throw in the constructor.
                ParameterType parameterType = (ParameterType)fi.GetValue(null);
                parameterTypes.Add(parameterType);
            }


            ItemsSource = parameterTypes;

        }
    }
}
