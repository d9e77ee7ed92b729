/*
 * Chooses a WPF DataTemplate for each item by first testing flags on an IDataElementNode
 * (bitfield, IP address, pref, children) and then matching its upper-cased base type name. The
 * templates come in through settable properties and are only read here, never created. Each check
 * returns only when its template is non-null; otherwise control drops to the next check. Anything
 * left unmatched, including some editable nodes, ends at DefaultDataTemplateReadOnly.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Seldelio.AP.Common;
using _3S.CoDeSys.DeviceObject;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Resources
{
    /// <summary>
    /// The order of checks sets precedence: bitfield, IP address, pref, children, ARRAY base type,
    /// then other base types. Every template is optional, and a null template lets selection fall
    /// through to the next check.
    /// </summary>
    public class ParameterValueTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Templates ending in ReadOnly are used only when node.IsReadOnly is true.
        /// RealDataTemplate, BoolDataTemplate, EnumDataTemplate, ArrayDataTemplate and
        /// PrefDataTemplate have no read-only pair and are used regardless of mode, or in the case
        /// of Real, Bool and Enum, only for editable nodes.
        /// </summary>
        public DataTemplate StringDataTemplate { get; set; }
        public DataTemplate StringDataTemplateReadOnly { get; set; }
        public DataTemplate HexByteDataTemplate { get; set; }
        public DataTemplate HexByteDataTemplateReadOnly { get; set; }
        public DataTemplate HexWordDataTemplate { get; set; }
        public DataTemplate HexWordDataTemplateReadOnly { get; set; }
        public DataTemplate HexDWordDataTemplate { get; set; }
        public DataTemplate HexDWordDataTemplateReadOnly { get; set; }
        public DataTemplate RealDataTemplate { get; set; }
        public DataTemplate BoolDataTemplate { get; set; }
        public DataTemplate IpAddressDataTemplate { get; set; }
        public DataTemplate IpAddressDataTemplateReadOnly { get; set; }
        public DataTemplate EnumDataTemplate { get; set; }
        public DataTemplate ArrayDataTemplate { get; set; }
        public DataTemplate ArrayTypeDataTemplate { get; set; }
        public DataTemplate ArrayTypeDataTemplateReadOnly { get; set; }
        public DataTemplate BitFieldTypeDataTemplate { get; set; }
        public DataTemplate BitFieldTypeDataTemplateReadOnly { get; set; }
        public DataTemplate ParentDataTemplate { get; set; }
        public DataTemplate IecDateTimeTypeDataTemplate { get; set; }
        public DataTemplate IecDateTimeTypeDataTemplateReadOnly { get; set; }
        public DataTemplate IecTimeTypeDataTemplate { get; set; }
        public DataTemplate IecTimeTypeDataTemplateReadOnly { get; set; }
        public DataTemplate PrefDataTemplate { get; set; }
        /// <summary>
        /// The fallback for every unmatched path. If it is itself left null, SelectTemplate returns
        /// null for those items.
        /// </summary>
        public DataTemplate DefaultDataTemplateReadOnly { get; set; }


        /// <summary>
        /// The container is cast only so it can be null-checked; no template or resource is looked
        /// up from it.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;
            Seldelio.AP.Common.IDataElementNode node = item as Seldelio.AP.Common.IDataElementNode;
            // A non-node item, or a container that is not a FrameworkElement, always gets the
            // read-only default.
            if (node == null || element == null)
            {
                return DefaultDataTemplateReadOnly;
            }

            // Bitfield wins over every other check, even when the node also has children or an
            // ARRAY base type.
            if (node.IsBitfield)
            {
                // Because of the else-if, a read-only bitfield whose read-only template is null
                // gets the editable BitFieldTypeDataTemplate instead. If both are null the node
                // continues to the IP address check.
                if (node.IsReadOnly && BitFieldTypeDataTemplateReadOnly != null)
                {
                    return BitFieldTypeDataTemplateReadOnly;
                }
                else if (BitFieldTypeDataTemplate != null)
                {
                    return BitFieldTypeDataTemplate;
                }
            }

            // The IP address flag counts only for nodes implementing IHasIsIpAddress. Read-only
            // and editable nodes each use only their own template, with no crossover.
            if (node is IHasIsIpAddress)
            {
                // A node whose IP address template for its mode is null continues on to the pref
                // and children checks.
                if (((IHasIsIpAddress)node).IsIpAddress)
                {
                    if (node.IsReadOnly)
                    {
                        if (IpAddressDataTemplateReadOnly != null)
                        {
                            return IpAddressDataTemplateReadOnly;
                        }
                    }
                    else
                    {
                        if (IpAddressDataTemplate != null)
                        {
                            return IpAddressDataTemplate;
                        }
                    }
                }
            }

            // Pref is tested after the IP address check, so a node that is both IP address and
            // pref gets the IP template when one is set.
            if (node is IHasIsPref)
            {
                if (((IHasIsPref)node).IsPref)
                {
                    // One pref template serves both read-only and editable nodes.
                    if (PrefDataTemplate != null)
                    {
                        return PrefDataTemplate;
                    }
                }
            }

            // Any node with children takes the array-type template before its base type is
            // examined.
            if (node.HasChildren)
            {
                // If the template for the node's mode is null, the node is matched by its base
                // type below, so an array-like node may then get ArrayDataTemplate or a scalar
                // template.
                if (node.IsReadOnly)
                {
                    if (ArrayTypeDataTemplateReadOnly != null)
                    {
                        return ArrayTypeDataTemplateReadOnly;
                    }
                }
                else
                {
                    if (ArrayTypeDataTemplate != null)
                    {
                        return ArrayTypeDataTemplate;
                    }
                }
            }

            // A node without a base type ends at the read-only default.
            if (node.DataElement.HasBaseType)
            {
                // Uppercased so every comparison below ignores case. StartsWith also catches sized
                // or dimensioned forms such as STRING(80) or ARRAY[..] OF.
                string dataType = node.DataElement.BaseType.ToUpperInvariant();

                // The ARRAY base-type template is chosen regardless of IsReadOnly.
                if (dataType.StartsWith("ARRAY"))
                {
                    // With ArrayDataTemplate null, an ARRAY type matches no later case. For
                    // example "ARRAY[0..3] OF INT" reaches the switch default and gets
                    // DefaultDataTemplateReadOnly.
                    if (ArrayDataTemplate != null)
                    {
                        return ArrayDataTemplate;
                    }
                }

                // Read-only nodes have no enum, numeric or BOOL template, so those types reach the
                // default.
                if (node.IsReadOnly)
                {
                    // A STRING type with a null read-only template still enters the switch below.
                    // A sized form such as "STRING(80)" matches no case there and reaches the
                    // default.
                    if (dataType.StartsWith("STRING"))
                    {
                        if (StringDataTemplateReadOnly != null)
                        {
                            return StringDataTemplateReadOnly;
                        }
                    }
                    // A listed case whose template is null breaks out to the final return, giving
                    // the same result as the default case.
                    switch (dataType)
                    {
                        // Switch cases compare the whole upper-cased name, so only the exact type
                        // names listed here match.
                        case "BYTE":
                            if (HexByteDataTemplateReadOnly != null)
                            {
                                return HexByteDataTemplateReadOnly;
                            }
                            break;
                        case "WORD":
                            if (HexWordDataTemplateReadOnly != null)
                            {
                                return HexWordDataTemplateReadOnly;
                            }
                            break;
                        case "DWORD":
                            if (HexDWordDataTemplateReadOnly != null)
                            {
                                return HexDWordDataTemplateReadOnly;
                            }
                            break;
                        // All three date-like types share one template. TIME has its own.
                        case "DATE":
                        case "DATE_AND_TIME":
                        case "TIME_OF_DAY":
                            if (IecDateTimeTypeDataTemplateReadOnly != null)
                            {
                                return IecDateTimeTypeDataTemplateReadOnly;
                            }
                            break;
                        case "TIME":
                            if (IecTimeTypeDataTemplateReadOnly != null)
                            {
                                return IecTimeTypeDataTemplateReadOnly;
                            }
                            break;
                        default:
                            // Any read-only type not listed here, for example INT or BOOL, gets
                            // the default even though editable nodes of that type have their own
                            // template.
                            return DefaultDataTemplateReadOnly;
                    }

                }
                else
                {
                    // STRING is tested before IsEnum, so a node that is both gets the string
                    // template. Because of the else-if chain, an editable STRING or enum node
                    // whose template is null skips the switch and ends at the final return.
                    if (dataType.StartsWith("STRING"))
                    {
                        if (StringDataTemplate != null)
                        {
                            return StringDataTemplate;
                        }
                    }
                    else if (node.IsEnum)
                    {
                        // Only editable nodes can reach EnumDataTemplate. A read-only enum is
                        // matched by its base type name in the read-only switch.
                        if (EnumDataTemplate != null)
                        {
                            return EnumDataTemplate;
                        }
                    }
                    else
                    {
                        // Reached only by editable nodes that are neither STRING-typed nor flagged
                        // as enum.
                        switch (dataType)
                        {
                            case "BYTE":
                                if (HexByteDataTemplate != null)
                                {
                                    return HexByteDataTemplate;
                                }
                                break;
                            case "WORD":
                                if (HexWordDataTemplate != null)
                                {
                                    return HexWordDataTemplate;
                                }
                                break;
                            case "DWORD":
                                if (HexDWordDataTemplate != null)
                                {
                                    return HexDWordDataTemplate;
                                }
                                break;
                            // All listed integer and real types share RealDataTemplate. Unlisted
                            // types get the read-only default even when the node is editable.
                            case "LREAL":
                            case "INT":
                            case "UINT":
                            case "SINT":
                            case "USINT":
                            case "DINT":
                            case "UDINT":
                            case "REAL":
                                if (RealDataTemplate != null)
                                {
                                    return RealDataTemplate;
                                }
                                break;
                            // BOOL has an editable template only. A read-only BOOL falls to the
                            // read-only switch default.
                            case "BOOL":
                                if (BoolDataTemplate != null)
                                {
                                    return BoolDataTemplate;
                                }
                                break;
                            // The editable date-like cases mirror the read-only ones: DATE,
                            // DATE_AND_TIME and TIME_OF_DAY share one template, and TIME has its
                            // own.
                            case "DATE":
                            case "DATE_AND_TIME":
                            case "TIME_OF_DAY":
                                if (IecDateTimeTypeDataTemplate != null)
                                {
                                    return IecDateTimeTypeDataTemplate;
                                }
                                break;
                            case "TIME":
                                if (IecTimeTypeDataTemplate != null)
                                {
                                    return IecTimeTypeDataTemplate;
                                }
                                break;
                            default:
                                return DefaultDataTemplateReadOnly;
                        }
                    }
                }
            }
            // Also reached when a matched switch case finds its template null, or when an editable
            // STRING or enum node finds its template null.
            return DefaultDataTemplateReadOnly;
        }
    }
}
