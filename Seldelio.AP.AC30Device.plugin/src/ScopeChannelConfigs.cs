using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;

namespace Seldelio.AP.AC30Device.plugin
{
    /// <summary>
    /// The property kept with an AC30 device object for the drive scope's channel set-ups. The
    /// device editor adds it, empty, the first time it opens the device.
    /// </summary>
    [TypeGuid("{089592AD-8A18-4720-B44D-D8D2243F781D}")]
    public class ScopeChannelConfigs : IObjectProperty
    {
    }
}
