/*
 * Holds parameter readings (number, value, units, timestamp) and a collection that looks them up
 * by PNO. The collection reads from Parameters when it is set and from its private list otherwise.
 * AddParameters moves any Parameters content into the private list before appending, so later
 * reads see the combined entries.
 */
using Seldelio.AP.Common.ProjectArchiveSvc;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.HttpProjectArchiveSvc
{
    internal class ParameterValueInfo : IParameterValueInfo2
    {
        public ParameterValueInfo()
        {
            // Readings count as valid unless something marks them otherwise, as
            // GetInvalidParameter does.
            ValidTag = true;
        }

        public string Alt
        {
            get;
            set;
        }

        public string Eng
        {
            get;
            set;
        }

        public long PNO
        {
            get;
            set;
        }

        public string Timestamp
        {
            get;
            set;
        }


        /// <summary>
        /// Timestamp is read as microseconds: "1500" gives 15,000 ticks, or 1.5 ms. Null or text
        /// that is not a number yields TimeSpan.Zero.
        /// </summary>
        public TimeSpan Time_Stamp
        {
            get {
                long stamp;
                try {
                    // Each microsecond is ten 100-ns ticks; text too large for a long also lands
                    // in the catch.
                    stamp = long.Parse(this.Timestamp);
                    return new TimeSpan(stamp * 10);
                }
                catch { }
                return TimeSpan.Zero;
            }
        }

        public string Units
        {
            get;
            set;
        }

        public string Value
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

    /// <summary>
    /// Behaves like the name collection: lookups fall back to an invalid placeholder, and additions
    /// through ParameterList persist only while Parameters is null.
    /// </summary>
    internal class ParameterValueInfoCollection : IParameterValueInfoCollection
    {
        public List<ParameterValueInfo> Parameters
        {
            get;
            set;
        }

        private List<IParameterValueInfo1> parameterList = new List<IParameterValueInfo1>();
        public List<IParameterValueInfo1> ParameterList
        {
            get
            {
                // ConvertAll builds a fresh list on every read, so anything added to that result
                // is not kept.
                return Parameters != null ? Parameters.ConvertAll<IParameterValueInfo1>(p => p) : parameterList;
            }
        }

        internal static IParameterValueInfo1 GetInvalidParameter(long tag)
        {
            IParameterValueInfo1 pvi = new ParameterValueInfo();
            pvi.PNO = tag;
            // Only PNO and ValidTag are set; every string property stays null.
            pvi.ValidTag = false;
            return pvi;
        }

        public IParameterValueInfo1 GetParameter(long tag)
        {
            // Find returns the first match, so when two entries share a PNO the earlier one wins.
            var param = ParameterList.Find(p => p.PNO == tag);
            if (param == null)
            {
                param = GetInvalidParameter(tag);
            }
            return param;
        }

        public void AddParameters(List<IParameterValueInfo1> parameters)
        {
            if (this.Parameters != null)
            {
                // The converted copy becomes the private list before Parameters is cleared, so
                // existing entries survive and ParameterList now returns this list.
                this.parameterList = this.ParameterList;
                this.Parameters = null;
            }
            // Entries with ValidTag false, such as placeholders from GetParameter, are dropped; a
            // null argument throws ArgumentNullException from Where.
            this.ParameterList.AddRange(parameters.Where(p => p.ValidTag));
        }
    }
}
