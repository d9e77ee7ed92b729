using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Online;
using _3S.CoDeSys.ApplicationObject;
using Seldelio.AP.Common;
using Seldelio.AP.Inverter.AC30Common.plugin.ViewModel;
using Seldelio.AP.Inverter.AC30Common.plugin.View;
using System.IO;
using System.Net;
using System.Threading;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    /// <summary>
    /// Coordinates reads and writes of drive parameters, gating writes on the drive's stopped or
    /// configuration state and keeping local change tracking in step with what was written.
    /// </summary>
    public partial class UploadDownloadManager : IUploadDownloadManager7, IDisposable
    {
        private IDriveReadWriteService5 driveReadWriteService;
        private IOnlineDevice2 onlineDevice;
        private IParameterChangeManager parameterChangeManager;
        private IParameterDefaultsManager4 parameterDefaultsManager;
        private IDriveNetwork4 driveNetwork;
        private Guid appGuid = Guid.Empty;

        private bool checkForConfigMode;
        private bool autoWritePowerDefaults = false;

        public bool AutoWritePowerDefaults
        {
            get { return autoWritePowerDefaults; }
            set { autoWritePowerDefaults = value; }
        }

        public IOnlineDevice2 OnlineDevice
        {
            get { return onlineDevice; }
        }

        public bool CanWriteAllParameters
        {
            // With no online device the answer is true, so "can write all" is blocked only when a
            // device exists and is disconnected.
            get { return onlineDevice != null ? onlineDevice.IsConnected : true; }
        }

        public List<IDataElementNode3> DriveReadErrors
        {
            get { return driveReadWriteService.DriveReadErrors; }
        }

        private void ParameterDefaultsManager_ChildDefaultValuesChanged(object sender, ChildDefaultValueChangedEventArgs e)
        {
            bool nonDefaultValueSetByUser = e.NonDefaultValueSetByUser;

            // The review dialog is built only when the defaults manager asks for it; otherwise
            // child default changes are neither committed nor undone here.
            if (parameterDefaultsManager.QueryAutoDefaults)
            {
                ParameterDefaultChangesVM vm = new ParameterDefaultChangesVM(parameterDefaultsManager, nonDefaultValueSetByUser, e.ParentParameter, e.ChildDefaultChangeList);
                vm.CommitDefaultChanges += new EventHandler<ChildDefaultValueChangedEventArgs>(Vm_CommitDefaultChanges);
                vm.UndoDefaultChanges += new EventHandler<ChildDefaultValueChangedEventArgs>(Vm_UndoDefaultChanges);
                // The dialog is shown only when there is something to review; the handlers are
                // detached and the view model disposed either way, so a commit or undo can only
                // come from inside ShowDialog.
                if(!vm.ParameterDefaultChanges.IsEmpty)
                {
                    ParameterDefaultChangesCW parameterDefaultChanges = new ParameterDefaultChangesCW();
                    parameterDefaultChanges.DataContext = vm;
                    parameterDefaultChanges.ShowDialog();
                }
                
                vm.CommitDefaultChanges -= new EventHandler<ChildDefaultValueChangedEventArgs>(Vm_CommitDefaultChanges);
                vm.UndoDefaultChanges -= new EventHandler<ChildDefaultValueChangedEventArgs>(Vm_UndoDefaultChanges);
                vm.Dispose();
            }
        }

        private void Vm_UndoDefaultChanges(object sender, ChildDefaultValueChangedEventArgs e)
        {
            parameterDefaultsManager.UndoAllChanges(e.ParentParameter, e.ChildDefaultChangeList);
        }

        private void Vm_CommitDefaultChanges(object sender, ChildDefaultValueChangedEventArgs e)
        {
            // With AutoWritePowerDefaults off the defaults are committed locally without any drive
            // write.
            if (AutoWritePowerDefaults)
            {
                if (OnlineDevice != null && OnlineDevice.IsConnected)
                {
                    IDataElementNode6 powerIdParameter = null;
                    // No break, so if several entries carry ParentTag 987 the last one found is
                    // the one written.
                    foreach (var item in parameterDefaultsManager.Defaults)
                    {
                        if (item.ParentTag == 987)
                        {
                            powerIdParameter = item.ParentParameter as IDataElementNode6;
                        }
                    }

                    if (powerIdParameter != null)
                    {
                        // The 987 parameter is written before any child, and through the checked
                        // write, so a refused stop or config-mode check rolls back every pending
                        // default instead of leaving children written against an old power
                        // setting.
                        if (!ForceWriteParameterValueImpl(powerIdParameter))
                        {
                            parameterDefaultsManager.UndoAllChanges();
                            return;
                        }
                        else
                        {
                            // Child writes go through the public wrapper, which drops the success
                            // flag; a child refused by its write-level check is skipped silently.
                            foreach (var childParameter in parameterDefaultsManager.AllDefaultParameters)
                            {
                                ForceWriteParameterValue(childParameter);
                            }
                        }
                    }
                }
            }
            // Also reached when offline or when no 987 parameter exists, so the defaults are
            // committed locally without any drive write.
            parameterDefaultsManager.CommitChanges(e.ParentParameter, e.ChildDefaultChangeList);
        }

        public void WriteParameterValue(IDataElementNode dataElementNode)
        {
            // Parameters that do not implement IDownloadToDrive are ignored entirely, with no
            // write and no change reset.
            if (dataElementNode != null && dataElementNode is IDownloadToDrive)
            {
                try
                {
                    // The cast assumes IHasWriteLevel1; if it fails, the catch below abandons
                    // the write.
                    SoftParameters.WriteLevel setWriteLevel = ((IHasWriteLevel1)dataElementNode).WriteLevel;
                    if (setWriteLevel != SoftParameters.WriteLevel.NoWriteLevelCheck)
                    {
                        // This stopped check runs for every level except NoWriteLevelCheck, so
                        // MustBeStopped is checked twice and MustBeInConfiguration also needs the
                        // stopped bit clear.
                        if (CheckForDriveNOTStopped())
                        {
                            return;
                        }
                        if (setWriteLevel == SoftParameters.WriteLevel.MustBeInConfiguration)
                        {
                            // Query the drive at login
                            List<IDataElementNode> dataElementForOperatingState = new List<IDataElementNode>();
                            IDataElementNode3 driveOperatingState = ((IInverterDrive4)driveNetwork.SelectedDrive).DriveOperatingState as IDataElementNode3;

                            dataElementForOperatingState.Add(driveOperatingState);
                            GetValuesInDriveAtLogin(dataElementForOperatingState);
                            // EnumerationValues[5] is the state PutDriveInConfigurationMode stops
                            // out of, and [3] is the state it waits for; the states are compared
                            // by their string form.
                            if (driveOperatingState.ValueInDriveAtLogin.ToString() == driveOperatingState.EnumerationValues[5].ToString())
                            {
                                if (!PutDriveInConfigurationMode())
                                {
                                    ConfigModeRequiredUC configRequiredWindow = new ConfigModeRequiredUC(driveOperatingState, appGuid);
                                    configRequiredWindow.DataContext = this;
                                    if (!(bool)configRequiredWindow.ShowDialog())
                                    {
                                        return;
                                    }
                                }
                                // Fixed 3 s pause after the switch.
                                Thread.Sleep(3000);
                            }
                            else if (driveOperatingState.ValueInDriveAtLogin.ToString() != driveOperatingState.EnumerationValues[3].ToString())
                            {
                                ConfigModeRequiredUC configRequiredWindow = new ConfigModeRequiredUC(driveOperatingState, appGuid);
                                configRequiredWindow.DataContext = this;
                                // ShowDialog returns bool?; a null result makes this cast throw,
                                // and the catch then abandons the write.
                                if (!(bool)configRequiredWindow.ShowDialog())
                                {
                                    return;
                                }
                            }
                        }

                        if (setWriteLevel == SoftParameters.WriteLevel.MustBeStopped)
                        {
                            if (CheckForDriveNOTStopped())
                            {
                                return;
                            }
                        }
                    }
                }
                catch
                {
                    return;
                }

                // Write the parameter
                driveReadWriteService.WriteParameterValue(dataElementNode);

                // The current value becomes the baseline, so the node no longer shows as changed
                // after a write.
                if (dataElementNode is IHasValueChanged)
                {
                    ((IHasValueChanged)dataElementNode).SetOriginalValueToValue();
                }
            }
        }

        public void WriteParameterValues(IEnumerable<IDataElementNode> dataElementCollection)
        {
            if(dataElementCollection != null)
            {
                List<IDataElementNode> dataElementList = new List<IDataElementNode>();
                //cater for 'Eprom' parameters so they do NOT get downloaded to drive in bulk
                foreach (var element in dataElementCollection)
                {
                    // Nodes with DownloadToDrive null or false are left out of bulk writes; nodes
                    // that lack the interface are always included.
                    if (element is IDownloadToDrive)
                    {
                        if(((IDownloadToDrive)element).DownloadToDrive.GetValueOrDefault())
                        {
                            dataElementList.Add(element);
                        }
                    }
                    else
                    {
                        dataElementList.Add(element);
                    }
                }

                driveReadWriteService.WriteParameterValues(dataElementList);
                // Pending changes are cleared even for elements filtered out above.
                if(parameterChangeManager != null)
                {
                    parameterChangeManager.ResetParameterChanges();
                }
                
            }
        }

        #region EXTRA METHODS TO SUPPORT IUploadDownloadManager3 INTERFACE
        public void ForceWriteParameterValueNoConfigModeCheck(IDataElementNode dataElementNode)
        {
            // The flag is put back even when the write throws.
            checkForConfigMode = false;
            try
            {
                ForceWriteParameterValue(dataElementNode);
            }
            finally
            {
                checkForConfigMode = true;
            }
        }

        /// <summary>
        /// This overload skips every write-level check and does not update the node's original
        /// value.
        /// </summary>
        public void ForceWriteParameterValueNoConfigModeCheck(IDataElementNode dataElementNode, object newValue)
        {
            driveReadWriteService.ForceWriteParameterWithoutUsingValueProperty(dataElementNode, newValue);
        }
        #endregion


        public void ForceWriteParameterValues(IEnumerable<IDataElementNode> dataElementCollection)
        {
            // If we need config mode, put in config mode before persisting
            // Check if any parameter has Write Level = MustBeStopped
            List<IDataElementNode> stopParamList = dataElementCollection.Where(p => ((IHasWriteLevel1)p).WriteLevel == SoftParameters.WriteLevel.MustBeStopped).ToList();
            if (stopParamList.Count > 0)
            {
                // We need to stop the drive
                if (CheckForDriveNOTStopped())
                {
                    return;
                }
            }

            // Check if any parameter has Write level = MustBeInConfiguration
            List<IDataElementNode> configParamList = dataElementCollection.Where(p => ((IHasWriteLevel1)p).WriteLevel == SoftParameters.WriteLevel.MustBeInConfiguration).ToList();
            // A single stopped check before the loop covers every parameter; individual writes
            // below bypass per-parameter checks.
            if (configParamList.Count > 0)
            {
                // We need to put the drive in config mode
                if (CheckForDriveNOTStopped())
                {
                    return;
                }

                // Query the drive at login
                List<IDataElementNode> dataElementForOperatingState = new List<IDataElementNode>();
                IDataElementNode3 driveOperatingState = ((IInverterDrive4)driveNetwork.SelectedDrive).DriveOperatingState as IDataElementNode3;

                dataElementForOperatingState.Add(driveOperatingState);
                GetValuesInDriveAtLogin(dataElementForOperatingState);
                if (driveOperatingState.ValueInDriveAtLogin.ToString() == driveOperatingState.EnumerationValues[5].ToString())
                {
                    if (!PutDriveInConfigurationMode())
                    {
                        ConfigModeRequiredUC configRequiredWindow = new ConfigModeRequiredUC(driveOperatingState, appGuid);
                        configRequiredWindow.DataContext = this;
                        if (!(bool)configRequiredWindow.ShowDialog())
                        {
                            return;
                        }
                    }
                    Thread.Sleep(3000);
                }
                else if (driveOperatingState.ValueInDriveAtLogin.ToString() != driveOperatingState.EnumerationValues[3].ToString())
                {
                    ConfigModeRequiredUC configRequiredWindow = new ConfigModeRequiredUC(driveOperatingState, appGuid);
                    configRequiredWindow.DataContext = this;
                    if (!(bool)configRequiredWindow.ShowDialog())
                    {
                        return;
                    }
                }
            }

            #region LengthyOperation
            // A failing write ends the loop; the progress operation is finished and the exception
            // is passed on to the caller.
            IProgressCallback callback = SystemInstances.Engine.StartLengthyOperation();

            try
            {
                // Count() enumerates the collection once more, for the progress total.
                callback.NextTask("Writing Parameter Values", dataElementCollection.Count(), "");
                callback.TaskProgress("Initialize", 0);
                foreach (IDataElementNode dataElement in dataElementCollection)
                {
                    driveReadWriteService.ForceWriteParameterValue(dataElement);
                    if (dataElement is IHasValueChanged)
                    {
                        ((IHasValueChanged)dataElement).SetOriginalValueToValue();
                    }
                    callback.TaskProgress("", 1);
                }
            }
            catch
            {
                callback.TaskProgress("");
                callback.Finish();
                throw;
            }

            callback.TaskProgress("");
            callback.Finish();

            #endregion
        }

        /// <summary>
        /// Now we need to cater for 3 write levels and also turn off the write level check,
        /// Several windows can set all 4 down into the trace actions and we need to disable this check for when the trace performs its reads and writes.
        /// </summary>
        /// <param name="dataElementNode"></param>
        public void ForceWriteParameterValue(IDataElementNode dataElementNode)
        {
            ForceWriteParameterValueImpl(dataElementNode);
        }

        /// <summary>
        /// Returns true only when the drive write was issued, which lets the power-defaults commit
        /// decide whether to roll back.
        /// </summary>
        private bool ForceWriteParameterValueImpl(IDataElementNode dataElementNode)
        {
            if (dataElementNode != null && dataElementNode is IDownloadToDrive)
            {
                try
                {
                    SoftParameters.WriteLevel setWriteLevel = ((IHasWriteLevel1)dataElementNode).WriteLevel;
                    if (setWriteLevel != SoftParameters.WriteLevel.NoWriteLevelCheck)
                    {
                        // checkForConfigMode starts false and becomes true only after a
                        // NoConfigModeCheck call, so until then this branch skips every check.
                        if (checkForConfigMode)//this value will be false for a Trace that does writes and reads
                        {
                            if (setWriteLevel == SoftParameters.WriteLevel.MustBeInConfiguration)
                            {
                                if (CheckForDriveNOTStopped())
                                {
                                    return false;
                                }

                                // Query the drive at login
                                List<IDataElementNode> dataElementForOperatingState = new List<IDataElementNode>();
                                IDataElementNode3 driveOperatingState = ((IInverterDrive4)driveNetwork.SelectedDrive).DriveOperatingState as IDataElementNode3;

                                dataElementForOperatingState.Add(driveOperatingState);
                                GetValuesInDriveAtLogin(dataElementForOperatingState);
                                if (driveOperatingState.ValueInDriveAtLogin.ToString() == driveOperatingState.EnumerationValues[5].ToString())
                                {
                                    // If the automatic switch fails, the user is asked to change
                                    // the mode by hand; cancelling aborts the write.
                                    if (!PutDriveInConfigurationMode())
                                    {
                                        ConfigModeRequiredUC configRequiredWindow = new ConfigModeRequiredUC(driveOperatingState, appGuid);
                                        configRequiredWindow.DataContext = this;
                                        if (!(bool)configRequiredWindow.ShowDialog())
                                        {
                                            return false;
                                        }
                                    }
                                    Thread.Sleep(3000);
                                }
                                else if (driveOperatingState.ValueInDriveAtLogin.ToString() != driveOperatingState.EnumerationValues[3].ToString())
                                {
                                    ConfigModeRequiredUC configRequiredWindow = new ConfigModeRequiredUC(driveOperatingState, appGuid);
                                    configRequiredWindow.DataContext = this;
                                    if (!(bool)configRequiredWindow.ShowDialog())
                                    {
                                        return false;
                                    }
                                }
                            }

                            if (setWriteLevel == SoftParameters.WriteLevel.MustBeStopped)
                            {
                                if (CheckForDriveNOTStopped())
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
                catch
                {
                    return false;
                }

                driveReadWriteService.ForceWriteParameterValue(dataElementNode);
                if (dataElementNode is IHasValueChanged)
                {
                    ((IHasValueChanged)dataElementNode).SetOriginalValueToValue();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true to mean "refuse the write". A failed read or parse lands in the catch and
        /// leaves the initial true, so an unreadable status blocks writing.
        /// </summary>
        private bool CheckForDriveNOTStopped()
        {
            bool driveNotStopped = true;

            try
            {
                // Query the drive at login
                IDataElementNode3 statusWord = ((IInverterDrive4)driveNetwork.SelectedDrive).StatusWord as IDataElementNode3;

                GetValueInDriveAtLogin(statusWord);
                // The status word is read as a decimal string; for example, "4" gives 0x4, so bit
                // 2 is set and the write is refused.
                ushort statusBitmap = ushort.Parse(statusWord.ValueInDriveAtLogin.ToString());

                // A set bit 2 means not stopped; the user is told, and the result stays true.
                if ((statusBitmap & 0x4) != 0x0)
                {
                    SystemInstances.Engine.MessageService.Error("Cannot Write. Drive is not STOPPED.");
                    driveNotStopped = true;
                }
                else
                {
                    driveNotStopped = false;
                }
            }
            catch { }

            return driveNotStopped;
        }

        public bool GetBytesFromDrive(uint address, ushort bytesToRead, out byte[] readBytes)
        {
            return driveReadWriteService.GetBytesFromDrive(address, bytesToRead, out readBytes);
        }

        public byte[] GetTraceBinBytesFromDrive()
        {
            byte[] traceBinBytes = new byte[0];
            // Any missing network, drive or IP address returns the empty array rather than null.
            if (driveNetwork != null && driveNetwork.SelectedDrive != null && driveNetwork.SelectedDrive.IPAddress != null)
            {
                IInverterDrive drive = driveNetwork.SelectedDrive;
                // Firmware whose second version field is 12 or more is read over HTTP; anything
                // older or unparsable goes through the device memory read.
                if (!UseCodesysTraceRead(drive.FirmwareVersion))
                {
                    // Get the trace bin
                    WebClient client = null;
                    try
                    {
                        string hostName = driveNetwork.SelectedDrive.IPAddress.ToString();
                        client = new WebClient();
                        // Proxy set to null makes the request go straight to the drive on the
                        // local network.
                        client.Proxy = null;
                        string traceBinUrl = String.Format("http://{0}:8080/_buf/trace.bin", hostName);
                        // A failed download is swallowed and the empty array is returned.
                        traceBinBytes = client.DownloadData(new Uri(traceBinUrl));
                    }
                    catch
                    {
                    }
                    finally
                    {
                        if (client != null)
                        {
                            client.Dispose();
                        }
                    }
                }
                else
                {
                    // Get the trace bin
                    UInt32 address = 0xC000000;
                    // Fixed 32768-byte read from the device address; the result of
                    // GetBytesFromDrive is ignored, so readBytes is whatever the service produced.
                    UInt16 bytesToRead = 32768;
                    GetBytesFromDrive(address, bytesToRead, out traceBinBytes);
                }
            }

            return traceBinBytes;
        }

        public byte[] GetTraceBinBytesFromDrive(TraceBinBufferSection traceBinBufferSection)
        {
            byte[] traceBinBytes = new byte[0];
            string sectionUrl = string.Empty;
            if (driveNetwork != null && driveNetwork.SelectedDrive != null && driveNetwork.SelectedDrive.IPAddress != null)
            {
                WebClient client = null;
                try
                {
                    IInverterDrive drive = driveNetwork.SelectedDrive;
                    string hostName = driveNetwork.SelectedDrive.IPAddress.ToString();
                    client = new WebClient();
                    client.Proxy = null;
                    // Any section other than Section0 maps to trace2.bin.
                    if(traceBinBufferSection == TraceBinBufferSection.Section0)
                    {
                        sectionUrl = String.Format("http://{0}:8080/_buf/trace1.bin", hostName);
                    }
                    else
                    {
                        sectionUrl = String.Format("http://{0}:8080/_buf/trace2.bin", hostName);
                    }
                        
                    traceBinBytes = client.DownloadData(new Uri(sectionUrl));
                }
                catch
                {
                }
                finally
                {
                    if (client != null)
                    {
                        client.Dispose();
                    }
                }
            }
            return traceBinBytes;
        }

        public void GetParameterSignatures(IEnumerable<IDataElementNode> dataElementCollection)
        {
            if (dataElementCollection != null)
            {
                driveReadWriteService.GetParameterSignatures(dataElementCollection);
            }
        }


        public void GetParameterValue(IDataElementNode dataElementNode)
        {
            driveReadWriteService.GetParameterValue(dataElementNode);
        }

        public void GetParameterValues(IEnumerable<IDataElementNode> dataElementCollection, bool confirmResetValues)
        {
            if (dataElementCollection != null)
            {
                bool valid = true;
                driveReadWriteService.GetParameterValues(dataElementCollection);

                // valid is never changed, so the reset always runs after a read.
                if (valid)
                {
                    //We need to lose any changes now, otherwise we will be able to toggle the value of the current selected item
                    //simply by selecting a different parameter.
                    if (parameterChangeManager != null && parameterDefaultsManager != null)
                    {
                        ((ParameterDefaultsManager)parameterDefaultsManager).SetDataElementDefaultValues();
                        parameterChangeManager.ResetParameterChanges();
                    }
                }
            }
        }
        #region EXTRA METHODS TO SUPPORT IUploadDownloadManager1 INTERFACE
        public void GetValueInDriveAtLogin(IDataElementNode dataElementNode)
        {
            List<IDataElementNode> dataElementCollection = new List<IDataElementNode>();
            dataElementCollection.Add(dataElementNode);
            // Always true: the list was just created.
            if (dataElementCollection != null)
            {
                driveReadWriteService.GetValuesInDriveAtLogin(dataElementCollection);
            }
        }
        #endregion


        public void GetValuesInDriveAtLogin(IEnumerable<IDataElementNode> dataElementCollection)
        {
            if (dataElementCollection != null)
            {
                driveReadWriteService.GetValuesInDriveAtLogin(dataElementCollection);
            }
        }

        public void WriteAllParameterValues(IEnumerable<IDataElementNode> dataElementCollection)
        {
            driveReadWriteService.WriteParameterValues(dataElementCollection);
            if(parameterChangeManager != null)
            {
                parameterChangeManager.ResetParameterChanges();
            }
        }

        public void ExportAllParameterValues(IEnumerable<IDataElementNode> dataElementCollection)
        {
            if (dataElementCollection != null)
            {
                StringBuilder builder = new StringBuilder();
                char delimeter = ',';

                //Headings
                builder.Append("Parameter ID");
                builder.Append(delimeter);
                builder.Append("Name");
                builder.Append(delimeter);
                builder.Append("Value");
                builder.Append(delimeter);
                builder.Append("Units");
                builder.AppendLine();

                //Values
                foreach (IDataElementNode dataElement in dataElementCollection)
                {
                    // Only leaf nodes are exported; group nodes with children produce no row.
                    if (!dataElement.HasChildren)
                    {
                        // Fields are not quoted, so a name or value containing a comma gives more
                        // than four fields, and that row is skipped on import.
                        builder.Append(dataElement.ParameterId);
                        builder.Append(delimeter);
                        builder.Append(dataElement.VisibleName);
                        builder.Append(delimeter);
                        builder.Append(dataElement.Value);
                        builder.Append(delimeter);
                        builder.Append(dataElement.Unit);
                        builder.AppendLine();
                    }
                }

                //Write the file
                try
                {
                    // Fixed file in the user's Documents folder, overwritten on every export; an
                    // I/O error is reported to the user.
                    using (TextWriter writer = new StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ExportedParameters.csv"))
                    {
                        writer.Write(builder.ToString());
                        writer.Flush();
                    }
                }
                catch (Exception ex)
                {
                    SystemInstances.Engine.MessageService.Error(ex.Message);
                }
            }
        }

        public void ImportAllParameterValues(IEnumerable<IDataElementNode> dataElementCollection)
        {
            if (dataElementCollection != null)
            {
                char delimeter = ',';

                // Reads the same fixed file the export writes; a missing file throws out of this
                // method, since the try starts only inside the using.
                using (TextReader reader = new StreamReader(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ExportedParameters.csv"))
                {
                    //Read the Headings line and discard it
                    reader.ReadLine();

                    try
                    {
                        // The loop has no end check. At end of file ReadLine returns null and
                        // Split throws, and the empty catch turns that into the exit; a bad ID
                        // does the same and stops the import early.
                        while (true)
                        {
                            string lineText = reader.ReadLine();

                            string[] fieldList = lineText.Split(delimeter);
                            if (fieldList.Length == 4)
                            {
                                Int32 paramId = Convert.ToInt32(fieldList[0]);
                                foreach (IDataElementNode dataElement in dataElementCollection)
                                {
                                    if (paramId == dataElement.ParameterId)
                                    {
                                        // The value column is assigned as text; field 1 (name) and
                                        // field 3 (units) are ignored, and only the first node
                                        // with a matching ID is set.
                                        dataElement.Value = fieldList[2];
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    catch { }
                }
            }
        }

        public bool PutDriveInConfigurationMode()
        {
            try
            {
                IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(appGuid);

                // Query the drive at login
                List<IDataElementNode> dataElementForOperatingState = new List<IDataElementNode>();
                IDataElementNode3 driveOperatingState = ((IInverterDrive4)driveNetwork.SelectedDrive).DriveOperatingState as IDataElementNode3;

                dataElementForOperatingState.Add(driveOperatingState);
                GetValuesInDriveAtLogin(dataElementForOperatingState);
                // Already in configuration mode: nothing to do.
                if (driveOperatingState.ValueInDriveAtLogin.ToString() == driveOperatingState.EnumerationValues[3].ToString())
                {
                    return true;
                }
                if (driveOperatingState.ValueInDriveAtLogin.ToString() == driveOperatingState.EnumerationValues[5].ToString())
                {
                    // From state [5] the application is stopped first, and given 1 s, before
                    // configuration is polled.
                    application.Stop();
                    Thread.Sleep(1000);
                }

               // Try a few times to put in Configuration
                for (int setConfigurationTries = 0; setConfigurationTries < 2; ++setConfigurationTries)
                {
                    // we may be in "Stopping" state
                    if (driveOperatingState.ValueInDriveAtLogin.ToString() == driveOperatingState.EnumerationValues[7].ToString())
                    {
                        application.Stop();
                        Thread.Sleep(1000);
                    }

                    // Now check 5 times with 250 mSec between checks
                    for (int checkNumber = 0; checkNumber < 5; ++checkNumber)
                    {
                        GetValuesInDriveAtLogin(dataElementForOperatingState);
                        if (driveOperatingState.ValueInDriveAtLogin.ToString() == driveOperatingState.EnumerationValues[3].ToString())
                        {
                            return true;
                        }
                        Thread.Sleep(250);
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        #region private helpers
        protected Guid GetApplicationGuidForDevice(Guid deviceGuid)
        {
            IMetaObjectStub parentMoStub = SystemInstances.ObjectMgr.GetMetaObjectStub(SystemInstances.Engine.Projects.PrimaryProject.Handle, deviceGuid);
            return GetApplicationGuid(parentMoStub);
        }
        /// <summary>
        /// Depth-first search that returns the first application object found under parentMo, or
        /// Guid.Empty if there is none.
        /// </summary>
        private Guid GetApplicationGuid(IMetaObjectStub parentMo)
        {
            Guid appGuid = Guid.Empty;
            foreach (Guid childGuid in parentMo.SubObjectGuids)
            {
                IMetaObjectStub childMo = SystemInstances.ObjectMgr.GetMetaObjectStub(SystemInstances.Engine.Projects.PrimaryProject.Handle, childGuid);

                if (typeof(IApplicationObject).IsAssignableFrom(childMo.ObjectType))
                {
                    appGuid = childMo.ObjectGuid;
                }
                else
                {
                    appGuid = GetApplicationGuid(childMo);
                }
                if (appGuid != Guid.Empty)
                {
                    break;
                }
            }
            return appGuid;
        }

        private bool UseCodesysTraceRead(string firmwareVersion)
        {
            bool useCodesysRead = true;
            try
            {
                // Takes the second dot-separated field; for example "2.14.0" gives 14, so HTTP is
                // used. A version without a dot or with a non-numeric field falls back to the
                // device memory read.
                string[] items = firmwareVersion.Split(new char[] { '.' });
                int fwVersion = int.Parse(items[1]);
                if(fwVersion >= 12)
                {
                    useCodesysRead = false;
                }
            }
            catch
            {
            }
            return useCodesysRead;
        }
        #endregion


        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The defaults handler is removed with a new delegate, which still matches by target and
        /// method. The service is cast to IDisposable without a check.
        /// </summary>
        private void Dispose(bool disposing)
        {
            onlineDevice = null;
            parameterChangeManager = null;
            if(parameterDefaultsManager != null)
            {
                parameterDefaultsManager.ChildDefaultValuesChanged -= new EventHandler<ChildDefaultValueChangedEventArgs>(ParameterDefaultsManager_ChildDefaultValuesChanged);
                parameterDefaultsManager = null;
            }
            driveNetwork = null;
            if(driveReadWriteService != null)
            {
                ((IDisposable)driveReadWriteService).Dispose();
                driveReadWriteService = null;
            }
        }

        #endregion
    }
}
