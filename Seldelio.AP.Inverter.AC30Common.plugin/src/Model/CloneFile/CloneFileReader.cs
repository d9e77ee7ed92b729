using Seldelio.AP.Common.AC30CloneFile;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.CloneFile
{
    /// <summary>
    /// Without a provider, the parameter info provider passed on is null.
    /// </summary>
    public class CloneFileReader : ICloneFileReader
    {
        IParameterInformationProvider parameterInformationProvider = null;
        public CloneFileReader(IParameterInformationProvider parameterInformationProvider)
        {
            this.parameterInformationProvider = parameterInformationProvider;
        }

        public CloneFileReader()
        {
        }

        public ICloneFile ReadCloneFile(byte[] cloneFileBytes)
        {
            return new CloneFile(cloneFileBytes, parameterInformationProvider);
        }
    }
}
