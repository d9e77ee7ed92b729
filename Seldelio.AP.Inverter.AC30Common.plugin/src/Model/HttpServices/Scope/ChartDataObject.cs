using Seldelio.AP.Common.Scope;
using System;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.Scope
{
    public class ChartDataObject : IChartDataObject
    {
        /// <summary>
        /// Nullable so a sample can carry a timestamp with no value.
        /// </summary>
        public float? Value { get; set; }
        public TimeSpan TimeStamp { get; set; }

        public override string ToString()
        {
            return TimeStamp.ToString() + " : " + Value.ToString();
        }
    }
}
