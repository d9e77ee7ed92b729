/*
 * Represents one AC30 drive, either built from the target description a gateway scan reports or
 * empty for an offline project. PopulateDriveInfo then reads the name, IP address and firmware
 * version through a DriveInfoService and keeps the results in a collection on the instance, along
 * with the application's code and data signatures. GetBasicParameterInfo searches that same
 * collection, so it finds nothing until PopulateDriveInfo has run. Selection, connection and
 * application state raise PropertyChanged when set, and Dispose drops the provider and the
 * collection.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Online;
using Seldelio.AP.Common;
using Seldelio.Common.Constants;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    /// <summary>
    /// An AC30 drive that a gateway found: its address and identity from the scan, and its name,
    /// IP address, firmware and application signatures read from the drive.
    /// </summary>
    public class AC30Drive : IInverterDrive10, INotifyPropertyChanged
    {
        private IParameterSetProvider parameterSetProvider;
        private BasicParameterInfoCollection basicParameterInfos;
        private bool isSelected;
        private bool connected;
        private ApplicationState applicationState;

        /// <summary>A drive that is not on the network (an offline project).</summary>
        public AC30Drive()
        {
        }

        /// <summary>
        /// The drive type is a plain cast of the ident's Type value, so any number the scan reports
        /// becomes an InverterType, even one that names no defined member.
        /// </summary>
        public AC30Drive(ITargetDescription targetDescription, IParameterSetProvider parameterSetProvider, bool cached)
        {
            this.parameterSetProvider = parameterSetProvider;
            Name = targetDescription.Name;
            DeviceAddress = targetDescription.Address;
            DeviceIdent = new DeviceIdent(targetDescription.Ident);
            DriveTypeEnum = (InverterType)targetDescription.Ident.Type;
            Cached = cached;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; private set; }

        public IDeviceAddress DeviceAddress { get; private set; }

        public IDeviceIdent2 DeviceIdent { get; private set; }

        public InverterType DriveTypeEnum { get; private set; }

        public IGateway Gateway { get; set; }

        public bool Cached { get; set; }

        public IPAddress IPAddress { get; private set; }

        public string FirmwareVersion { get; private set; }

        public Guid CodeSignatureGuid { get; set; }

        public Guid DataSignatureGuid { get; set; }

        /// <summary>
        /// This is recomputed on every read from the current FirmwareVersion, so its answer can
        /// change once PopulateDriveInfo has set that version.
        /// </summary>
        public bool Port8080Enabled => AC30Common.FirmwareSupportsFeatureStatic(FirmwareVersion, "port8080enabled");

        public bool ProjectArchivePresent { get; set; }

        public bool ProjectArchivePresentInternalFlash { get; set; }

        /// <summary>
        /// Starts true, so a drive counts as card-ready until something sets this to false.
        /// </summary>
        public bool SDCardReady { get; set; } = true;

        public uint TargetDriveSerialNumberValue { get; set; }

        public uint DriveDepTgtSerial { get; set; }

        public Seldelio.AP.Common.ProjectArchiveSvc.IFileTransfer FileShareService { get; set; }

        public bool IsFileShareServiceAvailable { get; set; }

        public bool IsSelected
        {
            get { return isSelected; }
            // These setters raise the event on every assignment, even when the value has not
            // changed.
            set { isSelected = value; OnPropertyChanged("IsSelected"); }
        }

        public bool Connected
        {
            get { return connected; }
            set { connected = value; OnPropertyChanged("Connected"); }
        }

        public ApplicationState ApplicationState
        {
            get { return applicationState; }
            set { applicationState = value; OnPropertyChanged("ApplicationState"); }
        }

        public bool? IsDownloadRequired { get; set; }

        public bool? IsParameterReadOk { get; set; }

        public ObservableCollection<IDataElementNode> BasicDriveParameters { get; } = new ObservableCollection<IDataElementNode>();

        public ObservableCollection<IDataElementNode> DiagnosticParameters { get; } = new ObservableCollection<IDataElementNode>();

        public ObservableCollection<IDataElementNode> DriveSetpointParameters { get; } = new ObservableCollection<IDataElementNode>();

        /// <summary>
        /// Both are looked up through the provider on every read, and both are null while no
        /// provider is set, as with a drive made by the parameterless constructor or one that has
        /// been disposed.
        /// </summary>
        public IDataElementNode DriveOperatingState => parameterSetProvider?.GetDataElement(Tag.DriveOperatingState);

        public IDataElementNode StatusWord => parameterSetProvider?.GetDataElement(Tag.StatusWord);

        /// <summary>
        /// Reads the drive's name, IP address and firmware version through its online device, and
        /// the signatures of its application.
        /// </summary>
        public void PopulateDriveInfo(IOnlineDevice onlineDevice, IParameterSetProvider parameterSetProvider, IMessageService messageService)
        {
            // A null argument keeps the provider given to the constructor rather than clearing it.
            if (parameterSetProvider != null)
            {
                this.parameterSetProvider = parameterSetProvider;
            }
            // Each call builds a fresh collection, which replaces the results of any earlier call.
            basicParameterInfos = new BasicParameterInfoCollection(this.parameterSetProvider?.GetDevice(false));
            basicParameterInfos.Add((uint)Tag.DriveName);
            basicParameterInfos.Add((uint)Tag.IPAddress, true);
            basicParameterInfos.Add((uint)Tag.FirmwareVersion);
            var driveInfoService = new DriveInfoService(onlineDevice, messageService);
            driveInfoService.GetParameterValues(basicParameterInfos);

            // An empty or missing value keeps the name from the scan, so this step never blanks
            // Name.
            string driveName = basicParameterInfos.GetValue((int)Tag.DriveName);
            if (!string.IsNullOrEmpty(driveName))
            {
                Name = driveName;
            }
            IPAddress ipAddress;
            // A value that does not parse leaves IPAddress null instead of throwing an exception.
            IPAddress = IPAddress.TryParse(basicParameterInfos.GetValue((int)Tag.IPAddress), out ipAddress) ? ipAddress : null;
            FirmwareVersion = basicParameterInfos.GetValue((int)Tag.FirmwareVersion);

            Guid codeSignatureGuid, dataSignatureGuid;
            driveInfoService.GetAppSignatures(out codeSignatureGuid, out dataSignatureGuid);
            CodeSignatureGuid = codeSignatureGuid;
            DataSignatureGuid = dataSignatureGuid;
            // An empty property name tells listeners that every property may have changed. That
            // covers Name, IPAddress, FirmwareVersion and the signatures, whose setters raise
            // nothing themselves.
            OnPropertyChanged(string.Empty);
        }

        /// <summary>The last value read of one of the drive's basic parameters, or null.</summary>
        public IBasicParameterInfo GetBasicParameterInfo(int parameterTag)
        {
            // Before PopulateDriveInfo or after Dispose the field is null, so the loop walks a new
            // collection built with no device rather than dereferencing null. Entries were added
            // as uint tags and are compared against the int argument, and the first match wins.
            foreach (IBasicParameterInfo info in basicParameterInfos ?? new BasicParameterInfoCollection(null))
            {
                if (info.ParameterId == parameterTag)
                {
                    return info;
                }
            }
            return null;
        }

        public override string ToString()
        {
            // Concatenation turns a null Name or DeviceAddress into empty text, so this never
            // throws.
            return Name + " (" + DeviceAddress + ")";
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Only the two references are cleared; event subscribers and the parameter collections
        /// stay as they are.
        /// </summary>
        public void Dispose()
        {
            parameterSetProvider = null;
            basicParameterInfos = null;
        }
    }
}
