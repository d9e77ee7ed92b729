// Stand-in for the host IDE: the project objects that plug-ins create by their type GUID (folders,
// global variable lists, POUs, DUTs, structured-text implementations) and the library manager, with
// their declarations and implementations kept as plain text documents.
using System;
using System.Collections.Generic;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.ImplementationObject;
using _3S.CoDeSys.TextDocument;
using _3S.CoDeSys.Utilities;
using _3S.CoDeSys.VarDeclObject;

namespace _3S.CoDeSys.TextDocument
{
    /// <summary>A text held in memory.</summary>
    public class HostTextDocument : ITextDocument
    {
        public string Text { get; set; } = string.Empty;

        public void Insert(int offset, string text)
        {
            Text = Text.Insert(offset, text);
        }

        public string GetText(int offset, int length)
        {
            return Text.Substring(offset, length);
        }

        public void Remove(int offset, int length)
        {
            Text = Text.Remove(offset, length);
        }

        public void SetUniqueIdGenerator(IUniqueIdGenerator generator)
        {
        }
    }
}

namespace _3S.CoDeSys.VarDeclObject
{
    /// <summary>A declaration part whose text is the declaration.</summary>
    public class TextVarDeclObject : ITextVarDeclObject, IVarDeclObject2
    {
        public ITextDocument TextDocument { get; } = new HostTextDocument();
    }
}

namespace _3S.CoDeSys.Core.Objects
{
    /// <summary>A folder of the project tree.</summary>
    [TypeGuid("{738bea1e-99bb-4f04-90bb-a7a567e74e3a}")]
    public class FolderObject : HostObject, IFolderObject
    {
    }
}

namespace _3S.CoDeSys.GVLObject
{
    /// <summary>A global variable list, declared as text.</summary>
    [TypeGuid("{ffbfa93a-b94d-45fc-a329-229860183b1d}")]
    public class GVLObject : HostObject, IGVLObject3
    {
        public object Interface { get; } = new TextVarDeclObject();
    }
}

namespace _3S.CoDeSys.POUObject
{
    /// <summary>A program, function block or function: a text declaration and an implementation.</summary>
    [TypeGuid("{6F9DAC99-8DE1-4efc-8465-68AC443B7D08}")]
    public class POUObject : HostObject, IPOUObject3
    {
        public object Interface { get; } = new TextVarDeclObject();

        public IImplementationObject Implementation { get; set; }
    }
}

namespace _3S.CoDeSys.DUTObject
{
    /// <summary>A data unit type (enumeration, structure, alias), declared as text.</summary>
    [TypeGuid("{2db5746d-d284-4425-9f7f-2663a34b0ebc}")]
    public class DUTObject : HostObject, IDUTObject
    {
        public object Interface { get; } = new TextVarDeclObject();
    }
}

namespace _3S.CoDeSys.STObject
{
    /// <summary>An implementation in structured text.</summary>
    [TypeGuid("{3B83B776-FB25-43b8-99F2-3C507C9143FC}")]
    public class STImplementationObject : ISTImplementationObject
    {
        public TextDocument.ITextDocument TextDocument { get; } = new HostTextDocument();
    }

    /// <summary>Creates structured-text implementations.</summary>
    [TypeGuid("{cc393387-a21c-4f68-a3e3-84c36951965d}")]
    public class STImplementationObjectFactory : IImplementationObjectFactory
    {
        public IImplementationObject Create()
        {
            return new STImplementationObject();
        }
    }
}

namespace _3S.CoDeSys.LibManObject
{
    /// <summary>An application's library manager (its libraries are in LibMan.cs).</summary>
    public partial class LibManObject : HostObject, ILibManObject5
    {
    }
}
