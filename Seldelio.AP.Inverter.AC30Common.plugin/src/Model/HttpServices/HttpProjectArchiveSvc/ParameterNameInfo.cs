using Seldelio.AP.Common.ProjectArchiveSvc;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.HttpProjectArchiveSvc
{
    /// <summary>
    /// Name, type, units and enum values for one drive parameter, identified by its PNO.
    /// </summary>
    internal class ParameterNameInfo : IParameterNameInfo1
    {
        public ParameterNameInfo()
        {
            ValidTag = true;
            this.Name = string.Empty;
            this.Type = string.Empty;
            this.Units = string.Empty;
        }



        /// <summary>
        /// Enums is expected to be an object array of string-keyed dictionaries; every dictionary
        /// value is flattened into one list in order. Any other shape throws an
        /// InvalidCastException.
        /// </summary>
        public List<string> EnumValues
        {
            
            get
            {
                
                List<string> values = new List<string>();
                if (this.Enums != null)
                {
                    
                    object[] entries = (object[])this.Enums;
                    
                    foreach (object entry in entries)
                    {
                        
                        foreach (object value in ((Dictionary<string, object>)entry).Values)
                        {
                            values.Add(value.ToString());
                        }
                    }
                }
                return values;
            }
           
        }

        public object Enums
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public long PNO
        {
            get;
            set;
        }

        public string Type
        {
            get;
            set;
        }

        public string Units
        {
            get;
            set;
        }

        public bool ValidTag
        {
            get;
            set;
        }
    }

    internal class ParameterNameInfoCollection : IParameterNameInfoCollection
    {
        public List<ParameterNameInfo> Parameters
        {
            get;
            set;
        }

        private List<IParameterNameInfo1> parameterList = new List<IParameterNameInfo1>();
        public List<IParameterNameInfo1> ParameterList
        {
            get
            {
                // When Parameters is set, each read returns a new converted list, so additions
                // through ParameterList are lost; they persist only while Parameters is null.
                return Parameters != null ? Parameters.ConvertAll<IParameterNameInfo1>(p => p) : parameterList;
            }
        }

        /// <summary>
        /// A placeholder for unknown tags, so lookups never return null and callers can check
        /// ValidTag.
        /// </summary>
        internal static IParameterNameInfo1 GetInvalidParameter(long tag)
        {
            IParameterNameInfo1 pni = new ParameterNameInfo();
            pni.Name = "Invalid Parameter";
            pni.PNO = tag;
            pni.ValidTag = false;
            pni.Type = "Invalid";
            return pni;
        }

        public IParameterNameInfo1 GetParameter(long tag)
        {
            var param = ParameterList.Find(p => p.PNO == tag);
            if (param == null)
            {
                param = GetInvalidParameter(tag);
            }
            return param;
        }

        public void AddParameters(List<IParameterNameInfo1> parameters)
        {
            // Entries marked invalid are dropped; duplicates are kept, and Find then returns the
            // first entry with a given PNO.
            if (this.Parameters != null)
            {
                this.parameterList = this.ParameterList;
                this.Parameters = null;
            }
            this.ParameterList.AddRange(parameters.Where(p => p.ValidTag));
        }
    }
}
