using System.Collections.Generic;
using System.Xml.Serialization;
using Seldelio.AP.Common;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    /// <summary>
    /// A page of the set-up wizard, or a parameter on a page, read from the device's WizardItems.
    /// </summary>
    [XmlRoot("WizardItem")]
    public class WizardItem
    {
        [XmlAttribute("id")]
        public int Id { get; set; }

        [XmlAttribute("index")]
        public int Index { get; set; }

        [XmlAttribute("parentId")]
        public int ParentId { get; set; } = -1;

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("isWizardPage")]
        public bool IsWizardPage { get; set; }

        [XmlAttribute("parameterTag")]
        public long ParameterTag { get; set; }

        [XmlIgnore]
        public IDataElementNode DataElementNode { get; set; }
    }

    /// <summary>A page of the set-up wizard and its parameters.</summary>
    public class WizardPage : IWizardPage
    {
        public string Name { get; set; }

        public List<IDataElementNode> Parameters { get; } = new List<IDataElementNode>();
    }
}
