/*
 * View model for a G1 generator control panel. It builds one SetPoint per controlled quantity, a
 * list of selectable control modes, and commands for syncing, editing set points and starting or
 * stopping the generator. Device readings arrive through the reader's Data.NewValues event.
 * Data_NewValues then runs Sync, refreshes Status, resolves any pending start/stop request and
 * colours each set point by comparing device values. User edits reach the device through
 * G1Reader.SendSetPt. The _initiateAction, VariableSetPoint and ControlMode state is shared
 * between the command handlers and the event handler.
 */
using EldeTra.instruments;
using EldeTra.lib;
using EldeTra.MVVM._Lib;
using EldeTra.MVVM.Basic;
using static EldeTra.MVVM.Instruments.Generator.GeneratorTools;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using DRASATIX.PCL.Tools.Math;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Language;
using DRASATIX.WPF.Tools.Physics;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DRASATIX.WPF.Tools.UserControls.WindowValueInput;

namespace EldeTra.MVVM.G1
{
    #region Main VM
    /// <summary>
    /// Binds a G1 reader to the UI: it reads values from G1Reader.Data and writes set points and
    /// run commands back through G1Reader.
    /// </summary>
    public class VMG1ControlNew : ObservableClass
    {
        VMBasicInstrument baseVM;

        /// <summary>
        /// Start/stop request not yet confirmed by the device. Its default is ActionE.Start (value
        /// 0) until a forced Sync or a confirmed run state sets it to Idle.
        /// </summary>
        ActionE _initiateAction;

        /// <summary>
        /// Next action of the run button, and the pending-request marker; Idle means nothing is
        /// pending.
        /// </summary>
        public enum ActionE
        {
            Start,
            Stop,
            Idle
        }

        /// <summary>
        /// Filled by casting the device's numeric RUN value; only Running is compared anywhere
        /// here, and a RUN value of 2 has no named member.
        /// </summary>
        public enum StatusE
        {
            Stopped,
            Running,
            Shutdown = 3
        }

        public MG1ReaderNew G1Reader { get; private set; }

        private StatusE _status;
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
        /// Holds the current language key, set by LanguageChangedEvent.
        /// </summary>
        public ObservableProperty<string> LanguageChanged { get; set; } = new ObservableProperty<string> { Content = "" };
        /// <summary>
        /// False while a start/stop request is waiting for the device to confirm it; set back to
        /// true once resolved.
        /// </summary>
        public ObservableProperty<bool> IsActionChangeAllowed { get; set; } = new ObservableProperty<bool> { Content = false };

        private int _runStatus;
        /// <summary>
        /// Set to 1 while a start/stop request is pending and to 2 once resolved; it starts at 0
        /// until the first resolution.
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
        /// UserData holds the action the run button will perform next; BindProperty swaps both the
        /// displayed text and this value between Start and Stop.
        /// </summary>
        public LngTxtProperty<ActionE> LngTxtAction { get; set; } = new LngTxtProperty<ActionE> { UserData = ActionE.Start };

        /// <summary>
        /// Selectable control modes, filled once in the constructor; PercentVolumeSetPt never gets
        /// an entry.
        /// </summary>
        public ObservableCollection<ControlSetPoint> Modes { get; set; } = new ObservableCollection<ControlSetPoint>();


        SetPoint _variableSetPoint;
        /// <summary>
        /// Set point tied to the selected control mode; Data_NewValues derives the expected device
        /// mode from its SetPtKey.
        /// </summary>
        public SetPoint VariableSetPoint
        {
            get { return _variableSetPoint; }
            set
            {
                _variableSetPoint = value;
                RaisePropertyChanged("VariableSetPoint");
            }
        }

        /// <summary>
        /// The first eight set points send their changes to the device through
        /// SetPointChangedEvent; SatTemperatureSetPoint and FlowSetPoint are not subscribed.
        /// </summary>
        public SetPoint RH3SetPoint { get; set; }
        public SetPoint RH2SetPoint { get; set; }
        public SetPoint RH1SetPoint { get; set; }
        public SetPoint SatPressureSetPoint { get; set; }
        public SetPoint MixingRatioSetPoint { get; set; }
        public SetPoint PercentVolumeSetPoint { get; set; }
        public SetPoint DewpointSetPoint { get; set; }
        public SetPoint FrostpointSetPoint { get; set; }
        public SetPoint SatTemperatureSetPoint { get; set; }
        public SetPoint FlowSetPoint { get; set; }


