/*
 * Maps one parameter's custom settings, all held as strings, to XML attributes of a
 * CustomParameterData element. The settings can be filled by XmlSerializer, and ToXml builds the
 * same element by hand through reflection.
 */
#region Using directives

using System.Xml;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.Serialization;

#endregion Using directives

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    /// <summary>
    /// Every property is a string. A flag such as isPassword therefore carries whatever text the
    /// XML held, and nothing here parses or checks it.
    /// </summary>
    [System.Serializable]
    public class CustomParameterData
    {

        [XmlAttribute()]
        public string validityRuleId { get; set; }

        [XmlAttribute()]
        public string viewLevel { get; set; }

        [XmlAttribute()]
        public string saveLevel { get; set; }

        [XmlAttribute()]
        public string writeLevel { get; set; }

        [XmlAttribute()]
        public string disabledWriteMask { get; set; }

        [XmlAttribute()]
        public string isPassword { get; set; }

        [XmlAttribute()]
        public string isIpAddress { get; set; }

        [XmlAttribute()]
        public string isPref { get; set; }

        [XmlAttribute()]
        public string isBitfield { get; set; }

        [XmlAttribute()]
        public string isReserved { get; set; }

        [XmlAttribute()]
        public string isAutotune { get; set; }

        [XmlAttribute()]
        public string precision { get; set; }

        [XmlAttribute()]
        public string cloneCategory { get; set; }

        [XmlAttribute()]
        public string bitfieldDefault { get; set; }

        [XmlAttribute()]
        public string arrayTypeDefault { get; set; }

        public XElement ToXml()
        {
            var parameterData = new XElement("CustomParameterData");
            // Reflection visits every public property, so a property added later appears in the
            // output automatically, named exactly as the property. The order of the attributes
            // follows whatever order GetProperties returns.
            foreach (var property in GetType().GetProperties())
            {
                // Properties that are null are left out entirely, so an unset setting produces no
                // attribute at all. An empty string still produces an attribute with an empty
                // value.
                if (property.GetValue(this, null) != null)
                    parameterData.Add(new XAttribute(property.Name, property.GetValue(this, null)));
            }

            return parameterData;
        }
    }
}
