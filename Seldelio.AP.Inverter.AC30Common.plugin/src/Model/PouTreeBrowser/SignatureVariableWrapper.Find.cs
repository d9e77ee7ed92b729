using System;
using System.Collections.Generic;
using System.Linq;
using _3S.CoDeSys.Core.LanguageModel;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.PouTreeBrowser
{
    public partial class SignatureVariableWrapper
    {
        /// <summary>
        /// Follows the dotted instance name through the signatures: a leading name of a signature
        /// (a program or a global variable list) narrows the search to it, each further name is a
        /// variable of the current scope, and the next scope is the signature of that variable's
        /// type. Variable stays null when a name is not found.
        /// </summary>
        private void FindVariable()
        {
            IEnumerable<ISignature> scope = this.precompileSignatures ?? new List<ISignature>();
            foreach (string name in this.InstanceName.Split('.'))
            {
                var identifierTokenWrapper = new IdentifierTokenWrapper(name, null);
                AddIdentiferTokenWrapper(identifierTokenWrapper);

                List<ISignature> named = scope.Where(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)).ToList();
                if (this.Variable == null && named.Count > 0)
                {
                    named.ForEach(identifierTokenWrapper.AddSignature);
                    scope = named;
                    continue;
                }

                ISignature owner = scope.FirstOrDefault(s => s.All.Any(v => string.Equals(v.Name, name, StringComparison.OrdinalIgnoreCase)));
                if (owner == null)
                {
                    this.Variable = null;
                    break;
                }
                this.ParentSignature = owner;
                this.Variable = owner.All.First(v => string.Equals(v.Name, name, StringComparison.OrdinalIgnoreCase));
                identifierTokenWrapper.ParentSignatures.Add(owner);
                identifierTokenWrapper.MatchedVariables.Add(this.Variable);
                scope = this.precompileSignatures.Where(s => string.Equals(s.Name, this.Variable.Type.ToString(), StringComparison.OrdinalIgnoreCase)).ToList();
            }
            SetInitialValueAndVariableType();
        }
    }
}
