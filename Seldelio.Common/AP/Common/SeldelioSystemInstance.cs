using System;
using _3S.CoDeSys.Core.Components;

namespace Seldelio.AP.Common
{
    /// <summary>
    /// Hands out the single AC30 common plug-in, created by its type GUID through the host's
    /// component manager on first use.
    /// </summary>
    public class SeldelioSystemInstance : ISeldelioSystemInstance
    {
        private static readonly Guid AC30CommonTypeGuid = new Guid("{89851887-93C8-4B6E-A3E4-7D0AFCF5F20B}");

        private IAC30Common ac30Common;

        public IAC30Common GetAC30Common()
        {
            return ac30Common ?? (ac30Common = (IAC30Common)ComponentManager.Singleton.CreateInstance(AC30CommonTypeGuid));
        }
    }
}
