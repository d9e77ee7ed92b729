using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using Seldelio.AP.Common;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    /// <summary>
    /// A named validity rule loaded from XML whose expression is tokenised on assignment and then
    /// evaluated as a compiled boolean function.
    /// </summary>
    [Serializable]
    public class ValidityRule : IValidityRule1
    {
        private List<IToken> tokens;
        private string _expression;
        /// <summary>
        /// NonSerialized means binary deserialisation does not run the constructor, so
        /// ruleTokeniser would be null and setting expression would throw; XML deserialisation uses
        /// the constructor and is unaffected.
        /// </summary>
        [NonSerialized]
        ValidityRuleTokeniser ruleTokeniser;

        public ValidityRule()
        {
            ruleTokeniser = new ValidityRuleTokeniser();
        }

        /// <summary>
        /// These are the token code populated when the 'expression' attribute is set
        /// </summary>
        [XmlIgnore]
        public List<IToken> Tokens
        {
            get
            {
                return tokens;
            }
        }

        #region XML Attributes
        [XmlAttribute("id")]
        public string IdString { get; set; }

        [XmlAttribute("name")]
        public string NameString { get; set; }
        #endregion

        #region IValidityRule Implementation
        /// <summary>
        /// Return a numerical ID (equivalent to the string in the xml) for use by others when/if needed
        /// </summary>
        [XmlIgnore]
        public int Id
        {
            get
            {
                try
                {
                    // A missing or non-numeric id gives -1 instead of throwing.
                    return Int32.Parse(IdString);
                }
                catch
                {
                    return -1;
                }
            }
        }

        [XmlAttribute]
        public string expression
        {
            get
            {
                return _expression;
            }
            set
            {
                _expression = value;
                // Tokens are rebuilt on each assignment, but the ParameterIds cache is not
                // cleared.
                tokens = ruleTokeniser.GetValues(_expression);

            }
        }

        [XmlIgnore]
        public string Description { get; set; }

        [XmlIgnore]
        public string Name
        {
            get
            {
                return NameString;
            }
            set
            {
                NameString = value;
            }
        }

        private List<long> parameterIds = new List<long>();
        [XmlIgnore]
        public List<long> ParameterIds
        {
            get
            {
                // Filled once, on first use, from the tokens; a later expression change keeps the
                // old IDs, and an expression with no parameter tokens is rescanned on every call.
                if (parameterIds.Count == 0 && tokens != null)
                {
                    foreach (IToken token in tokens)
                    {
                        if (token.Name == "Parameter")
                        {
                            try
                            {
                                long value = Int64.Parse(token.Value);
                                // Duplicate IDs are kept once; tokens that do not parse are
                                // skipped.
                                if (!parameterIds.Contains(value))
                                {
                                    parameterIds.Add(value);
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                return parameterIds;
            }
        }


        [XmlIgnore]
        public bool Valid
        {
            get
            {
                // Build a string expression for the expression tokens
                StringBuilder stringBuilder = new StringBuilder();
                // Throws if expression was never set, because Tokens is then null.
                foreach (IToken token in this.Tokens)
                {
                    stringBuilder.Append(token.ExpressionValue);
                }
                String expressionToEvaluate = stringBuilder.ToString();

                // Compile the string expression into a compact function and evaluate it
                Func<bool> ruleFunction = FunctionFactory.Create<bool>(expressionToEvaluate, null);
                return ruleFunction();
            }
        }

        #endregion

    }
}
