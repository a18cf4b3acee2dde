/*
 * View model for a chamber that has temperature and humidity set points and a start/stop control.
 * Data comes from an MKambicTempChamberReader, whose NewValues event drives Data_NewValues. That
 * handler refreshes any set points still at or below -900, reads the chamber's reported status and
 * settles any pending start/stop request. User actions go the other way: SetPtCommand asks for a
 * value and sends it on a background thread. SetRunStateCommand records a pending action in
 * _initiateAction and calls StartGenerator or StopGenerator. SyncCommand forces a full reload of
 * status and both set points.
 */
using System;
using System.Dynamic;
using System.Linq;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Physics;
using EldeTra.MVVM.Basic;
using EldeTra.instruments;
using static EldeTra.MVVM.Instruments.Generator.GeneratorTools;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using DRASATIX.WPF.Tools.Language;
using DRASATIX.WPF.Tools.UserControls.WindowValueInput;

namespace EldeTra.MVVM.KambicTempChamber
{
    public class VMKambicTempChamberControl : ObservableClass
    {
        #region enums
        /// <summary>
        /// Serves two roles: as LngTxtAction.UserData it says which action the button currently
        /// offers, and in _initiateAction it records a request not yet confirmed by the chamber,
        /// with Idle meaning none.
        /// </summary>
        public enum ActionE
        {
            Start
           , Stop
           , Idle
        }
        /// <summary>
        /// Values are cast from the chamber's numeric ActualStatus: 0 is Stopped, 1 Running, 3
        /// Shutdown; the double is truncated by the int cast, and any other number becomes an
        /// unnamed StatusE that the code treats as not running.
        /// </summary>
        public enum StatusE
        {
            Stopped
           ,Running
           ,Shutdown = 3
        }
        #endregion enums

        #region members
        MKambicTempChamberReader _kambicTempChamberreader;
        VMBasicInstrument baseVM;
        StatusE _status;
        /// <summary>
        /// Only ever set to 1 or 2 in this class; it stays 0 until the first Sync(true) or status
        /// transition.
        /// </summary>
        int _runStatus;
        ActionE _initiateAction;
        #endregion members

        #region constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="reader"> the reader containing all data for a single instrument</param>
        public VMKambicTempChamberControl(MKambicTempChamberReader reader)
        {
		    PData = reader.PData;
            SyncCommand = new RelayCommand(ExecuteSyncCommand);
            SetPtCommand = new RelayCommand<SetPoint>(ExecutedSetPtCommand, CanExecuteSetPtCommand);
            SetRunStateCommand = new RelayCommand(ExecutedSetRunStateCommand, CanExecuteSetRunStateCommand);
            // The same baseVM instance is shared by both SetPoint objects below.
            baseVM = reader.DV;
            _kambicTempChamberreader = reader;
            TemperatureSetPoint = new SetPoint(baseVM
                                            , KambicTempChamberKey.SetPtTemperature
                                            , KambicTempChamberKey.Temperature);
            RHSetPoint = new SetPoint(baseVM
                                   , KambicTempChamberKey.SetPtRH
                                   , KambicTempChamberKey.RH);
            // Subscribed only after both SetPoints exist, because Data_NewValues dereferences them
            // on every update.
            _kambicTempChamberreader.Data.NewValues += Data_NewValues;
            LanguageMan.Instance.Register("Start");
            LanguageMan.Instance.Register("Stop");
            // The button text starts bound to "Start", matching LngTxtAction's initial UserData of
            // Start.
            LanguageMan.Instance.BindProperty("Start", LngTxtAction);
            LanguageMan.Instance.SaveLanguage("", "");
            // Register to language changed event
            LanguageMan.Instance.LanguageChangedEvent += LanguageChangedEvent;
        }
        #endregion constructor

        #region local methods
        private void ExecuteSyncCommand()
        {
            // Forcing makes Sync reload the status, the button label and both set points, not just
            // the set points still at or below -900.
            Sync(true);
        }

        private void SetPointChangedEvent(object sender, SetPoint.SetPointChangedEventArgs e)
        {
            e.ModifiedSetPoint.UpdateStatus(_Lib.IntToImageConverter.ReportRowImage.Red);
            _kambicTempChamberreader.SendSetPt((KambicTempChamberKey)e.ModifiedSetPoint.SetPtKey, e.ModifiedSetPoint.SetPtSI);
        }
        

        private void LanguageChangedEvent(object sender, LanguageMan.LanguageChangedEventArgs e)
        {
            // Only stores the new language key; nothing else in this class reacts to the change.
            LanguageChanged.Content = e.LanguageKey;
        }

