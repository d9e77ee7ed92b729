/*
 * Backs a firmware management view that reacts to the drive browser's selection. It lists the
 * firmware known to the firmware manager, grouped by drive type. It runs commands to add, remove,
 * export and install firmware and to edit the selected drive. The constructor gets the drive
 * browser, parameter service and firmware manager from the project archive service factory. It
 * then subscribes to the browser's drive-selected event, whose handler re-raises the
 * selection-dependent properties and refreshes the firmware view. Edit and ChangeFirmware open
 * modal windows whose view models get the currently selected drive and the same firmware manager
 * instance. Dispose disposes the drive browser.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using Microsoft.Win32;
using Seldelio.AP.Common;
using Seldelio.AP.Common.Firmware;
using Seldelio.AP.Common.ProjectArchiveSvc;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.Factory;
using Seldelio.AP.Inverter.AC30Common.plugin.View;
using Seldelio.AP.Inverter.AC30Common.plugin.View.Windows;
using Seldelio.Common.Command;
using System.Windows.Data;

namespace Seldelio.AP.Inverter.AC30Common.plugin.ViewModel {
    public class DriveFirmwareVM : INotifyPropertyChanged, IDisposable {

        public ICollectionView AvailableFirmwareVersions {
            get {
                if (availableFirmwareVersions == null) {
                    // Built once, on first read, over the manager's FirmwareVersions collection.
                    // Later changes become visible through Refresh, which is called after every
                    // add and remove. The group property is given by name, so it must match a
                    // property on the firmware items.
                    availableFirmwareVersions = new CollectionViewSource() { Source = driveFirmwareManager.FirmwareVersions }.View;
                    var groupDescription = new PropertyGroupDescription("DriveType");
                    availableFirmwareVersions.GroupDescriptions.Add(groupDescription);
                }
                return availableFirmwareVersions;
            }
        }

        public String AvailableFirmwareToolTip {
            get { return "Firmware Files located in folder " + driveFirmwareManager.FwSourceFolder; }
        }

        /// <summary>
        /// With a drive selected, an Ethernet drive keeps only Ethernet firmware and any other
        /// drive type keeps all non-Ethernet firmware. With no drive selected, every item passes.
        /// </summary>
        private bool FilterByDriveType(object item) {
            if (SelectedDrive != null) {
                var firmware = item as IFirmware;
                if (SelectedDrive.DriveType == InverterType.Ethernet) {
                    return firmware.DriveType == InverterType.Ethernet;
                } else {
                    return firmware.DriveType != InverterType.Ethernet;
                }
            } else {
                return true;
            }
        }

        /// <summary>
        /// Read from the drive browser on every access rather than cached. It is null when nothing
        /// is selected or the selection is not ISimpleDriveInfo3.
        /// </summary>
        public ISimpleDriveInfo3 SelectedDrive {
            get {
                return driveBrowser.SelectedDrive as ISimpleDriveInfo3;
            }
        }

        public object SelectedExpander {
            get {
                return selectedExpander;
            }

            set {
                selectedExpander = value;
                OnPropertyChanged("SelectedExpander");
            }
        }


        ObservableCollection<KeyValuePair<string, string>> selectedDriveInfo = new ObservableCollection<KeyValuePair<string, string>>();
        /// <summary>
        /// Each read while a drive is selected builds a new collection from the browser's key/value
        /// settings. With no selection, it returns whatever was last built, which is initially
        /// empty.
        /// </summary>
        public ObservableCollection<KeyValuePair<string, string>> SelectedDriveInfo {
            get {
                if (SelectedDrive != null) {
                    selectedDriveInfo = new ObservableCollection<KeyValuePair<string, string>>(
                        driveBrowser.SelectedDriveAllSettingsKVP);
                }

                return selectedDriveInfo;
            }
        }

        public IFirmware SelectedFirmware {

            get {
                return selectedFirmware;
            }

            set {
                selectedFirmware = value;
                OnPropertyChanged("SelectedFirmware");
            }
        }

        public Boolean ShowAllSelectedDriveInfo {

            get {
                return showAllSelectedDriveInfo;
            }

            set {
                showAllSelectedDriveInfo = value;
                OnPropertyChanged("ShowAllSelectedDriveInfo");
                OnPropertyChanged("SelectedDriveInfo");
            }
        }
        private RelayCommand<Object> editCommand;
        private RelayCommand<Object> changeFirmwareCommand;
        private RelayCommand removeFirmwareCommand;
        private RelayCommand browseForFirmwareCommand;
        private RelayCommand openFirmwareFolderCommand;
        private RelayCommand saveAsCommand;
        private IDriveBrowser2 driveBrowser;
        private IDriveFirmwareManager driveFirmwareManager;
        private IDriveParameterService2 driveParameterSvc;

        public DriveFirmwareVM(IProjectArchiveSvcFactoryProvider projectArchiveSvcFactoryProvider) {
            driveBrowser = projectArchiveSvcFactoryProvider.ProjectArchiveSvcFactory.CreateDriveBrowser() as IDriveBrowser2;
            driveParameterSvc = projectArchiveSvcFactoryProvider.ProjectArchiveSvcFactory.CreateDriveParameterService() as IDriveParameterService2;
            driveFirmwareManager = (projectArchiveSvcFactoryProvider.ProjectArchiveSvcFactory as IProjectArchiveSvcFactory2).CreateDriveFirmwareManager();

            driveBrowser.OnDriveSelected += new EventHandler(DriveBrowser_OnDriveSelected);

            // Selects the first expander of the view when it opens.
            SelectedExpander = "1";
        }

        private ICollectionView availableFirmwareVersions;
        private IFirmware selectedFirmware;
        private Boolean showAllSelectedDriveInfo;
        private object selectedExpander;

        /// <summary>
        /// Raises change notifications for everything that depends on the browser's selection, then
        /// refreshes the firmware list.
        /// </summary>
        private void DriveBrowser_OnDriveSelected(object sender, EventArgs e) {
            OnPropertyChanged("SelectedDrive");
            OnPropertyChanged("SelectedDriveInfo");
            OnPropertyChanged("EnumItems");
            AvailableFirmwareVersions.Refresh();
        }

        #region ICommands

        public ICommand BrowseForFirmwareCommand {
            get {
                if (browseForFirmwareCommand == null) {
                    browseForFirmwareCommand = new RelayCommand(
                        () => BrowseForFirmware(), () => true);
                }
                return browseForFirmwareCommand;
            }
        }

        /// <summary>
        /// On OK, the chosen file is registered with the manager and the list refreshed. Any
        /// exception while adding is shown in a message box. ShowSendFirmware is raised whatever
        /// the dialog result.
        /// </summary>
        private void BrowseForFirmware() {
            var fileDialog = new OpenFileDialog();
            fileDialog.FilterIndex = 1;

            var result = fileDialog.ShowDialog();

            if (result == true) {
                try {
                    driveFirmwareManager.AddFirmwareFile(fileDialog.FileName);
                    AvailableFirmwareVersions.Refresh();
                } catch (Exception ex) {
                    System.Windows.MessageBox.Show("Error: Could not read file from disk. Original error: " + ex.Message);
                }
            }

            OnPropertyChanged("ShowSendFirmware");
        }

        public ICommand EditCommand {
            get {
                if (editCommand == null) {
                    editCommand = new RelayCommand<object>(responseMessage => Edit(responseMessage));
                }

                return editCommand;
            }
        }

        /* Edit Drive */
        public void Edit(Object o) {
            // Works on the drive selected at call time; the command parameter is ignored. The edit
            // window is modal, and any exception while creating or showing it is caught and
            // dropped.
            try {
                var editDriveVM = new DctDriveEditVM(SelectedDrive, driveFirmwareManager);
                var editDriveWindow = new DctDriveEditCW();
                editDriveWindow.DataContext = editDriveVM;
                editDriveWindow.ShowDialog();
            } catch (Exception) {
            }
        }

        public ICommand OpenFirmwareFolderCommand {
            get {
                if (openFirmwareFolderCommand == null) {
                    openFirmwareFolderCommand = new RelayCommand(
                        () => OpenFirmwareFolder(),
                        () => CanOpenFirmwareFolder());
                }

                return openFirmwareFolderCommand;
            }
        }

        /// <summary>
        /// Disables the command while the manager has no source folder.
        /// </summary>
        private Boolean CanOpenFirmwareFolder() {
            return driveFirmwareManager.FwSourceFolder != null;
        }

        private void OpenFirmwareFolder() {
            // Passing a folder path to Process.Start opens it in the system shell.
            Process.Start(driveFirmwareManager.FwSourceFolder);
        }

        /// <summary>
        /// Enabled only while a firmware entry is selected, which RemoveFirmware depends on.
        /// </summary>
        public ICommand RemoveFirmwareCommand {
            get {
                if (removeFirmwareCommand == null) {
                    removeFirmwareCommand = new RelayCommand(
                        () => RemoveFirmware(),
              () => CanRemoveFirmware());
                }

                return removeFirmwareCommand;
            }
        }

        private Boolean CanRemoveFirmware() {
            return SelectedFirmware != null;
        }

        private void RemoveFirmware() {
            ConfirmDialogCW dialog = new ConfirmDialogCW(SelectedFirmware.Version, "Are you sure you wish to remove this?");
            dialog.ShowDialog();

            // The confirmation dialog is modal, so DialogResult is read after it closes. Removal
            // and refresh happen only when it is true.
            if (dialog.DialogResult.Value) {
                driveFirmwareManager.RemoveFirmwareFile(SelectedFirmware);
                AvailableFirmwareVersions.Refresh();
            }

        }

        public ICommand ChangeFirmwareCommand {
            get {
                if (changeFirmwareCommand == null) {
                    changeFirmwareCommand = new RelayCommand<object>(responseMessage => ChangeFirmware(responseMessage));
                }

                return changeFirmwareCommand;
            }
        }
        /* Change FW */
        public void ChangeFirmware(Object o) {
            // The upgrader is created for the selected drive. If the manager returns null, nothing
            // happens. The drive must enter boot mode before the install window opens. Because
            // that window is modal, the pause and the forced refresh run only after it closes. The
            // using block then disposes the upgrader that InstallDriveFirmwareVM was holding. Any
            // exception anywhere in the sequence is shown in a message box.
            try {
                var fwUpgrader = driveFirmwareManager.CreateFirmwareUpgrader(SelectedDrive);

                if (fwUpgrader != null) {
                    using (var fwu = fwUpgrader) {
                        /* Attempt to change the FW upgrader to boot mode */
                        bool result = fwUpgrader.GotoBootMode(true);
                        if (result == true) {
                            InstallDriveFirmwareCW driveFirmwareCW = new InstallDriveFirmwareCW();
                            InstallDriveFirmwareVM installDriveFirmwareVM = new InstallDriveFirmwareVM(SelectedDrive, fwUpgrader, driveFirmwareManager);
                            driveFirmwareCW.DataContext = installDriveFirmwareVM;
                            driveFirmwareCW.ShowDialog();
                            // Blocks the calling thread for 5000 ms after the install window
                            // closes, before asking the browser to refresh the drive by its MAC
                            // id.
                            System.Threading.Thread.Sleep(5000);
                            var macId = SelectedDrive.MacIdString;
                            ((IDriveBrowser3)driveBrowser).ForceDriveRefresh(macId);
                        } else
                            System.Windows.MessageBox.Show("Your drive failed to enter BootMode. " +
                                "It may not support Firmware upgrading via ethernet, please use the onboard SD card to install your firmware");
                    }
                }
            } catch (Exception ex) {
                System.Windows.MessageBox.Show("Error: Firmware change failed. Original error: " + ex.Message);
            }

        }

        public ICommand SaveAsCommand {
            get {
                if (saveAsCommand == null) {
                    saveAsCommand = new RelayCommand(
                        () => SaveAs(), () => true);
                }
                return saveAsCommand;
            }
        }

        /// <summary>
        /// Does nothing without a selection. The suggested name joins the drive type, "_FW_", the
        /// version and the extension. For example, an Ethernet entry at version "2.1" becomes
        /// "Ethernet_FW_2.1.30x". File.Copy with overwrite true replaces an existing target.
        /// </summary>
        private void SaveAs() {
            if (SelectedFirmware == null) {
                return;
            }
            var dialog = new System.Windows.Forms.SaveFileDialog();
            dialog.AddExtension = true;
            dialog.CheckPathExists = true;
            dialog.DefaultExt = GetExtension();
            dialog.Filter = GetFilter();
            dialog.FileName = SelectedFirmware.DriveType + "_FW_" + SelectedFirmware.Version + GetExtension();

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                File.Copy(SelectedFirmware.Path, dialog.FileName, true);
            }
        }

        /// <summary>
        /// An Ethernet entry gives "firmware files AC30(*.30x)|*.30x|All files (*.*)|*.*". Every
        /// other drive type falls into the shared Profibus/default branch with the AC30P label and
        /// 30p extension.
        /// </summary>
        private string GetFilter() {
            string filter = "firmware files {0}(*.{1})|*.{1}|All files (*.*)|*.*";
            switch (SelectedFirmware.DriveType) {
                case InverterType.Ethernet:
                    filter = string.Format(filter, "AC30", "30x");
                    break;
                case InverterType.Profibus:
                default:
                    filter = string.Format(filter, "AC30P", "30p");
                    break;
            }
            return filter;
        }

        /// <summary>
        /// The initial ".30x" is always overwritten by the switch. Ethernet maps to ".30x" and
        /// every other type to ".30p", matching GetFilter.
        /// </summary>
        private string GetExtension() {
            string ext = ".30x";
            switch (SelectedFirmware.DriveType) {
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

        #endregion



        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string info) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Only the drive browser is disposed here. The firmware manager and parameter service are
        /// left as they are.
        /// </summary>
        public void Dispose() {
            if (driveBrowser != null) {
                driveBrowser.Dispose();
            }
        }
    }

}
