/*
 * Holds one instrument parameter for binding: a set point and an actual value of type T, the
 * command string for each, and a unit, each raising a change notification through the base class.
 * The public MParam constructor passes false as the base isEditable flag; MParamWithSetPoint
 * reaches the protected constructor and passes true.
 */
namespace EldeTra.MVVM.Instruments._Shared.ParamAccess
{
    public class MParam<T> : MParamBase
    {
        #region SetPoint property T SetPoint
        private T _setPoint;
        public T SetPoint
        {
            get { return _setPoint; }
            // Notifies on every assignment, even when the value is unchanged, unlike the string
            // properties below.
            set { _setPoint = value; OnPropertyChanged(); }
        }
        #endregion

        #region SetPointCommand property string SetPointCommand
        private string _setPointCommand;
        public string SetPointCommand
        {
            get { return _setPointCommand; }
            set
            {
                // The string == compares by value, so reassigning equal text (or null over null)
                // raises no notification.
                if (value == _setPointCommand)
                {
                    return;
                }
                _setPointCommand = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region ActualValue property T ActualValue
        private T _actualValue;
        public T ActualValue
        {
            get { return _actualValue; }
            set { _actualValue = value; OnPropertyChanged(); }
        }
        #endregion

        #region ActualValueCommand property string ActualValueCommand
        private string _actualValueCommand;
        public string ActualValueCommand
        {
            get { return _actualValueCommand; }
            set
            {
                if (value == _actualValueCommand)
                {
                    return;
                }
                _actualValueCommand = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Unit property string Unit
        private string _unit;
        public string Unit
        {
            get { return _unit; }
            set
            {
                if(value == _unit)
                {
                    return;
                }
                _unit = value; 
                OnPropertyChanged();
            }
        }
        #endregion

        public MParam() : base(false)
        {

        }
        /// <summary>
        /// Protected, so only derived types such as MParamWithSetPoint can choose the editable
        /// flag.
        /// </summary>
        protected MParam(bool isEditable) : base(isEditable)
        {
        }
    }

    public class MParamWithSetPoint<T> : MParam<T>
    {
        public MParamWithSetPoint() : base(true)
        {

        }
    }
}
