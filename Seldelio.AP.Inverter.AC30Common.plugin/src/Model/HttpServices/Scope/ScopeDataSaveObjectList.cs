using Seldelio.AP.Common.Scope;
using System;
using System.Collections.Generic;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.Scope
{
    /// <summary>
    /// XML document layout for a saved scope capture, holding the channel setup followed by one
    /// data series per channel in the same order.
    /// </summary>
    [Serializable]
    public class ScopeDataSaveObjectList
    {
        public List<ScopeChannel> ScopeChannels { get; set; }
        public List<ScopeDataSaveObject> ScopeDataList { get; set; }
        public ScopeDataSaveObjectList()
        {
            this.ScopeDataList = new List<ScopeDataSaveObject>();

            this.ScopeChannels = new List<ScopeChannel>();
        }

        public void Add(ScopeDataSaveObject chartDataSaveObject)
        {
            this.ScopeDataList.Add(chartDataSaveObject);
        }

        public void AddChannelSetup(IEnumerable<IScopeChannel> scopeChannels)
        {
            foreach (IScopeChannel channel in scopeChannels)
            {
                // Throws InvalidCastException for any channel that is not a concrete ScopeChannel,
                // because XmlSerializer needs the concrete type.
                this.ScopeChannels.Add((ScopeChannel)channel);
            }
        }

        /// <summary>
        /// Clears only the captured data; ScopeChannels is left unchanged.
        /// </summary>
        public void Clear()
        {
            this.ScopeDataList.Clear();
        }
    }


    [Serializable]
    public class ScopeDataSaveObject
    {
        /// <summary>
        /// Time values are stored as TimeSpan ticks, so 1 ms is stored as 10000.
        /// </summary>
        public List<long> xValues { get; set; }
        /// <summary>
        /// Holds one entry per xValues entry at the same position; a null value is allowed.
        /// </summary>
        public List<float?> yValues { get; set; }
        public ScopeDataSaveObject()
        {
            xValues = new List<long>();
            yValues = new List<float?>();
        }
    }
}
