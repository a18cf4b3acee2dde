/*
 * View model that lets a user watch and drive an instrument reached through an MTS3900Reader: it
 * keeps one SetPoint per controllable quantity, six selectable control modes, and the run/stop
 * button state. Data comes in through the reader's NewValues event, whose handler calls Sync to
 * copy instrument set points into the SetPoint objects, reconciles the run state, and marks each
 * set point's status against what the instrument reports. Data goes out when a set point is
 * edited, which sends it with SendSetPt, or when the run button calls StartGenerator or
 * StopGenerator. _initiateAction is shared by the run command and the NewValues handler: the
 * command records the request and locks the button, and the handler unlocks it once Status
 * matches. The constructor must assign TS3900reader and build the set points before selecting
 * Modes[0], because the ControlMode setter reads both.
 */
using EldeTra.instruments;
using EldeTra.MVVM._Lib;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using static EldeTra.MVVM.Instruments.Generator.GeneratorTools;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Language;
using DRASATIX.WPF.Tools.Physics;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Forms;
using DRASATIX.WPF.Tools.UserControls.WindowValueInput;

namespace EldeTra.MVVM.TS3900
{
    public class VMTS3900Control : ObservableClass
    {
        /// <summary>
        /// Owner passed to every SetPoint and ControlSetPoint built in the constructor; taken from
        /// the reader's DV.
        /// </summary>
        private VMBasicInstrument baseVM;
        private StatusE _status;
        /// <summary>
        /// Only two values are assigned here: 1 while a start or stop request is pending, 2 once
        /// the run state has settled or been re-read.
        /// </summary>
        private int _runStatus;
        private SetPoint _variableSetPoint;
        private ControlSetPoint _controlMode;
        /// <summary>
        /// Pending user action that Data_NewValues waits on. As an enum field it begins as Start,
        /// the zero member, until Sync's first branch or a finished request sets Idle.
        /// </summary>
        private ActionE _initiateAction;

        public MTS3900Reader TS3900reader { get; private set; }

