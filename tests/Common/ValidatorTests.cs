/*
 * Checks that DataElementNodeValidatorFactory picks a validator from a DataElement's base type, or
 * the enum validator when the element lists enumeration values. It also checks that each validator
 * converts between the drive's big-endian bytes, IEC-style text and values for writing, and
 * range-checks input against MinValue and MaxValue. Each test builds a DataElement, gets its
 * validator through the Validator helper and calls it directly, so tests share no state. The last
 * test builds a DataElementNode from a Parameter and recomputes its CRC-32 signature from a byte
 * layout written out by hand.
 */
using System.Linq;
using System.Text;
using _3S.CoDeSys.DeviceObject;
using Seldelio.AP.Common;
using Seldelio.AP.Inverter.AC30Common.plugin.Model;
using Xunit;

namespace Seldelio.Tests.Common
{
    public class ValidatorTests
    {
        /// <summary>
        /// The cast gives tests access to VerifyValue, Value, ValueChanged and the online read and
        /// write conversions; it throws InvalidCastException if the factory returns a validator
        /// without IDataElementNodeValidator3.
        /// </summary>
        private static IDataElementNodeValidator3 Validator(DataElement element)
        {
            return (IDataElementNodeValidator3)new DataElementNodeValidatorFactory().GetValidator(element);
        }

        /// <summary>
        /// Each row pairs a base type with the validator class name expected; LINT and a user type
        /// name show the fallback to the default validator.
        /// </summary>
        [Theory]
        [InlineData("WORD", "UInt16DataElementNodeValidator")]
        [InlineData("bit", "ByteDataElementNodeValidator")]
        [InlineData("REAL", "SingleDataElementNodeValidator")]
        [InlineData("STRING[32]", "StringDataElementNodeValidator")]
        [InlineData("TIME_OF_DAY", "DateTimeDataElementNodeValidator")]
        [InlineData("LINT", "DefaultDataElementNodeValidator")]
        [InlineData("MyStruct", "DefaultDataElementNodeValidator")]
        public void FactoryPicksTheCheckerByBaseType(string baseType, string validator)
        {
            Assert.Equal(validator, Validator(new DataElement { BaseType = baseType }).GetType().Name);
        }

        [Fact]
        public void EnumerationTakesTheEnumCheckerWhateverItsBaseType()
        {
            // An INT with enumeration values still gets the enum validator, which maps names to
            // their numeric text for writing and numbers back to names for reading.
            var element = new DataElement { BaseType = "INT" };
            element.Enumeration.Add(new EnumerationValue("0", "Stop"));
            element.Enumeration.Add(new EnumerationValue("1", "Run"));
            var validator = Validator(element);

            Assert.Equal("EnumDataElementNodeValidator", validator.GetType().Name);
            Assert.Equal("1", validator.GetPreparedOnlineValueForWriting("Run"));
            Assert.Equal("Stop", validator.GetPreparedOnlineValueForReading("0").ToString());
            // Bytes 00 01 read big-endian give the INT value 1, returned as a short.
            Assert.Equal((short)1, validator.BytesToObjectValue(new byte[] { 0, 1 }));
        }

        [Fact]
        public void IntegerValuesAreCheckedAgainstTheElementLimits()
        {
            var validator = Validator(new DataElement { BaseType = "INT", MinValue = "-10", MaxValue = "100" });
            ConversionStatus status;

            validator.VerifyValue("50", out status);
            Assert.Equal(ConversionStatus.Ok, status);
            // 101 is one above MaxValue 100.
            validator.VerifyValue("101", out status);
            Assert.Equal(ConversionStatus.Exceeded, status);
            validator.VerifyValue("12a", out status);
            Assert.Equal(ConversionStatus.Malformed, status);
            // Empty text returns null with ValueNotSpecified rather than Malformed.
            Assert.Null(validator.VerifyValue("", out status));
            Assert.Equal(ConversionStatus.ValueNotSpecified, status);

            // The IEC hex literal 16#FFFF wraps into the 16-bit signed range as -1; bytes FF FE
            // read big-endian give 0xFFFE, which is -2.
            Assert.Equal((short)-1, validator.Value("16#FFFF"));
            Assert.Equal((short)-2, validator.BytesToObjectValue(new byte[] { 0xFF, 0xFE }));
            // Values are compared after parsing, so "7" and "+7" count as unchanged.
            Assert.False(validator.ValueChanged("7", "+7"));
        }

        [Fact]
        public void RealValuesReadBigEndianAndAcceptACommaAsDecimalPoint()
        {
            var validator = Validator(new DataElement { BaseType = "REAL", MinValue = "0", MaxValue = "10" });
            ConversionStatus status;

            // 3F C0 00 00 is the IEEE-754 single 1.5 in big-endian order.
            Assert.Equal(1.5f, validator.BytesToObjectValue(new byte[] { 0x3F, 0xC0, 0, 0 }));
            // The comma is turned into a point in the returned text.
            Assert.Equal("2.5", validator.VerifyValue("2,5", out status));
            Assert.Equal(ConversionStatus.Ok, status);
            // 10.5 is above MaxValue 10.
            validator.VerifyValue("10.5", out status);
            Assert.Equal(ConversionStatus.Exceeded, status);
            validator.VerifyValue("-abc", out status);
            Assert.Equal(ConversionStatus.Malformed, status);
        }

