using System;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Online;
using Seldelio.AP.Common;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    public partial class UploadDownloadManager
    {
        /// <summary>
        /// Transfers parameters with the drive behind an online device.
        /// </summary>
        public UploadDownloadManager(IOnlineDevice2 onlineDevice, IMessageService messageService, IParameterChangeManager parameterChangeManager, IParameterDefaultsManager parameterDefaultsManager)
        {
            Initialise(onlineDevice, messageService, parameterChangeManager, parameterDefaultsManager);
        }

        /// <summary>
        /// Transfers parameters with the drive selected in a drive network, through the online
        /// device of the network's device.
        /// </summary>
        public UploadDownloadManager(IDriveNetwork4 driveNetwork, IMessageService messageService, IParameterChangeManager parameterChangeManager, IParameterDefaultsManager parameterDefaultsManager)
        {
            this.driveNetwork = driveNetwork;
            Initialise(driveNetwork.OnlineDevice, messageService, parameterChangeManager, parameterDefaultsManager);
        }

        /// <summary>
        /// A null defaults manager is allowed: the power default changes are then not reviewed.
        /// </summary>
        private void Initialise(IOnlineDevice2 onlineDevice, IMessageService messageService, IParameterChangeManager parameterChangeManager, IParameterDefaultsManager parameterDefaultsManager)
        {
            this.onlineDevice = onlineDevice;
            this.driveReadWriteService = new DriveReadWriteService(onlineDevice, messageService);
            this.parameterChangeManager = parameterChangeManager;
            this.parameterDefaultsManager = parameterDefaultsManager as IParameterDefaultsManager4;
            if (this.parameterDefaultsManager != null)
            {
                this.parameterDefaultsManager.ChildDefaultValuesChanged += new EventHandler<ChildDefaultValueChangedEventArgs>(ParameterDefaultsManager_ChildDefaultValuesChanged);
            }
            if (onlineDevice is IOnlineDevice10 onlineDevice10)
            {
                this.appGuid = GetApplicationGuidForDevice(onlineDevice10.DeviceObjectGuid);
            }
        }
    }
}
