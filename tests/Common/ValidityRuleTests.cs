using Seldelio.AP.Inverter.AC30Common.plugin.Model;
using Xunit;

namespace Seldelio.Tests.Common
{
    public class ValidityRuleTests
    {
        [Fact]
        public void RuleEvaluatesOnceItsParameterTokenHasAValue()
        {
            var rule = new ValidityRule { expression = "T42==1" };
            Assert.Equal(new long[] { 42 }, rule.ParameterIds);

            rule.Tokens[0].ExpressionValue = "1";
            Assert.True(rule.Valid);
            rule.Tokens[0].ExpressionValue = "3";
            Assert.False(rule.Valid);
        }
    }
}
