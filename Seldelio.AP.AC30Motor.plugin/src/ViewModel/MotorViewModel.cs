using System.Collections.Generic;
using System.Linq;
using _3S.CoDeSys.DeviceObject;
using Seldelio.AP.Common;

namespace Seldelio.AP.AC30Motor.ViewModel
{
    /// <summary>
    /// View model of the motor page: whether the motor comes from the motor database or is a user
    /// motor, and the motor type, which is the motor type parameter of the parameter set.
    /// </summary>
    internal class MotorViewModel : ViewModelBase
    {
        /// <summary>The tag of the motor type parameter.</summary>
        private const long MotorTypeTag = 976;

        private readonly IParameterSetProvider parameterSetProvider;
        private bool isDatabaseMotor = true;

        public MotorViewModel(IParameterSetProvider parameterSetProvider)
        {
            this.parameterSetProvider = parameterSetProvider;
        }

        /// <summary>
        /// True when the motor is chosen from the motor database.
        /// </summary>
        public bool IsDatabaseMotor
        {
            get { return isDatabaseMotor; }
            set
            {
                isDatabaseMotor = value;
                OnPropertyChanged("IsDatabaseMotor");
                OnPropertyChanged("IsUserMotor");
            }
        }

        /// <summary>
        /// True when the motor is the user's own.
        /// </summary>
        public bool IsUserMotor
        {
            get { return !isDatabaseMotor; }
            set { IsDatabaseMotor = !value; }
        }

        /// <summary>
        /// The motor types the motor type parameter offers.
        /// </summary>
        public IEnumerable<string> MotorTypes
        {
            get
            {
                IDataElementNode node = parameterSetProvider.GetDataElement(MotorTypeTag);
                return node != null && node.IsEnum ? node.EnumerationValues.Select(v => v.VisibleName).ToList() : new List<string>();
            }
        }

        /// <summary>
        /// The motor type, the name of the motor type parameter's value as MotorTypes lists it.
        /// </summary>
        public object MotorType
        {
            get
            {
                IDataElementNode node = parameterSetProvider.GetDataElement(MotorTypeTag);
                IEnumerationValue value = node != null ? node.Value as IEnumerationValue : null;
                return value != null ? value.VisibleName : null;
            }
            set
            {
                IDataElementNode node = parameterSetProvider.GetDataElement(MotorTypeTag);
                if (node != null)
                {
                    node.Value = value;
                }
                OnPropertyChanged("MotorType");
            }
        }
    }
}
