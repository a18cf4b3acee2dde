/*
 * View model that shows the state of a curve generator reader through bindable text properties, a
 * control-mode picker and four commands. The constructor builds Modes from the control-mode enum
 * with localized labels, then attaches the reader and subscribes to its Data.NewValues event. Each
 * event raises change notifications and copies the reader's user setpoints into the setpoint
 * strings with two decimals. Picking an entry through ControlMode writes the mode to the reader
 * and resets its control setpoint. The run-state command starts the generator or, after a Yes/No
 * confirmation, stops it.
 */
namespace EldeTra.MVVM.CurveGenerator
{
    using EldeTra.MVVM.Basic;
    using DRASATIX.WPF.Tools.Command;
    using DRASATIX.WPF.Tools.Physics;
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;

    public class VMCurveGeneratorControl : ObservableClass
    {
        /// <summary>
        /// Public so the view can build its profiler view model from this same reader.
        /// </summary>
        public MCurveGeneratorReader CurveGeneratorreader;
        private VMBasicInstrument baseVM;
        public string TextSetpoint { get => _textSetpoint; set { _textSetpoint = value; RaisePropertyChanged(nameof(TextSetpoint)); } }
        public string TextActual { get => _textActual; set { _textActual = value; RaisePropertyChanged(nameof(TextActual)); } }
        /// <summary>
        /// The getter returns the reader's current mode name, not the backing field, so assigning
        /// this property only raises a change notification.
        /// </summary>
        public string TextControl { get => CurveGeneratorreader.CurveGeneratorControlMode.ToString(); set { _textControl = value; RaisePropertyChanged(nameof(TextControl)); } }
        public string TextSaturatorTemp { get => _textSaturatorTemp; set { _textSaturatorTemp = value; RaisePropertyChanged(nameof(TextSaturatorTemp)); } }
        public string TextFlowrate { get => _textFlowrate; set { _textFlowrate = value; RaisePropertyChanged(nameof(TextFlowrate)); } }
        public string TextRunState { get => _textRunState; set { _textRunState = value; RaisePropertyChanged(nameof(TextRunState)); } }
        public string Action { get => _action; set { _action = value; RaisePropertyChanged(nameof(Action)); } }
        public string Status { get => _status; set { _status = value; RaisePropertyChanged(nameof(Status)); } }

        public string SatTemperatureSetPt { get => _satTemperatureSetPt; set { _satTemperatureSetPt = value; RaisePropertyChanged(nameof(SatTemperatureSetPt)); } }
        public string SatTemperature { get { return "xxxxxxxxxxxxxx"; } }
        public string SatTemperatureUnit { get { return "xxxxxxxxxxxxxx"; } }
        public string FlowSetPt { get => _flowSetPt; set { _flowSetPt = value; RaisePropertyChanged(nameof(FlowSetPt)); } }
        public string Flow { get { return "xxxxxxxxxxxxxx"; } }
        public string FlowUnit { get { return "xxxxxxxxxxxxxx"; } }
        public string ControlSetPt { get => _controlSetPt; set { _controlSetPt = value; RaisePropertyChanged(nameof(ControlSetPt)); } }
        public string ControlActual { get { return "-"; } }
        public string ControlUnit { get { return "-"; } }

        public ObservableCollection<string> ControlModesX { get; set; }
        /// <summary>
        /// Returns the Modes entry whose mode equals the reader's current mode, or null if none
        /// matches.
        /// </summary>
        public ControlModeItem ControlMode
        {
            get
            {
                return Modes.FirstOrDefault(i => i.ControlMode == CurveGeneratorreader.CurveGeneratorControlMode);
            }
            set
            {
                // Returns early while no reader is attached or when the mode is unchanged; once a
                // reader is attached, value must not be null, because value.ControlMode is read
                // here.
                if (CurveGeneratorreader == null || CurveGeneratorreader.CurveGeneratorControlMode == value.ControlMode)
                    return;
                // Picking a new mode writes it to the reader and resets the user setpoint to
                // Double.MinValue.
                CurveGeneratorreader.CurveGeneratorControlMode = value.ControlMode;
                CurveGeneratorreader.ControlSetPtUser = Double.MinValue;
                ControlSetPt = CurveGeneratorreader.ControlSetPtUser.ToString("f2");
                RaisePropertyChanged(nameof(ControlSetPt));
                RaisePropertyChanged(nameof(ControlMode));
                RaisePropertyChanged(nameof(ControlUnit));
                RaisePropertyChanged(nameof(TextControl));
                RaisePropertyChanged(nameof(ControlActual));
                Console.WriteLine("ControlMode Changed To " + value?.ToString());
            }
        }
        /// <summary>
        /// Builds a new collection on every read, holding the localized enum names in the order
        /// Enum.GetNames returns them; the setter discards any assignment.
        /// </summary>
        public ObservableCollection<string> ControlModes
        {
            get
            {
                _controlModes = new();
                var modeNames = Enum.GetNames(typeof(MCurveGeneratorReader.CurveGeneratorControlModes));
                foreach (var s in modeNames)
                {
                    _controlModes.Add(MVVM._Lib.StaticLanguage.GetText(s));
                }
                return _controlModes;
            }
            set { }
        }
        /// <summary>
        /// Filled once by the constructor with one item per enum value; the ControlMode getter
        /// searches it.
        /// </summary>
        public ObservableCollection<ControlModeItem> Modes { get; set; } = new ObservableCollection<ControlModeItem>();

