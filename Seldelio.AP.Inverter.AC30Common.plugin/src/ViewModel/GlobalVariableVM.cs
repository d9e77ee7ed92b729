using System;
using System.ComponentModel;
using System.Linq;
using Seldelio.AP.Common.PouTreeBrowser;
using Seldelio.AP.Common.SoftParameters;
using Seldelio.AP.Inverter.AC30Common.plugin;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.FluentValidation;

namespace Seldelio.AP.Common.Plugin.DriveCustomization.ViewModels
{
    /// <summary>
    /// A new variable of a global variable list: its name, type, string length, initial value,
    /// retain and constant flags and comment, checked by <see cref="GlobalVariableValidator"/>.
    /// </summary>
    public class GlobalVariableVM : ViewModelBase, IDataErrorInfo
    {
        #region Fields

        private readonly GlobalVariableValidator validator = new GlobalVariableValidator();
        private readonly IPouTreeItem parentGvl;
        private readonly IPouTreeBrowser pouTreeBrowser;
        private string newVariableName;
        private ParameterType variableType = ParameterType.INT;
        private string stringLength = "80";
        private string initialValue;
        private bool isRetain;
        private bool isConstant;
        private string comment;

        #endregion

        #region Constructors

        public GlobalVariableVM(IPouTreeItem parentGvl, IPouTreeBrowser pouTreeBrowser, string newVariableName)
        {
            this.parentGvl = parentGvl;
            this.pouTreeBrowser = pouTreeBrowser;
            this.newVariableName = newVariableName;
        }

        #endregion

        #region Properties

        public string NewVariableName
        {
            get { return newVariableName; }
            set { newVariableName = value; OnPropertyChanged("NewVariableName"); }
        }

        public ParameterType VariableType
        {
            get { return variableType; }
            set { variableType = value; OnPropertyChanged("VariableType"); }
        }

        /// <summary>The length of a STRING variable, as the user typed it.</summary>
        public string StringLength
        {
            get { return stringLength; }
            set { stringLength = value; OnPropertyChanged("StringLength"); }
        }

        public string InitialValue
        {
            get { return initialValue; }
            set { initialValue = value; OnPropertyChanged("InitialValue"); }
        }

        public bool IsRetain
        {
            get { return isRetain; }
            set { isRetain = value; OnPropertyChanged("IsRetain"); }
        }

        public bool IsConstant
        {
            get { return isConstant; }
            set { isConstant = value; OnPropertyChanged("IsConstant"); }
        }

        public string Comment
        {
            get { return comment; }
            set { comment = value; OnPropertyChanged("Comment"); }
        }

        /// <summary>Whether a variable of the list already has the name, in any case.</summary>
        public bool IsNameAlreadyUsed => parentGvl != null && parentGvl.Items.Any(i => string.Equals(i.InstanceName, NewVariableName, StringComparison.OrdinalIgnoreCase));

        /// <summary>The declared type, e.g. INT or STRING(80).</summary>
        public string VariableTypeText => VariableType == ParameterType.String ? "STRING(" + StringLength + ")" : VariableType.ToString().ToUpperInvariant();

        public bool IsValid => validator.Validate(this).IsValid;

        /// <summary>The messages of all failed rules, one per line.</summary>
        public string Error => string.Join(Environment.NewLine, validator.Validate(this).Errors.Select(e => e.ErrorMessage));

        public string this[string columnName] => string.Join(Environment.NewLine, validator.Validate(this).Errors.Where(e => e.PropertyName == columnName).Select(e => e.ErrorMessage));

        #endregion

        #region Methods

        /// <summary>
        /// Adds the variable to the list through the browser when every rule passes; returns
        /// whether it did.
        /// </summary>
        public bool AddVariable()
        {
            if (!IsValid)
            {
                OnPropertyChanged("Error");
                return false;
            }

            pouTreeBrowser.AddVariableToGVL(parentGvl, NewVariableName, VariableTypeText, IsRetain, IsConstant, InitialValue, Comment);
            return true;
        }

        #endregion
    }
}
