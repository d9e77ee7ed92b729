// Stand-in for the host IDE's SDK (_3S.CoDeSys.Core.LanguageModel): the language model's scanner
// and parser, which here read IEC type names into their type class.
using System;
using System.Text.RegularExpressions;

namespace _3S.CoDeSys.Core.LanguageModel
{
    /// <summary>
    /// The class of an IEC type. The plug-ins spell several classes in more than one way; the
    /// spellings of one class share its value.
    /// </summary>
    public enum TypeClass
    {
        T_BOOL = 0, BOOL = T_BOOL, Bool = T_BOOL, TCDTBOOL = T_BOOL,
        T_BIT = 1,
        T_BYTE = 2,
        T_WORD = 3,
        T_DWORD = 4,
        T_LWORD = 5,
        T_SINT = 6,
        T_INT = 7,
        T_DINT = 8,
        T_LINT = 9,
        T_USINT = 10,
        T_UINT = 11,
        T_UDINT = 12, TCDTUDINT = T_UDINT,
        T_ULINT = 13,
        T_REAL = 14, REAL = T_REAL, Real = T_REAL,
        T_LREAL = 15, LREAL = T_LREAL, LReal = T_LREAL,
        T_STRING = 16, STRING = T_STRING, String = T_STRING,
        T_WSTRING = 17, WSTRING = T_WSTRING, WString = T_WSTRING,
        T_TIME = 18, TIME = T_TIME, Time = T_TIME,
        T_TOD = 19, TOD = T_TOD, TimeOfDay = T_TOD, TCDTTOD = T_TOD,
        T_DATE = 20, DATE = T_DATE, Date = T_DATE,
        T_DATE_AND_TIME = 21, DT = T_DATE_AND_TIME, DateAndTime = T_DATE_AND_TIME, TCDTDATE_AND_TIME = T_DATE_AND_TIME,
        T_LTIME = 22, LTIME = T_LTIME, LTime = T_LTIME,
        T_POINTER = 23, TCDTPOINTER = T_POINTER,
        T_REFERENCE = 24, TCDTREF = T_REFERENCE,
        T_ARRAY = 25,
        T_STRUCT = 26, STRUCT = T_STRUCT,
        T_ENUM = 27, ENUM = T_ENUM,
        T_USERDEF = 28,
    }

    public interface ICompiledType
    {
        TypeClass Class { get; }
    }

    public interface IScanner
    {
    }

    public interface IParser
    {
        ICompiledType ParseTypeDeclaration();
    }

    public interface ILanguageModelManager
    {
        IScanner CreateScanner(string text, bool b1, bool b2, bool b3, bool b4);

        IParser CreateParser(IScanner scanner);
    }

    /// <summary>
    /// The stand-in host's language model: it parses type declarations only.
    /// </summary>
    public class LanguageModelManager : ILanguageModelManager
    {
        public IScanner CreateScanner(string text, bool b1, bool b2, bool b3, bool b4)
        {
            return new Scanner(text);
        }

        public IParser CreateParser(IScanner scanner)
        {
            return new Parser(((Scanner)scanner).Text);
        }

        private class Scanner : IScanner
        {
            public Scanner(string text)
            {
                Text = text;
            }

            public string Text { get; }
        }

        private class Parser : IParser
        {
            private readonly string text;

            public Parser(string text)
            {
                this.text = text;
            }

            public ICompiledType ParseTypeDeclaration()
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
                    name = Regex.Replace(name, @"^(W?STRING)\s*[\[\(].*$", "$1");
                    switch (name)
                    {
                        case "TIME_OF_DAY": typeClass = TypeClass.T_TOD; break;
                        case "DATE_AND_TIME": typeClass = TypeClass.T_DATE_AND_TIME; break;
                        default:
                            if (!Regex.IsMatch(name, "^[A-Z_]+$") || !Enum.TryParse("T_" + name, out typeClass))
                                typeClass = TypeClass.T_USERDEF;
                            break;
                    }
                }
                return new CompiledType(typeClass);
            }
        }

        private class CompiledType : ICompiledType
        {
            public CompiledType(TypeClass typeClass)
            {
                Class = typeClass;
            }

            public TypeClass Class { get; }
        }
    }
}
