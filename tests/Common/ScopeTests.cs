/*
 * Exercises the drive scope through a logged-in test drive. Trigger and sampling settings are
 * written as drive parameters and read back, and the sample rate is derived from the tick and
 * channel count. The scope parameter service names tags and builds its menu XML. The trace is read
 * either from drive memory or over HTTP in two halves. Connect opens a project, adds and logs into
 * a drive, and builds the upload/download manager. It fills the drive and transfer fields, so
 * every test calls it before using either.
 */
using System;
using System.Linq;
using System.Net;
using System.Xml;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Online;
using _3S.CoDeSys.DeviceObject;
using Seldelio.AP.Common;
using Seldelio.AP.Common.ProjectArchiveSvc;
using Seldelio.AP.Common.Scope;
using Seldelio.AP.Inverter.AC30Common.plugin.Model;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.Scope;
using Xunit;

namespace Seldelio.Tests.Common
{
    /// <summary>
    /// The drive scope's model against the host stand-in's drive. The scope and its channel
    /// classes hold WPF colours and cannot load under Mono, so these tests enter at the sampling
    /// and trigger manager, the scope's parameter service and the trace read.
    /// </summary>
    public class ScopeTests
    {
        private static readonly IPAddress DriveAddress = IPAddress.Parse("192.168.1.30");

        private NetworkDevice drive;
        private IUploadDownloadManager4 transfer;

        private DeviceParameterSetProvider Connect(bool onThisMachine = false)
        {
            var device = Host.OpenProjectWithDevice();
            drive = Host.AddDrive("Pump", "0301.A8C0", 4455);
            // Pointing the drive's address tag at loopback lets the transfer manager reach the
            // local web server in the HTTP trace test.
            if (onThisMachine)
            {
                drive.Values[Seldelio.Common.Constants.Tag.IPAddress] = new byte[] { 127, 0, 0, 1 };
            }
            var provider = Host.Provider(device);
            var onlineDevice = Host.Login(device, drive);
            // The selected drive takes its details from the online device and the provider before
            // the transfer manager is built on it.
            var selected = new AC30Drive();
            selected.PopulateDriveInfo(onlineDevice, provider, SystemInstances.Engine.MessageService);
            transfer = (IUploadDownloadManager4)Host.Common().CreateUploadDownloadManager(new DriveTests.SelectedDriveNetwork(selected, onlineDevice), SystemInstances.Engine.MessageService, SystemInstances.Engine, null, null);
            return provider;
        }

        [Fact]
        public void TriggerAndSamplingWrittenToTheDriveReadBackTheSame()
        {
            var scope = new ScopeSamplingAndTriggerManager(DriveAddress, new DriveParameterServiceCodesys(Connect(), transfer));

            scope.TriggerMode = TriggerModeEnum.DelayedTrigger;
            scope.TimeTick = TimeTickEnum.TenthSecond;
            scope.TriggerDirection = TriggerDirectionEnum.Negative;
            scope.TriggerLevel = 2.5f;
            scope.SampleNumber = 2048;

            // Parameter 1165 holds the setting as two bytes; only the exact bytes are checked.
            Assert.Equal(new byte[] { 0, 3 }, drive.Values[1165]);
            Assert.Equal(TriggerModeEnum.DelayedTrigger, scope.TriggerMode);
            Assert.Equal(TimeTickEnum.TenthSecond, scope.TimeTick);
            Assert.Equal(TriggerDirectionEnum.Negative, scope.TriggerDirection);
            Assert.Equal(2.5f, scope.TriggerLevel);
            Assert.Equal(2048u, scope.SampleNumber);
            // Off the 1 ms tick a sample takes one period of the 4 kHz stack.
            Assert.Equal(0.25m, scope.SampleRateInMs);
        }

        [Fact]
        public void ScrollRunsOnTheMillisecondTickAndSlowsWithTheChannelCount()
        {
            var scope = new ScopeSamplingAndTriggerManager(DriveAddress, new DriveParameterServiceCodesys(Connect(), transfer));
            scope.TimeTick = TimeTickEnum._10mS;
            scope.TriggerSource = 7;

            scope.TriggerMode = TriggerModeEnum.ContinuousCapture;
            scope.NoOfChannels = 5;

            Assert.Equal(new byte[] { 0, 0, 0, 0 }, drive.Values[1165].Concat(drive.Values[1170]));
            // Continuous capture runs on the 1 ms tick whatever TimeTick was, and with five
            // channels the scope samples every third tick, so every 3 ms.
            Assert.Equal(3u, scope.SamplingNumber);
            Assert.Equal(3m, scope.SampleRateInMs);
            Assert.Equal(new uint[] { 1, 2, 3, 4, 5 }, scope.TriggerSourceNumbers);
            // Trigger source 7 is not among channels 1 to 5, so it falls back to 1.
            Assert.Equal(1u, scope.TriggerSource);
        }

