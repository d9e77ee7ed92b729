using System.Linq;
using System;
using Seldelio.AP.Common;
using Seldelio.AP.Common.SoftParameters;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    /// <summary>
    /// Wraps a data element node with the display name used for a function block pin, either the
    /// caller's override name or the node's default name.
    /// </summary>
    public class NameOverrideWrapper : INameOverrideWrapper
    {
        public bool IsChildElement { get; set; }
        public IDataElementNode6 Node { get; set; }
        public string Name { get; set; }

        public NameOverrideWrapper(IDataElementNode6 node, string name, bool overrideName, bool isChildElement)
        {
            Node = node;

            // The override applies only when a non-empty name is given and overriding is
            // requested; otherwise the default name is read from the node.
            if (!string.IsNullOrEmpty(name) & overrideName)
            {
                Name = name;
            }
            else
            {
                //display english by default
                SetEnglishName(node);
            }


            IsChildElement = isChildElement;
        }

        /// <summary>
        /// A null node leaves Name null. Any reflection failure keeps Name as node.VisibleName, so
        /// the name always falls back to the visible name.
        /// </summary>
        private void SetEnglishName(IDataElementNode6 node)
        {
            var indexString = string.Empty;

            if (node != null)
            {
                Name = node.VisibleName;
                if (Name.Contains("["))
                {
                    // Keeps the index suffix of an array element so it can be added back to the
                    // default name, e.g. "Gain[2]" gives "[2]".
                    indexString = "[" + Name.Split(new char[] { '[' })[1];
                }

                try
                {

                    // Use reflection to get DataElementBase (where translateable VisibleName is stored)
                    var dataElementProperty = node.DataElement.GetType().GetProperty("DataElementBase", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);

                    //DataElementBase exists: use it
                    if (dataElementProperty != null)
                    {
                        var dataElementBase = dataElementProperty.GetValue(node.DataElement, null);
                        var visibleNameProperty = dataElementBase.GetType().GetProperty("VisibleNameDefault", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                        // Adds the saved index suffix back, so "Gain[2]" stays "Gain[2]" when the
                        // default text replaces the visible name.
                        Name = visibleNameProperty.GetValue(dataElementBase, null).ToString() + indexString;
                    }
                    else
                    {
                        //DataElementBase doesnt exist: this is an enum or bitfield
                        dataElementProperty = node.DataElement.GetType().GetProperty("VisibleNameDefault", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                        Name = dataElementProperty.GetValue(node.DataElement, null).ToString() + indexString;
                    }
                }
                catch
                { }
            }
        }
    }
}