        ControlSetPoint _controlMode;
        /// <summary>
        /// Returns null when no mode has the key, e.g. RH2SET on a non-G2 reader or
        /// PercentVolumeSetPt.
        /// </summary>
        ControlSetPoint GetMode(G1Key key)
        {
            return Modes.FirstOrDefault(m => (G1Key)m.SetPtKey == key);
        }
        /// <summary>
        /// The setter moves VariableSetPoint to the set point of the chosen mode and reloads its
        /// value from the reader's data.
        /// </summary>
        public ControlSetPoint ControlMode
        {
            get { return _controlMode; }
            set
            {
                _controlMode = value;
                var DPInUnitSI = G1Reader.Data.GetValueInUnitSI(G1Key.TSSET.ToString());
                var PSPIDInUnitSI = G1Reader.Data.GetValueInUnitSI(G1Key.PSPIDSETPT.ToString());
                var chamberPressure = G1Reader.Data.GetValueInUnitSI(G1Key.CHAMBERPRESSURE.ToString());
                var dp = G1Reader.Data.GetValueInUnitSI(G1Key.DPSET.ToString());
                var fp = G1Reader.Data.GetValueInUnitSI(G1Key.FPSET.ToString());

                // Each case loads the device's stored SI value with DimensionlessWithNoFactor as
                // the unit, unlike Sync, which passes each key's user unit; MixingRatioLimit and
                // unlisted keys leave VariableSetPoint as it was.
                switch ((G1Key)_controlMode.SetPtKey)
                {
                    case G1Key.RH3SET:
                        VariableSetPoint = RH3SetPoint;
                        VariableSetPoint.SetValueInSI(G1Reader.Data.GetValueInUnitSI(G1Key.RH3SET.ToString()), Physics.UnitE.DimensionlessWithNoFactor);
                        break;
                    case G1Key.RH2SET:
                        VariableSetPoint = RH2SetPoint;
                        VariableSetPoint.SetValueInSI(G1Reader.Data.GetValueInUnitSI(G1Key.RH2SET.ToString()), Physics.UnitE.DimensionlessWithNoFactor);
                        break;
                    case G1Key.RH1SET:
                        VariableSetPoint = RH1SetPoint;
                        VariableSetPoint.SetValueInSI(G1Reader.Data.GetValueInUnitSI(G1Key.RH1SET.ToString()), Physics.UnitE.DimensionlessWithNoFactor);
                        break;
                    case G1Key.PSPIDSETPT:
                        VariableSetPoint = SatPressureSetPoint;
                        VariableSetPoint.SetValueInSI(G1Reader.Data.GetValueInUnitSI(G1Key.PSPIDSETPT.ToString()), Physics.UnitE.DimensionlessWithNoFactor);
                        break;
                    case G1Key.MixingRatioSetPt:
                        VariableSetPoint = MixingRatioSetPoint;
                        VariableSetPoint.SetValueInSI(G1Reader.Data.GetValueInUnitSI(G1Key.MixingRatioSetPt.ToString()), Physics.UnitE.DimensionlessWithNoFactor);
                        break;
                    case G1Key.PercentVolumeSetPt:
                        VariableSetPoint = PercentVolumeSetPoint;
                        VariableSetPoint.SetValueInSI(G1Reader.Data.GetValueInUnitSI(G1Key.PercentVolumeSetPt.ToString()), Physics.UnitE.DimensionlessWithNoFactor);
                        break;
                    case G1Key.DPSET:
                        VariableSetPoint = DewpointSetPoint;
                        VariableSetPoint.SetValueInSI(dp, Physics.UnitE.DimensionlessWithNoFactor);
                        break;
                    case G1Key.FPSET:
                        VariableSetPoint = FrostpointSetPoint;
                        VariableSetPoint.SetValueInSI(fp, Physics.UnitE.DimensionlessWithNoFactor);
                        break;
                    case G1Key.MixingRatioLimit:
                        break;
                }

                RaisePropertyChanged("ControlMode");
                Console.WriteLine("ControlMode Changed To " + value);
            }
        }


