/*
 * Declares how plug-ins reach the AC30 common plug-in: the host's ISeldelioSystemInstance returns
 * an IAC30Common, and each numbered interface extends the one before with more services.
 * GetAC30Common returns only the base type, so a member added in a later version needs a reference
 * typed as that version. Most factories take an IParameterSetProvider, which ties the
 * repositories, rule managers and drive networks they create to one parameter set. The last
 * namespace holds the drive customization, the soft parameters an application adds to a drive.
 */
using System;
using System.Collections.Generic;
using Seldelio.AP.Common.SoftParameters;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Online;

namespace Seldelio.AP.Common
{
    /// <summary>
    /// The host's single instance that hands the plug-ins the AC30 common plug-in.
    /// </summary>
    public interface ISeldelioSystemInstance
    {
        IAC30Common GetAC30Common();
    }

    /// <summary>
    /// The services of the AC30 common plug-in. The numbered interfaces are its later versions.
    /// </summary>
    public partial interface IAC30Common
    {
        _3S.CoDeSys.Core.Views.IModelessEditorViewFactory DriveCustomizationEditorFactory { get; }

        /// <summary>
        /// There are two ways to get the same kind of repository: from a parameter set provider, or
        /// straight from a device object.
        /// </summary>
        ISoftParameterRepository GetSoftParameterRepository(IParameterSetProvider parameterSetProvider);

        ISoftParameterRepository GetSoftParameterRepository(_3S.CoDeSys.DeviceObject.IDeviceObject device);

        /// <summary>
        /// Wraps a parameter from the device object model; the resulting node exposes it again
        /// through IDataElementNode.Parameter.
        /// </summary>
        IDataElementNode CreateDataElementNode(_3S.CoDeSys.DeviceObject.IParameter parameter, IDataElementNodeValidatorFactory dataElementNodeValidatorFactory, IParameterSetProvider parameterSetProvider);

        IValidityRuleManager CreateValidityRuleManager(IParameterSetProvider parameterSetProvider);

        /// <summary>
        /// Takes the same arguments as CreateUnCachedDriveNetwork below. The Cached flag on
        /// IInverterDrive and ICoDeSysDeviceScan.GetCachedDrives show that drives can be kept
        /// between scans.
        /// </summary>
        IDriveNetwork CreateDriveNetwork(IOnlineManager onlineManager, IObjectManager objectManager, IMessageService messageService, IEngine engine, IParameterSetProvider parameterSetProvider);

        IDriveNetwork CreateUnCachedDriveNetwork(IOnlineManager onlineManager, IObjectManager objectManager, IMessageService messageService, IEngine engine, IParameterSetProvider parameterSetProvider);

        /// <summary>
        /// This overload is bound to an online device. IAC30Common5 adds one that takes an
        /// IDriveNetwork4 instead, whose OnlineDevice has the same IOnlineDevice2 type.
        /// </summary>
        IUploadDownloadManager CreateUploadDownloadManager(IOnlineDevice2 onlineDevice, IMessageService messageService, IEngine engine, IParameterChangeManager parameterChangeManager, IParameterDefaultsManager parameterDefaultsManager);

        void CreateFieldbusDataFile(IParameterSetProvider parameterSetProvider);

        HelpSystem.IHelpSystemManager GetHelpSystemManager();

        AC30CloneFile.ICloneFileReadWriteFactory GetCloneFileReadWriteFactory();

        ParameterTreeBrowser.IParameterTreeBrowserFactory GetParameterTreeBrowserFactory(IParameterSetProvider parameterSetProvider);

        PouTreeBrowser.IPouTreeBrowserFactory GetPouTreeBrowserFactory();

        /// <summary>
        /// Takes no arguments, so it saves the application that is active at the moment of the
        /// call.
        /// </summary>
        void SaveAllParametersForActiveApplication();

        _3S.CoDeSys.DeviceObject.IDeviceObject GetActiveDevice();

        /// <summary>
        /// Names the project and application explicitly, for callers that must not depend on which
        /// application is active.
        /// </summary>
        _3S.CoDeSys.DeviceObject.IDeviceObject GetActiveDevice(int projectHandle, Guid activeApplicationGuid);
    }

    public partial interface IAC30Common2 : IAC30Common
    {
        /// <summary>
        /// Builds a provider from a device editor frame and its host device; IAC30Common5 adds a
        /// route that needs neither.
        /// </summary>
        IParameterSetProvider CreateParameterSetProvider(_3S.CoDeSys.DeviceEditor.IDeviceEditorFrame deviceEditorFrame, _3S.CoDeSys.DeviceObject.IDeviceObject hostDeviceObject);
    }

