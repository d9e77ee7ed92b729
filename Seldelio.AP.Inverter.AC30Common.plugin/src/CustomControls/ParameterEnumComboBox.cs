/*
 * Drop-down of parameters that shows each item's Name and selects by Id. Whenever the selected
 * item changes, it republishes the selected soft enum parameter's option list through
 * ListViewItemSource. Selection tracking starts in the constructor, is dropped on Unloaded and is
 * restored on Loaded. The flag records whether the handler is currently attached, so it is never
 * added twice.
 */
using Seldelio.AP.Common.SoftParameters;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Seldelio.Common.Constants;
using System.ComponentModel;

namespace Seldelio.AP.Inverter.AC30Common.plugin.CustomControls
{
    public class ParameterEnumComboBox : CustomComboBox
    {
        public ParameterEnumComboBox()
        {
            DisplayMemberPath = "Name";
            SelectedValuePath = "Id";

            // The descriptor is keyed on CustomComboBox so that the base type's SelectedItem
            // changes are observed. The flag is set at once so the first Loaded does not attach a
            // second handler.
            DependencyPropertyDescriptor dependencyPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(Selector.SelectedItemProperty, typeof(CustomComboBox));
            dependencyPropertyDescriptor.AddValueChanged(this, OnSelectedItemChanged);
            _isSelectedItemTracked = true;

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private bool _isSelectedItemTracked;

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!_isSelectedItemTracked)
            {
                DependencyPropertyDescriptor.FromProperty(Selector.SelectedItemProperty, typeof(CustomComboBox)).AddValueChanged(this, OnSelectedItemChanged);
                _isSelectedItemTracked = true;
                // Runs the handler once so a selection change made while detached still refreshes
                // the list.
                OnSelectedItemChanged(this, EventArgs.Empty);
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_isSelectedItemTracked)
            {
                // Detaching here means an unloaded control receives no selection callbacks.
                DependencyPropertyDescriptor.FromProperty(Selector.SelectedItemProperty, typeof(CustomComboBox)).RemoveValueChanged(this, OnSelectedItemChanged);
                _isSelectedItemTracked = false;
            }
        }

        /// <summary>
        /// Each item is wrapped in a CustomComboBoxItem so that focusing an item selects it.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new CustomComboBoxItem();
        }

        /// <summary>
        /// Only an ISoftParameterEnum selection refreshes ListViewItemSource, split on the soft
        /// parameter delimiter; a null or other selection keeps the previous list.
        /// </summary>
        private void OnSelectedItemChanged(object sender, EventArgs args)
        {
            ISoftParameterEnum softParameter = SelectedItem as ISoftParameterEnum;

            if (softParameter != null)
            {
                ListViewItemSource = softParameter.EnumList.Split(SoftParameter.SoftParameterEnumDelimiter).ToList();
            }
        }
    }
}
