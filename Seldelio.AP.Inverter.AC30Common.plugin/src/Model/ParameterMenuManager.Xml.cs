/*
 * Loads parameter menu items by fetching the device's "parametermenuitems" fragments and passing
 * each one to AddParameterMenuItems.
 */
namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    public partial class ParameterMenuManager
    {
        /// <summary>
        /// Reads the ParameterMenuItems fragment of the device.
        /// </summary>
        private void GetParameterMenuItemsFromXml()
        {
            foreach (var fragment in CustomItemFragments.Get(this.parameterSetProvider.GetDevice(false), "parametermenuitems"))
            {
                // Fragments are added in the order they are returned; when there are none, nothing
                // is added.
                this.AddParameterMenuItems(fragment);
            }
        }
    }
}
