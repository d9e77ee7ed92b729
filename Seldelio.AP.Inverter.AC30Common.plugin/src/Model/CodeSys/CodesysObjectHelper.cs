using _3S.CoDeSys.ApplicationObject;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Objects;
using static _3S.CoDeSys.Core.SystemInstances;
using _3S.CoDeSys.DeviceObject;
using _3S.CoDeSys.GVLObject;
using _3S.CoDeSys.LibManObject;
using _3S.CoDeSys.POUObject;
using _3S.CoDeSys.STObject;
using _3S.CoDeSys.TextDocument;
using _3S.CoDeSys.VarDeclObject;
using Seldelio.AP.Common.PouTreeBrowser;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.Factories;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.PouTreeBrowser;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.CodeSys
{
    public class CodesysObjectHelper
    {
        public static readonly Guid GUID_DEVICES_STRUCTUREDVIEW = new Guid("d9b2b2cc-ea99-4c3b-aa42-1e5c49e65b84");

        public static readonly Guid GUID_DUTOBJECT = new Guid("{2db5746d-d284-4425-9f7f-2663a34b0ebc}");

        public static readonly Guid GUID_FOLDEROBJECT = new Guid("{738bea1e-99bb-4f04-90bb-a7a567e74e3a}");

        public static readonly Guid GUID_GVLOBJECT = new Guid("{ffbfa93a-b94d-45fc-a329-229860183b1d}");

        public static readonly Guid GUID_POUOBJECT = new Guid("{6F9DAC99-8DE1-4efc-8465-68AC443B7D08}");

        public static readonly Guid GUID_ST_IMPLEMENTATION_OBJFACTORY = new Guid("{cc393387-a21c-4f68-a3e3-84c36951965d}");

        public static readonly Guid GUID_STIMPLEMENTATIONOBJECT = new Guid("{3B83B776-FB25-43b8-99F2-3C507C9143FC}");

        public static readonly Guid GUID_TEXTLISTOBJECTFACTORY = new Guid("7A60005B-E690-45b3-8ACA-CD15950A3E73");

        private static LocalUniqueIdGenerator localUniqueIdGenerator = new LocalUniqueIdGenerator();

        private static string VAR_GLOBAL_RETAIN_PATTERN = " *VAR_GLOBAL *RETAIN";

        private static string VAR_GLOBAL_CONSTANT_PATTERN = " *VAR_GLOBAL *CONSTANT";

        private static string VAR_GLOBAL_PATTERN = " *VAR_GLOBAL *";

        private static RegexOptions options = RegexOptions.IgnoreCase;

        /// <summary>
        /// Adds a one-variable VAR_GLOBAL block. If no GVL named gvlName exists under the
        /// application, the GVL is created first. Returns false when the variable already exists or
        /// when any step throws; such exceptions are not passed on.
        /// </summary>
        public static bool AddVariableToGVL(string gvlName, TypeClass type, string variableName, bool isRetain, Guid parentObjectGuid, int projectHandle)
        {
            IGVLObject gvlObject = GetGvlObject(gvlName, parentObjectGuid, projectHandle);

            try
            {
                StringBuilder sb = new StringBuilder();

                sb.Append("VAR_GLOBAL");
                if (isRetain)
                {
                    sb.Append(" RETAIN");
                }
                sb.AppendLine();

                string typeString = type.ToString();

                // TypeClass names are used as the type text. The two date and time types have enum
                // names that are not valid ST keywords, so they are replaced here.
                if (type == TypeClass.TCDTDATE_AND_TIME)
                {
                    typeString = "DATE_AND_TIME";
                }

                if (type == TypeClass.TCDTTOD)
                {
                    typeString = "TIME_OF_DAY";
                }

                sb.AppendLine("\t" + variableName + ":" + typeString + ";");
                sb.AppendLine("END_VAR");

                // A new GVL gets the block as its whole text, and the variable is not checked for
                // duplicates because the list is new.
                if (gvlObject == null)
                {
                    gvlObject = (IGVLObject)ComponentManager.Singleton.CreateInstance(GUID_GVLOBJECT);

                    ((ITextVarDeclObject)gvlObject.Interface).TextDocument.Text = sb.ToString();

                    IStructuredView sv = ObjectMgr.GetStructuredView(projectHandle, GUID_DEVICES_STRUCTUREDVIEW);
                    ISVNode2 parentNode = (ISVNode2)sv.GetNode(parentObjectGuid);

                    parentNode.AddObject(Guid.NewGuid(), gvlObject, gvlName, -1);

                    return true;
                }
                else
                {
                    if (!GvlVariableExists(gvlObject, variableName))
                    {
                        // The object is read-only until it is checked out for modification. The
                        // text below is changed on the writable copy, and that copy is committed
                        // by SetObject.
                        gvlObject = ObjectMgr.GetObjectToModify(gvlObject.MetaObject).Object as IGVLObject;

                        string text = ((ITextVarDeclObject)gvlObject.Interface).TextDocument.Text;

                        // Removes an empty VAR_GLOBAL/END_VAR block, such as the one CreateGVL
                        // writes. The match is exact and '\n'-only, so a block with '\r' or extra
                        // spaces is left in place.
                        text = text.Replace("VAR_GLOBAL\nEND_VAR\n", string.Empty);

                        // A '\n' is added only when other text remains, so a GVL that held just
                        // the empty block starts directly with the new block.
                        if (text.Length > 0)
                        {
                            text = text + "\n" + sb.ToString();
                        }
                        else
                        {
                            text += sb.ToString();
                        }

                        ((ITextVarDeclObject)gvlObject.Interface).TextDocument.Text = text;

                        ObjectMgr.SetObject(gvlObject.MetaObject, true, null);

                        return true;
                    }
                }
            }
            catch
            {

            }

            return false;
        }

        public static ISVNode2 CreateChildFolder(Guid parentObjectGuid, string folderName, int projectHandle)
        {
            ISVNode2 folder = GetFolder(parentObjectGuid, folderName, projectHandle);
            if (folder == null)
            {
                folder = CreateFolderImpl(parentObjectGuid, folderName, projectHandle);
            }

            return folder;
        }

        /// <summary>
        /// Always adds a new folder, even when one with the same name exists. The node returned is
        /// the first child whose name matches without regard to case, which may be an older node
        /// with that name rather than the one just added.
        /// </summary>
        public static ISVNode2 CreateFolderImpl(Guid parentObjectGuid, string folderName, int projectHandle)
        {
            IStructuredView iStructuredView = ObjectMgr.GetStructuredView(projectHandle, GUID_DEVICES_STRUCTUREDVIEW);
            ISVNode2 parentNode = (ISVNode2)iStructuredView.GetNode(parentObjectGuid);
            IFolderObject folderObject = (IFolderObject)ComponentManager.Singleton.CreateInstance(GUID_FOLDEROBJECT);
            parentNode.AddObject(Guid.NewGuid(), folderObject, folderName, -1);
            ISVNode2 foundNode = null;
            NodeNamePresent(folderName, parentNode, out foundNode);
            return foundNode;
        }

        /// <summary>
        /// Creates a GVL holding an empty VAR_GLOBAL block. Returns the GUID given to the new
        /// object, or Guid.Empty if creating the instance fails. If the failure happens during
        /// AddObject, the already-assigned GUID is still returned.
        /// </summary>
        public static Guid CreateGVL(string gvlName, Guid parentObjectGuid, int projectHandle)
        {
            Guid gvlObjectGuid = Guid.Empty;

            try
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendLine("VAR_GLOBAL");
                sb.AppendLine("END_VAR");

                IGVLObject gvlObject = (IGVLObject)ComponentManager.Singleton.CreateInstance(GUID_GVLOBJECT);

                ((ITextVarDeclObject)gvlObject.Interface).TextDocument.Text = sb.ToString();

                IStructuredView sv = ObjectMgr.GetStructuredView(projectHandle, GUID_DEVICES_STRUCTUREDVIEW);
                ISVNode2 parentNode = (ISVNode2)sv.GetNode(parentObjectGuid);

                gvlObjectGuid = Guid.NewGuid();

                parentNode.AddObject(gvlObjectGuid, gvlObject, gvlName, -1);
            }
            catch
            {

            }

            return gvlObjectGuid;
        }

        /// <summary>
        /// Works in the parent of peerObjectGuid, so the folder becomes a sibling of that object.
        /// If deleteExisting is true, an existing folder with the same name is removed and a new
        /// empty one is created.
        /// </summary>
        public static ISVNode2 CreatePeerFolder(Guid peerObjectGuid, string folderName, int projectHandle, bool deleteExisting)
        {
            IStructuredView sv = ObjectMgr.GetStructuredView(projectHandle, GUID_DEVICES_STRUCTUREDVIEW);

            ISVNode2 peerNode = (ISVNode2)sv.GetNode(peerObjectGuid);

            // peerNode is used here before the null check below. An unknown peerObjectGuid
            // therefore throws here.
            ISVNode2 folderNode = GetFolder(peerNode.Parent.ObjectGuid, folderName, projectHandle);

            if (deleteExisting && folderNode != null)
            {
                folderNode.Remove();  // Remove if exists.
                folderNode = null;   // So can be created again below.
            }

            if (folderNode == null && peerNode != null)
            {
                folderNode = CreateFolderImpl(peerNode.Parent.ObjectGuid, folderName, projectHandle);
            }

            return folderNode;
        }

        /// <summary>
        /// True when some object in the primary project has functionName as its name, compared
        /// without regard to case, and has the same application ancestor as metaObject. Every
        /// object is compared, whatever its type, not only functions.
        /// </summary>
        public static bool FunctionExists(IMetaObject metaObject, string functionName)
        {
            // This runs before the null check on metaObject.
            Guid applicationGuid = GetParentObjectGuid(metaObject, typeof(IApplicationObject5), null);

            bool exists = false;

            if (metaObject != null)
            {
                int projectHandle = Engine.Projects.PrimaryProject.Handle;

                Guid[] allObjectGuids = ObjectMgr.GetAllObjects(projectHandle);

                foreach (Guid objectGuid in allObjectGuids)
                {
                    IMetaObjectStub metaObjectStub = ObjectMgr.GetMetaObjectStub(projectHandle, objectGuid);

                    if (metaObjectStub.Name.ToUpperInvariant() == functionName.ToUpperInvariant())
                    {
                        Guid objectApplicationGuid = GetParentObjectGuid(metaObjectStub, typeof(IApplicationObject5), null);

                        if (applicationGuid.Equals(objectApplicationGuid))
                        {
                            exists = true;

                            break;
                        }
                    }
                }
            }

            return exists;
        }

        /// <summary>
        /// Collects the variables a browser should show from every GVL of the application. Lists
        /// marked hide or signature_flag are skipped, and so are variables that are temps,
        /// pointers, references, hidden, or have "__" in their name.
        /// </summary>
        public static List<IVariable> GetAllGvlVariables(Guid applicationGuid)
        {
            List<IVariable> result = new List<IVariable>();

            IPreCompileContext precompileContext = LanguageModelMgr.GetPrecompileContext(applicationGuid);

            foreach (ISignature gvlSignature in precompileContext.GVLSignatures)
            {
                if (gvlSignature.Attributes.Length > 0 && (gvlSignature.Attributes.Contains("hide") || gvlSignature.Attributes.Contains("signature_flag")))
                {
                    continue;   // Don't do anything with this list of variables.
                }

                foreach (IVariable3 gvlSignatureVar in gvlSignature.All)
                {
                    if (gvlSignatureVar.Name.Contains("__"))
                    {
                        continue;
                    }

                    if (gvlSignature.Temps.Contains(gvlSignatureVar))
                    {
                        continue;   // Don't display temp. Variables.
                    }

                    if (gvlSignatureVar.Type.Class == TypeClass.TCDTPOINTER)
                    {
                        continue;   // Don't display pointers.
                    }

                    if (gvlSignatureVar.Type.Class == TypeClass.TCDTREF)
                    {
                        continue;   // Don't display pointers.
                    }

                    if (gvlSignatureVar.Attributes.Length > 0 && gvlSignatureVar.Attributes.Contains("hide"))
                    {
                        continue;
                    }

                    result.Add(gvlSignatureVar);
                }
            }

            return result;
        }

        public static IApplicationObject5 GetApplicationObjectForDevice(int nProjectHandle, IDeviceObject deviceObject)
        {
            IApplicationObject5 applicationObject = null;

            IMetaObjectStub deviceObjectStub = ObjectMgr.GetMetaObjectStub(nProjectHandle, deviceObject.MetaObject.ObjectGuid);

            // Now use utility methods to make use of a CODESYS inbuilt capability to search objects for those implementing a particular Type.
            Guid childObjectGuid = GetChildObjectGuid(deviceObjectStub, typeof(IApplicationObject5));
            if (childObjectGuid != Guid.Empty)
            {
                applicationObject = ObjectMgr.GetObjectToRead(nProjectHandle, childObjectGuid).Object as IApplicationObject5;
            }

            return applicationObject;
        }

        public static IApplicationObject5 GetApplicationObjectForDevice(int nProjectHandle, Guid deviceObjectGuid)
        {
            IApplicationObject5 applicationObject = null;

            IMetaObjectStub deviceObjectStub = ObjectMgr.GetMetaObjectStub(nProjectHandle, deviceObjectGuid);

            // Now use utility methods to make use of a CODESYS inbuilt capability to search objects for those implementing a particular Type.
            Guid childObjectGuid = GetChildObjectGuid(deviceObjectStub, typeof(IApplicationObject5));
            if (childObjectGuid != Guid.Empty)
            {
                applicationObject = ObjectMgr.GetObjectToRead(nProjectHandle, childObjectGuid).Object as IApplicationObject5;
            }

            return applicationObject;
        }


        public static Guid GetChildObjectGuid(IMetaObjectStub parentMo, Type objectType)
        {
            return GetChildObjectGuid(parentMo, objectType, null);
        }

        /// <summary>
        /// Depth-first search below parentMo for an object whose type can be assigned to
        /// objectType. With no name given, the last match at each level replaces earlier ones. With
        /// a name, the first match whose name agrees without regard to case ends this level.
        /// </summary>
        private static Guid GetChildObjectGuid(IMetaObjectStub parentMo, Type objectType, string objectName)
        {
            Guid childObjectGuid = Guid.Empty;

            foreach (Guid childGuid in parentMo.SubObjectGuids)
            {
                // Once a match has come back from a deeper level, later siblings are skipped.
                if (childObjectGuid == Guid.Empty)
                {
                    int projectHandle = Engine.Projects.PrimaryProject.Handle;

                    IMetaObjectStub childMo = ObjectMgr.GetMetaObjectStub(projectHandle, childGuid);

                    if (objectType.IsAssignableFrom(childMo.ObjectType))
                    {
                        if (objectName == null)
                        {
                            childObjectGuid = childMo.ObjectGuid;
                        }
                        else
                        {
                            if (childMo.Name.ToLowerInvariant() == objectName.ToLowerInvariant())
                            {
                                childObjectGuid = childMo.ObjectGuid;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // The search goes into a child only when the child itself does not match
                        // the type. A matching child's own subtree is never searched.
                        childObjectGuid = GetChildObjectGuid(childMo, objectType, objectName);
                    }
                }
            }

            return childObjectGuid;
        }

        /// <summary>
        /// Climbs to the root object of the tree that holds objectGuid. Returns that root only when
        /// it is a device object; a nested device is never returned.
        /// </summary>
        public static IDeviceObject GetDeviceObject(int projectHandle, Guid objectGuid)
        {
            IMetaObjectStub metaObjectStub = ObjectMgr.GetMetaObjectStub(projectHandle, objectGuid);

            // Wind up to the initial device.
            while (metaObjectStub.ParentObjectGuid != Guid.Empty)
            {
                metaObjectStub = ObjectMgr.GetMetaObjectStub(projectHandle, metaObjectStub.ParentObjectGuid);
            }

            IMetaObject parentMetaObject = ObjectMgr.GetObjectToRead(projectHandle, metaObjectStub.ObjectGuid);

            if (parentMetaObject != null)
            {
                if (typeof(IDeviceObject).IsAssignableFrom(metaObjectStub.ObjectType))
                {
                    return parentMetaObject.Object as IDeviceObject;
                }
            }

            return null;
        }

        public static ISVNode2 GetFolder(Guid parentObjectGuid, string folderName, int projectHandle)
        {
            IStructuredView iStructuredView = ObjectMgr.GetStructuredView(projectHandle, GUID_DEVICES_STRUCTUREDVIEW);

            ISVNode2 parentNode = (ISVNode2)iStructuredView.GetNode(parentObjectGuid);

            if (parentNode != null)
            {
                ISVNode2 foundNode = null;
                NodeNamePresent(folderName, parentNode, out foundNode);

                if (foundNode != null && foundNode.IsFolder)
                {
                    return foundNode;
                }
            }

            return null;
        }

        /// <summary>
        /// Looks up a GVL by name, without regard to case, in the application's precompile
        /// signatures. Returns null on no match or on any exception. The result is read-only;
        /// callers must check it out again before editing.
        /// </summary>
        public static IGVLObject GetGvlObject(string gvlName, Guid applicationGuid, int projectHandle)
        {
            try
            {
                IPreCompileContext precompileContext = LanguageModelMgr.GetPrecompileContext(applicationGuid);
                if (precompileContext != null)
                {
                    foreach (ISignature gvlSignature in precompileContext.GVLSignatures)
                    {
                        if (gvlSignature.Name.ToLowerInvariant() == gvlName.ToLowerInvariant())
                        {
                            Guid objectGuid = gvlSignature.ObjectGuid;

                            return ObjectMgr.GetObjectToRead(projectHandle, objectGuid).Object as IGVLObject;
                        }
                    }
                }
            }
            catch
            {

            }

            return null;
        }

        /// <summary>
        /// Returns the signatures of GVLs worth listing: an empty GVL, or one with at least one
        /// variable that passes the same filters as GetAllGvlVariables.
        /// </summary>
        public static List<ISignature> GetGvls(Guid applicationGuid)
        {
            List<ISignature> result = new List<ISignature>();

            IPreCompileContext precompileContext = LanguageModelMgr.GetPrecompileContext(applicationGuid);

            foreach (ISignature gvlSignature in precompileContext.GVLSignatures)
            {
                if (gvlSignature.Attributes.Length > 0 && (gvlSignature.Attributes.Contains("hide") || gvlSignature.Attributes.Contains("signature_flag")))
                {
                    continue;   // Don't do anything with this list of variables.
                }

                if (gvlSignature.Name.Contains("__"))
                {
                    continue;   // Don't do anything with this list of variables.
                }

                bool displayVariables = false;

                foreach (IVariable3 gvlSignatureVar in gvlSignature.All)
                {
                    if (gvlSignatureVar.Name.Contains("__"))
                    {
                        continue;
                    }

                    if (gvlSignature.Temps.Contains(gvlSignatureVar))
                    {
                        continue;   // Don't display temp. Variables.
                    }

                    if (gvlSignatureVar.Type.Class == TypeClass.TCDTPOINTER)
                    {
                        continue;   // Don't display pointers.
                    }

                    if (gvlSignatureVar.Type.Class == TypeClass.TCDTREF)
                    {
                        continue;   // Don't display pointers.
                    }

                    if (gvlSignatureVar.Attributes.Length > 0 && gvlSignatureVar.Attributes.Contains("hide"))
                    {
                        continue;
                    }

                    displayVariables = true;
                }

                if (gvlSignature.All.Length == 0 || displayVariables)
                {
                    result.Add(gvlSignature);
                }
            }

            return result;
        }

        public static ISignature GetGvlSignature(Guid applicationGuid, Guid gvlGuid)
        {
            IPreCompileContext precompileContext = LanguageModelMgr.GetPrecompileContext(applicationGuid);

            foreach (ISignature gvlSignature in precompileContext.GVLSignatures)
            {
                if (gvlSignature.ObjectGuid == gvlGuid)
                {
                    return gvlSignature;
                }
            }

            return null;
        }

        public static IApplicationObject5 GetParentApplicationObject(int nProjectHandle, Guid childGuid)
        {
            IApplicationObject5 applicationObject = null;

            IMetaObjectStub childMetaObjectStub = ObjectMgr.GetMetaObjectStub(nProjectHandle, childGuid);

            Guid parentObjectGuid = GetParentObjectGuid(childMetaObjectStub, typeof(IApplicationObject5), null);

            if (parentObjectGuid != Guid.Empty)
            {
                applicationObject = ObjectMgr.GetObjectToRead(nProjectHandle, parentObjectGuid).Object as IApplicationObject5;
            }

            return applicationObject;
        }

        /// <summary>
        /// Checks the direct parent first. If it does not match, the search continues upward
        /// through the parent's ancestors.
        /// </summary>
        private static Guid GetParentObjectGuid(IMetaObject childMo, Type objectType, string objectName)
        {
            Guid parentObjectGuid = Guid.Empty;
            int projectHandle = Engine.Projects.PrimaryProject.Handle;

            IMetaObjectStub parentMo = ObjectMgr.GetMetaObjectStub(projectHandle, childMo.ParentObjectGuid);
            if (objectType.IsAssignableFrom(parentMo.ObjectType))
            {
                if (objectName == null)
                {
                    parentObjectGuid = parentMo.ObjectGuid;
                }
                else
                {
                    if (parentMo.Name.ToLowerInvariant() == objectName.ToLowerInvariant())
                    {
                        parentObjectGuid = parentMo.ObjectGuid;
                    }
                }
            }
            else
            {
                parentObjectGuid = GetParentObjectGuid(parentMo, objectType, objectName);
            }

            return parentObjectGuid;
        }

        /// <summary>
        /// Walks upward through the ancestors until one can be assigned to objectType. A root with
        /// no parent has Guid.Empty as its parent GUID, and no stub is expected to exist for it.
        /// </summary>
        private static Guid GetParentObjectGuid(IMetaObjectStub childMo, Type objectType, string objectName)
        {
            Guid parentObjectGuid = Guid.Empty;

            int projectHandle = Engine.Projects.PrimaryProject.Handle;

            IMetaObjectStub parentMo = ObjectMgr.GetMetaObjectStub(projectHandle, childMo.ParentObjectGuid);
            if (objectType.IsAssignableFrom(parentMo.ObjectType))
            {
                if (objectName == null)
                {
                    parentObjectGuid = parentMo.ObjectGuid;
                }
                else
                {
                    if (parentMo.Name.ToLowerInvariant() == objectName.ToLowerInvariant())
                    {
                        parentObjectGuid = parentMo.ObjectGuid;
                    }
                }
            }
            else
            {
                parentObjectGuid = GetParentObjectGuid(parentMo, objectType, objectName);
            }

            return parentObjectGuid;
        }

        /// <summary>
        /// Gets from the object manager a name based on baseName that is free in the parent's
        /// namespace.
        /// </summary>
        internal static string GetUniqueName(IMetaObject parentMetaObject, string baseName)
        {
            Guid foundObjectGuid = Guid.Empty;
            int projectHandle = Engine.Projects.PrimaryProject.Handle;

            return ObjectMgr.GetUniqueName(projectHandle, parentMetaObject.ObjectGuid, parentMetaObject.Namespace, baseName, out foundObjectGuid);
        }

        /// <summary>
        /// The comparison uses the compiled signature, not the current text, so a declaration that
        /// has not yet been precompiled is not seen. Names are compared without regard to case.
        /// </summary>
        private static bool GvlVariableExists(IGVLObject gvlObject, string variableName)
        {
            int projectHandle = Engine.Projects.PrimaryProject.Handle;

            IApplicationObject5 applicationObject = GetParentApplicationObject(projectHandle, gvlObject.MetaObject.ObjectGuid);

            ISignature gvlSignature = GetGvlSignature(applicationObject.ApplicationGuid, gvlObject.MetaObject.ObjectGuid);

            if (gvlSignature != null)
            {
                foreach (IVariable variable in gvlSignature.All)
                {
                    if (variable.Name.ToLowerInvariant() == variableName.ToLowerInvariant())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public static bool NodeNamePresent(string name, ISVNode2 parentNode)
        {
            ISVNode2 foundNode = null;

            return NodeNamePresent(name, parentNode, out foundNode);
        }

        /// <summary>
        /// Only direct children are checked, and names are compared without regard to case. Null
        /// arguments give false with a null node.
        /// </summary>
        public static bool NodeNamePresent(string name, ISVNode2 parentNode, out ISVNode2 returnNode)
        {
            if (parentNode != null && name != null)
            {
                foreach (ISVNode2 childNode in parentNode.Children)
                {
                    if (childNode.Name.ToLowerInvariant() == name.ToLowerInvariant())
                    {
                        returnNode = childNode;
                        return true;
                    }
                }
            }

            returnNode = null;
            return false;
        }

        /// <summary>
        /// The library manager is checked out for modification and not committed here. The caller
        /// must finish with SetObject.
        /// </summary>
        public static ILibManObject5 GetLibManObject(int projectHandle, Guid deviceGuid)
        {
            IMetaObjectStub moStub = ObjectMgr.GetMetaObjectStub(projectHandle, deviceGuid);
            Guid libManGuid = GetChildObjectGuid(moStub, typeof(ILibManObject));
            IMetaObject metaobject = ObjectMgr.GetObjectToModify(projectHandle, libManGuid);
            return (ILibManObject5)metaobject.Object;
        }

        public static ISVNode2 GetPeerFolder(Guid peerObjectGuid, string folderName, int projectHandle)
        {
            IStructuredView sv = ObjectMgr.GetStructuredView(projectHandle, GUID_DEVICES_STRUCTUREDVIEW);

            ISVNode2 peerNode = (ISVNode2)sv.GetNode(peerObjectGuid);

            if (peerNode != null)
            {
                ISVNode2 childNode = GetFolder(peerNode.Parent.ObjectGuid, folderName, projectHandle);

                if (childNode != null && childNode.IsFolder)
                {
                    return childNode;
                }
            }

            return null;
        }

        public static IDeviceObject GetDeviceObject(IMetaObject metaObject)
        {
            if (metaObject != null)
            {
                int projectHandle = Engine.Projects.PrimaryProject.Handle;

                return GetDeviceObject(projectHandle, metaObject.ObjectGuid);
            }

            return null;
        }

        /// <summary>
        /// Adds a variable declaration to GVL
        /// Adds the 'VAR_GLOBAL' variable if necessary as well
        /// </summary>
        public static bool AddVariableToGvl(GVLWrapper parentGvl, string variableName, string variableType, bool isRetain, bool isConstant, string initialValue, string comment)
        {
            if (parentGvl != null && parentGvl.GvlGuid != Guid.Empty)
            {
                IMetaObject metaObject = null;

                try
                {
                    int projectHandle = Engine.Projects.PrimaryProject.Handle;

                    metaObject = ObjectMgr.GetObjectToModify(projectHandle, parentGvl.GvlGuid);

                    IGVLObject globalVarList = metaObject.Object as IGVLObject;

                    if (!GvlVariableExists(globalVarList, variableName))
                    {
                        VarDeclaration declaration = new VarDeclaration(variableName, variableType, initialValue, comment);

                        IVarDeclObject2 varDeclObject = globalVarList.Interface as IVarDeclObject2;
                        ITextVarDeclObject textVarDeclObject = globalVarList.Interface as ITextVarDeclObject;

                        ITextDocument textDocument = textVarDeclObject.TextDocument;

                        // String.Split() method doesn't allow for a multi-char string
                        //  argument. However, insertion of the new declaration expects
                        //  a "\n" delimited list. Use Linq for the String.Split() and
                        //  convert back to a List once completed.
                        List<string> lines = textDocument.Text.Split('\n').ToList();

                        int varGlobalLine = 0;
                        // The first header line that fits the requested section wins. The new
                        // declaration goes directly after that header.
                        for (int line = 0; line < lines.Count; line++)
                        {
                            // The RETAIN and CONSTANT patterns are tested before the plain
                            // VAR_GLOBAL pattern. The plain pattern also matches "VAR_GLOBAL
                            // RETAIN", so testing it first would send retain or constant variables
                            // into the plain section.
                            if (Regex.Matches(lines[line], VAR_GLOBAL_RETAIN_PATTERN, options).Count == 1)
                            {
                                if (isRetain)
                                {
                                    varGlobalLine = line + 1;	// Insertion is after 'Var Global Retain' line
                                    break;
                                }
                            }
                            else if (Regex.Matches(lines[line], VAR_GLOBAL_CONSTANT_PATTERN, options).Count == 1)
                            {
                                if (isConstant)
                                {
                                    varGlobalLine = line + 1;	// Insertion is after 'Var Global Constant' line
                                    break;
                                }
                            }
                            else if (Regex.Matches(lines[line], VAR_GLOBAL_PATTERN, options).Count == 1)
                            {
                                if (!isRetain && !isConstant)
                                {
                                    varGlobalLine = line + 1;	// Insertion is after 'Var Global' line
                                    break;
                                }
                            }
                        }
                        // varGlobalLine is never 0 once a header is found, because it is always
                        // line + 1. 0 therefore means no matching section, and a new VAR_GLOBAL
                        // ... END_VAR block is added at the very top.
                        if (varGlobalLine == 0)
                        {
                            // The three inserts at index 0 run in reverse, so the final order is
                            // header, declaration, END_VAR.
                            lines.Insert(0, "END_VAR");
                            lines.Insert(0, declaration.ToString());
                            // When both flags are set, the keywords are joined with no space,
                            // giving "VAR_GLOBAL CONSTANTRETAIN".
                            string varGlobalString = $"VAR_GLOBAL {(isConstant ? "CONSTANT" : String.Empty)}{(isRetain ? "RETAIN" : String.Empty)}";
                            lines.Insert(0, varGlobalString);
                        }
                        else
                        {
                            lines.Insert(varGlobalLine, declaration.ToString());
                        }

                        textVarDeclObject.TextDocument.Text = String.Join("\n", lines);

                        ObjectMgr.SetObject(metaObject, true, null);

                        return true;
                    }
                    else
                    {
                        ObjectMgr.SetObject(metaObject, true, null);
                    }
                }
                catch (Exception exc)
                {
                    if (metaObject != null)
                        if (metaObject.IsToModify)
                            ObjectMgr.SetObject(metaObject, false, null);

                    Engine.MessageService.Error(exc.Message);
                }
            }

            return false;
        }

        /// <summary>
        /// Parses the GVL text and removes the variable declaration
        /// Note that the text file is used instead of just removing an item from a list,
        ///  like in the <see cref="AddVariableToGvl(GVLWrapper, string, string, bool, bool, string, string)"/>, because the backing
        ///  object dll doesn't reflect changes to the Members collection after GetVariables()
        /// </summary>
        internal static void DeleteVariable(string instanceName, Guid parentGvlObjectGuid)
        {
            if (parentGvlObjectGuid != Guid.Empty)
            {
                IMetaObject metaObject = null;

                try
                {
                    int projectHandle = Engine.Projects.PrimaryProject.Handle;

                    metaObject = ObjectMgr.GetObjectToModify(projectHandle, parentGvlObjectGuid);

                    IGVLObject globalVarList = metaObject.Object as IGVLObject;

                    IVarDeclObject2 varDeclObject = globalVarList.Interface as IVarDeclObject2;
                    ITextVarDeclObject textVarDeclObject = globalVarList.Interface as ITextVarDeclObject;

                    ITextDocument textDocument = textVarDeclObject.TextDocument;

                    // String.Split() method doesn't allow for a multi-char string
                    //  argument. However, removal of the new declaration expects
                    //  a "\n" delimited list. Use Linq for the String.Split() and
                    //  convert back to a List once completed.
                    List<string> lines = textDocument.Text.Split('\n').ToList();

                    // Only the first matching line is used. When a name is declared twice, only
                    // the first declaration is removed.
                    int lineWithVariable = 0;
                    for (int lineCounter = 0; lineCounter < lines.Count; lineCounter++)
                    {
                        //================================================
                        // Identify line with variable name and no comment
                        string pattern = $@"^(\t* *\t* *)({instanceName}) *:";
                        if (Regex.Matches(lines[lineCounter], pattern, options).Count >= 1)
                        {
                            lineWithVariable = lineCounter;
                            break;
                        }
                    }

                    int lineWithDeclarationEnd = 0;
                    // The search for ';' starts on the declaration's own line, so a one-line
                    // declaration ends on the same line it starts.
                    for (int lineCounter = lineWithVariable; lineCounter < lines.Count; lineCounter++)
                    {
                        //================================
                        // Identify line with ';' character
                        string pattern = $@";";
                        if (Regex.Matches(lines[lineCounter], pattern, options).Count >= 1)
                        {
                            lineWithDeclarationEnd = lineCounter;
                            break;
                        }
                    }

                    // Line 0 doubles as the not-found value, so a declaration on the very first
                    // line is never removed. When the name is not found, nothing is removed and
                    // the text is written back unchanged.
                    if (lineWithVariable > 0)
                    {
                        // Each RemoveAt at the same index shifts the next line up. Repeating it
                        // (end - start + 1) times removes a declaration that spans several lines,
                        // up to the line holding ';'.
                        for (int lineCounter = lineWithVariable; lineCounter <= lineWithDeclarationEnd; lineCounter++)
                            lines.RemoveAt(lineWithVariable);
                    }

                    textVarDeclObject.TextDocument.Text = String.Join("\n", lines);

                    ObjectMgr.SetObject(metaObject, true, null);
                }
                catch (Exception exc)
                {
                    if (metaObject != null)
                        if (metaObject.IsToModify)
                            ObjectMgr.SetObject(metaObject, false, null);

                    Engine.MessageService.Error(exc.Message);
                }
            }
        }

        /// <summary>
        /// Deletes the Global Variable List from structured view
        /// </summary>
        internal static void DeleteGVL(string instanceName, Guid applicationGuid, int projectHandle)
        {
            IGVLObject gvlObject = GetGvlObject(instanceName, applicationGuid, projectHandle);
            IStructuredView sv = ObjectMgr.GetStructuredView(projectHandle, GUID_DEVICES_STRUCTUREDVIEW);
            ISVNode2 treeNode = (ISVNode2)sv.GetNode(gvlObject.MetaObject.ObjectGuid);
            treeNode.Remove();
        }

        /// <summary>
        /// Replaces any direct child whose name matches exactly, with case counted. Children are
        /// removed while the child collection is being enumerated. Errors are ignored.
        /// </summary>
        public static void CreateGVLWithContent(string gvlName, Guid parentObjectGuid, int projectHandle, string content)
        {
            try
            {
                IGVLObject gvlObject = (IGVLObject)ComponentManager.Singleton.CreateInstance(GUID_GVLOBJECT);

                ((ITextVarDeclObject)gvlObject.Interface).TextDocument.Text = content;

                IStructuredView sv = ObjectMgr.GetStructuredView(projectHandle, GUID_DEVICES_STRUCTUREDVIEW);
                ISVNode2 parentNode = (ISVNode2)sv.GetNode(parentObjectGuid);

                foreach (ISVNode child in parentNode.Children)
                {
                    if (child.Name == gvlName) child.Remove();
                }

                parentNode.AddObject(Guid.NewGuid(), gvlObject, gvlName, -1);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Builds the sample function and adds it under parentObjectGuid. Returns the unique name
        /// it chose. If a step fails after the name is chosen, the name is still returned even
        /// though no object was added.
        /// </summary>
        internal static string CreateSoftValidityFunction(string baseName, IMetaObject applicationMetaObject, Guid parentObjectGuid, int projectHandle)
        {
            string functionName = string.Empty;

            try
            {
                #region Create the function body
                List<string> comments = new List<string>();

                comments.Add("Soft Validity Rule Example");
                comments.Add("This function uses the value of the Drive Parameter Digin_01 (Tag 6) to set the return value of the Function.");
                comments.Add("The parameter value is read into the local VAR Local_Digin_01, using an attribute:  {attribute 'device_parameter' := '6'}. ");
                #endregion

                // Max line length is 32 characters for this on the drive.
                baseName = ParameterNameGenerator.GetName(baseName);
                functionName = GetUniqueName(applicationMetaObject, baseName);

                string localDigin = "Local_Digin_01";

                #region Create the PouIOWrappers for the Inputs
                List<PouIOWrapper> pouIOWrappers = new List<PouIOWrapper>();

                List<string> attributes = new List<string>();
                // This attribute ties the local variable to drive parameter tag 6, so the function
                // reads that parameter value.
                attributes.Add("{attribute 'device_parameter' := '6'}");

                pouIOWrappers.Add(new PouIOWrapper() { Name = localDigin, Type = TypeClass.TCDTBOOL, Attributes = attributes });
                #endregion

                // An empty inputs list, not null, still writes an empty VAR_INPUT/END_VAR block.
                IPOUObject function = CreateSTFunction(functionName, TypeClass.TCDTUDINT, new List<PouIOWrapper>(), pouIOWrappers, "BOOL_TO_UDINT(" + localDigin + ")", comments);

                IStructuredView sv = ObjectMgr.GetStructuredView(projectHandle, GUID_DEVICES_STRUCTUREDVIEW);

                ISVNode2 parentNode = (ISVNode2)sv.GetNode(parentObjectGuid);

                parentNode.AddObject(Guid.NewGuid(), function, functionName, -1);
            }
            catch
            {

            }

            return functionName;
        }

        /// <summary>
        /// The declaration part of the function, comments and header and variable sections, is
        /// written to the POU's text. The body is a single assignment to the function name. A null
        /// list leaves out its VAR section. Errors are ignored, so a partly built POU can be
        /// returned.
        /// </summary>
        public static IPOUObject CreateSTFunction(string functionName, TypeClass returnType, List<PouIOWrapper> inputs, List<PouIOWrapper> localVars, string functionExpression, List<string> comments)
        {
            IPOUObject function = null;

            function = (IPOUObject)ComponentManager.Singleton.CreateInstance(GUID_POUOBJECT);

            try
            {
                StringBuilder sb = new StringBuilder();

                if (comments != null)
                {
                    foreach (string comment in comments)
                    {
                        sb.AppendLine("(* " + comment + "  *)");
                    }
                }

                string returnTypeName = returnType.ToString();

                if (returnType == TypeClass.TCDTDATE_AND_TIME)
                    returnTypeName = "DATE_AND_TIME";

                if (returnType == TypeClass.TCDTTOD)
                    returnTypeName = "TIME_OF_DAY";

                sb.AppendLine("FUNCTION " + functionName + " : " + returnTypeName);

                // Function Inputs
                if (inputs != null)
                {
                    sb.AppendLine("VAR_INPUT");
                    foreach (PouIOWrapper pouIOWrapper in inputs)
                    {
                        foreach (string attribute in pouIOWrapper.Attributes)
                        {
                            sb.AppendLine("\t" + attribute);
                        }
                        sb.AppendLine("\t" + pouIOWrapper.Name + " : " + pouIOWrapper.TypeName + ";");
                    }
                    sb.AppendLine("END_VAR");
                }

                // Local Variables
                if (localVars != null)
                {
                    sb.AppendLine("VAR");
                    foreach (PouIOWrapper pouIOWrapper in localVars)
                    {
                        foreach (string attribute in pouIOWrapper.Attributes)
                        {
                            sb.AppendLine("\t" + attribute);
                        }
                        sb.AppendLine("\t" + pouIOWrapper.Name + " : " + pouIOWrapper.TypeName + ";");
                    }
                    sb.AppendLine("END_VAR");
                }

                ((ITextVarDeclObject)function.Interface).TextDocument.Text = sb.ToString();

                sb.Clear();
                sb.AppendLine(functionName + " := " + functionExpression + ";");

                ISTImplementationObject implementationObject = (ISTImplementationObject)ComponentManager.Singleton.CreateInstance(GUID_STIMPLEMENTATIONOBJECT);
                // Text documents built here share one static ID generator.
                implementationObject.TextDocument.SetUniqueIdGenerator(localUniqueIdGenerator);
                implementationObject.TextDocument.Text = sb.ToString();

                function.Implementation = implementationObject;
            }
            catch
            {

            }

            return function;
        }

        public static bool CreateGV(TypeClass variableType, IMetaObject applicationMetaObject, ref string variableFullName)
        {
            bool variableCreated = false;

            return variableCreated;
        }

        /// <summary>
        /// Retrieves all GVL variables in the project
        /// </summary>
        public static List<IPouTreeItem> GetGlobalVarSignatures(Guid applicationGuid, bool excludeDriveCustomization = true)
        {
            IStructuredView sv = ObjectMgr.GetStructuredView(Engine.Projects.PrimaryProject.Handle, GUID_DEVICES_STRUCTUREDVIEW);
            ISVNode2 parentNode2 = (ISVNode2)sv.GetNode(applicationGuid);
            ISVNode2 dseFolder = GetFolder(applicationGuid, "DSE", Engine.Projects.PrimaryProject.Handle);
            List<string> foldersToExclude = new List<string>();
            if (dseFolder != null)
            {
                // Only the grandchildren of the DSE folder are collected, and only their names are
                // used.
                foreach (ISVNode2 dseSubFolder in dseFolder.Children)
                {
                    foreach (ISVNode2 deviceObj in dseSubFolder.Children)
                    {
                        foldersToExclude.Add(deviceObj.Name);
                    }
                }
            }

            List<IPouTreeItem> globalVarSignatures = new List<IPouTreeItem>();

            //=========================================================================================
            // Now perform the drilling into specific variables within those listed in GlobalsSignature
            //=========================================================================================
            IPreCompileContext precompileContext = LanguageModelMgr.GetPrecompileContext(applicationGuid);

            foreach (ISignature gvlSignature in precompileContext.GVLSignatures)
            {
                if (gvlSignature.GetFlag(SignatureFlag.Internal) == true)
                {
                    continue;   // Don't display internal signatures.
                }

                if (foldersToExclude.Contains(gvlSignature.OrgName))
                {
                    continue;   // Don't display folders of instances.
                }

                if (gvlSignature.Attributes.Length > 0 && (gvlSignature.Attributes.Contains("hide") || gvlSignature.Attributes.Contains("signature_flag")))
                {
                    continue;   // Don't do anything with this list of variables.
                }

                if (excludeDriveCustomization && gvlSignature.OrgName.Equals("DriveCustomization"))
                {
                    continue;
                }

                if (gvlSignature.Name.Contains("__"))
                {
                    continue;   // Don't do anything with this list of variables.
                }

                GVLWrapper item = new GVLWrapper(gvlSignature.ObjectGuid);
                item.KindOfCall = "GVL";
                item.InstanceName = gvlSignature.OrgName;

                // An empty GVL is still shown, so that variables can be added to it from the tree.
                bool displayVariables = gvlSignature.All.Length == 0;

                foreach (IVariable3 gvlSignatureVar in gvlSignature.All)
                {
                    if (gvlSignature.Temps.Contains(gvlSignatureVar))
                    {
                        continue;   // Don't display temp. Variables.
                    }

                    if (gvlSignatureVar.Name.Contains("__"))
                    {
                        continue;
                    }

                    if (gvlSignatureVar.Attributes.Length > 0 && gvlSignatureVar.Attributes.Contains("hide"))
                    {
                        continue;
                    }

                    VariableWrapper variableWrapper = new VariableWrapper(gvlSignatureVar, applicationGuid, gvlSignature.POUType.ToString());
                    variableWrapper.KindOfCall = "Variable";
                    variableWrapper.TreeParentItem = item;  // Only used for display purposes.
                    variableWrapper.PouParentItem = item;   // Used in drag and drop operations in FbdEditor.cs
                    variableWrapper.GvlObjectGuid = gvlSignature.ObjectGuid;
                    item.Items.Add(variableWrapper);

                    displayVariables = true;
                }

                if (displayVariables)
                {
                    // Variables are sorted by instance name with the default culture-sensitive
                    // string comparison.
                    item.Items.Sort((IPouTreeItem s1, IPouTreeItem s2) => s1.InstanceName.CompareTo(s2.InstanceName));
                    globalVarSignatures.Add(item);
                }
            }

            return globalVarSignatures;
        }

        /// <summary>
        /// Rewrites one variable's declaration in the GVL so that it carries defaultValue. The old
        /// declaration text is removed and a new one, built from the variable and the removed text,
        /// is inserted at the same place.
        /// </summary>
        internal static void SetDefaultValue(IVariable selectedVariable, Guid parentGvlObjectGuid, string defaultValue)
        {
            if (parentGvlObjectGuid != Guid.Empty)
            {
                IMetaObject metaObject = null;

                try
                {
                    int projectHandle = Engine.Projects.PrimaryProject.Handle;

                    metaObject = ObjectMgr.GetObjectToModify(projectHandle, parentGvlObjectGuid);

                    IGVLObject globalVarList = metaObject.Object as IGVLObject;

                    IVarDeclObject2 varDeclObject = globalVarList.Interface as IVarDeclObject2;
                    ITextVarDeclObject textVarDeclObject = globalVarList.Interface as ITextVarDeclObject;

                    if (varDeclObject != null && selectedVariable != null)
                    {
                        string originalLine = string.Empty;
                        // RemoveDeclarationInternal returns -1 when the declaration is not found.
                        // In that case the insert below gets an offset of -2, and any exception
                        // from it is caught, the object is released without saving, and the error
                        // is reported.
                        int lineStart = RemoveDeclarationInternal(selectedVariable.OrgName, textVarDeclObject.TextDocument, out originalLine);

                        VarDeclaration declaration = new VarDeclaration(selectedVariable, originalLine, defaultValue);
                        // The new declaration is inserted at one character before the offset where
                        // the old declaration started.
                        textVarDeclObject.TextDocument.Insert(lineStart - 1, declaration.ToString());
                    }

                    // SetObject with true commits the object taken by GetObjectToModify. Each exit
                    // path must hand the object back either committed or, in the catch, discarded.
                    ObjectMgr.SetObject(metaObject, true, null);
                }
                catch (Exception exc)
                {
                    // On failure the object is released without saving, so no half-edited text is
                    // kept. IsToModify is checked so that an object already handed back is not
                    // released twice.
                    if (metaObject != null)
                        if (metaObject.IsToModify)
                            ObjectMgr.SetObject(metaObject, false, null);

                    Engine.MessageService.Error(exc.Message);
                }
            }
        }

        /// <summary>
        /// Gets the parent Application object
        /// </summary>
        public static IApplicationObject5 GetParentApplicationObject(IMetaObject metaObject)
        {
            if (metaObject != null)
            {
                int projectHandle = Engine.Projects.PrimaryProject.Handle;

                return GetParentApplicationObject(projectHandle, metaObject.ObjectGuid);
            }

            return null;
        }

        /// <summary>
        /// Removes the declaration of an identifier from the text and returns its start offset
        /// </summary>
        private static int RemoveDeclarationInternal(string stIdentifier, ITextDocument textDocument, out string originalLine)
        {
            originalLine = string.Empty;

            IToken token;
            IScanner scanner = LanguageModelMgr.CreateScanner(textDocument.Text, true, false, false, false);
            List<IToken> tokens = new List<IToken>();
            while (scanner.GetNext(out token) != TokenType.EOF)
            {
                tokens.Add(token);
            }

            int beginIndex = -1;
            // The loop stops one token early because each candidate identifier is checked together
            // with the operator token that follows it.
            for (int i = 0; i < tokens.Count - 1; i++)
            {
                // A declaration is an identifier, matched without regard to case, followed
                // directly by ':' or by one of the two in-out operators. A bare use of the name
                // elsewhere in the text does not match.
                if (tokens[i].Type == TokenType.Identifier && string.Equals(scanner.GetIdentifier(tokens[i]), stIdentifier, StringComparison.OrdinalIgnoreCase) && tokens[i + 1].Type == TokenType.Operator && (scanner.GetOperator(tokens[i + 1]) == Operator.Colon || scanner.GetOperator(tokens[i + 1]) == Operator.VarInOut || scanner.GetOperator(tokens[i + 1]) == Operator.VarInOutAssign))
                {
                    beginIndex = i;
                    break;
                }
            }
            if (beginIndex < 0)
            {
                return -1;
            }
            bool inOutVariable = false;
            int beginOffset = -1;
            // Walks backwards from the identifier to the nearest operator before it, normally the
            // ';' of the previous declaration or the end of a VAR keyword line. The removed range
            // starts just after that operator, and also after one whitespace token on the same
            // source line.
            for (int j = beginIndex; j >= 0; j--)
            {
                if (tokens[j].Type == TokenType.Operator)
                {
                    // An in-out operator before the identifier marks an in-out variable. The scan
                    // keeps going past it to find the real start.
                    if (scanner.GetOperator(tokens[j]) == Operator.VarInOut)
                    {
                        inOutVariable = true;
                        continue;
                    }
                    // For example, with "a : INT; b : INT;" and stIdentifier "b", the operator is
                    // the ';' after INT. The whitespace token after it is on the same line, so the
                    // range starts at "b".
                    if (j + 2 < tokens.Count && tokens[j + 1].Type == TokenType.Whitespace && tokens[j].SourceLine == tokens[j + 1].SourceLine)
                    {
                        beginOffset = tokens[j + 2].SourceOffset;
                    }
                    else if (j + 1 < tokens.Count)
                    {
                        beginOffset = tokens[j + 1].SourceOffset;
                    }
                    break;
                }
            }
            if (beginOffset < 0)
            {
                return -1;
            }
            int endOffset = -1;
            bool assignment = false;
            // Scans forward for the ';' that ends the declaration. A ':' or an assignment in-out
            // operator means the type part has begun, so any later in-out operator is not taken as
            // an in-out marker.
            for (int k = beginIndex; k < tokens.Count; k++)
            {
                if (tokens[k].Type == TokenType.Operator)
                {
                    switch (scanner.GetOperator(tokens[k]))
                    {
                        case Operator.Colon:
                        case Operator.VarInOutAssign:
                            assignment = true;
                            break;
                        case Operator.VarInOut:
                            if (!assignment)
                            {
                                inOutVariable = true;
                            }
                            break;
                        case Operator.Semicolon:
                            // The end offset includes one same-line whitespace token after the
                            // ';', so the text that follows does not keep a leading gap.
                            endOffset = ((k + 1 < tokens.Count && tokens[k + 1].Type == TokenType.Whitespace && tokens[k].SourceLine == tokens[k + 1].SourceLine) ? (tokens[k + 1].SourceOffset + tokens[k + 1].Length) : (tokens[k].SourceOffset + tokens[k].Length));
                            break;
                    }
                }
                if (endOffset >= 0)
                {
                    break;
                }
            }
            if (endOffset < 0)
            {
                return -1;
            }
            // For in-out variables only the identifier and its adjacent in-out operator are
            // removed, not the whole statement up to the ';'.
            if (inOutVariable)
            {
                beginOffset = tokens[beginIndex].SourceOffset;
                if (beginIndex + 1 < tokens.Count && tokens[beginIndex + 1].Type == TokenType.Operator && scanner.GetOperator(tokens[beginIndex + 1]) == Operator.VarInOut)
                {
                    endOffset = tokens[beginIndex + 1].SourceOffset + tokens[beginIndex + 1].Length;
                }
                else if (beginIndex > 0 && tokens[beginIndex - 1].Type == TokenType.Operator && scanner.GetOperator(tokens[beginIndex - 1]) == Operator.VarInOut)
                {
                    endOffset = beginOffset + tokens[beginIndex].Length;
                    beginOffset = tokens[beginIndex - 1].SourceOffset;
                }
                else
                {
                    endOffset = beginOffset + tokens[beginIndex].Length;
                }
            }
            // The removed text is read before Remove runs. After Remove, these offsets no longer
            // point at the same text.
            originalLine = textDocument.GetText(beginOffset, endOffset - beginOffset);
            textDocument.Remove(beginOffset, endOffset - beginOffset);
            return beginOffset;
        }
    }
}
