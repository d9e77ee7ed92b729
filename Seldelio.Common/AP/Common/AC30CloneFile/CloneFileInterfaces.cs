/*
 * Declares the contract for reading an AC30 clone file. A factory, given an
 * IParameterInformationProvider, makes a reader whose ReadCloneFile turns the raw bytes into an
 * ICloneFile. That file exposes the header, the section pointers and the parameter sections, each
 * a list of ICloneParameterInfo records, and the provider supplies each record's name, clone
 * category and value converter by tag.
 */
using System.Collections.Generic;

namespace Seldelio.AP.Common.AC30CloneFile
{
    /// <summary>
    /// Turns the bytes of a parameter value in a clone file into its value.
    /// </summary>
    public interface IParameterValueConverter
    {
        /// <summary>
        /// Gets only the bytes of one value, so the parameter's type must come from the converter,
        /// which the provider picks per tag; the same bytes can therefore give different objects
        /// for different parameters.
        /// </summary>
        object BytesToObjectValue(byte[] bytes);
    }

    /// <summary>
    /// Names, clone categories and value converters of the parameters, by tag.
    /// </summary>
    public interface IParameterInformationProvider
    {
        /// <summary>
        /// All three lookups take a long id, the same type as ICloneParameterInfo.ParameterTag, so
        /// a reader can resolve a record from its tag alone.
        /// </summary>
        string GetParameterName(long id);

        CloneCategory GetParameterCloneCategory(long id);

        IParameterValueConverter GetParameterValueConverter(long id);
    }

    public interface ICloneFileReadWriteFactory
    {
        /// <summary>
        /// Reader and writer each take a provider, so the caller picks the parameter set whose
        /// names, categories and converters they use.
        /// </summary>
        ICloneFileReader CreateCloneFileReader(IParameterInformationProvider parameterInformationProvider);

        ICloneFileWriter CreateCloneFileWriter(IParameterInformationProvider parameterInformationProvider);
    }

    public interface ICloneFileReader
    {
        ICloneFile ReadCloneFile(byte[] cloneFileBytes);
    }

    public interface ICloneFileWriter
    {
    }

    public interface ICloneFile
    {
        /// <summary>
        /// The only settable member of the file, so a caller can replace the application image in a
        /// file it has read.
        /// </summary>
        byte[] ApplicationBinary { get; set; }

        byte[] CloneFileBytes { get; }

        ICloneFileCurrentParameterValues CurrentParameterValues { get; }

        ICloneFileHeader Header { get; }

        ICloneFileSectionPointers SectionPointers { get; }

        ICloneFileSavedSoftParameterValues SavedSoftParameterValues { get; }
    }

    public interface ICloneFileHeader
    {
        /// <summary>
        /// Takes the raw header bytes, while every property below is also settable, so a header can
        /// be filled either from bytes or field by field.
        /// </summary>
        void Initialize(byte[] headerBytes);

        uint FileLength { get; set; }

        string CloneDescriptor { get; set; }

        string CloneFileVersion { get; set; }

        uint PowerStackRequired { get; set; }

        uint OptionCommsRequired { get; set; }

        uint OptionIORequired { get; set; }

        string DriveName { get; set; }

        string SerialNumber { get; set; }

        string FirmwareVersion { get; set; }

        string ApplicationName { get; set; }
    }

    public interface ICloneFileSectionPointers
    {
        void Initialize(byte[] sectionPointerBytes);

        string FileDescription { get; set; }

        IFileSectionPointer SavedFixedParameterSection { get; set; }

        IFileSectionPointer SavedSoftParameterSection { get; set; }

        IFileSectionPointer SavedFixedAutoSaveParameterSection { get; set; }

        IFileSectionPointer CurrentParameterValueSection { get; set; }

        IFileSectionPointer ApplicationBinarySection { get; set; }

        IFileSectionPointer ApplicationRetainedAreaSection { get; set; }

        IFileSectionPointer ApplicationPersistentAreaSection { get; set; }
    }

    /// <summary>
    /// Where a section lies in the clone file; End is inclusive.
    /// </summary>
    public interface IFileSectionPointer
    {
        /// <summary>
        /// Since End is inclusive, a section with Start 100 and End 199 spans 100 bytes; nothing
        /// here ties Size to Start and End, so whoever sets one must keep the other two consistent.
        /// </summary>
        uint Start { get; set; }

        uint End { get; set; }

        uint Size { get; set; }
    }

    public interface ICloneFileCurrentParameterValues
    {
        List<ICloneParameterInfo> CloneParameterInfosAll { get; }
    }

    public interface ICloneFileSavedSoftParameterValues
    {
        List<ICloneParameterInfo> SoftParameterInfos { get; }

        /// <summary>
        /// Looks up a saved signature by the same long tag that the records in SoftParameterInfos
        /// carry.
        /// </summary>
        uint GetSignature(long tag);
    }

    /// <summary>
    /// One parameter record of a clone file.
    /// </summary>
    public interface ICloneParameterInfo
    {
        CloneCategory ParameterCloneCategory { get; }

        uint ParameterSignature { get; }

        string ParameterName { get; }

        byte ParameterSize { get; }

        long ParameterTag { get; }

        byte[] ParameterValue { get; }

        byte ParameterValueNotDefault { get; }

        string ParameterValueString { get; }

        /// <summary>
        /// TotalSize and ParameterSize are bytes, so neither a record nor its value can be
        /// described as longer than 255 bytes.
        /// </summary>
        byte TotalSize { get; }
    }
}
