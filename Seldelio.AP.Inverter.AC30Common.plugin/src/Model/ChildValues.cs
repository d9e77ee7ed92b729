using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using _3S.CoDeSys.DeviceObject;
using Seldelio.AP.Common;
using Seldelio.AP.Inverter.AC30Common.plugin.Properties;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    /// <summary>
    /// Maps each value of a parent setting to the value a dependent (child) parameter should take,
    /// built from the delimited childValueList attribute.
    /// </summary>
    [XmlRoot(ElementName = "ChildValues", IsNullable = true)]
    public class ChildValues : IChildValues1
    {

        /// <summary>
        /// Keys are the string form of the parent values, so lookups must pass a string as well or
        /// ContainsKey will not match.
        /// </summary>
        Dictionary<object, object> parentValueToChildValueDictionary;

        [XmlAttribute(AttributeName = "childTag", DataType = "int")]
        public int ChildTag { get; set; }

        [XmlAttribute(AttributeName = "childName", DataType = "string")]
        public string ChildName { get; set; }

        [XmlAttribute(AttributeName = "childType", DataType = "string")]
        public string ChildType { get; set; }

        [XmlAttribute(AttributeName = "childValueList", DataType = "string")]
        public string ChildValueList { get; set; }

        [XmlIgnore]
        public Dictionary<object, object> ParentChildLookup
        {
            get
            {
                return parentValueToChildValueDictionary;
            }
        }
        [XmlIgnore]
        public IDataElementNode ChildParameter { get; set; }

        #region Init
        public ChildValues()
        {
            this.parentValueToChildValueDictionary = new Dictionary<object, object>();
        }
        #endregion

        #region Overrides
        public override string ToString()
        {
            return ChildName + "(" + ChildTag.ToString() + ") : " + ChildType;
        }
        #endregion

        #region Public methods
        //This function gets called from DynamicChildTreeViewModel
        //If data is available it will populate the dictionary between the parent value to the child value
        //and return true. If data is not available it will return false to get populated the next time
        //DynamicChildTreeViewModel gets called.
        public bool PopulateParentChildLookup(IParentValues parentValues)
        {
            // The child list must have exactly one entry per parent value; entry i pairs with the
            // i-th parent value.
            List<string> childValues = ChildValueList.Split(Settings.Default.ParameterValuesDelimiter).ToList();

            // A count mismatch means the parent values have not been loaded yet; returning false
            // lets the caller try again later.
            if (childValues.Count != parentValues.Values.Count)
            {
                return false; //Data not available yet
            }
            else
            {
                int i = 0;
                foreach (var val in parentValues.Values)
                {
                    // Add throws on a duplicate key, so calling this again after it returned true,
                    // or having two parent values with the same text, raises an exception.
                    ParentChildLookup.Add(val.ToString(), childValues[i]);
                    i++;
                }
                return true;  //Data is available return true               
            }          
        }

        /// <summary>
        /// Does nothing when the parent value has no entry, and assumes ChildParameter has been
        /// set.
        /// </summary>
        public void SetValue(object parentValue)
        {
            if (ParentChildLookup.ContainsKey(parentValue))
            {
                if (ChildParameter.Precision.HasValue && ChildParameter.DataElement.BaseType != "time")
                {
                    try
                    {
                        // Pads the value to the child's precision, for example precision 2 and
                        // "1.5" give "1.50". Parsing uses the invariant culture, while the format
                        // uses the current culture.
                        ChildParameter.Value = string.Format("{0:0." + "".PadRight(ChildParameter.Precision.Value, '0') + "}", Decimal.Parse(ParentChildLookup[parentValue].ToString(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture));
                    }
                    catch
                    {
                        // A value that is not numeric is passed through unchanged.
                        ChildParameter.Value = ParentChildLookup[parentValue];
                    }
                }
                else if (ChildParameter.DataElement.BaseType == "time")
                {
                    // Time values are normalised to IEC "T#" text instead of being given decimal
                    // places.
                    ChildParameter.Value = Simplify(ParentChildLookup[parentValue].ToString());
                }
                else
                {
                    ChildParameter.Value = ParentChildLookup[parentValue];
                }

            }
        }

        /// <summary>
        /// Same mapping as SetValue but sets the pending write value. A null parent clears it, and
        /// an unknown parent value leaves it as it was.
        /// </summary>
        public void SetValueToWrite(object parentValue)
        {
            if (parentValue != null)
            {
                if (ParentChildLookup.ContainsKey(parentValue))
                {
                    if (ChildParameter != null)
                    {
                        // The time branch is absent here, so a time child with a precision goes
                        // through decimal parsing and falls back to the raw text.
                        if (ChildParameter.Precision.HasValue && ChildParameter.DataElement.BaseType != "time")
                        {
                            try
                            {
                                ((IDataElementNode5)ChildParameter).ValueToWrite = string.Format("{0:0." + "".PadRight(ChildParameter.Precision.Value, '0') + "}", Decimal.Parse(ParentChildLookup[parentValue].ToString(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture));
                            }
                            catch
                            {
                                ((IDataElementNode5)ChildParameter).ValueToWrite = ParentChildLookup[parentValue];
                            }
                        }
                        else
                        {
                            ((IDataElementNode5)ChildParameter).ValueToWrite = ParentChildLookup[parentValue];
                        }
                    }
                }
            }
            else
            {
                if (ChildParameter != null)
                {
                    ((IDataElementNode5)ChildParameter).ValueToWrite = null;
                }
            }
        }

        #endregion

        #region Private methods 
        /// <summary>
        /// Format Iec time string to the most expressive format.
        /// </summary>
        /// <param name="iecTime">String with Iec representation of the time data type.</param>
        /// <returns>The simplified string.</returns>
        private string Simplify(string iecTime)
        {
            // Value throws InvalidOperationException when parsing gave null, for example on a null
            // input.
            var simplefiedIecTime = this.IecDateTimeToTimeSpan(iecTime).Value;
            if (simplefiedIecTime == TimeSpan.Zero)
            {
                // Zero is written as "T#0s" rather than in milliseconds.
                return string.Format("T#{0:D}s", simplefiedIecTime.Seconds);
            }
            else if (simplefiedIecTime.TotalSeconds < 1.0)
            {
                return string.Format("T#{0:D}ms", simplefiedIecTime.Milliseconds);
            }
            else if (simplefiedIecTime.TotalSeconds < 60.0)
            {
                if (simplefiedIecTime.Milliseconds != 0)
                {
                    // Seconds with a remainder keep three millisecond digits, so 1.05 s becomes
                    // "T#1.050s".
                    return string.Format("T#{0:D}.{1:D3}s", simplefiedIecTime.Seconds, simplefiedIecTime.Milliseconds);
                }
                else
                {
                    return string.Format("T#{0:D}s", simplefiedIecTime.Seconds);
                }
            }
            else if (simplefiedIecTime.TotalMinutes < 60.0)
            {
                if (simplefiedIecTime.Milliseconds != 0)
                {
                    return string.Format("T#{0:D}m{1:D}.{2:D3}s", simplefiedIecTime.Minutes, simplefiedIecTime.Seconds, simplefiedIecTime.Milliseconds);
                }
                else
                {
                    return string.Format("T#{0:D}m{1:D}s", simplefiedIecTime.Minutes, simplefiedIecTime.Seconds);
                }
            }
            else if (simplefiedIecTime.TotalHours < 24.0)
            {
                if (simplefiedIecTime.Milliseconds != 0)
                {
                    // Hours use TotalHours, so no days unit is ever produced. At or above 24
                    // hours, 26 h 5 m comes out as "T#26h5m0.000s".
                    return string.Format("T#{0:D}h{1:D}m{2:D}.{3:D3}s",
                                         (int)simplefiedIecTime.TotalHours, simplefiedIecTime.Minutes, simplefiedIecTime.Seconds, simplefiedIecTime.Milliseconds);
                }
                else
                {
                    return string.Format("T#{0:D}h{1:D}m{2:D}s", (int)simplefiedIecTime.TotalHours, simplefiedIecTime.Minutes, simplefiedIecTime.Seconds);
                }
            }
            else
            {
                if (simplefiedIecTime.Milliseconds != 0)
                {
                    return string.Format("T#{0:D}h{1:D}m{2:D}.{3:D3}s",
                                         (int)simplefiedIecTime.TotalHours, simplefiedIecTime.Minutes, simplefiedIecTime.Seconds, simplefiedIecTime.Milliseconds);
                }
                else
                {
                    return string.Format("T#{0:D}h{1:D}m{2:D}.{3:D3}s",
                                         (int)simplefiedIecTime.TotalHours, simplefiedIecTime.Minutes, simplefiedIecTime.Seconds, simplefiedIecTime.Milliseconds);
                }
            }
        }
        /// <summary>
        /// Obtain a System.TimeSpan from a string representing an IEC date and time string.
        /// </summary>
        /// <param name="iecTime">The IEC date and time string to process.</param>
        /// <returns>A System.TimeSpan value if iecTime is well formated; null otherwise.</returns>
        private TimeSpan? IecDateTimeToTimeSpan(string iecTime)
        {
            try
            {
                if (iecTime != null)
                {
                    TimeSpan result = TimeSpan.Zero;
                    // "m" is rewritten to "min" so it cannot clash with the "ms" suffix. "ms" is
                    // hidden behind "x" first and restored afterwards, and "time" is shortened to
                    // "t" first so that its "m" is not widened.
                    var normalisedTime = iecTime.ToLowerInvariant().Replace("ms", "x");
                    normalisedTime = normalisedTime.Replace("time", "t");
                    normalisedTime = normalisedTime.Replace("m", "min");
                    normalisedTime = normalisedTime.Replace("x", "ms");
                    // The regex is not anchored, so any text containing "t#" matches even when no
                    // units follow. In that case the result is zero.
                    Regex _regex = new Regex(@"(?:T|TIME)\#((?<Day>\d*)d)?((?<Hour>\d+\.?\d*)h)?((?<Min>\d+\.?\d*)min)?((?<Sec>\d+\.?\d*)s)?((?<MilliSecExplicit>\d+\.?\d*)ms)?", RegexOptions.IgnoreCase);
                    var _match = _regex.Match(normalisedTime);

                    if (_match.Success)
                    {
                        int sec = 0;
                        // Explicit ms are added to the fraction of seconds, for example
                        // "t#1.5s20ms" gives 1 s plus 500+20 ms.
                        int milliSec = this.ParseTimePart(_match, "MilliSecExplicit");

                        string secString = _match.Groups["Sec"].Value;
                        if (!string.IsNullOrEmpty(secString))
                        {
                            if (secString.Contains("."))
                            {
                                var secAndMilliSec = secString.Split('.');
                                sec = int.Parse(secAndMilliSec[0]);
                                // The fraction is right-padded to milliseconds, so ".5" gives 500.
                                // Digits beyond three, as in ".1234", give 1234 ms, which then
                                // carry into seconds.
                                milliSec += int.Parse(secAndMilliSec[1].PadRight(3, '0'));
                            }
                            else
                            {
                                sec = int.Parse(secString);
                            }
                        }

                        // Decimal hour or minute text such as "1.5h" fails int.Parse in
                        // ParseTimePart and is counted as 0.
                        result = new TimeSpan(this.ParseTimePart(_match, "Day"),
                                    this.ParseTimePart(_match, "Hour"),
                                    this.ParseTimePart(_match, "Min"),
                                    sec,
                                    milliSec);
                    }
                    else
                    {
                        // Input without the T# prefix is read as a plain number of milliseconds.
                        // Non-numeric text gives zero.
                        int plainMilliseconds = 0;
                        int.TryParse(iecTime, out plainMilliseconds);
                        result = new TimeSpan(0, 0, 0, 0, plainMilliseconds);
                    }

                    return result;
                }
            }
            catch
            {
            }

            // Reached for null input or when building the TimeSpan throws, for example on
            // overflow.
            return null;
        }

        /// <summary>
        /// Parse a time part like in 'T#14d10h12m45.5s' with days, hours, minutes, seconds, and milliseconds.
        /// </summary>
        /// <param name="match">The result of the match obtained from matching the iec time string with a regex string.</param>
        /// <param name="groupName">The expected group name.</param>
        /// <returns>The corresponding time value of the group; 0 otherwise.</returns>
        private int ParseTimePart(System.Text.RegularExpressions.Match match, string groupName)
        {
            // Returns 0 for an empty group or text that does not parse, so one bad part never
            // fails the whole parse.
            try
            {
                return string.IsNullOrEmpty(match.Groups[groupName].Value) ? 0 : int.Parse(match.Groups[groupName].Value);
            }
            catch
            {
            }

            return 0;
        }
        #endregion
    }
}
