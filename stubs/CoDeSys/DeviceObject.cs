// Stand-in for the host IDE's SDK (_3S.CoDeSys.DeviceObject): the device object's data elements,
// with the members the plug-ins call, and the stand-in host's plain in-memory data element.
using System.Collections.Generic;
using System.Linq;

namespace _3S.CoDeSys.DeviceObject
{
    /// <summary>
    /// One data element of a device parameter.
    /// </summary>
    public interface IDataElement
    {
        string VisibleName { get; }

        string Unit { get; }

        /// <summary>The bare IEC type name, such as WORD or STRING[32].</summary>
        string BaseType { get; }

        bool HasBaseType { get; }

        bool IsEnumeration { get; }

        bool IsRangeType { get; }

        string MinValue { get; }

        string MaxValue { get; }

        string DefaultValue { get; }
    }

    public interface IDataElement2 : IDataElement
    {
    }

    public interface IEnumerationValue
    {
        string VisibleName { get; }
    }

    public interface IEnumerationDataElement : IDataElement2
    {
        IEnumerationValue[] EnumerationValues { get; }

        /// <summary>The enumeration value of the given value text (or index), or null.</summary>
        IEnumerationValue GetEnumerationValue(string value, out int index);

        /// <summary>The value text that stands for the enumeration value.</summary>
        string GetValueForEnumeration(IEnumerationValue enumerationValue);
    }

    /// <summary>
    /// The stand-in host's data element: plain values as a device description gives them.
    /// </summary>
    public class DataElement : IEnumerationDataElement
    {
        public string VisibleName { get; set; } = string.Empty;

        public string Unit { get; set; } = string.Empty;

        public string BaseType { get; set; }

        public bool HasBaseType => !string.IsNullOrEmpty(BaseType);

        public bool IsEnumeration => Enumeration.Count > 0;

        public bool IsRangeType => MinValue != null || MaxValue != null;

        public string MinValue { get; set; }

        public string MaxValue { get; set; }

        public string DefaultValue { get; set; }

        /// <summary>The enumeration's values with the value text of each.</summary>
        public List<EnumerationValue> Enumeration { get; } = new List<EnumerationValue>();

        public IEnumerationValue[] EnumerationValues => Enumeration.ToArray();

        public IEnumerationValue GetEnumerationValue(string value, out int index)
        {
            index = Enumeration.FindIndex(e => e.Value == value);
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
}
