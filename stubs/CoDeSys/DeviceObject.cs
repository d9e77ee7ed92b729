// Stand-in for the host IDE's SDK (_3S.CoDeSys.DeviceObject): device objects, their parameter set,
// sections, parameters and data elements, with the members the plug-ins call, and the stand-in
// host's plain in-memory implementation of them (read from a device description, see
// DeviceDescription.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using _3S.CoDeSys.Core.Device;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Online;

namespace _3S.CoDeSys.DeviceObject
{
    public enum AccessRight
    {
        None,
        Read,
        Write,
        ReadWrite,
    }

    /// <summary>
    /// One data element of a device parameter: the parameter itself or one of its sub-elements.
    /// </summary>
    public interface IDataElement
    {
        string Identifier { get; }

        string VisibleName { get; }

        string Description { get; }

        string Unit { get; }

        /// <summary>The bare IEC type name, such as WORD or STRING[32].</summary>
        string BaseType { get; }

        bool HasBaseType { get; }

        bool IsEnumeration { get; }

        bool IsRangeType { get; }

        string MinValue { get; }

        string MaxValue { get; }

        string DefaultValue { get; set; }

        /// <summary>The value as text; for an enumeration, the value text of the enumeration value.</summary>
        string Value { get; set; }

        /// <summary>The enumeration value that stands for Value.</summary>
        IEnumerationValue EnumerationValue { get; }

        string UserComment { get; set; }

        bool HasSubElements { get; }

        IEnumerable<IDataElement> SubElements { get; }

        ICustomItemList CustomItems { get; }

        long GetBitSize();

        bool CanWatch { get; }

        IOnlineVarRef CreateWatch();

        /// <summary>The type as the device description names it, such as UDINT or local:SpeedMode.</summary>
        string GetTypeString();
    }

    public interface IDataElement2 : IDataElement
    {
    }

    public interface IDataElement8 : IDataElement2
    {
    }

    public interface IEnumerationValue
    {
        string VisibleName { get; }
    }

    public interface IEnumerationDataElement : IDataElement2
    {
        IEnumerationValue[] EnumerationValues { get; }

        /// <summary>The enumeration value of the given value text, or null.</summary>
        IEnumerationValue GetEnumerationValue(object value, out int index);

        /// <summary>The value text that stands for the enumeration value.</summary>
        string GetValueForEnumeration(IEnumerationValue enumerationValue);
    }

    /// <summary>A parameter of the device: a top-level data element with a tag.</summary>
    public interface IParameter : IDataElement8
    {
        long Id { get; }

        IParameterSection Section { get; }

        AccessRight GetAccessRight(bool online);

        /// <summary>Whether the parameter is downloaded to the device.</summary>
        bool Download { get; }
    }

    public interface IParameter4 : IParameter
    {
        void SetDownload(bool download);
    }

    public interface IParameter6 : IParameter4
    {
        /// <summary>The position of the parameter in the device description.</summary>
        long IndexInDevDesc { get; }
    }

    public interface IParameter10 : IParameter9
    {
        /// <summary>The parameter's type as the device description names it.</summary>
        string ParamType { get; }
    }

    public interface IParameterSection
    {
        string Name { get; }

        string Description { get; }

        /// <summary>The section this one stands in, or null at the top.</summary>
        IParameterSection Section { get; }
    }

    public partial interface IParameterSection3 : IParameterSection
    {
    }

    public partial interface IParameterSet : IEnumerable
    {
        IParameter GetParameter(long id);

        bool Contains(long id);

        void RemoveParameter(long id);
    }

    /// <summary>Free XML items attached to a data element.</summary>
    public interface ICustomItemList : IEnumerable
    {
        int Count { get; }

        ICustomItem this[int index] { get; }
    }

    public interface ICustomItemList2 : ICustomItemList
    {
        ICustomItem Add(string data, int index);
    }

    public interface ICustomItem
    {
        string Data { get; }
    }

    public interface IStringRef
    {
        string Namespace { get; }

        string Identifier { get; }

        string Default { get; }
    }

    public interface IStringTable
    {
        IStringRef CreateStringRef(string nameSpace, string identifier, string defaultText);
    }

    public interface IType
    {
        string Name { get; }
    }

    /// <summary>One value of an enumeration type.</summary>
    public interface ITypeEnumComponent
    {
        string Identifier { get; }

        IStringRef Name { get; }

        string Value { get; }
    }

    public interface ITypeEnum : IType
    {
        IList<ITypeEnumComponent> TypeComponents { get; }

