using System.Windows;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.UserControls.WindowValueInput.Validation;

namespace DRASATIX.WPF.Tools.UserControls.WindowValueInput
{
    /// <summary>
    /// View model of the modal dialog that asks for one number within limits. ValueChanged tells
    /// the caller whether a valid value was confirmed.
    /// </summary>
    public class VMValueSetter : VMSetterGeneric<double>
    {
        private bool _closeTrigger;
        private string _valueText;

        public override NotifyProperty<double> Value { get; set; } = new NotifyProperty<double>();

        public ObservableProperty<string> ValueName { get; set; } = new ObservableProperty<string> { Content = "[No name]" };

        public double LimitMin { get; private set; }

        public double LimitMax { get; private set; }

        public bool IsInteger { get; private set; }

        public bool ValueChanged { get; set; }

        /// <summary>
        /// The text being edited; starts as the value in formatStr.
        /// </summary>
        public string ValueText
        {
            get { return _valueText; }
            set
            {
                _valueText = value;
                OnPropertyChanged();
            }
        }

        public string UnitText
        {
            get { return Physics.Physics.UnitMan.Instance.GetUnitString(ValueUnit.Content); }
        }

        public bool CloseTrigger
        {
            get { return _closeTrigger; }
            set
            {
                _closeTrigger = value;
                OnPropertyChanged();
            }
        }

        public RelayCommand<object> RelayCommandReturnKey { get; private set; }

        public RelayCommand RelayCommandCancelled { get; private set; }

        public VMValueSetter(string label, double value, Physics.Physics.UnitE unit,
                             double min = double.MinValue, double max = double.MaxValue,
                             bool isInteger = false, string formatStr = "0.00")
        {
            ValueName.Content = label;
            Value.Content = value;
            ValueUnit.Content = unit;
            LimitMin = min;
            LimitMax = max;
            IsInteger = isInteger;
            ValueText = value.ToString(isInteger ? "0" : formatStr);

            RelayCommandReturnKey = new RelayCommand<object>(OnRunRelayCommandReturnKey);
            RelayCommandCancelled = new RelayCommand(() => ValueChanged = false);
        }

        protected override bool DerivedExecuteSetter(VMSetterBase vm)
        {
            return ExecuteValueSetter((VMValueSetter)vm);
        }

        /// <summary>
        /// Blocks until the dialog closes; false unless a valid value was confirmed.
        /// </summary>
        public static bool ExecuteValueSetter(VMValueSetter vm)
        {
            VValueSetter view = new VValueSetter(vm);
            view.ShowDialog();
            return vm.ValueChanged;
        }

        /// <summary>
        /// Takes the text over as value when it is a number within the limits (and whole where
        /// required); otherwise tells why and leaves the dialog open.
        /// </summary>
        private void OnRunRelayCommandReturnKey(object editedText)
        {
            string text = editedText as string ?? ValueText;
            string error = "";
            if (!TextBoxValidation.IsValid(text, ref error, null, LimitMin, LimitMax, IsInteger))
            {
                MessageBox.Show(error, "Validation error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            Value.Content = double.Parse(text);
            ValueChanged = true;
            CloseTrigger = true;
        }
    }
}
