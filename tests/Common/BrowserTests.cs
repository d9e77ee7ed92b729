/*
 * Tests the parameter tree browser and the global-variable editor against a project opened with a
 * device description. The tree test checks, in order, the section layout and initial selection,
 * then free-text search, then the application filter, then two constructor flag sets that drop
 * nodes. The flags and filters change which nodes are built or shown, so each assertion reads the
 * tree after the change before it. The variable test adds a global variable through its view
 * model, reads the declaration text back from the object manager, checks name validation against
 * the new variable, and then deletes the variable and its list.
 */
using System;
using System.Linq;
using _3S.CoDeSys.ApplicationObject;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.GVLObject;
using _3S.CoDeSys.VarDeclObject;
using Seldelio.AP.Common.ParameterTreeBrowser;
using Seldelio.AP.Common.Plugin.DriveCustomization.ViewModels;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.CodeSys;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.PouTreeBrowser;
using Seldelio.AP.Inverter.AC30Common.plugin.ViewModel;
using Xunit;

namespace Seldelio.Tests.Common
{
    public class BrowserTests
    {
        /// <summary>
        /// Finds a direct child by exact, case-sensitive name; Single throws when no child or more
        /// than one has that name, so a duplicated or missing node fails the test here.
        /// </summary>
        private static ITreeNode Node(ITreeNode parent, string name) => parent.Children.Single(n => n.Name == name);

        [Fact]
        public void ParameterTreeShowsSectionsAndFilters()
        {
            var provider = Host.Provider(Host.OpenProjectWithDevice("Browser.devdesc.xml"));

            var tree = new ParameterTreeBrowserVM(provider, 2);

            Assert.Equal(new[] { "Setup", "Communications", "Application" }, tree.Children.Select(n => n.Name));
            var setup = Node(tree, "Setup");
            Assert.Equal(new[] { "Motor", "Drive Name", "Operating State" }, setup.Children.Select(n => n.Name));
            var motor = Node(setup, "Motor");
            // Children are identified by parameter number, so this pins both the members of Motor
            // and their order.
            Assert.Equal(new[] { 1, 2, 976 }, motor.Children.Select(n => n.Id));
            var trim = (IParameterTreeNode)Node(motor, "Trim");
            // Default, type and units come back as strings, so they are compared as a single
            // tuple.
            Assert.Equal(("5", "INT", "%"), (trim.ParameterDefault, trim.ParameterType, trim.ParameterUnits));
            Assert.Equal("ENUM", ((IParameterTreeNode)Node(motor, "Motor Type")).ParameterType);
            Assert.Equal(2, tree.SelectedItem.Id);
            Assert.True(motor.IsExpanded && setup.IsExpanded);

            // Search hides non-matching nodes through ShowTreeItem rather than removing them, so
            // the filtered views are read with Where on the same child lists.
            tree.SearchText = "ramp";
            Assert.Equal(new[] { 2 }, motor.Children.Where(n => n.ShowTreeItem).Select(n => n.Id));
            Assert.False(Node(tree, "Communications").ShowTreeItem);
            tree.SearchText = "12";
            Assert.Equal(new[] { "Drive Name", "Operating State" }, setup.Children.Where(n => n.ShowTreeItem).Select(n => n.Name));

            // The application filter is applied while the "12" search is still set, and App Value
            // stays visible under it.
            tree.ApplicationParameterFilter = true;
            Assert.Equal(new[] { "Application" }, tree.Children.Where(n => n.ShowTreeItem).Select(n => n.Name));
            Assert.True(Node(Node(tree, "Application"), "App Value").ShowTreeItem);

            // Separate instances built from the same provider, so these flag sets do not affect
            // the tree built above.
            var readOnlyHidden = new ParameterTreeBrowserVM(provider, false, true, false);
            Assert.Equal(new[] { "Motor" }, Node(readOnlyHidden, "Setup").Children.Select(n => n.Name));
            Assert.Equal(new[] { 55, 697 }, Node(readOnlyHidden, "Communications").Children.Select(n => n.Id));
            var modbus = new ParameterTreeBrowserVM(provider, false, false, true);
            Assert.Equal(new[] { "Motor", "Drive Name", "Operating State" }, Node(modbus, "Setup").Children.Select(n => n.Name));
            Assert.Equal(new[] { 697 }, Node(modbus, "Communications").Children.Select(n => n.Id));
        }

        [Fact]
        public void GlobalVariablesAreAddedCheckedAndDeleted()
        {
            var device = Host.OpenProjectWithDevice();
            int project = device.MetaObject.ProjectHandle;
            Guid app = Host.Application(device);
            // The POU tree browser reads the application object, so the GVL created next has to be
            // in the same application that the view model edits.
            var browser = Host.Common().GetPouTreeBrowserFactory().CreatePouTreeBrowser((IApplicationObject)SystemInstances.ObjectMgr.GetObjectToRead(project, app).Object);
            Guid gvl = CodesysObjectHelper.CreateGVL("Speeds", app, project);
            var speeds = (GVLWrapper)CodesysObjectHelper.GetGlobalVarSignatures(app).Single();

            var limit = new GlobalVariableVM(speeds, browser, "Limit") { InitialValue = "12", Comment = "upper limit" };
            Assert.True(limit.AddVariable());

            string text = ((ITextVarDeclObject)((IGVLObject)SystemInstances.ObjectMgr.GetObjectToRead(project, gvl).Object).Interface).TextDocument.Text;
            Assert.Contains("Limit : INT := 12;", text);
            Assert.Contains("upper limit", text);
            speeds = (GVLWrapper)CodesysObjectHelper.GetGlobalVarSignatures(app).Single();
            Assert.Equal("Limit", speeds.Items.Single().InstanceName);
            Assert.False(new GlobalVariableVM(speeds, browser, "").IsValid);
            Assert.False(new GlobalVariableVM(speeds, browser, "1st").IsValid);
            // A name differing only in case from the existing Limit is rejected, so the duplicate
            // check ignores case.
            Assert.False(new GlobalVariableVM(speeds, browser, "LIMIT").IsValid);
            Assert.True(new GlobalVariableVM(speeds, browser, "Other").IsValid);

            CodesysObjectHelper.DeleteVariable("Limit", gvl);
            Assert.Empty(CodesysObjectHelper.GetGlobalVarSignatures(app).Single().Items);
            CodesysObjectHelper.DeleteGVL("Speeds", app, project);
            Assert.Empty(CodesysObjectHelper.GetGlobalVarSignatures(app));
        }
    }
}
