/*
 * Keeps a view model for a virtual high-RH calibration generator in step with the values held by
 * its reader model, and sends user changes back through that reader. The constructor builds one
 * SetPoint per controllable quantity, plus the list of control modes, and subscribes to the
 * reader's NewValues event. On each new-values event, Sync reloads set points that still hold a
 * value at or below -900, and the handler then works out the run status and marks each set point's
 * state against the device values. User edits go through SetPtCommand or a set point's change
 * event, and both end in reader.SendSetPt. Start and stop go through SetRunStateCommand, which
 * records the pending action so that later data events can finish it.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using EldeTra.instruments;
using EldeTra.MVVM._Lib;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using static EldeTra.MVVM.Instruments.Generator.GeneratorTools;
using SetPoint = EldeTra.MVVM.Instruments.Generator.GeneratorTools.SetPoint;
using EldeTra.MVVM.Virtual.VirtualPrimaryCalibHighRH;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Language;
using DRASATIX.WPF.Tools.Physics;
using static EldeTra.MVVM.Virtual.VirtualPrimaryCalibHighRH.MVirtualPrimaryCalibHighRHReader;
using DRASATIX.WPF.Tools.UserControls.WindowValueInput;


namespace EldeTra.MVVM.VirtualPrimaryCalibHighRH
{
    public class VMVirtualPrimaryCalibHighRHReader : ObservableClass
    {
        /// <summary>
        /// Instrument view model taken from reader.DV and passed to every SetPoint and
        /// ControlSetPoint built in the constructor.
        /// </summary>
        private VMBasicInstrument baseVM;
        /// <summary>
        /// Pending start or stop request. Data_NewValues clears it back to Idle once the reported
        /// status matches the request, and a forced Sync also clears it.
        /// </summary>
        private ActionE _initiateAction;

        public enum ActionE
        {
            Start,
            Stop,
            Idle,
        }

        /// <summary>
        /// Status is cast straight from a numeric device value, so a reported 2 or any other
        /// unnamed number gives an unnamed StatusE, which every check here treats as not Running.
        /// </summary>
        public enum StatusE
        {
            Stopped,
            Running,
            Shutdown = 3
        }

        /// <summary>
        /// Model that owns the Data store and the SendSetPt, StartGenerator and StopGenerator
        /// calls. It must be assigned before ControlMode is first set, because that setter reads
        /// from its Data.
        /// </summary>
        public MVirtualPrimaryCalibHighRHReader VirtualPrimaryCalibHighRHReader { get; private set; }

        #region Dependency Properties

        private StatusE _status;
        public StatusE Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }

        /// <summary>
        /// 1 while a start or stop is pending and 2 once it has finished or been reset by a forced
        /// Sync.
        /// </summary>
        private int _runStatus;
        public int RunStatus
        {
            get { return _runStatus; }
            set
            {
                _runStatus = value;
                RaisePropertyChanged("RunStatus");
            }
        }

        /// <summary>
        /// The set point of the active control mode. It is always one of the five mode set points
        /// and is reassigned by ControlMode and by Sync.
        /// </summary>
        private SetPoint _variableSetPoint;
        public SetPoint VariableSetPoint
        {
            get { return _variableSetPoint; }
            set
            {
                _variableSetPoint = value;
                RaisePropertyChanged("VariableSetPoint");
            }
        }

        public SetPoint RHPcTcSetPoint { get; set; }
        public SetPoint RHPcTsSetPoint { get; set; }
        public SetPoint SatPressureSetPoint { get; set; }
        public SetPoint DewpointSetPoint { get; set; }
        public SetPoint FrostpointSetPoint { get; set; }
        public SetPoint SatTemperatureSetPoint { get; set; }
        public SetPoint FlowSetPoint { get; set; }

        private ControlSetPoint _controlMode;
        /// <summary>
        /// Setting a mode points VariableSetPoint at the matching set point and reloads its value
        /// from Data in SI units, so the shown value always belongs to the chosen mode. A key
        /// outside the five mode keys leaves VariableSetPoint unchanged but still raises the change
        /// notification.
        /// </summary>
        public ControlSetPoint ControlMode
        {
            get { return _controlMode; }
            set
            {
                _controlMode = value;
                double dp = VirtualPrimaryCalibHighRHReader.Data.GetValueInUnitSI(VirtualPrimaryCalibHighRHKey.SetPtSatTemp.ToString());
                double pre = VirtualPrimaryCalibHighRHReader.Data.GetValueInUnitSI(VirtualPrimaryCalibHighRHKey.SetPtSatPress.ToString());
                double satpressactual = VirtualPrimaryCalibHighRHReader.Data.GetValueInUnitSI(VirtualPrimaryCalibHighRHKey.ActualChamberPress.ToString());
                double DewPoint = VirtualPrimaryCalibHighRHReader.Data.GetValueInUnitSI(VirtualPrimaryCalibHighRHKey.SetPtDewPoint.ToString());
                double FrostPoint = VirtualPrimaryCalibHighRHReader.Data.GetValueInUnitSI(VirtualPrimaryCalibHighRHKey.SetPtFrostPoint.ToString());

                // SetPtKey is cast to the reader's key enum, so each ControlSetPoint must be built
                // with one of these keys for a case to match.
                switch ((VirtualPrimaryCalibHighRHKey)_controlMode.SetPtKey)
                {
                    case VirtualPrimaryCalibHighRHKey.SetPtRHPcTc:
                        VariableSetPoint = RHPcTcSetPoint;
                        VariableSetPoint.SetValueInSI(VirtualPrimaryCalibHighRHReader.Data.GetValueInUnitSI(VirtualPrimaryCalibHighRHKey.SetPtRHPcTc.ToString()));
                        break;

                    case VirtualPrimaryCalibHighRHKey.SetPtRHPcTs:
                        VariableSetPoint = RHPcTsSetPoint;
                        VariableSetPoint.SetValueInSI(VirtualPrimaryCalibHighRHReader.Data.GetValueInUnitSI(VirtualPrimaryCalibHighRHKey.SetPtRHPcTs.ToString()));
                        break;

                    case VirtualPrimaryCalibHighRHKey.SetPtSatPress:
                        VariableSetPoint = SatPressureSetPoint;
                        VariableSetPoint.SetValueInSI(VirtualPrimaryCalibHighRHReader.Data.GetValueInUnitSI(VirtualPrimaryCalibHighRHKey.SetPtSatPress.ToString()));
                        break;

                    case VirtualPrimaryCalibHighRHKey.SetPtDewPoint:
                        VariableSetPoint = DewpointSetPoint;
                        VariableSetPoint.SetValueInSI(DewPoint);
                        break;

                    case VirtualPrimaryCalibHighRHKey.SetPtFrostPoint:
                        VariableSetPoint = FrostpointSetPoint;
                        VariableSetPoint.SetValueInSI(FrostPoint);
                        break;

                    default:
                        break;
                }
                RaisePropertyChanged("ControlMode");
                Console.WriteLine("ControlMode Changed To " + value);
            }
        }


        public IProfilerData PData { get; set; }

        public ObservableProperty<string> LanguageChanged { get; set; } = new ObservableProperty<string> { Content = "" };
        /// <summary>
        /// Lets the bound action control be used only while no start or stop is pending.
        /// </summary>
        public ObservableProperty<bool> IsActionChangeAllowed { get; set; } = new ObservableProperty<bool> { Content = false };
        #endregion

        #region Dependency Properties S100
        /// <summary>
        /// Holds the action for the run-state command in UserData. Start is the default until Sync
        /// or a finished action binds Stop.
        /// </summary>
        public LngTxtProperty<ActionE> LngTxtAction { get; set; } = new LngTxtProperty<ActionE> { UserData = ActionE.Start };
        #endregion

        #region Lists
        /// <summary>
        /// The order fixes the indexes used by Sync: 0 RHPcTs, 1 RHPcTc, 2 dew point, 3 frost
        /// point, 4 saturation pressure.
        /// </summary>
        public ObservableCollection<ControlSetPoint> Modes { get; set; } = new ObservableCollection<ControlSetPoint>();
        #endregion

        
        public VMVirtualPrimaryCalibHighRHReader(MVirtualPrimaryCalibHighRHReader reader)
        {
            // Commands are created first, and the set points are created after the reader and base
            // view model are stored, because each SetPoint needs baseVM.
            PData = reader.PData;
            SyncCommand = new RelayCommand(ExecuteSyncCommand);
            SetPtCommand = new RelayCommand<SetPoint>(ExecutedSetPtCommand, CanExecuteSetPtCommand);
            SetRunStateCommand = new RelayCommand(ExecutedSetRunStateCommand, CanExecuteSetRunStateCommand);

            baseVM = reader.DV;
            VirtualPrimaryCalibHighRHReader = reader;

            RHPcTcSetPoint = new SetPoint(baseVM, VirtualPrimaryCalibHighRHKey.SetPtRHPcTc, VirtualPrimaryCalibHighRHKey.ActualRHPcTc);
            // Only the five control-mode set points get the change handler. Saturation temperature
            // and flow are built without it, so their edits reach the reader only through
            // SetPtCommand.
            RHPcTcSetPoint.SetPointChangedEvent += SetPointChangedEvent;
            RHPcTsSetPoint = new SetPoint(baseVM, VirtualPrimaryCalibHighRHKey.SetPtRHPcTs, VirtualPrimaryCalibHighRHKey.ActualRHPcTs);
            RHPcTsSetPoint.SetPointChangedEvent += SetPointChangedEvent;
            SatPressureSetPoint = new SetPoint(baseVM, VirtualPrimaryCalibHighRHKey.SetPtSatPress, VirtualPrimaryCalibHighRHKey.ActualSatPress);
            SatPressureSetPoint.SetPointChangedEvent += SetPointChangedEvent;
            DewpointSetPoint = new SetPoint(baseVM, VirtualPrimaryCalibHighRHKey.SetPtDewPoint, VirtualPrimaryCalibHighRHKey.CalcDewPoint);
            DewpointSetPoint.SetPointChangedEvent += SetPointChangedEvent;
            FrostpointSetPoint = new SetPoint(baseVM, VirtualPrimaryCalibHighRHKey.SetPtFrostPoint, VirtualPrimaryCalibHighRHKey.CalcFrostPoint);
            FrostpointSetPoint.SetPointChangedEvent += SetPointChangedEvent;
            // ControlMode = Modes[0] below replaces this with RHPcTsSetPoint, so this assignment
            // holds only until then.
            VariableSetPoint = RHPcTcSetPoint;
            SatTemperatureSetPoint = new SetPoint(baseVM, VirtualPrimaryCalibHighRHKey.SetPtSatTemp, VirtualPrimaryCalibHighRHKey.ActualSatTemp);
            FlowSetPoint = new SetPoint(baseVM, VirtualPrimaryCalibHighRHKey.SetPtFlow, VirtualPrimaryCalibHighRHKey.ActualFlow);




            Modes.Add(new ControlSetPoint(baseVM, VirtualPrimaryCalibHighRHKey.SetPtRHPcTs, VirtualPrimaryCalibHighRHKey.ActualRHPcTs, VirtualPrimaryCalibHighRHModes.ControlModeRHPcTs));
            Modes.Add(new ControlSetPoint(baseVM, VirtualPrimaryCalibHighRHKey.SetPtRHPcTc, VirtualPrimaryCalibHighRHKey.ActualRHPcTc, VirtualPrimaryCalibHighRHModes.ControlModeRHPcTc));
            Modes.Add(new ControlSetPoint(baseVM, VirtualPrimaryCalibHighRHKey.SetPtDewPoint, VirtualPrimaryCalibHighRHKey.CalcDewPoint, VirtualPrimaryCalibHighRHModes.ControlModeDP));
            Modes.Add(new ControlSetPoint(baseVM, VirtualPrimaryCalibHighRHKey.SetPtFrostPoint, VirtualPrimaryCalibHighRHKey.CalcFrostPoint, VirtualPrimaryCalibHighRHModes.ControlModeFP));
            Modes.Add(new ControlSetPoint(baseVM, VirtualPrimaryCalibHighRHKey.SetPtSatPress, VirtualPrimaryCalibHighRHKey.ActualSatPress, VirtualPrimaryCalibHighRHModes.ControlModeSP));
            // This runs through the ControlMode setter, which reads Data, so the reader must
            // already be assigned at this point.
            ControlMode = Modes[0];

            // Subscribed after every set point exists, because the handler reads VariableSetPoint,
            // SatTemperatureSetPoint and FlowSetPoint.
            VirtualPrimaryCalibHighRHReader.Data.NewValues += Data_NewValues;

            LanguageMan.Instance.Register("Start");
            LanguageMan.Instance.Register("Stop");
                              
            // The action label starts as the Start text until the first forced Sync or finished
            // action binds the text that fits the status.
            LanguageMan.Instance.BindProperty("Start", LngTxtAction);
            LanguageMan.Instance.SaveLanguage("", "");
            LanguageMan.Instance.LanguageChangedEvent += LanguageChangedEvent;
        }

        #region Commands

        public RelayCommand SyncCommand { get; set; }
        private void ExecuteSyncCommand()
        {
            Sync(true);
        }

        /// <summary>
        /// Marks the changed set point Red as pending and sends its SI value to the reader. The
        /// mark is cleared only when a later data event reports a matching value.
        /// </summary>
        private void SetPointChangedEvent(object sender, SetPoint.SetPointChangedEventArgs e)
        {
            e.ModifiedSetPoint.UpdateStatus(IntToImageConverter.ReportRowImage.Red);
            VirtualPrimaryCalibHighRHReader.SendSetPt((VirtualPrimaryCalibHighRHKey)e.ModifiedSetPoint.SetPtKey, e.ModifiedSetPoint.SetPtSI);
        }

        private void LanguageChangedEvent(object sender, LanguageMan.LanguageChangedEventArgs e)
        {
            LanguageChanged.Content = e.LanguageKey;
        }

        /// <summary>
        /// Without force, each group reloads only when its set point is at or below -900. So the
        /// five mode set points, saturation temperature and flow are each loaded once from Data,
        /// and after that the user's values are left alone on every data event.
        /// </summary>
        private void Sync(bool force = false)
        {
            if (force || VariableSetPoint.SetPt <= -900)
            {
                // A forced sync drops any pending start or stop and unlocks the action control,
                // then shows Stop if the device runs and Start otherwise.
                Status = (StatusE)(int)VirtualPrimaryCalibHighRHReader.Data.GetValueInUnitSI(TS2500Key.ActualStatus.ToString());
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

                double setPointSI = VirtualPrimaryCalibHighRHReader.Data.GetValueInUnitSI(TS2500Key.SetPtRHPcTs.ToString());
                Physics.UnitE unit = VirtualPrimaryCalibHighRHReader.Data.GetUnitUser(TS2500Key.SetPtRHPcTs.ToString());
                // Each set point is loaded with the SI value and the user unit stored for its key,
                // so the display keeps the unit chosen in Data.
                RHPcTsSetPoint.SetValueInSI(setPointSI, unit);


                setPointSI = VirtualPrimaryCalibHighRHReader.Data.GetValueInUnitSI(TS2500Key.SetPtRHPcTc.ToString());
                unit = VirtualPrimaryCalibHighRHReader.Data.GetUnitUser(VirtualPrimaryCalibHighRHKey.SetPtRHPcTc.ToString());
                RHPcTcSetPoint.SetValueInSI(setPointSI, unit);


                setPointSI = VirtualPrimaryCalibHighRHReader.Data.GetValueInUnitSI(VirtualPrimaryCalibHighRHKey.SetPtSatPress.ToString());
                unit = VirtualPrimaryCalibHighRHReader.Data.GetUnitUser(VirtualPrimaryCalibHighRHKey.SetPtSatPress.ToString());
                SatPressureSetPoint.SetValueInSI(setPointSI, unit);


                setPointSI = VirtualPrimaryCalibHighRHReader.Data.GetValueInUnitSI(VirtualPrimaryCalibHighRHKey.SetPtDewPoint.ToString());
                unit = VirtualPrimaryCalibHighRHReader.Data.GetUnitUser(VirtualPrimaryCalibHighRHKey.SetPtDewPoint.ToString());
                DewpointSetPoint.SetValueInSI(setPointSI, unit);

                setPointSI = VirtualPrimaryCalibHighRHReader.Data.GetValueInUnitSI(VirtualPrimaryCalibHighRHKey.SetPtFrostPoint.ToString());
                unit = VirtualPrimaryCalibHighRHReader.Data.GetUnitUser(VirtualPrimaryCalibHighRHKey.SetPtFrostPoint.ToString());
                FrostpointSetPoint.SetValueInSI(setPointSI, unit);

                // The device mode is read as a number and cast to the mode enum.
                VirtualPrimaryCalibHighRHModes controlMode = (VirtualPrimaryCalibHighRHModes)(int)VirtualPrimaryCalibHighRHReader.Data.GetValueInUnitSI(VirtualPrimaryCalibHighRHKey.SetPtCtrlMode.ToString());
                // When the device reports saturation-pressure mode while dew point (Modes[2]) or
                // frost point (Modes[3]) is selected, the selection is kept, so these two modes
                // are not replaced by saturation pressure on a sync.
                if (controlMode == VirtualPrimaryCalibHighRHModes.ControlModeSP && ControlMode == Modes[2])
                {
                    controlMode = VirtualPrimaryCalibHighRHModes.ControlModeDP;
                }
                else if (controlMode == VirtualPrimaryCalibHighRHModes.ControlModeSP && ControlMode == Modes[3])
                {
                    controlMode = VirtualPrimaryCalibHighRHModes.ControlModeFP;
                }

                // Each case picks the set point and the Modes entry at the matching index. Setting
                // ControlMode also reloads VariableSetPoint through its setter, so the assignment
                // just before it matches what the setter chooses.
                switch (controlMode)
                {

                    case VirtualPrimaryCalibHighRHModes.ControlModeRHPcTs:
                        VariableSetPoint = RHPcTsSetPoint;
                        ControlMode = Modes[0];
                        break;
                    case VirtualPrimaryCalibHighRHModes.ControlModeRHPcTc:
                        VariableSetPoint = RHPcTcSetPoint;
                        ControlMode = Modes[1];
                        break;
                    case VirtualPrimaryCalibHighRHModes.ControlModeSP:
                        VariableSetPoint = SatPressureSetPoint;
                        ControlMode = Modes[4];
                        break;
                    case VirtualPrimaryCalibHighRHModes.ControlModeDP:
                        VariableSetPoint = DewpointSetPoint;
                        ControlMode = Modes[2];
                        break;
                    case VirtualPrimaryCalibHighRHModes.ControlModeFP:
                        VariableSetPoint = FrostpointSetPoint;
                        ControlMode = Modes[3];
                        break;
                    default:
                        break;
                }
            }

            // Saturation temperature and flow are not control modes, so each one reloads on its
            // own check.
            if (force || SatTemperatureSetPoint.SetPt <= -900)
            {
                double setPointSI = VirtualPrimaryCalibHighRHReader.Data.GetValueInUnitSI(VirtualPrimaryCalibHighRHKey.SetPtSatTemp.ToString());
                Physics.UnitE unit = VirtualPrimaryCalibHighRHReader.Data.GetUnitUser(VirtualPrimaryCalibHighRHKey.SetPtSatTemp.ToString());
                SatTemperatureSetPoint.SetValueInSI(setPointSI, unit);
            }

            if (force || FlowSetPoint.SetPt <= -900)
            {
                double setPointSI = VirtualPrimaryCalibHighRHReader.Data.GetValueInUnitSI(VirtualPrimaryCalibHighRHKey.SetPtFlow.ToString());
                Physics.UnitE unit = VirtualPrimaryCalibHighRHReader.Data.GetUnitUser(VirtualPrimaryCalibHighRHKey.SetPtFlow.ToString());
                FlowSetPoint.SetValueInSI(setPointSI, unit);
            }

        }


        /// <summary>
        /// Eventhandler for new data. Syncs GUI interface with new data, e.g. new set point
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void Data_NewValues(object sender, System.EventArgs args)
        {
            {

                // Non-forced Sync, which only fills set points not yet loaded, and leaves any
                // pending action alone.
                Sync();

                MBasicInstrumentData handler = VirtualPrimaryCalibHighRHReader.Data;

                Status = (StatusE)(int)VirtualPrimaryCalibHighRHReader.Data.GetValueInUnitSI(InstrumentTS2500Key.ActualStatus.ToString());
                // Finishes a pending start once the device reports Running, or a pending stop once
                // it reports anything else. The label is bound to the next action and the control
                // is unlocked, with RunStatus 2.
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


                // mode is the control mode the device reports. modeSub is the mode implied by the
                // active set point, and it stays Unknown if that key is none of the five.
                VirtualPrimaryCalibHighRHModes mode = (VirtualPrimaryCalibHighRHModes)(int)handler.GetValueInUnitSI(VirtualPrimaryCalibHighRHKey.SetPtCtrlMode.ToString());
                VirtualPrimaryCalibHighRHModes modeSub = VirtualPrimaryCalibHighRHModes.Unknown;
                switch ((VirtualPrimaryCalibHighRHKey)VariableSetPoint.SetPtKey)
                {
                    case VirtualPrimaryCalibHighRHKey.SetPtRHPcTs:
                        modeSub = VirtualPrimaryCalibHighRHModes.ControlModeRHPcTs;
                        break;
                    case VirtualPrimaryCalibHighRHKey.SetPtRHPcTc:
                        modeSub = VirtualPrimaryCalibHighRHModes.ControlModeRHPcTc;
                        break;
                    case VirtualPrimaryCalibHighRHKey.SetPtSatPress:
                        modeSub = VirtualPrimaryCalibHighRHModes.ControlModeSP;
                        break;
                    case VirtualPrimaryCalibHighRHKey.SetPtDewPoint:
                        modeSub = VirtualPrimaryCalibHighRHModes.ControlModeDP;
                        break;
                    case VirtualPrimaryCalibHighRHKey.SetPtFrostPoint:
                        modeSub = VirtualPrimaryCalibHighRHModes.ControlModeFP;
                        break;

                }

                double valueSI = Double.MaxValue;
                // Warning when the device mode differs from the selected mode, except when the
                // device reports saturation pressure while dew or frost point is selected. For
                // example, device RHPcTc with dew point selected gives Warning, and device
                // saturation pressure with frost point selected goes to the third branch.
                if (mode != modeSub
                                    && ((mode == VirtualPrimaryCalibHighRHModes.ControlModeSP && modeSub == VirtualPrimaryCalibHighRHModes.ControlModeFP)
                 || (mode == VirtualPrimaryCalibHighRHModes.ControlModeSP && modeSub == VirtualPrimaryCalibHighRHModes.ControlModeDP)) == false)
                {
                    VariableSetPoint.UpdateStatus(SetPoint.StateE.Warning);
                }
                else if (mode == modeSub)
                {
                    // Modes agree, so the set point compares itself with the value Data holds
                    // under its own set-point key.
                    valueSI = VirtualPrimaryCalibHighRHReader.Data.GetValueInUnitSI(VariableSetPoint.SetPtKey.ToString());
                    VariableSetPoint.UpdateStatus(valueSI);
                }
                else if ((mode == VirtualPrimaryCalibHighRHModes.ControlModeSP && modeSub == VirtualPrimaryCalibHighRHModes.ControlModeFP) ||
                    (mode == VirtualPrimaryCalibHighRHModes.ControlModeSP && modeSub == VirtualPrimaryCalibHighRHModes.ControlModeDP))
                {
                    // Dew or frost point selected while the device runs on saturation pressure.
                    // The device's saturation pressure set point, in machine units, is compared
                    // with the value kept on the reader.
                    double satpress = VirtualPrimaryCalibHighRHReader.Data.GetValueInUnitMachine(VirtualPrimaryCalibHighRHKey.SetPtSatPress.ToString());
                    // A kept value at or below zero is taken to be unset and is seeded from the
                    // device. For example, kept 0 and device 1013 makes the kept value 1013, and
                    // the comparison then passes.
                    if (VirtualPrimaryCalibHighRHReader.SetPtSatPressInUnitMachineLocal <= 0)
                    {
                        VirtualPrimaryCalibHighRHReader.SetPtSatPressInUnitMachineLocal = satpress;
                    }
                    VariableSetPoint.UpdateStatus(DRASATIX.PCL.Tools.Math.Compare.HasMinimalDifferenceBySignDigits(satpress, VirtualPrimaryCalibHighRHReader.SetPtSatPressInUnitMachineLocal));

                }

                // Saturation temperature and flow are always updated against their Data values,
                // whatever the control mode.
                valueSI = VirtualPrimaryCalibHighRHReader.Data.GetValueInUnitSI(VirtualPrimaryCalibHighRHKey.SetPtSatTemp.ToString());
                SatTemperatureSetPoint.UpdateStatus(valueSI);

                valueSI = VirtualPrimaryCalibHighRHReader.Data.GetValueInUnitSI(VirtualPrimaryCalibHighRHKey.SetPtFlow.ToString());
                FlowSetPoint.UpdateStatus(valueSI);


            }
        }
        #endregion

        #region SetPointHandling
        #region SetPointCommands
        public RelayCommand<SetPoint> SetPtCommand { get; set; }
        private bool CanExecuteSetPtCommand(SetPoint setPoint)
        {
            return true;
        }
        /// <summary>
        /// Opens the value input dialog for the set point with the current value and the user unit,
        /// with no lower or upper limit. Only a confirmed input changes anything.
        /// </summary>
        private async void ExecutedSetPtCommand(SetPoint setPoint)
        {
            VMValueSetter setter;

            Physics.UnitE unitUser = VirtualPrimaryCalibHighRHReader.Data.GetUnitUser(setPoint.SetPtKey.ToString());

            setter = new VMValueSetter(
            setPoint.SetPtKey.ToString(),
            setPoint.SetPt,
            unitUser,
            Double.MinValue,
            Double.MaxValue,
            false);

            if (VMValueSetter.ExecuteValueSetter(setter))
            {
                // Setting the value in the entered unit and sending its SI value to the reader run
                // off the UI thread. The Red pending mark is set after both have finished.
                await Task.Run(() =>
                {
                    setPoint.SetValue(setter.Value.Content, setter.ValueUnit.Content);
                    VirtualPrimaryCalibHighRHReader.SendSetPt((VirtualPrimaryCalibHighRHKey)setPoint.SetPtKey, setPoint.SetPtSI);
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
        /// The action comes from the label's UserData, which the data events and Sync bind to Start
        /// or Stop. Start runs without asking, while Stop first asks for a Yes/No confirmation.
        /// </summary>
        private async void ExecutedSetRunStateCommand()
        {
            if (LngTxtAction.UserData == ActionE.Start)
            {
                // The pending action is recorded and the control locked before the generator call,
                // so a data event that arrives during or after the call can finish the handshake
                // in Data_NewValues.
                _initiateAction = ActionE.Start;
                RunStatus = 1;
                IsActionChangeAllowed.Content = false;

                await Task.Run(() =>
                {
                    VirtualPrimaryCalibHighRHReader.StartGenerator();
                });
            }
            else if (System.Windows.Forms.MessageBox.Show("Stop Generator?", "Confirm", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
            {
                _initiateAction = ActionE.Stop;
                RunStatus = 1;
                IsActionChangeAllowed.Content = false;
                await Task.Run(() =>
                {
                    // The pending stop is set again inside the background task, just before
                    // StopGenerator is called.
                    _initiateAction = ActionE.Stop;
                    VirtualPrimaryCalibHighRHReader.StopGenerator();
                });
            }
            // If the stop dialog is answered No, nothing is changed and the label keeps Stop.
            return;
        }
        #endregion
        #endregion
    }
}
