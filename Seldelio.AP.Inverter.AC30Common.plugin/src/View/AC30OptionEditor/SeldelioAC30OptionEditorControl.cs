/*
 * Shows two AC30 option check boxes, each loaded from the shared options helper and written back
 * to it as soon as the user toggles it.
 */
using System;
using System.Windows.Forms;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.StorageOptions;

namespace Seldelio.AP.Inverter.AC30Common.plugin.View.AC30OptionEditor
{
    /// <summary>
    /// The AC30 options page: each check box shows an option and writes it back when it changes.
    /// </summary>
    public class SeldelioAC30OptionEditorControl : UserControl
    {
        private readonly CheckBox compactParameterSet = new CheckBox { Text = "Use the compact parameter set", AutoSize = true, Top = 8, Left = 8 };
        private readonly CheckBox managePlaceholderVersions = new CheckBox { Text = "Manage library placeholder versions", AutoSize = true, Top = 32, Left = 8 };

        public SeldelioAC30OptionEditorControl()
        {
            // The boxes are set before the handlers are attached, because setting Checked raises
            // CheckedChanged and would write the loaded value straight back.
            compactParameterSet.Checked = OptionsHelperSeldelio.CompactParameterSet;
            managePlaceholderVersions.Checked = OptionsHelperSeldelio.ManagePlaceholderVersions;
            compactParameterSet.CheckedChanged += (sender, e) => OptionsHelperSeldelio.CompactParameterSet = compactParameterSet.Checked;
            managePlaceholderVersions.CheckedChanged += (sender, e) => OptionsHelperSeldelio.ManagePlaceholderVersions = managePlaceholderVersions.Checked;
            Controls.Add(compactParameterSet);
            Controls.Add(managePlaceholderVersions);
        }
    }
}
