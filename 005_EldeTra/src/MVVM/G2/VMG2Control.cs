/*
 * Presents a G2 generator's readings and setpoints to a WPF view and sends user changes back to
 * the MG2Reader it wraps. Live values come from the reader's DV view model, looked up by
 * InstrumentG2Key name, while setpoints are read and written through the reader's *User
 * properties. Each NewValues event from the reader's data refreshes the run state text and raises
 * change notices so bound readings and units are re-read. Commands open a value dialog or a
 * confirmation box and write only confirmed input to the reader. The selected control mode decides
 * which reading, unit and setpoint key the control fields use.
 */
using EldeTra.instruments;
using EldeTra.MVVM._Lib;
using EldeTra.MVVM.Instruments.Basic;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Language;
using DRASATIX.WPF.Tools.Physics;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DRASATIX.WPF.Tools.UserControls.WindowValueInput;

namespace EldeTra.MVVM.G2
{
    public class VMG2Control : ObservableClass
    {
        /// <summary>
        /// Public so the view can hand it to the profiler. It is assigned in the constructor after
        /// the first ControlMode assignment, so it is still null while that assignment runs.
        /// </summary>
        public MG2Reader g2reader;
        /// <summary>
        /// The reader's DV view model; every live reading and unit property searches its AllValues
        /// by key.
        /// </summary>
        private EldeTra.MVVM.Basic.VMBasicInstrument baseVM;

        /// <summary>
        /// Holds one entry per G2ControlModes value in enum order, filled in the constructor; the
        /// ControlMode getter searches this list.
        /// </summary>
        public ObservableCollection<ControlModeItem> Modes {get; set;} = new ObservableCollection<ControlModeItem>();

        /// <summary>
        /// Pairs a control mode with its translated label so a selector can show text while binding
        /// the enum value.
        /// </summary>
        public class ControlModeItem
        {
            public MG2Reader.G2ControlModes ControlMode { get; set; }
            public string Label { get; set; }
        }

        // Language Specific
        private string _textSetpoint;
        public string TextSetpoint
        {
            get { return _textSetpoint; }
            set
            {
                _textSetpoint = value;
                RaisePropertyChanged("TextSetpoint");
            }
        }

        private string _textActual;
        public string TextActual
        {
            get { return _textActual; }
            set
            {
                _textActual = value;
                RaisePropertyChanged("TextActual");
            }
        }

        private string _textControl;
        public string TextControl
        {
            // The getter ignores _textControl and returns the reader's current mode name, so text
            // written through the setter is stored and announced but not returned.
            get { return g2reader.G2ControlMode.ToString(); }
            set
            {
                _textControl = value;
                RaisePropertyChanged("TextControl");
            }
        }

        private string _textSaturatorTemp;
        public string TextSaturatorTemp
        {
            get { return _textSaturatorTemp; }
            set
            {
                _textSaturatorTemp = value;
                RaisePropertyChanged("TextSaturatorTemp");
            }
        }

        private string _textFlowrate;
        public string TextFlowrate
        {
            get { return _textFlowrate; }
            set
            {
                _textFlowrate = value;
                RaisePropertyChanged("TextFlowrate");
            }
        }

        private string _textRunState;
        public string TextRunState
        {
            get { return _textRunState; }
            set
            {
                _textRunState = value;
                RaisePropertyChanged("TextRunState");
            }
        }

        private string _action;
        public string Action
        {
            get { return _action; }
            set
            {
                _action = value;
                RaisePropertyChanged("Action");
            }
        }

        // Status string
        private string _status;
        public string Status
        {
            get { return _status; }
            set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }

        // G2 Saturator Temperature
        private string _satTemperatureSetPt;
        public string SatTemperatureSetPt
        {
            get { return _satTemperatureSetPt; }
            set
            {
                _satTemperatureSetPt = value;
                RaisePropertyChanged("SatTemperatureSetPt");
            }
        }

        public string SatTemperature
        {
            // Single throws when AllValues has no entry, or more than one, with the SATFLUIDTEMP
            // key; every key lookup below behaves the same way.
            get { return baseVM.AllValues.Single(i => i.Key == InstrumentG2Key.SATFLUIDTEMP.ToString()).AvgString; }
        }