        /// <summary>
        /// Without force, each set point is re-read only when its stored value is at or below -900.
        /// For example, a set point of -999 is refilled from the chamber data, while 25 is left
        /// alone unless forced.
        /// </summary>
        private void Sync(bool force = false)
        {
            if (force)
            {
                // Status synchronisation
                Status = (StatusE)(int)_kambicTempChamberreader.Data.GetValueInUnitSI(KambicTempChamberKey.ActualStatus.ToString());
                // Aktion und Runstatus setzen
                _initiateAction = ActionE.Idle;
                // A forced sync discards any pending start or stop request and re-enables the
                // action button, regardless of what the chamber has confirmed.
                IsActionChangeAllowed.Content = true;
                RunStatus = 2;
                // Running maps to a Stop label; Stopped, Shutdown or any unnamed status maps to
                // Start.
                if (Status == StatusE.Running)
                {
                    LanguageMan.Instance.BindProperty("Stop", LngTxtAction, ActionE.Stop);
                }
                else if (Status != StatusE.Running)
                {
                    LanguageMan.Instance.BindProperty("Start", LngTxtAction, ActionE.Start);
                }
            }
            // SetPoint synchronisation
            if (force || TemperatureSetPoint.SetPt <= -900d)
            {
                // The value is read in SI and passed along with the user unit of the same key.
                double temperatureSet = _kambicTempChamberreader.Data.GetValueInUnitSI(KambicTempChamberKey.SetPtTemperature.ToString());
                Physics.UnitE unitTemperatureSet = _kambicTempChamberreader.Data.GetUnitUser(KambicTempChamberKey.SetPtTemperature.ToString());
                TemperatureSetPoint.SetValueInSI(temperatureSet, unitTemperatureSet);
            }
            if (force || RHSetPoint.SetPt <= -900d)
            {
                double relativeHumiditySet = _kambicTempChamberreader.Data.GetValueInUnitSI(KambicTempChamberKey.SetPtRH.ToString());
                Physics.UnitE unitRHSet = _kambicTempChamberreader.Data.GetUnitUser(KambicTempChamberKey.SetPtRH.ToString());
                RHSetPoint.SetValueInSI(relativeHumiditySet, unitRHSet);
            }
        }
        #endregion local methods

        #region event implementation
        /// <summary>
        /// Handles each new data batch: refreshes set points, reads status, then settles the
        /// start/stop state. Example: after Start is pressed, _initiateAction is Start and
        /// RunStatus 1; once the chamber reports Running, the first branch switches the label to
        /// Stop and RunStatus to 2.
        /// </summary>
        private void Data_NewValues(object sender, EventArgs args)
        {
            // Update Setpoints and Status, if not send from the chamber.
            Sync(false);
            // Update the status of the chamber.
            // Update independant from sync otherwise user do not get the status after scipt start from host (no sende command to synchronisation is send)
            Status = (StatusE)(int)_kambicTempChamberreader.Data.GetValueInUnitSI(InstrumentKambicTempChamberKey.ActualStatus.ToString());
            // Update the status of the chamber
            if (_initiateAction != ActionE.Stop && Status == StatusE.Running)
            {
                // Also runs on every update while running with nothing pending, rebinding the Stop
                // label each time.
                _initiateAction = ActionE.Idle;
                LanguageMan.Instance.BindProperty("Stop", LngTxtAction, ActionE.Stop);
                IsActionChangeAllowed.Content = true;
                RunStatus = 2;
            }
            else if (_initiateAction == ActionE.Stop && Status != StatusE.Running)
            {
                // A pending Stop is settled only once the reported status is no longer Running.
                _initiateAction = ActionE.Idle;
                LanguageMan.Instance.BindProperty("Start", LngTxtAction, ActionE.Start);
                IsActionChangeAllowed.Content = true;
                RunStatus = 2;
            }
            else if (_initiateAction != ActionE.Idle)
            {
                // Reached while a Start is pending and the chamber is not yet running, which keeps
                // the button disabled; when idle and stopped, none of the branches change
                // anything.
                IsActionChangeAllowed.Content = false;
                RunStatus = 1;
            }
            // The chamber's reported set-point values, not the measured Temperature or RH, are
            // what each SetPoint's status is updated from.
            double actualValue = _kambicTempChamberreader.Data.GetValueInUnitSI(KambicTempChamberKey.SetPtTemperature.ToString());
            TemperatureSetPoint.UpdateStatus(actualValue);
            actualValue = _kambicTempChamberreader.Data.GetValueInUnitSI(KambicTempChamberKey.SetPtRH.ToString());
            RHSetPoint.UpdateStatus(actualValue);
        }
        #endregion

