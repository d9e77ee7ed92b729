using System.Collections.Generic;
using System.Linq;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.FieldbusFileGenerator;

namespace Seldelio.AP.Inverter.AC30Common.plugin.ViewModel
{
    /// <summary>
    /// The fieldbus file export dialog: the generator to use, and its version and options.
    /// </summary>
    public class FieldbusFileExportVM : ViewModelBase
    {
        private IFieldbusFileGenerator selectedGenerator;

        public FieldbusFileExportVM(List<IFieldbusFileGenerator> generators)
        {
            Generators = generators;
            SelectedGenerator = generators.FirstOrDefault();
        }

        public List<IFieldbusFileGenerator> Generators { get; }

        public IFieldbusFileGenerator SelectedGenerator
        {
            get
            {
                return selectedGenerator;
            }
            set
            {
                selectedGenerator = value;
                OnPropertyChanged("SelectedGenerator");
            }
        }

        /// <summary>Writes the file of the selected generator.</summary>
        public void Generate()
        {
            SelectedGenerator?.Generate();
        }
    }
}
