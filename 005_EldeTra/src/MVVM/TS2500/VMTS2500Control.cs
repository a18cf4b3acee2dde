/*
 * Backs the control panel of a TS2500 generator. It mirrors set points, control mode and run state
 * read from an MTS2500Reader, and sends user changes back to that reader. The constructor builds
 * one SetPoint per quantity and a list of five control modes, then subscribes to the reader's
 * NewValues event. Every data update then runs Data_NewValues, which calls Sync and then
 * recomputes the run state and each set point's status. Set point edits arrive either through
 * SetPtCommand or through a SetPoint's own change event; both send the new SI value with SendSetPt
 * and mark the row red. SetRunStateCommand starts or stops the generator and records the pending
 * action in _initiateAction, which is cleared once the reported status matches it.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Imaging;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Interop;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using static EldeTra.MVVM.Instruments.Generator.GeneratorTools;
using DRASATIX.PCL.Tools.Math;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Language;
using DRASATIX.WPF.Tools.Physics;
using EldeTra.instruments;

using EldeTra.MVVM._Lib;
using DRASATIX.WPF.Tools.UserControls.WindowValueInput;

namespace EldeTra.MVVM.TS2500
{
    public class VMTS2500Control : ObservableClass
    {
        /// <summary>
        /// Shared base view model that is handed to every SetPoint and ControlSetPoint created in
        /// the constructor.
        /// </summary>
        private VMBasicInstrument            baseVM;
            
        private StatusE _status;
        private int     _runStatus;
        private SetPoint                     _variableSetPoint;
        private ControlSetPoint              _controlMode;

        /// <summary>
        /// Start or stop that the user asked for and that the reported status has not yet
        /// confirmed; Idle when nothing is pending. ExecutedSetRunStateCommand sets it, and Sync
        /// and Data_NewValues clear it.
        /// </summary>
        private ActionE _initiateAction;

        public  MTS2500Reader TS2500reader { get; private set; }
        
        /// <summary>
        /// Start and Stop are also carried in LngTxtAction.UserData to say what the run button will
        /// do when pressed.
        /// </summary>
        public enum           ActionE { Start = 0, Stop, Idle };
        /// <summary>
        /// Status is filled by casting the reader's numeric ActualStatus value. Only Running is
        /// tested in this class; every other value counts as not running.
        /// </summary>
        public enum           StatusE { Stopped = 0, Running = 1, Shutdown = 3 };
        public StatusE Status
        {
            get { return _status; }
            set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }
        /// <summary>
        /// Progress flag for the run button: 1 while a start or stop is pending, 2 once the state
        /// has settled.
        /// </summary>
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
        /// The set point that follows the selected control mode. It is always assigned one of the
        /// five mode-dependent SetPoint properties below, never a new instance.
        /// </summary>
        public SetPoint
        VariableSetPoint {
            get { return _variableSetPoint; }
            set
            {
                _variableSetPoint = value;
                RaisePropertyChanged("VariableSetPoint");
            }
        }

        public SetPoint           RHPcTcSetPoint {get;   set;}
        public SetPoint           RHPcTsSetPoint {get;   set;}
        public SetPoint           SatPressureSetPoint {get;   set;}
        public SetPoint           DewpointSetPoint {get;   set;}
        public SetPoint           FrostpointSetPoint {get;   set;}

        //single setpoint
        public SetPoint           SatTemperatureSetPoint {get;   set;}
        public SetPoint           FlowSetPoint {get;   set;}

        public ObservableProperty<string>                    LanguageChanged {get;   set;} = new ObservableProperty<string>() { Content = ""};

        /// <summary>
        /// False while a start or stop is in progress and true again once the reported status
        /// settles or a sync runs.
        /// </summary>
        public ObservableProperty<bool> IsActionChangeAllowed { get; set; } = new ObservableProperty<bool>() { Content = false };

        /// <summary>
        /// Caption of the run button together with the action it triggers. It starts as Start and
        /// is rebound to Stop or Start as the reported status changes.
        /// </summary>
        public LngTxtProperty<ActionE>                    LngTxtAction {get;   set;} = new LngTxtProperty<ActionE>() { UserData = ActionE.Start };

        /// <summary>
        /// Filled in a fixed order in the constructor, and Sync relies on those indexes: 0 RHPcTs,
        /// 1 RHPcTc, 2 dew point, 3 frost point, 4 saturation pressure.
        /// </summary>
        public ObservableCollection<ControlSetPoint>
                                 Modes                              { get;   set; } = new ObservableCollection<ControlSetPoint>();

        /// <summary>
        /// Setting a mode also switches VariableSetPoint to the matching SetPoint and loads the
        /// reader's current value for that key into it. The reader and the set points must
        /// therefore exist before the first assignment.
        /// </summary>
        public ControlSetPoint ControlMode
        {
            get { return _controlMode; }
            set { 
                _controlMode = value;
                var tSatTemp = TS2500reader.Data.GetValueInUnitSI(TS2500Key.SetPtSatTemp.ToString());
                var pSatTemp = TS2500reader.Data.GetValueInUnitSI(TS2500Key.SetPtSatPress.ToString());
                var pActCham = TS2500reader.Data.GetValueInUnitSI(TS2500Key.ActualChamberPress.ToString());
                var cDpTemp = TS2500reader.Data.GetValueInUnitSI(TS2500Key.SetPtDewPoint.ToString());
                var cFpTemp = TS2500reader.Data.GetValueInUnitSI(TS2500Key.SetPtFrostPoint.ToString());
                // SetPtKey is cast back to TS2500Key; a key not listed in the switch leaves
                // VariableSetPoint unchanged.
                switch ((TS2500Key)_controlMode.SetPtKey)
                {
                    case TS2500Key.SetPtRHPcTc:
                        VariableSetPoint = RHPcTcSetPoint;
                        VariableSetPoint.SetValueInSI(TS2500reader.Data.GetValueInUnitSI(TS2500Key.SetPtRHPcTc.ToString()), Physics.UnitE.DimensionlessWithNoFactor);
                        break;
                    case TS2500Key.SetPtRHPcTs:
                        VariableSetPoint = RHPcTsSetPoint;
                        VariableSetPoint.SetValueInSI(TS2500reader.Data.GetValueInUnitSI(TS2500Key.SetPtRHPcTs.ToString()), Physics.UnitE.DimensionlessWithNoFactor);
                        break;
                    case TS2500Key.SetPtSatPress:
                        VariableSetPoint = SatPressureSetPoint;
                        VariableSetPoint.SetValueInSI(TS2500reader.Data.GetValueInUnitSI(TS2500Key.SetPtSatPress.ToString()), Physics.UnitE.DimensionlessWithNoFactor);
                        break;
                    case TS2500Key.SetPtDewPoint:
                        VariableSetPoint = DewpointSetPoint;
                        VariableSetPoint.SetValueInSI(cDpTemp, Physics.UnitE.DimensionlessWithNoFactor);
                        break;
                    case TS2500Key.SetPtFrostPoint:
                        VariableSetPoint = FrostpointSetPoint;
                        VariableSetPoint.SetValueInSI(cFpTemp, Physics.UnitE.DimensionlessWithNoFactor);
                        break;
                }

                RaisePropertyChanged("ControlMode");
                Console.WriteLine("ControlMode Changed To " + value);
            }
        }

        public IProfilerData PData { get; set; }

        /// <summary>
        /// Order matters here: ControlMode is assigned only after the reader and all set points
        /// exist, because its setter reads reader data. NewValues is subscribed after every member
        /// is built, so Data_NewValues never sees unset set points.
        /// </summary>
        public VMTS2500Control(MTS2500Reader reader)
        {
            PData = reader.PData;
            SyncCommand    = new RelayCommand(ExecuteSyncCommand);
            SetPtCommand   = new RelayCommand<SetPoint>(ExecutedSetPtCommand, CanExecuteSetPtCommand);
            SetRunStateCommand = new RelayCommand(ExecutedSetRunStateCommand, CanExecuteSetRunStateCommand);
            baseVM             = reader.DV;
            TS2500reader             = reader;

            RHPcTcSetPoint = new SetPoint(baseVM, TS2500Key.SetPtRHPcTc, TS2500Key.ActualRHPcTc);
            // Only the five mode-dependent set points report in-place edits through
            // SetPointChangedEvent; saturation temperature and flow are sent only through
            // SetPtCommand.
            RHPcTcSetPoint.SetPointChangedEvent += SetPointChangedEvent;

            RHPcTsSetPoint = new SetPoint(baseVM, TS2500Key.SetPtRHPcTs, TS2500Key.ActualRHPcTs);
            RHPcTsSetPoint.SetPointChangedEvent += SetPointChangedEvent;

            SatPressureSetPoint = new SetPoint(baseVM, TS2500Key.SetPtSatPress, TS2500Key.ActualSatPress);
            SatPressureSetPoint.SetPointChangedEvent += SetPointChangedEvent;
            
            DewpointSetPoint = new SetPoint(baseVM, TS2500Key.SetPtDewPoint, TS2500Key.CalcDewPoint);
            DewpointSetPoint.SetPointChangedEvent += SetPointChangedEvent;
            
            FrostpointSetPoint = new SetPoint(baseVM, TS2500Key.SetPtFrostPoint, TS2500Key.CalcFrostPoint);
            FrostpointSetPoint.SetPointChangedEvent += SetPointChangedEvent;

            // Temporary choice; the ControlMode assignment below replaces it with RHPcTsSetPoint,
            // the set point of Modes[0].
            VariableSetPoint = RHPcTcSetPoint;

            SatTemperatureSetPoint = new SetPoint(baseVM, TS2500Key.SetPtSatTemp, TS2500Key.ActualSatTemp);
           

            FlowSetPoint = new SetPoint(baseVM, TS2500Key.SetPtFlow, TS2500Key.ActualFlow);

            Modes.Add(new ControlSetPoint(baseVM, TS2500Key.SetPtRHPcTs, TS2500Key.ActualRHPcTs, MTS2500Reader.TS2500ControlModes.ControlModeRHPcTs, -999d));
            Modes.Add(new ControlSetPoint(baseVM, TS2500Key.SetPtRHPcTc, TS2500Key.ActualRHPcTc, MTS2500Reader.TS2500ControlModes.ControlModeRHPcTc, -999d));
            Modes.Add(new ControlSetPoint(baseVM, TS2500Key.SetPtDewPoint, TS2500Key.CalcDewPoint, MTS2500Reader.TS2500ControlModes.ControlModeDP, -999d));
            Modes.Add(new ControlSetPoint(baseVM, TS2500Key.SetPtFrostPoint, TS2500Key.CalcFrostPoint, MTS2500Reader.TS2500ControlModes.ControlModeFP, -999d));
            Modes.Add(new ControlSetPoint(baseVM, TS2500Key.SetPtSatPress, TS2500Key.ActualSatPress, MTS2500Reader.TS2500ControlModes.ControlModeSP, -999d));
            ControlMode = Modes[0];

            TS2500reader.Data.NewValues += Data_NewValues;

            // Registers both caption keys and binds the button caption to Start until Sync or
            // Data_NewValues rebinds it.
            LanguageMan.Instance.Register("Start");
            LanguageMan.Instance.Register("Stop");
            LanguageMan.Instance.BindProperty("Start", LngTxtAction);
            LanguageMan.Instance.SaveLanguage();
            LanguageMan.Instance.LanguageChangedEvent  += LanguageChangedEvent;
        }

        public RelayCommand                   SyncCommand { get; set; }

        /// <summary>
        /// Forced sync: reloads every set point and the control mode from reader data, even when
        /// they already hold values.
        /// </summary>
        private void                       ExecuteSyncCommand()
        {
            Sync(force: true);
        }

        /// <summary>
        /// Raised when a mode-dependent set point is edited in place. The row is marked red as
        /// unconfirmed, and the new SI value is sent synchronously on the calling thread.
        /// </summary>
        private void SetPointChangedEvent(object sender, SetPoint.SetPointChangedEventArgs e)
        {
            e.ModifiedSetPoint.UpdateStatus(_Lib.IntToImageConverter.ReportRowImage.Red);
            TS2500reader.SendSetPt((TS2500Key)e.ModifiedSetPoint.SetPtKey, e.ModifiedSetPoint.SetPtSI);
        }

        private void LanguageChangedEvent(object sender, LanguageMan.LanguageChangedEventArgs e)
        {
            LanguageChanged.Content = e.LanguageKey;
        }


        /// <summary>
        /// Copies values from reader data into the view model. Without force, each block runs only
        /// when its set point is at or below -900, which is treated as not yet loaded, so a normal
        /// update never overwrites values already shown. Example: a SatTemperatureSetPoint.SetPt of
        /// -999 is reloaded, but 20 is left alone.
        /// </summary>
        private void Sync( bool force = false)
        {
            // This block is gated only on VariableSetPoint, yet it reloads all five mode-dependent
            // set points, the run status and the control mode together.
            if (force || VariableSetPoint.SetPt <= -900d)
            { 
           
                // The pending action is dropped here, so a sync always rebuilds the run button
                // from the device's status rather than from a pending start or stop.
                Status = (StatusE)TS2500reader.Data.GetValueInUnitSI(TS2500Key.ActualStatus.ToString());

                _initiateAction = ActionE.Idle;
                IsActionChangeAllowed.Content = true;
                RunStatus = 2;

                if ( Status ==StatusE.Running)
                {
                    LanguageMan.Instance.BindProperty("Stop", LngTxtAction, ActionE.Stop);
                }
                else if (Status != StatusE.Running)
                {
                    LanguageMan.Instance.BindProperty("Start", LngTxtAction, ActionE.Start);
                }

                //set setpoints
                var v  = TS2500reader.Data.GetValueInUnitSI(TS2500Key.SetPtRHPcTs.ToString());
                var u  = TS2500reader.Data.GetUnitUser(TS2500Key.SetPtRHPcTs.ToString());
                // Each set point receives the SI value together with the user's unit for that key.
                RHPcTsSetPoint.SetValueInSI(v, u);
            
                v  = TS2500reader.Data.GetValueInUnitSI(TS2500Key.SetPtRHPcTc.ToString());
                u  = TS2500reader.Data.GetUnitUser(TS2500Key.SetPtRHPcTc.ToString());
                RHPcTcSetPoint.SetValueInSI(v, u);
            
                v  = TS2500reader.Data.GetValueInUnitSI(TS2500Key.SetPtSatPress.ToString());
                u  = TS2500reader.Data.GetUnitUser(TS2500Key.SetPtSatPress.ToString());
                SatPressureSetPoint.SetValueInSI(v, u);
            
                v  = TS2500reader.Data.GetValueInUnitSI(TS2500Key.SetPtDewPoint.ToString());
                u  = TS2500reader.Data.GetUnitUser(TS2500Key.SetPtDewPoint.ToString());
                DewpointSetPoint.SetValueInSI(v, u);

                v  = TS2500reader.Data.GetValueInUnitSI(TS2500Key.SetPtFrostPoint.ToString());
                u  = TS2500reader.Data.GetUnitUser(TS2500Key.SetPtFrostPoint.ToString());
                FrostpointSetPoint.SetValueInSI(v, u);

                // Control mode code as reported by the device, cast from the stored double.
                var cm = (MTS2500Reader.TS2500ControlModes)TS2500reader.Data.GetValueInUnitSI(TS2500Key.SetPtCtrlMode.ToString());


                // The device can report saturation pressure mode while the user has dew point or
                // frost point selected (Modes[2] or Modes[3]); the user's choice is then kept.
                // Example: the device says SP and ControlMode is Modes[2], so cm becomes DP and
                // the dew point stays selected.
                if (cm == MTS2500Reader.TS2500ControlModes.ControlModeSP && ControlMode == Modes[2])
                {
                    cm = MTS2500Reader.TS2500ControlModes.ControlModeDP;
                }
                else if (cm == MTS2500Reader.TS2500ControlModes.ControlModeSP && ControlMode == Modes[3])
                {
                    cm = MTS2500Reader.TS2500ControlModes.ControlModeFP;
                }

                // Assigning ControlMode also runs its setter, which reloads the chosen set point's
                // value; a code not listed leaves both unchanged.
                switch (cm)
                {
                    case MTS2500Reader.TS2500ControlModes.ControlModeRHPcTs:
                        VariableSetPoint = RHPcTsSetPoint;
                        ControlMode      = Modes[0];
                        break;
                    case MTS2500Reader.TS2500ControlModes.ControlModeRHPcTc:
                        VariableSetPoint = RHPcTcSetPoint;
                        ControlMode      = Modes[1];
                        break;
                    case MTS2500Reader.TS2500ControlModes.ControlModeSP:
                        VariableSetPoint = SatPressureSetPoint;
                        ControlMode      = Modes[4];
                        break;
                    case MTS2500Reader.TS2500ControlModes.ControlModeDP:
                        VariableSetPoint = DewpointSetPoint;
                        ControlMode      = Modes[2];
                        break;
                    case MTS2500Reader.TS2500ControlModes.ControlModeFP:
                        VariableSetPoint = FrostpointSetPoint;
                        ControlMode      = Modes[3];
                        break;
                }
            
            }
        
            // Saturation temperature and flow do not depend on the control mode, so each is gated
            // on its own value.
            if (force || SatTemperatureSetPoint.SetPt <= -900d)
            {
                var v  = TS2500reader.Data.GetValueInUnitSI(TS2500Key.SetPtSatTemp.ToString());
                var u  = TS2500reader.Data.GetUnitUser(TS2500Key.SetPtSatTemp.ToString());
                SatTemperatureSetPoint.SetValueInSI(v, u);
            }

            if (force || FlowSetPoint.SetPt <= -900d)
            {
                var v  = TS2500reader.Data.GetValueInUnitSI(TS2500Key.SetPtFlow.ToString());
                var u  = TS2500reader.Data.GetUnitUser(TS2500Key.SetPtFlow.ToString());
                FlowSetPoint.SetValueInSI(v, u);
            }
        
        }

        /// <summary>
        /// Runs on each reader update: first Sync, then the run-state checks, then the status of
        /// the variable, saturation temperature and flow set points.
        /// </summary>
        private void Data_NewValues(object sender, EventArgs args)
        {
            Sync();

            Status = (StatusE) TS2500reader.Data.GetValueInUnitSI(InstrumentTS2500Key.ActualStatus.ToString());
            // A running instrument with no pending action, or with a start that has taken effect,
            // means the button offers Stop.
            if ((_initiateAction == ActionE.Idle || _initiateAction == ActionE.Start) && Status == StatusE.Running)
            {
                //Running
                _initiateAction = ActionE.Idle;
                LanguageMan.Instance.BindProperty("Stop", LngTxtAction, ActionE.Stop);
                IsActionChangeAllowed.Content = true;
                RunStatus       = 2;
            }
            else if (_initiateAction == ActionE.Stop && Status != StatusE.Running )
            {
                //Stopping
                _initiateAction = ActionE.Idle;
                LanguageMan.Instance.BindProperty("Start", LngTxtAction, ActionE.Start);
                IsActionChangeAllowed.Content = true;
                RunStatus = 2;
            }
            else if (_initiateAction != ActionE.Idle)
            {
                // A start or stop is still pending and the status has not caught up, so the button
                // stays disabled. With no pending action and the device not running, none of these
                // branches changes anything.
                IsActionChangeAllowed.Content = false;
                RunStatus = 1;
            }

            // ccm is the mode the device uses and scm the mode implied by the selected
            // VariableSetPoint; comparing them decides how that set point's status is judged.
            var ccm = (MTS2500Reader.TS2500ControlModes)TS2500reader.Data.GetValueInUnitSI(TS2500Key.SetPtCtrlMode.ToString());

            var scm = MTS2500Reader.TS2500ControlModes.Unknown;
            //find the appropriate control mode
            switch ((TS2500Key)VariableSetPoint.SetPtKey)
            {
                case TS2500Key.SetPtRHPcTs:
                    scm = MTS2500Reader.TS2500ControlModes.ControlModeRHPcTs;
                    break;
                case TS2500Key.SetPtRHPcTc:
                    scm = MTS2500Reader.TS2500ControlModes.ControlModeRHPcTc;
                    break;
                case TS2500Key.SetPtSatPress:
                    scm = MTS2500Reader.TS2500ControlModes.ControlModeSP;
                    break;
                case TS2500Key.SetPtDewPoint:
                    scm = MTS2500Reader.TS2500ControlModes.ControlModeDP;
                    break;
                case TS2500Key.SetPtFrostPoint:
                    scm = MTS2500Reader.TS2500ControlModes.ControlModeFP;
                    break;
            }

            var sp = double.MaxValue ;

            if (ccm != scm)
            {
                // Dew point and frost point selections can appear on the device as saturation
                // pressure mode. The status then comes from whether the device's saturation
                // pressure set point still matches the locally stored one, compared to 4
                // significant digits.
                if ( ccm == MTS2500Reader.TS2500ControlModes.ControlModeSP &&
                     (scm == MTS2500Reader.TS2500ControlModes.ControlModeFP ||
                      scm == MTS2500Reader.TS2500ControlModes.ControlModeDP))
                {
                    var v = TS2500reader.Data.GetValueInUnitMachine(TS2500Key.SetPtSatPress.ToString());
                    // The first time, when the local value is zero or below, the current device
                    // value is stored. Example: the device gives 1.2345 and the local value is 0,
                    // so the local value becomes 1.2345 and the comparison uses two equal values.
                    if (TS2500reader.SetPtSatPressInUnitMachineLocal <= 0)
                    {
                        TS2500reader.SetPtSatPressInUnitMachineLocal = v;
                    }

                    VariableSetPoint.UpdateStatus(Compare.HasMinimalDifferenceBySignDigits(v, TS2500reader.SetPtSatPressInUnitMachineLocal, 4));
                }
                else
                {
                    // Any other mismatch between device and selected mode marks the variable set
                    // point as a warning.
                    VariableSetPoint.UpdateStatus(SetPoint.StateE.Warning);
                }
               
            }
            else
            {
                // Modes agree, so the status is derived from the device's current value for that
                // set point key.
                sp = TS2500reader.Data.GetValueInUnitSI(VariableSetPoint.SetPtKey.ToString());
                VariableSetPoint.UpdateStatus(sp);
            }

            // Saturation temperature and flow are checked against the device on every update,
            // whatever the mode.
            sp = TS2500reader.Data.GetValueInUnitSI(SatTemperatureSetPoint.SetPtKey.ToString());
            SatTemperatureSetPoint.UpdateStatus(sp);

            sp = TS2500reader.Data.GetValueInUnitSI(FlowSetPoint.SetPtKey.ToString());
            FlowSetPoint.UpdateStatus(sp);

        }

        public RelayCommand<SetPoint> SetPtCommand { get; set; }

        /// <summary>
        /// Always true, so the edit command is never disabled.
        /// </summary>
        private bool CanExecuteSetPtCommand(SetPoint setPoint)
        {
                return true;
        }

        /// <summary>
        /// Opens a value dialog with the set point's current value, the user's unit, no range limit
        /// and two decimals. If the user confirms, the value is converted and sent on the thread
        /// pool. After the await the row is marked red until Data_NewValues updates its status.
        /// </summary>
        private async void        ExecutedSetPtCommand(SetPoint setPoint)
        {

       

            var valueSetter = new VMValueSetter(setPoint.SetPtKey.ToString(), setPoint.SetPt,
                TS2500reader.Data.GetUnitUser(setPoint.SetPtKey.ToString()), double.MinValue, double.MaxValue, false, "0.00");
            
            var isSet = VMValueSetter.ExecuteValueSetter(valueSetter);
            if (isSet)
            {
                await Task.Run(() =>
                {
                    setPoint.SetValue(valueSetter.Value.Content, valueSetter.ValueUnit.Content);
                    TS2500reader.SendSetPt((TS2500Key) setPoint.SetPtKey, setPoint.SetPtSI);
                });
                setPoint.UpdateStatus(_Lib.IntToImageConverter.ReportRowImage.Red);
            }
        }

      

        public RelayCommand SetRunStateCommand { get; set; }

        /// <summary>
        /// Always true, so the command itself is never disabled.
        /// </summary>
        private bool  CanExecuteSetRunStateCommand()
        {
            {
                  return true;
            }
        }

        
        /// <summary>
        /// The action comes from LngTxtAction.UserData, that is, what the button caption currently
        /// offers. Start runs at once; Stop asks for confirmation first and returns without change
        /// on any answer but Yes.
        /// </summary>
        private async void       ExecutedSetRunStateCommand()

        {
            
            if (LngTxtAction.UserData == ActionE.Start)
            {
                // The pending action is set and the button disabled before the call.
                // Data_NewValues then sees Start, and once Running is reported it re-enables the
                // button with the Stop caption.
                _initiateAction = ActionE.Start;
                RunStatus = 1;
                IsActionChangeAllowed.Content = false;
                await Task.Run(() =>
                {
                    TS2500reader.StartGenerator();
                });
            }
            else
            {
                if (MessageBox.Show("Stop Generator?", "Confirm", MessageBoxButtons.YesNo) != DialogResult.Yes)
                {
                    return;
                }

                // Same pattern as the start path: Data_NewValues switches the caption back to
                // Start once a non-running status is reported.
                _initiateAction = ActionE.Stop;
                RunStatus = 1;
                IsActionChangeAllowed.Content = false;
                await Task.Run(() =>
                {
                    _initiateAction = ActionE.Stop;
                    TS2500reader.StopGenerator();
                });
                
            }
            
        }

      
    }
}
