using Seldelio.AP.Inverter.AC30Common.plugin.View;
using Seldelio.AP.Inverter.AC30Common.plugin.ViewModel;
using Seldelio.AP.Common;
using Seldelio.Common.Localisation;
using System;
using System.Linq;
using Seldelio.AP.Common.ParameterTreeBrowser;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.ParameterTreeBrowser
{
    public class ParameterTreeBrowser : IParameterTreeBrowser
    {
        IParameterSetProvider parameterSetProvider;
        public ParameterTreeBrowser(IParameterSetProvider parameterSetProvider)
        {
            this.parameterSetProvider = parameterSetProvider;
        }

        /// <summary>
        /// A node without children is taken as a child index; its base parameter is found by
        /// stepping back ChildIndex plus one from its own id, e.g. id 105 with child index 4 gives
        /// 100.
        /// </summary>
        public IParameterTreeNode BrowseForParameterMapping(IDataElementNode6 prefParameter, long preselectedMappedTag = -1)
        {
            // Get base parameter
            long paramId;
            if (prefParameter.HasChildren)
                paramId = prefParameter.ParameterId; // element has child indexes
            else
                paramId = prefParameter.ParameterId - prefParameter.ChildIndex - 1; // element is child index

            bool hideReadOnlyParameters = false;
            bool isModbusMapping = false;
            // These base parameters and their meanings are listed in the comment below this
            // method.
            if (paramId == 55 || paramId == 3000)
                hideReadOnlyParameters = true;
            if (paramId == 1567 || paramId == 1352 || paramId == 1188 || paramId == 1311 || paramId == 1270)
                isModbusMapping = true;

            // Mapping browsing never shows all parameters, unlike the title-only overload.
            return BrowseForParameter(Strings.AddParameterMapping, false, hideReadOnlyParameters, isModbusMapping, preselectedMappedTag);
        }

        // Prefdata mapped from Logic
        //    Hide parameters: [55] = License, [3000] = Version Information
        // Mastercontrolword 1567
        // Mastercontrolword 15party 1352
        // Mastercontrolwordfast 1188
        // Masterstatusword 1311
        // Masterstatuswordfast 1270

        public IParameterTreeNode BrowseForParameter(string browserTitle, long preselectedTag = -1)
        {
            return BrowseForParameter(browserTitle, true, false, false, preselectedTag);
        }

        /// <summary>
        /// Returns null when the dialog is cancelled or nothing is selected.
        /// </summary>
        public IParameterTreeNode BrowseForParameter(string browserTitle, bool showAllParameters, bool hideReadOnlyParameters, bool isModbusMapping, long preselectedTag = -1)
        {
            IParameterTreeNode ret = null;
            Popup popup = new Popup(browserTitle, false);
            ParameterTreeBrowserVM vm = new ParameterTreeBrowserVM(parameterSetProvider, showAllParameters, hideReadOnlyParameters, isModbusMapping, preselectedTag);
            popup.DataContext = vm;
            // ShowDialog returns a nullable bool; .Value assumes the dialog always reports a
            // result.
            if (popup.ShowDialog().Value)
            {
                ret = vm.SelectedItem as IParameterTreeNode;
            }
            return ret;
        }

        // This is called when multiple nodes are being added at once
        public void BrowseForParameter(string browserTitle, EventHandler eventHandler, long preselectedTag = -1)
        {
            // The handler is attached only while the dialog is open and detached afterwards, so
            // the view model holds no reference to the caller once it closes.
            Popup popup = new Popup(browserTitle, true);
            ParameterTreeBrowserVM vm = new ParameterTreeBrowserVM(parameterSetProvider, preselectedTag);
            vm.AddTreeNodeEvent += eventHandler;
            popup.DataContext = vm;
            popup.ShowDialog();
            vm.AddTreeNodeEvent -= eventHandler;
        }
    }
}
