namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    public partial class DseToolBoxItemManager
    {
        /// <summary>
        /// Reads the DseToolBoxItems fragment of the device.
        /// </summary>
        private void GetDseToolBoxItemsFromXml()
        {
            foreach (var fragment in CustomItemFragments.Get(this.parameterSetProvider.GetDevice(false), "dsetoolboxitems"))
            {
                this.AddDseToolBoxItems(fragment);
            }
        }
    }
}
