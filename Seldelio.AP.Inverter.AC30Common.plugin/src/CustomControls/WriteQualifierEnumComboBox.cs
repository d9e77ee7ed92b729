/*
 * A ComboBox whose constructor builds a List of WriteQualifier from the public static fields found
 * by reflection on WriteLevel. It casts each field's value to WriteQualifier and lists the items
 * in the order GetFields returns.
 */
using Seldelio.AP.Common.SoftParameters;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Controls;

namespace Seldelio.AP.Inverter.AC30Common.plugin.CustomControls
{
    public class WriteQualifierEnumComboBox : ComboBox
    {
        public WriteQualifierEnumComboBox()
        {
            Type type = typeof(WriteLevel);

            FieldInfo[] fieldInfoArray =
                    type.GetFields(BindingFlags.Static | BindingFlags.Public);

            List<WriteQualifier> writeQualifiers = new List<WriteQualifier>();

            foreach (FieldInfo fi in fieldInfoArray)
            {
                // GetValue takes null because the fields are static. Any value that is not a
                // WriteQualifier makes this cast throw in the constructor.
                WriteQualifier writeQualifier = (WriteQualifier)fi.GetValue(null);
                writeQualifiers.Add(writeQualifier);
            }


            ItemsSource = writeQualifiers;

        }
    }
}