        public IProfilerData PData { get; set; }



        /// <summary>
        /// Order matters: G1Reader must be assigned and Modes filled before ControlMode is set,
        /// because the setter reads G1Reader.Data and dereferences the chosen mode.
        /// </summary>
        public VMG1ControlNew(MG1ReaderNew reader)
        {
            PData = reader.PData;

            SyncCommand = new RelayCommand((ExecuteSyncCommand));
            SetPtCommand = new RelayCommand<SetPoint>(ExecutedSetPtCommand, CanExecuteSetPtCommand);
            SetRunStateCommand = new RelayCommand(ExecutedSetRunStateCommand, CanExecuteSetRunStateCommand);

            baseVM = reader.DV;    // parent instance
            G1Reader = reader;
            // Each SetPoint pairs the key written to the device with the key of the matching
            // measured value.
            RH3SetPoint = new SetPoint(baseVM, G1Key.RH3SET, G1Key.RH3);
            RH3SetPoint.SetPointChangedEvent += SetPointChangedEvent;
            RH2SetPoint = new SetPoint(baseVM, G1Key.RH2SET, G1Key.RH2);
            RH2SetPoint.SetPointChangedEvent += SetPointChangedEvent;
            RH1SetPoint = new SetPoint(baseVM, G1Key.RH1SET, G1Key.RH1);
            RH1SetPoint.SetPointChangedEvent += SetPointChangedEvent;
            SatPressureSetPoint = new SetPoint(baseVM, G1Key.PSPIDSETPT, G1Key.SATPRESSURE);
            SatPressureSetPoint.SetPointChangedEvent += SetPointChangedEvent;
            MixingRatioSetPoint = new SetPoint(baseVM, G1Key.MixingRatioSetPt, G1Key.MixingRatio);
            MixingRatioSetPoint.SetPointChangedEvent += SetPointChangedEvent;
            PercentVolumeSetPoint = new SetPoint(baseVM, G1Key.PercentVolumeSetPt, G1Key.PercentVolume);
            PercentVolumeSetPoint.SetPointChangedEvent += SetPointChangedEvent;
            DewpointSetPoint = new SetPoint(baseVM, G1Key.DPSET, G1Key.DEWPOINT);
            DewpointSetPoint.SetPointChangedEvent += SetPointChangedEvent;
            FrostpointSetPoint = new SetPoint(baseVM, G1Key.FPSET, G1Key.FROSTPOINT);
            FrostpointSetPoint.SetPointChangedEvent += SetPointChangedEvent;
            // Default selection before the first sync; the ControlMode assignment below also picks
            // RH1SetPoint.
            VariableSetPoint = RH1SetPoint;
            SatTemperatureSetPoint = new SetPoint(baseVM, G1Key.TSSET, G1Key.SATFLUIDTEMP);
            FlowSetPoint = new SetPoint(baseVM, G1Key.FLOWSET, G1Key.FLOWRATE);

            // RH1 is always offered; RH2 and RH3 are added only for the G2 subtype, so
            // GetMode(RH2SET) returns null otherwise.
            Modes.Add(new ControlSetPoint(baseVM, G1Key.RH1SET, G1Key.RH1, MG1ReaderNew.G1ControlModes.ControlModeRH1));
            if (reader.SubType == MG1ReaderNew.SubTypeE.G2)
            {
                Modes.Add(new ControlSetPoint(baseVM, G1Key.RH2SET, G1Key.RH2, MG1ReaderNew.G1ControlModes.ControlModeRH2));
                Modes.Add(new ControlSetPoint(baseVM, G1Key.RH3SET, G1Key.RH3, MG1ReaderNew.G1ControlModes.ControlModeRH3));
            }
            Modes.Add(new ControlSetPoint(baseVM, G1Key.DPSET, G1Key.CalcDewPoint, MG1ReaderNew.G1ControlModes.ControlModeDP));
            Modes.Add(new ControlSetPoint(baseVM, G1Key.FPSET, G1Key.CalcFrostPoint, MG1ReaderNew.G1ControlModes.ControlModeFP));
            Modes.Add(new ControlSetPoint(baseVM, G1Key.PSPIDSETPT, G1Key.SATPRESSURE, MG1ReaderNew.G1ControlModes.ControlModeSP));
            Modes.Add(new ControlSetPoint(baseVM, G1Key.MixingRatioSetPt, G1Key.MixingRatio, MG1ReaderNew.G1ControlModes.ControlModeMixingRatio));

            ControlMode = GetMode(G1Key.RH1SET);

            // From here on, every new batch of device data triggers Data_NewValues.
            G1Reader.Data.NewValues += Data_NewValues;

            // The run button starts out with the "Start" text and ActionE.Start as UserData.
            LanguageMan.Instance.Register("Start");
            LanguageMan.Instance.Register("Stop");
            LanguageMan.Instance.BindProperty("Start", LngTxtAction);
            LanguageMan.Instance.SaveLanguage("", "");
            LanguageMan.Instance.LanguageChangedEvent += LanguageChangedEvent;
        }

