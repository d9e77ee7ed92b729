namespace Seldelio.AP.Common.HelpSystem
{
    /// <summary>
    /// The help system of the AC30 plug-ins.
    /// </summary>
    public interface IHelpSystemManager
    {
    }
}
