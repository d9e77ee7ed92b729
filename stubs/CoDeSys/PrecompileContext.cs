// Stand-in for the host IDE's SDK (_3S.CoDeSys.Core.LanguageModel and the library loader): the
// precompile contexts of the applications and of the loaded libraries. An application's signatures
// are read, with the stand-in's scanner, from the declaration texts of the POUs, DUTs and global
// variable lists below it; its library contexts are those of the libraries its library manager
// references.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using _3S.CoDeSys.ApplicationObject;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.DUTObject;
using _3S.CoDeSys.GVLObject;
using _3S.CoDeSys.LibManObject;
using _3S.CoDeSys.POUObject;
using _3S.CoDeSys.VarDeclObject;

namespace _3S.CoDeSys.Core.LanguageModel
{
    public partial class LanguageModelManager
    {
        /// <summary>The keywords that the scanner reads as operators.</summary>
        private static readonly HashSet<string> Keywords = new HashSet<string>
        {
            "PROGRAM", "FUNCTION", "FUNCTION_BLOCK", "END_PROGRAM", "END_FUNCTION", "END_FUNCTION_BLOCK", "TYPE", "END_TYPE", "STRUCT", "END_STRUCT",
            "VAR", "VAR_GLOBAL", "VAR_INPUT", "VAR_OUTPUT", "VAR_IN_OUT", "VAR_TEMP", "VAR_STAT", "VAR_INST", "VAR_EXTERNAL", "VAR_CONFIG", "END_VAR",
            "RETAIN", "PERSISTENT", "CONSTANT",
        };

        private readonly List<IPreCompileContext> libraries = new List<IPreCompileContext>();

        /// <summary>
        /// Loads a library into the language model, as the host does for a library a project
        /// references: its display name ("Title, Version (Company)"), its namespace, and the
        /// declarations of its POUs, DUTs and global variable lists.
        /// </summary>
        public IPreCompileContext AddLibrary(string displayName, string nameSpace, params string[] declarations)
        {
            var signatures = declarations.Select(d => (ISignature)DeclarationReader.Read(d, null, Guid.NewGuid(), displayName)).ToList();
            var context = new PreCompileContext(nameSpace, displayName, signatures, new IPreCompileContext[0]);
            libraries.Add(context);
            return context;
        }

        /// <summary>
        /// The signatures of the POUs, DUTs and global variable lists below an application (not
        /// below an application nested in it), read from their current declarations, and the
        /// contexts of the loaded libraries the application references; null for an object that is
        /// no application.
        /// </summary>
        private IPreCompileContext ApplicationContext(Guid applicationGuid)
        {
            var objects = (ObjectManager)SystemInstances.ObjectMgr;
            if (!(objects.GetObject(applicationGuid)?.Object is IApplicationObject))
            {
                return null;
            }
            var signatures = new List<ISignature>();
            foreach (var metaObject in objects.GetObjectsBelow(applicationGuid, o => o is IApplicationObject))
            {
                var declaration = (metaObject.Object as IPOUObject)?.Interface ?? (metaObject.Object as IGVLObject)?.Interface ?? (metaObject.Object as IDUTObject)?.Interface;
                if (declaration is ITextVarDeclObject textDeclaration)
                {
                    signatures.Add(DeclarationReader.Read(textDeclaration.TextDocument.Text, metaObject.Name, metaObject.ObjectGuid, null));
                }
            }
            var referenced = LibraryLoader.ReferencedLibraries(applicationGuid);
            var libraryContexts = libraries.Where(l => referenced.Contains(l.LibraryPath, StringComparer.OrdinalIgnoreCase)).ToArray();
            return new PreCompileContext(string.Empty, null, signatures, libraryContexts);
        }

        /// <summary>The contexts of the applications of all open projects, and of the libraries if asked.</summary>
        private IPreCompileContext[] AllContexts(bool includeLibraries)
        {
            var objects = (ObjectManager)SystemInstances.ObjectMgr;
            var contexts = objects.GetObjects(o => o is IApplicationObject).Select(a => ApplicationContext(a.ObjectGuid)).ToList();
            if (includeLibraries)
            {
                contexts.AddRange(libraries);
            }
            return contexts.ToArray();
        }

