namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.FieldbusFileGenerator
{
    /// <summary>
    /// One user-settable flag for a generator. The generators read options by position, so the
    /// order of the list matters.
    /// </summary>
    internal class FieldbusOption : IFieldbusOption
    {
        public string OptionName { get; set; }
        public string OptionToolTip { get; set; }
        public bool OptionValue { get; set; }

        public FieldbusOption(string optionName, string optionToolTip, bool defaultValue = false)
        {
            OptionName = optionName;
            OptionToolTip = optionToolTip;
            OptionValue = defaultValue;
        }
    }
}
