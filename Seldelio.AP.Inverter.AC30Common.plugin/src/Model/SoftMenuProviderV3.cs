namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    /// <summary>
    /// First link of the soft menu chain. No repository version beyond the one
    /// <see cref="SoftMenuProviderV2"/> reads exists, so it hands the request on.
    /// </summary>
    class SoftMenuProviderV3 : SoftMenuProviderHandler
    {
        public SoftMenuProviderV3(ParameterMenuManager menuManager)
        {
        }

        public override bool GetSoftMenus()
        {
            return this.successor != null && this.successor.GetSoftMenus();
        }
    }
}