        /// <summary>The signatures of all contexts; hidden ones only if asked.</summary>
        private ISignature[] AllSignatures(bool includeLibraries, bool includeHidden)
        {
            return AllContexts(includeLibraries).SelectMany(c => c.AllSignatures).Where(s => includeHidden || !s.Attributes.Contains("hide")).ToArray();
        }

        /// <summary>
        /// Reads the signature of one declaration: the header (FUNCTION_BLOCK, PROGRAM, FUNCTION or
        /// TYPE) and the variables of its VAR sections, of a STRUCT or of an enumeration, with the
        /// attributes and comments that stand before them.
        /// </summary>
        private class DeclarationReader
        {
            private static readonly Regex PragmaPattern = new Regex(@"\{\s*attribute\s+'(?<name>[^']*)'[^}]*\}|\{[^}]*\}", RegexOptions.IgnoreCase);

            private readonly string text;
            private readonly List<Match> pragmas;
            private readonly List<Token> tokens;
            private readonly List<Token> significant;
            private readonly Signature signature;
            private int position;
            private int lastEnd;
            private bool headerRead;

            private DeclarationReader(string text, Signature signature)
            {
                this.text = text;
                this.signature = signature;
                pragmas = PragmaPattern.Matches(text).Cast<Match>().ToList();
                var scanner = new Scanner(text);
                tokens = new List<Token>();
                IToken token;
                while (scanner.GetNext(out token) != TokenType.EOF)
                {
                    // The stand-in's scanner knows no pragmas: their inner tokens are left out.
                    if (!pragmas.Any(p => token.SourceOffset >= p.Index && token.SourceOffset < p.Index + p.Length))
                    {
                        tokens.Add((Token)token);
                    }
                }
                significant = tokens.Where(t => t.Type != TokenType.Whitespace && t.Type != TokenType.Comment).ToList();
            }

            /// <summary>Reads a declaration; a global variable list takes the name of its object.</summary>
            public static Signature Read(string text, string objectName, Guid objectGuid, string libraryPath)
            {
                var signature = new Signature { Name = objectName, ObjectGuid = objectGuid, LibraryPath = libraryPath };
                new DeclarationReader(text ?? string.Empty, signature).Read();
                signature.Name = signature.Name ?? "GVL";
                return signature;
            }

            private Token Peek => position < significant.Count ? significant[position] : null;

            private string PeekText => Peek?.Text.ToUpperInvariant();

            private Token Next()
            {
                var token = significant[position++];
                lastEnd = token.SourceOffset + token.Length;
                return token;
            }

            private void Read()
            {
                while (Peek != null)
                {
                    switch (PeekText)
                    {
                        case "FUNCTION_BLOCK":
                        case "PROGRAM":
                        case "FUNCTION":
                        case "TYPE":
                            ReadHeader();
                            break;
                        case "VAR_GLOBAL":
                        case "VAR":
                        case "VAR_INPUT":
                        case "VAR_OUTPUT":
                        case "VAR_IN_OUT":
                        case "VAR_TEMP":
                        case "VAR_STAT":
                        case "VAR_INST":
                        case "VAR_EXTERNAL":
                            ReadSection();
                            break;
                        default:
                            Next();
                            break;
                    }
                }
            }

            private void ReadHeader()
            {
                signature.AttributeList.AddRange(AttributesBefore(Peek.SourceOffset));
                headerRead = true;
                string keyword = Next().Text.ToUpperInvariant();
                signature.POUType = keyword == "FUNCTION_BLOCK" ? Operator.FunctionBlock : keyword == "PROGRAM" ? Operator.Program : keyword == "FUNCTION" ? Operator.Function : Operator.None;
                if (Peek != null && Peek.Type == TokenType.Identifier)
                {
                    signature.Name = Next().Text;
                }
                if (keyword == "TYPE")
                {
                    ReadType();
                }
            }

            private void ReadType()
            {
                if (Peek != null && Peek.Text == ":")
                {
                    Next();
                }
                if (Peek != null && Peek.Text == "(")
                {
                    ReadEnumeration();
                }
                else if (PeekText == "STRUCT")
                {
                    Next();
                    ReadDeclarations(0, "END_STRUCT");
                }
            }

