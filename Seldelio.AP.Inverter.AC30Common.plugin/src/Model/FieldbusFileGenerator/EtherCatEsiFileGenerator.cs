using Seldelio.AP.Common;
using Seldelio.AP.Inverter.AC30Common.plugin.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.FieldbusFileGenerator
{
    /// <summary>
    /// Builds an EtherCAT ESI XML file by filling placeholders in an embedded template with
    /// revision, version, PDO entries and an optional object dictionary.
    /// </summary>
    public class EtherCatEsiFileGenerator : IFieldbusFileGenerator
    {
        private IParameterSetProvider parameterSetProvider;
        public List<Version> AvailableVersions { get; private set; }
        public List<IFieldbusOption> Options { get; private set; }
        public string Name { get; private set; }
        public Version SelectedVersion { get; set; }

        public EtherCatEsiFileGenerator(IParameterSetProvider parameterSetProvider)
        {
            Name = "EtherCat ESI File";
            Options = new List<IFieldbusOption>
            {
                new FieldbusOption("Include Current Process Mappings", "Set the PLC master process mappings to the mappings defined by Write Process parameter 120 and Read Process parameter 55", true),
                new FieldbusOption("Include Object Dictionary", "Include all AC30 drive parameters as a browsable Object Dictionary for the PLC master device", true)
            };
            AvailableVersions = new List<Version> { new Version(1, 6), new Version(1, 7), new Version(1, 8), new Version(1, 9) };
            SelectedVersion = AvailableVersions[AvailableVersions.Count - 1];
            this.parameterSetProvider = parameterSetProvider;
        }

        public void Generate()
        {
            string version = string.Format("V{0}_{1}", SelectedVersion.Major, SelectedVersion.Minor.ToString().PadLeft(2,'0'));

            SaveFileDialog saveFileDialog = new SaveFileDialog();

            saveFileDialog.DefaultExt = "XML";
            saveFileDialog.FileName = "ESI_AC30_MAPPED_" + version + ".XML"; // Default file name
            saveFileDialog.AddExtension = true;
            saveFileDialog.Filter = "EtherCat ESI files (*.xml)|*.xml"; // Filter files by extension 

            // Show save file dialog box
            DialogResult result = saveFileDialog.ShowDialog();

            // Process save file dialog box results 
            if (result == DialogResult.OK)
            {
                string fileContents = CreateFileContents();
                TextWriter writer = new StreamWriter(saveFileDialog.FileName);
                writer.Write(fileContents);
                writer.Flush();
                writer.Close();
            }

        }

        private string CreateFileContents()
        {
            // Revision puts major and minor in four decimal digits each after "#x", so version 1.9
            // gives "#x00010009".
            string revision = "#x" + SelectedVersion.Major.ToString().PadLeft(4, '0') + SelectedVersion.Minor.ToString().PadLeft(4, '0');
            string version = string.Format("V{0}.{1}", SelectedVersion.Major, SelectedVersion.Minor.ToString().PadLeft(2, '0'));

            // All three are built in full even when an option turns their output off. A missing
            // mapping element makes GetPdoEntries throw here.
            EtherCatEsiEntries readMappings = new EtherCatEsiEntries(parameterSetProvider, 55);
            EtherCatEsiEntries writeMappings = new EtherCatEsiEntries(parameterSetProvider, 120);
            EtherCatObjectDictionary objectDictionary = new EtherCatObjectDictionary(parameterSetProvider);

            string esiFileContents = Properties.Resources.EtherCatEsiFileTemplate_xml;
            esiFileContents = esiFileContents.Replace("{REVISION}", revision);
            esiFileContents = esiFileContents.Replace("{VERSION}", version);
            // Read mapping 55 fills the RX entries and write mapping 120 fills the TX entries.
            // With the option off, the placeholder is removed so it does not stay in the XML.
            esiFileContents = Options[0].OptionValue ? esiFileContents.Replace("{RX_ENTRIES}", readMappings.ToString()) : esiFileContents.Replace("{RX_ENTRIES}", string.Empty);
            esiFileContents = Options[0].OptionValue ? esiFileContents.Replace("{TX_ENTRIES}", writeMappings.ToString()) : esiFileContents.Replace("{TX_ENTRIES}", string.Empty);
            esiFileContents = Options[1].OptionValue ? esiFileContents.Replace("{OBJECT_DICTIONARY}", objectDictionary.ToString()) : esiFileContents.Replace("{OBJECT_DICTIONARY}", string.Empty);
            return esiFileContents;
        }
    }


    internal class EtherCatObjectDictionary
    {
        private IParameterSetProvider parameters;

        public List<EtherCatObject> Objects { get; set; }

        public EtherCatObjectDictionary(IParameterSetProvider parameters)
        {
            this.parameters = parameters;
            Objects = new List<EtherCatObject>();
            GetObjects();
        }

        /// <summary>
        /// Password and string parameters are excluded. A parent that has children is not listed
        /// itself unless it is a bitfield, and children with no visible name are dropped.
        /// </summary>
        private void GetObjects()
        {
            var elements = parameters.GetDataElements();

            // The foreach cast throws if any element is not an IDataElementNode6.
            foreach (IDataElementNode6 param in elements)
            {
                if (((IHasIsPassword)param).IsPassword)
                {
                    continue; //Don't include information about password attribute
                }

                if (param.Type.ToLowerInvariant().StartsWith("string"))
                {
                    continue; //Object Dictionary parameters with string values aren't supported
                }

                if (param.HasChildren == false)
                {
                    Objects.Add(new EtherCatObject(param));
                }
                else
                {
                    if (param.IsBitfield) Objects.Add(new EtherCatObject(param));

                    foreach (IDataElementNode6 child in param.Children)
                    {
                        if (!string.IsNullOrEmpty(child.VisibleName))
                        {
                            Objects.Add(new EtherCatObject(child));
                        }
                    }
                }
            }
        }

        public override string ToString()
        {
            StringBuilder objectListBuilder = new StringBuilder();

            objectListBuilder.Append("<Profile>");
            objectListBuilder.Append("<Dictionary>");
            objectListBuilder.Append("<Objects>");

            foreach (EtherCatObject etherCatObject in Objects)
            {
                objectListBuilder.AppendLine("<Object>");

                objectListBuilder.AppendLine("<Index>" + etherCatObject.Index + "</Index>");
                // Names are inserted without XML escaping, so they rely on the underscore
                // replacement done in EtherCatEsiEntry.
                objectListBuilder.AppendLine("<Name>" + etherCatObject.Name + "</Name>");
                objectListBuilder.AppendLine("<Type>" + etherCatObject.DataType + "</Type>");
                objectListBuilder.AppendLine(string.Format("<BitSize>{0}</BitSize>", etherCatObject.BitLen));
                objectListBuilder.AppendLine("<Flags>");
                objectListBuilder.AppendLine("<Access>" + etherCatObject.Access + "</Access>");
                objectListBuilder.AppendLine("<PdoMapping>" + etherCatObject.PdoMapping + "</PdoMapping>");
                objectListBuilder.AppendLine(string.Format("<Backup>{0}</Backup>", etherCatObject.Backup));
                objectListBuilder.AppendLine(string.Format("<Setting>{0}</Setting>", etherCatObject.Setting));
                objectListBuilder.AppendLine("</Flags>");

                objectListBuilder.AppendLine("</Object>");
            }

            objectListBuilder.Append("</Objects>");
            objectListBuilder.Append("</Dictionary>");
            objectListBuilder.Append("</Profile>");

            return objectListBuilder.ToString();
        }
    }

    internal class EtherCatObject : EtherCatEsiEntry
    {
        public string Access { get; set; }
        public string PdoMapping { get; set; }
        public int Backup { get; set; }
        public int Setting { get; set; }

        public EtherCatObject(IDataElementNode6 node) : base(node)
        {
            Initialize(node);
        }

        private void Initialize(IDataElementNode6 node)
        {
            Access = node.IsReadOnly ? "ro" : "rw";

            // Cyclic-write parameters are transmit only even when not read only.
            if (((IHasWriteLevel)node).WriteLevel == SoftParameters.WriteLevel.CYCLIC_WRITE) //Read Only Process Mapping parameter must be transmit only (t)
            {
                PdoMapping = "t";
            }
            else
            {
                PdoMapping = node.IsReadOnly ? "t" : "tr";
            }
        }
    }

    internal class EtherCatEsiEntries
    {
        private IParameterSetProvider parameters;

        public List<EtherCatEsiEntry> Entries { get; set; }

        public EtherCatEsiEntries(IParameterSetProvider parameters, long parentPdoTag)
        {
            this.parameters = parameters;
            Entries = new List<EtherCatEsiEntry>();

            GetPdoEntries(parentPdoTag);
        }

        /// <summary>
        /// Entries whose value does not parse, or that point to a missing or non-IDataElementNode6
        /// parameter, are skipped.
        /// </summary>
        private void GetPdoEntries(long parentPdoTag)
        {
            IDataElementNode6 parentPdoElement = parameters.GetDataElement(parentPdoTag) as IDataElementNode6;

            foreach (IDataElementNode ioMapping in parentPdoElement.Children)
            {
                long mappedParameterId;
                if (long.TryParse(ioMapping.Value?.ToString(), out mappedParameterId))
                {
                    IDataElementNode6 node = parameters.GetDataElement(mappedParameterId) as IDataElementNode6;

                    if (node != null)
                    {
                        Entries.Add(new EtherCatEsiEntry(node));
                    }
                }
            }
        }

        public override string ToString()
        {
            StringBuilder entries = new StringBuilder();

            foreach (EtherCatEsiEntry entry in Entries)
            {
                entries.AppendLine("<Entry>");
                entries.AppendLine("<Index>" + entry.Index + "</Index>");
                entries.AppendLine(string.Format("<SubIndex>{0}</SubIndex>", entry.SubIndex));
                entries.AppendLine(string.Format("<BitLen>{0}</BitLen>", entry.BitLen));
                entries.AppendLine("<Name>" + entry.Name + "</Name>");
                entries.AppendLine("<DataType>" + entry.DataType + "</DataType>");
                entries.AppendLine("</Entry>");
            }

            return entries.ToString();
        }
    }

    internal class EtherCatEsiEntry
    {
        public string Index { get; set; }
        public int SubIndex { get; set; }
        public long BitLen { get; set; }
        public string Name { get; set; }
        public string DataType { get; set; }

        public EtherCatEsiEntry(IDataElementNode6 node)
        {
            Initialize(node);
        }

        private void Initialize(IDataElementNode6 node)
        {
            // Index is 0x2000 plus the parameter id in lower-case hex, so parameter 100 becomes
            // "#x2064".
            Index = "#x" + (node.ParameterId + 0x2000).ToString("x");
            SubIndex = (int)node.ChildIndex;

            string escapedName = node.VisibleName.Replace(" ", "_");
            // An empty visible name gives "Undefined". Otherwise a name like "Speed Ref" on
            // parameter 5 becomes "P5_Speed_Ref".
            Name = (!string.IsNullOrEmpty(escapedName)) ? string.Format("P{0}_{1}", node.ParameterId, escapedName) : "Undefined";

            // Enums are always sent as one unsigned byte, regardless of their base type.
            if (node.IsEnum)
            {
                DataType = "USINT";
                BitLen = 8;
            }
            else
            {
                switch (node.TypeTerse.ToUpperInvariant())
                {
                    case "BOOL":
                        DataType = "BOOL";
                        BitLen = 1;
                        break;
                    case "WORD":
                    case "BITFIELD16":
                        DataType = "UINT";
                        BitLen = 16;
                        break;
                    case "DWORD":
                    case "BITFIELD32":
                    case "TIME":
                    case "TIME_OF_DAY":
                    case "DATE":
                    case "DATE_AND_TIME":
                    case "ADDR":
                        DataType = "UDINT";
                        BitLen = 32;
                        break;
                    default:
                        // Any other type uses its base type name and the bit size reported by the
                        // data element.
                        DataType = node.DataElement.HasBaseType ? node.BaseType.ToUpperInvariant() : node.Type.ToString();
                        BitLen = node.DataElement.GetBitSize();
                        break;
                }
            }
        }
    }
}
