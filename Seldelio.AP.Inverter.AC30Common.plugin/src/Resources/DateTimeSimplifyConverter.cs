/*
 * Rewrites an IEC-style duration string such as "T#1m30.5s" into a normalized form for display.
 * Convert passes the text to Simplify, which parses it into a TimeSpan through
 * IecDateTimeToTimeSpan and ParseTimePart and then formats it again with the largest fitting
 * units. Any failure along that chain, including a null TimeSpan, makes Convert return the input
 * text unchanged.
 */
using System;
using System.Windows.Data;
using System.Text.RegularExpressions;
using System.Linq;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Resources
{
    public class DateTimeSimplifyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string valueText = value.ToString();
            

            // Simplify throws when parsing yields null, because reading Value of an empty nullable
            // fails; the catch turns that into the original text.
            try
            {
                return Simplify(valueText);
            }
            catch
            {
                //do nothing
            }
            return valueText;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        
        /// <summary>
        /// Picks a format by magnitude: 1 min 30.5 s becomes "T#1m30.500s". Milliseconds appear
        /// only when non-zero, and then with three digits after the point.
        /// </summary>
        string Simplify(string iecTime)
        {
            TimeSpan ts = IecDateTimeToTimeSpan(iecTime).Value;
            if (ts == TimeSpan.Zero)
            {
                return String.Format("T#{0:D}s", ts.Seconds);
            }
            else if (ts.TotalSeconds < 1)
            {
                return String.Format("T#{0:D}ms", ts.Milliseconds);
            }
            else if (ts.TotalSeconds < 60)
            {
                if (ts.Milliseconds != 0)
                {
                    return String.Format("T#{0:D}.{1:D3}s", ts.Seconds, ts.Milliseconds);
                }
                else
                {
                    return String.Format("T#{0:D}s", ts.Seconds);
                }
            }
            else if (ts.TotalMinutes < 60)
            {
                if (ts.Milliseconds != 0)
                {
                    return String.Format("T#{0:D}m{1:D}.{2:D3}s", ts.Minutes, ts.Seconds, ts.Milliseconds);
                }
                else
                {
                    return String.Format("T#{0:D}m{1:D}s", ts.Minutes, ts.Seconds);
                }
            }
            else if (ts.TotalHours < 24)
            {
                if (ts.Milliseconds != 0)
                {
                    return String.Format("T#{0:D}h{1:D}m{2:D}.{3:D3}s", (int)ts.TotalHours, ts.Minutes, ts.Seconds, ts.Milliseconds);
                }
                else
                {
                    return String.Format("T#{0:D}h{1:D}m{2:D}s", (int)ts.TotalHours, ts.Minutes, ts.Seconds);
                }
            }
            else
            {
                // From 24 hours upward, days fold into hours through the truncated TotalHours, so
                // 1 day 2 hours gives 26 in the hour field.
                if (ts.Milliseconds != 0)
                {
                    return String.Format("T#{0:D}h{1:D}m{2:D}.{3:D3}s", (int)ts.TotalHours, ts.Minutes, ts.Seconds, ts.Milliseconds);
                }
                else
                {
                    return String.Format("T#{0:D}h{1:D}m{2:D}.{3:D3}s", (int)ts.TotalHours, ts.Minutes, ts.Seconds, ts.Milliseconds);
                }
            }
        }
        
        /// <summary>
        /// Returns the parsed span, or null when the input is null or any step throws.
        /// </summary>
        TimeSpan? IecDateTimeToTimeSpan(string iecTime)
        {
            try
            {
                if (iecTime != null)
                {
                    TimeSpan timeSpan = TimeSpan.Zero;
                    // The order matters. "time#" is shortened first so its "m" is not touched.
                    // "ms" is parked as "x" so that expanding "m" to "min" leaves milliseconds
                    // intact, and only then does "x" become "ms" again.
                    string refinedIecTime = iecTime.ToLowerInvariant().Replace("time#", "t#").Replace("ms", "x");
                    refinedIecTime = refinedIecTime.Replace("m", "min");
                    refinedIecTime = refinedIecTime.Replace("x", "ms");

                    // The pattern is not anchored and every unit group is optional, so it matches
                    // at the first "t#" and accepts any subset of units in day, hour, minute,
                    // second, millisecond order.
                    Regex testPattern = new Regex(@"(?:T|TIME)\#((?<Day>\d*)d)?((?<Hour>\d+\.?\d*)h)?((?<Min>\d+\.?\d*)min)?((?<Sec>\d+\.?\d*)s)?((?<MilliSecExplicit>\d+\.?\d*)ms)?", RegexOptions.IgnoreCase);
                    Match m = testPattern.Match(refinedIecTime);

                    if (m.Success)
                    {
                        int explicitSeconds = 0;

                        int milliseconds = ParseTimePart(m, "MilliSecExplicit");

                        //see if we have seconds that have decimal                        
                        string seconds = m.Groups["Sec"].Value;
                        if (!string.IsNullOrEmpty(seconds))
                        {
                            // Fractional seconds are split at the point and the fraction is padded
                            // to three digits, so "30.5" gives 30 seconds plus 500 ms, added to
                            // any explicit ms value.
                            if (seconds.Contains("."))
                            {
                                string[] secondsParts = seconds.Split('.');
                                explicitSeconds = int.Parse(secondsParts[0]);
                                milliseconds += int.Parse(secondsParts[1].PadRight(3, '0'));
                            }
                            else
                            {
                                explicitSeconds = int.Parse(seconds);
                            }
                        }

                        timeSpan = new TimeSpan(
                            ParseTimePart(m, "Day"),
                            ParseTimePart(m, "Hour"),
                            ParseTimePart(m, "Min"),
                            explicitSeconds,
                            milliseconds);
                    }
                    else
                    {
                        // Text without a "t#" prefix is read as a plain millisecond count: "1500"
                        // becomes 1.5 s and prints as "T#1.500s". Text that is not an integer
                        // gives zero.
                        int iecTimeInMs = 0;
                        int.TryParse(iecTime, out iecTimeInMs);
                        timeSpan = new TimeSpan(0, 0, 0, 0, iecTimeInMs);
                    }
                    return timeSpan;
                }
            }
            catch
            {
                // Do nothing
            }
            return null;
        }

        /// <summary>
        /// An empty group gives 0. A value that int.Parse rejects, such as a decimal hour like
        /// "1.5", also gives 0.
        /// </summary>
        private int ParseTimePart(Match match, string groupName)
        {
            try
            {
                return string.IsNullOrEmpty(match.Groups[groupName].Value) ? 0 : int.Parse(match.Groups[groupName].Value);
            }
            catch
            {
                // On parse error
            }
            return 0;
        }
    }
}
