// Stand-in for the host IDE's SDK (_3S.CoDeSys.Core.LanguageModel): the language model's scanner,
// parser, compiled types, signatures and variables, with the members the plug-ins call. The
// stand-in's scanner reads structured text into tokens, and its parser reads type declarations
// and operands.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace _3S.CoDeSys.Core.LanguageModel
{
    /// <summary>
    /// The class of an IEC type. The plug-ins spell several classes in more than one way; the
    /// spellings of one class share its value. Each class has a member named as its IEC type, and
    /// the members are declared in the order that makes ToString give that name (Mono picks the
    /// name by a binary search over the values in declaration order).
    /// </summary>
    public enum TypeClass
    {
        T_BOOL = 0, Bool = T_BOOL, TCDTBOOL = T_BOOL, BOOL = T_BOOL,
        T_BIT = 1, BIT = T_BIT,
        BYTE = 2, T_BYTE = BYTE,
        WORD = 3, T_WORD = WORD,
        DWORD = 4, T_DWORD = DWORD,
        T_LWORD = 5, LWORD = T_LWORD,
        T_SINT = 6, SINT = T_SINT,
        INT = 7, T_INT = INT,
        DINT = 8, T_DINT = DINT,
        LINT = 9, T_LINT = LINT,
        USINT = 10, T_USINT = USINT,
        UINT = 11, T_UINT = UINT,
        T_UDINT = 12, UDINT = T_UDINT, TCDTUDINT = T_UDINT,
        ULINT = 13, T_ULINT = ULINT,
        T_REAL = 14, REAL = T_REAL, Real = T_REAL,
        LREAL = 15, T_LREAL = LREAL, LReal = LREAL,
        STRING = 16, T_STRING = STRING, String = STRING, TypeString = STRING,
        WSTRING = 17, T_WSTRING = WSTRING, WString = WSTRING,
        T_TIME = 18, Time = T_TIME, TIME = T_TIME,
        T_TOD = 19, TOD = T_TOD, TimeOfDay = T_TOD, TCDTTOD = T_TOD,
        DATE = 20, T_DATE = DATE, Date = DATE,
        T_DATE_AND_TIME = 21, DateAndTime = T_DATE_AND_TIME, DT = T_DATE_AND_TIME, TCDTDATE_AND_TIME = T_DATE_AND_TIME,
        LTIME = 22, T_LTIME = LTIME, LTime = LTIME,
        POINTER = 23, T_POINTER = POINTER, TCDTPOINTER = POINTER,
        T_REFERENCE = 24, TCDTREF = T_REFERENCE, REFERENCE = T_REFERENCE,
        T_ARRAY = 25, ARRAY = T_ARRAY,
        STRUCT = 26, T_STRUCT = STRUCT,
        ENUM = 27, T_ENUM = ENUM,
        USERDEF = 28, T_USERDEF = USERDEF,
        /// <summary>A basic type that no other class names.</summary>
        TypeBasic = 29,
    }

    public enum ByteOrder
    {
        LittleEndian,
        BigEndian,
    }

    public enum TokenType
    {
        EOF,
        Whitespace,
        Comment,
        Identifier,
        Literal,
        Operator,
        TtNull = EOF,
        TtIdentifier = Identifier,
        TtOperator = Operator,
    }

    /// <summary>The operators and keywords of structured text, and the kinds of POU.</summary>
    public enum Operator
    {
        None,
        Colon,
        Semicolon,
        Assign,
        VarInOut,
        VarInOutAssign,
        Comma,
        Other,
        Program,
        FunctionBlock,
        Function,
        Member = 162,
    }

    public enum SignatureFlag
    {
        Internal,
    }

    public enum VarFlag
    {
        retain = 1,
        persistent = 2,
        constant = 4,
        mapping = 8,
        abstractFlag = 16,
        global_var = 32,
        enum_var = 64,
    }

    public interface ICompiledType
    {
        TypeClass Class { get; }
    }

    public interface IArrayDimension
    {
        IExpression LowerBorder { get; }

        IExpression UpperBorder { get; }
    }

    public interface IArrayType : ICompiledType
    {
        ICompiledType Base { get; }

        IArrayDimension[] Dimensions { get; }
    }

    public interface IExpression
    {
        ICompiledType Type { get; }

        bool IsLiteral { get; }
    }

    public interface IToken
    {
        TokenType Type { get; }

        int SourceLine { get; }

        int SourceOffset { get; }

        int Length { get; }
    }

    public partial interface IScanner
    {
        TokenType GetNext(out IToken token);

        string GetIdentifier(IToken token);

        Operator GetOperator(IToken token);
    }

    public interface IParser
    {
        ICompiledType ParseTypeDeclaration();

        IExpression ParseOperand();
    }

    public interface IVariable
    {
        string Name { get; }

        string OrgName { get; }

        ICompiledType Type { get; }

        string Comment { get; }

        IExpression Initial { get; }

        bool GetFlag(VarFlag flag);
    }

    public interface IVariable3 : IVariable
    {
        string[] Attributes { get; }
    }

    public interface IVariable4 : IVariable3
    {
    }

    /// <summary>The compiled interface of a POU, a DUT or a global variable list.</summary>
    public partial interface ISignature
    {
        string Name { get; }

        string OrgName { get; }

        Guid ObjectGuid { get; }

        Operator POUType { get; }

        string[] Attributes { get; }

        bool GetFlag(SignatureFlag flag);

        IVariable[] All { get; }

        IVariable[] Temps { get; }

        IVariable[] Outputs { get; }

        ISignature[] SubSignatures { get; }

        string LibraryPath { get; }
    }

    public interface ICompileContextCommon
    {
        ISignature[] AllSignatures { get; }

        ISignature[] GVLSignatures { get; }
    }

    /// <summary>The signatures of an application or of a library, before compiling.</summary>
    public interface IPreCompileContext : ICompileContextCommon
    {
        string Namespace { get; }

        string LibraryPath { get; }

        IPreCompileContext[] LibraryContexts { get; }

        ISignature[] FindSignature(string name);

        ISignature GetSignature(Guid objectGuid);
    }

    public partial interface ILanguageModelManager
    {
        IScanner CreateScanner(string text, bool b1, bool b2, bool b3, bool b4);

        IParser CreateParser(IScanner scanner);

        IPreCompileContext GetPrecompileContext(Guid applicationGuid);

        object ConvertRaw(byte[] bytes, ICompiledType type, Guid applicationGuid, ByteOrder byteOrder);

        IPreCompileContext[] AllPreCompileContexts(bool includeLibraries, bool includeHidden);
    }

    public interface ILanguageModelManager18 : ILanguageModelManager
    {
        IPreCompileContext[] LibraryContexts { get; }

        int PendingLibrariesInLoadQueue { get; }

        event EventHandler AfterLazyLibraryLoad;

        void ProcessQueuedLibraryPreCompileContexts(bool wait);
    }

    public interface ILanguageModelManager22 : ILanguageModelManager18
    {
        ISignature[] AllPrecompiledSignatures(bool includeLibraries, bool includeHidden);
    }

    /// <summary>
    /// The stand-in host's language model: a scanner over structured text, a parser of type
    /// declarations and operands, raw value conversion, and the precompile contexts of the
    /// applications and the loaded libraries (PrecompileContext.cs).
    /// </summary>
    public partial class LanguageModelManager : ILanguageModelManager22
    {
        public IScanner CreateScanner(string text, bool b1, bool b2, bool b3, bool b4)
        {
            return new Scanner(text);
        }

        public IParser CreateParser(IScanner scanner)
        {
            return new Parser((Scanner)scanner);
        }

        public IPreCompileContext GetPrecompileContext(Guid applicationGuid)
        {
            return ApplicationContext(applicationGuid);
        }

        public IPreCompileContext[] LibraryContexts => libraries.ToArray();

        public IPreCompileContext[] AllPreCompileContexts(bool includeLibraries, bool includeHidden)
        {
            // In this stub, includeHidden is not passed on, so hidden libraries are not filtered
            // out here, although the host uses that flag to choose whether they are included.
            return AllContexts(includeLibraries);
        }

        /// <summary>
        /// In this stub no library ever waits in the load queue, so the count is fixed at 0 and
        /// processing the queue does nothing, where the host loads library contexts lazily.
        /// </summary>
        public int PendingLibrariesInLoadQueue => 0;

        public void ProcessQueuedLibraryPreCompileContexts(bool wait)
        {
        }

        public ISignature[] AllPrecompiledSignatures(bool includeLibraries, bool includeHidden)
        {
            return AllSignatures(includeLibraries, includeHidden);
        }

        /// <summary>The value of the raw bytes of a variable of the given type.</summary>
        public object ConvertRaw(byte[] bytes, ICompiledType type, Guid applicationGuid, ByteOrder byteOrder)
        {
            byte[] b = (byte[])bytes.Clone();
            // Only the classes listed below are converted in this stub: LINT, ULINT, LWORD,
            // WSTRING, LTIME and all others come back as the unconverted bytes, where the host's
            // language model also converts the other basic types to values.
            if ((byteOrder == ByteOrder.BigEndian) == BitConverter.IsLittleEndian)
            {
                Array.Reverse(b);
            }
            switch (type.Class)
            {
                case TypeClass.T_BOOL: return b[0] != 0;
                case TypeClass.T_BYTE: case TypeClass.T_USINT: return b[0];
                case TypeClass.T_SINT: return (sbyte)b[0];
                case TypeClass.T_INT: return BitConverter.ToInt16(b, 0);
                case TypeClass.T_WORD: case TypeClass.T_UINT: return BitConverter.ToUInt16(b, 0);
                case TypeClass.T_DINT: case TypeClass.T_TIME: case TypeClass.T_TOD: return BitConverter.ToInt32(b, 0);
                case TypeClass.T_DWORD: case TypeClass.T_UDINT: case TypeClass.T_DATE: case TypeClass.T_DATE_AND_TIME: return BitConverter.ToUInt32(b, 0);
                case TypeClass.T_REAL: return BitConverter.ToSingle(b, 0);
                case TypeClass.T_LREAL: return BitConverter.ToDouble(b, 0);
                case TypeClass.T_STRING: return System.Text.Encoding.ASCII.GetString(bytes).TrimEnd('\0');
                default: return bytes;
            }
        }

        private class Token : IToken
        {
            public TokenType Type { get; set; }

            public int SourceLine { get; set; }

            public int SourceOffset { get; set; }

            public int Length { get; set; }

            public string Text { get; set; }
        }

        /// <summary>
        /// Reads structured text into whitespace, comments, identifiers, literals and operators; the
        /// keywords of the declarations are operators.
        /// </summary>
        private class Scanner : IScanner
        {
            private static readonly Regex TokenPattern = new Regex(
                @"(?<Whitespace>\s+)|(?<Comment>\(\*[\s\S]*?\*\)|//[^\r\n]*)|(?<Literal>[A-Za-z_]+#[^\s;,)]+|'[^']*'|\d[\d._]*(?:[eE][-+]?\d+)?)|(?<Identifier>[A-Za-z_][A-Za-z0-9_]*)|(?<Operator>:=|=>|\.\.|<=|>=|<>|\*\*|[-+*/=<>&:;,.()\[\]^#])");

            private readonly List<Token> tokens = new List<Token>();
            private int next;

            public Scanner(string text)
            {
                Text = text;
                int line = 0;
                foreach (Match match in TokenPattern.Matches(text))
                {
                    var kind = new[] { TokenType.Whitespace, TokenType.Comment, TokenType.Literal, TokenType.Identifier, TokenType.Operator }
                        .First(k => match.Groups[k.ToString()].Success);
                    if (kind == TokenType.Identifier && Keywords.Contains(match.Value.ToUpperInvariant()))
                    {
                        kind = TokenType.Operator;
                    }
                    tokens.Add(new Token { Type = kind, SourceLine = line, SourceOffset = match.Index, Length = match.Length, Text = match.Value });
                    line += match.Value.Count(c => c == '\n');
                }
            }

            public string Text { get; }

            public TokenType GetNext(out IToken token)
            {
                token = next < tokens.Count ? tokens[next++] : new Token { Type = TokenType.EOF, SourceOffset = Text.Length };
                return token.Type;
            }

            public string GetIdentifier(IToken token)
            {
                return ((Token)token).Text;
            }

            public string GetTokenText(IToken token)
            {
                return ((Token)token).Text;
            }

            public Operator GetOperator(IToken token)
            {
                switch (((Token)token).Text)
                {
                    case ":": return Operator.Colon;
                    case ";": return Operator.Semicolon;
                    case ":=": return Operator.Assign;
                    case ",": return Operator.Comma;
                    case ".": return Operator.Member;
                    // Keywords such as PROGRAM or VAR_IN_OUT come back as Operator.Other in this
                    // stub, although the enum has members for them, where the host's scanner gives
                    // each keyword its own operator.
                    default: return Operator.Other;
                }
            }
        }

        private class Parser : IParser
        {
            private readonly Scanner scanner;

            public Parser(Scanner scanner)
            {
                this.scanner = scanner;
            }

            public ICompiledType ParseTypeDeclaration()
            {
                // This stub parses the scanner's whole text, whatever tokens have already been
                // read, where the host's parser reads on from the scanner's current token.
                return CompiledType.Parse(scanner.Text);
            }

            /// <summary>A literal operand; its type follows from its IEC prefix or its form.</summary>
            public IExpression ParseOperand()
            {
                string text = scanner.Text.Trim();
                var prefix = Regex.Match(text, @"^([A-Za-z_]+)#");
                string typeName = prefix.Success ? prefix.Groups[1].Value.ToUpperInvariant() : text.StartsWith("'") ? "STRING" : text.Contains(".") ? "REAL" : "INT";
                switch (typeName)
                {
                    case "T": typeName = "TIME"; break;
                    case "D": typeName = "DATE"; break;
                    case "TOD": typeName = "TIME_OF_DAY"; break;
                }
                return new Literal(text, CompiledType.Parse(typeName));
            }
        }

        private class Literal : IExpression
        {
            private readonly string text;

            public Literal(string text, ICompiledType type)
            {
                this.text = text;
                Type = type;
            }

            public ICompiledType Type { get; }

            public bool IsLiteral => true;

            public override string ToString()
            {
                return text;
            }
        }
    }

    /// <summary>An IEC type as the stand-in's parser reads it; its text is the IEC type name.</summary>
    public class CompiledType : ICompiledType
    {
        private readonly string name;

        public CompiledType(TypeClass typeClass, string name)
        {
            Class = typeClass;
            this.name = name;
        }

        public TypeClass Class { get; }

        public override string ToString()
        {
            return name;
        }

        /// <summary>Reads a type name such as DINT, STRING[32] or TIME_OF_DAY.</summary>
        public static ICompiledType Parse(string text)
        {
            string name = text.Trim().ToUpperInvariant();
            TypeClass typeClass;
            if (name.StartsWith("ARRAY"))
                typeClass = TypeClass.T_ARRAY;
            else if (name.StartsWith("POINTER TO"))
                typeClass = TypeClass.T_POINTER;
            else if (name.StartsWith("REFERENCE TO"))
                typeClass = TypeClass.T_REFERENCE;
            else
            {
                // STRING[32] and STRING(32) are strings of a given length.
                string bareName = Regex.Replace(name, @"^(W?STRING)\s*[\[\(].*$", "$1");
                switch (bareName)
                {
                    case "TIME_OF_DAY": typeClass = TypeClass.T_TOD; break;
                    case "DATE_AND_TIME": typeClass = TypeClass.T_DATE_AND_TIME; break;
                    default:
                        if (!Regex.IsMatch(bareName, "^[A-Z_]+$") || !Enum.TryParse("T_" + bareName, out typeClass))
                            typeClass = TypeClass.T_USERDEF;
                        break;
                }
            }
            return new CompiledType(typeClass, text.Trim());
        }
    }
}
