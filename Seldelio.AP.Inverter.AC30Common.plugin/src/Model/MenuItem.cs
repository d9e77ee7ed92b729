/*
 * A node in a parameter menu tree, read from XML as raw attribute strings, with typed views over
 * those strings. Ids, index, parent and tag parse to int, with -1 when missing or not numeric, and
 * the parameter flag is true only for text that reads as true. Items can also be built from a soft
 * menu or copied under a new id and parent, and ToXml writes back only the string attributes.
 * Children sit in one list that is split on demand into folders and parameters. The validity rule
 * manager works on the item through ValidityRuleId, Identifier and ValidityRuleValid.
 */
namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Linq;
    using System.Xml.Serialization;
    using Seldelio.AP.Common;
    using Seldelio.AP.Common.SoftParameters;

    /// <summary>
    /// A parameter menu folder, or a parameter in a menu, read from the device's ParameterMenuItems
    /// or made from a soft menu.
    /// </summary>
    [XmlRoot("MenuItem")]
    public class MenuItem : IMenuItem, IHasValidityRuleId, INotifyPropertyChanged
    {
        private bool isVisible = true;
        private List<IMenuItem> children = new List<IMenuItem>();

        [XmlAttribute("id")]
        public string IdString { get; set; }
        [XmlAttribute("index")]
        public string IndexString { get; set; }
        [XmlAttribute("name")]
        public string Name { get; set; }
        [XmlAttribute("parentId")]
        public string ParentIdString { get; set; }
        [XmlAttribute("isParameter")]
        public string IsParameterString { get; set; }
        [XmlAttribute("parameterTag")]
        public string ParameterTagString { get; set; }
        [XmlAttribute("softMenuEntryPoint")]
        public string SoftMenuEntryPoint { get; set; }

        /// <summary>
        /// The XML serializer uses this and fills only the string attributes, so ValidityId stays
        /// -1.
        /// </summary>
        public MenuItem()
        {
        }

        /// <summary>
        /// A menu made from a soft menu: a folder, or a parameter when the soft menu names one.
        /// Its validity is the soft menu's mask for the menu type, or -1 when it has none. Only a
        /// top item (parent -1) carries the menu type as its entry point, where it is grafted.
        /// </summary>
        public MenuItem(ISoftMenu softMenu, string softMenuType, int id, int parentId)
        {
            this.IdString = id.ToString();
            this.ParentIdString = parentId.ToString();
            // Index takes the id, so soft-menu items keep the order of the ids they are given.
            this.IndexString = id.ToString();
            this.Name = softMenu.Name;
            this.SoftMenuEntryPoint = parentId == -1 ? softMenuType : null;
            // bool.ToString writes "True" or "False", which IsParameter reads back; a tag of 0 or
            // below makes a folder.
            this.IsParameterString = (softMenu.ParameterTag > 0).ToString();
            this.ParameterTagString = softMenu.ParameterTag.ToString();
            int mask;
            // The null-conditional test gives -1 to a soft menu with no validity data or no mask
            // dictionary, just as for a missing menu type.
            this.ValidityId = softMenu.SoftMenuValidity?.ValidityMaskDictionary != null
                && softMenu.SoftMenuValidity.ValidityMaskDictionary.TryGetValue(softMenuType, out mask) ? mask : -1;
        }

        /// <summary>A copy of another menu item under a new id and parent.</summary>
        public MenuItem(IMenuItem source, int id, int parentId)
        {
            this.IdString = id.ToString();
            this.ParentIdString = parentId.ToString();
            // The copy keeps the source's index, name, flag and tag, but not its children, data
            // element node or entry point.
            this.IndexString = source.Index.ToString();
            this.Name = source.Name;
            this.IsParameterString = source.IsParameter.ToString();
            this.ParameterTagString = source.ParameterTag.ToString();
            // Only a MenuItem source carries a mask; any other IMenuItem gives -1.
            this.ValidityId = (source as MenuItem)?.ValidityId ?? -1;
        }

        [XmlIgnore]
        public int Id => ParseInt(this.IdString, -1);

        [XmlIgnore]
        public int Index => ParseInt(this.IndexString, -1);

        [XmlIgnore]
        public int ParentId => ParseInt(this.ParentIdString, -1);

        [XmlIgnore]
        public int ParameterTag => ParseInt(this.ParameterTagString, -1);

        [XmlIgnore]
        public bool IsParameter
        {
            get
            {
                bool isParameter;
                // bool.TryParse ignores case, so "true" and "True" both count; anything else, null
                // included, is false.
                return bool.TryParse(this.IsParameterString, out isParameter) && isParameter;
            }
        }

        /// <summary>The validity mask of a soft menu, -1 for none.</summary>
        [XmlIgnore]
        public int ValidityId { get; private set; } = -1;

        /// <summary>
        /// Maps -1 to null, and the validity rule manager ignores items whose rule id is null.
        /// </summary>
        [XmlIgnore]
        public int? ValidityRuleId => this.ValidityId != -1 ? this.ValidityId : (int?)null;

        [XmlIgnore]
        public bool ValidityRuleValid { get; set; } = true;

        [XmlIgnore]
        public IDataElementNode DataElementNode { get; set; }

        [XmlIgnore]
        public List<IMenuItem> Children => this.children;

        /// <summary>
        /// Both filters build a new list on each read, so adding to them leaves Children unchanged.
        /// </summary>
        [XmlIgnore]
        public List<IMenuItem> MenuChildren => this.children.Where(c => !c.IsParameter).ToList();

        [XmlIgnore]
        public List<IMenuItem> ParameterChildren => this.children.Where(c => c.IsParameter).ToList();

        [XmlIgnore]
        public long Identifier => this.Id;

        [XmlIgnore]
        public bool IsVisible
        {
            get
            {
                return this.isVisible;
            }
            set
            {
                this.isVisible = value;
                // Raised on every set, even when the value does not change.
                OnPropertyChanged("IsVisible");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public XElement ToXml()
        {
            XElement element = new XElement("MenuItem");
            foreach (PropertyInfo info in this.GetType().GetProperties())
            {
                // Only properties marked XmlAttribute are written, so the parsed views and
                // ValidityId never appear. Null attributes are skipped, so a copied item has no
                // softMenuEntryPoint.
                foreach (XmlAttributeAttribute xmlAttrib in info.GetCustomAttributes(typeof(XmlAttributeAttribute), false))
                {
                    if (info.GetValue(this, null) != null)
                    {
                        element.Add(new XAttribute(xmlAttrib.AttributeName, info.GetValue(this, null)));
                    }
                }
            }
            return element;
        }

        public override string ToString()
        {
            return this.Name;
        }

        private static int ParseInt(string text, int fallBack)
        {
            int value;
            // "12" gives 12, while null, "" or "x" give the fallback.
            return int.TryParse(text, out value) ? value : fallBack;
        }
    }
}
