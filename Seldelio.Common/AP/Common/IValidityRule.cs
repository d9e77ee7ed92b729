using System.Collections.Generic;

namespace Seldelio.AP.Common
{
    /// <summary>
    /// One token of a validity rule's expression.
    /// </summary>
    public interface IToken
    {
        string Name { get; set; }

        string Value { get; set; }

        /// <summary>The text that stands for the token when the expression is evaluated.</summary>
        string ExpressionValue { get; set; }
    }

    public interface IToken1 : IToken
    {
        string Description { get; set; }
    }

    /// <summary>
    /// A rule over parameter values that decides whether parameters are valid (shown).
    /// </summary>
    public interface IValidityRule
    {
        int Id { get; }

        string IdString { get; set; }

        string Name { get; set; }

        string expression { get; set; }

        List<IToken> Tokens { get; }

        List<long> ParameterIds { get; }

        bool Valid { get; }
    }

    public interface IValidityRule1 : IValidityRule
    {
        string Description { get; set; }
    }
}
