/*
 * Names three memory kinds: internal flash, external serial flash and RAM, numbered 0 to 2 in
 * order.
 */
namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.DctEthernetComms
{
    public enum SectorType
    {
        InternalFlash,
        ExternalSerialFlash,
        RAM
    }
}
