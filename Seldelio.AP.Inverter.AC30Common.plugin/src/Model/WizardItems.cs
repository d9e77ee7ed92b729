using System.Collections.Generic;
using System.Xml.Serialization;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    /// <summary>
    /// Root element used when the wizard item list is deserialised.
    /// </summary>
    [XmlRoot("WizardItems")]
    public class WizardItems : List<WizardItem>
    {
        public WizardItems()
        { }
    }
}
