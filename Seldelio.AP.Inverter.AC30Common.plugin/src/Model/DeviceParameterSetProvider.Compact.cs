using System.Collections.Generic;
using System.Linq;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    public partial class DeviceParameterSetProvider
    {
        /// <summary>
        /// The tags of the compact parameter set: the comma-separated parameterIds of the device's
        /// CompactParameterSet fragment.
        /// </summary>
        private List<long> GetCompactParameterSetFromXml()
        {
            return CustomItemFragments.Get(GetDevice(false), "compactparameterset")
                .SelectMany(fragment => ((string)fragment.Attribute("parameterIds") ?? string.Empty).Split(','))
                .Where(id => id.Trim().Length > 0)
                .Select(id => long.Parse(id.Trim()))
                .ToList();
        }
    }
}
