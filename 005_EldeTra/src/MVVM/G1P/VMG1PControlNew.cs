/*
 * Presents a humidity generator reader (MG1PReaderNew) as bindable WPF state. The constructor
 * builds one SetPoint per humidity quantity and per operating setting, plus the selectable control
 * modes, and subscribes to the reader's NewValues event. Each update runs Sync to fill setpoints
 * not yet loaded, then a start/stop handshake, then a check of the instrument's control mode
 * against the local one, then status updates for every setpoint. User edits go back through
 * SetPtCommand or SetPointChangedEvent to G1PReader.SendSetPt. _initiateAction, RunStatus and
 * IsActionChangeAllowed are shared between the run-state command and the update handler.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using EldeTra.instruments;
using EldeTra.MVVM._Lib;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using EldeTra.MVVM.Instruments.Generator;
using static EldeTra.MVVM.Instruments.Generator.GeneratorTools;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Language;
using DRASATIX.WPF.Tools.Physics;
using Gecko.Lib; // FormatDouble
using EldeTra.lib; // HumidityCalc
using DRASATIX.PCL.Tools.Math; // Compare
using DRASATIX.WPF.Tools.UserControls.WindowValueInput;


namespace EldeTra.MVVM.G1P
{
    /// <summary>
    /// Properties notify through ObservableClass.RaisePropertyChanged with the property name as a
    /// literal string, so renaming a property means renaming that string as well.
    /// </summary>
    public class VMG1PControlNew : ObservableClass
    {
        public MG1PReaderNew G1PReader { get; private set; }
        /// <summary>
        /// Taken from reader.DV and passed to every SetPoint and ControlSetPoint built in the
        /// constructor.
        /// </summary>
        private VMBasicInstrument baseVM;

        private StatusE _status;
        public StatusE Status
        {
            get { return _status; }
            set
            {
                _status = value; RaisePropertyChanged("Status");
            }
        }

        /// <summary>
        /// Only two values are assigned here: 1 while a start or stop request waits for
        /// confirmation, and 2 once the instrument state is settled.
        /// </summary>
        private int _runStatus;
        public int RunStatus
        {
            get { return _runStatus; }
            set { _runStatus = value; RaisePropertyChanged("RunStatus"); }
        }

        /// <summary>
        /// Holds the humidity setpoint that is currently active. Data_NewValues maps its SetPtKey
        /// back to a control mode to compare with the instrument's mode, so it must hold one of the
        /// eight humidity setpoint objects below.
        /// </summary>
        private SetPoint _variableSetPoint;
        public SetPoint VariableSetPoint
        {
            get { return _variableSetPoint; }
            set { _variableSetPoint = value; RaisePropertyChanged("VariableSetPoint"); }
        }

        /// <summary>
        /// The eight humidity setpoints subscribe to SetPointChangedEvent in the constructor. The
        /// five settings setpoints from Use2PressureSetPoint on do not, so their edits reach the
        /// reader only through SetPtCommand.
        /// </summary>
        public SetPoint RH3SetPoint { get; set; }
        public SetPoint RH2SetPoint { get; set; }
        public SetPoint RH1SetPoint { get; set; }
        public SetPoint SatPressureSetPoint { get; set; }
        public SetPoint MixingRatioSetPoint { get; set; }
        public SetPoint PercentVolumeSetPoint { get; set; }
        public SetPoint DewpointSetPoint { get; set; }
        public SetPoint FrostpointSetPoint { get; set; }
        public SetPoint Use2PressureSetPoint { get; set; }
        public SetPoint PreSatTemperatureSetPoint { get; set; }
        public SetPoint SatTemperatureSetPoint { get; set; }
        public SetPoint FlowSetPoint { get; set; }
        public SetPoint UseFlowCorrectionSetPoint { get; set; }
                      
        /// <summary>
        /// Does a linear search of Modes by key and returns null when the key was never added. For
        /// example, RH2SET on a non-G2 reader finds nothing, and neither does PercentVolumeSetPt,
        /// which the constructor does not add.
        /// </summary>
        private ControlSetPoint GetMode(G1PKey key)
        {
            return Modes.FirstOrDefault(m => ((G1PKey)m.SetPtKey) == key);
        }

        private ControlSetPoint _controlMode;
        /// <summary>
        /// Assigning a mode makes the matching setpoint object VariableSetPoint and loads its value
        /// from the reader data. A null mode, or a key with no case, leaves VariableSetPoint
        /// unchanged but still stores the value and raises the notification.
        /// </summary>
        public ControlSetPoint ControlMode
        {
            get { return _controlMode; }
            set
            {
                _controlMode = value;

                G1PReader.Data.GetValueInUnitSI(G1PKey.TSSET.ToString());
                G1PReader.Data.GetValueInUnitSI(G1PKey.PSPIDSETPT.ToString());
                G1PReader.Data.GetValueInUnitSI(G1PKey.CHAMBERPRESSURE.ToString());
                double dp = G1PReader.Data.GetValueInUnitSI(G1PKey.DPSET.ToString());
                double fp = G1PReader.Data.GetValueInUnitSI(G1PKey.FPSET.ToString());
                // The nullable cast lets a null mode fall through the switch without matching any
                // case, instead of throwing on _controlMode.SetPtKey.
                switch (_controlMode == null ? (G1PKey?)null : (G1PKey)_controlMode.SetPtKey)
                {
                    case G1PKey.RH3SET:
                        {
                            VariableSetPoint = RH3SetPoint;
                            VariableSetPoint.SetValueInSI(
                                G1PReader.Data.GetValueInUnitSI(G1PKey.RH3SET.ToString()), Physics.UnitE.DimensionlessInPercent);
                            break;
                        }
                    case G1PKey.RH2SET:
                        {
                            VariableSetPoint = RH2SetPoint;
                            VariableSetPoint.SetValueInSI(
                                G1PReader.Data.GetValueInUnitSI(G1PKey.RH2SET.ToString()), Physics.UnitE.DimensionlessInPercent);
                            break;
                        }
                    case G1PKey.RH1SET:
                        {
                            VariableSetPoint = RH1SetPoint;
                            VariableSetPoint.SetValueInSI(
                                G1PReader.Data.GetValueInUnitSI(G1PKey.RH1SET.ToString()), Physics.UnitE.DimensionlessInPercent);
                            break;
                        }
                    case G1PKey.PSPIDSETPT:
                        {
                            VariableSetPoint = SatPressureSetPoint;
                            VariableSetPoint.SetValueInSI(
                                G1PReader.Data.GetValueInUnitSI(G1PKey.PSPIDSETPT.ToString()),
                                Physics.UnitE.DimensionlessInPercent);
                            break;
                        }
                    case G1PKey.MixingRatioSetPt:
                        {
                            VariableSetPoint = MixingRatioSetPoint;
                            VariableSetPoint.SetValueInSI(
                                G1PReader.Data.GetValueInUnitSI(G1PKey.MixingRatioSetPt.ToString()),
                                Physics.UnitE.DimensionlessInPercent);
                            break;
                        }
                    case G1PKey.PercentVolumeSetPt:
                        {
                            VariableSetPoint = PercentVolumeSetPoint;
                            VariableSetPoint.SetValueInSI(
                                G1PReader.Data.GetValueInUnitSI(G1PKey.PercentVolumeSetPt.ToString()),
                                Physics.UnitE.DimensionlessInPercent);
                            break;
                        }
                    case G1PKey.DPSET:
                        {
                            VariableSetPoint = DewpointSetPoint;
                            VariableSetPoint.SetValueInSI(dp, Physics.UnitE.DimensionlessInPercent);
                            break;
                        }
                    case G1PKey.FPSET:
                        {
                            VariableSetPoint = FrostpointSetPoint;
                            VariableSetPoint.SetValueInSI(fp, Physics.UnitE.DimensionlessInPercent);
                            break;
                        }
                }
                // Raised after VariableSetPoint has been switched, so bindings see the new mode
                // and its matching setpoint together.
                RaisePropertyChanged("ControlMode");
                Console.WriteLine("ControlMode Changed To " + _controlMode);
            }
        }
        public IProfilerData PData { get; set; }

        /// <summary>
        /// Receives the new language key on every LanguageMan change, which gives bindings a
        /// property to react to.
        /// </summary>
        public ObservableProperty<string> LanguageChanged { get; set; } = new ObservableProperty<string>() { Content = "" };
        /// <summary>
        /// False while a start or stop request is pending. Data_NewValues sets it back to true once
        /// the RUN reading confirms the request, and a forced Sync also sets it to true.
        /// </summary>
        public ObservableProperty<bool> IsActionChangeAllowed { get; set; } = new ObservableProperty<bool>() { Content = false };

        /// <summary>
        /// UserData holds the action the run button will perform next. ExecutedSetRunStateCommand
        /// reads it to choose between starting and stopping.
        /// </summary>
        public LngTxtProperty<ActionE> LngTxtAction { get; set; } = new LngTxtProperty<ActionE>() { UserData = ActionE.Start };

        public ObservableCollection<ControlSetPoint> Modes { get; set; } = new ObservableCollection<ControlSetPoint>();

        /// <summary>
        /// Status is produced by casting the RUN reading to int, so any integer can appear. The
        /// code below only tests for Running, and every other value counts as not running.
        /// </summary>
        public enum StatusE
        {
            Stopped = 0,
            Running = 1,
            Shutdown = 3,
        }
       
        /// <summary>
        /// Makes the first NewValues event end with a forced Sync.
        /// </summary>
        private bool _firstRun = true;

        /// <summary>
        /// The order matters here. G1PReader and all setpoints must exist before ControlMode is
        /// assigned, because its setter reads G1PReader.Data and assigns setpoint objects to
        /// VariableSetPoint.
        /// </summary>
        public VMG1PControlNew(MG1PReaderNew reader)
        {
            // copy properties from reader
            PData = reader.PData;
            SyncCommand = new RelayCommand(ExecuteSyncCommand);
            SetPtCommand = new RelayCommand<SetPoint>(ExecutedSetPtCommand, CanExecuteSetPtCommand);
            SetRunStateCommand = new RelayCommand(ExecutedSetRunStateCommand, CanExecuteSetRunStateCommand);

            baseVM = reader.DV;
            G1PReader = reader;
            
            RH3SetPoint = new SetPoint(baseVM, G1PKey.RH3SET, G1PKey.RH3, -999);
            RH3SetPoint.SetPointChangedEvent += SetPointChangedEvent;
            RH2SetPoint = new SetPoint(baseVM, G1PKey.RH2SET, G1PKey.RH2, -999);
            RH2SetPoint.SetPointChangedEvent += SetPointChangedEvent;
            RH1SetPoint = new SetPoint(baseVM, G1PKey.RH1SET, G1PKey.RH1, -999);
            RH1SetPoint.SetPointChangedEvent += SetPointChangedEvent;
            SatPressureSetPoint = new SetPoint(baseVM, G1PKey.PSPIDSETPT, G1PKey.SATPRESSURE, -999);
            SatPressureSetPoint.SetPointChangedEvent += SetPointChangedEvent;
            MixingRatioSetPoint = new SetPoint(baseVM, G1PKey.MixingRatioSetPt, G1PKey.MixingRatio, -999);
            MixingRatioSetPoint.SetPointChangedEvent += SetPointChangedEvent;
            PercentVolumeSetPoint = new SetPoint(baseVM, G1PKey.PercentVolumeSetPt, G1PKey.PercentVolume, -999);
            PercentVolumeSetPoint.SetPointChangedEvent += SetPointChangedEvent;
            DewpointSetPoint = new SetPoint(baseVM, G1PKey.DPSET, G1PKey.DEWPOINT, -999);
            DewpointSetPoint.SetPointChangedEvent += SetPointChangedEvent;
            FrostpointSetPoint = new SetPoint(baseVM, G1PKey.FPSET, G1PKey.FROSTPOINT, -999);
            FrostpointSetPoint.SetPointChangedEvent += SetPointChangedEvent;

            // This is only a starting value; the ControlMode assignment below replaces it with
            // FrostpointSetPoint.
            VariableSetPoint = RH1SetPoint;

            // Use2Pressure and UseFlowCorrection use the longer constructor overload with the
            // extra arguments 0, 1 and true. Like the other setpoints, they get -999 as the last
            // argument, which is below the -900 threshold Sync uses to detect values not yet
            // loaded.
            Use2PressureSetPoint = new SetPoint(baseVM, G1PKey.SetPtUse2Pressure, G1PKey.SetPtUse2Pressure, 0, 1, true, -999);
            PreSatTemperatureSetPoint = new SetPoint(baseVM, G1PKey.SetPtPreSatTemp, G1PKey.PRESATTEMP, -999);
            SatTemperatureSetPoint = new SetPoint(baseVM, G1PKey.TSSET, G1PKey.SATFLUIDTEMP, -999);
            FlowSetPoint = new SetPoint(baseVM, G1PKey.FLOWSET, G1PKey.FLOWRATE, -999);
            UseFlowCorrectionSetPoint = new SetPoint(baseVM, G1PKey.SetPtUseFlowCorrection, G1PKey.SetPtUseFlowCorrection, 0, 1, true, -999);

            // RH1 is always offered, while RH2 and RH3 are offered only for the G2 subtype.
            // Entries appear in this order in anything bound to Modes.
            Modes.Add(new ControlSetPoint(baseVM, G1PKey.RH1SET, G1PKey.RH1, MG1PReaderNew.G1PControlModes.ControlModeRH1, -999));
            if (reader.SubType == MG1PReaderNew.SubTypeE.G2)
            {
                Modes.Add(new ControlSetPoint(baseVM, G1PKey.RH2SET, G1PKey.RH2, MG1PReaderNew.G1PControlModes.ControlModeRH2, -999));
                Modes.Add(new ControlSetPoint(baseVM, G1PKey.RH3SET, G1PKey.RH3, MG1PReaderNew.G1PControlModes.ControlModeRH3, -999));
            }
            // The dew and frost point modes use CalcDewPoint and CalcFrostPoint as their second
            // key, whereas DewpointSetPoint and FrostpointSetPoint use DEWPOINT and FROSTPOINT.
            Modes.Add(new ControlSetPoint(baseVM, G1PKey.DPSET, G1PKey.CalcDewPoint, MG1PReaderNew.G1PControlModes.ControlModeDP, -999));
            Modes.Add(new ControlSetPoint(baseVM, G1PKey.FPSET, G1PKey.CalcFrostPoint, MG1PReaderNew.G1PControlModes.ControlModeFP, -999));
            Modes.Add(new ControlSetPoint(baseVM, G1PKey.PSPIDSETPT, G1PKey.SATPRESSURE, MG1PReaderNew.G1PControlModes.ControlModeSP, -999));
            Modes.Add(new ControlSetPoint(baseVM, G1PKey.MixingRatioSetPt, G1PKey.MixingRatio, MG1PReaderNew.G1PControlModes.ControlModeMixingRatio, -999));

            // FPSET is added in every case above, so this lookup finds an entry. Sync later
            // replaces the mode with the one the instrument reports.
            ControlMode = GetMode(G1PKey.FPSET);

            // Subscribing only after setup means Data_NewValues finds the setpoints and Modes
            // already filled.
            G1PReader.Data.NewValues += Data_NewValues;

            LanguageMan.Instance.Register("Start");
            LanguageMan.Instance.Register("Stop");

            // The button starts with the "Start" text and ActionE.Start until the first forced
            // Sync reads the real run state.
            LanguageMan.Instance.BindProperty("Start", LngTxtAction);

            LanguageMan.Instance.SaveLanguage("");

            LanguageMan.Instance.LanguageChangedEvent += LanguageChangedEvent;
        }

        private void ExecuteSyncCommand()
        {
            Sync(true);
        }



        /// <summary>
        /// Raised by the eight humidity setpoints. The setpoint is marked red and its SI value is
        /// sent right away. It keeps that mark until Data_NewValues calls UpdateStatus with the
        /// instrument's reading.
        /// </summary>
        private void SetPointChangedEvent(object sender, SetPoint.SetPointChangedEventArgs e)
        {
            e.ModifiedSetPoint.UpdateStatus(IntToImageConverter.ReportRowImage.Red);
            G1PReader.SendSetPt((G1PKey)e.ModifiedSetPoint.SetPtKey, e.ModifiedSetPoint.SetPtSI);
        }

        private void LanguageChangedEvent(object sender, LanguageMan.LanguageChangedEventArgs e)
        {
            // Only stores the key; bindings on LanguageChanged do the refresh.
            LanguageChanged.Content = e.LanguageKey;
        }
        /// <summary>
        /// Sync internal values with G1P
        /// </summary>
        private void Sync(bool force = false)
        {
            // This block runs when forced or while VariableSetPoint still holds a placeholder. For
            // example, a SetPt of -999 satisfies -999 <= -900 and triggers a reload. It reloads
            // the run state, cancels any pending action, reloads the humidity setpoints and adopts
            // the instrument's control mode.
            if (force || VariableSetPoint.SetPt <= -900)
            {
                // The SI reading is truncated by the int cast, so 1.0 becomes Running and 0.0
                // becomes Stopped.
                Status = (StatusE)(int)G1PReader.Data.GetValueInUnitSI(G1PKey.RUN.ToString());

                // A reload discards any pending start or stop request and re-enables the button,
                // because the label below is rebuilt from the actual status.
                _initiateAction = ActionE.Idle;
                IsActionChangeAllowed.Content = true;
                RunStatus = 2;

                if (Status == StatusE.Running)
                {
                    LanguageMan.Instance.BindProperty("Stop", LngTxtAction, ActionE.Stop);
                }
                else if (Status != StatusE.Running)
                {
                    LanguageMan.Instance.BindProperty("Start", LngTxtAction, ActionE.Start);
                }

                // Each value is read in SI and passed along with the user unit of the same key, so
                // the setpoint can store SI and display in the user's unit.
                double value = G1PReader.Data.GetValueInUnitSI(G1PKey.RH1SET.ToString());
                Physics.UnitE unit = G1PReader.Data.GetUnitUser(G1PKey.RH1SET.ToString());
                RH1SetPoint.SetValueInSI(value, unit);

                // RH2 and RH3 are read only for G2, which matches the Modes list built in the
                // constructor.
                if (G1PReader.SubType == MG1PReaderNew.SubTypeE.G2)
                {
                    value = G1PReader.Data.GetValueInUnitSI(G1PKey.RH2SET.ToString());
                    unit = G1PReader.Data.GetUnitUser(G1PKey.RH2SET.ToString());
                    RH2SetPoint.SetValueInSI(value, unit);

                    value = G1PReader.Data.GetValueInUnitSI(G1PKey.RH3SET.ToString());
                    unit = G1PReader.Data.GetUnitUser(G1PKey.RH3SET.ToString());
                    RH3SetPoint.SetValueInSI(value, unit);
                }

                value = G1PReader.Data.GetValueInUnitSI(G1PKey.PSPIDSETPT.ToString());
                unit = G1PReader.Data.GetUnitUser(G1PKey.PSPIDSETPT.ToString());
                SatPressureSetPoint.SetValueInSI(value, unit);

                value = G1PReader.Data.GetValueInUnitSI(G1PKey.DPSET.ToString());
                unit = G1PReader.Data.GetUnitUser(G1PKey.DPSET.ToString());
                DewpointSetPoint.SetValueInSI(value, unit);

                value = G1PReader.Data.GetValueInUnitSI(G1PKey.FPSET.ToString());
                unit = G1PReader.Data.GetUnitUser(G1PKey.FPSET.ToString());
                FrostpointSetPoint.SetValueInSI(value, unit);

                // ctrlMode starts as the reader's mode and is overridden when the instrument
                // reports SP while the local selection is dew point, frost point, mixing ratio or
                // percent volume. For example, reader ControlModeSP with local dew point mode
                // gives ControlModeDP, so DewpointSetPoint stays selected instead of
                // SatPressureSetPoint.
                MG1PReaderNew.G1PControlModes ctrlMode= G1PReader._controlMode;
                // in case of change between PV/MR to Sat. Press. --> SP to adjust on measured pressure
                if ((ctrlMode == MG1PReaderNew.G1PControlModes.ControlModeSP) && (ControlMode == GetMode(G1PKey.DPSET)))
                {
                    ctrlMode = MG1PReaderNew.G1PControlModes.ControlModeDP;
                }
                else if ((ctrlMode == MG1PReaderNew.G1PControlModes.ControlModeSP) && (ControlMode == GetMode(G1PKey.FPSET)))
                {
                    ctrlMode = MG1PReaderNew.G1PControlModes.ControlModeFP;
                }
                else if ((ctrlMode == MG1PReaderNew.G1PControlModes.ControlModeSP) && (ControlMode == GetMode(G1PKey.MixingRatioSetPt)))
                {
                    ctrlMode = MG1PReaderNew.G1PControlModes.ControlModeMixingRatio;
                }
                else if ((ctrlMode == MG1PReaderNew.G1PControlModes.ControlModeSP) && (ControlMode == GetMode(G1PKey.PercentVolumeSetPt)))
                {
                    ctrlMode = MG1PReaderNew.G1PControlModes.ControlModePercentVolume;
                }

                // Each case sets VariableSetPoint and then ControlMode, and the ControlMode setter
                // assigns the same object again and reloads its value. When GetMode finds no
                // entry, ControlMode becomes null and VariableSetPoint keeps the value set just
                // before. Unknown and any other unlisted mode leave both unchanged.
                switch (ctrlMode)
                {
                    case MG1PReaderNew.G1PControlModes.ControlModeRH1:
                        {
                            VariableSetPoint = RH1SetPoint;
                            ControlMode = GetMode(G1PKey.RH1SET);
                            break;
                        }
                    case MG1PReaderNew.G1PControlModes.ControlModeRH2:
                        {
                            VariableSetPoint = RH2SetPoint;
                            ControlMode = GetMode(G1PKey.RH2SET);
                            break;
                        }
                    case MG1PReaderNew.G1PControlModes.ControlModeRH3:
                        {
                            VariableSetPoint = RH3SetPoint;
                            ControlMode = GetMode(G1PKey.RH3SET);
                            break;
                        }
                    case MG1PReaderNew.G1PControlModes.ControlModeDP:
                        {
                            VariableSetPoint = DewpointSetPoint;
                            ControlMode = GetMode(G1PKey.DPSET);
                            break;
                        }
                    case MG1PReaderNew.G1PControlModes.ControlModeFP:
                        {
                            VariableSetPoint = FrostpointSetPoint;
                            ControlMode = GetMode(G1PKey.FPSET);
                            break;
                        }
                    case MG1PReaderNew.G1PControlModes.ControlModeSP:
                        {
                            VariableSetPoint = SatPressureSetPoint;
                            ControlMode = GetMode(G1PKey.PSPIDSETPT);
                            break;
                        }
                    case MG1PReaderNew.G1PControlModes.ControlModeMixingRatio:
                        {
                            VariableSetPoint = MixingRatioSetPoint;
                            ControlMode = GetMode(G1PKey.MixingRatioSetPt);
                            break;
                        }
                    case MG1PReaderNew.G1PControlModes.ControlModePercentVolume:
                        {
                            VariableSetPoint = PercentVolumeSetPoint;
                            ControlMode = GetMode(G1PKey.PercentVolumeSetPt);
                            break;
                        }
                }
            }

            // Each settings setpoint is checked on its own, so one reading that is still missing
            // does not hold back the others.
            if (force || Use2PressureSetPoint.SetPt <= -900)
            {
                double get = G1PReader.Data.GetValueInUnitSI(G1PKey.SetPtUse2Pressure.ToString());
                Physics.UnitE getUnit = G1PReader.Data.GetUnitUser(G1PKey.SetPtUse2Pressure.ToString());
                Use2PressureSetPoint.SetValueInSI(get, getUnit);
            }

            if (force || PreSatTemperatureSetPoint.SetPt <= -900)
            {
                double get = G1PReader.Data.GetValueInUnitSI(G1PKey.SetPtPreSatTemp.ToString());
                Physics.UnitE getUnit = G1PReader.Data.GetUnitUser(G1PKey.SetPtPreSatTemp.ToString());
                PreSatTemperatureSetPoint.SetValueInSI(get, getUnit);
            }

            if (force || SatTemperatureSetPoint.SetPt <= -900)
            {
                double unit = G1PReader.Data.GetValueInUnitSI(G1PKey.TSSET.ToString());
                Physics.UnitE val = G1PReader.Data.GetUnitUser(G1PKey.TSSET.ToString());
                SatTemperatureSetPoint.SetValueInSI(unit, val);
            }

            if (force || FlowSetPoint.SetPt <= -900)
            {
                double get = G1PReader.Data.GetValueInUnitSI(G1PKey.FLOWSET.ToString());
                Physics.UnitE getUnit = G1PReader.Data.GetUnitUser(G1PKey.FLOWSET.ToString());
                FlowSetPoint.SetValueInSI(get, getUnit);
            }

            if (force || UseFlowCorrectionSetPoint.SetPt <= -900)
            {
                double get = G1PReader.Data.GetValueInUnitSI(G1PKey.SetPtUseFlowCorrection.ToString());
                Physics.UnitE getUnit = G1PReader.Data.GetUnitUser(G1PKey.SetPtUseFlowCorrection.ToString());
                UseFlowCorrectionSetPoint.SetValueInSI(get, getUnit);
            }

            // This runs only while the variable setpoint still holds the placeholder, so frost
            // point is selected only when no real value was read.
            if (VariableSetPoint.SetPt <= -900)
            {
                VariableSetPoint = FrostpointSetPoint;
                ControlMode = GetMode(G1PKey.FPSET);
            }
        }

        /// <summary>
        /// Start and Stop serve two purposes: the button's next action in LngTxtAction and the
        /// pending request in _initiateAction. Idle is only ever stored in _initiateAction.
        /// </summary>
        public enum ActionE
        {
            Start = 0,
            Stop = 1,
            Idle = 2
        }

        /// <summary>
        /// Set by ExecutedSetRunStateCommand. It is cleared to Idle by Data_NewValues once RUN
        /// confirms the request, or by a forced Sync.
        /// </summary>
        private ActionE _initiateAction = ActionE.Idle;

        /// <summary>
        /// Handles each data update from the reader. Sync(false) first fills any values still
        /// missing. Then the run-state handshake runs, then the instrument's mode is compared with
        /// the local mode, and then every setpoint gets a status update.
        /// </summary>
        private void Data_NewValues(object sender, EventArgs args)
        {
            Sync(false);

            Status = (StatusE)(int)G1PReader.Data.GetValueInUnitSI(G1PKey.RUN.ToString());
          
            // Handshake example: pressing Start sets _initiateAction to Start and RunStatus to 1.
            // If RUN reads 1 at the next update, the button switches to Stop, RunStatus becomes 2
            // and the action goes back to Idle. While RUN still reads 0, the last branch keeps the
            // button disabled with RunStatus 1.
            if ((_initiateAction == ActionE.Start) && (Status == StatusE.Running))
            {
                LanguageMan.Instance.BindProperty("Stop", LngTxtAction, ActionE.Stop);
                IsActionChangeAllowed.Content = true;
                RunStatus = 2;
                _initiateAction = ActionE.Idle;
            }
            else if ((_initiateAction == ActionE.Stop) && (Status != StatusE.Running))
            {
                LanguageMan.Instance.BindProperty("Start", LngTxtAction, ActionE.Start);
                IsActionChangeAllowed.Content = true;
                RunStatus = 2;
                _initiateAction = ActionE.Idle;
            }
            else if (_initiateAction != ActionE.Idle)
            {
                IsActionChangeAllowed.Content = false;
                RunStatus = 1;
            }

            MG1PReaderNew.G1PControlModes mode = G1PReader._controlMode;

            MG1PReaderNew.G1PControlModes localMode 
                = MG1PReaderNew.G1PControlModes.Unknown;

            // Translates the active setpoint's key into the reader's control mode enum so the two
            // can be compared. Any key without a case leaves localMode as Unknown.
            switch ((G1PKey)VariableSetPoint.SetPtKey)
            {
                case G1PKey.RH1SET:
                    {
                        localMode = MG1PReaderNew.G1PControlModes.ControlModeRH1;
                        break;
                    }
                case G1PKey.RH2SET:
                    {
                        localMode = MG1PReaderNew.G1PControlModes.ControlModeRH2;
                        break;
                    }
                case G1PKey.RH3SET:
                    {
                        localMode = MG1PReaderNew.G1PControlModes.ControlModeRH3;
                        break;
                    }
                case G1PKey.PSPIDSETPT:
                    {
                        localMode = MG1PReaderNew.G1PControlModes.ControlModeSP;
                        break;
                    }
                case G1PKey.DPSET:
                    {
                        localMode = MG1PReaderNew.G1PControlModes.ControlModeDP;
                        break;
                    }
                case G1PKey.FPSET:
                    {
                        localMode = MG1PReaderNew.G1PControlModes.ControlModeFP;
                        break;
                    }
                case G1PKey.MixingRatioSetPt:
                    {
                        localMode = MG1PReaderNew.G1PControlModes.ControlModeMixingRatio;
                        break;
                    }
                case G1PKey.PercentVolumeSetPt:
                    {
                        localMode = MG1PReaderNew.G1PControlModes.ControlModePercentVolume;
                        break;
                    }
            }

            double gv = double.MaxValue;

            // A mismatch raises a warning on the active setpoint, except for the pairs that Sync
            // also treats as matching: the instrument in SP with the local mode DP, FP or mixing
            // ratio.
            if (mode != localMode)
            {
                //if settings is not the same
                if ((mode == MG1PReaderNew.G1PControlModes.ControlModeSP &&
                     localMode == MG1PReaderNew.G1PControlModes.ControlModeFP) ||
                    (mode == MG1PReaderNew.G1PControlModes.ControlModeSP &&
                     localMode == MG1PReaderNew.G1PControlModes.ControlModeDP)
                    || (mode == MG1PReaderNew.G1PControlModes.ControlModeSP && localMode == MG1PReaderNew.G1PControlModes.ControlModeMixingRatio))
                //Case 1 Saturation Pressure and Set Pressure
                {
                    //do nothing
                }
                else
                {
                    VariableSetPoint.UpdateStatus(SetPoint.StateE.Warning);
                }
            }
            // When the modes agree, UpdateStatus receives the instrument's current value for the
            // same key that the active setpoint controls.
            if (mode == localMode)
            {
                gv = G1PReader.Data.GetValueInUnitSI(VariableSetPoint.SetPtKey.ToString());
                VariableSetPoint.UpdateStatus(gv);
            }
            else if ((mode == MG1PReaderNew.G1PControlModes.ControlModeSP &&
                      localMode == MG1PReaderNew.G1PControlModes.ControlModeFP)
                     || (mode == MG1PReaderNew.G1PControlModes.ControlModeSP &&
                         localMode == MG1PReaderNew.G1PControlModes.ControlModeDP)
                     || (mode == MG1PReaderNew.G1PControlModes.ControlModeSP &&
                         localMode == MG1PReaderNew.G1PControlModes.ControlModeMixingRatio))
            {
                // In the SP-compatible case, the instrument's saturation pressure setpoint in
                // machine units is checked against the locally kept value using
                // Compare.HasMinimalDifferenceBySignDigits with 4 digits. If the local value is 0
                // or below, it is first seeded with spAct, so that first comparison is between
                // identical values.
                double spAct = G1PReader.Data.GetValueInUnitMachine(G1PKey.PSPIDSETPT.ToString());

                if (G1PReader.SetPtSatPressInUnitMachineLocal <= 0)
                    G1PReader.SetPtSatPressInUnitMachineLocal = spAct;
                VariableSetPoint.
                    UpdateStatus(Compare.HasMinimalDifferenceBySignDigits(spAct, G1PReader.SetPtSatPressInUnitMachineLocal, 4));
            }
            // The settings setpoints are checked on every update, whatever the control mode.
            gv = G1PReader.Data.GetValueInUnitSI(G1PKey.SetPtUse2Pressure.ToString());
            Use2PressureSetPoint.UpdateStatus(gv);

            gv = G1PReader.Data.GetValueInUnitSI(G1PKey.SetPtPreSatTemp.ToString());
            PreSatTemperatureSetPoint.UpdateStatus(gv);
            gv = G1PReader.Data.GetValueInUnitSI(G1PKey.TSSET.ToString());
            SatTemperatureSetPoint.UpdateStatus(gv);
            gv = G1PReader.Data.GetValueInUnitSI(G1PKey.FLOWSET.ToString());
            FlowSetPoint.UpdateStatus(gv);
            gv = G1PReader.Data.GetValueInUnitSI(G1PKey.SetPtUseFlowCorrection.ToString());
            UseFlowCorrectionSetPoint.UpdateStatus(gv);

            // Sync(false) only reloads values still at or below -900. The forced Sync on the first
            // update loads every setpoint and the run state from the instrument once real data
            // exists.
            if (_firstRun)
            {
                Sync(true);
                _firstRun = false;
            }
        }

        public RelayCommand SyncCommand { get; set; }

        public RelayCommand<SetPoint> SetPtCommand { get; set; }
        private bool CanExecuteSetPtCommand(SetPoint setPoint)
        {
            return true;
        }
        /// <summary>
        /// Opens the value dialog, prefilled with the current SetPt, the user unit and the
        /// setpoint's limits. After confirmation, the limit check, local update and send run on a
        /// worker thread, and the red status is set after the await.
        /// </summary>
        private async void ExecutedSetPtCommand(SetPoint setPoint)
        {
            var vmValueSetter
                = new VMValueSetter(setPoint.SetPtKey.ToString(), setPoint.SetPt,
                    G1PReader.Data.GetUnitUser(setPoint.SetPtKey.ToString()),
                setPoint.LimitMin, setPoint.LimitMax, setPoint.IsInteger, "0.00");

            if (VMValueSetter.ExecuteValueSetter(vmValueSetter))
            {
                await Task.Run(() =>
                {
                    // A false result leaves the setpoint unchanged and sends nothing to the
                    // reader.
                    if (!CheckLimits(vmValueSetter.Value.Content, vmValueSetter.ValueUnit.Content, setPoint)) return;

                    // The value is stored in the unit chosen in the dialog, and SendSetPt then
                    // receives the SI value, so the reader always gets SI.
                    setPoint.SetValue(vmValueSetter.Value.Content, vmValueSetter.ValueUnit.Content);
                   
                    G1PReader.SendSetPt((G1PKey)setPoint.SetPtKey, setPoint.SetPtSI);
                });
                
                setPoint.UpdateStatus(IntToImageConverter.ReportRowImage.Red);
            }
        }
        /// <summary>
        /// Only mixing ratio setpoints are checked, and every other key returns true. The new ratio
        /// is converted to SI and turned into an enhanced saturation pressure at TSSET, with the
        /// TSSET value passed through CtoK. Adding 5% must not exceed REGULATEDPRESSURE. Example:
        /// 2000 Pa becomes 2100 Pa, which is rejected against 2050 Pa.
        /// </summary>
        private bool CheckLimits(double newValue, Physics.UnitE unit, SetPoint setPt)
        {
            bool success = true;
            double temperature = double.MinValue;
            switch ((G1PKey) setPt.SetPtKey)
            {
                case G1PKey.MixingRatioSetPt:
                {
                    double newMixRatioSI = Physics.UnitMan.Instance.ToSI(newValue, unit);
                    temperature = G1PReader.Data.GetValueInUnitSI(G1PKey.TSSET.ToString());
                    double satPressEnh = HumidityCalc.MixingRatioToSatPressureWithEnh(newMixRatioSI,
                        HumidityCalc.CtoK(temperature), 0.000001);
                    double generatorPressure = G1PReader.Data.GetValueInUnitSI(G1PKey.REGULATEDPRESSURE.ToString());
                    double overShoot = satPressEnh * 1.05;
                    if (overShoot > generatorPressure)
                    {
                        // this will be good enough. the function is not defined at 
                        // this temperature so it's approximately the maxiumum value 
                        // we can reach
                        string limitMr = (HumidityCalc.ppmvWithEnh(temperature, generatorPressure * 0.95))
                            .FormatDouble(6);
                        string calcOverShoot = overShoot.FormatDouble(6);
                        string genPress = generatorPressure.FormatDouble(6);
                        MessageBox.Show(
                            $@"Calculated saturation pressure + 5% exeeds input pressure! {Environment.NewLine}" +
                            $@"{calcOverShoot} Pa > {genPress} Pa{Environment.NewLine}" +
                            $@"Limit for mixed ratio: {limitMr}{Environment.NewLine}" +
                            "To reach desired mixed ratio please adjust saturation temperature",
                            "G1P: Saturation pressure limit", 
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                        success = false;
                    }
                        
                    break;
                }
            }

            return success;
        }


        /// <summary>
        /// Runs the same test as the mixing ratio branch of CheckLimits, but with a margin supplied
        /// by the caller and without any message. Example: with a saturation pressure of 1000 Pa
        /// and limit 1.05, 1050 Pa exceeds an input of 1040 Pa, so it returns false.
        /// </summary>
        private bool CheckMixedRatioLimit(double mixedRatioSetInSI, double satTempInUnitSI, double inputPressureInSI, double limit=1.05)
        {
            bool retval = true;
            double satPress =
                    HumidityCalc.MixingRatioToSatPressureWithEnh(mixedRatioSetInSI,
                        HumidityCalc.CtoK(satTempInUnitSI), 0.000001);
            if (satPress * limit > inputPressureInSI)
                retval = false;

            return retval;
        }
        public RelayCommand SetRunStateCommand { get; set; }
        private bool CanExecuteSetRunStateCommand()
        {
            return true;
        }
        /// <summary>
        /// State is set before Task.Run so the button is disabled at once, while the reader call
        /// runs on a worker thread. The label is not changed here; Data_NewValues swaps it once RUN
        /// confirms the new state.
        /// </summary>
        private async void ExecutedSetRunStateCommand()
        {
            if (LngTxtAction.UserData == ActionE.Start)
            {
                _initiateAction = ActionE.Start;
                RunStatus = 1;
                IsActionChangeAllowed.Content = false;
                await Task.Run(() => { G1PReader.StartGenerator(); });
            }
            else
            {
                // Only stopping asks for confirmation. Answering No leaves every piece of state
                // untouched.
                if (MessageBox.Show("Stop Generator?", "Confirm", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                    return;
                _initiateAction = ActionE.Stop;
                RunStatus = 1;
                IsActionChangeAllowed.Content = false;
                await Task.Run(() =>
                {
                    _initiateAction = ActionE.Stop;
                    G1PReader.StopGenerator();
                });
            }
        }

    }
}