        #region private data
        private string _textSetpoint;
        private string _textActual;
        private string _textControl;
        private string _textSaturatorTemp;
        private string _textFlowrate;
        private string _textRunState;
        private string _action;
        private string _status;
        private string _satTemperatureSetPt;
        private string _flowSetPt;
        private string _controlSetPt;
        private ObservableCollection<string> _controlModes;
        #endregion

        public VMCurveGeneratorControl(MCurveGeneratorReader r)
        {
            // Enum.GetValues lists the modes sorted by their underlying value, so Modes[0] is the
            // mode with the lowest value.
            foreach (var item in Enum.GetValues(typeof(MCurveGeneratorReader.CurveGeneratorControlModes)))
            {
                var modeItem = new ControlModeItem()
                {
                    ControlMode = (MCurveGeneratorReader.CurveGeneratorControlModes)item,
                    Label = MVVM._Lib.StaticLanguage.GetText(item.ToString())
                };
                Modes.Add(modeItem);
            }
            // Runs before the reader is assigned on the next line, so the setter's null check
            // makes this assignment return without changing any reader.
            ControlMode = Modes[0];
            CurveGeneratorreader = r;
            baseVM = r.DV;
            Language();
            // From here on, every new data set from the reader refreshes the bound properties
            // through Data_NewValues.
            CurveGeneratorreader.Data.NewValues += Data_NewValues;
            CreateSetControlSetpointCommand();
            CreateSetSaturatorTemperatureCommand();
            CreateSetFlowrateCommand();
            CreateSetRunStateCommand();
        }

        /// <summary>
        /// Raises notifications for the read-only properties and reformats the three setpoints.
        /// "f2" rounds to two decimals using the current culture, e.g. 23.456 becomes "23.46".
        /// </summary>
        private void Data_NewValues(object sender, EventArgs args)
        {
            RaisePropertyChanged(nameof(SatTemperature));
            RaisePropertyChanged(nameof(SatTemperatureUnit));
            SatTemperatureSetPt = CurveGeneratorreader.SatTemperatureSetPtUser.ToString("f2");
            RaisePropertyChanged(nameof(Flow));
            RaisePropertyChanged(nameof(FlowUnit));
            FlowSetPt = CurveGeneratorreader.FlowSetPtUser.ToString("f2");
            RaisePropertyChanged(nameof(ControlActual));
            RaisePropertyChanged(nameof(ControlUnit));
            ControlSetPt = CurveGeneratorreader.ControlSetPtUser.ToString("f2");
            RaisePropertyChanged(nameof(ControlMode));
        }

        /// <summary>
        /// Sets fixed English captions once at construction.
        /// </summary>
        private void Language()
        {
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
            // Each command pairs an execute method with a can-execute check that returns true.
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
        /// <summary>
        /// An Action text of exactly "Start" starts the generator; any other value, null included,
        /// asks for confirmation and stops the generator only on Yes.
        /// </summary>
        private void ExecutedSetRunStateCommand()
        {
            if (Action == "Start")
            {
                CurveGeneratorreader.StartGenerator();
                return;
            }
            if (System.Windows.Forms.MessageBox.Show("Stop Generator?", "Confirm", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                CurveGeneratorreader.StopGenerator();
        }
        private bool CanExecuteSetRunStateCommand()
        {
            return true;
        }

        /// <summary>
        /// Pairs a control-mode enum value with its localized label for the mode picker.
        /// </summary>
        public class ControlModeItem
        {
            public MCurveGeneratorReader.CurveGeneratorControlModes ControlMode { get; set; }
            public string Label { get; set; }
        }
    }
}
