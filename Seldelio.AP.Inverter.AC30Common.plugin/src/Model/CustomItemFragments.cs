using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.DeviceObject;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    /// <summary>
    /// The XML fragments of a device's custom items: each item of "items" holds one fragment as
    /// its "Data", read the way ParameterGroupManager reads the parameter groups.
    /// </summary>
    internal static class CustomItemFragments
    {
        /// <summary>The fragments whose root element has the given name, in any case.</summary>
        public static IEnumerable<XElement> Get(IDeviceObject device, string localName)
        {
            var fragments = new List<XElement>();
            try
            {
                if (device.CustomItems.GetSerializableValue("items") is IEnumerable enumerable)
                {
                    foreach (GenericObject element in enumerable)
                    {
                        XElement xdoc = XElement.Parse(element.GetSerializableValue("Data").ToString());
                        if (xdoc.Name.LocalName.ToLowerInvariant() == localName)
                        {
                            fragments.Add(xdoc);
                        }
                    }
                }
            }
            catch
            {
            }
            return fragments;
        }
    }
}
