using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Online;
using static _3S.CoDeSys.Core.SystemInstances;
using _3S.CoDeSys.DeviceObject;
using Seldelio.AP.Common;
using Seldelio.AP.Common.SoftParameters;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.DataElementNodeValidators;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    /// <summary>
    /// Wraps a IParameter for Display and provides additional functionality.
    /// </summary>
    public class DataElementNode : IDataElementNode6,
                                   INotifyPropertyChanged,
                                   IHasVisibleOnScreen,
                                   IDownloadToDrive,
                                   IHasValidityRuleId,
                                   IHasViewLevel,
                                   IHasWriteLevel1,
                                   IHasIsPassword,
                                   IHasIsIpAddress,
                                   IHasIsVisibleProperty,
                                   IHasValueChanged,
                                   IHasIsPref,
                                   IHasIsReserved,
                                   IHasSaveLevel,
                                   IHasCloneCategory,
                                   IHasIsAutotune,
                                   ISuspendNotifyPropertyChanged,
                                   IDisposable
    {
        #region Private Enums
        /// <summary>
        /// Selects which per-node value the shared combine and split helpers read from children or
        /// write to them, so one loop serves Value, the login value and ValueToWrite alike;
        /// DefaultValue is only read, and OnlineValue is only used when joining array children.
        /// </summary>
        private enum TargetProperty
        {
            Value,
            ValueInDriveAtLogin,
            ValueToWrite,
            DefaultValue,
            OnlineValue
        }
        #endregion

        #region  Public Class BitFieldElement
        /// <summary>
        /// Immutable snapshot of one bit of a bitfield's live value, built by
        /// BitFieldOnlineElements from the child's index and visible name, with the owning
        /// parameter's Id as ParentId.
        /// </summary>
        public class BitFieldElement : IBitFieldElement
        {
            public long ParentId { get; set; }

            public uint Index { get; private set; }
            public string Name { get; private set; }
            public bool Value { get; private set; }

            public BitFieldElement(uint index, string name, bool value, long parentId)
            {
                this.Index = index;
                this.Name = name;
                this.Value = value;
                this.ParentId = parentId;
            }
        }
        #endregion

        #region "Private Members"

        /// <summary>
        /// The wrapped parameter; child nodes hold their parent's parameter here, so Parameter,
        /// IsReadOnly and the path names refer to the whole parameter, not the sub-element.
        /// </summary>
        private IParameter parameter;
        private IParameterSection3 parentSection;
        private IParameterSetProvider parameterSetProvider;
        /// <summary>
        /// Numeric id exposed as ParameterId and Identifier; for a child it is the parent's id plus
        /// childIndex + 1, so it differs from Parameter.Id.
        /// </summary>
        private long parameterId;
        /// <summary>
        /// The element whose type, range, enumeration and default drive this node; for a top-level
        /// node it is the parameter itself, for a child the sub-element.
        /// </summary>
        private IDataElement2 dataElement;
        /// <summary>
        /// Converts, validates and compares values for this element's type; obtained once per node
        /// from the factory before any value is assigned.
        /// </summary>
        private IDataElementNodeValidator3 dataElementValidator;
        /// <summary>
        /// Live watch on the drive value; created lazily by StartMonitoring and released and set
        /// back to null by StopMonitoring.
        /// </summary>
        private IOnlineVarRef onlineVarRef;
        /// <summary>
        /// Baseline that ValueChanged compares the edited Value against; captured by
        /// SetOriginalValueToValue and its precision-formatting variant.
        /// </summary>
        private object originalValue;
        private string pathName;
        private string subPathName;
        private string unit;
        private bool hasError;
        private string error;
        private bool visibleOnScreen;
        /// <summary>
        /// Settings deserialized from the first custom item; stays null when absent or unparsable,
        /// and every lazy property below then falls back to its default.
        /// </summary>
        private CustomParameterData customParameterData;
        /// <summary>
        /// The nullable fields from here on cache lazily parsed custom-data settings; null means
        /// not resolved yet.
        /// </summary>
        private int? validityRuleId;
        private bool? downloadToDrive;
        private int? writeDisabledMask;
        private bool? isPassword;
        private bool? isIpAddress;
        private bool? isPref;
        private bool? isAutotune;
        private bool? isReserved;
        /// <summary>
        /// Raw stored edit value; the Value getter passes it through the validator, or ignores it
        /// for composites whose value is rebuilt from the children.
        /// </summary>
        private object _value;
        /// <summary>
        /// Value reported by the drive at login, already passed through Validate.
        /// </summary>
        private object valueInDriveAtLogin;
        /// <summary>
        /// Stored sync flag; the getter returns it directly only for nodes that are neither
        /// bitfield nor array.
        /// </summary>
        private bool parameterSynchronized;
        private bool isMonitored;
        private bool isOnline;
        /// <summary>
        /// Value chosen for the next write according to ParameterSyncMode; null means no value has
        /// been chosen.
        /// </summary>
        private object valueToWrite;

        private bool validityRuleValid = true;
        /// <summary>
        /// -1 means the base type carried no "string[N]" length.
        /// </summary>
        private int stringLength = -1;
        /// <summary>
        /// -1 marks "not read yet": the Precision getter replaces it with the parsed custom-data
        /// precision or null, so null here means no precision applies.
        /// </summary>
        private int? precision = -1;
        private ViewLevel? viewLevel;
        private Seldelio.AP.Common.SoftParameters.WriteLevel? writeLevel;
        private SaveLevel? saveLevel;
        private CloneCategory? cloneCategory;
        /// <summary>
        /// Start bit of a child within the parent's data, set only by the child constructor.
        /// </summary>
        private uint bitOffset = 0;
        private List<IDataElementNode> children = new List<IDataElementNode>();
        /// <summary>
        /// Whether this node's children are expanded; a child is shown only when this flag and this
        /// node's own visibility are both true.
        /// </summary>
        private bool childrenVisible = false;
        /// <summary>
        /// A new node starts in CompareLast mode, whose ValueToWrite is null until the mode is
        /// changed.
        /// </summary>
        private ParameterSyncMode parameterSyncMode = ParameterSyncMode.CompareLast;
        /// <summary>
        /// Overrides for the bitfield and array defaults; when null, DefaultValue fills them from
        /// the custom data on first read and keeps them.
        /// </summary>
        private object defaultBitFieldDefault = null;
        private object arrayTypeDefault = null;
        /// <summary>
        /// Cached section path built by GetPath; empty means not built yet.
        /// </summary>
        private string path = string.Empty;
        /// <summary>
        /// The single property name whose notification OnPropertyChanged currently drops.
        /// </summary>
        private string propertySuspended = string.Empty;
        private bool isVisible = true;
        #endregion

        #region Private Setter

        /// <summary>
        /// Shortcut for the bit at index in the live online value rather than the login value.
        /// </summary>
        public object this[int index]
        {
            get
            {
                return this[index, false];
            }
        }

        /// <summary>
        /// Returns one bit of a bitfield's packed value as a bool, or null for a non-bitfield, a
        /// text that does not parse as int, or any exception. The text of OnlineValue (or of
        /// ValueInDriveAtLogin when asked) is parsed to int, split into four bytes by BitConverter
        /// and read through BitArray, where index 0 is the least significant bit on a little-endian
        /// host. Example: online "5" gives true for indexes 0 and 2 and false for 1; index 32 or
        /// above throws inside the try and yields null.
        /// </summary>
        public object this[int index, bool getValueInDriveAtLogin = false]
        {
            get
            {
                //Check for bitfield
                try
                {
                    if (IsBitfield)
                    {
                        int v = -1;
                        bool success = false;

                        if (getValueInDriveAtLogin)
                        {
                            success = int.TryParse(ValueInDriveAtLogin.ToString(), out v);
                        }
                        else
                        {
                            success = int.TryParse(OnlineValue.ToString(), out v);
                        }

                        if (success)
                        {
                            BitArray result = new BitArray(BitConverter.GetBytes(v).ToArray());

                            return result[index];
                        }
                    }
                }
                catch
                {
                }

                return null;
            }
        }

        #endregion "Private Setter"

        #region Public Properties

        /// <summary>
        /// Only elements that declare a base type report one; all others give null.
        /// </summary>
        public string BaseType
        {
            get
            {
                if (DataElement != null && DataElement.HasBaseType)
                {
                    return DataElement.BaseType;
                }

                return null;
            }
        }


        //Use only for bitfield types
        public List<IBitFieldElement> BitFieldOnlineElements
        {
            get
            {
                // Lists each named child bit with its state in the live value. The list is empty
                // when there is no online value, when the watch shows the text "???", or when the
                // text is not a plain unsigned number (a state message, for instance), because the
                // conversion then throws into the empty catch.
                List<IBitFieldElement> result = new List<IBitFieldElement>();

                try
                {
                    //Check if is actual bitfield
                    if (OnlineValue != null && OnlineValue.ToString() != "???")
                    {
                        uint v = Convert.ToUInt32(OnlineValue.ToString());

                        //Maintain order
                        foreach (IDataElementNode5 child in Children)
                        {
                            if (!string.IsNullOrEmpty(child.VisibleName) && Parameter != null)
                            {
                                int i = (int)(child.ChildIndex);
                                // Each child's ChildIndex selects its bit: with v = 6, child 1
                                // reports true and child 0 false. Unnamed children are skipped, so
                                // the list follows the order of Children but can have gaps.
                                if ((v & (1 << i)) > 0) //check if bit 1 << i is set
                                {
                                    result.Add(new BitFieldElement(child.ChildIndex, child.VisibleName, true, Parameter.Id));
                                }
                                else
                                {
                                    result.Add(new BitFieldElement(child.ChildIndex, child.VisibleName, false, Parameter.Id));
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
                return result;
            }
        }

        /// <summary>
        /// Position of this node among its parent's sub-elements; stays 0 for top-level nodes.
        /// </summary>
        public uint ChildIndex
        {
            get;
            protected set;
        }

        public List<IDataElementNode> Children
        {
            get
            {
                return children;
            }
        }

        /// <summary>
        /// Changing this also sets each child's VisibleOnScreen, which starts and resumes or
        /// suspends that child's own watch.
        /// </summary>
        public bool ChildrenVisible
        {
            get
            {
                return childrenVisible;
            }
            set
            {
                childrenVisible = value;

                foreach (IHasVisibleOnScreen node in Children)
                {
                    node.VisibleOnScreen = childrenVisible;
                }

                OnPropertyChanged("ChildrenVisible");
            }
        }

        public uint BitOffset
        {
            get
            {
                return bitOffset;
            }
        }

        public IDataElement2 DataElement
        {
            get
            {
                return dataElement;
            }
        }


        /// <summary>
        /// Replaces the bitfield default and, when no UserComment has supplied a value, reapplies
        /// it to Value, which also sets the child bits.
        /// </summary>
        public void SetBitFieldDefault(object value)
        {
            defaultBitFieldDefault = value;
            SetBitFieldAndArrayTypeValueToDefaultOnCreation();
        }


        /// <summary>
        /// Same for array types: the value is passed to Value, whose array path strips braces and
        /// splits it on commas onto the children.
        /// </summary>
        public void SetArrayTypeDefault(object value)
        {
            arrayTypeDefault = value;
            SetBitFieldAndArrayTypeValueToDefaultOnCreation();
        }

        //Use only for bitfield types
        public object DefaultValue
        {
            get
            {
                // A bitfield default comes from the custom data's hex string, e.g. "1A" becomes
                // 26, and is cached so later reads skip the parse; arrays cache the raw custom
                // text; dependant children return the element default unconverted. Everything
                // else, including a bitfield or array without a custom default or one whose parse
                // throws, falls to the validator-converted element default at the end.
                try
                {
                    if (IsBitfield)
                    {
                        // from the parser
                        if (defaultBitFieldDefault == null)
                        {
                            if (customParameterData != null &&
                                customParameterData.bitfieldDefault != null)
                            {
                                // convert from hex string to uint
                                defaultBitFieldDefault = Convert.ToUInt32(customParameterData.bitfieldDefault, 16);
                            }
                        }

                        if (defaultBitFieldDefault != null)
                        {
                            return defaultBitFieldDefault;
                        }
                    }
                    else if (IsArrayType)
                    {
                        if (arrayTypeDefault == null)
                        {
                            if (customParameterData != null &&
                                customParameterData.arrayTypeDefault != null)
                            {
                                arrayTypeDefault = customParameterData.arrayTypeDefault;
                            }
                        }

                        if (arrayTypeDefault != null)
                        {
                            return arrayTypeDefault;
                        }
                    }
                    else if (IsDependantChild) // qPlayback (IndexCompareMask)
                    {
                        /* When PlayBack picks it up from the dev desc, the picked up value is incorrect
                         *  and the pickups correct value is stored in the param files.
                         * PlayBack needs the xml pickups to match the param files.*/
                        return this.dataElement.DefaultValue;

                    }
                }
                catch
                {
                }

                // not a bitfield
                return (dataElement != null) ? dataElementValidator.Value(dataElement.DefaultValue) : null;
            }
        }

        public string Description
        {
            get
            {
                return (dataElement != null) ? dataElement.Description : string.Empty;
            }
        }

        /// <summary>
        /// Gets or sets if the parameter is downloadable or not
        /// </summary>
        public bool Download
        {
            get
            {
                return (parameter != null) ? parameter.Download : false;
            }
            set
            {
                // Without a parameter the setter does nothing and raises no notification; with
                // one, the parameter is cast to IParameter4 for the write.
                if (parameter != null)
                {
                    ((IParameter4)parameter).SetDownload(value);
                    OnPropertyChanged("Download");
                }
            }
        }

        public IEnumerationValue[] EnumerationValues
        {
            get
            {
                // Null for non-enum elements; the cast relies on IsEnum meaning the element
                // implements IEnumerationDataElement.
                if (this.IsEnum)
                {
                    return ((IEnumerationDataElement)DataElement).EnumerationValues;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets or sets the error text to be displayed to the user if the value does not pass validation
        /// </summary>
        public string Error
        {
            get
            {
                return error;
            }
            set
            {
                error = value;
                OnPropertyChanged("Error");
            }
        }

        /// <summary>
        /// True only for elements with sub-elements; this decides composite handling throughout, as
        /// a bitfield when the custom data says so and otherwise as an array.
        /// </summary>
        public bool HasChildren
        {
            get
            {
                return (DataElement != null) ? DataElement.HasSubElements : false;
            }
        }

        /// <summary>
        /// Set by Validate on every assignment that validates, so it always reflects the most
        /// recent validated input.
        /// </summary>
        public bool HasError
        {
            get
            {
                return hasError;
            }
            set
            {
                hasError = value;
                OnPropertyChanged("HasError");
            }
        }

        public long IndexInDevDesc
        {
            get
            {
                //Index of this parameter within the device description
                return (parameter != null) ? ((IParameter6)parameter).IndexInDevDesc : 0;
            }
        }

        public bool IsEnum
        {
            get
            {
                return (DataElement != null) ? DataElement.IsEnumeration : false;
            }
        }

        /// <summary>
        /// Decided only by whether the custom data carries an isBitfield entry, whatever its text;
        /// child nodes never load custom data, so they are never bitfields themselves.
        /// </summary>
        public bool IsBitfield
        {
            get
            {
                if (this.customParameterData != null && this.customParameterData.isBitfield != null)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Set by StartMonitoring and StopMonitoring; it also keeps the change handler from being
        /// subscribed twice.
        /// </summary>
        public bool IsMonitored
        {
            get
            {
                return isMonitored;
            }
            set
            {
                isMonitored = value;
                OnPropertyChanged("IsMonitored");
            }
        }

        /// <summary>
        /// Only stored and announced here; nothing in this class reads it.
        /// </summary>
        public bool IsOnline
        {
            get
            {
                return isOnline;
            }
            set
            {
                isOnline = value;
                OnPropertyChanged("IsOnline");
            }
        }

        /// <summary>
        /// Writable only when the parameter's access right (queried with false) is Write or
        /// ReadWrite; every other right, and a missing parameter, count as read-only, which turns
        /// off ValueChanged and sync tracking.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                if (parameter != null)
                {
                    switch (parameter.GetAccessRight(false))
                    {
                        case AccessRight.Write:
                        case AccessRight.ReadWrite:
                            return false;
                        default:
                            return true;
                    }
                }
                return true;

            }
        }

        //Size (bytes) of the element
        public ushort MaxBytes
        {
            get
            {
                // Rounds the bit size up to whole bytes: 12 bits give 2, 32 bits give 4; no
                // element gives 0.
                long bytes = (DataElement != null) ? (DataElement.GetBitSize() + 7) / 8 : 0;
                return (ushort)bytes;
            }
        }

        public string Max
        {
            get
            {
                // Min and Max are empty text unless the element is a range type.
                if (DataElement != null && DataElement.IsRangeType)
                {
                    return DataElement.MaxValue;
                }
                return string.Empty;
            }
        }


        public string Min
        {
            get
            {
                if (DataElement != null && DataElement.IsRangeType)
                {
                    return DataElement.MinValue;
                }
                return string.Empty;
            }
        }

        public object OnlineValue
        {
            get
            {
                // Reading OnlineVarRef itself starts monitoring, so this getter creates the watch
                // on first use.
                if (OnlineVarRef != null)
                {
                    // When reading new value, if always on required and the first read is not valid,
                    // it wll set the state to Inactive and never update even on rereading value
                    // we need to set it back to Active to let it monitor values.

                    if ((OnlineVarRef.State == VarRefState.Inactive) && this.IgnoreVisibleOnScreen)
                    {
                        ResumeMonitoring();
                    }

                    // In the Ok state, string types are converted from UTF-8 to UTF-16 text, other
                    // non-enums return the raw value, and enums return the matching entry's
                    // visible name or fall through to an empty string when none matches. In any
                    // other state the watch's state message text is returned instead of a value.
                    if (OnlineVarRef.State == VarRefState.Ok)
                    {
                        if (!this.IsEnum)
                        {
                            if (this.Type.ToLowerInvariant().StartsWith("string"))
                            {
                                return Utf8ToUtf16.Convert(OnlineVarRef.Value.ToString());
                            }
                            return OnlineVarRef.Value;
                        }

                        int count;
                        IEnumerationValue enumValue = ((IEnumerationDataElement)DataElement).GetEnumerationValue(OnlineVarRef.Value, out count);
                        if (enumValue != null)
                        {
                            return enumValue.VisibleName;
                        }
                    }
                    else
                    {
                        return OnlineVarRef.GetStateMessage();
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// The getter lazily starts monitoring and can still return null when the element cannot be
        /// watched; assigning anything, null included, only stops monitoring and releases the
        /// watch.
        /// </summary>
        public IOnlineVarRef OnlineVarRef
        {
            get
            {
                StartMonitoring();
                return onlineVarRef;
            }
            set
            {
                StopMonitoring();
            }
        }


        public object OriginalValue
        {
            get
            {
                return this.originalValue;
            }
        }

        public IParameter Parameter
        {
            get
            {
                return parameter;
            }
        }

        /// <summary>
        /// Set only through SetParameterSignatureInDrive; IsSignatureMatching compares it with the
        /// signature the validator computes for the tool side.
        /// </summary>
        public uint ParameterSignatureInDrive
        {
            get;
            private set;
        }

        public uint ParameterSignatureInTool
        {
            get
            {
                return this.dataElementValidator.ParameterSignatureInTool(this);
            }
        }

        /// <summary>
        /// When set, DefaultValue returns the element's raw default without validator conversion.
        /// </summary>
        public bool IsDependantChild
        {
            get;
            set;
        }

        public bool IsSignatureMatching
        {
            get
            {
                return this.ParameterSignatureInDrive.Equals(
                    this.dataElementValidator.ParameterSignatureInTool(this));
            }
        }


        /// <summary>
        /// Reverses the buffer and reads its first four bytes as a uint, so on a little-endian host
        /// the input is taken as big-endian: {0x12,0x34,0x56,0x78} gives 0x12345678. A longer
        /// buffer uses its last four bytes; one shorter than four throws.
        /// </summary>
        public void SetParameterSignatureInDrive(byte[] buffer)
        {
            this.ParameterSignatureInDrive = BitConverter.ToUInt32(buffer.Reverse().ToArray(), 0);
        }

        public string PreparedOnlineParameter
        {
            get; set;
        }

        public object PreparedOnlineValue
        {
            get
            {
                // The getter converts the watch's prepared value back into display form; with no
                // watch it gives null.
                if (OnlineVarRef != null)
                {
                    return this.dataElementValidator.GetPreparedOnlineValueForReading(OnlineVarRef.PreparedValue);
                }
                return null;
            }
            set
            {
                // The setter validates first and leaves the watch's prepared value unchanged when
                // validation reports an error; otherwise the validator converts the value into the
                // form the watch writes. The element must be watchable here, because OnlineVarRef
                // is dereferenced without a check.
                object oValue = Validate(value);

                if (!HasError)
                {
                    OnlineVarRef.PreparedValue = this.dataElementValidator.GetPreparedOnlineValueForWriting(oValue);
                    OnPropertyChanged("PreparedOnlineValue");
                }
            }
        }

        /// <summary>
        /// Gets the numeric identifier for the Parameter.
        /// </summary>
        public long ParameterId
        {
            get
            {
                return parameterId;
            }
        }

        /// <summary>
        /// Gets the Parameter's ParamaterSection
        /// </summary>
        public IParameterSection3 ParentSection
        {
            get
            {
                return parentSection;
            }
        }

        /// <summary>
        /// Path to element excluding Root
        /// </summary>
        public string Path
        {
            get
            {
                // Built once on demand; an empty result, as for a parameter without a section, is
                // rebuilt on every read.
                if (String.IsNullOrEmpty(path))
                {
                    GetPath();
                }

                return path;
            }

        }

        /// <summary>
        /// Dotted list from root tag to param
        /// </summary>
        public string PathName
        {
            get
            {
                // Cached after the first non-empty build; for sections Top > Group it reads
                // "Top.Group.Name". Child nodes share the parent's parameter, so they get the
                // parent's path name.
                if (String.IsNullOrEmpty(pathName))
                {
                    pathName = GetPathName();
                }

                return pathName;
            }
        }

        public string RangeHint
        {
            get
            {
                // Range types fill the validator's RangeStringFormat with the short type name,
                // minimum and maximum; other types show only the short type name.
                if (DataElement.IsRangeType)
                {
                    return string.Format(this.dataElementValidator.RangeStringFormat, TypeTerse, DataElement.MinValue, DataElement.MaxValue);
                }
                else
                {
                    return TypeTerse;
                }
            }
        }

        public string HelpKeyWord
        {
            get
            {
                // The id is padded to four digits: id 42 with name Speed gives "0042 Speed".
                return parameterId.ToString("D4") + " " + VisibleName;
            }
        }

        /// <summary>
        /// Gets or sets the precision of the value to display
        /// </summary>
        public int? Precision
        {
            get
            {
                // -1 triggers a one-time read from the custom data; a missing or non-integer entry
                // caches null. Setting -1 through the setter makes the next read parse again.
                if (precision == -1)
                {
                    if (customParameterData != null && customParameterData.precision != null)
                    {
                        try
                        {
                            precision = int.Parse(customParameterData.precision);
                        }
                        catch
                        {
                            precision = null;
                        }
                    }
                    else
                    {
                        precision = null;
                    }
                }

                return precision;
            }

            set
            {
                precision = value;
                OnPropertyChanged("Precision");
            }
        }

        /// <summary>
        /// Gets the string length.
        /// </summary>
        public int StringLength
        {
            get
            {
                return stringLength;
            }
        }

        public string SubPathName
        {
            get
            {
                // Same as PathName without the topmost section: "Group.Name" instead of
                // "Top.Group.Name".
                if (String.IsNullOrEmpty(subPathName))
                {
                    subPathName = GetPathName(false);
                }

                return subPathName;
            }
        }

        public string Timestamp
        {
            get
            {
                // Reading OnlineVarRef starts monitoring; the watch's timestamp is shown as long
                // time text.
                return OnlineVarRef != null ? OnlineVarRef.Timestamp.ToLongTimeString() : string.Empty;
            }
        }

        /// <summary>
        /// Gets the Type of the Parameter as a string
        /// </summary>
        public string Type
        {
            get
            {
                return (DataElement != null) ? ((IDataElement)DataElement).GetTypeString() : string.Empty;
            }
        }
        /// <summary>
        /// Gets the Type of the Parameter as a string in a 'short form'
        /// </summary>
        public string TypeTerse
        {
            get
            {
                // Shortens the type text for display. Any enum gives "Enum"; a type with "(" keeps
                // the part before it, e.g. "INT(0..100)" gives "INT"; an array type is
                // lower-cased, "array" removed and "of" turned into "#", so "ARRAY[0..3] OF INT"
                // becomes "[0..3] # int" and returns "int[0..3]". Anything else returns the full
                // type text.
                if (Type.ToLowerInvariant().StartsWith("enum"))
                {
                    return "Enum";
                }

                if (Type.Contains("("))
                {
                    try
                    {
                        string[] str = Type.Split('(');
                        return str[0];
                    }
                    catch
                    {
                    }
                }

                if (Type.ToLowerInvariant().StartsWith("array"))
                {
                    try
                    {
                        string str = Type.ToLowerInvariant().Replace("array", "");
                        str = str.Replace("of", "#");
                        string[] type = str.Split('#');
                        return type[1].Trim() + type[0].Trim();
                    }
                    catch
                    {
                    }
                }

                return Type;
            }
        }

        public string Unit
        {
            get
            {
                return (DataElement != null) ? DataElement.Unit : string.Empty;
            }
        }

        public string DisplayValue
        {
            get
            {
                // Composites show child values joined by commas without braces, with BOOL children
                // as 1 or 0; leaves show the validator-converted stored value.
                if (HasChildren)
                {
                    return GetDisplayChildValues();
                }
                else
                {
                    return dataElementValidator.Value(_value).ToString();
                }
            }
        }

        #endregion

        #region Virtual Parameter Properties (ValueToWrite)
        /// <summary>
        /// Gets or sets the value of the Parameter.
        /// </summary>
        public object Value
        {
            // Composite nodes rebuild their value from the children on every read: a bitfield
            // packs child booleans into an integer, an array joins child values into "{a,b}" text,
            // and if joining throws, the stored value is returned instead. Leaves return the
            // validator's form of the stored value.
            get
            {
                //arraytype elements returns empty '{}' if there are no children
                if (DataElement != null && IsBitfield && DataElement.HasSubElements)
                {
                    return this.GetCombinedBitfieldValues(TargetProperty.Value);
                }
                else if (IsArrayType)
                {
                    try
                    {
                        return this.GetCombinedChildValues(TargetProperty.Value);
                    }
                    catch
                    {
                    }
                }

                return dataElementValidator.Value(_value);
            }
            set
            {
                // Validation sets HasError and Error but does not block the assignment: the
                // converted value is stored even after a failure, and PreparedOnlineValue is where
                // the error flag stops a write.
                object oValue = Validate(value);

                bool raiseProperty = true;
                // For enums, only a non-null converted value that is unequal to the stored one (an
                // object reference comparison, as both are object) is stored and announced; a null
                // conversion keeps the old value and raises nothing.
                if (IsEnum && oValue != null)
                {
                    raiseProperty = false;
                    object v = dataElementValidator.Value(oValue);
                    if (v != null)
                    {
                        // string
                        if (v != _value)
                        {
                            _value = v;
                            raiseProperty = true;
                        }
                    }
                }
                else if (DataElement != null && IsBitfield && DataElement.HasSubElements && oValue != null)
                {
                    _value = oValue;
                    this.SetBitfieldBits(oValue);
                }
                else if (IsArrayType && oValue != null)
                {
                    _value = oValue;
                    this.SetArrayChildValues(oValue);
                }
                else
                {
                    _value = oValue;
                }

                // The sync state is recomputed before the events, so listeners read an up-to-date
                // ParameterSynchronized.
                if (raiseProperty)
                {
                    UpdateParameterSynchronized();
                    OnPropertyChanged("Value");
                    OnPropertyChanged("DisplayValue");
                    OnPropertyChanged("ValueChanged"); //This will cause an update to the color for the 'Active' element
                }

            }
        }

        /// <summary>
        /// Concatenates the values of all children into a string with 'curly braces' at both ends and a comma between values 
        /// '{0,1}'
        /// </summary>
        /// <returns></returns>
        private object GetCombinedChildValues(TargetProperty targetProperty)
        {
            // Children whose chosen value is null are skipped: values 1, null, 3 give "{1,3}", and
            // no children give "{}".
            var strValue = "{";

            for (int i = 0; i < Children.Count; i++)
            {
                if (targetProperty == TargetProperty.ValueInDriveAtLogin)
                {
                    strValue += (((IDataElementNode3)Children[i]).ValueInDriveAtLogin != null) ? ((IDataElementNode3)Children[i]).ValueInDriveAtLogin.ToString() + "," : string.Empty;
                }
                else if (targetProperty == TargetProperty.Value)
                {
                    strValue += (Children[i].Value != null) ? Children[i].Value.ToString() + "," : string.Empty;
                }
                else if (targetProperty == TargetProperty.ValueToWrite)
                {
                    strValue += (((IDataElementNode5)Children[i]).ValueToWrite != null) ? ((IDataElementNode5)Children[i]).ValueToWrite.ToString() + "," : string.Empty;
                }
                else if (targetProperty == TargetProperty.OnlineValue)
                {
                    // For the online value each child is told to ignore its screen visibility
                    // while it is read, so its OnlineValue getter resumes an inactive watch on a
                    // hidden child; the flag is cleared again right after.
                    if (Children[i].OnlineValue != null)
                    {
                        ((IHasVisibleOnScreen)Children[i]).IgnoreVisibleOnScreen = true;
                        strValue += Children[i].OnlineValue.ToString() + ",";
                        ((IHasVisibleOnScreen)Children[i]).IgnoreVisibleOnScreen = false;
                    }
                }
            }

            strValue = strValue.TrimEnd(new char[] { ',' }) + "}";
            return strValue;
        }

        /// <summary>
        /// Set by SetupValueToWrite from the sync mode, or directly by callers.
        /// </summary>
        public object ValueToWrite
        {
            get
            {
                return valueToWrite;
            }
            set
            {
                valueToWrite = value;
                OnPropertyChanged("ValueToWrite");
            }
        }

        /// <summary>
        /// CompareCurrent copies the current Value, CompareDefault copies DefaultValue, and
        /// CompareLast and SetToDefault clear it and collapse a composite's children. The result is
        /// then spread onto bitfield or array children; a null result is not spread, so the
        /// children keep their previous ValueToWrite.
        /// </summary>
        private void SetupValueToWrite()
        {
            switch (ParameterSyncMode)
            {
                case ParameterSyncMode.CompareCurrent:
                {
                    this.ValueToWrite = Value;
                    break;
                }
                case ParameterSyncMode.CompareLast:
                {
                    if (IsBitfield || IsArrayType)
                    {
                        ChildrenVisible = false;
                    }

                    this.ValueToWrite = null;
                    break;
                }
                case ParameterSyncMode.SetToDefault:
                {
                    if (IsBitfield || IsArrayType)
                    {
                        ChildrenVisible = false;
                    }

                    this.ValueToWrite = null;
                    break;
                }
                case ParameterSyncMode.CompareDefault:
                {
                    ValueToWrite = DefaultValue;
                    break;
                }
                default:
                {
                    //Do Nothing
                    break;
                }
            }

            //Copy the value to any children
            if (DataElement != null && IsBitfield && DataElement.HasSubElements)
            {
                this.SetBitfieldBits(valueToWrite, TargetProperty.ValueToWrite);
            }
            else if (IsArrayType)
            {
                this.SetArrayChildValues(valueToWrite, TargetProperty.ValueToWrite);
            }
        }

        /// <summary>
        /// Strips the braces and assigns the comma-separated items to the children in order, as
        /// text that each child's validator converts: "{4,5}" sets child 0 to "4" and child 1 to
        /// "5". Fewer items leave the remaining children untouched; extra items run past Children
        /// and the exception is swallowed after the earlier assignments. A null value or no
        /// children does nothing.
        /// </summary>
        private void SetArrayChildValues(
            object value, TargetProperty targetProperty = TargetProperty.Value)
        {
            try
            {
                if (value != null && Children.Count > 0)
                {
                    var strValue = value.ToString().Replace("{", "").Replace("}", "");
                    int i = 0;
                    foreach (var s in strValue.Split(','))
                    {
                        if (targetProperty == TargetProperty.Value)
                        {
                            Children[i].Value = s;
                        }

                        if (targetProperty == TargetProperty.ValueInDriveAtLogin)
                        {
                            ((IDataElementNode3)Children[i]).SetValueInDriveAtLogin(s);
                        }

                        if (targetProperty == TargetProperty.ValueToWrite)
                        {
                            ((IDataElementNode5)Children[i]).ValueToWrite = s;
                        }

                        i++;
                    }
                }
            }
            catch
            {
            }
        }

        private void SetBitfieldBits(
            object value, TargetProperty targetProperty = TargetProperty.Value)
        {
            // A null value leaves every child untouched. Text that does not parse as a uint leaves
            // bits at 0, which clears every child bit.
            if (value != null)
            {
                uint bits = 0;
                uint.TryParse(value.ToString(), out bits);

                // Child i receives bit i of the value: 5 (binary 101) sets child 0 true, child 1
                // false and child 2 true. The target property chooses which child value is
                // written.
                for (int i = 0; i < Children.Count; i++)
                {
                    if (targetProperty == TargetProperty.ValueInDriveAtLogin)
                    {
                        ((IDataElementNode3)Children[i]).SetValueInDriveAtLogin((bits & (1 << i)) > 0);
                    }
                    else if (targetProperty == TargetProperty.DefaultValue)
                    {
                        // This operation cannot be performed here as- 
                        // the true default value is handled in the property itself.

                    }
                    else if (targetProperty == TargetProperty.ValueToWrite)
                    {
                        ((IDataElementNode5)Children[i]).ValueToWrite = ((bits & (1 << i)) > 0);
                    }
                    else
                    {
                        Children[i].Value = (bits & (1 << i)) > 0;
                    }
                }
            }
        }

        /// <summary>
        /// Adds 2^i for each child i whose chosen value parses as true (case-insensitively), so
        /// children true, false, true give 5; values that do not parse count as clear. The sum is
        /// boxed as ushort or uint depending on the child count, so callers see different runtime
        /// types.
        /// </summary>
        private object GetCombinedBitfieldValues(TargetProperty targetProperty)
        {
            uint result = 0;

            for (int i = 0; i < Children.Count; i++)
            {
                bool bitSet = false;

                if (targetProperty == TargetProperty.ValueInDriveAtLogin)
                {
                    bool.TryParse(((IDataElementNode3)Children[i]).ValueInDriveAtLogin.ToString(), out bitSet);
                }
                else if (targetProperty == TargetProperty.Value)
                {
                    bool.TryParse(Children[i].Value.ToString(), out bitSet);
                }
                else if (targetProperty == TargetProperty.DefaultValue)
                {
                    bool.TryParse(Children[i].DataElement.DefaultValue.ToString(), out bitSet);
                }
                else if (targetProperty == TargetProperty.ValueToWrite)
                {
                    bool.TryParse(((IDataElementNode5)Children[i]).ValueToWrite.ToString(), out bitSet);
                }

                if (bitSet)
                {
                    result += (uint)Math.Pow(2, i);
                }
            }

            // If there are more than 16 BitField Elements,
            // the return result will be a long(uint)
            if (Children.Count > 16)
            {
                return result;
            }
            else
            {
                // Otherwise the return result will be a short(ushort)
                return (ushort)result;
            }
        }


        /// <summary>
        /// BOOL children appear as 1 or 0 and others as their Value text: true, false, 7 gives
        /// "1,0,7". If a child throws, for example a BOOL child whose Value is not a bool, an error
        /// is traced and the text built so far is returned.
        /// </summary>
        private string GetDisplayChildValues()
        {
            var display = new StringBuilder();

            try
            {
                foreach (var child in Children)
                {
                    if (child.DataElement.HasBaseType &&
                        child.DataElement.BaseType.ToUpperInvariant() == "BOOL")
                    {
                        int val = (bool)child.Value ? 1 : 0;
                        display.Append(val.ToString());
                    }
                    else
                    {
                        display.Append(child.Value);
                    }

                    display.Append(",");
                }
            }
            catch (Exception)
            {
                Trace.TraceError("AC30:DataElementNodeValue", this);
            }


            return display.ToString().TrimEnd(',');
        }

        /// <summary>
        /// Resolves the enumeration value for the given value by temporarily setting it on the data element.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private IEnumerationValue GetIEnumerationValue(object value)
        {
            uint result = 0;
            IEnumerationValue enumValue = null;

            if (DataElement != null)
            {
                string savedValue = DataElement.Value;
                try
                {

                    // A text that parses as uint is used directly as the element value; any other
                    // input is first mapped to its index text through GetEnumIndex. Exceptions
                    // during the write are ignored, and the lookup still runs on whatever the
                    // element then holds.
                    if (!uint.TryParse(value.ToString(), out result))
                    {
                        string enumIndex = GetEnumIndex(value);
                        DataElement.Value = enumIndex;
                        DataElement.UserComment = enumIndex;
                    }
                    else
                    {
                        DataElement.Value = value.ToString();
                        DataElement.UserComment = value.ToString();
                    }
                }
                catch
                {
                }

                enumValue = this.DataElement.EnumerationValue;
                DataElement.Value = savedValue;
            }

            return enumValue;
        }

        public string VisibleName
        {
            get
            {
                if (DataElement != null)
                {
                    return DataElement.VisibleName;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// The id is left-padded with zeros to four digits and combined with the visible name
        /// through the format string from the settings.
        /// </summary>
        public string TagAndName
        {
            get
            {
                return string.Format(Properties.Settings.Default.TagAndNameFormatString, ParameterId.ToString().PadLeft(4, '0'), this.VisibleName);
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor to create a DataElementNode for displaying / sending / receiving 'Parameters'
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="dataElementNodeValidatorFactory"></param>
        /// <param name="parameterSetProvider"></param>
        public DataElementNode(IParameter parameter,
                               IDataElementNodeValidatorFactory dataElementNodeValidatorFactory,
                               IParameterSetProvider parameterSetProvider)
        {
            this.parameter = parameter;
            this.parentSection = parameter.Section as IParameterSection3;
            this.dataElement = parameter as IDataElement2;
            // The validator is chosen before any value is assigned, because the Value setter
            // validates through it.
            this.dataElementValidator = (IDataElementNodeValidator3)dataElementNodeValidatorFactory.GetValidator(DataElement);

            // A non-empty UserComment takes precedence over the element's own value as the initial
            // Value.
            if (String.IsNullOrEmpty(DataElement.UserComment))
            {
                Value = DataElement.Value;
            }
            else
            {
                Value = DataElement.UserComment;
            }

            if (parameter != null)
            {
                //Set the numeric identifier
                parameterId = parameter.Id;
            }

            this.parameterSetProvider = parameterSetProvider;

            IsMonitored = false;

            // Custom data must be loaded before the children are created and the defaults applied,
            // because IsBitfield and the bitfield and array defaults come from it; when Value was
            // assigned above, no children existed yet, so nothing was spread onto them.
            SetTypeAttributes();
            GetCustomParameterData();
            CreateChildren(dataElementNodeValidatorFactory);

            SetBitFieldAndArrayTypeValueToDefaultOnCreation();

            // Check the IEEE single precision or double precision data types in Read-Only (param 819, 820) is displaying the high or low value [1074-1076]
            SetOriginalValueToValueUsingPrecision();
        }

        private void SetBitFieldAndArrayTypeValueToDefaultOnCreation()
        {
            // update the displayed value to the correct bitfield/arraytype value
            // using custom pickup data
            // * only when nothing else has set a displayed value (e.g. param files)
            if (String.IsNullOrEmpty(DataElement.UserComment)
                && (this.IsBitfield || this.IsArrayType))
            {
                Value = DefaultValue;
            }
        }


        /// <summary>
        /// Constructor to create a DataElementNode for a sub element of a parameter
        /// </summary>
        /// <param name="parentDataElementNode"></param>
        /// <param name="childIndex"></param>
        /// <param name="dataElement"></param>
        /// <param name="dataElementNodeValidatorFactory"></param>
        /// <param name="parameterSetProvider"></param>
        public DataElementNode(IDataElementNode parentDataElementNode,
                               uint childIndex,
                               IDataElement2 dataElement,
                               IDataElementNodeValidatorFactory dataElementNodeValidatorFactory,
                               IParameterSetProvider parameterSetProvider)
        {
            parameter = parentDataElementNode.Parameter;

            // ChildIndex is the position among the parent's sub-elements, and the node id below is
            // the parent id plus index plus one: parent 100 gives 101 for the first child and 103
            // for the third.
            ChildIndex = childIndex;

            // The parent's IsPref is read while the parent is still creating its children, before
            // it clears its own flag.
            IsPref = (parentDataElementNode as IHasIsPref).IsPref;

            //qSB_PlayBackSupport - IndexInDevDesc has value of -1 so create parameterId
            parameterId = parameter.Id + (childIndex + 1);

            this.dataElement = dataElement;
            dataElementValidator
                = (IDataElementNodeValidator3)dataElementNodeValidatorFactory.GetValidator(DataElement);

            if (String.IsNullOrEmpty(DataElement.UserComment))
            {
                Value = DataElement.Value;
            }
            else
            {
                Value = DataElement.UserComment;
            }

            // Children take the parent's display precision because they have no custom data of
            // their own; the bit offset below then puts child 3 of 2-byte elements at bit 48.
            Precision = parentDataElementNode.Precision;

            //Size of all previous elements i.e. length/index * max bytes * howmany bits per byte.
            bitOffset = childIndex * MaxBytes * 8;

            this.parameterSetProvider = parameterSetProvider;

            IsMonitored = false;

            // No custom data is read for children, so their lazy flags all take defaults and they
            // never count as bitfields.
            SetTypeAttributes();

            // Check the IEEE single precision or double precision data types in Read-Only (param 819, 820) is displaying the high or low value [1074-1076]
            SetOriginalValueToValueUsingPrecision();
        }

        public DataElementNode(IParameter parameter,
                               Seldelio.AP.Common.SoftParameters.ISoftParameter2 softParameter,
                               IDataElementNodeValidatorFactory dataElementNodeValidatorFactory,
                               IParameterSetProvider parameterSetProvider)
        {
            // Built from a soft parameter definition; softParameter is read for Units and
            // WriteQualifier, so it must be given.
            this.parameter = parameter;
            this.IsPref = false;

            // IndexInDevDesc is not guaranteed to be unique.
            this.parameterId = parameter.Id;
            this.parentSection = parameter.Section as IParameterSection3;
            this.dataElement = parameter as IDataElement2;
            this.dataElementValidator = (IDataElementNodeValidator3)dataElementNodeValidatorFactory.GetValidator(DataElement);

            this.unit = softParameter.Units;

            if (softParameter != null)
            {
                this.Precision = softParameter.Precision;
            }

            if (String.IsNullOrEmpty(DataElement.UserComment))
            {
                this.Value = DataElement.Value;
            }
            else
            {
                this.Value = DataElement.UserComment;
            }

            // Write and view levels come from the soft parameter and are cached, so the
            // custom-data lookups in WriteLevel and ViewLevel do not replace them; without
            // IHasViewLevel the view level is resolved lazily later.
            writeLevel = softParameter.WriteQualifier;

            if (softParameter is IHasViewLevel)
            {
                viewLevel = (softParameter as IHasViewLevel).ViewLevel;
            }

            this.parameterSetProvider = parameterSetProvider;

            IsMonitored = false;

            // The baseline is taken before custom data exists, directly from the initial value and
            // without precision formatting.
            SetOriginalValueToValue();

            SetTypeAttributes();
            // Writes the soft parameter's settings into the element as CustomParameterData XML and
            // then reads them back, so the lazy properties of this node resolve from it like those
            // of any other node. No children are created on this path.
            SetCustomParameterData(softParameter);
            GetCustomParameterData();
        }




        /// <summary>
        /// WriteLevel is already set by the constructor at this point, and ViewLevel resolves to
        /// NONE when absent because no custom data is loaded yet. GetCustomParameterData reads only
        /// the first custom item. Any failure, including an item list that is not ICustomItemList2,
        /// is swallowed and leaves the element without the entry.
        /// </summary>
        private void SetCustomParameterData(Seldelio.AP.Common.SoftParameters.ISoftParameter2 softParameter)
        {
            try
            {
                CustomParameterData data = new CustomParameterData();

                // save
                data.writeLevel = WriteLevel.ToString();
                data.precision = this.Precision != null ? this.Precision.Value.ToString() : null;
                data.viewLevel = ViewLevel.ToString();

                try
                {
                    // try for now
                    if (softParameter is Seldelio.AP.Common.SoftParameters.ISoftParameter3)
                    {
                        // The validity number comes only from an ISoftParameter3 with a rule; a
                        // missing rule throws into the inner catch and leaves validityRuleId
                        // unset.
                        data.validityRuleId = ((Seldelio.AP.Common.SoftParameters.ISoftParameter3)softParameter).SoftValidityRule.ValidityNumber.ToString();
                    }
                }
                catch
                {
                }

                ICustomItemList2 list = this.DataElement.CustomItems as ICustomItemList2;
                ICustomItem item
                    = list.Add(data.ToXml().ToString(SaveOptions.None), 0);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Creates the Children List for this Element's children
        /// </summary>
        private void CreateChildren(IDataElementNodeValidatorFactory dataElementNodeValidatorFactory)
        {
            // Rebuilds the children from scratch: existing ones are unhooked and disposed first,
            // then one hidden child node per sub-element is created with its position as index.
            // Each child's PropertyChanged is hooked so that edits on a child refresh this node.
            // This node's IsPref is cleared afterwards, after the children have copied it.
            if (HasChildren)
            {
                ClearChildren();

                uint index = 0;

                foreach (IDataElement2 child in DataElement.SubElements)
                {
                    IDataElementNode5 childNode = new DataElementNode(this, index, child,
                        dataElementNodeValidatorFactory,
                        parameterSetProvider);
                    childNode.VisibleOnScreen = false;

                    childNode.PropertyChanged += childNode_PropertyChanged;

                    index++;

                    Children.Add(childNode);
                }

                IsPref = false;
            }
        }


        /// <summary>
        /// Only Value changes are relayed; the parent re-announces Value and ValueChanged because
        /// its composite value and change state are derived from the children.
        /// </summary>
        private void childNode_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                OnPropertyChanged("Value");
                OnPropertyChanged("ValueChanged");
            }
        }

        /// <summary>
        /// Gets any additional information encoded in the Type 
        /// 
        /// Currently strips the "string[...]" from a type to just "string" and sets the StringLength attribute
        /// 
        /// </summary>
        private void SetTypeAttributes()
        {
            // A base type such as "STRING[80]" gives StringLength 80, matched without regard to
            // case; "string[]" matches with no digits, int.Parse throws, and the length stays -1.
            if (DataElement != null && DataElement.HasBaseType)
            {
                //string[x] 
                Match stringLengthMatch = Regex.Match(DataElement.BaseType, @"string\[([0-9]*)\]", RegexOptions.IgnoreCase);
                if (stringLengthMatch.Success)
                {
                    try
                    {
                        stringLength = int.Parse(stringLengthMatch.Groups[1].Value);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Runs on each watch update and refreshes the bound live properties;
        /// BitFieldOnlineElements is announced only for bitfields.
        /// </summary>
        private void onlineVarRef_Changed(IOnlineVarRef varRef)
        {
            OnPropertyChanged("OnlineValue");

            if (IsBitfield)
            {
                OnPropertyChanged("BitFieldOnlineElements");
            }

            OnPropertyChanged("");

            OnPropertyChanged("Timestamp");
        }

        public void OnlineWriteUpdate()
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Begin 'Monitoring' the value in the Drive
        /// </summary>
        public void StartMonitoring()
        {
            // Does nothing once a watch exists. A watch is created only for watchable elements and
            // subscribed at most once, guarded by IsMonitored; if creation throws or the element
            // cannot be watched, nothing is stored and the next call tries again.
            if (onlineVarRef == null)
            {
                try
                {
                    if (DataElement != null && DataElement.CanWatch)
                    {
                        onlineVarRef = DataElement.CreateWatch();
                    }
                }
                catch 
                {
                    //this can crash e.g. if the device is deleted whilst there are still elements being displaed
                }

                if (onlineVarRef != null && !IsMonitored)
                {
                    onlineVarRef.Changed += onlineVarRef_Changed;
                    IsMonitored = true;
                }
            }
        }

        /// <summary>
        /// Stop monitoring the values in the drive for this Element and its Children
        /// </summary>
        public void StopMonitoring()
        {
            // Releases and unsubscribes the watch and recurses into the children, but only when
            // this node held an active watch; a node without one leaves its children's watches
            // alone.
            if (onlineVarRef != null && IsMonitored)
            {
                onlineVarRef.Release();
                onlineVarRef.Changed -= onlineVarRef_Changed;
                IsMonitored = false;
                onlineVarRef = null;

                if (HasChildren)
                {
                    foreach (IDataElementNode child in Children)
                    {
                        child.StopMonitoring();
                    }
                }
            }
        }

        /// <summary>
        /// Reads only the first custom item, and only when its root's local name is
        /// "customparameterdata" in any letter case; a parse or deserialization failure leaves
        /// customParameterData null, so every lazily parsed setting falls back to its default.
        /// </summary>
        void GetCustomParameterData()
        {
            try
            {
                if (this.DataElement != null &&
                    this.DataElement.CustomItems.Count > 0)
                {
                    XElement doc
                        = XElement.Parse(
                            (this.DataElement.CustomItems as ICustomItemList)[0].Data);
                    if (doc.Name.LocalName.ToLowerInvariant() == "customparameterdata")
                    {
                        this.customParameterData
                            = (CustomParameterData)NetSerialization.Deserialize(typeof(CustomParameterData), doc);
                    }
                }
            }
            catch
            {
            }
        }

        public string GetEnumIndex(object enumValue)
        {
            // Accepts either an IEnumerationValue or text equal to an entry's visible name, and
            // returns the element's value text for that entry; null input, or an exception in the
            // value lookup, gives null.
            if (enumValue != null)
            {
                string strEnum = null;
                IEnumerationValue v = enumValue as IEnumerationValue ?? 
                    ((IEnumerationDataElement)DataElement).EnumerationValues.
                    Where(en => en.VisibleName == enumValue.ToString()).SingleOrDefault();
                try
                {

                    strEnum = ((IEnumerationDataElement)DataElement).GetValueForEnumeration(v);
                }
                catch
                {
                }

                return strEnum;
            }
            return null;
        }

        /// <summary>
        /// Prepends each enclosing section name: sections Top &gt; Group give "Top.Group.Name", or
        /// "Group.Name" when the top-level section, the one whose own Section is null, is left out.
        /// A parameter with no section yields just its visible name, and no parameter yields an
        /// empty string.
        /// </summary>
        private string GetPathName(bool includeTopLevelPath = true)
        {
            string result = string.Empty;

            if (parameter != null)
            {
                var parent = parameter.Section;

                //If section is null then the parameter is the only child of root e.g. req v, pt, slv, ptr, pos, mt/RIS_SQU_OpMode, RIS_Ethercat_Station

                if (parent != null)
                {
                    while (parent != null)
                    {
                        if (includeTopLevelPath || parent.Section != null)
                            result = parent.Name + "." + result;

                        parent = parent.Section;
                    }

                    result = result + parameter.VisibleName;
                }
                else
                {
                    result = parameter.VisibleName;
                }
            }

            return result;
        }

        /// <summary>
        /// Appends to the cached field: sections Top &gt; Group &gt; Sub produce "Top.Group.Sub.",
        /// and removing the first segment leaves "Group.Sub.", with a trailing dot and no parameter
        /// name. A single section "Top." ends up empty.
        /// </summary>
        private void GetPath()
        {
            var parent = parameter.Section;

            if (parent != null)
            {
                while (parent != null)
                {
                    path = parent.Name + "." + path;
                    parent = parent.Section;
                }

                //Remove the root Section
                if (path.Contains('.'))
                {
                    var pathParts = path.Split('.');
                    path = path.Substring(pathParts[0].Length + 1);
                }
            }
        }

        /// <summary>
        /// Acts only on an active watch; the watch keeps its subscription, so updates simply
        /// continue.
        /// </summary>
        private void ResumeMonitoring()
        {
            if (onlineVarRef != null && IsMonitored)
            {
                onlineVarRef.ResumeMonitoring();
            }
        }

        ///<summary>
        ///Converts the value from UI to the value accepted by drive
        ///</summary>
        public void SetPrepareOnlineValue()
        {
            // Chooses the value handed to PreparedOnlineValue: a bitfield sends its packed child
            // value, a non-array enum sends the stored raw value rather than its converted display
            // form, and other non-arrays send Value. Array types with children let each child
            // prepare its own value, so the parent prepares nothing itself. The type is tested
            // here by its "array" prefix, not by IsArrayType.
            if (IsBitfield)
            {
                PreparedOnlineValue = Value;
            }
            else if (!Type.ToLowerInvariant().StartsWith("array"))
            {
                if (IsEnum)
                {
                    PreparedOnlineValue = _value;
                }
                else
                {
                    PreparedOnlineValue = Value;
                }
            }
            else
            {
                if (HasChildren)
                {
                    foreach (var element in Children)
                    {
                        element.SetPrepareOnlineValue();
                    }
                }
                else
                {
                    PreparedOnlineValue = Value;
                }
            }
        }

        /// <summary>
        /// Leaf values are decoded by the validator, and a decoded "NaN" leaves Value unchanged.
        /// With a precision, floats are formatted to that many decimals, e.g. precision 3 turns
        /// 1.23456 into "1.235" through "{0:0.000}", and date-time values are simplified. Array
        /// types are decoded little-endian by the language model using the watch's expression type,
        /// so a watch must exist.
        /// </summary>
        public void SetValue(byte[] bytes)
        {
            if (!Type.ToLowerInvariant().StartsWith("array"))
            {
                var newValue = dataElementValidator.BytesToObjectValue(bytes);

                if (newValue.ToString().ToLowerInvariant() != "nan")
                {
                    // Display the single precision low and high values with the accurate size and decimal place value which is captured from the precision[7] property
                    if (Precision != null)
                    {
                        if (dataElementValidator is SingleDataElementNodeValidator ||
                            dataElementValidator is DoubleDataElementNodeValidator)
                        {
                            newValue = string.Format("{0:0." + "".PadRight((int)Precision, '0') + "}", newValue);
                        }

                        if (dataElementValidator is DateTimeDataElementNodeValidator)
                        {
                            newValue = ((DateTimeDataElementNodeValidator)dataElementValidator).Simplify(newValue);
                        }
                    }
                    Value = newValue;
                }
            }
            else
            {
                if (DataElement != null && DataElement.HasBaseType)
                {
                    object cValue = LanguageModelMgr.ConvertRaw(bytes, this.OnlineVarRef.Expression.Type,
                        Engine.Projects.PrimaryProject.ActiveApplication, ByteOrder.LittleEndian);
                    Value = cValue;
                }
            }
        }

        /// <summary>
        /// Suspends an active watch without releasing it, so ResumeMonitoring can continue it;
        /// failures are ignored.
        /// </summary>
        public void SuspendMonitoring()
        {
            try
            {
                if (onlineVarRef != null && IsMonitored)
                {
                    onlineVarRef.SuspendMonitoring();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Returns the validator's converted value whatever the status and sets HasError and Error
        /// to match: malformed or failed conversions, limit overruns and time format errors each
        /// get their own localized message, and any other status clears the error. Without a
        /// validator the input is returned unchanged and no error is set.
        /// </summary>
        private object Validate(object valueToValidate)
        {
            if (dataElementValidator != null)
            {
                ConversionStatus status = ConversionStatus.OK;
                valueToValidate = dataElementValidator.VerifyValue(valueToValidate, out status);
                Error = "";

                switch (status)
                {
                    case ConversionStatus.Malformed:
                    case ConversionStatus.Failed:
                        HasError = true;
                        Error = Seldelio.Common.Localisation.Strings.NotAValidNumber;
                        break;
                    case ConversionStatus.Exceeded:
                        HasError = true;
                        Error = Seldelio.Common.Localisation.Strings.OutOfLimits;
                        break;
                    case ConversionStatus.TimeFormatError:
                    case ConversionStatus.TimeOfDayFormatError:
                        HasError = true;
                        Error = Seldelio.Common.Localisation.Strings.TimeFormatError;
                        break;
                    default:
                        HasError = false;
                        Error = "";
                        break;
                }
            }
            else
            {
                HasError = false;
                Error = "";
            }

            return valueToValidate;
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Drops the notification whose name equals the currently suspended one and sends all
        /// others to subscribers.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (this.propertySuspended != propertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }

        /// <summary>
        /// Only one name can be suspended at a time; a second call replaces the first.
        /// </summary>
        public void SuspendNotifyPropertyChanged(string propertyName)
        {
            this.propertySuspended = propertyName;
        }

        /// <summary>
        /// Clears whatever name is suspended, regardless of the argument.
        /// </summary>
        public void ResumeNotifyPropertyChanged(string propertyName)
        {
            this.propertySuspended = string.Empty;
        }
        #endregion

        #region Implementation of IHasVisibleOnScreen

        /// <summary>
        /// When true, the node keeps monitoring while hidden and OnlineValue resumes an inactive
        /// watch; GetCombinedChildValues sets it briefly around reading each child.
        /// </summary>
        public bool IgnoreVisibleOnScreen
        {
            get;
            set;
        }

        public bool VisibleOnScreen
        {
            get
            {
                return visibleOnScreen;
            }
            // Showing the node, or having IgnoreVisibleOnScreen set, creates and resumes its
            // watch, and hiding it suspends the watch. Children are shown only when this node is
            // shown and expanded. Hiding also collapses the node by clearing childrenVisible
            // directly, after the children have already been hidden.
            set
            {
                visibleOnScreen = value;

                if (visibleOnScreen || IgnoreVisibleOnScreen)
                {
                    StartMonitoring();

                    ResumeMonitoring();
                }
                else
                {
                    SuspendMonitoring();
                }

                foreach (IDataElementNode child in Children)
                {
                    child.VisibleOnScreen = (value && childrenVisible) ? true : false;
                }

                if (!visibleOnScreen)
                {
                    //close any children
                    childrenVisible = false;
                    OnPropertyChanged("ChildrenVisible");
                }

                OnPropertyChanged("VisibleOnScreen");
            }
        }

        #endregion

        public bool InsideVirtualizingStackPanel
        {
            get;
            set;
        }

        public int? ValidityRuleId
        {
            get
            {
                // Parsed once from the custom data; a missing or non-integer entry leaves it null,
                // and the next read tries again.
                if (!validityRuleId.HasValue)
                {
                    if (this.customParameterData != null && this.customParameterData.validityRuleId != null)
                    {
                        int v = 0;
                        if (int.TryParse(this.customParameterData.validityRuleId, out v))
                        {
                            this.validityRuleId = v;
                        }
                    }
                }

                return this.validityRuleId;
            }
        }

        public bool ValidityRuleValid
        {
            get
            {
                return this.validityRuleValid;
            }
            set
            {
                this.validityRuleValid = value;
                OnPropertyChanged("ValidityRuleValid");
            }
        }

        public ViewLevel ViewLevel
        {
            get
            {
                // The text is upper-cased before Enum.Parse, e.g. "basic" resolves to BASIC; an
                // unparsable entry caches BASIC and a missing one NONE.
                if (viewLevel == null)
                {
                    if (this.customParameterData != null && this.customParameterData.viewLevel != null)
                    {
                        try
                        {
                            viewLevel = (ViewLevel)Enum.Parse(typeof(ViewLevel), this.customParameterData.viewLevel.ToUpperInvariant());
                        }
                        catch (Exception)
                        {
                            viewLevel = ViewLevel.BASIC;
                        }
                    }
                    else
                    {
                        viewLevel = ViewLevel.NONE;
                    }
                }

                return (ViewLevel)viewLevel;
            }
        }

        public Seldelio.AP.Common.SoftParameters.WriteLevel WriteLevel
        {
            get
            {
                // A missing or unparsable custom entry caches READONLY; nodes built from a soft
                // parameter have it set by their constructor instead.
                if (this.writeLevel == null)
                {
                    if (this.customParameterData != null && this.customParameterData.writeLevel != null)
                    {
                        try
                        {
                            writeLevel = (Seldelio.AP.Common.SoftParameters.WriteLevel)Enum.Parse(typeof(Seldelio.AP.Common.SoftParameters.WriteLevel), customParameterData.writeLevel.ToUpperInvariant());
                        }
                        catch
                        {
                            writeLevel = Seldelio.AP.Common.SoftParameters.WriteLevel.READONLY;
                        }
                    }
                    else
                    {
                        writeLevel = Seldelio.AP.Common.SoftParameters.WriteLevel.READONLY;
                    }
                }

                return (Seldelio.AP.Common.SoftParameters.WriteLevel)writeLevel;
            }
        }

        /// <summary>
        /// The value of the WriteDisabledMask attribute. See spec sec 6.5.2 for information.
        /// </summary>
        public int WriteDisabledMask
        {
            get
            {
                // A missing or non-integer entry caches 0, so the getter always returns a value.
                if (this.writeDisabledMask == null)
                {
                    int value = 0;
                    if (this.customParameterData != null && this.customParameterData.disabledWriteMask != null)
                    {
                        if (int.TryParse(this.customParameterData.disabledWriteMask, out value))
                        {
                            this.writeDisabledMask = value;
                        }
                        else
                        {
                            this.writeDisabledMask = 0;
                        }
                    }
                    else
                    {
                        writeDisabledMask = 0;
                    }
                }

                return this.writeDisabledMask.Value;
            }
        }

        public bool IsPassword
        {
            get
            {
                // bool.Parse accepts "true" or "false" in any case; any other text, or no entry,
                // caches false. IsIpAddress and IsReserved resolve the same way.
                if (isPassword == null)
                {
                    if (this.customParameterData != null && this.customParameterData.isPassword != null)
                    {
                        try
                        {
                            this.isPassword = bool.Parse(this.customParameterData.isPassword);
                        }
                        catch
                        {
                            this.isPassword = false;
                        }
                    }
                    else
                    {
                        this.isPassword = false;
                    }
                }

                return (bool)this.isPassword;
            }
        }

        public bool IsIpAddress
        {
            get
            {
                // Same parsing and false fallback as IsPassword.
                if (isIpAddress == null)
                {
                    if (this.customParameterData != null && this.customParameterData.isIpAddress != null)
                    {
                        try
                        {
                            this.isIpAddress = bool.Parse(this.customParameterData.isIpAddress);
                        }
                        catch
                        {
                            this.isIpAddress = false;
                        }
                    }
                    else
                    {
                        this.isIpAddress = false;
                    }
                }

                return (bool)this.isIpAddress;
            }
        }

        public bool IsPref
        {
            get
            {
                // Unlike the other flags, a failed parse is not cached: the entry is read again on
                // the next access and reported as false meanwhile. The setter overrides the custom
                // data.
                if (isPref == null)
                {
                    if (this.customParameterData != null && this.customParameterData.isPref != null)
                    {
                        try
                        {
                            this.isPref = bool.Parse(this.customParameterData.isPref);
                        }
                        catch
                        {
                        }
                    }
                }

                if (isPref != null)
                {
                    return (bool)this.isPref;
                }
                return false;
            }
            set
            {
                this.isPref = value;
                OnPropertyChanged("IsPref");
            }
        }

        public IDataElementNode GetDataElement(long id)
        {
            return this.parameterSetProvider.GetDataElement(id);
        }

        public IParameterSetProvider GetParameterSetProvider()
        {
            return this.parameterSetProvider;
        }

        public bool IsAutotune
        {
            get
            {
                // Resolves like IsPref: an unparsable entry is retried on each read and reported
                // as false, and the setter overrides it.
                if (isAutotune == null)
                {
                    if (this.customParameterData != null && this.customParameterData.isAutotune != null)
                    {
                        try
                        {
                            this.isAutotune = bool.Parse(this.customParameterData.isAutotune);
                        }
                        catch
                        {
                        }
                    }
                }

                if (isAutotune != null)
                {
                    return (bool)this.isAutotune;
                }
                return false;
            }
            set
            {
                this.isAutotune = value;
                OnPropertyChanged("IsAutotune");
            }
        }

        #region IDownloadToDrive Members

        public event EventHandler DownloadToDriveChanged;

        /// <summary>
        /// Tri-state; each assignment raises both PropertyChanged and DownloadToDriveChanged, the
        /// latter with null event args, even when the value does not change.
        /// </summary>
        public bool? DownloadToDrive
        {
            get
            {
                return this.downloadToDrive;
            }
            set
            {
                this.downloadToDrive = value;
                OnPropertyChanged("DownloadToDrive");

                if (DownloadToDriveChanged != null)
                {
                    DownloadToDriveChanged(this, null);
                }
            }
        }

        public void SetDownloadToDrive(bool? value, bool updateChildren, bool updateParent)
        {
            DownloadToDrive = value;
        }

        #endregion

        public bool IsVisible
        {
            get
            {
                return this.isVisible;
            }
            set
            {
                this.isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        /// <summary>
        /// Same as ParameterId, so child nodes carry their offset id.
        /// </summary>
        public long Identifier
        {
            get
            {
                return this.parameterId;
            }
        }

        public bool ValueChanged
        {
            get
            {
                // Read-only parameters never count as changed. Enums and leaf values compare the
                // baseline with the current Value through the validator, while composites report
                // true as soon as one child reports a change. Any exception counts as unchanged.
                if (IsReadOnly)
                {
                    return false;
                }
                else if (this.IsEnum)
                {
                    // check enumeration values to make sure they are different, etc...

                    try
                    {
                        return dataElementValidator.ValueChanged(this.originalValue, this.Value);
                    }
                    catch
                    {
                        return false;
                    }
                }
                else if(this.HasChildren) // bitfields and array types
                {
                    // if any of the children values are different return true    
                    try
                    {
                        foreach (IHasValueChanged child in Children)
                        {
                            if(child.ValueChanged)
                            {
                                return child.ValueChanged;
                            }
                        }
                    }
                    catch
                    {
                        return false;
                    }
                    return false;
                }
                else
                {
                    // if not an enumration, bitfield or array types
                    // check to see if the typed values are the same

                    try
                    {
                        return dataElementValidator.ValueChanged(originalValue, Value);
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
        }


        /// <summary>
        /// For a writable Single or Double with a precision, the baseline is stored as text
        /// formatted to that precision, e.g. precision 2 turns 3.14159 into "3.14", the same form
        /// SetValue produces for drive values. Other writable values fall through to
        /// SetOriginalValueToValue; read-only or null values leave the baseline as it was.
        /// </summary>
        private void SetOriginalValueToValueUsingPrecision()
        {
            if (!IsReadOnly && Value != null)
            {
                if (Precision != null)
                {
                    if (dataElementValidator is SingleDataElementNodeValidator)
                    {
                        originalValue = string.Format("{0:0." + "".PadRight((int)Precision, '0') + "}", Value);
                        OnPropertyChanged("ValueChanged");
                        OnPropertyChanged("OriginalValue");
                        return;
                    }
                    else if (dataElementValidator is DoubleDataElementNodeValidator)
                    {
                        originalValue = string.Format("{0:0." + "".PadRight((int)Precision, '0') + "}", Value);
                        OnPropertyChanged("ValueChanged");
                        OnPropertyChanged("OriginalValue");
                        return;
                    }
                }

                SetOriginalValueToValue();
            }
        }

        public void SetOriginalValueToValue()
        {
            // Parameters 985 and 986 take a baseline even when read-only or null; others need a
            // writable node with a non-null Value. Composites pass the call to each child, which
            // captures its own baseline; leaves store Value, simplified when the validator handles
            // date-time values.
            if (ParameterId == 985 ||
                ParameterId == 986 ||
                !IsReadOnly && Value != null)
            {
                if (HasChildren)
                {
                    foreach (IHasValueChanged child in Children)
                    {
                        child.SetOriginalValueToValue();
                    }
                }
                else
                {
                    if (dataElementValidator is DateTimeDataElementNodeValidator)
                    {
                        originalValue = ((DateTimeDataElementNodeValidator)dataElementValidator).Simplify(Value);
                    }
                    else
                    {
                        originalValue = Value;
                    }
                }

                OnPropertyChanged("ValueChanged");
                OnPropertyChanged("OriginalValue");
            }
        }


        public bool IsReserved
        {
            get
            {
                // A missing or unparsable entry caches false.
                if (isReserved == null)
                {
                    if (this.customParameterData != null && this.customParameterData.isReserved != null)
                    {
                        try
                        {
                            this.isReserved = bool.Parse(this.customParameterData.isReserved);
                        }
                        catch
                        {
                            this.isReserved = false;
                        }
                    }
                    else
                    {
                        this.isReserved = false;
                    }
                }

                return (bool)this.isReserved;
            }
        }

        public SaveLevel SaveLevel
        {
            get
            {
                // A missing or unparsable entry caches PARAMETERS.
                if (saveLevel == null)
                {
                    if (this.customParameterData != null && this.customParameterData.saveLevel != null)
                    {
                        try
                        {
                            saveLevel = (SaveLevel)Enum.Parse(typeof(SaveLevel), customParameterData.saveLevel.ToUpperInvariant());
                        }
                        catch
                        {
                            saveLevel = SaveLevel.PARAMETERS;
                        }
                    }
                    else
                    {
                        saveLevel = SaveLevel.PARAMETERS;
                    }
                }

                return (SaveLevel)saveLevel;
            }
        }

        public Common.CloneCategory CloneCategory
        {
            get
            {
                // Parameters 985 and 986 are forced to EXCLUDE, but only when the custom data
                // names a category at all; otherwise the upper-cased entry is parsed with NORMAL
                // as fallback, and NORMAL is also used when there is no entry. The setter replaces
                // the cached value outright.
                if (cloneCategory == null)
                {
                    if (customParameterData != null && customParameterData.cloneCategory != null)
                    {
                        if (
                            ParameterId == 985 ||
                            ParameterId == 986
                            )
                        {
                            this.cloneCategory = Common.CloneCategory.EXCLUDE;
                        }
                        else
                        {
                            try
                            {
                                cloneCategory =
                                    (Common.CloneCategory)
                                    Enum.Parse(typeof(Common.CloneCategory), customParameterData.cloneCategory.ToUpperInvariant());
                            }
                            catch
                            {
                                cloneCategory = Common.CloneCategory.NORMAL;
                            }
                        }
                    }
                    else
                    {
                        cloneCategory = Common.CloneCategory.NORMAL;
                    }
                }

                return (Common.CloneCategory)cloneCategory;
            }
            set
            {
                this.cloneCategory = value;
            }
        }

        /// <summary>
        /// The node shows as its dotted path name wherever it is turned into text.
        /// </summary>
        public override string ToString()
        {
            return this.PathName;
        }

        public string TimeValue
        {
            // Strips "t#", "ms" and "s" from the value text: "t#1.5s" gives "1.5" and "t#200ms"
            // gives "200". The setter always writes seconds, so "2" becomes "t#2s".
            get
            {
                return this.Value.ToString().Replace("t#", "").Replace("ms", "").Replace("s", "");
            }
            set
            {
                Value = "t#" + value + "s";
            }
        }

        /// <summary>
        /// Sets the stored flag from outside; array and bitfield getters derive their state from
        /// the children instead.
        /// </summary>
        public void SetParameterSynchronized(bool isSynchronized)
        {
            this.ParameterSynchronized = isSynchronized;
        }

        /// <summary>
        /// Clearing the login value also marks the node as synchronized and announces the new login
        /// value.
        /// </summary>
        public void SetValueInDriveAtLoginToNull()
        {
            this.valueInDriveAtLogin = null;
            this.ParameterSynchronized = true;
            OnPropertyChanged("ValueInDriveAtLogin");
        }

        public void SetValueInDriveAtLogin(object value)
        {
            // Validation here updates HasError and Error of this node as an edit would; the value
            // is then spread onto the login values of bitfield or array children.
            valueInDriveAtLogin = Validate(value);

            if (IsBitfield &&
                    DataElement.HasSubElements)
            {
                this.SetBitfieldBits(valueInDriveAtLogin,
                    TargetProperty.ValueInDriveAtLogin);
            }
            else if (IsArrayType)
            {
                this.SetArrayChildValues(valueInDriveAtLogin,
                    TargetProperty.ValueInDriveAtLogin);
            }
        }

        public void SetValueInDriveAtLogin(byte[] bytes)
        {
            // Decodes like SetValue: "NaN" leaves the login value as it was, floats with a
            // precision are formatted to that many decimals, and arrays are decoded little-endian
            // through the watch's type. Enums are then converted by the validator, composites
            // spread onto their children, and the sync flag is recomputed against the current
            // Value.
            if (!Type.ToLowerInvariant().StartsWith("array"))
            {
                var newValue = dataElementValidator.BytesToObjectValue(bytes);

                // Display the single precision low and high values with the accurate size and decimal place value which is captured from the precision[7] property
                if (newValue.ToString().ToLowerInvariant() != "nan")
                {

                    if (Precision != null)
                    {
                        if (dataElementValidator is SingleDataElementNodeValidator ||
                            dataElementValidator is DoubleDataElementNodeValidator)
                        {
                            newValue = string.Format("{0:0." + "".PadRight((int)Precision, '0') + "}", newValue);
                        }
                    }

                    valueInDriveAtLogin = Validate(newValue);
                }
            }
            else
            {
                if (DataElement.HasBaseType)
                {
                    object pValue = LanguageModelMgr.ConvertRaw(bytes, this.OnlineVarRef.Expression.Type,
                        Engine.Projects.PrimaryProject.ActiveApplication, ByteOrder.LittleEndian);
                    valueInDriveAtLogin = Validate(pValue);
                }
            }

            if (IsEnum)
            {
                valueInDriveAtLogin = dataElementValidator.Value(valueInDriveAtLogin);
            }
            else if (IsBitfield &&
                    DataElement.HasSubElements)
            {
                this.SetBitfieldBits(valueInDriveAtLogin,
                    TargetProperty.ValueInDriveAtLogin);
            }
            else if (IsArrayType)
            {
                this.SetArrayChildValues(valueInDriveAtLogin,
                    TargetProperty.ValueInDriveAtLogin);
            }
            UpdateParameterSynchronized();
        }

        private void UpdateParameterSynchronized()
        {
            // Only writable nodes update the flag: a null Value counts as unsynchronized;
            // otherwise the node is synchronized when the validator sees no change between Value
            // and the login value. Read-only nodes keep whatever flag they had.
            if (!this.IsReadOnly)
            {
                if (Value == null)
                {
                    this.ParameterSynchronized = false;
                }
                else
                {
                    // null check
                    // Invalid operations for type dynamic X??? are handled in the methor
                    this.ParameterSynchronized = !dataElementValidator.ValueChanged(Value, ValueInDriveAtLogin);
                }
            }
        }

        /// <summary>
        /// Gets the parameter's value in the drive when logged in.
        /// </summary>
        public object ValueInDriveAtLogin
        {
            // Composites rebuild the login value from their children on each read, a bitfield as a
            // packed integer and an array as "{a,b}" text; leaves return the stored value
            // converted by the validator.
            get
            {
                //arraytype elements returns empty '{}' if there are no children
                if (IsBitfield && DataElement.HasSubElements)
                {
                    return this.GetCombinedBitfieldValues(TargetProperty.ValueInDriveAtLogin);
                }
                else if (HasChildren)
                {
                    try
                    {
                        return this.GetCombinedChildValues(TargetProperty.ValueInDriveAtLogin);
                    }
                    catch
                    {
                    }
                }

                return dataElementValidator.Value(valueInDriveAtLogin);
            }
        }

        /// <summary>
        /// Every composite that is not a bitfield counts as an array, whatever its element type.
        /// </summary>
        private bool IsArrayType
        {
            get
            {
                return (!IsBitfield && HasChildren);
            }
        }

        public bool ParameterSynchronized
        {
            // Arrays are in sync only when every child is; bitfields consider only named children,
            // so unnamed bits never break sync. Leaves return the stored flag, which the private
            // setter stores and announces.
            get
            {
                //If all the children are true, then true
                if (IsArrayType)
                {
                    foreach (IDataElementNode3 child in Children)
                    {
                        if (!child.ParameterSynchronized)
                        {
                            return false;
                        }
                    }

                    return true;
                }
                else if (IsBitfield)
                {
                    foreach (IDataElementNode3 child in Children)
                    {
                        if (!string.IsNullOrEmpty(child.VisibleName))
                        {
                            if (!child.ParameterSynchronized)
                            {
                                return false;
                            }
                        }
                    }

                    return true;
                }
                else
                {
                    return parameterSynchronized;
                }
            }
            private set
            {
                parameterSynchronized = value;
                OnPropertyChanged("ParameterSynchronized");
            }
        }

        public ParameterSyncMode ParameterSyncMode
        {
            get
            {
                return parameterSyncMode;
            }
            // ValueToWrite is recomputed before the mode change is announced, so listeners see the
            // matching value.
            set
            {
                parameterSyncMode = value;
                SetupValueToWrite();
                OnPropertyChanged("ParameterSyncMode");
            }
        }

        public void SetValueToDefault()
        {
            SetValueToDefault(false);
        }

        /// <summary>
        /// Goes through the Value setter, so the default is validated and spread onto children;
        /// passing true also makes it the new baseline that ValueChanged compares against.
        /// </summary>
        public void SetValueToDefault(bool resetOriginalValue)
        {
            this.Value = this.DefaultValue;

            if (resetOriginalValue)
            {
                SetOriginalValueToValue();
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Stops monitoring, disposes the children and drops the references; afterwards, properties
        /// that check DataElement for null return their empty defaults.
        /// </summary>
        private void Dispose(bool disposing)
        {
            //dispose managed state (managed objects)


            StopMonitoring();

            ClearChildren();

            // just remove reference
            parameter = null;

            dataElement = null;

            customParameterData = null;
        }

        private void ClearChildren()
        {
            // Each child is unhooked from the relay handler and disposed, which stops its watch
            // and disposes its own children; the list is then emptied from the end.
            foreach (IDataElementNode child in Children)
            {
                child.PropertyChanged -= childNode_PropertyChanged;

                ((IDisposable)child).Dispose();
            }

            for (int x = Children.Count - 1; x >= 0; x--)
            {
                Children.RemoveAt(x);
            }
        }

        #endregion
    }
}