        [Fact]
        public void ScopeParameterServiceNamesTheSpecialVariablesAndAddsTheirMenu()
        {
            var service = new DriveScopeParameterServiceCodesys(Connect(), transfer);

            // Tag 9999 is not known and comes back as Unknown Tag instead of failing.
            var names = service.GetParameterNameInfos(DriveAddress, new[] { 1168L, 30001, 9999 }.ToList()).ParameterList;
            var menus = service.GetDriveMenus(DriveAddress);

            Assert.Equal(new[] { "Trigger Level", "Id Demand", "Unknown Tag" }, names.Select(n => n.Name));
            Assert.Equal(("REAL", "A"), (names[1].Type, names[1].Units));
            // Under Setup/Scope the channel-tag parameter 1156 carries its name, and the special
            // variables sit in their own top-level menu with tags 30001 and 30002.
            Assert.Equal("Scope Channel Tags", ((XmlElement)menus.SelectSingleNode("/menu/menu[@name='Setup']/menu[@name='Scope']/parameter[@pno='1156']")).GetAttribute("name"));
            Assert.Equal(new[] { "30001", "30002" }, menus.SelectNodes("/menu/menu[@name='Special Variables']/parameter/@pno").Cast<XmlNode>().Select(n => n.Value));
        }

        [Fact]
        public void TraceReadFromTheDriveMemoryHoldsTheChannelsOfTheScopeSetup()
        {
            var service = new DriveParameterServiceCodesys(Connect(), transfer);
            var scope = new ScopeSamplingAndTriggerManager(DriveAddress, service);
            scope.NoOfChannels = 2;
            scope.SampleNumber = 2048;
            // The channel list includes 976, which the next line writes as 1; each record's second
            // value matches it.
            service.SetParameterValue(DriveAddress, 1156, "{0,2,976}");
            drive.Write(976, "1");

            byte[] trace = transfer.GetTraceBinBytesFromDrive();

            // The scope reads the whole trace area, 32768 bytes: 2048 records of a time and two
            // channels, then the rest of the area.
            Assert.Equal(32768, trace.Length);
            // Each record is 12 bytes: a float time, then one float per channel. 2048 records take
            // 24576 bytes, leaving 8192 bytes of the area.
            var records = Enumerable.Range(0, 2048)
                .Select(r => new { Time = new TimeSpan((long)Single(trace, r * 12) * 10), Values = new[] { Single(trace, r * 12 + 4), Single(trace, r * 12 + 8) } })
                .ToList();
            Assert.All(records, r => Assert.Equal(new[] { 10.0f, 1.0f }, r.Values));
            // The time float counts microseconds, and multiplying by 10 gives 100 ns TimeSpan
            // ticks. With records 1 ms apart, the last of 2048 records falls at 2047 ms.
            Assert.Equal(TimeSpan.FromMilliseconds(2047), records.Last().Time);
        }

        [Fact]
        public void TraceHalvesComeFromTheDrivesWebServer()
        {
            Connect(onThisMachine: true);
            using (var web = new Seldelio.Stubs.Drive.Drive("127.0.0.1", 8080))
            {
                // Four samples, each a time and one value. The first half returns the first two
                // samples and the second half the last two, as consecutive big-endian floats.
                web.TraceSamples.AddRange(new[] { new[] { 0f, 1f }, new[] { 1000f, 2f }, new[] { 2000f, 3f }, new[] { 3000f, 4f } });
                web.Start();

                byte[] first = transfer.GetTraceBinBytesFromDrive(TraceBinBufferSection.Buffer_1);
                byte[] second = transfer.GetTraceBinBytesFromDrive(TraceBinBufferSection.Buffer_2);

                Assert.Equal(new[] { 0f, 1f, 1000f, 2f }, Enumerable.Range(0, first.Length / 4).Select(i => Single(first, i * 4)));
                Assert.Equal(new[] { 2000f, 3f, 3000f, 4f }, Enumerable.Range(0, second.Length / 4).Select(i => Single(second, i * 4)));
            }
        }

        /// <summary>A big-endian float, as the scope decodes the trace.</summary>
        private static float Single(byte[] bytes, int offset)
        {
            // BitConverter reads in machine order, so reversing the four bytes gives a big-endian
            // read on a little-endian machine.
            return BitConverter.ToSingle(new[] { bytes[offset + 3], bytes[offset + 2], bytes[offset + 1], bytes[offset] }, 0);
        }
    }
}