            /// <summary>Reads "( Name := Value, ... ) BaseType": each value is a variable of the enumeration.</summary>
            private void ReadEnumeration()
            {
                Next();
                var values = new List<Variable>();
                while (Peek != null && Peek.Text != ")")
                {
                    if (Peek.Type != TokenType.Identifier)
                    {
                        Next();
                        continue;
                    }
                    var value = new Variable { Name = Next().Text, Flags = VarFlag.enum_var, Attributes = new string[0] };
                    if (Peek != null && Peek.Text == ":=")
                    {
                        Next();
                        int start = Peek?.SourceOffset ?? text.Length;
                        while (Peek != null && Peek.Text != "," && Peek.Text != ")")
                        {
                            Next();
                        }
                        value.Initial = ParseInitial(text.Substring(start, lastEnd - start));
                    }
                    values.Add(value);
                }
                if (Peek != null)
                {
                    Next();
                }
                foreach (var value in values)
                {
                    value.Type = new CompiledType(TypeClass.T_ENUM, signature.Name);
                    signature.Variables.Add(value);
                }
            }

            private void ReadSection()
            {
                if (!headerRead)
                {
                    // A global variable list has no header: the attributes before its first
                    // section are its own.
                    signature.AttributeList.AddRange(AttributesBefore(Peek.SourceOffset));
                    headerRead = true;
                }
                string keyword = Next().Text.ToUpperInvariant();
                VarFlag flags = keyword == "VAR_GLOBAL" ? VarFlag.global_var : 0;
                signature.IsGlobalVariableList |= keyword == "VAR_GLOBAL";
                for (; ; )
                {
                    switch (PeekText)
                    {
                        case "RETAIN": flags |= VarFlag.retain; Next(); continue;
                        case "PERSISTENT": flags |= VarFlag.persistent; Next(); continue;
                        case "CONSTANT": flags |= VarFlag.constant; Next(); continue;
                    }
                    break;
                }
                var variables = ReadDeclarations(flags, "END_VAR");
                if (keyword == "VAR_TEMP")
                {
                    signature.TempVariables.AddRange(variables);
                }
                if (keyword == "VAR_OUTPUT")
                {
                    signature.OutputVariables.AddRange(variables);
                }
            }

            /// <summary>Reads "Name, Name2 : Type := Initial;" declarations up to the end keyword.</summary>
            private List<Variable> ReadDeclarations(VarFlag flags, string endKeyword)
            {
                var variables = new List<Variable>();
                while (Peek != null && PeekText != endKeyword)
                {
                    if (Peek.Type != TokenType.Identifier)
                    {
                        Next();
                        continue;
                    }
                    string[] attributes = AttributesBefore(Peek.SourceOffset);
                    string comment = CommentBetween(lastEnd, Peek.SourceOffset);
                    var names = new List<string> { Next().Text };
                    while (Peek != null && Peek.Text == ",")
                    {
                        Next();
                        if (Peek != null && Peek.Type == TokenType.Identifier)
                        {
                            names.Add(Next().Text);
                        }
                    }
                    // A location ("AT %IX0.0") stands before the colon.
                    while (Peek != null && Peek.Text != ":" && Peek.Text != ";" && PeekText != endKeyword)
                    {
                        Next();
                    }
                    if (Peek == null || Peek.Text != ":")
                    {
                        continue;
                    }
                    Next();
                    int typeStart = Peek?.SourceOffset ?? text.Length;
                    int typeEnd = typeStart;
                    int initialStart = -1;
                    int depth = 0;
                    while (Peek != null && !(depth == 0 && Peek.Text == ";") && PeekText != endKeyword)
                    {
                        string tokenText = Peek.Text;
                        depth += tokenText == "(" || tokenText == "[" ? 1 : tokenText == ")" || tokenText == "]" ? -1 : 0;
                        Next();
                        if (depth == 0 && tokenText == ":=" && initialStart < 0)
                        {
                            initialStart = Peek?.SourceOffset ?? text.Length;
                        }
                        else if (initialStart < 0)
                        {
                            typeEnd = lastEnd;
                        }
                    }
                    int end = Peek?.SourceOffset ?? text.Length;
                    string initial = initialStart >= 0 && end > initialStart ? text.Substring(initialStart, end - initialStart).Trim() : null;
                    if (Peek != null && Peek.Text == ";")
                    {
                        Next();
                        comment = TrailingComment() ?? comment;
                    }
                    foreach (string name in names)
                    {
                        variables.Add(new Variable
                        {
                            Name = name,
                            Type = CompiledType.Parse(text.Substring(typeStart, typeEnd - typeStart)),
                            Initial = initial != null ? ParseInitial(initial) : null,
                            Comment = comment,
                            Attributes = attributes,
                            Flags = flags,
                        });
                    }
                }
                if (Peek != null)
                {
                    Next();
                }
                signature.Variables.AddRange(variables);
                return variables;
            }

