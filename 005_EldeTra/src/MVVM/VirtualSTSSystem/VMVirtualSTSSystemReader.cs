/*
 * Mirrors a virtual STS humidity generator's set points, control mode and run state for a WPF
 * view, and sends user edits back to the device. Each time the model reader raises Data.NewValues,
 * Data_NewValues runs Sync to refill set points that still hold the placeholder value. It then
 * sets Status and the Start/Stop button from any pending action, and marks each SetPoint by
 * comparing the device's values and control mode with what is shown. User edits go out through
 * SendSetPt, either from SetPtCommand or from SetPointChangedEvent, and run-state changes go
 * through StartGenerator and StopGenerator. The shared field _initiateAction links the command
 * handlers to the data callback.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;

using DRASATIX.WPF.Tools.Command;

using DRASATIX.WPF.Tools.Language;
using DRASATIX.WPF.Tools.Physics;
using static EldeTra.MVVM.Instruments.Generator.GeneratorTools;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using EldeTra.MVVM.Basic;
using EldeTra.instruments;
using EldeTra.MVVM.Virtual.VirtualSTSSystem;
using System.Windows.Forms;
using DRASATIX.PCL.Tools.Math;
using DRASATIX.WPF.Tools.UserControls.WindowValueInput;

namespace EldeTra.MVVM.VirtualSTSSystem
{
    /// <summary>
    /// View model around one MVirtualSTSSystemReader; all reads go through its Data store, keyed by
    /// enum names turned into strings.
    /// </summary>
    public class VMVirtualSTSSystemReader : ObservableClass
    {
        #region CTOR

        /// <summary>
        /// The reader must be fully initialised, since its Data store is read as soon as
        /// ControlMode is assigned below.
        /// </summary>
        public VMVirtualSTSSystemReader(MVirtualSTSSystemReader reader)
        {
            PData = reader.PData;
            SyncCommand = new RelayCommand(ExecuteSyncCommand);
            SetPtCommand = new RelayCommand<SetPoint>(ExecutedSetPtCommand, CanExecuteSetPtCommand);
            SetRunStateCommand = new RelayCommand(ExecutedSetRunStateCommand, CanExecuteSetRunStateCommand);

            // Each SetPoint and ControlSetPoint below is built on this same base view model.
            baseVM = reader.DV;
            VirtualSTSSystemReader = reader;

            // The last argument, -999.0, is below the -900 threshold that Sync checks on SetPt, so
            // set points still at that value get reloaded from the device.
            RHPcTcSetPoint = new SetPoint(baseVM, VirtualSTSSystemKey.SetPtRHPcTc, VirtualSTSSystemKey.ActualRHPcTc, -999.0);
            // Only the five control-mode set points subscribe to SetPointChangedEvent, so a change
            // to any of them is sent to the device at once.
            RHPcTcSetPoint.SetPointChangedEvent += SetPointChangedEvent;
            RHPcTsSetPoint = new SetPoint(baseVM, VirtualSTSSystemKey.SetPtRHPcTs, VirtualSTSSystemKey.ActualRHPcTs, -999.0);
            RHPcTsSetPoint.SetPointChangedEvent += SetPointChangedEvent;
            SatPressureSetPoint = new SetPoint(baseVM, VirtualSTSSystemKey.G1PSetPtSatPress, VirtualSTSSystemKey.G1PActualSatPress, -999.0);
            SatPressureSetPoint.SetPointChangedEvent += SetPointChangedEvent;
            DewpointSetPoint = new SetPoint(baseVM, VirtualSTSSystemKey.SetPtDewPoint, VirtualSTSSystemKey.CalcDewPoint, -999.0);
            DewpointSetPoint.SetPointChangedEvent += SetPointChangedEvent;
            FrostpointSetPoint = new SetPoint(baseVM, VirtualSTSSystemKey.G1PSetPtFrostPoint, VirtualSTSSystemKey.G1PActualFrostPoint, -999.0);
            FrostpointSetPoint.SetPointChangedEvent += SetPointChangedEvent;
            // This is temporary: assigning ControlMode = Modes[0] further down runs the
            // ControlMode setter, which replaces it with RHPcTsSetPoint.
            VariableSetPoint = RHPcTcSetPoint;
            // These five set points have no change subscription; they reach the device only
            // through SetPtCommand.
            SatTemperatureSetPoint = new SetPoint(baseVM, VirtualSTSSystemKey.SetPtSatTemp, VirtualSTSSystemKey.ActualSatTemp, -999.0);
            Use2PressureSetPoint = new SetPoint(baseVM, VirtualSTSSystemKey.G1PUse2PressureSetPt, VirtualSTSSystemKey.G1PUse2Pressure, -999.0);
            BathSatTemperatureSetPoint = new SetPoint(baseVM, VirtualSTSSystemKey.BathSetPtSatTemp, VirtualSTSSystemKey.BathActualSatTemp, -999.0);
            PreSatTemperatureSetPoint = new SetPoint(baseVM, VirtualSTSSystemKey.G1PSetPtPreSatTemp, VirtualSTSSystemKey.G1PActualPreSatTemp, -999.0);
            FlowSetPoint = new SetPoint(baseVM, VirtualSTSSystemKey.G1PSetPtFlow, VirtualSTSSystemKey.G1PActualFlow, -999.0);
            // Sync relies on this order by index: 0 RHPcTs, 1 RHPcTc, 2 dew point, 3 frost point, 4
            // saturation pressure.
            Modes.Add(new ControlSetPoint(baseVM, VirtualSTSSystemKey.SetPtRHPcTs, VirtualSTSSystemKey.ActualRHPcTs, MVirtualSTSSystemReader.VirtualSTSSystemModes.ControlModeRHPcTs, -999.0));
            Modes.Add(new ControlSetPoint(baseVM, VirtualSTSSystemKey.SetPtRHPcTc, VirtualSTSSystemKey.ActualRHPcTc, MVirtualSTSSystemReader.VirtualSTSSystemModes.ControlModeRHPcTc, -999.0));
            Modes.Add(new ControlSetPoint(baseVM, VirtualSTSSystemKey.SetPtDewPoint, VirtualSTSSystemKey.CalcDewPoint, MVirtualSTSSystemReader.VirtualSTSSystemModes.ControlModeDP, -999.0));
            Modes.Add(new ControlSetPoint(baseVM, VirtualSTSSystemKey.G1PSetPtFrostPoint, VirtualSTSSystemKey.CalcFrostPoint, MVirtualSTSSystemReader.VirtualSTSSystemModes.ControlModeFP, -999.0));
            Modes.Add(new ControlSetPoint(baseVM, VirtualSTSSystemKey.G1PSetPtSatPress, VirtualSTSSystemKey.G1PActualSatPress, MVirtualSTSSystemReader.VirtualSTSSystemModes.ControlModeSP, -999.0));
            // Must come after the SetPoints and VirtualSTSSystemReader are assigned, because the
            // setter reads Data and picks one of those SetPoints; a null property here would
            // throw.
            ControlMode = Modes[0];
            // Subscribed last so no data callback can reach Sync before every SetPoint and mode
            // exists.
            VirtualSTSSystemReader.Data.NewValues += Data_NewValues;

            // Both button captions are registered up front so that Sync and Data_NewValues can
            // later rebind LngTxtAction to either key.
            LanguageMan.Instance.Register("Start");
            LanguageMan.Instance.Register("Stop");
            LanguageMan.Instance.BindProperty("Start", LngTxtAction);
            LanguageMan.Instance.SaveLanguage("", "");
            LanguageMan.Instance.LanguageChangedEvent += LanguageChangedEvent;
        }

        #endregion CTOR

        #region Enums

        /// <summary>
        /// Filled by casting a number read from Data; any value other than Running is treated as
        /// not running by the logic below.
        /// </summary>
        public enum StatusE
        {
            Stopped = 0,
            Running = 1,
            Shutdown = 3,
        }

        /// <summary>
        /// Idle means no start or stop request is waiting for the device to confirm it.
        /// </summary>
        public enum ActionE
        {
            Start,
            Stop,
            Idle
        }

        #endregion Enums

        VMBasicInstrument baseVM;

        StatusE _status = StatusE.Stopped;
        /// <summary>
        /// Set to 1 while a start or stop is pending and to 2 once Sync or the data callback sees
        /// it settled.
        /// </summary>
        int _runStatus;
        /// <summary>
        /// The SetPoint that matches the current control mode; Data_NewValues uses its SetPtKey to
        /// work out which device mode is expected.
        /// </summary>
        SetPoint _variableSetPoint;
        ControlSetPoint _controlMode;
        /// <summary>
        /// Written by the run-state command and cleared to Idle by Data_NewValues or Sync; it is
        /// also written inside the background task of the stop path.
        /// </summary>
        ActionE _initiateAction;

        #region Public Properties

        public MVirtualSTSSystemReader VirtualSTSSystemReader { get; private set; }

        public StatusE Status
        {
            get { return _status; }
            set
            {
                _status = value;
                RaisePropertyChanged(nameof(Status));
            }
        }

        public int RunStatus
        {
            get { return _runStatus; }
            set
            {
                _runStatus = value;
                RaisePropertyChanged(nameof(RunStatus));
            }
        }

        /// <summary>
        /// Raises PropertyChanged even when the same instance is assigned again, so Sync's repeated
        /// assignments refresh the view.
        /// </summary>
        public SetPoint VariableSetPoint
        {
            get => _variableSetPoint;
            set
            {
                _variableSetPoint = value;
                RaisePropertyChanged(nameof(VariableSetPoint));
            }
        }
        public SetPoint RHPcTcSetPoint { get; set; }
        public SetPoint RHPcTsSetPoint { get; set; }
        public SetPoint SatPressureSetPoint { get; set; }
        public SetPoint DewpointSetPoint { get; set; }
        public SetPoint FrostpointSetPoint { get; set; }
        public SetPoint Use2PressureSetPoint { get; set; }
        public SetPoint BathSatTemperatureSetPoint { get; set; }
        public SetPoint PreSatTemperatureSetPoint { get; set; }
        public SetPoint SatTemperatureSetPoint { get; set; }
        public SetPoint FlowSetPoint { get; set; }

        /// <summary>
        /// Switches VariableSetPoint to the SetPoint for the chosen mode and reloads its value from
        /// Data. For example, assigning Modes[2] (key SetPtDewPoint) selects DewpointSetPoint and
        /// loads it with the SI value stored under SetPtDewPoint.
        /// </summary>
        public ControlSetPoint ControlMode
        {
            get => _controlMode;
            set
            {
                _controlMode = value;

                double dewpoint = VirtualSTSSystemReader.Data.GetValueInUnitSI(VirtualSTSSystemKey.SetPtSatTemp.ToString());
                double pressure = VirtualSTSSystemReader.Data.GetValueInUnitSI(VirtualSTSSystemKey.G1PSetPtSatPress.ToString());
                double actualPressureChamber = VirtualSTSSystemReader.Data.GetValueInUnitSI(VirtualSTSSystemKey.ActualChamberPress.ToString());
                
                double frostPoint = VirtualSTSSystemReader.Data.GetValueInUnitSI(VirtualSTSSystemKey.G1PSetPtFrostPoint.ToString());
                double dewPoint = VirtualSTSSystemReader.Data.GetValueInUnitSI(VirtualSTSSystemKey.SetPtDewPoint.ToString());

                // The mode's SetPtKey is cast back to VirtualSTSSystemKey, so each case here must
                // match the set point key given when the ControlSetPoint was built.
                switch ((VirtualSTSSystemKey)_controlMode.SetPtKey)
                {
                    case VirtualSTSSystemKey.SetPtRHPcTc:
                        VariableSetPoint = RHPcTcSetPoint;
                        VariableSetPoint.SetValueInSI(VirtualSTSSystemReader.Data.GetValueInUnitSI(VirtualSTSSystemKey.SetPtRHPcTc.ToString()), Physics.UnitE.DimensionlessWithNoFactor);
                        break;
                    case VirtualSTSSystemKey.SetPtRHPcTs:
                        VariableSetPoint = RHPcTsSetPoint;
                        VariableSetPoint.SetValueInSI(VirtualSTSSystemReader.Data.GetValueInUnitSI(VirtualSTSSystemKey.SetPtRHPcTs.ToString()), Physics.UnitE.DimensionlessWithNoFactor);
                        break;

                    case VirtualSTSSystemKey.G1PSetPtSatPress:
                        VariableSetPoint = SatPressureSetPoint;
                        VariableSetPoint.SetValueInSI(VirtualSTSSystemReader.Data.GetValueInUnitSI(VirtualSTSSystemKey.G1PSetPtSatPress.ToString()), Physics.UnitE.DimensionlessWithNoFactor);
                        break;

                    case VirtualSTSSystemKey.SetPtDewPoint:
                        VariableSetPoint = DewpointSetPoint;
                        VariableSetPoint.SetValueInSI(dewPoint, Physics.UnitE.DimensionlessWithNoFactor);
                        break;

                    case VirtualSTSSystemKey.G1PSetPtFrostPoint:
                        VariableSetPoint = FrostpointSetPoint;
                        VariableSetPoint.SetValueInSI(frostPoint, Physics.UnitE.DimensionlessWithNoFactor);
                        break;

                    // For these keys and any other key, VariableSetPoint keeps its earlier value.
                    case VirtualSTSSystemKey.CalcDewPoint:
                        break;
                    case VirtualSTSSystemKey.CalcFrostPoint:
                        break;
                    default:
                        break;
                }

                RaisePropertyChanged(nameof(ControlMode));
                // The log line prints the ControlSetPoint through its ToString.
                System.Console.WriteLine("ControlMode Changed To " + value);
            }
        }
        
        public ObservableProperty<string> LanguageChanged { get; set; } = new ObservableProperty<string>() { Content = "" };
        /// <summary>
        /// Starts false, which keeps the action button disabled until Sync or a confirmed start or
        /// stop sets it to true.
        /// </summary>
        public ObservableProperty<bool> IsActionChangeAllowed { get; set; } = new ObservableProperty<bool>() { Content = false };
        /// <summary>
        /// UserData holds which action the button will perform next; ExecutedSetRunStateCommand
        /// branches on it.
        /// </summary>
        public LngTxtProperty<ActionE> LngTxtAction { get; set; } = new LngTxtProperty<ActionE>() { UserData = ActionE.Start };
        public ObservableCollection<ControlSetPoint> Modes { get; set; } = new ObservableCollection<ControlSetPoint>();

        public IProfilerData PData { get; set; }

        #endregion Public Properties

        #region LanguageChangedEvent

        /// <summary>
        /// Passes the new language key into an observable property so bindings that depend on the
        /// language can refresh.
        /// </summary>
        private void LanguageChangedEvent(object sender, LanguageMan.LanguageChangedEventArgs e)
        {
            LanguageChanged.Content = e.LanguageKey;
        }

        #endregion LanguageChangedEvent

        #region Sync


        /// <summary>
        /// Reloads state from the device. Without force, each group is reloaded only while its set
        /// point still holds a value of -900 or lower, so values already shown are not overwritten
        /// on each data update. The SyncCommand passes true to reload everything.
        /// </summary>
        private void Sync(bool force = false)
        {
            // One check on the variable set point decides whether all five mode set points, the
            // status and the control mode are reloaded together.
            if (force || VariableSetPoint.SetPt <= -900)
            {
                Status = (StatusE)(int)VirtualSTSSystemReader.Data.GetValueInUnitSI(TS2500Key.ActualStatus.ToString());
                _initiateAction = ActionE.Idle;
                IsActionChangeAllowed.Content = true;
                // A sync drops any pending action, so the button is enabled again and labelled
                // from the status that was just read.
                RunStatus = 2;
                if (Status == StatusE.Running)
                {
                    LanguageMan.Instance.BindProperty("Stop", LngTxtAction, ActionE.Stop);

                }
                else if (Status != StatusE.Running)
                {
                    LanguageMan.Instance.BindProperty("Start", LngTxtAction, ActionE.Start);
                }
                // Each value is read in SI and paired with the unit the user chose for it, so
                // SetValueInSI can show it in that unit.
                double val = VirtualSTSSystemReader.Data.GetValueInUnitSI(TS2500Key.SetPtRHPcTs.ToString());
                Physics.UnitE unit = VirtualSTSSystemReader.Data.GetUnitUser(TS2500Key.SetPtRHPcTs.ToString());
                RHPcTsSetPoint.SetValueInSI(val, unit);
                val = VirtualSTSSystemReader.Data.GetValueInUnitSI(TS2500Key.SetPtRHPcTc.ToString());
                unit = VirtualSTSSystemReader.Data.GetUnitUser(VirtualSTSSystemKey.SetPtRHPcTc.ToString());
                RHPcTcSetPoint.SetValueInSI(val, unit);
                val = VirtualSTSSystemReader.Data.GetValueInUnitSI(VirtualSTSSystemKey.G1PSetPtSatPress.ToString());
                unit = VirtualSTSSystemReader.Data.GetUnitUser(VirtualSTSSystemKey.G1PSetPtSatPress.ToString());
                SatPressureSetPoint.SetValueInSI(val, unit);
                val = VirtualSTSSystemReader.Data.GetValueInUnitSI(VirtualSTSSystemKey.SetPtDewPoint.ToString());
                unit = VirtualSTSSystemReader.Data.GetUnitUser(VirtualSTSSystemKey.SetPtDewPoint.ToString());
                DewpointSetPoint.SetValueInSI(val, unit);
                val = VirtualSTSSystemReader.Data.GetValueInUnitSI(VirtualSTSSystemKey.G1PSetPtFrostPoint.ToString());
                unit = VirtualSTSSystemReader.Data.GetUnitUser(VirtualSTSSystemKey.G1PSetPtFrostPoint.ToString());
                FrostpointSetPoint.SetValueInSI(val, unit);

                // The device's control mode is stored in Data as a number and cast to the model's
                // mode enum.
                MVirtualSTSSystemReader.VirtualSTSSystemModes mode = (MVirtualSTSSystemReader.VirtualSTSSystemModes)(int)VirtualSTSSystemReader.Data.GetValueInUnitSI(VirtualSTSSystemKey.SetPtCtrlMode.ToString());
                // When the device reports saturation-pressure mode while dew point or frost point
                // is selected here, the selection is kept. For example, device mode ControlModeSP
                // with ControlMode == Modes[3] becomes ControlModeFP, so FrostpointSetPoint stays
                // the variable set point.
                if (mode == MVirtualSTSSystemReader.VirtualSTSSystemModes.ControlModeSP && ControlMode == Modes[2])
                {
                    mode = MVirtualSTSSystemReader.VirtualSTSSystemModes.ControlModeDP;
                }
                else if (mode == MVirtualSTSSystemReader.VirtualSTSSystemModes.ControlModeSP && ControlMode == Modes[3])
                {
                    mode = MVirtualSTSSystemReader.VirtualSTSSystemModes.ControlModeFP;
                }
                // Each case sets VariableSetPoint and then ControlMode; the ControlMode setter
                // also reloads that set point's value from Data. An unknown mode leaves both
                // unchanged.
                switch (mode)
                {
                    case MVirtualSTSSystemReader.VirtualSTSSystemModes.ControlModeRHPcTs:
                        VariableSetPoint = RHPcTsSetPoint;
                        ControlMode = Modes[0];
                        break;
                    case MVirtualSTSSystemReader.VirtualSTSSystemModes.ControlModeRHPcTc:
                        VariableSetPoint = RHPcTcSetPoint;
                        ControlMode = Modes[1];
                        break;
                    case MVirtualSTSSystemReader.VirtualSTSSystemModes.ControlModeSP:
                        VariableSetPoint = SatPressureSetPoint;
                        ControlMode = Modes[4];
                        break;
                    case MVirtualSTSSystemReader.VirtualSTSSystemModes.ControlModeDP:
                        VariableSetPoint = DewpointSetPoint;
                        ControlMode = Modes[2];
                        break;
                    case MVirtualSTSSystemReader.VirtualSTSSystemModes.ControlModeFP:
                        VariableSetPoint = FrostpointSetPoint;
                        ControlMode = Modes[3];
                        break;
                    default:
                        break;
                }
            }

            // The other five set points are each checked on their own placeholder value, so one
            // can be reloaded while the rest are left as they are.
            if (force || SatTemperatureSetPoint.SetPt <= -900)
            {
                double val = VirtualSTSSystemReader.Data.GetValueInUnitSI(VirtualSTSSystemKey.SetPtSatTemp.ToString());
                Physics.UnitE unit = VirtualSTSSystemReader.Data.GetUnitUser(VirtualSTSSystemKey.SetPtSatTemp.ToString());

                SatTemperatureSetPoint.SetValueInSI(val, unit);
            }
            if (force || Use2PressureSetPoint.SetPt <= -900)
            {
                double val = VirtualSTSSystemReader.Data.GetValueInUnitSI(VirtualSTSSystemKey.G1PUse2PressureSetPt.ToString());
                Physics.UnitE unit = VirtualSTSSystemReader.Data.GetUnitUser(VirtualSTSSystemKey.G1PUse2PressureSetPt.ToString());

                Use2PressureSetPoint.SetValueInSI(val, unit);
            }
            if (force || BathSatTemperatureSetPoint.SetPt <= -900)
            {
                double val = VirtualSTSSystemReader.Data.GetValueInUnitSI(VirtualSTSSystemKey.BathSetPtSatTemp.ToString());
                Physics.UnitE unit = VirtualSTSSystemReader.Data.GetUnitUser(VirtualSTSSystemKey.BathSetPtSatTemp.ToString());

                BathSatTemperatureSetPoint.SetValueInSI(val, unit);
            }
            if (force || PreSatTemperatureSetPoint.SetPt <= -900)
            {
                double val = VirtualSTSSystemReader.Data.GetValueInUnitSI(VirtualSTSSystemKey.G1PSetPtPreSatTemp.ToString());
                Physics.UnitE unit = VirtualSTSSystemReader.Data.GetUnitUser(VirtualSTSSystemKey.G1PSetPtPreSatTemp.ToString());

                PreSatTemperatureSetPoint.SetValueInSI(val, unit);
            }
            if (force || FlowSetPoint.SetPt <= -900)
            {
                double val = VirtualSTSSystemReader.Data.GetValueInUnitSI(VirtualSTSSystemKey.G1PSetPtFlow.ToString());
                Physics.UnitE unit = VirtualSTSSystemReader.Data.GetUnitUser(VirtualSTSSystemKey.G1PSetPtFlow.ToString());

                FlowSetPoint.SetValueInSI(val, unit);
            }
        }

        /// <summary>
        /// Bound to SyncCommand; forces a full reload whatever the set points hold.
        /// </summary>
        private void ExecuteSyncCommand()
        {
            Sync(true);
        }

        #endregion Sync

        #region Data

        /// <summary>
        /// Runs on each Data.NewValues from the model reader. It syncs any set points that still
        /// hold the placeholder, resolves a pending start or stop, and then sets the status of
        /// every SetPoint.
        /// </summary>
        private void Data_NewValues(object sender, EventArgs args)
        {
            Sync();
            // Status is read again here so a change is seen even when Sync skipped its block.
            Status = (StatusE)(int)VirtualSTSSystemReader.Data.GetValueInUnitSI(InstrumentTS2500Key.ActualStatus.ToString());
            // A start is confirmed only once the device reports Running, and a stop only once it
            // reports anything else. Until then the button stays disabled with RunStatus 1.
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

            // Compares the mode the device reports with the mode implied by the shown
            // VariableSetPoint.
            var actualControlModeVirtualSTSSystemReader = (MVirtualSTSSystemReader.VirtualSTSSystemModes)(int)VirtualSTSSystemReader.Data.GetValueInUnitSI(VirtualSTSSystemKey.SetPtCtrlMode.ToString());
            MVirtualSTSSystemReader.VirtualSTSSystemModes expectedModeVirtualSTSSystemReader = MVirtualSTSSystemReader.VirtualSTSSystemModes.Unknown;
            // Calc keys, and any key not listed, leave the expected mode at Unknown.
            switch ((VirtualSTSSystemKey)VariableSetPoint.SetPtKey)
            {
                case VirtualSTSSystemKey.SetPtRHPcTs:
                    expectedModeVirtualSTSSystemReader = MVirtualSTSSystemReader.VirtualSTSSystemModes.ControlModeRHPcTs;
                    break;
                case VirtualSTSSystemKey.SetPtRHPcTc:
                    expectedModeVirtualSTSSystemReader = MVirtualSTSSystemReader.VirtualSTSSystemModes.ControlModeRHPcTc;
                    break;
                case VirtualSTSSystemKey.G1PSetPtSatPress:
                    expectedModeVirtualSTSSystemReader = MVirtualSTSSystemReader.VirtualSTSSystemModes.ControlModeSP;
                    break;
                case VirtualSTSSystemKey.SetPtDewPoint:
                    expectedModeVirtualSTSSystemReader = MVirtualSTSSystemReader.VirtualSTSSystemModes.ControlModeDP;
                    break;
                case VirtualSTSSystemKey.G1PSetPtFrostPoint:
                    expectedModeVirtualSTSSystemReader = MVirtualSTSSystemReader.VirtualSTSSystemModes.ControlModeFP;
                    break;
                case VirtualSTSSystemKey.CalcDewPoint:
                    break;
                case VirtualSTSSystemKey.CalcFrostPoint:
                    break;

            }

            // Always overwritten before it is used.
            double svalue = double.MaxValue;
            // A mismatch sets Warning, except when the device reports saturation-pressure mode and
            // dew point or frost point is expected. Sync treats that pair as matching.
            if ((actualControlModeVirtualSTSSystemReader != expectedModeVirtualSTSSystemReader) && (!(actualControlModeVirtualSTSSystemReader == MVirtualSTSSystemReader.VirtualSTSSystemModes.ControlModeSP && expectedModeVirtualSTSSystemReader == MVirtualSTSSystemReader.VirtualSTSSystemModes.ControlModeFP)) && (!(actualControlModeVirtualSTSSystemReader == MVirtualSTSSystemReader.VirtualSTSSystemModes.ControlModeSP && expectedModeVirtualSTSSystemReader == MVirtualSTSSystemReader.VirtualSTSSystemModes.ControlModeDP)))
            {
                VariableSetPoint.UpdateStatus(SetPoint.StateE.Warning);
            }
            else
            {
                // When the modes agree, the set point's status is set from the device value stored
                // under its own key.
                if (actualControlModeVirtualSTSSystemReader == expectedModeVirtualSTSSystemReader)
                {
                    svalue = VirtualSTSSystemReader.Data.GetValueInUnitSI(VariableSetPoint.SetPtKey.ToString());
                    VariableSetPoint.UpdateStatus(svalue);
                }
                else if ((actualControlModeVirtualSTSSystemReader == MVirtualSTSSystemReader.VirtualSTSSystemModes.ControlModeSP && expectedModeVirtualSTSSystemReader == MVirtualSTSSystemReader.VirtualSTSSystemModes.ControlModeFP) || (actualControlModeVirtualSTSSystemReader == MVirtualSTSSystemReader.VirtualSTSSystemModes.ControlModeSP && expectedModeVirtualSTSSystemReader == MVirtualSTSSystemReader.VirtualSTSSystemModes.ControlModeDP))
                {
                    // In the dew point or frost point case the check uses the pressure set point,
                    // in machine units, against the reader's locally held copy.
                    double pressure = VirtualSTSSystemReader.Data.GetValueInUnitMachine(VirtualSTSSystemKey.G1PSetPtSatPress.ToString());
                    // A local copy of zero or less is first filled with the current device value,
                    // so the first comparison always matches.
                    if (VirtualSTSSystemReader.SetPtSatPressInUnitMachineLocal <= 0)
                    {
                        VirtualSTSSystemReader.SetPtSatPressInUnitMachineLocal = pressure;
                    }
                    // Compared to four significant digits; for example, 101300 and 101320 both
                    // round to 1.013E5 at that precision.
                    bool hasMinimalDifferenceBySignDigits = Compare.HasMinimalDifferenceBySignDigits(pressure, VirtualSTSSystemReader.SetPtSatPressInUnitMachineLocal, 4);
                    VariableSetPoint.UpdateStatus(hasMinimalDifferenceBySignDigits);
                }
            }
            // These five set points are always updated from their device values, whatever the
            // control mode.
            svalue = VirtualSTSSystemReader.Data.GetValueInUnitSI(VirtualSTSSystemKey.SetPtSatTemp.ToString());
            SatTemperatureSetPoint.UpdateStatus(svalue);
            svalue = VirtualSTSSystemReader.Data.GetValueInUnitSI(VirtualSTSSystemKey.G1PUse2PressureSetPt.ToString());
            Use2PressureSetPoint.UpdateStatus(svalue);
            svalue = VirtualSTSSystemReader.Data.GetValueInUnitSI(VirtualSTSSystemKey.BathSetPtSatTemp.ToString());
            BathSatTemperatureSetPoint.UpdateStatus(svalue);
            svalue = VirtualSTSSystemReader.Data.GetValueInUnitSI(VirtualSTSSystemKey.G1PSetPtPreSatTemp.ToString());
            PreSatTemperatureSetPoint.UpdateStatus(svalue);
            svalue = VirtualSTSSystemReader.Data.GetValueInUnitSI(VirtualSTSSystemKey.G1PSetPtFlow.ToString());
            FlowSetPoint.UpdateStatus(svalue);
        }
        /// <summary>
        /// Handles a change to one of the five control-mode set points. It first shows the set
        /// point as Red and then sends its SI value to the device under its own key, cast to
        /// VirtualSTSSystemKey.
        /// </summary>
        private void SetPointChangedEvent(object sender, SetPoint.SetPointChangedEventArgs e)
        {
            e.ModifiedSetPoint.UpdateStatus(_Lib.IntToImageConverter.ReportRowImage.Red);

            VirtualSTSSystemReader.SendSetPt((VirtualSTSSystemKey)e.ModifiedSetPoint.SetPtKey, e.ModifiedSetPoint.SetPtSI);
        }
        #endregion Data

        #region Commands

        public RelayCommand SyncCommand { get; set; }
        public RelayCommand<SetPoint> SetPtCommand { get; set; }
        /// <summary>
        /// Always allowed.
        /// </summary>
        private bool CanExecuteSetPtCommand(SetPoint setPoint) => true;
        
        /// <summary>
        /// Opens a modal value dialog for the set point, sends the result to the device, and marks
        /// it Red until a later data update sets its status again.
        /// </summary>
        private async void ExecutedSetPtCommand(SetPoint setPoint)
        {
            // The dialog starts from the current SetPt and the user's unit, with no bounds
            // (double.MinValue to double.MaxValue) and a two-decimal format.
            VMValueSetter vm = new VMValueSetter(setPoint.SetPtKey.ToString(), setPoint.SetPt, VirtualSTSSystemReader.Data.GetUnitUser(setPoint.SetPtKey.ToString()),
                double.MinValue, double.MaxValue, false, "0.00");
            // Nothing changes when the dialog is cancelled.
            if (VMValueSetter.ExecuteValueSetter(vm))
            {
                // Setting and sending run on a thread-pool thread so a slow device call does not
                // block the UI thread.
                await Task.Run(() =>
                {
                    setPoint.SetValue(vm.Value.Content, vm.ValueUnit.Content);
                    VirtualSTSSystemReader.SendSetPt((VirtualSTSSystemKey)setPoint.SetPtKey, setPoint.SetPtSI);
                });
                // Runs on the calling context after the send finishes, so the Red marker appears
                // only after SendSetPt returns.
                setPoint.UpdateStatus(_Lib.IntToImageConverter.ReportRowImage.Red);
            }
        }
        public RelayCommand SetRunStateCommand { get; set; }
        private bool CanExecuteSetRunStateCommand() => true;

        /// <summary>
        /// Starts or stops the generator according to the button's current action. It first records
        /// the request in _initiateAction and disables the button, so Data_NewValues can confirm it
        /// when the device status changes.
        /// </summary>
        private async void ExecutedSetRunStateCommand()
        {
            // Start needs no confirmation; stop asks first.
            if (LngTxtAction.UserData == ActionE.Start)
            {
                _initiateAction = ActionE.Start;
                RunStatus = 1;
                IsActionChangeAllowed.Content = false;
                await Task.Run(() =>
                {
                    VirtualSTSSystemReader.StartGenerator();
                });
            }
            else
            {
                // A Windows Forms Yes/No box is used; any answer other than Yes leaves the state
                // unchanged.
                if (System.Windows.Forms.MessageBox.Show("Stop Generator?", "Confirm", MessageBoxButtons.YesNo) != DialogResult.Yes)
                    return;
                _initiateAction = ActionE.Stop;
                RunStatus = 1;
                IsActionChangeAllowed.Content = false;
                await Task.Run(() =>
                {
                    // The same value is written again from the background thread before
                    // StopGenerator runs.
                    _initiateAction = ActionE.Stop;
                    VirtualSTSSystemReader.StopGenerator();
                });
            }
        }

        #endregion Commands
    }
}