        private void ExecuteSyncCommand()
        {
            Sync(true);
        }

        /// <summary>
        /// Marks the edited set point red and sends its SI value to the device; Data_NewValues
        /// later recolours it from the read-back value.
        /// </summary>
        private void SetPointChangedEvent(object sender, SetPoint.SetPointChangedEventArgs e)
        {
            e.ModifiedSetPoint.UpdateStatus(IntToImageConverter.ReportRowImage.Red);
            G1Reader.SendSetPt((G1Key)e.ModifiedSetPoint.SetPtKey, e.ModifiedSetPoint.SetPtSI);
        }

        private void LanguageChangedEvent(object sender, LanguageMan.LanguageChangedEventArgs e)
        {
            LanguageChanged.Content = e.LanguageKey;
        }

        /// <summary>
        /// Copies device values into the set points. Unless force is true, each block runs only
        /// when its set point's SetPt is at or below -900.
        /// </summary>
        private void Sync(bool force = false)
        {
            if (force || VariableSetPoint.SetPt <= -900)
            {
                // A forced sync drops any pending start/stop request and rebinds the run button to
                // match the device's RUN state.
                Status = (StatusE)G1Reader.Data.GetValueInUnitSI(G1Key.RUN.ToString());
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


                // Each set point is loaded with its SI value together with the user unit recorded
                // for that key.
                var rh1SetPoint = G1Reader.Data.GetValueInUnitSI(G1Key.RH1SET.ToString());
                var rh1SetPointUnitUser = G1Reader.Data.GetUnitUser(G1Key.RH1SET.ToString());
                RH1SetPoint.SetValueInSI(rh1SetPoint, rh1SetPointUnitUser);
                if (G1Reader.SubType == MG1ReaderNew.SubTypeE.G2)
                {
                    var rh2SetPoint = G1Reader.Data.GetValueInUnitSI(G1Key.RH2SET.ToString());
                    var rh2SetPointUnitUser = G1Reader.Data.GetUnitUser(G1Key.RH2SET.ToString());
                    RH2SetPoint.SetValueInSI(rh2SetPoint, rh2SetPointUnitUser);
                    var rh3SetPoint = G1Reader.Data.GetValueInUnitSI(G1Key.RH3SET.ToString());
                    var rh3SetPointUnitUser = G1Reader.Data.GetUnitUser(G1Key.RH3SET.ToString());
                    RH3SetPoint.SetValueInSI(rh3SetPoint, rh3SetPointUnitUser);
                }
                var satPressSetPoint = G1Reader.Data.GetValueInUnitSI(G1Key.PSPIDSETPT.ToString());
                var satPressSetPointUnitUser = G1Reader.Data.GetUnitUser(G1Key.PSPIDSETPT.ToString());
                SatPressureSetPoint.SetValueInSI(satPressSetPoint, satPressSetPointUnitUser);
                var mixingRatioSetPoint = G1Reader.Data.GetValueInUnitSI(G1Key.MixingRatioSetPt.ToString());
                var mixingRatioSetPointUnitUser = G1Reader.Data.GetUnitUser(G1Key.MixingRatioSetPt.ToString());
                MixingRatioSetPoint.SetValueInSI(mixingRatioSetPoint, mixingRatioSetPointUnitUser);
                var percentVolumeSetPoint = G1Reader.Data.GetValueInUnitSI(G1Key.PercentVolumeSetPt.ToString());
                var percentVolumeSetPointUnitUser = G1Reader.Data.GetUnitUser(G1Key.PercentVolumeSetPt.ToString());
                PercentVolumeSetPoint.SetValueInSI(percentVolumeSetPoint, percentVolumeSetPointUnitUser);
                var dewpointSetPoint = G1Reader.Data.GetValueInUnitSI(G1Key.DPSET.ToString());
                var dewpointSetPointUnitUser = G1Reader.Data.GetUnitUser(G1Key.DPSET.ToString());
                DewpointSetPoint.SetValueInSI(dewpointSetPoint, dewpointSetPointUnitUser);
                var frostpointSetPoint = G1Reader.Data.GetValueInUnitSI(G1Key.FPSET.ToString());
                var frostpointSetPointUnitUser = G1Reader.Data.GetUnitUser(G1Key.FPSET.ToString());
                FrostpointSetPoint.SetValueInSI(frostpointSetPoint, frostpointSetPointUnitUser);

                // Mode currently reported by the reader.
                var controlMode = G1Reader._controlMode;

                // When the device reports saturation-pressure mode but the view has DP, FP, mixing
                // ratio or percent volume selected, the view's mode is kept. Example: device
                // ControlModeSP with ControlMode equal to the DPSET mode gives ControlModeDP, so
                // DewpointSetPoint stays selected.
                if (controlMode == MG1ReaderNew.G1ControlModes.ControlModeSP && ControlMode == GetMode(G1Key.DPSET))
                    controlMode = MG1ReaderNew.G1ControlModes.ControlModeDP;
                else if (controlMode == MG1ReaderNew.G1ControlModes.ControlModeSP && ControlMode == GetMode(G1Key.FPSET))
                    controlMode = MG1ReaderNew.G1ControlModes.ControlModeFP;
                else if (controlMode == MG1ReaderNew.G1ControlModes.ControlModeSP && ControlMode == GetMode(G1Key.MixingRatioSetPt))
                    controlMode = MG1ReaderNew.G1ControlModes.ControlModeMixingRatio;
                else if (controlMode == MG1ReaderNew.G1ControlModes.ControlModeSP && ControlMode == GetMode(G1Key.PercentVolumeSetPt))
                    controlMode = MG1ReaderNew.G1ControlModes.ControlModePercentVolume;

                // Going through the ControlMode setter sets VariableSetPoint again and reloads its
                // value; Unknown or unlisted modes leave the selection unchanged.
                switch (controlMode)
                {
                    case MG1ReaderNew.G1ControlModes.ControlModeRH1:
                        VariableSetPoint = RH1SetPoint;
                        ControlMode = GetMode(G1Key.RH1SET);
                        break;
                    case MG1ReaderNew.G1ControlModes.ControlModeRH2:
                        VariableSetPoint = RH2SetPoint;
                        ControlMode = GetMode(G1Key.RH2SET);
                        break;
                    case MG1ReaderNew.G1ControlModes.ControlModeRH3:
                        VariableSetPoint = RH3SetPoint;
                        ControlMode = GetMode(G1Key.RH3SET);
                        break;
                    case MG1ReaderNew.G1ControlModes.ControlModeDP:
                        VariableSetPoint = DewpointSetPoint;
                        ControlMode = GetMode(G1Key.DPSET);
                        break;
                    case MG1ReaderNew.G1ControlModes.ControlModeFP:
                        VariableSetPoint = FrostpointSetPoint;
                        ControlMode = GetMode(G1Key.FPSET);
                        break;
                    case MG1ReaderNew.G1ControlModes.ControlModeSP:
                        VariableSetPoint = SatPressureSetPoint;
                        ControlMode = GetMode(G1Key.PSPIDSETPT);
                        break;
                    case MG1ReaderNew.G1ControlModes.ControlModeMixingRatio:
                        VariableSetPoint = MixingRatioSetPoint;
                        ControlMode = GetMode(G1Key.MixingRatioSetPt);
                        break;
                    case MG1ReaderNew.G1ControlModes.ControlModePercentVolume:
                        VariableSetPoint = PercentVolumeSetPoint;
                        ControlMode = GetMode(G1Key.PercentVolumeSetPt);
                        break;
                }
            }

            // Saturation temperature and flow are reloaded on their own, whatever the control
            // mode.
            if (force || SatTemperatureSetPoint.SetPt <= -900)
            {
                var satTempSetPoint = G1Reader.Data.GetValueInUnitSI(G1Key.TSSET.ToString());
                var satTempSetPointUnitUser = G1Reader.Data.GetUnitUser(G1Key.TSSET.ToString());
                SatTemperatureSetPoint.SetValueInSI(satTempSetPoint, satTempSetPointUnitUser);
            }

            if (force || FlowSetPoint.SetPt <= -900)
            {
                var flowSetPoint = G1Reader.Data.GetValueInUnitSI(G1Key.FLOWSET.ToString());
                var flowSetPointUnitUser = G1Reader.Data.GetUnitUser(G1Key.FLOWSET.ToString());
                FlowSetPoint.SetValueInSI(flowSetPoint, flowSetPointUnitUser);
            }
        }

