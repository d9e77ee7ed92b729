/*
 * Tests the parameter model that the provider builds from the device Host opens. They cover the
 * node list and its types, limits, enums and bitfields, and how text values are parsed, checked
 * and normalised. They also cover saving values into the device parameter set and reading them
 * back through a fresh provider, and adding and removing a soft enum type in the device's type
 * definitions.
 */
using System.Linq;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.DeviceObject;
using Seldelio.AP.Common;
using Seldelio.AP.Common.SoftParameters;
using Seldelio.AP.Inverter.AC30Common.plugin.Model;
using Xunit;

namespace Seldelio.Tests.Common
{
    public class ParameterModelTests
    {
        [Fact]
        public void ProviderBuildsTheNodesFromTheDevice()
        {
            var provider = Host.Provider(Host.OpenProjectWithDevice());

            var nodes = provider.GetDataElements();

            // This is the provider's node order, not sorted by id: 976 comes first.
            Assert.Equal(new long[] { 976, 1, 2, 3, 1090, 5, 6, 697, 8, 1222, 1206, 1205, 1223, 1224, 55, 120,
                412, 1144, 1145, 1146, 1147, 1156, 1165, 1166, 1167, 1168, 1169, 1170, 1171, 1172, 1662, 1688, 1755 }, nodes.Select(n => n.ParameterId));
            var motorType = provider.GetDataElement(976);
            Assert.True(motorType.IsEnum);
            Assert.Equal(new[] { "INDUCTION", "PMAC" }, motorType.EnumerationValues.Select(v => v.VisibleName));
            Assert.Equal("INDUCTION", motorType.Value.ToString());
            Assert.Equal(ViewLevel.BASIC, ((IHasViewLevel)motorType).ViewLevel);
            Assert.Equal("Setup", motorType.ParentSection.Section.Name);

            var trim = provider.GetDataElement(1);
            Assert.Equal("INT", trim.Type);
            Assert.Equal(("-10", "100", "%"), (trim.Min, trim.Max, trim.Unit));
            // The INT type makes the value a short, not the text it came from.
            Assert.Equal((short)5, trim.Value);
            Assert.Equal(2, provider.GetDataElement(2).Precision);
            // A string parameter keeps its surrounding single quotes in the value.
            Assert.Equal("'AC30'", provider.GetDataElement(5).Value);

            var errorStatus = provider.GetDataElement(697);
            Assert.True(errorStatus.IsBitfield);
            // The fourth child has an empty name but still counts among the children.
            Assert.Equal(new[] { "Over Current", "Over Voltage", "Under Voltage", "" }, errorStatus.Children.Select(c => c.VisibleName));
            // The default is an unsigned int, while values read from a drive come back as ushort.
            Assert.Equal(5u, errorStatus.DefaultValue);

            var table = provider.GetDataElement(8);
            Assert.False(table.IsBitfield);
            // An array value is shown as text in braces, and the node is not treated as a
            // bitfield.
            Assert.Equal("{1,2,3}", table.Value);
        }

        [Fact]
        public void ValuesAreCheckedAndNormalised()
        {
            var provider = Host.Provider(Host.OpenProjectWithDevice());
            var trim = provider.GetDataElement(1);

            // Text that parses and lies within -10 to 100 is stored as a short and clears the
            // error.
            trim.Value = "50";
            Assert.Equal((short)50, trim.Value);
            Assert.False(trim.HasError);

            trim.Value = "12a";
            Assert.True(trim.HasError);
            Assert.Equal(Seldelio.Common.Localisation.Strings.NotAValidNumber, trim.Error);

            // 101 is one past the Max of 100, so it fails the limit check rather than the number
            // check.
            trim.Value = "101";
            Assert.True(trim.HasError);
            Assert.Equal(Seldelio.Common.Localisation.Strings.OutOfLimits, trim.Error);

            var rampTime = provider.GetDataElement(2);
            // The comma separator is turned into a point, giving 2.5; despite Precision 2, the
            // text is not padded to 2.50.
            rampTime.Value = "2,5";
            Assert.Equal("2.5", rampTime.Value);

            var motorType = provider.GetDataElement(976);
            motorType.Value = "PMAC";
            // GetEnumIndex turns the name back into its position, as text: 1 for PMAC.
            Assert.Equal("1", motorType.GetEnumIndex(motorType.Value));
        }

        [Fact]
        public void SavedValuesComeBackInANewProvider()
        {
            var device = Host.OpenProjectWithDevice();
            var provider = Host.Provider(device);
            provider.GetDataElement(1).Value = "42";
            provider.GetDataElement(976).Value = "PMAC";
            provider.GetDataElement(697).Value = "6";
            ((Project)SystemInstances.Engine.Projects.PrimaryProject).SetDirty();

            provider.Save();

            // Each value is stored as text in its parameter's UserComment, and the enum by its
            // index, 1, not by its name.
            Assert.Equal("42", device.DeviceParameterSet.GetParameter(1).UserComment);
            Assert.Equal("1", device.DeviceParameterSet.GetParameter(976).UserComment);
            // A new provider over the same device reads the stored text and returns typed values
            // again.
            var reloaded = Host.Provider(device);
            Assert.Equal((short)42, reloaded.GetDataElement(1).Value);
            Assert.Equal("PMAC", reloaded.GetDataElement(976).Value.ToString());
            Assert.Equal((ushort)6, reloaded.GetDataElement(697).Value);

            // A save that fails (here with no device) leaves the later saves working.
            provider.SetDevice(null);
            // With no device, Save throws; setting the device back must leave a later save
            // working.
            Assert.Throws<System.NullReferenceException>(() => provider.Save());
            provider.SetDevice(device);
            provider.GetDataElement(1).Value = "43";
            provider.Save();
            Assert.Equal("43", device.DeviceParameterSet.GetParameter(1).UserComment);
        }

        private class SoftEnum : ISoftParameterEnum
        {
            public string DeviceXmlTypeName => "Speeds";

            /// <summary>
            /// Entries are separated by semicolons, and the identifiers checked below come out as
            /// Low and High without the := part.
            /// </summary>
            public string EnumList => "Low;High:=5";
        }

        [Fact]
        public void SoftEnumTypeIsAddedToTheDeviceAndRemovedAgain()
        {
            var provider = Host.Provider(Host.OpenProjectWithDevice());
            var types = ((IDeviceObject14)provider.GetDeviceObjectToModify().Object).TypeDefinitions.Types;

            Assert.True(provider.AddSoftParameterEnum(new SoftEnum()));
            // The type is stored under local: followed by the DeviceXmlTypeName.
            var added = types["local:Speeds"];
            // Adding the same type again still returns true and keeps the first type object rather
            // than replacing it.
            Assert.True(provider.AddSoftParameterEnum(new SoftEnum()));
            Assert.Same(added, types["local:Speeds"]);
            Assert.Equal(new[] { "Low", "High" }, ((ITypeEnum)types["local:Speeds"]).TypeComponents.Select(c => c.Identifier));
            provider.RemoveSoftParameterEnum(new SoftEnum());

            // Removal takes the key out of the same Types dictionary read before the add.
            Assert.False(types.ContainsKey("local:Speeds"));
        }
    }
}
