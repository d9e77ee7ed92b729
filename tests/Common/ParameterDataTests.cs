/*
 * Checks three parameter-model helpers on their own: turning display names into identifiers,
 * pairing a child's delimited values with its parent's, and writing only the attributes that were
 * set on custom parameter data to XML.
 */
using Seldelio.AP.Inverter.AC30Common.plugin.Model;
using Xunit;

namespace Seldelio.Tests.Common
{
    public class ParameterDataTests
    {
        /// <summary>
        /// A leading digit gains an underscore, signs and the percent sign are spelled out, and a
        /// name that is an IEC keyword, such as Time, gets a suffix.
        /// </summary>
        [Theory]
        [InlineData("10 V Ref.", "_10V_RefP")]
        [InlineData("Time", "Time_param")]
        [InlineData("-5..+5 %", "_MINUS_5TO_PLUS_5PCNT")]
        [InlineData("Motor [A]/Speed", "Motor_A_Speed")]
        public void ParameterNamesBecomeIecIdentifiers(string name, string identifier)
        {
            Assert.Equal(identifier, ParameterNameGenerator.GetName(name));
        }

        [Fact]
        public void ChildValuesPairWithParentValuesByPosition()
        {
            var parent = new ParentValues { ParentValueDelimitedString = "400V;230V" };
            var child = new ChildValues { ChildValueList = "11.5;20" };

            // Three child values cannot pair with two parent values, so the lookup is refused.
            Assert.False(new ChildValues { ChildValueList = "1;2;3" }.PopulateParentChildLookup(parent));
            Assert.True(child.PopulateParentChildLookup(parent));
            // Pairing is by position: the second parent value, 230V, takes the second child value,
            // 20.
            Assert.Equal("20", child.ParentChildLookup["230V"]);
        }

        [Fact]
        public void CustomParameterDataWritesItsSetAttributes()
        {
            var data = new CustomParameterData { viewLevel = "BASIC", isPref = "true" };

            var xml = data.ToXml();

            Assert.Equal("BASIC", (string)xml.Attribute("viewLevel"));
            Assert.Equal("true", (string)xml.Attribute("isPref"));
            Assert.Null(xml.Attribute("writeLevel"));
        }
    }
}