        /// <summary>
        /// Makes the first data event end with a forced Sync, which also clears the default
        /// ActionE.Start in _initiateAction.
        /// </summary>
        private bool _firstRun = true;
        /// <summary>
        /// Runs for every device update: lazy sync, run-state handling, set point status colouring,
        /// then the one-time forced sync.
        /// </summary>
        private void Data_NewValues(object sender, EventArgs args)
        {
            Sync(false);

            Status = (StatusE)G1Reader.Data.GetValueInUnitSI(G1Key.RUN.ToString());

            // A pending Start is resolved once RUN reads Running, and a pending Stop once it reads
            // anything else. Any other pending request keeps the button disabled with RunStatus 1;
            // Idle changes nothing.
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

            // Compares the mode the device reports with the mode implied by the selected set
            // point's key.
            var controlModeCurrent = G1Reader._controlMode;
            var controlModeSetPoint = MG1ReaderNew.G1ControlModes.Unknown;

            G1Key key = (G1Key)VariableSetPoint.SetPtKey;

            switch (key)
            {
                case G1Key.RH1SET:
                    controlModeSetPoint = MG1ReaderNew.G1ControlModes.ControlModeRH1;
                    break;
                case G1Key.RH2SET:
                    controlModeSetPoint = MG1ReaderNew.G1ControlModes.ControlModeRH2;
                    break;
                case G1Key.RH3SET:
                    controlModeSetPoint = MG1ReaderNew.G1ControlModes.ControlModeRH3;
                    break;
                case G1Key.PSPIDSETPT:
                    controlModeSetPoint = MG1ReaderNew.G1ControlModes.ControlModeSP;
                    break;
                case G1Key.DPSET:
                    controlModeSetPoint = MG1ReaderNew.G1ControlModes.ControlModeDP;
                    break;
                case G1Key.FPSET:
                    controlModeSetPoint = MG1ReaderNew.G1ControlModes.ControlModeFP;
                    break;
                case G1Key.MixingRatioSetPt:
                    controlModeSetPoint = MG1ReaderNew.G1ControlModes.ControlModeMixingRatio;
                    break;
                case G1Key.PercentVolumeSetPt:
                    controlModeSetPoint = MG1ReaderNew.G1ControlModes.ControlModePercentVolume;
                    break;
                case G1Key.MixingRatioLimit:
                    break;
            }


            // Placeholder only; every path below overwrites it before it is used.
            double setPointData = Double.MaxValue;

            // On a mode mismatch, only SP on the device with FP, DP or mixing ratio in the view is
            // checked against the pressure set point; any other mismatch, including percent
            // volume, is shown as a warning.
            if (controlModeCurrent != controlModeSetPoint)
            {
                if ((controlModeCurrent == MG1ReaderNew.G1ControlModes.ControlModeSP && controlModeSetPoint == MG1ReaderNew.G1ControlModes.ControlModeFP) ||
                    (controlModeCurrent == MG1ReaderNew.G1ControlModes.ControlModeSP && controlModeSetPoint == MG1ReaderNew.G1ControlModes.ControlModeDP) ||
                    (controlModeCurrent == MG1ReaderNew.G1ControlModes.ControlModeSP && controlModeSetPoint == MG1ReaderNew.G1ControlModes.ControlModeMixingRatio))
                {
                    // For datapoints that are readout as calculated values from pressure set point, then compare local stored values
                    var sp = G1Reader.Data.GetValueInUnitMachine(G1Key.PSPIDSETPT.ToString());
                    // A stored pressure of zero or less is taken as unset and seeded from the
                    // device value, so the first comparison matches.
                    if (G1Reader.SetPtSatPressInUnitMachineLocal <= 0)
                        G1Reader.SetPtSatPressInUnitMachineLocal = sp;
                    // The device pressure set point is compared with the locally stored one to 4
                    // significant digits, both in machine units.
                    VariableSetPoint.UpdateStatus(
                        Compare.HasMinimalDifferenceBySignDigits(sp, G1Reader.SetPtSatPressInUnitMachineLocal, 4)
                        );
                }
                else
                {
                    VariableSetPoint.UpdateStatus(SetPoint.StateE.Warning);
                }
            }
            else
            {
                // Modes agree: the set point's status is updated from the device's SI value for
                // its own key.
                setPointData = G1Reader.Data.GetValueInUnitSI(((G1Key)VariableSetPoint.SetPtKey).ToString());
                VariableSetPoint.UpdateStatus(setPointData);
            }

            // Saturation temperature and flow status are refreshed on every update, whatever the
            // mode.
            setPointData = G1Reader.Data.GetValueInUnitSI(G1Key.TSSET.ToString());
            SatTemperatureSetPoint.UpdateStatus(setPointData);
            setPointData = G1Reader.Data.GetValueInUnitSI(G1Key.FLOWSET.ToString());
            FlowSetPoint.UpdateStatus(setPointData);

            if (_firstRun)
            {
                Sync(true);
                _firstRun = false;
            }
        }