        public string SatTemperatureUnit
        {
            get
            {
                // Turns the entry's unit enum name into its abbreviation through LanguageMan.
                Physics.UnitE enu = baseVM.AllValues.Single(i => i.Key == InstrumentG2Key.SATFLUIDTEMP.ToString()).Unit;
                return LanguageMan.Instance.GetAbbreviation(enu.ToString());
            }
        }

        // G2 Flow
        private string _flowSetPt;
        public string FlowSetPt
        {
            get { return _flowSetPt; }
            set
            {
                _flowSetPt = value;
                RaisePropertyChanged("FlowSetPt");
            }
        }

        public string Flow
        {
            get { return baseVM.AllValues.Single(i => i.Key == InstrumentG2Key.FLOWRATE.ToString()).AvgString; }
        }

        public string FlowUnit
        {
            get
            {
                Physics.UnitE enu = baseVM.AllValues.Single(i => i.Key == InstrumentG2Key.FLOWRATE.ToString()).Unit;
                return LanguageMan.Instance.GetAbbreviation(enu.ToString());
            }
        }

        // G2 Control
        private string _controlSetPt;
        public string ControlSetPt
        {
            get { return _controlSetPt; }
            set
            {
                _controlSetPt = value;
                RaisePropertyChanged("ControlSetPt");
            }
        }

        /// <summary>
        /// Shows the average of the reading that matches the current mode, e.g. RH2 mode shows the
        /// RH2 entry's AvgString; a mode not listed gives a dash.
        /// </summary>
        public string ControlActual
        {
            get
            {
                switch (g2reader.G2ControlMode)
                {
                    case MG2Reader.G2ControlModes.ControlModeDP:
                        return baseVM.AllValues.Single(i => i.Key == InstrumentG2Key.DEWPOINT.ToString()).AvgString;

                    case MG2Reader.G2ControlModes.ControlModeFP:
                        return baseVM.AllValues.Single(i => i.Key == InstrumentG2Key.FROSTPOINT.ToString()).AvgString;

                    case MG2Reader.G2ControlModes.ControlModeRH1:
                        return baseVM.AllValues.Single(i => i.Key == InstrumentG2Key.RH1.ToString()).AvgString;

                    case MG2Reader.G2ControlModes.ControlModeRH2:
                        return baseVM.AllValues.Single(i => i.Key == InstrumentG2Key.RH2.ToString()).AvgString;

                    case MG2Reader.G2ControlModes.ControlModeRH3:
                        return baseVM.AllValues.Single(i => i.Key == InstrumentG2Key.RH3.ToString()).AvgString;

                    default:
                        return "-";
                }
            }
        }

        public string ControlUnit
        {
            get
            {
                // Modes not listed in the switch leave enu at Unknown.
                Physics.UnitE enu = Physics.UnitE.Unknown;
                switch (g2reader.G2ControlMode)
                {
                    case MG2Reader.G2ControlModes.ControlModeDP:
                        enu = baseVM.AllValues.Single(i => i.Key == InstrumentG2Key.DEWPOINT.ToString()).Unit;
                        break;

                    case MG2Reader.G2ControlModes.ControlModeFP:
                        enu = baseVM.AllValues.Single(i => i.Key == InstrumentG2Key.FROSTPOINT.ToString()).Unit;
                        break;

                    case MG2Reader.G2ControlModes.ControlModeRH1:
                        enu = baseVM.AllValues.Single(i => i.Key == InstrumentG2Key.RH1.ToString()).Unit;
                        break;

                    case MG2Reader.G2ControlModes.ControlModeRH2:
                        enu = baseVM.AllValues.Single(i => i.Key == InstrumentG2Key.RH2.ToString()).Unit;
                        break;

                    case MG2Reader.G2ControlModes.ControlModeRH3:
                        enu = baseVM.AllValues.Single(i => i.Key == InstrumentG2Key.RH3.ToString()).Unit;
                        break;
                }
                // The dash is returned only when enu's underlying value is 0; any other unit name
                // is turned into an abbreviation.
                return enu == 0 ? "-" : LanguageMan.Instance.GetAbbreviation(enu.ToString());
            }
        }

        public ObservableCollection<string> ControlModesX { get; set; }

