/*
 * Exercises the managers built around a device parameter set provider. Parent parameters push
 * defaults to their children. View levels and validity rules decide visibility. The tests also
 * cover menus, soft menus taken from a customisation repository, wizard pages and groups. Each
 * test opens a fresh project with a device through Host and reads results back through the
 * provider's data elements. Managers are created before any value is written, so their handlers
 * are already in place when the write happens. The soft menu test first registers this assembly
 * and adds a repository object to the device, and only then builds the menu manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Views;
using Seldelio.AP.Common;
using Seldelio.AP.Common.SoftParameters;
using Seldelio.AP.Inverter.AC30Common.plugin.Model;
using Xunit;

namespace Seldelio.Tests.Common
{
    public class ParameterManagerTests
    {
        /// <summary>
        /// Setting the motor type to PMAC rewrites both the value and the default of children 1 and
        /// 2, and raises a single event that lists those children in order.
        /// </summary>
        [Fact]
        public void ParentParameterSetsTheDefaultsOfItsChildren()
        {
            var provider = Host.Provider(Host.OpenProjectWithDevice());
            var defaults = new ParameterDefaultsManager(provider);
            var changes = new List<ChildDefaultValueChangedEventArgs>();
            defaults.ChildDefaultValuesChanged += (sender, e) => changes.Add(e);

            provider.GetDataElement(976).Value = "PMAC";

            Assert.Equal((short)20, provider.GetDataElement(1).Value);
            Assert.Equal("2.50", provider.GetDataElement(2).Value);
            // The default is kept as text while the value is typed, hence "20" beside (short)20.
            Assert.Equal("20", provider.GetDataElement(1).DataElement.DefaultValue);
            var change = Assert.Single(changes);
            Assert.False(change.NonDefaultValueSetByUser);
            Assert.Equal(976, change.ParentParameter.ParameterId);
            Assert.Equal(new long[] { 1, 2 }, change.ChildDefaultChangeList.Select(c => c.ParameterId));
        }

        [Fact]
        public void AChildTheUserChangedKeepsItsValue()
        {
            var provider = Host.Provider(Host.OpenProjectWithDevice());
            var defaults = new ParameterDefaultsManager(provider);
            ChildDefaultValueChangedEventArgs change = null;
            defaults.ChildDefaultValuesChanged += (sender, e) => change = e;
            // The user's value is written before the parent changes. Child 1 therefore keeps 30
            // and the event's flag is true, while child 2 still follows the parent.
            provider.GetDataElement(1).Value = "30";

            provider.GetDataElement(976).Value = "PMAC";

            Assert.Equal((short)30, provider.GetDataElement(1).Value);
            Assert.Equal("2.50", provider.GetDataElement(2).Value);
            Assert.True(change.NonDefaultValueSetByUser);
        }

        [Fact]
        public void LowerViewLevelHidesAdvancedParameters()
        {
            var provider = Host.Provider(Host.OpenProjectWithDevice());

            // Parameters 976 and 1 stay visible at BASIC; only parameter 2 needs ADVANCED.
            provider.ViewLevelManager.SelectedOperatorLevel = ViewLevel.BASIC;

            Assert.False(provider.GetDataElement(2).IsVisible);
            Assert.True(provider.GetDataElement(976).IsVisible);
            Assert.True(provider.GetDataElement(1).IsVisible);
            provider.ViewLevelManager.SelectedOperatorLevel = ViewLevel.ADVANCED;
            Assert.True(provider.GetDataElement(2).IsVisible);
        }

        [Fact]
        public void ValidityRuleFollowsTheParameterItNames()
        {
            var provider = Host.Provider(Host.OpenProjectWithDevice());
            var enable = provider.GetDataElement(3);
            Assert.False(enable.IsVisible);

            // Parameter 3 is shown only while 1090 is 1, and writing 2 hides it again, so the rule
            // is evaluated again on each write of 1090.
            provider.GetDataElement(1090).Value = "1";
            Assert.True(enable.IsVisible);

            provider.GetDataElement(1090).Value = "2";
            Assert.False(enable.IsVisible);
        }

        [Fact]
        public void MenuFolderWithOnlyHiddenParametersIsHidden()
        {
            // The provider's constructor, which makes its menu manager, cannot load (see Host.Provider).
            var provider = Host.Managed(Host.OpenProjectWithDevice());
            var menus = new ParameterMenuManager(provider);
            var setup = Assert.Single(menus.TopLevelMenuItems);
            // The Ramps folder's visibility depends only on its parameters: once BASIC hides them
            // the folder hides too, while the single top-level folder stays visible.
            var ramps = menus.ParameterMenuItems.Single(m => m.Name == "Ramps");
            Assert.True(ramps.IsVisible);

            provider.ViewLevelManager.SelectedOperatorLevel = ViewLevel.BASIC;

            Assert.False(ramps.IsVisible);
            Assert.True(setup.IsVisible);
        }

        /// <summary>A soft menu, or a parameter in one, shown under the option menus' entry point.</summary>
        private class SoftMenu : ISoftMenu, ISoftMenuValidity
        {
            /// <summary>
            /// Menu folders pass no tag and keep the default 0; parameter entries pass their tag
            /// and no children.
            /// </summary>
            public SoftMenu(string name, long parameterTag = 0, params ISoftMenu[] parameters)
            {
                Name = name;
                ParameterTag = parameterTag;
                ParameterChildren = parameters.ToList();
            }

            public string Name { get; }
            public long ParameterTag { get; }
            /// <summary>
            /// The object is its own validity, so the mask dictionary below is what the menu
            /// manager reads.
            /// </summary>
            public ISoftMenuValidity SoftMenuValidity => this;
            /// <summary>
            /// The key is the option root's name as text, matching the softMenuEntryPoint attribute
            /// the test gives the Options menu item.
            /// </summary>
            public Dictionary<string, int> ValidityMaskDictionary { get; } = new Dictionary<string, int> { { SoftMenuType.SOFT_MENU_ROOT_APOption600000.ToString(), 6 } };
            public List<ISoftMenu> MenuChildren { get; } = new List<ISoftMenu>();
            public List<ISoftMenu> ParameterChildren { get; }
        }

        private class SoftParameterRepository : HostObject, ISoftParameterRepository2
        {
            public IEnumerable<ISoftParameter> SoftParameters => Enumerable.Empty<ISoftParameter>();
            /// <summary>
            /// Every read builds new objects: one Gains folder holding two parameter entries,
            /// tagged 1801 and 1802.
            /// </summary>
            public IEnumerable<ISoftMenu> SoftMenus => new[] { new SoftMenu("Gains", 0, new SoftMenu("P1801", 1801), new SoftMenu("P1802", 1802)) };
        }

        /// <summary>The drive customisation editor, by which AC30Common reads a device's soft parameter repository.</summary>
        [TypeGuid("{3BCFAB05-BD82-4C8C-982D-6E1ABEBAA901}")]
        private class CustomisationEditorFactory : IModelessEditorViewFactory
        {
            public IEditorView Create() => new CustomisationEditor();
        }

        private class CustomisationEditor : EditorView, IDriveCustomizationEditor
        {
            public CustomisationEditor() : base(Guid.Empty)
            {
            }
        }

        [Fact]
        public void SoftMenuStandsOnceUnderItsEntryPoint()
        {
            // Registering this assembly lets the component manager find the editor factory by its
            // TypeGuid.
            ComponentManager.Singleton.RegisterAssembly(typeof(CustomisationEditorFactory).Assembly);
            // Adds an Options item under menu 9001 whose entry point names the option root, so
            // soft menus mapped to that root hang beneath it.
            var device = Host.OpenProjectWithDevice(edit: d => d.Descendants("ParameterMenuItems").Single().Add(
                new XElement("MenuItem", new XAttribute("id", 9005), new XAttribute("index", 3), new XAttribute("parentId", 9001), new XAttribute("name", "Options"), new XAttribute("softMenuEntryPoint", "APOption600000"))));
            var provider = Host.Managed(device);
            ((ObjectManager)SystemInstances.ObjectMgr).AddObject(device.MetaObject.ProjectHandle, device.MetaObject.ObjectGuid, Guid.NewGuid(), new SoftParameterRepository(), "Drive Customization");

            var options = new ParameterMenuManager(provider).ParameterMenuItems.Single(m => m.Name == "Options");

            // Options holds exactly one child, so Gains is not added twice.
            var gains = Assert.Single(options.Children);
            Assert.Equal("Gains", gains.Name);
            Assert.Equal(new long[] { 1801, 1802 }, gains.Children.Select(c => (long)c.ParameterTag));
        }

        [Fact]
        public void WizardPagesAndGroupsHoldTheirParameters()
        {
            var provider = Host.Provider(Host.OpenProjectWithDevice());

            var page = Assert.Single(new WizardPageManager(provider).WizardPages);
            Assert.Equal("Motor", page.Name);
            // The page keeps its own order, 1 before 976, rather than the device order.
            Assert.Equal(new long[] { 1, 976 }, page.Parameters.Select(p => p.ParameterId));

            var groups = provider.ParameterGroupManager.ParameterGroups;
            Assert.Equal(new[] { "Application", "Motor Data" }, groups.Select(g => g.Name));
            ((IDownloadToDrive)groups[1]).DownloadToDrive = false;
            // Switching off download for the Motor Data group reaches 976, 1 and 2; parameter 3
            // has no setting and reads null.
            Assert.Equal(new bool?[] { false, false, false, null }, new long[] { 976, 1, 2, 3 }.Select(id => ((IDownloadToDrive)provider.GetDataElement(id)).DownloadToDrive));
        }
    }
}
