using FluentValidation;
using Seldelio.AP.Common.Plugin.DriveCustomization.ViewModels;
using Seldelio.AP.Common.SoftParameters;
using System.Collections.Generic;
using System.ComponentModel;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.FluentValidation
{
    internal class GlobalVariableValidator: AbstractValidator<GlobalVariableVM>
    {
        System.Collections.Generic.List<string> illegalCharacters;
        /// <summary>
        /// Used for Validation
        /// </summary>
        public GlobalVariableValidator()
        {
            #region Global Variable Rules

            // A space is included, so names with spaces are refused.
            illegalCharacters = new List<string> { "`", "\"", "'", "&", "<", ">", " "};

            RuleFor(varVM => varVM.NewVariableName).NotEmpty().WithMessage("Variable name cannot be empty.");
            
            RuleFor(varVM => varVM.NewVariableName).Must(IllegalStartingCharacterCheck).WithMessage("Variable name cannot start with a numeric value.");
            
            RuleFor(varVM => varVM.NewVariableName).Must(IllegalCharacterCheck).WithMessage("Illegal character in variable name.");

            RuleFor(varVM => varVM.IsNameAlreadyUsed).Equal(false).WithMessage("Variable name already used.");

            RuleFor(varVM => varVM.VariableType).NotEqual(ParameterType.Enum).WithMessage("Enum variable type not yet supported. Use UINT type instead.");

            // StringLength is a string here, so this resolves to the string overload of Is<int>;
            // an empty length passes this rule and is caught by the positive-length rule below.
            RuleFor(varVM => varVM.StringLength).Must(Is<int>).When(varVM => varVM.VariableType == ParameterType.String).WithMessage("Illegal string length specified");

            // Any parse failure, including an empty or non-numeric length, counts as invalid
            // rather than throwing out of the validator.
            RuleFor(varVM => varVM).Must((p,v)=> { try { return int.Parse(p.StringLength) > 0; } catch { return false; } }).When(varVM => varVM.VariableType == ParameterType.String).WithMessage("Illegal string length specified");

            // Compares character count with the declared length; for example "abcd" with length
            // "3" fails. An unparsable length also fails here.
            RuleFor(varVM => varVM).Must((p,v)=> { try { if(string.IsNullOrEmpty(p.InitialValue)) { return true; } return p.InitialValue.Length <= int.Parse(p.StringLength); } catch { return false; } }).When(varVM => varVM.VariableType == ParameterType.String).WithMessage("Initial value is longer than allowed string length");

            RuleFor(varVM => varVM.InitialValue).Must(Is<byte>).When(varVM => varVM.VariableType == ParameterType.Byte).WithMessage("Initial Value is Not a Byte");

            RuleFor(varVM => varVM.InitialValue).Must(Is<int>).When(varVM => varVM.VariableType == ParameterType.DINT).WithMessage("Initial Value is Not a DINT (32bit integer)");

            // Cannot be reached while the rule above refuses the Enum type, since that rule fails
            // first for the same values.
            RuleFor(varVM => varVM.InitialValue).Must(Is<ushort>).When(varVM => varVM.VariableType == ParameterType.Enum).WithMessage("Initial Value is Not a UINT (Enum value)");

            RuleFor(varVM => varVM.InitialValue).Must(Is<short>).When(varVM => varVM.VariableType == ParameterType.INT).WithMessage("Initial Value is Not a INT (16bit integer)");

            RuleFor(varVM => varVM.InitialValue).Must(Is<float>).When(varVM => varVM.VariableType == ParameterType.REAL).WithMessage("Initial Value is Not a REAL");

            RuleFor(varVM => varVM.InitialValue).Must(Is<sbyte>).When(varVM => varVM.VariableType == ParameterType.SINT).WithMessage("Initial Value is Not a SINT");

            RuleFor(varVM => varVM.InitialValue).Must(Is<uint>).When(varVM => varVM.VariableType == ParameterType.UDINT).WithMessage("Initial Value is Not a UDINT (unsigned 32bit integer)");

            RuleFor(varVM => varVM.InitialValue).Must(Is<ushort>).When(varVM => varVM.VariableType == ParameterType.UINT).WithMessage("Initial Value is Not a UINT (unsigned 16bit integer)");
            #endregion
        }

        /// <summary>
        /// Empty input passes here; the NotEmpty rule reports it instead.
        /// </summary>
        private bool IllegalStartingCharacterCheck(string arg)
        {
            if (!string.IsNullOrEmpty(arg))
            {
                if (char.IsDigit(arg[0]))
                    return false;
            }
            return true;
        }

        private bool IllegalCharacterCheck(string arg)
        {
            foreach(var c in illegalCharacters)
            {
                // A null name passes here, so the null case depends on the NotEmpty rule
                // message only, not on this check.
                if (arg != null && arg.Contains(c))
                {
                    return false;
                }
            }
            return true;
        }
        public bool Is<T>(int input)
        {
            return Is<T>(input.ToString());
        }

        public bool Is<T>(string input)
        {
            try
            {
                // An empty or null initial value always passes, so a blank value is valid for
                // every type.
                if (string.IsNullOrEmpty(input))
                    return true;

                // The converter parses with the invariant culture and throws on malformed or
                // out-of-range text; for example "256" fails for byte and "-1" fails for uint.
                TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(input);
            }
            catch { return false; }
            return true;
        }
    }
}