            /// <summary>The names of the attribute pragmas between the last token read and an offset.</summary>
            private string[] AttributesBefore(int offset)
            {
                return pragmas.Where(p => p.Index >= lastEnd && p.Index < offset && p.Groups["name"].Success).Select(p => p.Groups["name"].Value).ToArray();
            }

            /// <summary>The text of the comments between two offsets, without their delimiters.</summary>
            private string CommentBetween(int start, int end)
            {
                var comments = tokens.Where(t => t.Type == TokenType.Comment && t.SourceOffset >= start && t.SourceOffset < end).Select(t => CommentText(t.Text)).ToList();
                return comments.Count > 0 ? string.Join(Environment.NewLine, comments) : null;
            }

            /// <summary>A comment on the same line after the last token read; it is then counted as read.</summary>
            private string TrailingComment()
            {
                var comment = tokens.FirstOrDefault(t => t.SourceOffset >= lastEnd && t.Type != TokenType.Whitespace);
                if (comment == null || comment.Type != TokenType.Comment || text.Substring(lastEnd, comment.SourceOffset - lastEnd).Contains("\n"))
                {
                    return null;
                }
                lastEnd = comment.SourceOffset + comment.Length;
                return CommentText(comment.Text);
            }

            private static string CommentText(string comment)
            {
                return (comment.StartsWith("//") ? comment.Substring(2) : comment.Substring(2, comment.Length - 4)).Trim();
            }

            private static IExpression ParseInitial(string initial)
            {
                return new Parser(new Scanner(initial.Trim())).ParseOperand();
            }
        }

        /// <summary>A signature read from a declaration.</summary>
        private class Signature : ISignature
        {
            public string Name { get; set; }

            public string OrgName => Name;

            public Guid ObjectGuid { get; set; }

            public Operator POUType { get; set; }

            public List<string> AttributeList { get; } = new List<string>();

            public string[] Attributes => AttributeList.ToArray();

            public bool IsGlobalVariableList { get; set; }

            /// <summary>The stand-in reads only what the texts declare, so no signature is internal.</summary>
            public bool GetFlag(SignatureFlag flag)
            {
                return false;
            }

            public List<Variable> Variables { get; } = new List<Variable>();

            public List<Variable> TempVariables { get; } = new List<Variable>();

            public List<Variable> OutputVariables { get; } = new List<Variable>();

            public IVariable[] All => Variables.ToArray();

            public IVariable this[string name] => Variables.FirstOrDefault(v => string.Equals(v.Name, name, StringComparison.OrdinalIgnoreCase));

            public IVariable[] Temps => TempVariables.ToArray();

            public IVariable[] Outputs => OutputVariables.ToArray();

            /// <summary>
            /// Every signature has an empty SubSignatures in this stub. The host's language model
            /// lists the methods, actions and properties of a POU there.
            /// </summary>
            public ISignature[] SubSignatures => new ISignature[0];

            public string LibraryPath { get; set; }
        }

        /// <summary>A variable read from a declaration.</summary>
        private class Variable : IVariable4
        {
            public string Name { get; set; }

            public string OrgName => Name;

            public ICompiledType Type { get; set; }

            public string Comment { get; set; }

