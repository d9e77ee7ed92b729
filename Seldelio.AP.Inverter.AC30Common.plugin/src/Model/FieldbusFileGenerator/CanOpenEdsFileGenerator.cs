using Seldelio.AP.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using _3S.CoDeSys.DeviceObject;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.FieldbusFileGenerator
{
    /// <summary>
    /// Builds a CANopen EDS file from the drive parameter set, using the read process mapping (55)
    /// and write process mapping (120) to mark which objects are PDO mappable.
    /// </summary>
    public class CanOpenEdsFileGenerator : IFieldbusFileGenerator
    {
        private IParameterSetProvider parameters;
        public List<Version> AvailableVersions { get; private set; }
        public List<IFieldbusOption> Options { get; private set; }
        public string Name { get; private set; }
        public Version SelectedVersion { get; set; }

        public CanOpenEdsFileGenerator(IParameterSetProvider parameterSetProvider)
        {
            Name = "CANopen EDS File";
            Options = new List<IFieldbusOption> { new FieldbusOption("Include all Parameters", "For the EDS Supported Parameter Section, choose whether to include all the drive parameters or just those that have been mapped in the process data.", true) };
            AvailableVersions = new List<Version> { new Version(2, 0), new Version(3, 0) };
            // Defaults to the last entry, so the highest listed version is selected unless the
            // caller changes it.
            SelectedVersion = AvailableVersions[AvailableVersions.Count - 1];
            this.parameters = parameterSetProvider;
        }

        public void Generate()
        {
            // Builds a tag like "V3_00" for the default file name; the minor number is padded to
            // two digits.
            string version = string.Format("V{0}_{1}", SelectedVersion.Major, SelectedVersion.Minor.ToString().PadLeft(2, '0'));

            SaveFileDialog saveFileDialog = new SaveFileDialog();

            saveFileDialog.DefaultExt = "EDS";
            saveFileDialog.FileName = "CANopen_AC30_EDS_MAPPED_" + version + ".EDS"; // Default file name
            saveFileDialog.AddExtension = true;
            saveFileDialog.Filter = "EDS files (*.eds)|*.eds"; // Filter files by extension 

            // Show save file dialog box
            DialogResult result = saveFileDialog.ShowDialog();

            // Process save file dialog box results 
            if (result == DialogResult.OK)
            {
                // The chosen path is passed in because it is written into the FileName entry of
                // the FileInfo block.
                string fileContents = CreateFileContents(saveFileDialog.FileName);
                TextWriter writer = new StreamWriter(saveFileDialog.FileName);
                writer.Write(fileContents);
                writer.Flush();
                writer.Close();
            }
        }

        /// <summary>
        /// Sections are emitted in a fixed order: FileInfo, device info from an embedded resource,
        /// the common object block from a second resource, then ManufacturerObjects. A resource
        /// that fails to load is skipped silently, so the file can come out without that section.
        /// </summary>
        private string CreateFileContents(string fileName)
        {
            // Maps parameter ids mapped in either process data list to the name of the mapping
            // entry. Only the keys are read later, to pick "rww" access and PDOMapping=1.
            Dictionary<long, string> mappedParameterNames = new Dictionary<long, string>();

            AddMappingParameters(mappedParameterNames, parameters.GetDataElement(55));
            AddMappingParameters(mappedParameterNames, parameters.GetDataElement(120));

            StringBuilder file = new StringBuilder();

            CultureInfo us = new CultureInfo("en-US");
            us.DateTimeFormat.DateSeparator = "-";

            //____________________ Start File Info Block ____________________ 
            file.AppendLine("[FileInfo]");
            file.AppendLine("CreatedBy=Example Drive Systems Inc");
            file.AppendLine("ModifiedBy=Example Drive Systems Inc");
            file.AppendLine("Description=AC30");
            file.Append("CreationTime=");
            // Both times use a 12-hour hour with an AM/PM marker.
            file.AppendLine(DateTime.Now.ToString("hh:mmtt"));
            file.Append("CreationDate=");
            file.AppendLine(DateTime.Now.ToString("MM-dd-yyyy"));
            file.Append("ModificationTime=");
            file.AppendLine(DateTime.Now.ToString("hh:mmtt"));
            file.Append("ModificationDate=");
            file.AppendLine(DateTime.Now.ToString("MM-dd-yyyy"));
            file.Append("FileName=");
            file.AppendLine(fileName);
            file.AppendLine("FileVersion=1");
            file.AppendLine("FileRevision=1");
            file.AppendLine();
            //____________________ End File Info Block ____________________ 

            //____________________ Start Device Info Block ____________________ 
            try
            {
                Stream resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Seldelio.AP.Inverter.AC30Common.plugin.Resources.EDS_DeviceInfo.txt");
                using (StreamReader reader = new StreamReader(resourceStream))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Replaces any line starting with RevisionNumber with the selected major
                        // version as eight hex digits, so version 3.0 gives
                        // RevisionNumber=0x00000003.
                        if (line.StartsWith("RevisionNumber"))
                        {
                            line = "RevisionNumber=0x" + SelectedVersion.Major.ToString("X8");
                        }
                        file.AppendLine(line);
                    }
                }
                file.AppendLine();
                resourceStream.Close();
                resourceStream.Dispose();
            }
            catch
            {

            }
            //____________________ End Device Info Block ____________________ 

            //____________________ Start Commonor Block ____________________ 
            try
            {
                // After the "Revision Number" object header is seen, the next DefaultValue line is
                // rewritten to the major version and rewriteNextDefaultValue is cleared, so only
                // that one DefaultValue changes.
                bool rewriteNextDefaultValue = false;
                Stream resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Seldelio.AP.Inverter.AC30Common.plugin.Resources.EDS.txt");
                using (StreamReader reader = new StreamReader(resourceStream))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.StartsWith("ParameterName=Revision Number"))
                        {
                            rewriteNextDefaultValue = true;
                        }
                        if (rewriteNextDefaultValue)
                        {
                            if (line.StartsWith("DefaultValue"))
                            {
                                line = "DefaultValue=0x" + SelectedVersion.Major.ToString("X8");
                                rewriteNextDefaultValue = false;
                            }
                        }
                        file.AppendLine(line);
                    }
                }
                file.AppendLine();
                resourceStream.Close();
                resourceStream.Dispose();
            }
            catch
            {
            }
            //____________________ End Commonor Block ____________________ 

            //____________________ Start Data Dictionary Block ____________________ 
            int paramCount = 1;

            StringBuilder sb = new StringBuilder();
            StringBuilder indexList = new StringBuilder();

            int supportedObjectCount = 0;

            ObservableCollection<IDataElementNode> dataElementNodeList = new ObservableCollection<IDataElementNode>();

            // With "Include all Parameters" off, only parameters referenced by the read (55) and
            // write (120) mappings are listed. A parameter present in both lists is added twice.
            if (Options[0].OptionValue == false)
            {
                IDataElementNode readMappingNode = parameters.GetDataElement(55);
                foreach (IDataElementNode node in readMappingNode.Children)
                {
                    long paramId;
                    // A value that does not parse leaves paramId at 0, and the check below then
                    // skips that entry.
                    long.TryParse(node.Value.ToString(), out paramId);
                    if (paramId > 0)
                    {
                        IDataElementNode param = parameters.GetDataElement(paramId);
                        dataElementNodeList.Add(param);
                    }
                }

                IDataElementNode writeMappingNode = parameters.GetDataElement(120);

                foreach (IDataElementNode node in writeMappingNode.Children)
                {
                    long paramId;
                    long.TryParse(node.Value.ToString(), out paramId);
                    if (paramId > 0)
                    {
                        IDataElementNode param = parameters.GetDataElement(paramId);
                        dataElementNodeList.Add(param);
                    }
                }
            }
            else
            {
                dataElementNodeList = new ObservableCollection<IDataElementNode>(parameters.GetDataElements());
            }

            // Cyclic-write and reserved parameters are left out of the dictionary. paramCount
            // still increases for every node, including skipped and failed ones, so the numbers in
            // the index list can have gaps.
            foreach (IDataElementNode parameterNode in dataElementNodeList)
            {
                try
                {
                    IHasWriteLevel hasWriteLevel = parameterNode as IHasWriteLevel;
                    if (hasWriteLevel != null && hasWriteLevel.WriteLevel == Common.SoftParameters.WriteLevel.CYCLIC_WRITE)
                    {
                        continue;
                    }

                    IHasIsReserved reserved = parameterNode as IHasIsReserved;
                    if (reserved != null && reserved.IsReserved == true) continue;

                    // SupportedObjects counts only the objects actually written. It is incremented
                    // before ProcessNode, so a node that throws afterwards is still counted.
                    supportedObjectCount++;
                    indexList.Append(paramCount.ToString());
                    indexList.Append("=0x2");
                    // Object index is 0x2000 plus the parameter id written as three hex digits, so
                    // parameter 100 becomes 0x2064. An id above 0xFFF produces more digits and a
                    // longer index.
                    indexList.AppendLine(parameterNode.ParameterId.ToString("X3"));

                    sb.Append("[2");
                    sb.Append(parameterNode.ParameterId.ToString("X3"));
                    sb.AppendLine("]");

                    sb.Append("ParameterName=(");
                    sb.Append(parameterNode.ParameterId.ToString("0000"));
                    sb.Append(")");
                    sb.AppendLine(parameterNode.VisibleName);

                    ProcessNode(sb, parameterNode, mappedParameterNames);
                    if (parameterNode.HasChildren && !parameterNode.IsBitfield)
                    {
                        // Array parameters (with children and not a bitfield) get extra sub-index
                        // sections after their header section.
                        ProcessArray(paramCount, ref sb, parameterNode, mappedParameterNames);
                    }
                }
                catch (Exception)
                {
                    
                }

                paramCount++;
            }

            file.AppendLine("[ManufacturerObjects]");
            file.Append("SupportedObjects=");
            file.AppendLine(supportedObjectCount.ToString());
            file.Append(indexList.ToString());
            file.Append(sb.ToString());
            file.AppendLine(";----------------------------------------");
            file.AppendLine(";END OF EDS FILE");
            file.AppendLine(";----------------------------------------");

            return file.ToString();
        }

        private void AddMappingParameters(Dictionary<long, string> readWriteMappings, IDataElementNode node)
        {
            if (node != null && readWriteMappings != null)
            {
                foreach (IDataElementNode mappingEntry in node.Children)
                {
                    long paramId;
                    long.TryParse(mappingEntry.Value.ToString(), out paramId);
                    if (!readWriteMappings.ContainsKey(paramId) && paramId > 0)
                    {
                        readWriteMappings.Add(paramId, mappingEntry.VisibleName);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the body of one object. Arrays get only ObjectType 0x08 and SubNumber, while
        /// single values get a type, access, default, limits and PDO flag.
        /// </summary>
        private void ProcessNode(StringBuilder sb, IDataElementNode node, Dictionary<long,string> readWriteMappings)
        {
            bool isTime = false;

            sb.Append("ObjectType=0x");
            if (node.HasChildren && !node.IsBitfield)
            {
                sb.AppendLine("08");
            }
            else
            {
                sb.AppendLine("07");
            }

            if (node.HasChildren && !node.IsBitfield)
            {
                sb.Append("SubNumber=");
                // The count includes sub-index 0, so an array with 4 elements gives SubNumber=5.
                sb.AppendLine((node.Children.Count + 1).ToString());
                sb.AppendLine("");
            }
            else
            {
                if (node.DataElement.HasBaseType)
                {
                    sb.Append("DataType=");
                    sb.AppendLine(GetEdsDataType(node));

                    isTime = IsDateOrTimeType(node);
                }

                sb.Append("AccessType=");

                // This cast assumes every non-array node implements IHasWriteLevel. Any exception
                // here is caught by the caller and drops the rest of the object.
                if (((IHasWriteLevel)node).WriteLevel == SoftParameters.WriteLevel.INVERTER_ENABLED || ((IHasWriteLevel)node).WriteLevel == SoftParameters.WriteLevel.INVERTER_DISABLED)
                {
                    if (readWriteMappings.ContainsKey(node.ParameterId) == true)
                    {
                        // "rww" marks writable parameters that are also mapped in the process
                        // data.
                        sb.AppendLine("rww");
                    }
                    else
                    {
                        sb.AppendLine("rw");
                    }

                }
                else
                {
                    sb.AppendLine("ro");
                }

                // Date and time types get no DefaultValue or limits. Values containing '#' are
                // skipped too, leaving a bare "DefaultValue=" line.
                if (node.OriginalValue != null && isTime == false)
                {
                    sb.Append("DefaultValue=");
                    if (node.IsEnum)
                    {
                        // If the enum lookup throws, the default value falls back to index 0.
                        string enumIndex = "0";
                        try
                        {
                            enumIndex = node.GetEnumIndex(node.OriginalValue);
                        }
                        catch
                        {
                        }

                        sb.AppendLine(enumIndex);
                    }
                    else if (node.Type.ToUpperInvariant() == "BOOL")
                    {
                        if (node.OriginalValue.ToString().ToUpperInvariant() == "TRUE")
                        {
                            sb.AppendLine("1");
                        }
                        else
                        {
                            sb.AppendLine("0");
                        }

                        sb.AppendLine("LowLimit=0");
                        sb.AppendLine("HighLimit=1");
                    }
                    else
                    {
                        if (node.OriginalValue.ToString().Contains("#"))
                        {

                        }
                        else
                        {
                            sb.AppendLine(node.OriginalValue.ToString());
                        }
                    }
                }


                if (node != null && node.DataElement.IsRangeType)
                {
                    if (isTime == false)
                    {
                        if (node.Min.ToString().Contains("#"))
                        {

                        }
                        else
                        {
                            sb.Append("LowLimit=");
                            sb.AppendLine(node.Min);
                        }

                        if (node.Max.ToString().Contains("#"))
                        {

                        }
                        else
                        {
                            sb.Append("HighLimit=");
                            sb.AppendLine(node.Max);
                        }
                    }
                }

                if (node != null && node.DataElement.IsEnumeration)
                {
                    // Enumerations always get the fixed range 0 to 255, matching the USINT
                    // (0x0005) type chosen in GetEdsDataType.
                    sb.AppendLine("LowLimit=0");
                    sb.AppendLine("HighLimit=255");
                }

                if (readWriteMappings.ContainsKey(node.ParameterId) == true)
                {
                    sb.AppendLine("PDOMapping=1");
                }
                else
                {
                    sb.AppendLine("PDOMapping=0");
                }

                sb.AppendLine("");
            }
        }

        private void ProcessArray(int paramCount, ref StringBuilder sb, IDataElementNode node, Dictionary<long, string> readWriteMappings)
        {
            sb.Append("[2");
            sb.Append(node.ParameterId.ToString("X3"));
            // Sub-index 0 holds the element count as an unsigned byte (0x0005) and is read only.
            sb.AppendLine("sub0]");

            sb.AppendLine("ParameterName=Number of Entries");
            sb.AppendLine("ObjectType=0x07");
            sb.AppendLine("DataType=0x0005");
            sb.AppendLine("AccessType=ro");
            sb.Append("DefaultValue=");
            sb.AppendLine(node.Children.Count.ToString());
            sb.AppendLine("PDOMapping=0");
            sb.AppendLine("");

            int subparamCount = 1;
            foreach (IDataElementNode element in node.Children)
            {
                sb.Append("[2");
                sb.Append(node.ParameterId.ToString("X3"));
                sb.Append("sub");
                // Element sub-indices start at 1 and are written in hex. The visible name shows a
                // zero-based index, so sub-index 1 is named "[0]".
                sb.Append(subparamCount.ToString("X"));
                sb.AppendLine("]");

                sb.Append("ParameterName=(");
                sb.Append(node.ParameterId.ToString("0000"));
                sb.Append(")");
                sb.Append(node.VisibleName);
                sb.Append("[");
                sb.Append((subparamCount - 1).ToString());
                sb.AppendLine("]");

                ProcessNode(sb, element, readWriteMappings);
                subparamCount++;
            }
        }

        private string GetEdsDataType(IDataElementNode node)
        {
            string type = node.DataElement.BaseType.ToUpperInvariant();

            // The order matters: strings are checked first, then enums, which map to 0x0005
            // regardless of their base type. Any base type not listed falls through to 0x0008.
            if (type.StartsWith("STRING"))
            {
                return "0x0009";
            }
            else if (node.IsEnum)
            {
                return "0x0005";
            }
            else switch (type)
                {
                    case "DWORD":
                    case "UDINT":
                        return "0x0007";
                    case "DATE_AND_TIME":
                    case "DATE":
                    case "TIME":
                    case "TIME_OF_DAY":
                        return "0x0007";
                    case "REAL":
                        return "0x0008";
                    case "SINT":
                        return "0x0002";
                    case "BYTE":
                    case "BOOL":
                    case "USINT":
                        return "0x0005";
                    case "INT":
                        return "0x0003";
                    case "UINT":
                    case "WORD":
                        return "0x0006";
                    case "DINT":
                        return "0x0004";
                    default:
                        return "0x0008";
                }
        }

        private bool IsDateOrTimeType(IDataElementNode node)
        {
            string type = node.DataElement.BaseType.ToUpperInvariant();
            switch (type)
            {
                case "DATE_AND_TIME":
                case "DATE":
                case "TIME":
                case "TIME_OF_DAY":
                    return true;
                default:
                    return false;
            }
        }

    }
}
