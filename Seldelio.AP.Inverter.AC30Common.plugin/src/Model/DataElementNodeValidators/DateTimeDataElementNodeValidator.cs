using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using _3S.CoDeSys.DeviceObject;
using System.Text.RegularExpressions;
using Seldelio.AP.Common;
using Seldelio.AP.Common.AC30CloneFile;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.DataElementNodeValidators
{
	/// <summary>
	/// Validator for DATE_AND_TIME, DATE, TIME_OF_DAY and TIME parameters; every conversion
	/// switches on the element's base type, compared case-insensitively.
	/// </summary>
	public class DateTimeDataElementNodeValidator : DataElementNodeValidatorBase, IDataElementNodeValidator3, IDataElementNodeValidator2, IDataElementNodeValidator1, IDataElementNodeValidator, IParameterValueConverter
	{
		public DateTimeDataElementNodeValidator(IDataElement2 dataElement)
			: base(dataElement)
		{
			styles = NumberStyles.Any;
		}

		public object VerifyValue(object objectToVerify, out ConversionStatus conversionStatus)
		{
			conversionStatus = ConversionStatus.Ok;
			// Null and an empty string both count as empty and return null, so the caller gets no
			// value to write.
			if (objectToVerify == null || objectToVerify.ToString() == "")
			{
				conversionStatus = ConversionStatus.IsEmpty;
				return null;
			}

			// A "#-" sequence means a negative IEC literal such as "T#-5s"; the value is still
			// simplified and returned, only flagged as out of range.
			if (objectToVerify.ToString().Contains("#-"))
			{
				conversionStatus = ConversionStatus.RangeExceeded;
			}

			if (objectToVerify is DateTime)
				return DateTimeToIecDateTime((DateTime)objectToVerify);
			else
				return Simplify(objectToVerify);
		}

		public bool ValueChanged(object originalValue, object newValue)
		{
			// Reference equality only; equal strings in different objects fall through to the
			// typed comparison below.
			if (newValue == originalValue)
				return false;

			if (newValue == null || originalValue == null)
			{
				return true;
			}
			// Values are parsed back to DateTime or milliseconds so that different spellings of
			// the same time, e.g. "T#1s" and "T#1000ms", compare equal.
			switch (dataElement.BaseType.ToLowerInvariant())
			{
				case "date_and_time":
				case "date":
				case "time_of_day":
					{
						return DateTimeValueChanged(originalValue, newValue);
					}
				case "time":
					{
						return MillisecondsChanged(originalValue, newValue);
					}
			}
			// Unknown base types always report a change.
			return true;
		}

		private bool MillisecondsChanged(object originalValue, object newValue)
		{
			// Both casts throw InvalidCastException when parsing fails, because the parser then
			// hands back the input string.
			double original = (double)IecDateTimeToPreparedValueFormat(originalValue.ToString());
			double newVal = (double)IecDateTimeToPreparedValueFormat(newValue.ToString());
			return original != newVal;
		}
		
		private bool DateTimeValueChanged(object originalValue, object newValue)
		{
			object original = IecDateTimeToPreparedValueFormat(originalValue.ToString());
			object newVal = IecDateTimeToPreparedValueFormat(newValue.ToString());
			if (!(original is DateTime) || !(newVal is DateTime))
				return !original.Equals(newVal);
			return ((DateTime)original).CompareTo((DateTime)newVal) != 0;
		}

		public string RangeString()
		{
			return string.Empty;
		}

		public object Value(object stringValue)
		{
			return stringValue;
		}

		public object BytesToObjectValue(byte[] bytes)
		{
			//if it is not 4 bytes long, then it was the translated bytes - not the origional bytes
			if (bytes.Length < 4)
			{
				return bytes;
			}

			// The device sends a big-endian 32-bit value; reversing on little-endian hosts gives
			// the right Int32, e.g. 00 00 03 E8 reads as 1000.
			byte[] valueBytes = new byte[4];
			Array.Copy(bytes, valueBytes, 4);
			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(valueBytes);
			}

			int actualValue = BitConverter.ToInt32(valueBytes, 0);

			//type is the same for IEC and Device
			return DeviceFormatToIecDateTime(actualValue);
		}

		public override object GetPreparedOnlineValueForWriting(object value)
		{
			return IecDateTimeToPreparedValueFormat(value.ToString());
		}

		#region IDataElementNodeValidator_3 Members
		#region Data conversion functions
		/// <summary>
		/// Builds an IEC literal with no zero padding, e.g. "DT#2020-1-5-8:3:0"; TIME and
		/// TIME_OF_DAY give an empty string.
		/// </summary>
		private object DateTimeToIecDateTime(DateTime dateTime)
		{
			string iecString = string.Empty;
			switch (dataElement.BaseType.ToLowerInvariant())
			{
				case "date_and_time":
					{
						iecString = "DT#" + dateTime.Year.ToString() + "-" + dateTime.Month.ToString() + "-" + dateTime.Day.ToString() + "-" + dateTime.Hour.ToString() + ":" + dateTime.Minute.ToString() + ":" + dateTime.Second.ToString();
						break;
					}
				case "date":
					{
						iecString = "D#" + dateTime.Year.ToString() + "-" + dateTime.Month.ToString() + "-" + dateTime.Day.ToString();
						break;
					}
			}
			return iecString;
		}

		/// <summary>
		/// DT and DATE take seconds since 1970-01-01; TOD and TIME take milliseconds. For example
		/// 90061001 ms as TIME gives "T#1d1h1m1s1ms".
		/// </summary>
		private string DeviceFormatToIecDateTime(int driveValue)
		{
			string iecString = string.Empty;
			TimeSpan value = new TimeSpan();
			DateTime driveDateTime = new DateTime(1970, 1, 1);

			switch (dataElement.BaseType.ToLowerInvariant())
			{
				case "date_and_time":
					{
						value = new TimeSpan(0, 0, driveValue);
						driveDateTime = driveDateTime.Add(value);
						// The TimeSpan was built from whole seconds, so the milliseconds part here
						// is always 0.
						iecString = "DT#" + driveDateTime.Year.ToString() + "-" + driveDateTime.Month.ToString() + "-" + driveDateTime.Day.ToString() + "-" +
						driveDateTime.Hour.ToString() + ":" + driveDateTime.Minute.ToString() + ":" + driveDateTime.Second.ToString() +
						"."
						+ value.Milliseconds.ToString();
						break;
					}
				case "date":
					{
						value = new TimeSpan(0, 0, driveValue);
						driveDateTime = driveDateTime.Add(value);
						iecString = "D#" + driveDateTime.Year.ToString() + "-" + driveDateTime.Month.ToString() + "-" + driveDateTime.Day.ToString();
						break;
					}
				case "time_of_day":
					{
						value = new TimeSpan(0, 0, 0, 0, driveValue);
						iecString = "TOD#" + value.Hours.ToString() + ":" + value.Minutes.ToString() + ":" + value.Seconds.ToString() + "." + value.Milliseconds.ToString();
						break;
					}
				case "time":
					{
						value = new TimeSpan(0, 0, 0, 0, driveValue);
						iecString = "T#" + value.Days.ToString() + "d" + value.Hours.ToString() + "h" + value.Minutes.ToString() + "m" + value.Seconds.ToString() + "s" + value.Milliseconds.ToString() + "ms";
						break;
					}

			}
			return iecString;
		}

		/// <summary>
		/// Returns DateTime for DT, DATE and TOD, a double of milliseconds for TIME, and the input
		/// string unchanged when parsing throws or the type is unknown.
		/// </summary>
		private object IecDateTimeToPreparedValueFormat(string iecDateTime)
		{
			try
			{
				object preparedValue = null;
				switch (dataElement.BaseType.ToLowerInvariant())
				{
					case "date_and_time":
						{
							Regex dateAndTimeIec = new Regex(@"(?:DT|DATE_AND_TIME)\#(?<Year>(?:\d{4}|\d{2}))-(?<Month>\d{1,2})-(?<Day>\d{1,2})-(?<Hour>\d{1,2}):(?<Min>\d{1,2}):(?<Sec>\d{1,2})", RegexOptions.IgnoreCase);
							Match match = dateAndTimeIec.Match(iecDateTime);
							// On a failed match the groups are empty, int.Parse throws, and the
							// outer catch returns the input string.
							preparedValue = new DateTime(int.Parse(match.Groups["Year"].Value), int.Parse(match.Groups["Month"].Value), int.Parse(match.Groups["Day"].Value), int.Parse(match.Groups["Hour"].Value), int.Parse(match.Groups["Min"].Value), int.Parse(match.Groups["Sec"].Value));
							break;
						}
					case "date":
						{
							Regex dateIec = new Regex(@"(?:D|DATE)\#(?<Year>(?:\d{4}|\d{2}))-(?<Month>\d{1,2})-(?<Day>\d{1,2})", RegexOptions.IgnoreCase);
							Match match = dateIec.Match(iecDateTime);
							preparedValue = new DateTime(int.Parse(match.Groups["Year"].Value), int.Parse(match.Groups["Month"].Value), int.Parse(match.Groups["Day"].Value));
							break;
						}
					case "time_of_day":
						{
							Regex timeOfDayIec = new Regex(@"(?:TOD|TIME_OF_DAY)\#(?<Hour>\d{1,2}):(?<Min>\d{1,2}):(?<Sec>\d{1,2}).?(?<MilliSec>\d{1,3})?", RegexOptions.IgnoreCase);
							Match match = timeOfDayIec.Match(iecDateTime);
							int msec = 0;
							if (!string.IsNullOrEmpty(match.Groups["MilliSec"].Value))
							{
								// The fraction is padded on the right, so ".5" means 500 ms and
								// not 5.
								string milliSecText = match.Groups["MilliSec"].Value.PadRight(3, '0');
								msec = int.Parse(milliSecText);
							}
							TimeSpan timeOfDay = new TimeSpan(0, ParseTimePart(match, "Hour"), ParseTimePart(match, "Min"), ParseTimePart(match, "Sec"), msec);
							DateTime convertTime = DateTime.MinValue;
							// TOD is stored as a time on DateTime.MinValue so that DateTime
							// comparisons only see the time of day.
							preparedValue = convertTime.Add(timeOfDay);
							break;
						}
					case "time":
						{
							// "ms" is set aside as "x" so that only a lone "m" is widened to
							// "min"; then "ms" is restored. For example "t#2m30ms" becomes
							// "t#2min30ms".
							string timeIecNormalized = iecDateTime.ToLowerInvariant().Replace("ms", "x");
							timeIecNormalized = timeIecNormalized.Replace("time", "t");
							timeIecNormalized = timeIecNormalized.Replace("m", "min");
							timeIecNormalized = timeIecNormalized.Replace("x", "ms");
							Regex timeIec = new Regex(@"(?:T|TIME)\#((?<Day>\d*)d)?((?<Hour>\d+\.?\d*)h)?((?<Min>\d+\.?\d*)min)?((?<Sec>\d+\.?\d*)s)?((?<MilliSecExplicit>\d+\.?\d*)ms)?", RegexOptions.IgnoreCase);
							Match matchTimeIec = timeIec.Match(timeIecNormalized);
							if (matchTimeIec.Success)
							{
								int milliSecExplicit = ParseTimePart(matchTimeIec, "MilliSecExplicit");
								string secondsString = matchTimeIec.Groups["Sec"].Value;
								int seconds = 0;
								if (!string.IsNullOrEmpty(secondsString))
								{
									if (secondsString.Contains("."))
									{
										string[] secondsParts = secondsString.Split(new char[] { '.' });
										seconds = int.Parse(secondsParts[0]);
										// Fractional seconds join the explicit milliseconds, e.g.
										// "1.25s" gives 1 s plus 250 ms.
										milliSecExplicit += int.Parse(secondsParts[1].PadRight(3, '0'));
									}
									else
									{
										seconds = int.Parse(secondsString);
									}
								}
								TimeSpan timeSpanExplicit = new TimeSpan(ParseTimePart(matchTimeIec, "Day"), ParseTimePart(matchTimeIec, "Hour"), ParseTimePart(matchTimeIec, "Min"), seconds, milliSecExplicit);
								preparedValue = timeSpanExplicit.TotalMilliseconds;
							}
							else
							{
								try
								{
									// Input that is not a TIME literal is read as seconds, so
									// "2.5" gives 2500 ms; unparsable text gives 0.
									preparedValue = double.Parse(iecDateTime) * 1000;
								}
								catch
								{
									preparedValue = 0d;
								}
							}
							break;
						}
					default:
						{
							break;
						}
				}
				if (preparedValue != null)
					return preparedValue;
			}
			catch { }
			return iecDateTime;
		}

		private int ParseTimePart(Match match, string groupName)
		{
			try
			{
				// A group that is missing or not an integer counts as 0, so a fractional hour such
				// as "1.5h" becomes 0 hours.
				return (string.IsNullOrEmpty(match.Groups[groupName].Value) ? 0 : int.Parse(match.Groups[groupName].Value));
			}
			catch
			{
				return 0;
			}
		}

		#endregion

		public override uint ParameterSignatureInTool(IDataElementNode5 node)
		{
			return CalculateSignature();
		}

		/// <summary>
		/// The CRC covers a type code, big-endian min and max, then the visible name; changing any
		/// of these changes the parameter signature.
		/// </summary>
		protected uint CalculateSignature()
		{
			List<byte> bytes = new List<byte>();
			uint minValueUint = 0;
			uint maxValueUint = UInt32.MaxValue;
			switch (dataElement.BaseType.ToLowerInvariant())
			{
				case "date_and_time":
					{
						bytes.Add((byte)ParameterTypes.DateAndTime);
						break;
					}
				case "date":
					{
						bytes.Add((byte)ParameterTypes.Date);
						break;
					}
				case "time_of_day":
					{
						bytes.Add((byte)ParameterTypes.TimeOfDay);
						// Last millisecond of a day: 24*3600*1000 - 1 = 86399999.
						maxValueUint = 86399999;
						break;
					}
				case "time":
					{
						bytes.Add((byte)ParameterTypes.Time);

						try
						{
							// A bound that does not parse as TIME stays at its default of 0 or
							// UInt32.MaxValue, because Convert throws on the returned string.
							minValueUint = Convert.ToUInt32((IecDateTimeToPreparedValueFormat(dataElement.MinValue)));
						}
						catch { }
						try
						{
							maxValueUint = Convert.ToUInt32((IecDateTimeToPreparedValueFormat(dataElement.MaxValue)));
						}
						catch { }
						break;
					}
			}
			// GetBytes is little-endian on the target hosts, so Reverse gives big-endian order.
			bytes.AddRange(BitConverter.GetBytes(minValueUint).Reverse());
			bytes.AddRange(BitConverter.GetBytes(maxValueUint).Reverse());
			bytes.AddRange(System.Text.Encoding.UTF8.GetBytes(dataElement.VisibleName));
			return CalculateSignatureUsingCrc32(bytes.ToArray());
		}

		public override object Simplify(object value)
		{
			return SimplifyImpl(value.ToString());
		}

		/// <summary>
		/// Only TIME values are rewritten to a short canonical form; the other types pass through
		/// unchanged.
		/// </summary>
		private string SimplifyImpl(string iecTime)
		{
			switch (dataElement.BaseType.ToLowerInvariant())
			{
				case "date_and_time":
				case "date":
				case "time_of_day":
					break;
				case "time":
					// .Value throws when parsing failed, and the exception goes back to the
					// caller.
					TimeSpan timeSpan = this.IecDateTimeToTimeSpan(iecTime).Value;
					if (timeSpan == TimeSpan.Zero)
					{
						// Zero is always written as "T#0s".
						return $"T#{timeSpan.Seconds:D}s";
					}
					else if (timeSpan.TotalSeconds < 1)
					{
						return $"T#{timeSpan.Milliseconds:D}ms";
					}
					else if (timeSpan.TotalSeconds < 60)
					{
						if (timeSpan.Milliseconds != 0)
						{
							return $"T#{timeSpan.Seconds:D}.{timeSpan.Milliseconds:D3}s";
						}
						else
						{
							return $"T#{timeSpan.Seconds:D}s";
						}
					}
					else if (timeSpan.TotalMinutes < 60)
					{
						if (timeSpan.Milliseconds != 0)
						{
							return $"T#{timeSpan.Minutes:D}m{timeSpan.Seconds:D}.{timeSpan.Milliseconds:D3}s";
						}
						else
						{
							return $"T#{timeSpan.Minutes:D}m{timeSpan.Seconds:D}s";
						}
					}
					else if (timeSpan.TotalHours < 24)
					{
						if (timeSpan.Milliseconds != 0)
						{
							// Days are folded into hours through TotalHours so that no "d" unit
							// appears.
							return $"T#{(int)timeSpan.TotalHours:D}h{timeSpan.Minutes:D}m{timeSpan.Seconds:D}.{timeSpan.Milliseconds:D3}s";
						}
						else
						{
							return $"T#{(int)timeSpan.TotalHours:D}h{timeSpan.Minutes:D}m{timeSpan.Seconds:D}s";
						}
					}
					else
					{
						if (timeSpan.Milliseconds != 0)
						{
							return $"T#{(int)timeSpan.TotalHours:D}h{timeSpan.Minutes:D}m{timeSpan.Seconds:D}.{timeSpan.Milliseconds:D3}s";
						}
						else
						{
							return $"T#{(int)timeSpan.TotalHours:D}h{timeSpan.Minutes:D}m{timeSpan.Seconds:D}.{timeSpan.Milliseconds:D3}s";
						}
					}
			}
			return iecTime;
		}

		private TimeSpan? IecDateTimeToTimeSpan(string iecTime)
		{
			try
			{
				if (iecTime != null)
				{
					TimeSpan timeSpan = new TimeSpan(0);
					// As in the prepared-value parser, "time" is shortened to "t" before the "m"
					// widening so that its "m" is not turned into "min".
					string timeIecNormalized = iecTime.ToLowerInvariant().Replace("ms", "x");
					timeIecNormalized = timeIecNormalized.Replace("time", "t");
					timeIecNormalized = timeIecNormalized.Replace("m", "min");
					timeIecNormalized = timeIecNormalized.Replace("x", "ms");
					Regex timeIec = new Regex(@"(?:T|TIME)\#((?<Day>\d*)d)?((?<Hour>\d+\.?\d*)h)?((?<Min>\d+\.?\d*)min)?((?<Sec>\d+\.?\d*)s)?((?<MilliSecExplicit>\d+\.?\d*)ms)?", RegexOptions.IgnoreCase);
					Match matchTimeIec = timeIec.Match(timeIecNormalized);
					if (matchTimeIec.Success)
					{
						int seconds = 0;
						int milliSecExplicit = ParseTimePart(matchTimeIec, "MilliSecExplicit");
						string secondsString = matchTimeIec.Groups["Sec"].Value;
						if (!string.IsNullOrEmpty(secondsString))
						{
							if (secondsString.Contains("."))
							{
								string[] secondsParts = secondsString.Split(new char[] { '.' });
								seconds = int.Parse(secondsParts[0]);
								milliSecExplicit += int.Parse(secondsParts[1].PadRight(3, '0'));
							}
							else
							{
								seconds = int.Parse(secondsString);
							}
						}
						timeSpan = new TimeSpan(ParseTimePart(matchTimeIec, "Day"), ParseTimePart(matchTimeIec, "Hour"), ParseTimePart(matchTimeIec, "Min"), seconds, milliSecExplicit);
					}
					else
					{

						int msec = 0;
						// A plain number is read as milliseconds here, unlike the seconds used in
						// the prepared-value parser; text that does not parse gives zero.
						int.TryParse(iecTime, out msec);
						timeSpan = new TimeSpan(0, 0, 0, 0, msec);
					}
					return timeSpan;
				}
			}
			catch { }
			return null;
		}

        #endregion
    }
}
