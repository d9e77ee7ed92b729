// Stand-in for the host IDE's online layer and the drives it reaches: the application login and
// logout events, and the drive's scope trace, computed from the drive's scope setup.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using _3S.CoDeSys.DeviceObject;

namespace _3S.CoDeSys.Core.Online
{
    /// <summary>An event of an application that its handlers may cancel.</summary>
    public class OnlineCancelEventArgs : CancelEventArgs
    {
        public OnlineCancelEventArgs(Guid objectGuid)
        {
            ObjectGuid = objectGuid;
        }

        public Guid ObjectGuid { get; }
    }

    public partial interface IOnlineManager
    {
        /// <summary>Raised after the login to an application; the event names the application.</summary>
        event EventHandler<OnlineEventArgs> AfterApplicationLogin;

        /// <summary>Raised before the logout of an application; the event names the application.</summary>
        event EventHandler<OnlineCancelEventArgs> BeforeApplicationLogout;
    }

    public partial class OnlineManager
    {
        public event EventHandler<OnlineEventArgs> AfterApplicationLogin;

        public event EventHandler<OnlineCancelEventArgs> BeforeApplicationLogout;
    }

    /// <summary>
    /// The drive's scope: its trace buffer holds one record per sample, a time in microseconds and
    /// one value per channel, each a big-endian float. The setup comes from the drive's scope
    /// parameters: the channel count, the channel tags ("{0,tag1,tag2,...}", channel 1 first after
    /// the leading 0), the sample number and the sampling number (samples are that many
    /// milliseconds apart). Each channel records the current value of its parameter.
    /// </summary>
    public partial class NetworkDevice
    {
        /// <summary>The drive memory address the trace buffer is read from.</summary>
        public const uint TraceAddress = 0xC000000;

        public const long ScopeChannelCountTag = 1146;

        public const long ScopeChannelTagsTag = 1156;

        public const long ScopeSampleNumberTag = 1171;

        public const long ScopeSamplingNumberTag = 1172;

        /// <summary>The size of the drive's trace area in its memory.</summary>
        private const int TraceAreaSize = 32768;

        /// <summary>
        /// The trace area in the drive's memory: the trace buffer from its start, cut or filled
        /// with zeros to the area's size.
        /// </summary>
        private IEnumerable<KeyValuePair<uint, byte[]>> TraceMemory
        {
            get { yield return new KeyValuePair<uint, byte[]>(TraceAddress, TraceBuffer().Concat(new byte[TraceAreaSize]).Take(TraceAreaSize).ToArray()); }
        }

        /// <summary>The trace buffer: one record per sample of the scope setup.</summary>
        private byte[] TraceBuffer()
        {
            int channels = (int)Number(ScopeChannelCountTag);
            int samples = (int)Number(ScopeSampleNumberTag);
            float period = 1000f * Math.Max(1f, Number(ScopeSamplingNumberTag));
            List<long> tags = Regex.Matches(Text(ScopeChannelTagsTag), "[0-9]+").Cast<Match>().Select(m => long.Parse(m.Value)).ToList();
            var trace = new List<byte>();
            for (int sample = 0; sample < samples; sample++)
            {
                trace.AddRange(BigEndian(sample * period));
                for (int channel = 1; channel <= channels; channel++)
                {
                    trace.AddRange(BigEndian(channel < tags.Count ? Number(tags[channel]) : 0f));
                }
            }
            return trace.ToArray();
        }

        private static byte[] BigEndian(float value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            return BitConverter.IsLittleEndian ? bytes.Reverse().ToArray() : bytes;
        }

        /// <summary>The number a parameter holds, or 0 when the drive has no value for it.</summary>
        private float Number(long tag)
        {
            byte[] bytes;
            IParameter parameter = Definitions.GetParameter(tag);
            if (parameter == null || !Values.TryGetValue(tag, out bytes))
                return 0f;
            byte[] value = BitConverter.IsLittleEndian ? bytes.Reverse().ToArray() : bytes;
            switch (parameter.IsEnumeration ? "UINT" : (parameter.BaseType ?? string.Empty).ToUpperInvariant())
            {
                case "BOOL": case "USINT": case "BYTE": return bytes[0];
                case "SINT": return (sbyte)bytes[0];
                case "INT": return BitConverter.ToInt16(value, 0);
                case "UINT": case "WORD": return BitConverter.ToUInt16(value, 0);
                case "DINT": case "TIME": return BitConverter.ToInt32(value, 0);
                case "UDINT": case "DWORD": return BitConverter.ToUInt32(value, 0);
                case "REAL": return BitConverter.ToSingle(value, 0);
                default: return 0f;
            }
        }

        /// <summary>The text a string parameter holds, or empty when the drive has no value for it.</summary>
        private string Text(long tag)
        {
            byte[] bytes;
            return Values.TryGetValue(tag, out bytes) ? Encoding.UTF8.GetString(bytes).TrimEnd('\0') : string.Empty;
        }
    }
}
