/*
 * Models an instrument set point for data binding: a requested value kept both in a user unit and
 * in SI, plus a status that says whether the instrument's value agrees with it. SetPoint
 * subscribes to the instrument view model's NewValues event and looks up its set-point and
 * actual-value rows by enum key through GetReadValueSingleLine, raising change notices so views
 * re-read them. Optional label/value mappings turn numeric values into labels such as On and Off.
 * Writing SetPt or SetPtSI marks the status Valid until an UpdateStatus overload reports
 * otherwise, and ControlSetPoint adds an operating mode shown as translated text.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using DRASATIX.PCL.Tools.Math;
using DRASATIX.WPF.Tools.Physics;
using EldeTra.MVVM._Lib;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments.Basic;
using DRASATIX.WPF.Tools.Command;
// A set point's label/value pairs are 009's MSetPoint.Mapping (VMSelectionSetter takes them).
using DRASATIX.WPF.Tools.UserControls.SetPoint;

namespace EldeTra.MVVM.Instruments.Generator
{
    public class GeneratorTools
    {
        public class SetPoint : ObservableClass
        {
            public ObservableCollection<MSetPoint.Mapping> Mappings
            {
                get => _mappings;
                set
                {
                    _mappings = value;
                    RaisePropertyChanged(nameof(Mappings));
                }
            }
            public string MappedSetPt
            {
                get
                {
                    // Picks the first mapping whose Value converts to exactly _setPt. With the
                    // On/Off pairs (1 and 0), a set point of 1.0 shows On, while 0.5 matches none
                    // and falls back to "0.5"; null mappings also give the fallback text.
                    var rv = _mappings?.FirstOrDefault(m => Convert.ToDouble(m.Value) == _setPt);
                    return rv != null
                        ? rv.Label
                        : _setPt.ToString();
                }
            }

            public string MappedActualValue
            {
                get
                {
                    // Same lookup against the live reading; ActualValueDataRow is read through its
                    // getter here, so each read fetches the row from the view model again.
                    var rv = _mappings?.FirstOrDefault(m => Convert.ToDouble(m.Value) == ActualValueDataRow.Actual);
                    return rv != null
                        ? rv.Label
                        : ActualValueDataRow.Actual.ToString();
                }
            }

            private ObservableCollection<MSetPoint.Mapping> items = new ObservableCollection<MSetPoint.Mapping>();

            /// <summary>
            /// Default to the whole double range, so a set point is unbounded unless the
            /// limit-taking constructor sets them.
            /// </summary>
            public double LimitMin { get; set; } = double.MinValue;
            public double LimitMax { get; set; } = double.MaxValue;
            public bool IsInteger { get; set; }
            public Enum SetPtKey { get; set; }
            public Enum ActualValueKey { get; set; }

            /// <summary>
            /// Takes a value in the given unit and derives SetPtSI through UnitMan.ToSI; with an
            /// Unknown unit there is nothing to convert from, so SetPtSI gets -999.999 instead.
            /// Both assignments reset Status to Valid, and MappedSetPt is re-announced because its
            /// text depends on _setPt.
            /// </summary>
            public void SetValue(double value, Physics.UnitE unit)
            {
                UserUnit.Content = unit;
                SetPt = value;
                if (UserUnit.Content != Physics.UnitE.Unknown)
                    SetPtSI = Physics.UnitMan.Instance.ToSI(_setPt, UserUnit.Content);
                else
                {
                    SetPtSI = -999.999;
                }
                RaisePropertyChanged(nameof(MappedSetPt));
            }

            /// <summary>
            /// Reverse of SetValue: SetPtSI is taken as given and SetPt is derived with FromSI.
            /// Passing Unknown keeps the current UserUnit; if that is also Unknown, SetPt becomes
            /// -999.999, which stays below the -900 threshold that UpdateStatus treats as unset.
            /// </summary>
            public void SetValueInSI(double value, Physics.UnitE userUnit = Physics.UnitE.Unknown)
            {
                SetPtSI = value;
                if (userUnit != Physics.UnitE.Unknown) UserUnit.Content = userUnit;
                if (UserUnit.Content != Physics.UnitE.Unknown)
                    SetPt = Physics.UnitMan.Instance.FromSI(_setPtSI, UserUnit.Content);
                else
                {
                    SetPt = -999.999;
                }

            }


            /// <summary>
            /// Starts Unknown, so no conversion between SetPt and SetPtSI happens until SetValue or
            /// SetValueInSI supplies a unit.
            /// </summary>
            public ObservableProperty<Physics.UnitE> UserUnit = new ObservableProperty<Physics.UnitE>()
            {
                Content = Physics.UnitE.Unknown
            };
            protected VMBasicInstrument _vm;

            private ObservableCollection<MSetPoint.Mapping> _mappings = new ObservableCollection<MSetPoint.Mapping>();

            /// <summary>
            /// Every write, even of the same value, raises the change notice and forces Status back
            /// to Valid.
            /// </summary>
            public double SetPt
            {
                get { return _setPt; }
                set
                {
                    _setPt = value; RaisePropertyChanged(nameof(SetPt));
                    Status = (int)StateE.Valid;
                }
            }

            private double _setPt = double.MinValue;

            /// <summary>
            /// Resets Status the same way as SetPt; these two setters do not keep SetPt and SetPtSI
            /// in step, only SetValue and SetValueInSI do.
            /// </summary>
            public double SetPtSI
            {
                get { return _setPtSI; }
                set
                {
                    _setPtSI = value; RaisePropertyChanged(nameof(SetPtSI));
                    Status = (int)StateE.Valid;
                }
            }

            private double _setPtSI = double.MinValue;


            public enum StateE
            {
                Warning = 0,
                Invalid = 1,
                Valid = 2
            }

            private int _status;
            public int Status
            {
                get { return _status; }
                // Private setter, so outside code changes the status only through the SetPt and
                // SetPtSI setters or the UpdateStatus overloads.
                private set
                {
                    _status = value; RaisePropertyChanged(nameof(Status));
                }
            }

            /// <summary>
            /// Placeholder row with minimum values until the view model has a row for SetPtKey; the
            /// getter swaps in the real row the first time it differs and announces the change.
            /// </summary>
            private ReadValuesSingleLine _setPtDataRow = new ReadValuesSingleLine(double.MinValue, double.MinValue, 0);
            public ReadValuesSingleLine SetPtDataRow
            {
                get
                {
                    // Without a view model there is no row source, so bindings get null rather
                    // than the placeholder.
                    if (_vm == null) return null;
                    ReadValuesSingleLine rv = _vm.GetReadValueSingleLine(SetPtKey);
                    // A lookup that returns null keeps the last cached row instead of replacing
                    // it.
                    if (rv != null && _setPtDataRow != rv)
                    {
                        _setPtDataRow = rv;
                        RaisePropertyChanged(nameof(SetPtDataRow));
                    }
                    return _setPtDataRow;
                }
            }

            private ReadValuesSingleLine _actualValueDataRow = new ReadValuesSingleLine(double.MinValue, double.MinValue, 0);
            public ReadValuesSingleLine ActualValueDataRow
            {
                get
                {
                    if (_vm == null) return null;
                    ReadValuesSingleLine rv = _vm.GetReadValueSingleLine(ActualValueKey);
                    if (rv != null && _actualValueDataRow != rv)
                    {
                        _actualValueDataRow = rv;
                        RaisePropertyChanged(nameof(ActualValueDataRow));
                    }
                    return _actualValueDataRow;
                }
            }

            public class Mapping : ObservableClass
            {
                /// <summary>
                /// Builds a new two-item list on every call, so a caller can change its copy
                /// without affecting other callers.
                /// </summary>
                public static ObservableCollection<GeneratorTools.SetPoint.Mapping> GetOnOffSelection()
                {
                    return new ObservableCollection<GeneratorTools.SetPoint.Mapping>()
                    {
                        new Mapping() {Label = "On", Value = 1},
                        new Mapping() {Label = "Off", Value = 0}
                    };
                }

                private string _label = "";
                public string Label
                {
                    get { return _label; }
                    set
                    {
                        if (value == _label)
                            return;
                        _label = value;
                        RaisePropertyChanged(nameof(Label));
                    }
                }

                private object _value = "";
                public object Value
                {
                    get { return _value; }
                    set
                    {
                        if (value == _value)
                            return;
                        _value = value;
                        RaisePropertyChanged(nameof(Value));
                    }
                }
            }


            public delegate void SetPointChangedEventHandler(object sender, SetPointChangedEventArgs e);
            public event SetPointChangedEventHandler SetPointChangedEvent;
            private void OnSetPointChanged()
            {
                if (SetPointChangedEvent != null)
                {
                    SetPointChangedEvent(this, new SetPointChangedEventArgs(this));
                }
            }

            public class SetPointChangedEventArgs : EventArgs
            {
                public SetPoint ModifiedSetPoint { get; set; }

                public SetPointChangedEventArgs(SetPoint modifiedSetPoint)
                {
                    ModifiedSetPoint = modifiedSetPoint;
                }
            }


            /// <summary>
            /// SetPt and SetPtSI both start at setPt with no unit conversion, and the default -999
            /// counts as unset for UpdateStatus. If the view model already has a row for SetPtKey
            /// that differs from the placeholder, SetValue adopts its Actual value and Unit, read
            /// through the SetPtDataRow getter, which fetches and caches the row again.
            /// </summary>
            public SetPoint(VMBasicInstrument vm, Enum setPtKey, Enum actualValueKey, double setPt = -999, ObservableCollection<MSetPoint.Mapping> mapping = null)
            {
                _vm = vm;
                _vm.GetEvents().NewValues += SetPoint_NewValues;
                SetPtKey = setPtKey;
                ActualValueKey = actualValueKey;
                SetPt = setPt;
                SetPtSI = setPt;
                _mappings = mapping;

                if (_vm != null)
                {
                    ReadValuesSingleLine rv = _vm.GetReadValueSingleLine(SetPtKey);
                    if (rv != null && _setPtDataRow != rv)
                    {
                        SetValue(SetPtDataRow.Actual, SetPtDataRow.Unit);
                    }
                }
            }

            /// <summary>
            /// Same sequence as the other constructor, after first storing the limits and the
            /// integer flag.
            /// </summary>
            public SetPoint(VMBasicInstrument vm, Enum setPtKey, Enum actualValueKey,
                double limitMin, double limitMax, bool isInteger, double setPt = -999, ObservableCollection<MSetPoint.Mapping> mapping = null)
            {
                LimitMin = limitMin;
                LimitMax = limitMax;
                IsInteger = isInteger;
                _vm = vm;
                _vm.GetEvents().NewValues += SetPoint_NewValues;
                SetPtKey = setPtKey;
                ActualValueKey = actualValueKey;
                SetPt = setPt;
                SetPtSI = setPt;
                _mappings = mapping;

                if (_vm != null)
                {
                    ReadValuesSingleLine rv = _vm.GetReadValueSingleLine(SetPtKey);
                    if (rv != null && _setPtDataRow != rv)
                    {
                        SetValue(SetPtDataRow.Actual, SetPtDataRow.Unit);
                    }
                }
            }

            /// <summary>
            /// Runs when the view model reports new values; re-announcing ActualValueDataRow makes
            /// bindings call its getter, which is what refreshes the cached row.
            /// </summary>
            private void SetPoint_NewValues(object sender, EventArgs args)
            {
                RaisePropertyChanged(nameof(MappedSetPt));
                RaisePropertyChanged(nameof(MappedActualValue));
                RaisePropertyChanged(nameof(ActualValueDataRow));
            }

            /// <summary>
            /// Compares the instrument's SI value with SetPtSI to six significant digits. A SetPt
            /// below -900 counts as unset, so the instrument value is adopted first: with the
            /// default -999 and an instrument value of 3.5, SetValueInSI(3.5) makes SetPtSI 3.5 and
            /// the comparison yields Valid.
            /// </summary>
            public void UpdateStatus(double instrumentSetPointInSI)
            {
                if (SetPt < -900)
                {
                    SetValueInSI(instrumentSetPointInSI);
                }
                Status = Compare.HasMinimalDifferenceBySignDigits(instrumentSetPointInSI, SetPtSI, 6) ? (int)StateE.Valid : (int)StateE.Invalid;
            }

            public void UpdateStatus(StateE state)
            {
                Status = (int)state;
            }

            public void UpdateStatus(bool isIdentical)
            {
                Status = isIdentical ? (int)StateE.Valid : (int)StateE.Invalid;
            }

            /// <summary>
            /// Stores the converter enum's underlying number directly, so what Status means here
            /// follows that enum's numbering.
            /// </summary>
            public void UpdateStatus(IntToImageConverter.ReportRowImage status)
            {
                Status = (int)status;
            }


        }


        /// <summary>
        /// Set point tied to an operating mode; its constructor goes through the base constructor
        /// that takes no limits or mappings.
        /// </summary>
        public class ControlSetPoint : SetPoint
        {
            private Enum _mode;
            public Enum Mode
            {
                get
                {
                    return _mode;
                }
                set
                {
                    _mode = value;
                    RaisePropertyChanged(nameof(Mode));
                    RaisePropertyChanged(nameof(ModeAsTranslatedString));
                    RaisePropertyChanged("Label");
                }
            }
            public string ModeAsTranslatedString
            {
                get
                {
                    // Uses the enum member's name as the key for the StaticLanguage text lookup.
                    return StaticLanguage.GetText(_mode.ToString());
                }
            }

            public ControlSetPoint(VMBasicInstrument vm, Enum setPtKey, Enum actualValueKey, Enum mode, double setPt = -999)
                : base(vm, setPtKey, actualValueKey, setPt)
            {
                _mode = mode;
            }

            /// <summary>
            /// The copy shares the view model and keys, so it subscribes its own NewValues handler;
            /// its set point starts at the -999 default, not at this instance's value.
            /// </summary>
            public ControlSetPoint Copy()
            {
                return new ControlSetPoint(this._vm, this.SetPtKey, this.ActualValueKey, this._mode);
            }
        }

    }
}
