/*
 * Supplies the device editor's user interface with data element nodes built from a device's
 * parameter set, and with the managers that act on those nodes: visibility, view level, validity
 * rules, changes, defaults, menus, wizard pages and toolboxes. The device is reached through an
 * editor frame when one is set, otherwise through a host device object, and the object manager
 * supplies a modifiable copy when changes are needed. Nodes are built on the first GetDataElements
 * call and the same collection is returned after that. Each removal method changes both the
 * parameter set and the node collection and then calls Save. Save copies every node value into the
 * user comment of its matching parameter and writes the object back through the editor or the
 * object manager. Soft parameters use tags from SoftParameterStartTag up to but not including
 * 2500, and fixed parameters use every tag outside that range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using _3S.CoDeSys.DeviceObject;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.DeviceEditor;
using _3S.CoDeSys.Core;
using System.Diagnostics;
using Seldelio.AP.Common;
using System.Windows.Controls;
using _3S.CoDeSys.Core.Components;
using Seldelio.Common;
using SoftParameter = Seldelio.Common.Constants.SoftParameter;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    /// <summary>
    /// Provide all the collections that are used in teh user interface
    /// This is mock class as the device object should not be here
    /// The collections cannot move here without refactoring this class
    /// that class uses CoDeSys parameter and data element objects which should not be used in the UI
    /// </summary>
    [TypeGuid("{FC88B50A-D973-459D-96FF-1A8B35C4D313}")]
    public partial class DeviceParameterSetProvider : IParameterSetProvider4, IParameterSetProvider2, IParameterSetProvider1,
        IParameterSetProvider, IParameterGroupManagerFactory, IViewLevelManagerFactory,
        IParameterChangeManagerFactory, IParameterDefaultsManagerFactory, IWizardPageManagerFactory,
        IParameterMenuManagerFactory, IManageSoftParameters1, IManageSoftParameters, ICFCCustomToolBoxManagerFactory, IDseToolBoxItemManagerFactory, IValidityRuleManagerFactory, AC30CloneFile.IParameterInformationProvider, IDisposable
    {
        #region Private Members

        
        /// <summary>
        /// Operator level given to the view level manager each time SetupVisibilityManager runs, so
        /// SetDevice also resets the level to this value.
        /// </summary>
        private ViewLevel INITIAL_OPERATOR_LEVEL = ViewLevel.Advanced;

        /// <summary>
        /// The instance of <see cref="IDeviceEditorFrame"/> hosting
        /// this device.  
        /// </summary>
        /// <value>
        /// This is not necessarily the device that this device is 
        /// going to link to, but is in fact the <see cref="IDeviceObject"/> that is placed into
        /// any <see cref="IControlConfigurationObject"/>.
        /// </value>
        private IDeviceEditorFrame deviceEditorFrame;

        /// <summary>
        /// Device used when no editor frame is set. GetDevice(true) replaces it with the modifiable
        /// object, so later reads also see that copy.
        /// </summary>
        private IDeviceObject hostDeviceObject;

        /// <summary>
        /// Node cache shared with the managers that receive this provider. GetDataElements fills it
        /// only while it is empty or after RemoveAllFixedIParameters has raised the regeneration
        /// flag. Because it is observable, each add and remove raises a change notification.
        /// </summary>
        private ObservableCollection<IDataElementNode> dataElementNodes = new ObservableCollection<IDataElementNode>();

                

        /// <summary>
        /// The Factory Object which creates the validators for the <see cref="IDataElementNode"/> objects
        /// </summary>
        private IDataElementNodeValidatorFactory dataElementNodeValidatorFactory = new DataElementNodeValidatorFactory();
            

        /// <summary>
        /// Created in the constructor and released in Dispose. Exposed through
        /// CFCCustomToolBoxManager.
        /// </summary>
        private Seldelio.AP.Common.ICFCCustomToolBoxManager cfcCustomToolBoxManager;
        private Seldelio.AP.Common.IDseToolBoxItemManager dseToolBoxItemManager;

        /// <summary>
        /// The constructor sets these managers and Dispose nulls them, so the getters return null
        /// after disposal. The group manager is the exception: it is created only on first use.
        /// </summary>
        private IParameterChangeManager parameterChangeManager;
        private IParameterDefaultsManager parameterDefaultsManager;
        private IParameterGroupManager parameterGroupManager;
        private IParameterMenuManager parameterMenuManager;
        private IValidityRuleManager validityRuleManager;
        private IViewLevelManager viewLevelManager;
        private IVisibilityManager visibilityManager;
        private IWizardPageManager wizardPageManager;


        /// <summary>
        /// Cached modifiable meta object. GetDeviceObjectToModify reuses it while IsToModify is
        /// true, and Save clears it after writing it back, so the next change fetches a fresh one.
        /// </summary>
        private IMetaObject deviceMetaObject = null;

        /// <summary>
        /// Cached by ApplicationSection. It stays null, and is looked up again on the next read,
        /// until a lookup succeeds.
        /// </summary>
        private IParameterSection3 applicationParameterSection;

        //Hard coded value for the offset added in the fixed parameter writer
        private const long higherRangerFixedParameterStartTag = 2500;

        /// <summary>
        /// Set by RemoveAllFixedIParameters. The next GetDataElements call then rebuilds nodes for
        /// the fixed parameters while the existing soft parameter nodes are kept.
        /// </summary>
        private bool regenerateFixedParametersRequired = false;

        /// <summary>
        /// Created in SetupVisibilityManager and linked to the menu manager in the constructor. It
        /// must therefore exist before that link is made.
        /// </summary>
        private MenuChildrenVisibilityModifier menuChildrenVisibilityModifier;

        /// <summary>
        /// Re-entry guard for Save. It is true only while a save is running, and a finally block
        /// resets it.
        /// </summary>
        private bool saving = false;
        #endregion

        /// <summary>
        /// Gets the Application Parameter Section
        /// </summary>
        public IParameterSection3 ApplicationSection
        {
            get
            {
                // Lookup is lazy. The parameter carrying the application name tag is found in the
                // read-only set, and its section's parent section is taken as the application
                // section. Any exception leaves the field null, so the next read tries again.
                if(applicationParameterSection == null)
                {
                    try
                    {
                        if(GetParameterSet(false) != null)
                        {
                            // Section.Section goes one level up from the section that directly
                            // holds the parameter.
                            applicationParameterSection = GetParameterSet(false).GetParameter((long)Seldelio.Common.Constants.Tag.CoDeSysApplicationName).Section.Section as IParameterSection3;
                        }
                    }
                    catch { }
                }

                return applicationParameterSection;
            }
        }

        /// <summary>
        /// Gets the Device Editor Frame
        /// </summary>
        public IDeviceEditorFrame DeviceEditorFrame
        {
            get { return deviceEditorFrame; }
            set { deviceEditorFrame = value; }
        }

        /// <summary>
        /// Gets the CFC Custom Toolbox Manager
        /// </summary>
        public Seldelio.AP.Common.ICFCCustomToolBoxManager CFCCustomToolBoxManager
        {
            get
            {
                return cfcCustomToolBoxManager;
            }            
        }

        /// <summary>
        /// Gets the Device Specific Editor (DSE) Toolbox Item Manager
        /// </summary>
        public Seldelio.AP.Common.IDseToolBoxItemManager DseToolBoxItemManager
        {
            get
            {
                return dseToolBoxItemManager;
            }            
        }

        /// <summary>
        /// Gets the Parameter Change Manager
        /// </summary>
        public IParameterChangeManager ParameterChangeManager
        {
            get { return parameterChangeManager; }
        }


        /// <summary>
        /// Gets the Parameter Defaults Manager
        /// </summary>
        public IParameterDefaultsManager ParameterDefaultsManager
        {
            get { return parameterDefaultsManager; }
        }
        /// <summary>
        /// Gets the Parameter Group Manager
        /// </summary>
        public IParameterGroupManager ParameterGroupManager
        {
            // The groups are read from the device on first use.
            get { return parameterGroupManager ?? (parameterGroupManager = new ParameterGroupManager(this)); }
        }

        /// <summary>
        /// Gets the Parameter Menu Manager
        /// </summary>
        public IParameterMenuManager ParameterMenuManager
        {
            get
            {
                return parameterMenuManager;
            }
        }

        /// <summary>
        /// Gets the Validity Rules Manager
        /// </summary>
        public IValidityRuleManager ValidityRuleManager
        {
            get
            {
                return validityRuleManager;
            }
        }

        /// <summary>
        /// Gets the View Level Manager
        /// </summary>
        public IViewLevelManager ViewLevelManager
        {
            get
            {
                return viewLevelManager;
            }
        }

        /// <summary>
        /// Gets the Visibility Manager
        /// </summary>
        public IVisibilityManager VisibilityManager
        {
            get
            {
                return visibilityManager;
            }
        }

        /// <summary>
        /// Gets the Wizard Page Manager
        /// </summary>
        public IWizardPageManager WizardPageManager
        {
            get
            {
                return wizardPageManager;
            }
        }

        #region Constructors and Destructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceParameterSetProvider"/> class.
        /// </summary>
        public DeviceParameterSetProvider() : this(null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceParameterSetProvider"/> class.
        /// </summary>
        /// <param name="deviceEditorFrame">The <see cref="IDeviceEditorFrame"/> view.</param>
        /// <param name="hostDeviceObject">The host <see cref="IDeviceObject"/>.</param>
        public DeviceParameterSetProvider(IDeviceEditorFrame deviceEditorFrame, IDeviceObject hostDeviceObject)
        {
            // The fields must be assigned before SetupVisibilityManager, because it calls
            // GetDataElements, which reaches the device through them. With both arguments null,
            // the node collection stays empty.
            this.deviceEditorFrame = deviceEditorFrame;
            this.hostDeviceObject = hostDeviceObject;
            SetupVisibilityManager();

            dseToolBoxItemManager = new DseToolBoxItemManager(this);
            cfcCustomToolBoxManager = new CFCCustomToolBoxManager(this);

            // These managers are created after the visibility setup. So they exist only once the
            // initial node collection has already been built.
            parameterChangeManager = new ParameterChangeManager((IParameterSetProvider)this);
            parameterDefaultsManager = new ParameterDefaultsManager(this);
            parameterMenuManager = new ParameterMenuManager(this);
            menuChildrenVisibilityModifier.SetParameterMenuManager((IParameterMenuManager2)parameterMenuManager);
            wizardPageManager = new WizardPageManager(this);
        }

        /// <summary>
        /// Creates a new visibility manager and adds three modifiers in turn: view level, validity
        /// rules and menu children. It then initialises the manager with the current nodes. Both
        /// the constructor and SetDevice call it, and each call replaces the three modifier fields.
        /// </summary>
        private void SetupVisibilityManager()
        {
            visibilityManager = new VisibilityManager();
            viewLevelManager = new ViewLevelManager();
            // The level is set before the manager is added as a modifier, so the first visibility
            // pass already uses it.
            viewLevelManager.SelectedOperatorLevel = INITIAL_OPERATOR_LEVEL;

            visibilityManager.AddVisibilityModifier(viewLevelManager as IVisibilityModifier);

            validityRuleManager = new ValidityRuleManager(this);
            visibilityManager.AddVisibilityModifier(validityRuleManager as IVisibilityModifier);

            menuChildrenVisibilityModifier = new MenuChildrenVisibilityModifier();
            visibilityManager.AddVisibilityModifier(menuChildrenVisibilityModifier);

            // Initialise receives the nodes only after all three modifiers are registered. If the
            // device is not available yet, the collection passed is empty.
            visibilityManager.Initialise(GetDataElements());

        }

        
        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the device.
        /// </summary>
        /// <param name="toModify">if set to <c>true</c> [to modify].</param>
        /// <returns></returns>
        public IDeviceObject GetDevice(bool toModify)
        {
            // The editor frame takes priority. Each call asks it again for the object, in read or
            // modify form, and stores the answer in hostDeviceObject.
            if (deviceEditorFrame != null)
            {
                hostDeviceObject = deviceEditorFrame.GetDeviceObject(toModify);
            }
            else if (hostDeviceObject != null)
            {
                // Without a frame, the stored device is swapped for its modifiable form only when
                // one is requested and the object manager does not already treat it as one. A
                // read-only request returns whatever is currently stored.
                if (toModify)
                {
                    if (!SystemInstances.ObjectMgr.IsObjectToModify(hostDeviceObject.MetaObject))
                    {
                        hostDeviceObject = (IDeviceObject)SystemInstances.ObjectMgr.GetObjectToModify(hostDeviceObject.MetaObject).Object;
                    }
                }                
            }

            // This is null when neither a frame nor a host device has been supplied.
            return hostDeviceObject;
        }

        /// <summary>
        /// Gets the objects to modify.
        /// </summary>
        /// <returns></returns>
        public IMetaObject GetDeviceObjectToModify()
        {
            // The cached object is reused only while it is still in the modifiable state. After
            // Save clears the field, or once the object is no longer modifiable, a new one is
            // fetched.
            if (deviceMetaObject != null && deviceMetaObject.IsToModify)
            {
                //We previously already got the object to modify, so just return it.
                return deviceMetaObject;
            }

            // With an editor frame, the editor itself provides the modifiable object.
            if (deviceEditorFrame != null)
            {
                deviceMetaObject = deviceEditorFrame.Editor.GetObjectToModify();
            }
            else if (hostDeviceObject != null)
            {
                // If the host device is already the modifiable instance, its meta object is cached
                // directly. This avoids asking the object manager for another copy.
                if (SystemInstances.ObjectMgr.IsObjectToModify(hostDeviceObject.MetaObject))
                {
                    //The hostDeviceObject is already an objectToModify, lets store this and reuse find next time.
                    deviceMetaObject = hostDeviceObject.MetaObject;
                }
                else
                {
                    //The host device is not already to modify, get the object to modify.
                    deviceMetaObject = SystemInstances.ObjectMgr.GetObjectToModify(hostDeviceObject.MetaObject);
                }             
            }
            else
            {
                // With neither a frame nor a host device, the last cached value is returned, which
                // may be null.
                return deviceMetaObject;
            }
            return deviceMetaObject;
        }

        /// <summary>
        /// Gets the parameter set of the device.
        /// </summary>
        /// <param name="bToModify">if set to <c>true</c> the parameter set to modify is returned.</param>
        /// <returns></returns>
        public IParameterSet GetParameterSet(bool bToModify)
        {
            // This null check also refreshes hostDeviceObject from the frame when a frame is set.
            if (GetDevice(false) == null) return null;
            if (deviceEditorFrame != null)
            {
                // The frame is asked twice, once for the null test and once for the set.
                if (deviceEditorFrame.GetDeviceObject(bToModify) != null)
                {
                    return deviceEditorFrame.GetDeviceObject(bToModify).DeviceParameterSet;
                }
                return null;
            }
            else if (hostDeviceObject != null)
            {
                // Asking for a modifiable set without a frame forces the device into modify mode.
                // GetDeviceObjectToModify stores its result in deviceMetaObject, and the set is
                // read from there.
                if (bToModify)
                {
                    //The device expects to get the Parameters Set which needs modifying, so we force the DSE device to modify here.
                    try
                    {
                        var metaObjectToModify = GetDeviceObjectToModify();
                        return ((IDeviceObject)deviceMetaObject.Object).DeviceParameterSet;
                    }
                    catch
                    {
                        // If getting the modifiable object throws, the read-only set of the host
                        // device is returned instead.
                        return hostDeviceObject.DeviceParameterSet;
                    }
                }

                return hostDeviceObject.DeviceParameterSet;

                
            }
            return null;
        }

        /// <summary>
        /// Gets the data elements.
        /// </summary>
        /// <returns></returns>
        public ObservableCollection<IDataElementNode> GetDataElements()
        {
            // Regeneration path, used after RemoveAllFixedIParameters. Only fixed parameters get
            // new nodes here, because soft parameter nodes were never removed and would otherwise
            // appear twice.
            if(regenerateFixedParametersRequired)
            {
                //it should be safe to read parameters here as well, as we should have cleared them out before this was set

                IParameterSet parameterSet = GetParameterSet(false);
                if(parameterSet != null)
                {
                    foreach(IParameter parameter in parameterSet)
                    {
                        // Tags flagged by IsParameterObsoleteOrProductionOnly never get nodes,
                        // although they stay in the parameter set.
                        if (IsParameterObsoleteOrProductionOnly(parameter.Id)) continue;
                        // This skips the soft range, from SoftParameterStartTag inclusive to 2500
                        // exclusive. A tag of 2500 or more is treated as fixed and gets a node.
                        if(parameter.Id >= SoftParameter.SoftParameterStartTag && parameter.Id < higherRangerFixedParameterStartTag) continue; //continue past soft parameters
                        
                        IDataElementNode4 dataElementNode = new DataElementNode(parameter, dataElementNodeValidatorFactory, (IParameterSetProvider)this);
                        dataElementNodes.Add(dataElementNode);
                        // The flag is cleared only once a parameter has actually produced a node.
                        // If no set is found, regeneration is attempted again on the next call.
                        regenerateFixedParametersRequired = false;
                    }
                }
                // Old firmware defaults and clone categories are applied to the whole collection,
                // soft nodes included, after each rebuild.
                AddMissingCustomAttributesForOldFW(dataElementNodes);
            }
            else if(dataElementNodes != null && dataElementNodes.Count == 0)
            {
                IParameterSet parameterSet = GetParameterSet(false);
                if (parameterSet != null)
                {
                    foreach (IParameter parameter in parameterSet)
                    {
                        if (IsParameterObsoleteOrProductionOnly(parameter.Id)) continue;

                        IDataElementNode4 dataElementNode = new DataElementNode(parameter, dataElementNodeValidatorFactory, (IParameterSetProvider)this);
                        dataElementNodes.Add(dataElementNode);
                    }
                }
                AddMissingCustomAttributesForOldFW(dataElementNodes);
            }
            // The same collection instance is returned on every call, so callers that hold it see
            // later adds and removes.
            return dataElementNodes;
        }

        /// <summary>
        ///     Allows backwards compatibility for ULDM files read into the v1.4 or v1.2 FW
        /// </summary>
        /// <param name="dataElementNodes"></param>
        private void AddMissingCustomAttributesForOldFW(ObservableCollection<IDataElementNode> dataElementNodes)
        {
            // Every exception, including a version string that Version.Parse rejects, is
            // swallowed. Patches made before the failure remain.
            try
            {
                if (GetDevice(false) != null)
                {
                    Version ver = Version.Parse(GetDevice(false).DeviceIdentification.Version);

                    if (ver.Major == 1 && ver.Minor < 5)
                    {
                        // Each lookup scans the whole collection and takes the first node with the
                        // id. Ids with no node are skipped.
                        IDataElementNode patchedNode = dataElementNodes.Where(p => p.ParameterId == 697).FirstOrDefault();
                        if(patchedNode != null)
                        {
                             (patchedNode as DataElementNode).SetBitFieldDefault(Convert.ToUInt32("0xFFFFFF7F", 16));
                        }
                        
                        patchedNode = dataElementNodes.Where(p => p.ParameterId == 763).FirstOrDefault();
                        if (patchedNode != null)
                        {
                            (patchedNode as DataElementNode).SetBitFieldDefault(Convert.ToUInt32("0xFFFFFFFF", 16));
                        }

                        patchedNode = dataElementNodes.Where(p => p.ParameterId == 829).FirstOrDefault();
                        if (patchedNode != null)
                        {
                            (patchedNode as DataElementNode).SetBitFieldDefault(Convert.ToUInt32("0xFFFFFFFF", 16));
                        }

                        patchedNode = dataElementNodes.Where(p => p.ParameterId == 1147).FirstOrDefault();
                        if (patchedNode != null)
                        {
                            (patchedNode as DataElementNode).SetArrayTypeDefault("{1,62,62,62,62,62,62,62}");
                        }

                        patchedNode = dataElementNodes.Where(p => p.ParameterId == 1472).FirstOrDefault();
                        if (patchedNode != null)
                        {
                            (patchedNode as DataElementNode).SetBitFieldDefault(Convert.ToUInt32("0xFFFFFFFF", 16));
                        }

                        // The id lists are held as comma-separated text and split into strings.
                        // Each string is parsed with Int64.Parse inside the lookup, so a malformed
                        // entry throws and ends patching through the outer catch.
                        List<string> equal_bit_masks = "200,201,202,209,212,215,219,229,238,933,934,935,961,1091,1092".Split(',').ToList();
                        List<string> input_bit_masks = "249,251,252,253,256,257,274,275,276,277,278,279,280,281,282,283,284,294,295,296,297,298,299,300,301,302,303,304,308,309,314,315,316,318,321,322,324,325,326,327,328,329,330".Split(',').ToList();
                        input_bit_masks.AddRange("331,356,357,358,365,366,367,368,412,414,447,448,449,455,456,457,458,459,460,461,467,468,469,470,471,472,473,474,475,511,512,555,556,557,558,559,560,561,562,563,564,565,568,569,570,571,572,573,574,575,576,577,578".Split(',').ToList());
                        input_bit_masks.AddRange("579,580,581,582,583,584,585,586,587,588,589,590,907,976,1249,1250,1256,1263,1388,1405,1459,1519,1522,1523,1524,1525,1530,1531,1532,1533,1550".Split(',').ToList());

                        // Some ids here, such as 956 and 1453 to 1457, are excluded by
                        // IsParameterObsoleteOrProductionOnly. They have no node, so their entries
                        // have no effect.
                        List<string> clone_none = "5,22,39,40,41,42,43,45,46,47,49,50,51,52,53,54,185,186,187,188,189,195,196,197,198,208,211,214,218,221,224,225,228,234,237,239,240,250,254,255,285,286,287,288".Split(',').ToList();
                        clone_none.AddRange("289,290,291,292,293,306,332,333,334,335,336,337,338,339,340,341,342,343,344,345,346,347,348,349,352,353,355,359,363,369,370,377,378,380,381,382,383,384,385,386,387,388,389,391".Split(',').ToList());
                        clone_none.AddRange("392,393,394,395,396,397,398,399,400,401,402,403,404,405,406,407,408,409,410,411,420,421,453,454,462,463,465,466,480,481,482,483,498,499,500,510,513,514,533,534,535,536,538,541,543".Split(',').ToList());
                        clone_none.AddRange("544,545,546,547,548,553,554,591,592,593,610,627,644,661,678,682,683,687,688,693,694,695,696,763,829,895,909,910,911,913,914,917,918,919,920,926,927,928,937,938,943,951,954,956,968".Split(',').ToList());
                        clone_none.AddRange("972,977,984,985,986,988,989,990,991,992,993,994,995,996,997,998,999,1000,1001,1002,1003,1007,1008,1009,1010,1011,1012,1013,1017,1021,1025,1029,1033,1034,1038,1039,1040,1047,1048".Split(',').ToList());
                        clone_none.AddRange("1054,1061,1068,1089,1099,1100,1107,1109,1116,1121,1125,1134,1139,1143,1144,1145,1173,1174,1175,1176,1177,1179,1180,1181,1182,1183,1185,1186,1187,1240,1241,1245,1251,1252,1254,1258".Split(',').ToList());
                        clone_none.AddRange("1269,1270,1311,1352,1387,1406,1407,1408,1442,1453,1454".Split(',').ToList());
                        clone_none.AddRange("1455,1456,1457,1507,1508,1509,1510,1516,1517,1518,1520,1521,1527,1528,1529,1534,1537,1538,1539,1540,1541,1542,1543,1551,1552,1553,1554,1564,1565".Split(',').ToList());

                        string stack_dependant = "987";

                        // The lists are applied in order: equal bitmask, input bitmask, clone
                        // none, then stack dependent. An id present in more than one list keeps
                        // the category of the later loop.
                        foreach (string tagText in equal_bit_masks)
                        {
                            var node = dataElementNodes.Where(p => p.ParameterId == Int64.Parse(tagText)).FirstOrDefault();
                            if (node != null)
                            {
                                (node as DataElementNode).CloneCategory = Common.CloneCategory.EqualBitmask;
                            }
                        }

                        foreach (string tagText in input_bit_masks)
                        {
                            var node = dataElementNodes.Where(p => p.ParameterId == Int64.Parse(tagText)).FirstOrDefault();
                            if (node != null)
                            {
                                (node as DataElementNode).CloneCategory = Common.CloneCategory.InputBitmask;
                            }
                        }

                        foreach (string tagText in clone_none)
                        {
                            var node = dataElementNodes.Where(p => p.ParameterId == Int64.Parse(tagText)).FirstOrDefault();
                            if (node != null)
                            {
                                (node as DataElementNode).CloneCategory = Common.CloneCategory.CloneNone;
                            }
                        }

                        var stack_depend_data = dataElementNodes.Where(p => p.ParameterId == Int64.Parse(stack_dependant)).FirstOrDefault();
                        if (stack_depend_data != null)
                        {
                            (stack_depend_data as DataElementNode).CloneCategory = Common.CloneCategory.StackDependent;
                        }
                    }
                }
            }
            catch
            {
                //leave as they are
            }
        }

        /// <summary>
        /// The six tags listed return true and every other tag returns false. GetDataElements uses
        /// this to leave those parameters without nodes.
        /// </summary>
        private bool IsParameterObsoleteOrProductionOnly(long tag)
        {
            switch (tag)
            {
                case 956://Set Encoder 1 Role
                case 1453://Enc 1 Line Count
                case 1454://Enc 1 Pole Pairs
                case 1455://Encoder 2 Line Count
                case 1456://Encoder 2 Pole Pairs
                case 1457://Encoder 2 Auto Trim
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Gets the Data Element Node for the ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public IDataElementNode GetDataElement(long id)
        {
            try
            {
                // This may trigger the lazy build or a regeneration. The first node with a
                // matching id is returned, or null when there is none or when building throws.
                return GetDataElements().Where(p => p.ParameterId == id).FirstOrDefault();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the Parameter Value Converter for the ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public AC30CloneFile.IParameterValueConverter GetParameterValueConverter(long id)
        {
            // The converter is the validator the factory makes for the node's data element. The
            // result is null if the node is missing, is not an IDataElementNode6, or its validator
            // does not implement the converter interface.
            IDataElementNode6 dataNode = GetDataElement(id) as IDataElementNode6;
            if (dataNode != null) return dataElementNodeValidatorFactory.GetValidator(dataNode.DataElement) as AC30CloneFile.IParameterValueConverter;
            return null;
        }
        /// <summary>
        /// Returns the node's visible name when a node exists for the id, and a fixed text
        /// otherwise.
        /// </summary>
        public string GetParameterName(long id)
        {
            IDataElementNode6 dataNode = GetDataElement(id) as IDataElementNode6;
            if (dataNode != null) return dataNode.VisibleName;
            return "Parameter Name Found";
        }

        /// <summary>
        /// A missing node, or one without a clone category, is reported as CloneNone.
        /// </summary>
        public CloneCategory GetParameterCloneCategory(long id)
        {
            IHasCloneCategory dataNode = GetDataElement(id) as IHasCloneCategory;
            if (dataNode != null) return dataNode.CloneCategory;
            return CloneCategory.CloneNone;
        }

        /// <summary>
        /// Returns 0 when no node exists. Otherwise the signature is read through the node's
        /// IDataElementNode5 view.
        /// </summary>
        public UInt32 GetParameterSignature(long id)
        {

            IDataElementNode6 dataNode = GetDataElement(id) as IDataElementNode6;
            if (dataNode != null) return (dataNode as IDataElementNode5).ParameterSignatureInTool;
            return 0;
        }

        /// <summary>
        /// Sets the device online or offline
        /// </summary>
        public bool IsDeviceOnline
        {
            // Set-only property. The flag is pushed to the nodes that exist now, and nodes built
            // later are not updated by it.
            set
            {
                foreach (var currentNode in dataElementNodes)
                {
                    currentNode.IsOnline = value;
                }
            }
        }



        /// <summary>
        /// Sets the device.
        /// </summary>
        /// <param name="device">The device.</param>
        public void SetDevice(IDeviceObject device)
        {
            // Trace.TraceInformation treats the first argument as a format string and the device
            // as a format argument.
            Trace.TraceInformation("AC30:SetDEvice", device);
            this.hostDeviceObject = device;            
            // This rebuilds the visibility, view level and validity managers. It then passes them
            // the node collection, which is rebuilt only if it is still empty.
            SetupVisibilityManager();           
        }

        /// <summary>
        /// Adds a soft parameter to the local device. Typically soft parameters should be added to the Root device but there is no API to do this.
        /// </summary>
        /// <param name="softParameterEnum">Soft parameter ENUM object.</param>
        /// <returns></returns>
        public bool AddSoftParameterEnum(SoftParameters.ISoftParameterEnum softParameterEnum)
        {
            // Any failure returns false, for example when no modifiable object can be obtained or
            // the object is not an IDeviceObject14. Steps completed before the failure are not
            // undone.
            try
            {
                string deviceName = "local";
                // Called for its side effect of caching the modifiable object in deviceMetaObject,
                // which the next line reads.
                GetDeviceObjectToModify();

                IDeviceObject14 deviceObj = deviceMetaObject.Object as IDeviceObject14;
                
                ITypeEnum softParameterEnumType = null;

                // Enum types are keyed as "local:" plus the XML type name. If a matching key holds
                // a value that is not an enum, a new enum type is added.
                foreach (var type in deviceObj.TypeDefinitions.Types)
                {
                    if (type.Key == deviceName + ":" + softParameterEnum.DeviceXmlTypeName && type.Value is ITypeEnum)
                    {
                        softParameterEnumType = type.Value as ITypeEnum;
                    }
                }

                if (softParameterEnumType == null)
                {
                    softParameterEnumType = deviceObj.TypeDefinitions.AddEnumType(deviceName, softParameterEnum.DeviceXmlTypeName, SoftParameter.SoftParameterEnumType);
                }

                if (softParameterEnumType.TypeComponents != null)
                {
                    // Existing entries are cleared so that the enum is rebuilt from EnumList
                    // rather than appended to.
                    softParameterEnumType.TypeComponents.Clear();
                }

                int enumCount = 0;
                foreach (var option in softParameterEnum.EnumList.Split(SoftParameter.SoftParameterEnumDelimiter))
                {
                    string currentOption = option;
                    // An option written as "name:=value" is reduced to its name. For example,
                    // "Off:=3" becomes "Off:3" and then "Off".
                    if (currentOption.Contains(":="))
                    {
                        string optionWithColon = currentOption.Replace(":=", ":");                        

                        try
                        {
                            currentOption = optionWithColon.Split(':')[0];
                        }
                        catch { }

                    }

                    IStringRef value = deviceObj.StringTable.CreateStringRef(deviceName, currentOption, currentOption);
                    // Each enum value is the option's position starting at 0, not any number
                    // written after ":=". For example, "Off:=3" followed by "On:=7" gives "Off"
                    // the value 0 and "On" the value 1.
                    softParameterEnumType.AddEnum(currentOption, value, enumCount.ToString());                    
                    enumCount++;
                }
                // Writing through the indexer stores the type under its key whether it was found
                // or newly added.
                deviceObj.TypeDefinitions.Types[deviceName + ":" + softParameterEnum.DeviceXmlTypeName] = softParameterEnumType;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Removes the soft parameter enum from the device.
        /// </summary>
        /// <param name="softParameterEnumToRemove">The soft parameter enum to remove.</param>
        public void RemoveSoftParameterEnum(SoftParameters.ISoftParameterEnum softParameterEnumToRemove)
        {
            // Also sets deviceMetaObject. Unlike AddSoftParameterEnum, this method has no catch,
            // so failures reach the caller.
            GetDeviceObjectToModify();
            IDeviceObject14 deviceObj = deviceMetaObject.Object as IDeviceObject14;

            deviceObj.TypeDefinitions.Types.Remove("local:" + softParameterEnumToRemove.DeviceXmlTypeName);
        }

        public void RemoveSoftParameter(long tag)
        {
            // The node is looked up before the parameter is removed, so it can still be found and
            // detached from the managers afterwards.
            IDataElementNode targetParameterData = GetDataElement(tag);
            // The parameter is removed from the modifiable set only if it is present. This also
            // puts the device into modify mode when there is no editor frame.
            if (GetParameterSet(true).Contains(tag))
            {
                GetParameterSet(true).RemoveParameter(tag);
            }
            // Without a node, only the parameter set changes. With a node, it is taken out of the
            // cache and unregistered from the validity, visibility and change managers, so none of
            // them keeps acting on it.
            if (targetParameterData != null)
            {
                dataElementNodes.Remove(targetParameterData);
                if (validityRuleManager != null)
                {
                    ((IVisibilityModifier1)validityRuleManager).RemoveObjectToManage(targetParameterData as IHasIsVisibleProperty);
                }

                if (visibilityManager != null)
                {
                    ((IVisibilityManager1)visibilityManager).RemoveObjectToManage(targetParameterData as IHasIsVisibleProperty);
                }

                if (parameterChangeManager != null)
                {
                    ((IParameterChangeManager3)parameterChangeManager).RemoveChangedEventForDataElementNode(targetParameterData);
                }
            }
        }

        /// <summary>
        /// Adds the soft parameter range to the local device
        /// </summary>
        /// <param name="softParameter">The parameter.</param>
        /// <returns></returns>
        private bool AddSoftParameterRange(SoftParameters.ISoftParameter1 softParameter)
        {
            try
            {
                // Nothing is written unless both Min and Max are non-empty, and in that case the
                // result is false.
                if (!string.IsNullOrEmpty(softParameter.Min) && !string.IsNullOrEmpty(softParameter.Max))
                {
                    string minnum = softParameter.Min;
                    // Values written as "16#" hex literals are turned into decimal text. For
                    // example, "16#FF" splits into "16" and "FF", and Convert.ToInt32("FF", 16)
                    // gives "255". Other values are kept as written.
                    if (minnum.StartsWith("16#"))
                    {
                        minnum = Convert.ToInt32(minnum.Split('#')[1], int.Parse(minnum.Split('#')[0].Trim())).ToString();
                    }

                    string maxnum = softParameter.Max;
                    if (maxnum.StartsWith("16#"))
                    {
                        maxnum = Convert.ToInt32(maxnum.Split('#')[1], int.Parse(maxnum.Split('#')[0].Trim())).ToString();
                    }

                    string defaultnum = softParameter.Default;
                    if (defaultnum.StartsWith("16#"))
                    {
                        defaultnum = Convert.ToInt32(defaultnum.Split('#')[1], int.Parse(defaultnum.Split('#')[0].Trim())).ToString();
                    }

                    string deviceName = "local";
                    // Called for its side effect of caching the modifiable object in
                    // deviceMetaObject.
                    GetDeviceObjectToModify();

                    IDeviceObject14 deviceObj = deviceMetaObject.Object as IDeviceObject14;

                    ITypeRange softParameterRangeType = null;

                    foreach (var type in deviceObj.TypeDefinitions.Types)
                    {
                        // The key compared is the part of CodeSysType after the first colon. For
                        // example, "local:MyRange" gives "MyRange".
                        if (type.Key == softParameter.CodeSysType.Split(':')[1] && type.Value is ITypeRange)
                        {
                            softParameterRangeType = type.Value as ITypeRange;
                        }
                    }

                    if (softParameterRangeType == null)
                    {
                        softParameterRangeType = deviceObj.TypeDefinitions.AddRangeType(deviceName, softParameter.CodeSysType.Split(':')[1], SoftParameter.SoftParameterEnumType);
                    }

                    // The base type is "std:" followed by the lower-cased ParameterType name. For
                    // example, a type that prints as "UINT" gives "std:uint".
                    softParameterRangeType.BaseType = "std:" + softParameter.ParameterType.ToString().ToLowerInvariant();
                    softParameterRangeType.Default = defaultnum;
                    softParameterRangeType.Max = maxnum;
                    softParameterRangeType.Min = minnum;

                    // The type is stored back under the same key used for the lookup, and any
                    // earlier limits are overwritten.
                    deviceObj.TypeDefinitions.Types[softParameter.CodeSysType.Split(':')[1]] = softParameterRangeType;

                    return true;
                }
            }
            catch
            {
            }
            return false;

        }

        /// <summary>
        /// Removes the fixed parameters from the device.
        /// </summary>
        public void RemoveAllFixedIParameters()
        {
            // Ids are collected first and removed afterwards, so the set is not changed while its
            // enumerator is in use.
            List<long> Parameterstodelete = new List<long>();
            IParameterSet parameterSet = GetParameterSet(true);
            foreach (IParameter parameter in parameterSet)
            {
                // Fixed parameters are selected as every tag outside the soft range. So tags below
                // SoftParameterStartTag and tags from 2500 up are both removed.
                if (parameter.Id < SoftParameter.SoftParameterStartTag || parameter.Id >= higherRangerFixedParameterStartTag) //added as a fix for Users tags generated in 3.4
                {
                    Parameterstodelete.Add(parameter.Id);
                }
            }

            foreach (long id in Parameterstodelete)
            {
                parameterSet.RemoveParameter(id);
            }

            foreach (long toremove in Parameterstodelete)
            {
                // Ids that never had a node, such as the excluded tags, give null here. Removing
                // null from the collection does nothing.
                IDataElementNode targetParameterData = GetDataElement(toremove);
                dataElementNodes.Remove(targetParameterData);
            }
            // The flag makes the next GetDataElements call build fixed nodes again from whatever
            // parameters the set then holds. Soft nodes are left in place.
            regenerateFixedParametersRequired = true; //set this so if we open a file this is triggered to regenerate the parameter set
            // Save runs only after the set and the cache agree again.
            Save();
        }

        /// <summary>
        /// Removes the soft parameters from the device.
        /// </summary>
        public void RemoveAllSoftParameters()
        {           
            // Soft ids are taken from the node cache, not from the parameter set. A soft parameter
            // without a node is therefore not removed.
            List<long> Parameterstodelete = new List<long>();

            foreach (IDataElementNode dataElementNode in dataElementNodes)
            {
                if (dataElementNode.ParameterId >= SoftParameter.SoftParameterStartTag && dataElementNode.ParameterId < higherRangerFixedParameterStartTag)
                {
                    Parameterstodelete.Add(dataElementNode.ParameterId);
                }
            }

            IParameterSet parameterSet = GetParameterSet(true);
            foreach (long id in Parameterstodelete)
            {                
                parameterSet.RemoveParameter(id);                
            }

            foreach (long toremove in Parameterstodelete)
            {
                IDataElementNode targetParameterData = GetDataElement(toremove);
                dataElementNodes.Remove(targetParameterData); 
            }
            Save();
        }

        /// <summary>
        /// Saves this instance.
        /// </summary>
        public bool Save()
        {
            // The device counts as dirty when the change manager holds changed parameters or the
            // primary project is dirty. When it is not dirty, nothing is copied or written.
            bool isDirty = false; 
            if (this.ParameterChangeManager != null)
            {
                isDirty = this.ParameterChangeManager.ChangedParametersInternal.Count > 0 || SystemInstances.Engine.Projects.PrimaryProject.Dirty;
            }
            else
            {
                isDirty = SystemInstances.Engine.Projects.PrimaryProject.Dirty;
            }

			/*
			 *	A save that is already in progress is not started again, so the offline device parameter values
			 * are not persisted a second time while saving.
			 */
			if (!saving)
            {
                saving = true;

				try
				{
					// Each node's value is copied into the user comment of the parameter with the
					// same id in the modifiable set. Nodes without a matching parameter are
					// skipped.
					if (isDirty)
					{
						IParameterSet parameterSet = GetParameterSet(true);

						foreach (IDataElementNode node in GetDataElements())
						{
							IParameter par = parameterSet.GetParameter(node.ParameterId);
							if (par != null)
							{
								IDataElement8 dataElement = par as IDataElement8;
								// Each node has its own try block, so one failing node is traced
								// and the rest are still copied.
								try
								{
									if (node.IsEnum)
									{
										uint val = 0;
										// A value that parses as an unsigned integer is stored as
										// it is. Any other value is replaced by its enum index.
										// For example, "3" is stored as "3", while a name is
										// stored as the index GetEnumIndex returns.
										if (!uint.TryParse(node.Value?.ToString(), out val))
										{
											string index = node.GetEnumIndex(node.Value);
											dataElement.UserComment = index;
										}
										else
											dataElement.UserComment = node.Value != null ? node.Value.ToString() : null;
									}
									else if (node.HasChildren)
									{
										//add the child values
										try
										{
											int i = 0;
											// Sub-elements are matched to child nodes by position.
											// If there are fewer children than sub-elements, the
											// index throws, the error is traced, the remaining
											// sub-elements are left unchanged, and the header
											// value is still written.
											foreach (IDataElement el in par.SubElements)
											{
												el.UserComment = node.Children[i].Value != null ? node.Children[i].Value.ToString() : null;
												i++;
											}
										}
										catch (Exception ex)
										{
											Trace.WriteLine(ex);
										}

										dataElement.UserComment = node.Value != null ? node.Value.ToString() : null; //default value is on the header node
									}
									else
										dataElement.UserComment = node.Value != null ? node.Value.ToString() : null; //default value is on the header node
								}
								catch (Exception ex)
								{
									Trace.WriteLine(ex);
								}
							}
						}
					}

					if (isDirty)
					{
						// With an editor, the editor saves the object, and errors are swallowed.
						// Without one, the object manager writes the cached modifiable object.
						if (deviceEditorFrame != null && deviceEditorFrame.Editor != null) //don't try and save the document if there isnt one - this happens when building
                        {
							try
							{
								deviceEditorFrame.Editor.Save(true);
							}
							catch
							{

							}
						}
						else
						{
							// If the cached object is still modifiable, it is written back. The
							// cache is then cleared either way, so the next change fetches the
							// object again.
							if (GetDeviceObjectToModify() != null)
							{
								if (deviceMetaObject.IsToModify)
								{
									SystemInstances.ObjectMgr.SetObject(deviceMetaObject, true, null);
								}
								deviceMetaObject = null;
							}
						}
					}
				}
				finally
				{
					// The guard is reset even if an exception escapes, so later saves are not
					// blocked.
					saving = false;
				}
			}
			// The result is true on every path.
			return true;
		}

        /// <summary>
        /// Use the Compact XML to modify the parameters so that only the default parameter set is used
        /// Allows only parameters in the compact parameter set to be present in the device
        /// </summary>
        public bool UseCompactParameterSet()
        {
            try
            {
                // Only fixed parameters are filtered against the allowed list. Soft parameters are
                // kept whatever the list contains.
                List<long> ParametersToAllow = GetCompactParameterSetFromXml();


                List<long> Parameterstodelete = new List<long>();
                IParameterSet parameterSet = GetParameterSet(true);
                foreach (IParameter parameter in parameterSet)
                {
                    // Uses the same fixed-range test as RemoveAllFixedIParameters, with collection
                    // before removal for the same reason.
                    if (parameter.Id < SoftParameter.SoftParameterStartTag || parameter.Id >= higherRangerFixedParameterStartTag) //added as a fix for Users tags generated in 3.4
                    {
                        Parameterstodelete.Add(parameter.Id);
                    }
                }

                foreach (long id in Parameterstodelete)
                {
                    if (!ParametersToAllow.Contains(id))
                    {
                        parameterSet.RemoveParameter(id);
                    }
                }

                // Nodes are removed for the same ids taken out of the set. Unlike
                // RemoveAllFixedIParameters, the regeneration flag is not set here.
                foreach (long toremove in Parameterstodelete)
                {
                    if (!ParametersToAllow.Contains(toremove))
                    {
                        IDataElementNode targetParameterData = GetDataElement(toremove);
                        dataElementNodes.Remove(targetParameterData);
                    }
                }
                Save();
                return true;
            }
            catch
            {
                // Any exception returns false, and the removals already made stay in place.
                return false;
            }
        }

        /// <summary>
        /// Tells the parameter menu manager to re-generate the application menus
        /// </summary>
        public void UpdateApplicationMenus()
        {
            // This only sets a flag on the menu manager, which rebuilds the menus itself. After
            // Dispose the manager is null and the call does nothing.
            if(parameterMenuManager != null)            
            {
                (parameterMenuManager as IParameterMenuManager2).SetReGenerateMenuFlag();
            }
        }

        #endregion



        #region IDisposable Support

        /// <summary>
        /// Releases the managers and the data element nodes held by this instance.
        /// </summary>
        /// <param name="disposing">true when called from <see cref="Dispose()"/>.</param>
        private void Dispose(bool disposing)
        {
            // Each manager is disposed and its field set to null. A second call finds every field
            // null and the collection empty, so nothing is disposed twice. The disposing argument
            // is not read.
            if (wizardPageManager != null)
            {
                ((IDisposable)wizardPageManager).Dispose();
                wizardPageManager = null;
            }

            if (validityRuleManager != null)
            {
                ((IDisposable)validityRuleManager).Dispose();
                validityRuleManager = null;
            }

            if (visibilityManager != null)
            {
                ((IDisposable)visibilityManager).Dispose();
                visibilityManager = null;
            }

            if (parameterDefaultsManager != null)
            {
                ((IDisposable)parameterDefaultsManager).Dispose();
                parameterDefaultsManager = null;
            }

            if (parameterChangeManager != null)
            {
                ((IDisposable)parameterChangeManager).Dispose();
                parameterChangeManager = null;
            }

            if (parameterMenuManager != null)
            {
                ((IDisposable)parameterMenuManager).Dispose();
                parameterMenuManager = null;
            }


            if (dseToolBoxItemManager != null)
            {
                ((IDisposable)dseToolBoxItemManager).Dispose();
                dseToolBoxItemManager = null;
            }

            if (cfcCustomToolBoxManager != null)
            {
                ((IDisposable)cfcCustomToolBoxManager).Dispose();
                cfcCustomToolBoxManager = null;
            }

            // Nodes that implement IDisposable are disposed before they leave the collection.
            foreach (IDataElementNode4 dataElementNode in dataElementNodes)
            {
                if (dataElementNode is IDisposable)
                {
                    ((IDisposable)dataElementNode).Dispose();
                }
            }

            // Removing from the end avoids shifting the remaining items, and each removal raises a
            // change notification.
            for (int index = dataElementNodes.Count - 1; index >= 0; index--)
            {
                dataElementNodes.RemoveAt(index);
            }

            // The view level manager is only released and is not disposed here.
            viewLevelManager = null;
        }
        

        /// <summary>
        /// This code is added to correctly implement the disposable pattern.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion

    }
}