        public RelayCommand SyncCommand { get; set; }
        public RelayCommand<SetPoint> SetPtCommand { get; set; }

        bool CanExecuteSetPtCommand(SetPoint setPoint)
        {
            return true;
        }

        /// <summary>
        /// Opens a value dialog with the key name, the current SetPt, the key's user unit,
        /// unbounded limits and the "0.00" format. If the dialog is confirmed, the limit check and
        /// the send run on a background task.
        /// </summary>
        async void ExecutedSetPtCommand(SetPoint setPoint)
        {
            var vm = new VMValueSetter(setPoint.SetPtKey.ToString(), setPoint.SetPt, G1Reader.Data.GetUnitUser(setPoint.SetPtKey.ToString()), double.MinValue, double.MaxValue, false, "0.00");

            if (VMValueSetter.ExecuteValueSetter(vm))
            {
                await Task.Run((() =>
            {
                // A rejected value is neither stored nor sent.
                if (!CheckLimits(vm.Value.Content, vm.ValueUnit.Content, setPoint))
                    return;
                setPoint.SetValue(vm.Value.Content, vm.ValueUnit.Content);
                G1Reader.SendSetPt((G1Key)setPoint.SetPtKey, setPoint.SetPtSI);
            }));
                // Runs after the task has finished, whether or not CheckLimits accepted the value,
                // so the set point turns red until the next data update recolours it.
                setPoint.UpdateStatus(IntToImageConverter.ReportRowImage.Red);
            }
        }

