using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Online;
using Seldelio.AP.Common;
using Seldelio.AP.Inverter.AC30Common.plugin;
using Seldelio.Common.Command;

namespace Seldelio.AP.AC30Device.plugin.ViewModel
{
    /// <summary>
    /// View model of the device page: the device's drive network (scan, find a drive by its IP
    /// address, select a drive) and what only this page starts, the drive scope and the drive
    /// firmware.
    /// </summary>
    public partial class AC30DeviceVM : ViewModelBase
    {
        private readonly IDriveNetwork5 driveNetwork;
        private readonly IParameterSetProvider1 parameterSetProvider;
        private readonly IOnlineManager onlineManager;
        private readonly IEngine engine;
        private readonly IMessageService messageService;
        private readonly IAC30Common5 common;
        private readonly Guid appGuid;

        private RelayCommand scanCommand;
        private RelayCommand findDriveByIpCommand;

        public AC30DeviceVM(IDriveNetwork5 driveNetwork, IParameterSetProvider1 parameterSetProvider, IObjectManager objectManager,
            IOnlineManager onlineManager, ILanguageModelManager languageModelMgr, IEngine engine, IMessageService messageService,
            IAC30Common5 common, Guid appGuid)
        {
            this.driveNetwork = driveNetwork;
            this.parameterSetProvider = parameterSetProvider;
            this.onlineManager = onlineManager;
            this.engine = engine;
            this.messageService = messageService;
            this.common = common;
            this.appGuid = appGuid;

            this.driveNetwork.DriveSelected += new EventHandler(DriveNetwork_DriveSelected);
            CreateDriveScope();
            CreateDriveFirmware();
        }

        /// <summary>
        /// The drives found on the network.
        /// </summary>
        public ObservableCollection<IInverterDrive> Drives
        {
            get { return driveNetwork.Drives; }
        }

        /// <summary>
        /// The drive chosen for the device; the drive network makes it the project's active device.
        /// </summary>
        public IInverterDrive SelectedDrive
        {
            get { return driveNetwork.SelectedDrive; }
            set
            {
                driveNetwork.SelectedDrive = value;
                OnPropertyChanged("SelectedDrive");
            }
        }

        /// <summary>
        /// Scans the gateways for drives.
        /// </summary>
        public ICommand ScanCommand
        {
            get
            {
                if (scanCommand == null)
                {
                    scanCommand = new RelayCommand(() => driveNetwork.StartDriveDetection(null, DetectionComplete, true),
                        () => driveNetwork.IsOkToStartDetection);
                }
                return scanCommand;
            }
        }

        /// <summary>
        /// Asks for a drive's IP address and looks for that drive.
        /// </summary>
        public ICommand FindDriveByIpCommand
        {
            get
            {
                if (findDriveByIpCommand == null)
                {
                    findDriveByIpCommand = new RelayCommand(() => driveNetwork.StartTcpIpDriveDetection(null, DetectionComplete),
                        () => driveNetwork.IsOkToStartDetection);
                }
                return findDriveByIpCommand;
            }
        }

        private void DetectionComplete()
        {
            OnPropertyChanged("Drives");
        }

        private void DriveNetwork_DriveSelected(object sender, EventArgs e)
        {
            OnPropertyChanged("SelectedDrive");
            DisposeDriveScope();
            CreateDriveScope();
        }

        /// <summary>Creates the drive scope of the selected drive.</summary>
        partial void CreateDriveScope();

        partial void DisposeDriveScope();

        /// <summary>Creates the drive firmware page's view model.</summary>
        partial void CreateDriveFirmware();

        partial void DisposeDriveFirmware();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.driveNetwork.DriveSelected -= new EventHandler(DriveNetwork_DriveSelected);
                DisposeDriveScope();
                DisposeDriveFirmware();
            }
            base.Dispose(disposing);
        }
    }
}
