/*
 * Tests the drive services against drives added through the Host helper: the device scan,
 * DriveReadWriteService reads, writes and signature checks, keypad flashing, saving all
 * parameters, and the upload/download manager's configuration mode. Each test opens a project with
 * a device and adds drives with a name, an address and a type number. It then builds the service
 * under test from the Host's parameter provider, the engine's message service or a logged-in
 * online device. Assertions check both the service objects and the drive's raw stored values, so
 * each test covers what crossed to the drive as well as what the model shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Online;
using Seldelio.AP.Common;
using Seldelio.AP.Inverter.AC30Common.plugin.Model;
using Seldelio.Common.Constants;
using Xunit;

namespace Seldelio.Tests.Common
{
    /// <summary>
    /// Against the host stand-in's drives. DriveNetwork holds a wait cursor (WPF) and cannot load
    /// under Mono, so these tests enter at the scan, the drive and the transfer services; the
    /// review dialog's view model is a WPF close-request source and cannot load either.
    /// </summary>
    public class DriveTests
    {
        [Fact]
        public void ScanFindsTheDrivesOfTheListedTypesAndReadsTheirInformation()
        {
            var device = Host.OpenProjectWithDevice();
            var pump = Host.AddDrive("Pump", "0301.A8C0", 4455);
            pump.Values[Tag.IPAddress] = new byte[] { 192, 168, 1, 30 };
            Host.AddDrive("Fan", "0302.A8C0", 4456);
            // The third drive has type 9999, which the scan does not accept, so only Pump and Fan
            // are expected in FoundDrives, in that order.
            Host.AddDrive("Other", "0303.A8C0", 9999);
            var scan = new CoDeSysDeviceScan(Host.Provider(device), SystemInstances.OnlineMgr, SystemInstances.Engine.MessageService);

            // The third argument is an IP address; with null, the scan looks at every added drive
            // rather than one address.
            Assert.True(scan.StartDeviceDetection(null, null, null));

            Assert.Equal(new[] { "Pump", "Fan" }, scan.FoundDrives.Select(d => d.Name));
            var drive = (AC30Drive)scan.FoundDrives[0];
            // GetDriveInfo fills the found drive object in place, and its Name changes from the
            // scan entry's Pump to AC30, read from the drive.
            Assert.True(scan.GetDriveInfo(drive));
            Assert.Equal("AC30", drive.Name);
            // The IPAddress tag bytes set on the pump above read back in dotted form.
            Assert.Equal("192.168.1.30", drive.IPAddress.ToString());
            Assert.Equal("1.7.4", drive.FirmwareVersion);
            Assert.False(drive.Port8080Enabled);
            Assert.Equal(InverterType.AC30, drive.DriveTypeEnum);
            Assert.Equal("1629 0001", drive.DeviceIdent.TargetId);
            // The code and data signature ids the drive holds must come through to the drive
            // object unchanged.
            Assert.Equal((pump.CodeId, pump.DataId), (drive.CodeSignatureGuid, drive.DataSignatureGuid));
            // The service is built with null in place of an online device and still returns true,
            // and the pump records exactly one keypad flash.
            Assert.True(new DriveReadWriteService(null, SystemInstances.Engine.MessageService).FlashDriveGKP(drive));
            Assert.Equal(1, pump.KeypadFlashes);

            // Found by its IP address, which the host turns into its device address 0302.A8C0.
            Assert.True(scan.StartDeviceDetection(null, null, System.Net.IPAddress.Parse("3.2.168.192")));
            // A second detection replaces FoundDrives rather than adding to it, so only Fan
            // remains.
            Assert.Equal(new[] { "Fan" }, scan.FoundDrives.Select(d => d.Name));
        }

        [Fact]
        public void ReadingFillsTheNodesPastAHiddenBitfieldChild()
        {
            var device = Host.OpenProjectWithDevice();
            var drive = Host.AddDrive("Pump", "0301.A8C0", 4455);
            // Values are written as text: 697 is the error-status bitfield, 1 a signed 16-bit
            // value and 976 the motor type enum, as the reads below show.
            drive.Write(697, "6");
            drive.Write(1, "42");
            drive.Write(976, "1");
            var provider = Host.Provider(device);
            var service = new DriveReadWriteService(Host.Login(device, drive), SystemInstances.Engine.MessageService);

            // All three ids are read in one call with 697 first; its bitfield has a child with an
            // empty name, and the values for 1 and 976 after it must still land in their own
            // nodes.
            service.GetParameterValues(new[] { 697L, 1, 976 }.Select(provider.GetDataElement).ToList());

            // The bitfield reads back as one unsigned 16-bit number, 6, not as separate flags.
            Assert.Equal((ushort)6, provider.GetDataElement(697).Value);
            Assert.Equal((short)42, provider.GetDataElement(1).Value);
            // The drive holds 1 for 976, which reads back as the enum name at index 1 of
            // INDUCTION, PMAC.
            Assert.Equal("PMAC", provider.GetDataElement(976).Value.ToString());
        }

        [Fact]
        public void WrittenValuesAndSignaturesMatchTheDrive()
        {
            var device = Host.OpenProjectWithDevice();
            var drive = Host.AddDrive("Pump", "0301.A8C0", 4455);
            var provider = Host.Provider(device);
            var service = new DriveReadWriteService(Host.Login(device, drive), SystemInstances.Engine.MessageService);
            var trim = provider.GetDataElement(1);

            // Only trim gets a new value; node 3 keeps the provider's value and is passed in the
            // same call.
            trim.Value = "-7";
            service.WriteChangedParameterValues(new[] { trim, provider.GetDataElement(3) });

            // -7 as a 16-bit two's-complement value, high byte first, is 0xFFF9.
            Assert.Equal(new byte[] { 0xFF, 0xF9 }, drive.Values[1]);
            Assert.Equal(new byte[] { 0 }, drive.Values[3]);
            var nodes = new[] { trim, provider.GetDataElement(3), provider.GetDataElement(1224), provider.GetDataElement(2) };
            service.GetParameterSignatures(nodes);
            // Every listed node must match the drive's signature after the writes, including 1224
            // and 2, which were not written.
            Assert.All(nodes, n => Assert.True(n.IsSignatureMatching));

            // Saving all on a device that has no save parameter (1001) tells the user.
            Host.Managed(device);
            var errors = ((HostEngine.HostMessageService)SystemInstances.Engine.MessageService).Errors;
            // Cleared first so that only errors raised by the save below are counted.
            errors.Clear();
            Host.Common().SaveAllParametersForActiveApplication();
            // The missing save parameter is reported through the message service's error list; the
            // call itself returns without throwing.
            Assert.NotEmpty(errors);
        }

        [Fact]
        public void ConfigurationModeStopsTheApplication()
        {
            var device = Host.OpenProjectWithDevice();
            var drive = Host.AddDrive("Pump", "0301.A8C0", 4455);
            // The same online device is used both to populate the selected drive and inside the
            // network given to the manager.
            var onlineDevice = Host.Login(device, drive);
            var selected = new AC30Drive();
            selected.PopulateDriveInfo(onlineDevice, Host.Provider(device), SystemInstances.Engine.MessageService);
            // The created manager is cast to IUploadDownloadManager4 to reach
            // PutDriveInConfigurationMode; the trailing arguments are null.
            var manager = (IUploadDownloadManager4)Host.Common().CreateUploadDownloadManager(new SelectedDriveNetwork(selected, onlineDevice), SystemInstances.Engine.MessageService, SystemInstances.Engine, null, null);

            Assert.True(manager.PutDriveInConfigurationMode());

            // Configuration mode both stops the drive's application and writes the operating state
            // tag.
            Assert.Equal(ApplicationState.stop, drive.ApplicationState);
            Assert.Equal(new byte[] { 0, 3 }, drive.Values[Tag.DriveOperatingState]);
        }

        /// <summary>
        /// The drive network's part that the manager uses: the selected drive and its online device.
        /// The project's DriveNetwork holds a WPF Cursor field, so Mono cannot load it.
        /// </summary>
        internal class SelectedDriveNetwork : IDriveNetwork5
        {
            public SelectedDriveNetwork(IInverterDrive drive, IOnlineDevice2 onlineDevice)
            {
                SelectedDrive = drive;
                OnlineDevice = onlineDevice;
            }

            public IInverterDrive SelectedDrive { get; set; }
            public IOnlineDevice2 OnlineDevice { get; }
            public event EventHandler DriveSelected;
            /// <summary>
            /// Members the manager should not need throw NotSupportedException, so an unexpected
            /// call fails the test at once instead of returning a default.
            /// </summary>
            public ICoDeSysDeviceScan CodeSysDeviceScan => throw new NotSupportedException();
            public System.Collections.ObjectModel.ObservableCollection<IInverterDrive> Drives => throw new NotSupportedException();
            /// <summary>
            /// DriveConnected is fixed at true; the settable properties only keep what is assigned
            /// to them.
            /// </summary>
            public bool DriveConnected => true;
            public bool IsOkToStartDetection { get; set; }
            public bool IsOkToStartRead { get; set; }
            /// <summary>
            /// No parameter change or defaults manager is supplied, and both commands are null.
            /// </summary>
            public IParameterChangeManager ParameterChangeManager => null;
            public IParameterDefaultsManager ParameterDefaultsManager => null;
            public IInverterDrive DestinationDrive { get; set; }
            public int DetectionProgress { get; set; }
            public int ReadProgress { get; set; }
            public ICommand StartDetectionCommand => null;
            public ICommand StartReadCommand => null;
            public IFirmwareVersionManager1 FirmwareVersionManager { get; set; }
            public void CreateOfflineDrive() => throw new NotSupportedException();
            public void RegisterDetectionCallbackEvents(DetectionStatusCallback s, DetectionCompleteCallback c, DetectionProgressCallback p) => throw new NotSupportedException();
            public void UnRegisterDetectionCallbackEvents(DetectionStatusCallback s, DetectionCompleteCallback c, DetectionProgressCallback p) => throw new NotSupportedException();
            public void StartDriveDetection(DetectionStatusCallback s, DetectionCompleteCallback c) => throw new NotSupportedException();
            public void StartDriveDetection(DetectionStatusCallback s, DetectionCompleteCallback c, bool setActive) => throw new NotSupportedException();
            public void StartDriveDetection(bool setActive) => throw new NotSupportedException();
            public void StartDriveDetection() => throw new NotSupportedException();
            public bool StartTcpIpDriveDetection(DetectionStatusCallback s, DetectionCompleteCallback c) => throw new NotSupportedException();
            public void StartDriveRead() => throw new NotSupportedException();
            public void RegisterSelectedDriveChangedCallback(SelectedDriveChangedCallback c) => throw new NotSupportedException();
            public void UpdateDeviceDetectionProgress() => throw new NotSupportedException();
            public void ReconfigureParameterSetProvider(IParameterSetProvider p) => throw new NotSupportedException();
            public List<IGateway> GetGateways() => throw new NotSupportedException();
            public void RemoveGateWay(IGateway g) => throw new NotSupportedException();
            public bool FlashSelectedDriveGKP() => throw new NotSupportedException();
            public void RefreshSelectedDrive(IOnlineDevice o) => throw new NotSupportedException();
            /// <summary>
            /// Nothing is held that needs releasing.
            /// </summary>
            public void Dispose()
            {
            }
        }
    }
}