        /// <summary>
        /// Only mixing-ratio set points are checked; any other key returns true. The new value is
        /// converted to SI, and the saturation pressure it would need at the device's TSSET
        /// temperature (converted with CtoK) is computed with enhancement and raised by 5%.
        /// </summary>
        bool CheckLimits(Double newValue, Physics.UnitE unit, SetPoint setPt)
        {
            bool retValue = true;
            double satTempInUnitSI = Double.MinValue;
            if ((G1Key)setPt.SetPtKey == G1Key.MixingRatioSetPt)
            {
                double mixedRatioSetInSI = Physics.UnitMan.Instance.ToSI(newValue, unit);
                satTempInUnitSI = G1Reader.Data.GetValueInUnitSI(G1Key.TSSET.ToString());
                var satPressAtSatTemp = HumidityCalc.MixingRatioToSatPressureWithEnh(mixedRatioSetInSI, HumidityCalc.CtoK(satTempInUnitSI));
                var inputPressureInSI = G1Reader.Data.GetValueInUnitSI(G1Key.REGULATEDPRESSURE.ToString());
                var limit = satPressAtSatTemp * 1.05;
                // Example: a needed saturation pressure of 100000 Pa gives a limit of 105000 Pa;
                // with 104000 Pa regulated pressure the value is rejected. The message suggests a
                // maximum ppmv computed at 95% of the regulated pressure.
                if (limit > inputPressureInSI)
                {
                    var limitValue = Gecko.Lib.MathAndNumbers.FormatDouble(HumidityCalc.ppmvWithEnh(satTempInUnitSI, inputPressureInSI * 0.95), 6);
                    var limitValue1 = Gecko.Lib.MathAndNumbers.FormatDouble(limit, 6);
                    var limitValue2 = Gecko.Lib.MathAndNumbers.FormatDouble(inputPressureInSI, 6);
                    MessageBox.Show("Calculated saturation pressure + 5% exeeds input pressure! " + System.Environment.NewLine +
                                    limitValue1 + " Pa" + " > " + limitValue2 + " Pa" + System.Environment.NewLine +
                                    "Limit for mixed ratio: " + limitValue + System.Environment.NewLine +
                                    "To reach desired mixed ratio please adjust saturation temperature",
                                    "G1: Saturation pressure limit", MessageBoxButton.OK, MessageBoxImage.Warning);
                    retValue = false;
                }
            }
            return retValue;
        }

