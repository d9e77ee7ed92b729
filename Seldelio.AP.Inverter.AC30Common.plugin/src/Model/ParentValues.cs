using Seldelio.AP.Common;
using Seldelio.AP.Inverter.AC30Common.plugin.Properties;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    [XmlRoot("ParentValues")]
    public class ParentValues : IParentValues
    {

        /// <summary>
        /// Values is derived from ParentValueDelimitedString, so it is excluded from serialisation.
        /// Only the attribute holding the delimited string is written.
        /// </summary>
        [XmlIgnore]
        public List<object> Values
        {
            get
            {
                return this.values;
            }
        }

        private string parentValueDelimitedString = string.Empty;
        [XmlAttribute("parentValueList")]
        public string ParentValueDelimitedString
        {
            get { return this.parentValueDelimitedString; }
            set
            {

                this.parentValueDelimitedString = value;
                // Each assignment replaces the list with the split parts, kept as strings. An
                // empty string yields one empty entry, and a null value throws.
                this.Values.Clear();
                foreach (string v in this.parentValueDelimitedString.Split(Settings.Default.ParameterValuesDelimiter))
                {
                    this.Values.Add(v);
                }
            }
        }

        private List<object> values = new List<object>();
    }
}
