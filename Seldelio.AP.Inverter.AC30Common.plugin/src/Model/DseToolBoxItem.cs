namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Seldelio.AP.Common;
    using System.Xml.Serialization;
    using System.Reflection;
    using System.Xml.Linq;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    
    /// <summary>
    /// Toolbox or parameter item read from XML; every attribute is stored as its raw string and
    /// typed views parse it on each read, so unparseable text never fails deserialization.
    /// </summary>
    [XmlRoot("DseToolBoxItem")]
    public class DseToolBoxItem : IDseToolBoxItem
    {
        /// <summary>
        /// Holds both toolbox and parameter children; ToolBoxChildren and ParameterChildren split
        /// it by IsParameter.
        /// </summary>
        List<IDseToolBoxItem> children = new List<IDseToolBoxItem>();

        [XmlAttribute("id")]
        public string IdString { get; set; }
        [XmlAttribute("index")]
        public string IndexString { get; set; }
        [XmlAttribute("isParameter")]
        public string IsParameterString { get; set; }
        [XmlAttribute("name")]
        public string Name { get; set; }
        [XmlAttribute("description")]
        public string Description { get; set; }
        [XmlAttribute("parentId")]
        public string ParentIdString { get; set; }
        [XmlAttribute("parameterTag")]
        public string ParameterTagString { get; set; }
        [XmlAttribute("isCodesysEntity")]
        public string IsCodesysEntityString { get; set; }
        [XmlAttribute("overrideName")]
        public string OverrideNameString { get; set; }
        [XmlAttribute("arrayDisplayMode")]
        public string ArrayDisplayModeString { get; set; }
        [XmlAttribute("bitFieldDisplayMode")]
        public string BitFieldDisplayModeString { get; set; }
        [XmlAttribute("showAsOutputOnly")]
        public string ShowAsOutputOnlyString { get; set; }

        [XmlIgnore]
        private IDataElementNode dataElementNode;
        [XmlIgnore]
        public IDataElementNode DataElementNode 
        { 
            get 
            { 
                return dataElementNode;
            }
            set 
            { 
                dataElementNode = value;
            }
        }
        [XmlIgnore]
        public List<IDseToolBoxItem> Children
        {
            get
            {
                return children;
            }
        }
        [XmlIgnore]
        public ObservableCollection<IDseToolBoxItem> ToolBoxChildren
        {
            get
            {
                // Builds a new collection on every get, so changes to the returned collection
                // never reach children and it raises no change notifications for later edits.
                return new ObservableCollection<IDseToolBoxItem>(children.Where(c => !c.IsParameter).ToList());
            }
        }
        [XmlIgnore]
        public ObservableCollection<IDseToolBoxItem> ParameterChildren
        {
            get
            {
                // Same as ToolBoxChildren: a fresh snapshot on each get, holding only items whose
                // IsParameter is true.
                return new ObservableCollection<IDseToolBoxItem>(children.Where(c => c.IsParameter).ToList());
            }
        }
        /// <summary>
        /// A missing or unrecognised arrayDisplayMode falls back to Expanded; the setter ignores
        /// its value.
        /// </summary>
        [XmlIgnore]
        public ArrayBitFieldDisplayMode ArrayDisplayMode
        {
            get
            {
                try
                {
                    ArrayBitFieldDisplayMode mode;
                    if (Enum.TryParse<ArrayBitFieldDisplayMode>(this.ArrayDisplayModeString, out mode))
                    {
                        return mode;
                    }
                }
                catch 
                { 
                }
                // Enum.TryParse also accepts numeric text, so "5" parses even if no member has
                // that value.
                return ArrayBitFieldDisplayMode.Expanded;
            }
            set
            {

            }
        }
        /// <summary>
        /// Same fallback to Expanded as ArrayDisplayMode, read from bitFieldDisplayMode.
        /// </summary>
        [XmlIgnore]
        public ArrayBitFieldDisplayMode BitFieldDisplayMode
        {
            get
            {
                try
                {
                    ArrayBitFieldDisplayMode mode;
                    if (Enum.TryParse<ArrayBitFieldDisplayMode>(this.BitFieldDisplayModeString, out mode))
                    {
                        return mode;
                    }
                }
                catch
                {
                }
                return ArrayBitFieldDisplayMode.Expanded;
            }
            set
            {

            }
        }
        /// <summary>
        /// Anything other than "true" or "false" (any case) reads as false; the setter ignores its
        /// value.
        /// </summary>
        [XmlIgnore]
        public bool ShowAsOutputOnly
        {
            get
            {
                try
                {
                    bool show;
                    if (bool.TryParse(this.ShowAsOutputOnlyString, out show))
                    {
                        return show;
                    }
                }
                catch
                {
                }
                return false;
            }
            set
            {

            }
        }
        /// <summary>
        /// A missing or non-numeric id reads as -1, so -1 doubles as "no id".
        /// </summary>
        [XmlIgnore]
        public int Id
        {
            get
            {
                try
                {
                    int idValue;
                    if (int.TryParse(this.IdString, out idValue))
                    {
                        return idValue;
                    }
                }
                catch
                {
                }
                return -1;
            }
            set 
            { 
            
            }
        }
        /// <summary>
        /// A missing or non-numeric index reads as -1.
        /// </summary>
        [XmlIgnore]
        public int Index
        {
            get
            {
                try
                {
                    int indexValue;
                    if (int.TryParse(this.IndexString, out indexValue))
                    {
                        return indexValue;
                    }
                }
                catch
                {
                }
                return -1;
            }
            set
            {

            }
        }
        /// <summary>
        /// Missing or invalid text reads as false.
        /// </summary>
        [XmlIgnore]
        public bool IsCodesysEntity
        {
            get
            {
                try
                {
                    bool isCodesys;
                    if (bool.TryParse(this.IsCodesysEntityString, out isCodesys))
                    {
                        return isCodesys;
                    }
                }
                catch
                {
                }
                return false;
            }
            set 
            { 
            
            }
        }
        /// <summary>
        /// Missing or invalid text reads as false, so such items are listed under ToolBoxChildren.
        /// </summary>
        [XmlIgnore]
        public bool IsParameter
        {
            get
            {
                try
                {
                    bool isParameter;
                    if (bool.TryParse(this.IsParameterString, out isParameter))
                    {
                        return isParameter;
                    }
                }
                catch
                {
                }
                return false;
            }
            set 
            { 
            
            }
        }
        /// <summary>
        /// Always one instance; assignments are ignored.
        /// </summary>
        [XmlIgnore]
        public int NoOfInstances { get { return 1; } set { } }
        /// <summary>
        /// Missing or invalid text reads as false.
        /// </summary>
        [XmlIgnore]
        public bool OverrideName
        {
            get
            {
                try
                {
                    bool isOverridden;
                    if (bool.TryParse(this.OverrideNameString, out isOverridden))
                    {
                        return isOverridden;
                    }
                }
                catch
                {
                }
                return false;
            }
            set 
            { 
            
            }
        }
        /// <summary>
        /// A missing or non-numeric tag reads as -1.
        /// </summary>
        [XmlIgnore]
        public int ParameterTag
        {
            get
            {
                try
                {
                    int tag;
                    if (int.TryParse(this.ParameterTagString, out tag))
                    {
                        return tag;
                    }
                }
                catch
                {
                }
                return -1;

            }
            set 
            { 
            
            }
        }
        /// <summary>
        /// Never returns null: a missing or invalid parentId reads as -1.
        /// </summary>
        [XmlIgnore]
        public int? ParentId
        {
            get
            {
                try
                {
                    int parentId;
                    if (int.TryParse(this.ParentIdString, out parentId))
                    {
                        return parentId;
                    }
                }
                catch
                {
                }
                return -1;
            }
            set
            {

            }
        }
        /// <summary>
        /// Always 0 for toolbox items.
        /// </summary>
        public long ParameterId
        {
            get
            {
                return 0;
            }
        }


        public DseToolBoxItem()
        {
        }
        /// <summary>
        /// Writes only the string properties marked with XmlAttribute, so the typed views never
        /// appear and the raw text round-trips unchanged; null strings are left out.
        /// </summary>
        public XElement ToXml()
        {
            XElement element = new XElement("DseToolBoxItem");
            foreach (PropertyInfo info in this.GetType().GetProperties())
            {
                foreach (Attribute attrib in info.GetCustomAttributes(false))
                {
                    if (attrib is XmlAttributeAttribute)
                    {
                        XmlAttributeAttribute xmlAttrib = attrib as XmlAttributeAttribute;
                        if (info.GetValue(this, null) != null)
                        {
                            element.Add(new XAttribute(xmlAttrib.AttributeName, info.GetValue(this, null)));
                        }
                    }
                }
            }
            return element;
        }
    }
}
