using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Objects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.DeviceObject;
using _3S.CoDeSys.GVLObject;
using _3S.CoDeSys.ImplementationObject;
using _3S.CoDeSys.VarDeclObject;
using _3S.CoDeSys.POUObject;
using _3S.CoDeSys.STObject;
using _3S.CoDeSys.Utilities;
using Seldelio.AP.Common;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.CodeSys;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.Factories
{
    internal class LocalUniqueIdGenerator : DefaultUniqueIdGenerator, IUniqueIdGenerator
    {

        public LocalUniqueIdGenerator() : base()
        {

        }

    }
    public class CodesysFunctionBlockFactory
    {
        public const string DSE_FOLDERNAME = "DSE";
        public const string DSE_INSTANCES_FOLDERNAME = "Instances";
        public const string DSE_LIBINSTANCES_FOLDERNAME = "Instances_Lib";
        public const string DSE_TYPES_FOLDERNAME = "Types";
        public const string DSE_ENUMS_FOLDERNAME = "Enums";

        private static readonly Guid GUID_GVLOBJECT = new Guid("{ffbfa93a-b94d-45fc-a329-229860183b1d}");
        private static readonly Guid GUID_POUOBJECT = new Guid("{6F9DAC99-8DE1-4efc-8465-68AC443B7D08}");
        private static readonly Guid GUID_ST_IMPLEMENTATION_OBJFACTORY = new Guid("{cc393387-a21c-4f68-a3e3-84c36951965d}");
        private static readonly Guid GUID_DEVICES_STRUCTUREDVIEW = new Guid("d9b2b2cc-ea99-4c3b-aa42-1e5c49e65b84");
        private static readonly Guid GUID_FOLDEROBJECT = new Guid("{738bea1e-99bb-4f04-90bb-a7a567e74e3a}");
        private static LocalUniqueIdGenerator localUniqueIdGenerator = new LocalUniqueIdGenerator();


        /// <summary>
        /// Returns the child folder of the given object whose name matches case-insensitively, or
        /// null when either the parent or the folder is missing.
        /// </summary>
        public static ISVNode2 GetFolder(Guid parentObjectGuid, string folderName)
        {
            var structuredView = SystemInstances.ObjectMgr.GetStructuredView(SystemInstances.Engine.Projects.PrimaryProject.Handle, GUID_DEVICES_STRUCTUREDVIEW);
            var parentObjectNode = (ISVNode2)structuredView.GetNode(parentObjectGuid);
            if (parentObjectNode != null)
            {
               return NodeNamePresent(folderName, parentObjectNode);

            }

            return null;
        }

        /// <summary>
        /// Adds a folder under the parent and then looks it up again by name, so the node returned
        /// is the project's own node for it.
        /// </summary>
        public static ISVNode2 CreateFolder(Guid parentObjectGuid, string folderName)
        {
            var structuredView = SystemInstances.ObjectMgr.GetStructuredView(SystemInstances.Engine.Projects.PrimaryProject.Handle, GUID_DEVICES_STRUCTUREDVIEW);
            var parentObjectNode = (ISVNode2)structuredView.GetNode(parentObjectGuid);
            var folderObject = ComponentManager.Singleton.CreateInstance<IFolderObject>(GUID_FOLDEROBJECT);
            ((ISVNode)parentObjectNode).AddObject(Guid.NewGuid(), (IObject)folderObject, folderName, -1);
            return NodeNamePresent(folderName, parentObjectNode);
        }

        /// <summary>
        /// Returns the first child whose name matches regardless of case, or null if there is none.
        /// </summary>
        public static ISVNode2 NodeNamePresent(string name, ISVNode2 parentNode)
        {
            foreach (ISVNode2 childNode in ((ISVNode)parentNode).Children)
            {
                if (((ISVNode)childNode).Name.ToLowerInvariant() == name.ToLowerInvariant())
                {
                    return childNode;
                }
            }
            return null;
        }

        public static void AddSTFBPOU(ISVNode2 parentNode, IPOUObject fbObject, string typeName)
        {
            ((ISVNode)parentNode).AddObject(Guid.NewGuid(), (IObject)fbObject, typeName, -1);
        }
        /// <summary>
        /// Creates one global variable list named "DSE_" plus the instance name holding a single
        /// instance declaration; if a node with that name is already present, nothing is added.
        /// </summary>
        public static void AddSTFBInstance(string instanceName, string instanceType, string description, ISVNode2 parentFolderNode)
        {
            var gvlName = "DSE_" + instanceName;
            var instanceNode = NodeNamePresent(gvlName, parentFolderNode);
            if (instanceNode == null)
            {
                var newGlobalVar = ComponentManager.Singleton.CreateInstance<IGVLObject3>(GUID_GVLOBJECT);
                var stImplObjFact = ComponentManager.Singleton.CreateInstance<IImplementationObjectFactory>(GUID_ST_IMPLEMENTATION_OBJFACTORY);
                var globalVarText = new StringBuilder();
                globalVarText.AppendLine("VAR_GLOBAL");
                globalVarText.Append("\t");
                // The description becomes a line comment, so line breaks in it are replaced to keep
                // all of it inside that comment.
                globalVarText.AppendLine("//" + (description ?? string.Empty).Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' '));
                globalVarText.Append("\t");
                globalVarText.AppendLine(instanceName + " : " + instanceType + ";");
                globalVarText.AppendLine("END_VAR");
                ((ITextVarDeclObject)((IGVLObject)newGlobalVar).Interface).TextDocument.Text = globalVarText.ToString();
                ((ISVNode)parentFolderNode).AddObject(Guid.NewGuid(), (IObject)newGlobalVar, gvlName, -1);
            }
        }

        /// <summary>
        /// Builds a function block POU whose body copies each input pin to the drive parameter and
        /// reads each output pin from its parameter.
        /// </summary>
        public static IPOUObject CreateSTFBPOU(IToolBoxFunctionBlock toolBoxFunctionBlock, ISVNode2 dseEnumFolderNode)
        {
            string localCopySuffix = "_";
            var fbInterfaceText = CreateFBInterfaceText(toolBoxFunctionBlock, localCopySuffix, dseEnumFolderNode);

            var pou = ComponentManager.Singleton.CreateInstance<IPOUObject>(GUID_POUOBJECT);
            ((ITextVarDeclObject)pou.Interface).TextDocument.Text = fbInterfaceText;
            var stImplObjFact = ComponentManager.Singleton.CreateInstance<IImplementationObjectFactory>(GUID_ST_IMPLEMENTATION_OBJFACTORY);
            var st = stImplObjFact.Create() as ISTImplementationObject;
            // Identifiers in the implementation text are issued by the shared static generator.
            st.TextDocument.SetUniqueIdGenerator(localUniqueIdGenerator);
            var fbImplText = new StringBuilder();
            foreach (var inputPin in toolBoxFunctionBlock.InputPins)
            {
                var node = inputPin.Node;
                var pinName = ParameterNameGenerator.GetName(inputPin.Name);
                // The sync call receives the address of both the input pin and the local copy
                // named with the "_" suffix; CreateFBInterfaceText declares that copy with the
                // same suffix, so the two must stay equal.
                var syncName = ParameterNameGenerator.GetName(inputPin.Name) + localCopySuffix;
                if (node.BaseType != null)
                {
                    if (node.BaseType.ToLowerInvariant().StartsWith("string"))
                    {
                       
                        fbImplText.AppendLine("sync_STRING(" + node.ParameterId.ToString() + ", " + node.StringLength.ToString() + ", ADR(" + pinName + "), ADR(" + syncName + "));");
                    }
                    else
                    {
                        // Underscores are removed from the type name, so TIME_OF_DAY calls
                        // sync_TIMEOFDAY.
                        var sync = "sync_" + node.BaseType.ToUpperInvariant().Replace("_",string.Empty);
                        fbImplText.AppendLine(sync + "(" + node.ParameterId.ToString() + ", ADR(" + pinName + "), ADR(" + syncName + "));");
                    }
                }
            }

            foreach (var outputPin in toolBoxFunctionBlock.OutputPins)
            {
                var node = outputPin.Node;
                var pinName = ParameterNameGenerator.GetName(outputPin.Name);
                if (node.BaseType != null)
                {
                    var paramGet = "ParamGet";
                    if (node.BaseType.ToLowerInvariant().StartsWith("string"))
                    {
                        paramGet += "String";
                    }
                    else
                    {
                        // The getter name is built from the type in title case, so "udint" calls
                        // ParamGetUdint; the result depends on the current culture.
                        paramGet += System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(node.BaseType.ToLowerInvariant());
                    }

                    fbImplText.AppendLine(pinName + " := " + paramGet + "(" + node.ParameterId.ToString() + ");");
                }
            }
            st.TextDocument.Text = fbImplText.ToString();
            pou.Implementation = (IImplementationObject)st;
            return pou;
        }
        /// <summary>
        /// Declares the input pins twice: once in VAR with the suffix as local copies, and once in
        /// VAR_INPUT under their plain names.
        /// </summary>
        public static string CreateFBInterfaceText(IToolBoxFunctionBlock toolBoxFunctionBlock, string localCopySuffix, ISVNode2 dseEnumFolderNode)
        {

            StringBuilder sb = new StringBuilder();
            if (toolBoxFunctionBlock.Description != null)
            {

                // Line breaks in the description are replaced so the header stays a single comment
                // line.
                sb.AppendLine("(*" + toolBoxFunctionBlock.Description.Replace(Environment.NewLine, "</BR>") + "*)");
            }
            sb.AppendLine("{attribute 'hide_all_locals'}");//Hide variables but allow read access from CODESYS Control WebVisu
            sb.Append("FUNCTION_BLOCK ");
            sb.AppendLine(toolBoxFunctionBlock.FunctionBlockType);
            if (toolBoxFunctionBlock.InputPins.Count > 0)
            {
                sb.AppendLine("VAR");

                foreach (var param in toolBoxFunctionBlock.InputPins)
                {

                    CreateFunctionBlockVarText(sb, param, false, null, -1, localCopySuffix, dseEnumFolderNode);


                }
                sb.AppendLine("END_VAR");
            }


            if (toolBoxFunctionBlock.OutputPins.Count > 0)
            {
                sb.AppendLine("VAR_OUTPUT");
                foreach (var param in toolBoxFunctionBlock.OutputPins)
                {
                    CreateFunctionBlockVarText(sb, param, false, null, -1, null, dseEnumFolderNode);

                }
                sb.AppendLine("END_VAR");
            }
            if (toolBoxFunctionBlock.InputPins.Count > 0)
            {
                sb.AppendLine("VAR_INPUT");
                foreach (var param in toolBoxFunctionBlock.InputPins)
                {

                    CreateFunctionBlockVarText(sb, param, false, null, -1, null, dseEnumFolderNode);
                }
                sb.AppendLine("END_VAR");
            }



            return sb.ToString();
        }

        /// <summary>
        /// Writes the declaration of one pin preceded by its comment; a pin whose generated name is
        /// empty is left out, but its comment is still written.
        /// </summary>
        private static void CreateFunctionBlockVarText(StringBuilder sb, INameOverrideWrapper param, bool isChildElement, string parentName, int elementIndex, string suffix, ISVNode2 dseEnumFolderNode)
        {

            AppendComment(sb, param.Node);
            var paramName = ParameterNameGenerator.GetName(param.Name);
            if (!string.IsNullOrEmpty(paramName))
            {
                var baseType = ParseBaseType(param.Node);
                if (dseEnumFolderNode != null && param.Node.IsEnum)
                {
                    // The type name after "local:" is used, and only if a node with that name is
                    // present in the enum folder; otherwise the base type is kept.
                    var enumType = ((IParameter10)param.Node.Parameter).ParamType.Contains("local:") ? ((IParameter10)param.Node.Parameter).ParamType.Split(':')[1] : ((IParameter10)param.Node.Parameter).ParamType;
                    if (CodesysObjectHelper.NodeNamePresent(enumType, dseEnumFolderNode))
                    {
                        baseType = enumType;
                    }
                }
                if (baseType == null)
                {
                    return;
                }

                // BYTE, WORD and DWORD variables are given hexadecimal display.
                switch (baseType.ToUpperInvariant())
                {
                    case "BYTE":
                    case "WORD":
                    case "DWORD":
                        sb.Append("\t");
                        sb.AppendLine("{attribute 'displaymode':='hex'}");
                        break;
                    default:
                        break;
                }
                sb.Append("\t");
                sb.Append(paramName);
                if (suffix != null)
                {
                    sb.Append(suffix);
                }
                sb.Append(@": ");
                sb.Append(baseType);
                sb.AppendLine(";");

            }
        }

        private void CreateParameterFbDefinitionText(StringBuilder sb, List<string> usedParameterNames, IDataElementNode6 param, AccessRight accessRight, long parameterId, bool isChildElement, string parentName, int elementIndex)
        {
            string paramName = null;
            // Top-level names get "_1", "_2" and so on appended until they are unique, compared
            // case-insensitively; a bitfield child with no visible name is skipped.
            if (!isChildElement)
            {
                paramName = Seldelio.AP.Inverter.AC30Common.plugin.Model.ParameterNameGenerator.GetName(param.VisibleName);
                var baseParamName = paramName;
                int counter = 1;
                while (usedParameterNames.Contains(paramName.ToLowerInvariant()))
                {
                    paramName = baseParamName + "_" + counter;
                    counter++;
                }
            }
            else
            {
                if (param.IsBitfield)
                {
                    if (!string.IsNullOrEmpty(param.VisibleName))
                    {
                        paramName = Seldelio.AP.Inverter.AC30Common.plugin.Model.ParameterNameGenerator.GetName(param.VisibleName);
                    }
                }
                else
                {
                    paramName = parentName + "_" + elementIndex;
                }
            }

            if (!string.IsNullOrEmpty(paramName))
            {
                sb.Append("\t");
                sb.Append(paramName);
                sb.Append(@" : ");
                sb.Append(ParseBaseType(param));
                sb.AppendLine(";");
                usedParameterNames.Add(paramName.ToLowerInvariant());

            }


        }

        private static void AppendComment(StringBuilder sb, IDataElementNode6 node)
        {
            // The parameter id is padded to at least four digits, so 42 is shown as (0042).
            var paddedParameterId = node.ParameterId.ToString().PadLeft(4, '0');
            sb.Append("\t");
            sb.Append("(* ");
            if (!string.IsNullOrEmpty(node.Unit))
            {
                var unit = node.Unit;
                // Only the units "a" and "v" are written out in full, and the check ignores case.
                if (node.Unit.ToLowerInvariant() == "a")
                {
                    unit = "Amps";
                }
                if (node.Unit.ToLowerInvariant() == "v")
                {
                    unit = "Volts";
                }
                sb.Append(unit + @" ");
            }
            sb.Append("(" + paddedParameterId + ") ");
            sb.Append(node.Description);
            sb.AppendLine(@" *)");
        }

        private static void AppendComment(StringBuilder sb, long parameterId)
        {
            var paddedParameterId = parameterId.ToString().PadLeft(4, '0');
            sb.Append("\t");
            sb.Append("(* (" + paddedParameterId + ")");
            sb.AppendLine(@" *)");
        }

        /// <summary>
        /// Arrays, strings and the listed elementary types are accepted; anything else, and any
        /// exception, gives false.
        /// </summary>
        private static bool IsBaseTypeAllowed(IDataElementNode6 node)
        {
            try
            {
                if (node.Type.ToLowerInvariant().StartsWith("array"))
                {
                    return true;
                }
                else if (node.BaseType != null && node.BaseType.ToLowerInvariant().StartsWith("string"))
                {
                    return true;
                }
                else if (node.BaseType != null)
                {
                    switch (node.BaseType.ToLowerInvariant())
                    {
                        case "bool":
                        case "sint":
                        case "int":
                        case "dint":
                        case "usint":
                        case "uint":
                        case "udint":
                        case "real":
                        case "byte":
                        case "word":
                        case "dword":
                        case "time":
                        case "time_of_day":
                        case "date":
                        case "date_and_time":
                            return true;
                    }
                }
                return false;

            }
            catch
            {
                return false;
            }
        }

        private static string ParseBaseType(IDataElementNode6 node)
        {
            // A string type is declared as STRING with the node's string length, when it has one.
            if (node.BaseType != null && node.BaseType.ToLowerInvariant().StartsWith("string"))
            {
                return node.StringLength > 0 ? "STRING(" + node.StringLength.ToString() + ")" : "STRING";
            }
            else if (node.BaseType == null && node.HasChildren)
            {
                // A node without a base type but with children takes the base type of its first
                // child.
                return node.Children[0].DataElement.BaseType;
            }
            return node.BaseType;
        }
    }
}
