using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Linq;
using Seldelio.AP.Common;
using System.Xml.Schema;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    /// <summary>
    /// Serialises by writing each MenuItem's own XML, in list order, under a single
    /// ParameterMenuItems root.
    /// </summary>
    [XmlRoot("ParameterMenuItems")]
    public class ParameterMenuItems : List<MenuItem>
    {
        public ParameterMenuItems()
        { }


        public XElement ToXml()
        {
            XElement xRoot = new XElement("ParameterMenuItems");

            foreach (MenuItem mi in this)
            {
                xRoot.Add(mi.ToXml());
            }

            return xRoot;
        }
    }
}