            public IExpression Initial { get; set; }

            public string[] Attributes { get; set; }

            public VarFlag Flags { get; set; }

            public bool GetFlag(VarFlag flag)
            {
                return (Flags & flag) != 0;
            }
        }

        /// <summary>The signatures of an application or of a library.</summary>
        private class PreCompileContext : IPreCompileContext
        {
            private readonly List<ISignature> signatures;

            public PreCompileContext(string nameSpace, string libraryPath, List<ISignature> signatures, IPreCompileContext[] libraryContexts)
            {
                Namespace = nameSpace;
                LibraryPath = libraryPath;
                this.signatures = signatures;
                LibraryContexts = libraryContexts;
            }

            public string Namespace { get; }

            public string LibraryPath { get; }

            public IPreCompileContext[] LibraryContexts { get; }

            public ISignature[] AllSignatures => signatures.ToArray();

            public ISignature[] GVLSignatures => signatures.Where(s => ((Signature)s).IsGlobalVariableList).ToArray();

            public ISignature[] FindSignature(string name)
            {
                return signatures.Where(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)).ToArray();
            }

            public ISignature GetSignature(Guid objectGuid)
            {
                return signatures.FirstOrDefault(s => s.ObjectGuid == objectGuid);
            }
        }
    }
}

namespace _3S.CoDeSys.LibManObject
{
    /// <summary>The host's library loader: the libraries an application's library manager references.</summary>
    public class LibraryLoader : ILibraryLoader13
    {
        private static readonly Regex DisplayNamePattern = new Regex(@"^\s*(?<name>[^,(]+?)\s*(,\s*(?<version>[^\s(]+))?\s*(\((?<company>[^)]*)\))?\s*$");

        public string[] GetReferencedLibraries(int projectHandle, Guid applicationGuid, object filter, object context)
        {
            return ReferencedLibraries(applicationGuid);
        }

        /// <summary>Splits a display name "Title, Version (Company)" into its parts.</summary>
        public void ParseDisplayName(string displayName, out string name, out string version, out string nameSpace)
        {
            var match = DisplayNamePattern.Match(displayName ?? string.Empty);
            name = match.Success ? match.Groups["name"].Value : displayName;
            version = match.Groups["version"].Success ? match.Groups["version"].Value : null;
            nameSpace = match.Groups["company"].Success ? match.Groups["company"].Value : null;
        }

        internal static string[] ReferencedLibraries(Guid applicationGuid)
        {
            var objects = (ObjectManager)_3S.CoDeSys.Core.SystemInstances.ObjectMgr;
            return objects.GetObjectsBelow(applicationGuid, o => o is IApplicationObject).Select(m => m.Object).OfType<LibManObject>().SelectMany(l => l.Libraries.OfType<IManagedLibManItem2>()).Select(l => l.Name).ToArray();
        }
    }
}

namespace _3S.CoDeSys.Core.Objects
{
    public partial class ObjectManager
    {
        /// <summary>An object of any open project, or null.</summary>
        internal IMetaObject GetObject(Guid objectGuid)
        {
            Entry entry;
            return entries.TryGetValue(objectGuid, out entry) ? new MetaObject(entry, false) : null;
        }

        /// <summary>The objects of all open projects that match.</summary>
        internal IEnumerable<IMetaObject> GetObjects(Func<IObject, bool> match)
        {
            return entries.Values.Where(e => match(e.Object)).Select(e => (IMetaObject)new MetaObject(e, false)).ToList();
        }

        /// <summary>The objects below an object, depth first; one that stopAt matches is not entered.</summary>
        internal IEnumerable<IMetaObject> GetObjectsBelow(Guid objectGuid, Func<IObject, bool> stopAt)
        {
            var result = new List<IMetaObject>();
            Entry entry;
            if (entries.TryGetValue(objectGuid, out entry))
            {
                foreach (var child in entry.Children.Select(c => entries[c]))
                {
                    result.Add(new MetaObject(child, false));
                    if (!stopAt(child.Object))
                    {
                        result.AddRange(GetObjectsBelow(child.ObjectGuid, stopAt));
                    }
                }
            }
            return result;
        }
    }
}
