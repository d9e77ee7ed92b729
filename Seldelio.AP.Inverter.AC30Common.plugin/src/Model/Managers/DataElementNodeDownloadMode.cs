/*
 * Five download modes: four combine read or no read with write or no write, and the fifth marks a
 * signature mismatch.
 */
namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.Managers
{
    public enum DataElementNodeDownloadMode
    {
        ReadWrite,
        ReadDoNotWrite,
        DoNotReadWrite,
        DoNotReadDoNotWrite,
        SignatureMismatch
    }
}
