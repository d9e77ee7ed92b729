using Seldelio.AP.Common;
using Seldelio.AP.Inverter.AC30Common.plugin.View;
using Seldelio.AP.Inverter.AC30Common.plugin.ViewModel;
using System.Collections.Generic;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.FieldbusFileGenerator
{
    public class FieldbusFileGeneratorManager
    {
        private IParameterSetProvider parameterSetProvider;

        public FieldbusFileGeneratorManager(IParameterSetProvider parameterSetProvider)
        {
            this.parameterSetProvider = parameterSetProvider;
        }

        /// <summary>
        /// Opens the modal export window offering the EtherCAT generator first and then the CANopen
        /// one, both sharing the same parameter set, and writes the chosen file when confirmed.
        /// </summary>
        internal void Show()
        {
            FieldBusFileExportCW fieldBusFileExportCW = new FieldBusFileExportCW();
            List<IFieldbusFileGenerator> availableGenerators = new List<IFieldbusFileGenerator>();
            availableGenerators.Add(new EtherCatEsiFileGenerator(parameterSetProvider));
            availableGenerators.Add(new CanOpenEdsFileGenerator(parameterSetProvider));
            FieldbusFileExportVM viewModel = new FieldbusFileExportVM(availableGenerators);
            fieldBusFileExportCW.DataContext = viewModel;
            if (fieldBusFileExportCW.ShowDialog() == true)
            {
                viewModel.Generate();
            }
        }
    }
}
