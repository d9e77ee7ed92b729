// Stand-in for the host IDE's SDK: the project's object types (folders, a device's PLC logic node
// and applications, POUs, GVLs, DUTs, declarations and implementations as text documents,
// libraries, CFC and the toolbox), with the members the plug-ins call.
using System;
using System.Collections.Generic;
using System.Drawing;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Objects;

namespace _3S.CoDeSys.ApplicationObject
{
    public partial interface IApplicationObject : IObject
    {
        Guid DeviceGuid { get; }
    }

    public partial interface IApplicationObject5 : IApplicationObject
    {
        Guid ApplicationGuid { get; }
    }

    /// <summary>The stand-in host's application object of a device.</summary>
    public class ApplicationObject : HostObject, IApplicationObject5
    {
        public Guid ApplicationGuid => MetaObject.ObjectGuid;

        /// <summary>The device above the application in the project.</summary>
        public Guid DeviceGuid
        {
            get
            {
                var stub = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(MetaObject.ProjectHandle, MetaObject.ParentObjectGuid);
                while (stub != null && !typeof(DeviceObject.IDeviceObject).IsAssignableFrom(stub.ObjectType))
                {
                    stub = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(stub.ProjectHandle, stub.ParentObjectGuid);
                }
                return stub == null ? Guid.Empty : stub.ObjectGuid;
            }
        }
    }

    /// <summary>
    /// The stand-in host's PLC logic node of a device: the device's first sub-object, which holds
    /// its applications.
    /// </summary>
    public class PlcLogicObject : HostObject
    {
    }
}

namespace _3S.CoDeSys.TextDocument
{
    /// <summary>The text of a declaration or an implementation.</summary>
    public partial interface ITextDocument
    {
        string Text { get; set; }

        void Insert(int offset, string text);

        string GetText(int offset, int length);

        void Remove(int offset, int length);

        void SetUniqueIdGenerator(Utilities.IUniqueIdGenerator generator);
    }
}

namespace _3S.CoDeSys.VarDeclObject
{
    /// <summary>A declaration part kept as text.</summary>
    public partial interface ITextVarDeclObject
    {
        TextDocument.ITextDocument TextDocument { get; }
    }

    public partial interface IVarDeclObject2
    {
    }
}

namespace _3S.CoDeSys.POUObject
{
    public partial interface IPOUObject : IObject
    {
        /// <summary>The declaration part.</summary>
        object Interface { get; }

        ImplementationObject.IImplementationObject Implementation { get; set; }
    }

    public partial interface IPOUObject3 : IPOUObject
    {
    }
}

namespace _3S.CoDeSys.GVLObject
{
    public partial interface IGVLObject : IObject
    {
        /// <summary>The declaration part.</summary>
        object Interface { get; }
    }

    public partial interface IGVLObject3 : IGVLObject
    {
    }
}

namespace _3S.CoDeSys.DUTObject
{
    public partial interface IDUTObject : IObject
    {
        /// <summary>The declaration part.</summary>
        object Interface { get; }
    }
}

namespace _3S.CoDeSys.ImplementationObject
{
    public partial interface IImplementationObject
    {
    }

    public partial interface IImplementationObjectFactory
    {
        IImplementationObject Create();
    }
}

namespace _3S.CoDeSys.STObject
{
    public partial interface ISTImplementationObject : ImplementationObject.IImplementationObject
    {
        TextDocument.ITextDocument TextDocument { get; }
    }
}

namespace _3S.CoDeSys.CFCObject
{
    /// <summary>A box the CFC editor's toolbox offers.</summary>
    public partial interface ICFCCustomToolBoxItem
    {
        string Name { get; }

        string Description { get; }

        string DefaultBoxType { get; }

        string DefaultBoxInstance { get; }

        ToolBox.IToolBoxCategory Category { get; }

        bool Draggable { get; }

        bool Enabled { get; }

        Icon LargeIcon { get; }

        Icon SmallIcon { get; }
    }

    public partial interface ICFCCustomToolBoxItem2 : ICFCCustomToolBoxItem
    {
        string InstanceName { get; set; }

        bool LockInstanceName { get; set; }
    }

    /// <summary>A plug-in's source of CFC toolbox items.</summary>
    public partial interface ICFCCustomToolBoxItemProvider
    {
        ICFCCustomToolBoxItem[] CustomToolBoxItems { get; }
    }

    /// <summary>What a CFC element calls: a function block, a function, an operator, ...</summary>
    public enum KindOfCall
    {
        None,
        FunctionBlock,
        Function,
        Program,
        Operator,
    }

    public interface ICFCText
    {
        string Text { get; }
    }

    public partial interface ICFCElement3
    {
        KindOfCall KindOfCall { get; }

        IList<object> Inputs { get; }

        IList<object> Outputs { get; }

        IList<ICFCText> Texts { get; }

        IEnumerable<object> Items { get; }
    }

    public partial interface ICFCImplementationObject : ImplementationObject.IImplementationObject
    {
        IEnumerable<object> Items { get; }
    }
}

namespace _3S.CoDeSys.ToolBox
{
    public partial interface IToolBoxCategory
    {
        string Text { get; }

        string Description { get; }
    }
}

namespace _3S.CoDeSys.LibManObject
{
    public partial interface ILibManObject : IObject
    {
    }

    public partial interface ILibManObject5 : ILibManObject
    {
    }

    /// <summary>Loads the libraries a project references.</summary>
    public partial interface ILibraryLoader13
    {
        string[] GetReferencedLibraries(int projectHandle, Guid applicationGuid, object filter, object context);

        void ParseDisplayName(string displayName, out string name, out string version, out string nameSpace);
    }
}

namespace _3S.CoDeSys.Utilities
{
    /// <summary>Hands out the ids of the elements of a text document.</summary>
    public partial interface IUniqueIdGenerator
    {
    }

    public partial class DefaultUniqueIdGenerator : IUniqueIdGenerator
    {
    }
}
