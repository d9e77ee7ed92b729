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
            Dictionary<long, string> hmParamToNameMap = new Dictionary<long, string>();

            AddMappingParameters(hmParamToNameMap, parameters.GetDataElement(55));
            AddMappingParameters(hmParamToNameMap, parameters.GetDataElement(120));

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
                Stream TxtFileStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Seldelio.AP.Inverter.AC30Common.plugin.Resources.EDS_DeviceInfo.txt");
                using (StreamReader reader = new StreamReader(TxtFileStream))
                {
                    string sText;
                    while ((sText = reader.ReadLine()) != null)
                    {
                        // Replaces any line starting with RevisionNumber with the selected major
                        // version as eight hex digits, so version 3.0 gives
                        // RevisionNumber=0x00000003.
                        if (sText.StartsWith("RevisionNumber"))
                        {
                            sText = "RevisionNumber=0x" + SelectedVersion.Major.ToString("X8");
                        }
                        file.AppendLine(sText);
                    }
                }
                file.AppendLine();
                TxtFileStream.Close();
                TxtFileStream.Dispose();
            }
            catch
            {

            }
            //____________________ End Device Info Block ____________________ 

            //____________________ Start Commonor Block ____________________ 
            try
            {
                // After the "Revision Number" object header is seen, the next DefaultValue line is
                // rewritten to the major version and the switch turns off, so only that one
                // DefaultValue changes.
                bool bSwitchOn = false;
                Stream TxtFileStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Seldelio.AP.Inverter.AC30Common.plugin.Resources.EDS.txt");
                using (StreamReader reader = new StreamReader(TxtFileStream))
                {
                    string sText;
                    while ((sText = reader.ReadLine()) != null)
                    {
                        if (sText.StartsWith("ParameterName=Revision Number"))
                        {
                            bSwitchOn = true;
                        }
                        if (bSwitchOn)
                        {
                            if (sText.StartsWith("DefaultValue"))
                            {
                                sText = "DefaultValue=0x" + SelectedVersion.Major.ToString("X8");
                                bSwitchOn = false;
                            }
                        }
                        file.AppendLine(sText);
                    }
                }
                file.AppendLine();
                TxtFileStream.Close();
                TxtFileStream.Dispose();
            }
            catch
            {
            }
            //____________________ End Commonor Block ____________________ 

            //____________________ Start Data Dictionary Block ____________________ 
            int paramCount = 1;

            StringBuilder sb = new StringBuilder();
            StringBuilder idx = new StringBuilder();

            int iCalSupportedObjects = 0;

            ObservableCollection<IDataElementNode> dataElementNodeList = new ObservableCollection<IDataElementNode>();

            // With "Include all Parameters" off, only parameters referenced by the read (55) and
            // write (120) mappings are listed. A parameter present in both lists is added twice.
            if (Options[0].OptionValue == false)
            {
                IDataElementNode Read_Node = parameters.GetDataElement(55);
                foreach (IDataElementNode node in Read_Node.Children)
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

                IDataElementNode WriteNode = parameters.GetDataElement(120);

                foreach (IDataElementNode node in WriteNode.Children)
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
            foreach (IDataElementNode io in dataElementNodeList)
            {
                try
                {
                    IHasWriteLevel WriteLevel = io as IHasWriteLevel;
                    if (WriteLevel != null && WriteLevel.WriteLevel == Common.SoftParameters.WriteLevel.CYCLIC_WRITE)
                    {
                        continue;
                    }

                    IHasIsReserved reserved = io as IHasIsReserved;
                    if (reserved != null && reserved.IsReserved == true) continue;

                    // SupportedObjects counts only the objects actually written. It is incremented
                    // before ProcessNode, so a node that throws afterwards is still counted.
                    iCalSupportedObjects++;
                    idx.Append(paramCount.ToString());
                    idx.Append("=0x2");
                    // Object index is 0x2000 plus the parameter id written as three hex digits, so
                    // parameter 100 becomes 0x2064. An id above 0xFFF produces more digits and a
                    // longer index.
                    idx.AppendLine(io.ParameterId.ToString("X3"));

                    sb.Append("[2");
                    sb.Append(io.ParameterId.ToString("X3"));
                    sb.AppendLine("]");

                    sb.Append("ParameterName=(");
                    sb.Append(io.ParameterId.ToString("0000"));
                    sb.Append(")");
                    sb.AppendLine(io.VisibleName);

                    ProcessNode(sb, io, hmParamToNameMap);
                    if (io.HasChildren && !io.IsBitfield)
                    {
                        // Array parameters (with children and not a bitfield) get extra sub-index
                        // sections after their header section.
                        ProcessArray(paramCount, ref sb, io, hmParamToNameMap);
                    }
                }
                catch (Exception)
                {
                    
                }

                paramCount++;
            }

            file.AppendLine("[ManufacturerObjects]");
            file.Append("SupportedObjects=");
            file.AppendLine(iCalSupportedObjects.ToString());
            file.Append(idx.ToString());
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
                foreach (IDataElementNode n in node.Children)
                {
                    long paramId;
                    long.TryParse(n.Value.ToString(), out paramId);
                    if (!readWriteMappings.ContainsKey(paramId) && paramId > 0)
                    {
                        readWriteMappings.Add(paramId, n.VisibleName);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the body of one object. Arrays get only ObjectType 0x08 and SubNumber, while
        /// single values get a type, access, default, limits and PDO flag.
        /// </summary>
        private void ProcessNode(StringBuilder sb2, IDataElementNode node, Dictionary<long,string> readWriteMappings)
        {
            bool isTime = false;

            sb2.Append("ObjectType=0x");
            if (node.HasChildren && !node.IsBitfield)
            {
                sb2.AppendLine("08");
            }
            else
            {
                sb2.AppendLine("07");
            }

            if (node.HasChildren && !node.IsBitfield)
            {
                sb2.Append("SubNumber=");
                // The count includes sub-index 0, so an array with 4 elements gives SubNumber=5.
                sb2.AppendLine((node.Children.Count + 1).ToString());
                sb2.AppendLine("");
            }
            else
            {
                if (node.DataElement.HasBaseType)
                {
                    sb2.Append("DataType=");
                    sb2.AppendLine(GetType(node));

                    isTime = IsDateOrTimeType(node);
                }

                sb2.Append("AccessType=");

                // This cast assumes every non-array node implements IHasWriteLevel. Any exception
                // here is caught by the caller and drops the rest of the object.
                if (((IHasWriteLevel)node).WriteLevel == SoftParameters.WriteLevel.INVERTER_ENABLED || ((IHasWriteLevel)node).WriteLevel == SoftParameters.WriteLevel.INVERTER_DISABLED)
                {
                    if (readWriteMappings.ContainsKey(node.ParameterId) == true)
                    {
                        // "rww" marks writable parameters that are also mapped in the process
                        // data.
                        sb2.AppendLine("rww");
                    }
                    else
                    {
                        sb2.AppendLine("rw");
                    }

                }
                else
                {
                    sb2.AppendLine("ro");
                }

                // Date and time types get no DefaultValue or limits. Values containing '#' are
                // skipped too, leaving a bare "DefaultValue=" line.
                if (node.OriginalValue != null && isTime == false)
                {
                    sb2.Append("DefaultValue=");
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

                        sb2.AppendLine(enumIndex);
                    }
                    else if (node.Type.ToUpperInvariant() == "BOOL")
                    {
                        if (node.OriginalValue.ToString().ToUpperInvariant() == "TRUE")
                        {
                            sb2.AppendLine("1");
                        }
                        else
                        {
                            sb2.AppendLine("0");
                        }

                        sb2.AppendLine("LowLimit=0");
                        sb2.AppendLine("HighLimit=1");
                    }
                    else
                    {
                        if (node.OriginalValue.ToString().Contains("#"))
                        {

                        }
                        else
                        {
                            sb2.AppendLine(node.OriginalValue.ToString());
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
                            sb2.Append("LowLimit=");
                            sb2.AppendLine(node.Min);
                        }

                        if (node.Max.ToString().Contains("#"))
                        {

                        }
                        else
                        {
                            sb2.Append("HighLimit=");
                            sb2.AppendLine(node.Max);
                        }
                    }
                }

                if (node != null && node.DataElement.IsEnumeration)
                {
                    // Enumerations always get the fixed range 0 to 255, matching the USINT
                    // (0x0005) type chosen in GetType.
                    sb2.AppendLine("LowLimit=0");
                    sb2.AppendLine("HighLimit=255");
                }

                if (readWriteMappings.ContainsKey(node.ParameterId) == true)
                {
                    sb2.AppendLine("PDOMapping=1");
                }
                else
                {
                    sb2.AppendLine("PDOMapping=0");
                }

                sb2.AppendLine("");
            }
        }

        private void ProcessArray(int paramCount, ref StringBuilder sb2, IDataElementNode node, Dictionary<long, string> readWriteMappings)
        {
            sb2.Append("[2");
            sb2.Append(node.ParameterId.ToString("X3"));
            // Sub-index 0 holds the element count as an unsigned byte (0x0005) and is read only.
            sb2.AppendLine("sub0]");

            sb2.AppendLine("ParameterName=Number of Entries");
            sb2.AppendLine("ObjectType=0x07");
            sb2.AppendLine("DataType=0x0005");
            sb2.AppendLine("AccessType=ro");
            sb2.Append("DefaultValue=");
            sb2.AppendLine(node.Children.Count.ToString());
            sb2.AppendLine("PDOMapping=0");
            sb2.AppendLine("");

            int subparamCount = 1;
            foreach (IDataElementNode n in node.Children)
            {
                sb2.Append("[2");
                sb2.Append(node.ParameterId.ToString("X3"));
                sb2.Append("sub");
                // Element sub-indices start at 1 and are written in hex. The visible name shows a
                // zero-based index, so sub-index 1 is named "[0]".
                sb2.Append(subparamCount.ToString("X"));
                sb2.AppendLine("]");

                sb2.Append("ParameterName=(");
                sb2.Append(node.ParameterId.ToString("0000"));
                sb2.Append(")");
                sb2.Append(node.VisibleName);
                sb2.Append("[");
                sb2.Append((subparamCount - 1).ToString());
                sb2.AppendLine("]");

                ProcessNode(sb2, n, readWriteMappings);
                subparamCount++;
            }
        }

        private string GetType(IDataElementNode node)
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
