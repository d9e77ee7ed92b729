/*
 * Tests ValidityRule and ValidityRuleTokeniser: an expression is split into named tokens, a
 * Parameter token's ExpressionValue is set from outside, and Valid evaluates the expression with
 * those values.
 */
using Seldelio.AP.Inverter.AC30Common.plugin.Model;
using Xunit;

namespace Seldelio.Tests.Common
{
    public class ValidityRuleTests
    {
        [Fact]
        public void AnIntegerRuleHoldsWhenAboveZero()
        {
            // With T1090 at 1 the expression gives (2 & 6) = 2, which is above zero, so the rule
            // holds; at 0 it gives (1 & 6) = 0, so the rule fails.
            var rule = new ValidityRule { expression = "((1 << T1090) & 6)" };

            rule.Tokens.Find(t => t.Name == "Parameter").ExpressionValue = "1";
            Assert.True(rule.Valid);
            rule.Tokens.Find(t => t.Name == "Parameter").ExpressionValue = "0";
            Assert.False(rule.Valid);
        }

        [Fact]
        public void TokeniserReadsParametersHexAndOperators()
        {
            // 0x1F becomes an Integer whose Value is decimal 31, T12 becomes a Parameter with
            // Value 12, and a bare word becomes a Variable.
            var tokens = new ValidityRuleTokeniser().GetValues("(T12 & 0x1F) != 3 || flag");

            Assert.Equal(new[] { "OpenBracket", "Parameter", "BitwiseAnd", "Integer", "CloseBracket", "NotEquals", "Integer", "ConditionalOr", "Variable" },
                tokens.ConvertAll(t => t.Name));
            Assert.Equal("12", tokens[1].Value);
            Assert.Equal("31", tokens[3].Value);

            // #1F is also read as hex 31, but #x2 is not hex and becomes an Id that keeps its
            // text; a bare 0x splits into an Integer and a Variable, 0x1 is Integer 1, and the
            // comma is its own token.
            tokens = new ValidityRuleTokeniser().GetValues("#1F == #x2 + 0x + 0x1,2");
            Assert.Equal(new[] { "Integer", "Equals", "Id", "Plus", "Integer", "Variable", "Plus", "Integer", "Comma", "Integer" },
                tokens.ConvertAll(t => t.Name));
            Assert.Equal(("31", "#x2", "1"), (tokens[0].Value, tokens[2].Value, tokens[7].Value));
        }
    }
}
