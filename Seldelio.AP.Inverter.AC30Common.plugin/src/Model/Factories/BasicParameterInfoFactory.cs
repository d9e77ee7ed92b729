/*
 * Builds a typed info object for one device parameter, looked up by id, whose Value property turns
 * the parameter's raw bytes into display text. The factory picks a subclass from the parameter's
 * enumeration flag and its base type string, or the IP address subclass when the caller asks for
 * one. Each subclass fixes its byte size through the base constructor and decodes RawValue in its
 * own way. RawValue is never filled here, so it must be assigned before Value is read. Decoding
 * failures are caught: most types then give an empty string, and the Bool and Byte types give
 * "False".
 */
using _3S.CoDeSys.DeviceObject;
using Seldelio.AP.Common;
using System;
using System.Linq;
using System.Text;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.Factories
{
    public class BasicParameterInfoFactory
    {
        /// <summary>
        /// Stays null when the constructor receives null, and then both GetParameterInfo overloads
        /// return null without reading any parameter set.
        /// </summary>
        private IDeviceObject device;
        public BasicParameterInfoFactory(IDeviceObject device)
        {
            if (null != device)
            {
                this.device = device;
            }
        }
    
        /// <summary>
        /// Returns null for an absent device or parameter, or a base type not listed here.
        /// Enumerations are checked before base types.
        /// </summary>
        public IBasicParameterInfo GetParameterInfo(uint parameterId)
        {
            IBasicParameterInfo parameterInfo = null;
            if (null != this.device)
            {
                // If the lookup gives null, the result stays null, whatever the base type.
                IParameter parameter = this.device.DeviceParameterSet.GetParameter(parameterId);
                if (null != parameter)
                {
                    if (parameter.IsEnumeration)
                    {
                        parameterInfo = new EnumBasicParameterInfo(parameter);
                    }
                    else
                    {
                        if (parameter.BaseType.ToLowerInvariant().StartsWith("string"))
                        {
                            // ushort.Parse also throws on lengths above 65535, so "STRING[70000]"
                            // returns null, as does a bare "STRING" with no bracket, because Split
                            // then yields only one element.
                            try
                            {
                                // String types carry their length in brackets: "STRING[32]" gives
                                // a 32-byte limit. A missing or bad length returns null.
                                ushort maxBytes = ushort.Parse(parameter.BaseType.Split('[')[1].TrimEnd(']'));
                                parameterInfo = new StringBasicParameterInfo(parameter, maxBytes);
                            }
                            catch
                            {
                                // Just return null;
                            }
                        }
                        else
                        {
                            // The match is exact after lower-casing, so "UINT" and "Word" both
                            // select the two-byte reader, while any unlisted type leaves the
                            // result null.
                            switch (parameter.BaseType.ToLowerInvariant())
                            {
                                case "byte":
                                    parameterInfo = new ByteBasicParameterInfo(parameter);
                                    break;
                                case "usint":
                                    parameterInfo = new USIntBasicParameterInfo(parameter);
                                    break;
                                // In IEC 61131-3, UINT and WORD are both 16-bit types, which is
                                // why they share one decoder.
                                case "uint":
                                case "word":
                                    parameterInfo = new UInt16BasicParameterInfo(parameter);
                                    break;
                                case "bool":
                                    parameterInfo = new BoolBasicParameterInfo(parameter);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            return parameterInfo;
        }

        /// <summary>
        /// This overload ignores the base type. With isIpAddress true, any parameter that is found
        /// is wrapped as a four-byte address. With false it always returns null, and it does not
        /// fall back to the first overload.
        /// </summary>
        public IBasicParameterInfo GetParameterInfo(uint parameterId, bool isIpAddress)
        {
            IBasicParameterInfo parameterInfo = null;
            if (null != this.device)
            {
                IParameter parameter = this.device.DeviceParameterSet.GetParameter(parameterId);
                if (null != parameter)
                {
                    if (isIpAddress)
                    {
                        parameterInfo = new IPAddressParameterInfo(parameter);
                    }
                }
            }
            return parameterInfo;
        }
    }

    /// <summary>
    /// Holds the state that all decoders share. MaxBytes is set only by each subclass constructor,
    /// while Error and FallBackMessage are only stored here and read by callers.
    /// </summary>
    public abstract class BasicParameterInfo : IBasicParameterInfo
    {
        public long ParameterId { get; set; }
        public string ParameterName { get; set; }
        public ushort MaxBytes { get; set; }
        public abstract string Value { get; }
        public byte[] RawValue { get; set; }
        public string Error { get; set; }
        public string FallBackMessage { get; set; }

        /// <summary>
        /// FallBackMessage starts empty and is never null.
        /// </summary>
        protected BasicParameterInfo(long parameterId, ushort maxBytes, string parameterName)
        {
            this.ParameterId = parameterId;
            this.MaxBytes = maxBytes;
            this.ParameterName = parameterName;
            this.FallBackMessage = string.Empty;
        }
    }

    public class StringBasicParameterInfo : BasicParameterInfo
    {
        public override string Value
        {
            get
            {
                try
                {
                    // Encoding.ASCII turns bytes above 0x7F into '?', so non-ASCII text comes back
                    // altered. A null RawValue throws and lands in the empty-string catch.
                    string rawText = Encoding.ASCII.GetString(this.RawValue);
                    int index = 0;
                    string text = string.Empty;
                    // Reading stops at the first NUL, so trailing padding in the raw buffer is
                    // dropped.
                    while ((index < rawText.Length) && (rawText[index] != 0))
                    {
                        text += rawText[index].ToString();
                        index++;
                    }
                    return text;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// maxBytes comes from the bracket length that the factory parsed, and it is not checked
        /// against the size of the raw buffer.
        /// </summary>
        public StringBasicParameterInfo(IParameter parameter, ushort maxBytes) : base(parameter.Id, maxBytes, parameter.VisibleName)
        { }
    }

    public class IPAddressParameterInfo : BasicParameterInfo
    {
        public override string Value
        {
            get
            {
                try
                {
                    // Each of the first four bytes becomes one decimal octet, in order. Extra
                    // bytes are ignored, and a buffer shorter than four bytes, or a null one,
                    // gives an empty string.
                    return this.RawValue[0].ToString() + "." + this.RawValue[1].ToString() + "." + this.RawValue[2].ToString() + "." + this.RawValue[3].ToString();
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        public IPAddressParameterInfo(IParameter parameter) : base(parameter.Id, 4, parameter.VisibleName)
        { }
    }

    /// <summary>
    /// Decodes the "uint" and "word" base types. The 2-byte size set in its constructor is also the
    /// number of bytes copied out of RawValue.
    /// </summary>
    public class UInt16BasicParameterInfo : BasicParameterInfo
    {
        public override string Value
        {
            get
            {
                try
                {
                    // Takes the first MaxBytes (2) bytes as big-endian: 0x01,0x2C gives 300. A
                    // shorter buffer returns an empty string.
                    byte[] bytes = new byte[this.MaxBytes];
                    Array.Copy(this.RawValue, bytes, this.MaxBytes);
                    // On a big-endian host the copied bytes are already in the order BitConverter
                    // expects, so the reversal is skipped there.
                    if (BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(bytes);
                    }
                    ushort i = BitConverter.ToUInt16(bytes, 0);
                    return i.ToString();
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        public UInt16BasicParameterInfo(IParameter parameter) : base(parameter.Id, 2, parameter.VisibleName)
        { }
    }

    /// <summary>
    /// Reads only the first byte. It is shown as a float, but a byte has no fraction or sign, so
    /// 200 prints as "200".
    /// </summary>
    public class USIntBasicParameterInfo : BasicParameterInfo
    {
        public override string Value
        {
            get
            {
                try
                {
                    // Convert.ToSingle on a byte is exact for every value from 0 to 255.
                    float f = Convert.ToSingle(this.RawValue[0]);
                    return f.ToString();
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        public USIntBasicParameterInfo(IParameter parameter) : base(parameter.Id, 1, parameter.VisibleName)
        { }
    }

    public class BoolBasicParameterInfo : BasicParameterInfo
    {
        public override string Value
        {
            get
            {
                try
                {
                    // Any non-zero first byte reads as True; a missing or empty buffer reads as
                    // False.
                    bool b = BitConverter.ToBoolean(this.RawValue, 0);
                    // bool.ToString gives "True" or "False" with a capital letter, the same text
                    // the catch branch returns.
                    return b.ToString();
                }
                catch
                {
                    bool b = false;
                    return b.ToString();
                }
            }
        }

        /// <summary>
        /// Size comes from the parameter's bit size; a bit size under 8 gives 0 bytes.
        /// </summary>
        public BoolBasicParameterInfo(IParameter parameter) : base(parameter.Id, (ushort)(parameter.GetBitSize() / 8), parameter.VisibleName)
        { }
    }

    /// <summary>
    /// Has the same one-byte size as the USInt decoder but formats the byte directly. An empty or
    /// null buffer falls to the catch.
    /// </summary>
    public class ByteBasicParameterInfo : BasicParameterInfo
    {
        public override string Value
        {
            get
            {
                try
                {
                    // Convert.ToByte on a byte returns it unchanged, so the text is the first
                    // byte's value from 0 to 255.
                    byte b = Convert.ToByte(this.RawValue[0]);
                    return b.ToString();
                }
                catch
                {
                    // A missing buffer yields "False" rather than a number.
                    return false.ToString();
                }
            }
        }

        public ByteBasicParameterInfo(IParameter parameter) : base(parameter.Id, 1, parameter.VisibleName)
        { }
    }
}
