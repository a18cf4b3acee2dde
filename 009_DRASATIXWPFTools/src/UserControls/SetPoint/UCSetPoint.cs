/*
 * Keeps one setpoint's local, comparison, read-back and actual values in SI units, shows them in a
 * user unit, and marks whether the read-back setpoint matches the comparison value. MSetPoint
 * re-reads every value through an injected getter once a second on a DispatcherTimer. It raises
 * SetPtChangedEvent whenever the local setpoint accepts a new value, and optional Mapping entries
 * turn discrete numbers into labels for display and tooltips. VmSetPoint wraps one model for
 * binding. Its command opens either a selection dialog (when mappings exist) or a numeric value
 * dialog, writes the chosen value into the model's local setpoint, then resets the status through
 * the image-enum overload.
 */
using DRASATIX.PCL.Tools.Math;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Language;
using DRASATIX.WPF.Tools.Physics;
using DRASATIX.WPF.Tools.Converters;
using DRASATIX.WPF.Tools.UserControls.WindowValueInput;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using DRASATIX.WPF.Tools.UserControls.WindowComboboxInput;

namespace DRASATIX.WPF.Tools.UserControls.SetPoint
{
    /// <summary>
    /// Model of one setpoint. Its SI backing fields start at double.MinValue until the first poll
    /// or assignment fills them.
    /// </summary>
    public class MSetPoint : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        
        public class Mapping : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            /// <summary>
            /// Builds a new collection on each call, with values stored as boxed ints (1 and 0), so
            /// the view model's int unboxing of a selected mapping's Value works for these entries.
            /// </summary>
            public static ObservableCollection<Mapping> GetOnOffSelection()
            {
                return new ObservableCollection<MSetPoint.Mapping>
                {
                    new MSetPoint.Mapping() { Label = "On",  Value = 1 },
                    new MSetPoint.Mapping() { Label = "Off", Value = 0 }
                };
            }

            string _label = "";
            public string Label
            {
                get { return _label; }
                set
                {
                    if (value == _label) return;
                    _label = value;
                    OnPropertyChanged();
                }
            }

