/*
 * Runs the firmware library, LAN discovery and upgrade code against an EthernetDrive on loopback,
 * started in the constructor and disposed after each test together with a fresh temp library
 * folder. Discovery waits in Found until the browser lists exactly one drive. The upgrade tests
 * put the drive into boot mode with GotoBootMode before SendFwStream, then watch the install view
 * model's state text and its CloseWindow event. Image builds files in the header layout
 * FirmwareFile reads, so tests can vary the version, the drive type and the marker.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Seldelio.AP.Common;
using Seldelio.AP.Common.Firmware;
using Seldelio.AP.Common.ProjectArchiveSvc;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.DctEthernetComms;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.HttpProjectArchiveSvc;
using Seldelio.AP.Inverter.AC30Common.plugin.Properties;
using Seldelio.AP.Inverter.AC30Common.plugin.ViewModel;
using Seldelio.Stubs.Drive;
using Xunit;

namespace Seldelio.Tests.Firmware
{
    /// <summary>
    /// The firmware library, the LAN drive browser and the firmware upgrade against the stand-in
    /// drive's Ethernet side (UDP on the port of the settings, TCP 1000, on 127.0.0.1).
    /// DriveFirmwareVM, DctDriveEditVM and the manager's methods that show a WPF message box
    /// (GetFirmwareFile, CreateFirmwareUpgrader) cannot load under Mono: these tests enter at the
    /// manager's library methods, the browser, the upgrader and the install view model's messages.
    /// </summary>
    public class FirmwareTests : IDisposable
    {
        private readonly EthernetDrive drive;
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder and no test
        /// sees another's firmware.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public FirmwareTests()
        {
            // Sending broadcasts to loopback lets DriveBrowser discovery reach the drive without a
            // network; Settings.Default is static, so this holds for the whole process.
            Settings.Default["DctBroadcastAddress"] = "127.0.0.1";
            // The drive listens on the UDP port from the settings and on TCP 1000, and reports the
            // name Pump.
            drive = new EthernetDrive("127.0.0.1", Settings.Default.DctDriveUdpPort, 1000) { Name = "Pump" };
            drive.Start();
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            drive.Dispose();
            // The recursive delete also removes the version subfolders the tests create.
            Directory.Delete(folder, true);
        }

        [Fact]
        public void LibraryListsTheFolderAddsAFileUnderItsVersionAndRemovesOne()
        {
            // One image sits in a V-named version folder and one sits loose in the root; the root
            // file's version 3.2.0 can only come from its header.
            Directory.CreateDirectory(Path.Combine(folder, "V2.14.1"));
            File.WriteAllBytes(Path.Combine(folder, "V2.14.1", "AC30.30x"), Image("2.14.1"));
            File.WriteAllBytes(Path.Combine(folder, "AC30P.30p"), Image("3.2.0", InverterType.AC30SmC));
            string added = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".30x");
            File.WriteAllBytes(added, Image("2.15.0"));
            var manager = new DriveFirmwareManager(folder, null);

            Assert.Equal(new[] { "2.14.1", "3.2.0" }, manager.FirmwareVersions.Select(f => f.Version));
            IFirmware firmware = manager.AddFirmwareFile(added);
            // Deleting the source right after adding shows that AddFirmwareFile copied the bytes
            // into the library.
            File.Delete(added);
            // Removing 2.14.1 deletes its whole V2.14.1 folder, as checked at the end of the test.
            manager.RemoveFirmwareFile(manager.FirmwareVersions.Single(f => f.Version == "2.14.1"));

            Assert.Equal(Path.Combine(folder, "V2.15.0", Path.GetFileName(added)), firmware.Path);
            Assert.Equal(Image("2.15.0"), File.ReadAllBytes(firmware.Path));
            // The versions are sorted because the list order after an add is not part of what is
            // checked.
            Assert.Equal(new[] { "2.15.0", "3.2.0" }, manager.FirmwareVersions.Select(f => f.Version).OrderBy(v => v));
            Assert.False(Directory.Exists(Path.Combine(folder, "V2.14.1")));
        }

        [Fact]
        public void BrowserFindsTheDriveAndItsNewNameAndAddressReachIt()
        {
            using (var browser = new DriveBrowser(null))
            {
                // The discovery reply carries the name, firmware version and MAC; the local
                // adapter is loopback because that is where the drive answered.
                ISimpleDriveInfo3 found = Found(browser);
                Assert.Equal(("Pump", "2.14.1", "127.0.0.1", "00-80-F4-30-00-01"), (found.DriveName, found.Firmware, found.IpAddress.ToString(), found.MacIdString));
                Assert.Equal(InverterType.Ethernet, found.DriveType);
                Assert.Equal(IPAddress.Loopback, found.LocalEthernetAdapter);
                browser.SelectedDrive = found;
                // The edit goes to a clone, so found keeps the old address, which is passed as the
                // address to contact.
                var edited = (ISimpleDriveInfo3)found.Clone();
                edited.DriveName = "Pump 2";
                edited.IpAddress = IPAddress.Parse("127.0.0.2");
                edited.DhcpEnabled = true;

                // With the last argument true, the drive's SavedToFlash flag ends up set, as
                // checked below.
                new DriveFirmwareManager(folder, browser).UpdateDriveSettings(edited, found.IpAddress, true);

                // The browser's SelectedDrive is replaced with the drive's new details once it
                // picks them up.
                WaitFor(() => browser.SelectedDrive.DriveName == "Pump 2");
                Assert.Equal(("Pump 2", "127.0.0.2", true, true), (drive.Name, drive.IpAddress, drive.Dhcp, drive.SavedToFlash));
                Assert.Equal("127.0.0.2", browser.SelectedDrive.IpAddress.ToString());
            }
        }

        [Fact]
        public void UpgradeGoesThroughBootModeHeaderAndProgramAndTheDriveReportsTheNewVersion()
        {
            using (var browser = new DriveBrowser(null))
            {
                byte[] image = Image("2.15.0");
                using (var upgrader = new SeldelioFwUpgrader(Found(browser)))
                {
                    var install = new InstallDriveFirmwareVM(Found(browser), upgrader, new DriveFirmwareManager(folder, browser));
                    bool closed = false;
                    install.CloseWindow += (sender, e) => closed = true;
                    // 1.8.0 is refused as incompatible, but the send button stays visible; 2.15.0
                    // with the "(BootLoader)" prefix is accepted.
                    install.NewFwVersion = "1.8.0";
                    Assert.True(install.ShowSendFirmware);
                    Assert.False(install.CompatibleFirmware);
                    Assert.Equal("Error: This Firmware is not compatible with the selected drive", install.FwWarningMessage);
                    install.NewFwVersion = "(BootLoader) 2.15.0";
                    Assert.True(install.ShowSendFirmware);
                    Assert.True(install.CompatibleFirmware);
                    // GotoBootMode has to succeed before SendFwStream, and the drive reports being
                    // in boot mode.
                    Assert.True(upgrader.GotoBootMode(true));
                    Assert.True(drive.InBootMode);
                    upgrader.SendFwStream(new FirmwareFile(image));
                    // The view model raises CloseWindow when the upload finishes, and that is the
                    // signal awaited here.
                    WaitFor(() => closed);
                    Assert.Equal("Uploading Firmware Complete", install.DriveStateString);
                }
                // After the upgrader is disposed, a refresh forced by MAC makes the browser query
                // the drive again, so the new version appears.
                browser.ForceDriveRefresh(drive.MacId);

                WaitFor(() => Found(browser).Firmware == "2.15.0");
                Assert.Equal(image, drive.Firmware);
                // The drive has left boot mode after the upload.
                Assert.False(drive.InBootMode);
            }
        }

        [Fact]
        public void UpgradeWithAFileThatIsNotFirmwareIsRefused()
        {
            using (var browser = new DriveBrowser(null))
            {
                byte[] notFirmware = Image("2.15.0");
                // Overwriting the first byte breaks the marker at offset 0.
                notFirmware[0] = (byte)'X';
                var file = new FirmwareFile(notFirmware);
                using (var upgrader = new SeldelioFwUpgrader(Found(browser)))
                {
                    var install = new InstallDriveFirmwareVM(Found(browser), upgrader, new DriveFirmwareManager(folder, browser));
                    bool closed = false;
                    install.CloseWindow += (sender, e) => closed = true;
                    Assert.True(upgrader.GotoBootMode(true));
                    upgrader.SendFwStream(file);
                    // The failure shows only in the view model's state text, which turns to
                    // Bootloader_Error, and the window stays open.
                    WaitFor(() => install.DriveStateString == DriveState.Bootloader_Error.ToString());
                    Assert.False(closed);
                }

                // The drive stored nothing and still reports its old version.
                Assert.False(file.ValidFirmware);
                Assert.Null(drive.Firmware);
                Assert.Equal("2.14.1", drive.FirmwareVersion);
            }
        }

        /// <summary>A firmware image of the version and drive type given, with a 1000-byte program.</summary>
        private static byte[] Image(string version, InverterType driveType = InverterType.Ethernet)
        {
            // The array holds the header plus a 1000-byte program.
            var bytes = new byte[FirmwareFile.HeaderLength + 1000];
            Encoding.ASCII.GetBytes(FirmwareFile.Marker).CopyTo(bytes, 0);
            // The version text goes at offset 8, the program length at 24 and the drive type at
            // 28, with integers in BitConverter's machine byte order.
            Encoding.ASCII.GetBytes(version).CopyTo(bytes, 8);
            BitConverter.GetBytes(1000u).CopyTo(bytes, 24);
            BitConverter.GetBytes((ushort)driveType).CopyTo(bytes, 28);
            // The last program byte is set to 0x5A, so comparing with drive.Firmware also covers
            // the end of the program.
            bytes[bytes.Length - 1] = 0x5A;
            return bytes;
        }

        private static ISimpleDriveInfo3 Found(IDriveBrowser browser)
        {
            // Blocks until exactly one drive is listed, and fails the test once WaitFor runs out
            // of time.
            WaitFor(() => browser.Drives.Count == 1);
            return browser.Drives[0];
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Polls up to 250 times at 20 ms, about 5 s in all, then asserts the condition once
            // more so that a timeout fails the test.
            for (int i = 0; i < 250 && !condition(); i++)
            {
                Thread.Sleep(20);
            }
            Assert.True(condition());
        }
    }
}
