using System.Collections.Generic;
using System.Xml.Serialization;
using Seldelio.AP.Common;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    [XmlRoot("Default")]
    public class Default : IDefault
    {
        private List<IChildValues> childValuesList;

        #region Constructor

        /// <summary>
        /// This assigns an empty XmlChildValuesList, so the ChildValuesList getter copies
        /// whatever has been loaded into it on first read.
        /// </summary>
        public Default()
        {
            XmlChildValuesList = new List<ChildValues>();
        }

        #endregion

        #region XML Properties

        [XmlAttribute(AttributeName = "parentTag", DataType = "int")]
        public int ParentTag { get; set; }

        [XmlAttribute(AttributeName = "parentName", DataType = "string")]
        public string ParentName { get; set; }
        
        [XmlAttribute(AttributeName = "columnCount", DataType = "int")]
        public int ColumnCount { get; set; }

        /// <summary>
        /// Interface view of the child values, built on first read from the XML-bound list and then
        /// cached, so later changes to XmlChildValuesList are not seen.
        /// </summary>
        [XmlIgnore]
        public List<IChildValues> ChildValuesList
        {
            get
            {
                if (childValuesList == null)
                {
                    childValuesList = new List<IChildValues>();
                    foreach (ChildValues childValueListItem in XmlChildValuesList)
                    {
                        childValuesList.Add(childValueListItem);
                    }
                }
                return childValuesList;


            }
            set { childValuesList = value; }
        }


        [XmlElement(ElementName = "ChildValuesList")]
        public List<ChildValues> XmlChildValuesList { get; set; }

        /// <summary>
        /// Wraps XmlParentValues; the setter casts, so assigning an IParentValues that is not a
        /// ParentValues throws InvalidCastException.
        /// </summary>
        [XmlIgnore]
        public IParentValues ParentValues
        {
            get
            {
                return XmlParentValues;
            }
            set
            {
                XmlParentValues = (ParentValues)value;
            }
        }

        [XmlElement(ElementName = "ParentValues")]
        public ParentValues XmlParentValues { get; set; }

        #endregion
        /// <summary>
        /// Not serialized; it has to be attached after loading.
        /// </summary>
        [XmlIgnore]
        public IDataElementNode ParentParameter { get; set; }

        #region Methods

        /// <summary>
        /// Name and tag, e.g. ParentName "Speed" with ParentTag 12 gives "Speed(12)".
        /// </summary>
        public override string ToString()
        {
            return ParentName + "(" + ParentTag.ToString() + ")";
        }

        #endregion
    }
    
}
