using System.Text.RegularExpressions;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    /// <summary>
    /// Turns parameter names into identifiers for the controller language: only letters, digits and
    /// underscores, no reserved keywords, no leading digit.
    /// </summary>
    public class ParameterNameGenerator
    {
        public static string[] keywordList = { "abs", "acos", "action", "add", "adr", "and", "andn", "array", "asin", "at", "atan", "bitadr", "bool", "by", "byte", "cal", "calc",
"calcn", "case", "constant", "cos", "date", "dint", "div", "do", "dt", "dword", "else", "elsif", "end_action", "end_case", "end_for", "end_function",
"end_function_block", "end_if", "end_program", "end_repeat", "end_struct", "end_type", "end_var", "end_while", "eq", "exit", "exp", "expt", "false", "for",
"function", "function_block", "ge", "gt", "if", "indexof", "int", "jmp", "jmpc", "jmpcn", "ld", "ldn", "le", "limit", "lint", "ln", "log", "lreal", "lt", "ltime",
"lword", "max", "method", "min", "mod", "move", "mul", "mux", "ne", "not", "of", "or", "orn", "params", "persistent", "pointer", "program", "r", "read_only",
"read_write", "real", "reference", "repeat", "ret", "retain", "retc", "retcn", "return", "rol", "ror", "s", "sel", "shl", "shr", "sin", "sint", "sizeof", "super",
"sqrt", "st", "stn", "string", "struct", "super", "sub", "tan", "then", "this", "time", "to", "tod", "true", "trunc", "type", "udint", "uint", "ulint", "until", "usint",
"var", "var_access", "var_config", "var_external", "var_global", "var_in_out", "var_input", "var_output", "var_stat", "var_temp", "while", "word", "wstring", "xor", "xorn", "0" };

        /// <summary>
        /// The order matters. Keyword checks run on the tidied name, and the number prefix comes
        /// before the final underscore collapse.
        /// </summary>
        public static string GetName(string parameterName)
        {
            var tidyName = TidyString(parameterName);
            tidyName = RemoveKeyWords(tidyName);
            tidyName = CheckForStartWithANumber(tidyName);
            tidyName = RemoveDoubleUnderScores(tidyName);

            return tidyName;
        }

        private static string RemoveDoubleUnderScores(string codeNameString)
        {
            while (codeNameString.Contains("__"))
                codeNameString = codeNameString.Replace("__", "_");

            return codeNameString;
        }

        private static string CheckForStartWithANumber(string codeNameString)
        {
            var returnString = codeNameString;

            try
            {
                // The pattern "\A\d?" matches a digit at the start, or an empty string. An empty
                // match leaves the name as it is.
                var match = new Regex("\\A\\d?").Match(codeNameString);
                if (!string.IsNullOrEmpty(match.Value))
                {
                    // Because TidyString already turns a leading digit into "_digit", this mostly
                    // handles names that begin with a digit after keyword handling.
                    returnString = "param_" + codeNameString;
                }
            }
            catch
            {
            }

            return returnString;
        }

        public static string TidyString(string sourceString)
        {
            var tidyName = sourceString.Replace("%", "PCNT");
            // Puts an underscore in front of a leading digit.
            tidyName = Regex.Replace(tidyName, "(^[0-9])", "_$1");
            // Removes the space between a number and a unit, so "10 V" becomes "10V" and then
            // "10V" rather than "10_V".
            tidyName = Regex.Replace(tidyName, "([0-9])\\s(?=V\\b)", "$1", RegexOptions.IgnoreCase);
            tidyName = Regex.Replace(tidyName, "([0-9])\\s(?=ma\\b)", "$1", RegexOptions.IgnoreCase);
            tidyName = Regex.Replace(tidyName, "([0-9])\\s(?=a\\b)", "$1", RegexOptions.IgnoreCase);
            tidyName = Regex.Replace(tidyName, "([0-9])\\s(?=hz\\b)", "$1", RegexOptions.IgnoreCase);
            tidyName = Regex.Replace(tidyName, "([0-9])\\s(?=bps\\b)", "$1", RegexOptions.IgnoreCase);
            tidyName = Regex.Replace(tidyName, "([0-9])\\s(?=kbps\\b)", "$1", RegexOptions.IgnoreCase);
            tidyName = Regex.Replace(tidyName, "([0-9])\\s(?=pcnt\\b)", "$1", RegexOptions.IgnoreCase);
            // Marks a sign in front of a digit so it turns into a word: "-5" becomes "_MINUS_5",
            // while any other '-' becomes '_'.
            tidyName = Regex.Replace(tidyName, "([-][0-9])", "#$1", RegexOptions.IgnoreCase);
            tidyName = tidyName.Replace("#-", "_MINUS_");
            tidyName = tidyName.Replace("-", "_");
            tidyName = Regex.Replace(tidyName, "([+][0-9])", "#$1", RegexOptions.IgnoreCase);
            tidyName = tidyName.Replace("#+", "_PLUS_");
            tidyName = tidyName.Replace("+", "_");
            tidyName = tidyName.Replace("[", "");
            tidyName = tidyName.Replace("]", "");
            // ".." must be replaced before "." so that ranges become "TO" and decimal points
            // become "P", e.g. "0..1.5" gives "0TO1P5".
            tidyName = tidyName.Replace("..", "TO");
            tidyName = tidyName.Replace(".", "P");
            tidyName = tidyName.Replace("\\", "_");
            tidyName = tidyName.Replace("/", "_");
            tidyName = tidyName.Replace(" ", "_");
            // Any character still invalid becomes '_'. Runs of underscores are then collapsed.
            tidyName = Regex.Replace(tidyName, "[^A-Za-z0-9_]", "_");
            tidyName = RemoveDoubleUnderScores(tidyName);
            return tidyName;
        }

        public static string RemoveKeyWords(string sourceString)
        {
            var result = sourceString;
            foreach (var keyword in keywordList)
            {
                // The match ignores case and the whole name must equal the keyword, e.g. "Time"
                // gives "Time_param" but "Timer" is left alone.
                if (sourceString.ToLowerInvariant() == keyword.ToLowerInvariant())
                {
                    result = sourceString + "_param";
                }
            }

            return result;

        }
    }
}
