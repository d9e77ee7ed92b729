using _3S.CoDeSys.CFCObject;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.POUObject;
using _3S.CoDeSys.VarDeclObject;
using Seldelio.AP.Common.PouTreeBrowser;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.PouTreeBrowser
{
    public class CFCVarCollection : BasePouTreeItem, IPouTreeItem
    {
        ICFCElement3 cfcElement  = null;
        IMetaObjectStub deviceMos = null;
        Guid applicationGuid = Guid.Empty;
        private List<KindOfCall> kindOfCalls;

        /// <summary>
        /// The CFC element's Texts list holds one entry per input and output first, then the
        /// instance type, then the instance name. Example: 2 inputs and 1 output give type at
        /// Texts[3] and name at Texts[4].
        /// </summary>
        public string InstanceName
        {
            get
            {
                if (cfcElement != null)
                {
                    int index = cfcElement.Inputs.Count + cfcElement.Outputs.Count;
                    // Returns null rather than throwing when the element has too few texts for the
                    // name slot.
                    if (index >= 0 && index + 1 < cfcElement.Texts.Count)
                    {
                        return cfcElement.Texts[index + 1].Text;
                    }
                }
                return null;
            }
            set
            {
            }
        }

        public string InstanceType
        {
            get
            {
                if (cfcElement != null)
                {
                    int index = cfcElement.Inputs.Count + cfcElement.Outputs.Count;
                    if (index >= 0 && index < cfcElement.Texts.Count)
                    {
                        return cfcElement.Texts[index].Text;
                    }
                }
                return null;
            }
            set
            {
            }
        }

        public CFCVarCollection(ICFCElement3 cfcElement, IMetaObjectStub deviceMos, Guid applicationGuid,  List<KindOfCall> kindOfCalls)
        {
            this.cfcElement = cfcElement;
            this.deviceMos = deviceMos;
            this.applicationGuid = applicationGuid;
            this.kindOfCalls = kindOfCalls;
            // Variables are gathered before child blocks, so a block's variables come ahead of its
            // nested CFC elements in items.
            this.KindOfCall = cfcElement.KindOfCall.ToString();
            this.ImplementationType = "CFC";
            GetVariables();
            GetChildCfcItems();
        }
        /// <summary>
        /// Only elements whose KindOfCall is in kindOfCalls become children; each child recursively
        /// builds its own subtree with the same filter.
        /// </summary>
        private void GetChildCfcItems()
        {
            SignatureVariableHelper helper = new SignatureVariableHelper(applicationGuid);
            bool checkForParentType = false;

            List<IPouTreeItem> childItems = new List<IPouTreeItem>();

            // When the element carries its own Items, children are taken from there; otherwise the
            // program named by InstanceType is opened from the primary project and its CFC
            // implementation is walked instead.
            if (this.cfcElement.Items != null)
            {
                foreach (var item in cfcElement.Items)
                {
                    if (item is ICFCElement3)
                    {
                        ICFCElement3 childCfcElement = item as ICFCElement3;
                        if (kindOfCalls.Contains(childCfcElement.KindOfCall))
                        {
                            CFCVarCollection childCollection = new CFCVarCollection(childCfcElement, this.deviceMos, this.applicationGuid, this.kindOfCalls);
                            ISignature signature = null;

                            childCollection.TreeParentItem = this;
                            // checkForParentType is never set in this branch, so here children get
                            // no PouParentItem and no POUType.
                            if (checkForParentType)
                            {
                                childCollection.PouParentItem = this;
                            }// else child item is an input referencing the parent pou's variable

                            if (signature != null)
                                childCollection.POUType = signature.POUType.ToString();

                            childCollection.KindOfCall = childCfcElement.KindOfCall.ToString();

                            childItems.Add(childCollection);
                        }
                    }
                }
            }
            else
            {
                IMetaObjectStub programMos = GetMetaObjectByName(deviceMos, InstanceType);

                if (programMos != null)
                {
                    var pou = SystemInstances.ObjectMgr.GetObjectToRead(SystemInstances.Engine.Projects.PrimaryProject.Handle, programMos.ObjectGuid).Object as IPOUObject3;
                    if (pou != null)
                    {
                        var pouImplementation = pou.Implementation as ICFCImplementationObject;
                        if (pouImplementation != null)
                        {
                            if (pouImplementation.Items != null)
                            {
                                foreach (var item in pouImplementation.Items)
                                {
                                    if (item is ICFCElement3)
                                    {
                                        ICFCElement3 childCfcElement = item as ICFCElement3;
                                        if (kindOfCalls.Contains(childCfcElement.KindOfCall))
                                        {
                                            CFCVarCollection childCollection = new CFCVarCollection(childCfcElement, this.deviceMos, this.applicationGuid, this.kindOfCalls);

                                            // A child is linked as PouParentItem only when the
                                            // helper says its instance belongs to this block's
                                            // type; otherwise it is treated as an input
                                            // referencing the parent's variable.
                                            checkForParentType = helper.CheckParentTypeForInstance(childCollection.InstanceName, this.InstanceType);
                                            childCollection.TreeParentItem = this;
                                            if (checkForParentType)
                                            {
                                                childCollection.PouParentItem = this;
                                            }// else child item is an input referencing the parent pou's variable
                                            ISignature signature = helper.GetSignatureForType(childCollection.InstanceType);
                                            if (signature != null)
                                                childCollection.POUType = signature.POUType.ToString();
                                            childCollection.KindOfCall = childCfcElement.KindOfCall.ToString();
                                            childItems.Add(childCollection);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The sort throws if any InstanceName is null; the catch then leaves childItems in
            // whatever partial order the sort reached.
            try
            {
                childItems.Sort((s1, s2) => s1.InstanceName.CompareTo(s2.InstanceName));
            }
            catch { }
            this.items.AddRange(childItems);
        }
        /// <summary>
        /// Builds the variable list from the signature for InstanceType; nothing is added when no
        /// signature is found.
        /// </summary>
        private void GetVariables()
        {
            SignatureVariableHelper helper = new SignatureVariableHelper(applicationGuid);
            ISignature signature      = helper.GetSignatureForType(InstanceType);
            if (signature != null)
            {
                POUType = signature.POUType.ToString();
                
                foreach (IVariable3 variable in signature.All)
                {
                    // Temporaries are skipped, so only aliases, inputs, outputs and locals appear.
                    if (signature.Temps.Contains(variable))
                    { continue; /* only show aliases, inputs, outputs and local variables */ }

                    // Enum-typed variables are kept only when the helper reports a signature for
                    // that type.
                    if (variable.Type.Class == _3S.CoDeSys.Core.LanguageModel.TypeClass.ENUM)
                    {
                        bool isEnum = false;
                        ISignature enumSig = helper.GetSignatureForTypeAndTestForEnum(variable.OrgName, variable.Type.ToString(), out isEnum);
                        if (!isEnum)
                        {
                            continue;
                        }
                    }

                    // Variables carrying the "hide" attribute are left out of the tree.
                    if (!variable.Attributes.Contains("hide"))
                    {
                        VariableWrapper iOVariable = new VariableWrapper(variable, applicationGuid, POUType);
                        iOVariable.TreeParentItem = this;
                        iOVariable.PouParentItem = this;
                        iOVariable.KindOfCall = "Variable";
                        this.items.Add(iOVariable);
                    }
                }
                // Sorts all items by name; a null InstanceName makes the sort throw and the catch
                // swallows it.
                try
                {
                    items.Sort((s1, s2) => s1.InstanceName.CompareTo(s2.InstanceName));
                }
                catch { }
            }
        }

        public override string ToString()
        {
            return InstanceType;
        }
    }

    public class PouVarCollection : BasePouTreeItem, IPouTreeItem
    {
        Guid applicationGuid = Guid.Empty;
        public PouVarCollection(string typeName, Guid applicationGuid)
        {
            InstanceType                = typeName;
            this.applicationGuid      = applicationGuid;
            GetVariables();
        }
        private void GetVariables()
        {
            
            SignatureVariableHelper helper = new SignatureVariableHelper(applicationGuid);
            ISignature signature = helper.GetSignatureForType(InstanceType);
            if (signature != null)
            {
                POUType = signature.POUType.ToString();
                // Programs get their variables grouped under one "Local VARS" node; other POU
                // types list variables directly under this item.
                if (POUType == "Program")
                {
                    LocalVarWrapper localVars = new LocalVarWrapper();
                    localVars.TreeParentItem = this;

                    foreach (IVariable3 variable in signature.All)
                    {
                        if (signature.Temps.Contains(variable))
                        { continue; /* only show aliases, inputs, outputs and local variables */ }

                        if (variable.Type.Class == _3S.CoDeSys.Core.LanguageModel.TypeClass.ENUM)
                        {
                            bool isEnum = false;
                            ISignature enumSig = helper.GetSignatureForTypeAndTestForEnum(variable.OrgName, variable.Type.ToString(), out isEnum);
                            if (!isEnum)
                            {
                                continue;
                            }
                        }

                        if (!variable.Attributes.Contains("hide"))
                        {
                            VariableWrapper iOVariable = new VariableWrapper(variable, applicationGuid, POUType);
                            iOVariable.KindOfCall = "Variable";
                            iOVariable.TreeParentItem = localVars;
                            iOVariable.PouParentItem = this;
                            localVars.Items.Add(iOVariable);
                        }
                    }
                    // The "Local VARS" node is added only when it has at least one variable, so
                    // empty programs show no such node.
                    if (localVars.Items.Count > 0)
                    {
                        try
                        {
                            localVars.Items.Sort((s1, s2) => s1.InstanceName.CompareTo(s2.InstanceName));
                        }
                        catch { }
                        this.items.Add(localVars);
                    }
                }
                else
                {
                    foreach (IVariable3 variable in signature.All)
                    {
                        if (signature.Temps.Contains(variable))
                        { continue; /* only show aliases, inputs, outputs and local variables */ }

                        // For non-program POUs, enum and struct variables are always dropped,
                        // unlike the program branch which keeps enums with a signature.
                        if (variable.Type.Class == _3S.CoDeSys.Core.LanguageModel.TypeClass.ENUM || variable.Type.Class == _3S.CoDeSys.Core.LanguageModel.TypeClass.STRUCT)
                        {
                            continue;
                        }

                        if (!variable.Attributes.Contains("hide"))
                        {
                            VariableWrapper iOVariable = new VariableWrapper(variable, applicationGuid, POUType);
                            iOVariable.KindOfCall = "Variable";
                            iOVariable.TreeParentItem = this;
                            iOVariable.PouParentItem = this;
                            this.items.Add(iOVariable);
                        }
                    }
                }
            }
        }

        public override string ToString()
        {
            return InstanceType;
        }
    }

    public class SignatureWrapper : BasePouTreeItem, IPouTreeItem
    {
        public ISignature Signature { get; set; }
        public SignatureWrapper(ISignature signature)
        {
            // signature is dereferenced here before the null check below, so a null signature
            // throws on this line.
            InstanceName = signature.OrgName;
                if (signature != null && signature.Outputs.Count() > 0)
                {
                    // The type shown is that of the first output, which for a function is its
                    // return value; with no outputs InstanceType stays unset.
                    InstanceType = signature.Outputs[0].Type.ToString();
                }
                this.Signature = signature;
        }
    }

    public class GVLWrapper : BasePouTreeItem, IPouTreeItem
    {
        public Guid GvlGuid { get; set; }

        public string InstanceNameWithNameSpace
        {
            get
            {
                return "Global VARS";
            }
        }

        public GVLWrapper(Guid gvlGuid)
        {
            this.InstanceType   = "Global VARS";
            this.GvlGuid        = gvlGuid;
        }
    }

    public class LocalVarWrapper : BasePouTreeItem, IPouTreeItem
    {
        public string InstanceNameWithNameSpace
        {
            get
            {
                return "Local VARS";
            }
        }

        public LocalVarWrapper()
        {
            this.InstanceType       = "Local VARS";
            this.HideColonSeparator = true;
        }
    }

    public class VariableWrapper : BasePouTreeItem, IPouTreeItem
    {
        #region Members
        Guid applicationGuid = Guid.Empty;
        #endregion

        #region Properties
        public IVariable3 Variable { get; set; }
        public Guid GvlObjectGuid { get; internal set; }
        public IExpression InitialValue { get; internal set; }
        /// <summary>
        /// Holds the VarFlag bits for retain, persistent, constant, mapping and abstract, combined
        /// with OR.
        /// </summary>
        public long Flags { get; internal set; }
        public bool IsRetain { get; internal set; }
        public string InitialValueString
        {
            get
            {
                if (InitialValue != null)
                {
                    // Long type keywords in the initial value text are replaced by their IEC short
                    // prefixes to match the declared type name, e.g. TIME#5s becomes T#5s.
                    switch(this.InstanceType)
                    {
                        case "TIME":
                            return InitialValue.ToString().Replace("TIME", "T");
                        case "TIME_OF_DAY":
                            return InitialValue.ToString().Replace("TIME_OF_DAY", "TOD");
                        case "DATE_AND_TIME":
                            return InitialValue.ToString().Replace("DATE_AND_TIME", "DT");
                        case "DATE":
                            // For DATE only the DATE keyword is replaced, so "DATE#1970-01-01"
                            // becomes "D#1970-01-01".
                            return InitialValue.ToString().Replace("DATE", "D");
                        default:
                            return InitialValue.ToString();
                    }
                }
                return string.Empty;
            }
        }
        #endregion

        #region Constructors
        public VariableWrapper(IVariable3 variable, Guid applicationGuid, string pouType)
        {
            this.InstanceName   = variable.OrgName;
            this.InstanceType   = variable.Type.ToString();
            this.Variable       = variable;
            this.Comment        = variable.Comment?.Trim();
            this.IsRetain       = variable.GetFlag(VarFlag.retain);

            Flags |= (variable.GetFlag(VarFlag.retain) ? ((long)VarFlag.retain) : 0);
            Flags |= (variable.GetFlag(VarFlag.persistent) ? ((long)VarFlag.persistent) : 0);
            Flags |= (variable.GetFlag(VarFlag.constant) ? ((long)VarFlag.constant) : 0);
            Flags |= (variable.GetFlag(VarFlag.mapping) ? ((long)VarFlag.mapping) : 0);
            Flags |= (variable.GetFlag(VarFlag.abstractFlag) ? ((long)VarFlag.abstractFlag) : 0);

            this.applicationGuid = applicationGuid;

            // Runs before POUType is assigned, so array element wrappers receive the POUType value
            // as it is at this point.
            this.PopulateArrayElements();
            this.POUType = pouType;
            Initialize();
        }
        /// <summary>
        /// Array element wrapper: the name is the index in brackets, e.g. index -2 gives "[-2]",
        /// and the type is the array's base type. Variable stays null, so Initialize sets no
        /// initial value for it.
        /// </summary>
        public VariableWrapper(int index, IArrayType array, Guid applicationGuid, string pouType)
        {
            this.InstanceName       = "[" + index.ToString() + "]";
            this.InstanceType       = array.Base.ToString();
            this.applicationGuid    = applicationGuid;
            this.POUType            = pouType;
            Initialize();
        }
        private void PopulateArrayElements()
        {
            // Only one-dimensional arrays are expanded into element nodes; multi-dimensional
            // arrays get no children.
            if (this.InstanceType.ToLowerInvariant().StartsWith("array"))
            {
                try
                {
                    IArrayType arrayType = this.Variable.Type as IArrayType;
                    if (arrayType != null)
                    {
                        string arrayBaseType = arrayType.Base.ToString();

                        if (arrayType.Dimensions.Length == 1)
                        {
                            int startIndex = GetArrayLowerBorder(arrayType);
                            int maxElements = GetArrayUpperBorder(arrayType);
                            // Bounds are inclusive: array[-5..5] produces 11 elements from [-5] to
                            // [5].
                            for (int ix = startIndex; ix <= maxElements; ix++)
                            {
                                VariableWrapper iOVariable = new VariableWrapper(ix, arrayType, applicationGuid, POUType);
                                iOVariable.KindOfCall = "ArrayElement";
                                iOVariable.TreeParentItem = this;
                                iOVariable.PouParentItem = this;
                                this.items.Add(iOVariable);
                            }
                        }
                    }
                }
                catch (Exception)
                {}
            }
        }

        /// <summary>
        /// obtain the lower border of the variable
        /// there are cases where the lower border is a literal e.g. a : array[-5..5] of int;
        /// and there are cases where the lower value is declared as a string
        /// const i:int := -5; end_const
        /// a : array[i..5] of int;
        /// and we need to determine ths value of i which is contained within the signature with the same org name as the variable type
        /// /// </summary>
        /// <param name="array">the underlying type of the variable</param>
        /// <returns></returns>
        private int GetArrayLowerBorder(IArrayType array)
        {
            // Defaults to 0 when the bound cannot be parsed or resolved.
            int lowerBorder = 0;

            try
            {
                if (array.Dimensions[0].LowerBorder.IsLiteral)
                {
                    lowerBorder = int.Parse(array.Dimensions[0].LowerBorder.ToString());
                }
                else
                {
                    SignatureVariableHelper helper = new SignatureVariableHelper(applicationGuid);
                    bool isVarGlobal = false;
                    string variableType = string.Empty;
                    string initialValue = string.Empty;
                    IVariable boundVariable = helper.GetVariable(array.Dimensions[0].LowerBorder.ToString(), out isVarGlobal, out variableType, out initialValue);
                    // A non-literal bound is looked up as a variable and its initial value is
                    // parsed as an int; a negated name like -i is passed through as written.
                    lowerBorder = int.Parse(boundVariable.Initial.ToString());
                }
            }
            catch
            { }
            return lowerBorder;
        }

        /// <summary>
        /// obtain the upper border of the variable
        /// there are cases where the upper border is a literal e.g. a : array[-5..5] of int;
        /// and there are cases where the upper value is declared as a string
        /// const i:int := -5; end_const
        /// a : array[-i..i] of int;
        /// and we need to determine ths value of i which is contained within the signature with the same org name as the variable type
        /// /// </summary>
        /// <param name="array">the underlying type of the variable</param>
        /// <returns></returns>
        private int GetArrayUpperBorder(IArrayType array)
        {
            // Defaults to 10 when the bound cannot be parsed or resolved, so an unresolved array
            // shows elements up to index 10.
            int upperBorder = 10;

            try
            {
                if (array.Dimensions[0].UpperBorder.IsLiteral)
                {
                    upperBorder = int.Parse(array.Dimensions[0].UpperBorder.ToString());
                }
                else
                {
                    SignatureVariableHelper helper = new SignatureVariableHelper(applicationGuid);
                    bool isVarGlobal = false;
                    string variableType = string.Empty;
                    string initialValue = string.Empty;
                    IVariable boundVariable = helper.GetVariable(array.Dimensions[0].UpperBorder.ToString(), out isVarGlobal, out variableType, out initialValue);
                    upperBorder = int.Parse(boundVariable.Initial.ToString());
                }
            }
            catch { }

            return upperBorder;
        }

        public void Initialize()
        {
            if (this.Variable == null)
            { }
            else
            {
                // When the declaration has no initial value, a type-specific default literal is
                // parsed into an expression, so InitialValueString is never empty for a wrapped
                // variable.
                InstanceClass = this.Variable?.Type?.Class.ToString().ToUpperInvariant();
                InitialValue = Variable.Initial;
                string setupText = string.Empty;
                if (InitialValue == null)
                {
                    switch (this.Variable.Type.Class)
                    {
                        case TypeClass.BOOL:
                            setupText = "FALSE";
                            break;
                        case TypeClass.REAL:
                        case TypeClass.LREAL:
                            setupText = "0.0";
                            break;
                        case TypeClass.STRING:
                            setupText = "''";
                            break;
                        case TypeClass.WSTRING:
                            setupText = @"""""";
                            break;
                        case TypeClass.TIME:
                            setupText = "T#0ms";
                            break;
                        case TypeClass.DATE:
                            setupText = "DATE#1970-01-01";
                            break;
                        case TypeClass.DT:
                            setupText = "DT#1970-01-01-00:00";
                            break;
                        case TypeClass.TOD:
                            setupText = "TOD#00:00";
                            break;
                        case TypeClass.LTIME:
                            setupText = "LTIME#0ms";
                            break;
                        // Every type not listed, including integers, enums and structs, gets the
                        // literal "0".
                        default:
                            setupText = "0";
                            break;
                    }
                    if (setupText.Length == 0)
                    {
                        InitialValue = null;
                    }

                    // The default text is scanned and parsed as an operand so InitialValue is an
                    // IExpression like a declared initial value.
                    IScanner scan       = SystemInstances.LanguageModelMgr.CreateScanner(setupText, false, false, false, false);
                    InitialValue        = SystemInstances.LanguageModelMgr.CreateParser(scan).ParseOperand();
                }

                // Raises the change notification so bound views refresh the displayed initial
                // value.
                OnPropertyChanged(nameof(InitialValueString));
            }
        }
        #endregion
    }
}
