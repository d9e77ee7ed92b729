using Seldelio.AP.Common;
using Seldelio.AP.Common.Firmware;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.DctEthernetComms
{
    /// <summary>
    /// A firmware image in the local firmware library: its file's version, drive type and
    /// factory application flag, and where the file is.
    /// </summary>
    public class Firmware : IFirmware
    {
        public Firmware(IFirmwareFile1 firmwareFile, string path)
        {
            Version = firmwareFile.FwVersion;
            DriveType = firmwareFile.DriveType;
            FactoryApplicationIncluded = firmwareFile.FactoryApplicationIncluded;
            Path = path;
        }

        public string Version { get; private set; }

        public string Path { get; private set; }

        public InverterType DriveType { get; private set; }

        public bool FactoryApplicationIncluded { get; private set; }
    }
}