        public ControlModeItem ControlMode
        {
            get
            {
                // Returns null when no item in Modes holds the reader's current mode.
                return Modes.FirstOrDefault(i => i.ControlMode == g2reader.G2ControlMode);
            }
            set
            {
                // Lets the assignment made in the constructor before g2reader is set return
                // without touching the reader.
                if (g2reader == null) return;
                // Re-selecting the current mode returns here, so the user setpoint is not reset.
                if (g2reader.G2ControlMode == value.ControlMode) return;
                g2reader.G2ControlMode = value.ControlMode;

                // A mode change resets the user setpoint to double.MinValue and pushes its
                // two-decimal text to the bound field, so the previous mode's setpoint is not
                // shown under the new one.
                g2reader.ControlSetPtUser = double.MinValue;
                ControlSetPt = g2reader.ControlSetPtUser.ToString("f2");
                RaisePropertyChanged("ControlSetPt");

                // Unit, label and actual reading all depend on the mode, so each is re-announced.
                RaisePropertyChanged("ControlMode");
                RaisePropertyChanged("ControlUnit");
                RaisePropertyChanged("TextControl");
                RaisePropertyChanged("ControlActual");

                Console.WriteLine("ControlMode Changed To " + value?.ToString());
            }
        }

        public VMG2Control(MG2Reader r)
        {
            // Modes must be filled before the ControlMode assignment below. g2reader and baseVM
            // must be set before the event subscription, because the handler reads through both.
            foreach (MG2Reader.G2ControlModes m in Enum.GetValues(typeof(MG2Reader.G2ControlModes)))
                Modes.Add(new ControlModeItem { ControlMode = m, Label = StaticLanguage.GetText(m.ToString()) });


            ControlMode = Modes[0];

            g2reader = r;
            baseVM = r.DV;
            Language();

            // From here on, every batch of new data from the reader runs Data_NewValues.
            g2reader.Data.NewValues += Data_NewValues;

            CreateSetControlSetpointCommand();
            CreateSetSaturatorTemperatureCommand();
            CreateSetFlowrateCommand();
            CreateSetRunStateCommand();
        }

        private void Data_NewValues(object sender, EventArgs args)
        {
            // The RUN reading in SI units is truncated to int, e.g. 1.0 gives 1, which means Stop
            // and Running. A value other than 0, 1 or 3 leaves Action and Status as they were.
            switch ((int)g2reader.Data.GetValueInUnitSI(InstrumentG2Key.RUN.ToString()))
            {
                case 3:
                    Action = "Start";
                    Status = "ShutDown";
                    break;

                case 0:
                    Action = "Start";
                    Status = "Stopped";
                    break;

                case 1:
                    Action = "Stop";
                    Status = "Running";
                    break;
            }

            // Readings are computed in their getters, so only change notices are needed. Setpoints
            // are copied as two-decimal text, e.g. 21.456 becomes 21.46.
            RaisePropertyChanged("SatTemperature");
            RaisePropertyChanged("SatTemperatureUnit");
            SatTemperatureSetPt = g2reader.SatTemperatureSetPtUser.ToString("f2");

            RaisePropertyChanged("Flow");
            RaisePropertyChanged("FlowUnit");
            FlowSetPt = g2reader.FlowSetPtUser.ToString("f2");

            RaisePropertyChanged("ControlActual");
            RaisePropertyChanged("ControlUnit");
            ControlSetPt = g2reader.ControlSetPtUser.ToString("f2");
            // Re-announced so the selection follows the reader's current mode even when it was
            // changed outside this view model.
            RaisePropertyChanged("ControlMode");
        }

        private void Language()
        {
            // Fixed English captions for the view.
            TextSetpoint = "Setpoint";
            TextActual = "Actual";
            TextControl = "Dewpoint";
            TextSaturatorTemp = "Saturator Temp";
            TextFlowrate = "Flowrate";
            TextRunState = "Run State";
        }

