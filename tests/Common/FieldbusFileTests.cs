/*
 * Tests the EtherCAT ESI and CANopen EDS generators on the device's parameter set by calling their
 * private content builder through reflection. The ESI tests parse the XML and check version
 * numbering, PDO entries and dictionary objects, then uncheck every option to show that mappings
 * and objects are left out. The EDS tests normalise line endings and check the text of individual
 * sections, and with the first option unchecked they check that only mapped objects are listed.
 * Object indexes are 0x2000 plus the parameter number, so 976 (0x3D0) becomes 0x23D0, and 697
 * becomes 0x22B9.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.FieldbusFileGenerator;
using Xunit;

namespace Seldelio.Tests.Common
{
    /// <summary>
    /// The generators' Generate asks for the file name in a save dialog, so the tests take the
    /// file contents from the method it writes.
    /// </summary>
    public class FieldbusFileTests
    {
        /// <summary>
        /// The arguments must match CreateFileContents' parameters: none for the ESI generator and
        /// the file name for the EDS generator. If the method is renamed, GetMethod returns null
        /// and the Invoke call throws.
        /// </summary>
        private static string Contents(IFieldbusFileGenerator generator, params object[] arguments)
        {
            return (string)generator.GetType().GetMethod("CreateFileContents", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(generator, arguments);
        }

        /// <summary>Sets an option as the dialog's check box binding does.</summary>
        private static void Uncheck(IFieldbusOption option)
        {
            // Looks up OptionValue on the option's runtime type, so the option's class must
            // declare a property with that name.
            option.GetType().GetProperty("OptionValue").SetValue(option, false);
        }

        [Fact]
        public void EsiFileHoldsTheProcessMappingsAndTheObjectDictionary()
        {
            var generator = new EtherCatEsiFileGenerator(Host.Provider(Host.OpenProjectWithDevice()));

            var esi = XDocument.Parse(Contents(generator));

            var device = esi.Descendants("Device").Single();
            Assert.Equal("#x00010009", (string)device.Element("Type").Attribute("RevisionNo"));
            Assert.Equal("AC30 V1.09", (string)device.Element("Name"));
            // Received PDO entries come first (976 and 1), then transmitted ones (2 and 697), each
            // with its index, P-number name, type and bit length.
            Assert.Equal(new[] { "#x23d0 P976_Motor_Type USINT 8", "#x2001 P1_Trim INT 16" },
                device.Element("RxPdo").Elements("Entry").Select(e => $"{e.Element("Index").Value} {e.Element("Name").Value} {e.Element("DataType").Value} {e.Element("BitLen").Value}"));
            Assert.Equal(new[] { "#x2002 P2_Ramp_Time REAL 32", "#x22b9 P697_Error_Status UDINT 32" },
                device.Element("TxPdo").Elements("Entry").Select(e => $"{e.Element("Index").Value} {e.Element("Name").Value} {e.Element("DataType").Value} {e.Element("BitLen").Value}"));

            var objects = device.Descendants("Object").ToDictionary(o => o.Element("Name").Value);
            // The dictionary leaves out Drive_Name and Table while keeping Over_Voltage.
            Assert.DoesNotContain("P5_Drive_Name", objects.Keys);
            Assert.Contains("P699_Over_Voltage", objects.Keys);
            Assert.DoesNotContain("P8_Table", objects.Keys);
            Assert.Equal("rw", objects["P1_Trim"].Element("Flags").Element("Access").Value);
            Assert.Equal("tr", objects["P1_Trim"].Element("Flags").Element("PdoMapping").Value);
        }

        [Fact]
        public void EsiOptionsLeaveOutTheMappingsAndTheDictionary()
        {
            var generator = new EtherCatEsiFileGenerator(Host.Provider(Host.OpenProjectWithDevice()));
            // Uses ForEach on Options, so Options is a List.
            generator.Options.ForEach(Uncheck);
            generator.SelectedVersion = new Version(1, 6);

            var device = XDocument.Parse(Contents(generator)).Descendants("Device").Single();

            Assert.Equal("#x00010006", (string)device.Element("Type").Attribute("RevisionNo"));
            Assert.Empty(device.Descendants("Entry"));
            Assert.Empty(device.Descendants("Object"));
        }

        [Fact]
        public void EdsFileDescribesTheParameters()
        {
            var generator = new CanOpenEdsFileGenerator(Host.Provider(Host.OpenProjectWithDevice()));

            var eds = Contents(generator, "AC30.eds").Replace("\r\n", "\n");

            Assert.Contains("RevisionNumber=0x00000003\n", eds);
            // The revision in the header must equal the default of sub-index 3 of object 1018;
            // three lines are skipped between its name and its default.
            Assert.Matches(@"\[1018sub3\]\nParameterName=Revision Number\n(.+\n){3}DefaultValue=0x00000003\n", eds);
            // The creation time depends on the clock, so only its 12-hour hh:mmAM/PM form is
            // checked.
            Assert.Matches(@"CreationTime=(0[1-9]|1[0-2]):[0-5]\d(AM|PM)\n", eds);
            Assert.Contains("[2001]\nParameterName=(0001)Trim\nObjectType=0x07\nDataType=0x0003\nAccessType=rww\nDefaultValue=5\nLowLimit=-10\nHighLimit=100\nPDOMapping=1\n", eds);
            Assert.Contains("[23D0]\nParameterName=(0976)Motor Type\nObjectType=0x07\nDataType=0x0005\nAccessType=ro\nDefaultValue=0\nLowLimit=0\nHighLimit=255\nPDOMapping=1\n", eds);
            // Sub-index 0 of 2008 holds the entry count, 3, and is read-only.
            Assert.Contains("[2008sub0]\nParameterName=Number of Entries\nObjectType=0x07\nDataType=0x0005\nAccessType=ro\nDefaultValue=3\n", eds);
        }

        [Fact]
        public void EdsWithoutAllParametersListsOnlyTheMappedOnes()
        {
            var generator = new CanOpenEdsFileGenerator(Host.Provider(Host.OpenProjectWithDevice()));
            Uncheck(generator.Options[0]);

            var eds = Contents(generator, "AC30.eds").Replace("\r\n", "\n");

            // With the first option unchecked, only the four mapped objects are listed, in the
            // same order as the ESI entries.
            Assert.Contains("SupportedObjects=4\n1=0x23D0\n2=0x2001\n3=0x2002\n4=0x22B9\n", eds);
        }
    }
}