    public partial interface IAC30Common3 : IAC30Common2
    {
    }

    public partial interface IAC30Common4 : IAC30Common3
    {
    }

    public partial interface IAC30Common5 : IAC30Common4
    {
        IParameterSetProvider CreateParameterSetProvider(bool forceNew);

        /// <summary>
        /// These overloads add an IFirmwareVersionManager to the base factories. The base forms
        /// stay available to callers that hold only the older interfaces.
        /// </summary>
        IDriveNetwork CreateDriveNetwork(IOnlineManager onlineManager, IObjectManager objectManager, IMessageService messageService, IEngine engine, IParameterSetProvider parameterSetProvider, IFirmwareVersionManager firmwareVersionManager);

        IDriveNetwork CreateUnCachedDriveNetwork(IOnlineManager onlineManager, IObjectManager objectManager, IMessageService messageService, IEngine engine, IParameterSetProvider parameterSetProvider, IFirmwareVersionManager firmwareVersionManager);

        /// <summary>
        /// Returns IDriveNetwork4, the version that carries FirmwareVersionManager, the gateway
        /// members and the GKP flashing member.
        /// </summary>
        IDriveNetwork4 GetDriveNetwork(_3S.CoDeSys.DeviceObject.IDeviceObject deviceObject);

        IFirmwareVersionManager CreateFirmwareVersionManager(System.IO.Stream resourceStream);

        /// <summary>
        /// This overload takes the network rather than a bare online device, so the manager's
        /// OnlineDevice can come from the same network that holds the selected drive.
        /// </summary>
        IUploadDownloadManager CreateUploadDownloadManager(IDriveNetwork4 driveNetwork, IMessageService messageService, IEngine engine, IParameterChangeManager parameterChangeManager, IParameterDefaultsManager parameterDefaultsManager);
    }

    public partial interface IAC30Common6 : IAC30Common5
    {
    }

    public partial interface IAC30Common7 : IAC30Common6
    {
        /// <summary>
        /// Offers the same pair of sources as GetSoftParameterRepository: a parameter set provider
        /// or a device object.
        /// </summary>
        IDriveCustomization GetDriveCustomization(IParameterSetProvider parameterSetProvider);

        IDriveCustomization GetDriveCustomization(_3S.CoDeSys.DeviceObject.IDeviceObject device);
    }

    public partial interface IAC30Common8 : IAC30Common7
    {
    }

    public partial interface IAC30Common9 : IAC30Common8
    {
    }

    public partial interface IAC30Common10 : IAC30Common9
    {
        /// <summary>
        /// Both arguments are plain strings, so the firmware version is passed in the same text
        /// form that IInverterDrive.FirmwareVersion and IFirmwareVersionManager.FwVersions use.
        /// </summary>
        bool FirmwareSupportsFeature(string firmwareVersion, string featureName);
    }

    public partial interface IAC30Common11 : IAC30Common10
    {
    }

    public partial interface IAC30Common12 : IAC30Common11
    {
        /// <summary>
        /// Only a reference of type IAC30Common12 or later can subscribe to this event.
        /// </summary>
        event EventHandler AC30Common_AfterLazyLibraryLoaded;
    }

    public partial interface IAC30Common13 : IAC30Common12
    {
    }

    public partial interface IAC30Common14 : IAC30Common13
    {
    }

    /// <summary>The editor of a device's drive customisation, which holds its soft parameter repository.</summary>
    public interface IDriveCustomizationEditor
    {
    }

    public interface IDriveCustomizationEditor2 : IDriveCustomizationEditor
    {
        /// <summary>
        /// Only this second version of the editor declares a member, so a caller holding
        /// IDriveCustomizationEditor must test for IDriveCustomizationEditor2 before it can
        /// regenerate.
        /// </summary>
        void RegenerateSoftParametersInDevice();
    }

    /// <summary>Marks the maker's plug-in classes, by which the installed plug-ins are listed.</summary>
    public interface IAmSeldelio
    {
    }
}

namespace Seldelio.AP.Common.SoftParameters
{
    /// <summary>The customisation of a drive by its application: its soft parameters.</summary>
    public interface IDriveCustomization
    {
        /// <summary>
        /// Exposed as an IEnumerable, so callers can read the soft parameters but cannot add or
        /// remove any through this interface.
        /// </summary>
        IEnumerable<ISoftParameter> SoftParameters { get; }
    }

    public interface IDriveCustomization1 : IDriveCustomization
    {
    }
}
