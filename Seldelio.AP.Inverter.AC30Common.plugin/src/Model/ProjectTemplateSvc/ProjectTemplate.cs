using System.Xml.Serialization;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.ProjectTemplateSvc
{
    /// <summary>
    /// A project template's .template file, beside its .project file:
    /// &lt;ProjectTemplate&gt;&lt;Description DefaultString="..." /&gt;...&lt;/ProjectTemplate&gt;,
    /// one description per language, the first being the default.
    /// </summary>
    [XmlRoot("ProjectTemplate")]
    public class ProjectTemplate
    {
        [XmlElement("Description")]
        public ProjectTemplateDescription[] Description { get; set; }
    }

    /// <summary>A description of a template.</summary>
    public class ProjectTemplateDescription
    {
        [XmlAttribute]
        public string DefaultString { get; set; }
    }
}
