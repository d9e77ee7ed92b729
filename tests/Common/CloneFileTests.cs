/*
 * Builds clone files in memory and reads them back through the common plug-in's clone reader.
 * MakeCloneFile writes a fixed header and a section table with the start and end offsets of three
 * sections, and the tests feed it soft-parameter, current-value and application bytes. With a
 * parameter set provider the reader names values, converts them to text and gives categories; with
 * none it falls back to hex. A record that runs past its section leaves the current values null
 * while the header is still read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Seldelio.AP.Common;
using Xunit;

namespace Seldelio.Tests.Common
{
    public class CloneFileTests
    {
        /// <summary>
        /// A clone file as the drive writes it: a 128-byte header, the 128-byte section table,
        /// then the saved soft parameters, the current values and the application.
        /// </summary>
        internal static byte[] MakeCloneFile(byte[] softRecords, byte[] currentRecords, byte[] application)
        {
            // Fields are placed at fixed offsets: descriptor at 16, version bytes at 32, power
            // stack at 36, drive name at 40, serial at 72, firmware bytes at 88 and a description
            // at 92; the version bytes come back as "01-02-00-00".
            var header = new byte[128];
            Text("AC30 CLONE").CopyTo(header, 16);
            new byte[] { 1, 2, 0, 0 }.CopyTo(header, 32);
            header[36] = 7;
            Text("Pump 1").CopyTo(header, 40);
            Text("SN123").CopyTo(header, 72);
            new byte[] { 2, 5, 0, 0x1A }.CopyTo(header, 88);
            Text("Application").CopyTo(header, 92);

            var table = new byte[128];
            Text("SECTIONS").CopyTo(table, 0);
            // Sections start after the two 128-byte blocks. With 9 soft, 20 current and 16
            // application bytes, they cover 256–264, 265–284 and 285–300.
            int start = 256;
            var sections = new List<byte>();
            foreach (var (index, data) in new[] { (1, softRecords), (3, currentRecords), (4, application) })
            {
                // Each section index has an 8-byte slot starting at 8 + 8 × index, holding the
                // start and then the inclusive end. Section 1 uses offsets 16 and 20, section 3
                // uses 32 and 36, and section 4 uses 40 and 44; an empty section ends one byte
                // before it starts.
                BigEndian((uint)start).CopyTo(table, 8 + 8 * index);
                BigEndian((uint)(start + data.Length - 1)).CopyTo(table, 12 + 8 * index);
                sections.AddRange(data);
                start += data.Length;
            }
            var file = header.Concat(table).Concat(sections).ToArray();
            // The total length, 301 in the example above, goes at offset 4 once every section is
            // appended.
            BigEndian((uint)file.Length).CopyTo(file, 4);
            return file;
        }

        private static byte[] Text(string text) => Encoding.ASCII.GetBytes(text);

        /// <summary>
        /// Reverses the BitConverter bytes, which puts the most significant byte first on a
        /// little-endian machine.
        /// </summary>
        private static byte[] BigEndian(uint value) => BitConverter.GetBytes(value).Reverse().ToArray();

        [Fact]
        public void ReadsHeaderSectionsAndParameterRecordsThroughTheParameterSet()
        {
            var provider = Host.Provider(Host.OpenProjectWithDevice());
            var soft = new byte[] { 2, 0x03, 0xD0, 0xDE, 0xAD, 0xBE, 0xEF, 0x00, 0x01 };
            // Each record here is a length byte, a two-byte tag, one more byte, then that many
            // value bytes. 0x03D0 is 976, 0xFFF6 is -10 as a 16-bit value, and 0x270F is 9999, a
            // tag the parameter set does not name.
            var current = new byte[] { 2, 0x03, 0xD0, 1, 0x00, 0x01, 2, 0x00, 0x01, 0, 0xFF, 0xF6, 4, 0x27, 0x0F, 0, 0x3F, 0x80, 0, 0 };
            var application = Enumerable.Range(0, 16).Select(i => (byte)i).ToArray();
            var bytes = MakeCloneFile(soft, current, application);

            var cloneFile = Host.Common().GetCloneFileReadWriteFactory().CreateCloneFileReader(provider).ReadCloneFile(bytes);

            Assert.Equal("AC30 CLONE", cloneFile.Header.CloneDescriptor);
            Assert.Equal("01-02-00-00", cloneFile.Header.CloneFileVersion);
            Assert.Equal(7u, cloneFile.Header.PowerStackRequired);
            Assert.Equal("Pump 1", cloneFile.Header.DriveName);
            Assert.Equal("2.5.1A", cloneFile.Header.FirmwareVersion);
            Assert.Equal((uint)bytes.Length, cloneFile.Header.FileLength);
            Assert.Equal("SECTIONS", cloneFile.SectionPointers.FileDescription);
            Assert.Equal(application, cloneFile.ApplicationBinary);
            Assert.Equal(0xDEADBEEF, Assert.Single(cloneFile.SavedSoftParameterValues.SoftParameterInfos).ParameterSignature);

            var values = cloneFile.CurrentParameterValues.CloneParameterInfosAll;
            Assert.Equal(new long[] { 976, 1, 9999 }, values.Select(v => v.ParameterTag));
            Assert.Equal(new[] { "Motor Type", "Trim", "Parameter Name Found" }, values.Select(v => v.ParameterName));
            Assert.Equal(new[] { CloneCategory.EXCLUDE, CloneCategory.NORMAL, CloneCategory.CloneNone }, values.Select(v => v.ParameterCloneCategory).ToArray());
            // The unnamed tag 9999 gets no value string, signature or clone category.
            Assert.Equal(new[] { "1", "-10", null }, values.Select(v => v.ParameterValueString));
            Assert.Equal(new uint[] { 0xDEADBEEF, 0, 0 }, values.Select(v => v.ParameterSignature));
            Assert.Equal(1, values[0].ParameterValueNotDefault);
        }

        [Fact]
        public void WithoutAParameterSetValuesAreShownAsHex()
        {
            // Built with a null provider, so the 4-byte value is shown as the hex of its raw
            // bytes.
            var bytes = MakeCloneFile(new byte[0], new byte[] { 4, 0x00, 0x10, 0, 0x3F, 0x80, 0, 0 }, new byte[0]);

            var value = Assert.Single(Host.Common().GetCloneFileReadWriteFactory().CreateCloneFileReader(null).ReadCloneFile(bytes).CurrentParameterValues.CloneParameterInfosAll);

            Assert.Equal("3F800000", value.ParameterValueString);
            Assert.Null(value.ParameterName);
        }

        [Fact]
        public void ARecordRunningPastItsSectionLeavesTheValuesUnread()
        {
            // The length byte says 8, but only one value byte follows before the section ends.
            var bytes = MakeCloneFile(new byte[0], new byte[] { 8, 0x00, 0x10, 0, 1 }, new byte[0]);

            var cloneFile = Host.Common().GetCloneFileReadWriteFactory().CreateCloneFileReader(null).ReadCloneFile(bytes);

            Assert.Equal("AC30 CLONE", cloneFile.Header.CloneDescriptor);
            Assert.Null(cloneFile.CurrentParameterValues);
        }
    }
}
