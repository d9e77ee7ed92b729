using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Seldelio.AP.Common.ProjectArchiveSvc;
using System.IO;
using Seldelio.AP.Common.Firmware;
using System.Windows;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.DctEthernetComms
{
    /// <summary>
    /// Keeps the local folder of firmware images and checks whether a drive may be upgraded before
    /// creating an upgrader.
    /// </summary>
    public class DriveFirmwareManager : IDriveFirmwareManager, IDisposable
    {
        #region Variables
        private IDriveBrowser2 driveBrowser;
        #endregion

        #region Properties
        public List<IFirmware> FirmwareVersions { get; private set; }
        public bool FirmwareWithAppAvailable(IFirmware selectedFirmware)
        {
            if (selectedFirmware != null)
            {
                foreach (IFirmware firmware in FirmwareVersions)
                {
                    if (firmware.Version == selectedFirmware.Version)
                    {
                        if (firmware.FactoryApplicationIncluded)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public string FwSourceFolder { get; private set; }
        #endregion

        #region Constructor
        public DriveFirmwareManager(string fwSourceFolder, IDriveBrowser2 driveBrowser)
        {
            this.driveBrowser = driveBrowser;
            FwSourceFolder = fwSourceFolder;
            CreateFirmwareList();
        }
        #endregion
        #region Methods
        /// <summary>
        /// If a build with the built-in application is wanted and one with the same version is on
        /// file, that file replaces the one given. Otherwise the user is told, and the plain file
        /// is still returned.
        /// </summary>
        public IFirmwareFile1 GetFirmwareFile(string firmwareFilePath, bool useFirmwareWithApp)
        {
            byte[] fileBytes = File.ReadAllBytes(firmwareFilePath);
            IFirmwareFile1 firmwareFile = new FirmwareFile(fileBytes);
            if (useFirmwareWithApp)
            {
                IFirmware firmwareWithApp = FirmwareVersions.FirstOrDefault(f => f.Version == firmwareFile.FwVersion && f.FactoryApplicationIncluded);
                if (firmwareWithApp != null)
                {
                    fileBytes = File.ReadAllBytes(firmwareWithApp.Path);
                    firmwareFile = new FirmwareFile(fileBytes);
                }
                else
                {
                    MessageBox.Show("Firmware with built-in Application not present in firmware folder");
                }
            }
            return firmwareFile;
        }

        public void UpdateDriveSettings(ISimpleDriveInfo3 updatedSimpleDriveInfo, IPAddress originalIpAddress, bool saveToFlash)
        {
            driveBrowser.UpdateDriveSettings(updatedSimpleDriveInfo, originalIpAddress, saveToFlash);
        }

        public IFirmware AddFirmwareFile(string firmwareFilePath)
        {
            try
            {
                byte[] fileBytes = File.ReadAllBytes(firmwareFilePath);
                IFirmwareFile1 firmwareFile = new FirmwareFile(fileBytes);

                FileInfo sourceFile = new FileInfo(firmwareFilePath);
                // Each image is stored under a folder named "V" plus its version. An existing file
                // with the same name is left in place and not listed twice.
                string versionFolder = FwSourceFolder + Path.DirectorySeparatorChar + "V" + firmwareFile.FwVersion + Path.DirectorySeparatorChar;
                Directory.CreateDirectory(versionFolder);
                IFirmware firmware = new Firmware(firmwareFile, versionFolder + sourceFile.Name);
                if (!File.Exists(versionFolder + sourceFile.Name))
                {
                    File.Copy(sourceFile.FullName, versionFolder + sourceFile.Name);
                    FirmwareVersions.Add(firmware);
                    SortVersions();
                }
                return firmware;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Checks run in order: tamper lock, then bootloader major version 1 (no Ethernet upgrade),
        /// then a running drive. Only a Yes to the prompt returns an upgrader, and every other path
        /// returns null.
        /// </summary>
        public IFirmwareUpgrader CreateFirmwareUpgrader(ISimpleDriveInfo3 selectedDrive)
        {
            if (selectedDrive.TamperProofSet)
            {
                MessageBox.Show("Drive is locked, (Base Comms.Ethernet, Parameter 936).  No firmware updates allowed.");
            }
            else if (selectedDrive.BootLoaderVersion.Split(new char[] { '.' })[0] == "1")
            {
                MessageBox.Show("Your Drive does not support Firmware upgrading via ethernet, please use the SD card or update your bootloader Firmware");
            }
            else if (selectedDrive.DriveRunning)
            {
                MessageBox.Show("Your Drive is running. No firmware updates allowed.");
            }
            else
            {
                if (MessageBox.Show("Change Firmware for " + selectedDrive.DriveName + "?", "Change Firmware", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    return new SeldelioFwUpgrader(selectedDrive);
                }
            }
            return null;
        }
        #endregion

        #region Private Methods

        private void CreateFirmwareList()
        {

            if (FirmwareVersions == null)
            {
                FirmwareVersions = new List<IFirmware>();
            }
            FirmwareVersions.Clear();
            if (FwSourceFolder != null)
            {
                if (Directory.Exists(FwSourceFolder))
                {
                    // .30p and .30x images are both loaded. .30p files are added after .30x ones,
                    // and the sort then reorders everything.
                    List<string> files30p = Directory.EnumerateFiles(FwSourceFolder, "*.30p", SearchOption.AllDirectories).ToList();
                    List<string> files30x = Directory.EnumerateFiles(FwSourceFolder, "*.30x", SearchOption.AllDirectories).ToList();
                    foreach (string filePath in files30x)
                    {
                        byte[] fileBytes = File.ReadAllBytes(filePath);
                        IFirmwareFile1 firmwareFile = new FirmwareFile(fileBytes);
                        IFirmware firmware = new Firmware(firmwareFile, filePath);
                        FirmwareVersions.Add(firmware);
                    }
                    foreach (string filePath in files30p)
                    {

                        byte[] fileBytes = File.ReadAllBytes(filePath);
                        IFirmwareFile1 firmwareFile = new FirmwareFile(fileBytes);
                        IFirmware firmware = new Firmware(firmwareFile, filePath);
                        FirmwareVersions.Add(firmware);
                    }
                }
            }
            SortVersions();
        }

        public void RemoveFirmwareFile(IFirmware selectedFirmware)
        {
            try
            {
                if (FirmwareVersions.Contains(selectedFirmware))
                {
                    FirmwareVersions.Remove(selectedFirmware);
                    FileInfo fileInfo = new FileInfo(selectedFirmware.Path);
                    File.Delete(fileInfo.FullName);
                    if (fileInfo.Directory.GetFiles().Count() == 0)
                    {
                        fileInfo.Directory.Delete();
                    }
                }
                // The second sort replaces the first one's order, because List.Sort is not stable.
                // The result is ascending by minor version, unlike SortVersions.
                FirmwareVersions.Sort(new Comparison<IFirmware>((x, y) => x.FactoryApplicationIncluded.CompareTo(y.FactoryApplicationIncluded)));
                FirmwareVersions.Sort(new Comparison<IFirmware>((x, y) => int.Parse(x.Version.Split(new char[] { '.' })[1]).CompareTo(int.Parse(y.Version.Split(new char[] { '.' })[1]))));
            }
            catch { }
        }

        /// <summary>
        /// Sorts by the second dotted field of the version, newest first. Ties put builds without
        /// the application first. A version with fewer than two numeric parts throws.
        /// </summary>
        private void SortVersions()
        {
            FirmwareVersions.Sort(new Comparison<IFirmware>((x, y) =>
            {
                int order = int.Parse(y.Version.Split(new char[] { '.' })[1]).CompareTo(int.Parse(x.Version.Split(new char[] { '.' })[1]));
                if (order == 0)
                    order = x.FactoryApplicationIncluded.CompareTo(y.FactoryApplicationIncluded);
                return order;
            }
            ));
        }




        #endregion

        public void Dispose()
        {
        }
    }
}
