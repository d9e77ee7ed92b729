using Seldelio.AP.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    public partial class ParameterDefaultsManager : IParameterDefaultsManager4, IDisposable
    {
        #region class member variables
        private List<IDefault> defaults = new List<IDefault>();
        private List<IDataElementNode6> allDefaultParameters = new List<IDataElementNode6>();
        private IParameterSetProvider parameterSetProvider;
        Dictionary<long, object> valueCache = new Dictionary<long, object>();
        System.Threading.Timer undoTimer = null;
        IDataElementNode6 requiredStack = null;
        private bool initialised = false;
        private bool nonDefaultValueSetByUser = false;
        private bool queryAutoDefaults;
        private bool enableDefaultManager;
        private List<long> excludedParameters = new List<long> { 961, 44, 987, 1178, 1006 }; //P961 (Nominal_Speed), P44 (Motor_Type) P987 (Required_Stack) P1178 (DriveTest_Mode), P1006 (Save)

        #endregion

        #region class constructor

        public ParameterDefaultsManager(IParameterSetProvider parameterSetProvider)
        {            
            EnableDefaultManager = true;
            QueryAutoDefaults = true;
            this.parameterSetProvider = parameterSetProvider;
            GetDefaultsFromXml();
            RemoveNonParameterChildren();
            InitializeDefaults();                  
            SetDataElementDefaultValues();
        }
        #endregion

        #region Public methods

        public void CommitChanges()
        {
            // Parents are committed before children. The last call then raises PropertyChanged for
            // the default-state display.
            foreach (IDefault defaultset in Defaults)
                ((IHasValueChanged)defaultset.ParentParameter).SetOriginalValueToValue();

            foreach (IDataElementNode6 dataElementNode in AllDefaultParameters)
                ((IHasValueChanged)dataElementNode).SetOriginalValueToValue();

            // Fire the PropertyChanged event
            SetDataElementDefaultValues();
        }

        public void CommitChanges(IDataElementNode6 defaultParent, List<IDataElementNode6> childDefaultChangeList)
        {
            ((IHasValueChanged)defaultParent).SetOriginalValueToValue();
            foreach (IDataElementNode6 dataElementNode in childDefaultChangeList)
                ((IHasValueChanged)dataElementNode).SetOriginalValueToValue();
            SetDataElementDefaultValues();
        }

        public void RedoChange(IDataElementNode dataElementNode)
        {
            if (dataElementNode != null)
            {
                // if there are children, redo their values
                if (dataElementNode.HasChildren)
                {
                    if (dataElementNode.Children != null)
                    {
                        foreach (IDataElementNode childDataElementNode in dataElementNode.Children)
                            SetValueFromCache(childDataElementNode);
                    }
                }
                else // redo the value
                {
                    SetValueFromCache(dataElementNode);
                }
            }
        }
       
        public void UndoAllChanges()
        {
            undoChildList = AllDefaultParameters;
            // The undo is deferred by 500 ms on a one-shot timer. Calling undo again before the
            // timer fires replaces the stored timer and the stored list, so only the latest list
            // is restored by the last-created timer's callback.
            undoTimer = new System.Threading.Timer(undoTimer_Tick, System.Windows.Threading.Dispatcher.CurrentDispatcher, 500, System.Threading.Timeout.Infinite);
        }

        List<IDataElementNode6> undoChildList;
        public void UndoAllChanges(IDataElementNode6 defaultParent, List<IDataElementNode6> childDefaultChangeList)
        {    
            undoChildList = childDefaultChangeList;
            undoTimer = new System.Threading.Timer(undoTimer_Tick, System.Windows.Threading.Dispatcher.CurrentDispatcher, 500, System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// This is a one-shot timer callback that runs on a thread-pool thread. The work is sent
        /// back to the dispatcher captured when the undo was requested, because the nodes are bound
        /// to the WPF UI.
        /// </summary>
        private void undoTimer_Tick(object state)
        {
            undoTimer.Dispose();
            undoTimer = null;
            ((System.Windows.Threading.Dispatcher)state).BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                // The manager is switched off during the undo so that restoring a parent value
                // does not write fresh defaults over the children being restored. The previous
                // state is put back afterwards.
                bool defaultmanagerState = EnableDefaultManager;
                EnableDefaultManager = false;

                foreach (var def in Defaults)
                {
                    // Only the Required_Stack parent (987) and the Motor_Type parent (976) are
                    // restored. Each is then committed so it no longer reads as changed.
                    if (def.ParentTag == 987)
                    {
                        // Required_Stack
                        def.ParentParameter.Value = def.ParentParameter.OriginalValue;
                        ((IHasValueChanged)def.ParentParameter).SetOriginalValueToValue();
                    }
                    if (def.ParentTag == 976)
                    {
                        // Motor_Type
                        def.ParentParameter.Value = def.ParentParameter.OriginalValue;
                        ((IHasValueChanged)def.ParentParameter).SetOriginalValueToValue();
                    }
                }

                // Children are restored after their parents. A parent change made while the
                // manager is off only pushes 986 from 987, so the restored child values are not
                // overwritten.
                foreach (var childNode in undoChildList)
                {
                    childNode.Value = childNode.OriginalValue;
                    ((IHasValueChanged)childNode).SetOriginalValueToValue();
                }
                EnableDefaultManager = defaultmanagerState;
                SetDataElementDefaultValues();
            }
           ));
        }

        public void UndoChange(IDataElementNode dataElementNode)
        {
            if (dataElementNode != null)
            {
                // if there are children, undo their values
                if (dataElementNode.HasChildren)
                {
                    if (dataElementNode.Children != null)
                    {
                        foreach (IDataElementNode childDataElementNode in dataElementNode.Children)
                        {
                            AddValueToCache(childDataElementNode);
                            childDataElementNode.Value = childDataElementNode.OriginalValue;
                        }
                    }
                }
                else // undo the value
                {
                    // A leaf is undone and cached only when it has changed. Children of a group
                    // are always cached and reset.
                    if (((IHasValueChanged)dataElementNode).ValueChanged)
                    {
                        AddValueToCache(dataElementNode);
                        dataElementNode.Value = dataElementNode.OriginalValue;
                    }
                }
            }
        }

        private void AddValueToCache(IDataElementNode node)
        {
            // The cache keeps only the latest undone value per parameter id, so redo restores the
            // most recent undo.
            if (!valueCache.ContainsKey(node.ParameterId))
                valueCache.Add(node.ParameterId, node.Value);
            else
                valueCache[node.ParameterId] = node.Value;
        }

        private void SetValueFromCache(IDataElementNode dataElementNode)
        {
            if (dataElementNode != null)
            {
                // A node that was never undone keeps its current value on redo.
                if (valueCache.ContainsKey(dataElementNode.ParameterId))
                    dataElementNode.Value = valueCache[dataElementNode.ParameterId];
            }
        }

        /// <summary>
        /// Initializes all of the Default IDataElementNodes.
        /// </summary>
        private void InitializeDefaults()
        {
            // This runs only once per load. ReInitialise clears the flag after detaching the
            // handlers.
            if (!initialised)
            {
                requiredStack = parameterSetProvider.GetDataElement(987) as IDataElementNode6;

                PopulateChildLookupDictionaries();
                
                // for each Default in our list, get a reference to our actual IDataElementNode
                foreach (IDefault Default in Defaults)
                {
                    // Parents are resolved after the children, through
                    // PopulateChildLookupDictionaries. The handler is removed before it is added
                    // so that a re-initialise never subscribes twice.
                    IDataElementNode6 dataElementNode = parameterSetProvider.GetDataElements().Where(de => de.ParameterId == Default.ParentTag).FirstOrDefault() as IDataElementNode6;
                    if (dataElementNode != null)
                    {
                        // first detach then attach again to be safe
                        dataElementNode.PropertyChanged -= dataElementNode_PropertyChanged;
                        Default.ParentParameter = dataElementNode;
                        dataElementNode.PropertyChanged += dataElementNode_PropertyChanged;
                    }
                }

                initialised = true;
            }
        }

        void dataElementNode_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IDataElementNode node = sender as IDataElementNode;
            if (EnableDefaultManager)
            {
                // If a parent data element node's value has changed, we need to update our child nodes
                if (e.PropertyName == "Value")
                {
                    foreach (IDefault Default in Defaults)
                        if (Default.ParentParameter != null)
                            if (Default.ParentParameter.ParameterId == node.ParameterId)
                            {
                                ParentValueChanged(Default);
                            }
                }
                // ParameterSyncMode changes only propagate the write mode. ValueToWrite changes
                // also notify listeners.
                if (e.PropertyName == "ValueToWrite" || e.PropertyName == "ParameterSyncMode")
                {
                    foreach (IDefault Default in Defaults)
                        if (Default.ParentParameter != null)
                            if (Default.ParentParameter.ParameterId == node.ParameterId)
                            {
                                ParentValueToWriteChanged(Default, e.PropertyName == "ParameterSyncMode");
                            }
                }
            }
            else
            {
                // still need to handle motor type selection
                if (e.PropertyName == "Value")
                {
                    if (node.ParameterId == 987)// Required_Stack
                    {
                        // Required_Stack still pushes its extended stack child while the manager
                        // is disabled. This is the path used during undo.
                        ParentValueChanged(Defaults.Where(d => d.ParentTag == 987).FirstOrDefault());
                    }
                }
            }
        }

        /// <summary>
        /// Handle the updating of Values when a Default is changed
        /// </summary>
        /// <param name="defaultChanged">Default that changed.</param>
        void ParentValueChanged(IDefault defaultChanged)
        {
            if (!EnableDefaultManager)
            {
                // While the manager is off, only the Required_Stack parent still drives its child
                // 986, so the stack selection stays consistent.
                if (defaultChanged.ParentTag == 987)// required stack
                {
                    foreach (IChildValues childValue in defaultChanged.ChildValuesList)
                    {
                        if (defaultChanged.ParentParameter.IsEnum)
                        {
                            IDataElementNode6 dataElementNode = childValue.ChildParameter as IDataElementNode6;
                            if (dataElementNode.ParameterId == 986)// required stack ext
                                childValue.SetValue(defaultChanged.ParentParameter.GetEnumIndex(defaultChanged.ParentParameter.Value));
                        }
                    }
                }
            }
            else
            {
                if (defaultChanged.ParentTag == 987)// required stack
                {
                    // The flag is reset for each change and set when any child already differs
                    // from its default. That child keeps its value and has it committed as the new
                    // original value instead of being overwritten.
                    nonDefaultValueSetByUser = false;
                    foreach (IChildValues childValue in defaultChanged.ChildValuesList)
                    {
                        if (defaultChanged.ParentParameter.IsEnum)
                        {
                            IDataElementNode6 dataElementNode = childValue.ChildParameter as IDataElementNode6;
                            if(!DefaultEqualsValue(dataElementNode))
                            {
                                nonDefaultValueSetByUser = true;
                                ((IHasValueChanged)dataElementNode).SetOriginalValueToValue();
                            }
                            else
                                childValue.SetValue(defaultChanged.ParentParameter.GetEnumIndex(defaultChanged.ParentParameter.Value));

                            // This is a second level. If a child of Required_Stack is itself the
                            // parent of another Default, that Default's children get the same
                            // check-or-default pass. This works for Motor_Type only when
                            // Motor_Type is a child of 987.
                            foreach (IDefault Default in Defaults)
                                if (Default.ParentParameter != null && Default.ParentParameter.ParameterId == dataElementNode.ParameterId)
                                {
                                    IDataElementNode motorTypeParameter = parameterSetProvider.GetDataElement(976);// Motor type

                                    // if normal ac induction motor, don't set values for wound field stuff
                                    if (!(dataElementNode.ParameterId == 985 && dataElementNode.ParameterId == 985 && motorTypeParameter.Value.ToString() == motorTypeParameter.EnumerationValues[0].ToString()))
                                        foreach (IChildValues grandchildValue in Default.ChildValuesList)
                                        {
                                            if (Default.ParentParameter.IsEnum)
                                            {
                                                IDataElementNode6 grandchildNode = grandchildValue.ChildParameter as IDataElementNode6;
                                                if (!DefaultEqualsValue(grandchildNode))
                                                {
                                                    nonDefaultValueSetByUser = true;
                                                    ((IHasValueChanged)grandchildNode).SetOriginalValueToValue();
                                                }
                                                else
                                                    grandchildValue.SetValue(Default.ParentParameter.GetEnumIndex(Default.ParentParameter.Value));
                                            }
                                        }
                                }
                        }
                    }

                    SetDataElementDefaultValues();

                    // With no Motor_Type Default loaded, listeners get every dependent parameter.
                    // Otherwise they get only this parent's direct children.
                    if (Defaults.Where(d => d.ParentTag == 976).FirstOrDefault() == null)
                        // Motor_Type not recognised
                        ChildDefaultValuesChanged?.Invoke(this, new ChildDefaultValueChangedEventArgs(nonDefaultValueSetByUser, defaultChanged.ParentParameter as IDataElementNode6, AllDefaultParameters));
                    else
                        // Motor_Type is recognised
                        ChildDefaultValuesChanged?.Invoke(this, new ChildDefaultValueChangedEventArgs(nonDefaultValueSetByUser, defaultChanged.ParentParameter as IDataElementNode6, GetChildParameters(defaultChanged)));
                }
                else
                {
                    if (defaultChanged.ParentTag == 976)
                    {   
                        // Motor_Type
                        nonDefaultValueSetByUser = false;
                        foreach (IChildValues childValue in defaultChanged.ChildValuesList)
                        {
                            if (defaultChanged.ParentParameter.IsEnum)
                            {
                                IDataElementNode6 dataElementNode = childValue.ChildParameter as IDataElementNode6;
                                if (!DefaultEqualsValue(dataElementNode))
                                {
                                    nonDefaultValueSetByUser = true;
                                    ((IHasValueChanged)dataElementNode).SetOriginalValueToValue();
                                }
                                else
                                    childValue.SetValue(defaultChanged.ParentParameter.GetEnumIndex(defaultChanged.ParentParameter.Value));
                            }
                        }

                        SetDataElementDefaultValues();

                        ChildDefaultValuesChanged?.Invoke(this, new ChildDefaultValueChangedEventArgs(nonDefaultValueSetByUser, defaultChanged.ParentParameter as IDataElementNode6, GetChildParameters(defaultChanged)));
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether [is Default value] [the specified node].
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>
        ///   <c>true</c> if [is Default value] [the specified node]; otherwise, <c>false</c>.
        /// </returns>
        public static bool DefaultEqualsValue(IDataElementNode6 node)
        {
            // Parameters 985 and 986 and the Required_Stack parameter 987 always count as matching
            // their default, so they never set the user-changed flag and are never given a new
            // default value through this path.
            if (!(node.ParameterId != 985 && node.ParameterId != 986) || // parameters cannot be equal defaults if present
                node.ParameterId == 987) // Required_Stack, should never be considered as a default value
                return true;

            // Read-only nodes are treated as matching their default because the user cannot have
            // changed them.
            if (node.IsReadOnly)
                return true;

            // Time values are compared as milliseconds, so different IEC spellings of the same
            // duration count as equal, for example T#1s and T#1000ms.
            if (node.BaseType.ToLowerInvariant() == "time")
            {
                var actual = IecTimeToMilliSeconds(node.Value.ToString());
                var defaultValue = IecTimeToMilliSeconds(((_3S.CoDeSys.DeviceObject.IDataElement)node.DataElement).DefaultValue);

                return actual == defaultValue;
            }

            decimal actualDecimal;
            // Numeric values are compared as decimals, so "1.50" and "1.5" match. A value or
            // default that does not parse, such as an enum text, counts as not matching its
            // default.
            if (decimal.TryParse(node.Value.ToString(), out actualDecimal))
            {
                decimal defaultDecimal;
                if (decimal.TryParse(((_3S.CoDeSys.DeviceObject.IDataElement)node.DataElement).DefaultValue, out defaultDecimal))
                {
                    return actualDecimal == defaultDecimal;
                }
            }

            return false;
        }

        private List<IDataElementNode6> GetChildParameters(IDefault defaultChanged)
        {
            List<IDataElementNode6> childParameters = new List<IDataElementNode6>();
            foreach (IChildValues childValue in defaultChanged.ChildValuesList)
                childParameters.Add(childValue.ChildParameter as IDataElementNode6);

            return childParameters;
        }

        void ParentValueToWriteChanged(IDefault defaultChanged, bool syncModeChangeOnly)
        {
            foreach (IChildValues childValue in defaultChanged.ChildValuesList)
            {
                if (defaultChanged.ParentParameter.IsEnum)
                {
                    if (childValue.ChildParameter != null)
                    {
                        var syncMode = ((IDataElementNode6)defaultChanged.ParentParameter).ParameterSyncMode;
                        var valueToWrite = defaultChanged.ParentParameter.GetEnumIndex(((IDataElementNode6)defaultChanged.ParentParameter).ValueToWrite);

                        ((IChildValues1)childValue).SetValueToWrite(valueToWrite);

                        // A reserved child of a parent in Always mode gets WriteOnSelect unless
                        // the parent is 987 or 986, in which case it copies the parent's mode.
                        // Other children always copy the parent's mode.
                        if (syncMode == ParameterSyncMode.Always && ((IHasIsReserved)childValue.ChildParameter).IsReserved)
                        {
                            if (!(((IDataElementNode6)defaultChanged.ParentParameter).ParameterId != 987 && ((IDataElementNode6)defaultChanged.ParentParameter).ParameterId != 986) ||
                                ((IDataElementNode6)defaultChanged.ParentParameter).ParameterId == 985)// parameters cannot write always if present, including default
                                ((IDataElementNode6)childValue.ChildParameter).ParameterSyncMode = syncMode;
                            else
                                ((IDataElementNode6)childValue.ChildParameter).ParameterSyncMode = ParameterSyncMode.WriteOnSelect;
                        }
                        else
                            ((IDataElementNode6)childValue.ChildParameter).ParameterSyncMode = syncMode;
                    }
                }
            }
            // A sync-mode-only change does not raise the event. A ValueToWrite change always
            // reports true as the user-changed flag.
            if (!syncModeChangeOnly)
            {
                if (Defaults.Where(d => d.ParentTag == 976).FirstOrDefault() == null)// Motor_Type not recognised
                    ChildDefaultValuesChanged?.Invoke(this, new ChildDefaultValueChangedEventArgs(true, defaultChanged.ParentParameter as IDataElementNode6, AllDefaultParameters));
                else                                                                 // Motor_Type is recognised
                    ChildDefaultValuesChanged?.Invoke(this, new ChildDefaultValueChangedEventArgs(true, defaultChanged.ParentParameter as IDataElementNode6, GetChildParameters(defaultChanged)));
            }
        }

        public List<IDataElementNode6> AllDefaultParameters => allDefaultParameters;

        public List<IDefault> Defaults => defaults;

        #endregion

        /// <summary>
        /// Populates the parent-child relationship lookup.
        /// </summary>
        private void PopulateChildLookupDictionaries()
        {
            if (Defaults != null)
            {
                foreach (IDefault Default in Defaults)
                {
                    if (Default.ChildValuesList != null)
                    {
                        foreach (IChildValues childValue in Default.ChildValuesList)
                        {
                            IDataElementNode6 childParameter = parameterSetProvider.GetDataElements().Where(de => de.ParameterId == childValue.ChildTag).FirstOrDefault() as IDataElementNode6;
                            if (childParameter != null)
                            {
                                // Motor_Type's children are kept out of AllDefaultParameters, so a
                                // full commit or undo covers only the children of the other
                                // parents.
                                if(Default.ParentTag != 976)// dont add Motor_Type to list of parameters used for resetting defaults in event that motor type not recognised 
                                    if(!AllDefaultParameters.Contains(childParameter))
                                        AllDefaultParameters.Add(childParameter);

                                // Each child is committed on load, so its value at this point
                                // becomes the baseline for undo and for ValueChanged.
                                childParameter.IsDependantChild = true;
                                ((IHasValueChanged)childParameter).SetOriginalValueToValue();

                                childValue.ChildParameter = childParameter;
                                childValue.PopulateParentChildLookup(Default.ParentValues);
                            }
                        }
                    }
                }
            }
        }
        private void RemoveNonParameterChildren()
        {
            List<IChildValues> removeEntriesList = new List<IChildValues>();
            foreach (IDefault defaultItem in Defaults)
            {
                removeEntriesList.Clear();
                foreach (IChildValues childValue in defaultItem.ChildValuesList)
                {
                    // A child tag of 0 marks an entry with no parameter behind it. These entries
                    // are removed before the lookups are built.
                    if (childValue.ChildTag == 0)
                        removeEntriesList.Add(childValue);
                }

                foreach (IChildValues itemToRemove in removeEntriesList)
                    defaultItem.ChildValuesList.Remove(itemToRemove);
            }
        }

        #region Gather Defaults from the representation.xml in File System

        /// So that we can re-load incase a new project is opened
        void DetachParentChangedEvents()
        {

            if (Defaults != null)
            {
                foreach (IDefault Default in Defaults)
                {
                    IDataElementNode dataElementNode = parameterSetProvider.GetDataElements().Where(de => de.ParameterId == Default.ParentTag).FirstOrDefault();
                    if (dataElementNode != null)
                    {
                        Default.ParentParameter = dataElementNode;
                        dataElementNode.PropertyChanged -= dataElementNode_PropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the Defaults as an Xml struct from the device representation.
        /// </summary>
        private void AddDefaults(XElement xmlFragment)
        {
            // check that our fragment is the Defaults XmlFragment
            if (xmlFragment.Name.LocalName.ToLowerInvariant() == "defaults")
            {
                try
                {
                    defaults.Clear();
                    Default requiredStackEntry = null;
                    Default requiredStackExtendedEntry = null;
                    Default applicEnhancements2Entry = null;
                    Default motorTypeEntry = null;
                    // The last entry seen for each tag wins. A parse failure keeps whatever fields
                    // were read before the failure, and a Default with ParentTag 0 is dropped.
                    foreach (var defaultElement in xmlFragment.Elements("Default"))
                    {
                        Default Default = new Default();
                        try
                        {
                            Default.ParentTag = int.Parse(defaultElement.Attribute("parentTag").Value);
                            Default.ParentName = defaultElement.Attribute("parentName").Value;
                            Default.ColumnCount = int.Parse(defaultElement.Attribute("columnCount").Value);
                            ParentValues parentValues = new ParentValues();
                            parentValues.ParentValueDelimitedString = defaultElement.Element("ParentValues") != null ?
                                defaultElement.Element("ParentValues").Attribute("parentValueList").Value :
                                string.Empty;
                            Default.ParentValues = parentValues;

                            var childValuesList = defaultElement.Element("ChildValuesList");
                            if (childValuesList != null)
                                foreach (var childValuesElement in childValuesList.Elements("ChildValues"))
                                {
                                    ChildValues childValues = new ChildValues();
                                    childValues.ChildTag = int.Parse(childValuesElement.Attribute("childTag").Value);
                                    childValues.ChildName = childValuesElement.Attribute("childName").Value;
                                    childValues.ChildType = childValuesElement.Attribute("childType").Value;
                                    childValues.ChildValueList = childValuesElement.Attribute("childValueList").Value;

                                    Default.ChildValuesList.Add(childValues);
                                }
                        }
                        catch { }

                        // limited order of defaults to resolve
                        if (Default.ParentTag == 986) // Required_Stack_Extended
                            requiredStackExtendedEntry = Default;
                        if (Default.ParentTag == 987) // Required_Stack
                            requiredStackEntry = Default;
                        if (Default.ParentTag == 985) // Required_Applic_Enhancements2
                            applicEnhancements2Entry = Default;
                        if (Default.ParentTag == 976) // Motor_Type
                            motorTypeEntry = Default;
                    }

                    // The order of the list sets the order of evaluation, with Required_Stack
                    // always first. When a Motor_Type Default exists, only 987 and 976 are kept,
                    // and 986 and 985 are dropped.
                    if (motorTypeEntry == null)
                    {                        
                        if (requiredStackEntry != null) defaults.Add(requiredStackEntry);
                        if (requiredStackExtendedEntry != null) defaults.Add(requiredStackExtendedEntry);
                        if (applicEnhancements2Entry != null) defaults.Add(applicEnhancements2Entry);
                    }
                    else
                    {
                        if (requiredStackEntry != null) defaults.Add(requiredStackEntry);
                        if (motorTypeEntry != null) defaults.Add(motorTypeEntry);

                    }
                }
                catch { }
            }
        }

        #endregion
        #region DepenedantParameter types

        #region IRequiresSelectedDrive Members

        public void SetSelectedDrive(IInverterDrive selectedDrive)
        {
            try
            {
                if (selectedDrive != null)
                    foreach (IDefault Default in Defaults)
                    {
                        // A parent whose ParentParameter was never resolved throws, and the catch
                        // abandons the remaining parents.
                        IBasicParameterInfo basicParameterInfo = selectedDrive.GetBasicParameterInfo(Default.ParentTag);
                        if ( basicParameterInfo  != null)
                            Default.ParentParameter.Value = basicParameterInfo.Value;
                    }
            }
            catch { }
        }


        #endregion
        #endregion
        /// <summary>
        /// Kept only for the interface. It is never raised here.
        /// </summary>
        [Obsolete]
        public event EventHandler ChildDefaultsChanged;

        public void ReInitialise()
        {
            DetachParentChangedEvents();
            initialised = false;
            GetDefaultsFromXml();
            RemoveNonParameterChildren();
            InitializeDefaults();
        }

        /// <summary>
        /// Gets the default value of SelectedDefault.
        /// </summary>
        /// <value>The default default.</value>
        public IDefault SelectedDefault => Defaults[0];

        public void SetParametersToDefault()
        {
            foreach (IDataElementNode5 node in parameterSetProvider.GetDataElements())
            {
                // p961, nominal speed, when updated in commissioning, was updating as 2500 instead of 1500 as expected
                if (!excludedParameters.Contains(node.ParameterId))
                    node.SetValueToDefault();
            }
        }

        public void SetParametersToDefaultValue(List<IDataElementNode6> childParameters)
        {
            foreach (var node in childParameters)
            {
                // p961, nominal speed, when updated in commissioning, was updating as 2500 instead of 1500 as expected
                if (!excludedParameters.Contains(node.ParameterId))
                    node.SetValueToDefault();
            }
        }

        public void SetParametersToOriginalValue(List<IDataElementNode6> childParameters)
        {
            foreach (var node in childParameters)
            {
                if (!excludedParameters.Contains(node.ParameterId))
                    node.Value = node.OriginalValue;
            }
        }

        public bool EnableDefaultManager 
        { 
            get => enableDefaultManager;
            set => enableDefaultManager = value;
        }

        public bool QueryAutoDefaults 
        {             
            get => queryAutoDefaults;
            set => queryAutoDefaults = value; 
        }

        public event EventHandler<ChildDefaultValueChangedEventArgs> ChildDefaultValuesChanged;

        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // A pending undo timer is cancelled before the handlers are detached, so no undo runs
            // after disposal.
            if (undoTimer != null)
            {
                undoTimer.Dispose();
                undoTimer = null;
            }
            DetachParentChangedEvents();
            parameterSetProvider = null;
        }
        #endregion 

        private static double IecTimeToMilliSeconds(string iecDateTime)
        {
            double ms = 0;
            try
            {
                // Remove the 'ms' instances, otherwise the call to replace 'm' with 'min' will also alter 'ms'
                string iecTimeString = iecDateTime.ToLowerInvariant().Replace("ms", "x");
                iecTimeString = iecTimeString.Replace("time", "t");
                iecTimeString = iecTimeString.Replace("m", "min");
                iecTimeString = iecTimeString.Replace("x", "ms");

                // Every unit group is optional, so the match succeeds on any text holding "T#" or
                // "TIME#". An unparsable duration then gives 0 ms, and so does text with no such
                // prefix, because the method returns its starting value when the match fails.
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("(?:T|TIME)\\#((?<Day>\\d*)d)?((?<Hour>\\d+\\.?\\d*)h)?((?<Min>\\d+\\.?\\d*)min)?((?<Sec>\\d+\\.?\\d*)s)?((?<MilliSecExplicit>\\d+\\.?\\d*)ms)?",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                System.Text.RegularExpressions.Match match = regex.Match(iecTimeString);
                if (match.Success)
                {
                    int seconds = 0;
                    // Fractional hours or minutes such as "1.5h" fail int.Parse inside
                    // ParseTimePart and count as 0 for that part.
                    int milliSeconds = ParseTimePart(match, "MilliSecExplicit");

                    string secondsString = match.Groups["Sec"].Value;
                    if (!string.IsNullOrEmpty(secondsString))
                    {
                        // A fractional seconds part is padded right to three digits, so "1.5s"
                        // becomes 1 s plus 500 ms. More than three fraction digits gives more
                        // milliseconds than intended, for example "1.5000s" gives 5000 ms.
                        if (secondsString.Contains("."))
                        {
                            string[] secondParts = secondsString.Split('.');
                            seconds = int.Parse(secondParts[0]);
                            milliSeconds += int.Parse(secondParts[1].PadRight(3, '0'));
                        }
                        else
                        {
                            seconds = int.Parse(secondsString);
                        }
                    }

                    // TimeSpan normalises overflow in each part, so 90 minutes becomes 1 h 30 min.
                    // Any exception falls through to the 0 result.
                    TimeSpan ts = new TimeSpan(
                        ParseTimePart(match, "Day"),
                        ParseTimePart(match, "Hour"),
                        ParseTimePart(match, "Min"),
                        seconds,
                        milliSeconds
                        );
                    ms = ts.TotalMilliseconds;
                }
            }
            catch { }

            return ms;
        }

        private static int ParseTimePart(System.Text.RegularExpressions.Match match, string groupName)
        {
            try
            {
                return string.IsNullOrEmpty(match.Groups[groupName].Value) ? 0 : int.Parse(match.Groups[groupName].Value);
            }
            catch { }

            return 0;
        }
    }
}
