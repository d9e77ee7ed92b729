using Seldelio.AP.Common;
using Seldelio.AP.Common.ProjectArchiveSvc;
using Seldelio.AP.Common.Scope;
using System;
using System.Collections.Generic;
using System.Net;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.Scope
{
    /// <summary>
    /// Reads and writes the drive's scope sampling and trigger parameters through the parameter
    /// service, keeping SampleRateInMs in step with channel count, time tick, trigger mode and
    /// fast-sample choice.
    /// </summary>
    public class ScopeSamplingAndTriggerManager : IScopeSamplingAndTriggerManager
    {
        private long SCOPE_TIME_TICK = 1170;
        private long STACK_FREQUENCY = 412;
        private long SCOPE_SAMPLING_NUMBER = 1172;
        private long SCOPE_NO_CHANNELS = 1146;
        private long SCOPE_SAMPLE_NOS = 1171; 

        private long SCOPE_MODE = 1165;
        private long SCOPE_TRIGGER_SOURCE = 1166;
        private long SCOPE_TRIGGER_DIRECTION = 1167;
        private long SCOPE_TRIGGER_LEVEL = 1168;
        private long SCOPE_TRIGGER_OFFSET = 1169;


        private IPAddress parentDriveIpAddress;
        private IDriveParameterService1 parameterSvc;

        private uint numberOfChannels;
        private List<uint> triggerSourceNumbers = new List<uint>();
        private bool useFastSampleRate;

        public uint NoOfChannels
        {
            get
            {
                // A value that does not parse leaves numberOfChannels at 0 and returns 0, so
                // callers see no channels rather than an exception.
                uint.TryParse(GetParameterValue(parentDriveIpAddress, SCOPE_NO_CHANNELS), out numberOfChannels);
                return numberOfChannels;
            }
            set
            {
                // Channel count changes the scroll-mode sampling number and the list of valid
                // trigger sources, so both are recalculated after the write.
                parameterSvc.SetParameterValue(parentDriveIpAddress, SCOPE_NO_CHANNELS, value.ToString());
                CalculateSampleRate();
                SetupTriggerSourceNumbers();
            }
        }

        public uint SampleNumber
        {
            get { return uint.Parse(GetParameterValue(parentDriveIpAddress, SCOPE_SAMPLE_NOS)); }
            set { parameterSvc.SetParameterValue(parentDriveIpAddress, SCOPE_SAMPLE_NOS, value.ToString()); }
        }

        public uint SamplingNumber
        {
            get { return uint.Parse(GetParameterValue(parentDriveIpAddress, SCOPE_SAMPLING_NUMBER)); }
            set { parameterSvc.SetParameterValue(parentDriveIpAddress, SCOPE_SAMPLING_NUMBER, value.ToString()); }
        }


        /// <summary>
        /// Computed locally by CalculateSampleRate, never read from the drive, so it goes stale if
        /// the drive parameters change without going through this class.
        /// </summary>
        public decimal SampleRateInMs { get; private set; }

        public decimal StackFrequencykHz
        {
            get
            {
                try
                {
                    // Any read or parse failure returns zero, so callers dividing by this value
                    // must expect zero.
                    return decimal.Parse(GetParameterValue(parentDriveIpAddress, STACK_FREQUENCY));
                }
                catch
                {
                    return decimal.Zero;
                }
            }
        }

        public TimeTickEnum TimeTick
        {
            get { return ParseEnum<TimeTickEnum>(parentDriveIpAddress, SCOPE_TIME_TICK, TimeTickEnum._1_ms); }
            set
            {
                // The enum is written as its numeric value but read back by name in ParseEnum, so
                // the drive must accept the number and report the name.
                parameterSvc.SetParameterValue(parentDriveIpAddress, SCOPE_TIME_TICK, ((uint)value).ToString());
                CalculateSampleRate();
            }
        }



        public TriggerModeEnum TriggerMode
        {
            get { return ParseEnum<TriggerModeEnum>(parentDriveIpAddress, SCOPE_MODE, TriggerModeEnum.Scroll); }
            set
            {
                parameterSvc.SetParameterValue(parentDriveIpAddress, SCOPE_MODE, ((uint)value).ToString());
                // Reads the mode back from the drive rather than using value, so the time-tick
                // reset follows what the drive actually accepted.
                if (TriggerMode == TriggerModeEnum.Scroll)
                {
                    // Scroll mode always runs on the 1 ms tick; this setter already recalculates
                    // the rate, and the call below repeats it.
                    TimeTick = TimeTickEnum._1_ms;
                }
                CalculateSampleRate();
            }
        }

        public TriggerDirectionEnum TriggerDirection
        {
            get { return ParseEnum<TriggerDirectionEnum>(parentDriveIpAddress, SCOPE_TRIGGER_DIRECTION, TriggerDirectionEnum.FallingThenRising); }
            set { parameterSvc.SetParameterValue(parentDriveIpAddress, SCOPE_TRIGGER_DIRECTION, ((uint)value).ToString()); }
        }

        public float TriggerLevel
        {
            get { return float.Parse(GetParameterValue(parentDriveIpAddress, SCOPE_TRIGGER_LEVEL)); }
            set { parameterSvc.SetParameterValue(parentDriveIpAddress, SCOPE_TRIGGER_LEVEL, value.ToString()); }
        }

        public uint TriggerOffset
        {
            get { return uint.Parse(GetParameterValue(parentDriveIpAddress, SCOPE_TRIGGER_OFFSET)); }
            set { parameterSvc.SetParameterValue(parentDriveIpAddress, SCOPE_TRIGGER_OFFSET, value.ToString()); }
        }

        public uint TriggerSource
        {
            get { return uint.Parse(GetParameterValue(parentDriveIpAddress, SCOPE_TRIGGER_SOURCE)); }
            set { parameterSvc.SetParameterValue(parentDriveIpAddress, SCOPE_TRIGGER_SOURCE, value.ToString()); }
        }

        public List<uint> TriggerSourceNumbers
        {
            get
            {
                // Filled on first use; an empty list is also rebuilt when the drive reports zero
                // channels.
                if (triggerSourceNumbers.Count == 0)
                {
                    SetupTriggerSourceNumbers();
                }

                return triggerSourceNumbers;
            }
        }

        public bool UseFastSampleRate
        {
            get { return useFastSampleRate; }
            set
            {
                useFastSampleRate = value;
                CalculateSampleRate();
            }
        }

        public ScopeSamplingAndTriggerManager(IPAddress parentDriveIpAddress, IDriveParameterService1 parameterSvc)
        {
            this.parentDriveIpAddress = parentDriveIpAddress;
            this.parameterSvc = parameterSvc;
            // 4096 samples is written to the drive every time a manager is created.
            SampleNumber = 4096;
            CalculateSampleRate();
        }

        /// <summary>
        /// Scroll mode: the rate equals the sampling number in ms, e.g. 5 channels on the 1 ms tick
        /// gives SamplingNumber 3 and 3 ms per sample. Other modes use SamplingNumber 1, so on a
        /// non-1 ms tick the rate is 1 / stack kHz, e.g. 4 kHz gives 0.25 ms.
        /// </summary>
        private void CalculateSampleRate()
        {
            try
            {
                if (TriggerMode == TriggerModeEnum.Scroll)
                {
                    if (UseFastSampleRate)
                    {
                        SamplingNumber = 1;
                    }
                    else
                    {
                        if (TimeTick == TimeTickEnum._1_ms)
                        {
                            // Channel counts outside 1 to 7 match no case and leave the drive's
                            // current sampling number unchanged.
                            switch (NoOfChannels)
                            {
                                case 1:
                                case 2:
                                    SamplingNumber = 1;
                                    break;
                                case 3:
                                case 4:
                                    SamplingNumber = 2;
                                    break;
                                case 5:
                                case 6:
                                    SamplingNumber = 3;
                                    break;
                                case 7:
                                    SamplingNumber = 4;
                                    break;
                            }
                        }
                    }
                    SampleRateInMs = SamplingNumber;
                }
                else
                {
                    SamplingNumber = 1;
                    if (TimeTick == TimeTickEnum._1_ms)
                    {
                        SampleRateInMs = SamplingNumber;
                    }
                    else
                    {
                        // Division by a zero stack frequency throws and is swallowed by the catch
                        // below, leaving SampleRateInMs at its previous value.
                        SampleRateInMs = SamplingNumber / StackFrequencykHz;
                    }
                }
            }
            catch
            { }

        }

        private string GetParameterValue(IPAddress ipAddress, long tag)
        {
            var parameterValueInfo = parameterSvc.GetParameterValueInfo(ipAddress, tag);
            return parameterValueInfo.Value;
        }

        private T ParseEnum<T>(IPAddress ipAddress, long tag, T failValue)
        {
            try
            {
                var parameterValueInfo = parameterSvc.GetParameterValueInfo(ipAddress, tag);
                // Drive values come with spaces where the enum names have underscores, so they are
                // mapped before Enum.Parse.
                var value = parameterValueInfo.Value.Replace(" ", "_");
                return (T)Enum.Parse(typeof(T), value);
            }
            catch
            {
                // Any read or parse failure returns the caller's default instead of throwing.
                return failValue;
            }

        }

        private void SetupTriggerSourceNumbers()
        {
            triggerSourceNumbers.Clear();
            for (uint i = 1; i <= NoOfChannels; i++)
            {
                triggerSourceNumbers.Add(i);
            }

            // Keeps the trigger source inside the new channel range by falling back to channel 1.
            if (TriggerSource > NoOfChannels)
            {
                TriggerSource = 1;
            }
        }
    }
}
