// Stand-in for the host IDE's SDK (_3S.CoDeSys.InputAssistant, and the compile contexts, variable
// references and watches of _3S.CoDeSys.Core.LanguageModel / Online): the input assistant, which
// lets the user pick a variable or parameter, and what turns a picked variable into a watch.
using System;
using System.Collections.Generic;
using System.Linq;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Online;

namespace _3S.CoDeSys.InputAssistant
{
    [Flags]
    public enum CategoryFlags
    {
        None = 0,
        /// <summary>The category offers variables only, no POUs or types.</summary>
        OnlyVariables = 1,
    }

    /// <summary>A category of the input assistant (variables, parameters, ...).</summary>
    public interface IInputAssistantCategory
    {
    }

    public interface IInputAssistantCategory2 : IInputAssistantCategory
    {
        void SetFlag(CategoryFlags flag, bool value);
    }

    /// <summary>Shows the input assistant over the given categories and returns the user's pick.</summary>
    public interface IInputAssistantService
    {
        string Invoke(IInputAssistantCategory[] categories, string initialText, string[] history, string defaultCategory, object filter, object context, int projectHandle, Guid objectGuid, System.Windows.Forms.IWin32Window owner);
    }

    /// <summary>A category of the stand-in host's input assistant.</summary>
    public abstract class InputAssistantCategory : IInputAssistantCategory2
    {
        public CategoryFlags Flags { get; private set; }

        public void SetFlag(CategoryFlags flag, bool value)
        {
            Flags = value ? Flags | flag : Flags & ~flag;
        }
    }

    [TypeGuid("{6B2A4E1C-9D3F-4C57-8E21-0A5B7C9D1E31}")]
    public class TraceVariablesCategory : InputAssistantCategory
    {
    }

    [TypeGuid("{6B2A4E1C-9D3F-4C57-8E21-0A5B7C9D1E32}")]
    public class ParameterCategory : InputAssistantCategory
    {
    }

    [TypeGuid("{6B2A4E1C-9D3F-4C57-8E21-0A5B7C9D1E33}")]
    public class GlobalVariablesCategory : InputAssistantCategory
    {
    }

    /// <summary>
    /// The stand-in host's input assistant. The host shows no dialog: the user's part is played
    /// by <see cref="User"/>, which is given the categories and returns the text picked (null
    /// when the user cancels).
    /// </summary>
    [TypeGuid("{6B2A4E1C-9D3F-4C57-8E21-0A5B7C9D1E30}")]
    public class InputAssistantService : IInputAssistantService
    {
        public static Func<IInputAssistantCategory[], string> User { get; set; }

        public string Invoke(IInputAssistantCategory[] categories, string initialText, string[] history, string defaultCategory, object filter, object context, int projectHandle, Guid objectGuid, System.Windows.Forms.IWin32Window owner)
        {
            return User == null ? null : User(categories);
        }
    }
}

namespace _3S.CoDeSys.Core.LanguageModel
{
    /// <summary>A reference to a variable of an application: its POU or list and its member.</summary>
    public interface IVarRef
    {
        Guid ApplicationGuid { get; }

        string Expression { get; }
    }

    public partial interface IScanner
    {
        string GetTokenText(IToken token);
    }

    public partial interface ISignature
    {
        /// <summary>The variable of this signature with the given name, or null.</summary>
        IVariable this[string name] { get; }
    }

    public partial interface ICompileContext
    {
        ISignature GetSignature(string name);

        ISignature GetSignature(Guid objectGuid);
    }

    public partial interface ILanguageModelManager
    {
        /// <summary>The compiled signatures of an application, or null when it has none.</summary>
        ICompileContext GetCompileContext(Guid applicationGuid);

        IVarRef GetVarReference(Guid applicationGuid, string pouName, string memberName);
    }

    public partial class LanguageModelManager
    {
        public ICompileContext GetCompileContext(Guid applicationGuid)
        {
            IPreCompileContext context = ApplicationContext(applicationGuid);
            return context == null ? null : new CompileContext(context);
        }

        public IVarRef GetVarReference(Guid applicationGuid, string pouName, string memberName)
        {
            return new VarRef(applicationGuid, pouName + "." + memberName);
        }

        private class VarRef : IVarRef
        {
            public VarRef(Guid applicationGuid, string expression)
            {
                ApplicationGuid = applicationGuid;
                Expression = expression;
            }

            public Guid ApplicationGuid { get; }

            public string Expression { get; }
        }

        /// <summary>The stand-in compiles nothing: an application's compile context is its precompile context.</summary>
        private class CompileContext : ICompileContext
        {
            private readonly IPreCompileContext context;

            public CompileContext(IPreCompileContext context)
            {
                this.context = context;
            }

            public ISignature[] AllSignatures => context.AllSignatures;

            public ISignature[] GVLSignatures => context.GVLSignatures;

            public ISignature GetSignature(string name)
            {
                return context.FindSignature(name).FirstOrDefault();
            }

            public ISignature GetSignature(Guid objectGuid)
            {
                return context.GetSignature(objectGuid);
            }

            /// <summary>The paths of the variables, in any signature, whose type is the given one.</summary>
            public string[] InstancePaths(ISignature signature, out IVariable[] variables, out ISignature[] signatures)
            {
                var found = AllSignatures.SelectMany(s => s.All.Select(v => new { Owner = s, Variable = v }))
                    .Where(p => string.Equals(p.Variable.Type.ToString(), signature.Name, StringComparison.OrdinalIgnoreCase))
                    .ToList();
                variables = found.Select(p => p.Variable).ToArray();
                signatures = found.Select(p => p.Owner).ToArray();
                return found.Select(p => p.Owner.Name + "." + p.Variable.Name).ToArray();
            }
        }
    }
}

namespace _3S.CoDeSys.Core.Online
{
    public partial interface IOnlineManager
    {
        IOnlineVarRef CreateWatch(IVarRef varRef);
    }

    public partial class OnlineManager
    {
        /// <summary>The stand-in's drives hold parameter values only, no application memory to watch.</summary>
        public IOnlineVarRef CreateWatch(IVarRef varRef)
        {
            throw new NotSupportedException("The stand-in host keeps no application variables: " + varRef.Expression);
        }
    }
}