        /// <summary>
        /// Same saturation-pressure test as CheckLimits, but with an adjustable factor and no
        /// dialog; with the default 1.05 and a needed pressure of 100000 Pa, it returns false when
        /// the input pressure is below 105000 Pa.
        /// </summary>
        bool CheckMixedRatioLimit(Double mixedRatioSetInSI, Double satTempInUnitSI, double inputPressureInSI, double limit = 1.05)
        {
            bool retValue = true;
            var satPressAtSatTemp = HumidityCalc.MixingRatioToSatPressureWithEnh(mixedRatioSetInSI, HumidityCalc.CtoK(satTempInUnitSI));

            if (satPressAtSatTemp * limit > inputPressureInSI)
            {
                retValue = false;
            }
            return retValue;
        }

        public RelayCommand SetRunStateCommand { get; set; }

        bool CanExecuteSetRunStateCommand()
        {
            return true;
        }

        /// <summary>
        /// Start runs without confirmation; Stop needs a Yes. Both set the pending action, disable
        /// the button with RunStatus 1, and call the reader on a background task. Data_NewValues or
        /// a forced Sync clears the pending state once RUN confirms the change.
        /// </summary>
        async void ExecutedSetRunStateCommand()
        {
            if (LngTxtAction.UserData == ActionE.Start)
            {
                _initiateAction = ActionE.Start;
                RunStatus = 1;
                IsActionChangeAllowed.Content = false;
                await Task.Run(() =>
                {
                    G1Reader.StartGenerator();
                });
            }
            else
            {
                var res = MessageBox.Show("Stop Generator?", "Confirm", MessageBoxButton.YesNo);
                if (res != MessageBoxResult.Yes)
                    return;
                _initiateAction = ActionE.Stop;
                RunStatus = 1;
                IsActionChangeAllowed.Content = false;

                await Task.Run(() =>
                {
                    _initiateAction = ActionE.Stop;
                    G1Reader.StopGenerator();
                });
            }
        }
    }

    #endregion
}
