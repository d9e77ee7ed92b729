using System;
using System.Collections.Generic;

using Seldelio.AP.Common.Scope;

namespace Seldelio.AP.AC30Device.plugin.Model.Scope
{
    /// <summary>
    /// Setup interface for the scope, where the channels can be configured
    /// </summary>
    public interface IScopeFWSetup : IDisposable
    {
        /// <summary>
        /// Event to get notified when the channel setup changes.
        /// </summary>
        event EventHandler<ChannelChangedEventArgs> ChannelSetupChanged;

        /// <summary>
        /// Gets or sets the channel count of the Scope.
        /// </summary>
        uint ChannelCount { get; set; }
        /// <summary>
        /// Gets the scopeChannel information
        /// </summary>
        /// <remarks>
        /// The key of the Dictionary is the channel number.
        /// </remarks>
        Dictionary<int, IScopeChannel> Channels { get; }

        /// <summary>
        /// Gets or sets the TriggerMode
        /// </summary>
        TriggerModeEnum TriggerMode { get; set; }

        /// <summary>
        /// Gets or sets the TriggerDirection
        /// </summary>
        TriggerDirectionEnum TriggerDirection { get; set; }

        /// <summary>
        /// Gets or sets the TimeTick
        /// </summary>
        TimeTickEnum TimeTick { get; set; }

        /// <summary>
        /// Gets or sets the Sampling Number
        /// </summary>
        uint SamplingNumber { get; set; }
        /// <summary>
        /// Gets or sets the Trigger Source
        /// </summary>
        uint TriggerSource { get; set; }
        /// <summary>
        /// Gets or sets the Trigger Level
        /// </summary>
        decimal TriggerLevel { get; set; }
        /// <summary>
        /// Gets or sets the Trigger Offset
        /// </summary>
        uint TriggerOffset { get; set; }
        /// <summary>
        /// Gets the Stack Frequency in kHz
        /// </summary>
        decimal StackFrequencykHz { get; }
        /// <summary>
        /// Gets the Offset Hex
        /// </summary>
        uint OffsetHex { get; }

        /// <summary>
        /// Reads the values from the drive
        /// </summary>
        void ReadValuesFromDrive();
        /// <summary>
        /// Writes the values to the drive
        /// </summary>
        void WriteValuesToDrive();      
    }
}