        [Fact]
        public void TimeValuesGoFromDriveMillisecondsToIecTextAndBack()
        {
            var validator = Validator(new DataElement { BaseType = "TIME" });

            // The drive sends TIME as milliseconds: 0x055E38C9 is 90061001, which splits into
            // 86400000 + 3600000 + 60000 + 1000 + 1, that is 1d1h1m1s1ms.
            Assert.Equal("T#1d1h1m1s1ms", validator.BytesToObjectValue(new byte[] { 0x05, 0x5E, 0x38, 0xC9 }));
            Assert.Equal(90061001.0, validator.GetPreparedOnlineValueForWriting("T#1d1h1m1s1ms"));
            // Fractional units are allowed: 1.25 s gives 1250 ms.
            Assert.Equal(1250.0, validator.GetPreparedOnlineValueForWriting("T#1.25s"));
            // The prefix may be lower case, and 2m30ms gives 120000 + 30 = 120030.
            Assert.Equal(120030.0, validator.GetPreparedOnlineValueForWriting("t#2m30ms"));
            Assert.Equal(90000.0, validator.GetPreparedOnlineValueForWriting("TIME#1m30s"));
            // Equal durations written differently compare as unchanged.
            Assert.False(validator.ValueChanged("T#1s", "T#1000ms"));

            ConversionStatus status;
            // A negative duration is reported as out of range, not as malformed.
            validator.VerifyValue("T#-5s", out status);
            Assert.Equal(ConversionStatus.Exceeded, status);
        }

        [Fact]
        public void DateAndTimeOfDayValuesComeFromTheDriveAsSecondsAndMilliseconds()
        {
            // DATE_AND_TIME arrives as Unix-epoch seconds: 0x5E119834 is 1578211380, and the text
            // drops leading zeros on month, day, hour and minute.
            Assert.Equal("DT#2020-1-5-8:3:0.0", Validator(new DataElement { BaseType = "DATE_AND_TIME" })
                .BytesToObjectValue(new byte[] { 0x5E, 0x11, 0x98, 0x34 }));
            var timeOfDay = Validator(new DataElement { BaseType = "TIME_OF_DAY" });
            // TIME_OF_DAY arrives as milliseconds since midnight: 0x0036F074 is 3600500, one hour
            // and 500 ms.
            Assert.Equal("TOD#1:0:0.500", timeOfDay.BytesToObjectValue(new byte[] { 0x00, 0x36, 0xF0, 0x74 }));
            // Both texts parse to the same time of day, so the value counts as unchanged.
            Assert.False(timeOfDay.ValueChanged("TOD#1:0:0.5", "TOD#01:00:00.500"));
        }

        [Fact]
        public void StringsAreQuotedAndEndAtTheFirstNul()
        {
            var validator = Validator(new DataElement { BaseType = "STRING[8]" });

            // Decoding stops at the first zero byte, so the 'c' after it is dropped, and the
            // result is wrapped in single quotes.
            Assert.Equal("'ab'", validator.BytesToObjectValue(new byte[] { (byte)'a', (byte)'b', 0, (byte)'c' }));
            Assert.Equal("'x'", validator.Value("'x'"));
            // For writing, the quotes are removed and the text becomes its UTF-8 bytes carried one
            // per char, so é becomes C3 A9.
            Assert.Equal("\u00c3\u00a9", validator.GetPreparedOnlineValueForWriting("'\u00e9'"));
        }

        [Fact]
        public void BoolAcceptsOnlyTrueOrFalseText()
        {
            var validator = Validator(new DataElement { BaseType = "BOOL" });
            ConversionStatus status;

            validator.VerifyValue("TRUE", out status);
            Assert.Equal(ConversionStatus.Ok, status);
            // VerifyValue rejects "1" as Exceeded, even though Value converts it to true.
            validator.VerifyValue("1", out status);
            Assert.Equal(ConversionStatus.Exceeded, status);
            Assert.Equal(true, validator.Value("1"));
            // A byte of 2 reads as True, not only a byte of 1.
            Assert.Equal("True", validator.BytesToObjectValue(new byte[] { 2 }));
        }

        [Fact]
        public void SignatureIsTheCrc32OfTypeLimitsNameAndUnit()
        {
            var parameter = new Parameter { Id = 7, BaseType = "WORD", MinValue = "1", MaxValue = "65535", VisibleName = "Ramp", Unit = "s", Value = "1" };
            // The hashed layout is the ParameterTypes code as one byte, MinValue and MaxValue as
            // four big-endian bytes each (1 is 00 00 00 01, 65535 is 00 00 FF FF), then
            // VisibleName and Unit joined in UTF-8, "Ramp" + "s".
            var layout = new byte[] { (byte)ParameterTypes.UnsignedInt16, 0, 0, 0, 1, 0, 0, 0xFF, 0xFF }
                .Concat(Encoding.UTF8.GetBytes("Ramps")).ToArray();

            var node = new DataElementNode(parameter, new DataElementNodeValidatorFactory(), null);

            Assert.Equal(System.IO.Hashing.Crc32.HashToUInt32(layout), node.ParameterSignatureInTool);
            // The signature is not fixed when the node is built: changing Unit from s to ms
            // changes it.
            parameter.Unit = "ms";
            Assert.NotEqual(System.IO.Hashing.Crc32.HashToUInt32(layout), node.ParameterSignatureInTool);

            // A SINT's limits are sign-extended: a minimum of 0 is 00 00 00 00.
            var offset = new Parameter { Id = 8, BaseType = "SINT", MinValue = "0", MaxValue = "100", VisibleName = "Offset", Unit = "%", Value = "1" };
            // MaxValue 100 is 00 00 00 64, and the text is "Offset" followed by "%".
            layout = new byte[] { (byte)ParameterTypes.SignedInt8, 0, 0, 0, 0, 0, 0, 0, 100 }.Concat(Encoding.UTF8.GetBytes("Offset%")).ToArray();
            Assert.Equal(System.IO.Hashing.Crc32.HashToUInt32(layout), new DataElementNode(offset, new DataElementNodeValidatorFactory(), null).ParameterSignatureInTool);
        }
    }
}
