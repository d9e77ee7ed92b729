using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using Seldelio.AP.Common;
using Seldelio.AP.Common.SoftParameters;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    /// <summary>
    /// Builds a toolbox function block from a toolbox item, sorting its parameters by Index into
    /// input and output pins. ChildDataElementNodes gets every node that becomes a pin, whether
    /// input or output.
    /// </summary>
    public class ToolBoxFunctionBlock : IToolBoxFunctionBlock
    {
        private string functionBlockType;
        private IDseToolBoxItem dseToolBoxItem;
        private List<INameOverrideWrapper> inputPins = new List<INameOverrideWrapper>();
        private List<INameOverrideWrapper> outputPins = new List<INameOverrideWrapper>();
        private List<IDataElementNode6> childDataElementNodes = new List<IDataElementNode6>();

        public ToolBoxFunctionBlock(IDseToolBoxItem dseToolBoxItem)
        {
            this.dseToolBoxItem = dseToolBoxItem;
            // The block type is the item name turned into a valid identifier by
            // ParameterNameGenerator.
            this.functionBlockType = ParameterNameGenerator.GetName(dseToolBoxItem.Name);


            foreach (var parameterItem in dseToolBoxItem.ParameterChildren.OrderBy(parameterItem => parameterItem.Index))
            {
                var dataElementNode = parameterItem.DataElementNode as IDataElementNode6;

                // Parameters without an IDataElementNode6 give no pin.
                if (dataElementNode == null)
                    continue;


                var nameOverride = new NameOverrideWrapper(dataElementNode, parameterItem.Name, parameterItem.OverrideName, false);


                // A parameter is an output if it is shown as output only, is read-only, or has a
                // read-only write level. Otherwise it is an input.
                var isOutputParameter = (parameterItem.ShowAsOutputOnly || dataElementNode.IsReadOnly ||
                                                 dataElementNode.WriteLevel == WriteLevel.ReadOnly);

                // A parameter with children gets a single whole-value pin only when its display
                // mode is Bitfield or Bitfield_Or_ArrayElements. A parameter without children
                // always gets one pin.
                if (isOutputParameter)
                {
                    if (dataElementNode.HasChildren)
                    {
                        if (dataElementNode.IsBitfield)
                        {
                            if (parameterItem.BitFieldDisplayMode == ArrayBitFieldDisplayMode.Bitfield ||
                                parameterItem.BitFieldDisplayMode == ArrayBitFieldDisplayMode.Bitfield_Or_ArrayElements)
                            {
                                //BitField with no Bitfield elements
                                this.childDataElementNodes.Add(dataElementNode);
                                this.outputPins.Add(nameOverride);
                            }
                        }
                        else
                        {
                            if (parameterItem.ArrayDisplayMode == ArrayBitFieldDisplayMode.Bitfield ||
                                parameterItem.ArrayDisplayMode == ArrayBitFieldDisplayMode.Bitfield_Or_ArrayElements)
                            {
                                this.childDataElementNodes.Add(dataElementNode);
                                this.outputPins.Add(nameOverride);
                            }
                        }


                    }
                    else
                    {
                        this.childDataElementNodes.Add(dataElementNode);
                        this.outputPins.Add(nameOverride);
                    }

                }
                else
                {
                    if (dataElementNode.HasChildren)
                    {
                        if (dataElementNode.IsBitfield)
                        {
                            if (parameterItem.BitFieldDisplayMode == ArrayBitFieldDisplayMode.Bitfield ||
                                parameterItem.BitFieldDisplayMode == ArrayBitFieldDisplayMode.Bitfield_Or_ArrayElements)
                            {
                                //BitField with no Bitfield elements
                                this.childDataElementNodes.Add(dataElementNode);
                                this.inputPins.Add(nameOverride);
                            }
                        }
                        else
                        {
                            if (parameterItem.ArrayDisplayMode == ArrayBitFieldDisplayMode.Bitfield ||
                                parameterItem.ArrayDisplayMode == ArrayBitFieldDisplayMode.Bitfield_Or_ArrayElements)
                            {
                                this.childDataElementNodes.Add(dataElementNode);
                                this.inputPins.Add(nameOverride);
                            }
                        }


                    }
                    else
                    {
                        this.childDataElementNodes.Add(dataElementNode);
                        this.inputPins.Add(nameOverride);
                    }
                }

                // Child pins are made for every mode except Bitfield. So Bitfield_Or_ArrayElements
                // gives both the whole pin and per-child pins.
                if (dataElementNode.HasChildren)
                {
                    var createChildren = false;
                    if (dataElementNode.IsBitfield)
                    {
                        if (parameterItem.BitFieldDisplayMode != ArrayBitFieldDisplayMode.Bitfield)
                        {
                            createChildren = true;
                        }

                    }
                    else
                    {
                        if (parameterItem.ArrayDisplayMode != ArrayBitFieldDisplayMode.Bitfield)
                        {
                            createChildren = true;
                        }
                    }

                    if (createChildren)
                    {
                        foreach (IDataElementNode6 child in dataElementNode.Children)
                        {
                            // Children with an empty visible name get no pin.
                            if (!string.IsNullOrEmpty(child.VisibleName))
                            {
                                var pinName = parameterItem.Name;
                                var overrideName = false;
                                // Bitfield children never take the override name and keep their
                                // own names. Array elements take the parameter name plus
                                // ChildIndex, e.g. "Gain" and index 3 give "Gain3", when
                                // overriding is on.
                                if (!dataElementNode.IsBitfield)
                                {
                                    pinName = parameterItem.Name + child.ChildIndex;
                                    overrideName = parameterItem.OverrideName;
                                }
                                var childNameOverride = new NameOverrideWrapper(child, pinName, overrideName, true);


                                this.childDataElementNodes.Add(child);

                                // Child pins go in the same direction as their parent parameter.
                                if (isOutputParameter)
                                {
                                    this.outputPins.Add(childNameOverride);
                                }
                                else
                                {
                                    this.inputPins.Add(childNameOverride);
                                }

                            }
                        }
                    }

                }
            }
        }

        public string FunctionBlockType { get { return this.functionBlockType; } }
        public string Description { get { return this.dseToolBoxItem.Description; } }
        public string Name { get { return this.dseToolBoxItem.Name; } }
        public int NoOfInstances { get { return this.dseToolBoxItem.NoOfInstances; } }
        public List<INameOverrideWrapper> InputPins { get { return this.inputPins; } }
        public List<INameOverrideWrapper> OutputPins { get { return this.outputPins; } }
        public List<IDataElementNode6> ChildDataElementNodes { get { return this.childDataElementNodes; } }
    }
}
