namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    public partial class WizardPageManager
    {
        /// <summary>
        /// Reads the WizardItems fragment of the device.
        /// </summary>
        private void GetWizardItemsFromXml()
        {
            foreach (var fragment in CustomItemFragments.Get(this.parameterSetProvider.GetDevice(false), "wizarditems"))
            {
                this.AddWizardPages(fragment);
            }
        }
    }
}
