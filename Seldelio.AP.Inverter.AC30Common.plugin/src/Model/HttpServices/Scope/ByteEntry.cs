using System;
using System.Collections.Generic;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.Scope
{
    /// <summary>
    /// A timestamp with one value per channel, ordered by TimeStamp.
    /// </summary>
    class ByteEntry : IComparable, ICloneable
    {
        public TimeSpan TimeStamp { get; set; }
        public List<float> Values { get; set; }
        
        public ByteEntry(TimeSpan timeStamp)
        {
            this.TimeStamp = timeStamp;
            this.Values = new List<float>();
        }

        public override string ToString()
        {
            // List.ToString gives the type name, not the values.
            return this.TimeStamp.ToString() +" : "+ this.Values.ToString();
        }

        public int CompareTo(object obj)
        {
            if (obj == null) return 1;

            ByteEntry otherByteEntry = obj as ByteEntry;

            // Throws if obj is non-null but not a ByteEntry, because the "as" cast gives null.
            return this.TimeStamp.CompareTo(otherByteEntry.TimeStamp);
        }

        public int Compare(ByteEntry x, ByteEntry y)
        {
            if (x.TimeStamp == y.TimeStamp)
            {
                return 0;
            }
            if (x.TimeStamp > y.TimeStamp)
                return 1;
            return -1;
        }

        public object Clone()
        {
            // Shallow copy, so the clone shares the same Values list.
            return this.MemberwiseClone();
        }
    }
}
