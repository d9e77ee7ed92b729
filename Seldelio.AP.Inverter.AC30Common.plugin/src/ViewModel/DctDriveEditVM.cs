/*
 * Edits a copy of one drive's name, network and lock settings, then hands that copy and the
 * drive's original IP address to the firmware manager when one of the two set commands runs. The
 * original address is captured before cloning, so edits to IpAddress never change what is passed
 * as the original. The gateway, IP and subnet setters parse their text and keep the previous value
 * when parsing fails. They still raise PropertyChanged, so a bound view re-reads the stored value.
 * The view is told to close only through RequestClose.
 */
using System;
using Seldelio.Common.Command;
using Seldelio.AP.Common.ProjectArchiveSvc;
using Seldelio.Common.Interfaces;
using System.ComponentModel;
using Seldelio.AP.Common;
using System.Windows.Input;
using System.Windows;
using Microsoft.Win32;
using System.Diagnostics;
using Seldelio.AP.Common.Firmware;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.Factory;
using System.Net;

namespace Seldelio.AP.Inverter.AC30Common.plugin.ViewModel {
    public class DctDriveEditVM : INotifyPropertyChanged, IRequestCloseViewModel, IDisposable {
        private RelayCommand setAndSaveCommand;
        private RelayCommand setCommand;
        private RelayCommand cancelCommand;


        private ISimpleDriveInfo3 simpleDriveInfo;
        private IDriveFirmwareManager driveFirmwareManager;

        /// <summary>
        /// Taken from the caller's drive info before cloning and never reassigned, so it stays the
        /// pre-edit address even after the IpAddress setter changes the clone.
        /// </summary>
        private IPAddress originalIpAddress;

        public DctDriveEditVM(ISimpleDriveInfo3 simpleDriveInfo, IDriveFirmwareManager driveFirmwareManager) {
            originalIpAddress = simpleDriveInfo.IpAddress;
            // Every property setter writes to this cloned object rather than the caller's
            // instance. If Clone returns something that is not ISimpleDriveInfo3, the field is
            // null.
            this.simpleDriveInfo = simpleDriveInfo.Clone() as ISimpleDriveInfo3;
            this.driveFirmwareManager = driveFirmwareManager;
        }

        #region Properties

        public string DefaultGateway {
            get { return simpleDriveInfo.Gateway.ToString(); }
            set {
                IPAddress val = null;
                // TryParse leaves val null on failure. For example, "abc" keeps the old gateway,
                // while the notification below makes the view show the stored value again.
                IPAddress.TryParse(value, out val);
                if (val != null)
                simpleDriveInfo.Gateway = val;
                OnPropertyChanged("DefaultGateway");
            }
        }

        public string DriveName {
            get { return simpleDriveInfo.DriveName; }
            set {
                simpleDriveInfo.DriveName = value;
                OnPropertyChanged("DriveName");
            }
        }

        public string IpAddress {
            get { return simpleDriveInfo.IpAddress.ToString(); }
            set {
                IPAddress val = null;
                IPAddress.TryParse(value, out val);
                if (val != null)
                simpleDriveInfo.IpAddress = val;
                OnPropertyChanged("IpAddress");
            }
        }

        /// <summary>
        /// UnLockedDevice is derived from this value, so both names are raised to keep bindings on
        /// either one current.
        /// </summary>
        public bool LockDevice {
            get { return simpleDriveInfo.TamperProofSet; }
            set {
                simpleDriveInfo.TamperProofSet = value;
                OnPropertyChanged("LockDevice");
                OnPropertyChanged("UnLockedDevice");
            }
        }

        public bool UnLockedDevice {
            get { return !LockDevice; }
        }

        public string MacId {
            get { return simpleDriveInfo.MacIdString; }
        }

        public string SerialNo {
            get { return simpleDriveInfo.SerialNo; }
        }

        public string Subnet {
            get { return simpleDriveInfo.Subnet.ToString(); }
            set {
                IPAddress val = null;
                IPAddress.TryParse(value, out val);
                if (val != null)
                simpleDriveInfo.Subnet = val;
                OnPropertyChanged("Subnet");
            }
        }

        public string Title {
            get { return "Edit Drive name and Ethernet Settings " + MacId; }
        }

        public bool UseAutoIP {
            get { return simpleDriveInfo.AutoIpEnabled; }
            set {
                simpleDriveInfo.AutoIpEnabled = value;
                OnPropertyChanged("UseAutoIP");
            }
        }

        public bool UseDHCP {
            get { return simpleDriveInfo.DhcpEnabled; }
            set {
                simpleDriveInfo.DhcpEnabled = value;
                OnPropertyChanged("UseDHCP");
            }
        }


        #endregion

        #region ICommands

        public ICommand SetAndSaveCommand {
            get {
                if (setAndSaveCommand == null) {
                    setAndSaveCommand = new RelayCommand(
                        () => SetAndSave(),
              () => CanSetAndSave);
                }

                return setAndSaveCommand;
            }
        }

        /// <summary>
        /// Differs from Set only in passing true as the last argument to UpdateDriveSettings. If
        /// the update throws, the error is traced, RequestClose is not raised and the dialog stays
        /// open.
        /// </summary>
        public void SetAndSave() {
            try {
                driveFirmwareManager.UpdateDriveSettings(simpleDriveInfo, originalIpAddress, true);
                if (RequestClose != null)
                    RequestClose(this, new RoutedEventArgs());
            } catch (Exception) {
                Trace.TraceError("PDQ:Set");
            }
        }

        /// <summary>
        /// Always true, so the command is never disabled.
        /// </summary>
        private Boolean CanSetAndSave {
            get {
                return true;
            }
        }


        public ICommand SetCommand {
            get {
                if (setCommand == null) {
                    setCommand = new RelayCommand(
                        () => Set(),
              () => CanSet);
                }

                return setCommand;
            }
        }

        public void Set() {
            try {
                driveFirmwareManager.UpdateDriveSettings(simpleDriveInfo, originalIpAddress, false);
                if (RequestClose != null)
                    RequestClose(this, new RoutedEventArgs());
            } catch (Exception) {
                Trace.TraceError("PDQ:Set");
            }
        }

        private Boolean CanSet {
            get {
                return true;
            }
        }

        public ICommand CancelCommand {
            get {
                if (cancelCommand == null) {
                    cancelCommand = new RelayCommand(
                        () => Cancel(),
              () => CanCancel);
                }

                return cancelCommand;
            }
        }

        /// <summary>
        /// Discards the edits by closing without passing the cloned drive info anywhere.
        /// </summary>
        public void Cancel() {
            if (RequestClose != null)
                RequestClose(this, new RoutedEventArgs());
        }

        private Boolean CanCancel {
            get {
                return true;
            }
        }

        #endregion

        /// <summary>
        /// Raised by all three commands with this view model as sender. It is raised only if
        /// something has subscribed.
        /// </summary>
        public event RoutedEventHandler RequestClose;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string info) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public void Dispose() {

        }
    }
}
