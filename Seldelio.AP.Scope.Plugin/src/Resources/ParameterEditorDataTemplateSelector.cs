using System;
using System.Windows;
using System.Windows.Controls;
using _3S.CoDeSys.DeviceObject;
using Seldelio.AP.Common;

namespace Seldelio.AP.Scope.Plugin.Resources
{
    /// <summary>
    /// Selects a WPF DataTemplate for parameter editor rows based on the parameter's base type.
    /// Templates are selected by comparing the IDataElement.BaseType with known type names
    /// and returning the corresponding DataTemplate provided via the public properties.
    /// </summary>
    public class ParameterEditorDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>Default template for numeric/real types.</summary>
        public DataTemplate RealDataTemplate { get; set; }

        // <summary>Template for boolean types.</summary>
        public DataTemplate BoolDataTemplate { get; set; }
        
        /// <summary>IP address editable template.</summary>
        public DataTemplate IpAddressDataTemplate { get; set; }

        /// <summary>IP address read-only template.</summary>
        public DataTemplate IpAddressDataTemplateReadOnly { get; set; }
        
        /// <summary>Enum editable template.</summary>
        public DataTemplate EnumDataTemplate { get; set; }

        /// <summary>Array type editable template.</summary>
        public DataTemplate ArrayDataTemplate { get; set; }

        /// <summary>custom types array editable template.</summary>
        public DataTemplate ArrayTypeDataTemplate { get; set; }

        /// <summary>custom types array read-only template.</summary>
        public DataTemplate ArrayTypeDataTemplateReadOnly { get; set; }

        /// <summary>Bitfield editable template.</summary>
        public DataTemplate BitFieldTypeDataTemplate { get; set; }

        // <summary>Parent-type template.</summary>
        public DataTemplate ParentDataTemplate { get; set; }

        // <summary>Time type template.</summary>
        public DataTemplate TimeTypeDataTemplate { get; set; }

        // <summary>Preference type template.</summary>
        public DataTemplate PrefDataTemplate { get; set; }

        // <summary>Default read-only template used when no type-specific template matches.</summary>
        public DataTemplate DefaultDataTemplateReadOnly { get; set; }

        // <summary>Template used for read only parameters.</summary>
        public DataTemplate ReadOnlyTemplate { get; set; }

        // <summary>Check where user wants readonly parameters hidden.</summary>
        public bool HideReadOnlyParameters { get; set; }

        // <inheritdoc />
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            try {
                var itemContainer = container as FrameworkElement;
                var dataElementNode = item as IDataElementNode;

        
                // Templates are only picked for items shown inside a ContentPresenter whose data
                // element declares a base type; any other item gets null, which leaves the choice
                // to WPF.
                if ( itemContainer != null && item != null && itemContainer is ContentPresenter && dataElementNode.DataElement.HasBaseType){
                    var contentControl = ((ContentPresenter)itemContainer).Content as FrameworkElement;
                    // Type names are compared upper-cased, so "dword" and "DWord" both reach the
                    // DWORD case.
                    switch (dataElementNode.DataElement.BaseType.ToUpperInvariant())
                    {
                        case "WORD":
                        case "UINT":
                        case "DINT":
                        case "REAL":
                        case "DWORD":
                        case "LREAL":
                        case "USINT":
                        case "INT":
                            // An unassigned template property does not return null here; it breaks
                            // out of the switch, and null is returned at the end.
                            if (RealDataTemplate != null) return RealDataTemplate;
                            break;
                        case "BOOL":
                            if (BoolDataTemplate != null) return BoolDataTemplate;
                            break;
                        case "UDINT":
                            // UDINT uses the same template as the other numeric types even though
                            // it has its own case.
                            if (RealDataTemplate != null) return RealDataTemplate;
                            break;
                        default:
                            // Any type not listed above, including strings and structures, gets
                            // the read-only default, which may itself be null if never assigned.
                            return DefaultDataTemplateReadOnly;
                    }
                }
            } catch{ }
            // Any exception thrown while inspecting the item, for instance when it is not an
            // IDataElementNode, is swallowed and ends here with null.
            return null;
        }
    }
}
