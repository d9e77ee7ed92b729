/*
 * Declares a callback that takes a help URI string and returns nothing.
 */
namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.Help
{
    public delegate void HelpDelegate(string helpUri);
}
