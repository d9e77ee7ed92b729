using System.Collections.Generic;
using System.Linq;
using Seldelio.AP.Common.AC30CloneFile;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.CloneFile
{

    internal class CloneFileCurrentParameterValues : ICloneFileCurrentParameterValues
    {
        private ICloneFileSavedSoftParameterValues cloneFileSavedSoftParameterValues;
        IParameterInformationProvider parameterInformationProvider;
        public CloneFileCurrentParameterValues(byte[] frame, IFileSectionPointer currentParameterValueSection
                                                    , IParameterInformationProvider parameterInformationProvider, ICloneFileSavedSoftParameterValues cloneFileSavedSoftParameterValues)
        {
            this.parameterInformationProvider = parameterInformationProvider;
            this.cloneFileSavedSoftParameterValues = cloneFileSavedSoftParameterValues;
            PopulateParameterInfos(frame, currentParameterValueSection);            
        }
        
        /// <summary>
        /// Records are variable length; each record is parsed from the current offset to the
        /// section end and the offset advances by its TotalSize. A size of zero or less stops the
        /// loop so it cannot spin.
        /// </summary>
        private void PopulateParameterInfos(byte[] frame, IFileSectionPointer currentParameterValueSection)
        {
            CloneParameterInfosAll = new List<ICloneParameterInfo>();

            //Skip until the start of the data section
            if ((long)currentParameterValueSection.Start < 0 || (long)currentParameterValueSection.Size < 0 ||
                (long)currentParameterValueSection.Start + (long)currentParameterValueSection.Size > frame.Length)
                throw new System.ArgumentOutOfRangeException("currentParameterValueSection");
            byte[] sectionBytes = new byte[currentParameterValueSection.Size];
            System.Array.Copy(frame, currentParameterValueSection.Start, sectionBytes, 0, currentParameterValueSection.Size);

            //Extract halfword by halfword, for the size of the data
		    for (int offset = 0; offset < sectionBytes.Length; )
		    {
                // Skip(offset).ToArray copies the remaining bytes for each record, so the cost grows
                // with the square of the section size.
                CloneParameterInfo cloneParameterInfo = new CloneParameterInfo(sectionBytes.Skip(offset).ToArray(), parameterInformationProvider, cloneFileSavedSoftParameterValues);
                CloneParameterInfosAll.Add(cloneParameterInfo);
                if (cloneParameterInfo.TotalSize <= 0)
                    break;
                offset += cloneParameterInfo.TotalSize;
		    }
		}

        public List<ICloneParameterInfo> CloneParameterInfosAll { get; private set; }

        

        
    }
}
