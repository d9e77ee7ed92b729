using System;
using System.Collections.Generic;
using System.Linq;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.LanguageModel;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.PouTreeBrowser
{
    public class IdentifierTokenWrapper
    {
        public IdentifierTokenWrapper(string identifierName, IToken token)
        {
            this.MatchedSignatures = new List<ISignature>();
            this.ParentSignatures = new List<ISignature>();
            this.MatchedVariables = new List<IVariable>();
            this.IdentifierName = identifierName;
            this.Token = token;
        }
        public override string ToString()
        {
            return IdentifierName;
        }
        public string IdentifierName { get; set; }
        public IToken Token { get; set; }
        public List<ISignature> MatchedSignatures { get; set; }
        public List<IVariable> MatchedVariables { get; set; }
        public List<ISignature> ParentSignatures { get; set; }

        internal void AddSignature(ISignature signature)
        {
            // Duplicates are judged by OrgName only, so two different signature objects with the
            // same name are kept once, first one wins.
            if (!this.MatchedSignatures.Contains(signature, new SignatureComparer()))
            {
                this.MatchedSignatures.Add(signature);
            }
        }

        internal class SignatureComparer : IEqualityComparer<ISignature>
        {
            #region IEqualityComparer<ISignature> Members

            /// <summary>
            /// Equality is by OrgName while GetHashCode uses the object's own hash, so the comparer
            /// is only consistent for linear Contains checks, not for hash-based sets or
            /// dictionaries.
            /// </summary>
            public bool Equals(ISignature x, ISignature y)
            {
                return x.OrgName == y.OrgName;
            }

            public int GetHashCode(ISignature obj)
            {
                return obj.GetHashCode();
            }

            #endregion
        }

        internal void AddVariable(IVariable variable)
        {
            // Unlike signatures, variables are not de-duplicated; the same variable can be added
            // more than once.
            this.MatchedVariables.Add(variable);
        }

        internal void AddParentSignature(ISignature signature)
        {
            if (!this.ParentSignatures.Contains(signature, new SignatureComparer()))
            {
                this.ParentSignatures.Add(signature);
            }
        }
    }
}
