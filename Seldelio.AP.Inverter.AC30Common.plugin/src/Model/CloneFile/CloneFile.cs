using System;
using Seldelio.AP.Common.AC30CloneFile;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.CloneFile
{
    /// <summary>
    /// The clone file bytes as read, with header, application binary and parameter sections parsed
    /// at construction.
    /// </summary>
    public class CloneFile : ICloneFile
    {
        IParameterInformationProvider parameterInformationProvider;
        private byte[] applicationBinary;

        public byte[] ApplicationBinary
        {
            get {return  applicationBinary; }
            set { applicationBinary = value; }
        }

        public byte[] CloneFileBytes { get; private set; }
        public ICloneFileCurrentParameterValues CurrentParameterValues { get; private set; }
        public ICloneFileHeader Header { get; private set; }
        public ICloneFileSectionPointers SectionPointers { get; private set; }
        public ICloneFileSavedSoftParameterValues SavedSoftParameterValues { get; private set; }

        public CloneFile(byte[] frame, IParameterInformationProvider parameterInformationProvider)
        {
            CloneFileBytes = frame;
            this.parameterInformationProvider = parameterInformationProvider;
            InitializeHeader(frame);
        }

        /// <summary>
        /// A parse failure is swallowed and leaves the remaining sections null, so callers must
        /// check for null.
        /// </summary>
        private void InitializeHeader(byte[] frame)
        {
            try {

                Header = new CloneFileHeader(frame);
                    SectionPointers = new CloneFileSectionPointers(frame);

                // An application section of 10 bytes or fewer is not copied, and ApplicationBinary
                // stays null.
                if(SectionPointers.ApplicationBinarySection.Size > 10)
                       {                        
                           if ((long)SectionPointers.ApplicationBinarySection.Start < 0 ||
                               (long)SectionPointers.ApplicationBinarySection.Start + (long)SectionPointers.ApplicationBinarySection.Size > frame.Length)
                               throw new ArgumentOutOfRangeException("frame");
                           ApplicationBinary = new byte[SectionPointers.ApplicationBinarySection.Size];
                           Array.Copy(frame, SectionPointers.ApplicationBinarySection.Start, ApplicationBinary, 0, SectionPointers.ApplicationBinarySection.Size);  
                       }

                // Soft values are parsed first because current values are built from them.
                SavedSoftParameterValues = new CloneFileSavedSoftParameterValues(frame, SectionPointers.SavedSoftParameterSection, parameterInformationProvider);
                CurrentParameterValues = new CloneFileCurrentParameterValues(frame, SectionPointers.CurrentParameterValueSection, parameterInformationProvider, SavedSoftParameterValues);
                
            }
            catch
            {
                //Do not throw, caller would just have to wrap in a try catch.
            }
        }

    }
    
}