            object _value = "";
            public object Value
            {
                get { return _value; }
                set
                {
                    if (value  == _value) return;
                    _value = value;
                    OnPropertyChanged();
                }
            }
        }




        public MSetPoint(
            string title,
            Func<Enum, double> GetValueInUnitSI,
            Enum localSetPtKey,
            Enum readSetPtKey,
            Enum readActualValueKey,
            Physics.Physics.UnitE userUnit,
            double limitMin = double.MinValue,
            double limitMax = double.MaxValue,
            bool isInteger = false,
            ObservableCollection<Mapping> mapping = null)
        {
            Initialize(title, GetValueInUnitSI, null, localSetPtKey, localSetPtKey, readSetPtKey, readActualValueKey, userUnit, limitMin, limitMax, isInteger, mapping);
        }

        public MSetPoint(
            string title,
            Func<Enum, double> GetValueInUnitSI,
            Func<Enum, double, bool> Validate,
            Enum localSetPtKey,
            Enum readSetPtKey,
            Enum readActualValueKey,
            Physics.Physics.UnitE userUnit,
            double limitMin = double.MinValue,
            double limitMax = double.MaxValue,
            bool isInteger = false,
            ObservableCollection<Mapping> mapping = null)
        {
            Initialize(title, GetValueInUnitSI, Validate, localSetPtKey, localSetPtKey, readSetPtKey, readActualValueKey, userUnit, limitMin, limitMax, isInteger, mapping);
        }


        public MSetPoint(
            string title,
            Func<Enum, double> GetValueInUnitSI,
            Enum localSetPtKey,
            Enum localCompareSetPtKey,
            Enum readSetPtKey,
            Enum readActualValueKey,
            Physics.Physics.UnitE userUnit,
            double limitMin = double.MinValue,
            double limitMax = double.MaxValue,
            bool isInteger = false,
            ObservableCollection<Mapping> mapping = null)
        {
            Initialize(title, GetValueInUnitSI, null, localSetPtKey, localCompareSetPtKey, readSetPtKey, readActualValueKey, userUnit, limitMin, limitMax, isInteger, mapping);
        }

        public MSetPoint(
            string title,
            Func<Enum, double> GetValueInUnitSI,
            Func<Enum, double, bool> Validate,
            Enum localSetPtKey,
            Enum localCompareSetPtKey,
            Enum readSetPtKey,
            Enum readActualValueKey,
            Physics.Physics.UnitE userUnit,
            double limitMin = double.MinValue,
            double limitMax = double.MaxValue,
            bool isInteger = false,
            ObservableCollection<Mapping> mapping = null)
        {
            Initialize(title, GetValueInUnitSI, Validate, localSetPtKey, localCompareSetPtKey, readSetPtKey, readActualValueKey, userUnit, limitMin, limitMax, isInteger, mapping);
        }

        /// <summary>
        /// Shared by all four constructors. It stores the delegates, keys, unit and limits, then
        /// starts polling right away, so the getter can be called about one second after
        /// construction on the creating thread's dispatcher.
        /// </summary>
        private void Initialize(
            string title,
            Func<Enum, double> GetValueInUnitSI,
            Func<Enum, double, bool> Validate,
            Enum localSetPtKey,
            Enum localCompareSetPtKey,
            Enum readSetPtKey,
            Enum readActualValueKey,
            Physics.Physics.UnitE userUnit,
            double limitMin = double.MinValue,
            double limitMax = double.MaxValue,
            bool isInteger = false,
            ObservableCollection<Mapping> mapping = null)
        {
            _title = title;
            _GetValueInUnitSI = GetValueInUnitSI;
            _Validate = Validate;

            LocalSetPtKey = localSetPtKey;
            LocalCompareSetPtKey = localCompareSetPtKey;

            ReadSetPtKey = readSetPtKey;
            ReadActualValueKey = readActualValueKey;

            UserUnit = userUnit;

            LimitMin = limitMin;
            LimitMax = limitMax;

            IsInteger = isInteger;
            // A null mapping argument becomes an empty collection, so members that enumerate
            // _mappings need no null check.
            _mappings = mapping != null ? mapping : new ObservableCollection<Mapping>();

            // Every tick calls Update, which re-reads all four values and recomputes Status.
            _updateTimer.Interval = new TimeSpan(0, 0, 1);
            _updateTimer.Tick += _updateTimer_Tick;
            _updateTimer.Start();

        }

        #region Properties

        /// <summary>
        /// Returns the current SI value for a key. When null, Update substitutes -999 for every
        /// value.
        /// </summary>
        protected Func<Enum, double> _GetValueInUnitSI;
        /// <summary>
        /// Optional gate for new local setpoints. Returning false makes the LocalSetPtInUnitSI
        /// setter drop the value without notifying anyone.
        /// </summary>
        protected Func<Enum, double, bool> _Validate;

        string _title = "title";
        public string Title
        {
            get { return _title; }
            set
            {
                if (value != _title)
                {
                    _title = value;
                    OnPropertyChanged();
                }
            }
        }

        string _unit = "unit";
        public string Unit
        {
            get { return _unit; }
            set
            {
                if (value != _unit)
                {
                    _unit = value;
                    OnPropertyChanged();
                }
            }
        }

        string _tooltip;
        public string Tooltip
        {
            // Precedence: an explicitly set tooltip, then the mapping list, then the limits, else
            // null. Example: Tooltip unset, no mappings, LimitMin = 0 and LimitMax left at
            // double.MaxValue gives "Min: 0" and "Max: -" on two lines.
            get
            {
                if (!string.IsNullOrEmpty(_tooltip))
                    return _tooltip;

                if (_mappings != null && _mappings.Count > 0)
                    return GetTooltip();

                // The double.MinValue and double.MaxValue defaults mean "no limit", so a side
                // still at its default prints as "-".
                if (LimitMin > double.MinValue || LimitMax < double.MaxValue)
                {
                    string limitMinText = LimitMin > double.MinValue ? LimitMin.ToString() : "-";
                    string limitMaxText = LimitMax < double.MaxValue ? LimitMax.ToString() : "-";

                    return "Min: " + limitMinText + System.Environment.NewLine +
                           "Max: " + limitMaxText;
                }

                return null;
            }
            set
            {
                _tooltip = value;
                OnPropertyChanged();
            }
        }

        ObservableCollection<Mapping> _mappings = new ObservableCollection<Mapping>();
        public ObservableCollection<Mapping> Mappings
        {
            get { return _mappings; }
            // Also raises Tooltip, because the Tooltip getter depends on the mapping list.
            set
            {
                _mappings = value;
                OnPropertyChanged();
                OnPropertyChanged("Tooltip");
            }
        }

        /// <summary>
        /// Returns the label of the first mapping whose value equals the read-back setpoint in the
        /// user unit. Otherwise it returns the local setpoint as plain text.
        /// </summary>
        public string MappedSetPt
        {
            get
            {
                var e = _mappings.FirstOrDefault(m => Convert.ToDouble(m.Value) == ReadSetPtInUnitUser);
                if (e != null)
                    return e.Label;

                return LocalSetPtInUnitUser.ToString();
            }
        }

        /// <summary>
        /// Same lookup as MappedSetPt, but for the actual value. Equality is exact double
        /// comparison, so a converted value such as 0.9999 finds no mapping.
        /// </summary>
        public string MappedActualValue
        {
            get
            {
                var e = _mappings.FirstOrDefault(m => Convert.ToDouble(m.Value) == ReadActualValueInUnitUser);
                if (e != null)
                    return e.Label;

                return ReadActualValueInUnitUser.ToString();
            }
        }

        double _limitMin = double.MinValue;
        public double LimitMin
        {
            get { return _limitMin; }
            // Raises Tooltip as well, since the limit text shown in the tooltip is built from
            // LimitMin.
            set
            {
                _limitMin = value;
                OnPropertyChanged();
                OnPropertyChanged("Tooltip");
            }
        }

        double _limitMax = double.MaxValue;
        public double LimitMax
        {
            get { return _limitMax; }
            // Raises Tooltip as well, since the limit text shown in the tooltip is built from
            // LimitMax.
            set
            {
                _limitMax = value;
                OnPropertyChanged();
                OnPropertyChanged("Tooltip");
            }
        }

        public bool IsInteger { get; set; }

        public Enum LocalSetPtKey { get; set; }
        public Enum LocalCompareSetPtKey { get; set; }
        public Enum ReadSetPtKey { get; set; }
        public Enum ReadActualValueKey { get; set; }

        Physics.Physics.UnitE _userUnit;
        public Physics.Physics.UnitE UserUnit
        {
            get { return _userUnit; }
            set
            {
                _userUnit = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// User-unit view of the local setpoint, converted on each access through the shared
        /// UnitMan. Setting it converts back to SI and runs the full SI setter, including
        /// validation and the change event.
        /// </summary>
        public double LocalSetPtInUnitUser
        {
            get { return Physics.Physics.UnitMan.Instance.FromSI(_localSetPtInUnitSI, UserUnit); }
            set
            {
                LocalSetPtInUnitSI = Physics.Physics.UnitMan.Instance.ToSI(value, UserUnit);
            }
        }

        double _localSetPtInUnitSI = double.MinValue;
        /// <summary>
        /// Single entry point for changing the local setpoint, whether from polling, the dialogs or
        /// the user-unit setter.
        /// </summary>
        public double LocalSetPtInUnitSI
        {
            get { return _localSetPtInUnitSI; }
            set
            {
                // An unchanged value does nothing, so the once-a-second poll raises
                // SetPtChangedEvent only when the source value actually moves.
                if (_localSetPtInUnitSI != value)
                {
                    // Validation happens before any state changes, so a rejected value leaves the
                    // field, Status and listeners untouched.
                    if (_Validate != null && !_Validate.Invoke(LocalSetPtKey, value))
                        return;

                    _localSetPtInUnitSI = value;
                    OnPropertyChanged();
                    // The user-unit and mapped views derive from this field, so bindings to them
                    // must be told to refresh too.
                    OnPropertyChanged("LocalSetPtInUnitUser");
                    OnPropertyChanged("MappedSetPt");

                    Status = StateE.Valid;

                    // Listeners get the keys plus the new SI value and the user unit, which lets a
                    // handler write the value back under LocalSetPtKey.
                    OnSetPtChanged(new SetPtChangedEventArgs()
                        {
                            LocalSetPtKey          = LocalSetPtKey,
                            LocalCompareSetPtKey   = LocalCompareSetPtKey,
                            ReadSetPtKey           = ReadSetPtKey,
                            LocalSetPtInUnitSI     = _localSetPtInUnitSI,
                            UnitUser               = UserUnit
                    });
                }
            }
        }

        double _localCompareSetPtInUnitSI = double.MinValue;
        /// <summary>
        /// Holds the value that Update compares against the read-back setpoint. No equality check
        /// here, so each poll raises PropertyChanged.
        /// </summary>
        public double LocalCompareSetPtInUnitSI
        {
            get { return _localCompareSetPtInUnitSI; }
            set
            {
                _localCompareSetPtInUnitSI = value;
                OnPropertyChanged();
            }
        }

        double _readSetPtInUnitSI = double.MinValue;
        /// <summary>
        /// User-unit view of the read-back setpoint, converted from the SI field declared just
        /// above it.
        /// </summary>
        public double ReadSetPtInUnitUser
        {
            get { return Physics.Physics.UnitMan.Instance.FromSI(_readSetPtInUnitSI, UserUnit); }
            set
            {
                ReadSetPtInUnitSI = Physics.Physics.UnitMan.Instance.ToSI(value, UserUnit);
            }
        }

        public double ReadSetPtInUnitSI
        {
            get { return _readSetPtInUnitSI; }
            set
            {
                // Setting Valid here is provisional: Update overwrites Status a few lines later
                // with the comparison result.
                if (_readSetPtInUnitSI != value)
                {
                    _readSetPtInUnitSI = value;
                    OnPropertyChanged();
                    OnPropertyChanged("ReadSetPtInUnitUser");

                    Status = StateE.Valid;
                 }
            }
        }

        double _readActualValueInUnitSI = double.MinValue;
        public double ReadActualValueInUnitUser
        {
            get { return Physics.Physics.UnitMan.Instance.FromSI(_readActualValueInUnitSI, UserUnit); }
            set
            {
                ReadActualValueInUnitSI = Physics.Physics.UnitMan.Instance.ToSI(value, UserUnit);
            }
        }

        public double ReadActualValueInUnitSI
        {
            get { return _readActualValueInUnitSI; }
            set
            {
                if (_readActualValueInUnitSI != value)
                {
                    _readActualValueInUnitSI = value;
                    OnPropertyChanged();
                    OnPropertyChanged("ReadActualValueInUnitUser");
                    Status = StateE.Valid;
                }
            }
        }

        StateE _status;
        /// <summary>
        /// Private setter: Status changes only through the value setters, Update and the two
        /// UpdateStatus overloads.
        /// </summary>
        public StateE Status
        {
            get { return _status; }
            private set
            {
                _status = value;
                OnPropertyChanged();
            }
        }

        #endregion

        /// <summary>
        /// Underlying values are 0, 1 and 2 in this order. UpdateStatus(ReportRowImage) casts by
        /// number, so the two enums must keep matching numeric order.
        /// </summary>
        public enum StateE
        {
            Warning,
            Invalid,
            Valid
        }

        // SetPointChangedEvent
        // ********************

        public class SetPtChangedEventArgs : EventArgs
        {
            public Enum LocalSetPtKey { get; set; }
            public Enum LocalCompareSetPtKey { get; set; }
            public Enum ReadSetPtKey { get; set; }

            public double LocalSetPtInUnitSI { get; set; }
            public Physics.Physics.UnitE UnitUser { get; set; }
        }

        public delegate void SetPtChangedEventHandler(object sender, SetPtChangedEventArgs e);
        /// <summary>
        /// Raised only from the LocalSetPtInUnitSI setter, after the new value is stored and
        /// validated.
        /// </summary>
        public event SetPtChangedEventHandler SetPtChangedEvent;

        private void OnSetPtChanged(SetPtChangedEventArgs e)
        {
            SetPtChangedEvent?.Invoke(this, e);
        }

        // Update
        // ******

        DispatcherTimer _updateTimer = new DispatcherTimer(DispatcherPriority.Normal);
        private void _updateTimer_Tick(object sender, EventArgs e)
        {
            Update();
        }

        /// <summary>
        /// Order matters. All values are read first, an empty local setpoint then falls back to the
        /// read-back one, and only then is Status decided. The MinValue/MaxValue-free -999 fallback
        /// applies when no getter was supplied.
        /// </summary>
        public void Update()
        {
            LocalSetPtInUnitSI = _GetValueInUnitSI != null ? _GetValueInUnitSI(LocalSetPtKey) : -999;
            LocalCompareSetPtInUnitSI = _GetValueInUnitSI != null ? _GetValueInUnitSI(LocalCompareSetPtKey) : -999;

            ReadSetPtInUnitSI = _GetValueInUnitSI != null ? _GetValueInUnitSI(ReadSetPtKey) : -999;

            ReadActualValueInUnitSI = _GetValueInUnitSI != null ? _GetValueInUnitSI(ReadActualValueKey) : -999;

            // A local value below -900 in the user unit is treated as "no local setpoint", and the
            // read-back value is adopted through the validating setter.
            if (LocalSetPtInUnitUser < -900)
            {
                LocalSetPtInUnitSI = ReadSetPtInUnitSI;
            }

            // Overrides the provisional Valid set by the setters above. It is Valid only when the
            // comparison helper accepts the read-back setpoint against the compare value.
            Status = Compare.HasMinimalDifferenceBySignDigits(ReadSetPtInUnitSI, LocalCompareSetPtInUnitSI) ? StateE.Valid : StateE.Invalid;

            // The mapped views depend on several fields at once, so they are refreshed explicitly
            // after a full poll.
            OnPropertyChanged("MappedSetPt");
            OnPropertyChanged("MappedActualValue");

            OnPropertyChanged("ActualValueDataRow");
        }

        /// <summary>
        /// Lets a caller push a read-back setpoint directly. The value is stored only while no
        /// local setpoint exists (below -900 in the user unit), but Status is always recomputed
        /// against the local SI value.
        /// </summary>
        public void UpdateStatus(double readSetPointInSI)
        {
            if (LocalSetPtInUnitUser < -900)
            {
                ReadSetPtInUnitSI = readSetPointInSI;
            }

            Status = Compare.HasMinimalDifferenceBySignDigits(readSetPointInSI, LocalSetPtInUnitSI) ? StateE.Valid : StateE.Invalid;
        }

        /// <summary>
        /// Converts by underlying integer, so the caller's image enum decides Warning, Invalid or
        /// Valid by its numeric position.
        /// </summary>
        public void UpdateStatus(IntToImageConverter.ReportRowImage status)
        {
            Status = (StateE)status;
        }

        /// <summary>
        /// Builds one line per mapping: the label, then the value right-aligned in five characters.
        /// Example: Label "On", Value 1 gives "On" followed by four spaces and "1".
        /// </summary>
        private string GetTooltip()
        {
            if (Mappings != null && Mappings.Count > 0)
            {
                string ttp = "";
                foreach (Mapping map in Mappings)
                {
                    if (!string.IsNullOrEmpty(ttp))
                        ttp += System.Environment.NewLine;
                    ttp += string.Format("{0} {1,5}", map.Label, map.Value);
                }
                return ttp;
            }

            return null;
        }
    }

    /// <summary>
    /// View model binding one MSetPoint to the setpoint view and its edit command.
    /// </summary>
    public class VmSetPoint : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public MSetPoint Model { get; set; }

        public RelayCommand SetPtCommand { get; set;  }

        /// <summary>
        /// Its Content is replaced with the new language key on each language change, giving
        /// bindings a property to react to.
        /// </summary>
        public ObservableProperty<string> LanguageChanged { get; set; } = new ObservableProperty<string> { Content = "" };

        bool _isSetPointEnabled = false;
        public bool IsSetPointEnabled
        {
            get { return _isSetPointEnabled; }
            set
            {
                if (_isSetPointEnabled != value)
                {
                    _isSetPointEnabled = value;
                    OnPropertyChanged("IsSetPointEnabled");
                }
            }
        }

        /// <summary>
        /// Parameterless constructor, e.g. for designers. Its model has no getter, so each poll
        /// fills the values with -999. IsSetPointEnabled stays false.
        /// </summary>
        public VmSetPoint()
        {
            // Uses the overload without a compare key, so the comparison key equals the local key
            // passed here.
            Model = new MSetPoint("Dummy", null, TestE.ReadSetPtKey, TestE.ReadSetPtKey, TestE.ReadActualValueKey, Physics.Physics.UnitE.TemperatureInCelsius, double.MinValue, double.MaxValue);
            SetPtCommand            = new RelayCommand(ExecutedSetPtCommand, CanExecuteSetPtCommand);

            LanguageMan.Instance.LanguageChangedEvent += LanguageChangedEvent;
        }

        /// <summary>
        /// The model is used as given. Editing is enabled by default.
        /// </summary>
        public VmSetPoint(MSetPoint model, bool isSetPointEnabled = true)
        {
            Model = model;

            IsSetPointEnabled = isSetPointEnabled;

            SetPtCommand = new RelayCommand(ExecutedSetPtCommand, CanExecuteSetPtCommand);

            // The handler is attached to the LanguageMan singleton, so the singleton holds a
            // reference to this view model.
            LanguageMan.Instance.LanguageChangedEvent += LanguageChangedEvent;
        }

        private void LanguageChangedEvent(object sender, LanguageMan.LanguageChangedEventArgs e)
        {
            LanguageChanged.Content = e.LanguageKey;
        }

        #region SetPointCommand

        private bool CanExecuteSetPtCommand() { return true; }
        /// <summary>
        /// Chooses the dialog by mapping count. After a confirmed entry, the value is written on a
        /// thread-pool task. The status reset to Red runs after the await, on the calling context.
        /// </summary>
        private async void ExecutedSetPtCommand()
        {
            if (Model.Mappings != null && Model.Mappings.Count > 0)
            {
                // Preselects the mapping whose value equals the current local setpoint. It can be
                // null when nothing matches.
                var selectedMapping = Model.Mappings.FirstOrDefault(s => Convert.ToDouble(s.Value) == Model.LocalSetPtInUnitUser);
                var svm             = new VMSelectionSetter(Model.LocalSetPtKey.ToString(), selectedMapping, Model.UserUnit, Model.Mappings);

                if (VMSelectionSetter.ExecuteSelectionSetter(svm))
                {
                    await Task.Run(() => 
                    {
                        // The selection's Value is unwrapped to a Mapping, and that mapping's
                        // Value is unboxed as int. Entries whose Value is not a boxed int throw
                        // here, as GetOnOffSelection's ints do not.
                        Model.LocalSetPtInUnitUser = (int)((MSetPoint.Mapping)svm.Value.Value).Value;
                    });
                    Model.UpdateStatus(IntToImageConverter.ReportRowImage.Red);
                }
            }
            else
            {
                // Gives the dialog the current local value, unit, limits, the integer flag and a
                // "0.00" display format.
                var vm = new VMValueSetter(
                    Model.LocalSetPtKey.ToString(),
                    Model.LocalSetPtInUnitUser,
                    Model.UserUnit,
                    Model.LimitMin,
                    Model.LimitMax,
                    Model.IsInteger,
                    "0.00");

                if (VMValueSetter.ExecuteValueSetter(vm))
                {
                    await Task.Run(() => 
                    {
                        if (!CheckLimits(vm.Value.Content, vm.ValueUnit.Content))
                            return;

                        // Goes through the model's user-unit setter, so validation, notifications
                        // and SetPtChangedEvent all run on the task's thread.
                        Model.LocalSetPtInUnitUser = vm.Value.Content;
                    });
                    Model.UpdateStatus(IntToImageConverter.ReportRowImage.Red);
                }
            }
        }

        private bool CheckLimits(double newValue, Physics.Physics.UnitE unit)
        {
            return true;
        }

        #endregion

        #region TextWidth

        /// <summary>
        /// Measures the rendered width and height of a string in 12-unit Segoe UI, normal style,
        /// using display text formatting.
        /// </summary>
        System.Windows.Size MeasureString(string candidate)
        {
            var formattedText = new FormattedText(
                candidate,
                System.Globalization.CultureInfo.CurrentCulture,
                System.Windows.FlowDirection.LeftToRight,
                new Typeface(new FontFamily("Segoe UI"), System.Windows.FontStyles.Normal, System.Windows.FontWeights.Normal, System.Windows.FontStretches.Normal),
                12,
                System.Windows.Media.Brushes.Black,
                new NumberSubstitution(),
                TextFormattingMode.Display);

            return new System.Windows.Size(formattedText.Width, formattedText.Height);
        }
        #endregion
        /// <summary>
        /// Placeholder keys used only to build the parameterless constructor's model.
        /// </summary>
        private enum TestE
        {
            SetPtKey,
            ReadSetPtKey,
            ReadActualValueKey,
        }
    }
}