        void AddEnum(string identifier, IStringRef visibleName, string value);
    }

    public interface ITypeRange : IType
    {
        string BaseType { get; set; }

        string Default { get; set; }

        string Min { get; set; }

        string Max { get; set; }
    }

    /// <summary>The data types a device description declares, by name.</summary>
    public interface ITypeDefinitions
    {
        IDictionary<string, IType> Types { get; }

        ITypeEnum AddEnumType(string nameSpace, string name, string baseType);

        ITypeRange AddRangeType(string nameSpace, string name, string baseType);
    }

    /// <summary>Where the device is reached: the gateway and the address behind it.</summary>
    public interface ICommunicationSettings
    {
        Guid Gateway { get; set; }

        IDeviceAddress Address { get; set; }
    }

    public class CommunicationSettings : ICommunicationSettings
    {
        public Guid Gateway { get; set; }

        public IDeviceAddress Address { get; set; }
    }

    public partial interface IDeviceObject : IObject
    {
        string Name { get; }

        ICommunicationSettings CommunicationSettings { get; }

        IDeviceIdentification DeviceIdentification { get; }

        IParameterSet DeviceParameterSet { get; }

        /// <summary>The device's custom items; "items" holds the XML fragments, each as "Data".</summary>
        GenericObject CustomItems { get; }
    }

    public interface IDeviceObject14 : IDeviceObject
    {
        ITypeDefinitions TypeDefinitions { get; }

        IStringTable StringTable { get; }
    }

    /// <summary>
    /// The stand-in host's data element: plain values as a device description gives them.
    /// </summary>
    public class DataElement : IEnumerationDataElement
    {
        public string Identifier { get; set; }

        public string VisibleName { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public string Unit { get; set; } = string.Empty;

        public string BaseType { get; set; }

        public bool HasBaseType => !string.IsNullOrEmpty(BaseType);

        public bool IsEnumeration => Enumeration.Count > 0;

        public bool IsRangeType => MinValue != null || MaxValue != null;

        public string MinValue { get; set; }

        public string MaxValue { get; set; }

        public string DefaultValue { get; set; }

        public string Value { get; set; }

        public string UserComment { get; set; }

        /// <summary>The enumeration's values with the value text of each.</summary>
        public List<EnumerationValue> Enumeration { get; } = new List<EnumerationValue>();

        public IEnumerationValue[] EnumerationValues => Enumeration.ToArray();

        public IEnumerationValue EnumerationValue => GetEnumerationValue(Value, out _);

        public List<DataElement> Elements { get; } = new List<DataElement>();

        public bool HasSubElements => Elements.Count > 0;

        public IEnumerable<IDataElement> SubElements => Elements;

        public CustomItemList Items { get; } = new CustomItemList();

        public ICustomItemList CustomItems => Items;

        /// <summary>The device the element belongs to, and the parameter it is (part of).</summary>
        public DeviceObject Device { get; set; }

        public long ParameterId { get; set; }

        private OnlineDevice OnlineDevice => Device?.MetaObject == null ? null : Core.SystemInstances.OnlineMgr.GetOnlineDevice(Device.MetaObject.ObjectGuid) as OnlineDevice;

        /// <summary>An element can be watched while its device is connected.</summary>
        public bool CanWatch => OnlineDevice?.IsConnected == true;

        public IOnlineVarRef CreateWatch()
        {
            if (!CanWatch)
                throw new InvalidOperationException("The device is not online.");
            return OnlineDevice.CreateVarRef(ParameterId, this);
        }

        /// <summary>The type as the tool shows it, when it differs from the base type.</summary>
        public string TypeName { get; set; }

        /// <summary>The type as the device description names it.</summary>
        public string ParamType { get; set; }

        public string GetTypeString()
        {
            return TypeName ?? BaseType;
        }

        public long GetBitSize()
        {
            if (!HasBaseType)
                return Elements.Sum(e => e.GetBitSize());
            switch ((BaseType ?? string.Empty).ToUpperInvariant())
            {
                case "BIT":
                case "BOOL":
                    return BaseType.Equals("BIT", StringComparison.OrdinalIgnoreCase) ? 1 : 8;
                case "SINT": case "USINT": case "BYTE":
                    return 8;
                case "INT": case "UINT": case "WORD":
                    return 16;
                case "LINT": case "ULINT": case "LWORD": case "LREAL": case "LTIME":
                    return 64;
                default:
                    var length = System.Text.RegularExpressions.Regex.Match(BaseType ?? string.Empty, @"STRING\[(\d+)\]", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    return length.Success ? 8 * (long.Parse(length.Groups[1].Value) + 1) : 32;
            }
        }

        public IEnumerationValue GetEnumerationValue(object value, out int index)
        {
            index = Enumeration.FindIndex(e => e.Value == value?.ToString());
            return index < 0 ? null : Enumeration[index];
        }

        public string GetValueForEnumeration(IEnumerationValue enumerationValue)
        {
            return (enumerationValue as EnumerationValue)?.Value;
        }
    }

    public class EnumerationValue : IEnumerationValue
    {
        public EnumerationValue(string value, string visibleName)
        {
            Value = value;
            VisibleName = visibleName;
        }

        public string Value { get; }

        public string VisibleName { get; }

        public override string ToString()
        {
            return VisibleName;
        }
    }

    public partial class Parameter : DataElement, IParameter10
    {
        public long Id { get; set; }

        public bool Download { get; set; } = true;

        public void SetDownload(bool download)
        {
            Download = download;
        }

        public long IndexInDevDesc { get; set; }


        public IParameterSection Section { get; set; }

        public AccessRight AccessRight { get; set; } = AccessRight.ReadWrite;

        public AccessRight GetAccessRight(bool online)
        {
            return AccessRight;
        }
    }

    public partial class ParameterSection : IParameterSection3
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public IParameterSection Section { get; set; }
    }

