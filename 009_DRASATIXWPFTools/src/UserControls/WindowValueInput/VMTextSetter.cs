using System.Windows.Media;
using DRASATIX.WPF.Tools.Command;

namespace DRASATIX.WPF.Tools.UserControls.WindowValueInput
{
    /// <summary>
    /// View model of the modal dialog that asks for a text. ValueChanged tells the caller whether
    /// the text was confirmed.
    /// </summary>
    public class VMTextSetter : VMSetterGeneric<string>
    {
        private bool _closeTrigger;

        public override NotifyProperty<string> Value { get; set; } = new NotifyProperty<string>();

        public ObservableProperty<string> ValueName { get; set; } = new ObservableProperty<string> { Content = "[No name]" };

        /// <summary>
        /// The text box accepts line breaks.
        /// </summary>
        public bool MultiLine { get; private set; }

        public Brush Background { get; private set; }

        public bool ValueChanged { get; set; }

        public bool CloseTrigger
        {
            get { return _closeTrigger; }
            set
            {
                _closeTrigger = value;
                OnPropertyChanged();
            }
        }

        public RelayCommand RelayCommandValueChanged { get; private set; }

        public RelayCommand RelayCommandCancelled { get; private set; }

        /// <summary>
        /// background null keeps the window's own colour.
        /// </summary>
        public VMTextSetter(string label, string text, bool multiLine, SolidColorBrush background = null)
        {
            ValueName.Content = label;
            Value.Content = text;
            MultiLine = multiLine;
            Background = background;

            RelayCommandValueChanged = new RelayCommand(() =>
            {
                ValueChanged = true;
                CloseTrigger = true;
            });
            RelayCommandCancelled = new RelayCommand(() => ValueChanged = false);
        }

        protected override bool DerivedExecuteSetter(VMSetterBase vm)
        {
            return ExecuteTextSetter((VMTextSetter)vm);
        }

        /// <summary>
        /// Blocks until the dialog closes; false unless the text was confirmed.
        /// </summary>
        public static bool ExecuteTextSetter(VMTextSetter vm)
        {
            VTextSetter view = new VTextSetter(vm);
            view.ShowDialog();
            return vm.ValueChanged;
        }
    }
}
