/*
 * Hands out clone file readers, each built around the caller's parameter information provider.
 * Writers cannot be created, and disposing does nothing.
 */
using Seldelio.AP.Common.AC30CloneFile;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.CloneFile
{
    public class CloneFileReadWriteFactory : ICloneFileReadWriteFactory, System.IDisposable
    {
        public ICloneFileReader CreateCloneFileReader(IParameterInformationProvider parameterInformationProvider)
        {
            // Each call builds a new reader; nothing is cached or shared between calls.
            ICloneFileReader cloneFileReader = new CloneFileReader(parameterInformationProvider);
            return cloneFileReader;
        }

        /// <summary>
        /// Only reading is supported.
        /// </summary>
        public ICloneFileWriter CreateCloneFileWriter(IParameterInformationProvider parameterInformationProvider)
        {
            throw new System.NotSupportedException();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Empty because the class holds no resources of its own.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
