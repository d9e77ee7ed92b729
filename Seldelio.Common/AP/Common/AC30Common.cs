using System;
using System.Collections.Generic;
using Seldelio.AP.Common.SoftParameters;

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
    public interface IAC30Common
    {
        ISoftParameterRepository GetSoftParameterRepository(IParameterSetProvider parameterSetProvider);
    }

    public interface IAC30Common2 : IAC30Common
    {
    }

    public interface IAC30Common3 : IAC30Common2
    {
    }

    public interface IAC30Common4 : IAC30Common3
    {
    }

    public partial interface IAC30Common5 : IAC30Common4
    {
        IParameterSetProvider CreateParameterSetProvider(bool compact);

        IParameterSetProvider CreateParameterSetProvider(_3S.CoDeSys.DeviceEditor.IDeviceEditorFrame deviceEditorFrame, _3S.CoDeSys.DeviceObject.IDeviceObject hostDeviceObject);
    }

    public interface IAC30Common6 : IAC30Common5
    {
    }

    public interface IAC30Common7 : IAC30Common6
    {
        IDriveCustomization GetDriveCustomization(IParameterSetProvider parameterSetProvider);
    }

    public interface IAC30Common8 : IAC30Common7
    {
    }

    public partial interface IAC30Common9 : IAC30Common8
    {
    }

    public partial interface IAC30Common10 : IAC30Common9
    {
    }

    public interface IAC30Common11 : IAC30Common10
    {
    }

    public interface IAC30Common12 : IAC30Common11
    {
        event EventHandler AC30Common_AfterLazyLibraryLoaded;
    }

    public interface IAC30Common13 : IAC30Common12
    {
    }

    public interface IAC30Common14 : IAC30Common13
    {
    }

    /// <summary>The customisation of a drive by its application: its soft parameters.</summary>
    public interface IDriveCustomization
    {
        IEnumerable<ISoftParameter> SoftParameters { get; }
    }

    public interface IDriveCustomization1 : IDriveCustomization
    {
    }
}