        public StatusE Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
                base.RaisePropertyChanged("Status");
            }
        }

        public int RunStatus
        {
            get
            {
                return _runStatus;
            }
            set
            {
                _runStatus = value;
                base.RaisePropertyChanged("RunStatus");
            }
        }

        /// <summary>
        /// Points at whichever of the six mode-dependent set points matches ControlMode; the change
        /// notification lets the UI rebind to the new object.
        /// </summary>
        public SetPoint VariableSetPoint
        {
            get
            {
                return _variableSetPoint;
            }
            set
            {
                _variableSetPoint = value;
                base.RaisePropertyChanged("VariableSetPoint");
            }
        }

        /// <summary>
        /// Only the first six have SetPointChangedEvent hooked in the constructor;
        /// SatTemperatureSetPoint and FlowSetPoint reach the instrument only through SetPtCommand.
        /// </summary>
        public SetPoint PPMvSetPoint { get; set; }
        public SetPoint PPMwSetPoint { get; set; }
        public SetPoint RHSetPoint { get; set; }
        public SetPoint SatPressureSetPoint { get; set; }
        public SetPoint DewpointSetPoint { get; set; }
        public SetPoint FrostpointSetPoint { get; set; }
        public SetPoint SatTemperatureSetPoint { get; set; }
        public SetPoint FlowSetPoint { get; set; }

        public ControlSetPoint ControlMode
        {
            get
            {
                return _controlMode;
            }
            // Assigning a mode swaps VariableSetPoint to the matching SetPoint and reloads its
            // value from the reader's data in SI units. Sync also assigns this property, so the
            // swap and reload run again there.
            set
            {
                _controlMode = value;
                TS3900reader.Data.GetValueInUnitSI(TS3900Key.SetPtSatTemp.ToString());
                TS3900reader.Data.GetValueInUnitSI(TS3900Key.SetPtSatPress.ToString());
                TS3900reader.Data.GetValueInUnitSI(TS3900Key.TestPress.ToString());
                TS3900reader.Data.GetValueInUnitSI(TS3900Key.SetPtDewPoint.ToString());
                TS3900reader.Data.GetValueInUnitSI(TS3900Key.SetPtFrostPoint.ToString());

                // Keys with no case here, such as SatTemp or Flow, leave VariableSetPoint
                // unchanged while ControlMode still changes.
                switch (_controlMode.SetPtKey)
                {
                    case TS3900Key.SetPtFrostPoint:
                        VariableSetPoint = FrostpointSetPoint;
                        VariableSetPoint.SetValueInSI(TS3900reader.Data.GetValueInUnitSI(TS3900Key.SetPtFrostPoint.ToString()));
                        break;
                    case TS3900Key.SetPtDewPoint:
                        VariableSetPoint = DewpointSetPoint;
                        VariableSetPoint.SetValueInSI(TS3900reader.Data.GetValueInUnitSI(TS3900Key.SetPtDewPoint.ToString()));
                        break;
                    case TS3900Key.SetPtPPMv:
                        VariableSetPoint = PPMvSetPoint;
                        VariableSetPoint.SetValueInSI(TS3900reader.Data.GetValueInUnitSI(TS3900Key.SetPtPPMv.ToString()));
                        break;
                    case TS3900Key.SetPtPPMw:
                        VariableSetPoint = PPMwSetPoint;
                        VariableSetPoint.SetValueInSI(TS3900reader.Data.GetValueInUnitSI(TS3900Key.SetPtPPMw.ToString()));
                        break;
                    case TS3900Key.SetPtRH:
                        VariableSetPoint = RHSetPoint;
                        VariableSetPoint.SetValueInSI(TS3900reader.Data.GetValueInUnitSI(TS3900Key.SetPtRH.ToString()));
                        break;
                    case TS3900Key.SetPtSatPress:
                        VariableSetPoint = SatPressureSetPoint;
                        VariableSetPoint.SetValueInSI(TS3900reader.Data.GetValueInUnitSI(TS3900Key.SetPtSatPress.ToString()));
                        break;
                }
                base.RaisePropertyChanged("ControlMode");
                Console.WriteLine("ControlMode Changed To " + value?.ToString());
            }
        }

        public IProfilerData PData { get; set; }
        public ObservableProperty<string> LanguageChanged { get; set; } = new ObservableProperty<string>() { Content = "" };
        public ObservableProperty<bool> IsActionChangeAllowed { get; set; } = new ObservableProperty<bool>() { Content = false };
        public LngTxtProperty<ActionE> LngTxtAction { get; set; } = new LngTxtProperty<ActionE>() { UserData = ActionE.Start };
        public ObservableCollection<ControlSetPoint> Modes { get; set; } = new ObservableCollection<ControlSetPoint>();

        /// <summary>
        /// Requested run action; Idle means no request is waiting for the instrument to confirm.
        /// </summary>
        public enum ActionE
        {
            Start,
            Stop,
            Idle
        }

        /// <summary>
        /// Values are cast from numbers read from the instrument. A number with no member, such as
        /// 2, still casts and simply compares unequal to Running.
        /// </summary>
        public enum StatusE
        {
            Stopped,
            Running,
            Shutdown = 3
        }

        /// <summary>
        /// Order matters: the reader and set points must exist before ControlMode = Modes[0], and
        /// NewValues is subscribed only after that first selection.
        /// </summary>
        public VMTS3900Control(MTS3900Reader reader)
        {
            PData = reader.PData;

            SyncCommand = new RelayCommand(ExecuteSyncCommand);
            SetPtCommand = new RelayCommand<SetPoint>(ExecutedSetPtCommand, CanExecuteSetPtCommand);
            SetRunStateCommand = new RelayCommand(ExecutedSetRunStateCommand, CanExecuteSetRunStateCommand);

            // Both must be set before any SetPoint is built, since the set points take baseVM and
            // the ControlMode setter reads TS3900reader.Data.
            baseVM = reader.DV;
            TS3900reader = reader;

            PPMvSetPoint = new SetPoint(baseVM, TS3900Key.SetPtPPMv, TS3900Key.PPMv);
            PPMvSetPoint.SetPointChangedEvent += SetPointChangedEvent;
            PPMwSetPoint = new SetPoint(baseVM, TS3900Key.SetPtPPMw, TS3900Key.PPMw);
            PPMwSetPoint.SetPointChangedEvent += SetPointChangedEvent;
            RHSetPoint = new SetPoint(baseVM, TS3900Key.SetPtRH, TS3900Key.RH);
            RHSetPoint.SetPointChangedEvent += SetPointChangedEvent;
            SatPressureSetPoint = new SetPoint(baseVM, TS3900Key.SetPtSatPress, TS3900Key.SatPress);
            SatPressureSetPoint.SetPointChangedEvent += SetPointChangedEvent;
            DewpointSetPoint = new SetPoint(baseVM, TS3900Key.SetPtDewPoint, TS3900Key.DewPoint);
            DewpointSetPoint.SetPointChangedEvent += SetPointChangedEvent;
            FrostpointSetPoint = new SetPoint(baseVM, TS3900Key.SetPtFrostPoint, TS3900Key.FrostPoint);
            FrostpointSetPoint.SetPointChangedEvent += SetPointChangedEvent;
            // Temporary choice; ControlMode = Modes[0] below replaces it with FrostpointSetPoint.
            VariableSetPoint = PPMvSetPoint;

            SatTemperatureSetPoint = new SetPoint(baseVM, TS3900Key.SetPtSatTemp, TS3900Key.SatTemp);
            FlowSetPoint = new SetPoint(baseVM, TS3900Key.SetPtFlow, TS3900Key.Flow);

            // Sync relies on this order when it indexes Modes: 0 frost point, 1 dew point, 2 PPMv,
            // 3 PPMw, 4 RH, 5 saturation pressure.
            Modes.Add(new ControlSetPoint(baseVM, TS3900Key.SetPtFrostPoint, TS3900Key.CalcFrostPoint, MTS3900Reader.TS3900ControlModes.ControlModeFP));
            Modes.Add(new ControlSetPoint(baseVM, TS3900Key.SetPtDewPoint, TS3900Key.CalcDewPoint, MTS3900Reader.TS3900ControlModes.ControlModeDP));
            Modes.Add(new ControlSetPoint(baseVM, TS3900Key.SetPtPPMv, TS3900Key.PPMv, MTS3900Reader.TS3900ControlModes.ControlModePPMv));
            Modes.Add(new ControlSetPoint(baseVM, TS3900Key.SetPtPPMw, TS3900Key.PPMw, MTS3900Reader.TS3900ControlModes.ControlModePPMw));
            Modes.Add(new ControlSetPoint(baseVM, TS3900Key.SetPtRH, TS3900Key.RH, MTS3900Reader.TS3900ControlModes.ControlModeRH));
            Modes.Add(new ControlSetPoint(baseVM, TS3900Key.SetPtSatPress, TS3900Key.SatPress, MTS3900Reader.TS3900ControlModes.ControlModeSP));
            ControlMode = Modes[0];
            // From here on every reader update runs Data_NewValues, and through it a non-forced
            // Sync.
            TS3900reader.Data.NewValues += Data_NewValues;

            // LngTxtAction starts bound to the Start text, which matches its initial UserData of
            // ActionE.Start.
            LanguageMan.Instance.Register("Start");
            LanguageMan.Instance.Register("Stop");
            LanguageMan.Instance.BindProperty("Start", LngTxtAction);
            LanguageMan.Instance.SaveLanguage("", "");
            LanguageMan.Instance.LanguageChangedEvent += LanguageChangedEvent;
        }

        /// <summary>
        /// A user-requested sync always reloads every set point, whatever values they hold.
        /// </summary>
        private void ExecuteSyncCommand()
        {
            Sync(true);
        }

        /// <summary>
        /// Shared by the six variable set points: marks the changed one red until a later status
        /// update, then sends its SI value to the instrument under its set point key.
        /// </summary>
        private void SetPointChangedEvent(object sender, SetPoint.SetPointChangedEventArgs e)
        {
            e.ModifiedSetPoint.UpdateStatus(IntToImageConverter.ReportRowImage.Red);
            TS3900reader.SendSetPt((TS3900Key)e.ModifiedSetPoint.SetPtKey, e.ModifiedSetPoint.SetPtSI);
        }

        /// <summary>
        /// Copying the key into an observable property gives bindings a change to react to when the
        /// UI language switches.
        /// </summary>
        private void LanguageChangedEvent(object sender, LanguageMan.LanguageChangedEventArgs e)
        {
            LanguageChanged.Content = e.LanguageKey;
        }

        /// <summary>
        /// Without force, each block runs only while its set point is at or below -900, so the
        /// instrument's values are copied in until one has been loaded and then left alone.
        /// </summary>
        private void Sync(bool force = false)
        {
            if (force || VariableSetPoint.SetPt <= -900)
            {
                // Re-reading the run state resets the action state machine: any pending request is
                // dropped and the button is unlocked and labelled from the current Status.
                Status = (StatusE)(int)TS3900reader.Data.GetValueInUnitSI(TS3900Key.Status.ToString());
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

                // Each value is loaded together with the user unit from the reader, so the
                // SetPoint can show it in that unit.
                var value = TS3900reader.Data.GetValueInUnitSI(TS3900Key.SetPtFrostPoint.ToString());
                var unit = TS3900reader.Data.GetUnitUser(TS3900Key.SetPtFrostPoint.ToString());
                FrostpointSetPoint.SetValueInSI(value, unit);
                value = TS3900reader.Data.GetValueInUnitSI(TS3900Key.SetPtDewPoint.ToString());
                unit = TS3900reader.Data.GetUnitUser(TS3900Key.SetPtDewPoint.ToString());
                DewpointSetPoint.SetValueInSI(value, unit);
                value = TS3900reader.Data.GetValueInUnitSI(TS3900Key.SetPtPPMv.ToString());
                unit = TS3900reader.Data.GetUnitUser(TS3900Key.SetPtPPMv.ToString());
                PPMvSetPoint.SetValueInSI(value, unit);
                value = TS3900reader.Data.GetValueInUnitSI(TS3900Key.SetPtPPMw.ToString());
                unit = TS3900reader.Data.GetUnitUser(TS3900Key.SetPtPPMw.ToString());
                PPMwSetPoint.SetValueInSI(value, unit);
                value = TS3900reader.Data.GetValueInUnitSI(TS3900Key.SetPtRH.ToString());
                unit = TS3900reader.Data.GetUnitUser(TS3900Key.SetPtRH.ToString());
                RHSetPoint.SetValueInSI(value, unit);
                value = TS3900reader.Data.GetValueInUnitSI(TS3900Key.SetPtSatPress.ToString());
                unit = TS3900reader.Data.GetUnitUser(TS3900Key.SetPtSatPress.ToString());
                SatPressureSetPoint.SetValueInSI(value, unit);
                // Mode number reported by the instrument, cast to the reader's mode enum.
                MTS3900Reader.TS3900ControlModes controlMode = (MTS3900Reader.TS3900ControlModes)(int)TS3900reader.Data.GetValueInUnitSI(TS3900Key.SetPtCtrlMode.ToString());
                // When the instrument reports saturation-pressure mode while frost point or dew
                // point is selected, the current selection is kept. Example: reported SP with
                // ControlMode == Modes[1] becomes DP, so the switch below keeps DewpointSetPoint
                // and Modes[1].
                if (controlMode == MTS3900Reader.TS3900ControlModes.ControlModeSP && ControlMode == Modes[1])
                {
                    controlMode = MTS3900Reader.TS3900ControlModes.ControlModeDP;
                }
                else if (controlMode == MTS3900Reader.TS3900ControlModes.ControlModeSP && ControlMode == Modes[0])
                {
                    controlMode = MTS3900Reader.TS3900ControlModes.ControlModeFP;
                }
                // A reported mode matching no case leaves both VariableSetPoint and ControlMode as
                // they were.
                switch (controlMode)
                {
                    case MTS3900Reader.TS3900ControlModes.ControlModeFP:
                        VariableSetPoint = FrostpointSetPoint;
                        ControlMode = Modes[0];
                        break;
                    case MTS3900Reader.TS3900ControlModes.ControlModeDP:
                        VariableSetPoint = DewpointSetPoint;
                        ControlMode = Modes[1];
                        break;
                    case MTS3900Reader.TS3900ControlModes.ControlModePPMv:
                        VariableSetPoint = PPMvSetPoint;
                        ControlMode = Modes[2];
                        break;
                    case MTS3900Reader.TS3900ControlModes.ControlModePPMw:
                        VariableSetPoint = PPMwSetPoint;
                        ControlMode = Modes[3];
                        break;
                    case MTS3900Reader.TS3900ControlModes.ControlModeRH:
                        VariableSetPoint = RHSetPoint;
                        ControlMode = Modes[4];
                        break;
                    case MTS3900Reader.TS3900ControlModes.ControlModeSP:
                        VariableSetPoint = SatPressureSetPoint;
                        ControlMode = Modes[5];
                        break;
                }
            }

            // Saturation temperature and flow follow the same force-or-at-most-minus-900 rule,
            // independently of the mode set points.
            if (force || SatTemperatureSetPoint.SetPt <= -900)
            {
                var value = TS3900reader.Data.GetValueInUnitSI(TS3900Key.SetPtSatTemp.ToString());
                var unit = TS3900reader.Data.GetUnitUser(TS3900Key.SetPtSatTemp.ToString());
                SatTemperatureSetPoint.SetValueInSI(value, unit);
            }

            if (force || FlowSetPoint.SetPt <= -900)
            {
                var value = TS3900reader.Data.GetValueInUnitSI(TS3900Key.SetPtFlow.ToString());
                var unit = TS3900reader.Data.GetUnitUser(TS3900Key.SetPtFlow.ToString());
                FlowSetPoint.SetValueInSI(value, unit);
            }
        }

        /// <summary>
        /// Runs on every reader update: optionally syncs, confirms pending start/stop requests,
        /// then refreshes the status shown on the active, saturation temperature and flow set
        /// points.
        /// </summary>
        private void Data_NewValues(object sender, EventArgs args)
        {
            Sync();
            // Status comes from the ActualStatus key here, not the Status key Sync reads, and
            // overwrites any value Sync just set.
            Status = (StatusE)(int)TS3900reader.Data.GetValueInUnitSI(InstrumentTS3900Key.ActualStatus.ToString());
            // A request completes once the instrument reaches the requested state: Start when
            // Running, Stop when anything else. The button is then relabelled and unlocked.
            if (_initiateAction == ActionE.Start && Status == StatusE.Running)
            {
                _initiateAction = ActionE.Idle;
                LanguageMan.Instance.BindProperty("Stop", LngTxtAction, ActionE.Stop);
                IsActionChangeAllowed.Content = true;
                RunStatus = 2;
            }
            else if (_initiateAction == ActionE.Stop && Status != StatusE.Running)
            {
                _initiateAction = ActionE.Idle;
                LanguageMan.Instance.BindProperty("Start", LngTxtAction, ActionE.Start);
                IsActionChangeAllowed.Content = true;
                RunStatus = 2;
            }
            else if (_initiateAction != ActionE.Idle)
            {
                IsActionChangeAllowed.Content = false;
                RunStatus = 1;
            }
            

            // Compares the mode the instrument reports with the mode implied by the selected set
            // point's key; setPointControlMode stays Unknown if that key matches none of the six
            // cases.
            MTS3900Reader.TS3900ControlModes instrumentControlMode = (MTS3900Reader.TS3900ControlModes)(int)TS3900reader.Data.GetValueInUnitSI(TS3900Key.SetPtCtrlMode.ToString());
            MTS3900Reader.TS3900ControlModes setPointControlMode = MTS3900Reader.TS3900ControlModes.Unknown;
            switch ((TS3900Key)VariableSetPoint.SetPtKey)
            {
                case TS3900Key.SetPtFrostPoint:
                    setPointControlMode = MTS3900Reader.TS3900ControlModes.ControlModeFP;
                    break;
                case TS3900Key.SetPtDewPoint:
                    setPointControlMode = MTS3900Reader.TS3900ControlModes.ControlModeDP;
                    break;
                case TS3900Key.SetPtPPMv:
                    setPointControlMode = MTS3900Reader.TS3900ControlModes.ControlModePPMv;
                    break;
                case TS3900Key.SetPtPPMw:
                    setPointControlMode = MTS3900Reader.TS3900ControlModes.ControlModePPMw;
                    break;
                case TS3900Key.SetPtRH:
                    setPointControlMode = MTS3900Reader.TS3900ControlModes.ControlModeRH;
                    break;
                case TS3900Key.SetPtSatPress:
                    setPointControlMode = MTS3900Reader.TS3900ControlModes.ControlModeSP;
                    break;
            }
            double value = double.MaxValue;
            // Warning unless the modes match or the instrument reports saturation pressure while
            // the selected mode is zero or dew point. Example: instrument PPMv, selection RH gives
            // Warning; instrument SP, selection DP falls through to the third branch.
            if (instrumentControlMode != setPointControlMode && (instrumentControlMode != MTS3900Reader.TS3900ControlModes.ControlModeSP || setPointControlMode != 0) && (instrumentControlMode != MTS3900Reader.TS3900ControlModes.ControlModeSP || setPointControlMode != MTS3900Reader.TS3900ControlModes.ControlModeDP))
            {
                VariableSetPoint.UpdateStatus(SetPoint.StateE.Warning);
            }
            else if (instrumentControlMode == setPointControlMode)
            {
                value = TS3900reader.Data.GetValueInUnitSI(((TS3900Key)VariableSetPoint.SetPtKey).ToString());
                VariableSetPoint.UpdateStatus(value);
            } else if( instrumentControlMode == MTS3900Reader.TS3900ControlModes.ControlModeSP && setPointControlMode == 0 || (instrumentControlMode == MTS3900Reader.TS3900ControlModes.ControlModeSP && setPointControlMode == MTS3900Reader.TS3900ControlModes.ControlModeDP))
            {
                double value1 = TS3900reader.Data.GetValueInUnitMachine(TS3900Key.SetPtSatPress.ToString());
                if (TS3900reader.SetPtSatPressInUnitMachineLocal <= 0.0)
                {
                    TS3900reader.SetPtSatPressInUnitMachineLocal = value1;
                }
                VariableSetPoint.UpdateStatus(DRASATIX.PCL.Tools.Math.Compare.HasMinimalDifferenceBySignDigits(value1, TS3900reader.SetPtSatPressInUnitMachineLocal, 4));
            }
            // These two are refreshed on every update, whatever the control mode.
            value = TS3900reader.Data.GetValueInUnitSI(TS3900Key.SetPtSatTemp.ToString());
            SatTemperatureSetPoint.UpdateStatus(value);
            value = TS3900reader.Data.GetValueInUnitSI(TS3900Key.SetPtFlow.ToString());
            FlowSetPoint.UpdateStatus(value);
        }

        public RelayCommand SyncCommand { get; set; }

        public RelayCommand<SetPoint> SetPtCommand { get; set; }

        private bool CanExecuteSetPtCommand(SetPoint setPoint)
        {
            return true;
        }

        /// <summary>
        /// Opens the value dialog seeded with the current value and the reader's user unit,
        /// allowing any double and showing two decimals. A cancelled dialog changes nothing.
        /// </summary>
        private async void ExecutedSetPtCommand(SetPoint setPoint)
        {
            VMValueSetter vm = new VMValueSetter(setPoint.SetPtKey.ToString(), setPoint.SetPt, TS3900reader.Data.GetUnitUser(setPoint.SetPtKey.ToString()), double.MinValue, double.MaxValue, false, "0.00");
            if (VMValueSetter.ExecuteValueSetter(vm))
            {
                // Conversion and sending run off the calling thread so a slow instrument call does
                // not block the UI; the red marker is set only after the send finishes.
                await Task.Run(() =>
                {
                    setPoint.SetValue(vm.Value.Content, vm.ValueUnit.Content);
                    TS3900reader.SendSetPt((TS3900Key)setPoint.SetPtKey, setPoint.SetPtSI);
                });
                setPoint.UpdateStatus(IntToImageConverter.ReportRowImage.Red);
            }
        }

        public RelayCommand SetRunStateCommand { get; set; }

        private bool CanExecuteSetRunStateCommand()
        {
            return true;
        }

        /// <summary>
        /// Chooses start or stop from the action the button is currently bound to, records it in
        /// _initiateAction and locks the button, then calls the reader off the calling thread.
        /// Data_NewValues unlocks it once Status confirms the change.
        /// </summary>
        private async void ExecutedSetRunStateCommand()
        {
            if (LngTxtAction.UserData == ActionE.Start)
            {
                _initiateAction = ActionE.Start;
                RunStatus = 1;
                IsActionChangeAllowed.Content = false;
                await Task.Run(() =>
                {
                    TS3900reader.StartGenerator();
                });
            }
            else
            {
                // Only stopping asks for confirmation; choosing anything but Yes leaves every
                // state untouched.
                if (MessageBox.Show("Stop Generator?", "Confirm", MessageBoxButtons.YesNo) != DialogResult.Yes)
                {
                    return;
                }
                _initiateAction = ActionE.Stop;
                RunStatus = 1;
                IsActionChangeAllowed.Content = false;
                await Task.Run(() =>
                {
                    _initiateAction = ActionE.Stop;
                    TS3900reader.StopGenerator();
                });
            }
        }
    }
}
