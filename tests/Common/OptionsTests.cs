/*
 * Tests the options page that the component manager creates from its GUID, with two check boxes
 * bound to OptionsHelperSeldelio's static settings. The settings are set first so the boxes have a
 * known starting state; the boxes are then flipped, and Save writes them back to the settings.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Options;
using Seldelio.AP.Inverter.AC30Common.plugin;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.StorageOptions;
using Xunit;

namespace Seldelio.Tests.Common
{
    public class OptionsTests
    {
        [Fact]
        public void OptionsPageShowsAndWritesTheOptions()
        {
            // The assembly is registered first, so CreateInstance can find the editor by its GUID.
            ComponentManager.Singleton.RegisterAssembly(typeof(SeldelioAC30OptionEditor).Assembly);
            var editor = (IOptionEditor)ComponentManager.Singleton.CreateInstance(new Guid("{D4E407B8-6F22-42E2-8C86-9ED8ADD3A2D3}"));
            OptionsHelperSeldelio.CompactParameterSet = true;
            OptionsHelperSeldelio.ManagePlaceholderVersions = false;

            using (Control control = editor.CreateControl())
            {
                var boxes = control.Controls.OfType<CheckBox>().ToList();
                Assert.Equal(new[] { true, false }, boxes.Select(b => b.Checked));
                boxes[0].Checked = false;
                boxes[1].Checked = true;
                string message = null;
                Control failedControl = null;
                // Save reports failure through its return value and the ref message and control;
                // here it must succeed.
                Assert.True(editor.Save(control, ref message, ref failedControl));
            }

            Assert.False(OptionsHelperSeldelio.CompactParameterSet);
            Assert.True(OptionsHelperSeldelio.ManagePlaceholderVersions);
        }
    }
}
