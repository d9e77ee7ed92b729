// Stand-in for the host IDE: its device object, read from a plain device description file, so
// that the plug-ins find a device with its parameter set, types and custom items in the project.
//
// <DeviceDescription>
//   <DeviceIdentification type="4455" id="0000 0001" version="1.7.0.0" />
//   <Types>
//     <EnumType name="local:MotorType"><Value value="0" name="INDUCTION" /></EnumType>
//   </Types>
//   <Section name="Motor" description="...">            (sections nest)
//     <Parameter id="976" name="Motor Type" type="local:MotorType" default="0" unit=""
//                min="" max="" access="ReadWrite" description="...">
//       <Custom><CustomParameterData viewLevel="BASIC" /></Custom>   (the custom items)
//       <Element name="Bit 0" type="BIT" default="0" />              (bit-field or array elements)
//     </Parameter>
//   </Section>
//   <CustomItems><Item><Defaults>...</Defaults></Item></CustomItems>
// </DeviceDescription>
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using _3S.CoDeSys.Core.Device;
using _3S.CoDeSys.Core.Objects;

namespace _3S.CoDeSys.DeviceObject
{
    /// <summary>The stand-in host's device object.</summary>
    public partial class DeviceObject : HostObject, IDeviceObject14
    {
        public string Name { get; set; }

        public IDeviceIdentification DeviceIdentification { get; set; }

        public ParameterSet Parameters { get; } = new ParameterSet();

        public IParameterSet DeviceParameterSet => Parameters;

        public ICommunicationSettings CommunicationSettings { get; } = new CommunicationSettings();

        public GenericObject CustomItems { get; } = new GenericObject();

        public ITypeDefinitions TypeDefinitions { get; } = new TypeDefinitions();

        public IStringTable StringTable { get; } = new StringTable();

        /// <summary>Reads a device from its device description.</summary>
        public static DeviceObject Load(string name, XElement description)
        {
            var device = new DeviceObject { Name = name };
            var identification = description.Element("DeviceIdentification");
            device.DeviceIdentification = new DeviceIdentification.DeviceIdentificationSeldelioDevice3
            {
                Type = (int?)identification?.Attribute("type") ?? 0,
                Id = (string)identification?.Attribute("id"),
                Version = (string)identification?.Attribute("version"),
            };
            foreach (var enumType in description.Elements("Types").Elements("EnumType"))
            {
                string[] typeName = ((string)enumType.Attribute("name")).Split(':');
                var type = device.TypeDefinitions.AddEnumType(typeName[0], typeName[1], (string)enumType.Attribute("basetype"));
                foreach (var value in enumType.Elements("Value"))
                {
                    string text = (string)value.Attribute("name");
                    type.AddEnum(text, device.StringTable.CreateStringRef(typeName[0], text, text), (string)value.Attribute("value"));
                }
            }
            int index = 0;
            foreach (var section in description.Elements("Section"))
            {
                device.LoadSection(section, null, ref index);
            }
            device.CustomItems.SetSerializableValue("items", description.Elements("CustomItems").Elements("Item").Select(item =>
            {
                var data = new GenericObject();
                data.SetSerializableValue("Data", item.Elements().First().ToString());
                return data;
            }).ToList());
            return device;
        }

        private void LoadSection(XElement element, IParameterSection parent, ref int index)
        {
            var section = new ParameterSection { Name = (string)element.Attribute("name"), Description = (string)element.Attribute("description"), Section = parent };
            Parameters.AddSection(section);
            foreach (var child in element.Elements())
            {
                if (child.Name == "Section")
                {
                    LoadSection(child, section, ref index);
                }
                else if (child.Name == "Parameter")
                {
                    var parameter = new Parameter { Id = (long)child.Attribute("id"), Section = section, IndexInDevDesc = index++ };
                    Fill(parameter, child, parameter.Id);
                    AccessRight access;
                    if (Enum.TryParse((string)child.Attribute("access"), out access))
                    {
                        parameter.AccessRight = access;
                    }
                    Parameters.Add(parameter);
                }
            }
        }

        /// <summary>Gives a data element its type, limits, values and sub-elements.</summary>
        private void Fill(DataElement dataElement, XElement element, long parameterId)
        {
            dataElement.Device = this;
            dataElement.ParameterId = parameterId;
            string type = (string)element.Attribute("type") ?? string.Empty;
            dataElement.Identifier = (string)element.Attribute("name");
            dataElement.VisibleName = (string)element.Attribute("name") ?? string.Empty;
            dataElement.Description = (string)element.Attribute("description") ?? string.Empty;
            dataElement.Unit = (string)element.Attribute("unit") ?? string.Empty;
            dataElement.MinValue = (string)element.Attribute("min");
            dataElement.MaxValue = (string)element.Attribute("max");
            dataElement.DefaultValue = (string)element.Attribute("default");
            dataElement.Value = dataElement.DefaultValue;
            IType enumType;
            if (TypeDefinitions.Types.TryGetValue(type, out enumType) && enumType is TypeEnum typeEnum)
            {
                dataElement.BaseType = typeEnum.BaseType;
                dataElement.TypeName = "Enum " + type.Split(':').Last();
                dataElement.ParamType = type;
                dataElement.Enumeration.AddRange(typeEnum.TypeComponents.Select(c => new EnumerationValue(c.Value, c.Name.Default)));
            }
            else
            {
                dataElement.BaseType = type.StartsWith("std:") ? type.Substring(4) : type;
                dataElement.ParamType = type;
            }
            foreach (var custom in element.Elements("Custom").Elements())
            {
                dataElement.Items.Add(custom.ToString(), dataElement.Items.Count);
            }
            foreach (var subElement in element.Elements("Element"))
            {
                var child = new DataElement();
                Fill(child, subElement, parameterId);
                dataElement.Elements.Add(child);
            }
            if (dataElement.HasSubElements && dataElement.TypeName == null && !element.Elements("Custom").Elements().Any(c => (string)c.Attribute("isBitfield") == "true"))
            {
                dataElement.TypeName = "ARRAY[0.." + (dataElement.Elements.Count - 1) + "] OF " + dataElement.Elements[0].BaseType;
            }
        }
    }
}
