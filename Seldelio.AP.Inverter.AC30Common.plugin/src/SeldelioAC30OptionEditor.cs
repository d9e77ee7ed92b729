using System;
using _3S.CoDeSys.Core.Options;
using System.Windows.Forms;
using _3S.CoDeSys.Core.Components;
using System.Drawing;
using Seldelio.AP.Inverter.AC30Common.plugin.View.AC30OptionEditor;

namespace Seldelio.AP.Inverter.AC30Common.plugin
{
    [TypeGuid("{D4E407B8-6F22-42E2-8C86-9ED8ADD3A2D3}")]
    public class SeldelioAC30OptionEditor : IOptionEditor
    {
        #region IOptionEditor

        /// <summary>
        /// String identifier of the option editor
        /// </summary>
        public string Name
        {
            get { return "Seldelio AC30"; }
        }

        /// <summary>
        /// Description of the option editor
        /// </summary>
        public string Description
        {
            get { return "Options Editor for the Seldelio AC30 PDD/PDQ Tools"; }
        }

        /// <summary>
        /// Small icon of the option page
        /// </summary>
        public System.Drawing.Icon SmallIcon
        {
            get
            {
                return Seldelio.Common.Properties.Resources.PC_Black16;
            }
        }

        /// <summary>
        /// Large icon of the option page
        /// </summary>
        public System.Drawing.Icon LargeIcon
        {
            get
            {
                // The small icon also serves as the large one.
                return this.SmallIcon;
            }
        }

        /// <summary>
        /// Root of the option tree where this option editor should be placed. 
        /// Existing options under this path are used to create an option editor page to configure them.
        /// You can define the roots options via the attribute Option.
        /// </summary>
        public OptionRoot OptionRoot
        {
            // This is the zero value of OptionRoot, cast from an integer literal. A different
            // value places the page under another root.
            get { return 0; }
        }

        /// <summary>
        /// Returns a new control on each call, and the editor keeps no reference to it.
        /// </summary>
        public Control CreateControl()
        {
            // Create the user control that implements the option editor page
            return new SeldelioAC30OptionEditorControl();
        }

        /// <summary>
        /// Always returns true, so no setting is checked here and stMessage and failedControl stay
        /// as passed in.
        /// </summary>
        public bool Save(Control control, ref string stMessage, ref Control failedControl)
        {

            // This function will be called if a user hits Apply or Ok and
            // returns false in failin case there was a invalied option setting
            return true;
        }

        #endregion
    }
}
