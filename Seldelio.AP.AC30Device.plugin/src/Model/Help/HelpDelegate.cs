namespace Seldelio.AP.AC30Device.plugin.Model.Help
{
    /// <summary>
    /// Help delegate to invoke help files.
    /// </summary>
    public delegate void HelpDelegate(string helpUri);
}
