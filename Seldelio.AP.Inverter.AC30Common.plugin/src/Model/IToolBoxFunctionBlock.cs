/*
 * A read-only contract for a toolbox function block. It gives the block's type, name, description
 * and instance count, its input and output pins as wrapped nodes, and its child data element
 * nodes.
 */
using System.Collections.Generic;
using Seldelio.AP.Common;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    public interface IToolBoxFunctionBlock
    {
        string FunctionBlockType { get; }
        string Name { get; }
        string Description { get; }
        int NoOfInstances { get; }

        List<INameOverrideWrapper> InputPins { get; }
        List<INameOverrideWrapper> OutputPins { get; }
        
        List<IDataElementNode6> ChildDataElementNodes { get; }
    }
}
