using System;
using System.Collections.Generic;
using System.Linq;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.PouTreeBrowser
{
    public partial class SignatureVariableWrapper
    {
        #region private members
        private List<ISignature> precompileSignatures;

        private List<IdentifierTokenWrapper> identifierTokenWrappers = new List<IdentifierTokenWrapper>();
        #endregion

        #region properties
        public string InstanceName { get; private set; }

        public bool IsVarGlobal { get; private set; }
        public bool IsVarRetain { get; private set; }

        public ISignature ParentSignature { get; set; }

        public IVariable Variable { get; set; }

        public string VariableInitialValue { get; private set; }
        public string VariableType { get; private set; }
        private IExpression initialValue;

        #endregion

        #region Construction
        public SignatureVariableWrapper(List<ISignature> precompileSignatures, string instanceName)
        {
            this.precompileSignatures = precompileSignatures;
            this.InstanceName = instanceName;
            FindVariable();
        }
        #endregion

        #region private methods

        private void AddIdentiferTokenWrapper(IdentifierTokenWrapper identifierTokenWrapper)
        {
            identifierTokenWrappers.Add(identifierTokenWrapper);
        }

        /// <summary>
        /// Must run after Variable is set; when no variable was found only VariableType is reset
        /// and the other values keep their defaults.
        /// </summary>
        private void SetInitialValueAndVariableType()
        {
            if (Variable == null)
            {
                VariableType = string.Empty;
                return;
            }

            IsVarGlobal = Variable.GetFlag(VarFlag.global_var);
            IsVarRetain = Variable.GetFlag(VarFlag.retain);
            // For arrays the element type is reported, so an ARRAY[0..9] OF INT reports INT.
            if (Variable.Type is IArrayType)
                VariableType = ((IArrayType)Variable.Type).Base.ToString();
            else
                VariableType = Variable.Type.ToString();

            initialValue = Variable.Initial;

            string initValue = string.Empty;
            // Without an explicit initial value a literal default for the type class is parsed, so
            // callers always get an expression text; unlisted classes, including structures and
            // enums, fall back to "0".
            if (initialValue == null)
            {
                switch (Variable.Type.Class)
                {
                    case TypeClass.Bool:
                        initValue = "FALSE";
                        break;
                    case TypeClass.Real:
                    case TypeClass.LReal:
                        initValue = "0.0";
                        break;
                    case TypeClass.String:
                        initValue = "''";
                        break;
                    case TypeClass.WString:
                        initValue = "\"\"";
                        break;
                    case TypeClass.Time:
                        initValue = "T#0ms";
                        break;
                    case TypeClass.Date:
                        initValue = "DATE#1970-01-01";
                        break;
                    case TypeClass.DateAndTime:
                        initValue = "DT#1970-01-01-00:00";
                        break;
                    case TypeClass.TimeOfDay:
                        initValue = "TOD#00:00";
                        break;
                    case TypeClass.LTime:
                        initValue = "LTIME#0ms";
                        break;
                    default:
                        initValue = "0";
                        break;
                }

                if (initValue.Length == 0) { initialValue = null; }
                // Going through the scanner and parser keeps the default in the same expression
                // form as a declared initial value, so both are turned into text by the same
                // ToString.
                var scanner = SystemInstances.LanguageModelMgr.CreateScanner(initValue, false, false, false, false);
                initialValue = SystemInstances.LanguageModelMgr.CreateParser(scanner).ParseOperand();
            }
            VariableInitialValue = initialValue?.ToString();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Joins the collected identifier names with dots, e.g. "a", "b" give "a.b"; Aggregate
        /// throws when no identifiers were added.
        /// </summary>
        public override string ToString()
        {
            return identifierTokenWrappers.Select(w => w.IdentifierName).Aggregate((i, j) => i + "." + j);
        }
        #endregion
    }
}
