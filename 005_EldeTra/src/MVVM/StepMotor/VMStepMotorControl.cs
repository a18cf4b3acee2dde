/*
 * View model for a step-motor generator panel that exposes captions, formatted set points and the
 * selectable control modes of an MStepMotorReader to WPF bindings. The constructor fills Modes
 * from the reader's control-mode enum, attaches the reader, sets the captions and subscribes to
 * Data.NewValues. The NewValues handler raises change notifications again and rewrites the
 * set-point strings. Choosing a ControlMode writes the mode into the reader and resets its control
 * set point. The run-state command starts the generator or, after confirmation, stops it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

using DRASATIX.WPF.Tools.Command;

using EldeTra.MVVM.Basic;

namespace EldeTra.MVVM.StepMotor
{
    public class VMStepMotorControl : ObservableClass
    {
        /// <summary>
        /// Public field that the view reads to build its profiler view model; it stays null until
        /// the constructor assigns it.
        /// </summary>
        public MStepMotorReader StepMotorreader;

        private VMBasicInstrument baseVM;

        private string _textSetpoint;
        public string TextSetpoint
        {
            get => _textSetpoint;
            set
            {
                _textSetpoint = value;
                RaisePropertyChanged(nameof(TextSetpoint));
            }
        }

        private string _textActual;
        public string TextActual
        {
            get => _textActual;
            set
            {
                _textActual = value;
                RaisePropertyChanged(nameof(TextActual));
            }
        }

        private string _textControl;
        public string TextControl
        {
            // The getter ignores _textControl and always shows the reader's current control mode,
            // so assigning this property only raises a change notification.
            get => StepMotorreader.StepMotorControlMode.ToString();
            set
            {
                _textControl = value;
                RaisePropertyChanged(nameof(TextControl));
            }
        }

        private string _textSaturatorTemp;
        public string TextSaturatorTemp
        {
            get => _textSaturatorTemp;
            set
            {
                _textSaturatorTemp = value;
                RaisePropertyChanged(nameof(TextSaturatorTemp));
            }
        }

        private string _textFlowrate;
        public string TextFlowrate
        {
            get => _textFlowrate;
            set
            {
                _textFlowrate = value;
                RaisePropertyChanged(nameof(TextFlowrate));
            }
        }

        private string _textRunState;
        public string TextRunState
        {
            get => _textRunState;
            set
            {
                _textRunState = value;
                RaisePropertyChanged(nameof(TextRunState));
            }
        }

        private string _action;
        public string Action
        {
            get => _action;
            set
            {
                _action = value;
                RaisePropertyChanged(nameof(Action));
            }
        }

        private string _status;
        public string Status
        {
            get => _status;
            set
            {
                _status = value;
                RaisePropertyChanged(nameof(Status));
            }
        }

        private string _satTemperatureSetPt;
        public string SatTemperatureSetPt
        {
            get => _satTemperatureSetPt;
            set
            {
                _satTemperatureSetPt = value;
                RaisePropertyChanged(nameof(SatTemperatureSetPt));
            }
        }

        public string SatTemperature => "xxxxxxxxxxxxxx";

        public string SatTemperatureUnit => "xxxxxxxxxxxxxx";

        private string _flowSetPt;
        public string FlowSetPt
        {
            get => _flowSetPt;
            set
            {
                _flowSetPt = value;
                RaisePropertyChanged(nameof(FlowSetPt));
            }
        }

        public string Flow => "xxxxxxxxxxxxxx";

        public string FlowUnit => "xxxxxxxxxxxxxx";

        private string _controlSetPt;
        public string ControlSetPt
        {
            get => _controlSetPt;
            set
            {
                _controlSetPt = value;
                RaisePropertyChanged(nameof(ControlSetPt));
            }
        }

        public string ControlActual
        {
            get
            {
                return "-";
            }
        }

        public string ControlUnit => "-";

        public ObservableCollection<string> ControlModesX { get; set; }

        public ControlModeItem ControlMode
        {
            // Returns the Modes entry matching the reader's mode, or null if no entry matches.
            get => Modes.FirstOrDefault(i => i.ControlMode == StepMotorreader.StepMotorControlMode);
            set
            {
                // Ignored while no reader is attached or when the mode is unchanged, so selecting
                // the same item again does not reset the set point.
                if (StepMotorreader is null) return;
                if (StepMotorreader.StepMotorControlMode == value.ControlMode) return;

                StepMotorreader.StepMotorControlMode = value.ControlMode;

                // A mode change resets the user control set point to double.MinValue, and its "f2"
                // text is pushed into ControlSetPt so the display follows.
                StepMotorreader.ControlSetPtUser = double.MinValue;
                ControlSetPt = StepMotorreader.ControlSetPtUser.ToString("f2");
                RaisePropertyChanged(nameof(ControlSetPt));

                // The ControlMode and TextControl getters read the reader's mode, so bindings must
                // query them again after the change.
                RaisePropertyChanged(nameof(ControlMode));
                RaisePropertyChanged(nameof(ControlUnit));
                RaisePropertyChanged(nameof(TextControl));
                RaisePropertyChanged(nameof(ControlActual));

                Console.WriteLine("ControlMode Changed To "+value?.ToString());
            }
        }

        private ObservableCollection<string> _controlModes;

        public ObservableCollection<string> ControlModes
        {
            get
            {
                // Builds a new collection on every read from the localized text of each enum name;
                // the setter discards whatever is assigned.
                _controlModes = new ObservableCollection<string>();
                foreach (string name in Enum.GetNames(typeof(MStepMotorReader.StepMotorControlModes)))
                {                  
                    _controlModes.Add(_Lib.StaticLanguage.GetText(name));
                }

                return _controlModes;
            }
            set { }
        }


        /// <summary>
        /// Holds one ControlModeItem per enum value, in Enum.GetValues order; the ControlMode
        /// getter and setter work through these items.
        /// </summary>
        public ObservableCollection<ControlModeItem> Modes { get; set; } = new ObservableCollection<ControlModeItem>();

        public VMStepMotorControl(MStepMotorReader r)
        {
            foreach (MStepMotorReader.StepMotorControlModes v in Enum.GetValues(typeof(MStepMotorReader.StepMotorControlModes)))
            {
                Modes.Add(new ControlModeItem
                {
                    ControlMode = v,
                    Label = _Lib.StaticLanguage.GetText(v.ToString())
                });
            }

            // Runs before StepMotorreader is assigned, so the ControlMode setter returns at its
            // null check and the reader's mode is left as it is.
            ControlMode = Modes[0];

            StepMotorreader = r;

            baseVM = r.DV;

            Language();

            // From here on, each NewValues event refreshes the bound values through
            // Data_NewValues.
            StepMotorreader.Data.NewValues += Data_NewValues;

            CreateSetControlSetpointCommand();
            CreateSetSaturatorTemperatureCommand();
            CreateSetFlowrateCommand();
            CreateSetRunStateCommand();
        }

        /// <summary>
        /// Raising notifications makes bindings read the getters again. Set points are formatted
        /// with "f2", e.g. 21.456 becomes "21.46".
        /// </summary>
        private void Data_NewValues(object sender, EventArgs args)
        {
            RaisePropertyChanged(nameof(SatTemperature));
            RaisePropertyChanged(nameof(SatTemperatureUnit));
            SatTemperatureSetPt = StepMotorreader.SatTemperatureSetPtUser.ToString("f2");

            RaisePropertyChanged(nameof(Flow));
            RaisePropertyChanged(nameof(FlowUnit));
            FlowSetPt = StepMotorreader.FlowSetPtUser.ToString("f2");

            RaisePropertyChanged(nameof(ControlActual));
            RaisePropertyChanged(nameof(ControlUnit));
            ControlSetPt = StepMotorreader.ControlSetPtUser.ToString("f2");

            RaisePropertyChanged(nameof(ControlMode));
        }

        private void Language()
        {
            // Captions are fixed English strings set once. The TextControl assignment only
            // notifies, because its getter shows the control mode.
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
            // Each command pairs an execute method with a can-execute method that always returns
            // true, so the bound control stays enabled.
            SetControlSetpointCommand = new RelayCommand(ExecutedSetControlSetpointCommand, CanExecuteSetControlSetpointCommand);
        }

        private void ExecutedSetControlSetpointCommand()
        {
        }

        private bool CanExecuteSetControlSetpointCommand()
        {
            return true;
        }

        public RelayCommand SetSaturatorTemperatureCommand { get; set; }

        private void CreateSetSaturatorTemperatureCommand()
        {
            SetSaturatorTemperatureCommand = new RelayCommand(ExecutedSetSaturatorTemperatureCommand, CanExecuteSetSaturatorTemperatureCommand);
        }

        private void ExecutedSetSaturatorTemperatureCommand()
        {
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
            // Only the exact text "Start" starts the generator. Any other Action, including null,
            // asks for confirmation in a WinForms message box and stops only on Yes.
            if (Action == "Start")
                StepMotorreader.StartGenerator();
            else
            {
                if (System.Windows.Forms.MessageBox.Show("Stop Generator?", "Confirm", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                    StepMotorreader.StopGenerator();
            }
        }

        private bool CanExecuteSetRunStateCommand()
        {
            return true;
        }

        /// <summary>
        /// Pairs a control-mode value with its localized label for the selection list bound to
        /// Modes.
        /// </summary>
        public class ControlModeItem
        {
            public MStepMotorReader.StepMotorControlModes ControlMode { get; set; }
            public string Label { get; set; }
        }
    }


}
