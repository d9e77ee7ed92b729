using System.Xml.Serialization;
using System.Collections.Generic;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    /// <summary>
    /// The root element's children deserialize as a plain list of Default entries.
    /// </summary>
    [XmlRoot("Defaults")]
    public class Defaults : List<Default>
    {
    }
}
