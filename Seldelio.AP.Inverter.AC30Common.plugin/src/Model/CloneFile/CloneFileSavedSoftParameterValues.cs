/*
 * Parses the saved soft parameter section of a clone file into a list of records and looks up
 * parameter signatures by tag. The constructor bounds-checks the section pointer against the
 * frame, copies out just that section and walks its variable-length records in order. CloneFile
 * builds this object before the current parameter values, which take it as an input.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Seldelio.AP.Common.AC30CloneFile;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.CloneFile
{

    internal class CloneFileSavedSoftParameterValues : ICloneFileSavedSoftParameterValues
    {
        IParameterInformationProvider parameterInformationProvider;
        public CloneFileSavedSoftParameterValues(byte[] frame, IFileSectionPointer savedSoftParameterValueSection
            , IParameterInformationProvider parameterInformationProvider)
        {
            this.parameterInformationProvider = parameterInformationProvider;
            PopulateParameterInfos(frame, savedSoftParameterValueSection);            
        }
        private void PopulateParameterInfos(byte[] frame, IFileSectionPointer currentParameterValueSection)
        {
            SoftParameterInfos = new List<ICloneParameterInfo>();

            //Skip until the start of the data section
            if ((long)currentParameterValueSection.Start < 0 || (long)currentParameterValueSection.Size < 0 ||
                (long)currentParameterValueSection.Start + (long)currentParameterValueSection.Size > frame.Length)
                throw new System.ArgumentOutOfRangeException("currentParameterValueSection");
            // Working on a copy of only the section means each record parse sees only the rest of
            // the section and cannot read on into the rest of the frame.
            byte[] sectionBytes = new byte[currentParameterValueSection.Size];
            System.Array.Copy(frame, currentParameterValueSection.Start, sectionBytes, 0, currentParameterValueSection.Size);

            //Extract halfword by halfword, for the size of the data
		    for (int offset = 0; offset < sectionBytes.Length; )
		    {
                // Same variable-length walk as the current values; a non-positive TotalSize ends
                // parsing.
                ICloneParameterInfo cloneParameterInfo = new SoftParameterInfo(sectionBytes.Skip(offset).ToArray(), parameterInformationProvider);
                // The record is added before its size is checked. A record whose TotalSize is zero
                // or less therefore still ends up as the last entry.
                SoftParameterInfos.Add(cloneParameterInfo);
                if (cloneParameterInfo.TotalSize <= 0)
                    break;
                offset += cloneParameterInfo.TotalSize;
		    }
        }
    /// <summary>
    /// Returns the first signature found for the tag, or 0 when the tag is absent.
    /// </summary>
    public uint GetSignature(long tag)
    {
        // A linear scan on each call. When tags repeat, the earliest record wins, and a stored
        // signature of 0 cannot be told apart from a missing tag.
        ICloneParameterInfo parameterValue = SoftParameterInfos.Where(p => p.ParameterTag == tag).FirstOrDefault();
        if (parameterValue != null)
            return parameterValue.ParameterSignature;
        return 0;
    }
    public List<ICloneParameterInfo> SoftParameterInfos { get; private set; }

    }
}
