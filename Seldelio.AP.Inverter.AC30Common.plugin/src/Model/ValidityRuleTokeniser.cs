/*
 * Splits a rule expression into an ordered list of named tokens using one regular expression whose
 * named groups each stand for a token kind. GetValues walks every match and each successful group
 * in it, using the group's name as the token type; Parameter and Hex values are rewritten first.
 * Whitespace on its own matches no alternative and produces no token.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Seldelio.AP.Common;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    public class ValidityRuleTokeniser
    {
        private string expression = string.Empty;

        /// <summary>
        /// Alternatives are tried left to right at each position, so specific forms must precede
        /// general ones: "T5" is a Parameter rather than a Variable, "==" beats "=", "+=" beats
        /// "+", and "//" starts a comment rather than two Divide tokens. Repeated names such as Hex
        /// and Invalid share one group number.
        /// </summary>
        private static string pattern = @"(?<Parameter>T[0-9]+)|(?<Hex>0x[0-9a-fA-F]+)|(?<Variable>[a-zA-Z_$][a-zA-Z0-9_$]*)|(?<Decimal>([0-9]+\.[0-9]*)|([0-9]*\.[0-9]+))|(?<Integer>[0-9]+)|(?<Equals>==)|(?<BitwiseComplement>~)|(?<Assignment>=)|(?<NotEquals>!=)|(?<Not>!)|(?<Increment>\+\+)|(?<Decrement>--)|(?<Ignore>""(?<String>(?<Ignore>""""|[^""\n\r])*)"")|(?<Template>##.*)|(?<Template>#\+#.*)|(?<Hex>#[0-9a-fA-F]+)|(?<Id>#[a-z,A-Z][0-9,a-e,A-Z]*)|(?<CommentTriple>///.*)|(?<CommentDouble>//.*)|(?<CommentMulti>/\*.*\*/)|(?<CommentMultiOpen>/\*.*)|(?<CommentMultiClose>^.*\*/)|(?<AssignmentPlus>\+=)|(?<AssignmentMinus>\-=)|(?<AssignmentMultiply>\*=)|(?<AssignmentDivide>/=)|(?<AssignmentRemainder>%=)|(?<Plus>\+)|(?<Minus>\-)|(?<Multiply>\*)|(?<Divide>/)|(?<Remainder>%)|(?<Question>\?)|(?<Colon>\:)|(?<AssignmentShiftLeft>\<\<=)|(?<AssignmentShiftRight>\>\>=)|(?<ShiftLeft>\<\<)|(?<ShiftRight>\>\>)|(?<LessThanOrEquals>\<=)|(?<GreaterThanOrEquals>\>=)|(?<LessThan>\<)|(?<GreaterThan>\>)|(?<AssignmentAnd>&=)|(?<AssignmentOr>\|=)|(?<AssignmentXOr>\^=)|(?<ConditionalAnd>&&)|(?<ConditionalOr>\|\|)|(?<BitwiseAnd>&)|(?<BitwiseOr>\|)|(?<BitwiseXOr>\^)|(?<Comma>,)|(?<Dot>\.)|(?<Terminal>;)|(?<ArrayDeclaration>\[\s*\])|(?<OpenSqBracket>\[)|(?<CloseSqBracket>\])|(?<OpenCurlyBracket>\{)|(?<CloseCurlyBracket>\})|(?<OpenBracket>\()|(?<CloseBracket>\))|(?<Invalid>[^\s;\>=\<\+\*$\-0-9a-zA-Z"".\)\(&\|]+)|(?<Invalid>[.""]+)";

        public ValidityRuleTokeniser()
        {
        }

        /// <summary>
        /// One match can yield several tokens, one per successful group. For example, a quoted
        /// string gives both an Ignore token and a String token holding the text between the
        /// quotes.
        /// </summary>
        public List<IToken> GetValues(string ruleString)
        {
            Regex regex = new Regex(pattern);
            MatchCollection matches = regex.Matches(ruleString);
            List<IToken> tokens = new List<IToken>();

            foreach (Match match in matches)
            {
                // Tracks the group number in iteration order so that GroupNameFromNumber can name
                // each group.
                int groupNumber = 0;
                foreach (Group matchedGroup in match.Groups)
                {
                    string value = matchedGroup.Value;
                    // Skips group 0, the whole match, and group 1, the first unnamed subgroup
                    // inside Decimal, because unnamed groups are numbered before named ones.
                    if ((matchedGroup.Success == true) & (groupNumber > 1))
                    {
                        string name = regex.GroupNameFromNumber(groupNumber);
                        if (name == "Parameter")
                        {
                            // For example, "T12" becomes a Parameter token with value "12".
                            Token token = new Token(name, value.TrimStart('T'));
                            tokens.Add(token);
                        }
                        else if (name == "Hex")
                        {
                            // Hex tokens become Integer tokens in decimal text, e.g. "0x1F" or
                            // "#1F" gives "31". Convert.ToInt32 throws on values above 32 bits.
                            Token token = new Token("Integer", Convert.ToInt32(value.TrimStart('#'), 16).ToString());
                            tokens.Add(token);
                        }
                        else
                        {
                            Token token = new Token(name, value);
                            tokens.Add(token);
                        }
                    }
                    // Incremented for every group, matched or not, so the count stays aligned with
                    // group numbers.
                    groupNumber++;
                }
            }
            return tokens;
        }
    }
}
