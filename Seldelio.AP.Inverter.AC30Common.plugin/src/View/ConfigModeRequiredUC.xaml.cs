using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Seldelio.AP.Common;
using static _3S.CoDeSys.Core.SystemInstances;
using _3S.CoDeSys.Core.Online;

namespace Seldelio.AP.Inverter.AC30Common.plugin.View
{
    /// <summary>
    /// Interaction logic for ConfigModeRequiredUC.xaml
    /// </summary>
    public partial class ConfigModeRequiredUC : Window
    {
        #region Member Vars

        /// <summary>
        /// Taken from DataContext on Loaded, so the caller must set DataContext before the dialog
        /// is shown.
        /// </summary>
        private IUploadDownloadManager2 uploadDownManager = null;
        private IDataElementNode3 actualState;
        Guid appGuid = Guid.Empty;
        IOnlineApplication application = null;

        #endregion


        public ConfigModeRequiredUC(IDataElementNode actualState, Guid appGuid)
        {
            InitializeComponent();

            this.actualState = actualState as IDataElementNode3;
            this.Loaded += new RoutedEventHandler(this.ConfigModeRequiredUC_Loaded);
            this.Closing += ConfigModeRequiredUC_Closing;

            this.appGuid = appGuid;
            // Login state is read only here. The OK button, which can stop the application, is
            // shown only if logged in at construction.
            application = OnlineMgr.GetApplication(appGuid);

            if (application.IsLoggedIn)
            {
                this.stack1.Visibility = Visibility.Visible;
                this.stack2.Visibility = Visibility.Collapsed;
            }
        }

        private void ConfigModeRequiredUC_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.uploadDownManager == null)
            {
                // Assigned only while still null, so a later DataContext change is not picked up.
                this.uploadDownManager = this.DataContext as IUploadDownloadManager2;
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.PutDriveInConfigurationMode())
            {
                // On success the dialog waits 5 s before closing. On failure it stays open for
                // another try or Cancel.
                System.Threading.Thread.Sleep(5000);
                this.DialogResult = true;
                this.Close();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void ConfigModeRequiredUC_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // References are dropped on close, so PutDriveInConfigurationMode must not run after
            // this.
            this.uploadDownManager = null;
            this.actualState = null;
        }

        //Make sure the drive is in parameter setting mode required to allow writing/reading of parameters.
        //If the drive is not in parameter setting mode, then bring them into it with conditions.
        public bool PutDriveInConfigurationMode()
        {
            bool blnRetValue = false;

            try
            {
                // The manager refreshes ValueInDriveAtLogin of the nodes in this list, so each
                // call updates actualState in place.
                List<IDataElementNode> listActDiagPars = new List<IDataElementNode>();
                listActDiagPars.Add(this.actualState);


                //only disable outputs will put the drive into config mode
                //ignore any other command, show error

                //get current device state
                this.uploadDownManager.GetValuesInDriveAtLogin(listActDiagPars);

                //Determine the state of the drive, Config-Mode
                if (this.actualState.ValueInDriveAtLogin.ToString() == this.actualState.EnumerationValues[3].ToString())
                {
                    // States are compared by their ToString text, and index 3 is the one treated
                    // as success. All checks need at least 8 enumeration entries. An index out of
                    // range ends in the catch and returns false.
                    return true;
                }
                else if (this.actualState.ValueInDriveAtLogin.ToString() == this.actualState.EnumerationValues[5].ToString())
                {
                    //drive in disable output run mode, stop application to get into config mode.
                    //----------stopping the application
                    this.application.Stop();
                    System.Threading.Thread.Sleep(1000);
                }

                //to increase chances of putting device into Config mode we'll try twice
                //sometimes it takes a little while for the drive to transition after a stop application
                for (int iCount = 0; iCount < 2; iCount++)
                {
                    // Uses the value from the latest poll, so on the second pass this is the last
                    // of the five reads.
                    if (this.actualState.ValueInDriveAtLogin.ToString() == this.actualState.EnumerationValues[7].ToString())
                    {
                        //drive not yet initialized, stop the application and wait for initalization.
                        this.application.Stop();
                        System.Threading.Thread.Sleep(1000);
                    }

                    //give device time to get change to config mode 5 * 250 = 1.25 seconds per loop
                    for (int iCount2 = 0; iCount2 < 5; iCount2++)
                    {
                        //., wait 5 cycles or until 
                        this.uploadDownManager.GetValuesInDriveAtLogin(listActDiagPars);

                        //If we are now in config mode, drop out
                        if (this.actualState.ValueInDriveAtLogin.ToString() == this.actualState.EnumerationValues[3].ToString())
                        {
                            return true;
                        }

                        //.. then wait an additional 1/4 seconds
                        System.Threading.Thread.Sleep(250);
                    }
                }
            }
            catch
            {
            }

            // False whenever index 3 is never reached. Worst case is 1 s after the first stop, 1 s
            // per pass for index 7, and 2 × 5 × 250 ms = 2.5 s of polling. That is about 5.5 s
            // before OK adds its own 5 s.
            return blnRetValue;
        }
    }
}
