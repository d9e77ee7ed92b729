/*
 * Backs a dialog that installs firmware on one drive. It lists the firmware versions that suit the
 * drive's type, and when one is selected it loads that firmware's file through the firmware
 * manager to read its version. It compares that version with the drive's current major and minor
 * numbers to pick a warning or to block the send, and it decides whether firmware with the
 * application must be used. The send command hands the file to the upgrader, whose TCP and UDP
 * messages, subscribed in the constructor and removed in Dispose, update the shown drive state
 * until completion raises CloseWindow.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Data;
using Microsoft.Win32;
using Seldelio.AP.Common;
using Seldelio.AP.Common.Firmware;
using Seldelio.AP.Common.ProjectArchiveSvc;
using Seldelio.Common.Command;
using Seldelio.Common.Interfaces;
using System.IO;
using System.Windows.Threading;

namespace Seldelio.AP.Inverter.AC30Common.plugin.ViewModel {
    public class InstallDriveFirmwareVM : INotifyPropertyChanged, IDisposable {
        /// <summary>
        /// Returns the drive's full firmware string, as Firmware does, while currentFwVersion keeps
        /// only its major and minor numbers.
        /// </summary>
        public String CurrentFwVersionFull {
            get {
                return selectedDrive.Firmware;
            }
        }

        public String DriveName {
            get { return selectedDrive.DriveName; }
        }

        public InverterType DriveType {
            get { return selectedDrive.DriveType; }
        }

        public String DriveStateString {
            get {
                return driveStateString;
            }
            set {
                driveStateString = value;
                OnPropertyChanged("DriveStateString");
            }
        }

        /// <summary>
        /// True means the checkbox can be changed.
        /// </summary>
        public bool EnableUseFirmwareWithAppCheckBox {
            get {
                return enableUseFirmwareWithAppCheckBox;
            }
            set {
                enableUseFirmwareWithAppCheckBox = value;
                OnPropertyChanged("EnableUseFirmwareWithAppCheckBox");
            }
        }

        public String Firmware {
            get { return selectedDrive.Firmware; }
        }

        public ICollectionView FirmwareVersions {
            get {
                if (availableFirmwareVersions == null) {
                    // The view is built on first access and reused after that, so the grouping and
                    // filter are attached only once.
                    availableFirmwareVersions = new CollectionViewSource() { Source = driveFirmwareManager.FirmwareVersions }.View;
                    var groupDescription = new PropertyGroupDescription("DriveType");
                    availableFirmwareVersions.GroupDescriptions.Add(groupDescription);
                    // The filter runs for each item of the manager's firmware list and decides
                    // which ones the dialog shows.
                    availableFirmwareVersions.Filter = new Predicate<object>(FilterByDriveType);
                }
                return availableFirmwareVersions;
            }
        }

        /// <summary>
        /// An Ethernet drive sees only Ethernet firmware, and any other drive type sees only
        /// non-Ethernet firmware. In both cases firmware that already includes the factory
        /// application is hidden.
        /// </summary>
        private bool FilterByDriveType(object item) {
            var firmware = item as IFirmware;
            if (this.DriveType == InverterType.Ethernet) {
                return firmware.DriveType == InverterType.Ethernet && !firmware.FactoryApplicationIncluded;
            } else {
                return firmware.DriveType != InverterType.Ethernet && !firmware.FactoryApplicationIncluded;
            }
        }

        public bool FirmwareWithAppAvailable {
            get {
                // Asks the manager about the current selection, which stays null until the
                // SelectedFirmware setter first runs.
                return driveFirmwareManager.FirmwareWithAppAvailable(SelectedFirmware);
            }
        }

        public bool CompatibleFirmware {
            get {
                return compatibleFirmware;
            }
            set {
                compatibleFirmware = value;
                OnPropertyChanged("CompatibleFirmware");
            }
        }

        public bool IsEnabled {
            get {
                return isEnabled;
            }
            set {
                isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        public String NewFwVersion {
            get {
                return newFwVersion;
            }
            set {
                newFwVersion = value;
                OnPropertyChanged("NewFwVersion");
            }
        }

        public IFirmware SelectedFirmware {

            get {
                return selectedFirmware;
            }

            // Assigning null throws at selectedFirmware.Path. The file is loaded first so that
            // NewFwVersion is set before the ShowSendFirmware notification makes bindings re-read
            // that getter.
            set {
                selectedFirmware = value;
                GetFirmwareFileForSelectedFirmware(selectedFirmware.Path);
                SetUseFirmwareWithApp();
                OnPropertyChanged("SelectedFirmware");
                OnPropertyChanged("ShowSendFirmware");
                OnPropertyChanged("FirmwareWithAppAvailable");
            }
        }

        public IFirmwareFile1 SelectedFirmwareFile { get; set; }

        public Boolean ShowWarningMessage {
            get {
                return showWarningMessage;
            }
            set {
                showWarningMessage = value;
                OnPropertyChanged("ShowWarningMessage");
            }
        }

        public string FwWarningMessage {
            get { return fwWarningMessage; }
            set {
                fwWarningMessage = value;
                OnPropertyChanged("FwWarningMessage");
            }
        }

        public Boolean ShowSendFirmware {

            get {
                // The getter has side effects: each read recomputes CompatibleFirmware,
                // ShowWarningMessage and FwWarningMessage from NewFwVersion and currentFwVersion.
                if (NewFwVersion != null) {
                    // The version after a bootloader-only file's "(BootLoader) " prefix must start
                    // with two dot-separated integers. Otherwise int.Parse throws.
                    string newFwNumber = NewFwVersion.Substring(NewFwVersion.LastIndexOf(' ') + 1);
                    // Example: "(BootLoader) 2.1.0" gives newFwNumber "2.1.0" and newFw 2.1, and a
                    // plain "3.0.2" gives 3.0. The build part is dropped.
                    System.Version newFw = new System.Version(
                        int.Parse(newFwNumber.Split('.')[0]),
                        int.Parse(newFwNumber.Split('.')[1]));

                    // Reset on every read, so only the mismatched-major branch below can leave it
                    // false.
                    CompatibleFirmware = true;
                    // With the same major, a lower version warns. Current 2.5 and new 2.3 shows
                    // the downgrade message, while new 2.5 or 2.7 shows no warning.
                    if (currentFwVersion.Major == newFw.Major) {
                        if (currentFwVersion > newFw) {
                            //Warning Message
                            ShowWarningMessage = true;
                            FwWarningMessage = fwWarningMessage1;
                        } else {
                            ShowWarningMessage = false;
                        }
                    } else // The Major numbers are not the same...
                    {
                        // Moving between major 1 and any later major is blocked. Current 1.4 and
                        // new 2.0, or current 3.1 and new 1.9, sets CompatibleFirmware false with
                        // the error message.
                        if ((currentFwVersion.Major == 1 && newFw.Major > 1) ||
                            (currentFwVersion.Major > 1 && newFw.Major < 2)) {
                            ShowWarningMessage = true;
                            CompatibleFirmware = false;
                            FwWarningMessage = fwWarningMessage3;
                        } else {
                            //Warning Message
                            ShowWarningMessage = true;
                            // Other major changes, such as 2.x to 3.x, or 0.x to 1.x where neither
                            // test matches, still allow sending but warn that the application will
                            // be lost.
                            FwWarningMessage = fwWarningMessage2;
                        }
                    }

                    return true;
                } else {
                    ShowWarningMessage = false;
                    return false;
                }
            }
        }

        public Boolean UseFirmwareWithApp {

            get {
                return useFirmwareWithApp;
            }

            set {
                useFirmwareWithApp = value;
                OnPropertyChanged("UseFirmwareWithApp");
            }
        }

        public event EventHandler CloseWindow;
        /// <summary>
        /// Null means no valid firmware file is loaded, and that disables sending.
        /// </summary>
        private string newFwVersion = null;
        private bool useFirmwareWithApp = false;

        private bool showWarningMessage = false;
        private string fwWarningMessage;
        private string fwWarningMessage1 = "Warning: The selected FW is older than the drive's current FW." +
            Environment.NewLine + "Downgrading a drive's FW can destroy the installed application." +
            Environment.NewLine + "Refer to the Application Note HA503564 for guidance";
        private string fwWarningMessage2 = "Warning: Loading this FW will destroy the installed application." +
            Environment.NewLine + "Refer to the Application Note HA503564 for guidance";
        private string fwWarningMessage3 = "Error: This Firmware is not compatible with the selected drive";

        private ISimpleDriveInfo3 selectedDrive;
        private IFirmwareUpgrader fwUpgrader;
        private string driveStateString;
        private RelayCommand sendToDriveCommand;
        private IFirmware selectedFirmware;
        private ICollectionView availableFirmwareVersions;
        private IDriveFirmwareManager driveFirmwareManager;
        private bool compatibleFirmware = false;
        /// <summary>
        /// Holds only the major and minor numbers of the drive's firmware, parsed once in the
        /// constructor.
        /// </summary>
        System.Version currentFwVersion;
        private bool isEnabled;
        private bool enableUseFirmwareWithAppCheckBox;

        public InstallDriveFirmwareVM(ISimpleDriveInfo3 selectedDrive, IFirmwareUpgrader fwUpgrader, IDriveFirmwareManager driveFirmwareManager) {
            IsEnabled = true;
            this.selectedDrive = selectedDrive;
            this.fwUpgrader = fwUpgrader;
            this.driveFirmwareManager = driveFirmwareManager;

            fwUpgrader.TcpReceivedMessage += fwUpgrader_ReceivedMessage;
            fwUpgrader.UdpReceivedMessage += fwUpgrader_ReceivedMessage;

            // Example: "2.4.1" gives 2.4. A string with fewer than two dot-separated parts or
            // non-integer parts throws here, so the view model is never created.
            currentFwVersion = new System.Version(
                int.Parse(selectedDrive.Firmware.Split('.')[0]),
                int.Parse(selectedDrive.Firmware.Split('.')[1]));
        }

        private void SetUseFirmwareWithApp() {
            UseFirmwareWithApp = false;
            EnableUseFirmwareWithAppCheckBox = true;
            // Example: current 2.3 and selected "3.1" gives major 3, which differs from 2, so
            // firmware with the app is forced on and the checkbox is locked. A same-major
            // selection leaves it off and changeable.
            var selectedFirmwareMajor = int.Parse(SelectedFirmware.Version.Split('.')[0]);
            if (currentFwVersion.Major != selectedFirmwareMajor) {
                UseFirmwareWithApp = true;
                EnableUseFirmwareWithAppCheckBox = false;
            }
        }

        private string GetFilter() {
            // {0} is the description and {1} the extension, which is used twice in the file dialog
            // filter pattern.
            string filter = "firmware files {0}(*.{1})|*.{1}|All files (*.*)|*.*";
            // Only Ethernet drives get the 30x pattern. Profibus and every other type fall to the
            // 30p pattern.
            switch (selectedDrive.DriveType) {
                case InverterType.Ethernet:
                    filter = string.Format(filter, "AC30", "30x");
                    break;
                case InverterType.Profibus:
                default:
                    filter = string.Format(filter, "AC30PD, AC30EIPS or AC30PNIO ", "30p");
                    break;
            }
            return filter;
        }

        private string GetExtension() {
            // The initial value is overwritten in every branch, so the result depends only on
            // whether the drive type is Ethernet.
            string ext = ".30x";
            switch (selectedDrive.DriveType) {
                case InverterType.Ethernet:
                    ext = ".30x";
                    break;
                case InverterType.Profibus:
                default:
                    ext = ".30p";
                    break;
            }
            return ext;
        }



        private void GetFirmwareFileForSelectedFirmware(string filePath) {
            // The file is requested with the current UseFirmwareWithApp value. A file that is null
            // or not ValidFirmware clears NewFwVersion.
            IFirmwareFile1 firmwareFile = driveFirmwareManager.GetFirmwareFile(filePath, UseFirmwareWithApp);
            if (firmwareFile != null && firmwareFile.ValidFirmware) {
                NewFwVersion = firmwareFile.FwVersion.ToString();
                if (firmwareFile.IsBootLoaderOnly) {
                    // Marks bootloader-only files with a prefix, such as "(BootLoader) 2.1.0".
                    // ShowSendFirmware strips it by taking the text after the last space.
                    NewFwVersion = "(BootLoader) " + firmwareFile.FwVersion.ToString();
                }
            } else {
                NewFwVersion = null;
            }
        }

        #region ICommands





        public ICommand SendToDriveCommand {
            get {
                if (sendToDriveCommand == null) {
                    sendToDriveCommand = new RelayCommand(
                        () => SendToDrive(),
              () => CanSendToDrive());
                }

                return sendToDriveCommand;
            }
        }

        private Boolean CanSendToDrive() {
            return NewFwVersion != null;
        }

        private void SendToDrive() {
            // Disables the dialog for the transfer. Nothing in this class sets it back to true.
            IsEnabled = false;

            // The file is fetched again here with the UseFirmwareWithApp value at send time, so a
            // checkbox change made after selection is honoured.
            IFirmwareFile1 firmwareFile = driveFirmwareManager.GetFirmwareFile(SelectedFirmware.Path, UseFirmwareWithApp);
            if (firmwareFile != null) {
                fwUpgrader.SendFwStream(firmwareFile);
            } else {
                System.Windows.MessageBox.Show("Error sending Firmware to drive");
            }
        }

        #endregion

        /* FW Upgrade Event Handler */
        private void fwUpgrader_ReceivedMessage(object sender, MessageReceivedEventArgs args) {
            // Both TCP and UDP messages arrive here. A failed connection shows the message text
            // itself, and every other message is shown by mapping the upgrader's current
            // DriveState.
            if (args.Message == "TcpConnectFailed") {
                DriveStateString = args.Message;
            } else
                switch (fwUpgrader.DriveState) {
                    case DriveState.Idle:
                        DriveStateString = fwUpgrader.DriveState.ToString();
                        break;
                    case DriveState.Bootloader_Entered:
                        DriveStateString = fwUpgrader.DriveState.ToString();
                        break;
                    case DriveState.Bootloader_Erasing:
                        DriveStateString = "Erasing Flash (10 secs)";
                        break;
                    case DriveState.Bootloader_Uploading:
                        DriveStateString = "Uploading Firmware";
                        break;
                    // Complete ends the dialog through CloseWindow. Error and Timeout are shown
                    // and leave the dialog open.
                    case DriveState.Bootloader_Complete:
                        DriveStateString = "Uploading Firmware Complete";
                        DoCloseWindow();
                        break;
                    case DriveState.Bootloader_Error:
                    case DriveState.Bootloader_Timeout:
                        DriveStateString = fwUpgrader.DriveState.ToString();
                        break;
                    default:
                        break;
                }
        }

        private void DoCloseWindow() {
            // Skipped when no listener has subscribed, so completion then only updates the state
            // text.
            if (CloseWindow != null) {
                CloseWindow(this, new EventArgs());
            }
        }

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string info) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose() {
            // Dropping the cached view makes the next FirmwareVersions read build a new one.
            availableFirmwareVersions = null;
            // Unsubscribing stops the upgrader's events from reaching this view model after
            // disposal.
            fwUpgrader.TcpReceivedMessage -= fwUpgrader_ReceivedMessage;
            fwUpgrader.UdpReceivedMessage -= fwUpgrader_ReceivedMessage;
        }

        #endregion

    }
}
