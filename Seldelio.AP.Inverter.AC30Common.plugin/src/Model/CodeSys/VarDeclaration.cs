using System;
using System.Text;
using _3S.CoDeSys.Core.LanguageModel;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.CodeSys
{
    /// <summary>
    /// Var declaration class
    /// </summary>
    internal class VarDeclaration
    {
        #region Private Members

        private string comment;

        #endregion

        #region Internal Constructors

        /// <summary>
        /// Parameterised constructor
        /// </summary>
        /// <param name="variableName">name of the variable</param>
        /// <param name="variableType">type of the variable</param>
        /// <param name="initialValue">init value</param>
        /// <param name="comment">text of the comment</param>
        internal VarDeclaration(string variableName, string variableType, string initialValue, string comment)
        {
            Name = variableName;
            Type = variableType;
            InitValue = initialValue;
            Comment = comment;
        }

        /// <summary>
        /// Variable wrapper constructor
        /// </summary>
        /// <param name="variable">Variable</param>
        /// <param name="variableText">var declaration string</param>
        /// <param name="stInitValue">init value</param>
        internal VarDeclaration(IVariable variable, string variableText, string stInitValue)
        {
            // A null variable leaves every property null; ToString would then throw on
            // Type.StartsWith only if InitValue were set, which it is not in that case.
            if (variable != null)
            {
                this.Name = variable.OrgName;
                this.Type = variable.Type.ToString();
                this.Comment = variable.Comment;
                this.InitValue = stInitValue;

                // Runs after Comment is copied from the variable, so any comment found in the
                // declaration text takes precedence.
                ExtractCommentWithFormatting(variableText);
            }
        }

        /// <summary>
        /// Extract comment with formatting from variableText (bug in Codesys means that comment text gets stripped)
        /// </summary>
        /// <param name="variableText"></param>
        private void ExtractCommentWithFormatting(string variableText)
        {
            string[] commentSeparator = { ";" };
            // Splits on every ';' with no limit, so a comment that itself contains ';' yields more
            // than two tokens.
            string[] commentTokens = variableText.Split(commentSeparator, StringSplitOptions.None);
            if (commentTokens.Length > 1)
            {
                // Each pass overwrites Comment, so only the text after the last ';' survives; with
                // no ';' the comment read from the variable is kept.
                for (int commentIndex = 1; commentIndex < commentTokens.Length; commentIndex++)
                {
                    Comment = commentTokens[commentIndex];
                }
            }
        }

        #endregion

        #region ToString Override

        /// <summary>
        /// Override for printing
        /// </summary>
        /// <returns>Formatted string</returns>
        public override string ToString()
        {
            StringBuilder stVarDecl = new StringBuilder();
            stVarDecl.Append("\t");
            stVarDecl.Append(this.Name);
            stVarDecl.Append(" : ");
            stVarDecl.Append(this.Type);
            if (!string.IsNullOrEmpty(this.InitValue))
            {
                // STRING types get their initial value wrapped in single quotes, e.g. Type
                // "STRING(20)", InitValue abc gives " := 'abc'"; any other type is appended
                // unquoted.
                if (this.Type.StartsWith("STRING"))
                {
                    stVarDecl.Append(" := '" + this.InitValue + "'");
                }
                else
                {
                    stVarDecl.Append(" := " + this.InitValue);
                }
            }
            // Comment is never null here because its getter turns null into an empty string, so
            // only the empty case drops the comment block.
            if (!string.IsNullOrEmpty(this.Comment))
            {
                // The getter has already stripped "(*" and "*)" from the text, so the emitted
                // block cannot close early or nest.
                stVarDecl.Append("; (* " + this.Comment + " *)");
            }
            else
            {
                stVarDecl.Append(";");
            }
            return stVarDecl.ToString();
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Variable comment
        /// </summary>
        public string Comment
        {
            // Reading a comment of "(* speed *)" returns " speed " with the delimiters removed but
            // the spaces kept; a null backing field reads as an empty string.
            get { return this.comment != null ? this.comment.Replace("(*", string.Empty).Replace("*)", string.Empty) : string.Empty; }
            private set { this.comment = value; }
        }

        /// <summary>
        /// variable initialisation value
        /// </summary>
        public string InitValue
        {
            get;
            private set;
        }

        /// <summary>
        /// variable name
        /// </summary>
        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// variable type
        /// </summary>
        public string Type
        {
            get;
            private set;
        }

        #endregion
    }
}
