/*
 * A contract that pairs an IDataElementNode6 with a settable Name string and a child-element flag.
 */
using Seldelio.AP.Common;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    public interface INameOverrideWrapper
    {
        IDataElementNode6 Node { get; set; }
        bool IsChildElement { get; set; }
        string Name { get; set; }
    }
}
