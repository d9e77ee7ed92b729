using System;
using System.Collections.Generic;
using System.Linq;
using Seldelio.AP.Common;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Data;
using _3S.CoDeSys.Core; // To get PrimaryProject

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    /// <summary>
    /// Tracks data element nodes whose value differs from their original, exposes them grouped by
    /// Path for the UI, and marks the primary project dirty when a parameter first changes.
    /// </summary>
    public class ParameterChangeManager : IParameterChangeManager3, IDisposable
    {
        public event EventHandler ParameterValueChange;
        public bool PendingParameterWrites { get { return changedParametersInternal.Count > 0; } }

        public ParameterChangeManager(IParameterSetProvider parameterSetProvider)
        {
            this.parameterSetProvider = parameterSetProvider;
            InitialiseChangedParameters();
        }

        /// <summary>
        /// Skips subscription, so the caller must call InitialiseChangedParameters later or no
        /// changes are tracked.
        /// </summary>
        public ParameterChangeManager(IParameterSetProvider parameterSetProvider, bool delayInitialisation)
        {
            this.parameterSetProvider = parameterSetProvider;
        }
        

        /// <summary>
        /// Analyses the Parameter and Setting Repositories to find the DataElementNode elements 
        /// These nodes are bound as objects with the ParameterChangeManager so we can track if a value has changed 
        /// and display this change to the user so they can undo the changes if needed.
        /// Each of these nodes has an event which fires onChanged, when this event fires we analyse the item to see if it has changed
        /// If it has we add it to a list which is bound to a user control which displays the information and the user can undo the change.
        /// </summary>
        public void InitialiseChangedParameters()
        {
            foreach (var item in parameterSetProvider.GetDataElements())
            {
                // Only one level of children is subscribed; a parent with children is never
                // subscribed itself.
                if (item.HasChildren)
                {
                    if (item.Children != null)
                    {
                        foreach (var child in item.Children)
                        {
                            // One rule is all child items should be IDataElementNode
                            SetUpChangedEvent(child);
                        }
                    }
                }
                else
                {
                    SetUpChangedEvent(item);
                }
            }          
        }

        public void AddChangedEventForDataElementNode(IDataElementNode node)
        {
            if (node.HasChildren)
            {
                if (node.Children != null)
                {
                    foreach (var child in node.Children)
                    {
                        // One rule is all child items should be IDataElementNode
                        SetUpChangedEvent(child);
                    }
                }
            }
            else
            {
                SetUpChangedEvent(node);
            }
        }

        public void RemoveChangedEventForDataElementNode(IDataElementNode node)
        {
            if (node.HasChildren)
            {
                if (node.Children != null)
                {
                    foreach (var child in node.Children)
                    {
                        // One rule is all child items should be IDataElementNode
                        RemoveChangedEvent(child);
                    }
                }
            }
            else
            {
                RemoveChangedEvent(node);
            }
        }

        // Items which should not set the dirty tag (resets usually) - just set to long so we can configure in the future
        List<long> isDirtyTagExclusions = new List<long>() { 1186, 1001, 1144, 1145, 1146, 1158, 1159, 1160, 1161, 1162, 1163, 1164,
            1165, 1167, 1168, 1169, 1170, 1171, 1755, 1762};

        /// <summary>
        /// Sets up a property changed event for the node
        /// </summary>
        private void SetUpChangedEvent(IDataElementNode node)
        {
            // Nodes without IHasValueChanged are neither tracked nor subscribed.
            IHasValueChanged hasValueChangedInterface = node as IHasValueChanged;

            if (hasValueChangedInterface != null)
            {
                // Nodes already changed when subscribed are listed at once, without marking the
                // project dirty.
                if (hasValueChangedInterface.ValueChanged)
                {
                    // sometime we might receive multipe events, just don't add it to the ObservableCollection if present.
                    if (!changedParametersInternal.Contains(node))
                    {
                        changedParametersInternal.Add(node);
                    }
                }


                // Using the DataElementNode we are getting notified of a value change
                node.PropertyChanged += new PropertyChangedEventHandler(node_PropertyChanged);
            }
        }

        /// <summary>
        /// We primarily rely on a value change, but in doing so the repository property won't be notified of a value change
        /// these properties convert between a user value and a drive value.
        /// Therefore we also need to listen to property changed events on the parameters within the repository - we then check
        /// if the value has changed, and if it has we add it to the list which is bound to the UI
        /// </summary>
        private void node_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Both names are handled because a converted value may raise only one of them.
                if (e.PropertyName == "Value" || e.PropertyName == "ValueChanged")
                {
                    IDataElementNode datanode = sender as IDataElementNode;
                    if (datanode != null)
                    {
                        IHasValueChanged hasValueChangedInterface = datanode as IHasValueChanged;

                        // This is the main logic to get the correct changed items bound
                        if (hasValueChangedInterface != null)
                        {
                            // The main event we use to identify a change is the value changed
                            if (hasValueChangedInterface.ValueChanged)
                            {
                                // if the value has changed and its not contained in the list
                                // we add it to the Observable Collection
                                if (!changedParametersInternal.Contains(datanode))
                                {
                                    // The project is only marked dirty when a node first enters
                                    // the list, so repeated edits of an already changed node do
                                    // not call SetDirty again.
                                    changedParametersInternal.Add(datanode);

                                    // Set the isDirty tag in the project settings.
                                    try
                                    {
                                        // Parameters in the exclusion list are tracked as changed
                                        // but never mark the project dirty.
                                        if (!isDirtyTagExclusions.Contains(datanode.ParameterId))
                                        {
                                            SystemInstances.Engine.Projects.PrimaryProject.SetDirty();
                                        }
                                    }
                                    catch { }
                                }
                            }
                            else
                            {
                                // Else the value hasn't changed so check remove the item from the list
                                // we add it to the Observable Collection is present
                                try
                                {
                                    if (changedParametersInternal.Contains(datanode))
                                    {
                                        changedParametersInternal.Remove(datanode);
                                    }
                                }
                                catch
                                {

                                }
                            }
                        }
                    }

                    // Raised for every Value or ValueChanged notification, whether or not the list
                    // changed.
                    if (ParameterValueChange != null)
                        ParameterValueChange(this, new EventArgs());
                }
            }
            catch
            {
                // Not really sure why we are getting an hresult error from this event, strange
                // but no issue its the RX / TX registers that are raising this event.
                // Checked, no exceptions seen
            }
        }


        /// <summary>
        /// Maintains a list of all of the changed nodes
        /// </summary>
        private ObservableCollection<IDataElementNode> changedParametersInternal = new ObservableCollection<IDataElementNode>();

        /// <summary>
        /// Exposes setting and parameters nodes that have changed
        /// To be bound to the user interface using IDataElementNode
        /// </summary>
        public ObservableCollection<IDataElementNode> ChangedParametersInternal
        {
            // This is the same collection instance throughout; Clear is used rather than replacing
            // it, so bindings and the view below stay attached.
            get
            {
                return changedParametersInternal;
            }
        }

        /// <summary>
        /// CollectionVeiwSource instance to enable grouping
        /// </summary>
        private CollectionViewSource changedParameters = null;

        /// <summary>
        /// Exposes the CollectionVeiwSource object so the UI can bind to the value
        /// </summary>
        public CollectionViewSource ChangedParameters
        {
            get
            {
                // Created once on first access; grouping uses the nodes' Path property.
                if (changedParameters == null)
                {
                    changedParameters = new CollectionViewSource();
                    changedParameters.Source = this.ChangedParametersInternal;
                    PropertyGroupDescription groupDescription = new PropertyGroupDescription("Path");
                    changedParameters.GroupDescriptions.Add(groupDescription);
                }

                return changedParameters;
            }
        }

        private IParameterSetProvider parameterSetProvider;

        /// <summary>
        /// Undo a value change event reverting the value to its orignal value
        /// The onchanged event in the DataElementNode will call OnPropertyChanged this will lastly
        /// call back to node_PropertyChanged which will handle the logic to remove this item from the list.
        /// Because we are changing the value back the HasChanged method should indicate that the value has not changed.
        /// </summary>
        public void UndoChange(IDataElementNode dataElementNode)
        {
            if (dataElementNode != null)
            {
                if (dataElementNode.HasChildren)
                {
                    if (dataElementNode.Children != null)
                    {
                        // Children are restored unconditionally, so unchanged children are
                        // assigned their own original value.
                        foreach (var child in dataElementNode.Children)
                        {
                            // One rule is all child items should be IDataElementNode
                            child.Value = child.OriginalValue;
                        }
                    }
                }
                else
                {
                    // The cast throws for nodes lacking IHasValueChanged. Removal from the list
                    // happens through node_PropertyChanged once the restored value raises a
                    // notification.
                    if (((IHasValueChanged)dataElementNode).ValueChanged) // Might not need to pass in with is parent and check if its true, lets see when it has use cases
                    {
                        dataElementNode.Value = dataElementNode.OriginalValue;
                    }
                }
            }
        }

        /// <summary>
        /// Undo Parameter changes
        /// </summary>
        /// <remarks>Provide method to reset settings and parameter changes on device connect</remarks>
        public void ResetParameterChanges()
        {
            if (parameterSetProvider != null)
            {
                // Only top-level elements are reset, yet the list is cleared entirely, so changed
                // children stay changed without being listed.
                foreach (var item in parameterSetProvider.GetDataElements())
                {
                    (item as IHasValueChanged).SetOriginalValueToValue();
                }

                ChangedParametersInternal.Clear();
            }
        }

        public void SetValueAndResetChange(long parameterId, object parameterValue)
        {
            var parameterDataElement = parameterSetProvider.GetDataElement(parameterId);

            if (parameterDataElement != null)
            {
                // Setting the value may trigger node_PropertyChanged and add the node before its
                // original is reset, so the explicit removal below is needed.
                parameterDataElement.Value = parameterValue;
                (parameterDataElement as IHasValueChanged).SetOriginalValueToValue();

                if (ChangedParametersInternal.Contains(parameterDataElement))
                    ChangedParametersInternal.Remove(parameterDataElement);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        // The dispose pattern https://msdn.microsoft.com/en-us/library/b1yfkh5e%28v=vs.110%29.aspx
        private void Dispose(bool disposing)
        {
            // Unsubscribing needs the provider, so it must run before the reference is cleared.
            try
            {
                // remove the event listeners we have added to settings and parameters
                RemoveChangedEvents();
            }
            catch
            {
                // don't die
            }

            // finally release the reference to the parameterSetProvider
            this.parameterSetProvider = null;

        }

        /// <summary>
        /// Removes the Changed event listener from all settings and parameters 
        /// </summary>
        public void RemoveChangedEvents()
        {
            if (parameterSetProvider != null)
            {
                foreach (var item in parameterSetProvider.GetDataElements())
                {
                    if (item.HasChildren)
                    {
                        if (item.Children != null)
                        {
                            foreach (var child in item.Children)
                            {
                                // One rule is all child items should be IDataElementNode
                                RemoveChangedEvent(child);
                            }
                        }
                    }
                    else
                    {
                        RemoveChangedEvent(item);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the Changed event listener from the node
        /// </summary>
        private void RemoveChangedEvent(IDataElementNode node)
        {
            IHasValueChanged hasValueChangedInterface = node as IHasValueChanged;

            if (hasValueChangedInterface != null)
            {
                // Changed nodes are added to the list even while being unsubscribed, so the list
                // keeps them after removal.
                if (hasValueChangedInterface.ValueChanged)
                {
                    // sometime we might receive multiple events, just don't add it to the ObservableCollection if present.
                    if (!changedParametersInternal.Contains(node))
                    {
                        changedParametersInternal.Add(node);
                    }
                }


                // Using the DataElementNode we are getting notified of a value change
                node.PropertyChanged -= node_PropertyChanged;
            }
        }
    }
}
