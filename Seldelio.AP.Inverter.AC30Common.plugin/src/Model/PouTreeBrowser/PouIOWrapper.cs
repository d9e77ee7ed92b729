using System;
using System.Collections.Generic;
using _3S.CoDeSys.Core.LanguageModel;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.PouTreeBrowser
{
    public class PouIOWrapper
    {
        public PouIOWrapper()
        {
            this.Attributes = new List<string>();
        }

        public List<string> Attributes { get; set; }
        public string Name { get; set; }
        public TypeClass Type { private get; set; }
        public string TypeName
        {
            get
            {
                // TypeClass names for DT and TOD are expanded to their long IEC names; every other
                // class is reported by its enum name unchanged.
                string type = Type.ToString();
                if (Type == TypeClass.DT)
                {
                    type = "DATE_AND_TIME";
                }
                if (Type == TypeClass.TOD)
                {
                    type = "TIME_OF_DAY";
                }
                return type;
            }
        }
    }
}