    public partial class ParameterSet : IParameterSet
    {
        private readonly List<Parameter> parameters = new List<Parameter>();

        public void Add(Parameter parameter)
        {
            parameters.Add(parameter);
        }

        public IParameter GetParameter(long id)
        {
            return parameters.FirstOrDefault(p => p.Id == id);
        }

        public bool Contains(long id)
        {
            return parameters.Any(p => p.Id == id);
        }

        public void RemoveParameter(long id)
        {
            parameters.RemoveAll(p => p.Id == id);
        }

        public IEnumerator GetEnumerator()
        {
            return parameters.GetEnumerator();
        }
    }

    public class CustomItem : ICustomItem
    {
        public string Data { get; set; }
    }

    public class CustomItemList : ICustomItemList2
    {
        private readonly List<CustomItem> items = new List<CustomItem>();

        public int Count => items.Count;

        public ICustomItem this[int index] => items[index];

        public ICustomItem Add(string data, int index)
        {
            var item = new CustomItem { Data = data };
            items.Insert(Math.Min(index, items.Count), item);
            return item;
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class StringRef : IStringRef
    {
        public string Namespace { get; set; }

        public string Identifier { get; set; }

        public string Default { get; set; }
    }

    public class StringTable : IStringTable
    {
        public Dictionary<string, StringRef> Strings { get; } = new Dictionary<string, StringRef>();

        public IStringRef CreateStringRef(string nameSpace, string identifier, string defaultText)
        {
            var stringRef = new StringRef { Namespace = nameSpace, Identifier = identifier, Default = defaultText };
            Strings[nameSpace + ":" + identifier] = stringRef;
            return stringRef;
        }
    }

    public class TypeEnum : ITypeEnum
    {
        public string Name { get; set; }

        public string BaseType { get; set; }

        public IList<ITypeEnumComponent> TypeComponents { get; } = new List<ITypeEnumComponent>();

        public void AddEnum(string identifier, IStringRef visibleName, string value)
        {
            TypeComponents.Add(new TypeEnumComponent { Identifier = identifier, Name = visibleName, Value = value });
        }

        private class TypeEnumComponent : ITypeEnumComponent
        {
            public string Identifier { get; set; }

            public IStringRef Name { get; set; }

            public string Value { get; set; }
        }
    }

    public class TypeRange : ITypeRange
    {
        public string Name { get; set; }

        public string BaseType { get; set; }

        public string Default { get; set; }

        public string Min { get; set; }

        public string Max { get; set; }
    }

    public class TypeDefinitions : ITypeDefinitions
    {
        public IDictionary<string, IType> Types { get; } = new Dictionary<string, IType>();

        public ITypeEnum AddEnumType(string nameSpace, string name, string baseType)
        {
            var type = new TypeEnum { Name = name, BaseType = baseType };
            Types[nameSpace + ":" + name] = type;
            return type;
        }

        public ITypeRange AddRangeType(string nameSpace, string name, string baseType)
        {
            var type = new TypeRange { Name = name, BaseType = baseType };
            Types[nameSpace + ":" + name] = type;
            return type;
        }
    }
}
