/*
 * Backs a modal dialog that lets the user pick one Mapping from a list and reports whether the
 * pick was accepted. ExecuteSelectionSetter builds a VSelectionSetter with this view model as its
 * DataContext, blocks in ShowDialog, and then returns ValueChanged. The commands bound in the
 * window set ValueChanged and CloseTrigger, and the return-key command's CanExecute runs
 * TextBoxValidation.IsValid on the edited text. The full constructor copies the items, sets Value
 * and ValueUnit, and mirrors every language change into LanguageChanged.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Physics;
using DRASATIX.WPF.Tools.Language;
using DRASATIX.WPF.Tools.UserControls.SetPoint;
using static DRASATIX.WPF.Tools.UserControls.SetPoint.MSetPoint;
using DRASATIX.WPF.Tools.UserControls.WindowValueInput;
using DRASATIX.WPF.Tools.UserControls.WindowValueInput.Validation;

namespace DRASATIX.WPF.Tools.UserControls.WindowComboboxInput
{
    public class VMSelectionSetter : VMSetterGeneric<Mapping>
    {
        #region Fields

        private ObservableCollection<Mapping> _items;
        private bool _closeTrigger;
        /// <summary>
        /// Holds the last validation message that was shown in a box, or null after valid input;
        /// the next error is compared with it as a string.
        /// </summary>
        private string _lastValidationError;

        #endregion Fields

        #region Properties
        /// <summary>
        /// Starts as "" and takes each new language key from Instance_LanguageChangedEvent; only
        /// the full constructor subscribes to that event.
        /// </summary>
        public ObservableProperty<string> LanguageChanged { get; set; } = new ObservableProperty<string> { Content = "" };
        public ObservableCollection<Mapping> Items
        {
            get
            {
                return _items;
            }
            set
            {
                // There is no equality check, so assigning even the same collection raises the
                // notification.
                _items = value;
                OnPropertyChanged("Items");
            }
        }

        public bool CloseTrigger
        {
            get
            {
                return _closeTrigger;
            }
            set
            {
                // The commands set this to true only after ValueChanged, so anything reacting to
                // this notification already sees the final ValueChanged.
                _closeTrigger = value;
                OnPropertyChanged("CloseTrigger");
            }
        }
        #endregion Properties

        /// <summary>
        /// This is the result of ExecuteSelectionSetter: true after the return-key or value-changed
        /// command, false after cancel or when neither ran.
        /// </summary>
        public bool ValueChanged { get; set; }

        /// <summary>
        /// Shows "[No name]" until the full constructor puts textKey here.
        /// </summary>
        public ObservableProperty<string> ValueName { get; set; } = new ObservableProperty<string> { Content = "[No name]" };


        /// <summary>
        /// A label/content pair whose setters raise a notification only when the new value differs
        /// from the stored one.
        /// </summary>
        public class SelectionItem : ObservableClass
        {
            #region Fields

            private string _label = "";
            private object _content = "";

            #endregion Fields

            #region Properties

            public string Label
            {
                get
                {
                    return _label;
                }
                set
                {
                    if (value == _label)
                        return;
                    _label = value;
                    RaisePropertyChanged("Label");
                }
            }

            public object Content
            {
                get
                {
                    return _content;
                }
                set
                {
                    // For the object-typed Content, == compares references, so setting a second
                    // boxed 5 still counts as a change and raises.
                    if (value == _content)
                        return;
                    _content = value;
                    RaisePropertyChanged("Content");
                }
            }

            #endregion Properties
        }

        public override NotifyProperty<Mapping> Value { get; set; } = new NotifyProperty<Mapping>() ;

        public RelayCommand<object> RelayCommandReturnKey { get; private set; }

        public RelayCommand RelayCommandValueChanged { get; private set; }

        public RelayCommand RelayCommandCancelled { get; private set; }


        /// <summary>
        /// The cast throws InvalidCastException if the base passes any VMSetterBase that is not a
        /// VMSelectionSetter.
        /// </summary>
        protected override bool DerivedExecuteSetter(VMSetterBase vm)
        {
            return ExecuteSelectionSetter((VMSelectionSetter)vm);
        }

        public static bool ExecuteSelectionSetter(VMSelectionSetter vm)
        {
            VSelectionSetter sv = new VSelectionSetter(vm);
            sv.ShowDialog();
            // ShowDialog returns only when the window has closed, so this reads whatever the last
            // command left in ValueChanged.
            return vm.ValueChanged;
        }

        /// <summary>
        /// This constructor leaves Items null and does not subscribe to language changes.
        /// </summary>
        public VMSelectionSetter() : base()
        {
            ValueChanged = false;

            RelayCommandReturnKey = new RelayCommand<object>(OnRunRelayCommandReturnKey, CanExecuteRelayCommandReturnKey);
            RelayCommandValueChanged = new RelayCommand(OnRunRelayCommandValueChanged, CanExecuteRelayCommandValueChanged);
            RelayCommandCancelled = new RelayCommand(OnRunRelayCommandCancelled, CanExecuteRelayCommandCancelled);
        }

        public VMSelectionSetter(string textKey, Mapping value, Physics.Physics.UnitE unit, ObservableCollection<Mapping> items) : this()
        {
            ValueName.Content = textKey;
            Items = new ObservableCollection<Mapping>();
            // The items are copied one by one, so later adds or removes on the caller's collection
            // do not reach Items; a null items argument throws here.
            foreach (Mapping item in items)
            {
                Items.Add(item);
            }

            Value.Content = value;
            ValueUnit.Content = unit;

            ValueChanged = false;

            RelayCommandReturnKey = new RelayCommand<object>(OnRunRelayCommandReturnKey, CanExecuteRelayCommandReturnKey);
            RelayCommandValueChanged = new RelayCommand(OnRunRelayCommandValueChanged, CanExecuteRelayCommandValueChanged);
            RelayCommandCancelled = new RelayCommand(OnRunRelayCommandCancelled, CanExecuteRelayCommandCancelled);

            LanguageMan.Instance.LanguageChangedEvent += Instance_LanguageChangedEvent;
        }

        /// <summary>
        /// Converts each mapping's Value to double and compares it exactly with the set point; for
        /// values 0, 1 and 2 and a set point of 1.0, the second mapping is returned, and when none
        /// matches, default is returned.
        /// </summary>
        public static Mapping FindSelected(MSetPoint setPointInUnitUser)
        {
            return setPointInUnitUser.Mappings.FirstOrDefault(s=>Convert.ToDouble(s.Value) == setPointInUnitUser.LocalSetPtInUnitUser);
        }

        private void Instance_LanguageChangedEvent(object sender, LanguageMan.LanguageChangedEventArgs e)
        {
            LanguageChanged.Content = e.LanguageKey;
        }

        private void OnRunRelayCommandReturnKey(object editedText)
        {
            Value.Content = Value.Content;

            // Set before CloseTrigger, so the accepted result is already in place when the close
            // notification goes out.
            ValueChanged = true;
            CloseTrigger = true;
        }

        private bool CanExecuteRelayCommandReturnKey(object editedText)
        {
            // Starts empty, so the messages that IsValid appends are joined without a leading
            // newline.
            string error = "";
            // The cast throws if the command parameter is not a string. A failed check shows a
            // message box from inside CanExecute once per distinct error, until the input is
            // valid again.
            bool isValid = TextBoxValidation.IsValid((string)editedText, ref error);
            if (!isValid && error != _lastValidationError)
            {
                _lastValidationError = error;
                MessageBox.Show(error, "Validation error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Clearing this lets the same error show again later: "a" shows a box, "ab" with the
            // same message shows none, "5" clears it, and "x" shows a box again.
            if (isValid)
                _lastValidationError = null;
            return isValid;
        }

        private void OnRunRelayCommandValueChanged()
        {
            ValueChanged = true;
            CloseTrigger = true;
        }

        private bool CanExecuteRelayCommandValueChanged()
        {
            return true;
        }

        private void OnRunRelayCommandCancelled()
        {
            // Only clears the result; CloseTrigger is left as it is.
            ValueChanged = false;
        }

        private bool CanExecuteRelayCommandCancelled()
        {
            return true;
        }
    }
}