        public RelayCommand SetControlSetpointCommand { get; set; }
        private void CreateSetControlSetpointCommand()
        {
            SetControlSetpointCommand = new RelayCommand(ExecutedSetControlSetpointCommand, CanExecuteSetControlSetpointCommand);
        }
        private void ExecutedSetControlSetpointCommand()
        {
            // The setter dialog takes the unit from DPSET for temperature modes and from the
            // matching RH key for humidity modes, and allows the full double range.
            VMValueSetter vm = new VMValueSetter("Control Setpoint", g2reader.ControlSetPtUser, g2reader.Data.GetUnitUser(ControlUnitKey()), double.MinValue, double.MaxValue, false, "0.00");
            // The reader's setpoint changes only when the dialog reports confirmation; otherwise
            // it keeps its value.
            if (VMValueSetter.ExecuteValueSetter(vm))
            {
                g2reader.ControlSetPtUser = vm.Value.Content;
            }
        }
        private bool CanExecuteSetControlSetpointCommand()
        {
            // Always enabled, like the other three commands.
            return true;
        }
        private string ControlUnitKey()
        {
            // Humidity modes take their unit from the matching RH key; dewpoint, frostpoint and
            // any other mode fall through to DPSET.
            switch (g2reader.G2ControlMode)
            {
                case MG2Reader.G2ControlModes.ControlModeRH1:
                    return InstrumentG2Key.RH1.ToString();
                case MG2Reader.G2ControlModes.ControlModeRH2:
                    return InstrumentG2Key.RH2.ToString();
                case MG2Reader.G2ControlModes.ControlModeRH3:
                    return InstrumentG2Key.RH3.ToString();
                default:
                    return InstrumentG2Key.DPSET.ToString();
            }
        }

        public RelayCommand SetSaturatorTemperatureCommand { get; set; }
        private void CreateSetSaturatorTemperatureCommand()
        {
            SetSaturatorTemperatureCommand = new RelayCommand(ExecutedSetSaturatorTemperatureCommand, CanExecuteSetSaturatorTemperatureCommand);
        }
        private void ExecutedSetSaturatorTemperatureCommand()
        {
            // The dialog's unit comes from the measured SATFLUIDTEMP entry, and a confirmed result
            // goes to the saturator user setpoint.
            VMValueSetter vm = new VMValueSetter("Saturator Temperature", g2reader.SatTemperatureSetPtUser, g2reader.Data.GetUnitUser(InstrumentG2Key.SATFLUIDTEMP.ToString()), double.MinValue, double.MaxValue, false, "0.00");
            if (VMValueSetter.ExecuteValueSetter(vm))
            {
                g2reader.SatTemperatureSetPtUser = vm.Value.Content;
            }
        }
        private bool CanExecuteSetSaturatorTemperatureCommand()
        {
            return true;
        }

        public RelayCommand SetFlowrateCommand { get; set; }
        private void CreateSetFlowrateCommand()
        {
            SetFlowrateCommand = new RelayCommand(ExecutedSetFlowrateCommand, CanExecuteSetFlowrateCommand);
        }
        private void ExecutedSetFlowrateCommand()
        {
            // The dialog takes its unit from the FLOWSET key, whereas the Flow display reads the
            // FLOWRATE entry.
            VMValueSetter vm = new VMValueSetter("Flow", g2reader.FlowSetPtUser, g2reader.Data.GetUnitUser(InstrumentG2Key.FLOWSET.ToString()), double.MinValue, double.MaxValue, false, "0.00");
            if (VMValueSetter.ExecuteValueSetter(vm))
            {
                g2reader.FlowSetPtUser = vm.Value.Content;
            }
        }
        private bool CanExecuteSetFlowrateCommand()
        {
            return true;
        }

        public RelayCommand SetRunStateCommand { get; set; }
        private void CreateSetRunStateCommand()
        {
            SetRunStateCommand = new RelayCommand(ExecutedSetRunStateCommand, CanExecuteSetRunStateCommand);
        }
        private void ExecutedSetRunStateCommand()
        {
            // Action is set by Data_NewValues. Until the first data arrives it is null, so a click
            // takes the stop branch and asks for confirmation.
            if (Action == "Start")
                g2reader.StartGenerator();
            else
            {
                // Stopping needs a Yes in a Windows Forms message box; any other answer leaves the
                // generator running.
                System.Windows.Forms.DialogResult r = System.Windows.Forms.MessageBox.Show("Stop Generator?", "Confirm", System.Windows.Forms.MessageBoxButtons.YesNo);
                if (r == System.Windows.Forms.DialogResult.Yes)
                    g2reader.StopGenerator();
            }
        }
        private bool CanExecuteSetRunStateCommand()
        {
            return true;
        }

        public ObservableCollection<string> ControlModes
        {
            get
            {
                // Each read builds a new list of translated mode names in enum order; the setter
                // discards whatever it is given.
                _controlModes = new ObservableCollection<string>();
                foreach (string s in Enum.GetNames(typeof(MG2Reader.G2ControlModes)))
                {
                    _controlModes.Add(StaticLanguage.GetText(s));
                }
                return _controlModes;
            }
            set
            {
            }
        }
        private ObservableCollection<string> _controlModes;
    }
}
