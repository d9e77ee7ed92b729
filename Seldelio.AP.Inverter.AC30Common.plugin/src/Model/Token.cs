using System;

using Seldelio.AP.Common;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    /// <summary>
    /// Serializable so tokens can be serialized along with their four string properties.
    /// </summary>
    [Serializable]
    public class Token : IToken1
    {
        #region IToken Members

        public string Description
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string Value
        {
            get;
            set;
        }

        public string ExpressionValue
        {
            get;
            set;
        }

        #endregion


        public Token()
        {
        }

        /// <summary>
        /// ExpressionValue starts equal to Value; the two can differ later because both have public
        /// setters.
        /// </summary>
        public Token(string name, string value)
        {
            Name = name;
            Value = value;
            ExpressionValue = value;
        }
    }
}