        #region public
        public MKambicTempChamberReader KambicTempChamberreader { get
            {
                return _kambicTempChamberreader;
            } private set { _kambicTempChamberreader = value; }
        }
        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the value is unchanged, so each
        /// data batch notifies bindings.
        /// </summary>
        public StatusE Status
        {
            get { return _status; }
            set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }
        public Int32 RunStatus
        {
            get { return _runStatus; }
            set
            {
                _runStatus = value;
                RaisePropertyChanged("RunStatus");
            }
        }
        public SetPoint TemperatureSetPoint { get; set; }
        public SetPoint RHSetPoint { get; set; }
        public IProfilerData PData { get; set; }
        public ObservableProperty<string> LanguageChanged { get; set; } = new ObservableProperty<string>() { Content = "" };
        /// <summary>
        /// Starts false, so the action is disallowed until a forced sync or a confirmed transition
        /// in Data_NewValues sets it true.
        /// </summary>
        public ObservableProperty<Boolean> IsActionChangeAllowed { get; set; } = new ObservableProperty<Boolean>() { Content = false };
        #endregion public

        #region properties
        /// <summary>
        /// The active language propertie
        /// </summary>
        public LngTxtProperty<ActionE> LngTxtAction { get; set; } = new LngTxtProperty<ActionE>() { UserData = ActionE.Start };
        #endregion properties

        #region command implementation

        /// <summary>
        /// Command Sync
        /// </summary>
        public RelayCommand SyncCommand { get; set; }

        /// <summary>
        /// Command SetPt
        /// </summary>
        public RelayCommand<SetPoint> SetPtCommand { get; set; }
        /// <summary>
        /// Returns true unconditionally, so the command's CanExecute never disables it.
        /// </summary>
        bool CanExecuteSetPtCommand(SetPoint setPoint)
        {
            return true;
        }
        /// <summary>
        /// Runs as async void: opens a value dialog with no range limit and a "0.00" format,
        /// initialised with the current set point and its user unit.
        /// </summary>
        async void ExecutedSetPtCommand(SetPoint setPoint)
        {
            var vm = new VMValueSetter(
                                        setPoint.SetPtKey.ToString(),
                                        setPoint.SetPt,
                                        _kambicTempChamberreader.Data.GetUnitUser(setPoint.SetPtKey.ToString()),
                                        double.MinValue,
                                        double.MaxValue,
                                        false,
                                        "0.00");
            // If the dialog is not confirmed, nothing is sent and the set point is left as is.
            if (VMValueSetter.ExecuteValueSetter(vm))
            {
                await System.Threading.Tasks.Task.Run(() =>
                {
                    // SetValue must run before SetPtSI is read, so the value sent is the newly
                    // entered one converted from the chosen unit.
                    setPoint.SetValue(vm.Value.Content, vm.ValueUnit.Content);
                    _kambicTempChamberreader.SendSetPt((KambicTempChamberKey)setPoint.SetPtKey, setPoint.SetPtSI);
                });
                // After the await, the set point's status is marked Red until Data_NewValues next
                // updates it from the chamber's reported value.
                setPoint.UpdateStatus(_Lib.IntToImageConverter.ReportRowImage.Red);
            }
        }

        /// <summary>
        /// Commmand start stop
        /// </summary>
        public RelayCommand SetRunStateCommand { get; set; }
        /// <summary>
        /// Always true; whether the button can act is expressed through IsActionChangeAllowed
        /// instead.
        /// </summary>
        bool CanExecuteSetRunStateCommand()
        {
            return true;
        }
        async void ExecutedSetRunStateCommand()
        {
            // The button's current label decides the direction: Start sends a start request,
            // anything else goes down the confirmed-stop path.
            if (LngTxtAction.UserData == ActionE.Start)
            {
                _initiateAction = ActionE.Start;
                // The pending state is set before the background call, so it is already visible
                // while StartGenerator runs.
                RunStatus = 1;
                IsActionChangeAllowed.Content = false;
                await System.Threading.Tasks.Task.Run(() =>
                {
                    _kambicTempChamberreader.StartGenerator();
                });
            }
            else
            {
                // Stopping needs a Yes in a Windows Forms message box; any other answer returns
                // before any state is changed.
                if (System.Windows.Forms.MessageBox.Show("Stop Generator?", "Confirm", System.Windows.Forms.MessageBoxButtons.YesNo) != System.Windows.Forms.DialogResult.Yes)
                {
                    return;
                };
                _initiateAction = ActionE.Stop;
                RunStatus = 1;
                IsActionChangeAllowed.Content = false;
                await System.Threading.Tasks.Task.Run(() =>
                {
                    // Set the initiateAction again, because of The hand shake wrote the command and the genrator reset this variable
                    _initiateAction = ActionE.Stop;
                    _kambicTempChamberreader.StopGenerator();
                });
            }
        }
        #endregion command implementation
    }
}
