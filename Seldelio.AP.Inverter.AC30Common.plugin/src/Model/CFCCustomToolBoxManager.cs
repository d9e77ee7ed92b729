using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.DUTObject;
using _3S.CoDeSys.POUObject;
using _3S.CoDeSys.Utilities;
using FluentValidation;
using Seldelio.AP.Common;
using Seldelio.AP.Common.SoftParameters;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.CodeSys;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.Factories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using _3S.CoDeSys.ApplicationObject;
using _3S.CoDeSys.CFCObject;
using _3S.CoDeSys.DeviceObject;
using _3S.CoDeSys.LibManObject;
using _3S.CoDeSys.ToolBox;
using _3S.CoDeSys.VarDeclObject;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    /// <summary>
    /// Builds the CFC toolbox items for the drive from the device description and from the
    /// referenced AC30/AC50 libraries, creating the DSE folder tree, enum DUTs, block types and
    /// instances in the application as needed. It also keeps a map from instance name to the data
    /// elements that are shown for it in the parameter grid.
    /// </summary>
    public class CFCCustomToolBoxManager : ICFCCustomToolBoxManager2
    {  
        private static readonly Guid GUID_TOOLBOX = new Guid("{C1AE3177-1406-49d2-937D-F185524C2AF6}");
        private static readonly Guid GUID_MANAGEDLIBRARYMANAGER = new Guid("{2846AD45-4AB1-4511-8FB7-FA0376C588D6}");   
        
        /// <summary>
        /// Keys are lower-case instance names, such as "speedfb_1", or the variable name taken from
        /// a soft parameter's value pointer. The dictionary is cleared and rebuilt in place, so
        /// callers holding it see the new contents.
        /// </summary>
        public Dictionary<string, List<IDataElementNode6>> ParameterLists
        {
            get
            {
                return parameterLists;
            }
        }
        private Dictionary<string, List<IDataElementNode6>> parameterLists = new Dictionary<string, List<IDataElementNode6>>();
        /// <summary>
        /// These entries are lower-case because they are compared against lower-cased library
        /// namespaces.
        /// </summary>
        List<string> excludedAC30Libraries = new List<string>() {"ac30_parameter_access", "ac30_soft_parameters", "ac30_soft_menus" };

        private IParameterSetProvider parameterSetProvider;
        private ILibraryLoader13 libLoader = null;
        /// <summary>
        /// True means the DSE types, instances and toolbox items must be built again on the next
        /// read of CustomToolBoxItems. It starts true and becomes true again when the DSE folder is
        /// removed.
        /// </summary>
        private bool regenerateDseTypesFlag = true;
        /// <summary>
        /// For the default project, the DSE folder and its items are never generated. The toolbox
        /// then exposes only what the lists already hold, which is empty unless a lazy library load
        /// filled them.
        /// </summary>
        private bool neverCreateDseFolderItems = false;
        private object thisLock = new object();
        
        private ISeldelioSystemInstance seldelioSystemInstance;

        public CFCCustomToolBoxManager(IParameterSetProvider parameterSetProvider)
        {
            this.parameterSetProvider = parameterSetProvider;
            seldelioSystemInstance = ComponentManager.Singleton.InstanceFactory.GetSystemInstance<ISeldelioSystemInstance>();
            // Regeneration also runs after a library finishes lazy loading. This handler is
            // removed again in Dispose.
            this.Common.AC30Common_AfterLazyLibraryLoaded += new EventHandler(this.OnAfterLazyLibraryLoaded);
            libLoader = ComponentManager.Singleton.InstanceFactory.GetSystemInstance<ILibraryLoader13>();
            SystemInstances.ObjectMgr.ObjectRemoving += OnObjectRemoving;
            // The check is case-insensitive because the project id is lower-cased before EndsWith.
            neverCreateDseFolderItems = SystemInstances.Engine.Projects.PrimaryProject.Id.ToLowerInvariant().EndsWith("defaultprojectpdq.project");
        }

        private IApplicationObject appObject;
        /// <summary>
        /// The application is resolved again on every read, so renamed or replaced objects are
        /// picked up. Any failure yields null, not an exception.
        /// </summary>
        private IApplicationObject ApplicationObject
        {
            get
            {
                try
                {
                    // The field is reset first so that a failed lookup does not return the
                    // previous application. GetAC30LibraryContexts reads this field directly, so
                    // it depends on an earlier read of this property.
                    appObject = null;
                    IMetaObject deviceMetaObject = ((IObject)parameterSetProvider.GetDevice(false)).MetaObject;
                    appObject = GetApplicationObjectForDevice(deviceMetaObject);
                }
                catch
                {
                    // do nothing
                }
                return appObject;
            }
        }

        private IPreCompileContext preCompileContext;
        /// <summary>
        /// The result is null if the application cannot be resolved, because the exception is
        /// swallowed. If a later call fails, the field keeps the last context that was obtained.
        /// </summary>
        private IPreCompileContext ApplicationPreCompileContext
        {
            get
            {
                try
                {
                    preCompileContext = SystemInstances.LanguageModelMgr.GetPrecompileContext(ApplicationObject.MetaObject.ObjectGuid);
                }
                catch
                {
                    // do nothing
                }
                return preCompileContext;
            }
        }

        public IAC30Common12 Common
        {
            get
            {
                return (IAC30Common12)seldelioSystemInstance.GetAC30Common();
            }
        }
        private List<ICFCCustomToolBoxItem> deviceCustomToolBoxItems = new List<ICFCCustomToolBoxItem>();
        private List<ICFCCustomToolBoxItem> libraryCustomToolBoxItems = new List<ICFCCustomToolBoxItem>();
        private List<ICFCCustomToolBoxItem> allCustomToolBoxItems = new List<ICFCCustomToolBoxItem>();
        public List<ICFCCustomToolBoxItem> CustomToolBoxItems
        {
            get
            {
                // The combined list is rebuilt on every read from the two cached lists. Callers
                // should not keep it across reads.
                allCustomToolBoxItems.Clear();
                if (!neverCreateDseFolderItems && regenerateDseTypesFlag)
                {
                    // The order matters here. Enum DUTs must exist before block POUs reference
                    // them, and both item lists must be filled before the parameter lists are
                    // rebuilt.
                    CreateParameterEnumDUTs();
                    GetCustomToolBoxItems_DeviceXML();
                    GetCustomToolBoxItems_SeldelioLibraries();
                    // The flag is cleared before the parameter lists are rebuilt. Generation
                    // therefore runs once until the DSE folder is removed, either through
                    // RemoveDseFolder or by deleting an object named DSE.
                    regenerateDseTypesFlag = false;
                    RegenerateParameterLists();
                }
                allCustomToolBoxItems.AddRange(deviceCustomToolBoxItems);
                allCustomToolBoxItems.AddRange(libraryCustomToolBoxItems);
                return allCustomToolBoxItems;
            }
        }

        private void GetCustomToolBoxItems_SeldelioLibraries()
        {
            lock (thisLock)
            {
                // Every pass opens its own lengthy-operation progress. It is always finished in
                // the finally block, even when an exception is swallowed.
                IProgressCallback callbackProgress = SystemInstances.Engine.StartLengthyOperation();
                callbackProgress.Abortable = false;
                try
                {
                    libraryCustomToolBoxItems.Clear();
                    // This is called before ApplicationObject is read below. It relies on the
                    // appObject field set by an earlier read, for example during the device pass.
                    List<IPreCompileContext> contexts = GetAC30LibraryContexts();

                    // CreateFolder gets or creates each folder, so calling it repeatedly does not
                    // create duplicates.
                    ISVNode2 dseFolder = CreateFolder(ApplicationObject.MetaObject.ObjectGuid, "DSE");
                    ISVNode2 dseInstances = CreateFolder(dseFolder.ObjectGuid, "Instances");
                    ISVNode2 dseInstancesLibrary = CreateFolder(dseFolder.ObjectGuid, "Instances_Lib");
                    ISVNode2 dseTypes = CreateFolder(dseFolder.ObjectGuid, "Types");

                    IDriveCustomization1 soft = null;
                    int count = 0;
                    if (contexts.Count > 0)
                    {
                        soft = ((IAC30Common7)seldelioSystemInstance.GetAC30Common()).GetDriveCustomization(parameterSetProvider) as IDriveCustomization1;
                        callbackProgress.NextTask("Creating CFC Toolbox from AC30* Libraries. ", contexts.Count, "");
                    }
                    
                    foreach (IPreCompileContext libraryContext in contexts)
                    {
                        // Library-internal namespaces are skipped. They are not blocks for the
                        // toolbox.
                        if (excludedAC30Libraries.Contains(libraryContext.Namespace.ToLowerInvariant()))
                            continue;

                        string namespaceToUse = libraryContext.Namespace;
                        // The text before the first underscore is dropped from the category name.
                        // For example, "AC30_Motion" becomes "Motion". Replace removes every
                        // occurrence of that prefix plus underscore, not just the leading one.
                        if (namespaceToUse.Contains("_"))
                        {
                            string prefix = namespaceToUse.Split('_')[0];
                            namespaceToUse = namespaceToUse.Replace(prefix + "_", String.Empty);
                        }

                        var toolBoxCategory = new VariableNameToolBoxCategory(namespaceToUse, libraryContext.Namespace);
                        foreach (ISignature signature in ((ICompileContextCommon)libraryContext).AllSignatures)
                        {
                            #region Hidden blocks
                            // Signatures marked with the "hide" attribute never appear in the
                            // toolbox.
                            if (signature.Attributes.Contains("hide"))
                                continue;
                            #endregion

                            List<IVariable4> foundVariables = new List<IVariable4>();
                            if (signature.POUType == Operator.FunctionBlock)
                            {
                                try
                                {
                                    ICFCCustomToolBoxItem toolBoxItem = new SeldelioCFCCustomToolBoxItem(signature.OrgName, signature.OrgName, signature.OrgName, toolBoxCategory);
                                    string stFindWhat = ((SeldelioCFCCustomToolBoxItem)toolBoxItem).InstanceName.ToLowerInvariant();
                                    // An instance is added to Instances_Lib for every library
                                    // function block, including those of AC30_Standard that are
                                    // kept out of the toolbox below.
                                    CodesysFunctionBlockFactory.AddSTFBInstance(stFindWhat, libraryContext.Namespace + "." + signature.OrgName, toolBoxCategory.Description, dseInstancesLibrary);
                                    if (soft != null)
                                    {
                                        if (soft.SoftParameters != null)
                                        {
                                            if (FindVariableInGvl(stFindWhat, foundVariables, FindInstanceBy.InstanceName) == true)
                                            {
                                                string findVar = foundVariables[0].OrgName.ToLowerInvariant();
                                                List<ISoftParameter> softParameterList = soft.SoftParameters.ToList();
                                                List<IDataElementNode6> dataElements = new List<IDataElementNode6>();
                                                foreach (var softParameter in softParameterList)
                                                {
                                                    if (softParameter.ValuePointerOverride != null)
                                                    {
                                                        // Only soft parameters whose value pointer contains
                                                        // "<instance>." belong to this instance.
                                                        if (softParameter.ValuePointerOverride.ToLowerInvariant().Contains(stFindWhat + "."))
                                                        {
                                                            var dataElement = parameterSetProvider.GetDataElement(softParameter.Tag) as IDataElementNode6;
                                                            if (dataElement != null)
                                                            {
                                                                dataElements.Add(dataElement);
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                        }

                                    }
                                    
                                    if (toolBoxItem != null)
                                    {
                                        // Blocks of AC30_Standard are left out of the library toolbox.
                                        if (libraryContext.Namespace.ToLowerInvariant() != "ac30_standard")
                                        {
                                            CallBackProgress("Adding Toolbox " + toolBoxItem.Name, count, callbackProgress);
                                            libraryCustomToolBoxItems.Add(toolBoxItem);
                                        }
                                    }
                                    // The progress counter advances for every function block
                                    // processed, whether or not it was added to the toolbox.
                                    count += 1;
                                }
                                catch { }
                            }
                        }
                    }
                }
                catch { }
                finally
                {
                    CallBackComplete(true, callbackProgress);
                }
            }
        }

        private void GetCustomToolBoxItems_DeviceXML()
        {
            lock (thisLock)
            {
                IProgressCallback callbackProgress = SystemInstances.Engine.StartLengthyOperation();
                callbackProgress.Abortable = false;
                try
                {
                    deviceCustomToolBoxItems.Clear();
                    if (ApplicationObject != null)
                    {
                        ISVNode2 dseFolder = CreateFolder(ApplicationObject.MetaObject.ObjectGuid, "DSE");
                        ISVNode2 dseInstances = CreateFolder(dseFolder.ObjectGuid, "Instances");
                        ISVNode2 dseTypes = CreateFolder(dseFolder.ObjectGuid, "Types");
                        ISVNode2 dseEnums = CreateFolder(dseFolder.ObjectGuid, "Enums");
                        IDseToolBoxItemManager interrogatingToolboxItemManager = ((IDseToolBoxItemManagerFactory)parameterSetProvider).DseToolBoxItemManager;
                        var soft = ((IAC30Common7)seldelioSystemInstance.GetAC30Common()).GetDriveCustomization(parameterSetProvider);

#pragma warning disable IDE0039 // Use local function
                        Func<IDseToolBoxItem, int> GetDseToolBoxItemIndex = t => t.Index;
                        Func<IDseToolBoxItem, int> GetDseToolBoxItemChildrenIndex = c => c.Index;
#pragma warning restore IDE0039 // Use local function

                        int count = 0;
                        callbackProgress.NextTask("Creating CFC Toolbox from Device.xml. ", interrogatingToolboxItemManager.TopLevelDseToolBoxItems.Count, "");
                        foreach (IDseToolBoxItem topLevelItem in interrogatingToolboxItemManager.TopLevelDseToolBoxItems.OrderBy(GetDseToolBoxItemIndex))
                        {
                            var toolBoxCategory = new VariableNameToolBoxCategory(topLevelItem.Name, topLevelItem.Description);
                            foreach (IDseToolBoxItem item in topLevelItem.Children.OrderBy(GetDseToolBoxItemChildrenIndex))
                            {
                                List<IVariable4> foundVariables = new List<IVariable4>();

                                if (item.IsCodesysEntity)
                                {
                                    try
                                    {
                                        // Instance names are not generated for blocks whose names
                                        // match these standard operators and functions.
                                        List<string> illegalFBnames = new List<string>() { "NOT", "AND", "OR", "XOR", "NOR", "ADD", "SUB", "MUL", "DIV", "ABS", "MOD", "SQRT", "LN", "LOG", "EXP", "SIN", "COS", "TAN", "ASIN", "ACOS", "ATAN", "EXPT", "SCALE", "NE", "EQ", "GE", "LE", "LT", "GT", "SEL", "MUX", "MIN", "MAX", "LIMIT", "LEN", "CONCAT", "LEFT", "RIGHT", "MID", "INSERT", "DELETE", "REPLACE", "FIND", "REAL_TO_DINT", "TRUNC", "DINT_TO_REAL", "IP_ADDRESS_STRING_TO_DWORD" };
                                        // Trailing underscores are removed before the suffix is
                                        // added. For example, "Ramp_" gives the instance "Ramp_1".
                                        string instName = item.Name.TrimEnd('_') + "_1";
                                        // The comparison uses upper case, so "not" and "Not" are
                                        // also caught.
                                        if (illegalFBnames.Contains(item.Name.ToUpperInvariant()))
                                            instName = String.Empty;
                                        var toolBoxItem = new SeldelioCFCCustomToolBoxItem(item.Name, item.Description, item.Name, toolBoxCategory, false, instName);
                                        if (toolBoxItem != null)
                                        {
                                            string stFindWhat = toolBoxItem.InstanceName.ToLowerInvariant();
                                            if (FindVariableInGvl(stFindWhat, foundVariables, FindInstanceBy.InstanceName) == true)
                                            {
                                                // The instance already exists in a GVL, so the item is no longer treated as a CODESYS entity.
                                                item.IsCodesysEntity = false;
                                                string findVar = foundVariables[0].OrgName.ToLowerInvariant(); // e.g. the codesys instance name e.g. inst_drive or ap_app.inst_drive

                                                if (soft != null)
                                                {
                                                    if (soft.SoftParameters != null)
                                                    {
                                                        List<ISoftParameter> softParameterList = soft.SoftParameters.ToList();
                                                        List<IDataElementNode6> dataElements = new List<IDataElementNode6>();
                                                        foreach (var softParameter in softParameterList)
                                                        {
                                                            if (softParameter.ValuePointerOverride != null)
                                                            {
                                                                // A soft parameter matches when its value pointer
                                                                // starts with the full variable name found in the
                                                                // GVL.
                                                                bool found = softParameter.ValuePointerOverride.ToLowerInvariant().StartsWith(findVar);
                                                                if (found == false)
                                                                {
                                                                    if (findVar.Contains("."))
                                                                    {
                                                                        // For a qualified name, the second segment is tried
                                                                        // as well. For example, "ap_app.inst_drive" is also
                                                                        // matched as "inst_drive".
                                                                        string prefix = findVar.Split('.')[1];
                                                                        found = softParameter.ValuePointerOverride.ToLowerInvariant().StartsWith(prefix);
                                                                    }
                                                                }
                                                                if (found)
                                                                {
                                                                    var dataElement = parameterSetProvider.GetDataElement(softParameter.Tag) as IDataElementNode6;
                                                                    if (dataElement != null)
                                                                    {
                                                                        dataElements.Add(dataElement);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            deviceCustomToolBoxItems.Add(toolBoxItem);
                                        }
                                    }
                                    catch { }
                                }
                                else
                                {
                                    ToolBoxFunctionBlock tbfb = new ToolBoxFunctionBlock(item);
                                    #region Add Function Block Types
                                    List<ISignature> foundSignatures = new List<ISignature>();

                                    // One toolbox item and one GVL instance are made per instance
                                    // number, while the block type is shared. With NoOfInstances
                                    // of 0, nothing is added for this item.
                                    for (int i = 1; i <= tbfb.NoOfInstances; i++)
                                    {
                                        string typeName = tbfb.FunctionBlockType;
                                        // The POU is created only if no function block of that
                                        // name, compared case-insensitively, is found in the
                                        // application's precompile context.
                                        if (!FindFBSignatureInApplication(typeName, foundSignatures))
                                        {
                                            IPOUObject pouObject = CodesysFunctionBlockFactory.CreateSTFBPOU(tbfb, dseEnums);
                                            CodesysFunctionBlockFactory.AddSTFBPOU(dseTypes, pouObject, typeName);
                                        }

                                        // Instance names are the lower-cased type plus a 1-based
                                        // suffix. For example, "speedfb_1" and "speedfb_2" for two
                                        // instances.
                                        string stFindWhat = tbfb.FunctionBlockType.ToLowerInvariant() + "_" + i.ToString();
                                        if (!FindVariableInGvl(stFindWhat, foundVariables, FindInstanceBy.InstanceName))
                                        {
                                            CodesysFunctionBlockFactory.AddSTFBInstance(stFindWhat, tbfb.FunctionBlockType, tbfb.Description, dseInstances);
                                        }

                                        // Dse boxes already use the Dse instance for it's toolbox drag
                                        var toolBoxItem = new SeldelioCFCCustomToolBoxItem(tbfb.Name, tbfb.Description, typeName, toolBoxCategory, true, stFindWhat);
                                        deviceCustomToolBoxItems.Add(toolBoxItem);
                                    }
                                    #endregion Dse Box.
                                }
                            }
                            #region FBs
                            // Progress is reported once per top-level group, matching the task
                            // count given to NextTask.
                            CallBackProgress("Creating " + topLevelItem.Name, count, callbackProgress);
                            count += 1;
                            #endregion FBs
                        };
                    }
                }
                catch { }
                finally
                {
                    CallBackComplete(true, callbackProgress);
                }
            }
        }

        public void RemoveDseLibFolder()
        {
            ISVNode2 dseInstancesLibFolder = null;
            if (ApplicationObject != null)
            {
                // Only Instances_Lib is removed. The rest of the DSE folder, and the regeneration
                // flag, are left as they are.
                var dseFolder = CodesysFunctionBlockFactory.GetFolder(ApplicationObject.MetaObject.ObjectGuid, "DSE");
                if (dseFolder != null)
                {
                    dseInstancesLibFolder = CodesysFunctionBlockFactory.GetFolder(dseFolder.ObjectGuid, "Instances_Lib");
                    if (dseInstancesLibFolder != null)
                    {
                        dseInstancesLibFolder.Remove();
                    }
                }
            }
        }

        public void RemoveDseFolder()
        {
            try
            {
                ISVNode2 dseFolder = null;
                if (ApplicationObject != null)
                {
                    dseFolder = CodesysFunctionBlockFactory.GetFolder(ApplicationObject.MetaObject.ObjectGuid, "DSE");
                    if (dseFolder != null)
                    {
                        // The flag is set before removal so the next toolbox read rebuilds
                        // everything. OnObjectRemoving ignores this removal because the flag is
                        // already true.
                        regenerateDseTypesFlag = true;
                        SystemInstances.ObjectMgr.RemoveObject(SystemInstances.Engine.Projects.PrimaryProject.Handle, dseFolder.ObjectGuid);
                    }
                }
            }
            catch
            {
                // do nothing
            }
        }

        public void RefreshCfcToolBoxForLibraries()
        {
            GetCustomToolBoxItems_SeldelioLibraries();
            // The parameter lists are rebuilt after the library pass so they match the current
            // library items.
            RegenerateParameterLists();
        }
        public void RegenerateParameterLists()
        {
            // The lists are cleared first. If anything below fails, the map may be left partially
            // filled rather than stale.
            parameterLists.Clear();            
            try
            {
                var softParameters = new List<ISoftParameter>();
                IDseToolBoxItemManager interrogatingToolboxItemManager = ((IDseToolBoxItemManagerFactory)parameterSetProvider).DseToolBoxItemManager;
                IDriveCustomization soft = ((IAC30Common7)seldelioSystemInstance.GetAC30Common()).GetDriveCustomization(parameterSetProvider);
                if (soft != null && soft.SoftParameters != null)
                {
                    // When there is no drive customization, only the device-description entries
                    // are added.
                    softParameters = soft.SoftParameters.ToList();
                }

                foreach (IDseToolBoxItem topLevelItem in interrogatingToolboxItemManager.TopLevelDseToolBoxItems)
                {
                    try
                    {

#pragma warning disable IDE0039 // Use local function
                        Func<IDseToolBoxItem, int> GetDseToolBoxItemChildrenIndex = c => c.Index;
#pragma warning restore IDE0039 // Use local function           
                        
                        var toolBoxCategory = new VariableNameToolBoxCategory(topLevelItem.Name, topLevelItem.Description);
                        foreach (IDseToolBoxItem item in topLevelItem.Children.OrderBy(GetDseToolBoxItemChildrenIndex))
                        {
                            // using data in the Device Description file...
                            string itemName = ParameterNameGenerator.GetName(item.Name);
                            for (int i = 1; i <= item.NoOfInstances; i++)
                            {
                                // The keys match the instance names created for the device blocks,
                                // for example "speedfb_1".
                                string stFindWhatDataElements = itemName.ToLowerInvariant() + "_" + i.ToString();
                                // The first definition of a key is kept. A later item producing
                                // the same name is ignored.
                                if (!parameterLists.ContainsKey(stFindWhatDataElements))
                                {
                                    List<IDataElementNode6> dataElements = new List<IDataElementNode6>();
                                    // Every instance of an item shares the same data elements, and
                                    // null nodes are left out.
                                    foreach (IDseToolBoxItem parameterChild in item.ParameterChildren)
                                    {
                                        if (parameterChild.DataElementNode != null)
                                        {
                                            dataElements.Add(parameterChild.DataElementNode as IDataElementNode6);
                                        }
                                    }
                                    parameterLists.Add(stFindWhatDataElements, dataElements);
                                }
                            }
                        };
                    }
                    catch
                    {
                        // do nothing
                    }
                }

                // using data in the SoftParams...                
                foreach (var softParameter in softParameters)
                {
                    try
                    {
                        if (softParameter.ValuePointerOverride != null &&
                            softParameter.ValuePointerOverride.Contains("."))
                        {
                            string[] words = softParameter.ValuePointerOverride.Split('.');
                            // The second-to-last segment of the value pointer is the key. For
                            // example, "app.speedfb_1.Ramp" gives "speedfb_1", and
                            // "speedfb_1.Ramp" also gives "speedfb_1".
                            string findVar = words[words.Count() - 2].ToLowerInvariant();
                            var dataElement = parameterSetProvider.GetDataElement(softParameter.Tag) as IDataElementNode6;
                            if (dataElement != null)
                            {
                                if (!parameterLists.ContainsKey(findVar))
                                {
                                    List<IDataElementNode6> dataElements = new List<IDataElementNode6>();
                                    dataElements.Add(dataElement);
                                    parameterLists.Add(findVar, dataElements);
                                }
                                else
                                {
                                    // Soft parameters are appended to any device-description list
                                    // with the same key, so the two sources merge into one entry.
                                    parameterLists[findVar].Add(dataElement);
                                }
                            }
                        }

                    }
                    catch
                    {
                        // do nothing
                    }
                }
            }
            catch
            {
                // do nothing
            }
        }
        
        private void CallBackProgress(string message, int progress, IProgressCallback callback)
        {
            if (callback != null)
            {
                callback.TaskProgress(message, progress);
                // Pending window messages are pumped so the progress dialog repaints. Handlers run
                // on this thread during that time, and lock allows the same thread to re-enter.
                System.Windows.Forms.Application.DoEvents();
            }
        }

        private void CallBackComplete(bool success, IProgressCallback callback)
        {
            if (callback != null)
            {
                // The progress is reset to 0 before finishing so the dialog does not end at the
                // previous value.
                callback.TaskProgress("Finish", 0);
                callback.Finish();
            }
        }
    
        private bool DseLibFolderExists()
        {
            ISVNode2 dseInstancesFolder = null;
            if (ApplicationObject != null)
            {
                dseInstancesFolder = CodesysFunctionBlockFactory.GetFolder(ApplicationObject.MetaObject.ObjectGuid, "DSE");
            }
            return dseInstancesFolder != null;
        }
        #region Disposer
        public void Dispose()
        {
            this.Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // Removal works with a new delegate because delegates compare equal by target and
            // method.
            this.Common.AC30Common_AfterLazyLibraryLoaded -= new EventHandler(this.OnAfterLazyLibraryLoaded);
            SystemInstances.ObjectMgr.ObjectRemoving -= OnObjectRemoving;
            parameterSetProvider = null;
        }

        #endregion

        private void OnAfterLazyLibraryLoaded(object sender, EventArgs e)
        {
            try
            {
                // This runs regardless of regenerateDseTypesFlag, so every lazy library load
                // rebuilds the enums, items and parameter lists.
                if (!neverCreateDseFolderItems)
                {
                    CreateParameterEnumDUTs();
                    GetCustomToolBoxItems_DeviceXML();
                    GetCustomToolBoxItems_SeldelioLibraries();
                    RegenerateParameterLists();
                }

            } 
            catch
            {
                // do nothing
            }
        }

        #region Very Important - Methods for setting up the correct contextual list values for EXPLORER Grid
        private void CreateParameterEnumDUTs()
        {
            lock (thisLock)
            {                
                IProgressCallback callbackProgress = SystemInstances.Engine.StartLengthyOperation();
                callbackProgress.Abortable = false;
                try
                {
                    if (ApplicationObject != null)
                    {
                        ISVNode2 dseFolder = CreateFolder(ApplicationObject.MetaObject.ObjectGuid, "DSE");
                        ISVNode2 dseInstances = CreateFolder(dseFolder.ObjectGuid, "Instances");
                        ISVNode2 dseTypes = CreateFolder(dseFolder.ObjectGuid, "Types");
                        ISVNode2 dseEnums = CreateFolder(dseFolder.ObjectGuid, "Enums");


                        // The device is read without the flag first. It is read again with true
                        // only when no type definitions came back.
                        var typeDefs = ((IDeviceObject14)parameterSetProvider.GetDevice(false)).TypeDefinitions.Types;
                        if (typeDefs.Count == 0)
                        {
                            typeDefs = ((IDeviceObject14)parameterSetProvider.GetDevice(true)).TypeDefinitions.Types;
                        }
                        
                        int typeCount = typeDefs.Count;

                        int count = 0;
                        callbackProgress.NextTask("Creating Parameter Enums. ", typeCount, "");

                        #region Declare DUTs for the parameter enums
                        foreach (var typeEntry in typeDefs)                            
                        {
                            if (typeEntry.Value is ITypeEnum)
                            {
                                // Only the part after the first colon is used as the DUT name. For
                                // example, "ns:SpeedMode" becomes "SpeedMode".
                                string dutName = typeEntry.Key.Contains(':') ? typeEntry.Key.Split(':')[1] : typeEntry.Key;
                                CallBackProgress("Creating " + dutName, count, callbackProgress);
                                // Existing enum DUTs are never rewritten, so changes to an enum in
                                // the device description are not applied to a DUT that is already
                                // there.
                                if (!CodesysObjectHelper.NodeNamePresent(dutName, dseEnums))
                                {
                                    ITypeEnum typeEnum = typeEntry.Value as ITypeEnum;

                                    string enumDeclaration = "";
                                    foreach (var typeComponent in typeEnum.TypeComponents)
                                    {
                                        string enumName = typeComponent.Name.Default;
                                        string enumValue = typeComponent.Value;

                                        // An entry written as "Name:=Value" keeps only the part
                                        // before the colon. For example, "Off:=0" gives "Off", and
                                        // the value still comes from typeComponent.Value.
                                        if (enumName.Contains(":="))
                                        {
                                            string enumNameHold = enumName.Replace(":=", ":");
                                            try
                                            {
                                                enumName = enumNameHold.Split(':')[0];
                                            }
                                            catch
                                            {
                                                // do nothing
                                            }
                                        }

                                        if (String.IsNullOrEmpty(enumName))
                                        {
                                            // An empty name is skipped and adds nothing to the
                                            // declaration.
                                            continue;
                                        }
                                        else
                                        {
                                            enumDeclaration = enumDeclaration + "\r\n" + "\t" + ParameterNameGenerator.TidyString(enumName) + " := " + enumValue + ",";
                                        }
                                    }

                                    // remove last comma...
                                    enumDeclaration = enumDeclaration.TrimEnd(',');

                                    // The DUT is declared as a qualified-only UINT enum. For
                                    // example: TYPE SpeedMode : ( Off := 0, On := 1 ) UINT;
                                    // END_TYPE.
                                    var dutObject = ComponentManager.Singleton.CreateInstance<IDUTObject>(CodesysObjectHelper.GUID_DUTOBJECT);
                                    ((ITextVarDeclObject)dutObject.Interface).TextDocument.Text = "{attribute 'qualified_only'}" + "\r\n" +
                                                                     "TYPE " + dutName + " :" + "\r\n" +
                                                                     "(" + enumDeclaration + "\r\n" +
                                                                     ") UINT;" + "\r\n" +
                                                                     "END_TYPE" + "\r\n";
                                    dseEnums.AddObject(Guid.NewGuid(), dutObject, dutName, -1);                                
                                }
                                count += 1;
                            }
                        }
                        #endregion
                    }
                }
                catch
                {
                    // do nothing
                }
                finally
                {
                    CallBackComplete(true, callbackProgress);
                    try
                    {
                        // The provider is saved even when enum creation failed, and any save error
                        // is swallowed.
                        parameterSetProvider.Save();
                    }
                    catch { }
                }
            }
        }

        private void OnObjectRemoving(object sender, ObjectCancelEventArgs e)
        {
            // Removals are ignored while regeneration is already pending.
            if (regenerateDseTypesFlag == false)
            {
                if (SystemInstances.Engine.Projects.PrimaryProject != null &&
                    SystemInstances.Engine.Projects.PrimaryProject.Handle == e.ProjectHandle)
                {
                    IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
                    // Any object named DSE in the primary project, in any letter case, triggers
                    // regeneration, whatever its parent is.
                    if (metaObjectStub.Name.ToLowerInvariant() == "DSE".ToLowerInvariant())
                    {
                        regenerateDseTypesFlag = true;
                    }
                }
            }
        }

        /// <summary>
        /// This gets the folder or creates it, and returns the same node on later calls.
        /// </summary>
        private ISVNode2 CreateFolder(Guid parentObjectGuid, string folderName)
        {
            ISVNode2 dseFolder = CodesysFunctionBlockFactory.GetFolder(parentObjectGuid, folderName);
            if (dseFolder == null)
            {
                dseFolder = CodesysFunctionBlockFactory.CreateFolder(parentObjectGuid, folderName);
            }
            return dseFolder;

        }
        #endregion Methods for setting up the correct contextual list values for EXPLORER Grid

        private bool FindFBSignatureInApplication(string typeName, List<ISignature> searchResults)
        {
            bool found = false;
            List<ISignature> results = new List<ISignature>();

            foreach (ISignature child in ((ICompileContextCommon)ApplicationPreCompileContext).AllSignatures)
            {
                // Signatures whose names contain a double underscore are skipped, as are hidden
                // ones.
                if (child.Name.Contains("__"))
                    continue;
                if (child.Attributes.Length != 0 && child.Attributes.Contains("hide"))
                    continue;
                if (child.POUType == Operator.FunctionBlock)
                {
                    if (child.OrgName.ToLowerInvariant() == typeName.ToLowerInvariant())
                    {
                        results.Add(child);
                        found = true;
                    }
                }
            }
            // Matches are collected into a local list, not into searchResults, so the caller's
            // list is left unchanged.
            return found;
        }

        /// <summary>
        /// Every match in every non-hidden GVL is appended, so searchResults can hold more than one
        /// variable. Callers use the first one.
        /// </summary>
        private bool FindVariableInGvl(string stFindWhat, List<IVariable4> searchResults, FindInstanceBy findInstanceBy)
        {
            bool found = false;
            foreach (ISignature child in ((ICompileContextCommon)ApplicationPreCompileContext).GVLSignatures)
            {
                if (child.Name.Contains("__"))
                    continue;
                if (child.Attributes.Length != 0 && child.Attributes.Contains("hide"))
                    continue;
                foreach (IVariable gvlVariable in child.All)
                {
                    if (findInstanceBy == FindInstanceBy.InstanceName)
                    {
                        // A null search name matches nothing in this branch.
                        if (gvlVariable.Name.ToLowerInvariant() == stFindWhat?.ToLowerInvariant())
                        {
                            searchResults.Add(gvlVariable as IVariable4);
                            found = true;
                        }
                    }
                    else if (findInstanceBy == FindInstanceBy.InstanceType)
                    {
                        if (gvlVariable.Type.ToString().ToLowerInvariant() == stFindWhat.ToLowerInvariant())
                        {
                            searchResults.Add(gvlVariable as IVariable4);
                            found = true;
                        }
                    }
                }
            }
            return found;
        }

        private List<IPreCompileContext> GetAC30LibraryContexts()
        {
                        string Name;
                        string Version;
                        string Namespace;
            int projectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            // Queued library contexts are processed until none remain, so LibraryContexts below is
            // complete.
            while (((ILanguageModelManager18)SystemInstances.LanguageModelMgr).PendingLibrariesInLoadQueue > 0)
            {
                // process queue now, since we need the results now!
                ((ILanguageModelManager18)SystemInstances.LanguageModelMgr).ProcessQueuedLibraryPreCompileContexts(true);
            }
            string[] referencedLibraries = libLoader.GetReferencedLibraries(projectHandle, appObject.MetaObject.ObjectGuid, null, null);
            List<String> referencedLibraryNames = new List<String>();
            foreach (string lib in referencedLibraries) 
            {
                // Library names are lower-cased so the comparison below is case-insensitive.
                libLoader.ParseDisplayName(lib, out Name, out Version, out Namespace);
                referencedLibraryNames.Add(Name.ToLowerInvariant());
            }

            ILanguageModelManager18 languageModelManager = SystemInstances.LanguageModelMgr as ILanguageModelManager18;
            IPreCompileContext[] contextsAll = languageModelManager.LibraryContexts;
            List<IPreCompileContext> ac30LibraryContexts = new List<IPreCompileContext>();
            foreach (IPreCompileContext item in contextsAll)
            {
                libLoader.ParseDisplayName(item.LibraryPath, out Name, out Version, out Namespace);
                if (referencedLibraryNames.Contains(Name.ToLowerInvariant()))
                {
                    if (item.Namespace != null
                        && Regex.IsMatch(item.Namespace.ToLowerInvariant(), "^(ac30|ac50)"))
                    {
                        ac30LibraryContexts.Add(item);
                    }
                }
            }
           
            return ac30LibraryContexts;                      
        }

        private IApplicationObject5 GetApplicationObjectForDevice(IMetaObject deviceMetaObject)
        {
            IApplicationObject5 appObject = null;
            IProject primaryProject = SystemInstances.Engine.Projects.PrimaryProject;
            if (primaryProject != null)
            {
                var primaryProjectHandle = primaryProject.Handle;
                var deviceStub = SystemInstances.ObjectMgr.GetMetaObjectStub(primaryProjectHandle, deviceMetaObject.ObjectGuid);
                // With no name given, the application object is searched for anywhere below the
                // device.
                Guid appMoGuid = this.GetChildObjectGuid(deviceStub, typeof(IApplicationObject5), null);
                if (appMoGuid != Guid.Empty)
                {
                    var appMetaObject = SystemInstances.ObjectMgr.GetObjectToRead(primaryProjectHandle, appMoGuid);
                    appObject = appMetaObject.Object as IApplicationObject5;
                }
            }
            return appObject;
        }

        /// <summary>
        /// This is a depth-first search over sub-objects. A child of a different type is searched
        /// recursively in place of the child itself.
        /// </summary>
        private Guid GetChildObjectGuid(IMetaObjectStub parentMo, Type objectType, string objectName)
        {
            Guid objectGuid = Guid.Empty;
            foreach (Guid subObjGuid in parentMo.SubObjectGuids)
            {
                int projectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
                IMetaObjectStub childMo = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, subObjGuid);
                if (objectType.IsAssignableFrom(childMo.ObjectType))
                {
                    // Without a name, the search does not stop at the first match. The value from
                    // the last sub-object visited is returned.
                    if (objectName == null)
                    {
                        objectGuid = childMo.ObjectGuid;
                    }
                    else
                    {
                        if (childMo.Name.ToLowerInvariant() == objectName.ToLowerInvariant())
                        {
                            objectGuid = childMo.ObjectGuid;
                            break;
                        }
                    }
                }
                else
                {
                    Guid childGuid = GetChildObjectGuid(childMo, objectType, objectName);
                    if (childGuid != Guid.Empty)
                    {
                        objectGuid = childGuid;
                    }
                }
            }
            return objectGuid;
        }

        private List<ICFCCustomToolBoxItem> GetConverters()
        {
            VariableNameToolBoxCategory toolBoxCategory = new VariableNameToolBoxCategory("Converters", "Converters");
            List<ICFCCustomToolBoxItem> converters = new List<ICFCCustomToolBoxItem>();
            // There are 22 types, which gives 22 × 21 = 462 converters, named like "INT_TO_REAL".
            // Same-type pairs are skipped.
            List<string> dataTypeMnemonics = new List<string>() { "BOOL", "BYTE", "DATE", "DINT", "DT", "DWORD", "INT", "LINT", "LREAL", "LTIME", "LWORD", "REAL", "SINT", "STRING", "TIME", "TOD", "UDINT", "UINT", "ULINT", "USINT", "WORD", "WSTRING" };
            foreach (string sourceType in dataTypeMnemonics)
            {
                foreach (string targetType in dataTypeMnemonics)
                {
                    if (targetType != sourceType)
                    {
                        string func = sourceType + "_TO_" + targetType;
                        ICFCCustomToolBoxItem item = new SeldelioCFCCustomToolBoxItem(func, func, func, toolBoxCategory);
                        converters.Add(item);
                    }
                    
                }
            }
            return converters;
        }

    }

    enum FindInstanceBy
    {
        InstanceName,
        InstanceType
    }
}
