namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    using System;
    using Seldelio.AP.Common;
    using _3S.CoDeSys.Core.Online;

    /// <summary>
    /// Wraps a target ident and keeps its id formatted as two groups of four hex digits.
    /// </summary>
    public class DeviceIdent : IDeviceIdent2 
    {
        #region Fields
        private ITargetIdent targetIdent;
        private string targetId;
        private long version;
        #endregion

        #region Constructors
        public DeviceIdent(ITargetIdent targetIdent)
        {
            this.targetIdent = targetIdent;
            // Padded to at least 8 hex digits; an id such as 0x1A2B3C4D gives "1A2B 3C4D", while a
            // shorter id is zero-filled, e.g. 0x1234 gives "0000 1234".
            targetId = targetIdent.Id.ToString("X8").Substring(0, 4) + " " + targetIdent.Id.ToString("X8").Substring(4, 4);
            version = targetIdent.Version;
        }
        #endregion

        public string TargetId
        {
            get
            {
                return targetId;
            }
        }

        public long Version
        {
            get
            {
                return version;
            }
        }

        public override string ToString()
        {
            // Type, full hex id and version joined with colons, e.g. "4096:1A2B3C4D:3".
            return targetIdent.Type.ToString() + ":" + targetIdent.Id.ToString("X") + ":" + targetIdent.Version.ToString();
        }

    }
}
