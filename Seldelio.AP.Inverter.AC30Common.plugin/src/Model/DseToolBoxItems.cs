using System.Collections.Generic;
using _3S.CoDeSys.DeviceObject;
using System.Windows;
using System.Windows.Markup;
using System.Xml.Linq;
using System.Xml.Serialization; 

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    [XmlRoot("DseToolBoxItems")]
    public class DseToolBoxItems : List<DseToolBoxItem>
    {
        public DseToolBoxItems()
        
        {
        }

        /// <summary>
        /// Builds the XML by hand from each item's own ToXml, with DseToolBoxItems as the root,
        /// matching the XmlRoot name.
        /// </summary>
        public XElement ToXml()
        {
            XElement toolBoxItems = new XElement("DseToolBoxItems");
            foreach (DseToolBoxItem item in this)
            {
                toolBoxItems.Add(item.ToXml());
            }
            return toolBoxItems;
        }
    }
}
