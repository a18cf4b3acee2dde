/*
 * Drives the control panel of one generator instrument. It turns user commands into set-point and
 * start/stop requests on the reader, and turns the reader's data updates back into the displayed
 * status, button label and set point. A start or stop request records a pending action in
 * _initiateAction and locks the action button. Each NewValues event from the reader's data
 * compares the reported status with that pending action; once they agree, the handler relabels the
 * button, unlocks it and clears the action. A forced sync instead takes the instrument's reported
 * state as given and clears any pending action, and slow instrument calls run on the thread pool.
 */
using static EldeTra.MVVM._Lib.IntToImageConverter;
using EldeTra.MVVM.Basic;
using static EldeTra.MVVM.Instruments.Generator.GeneratorTools;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using static EldeTra.instruments.InstrumentCommunications;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Controls.DataGrid;
using DRASATIX.WPF.Tools.Language;
using DRASATIX.WPF.Tools.Physics;
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using DRASATIX.WPF.Tools.UserControls.WindowValueInput;

namespace EldeTra.MVVM.QrometricFPG100
{
    public class VMQrometricFPG100Control : ObservableClass
    {
        public MQrometricFPG100Reader QrometricFPG100reader { get; private set; }

        public enum ActionE { Start, Stop, Idle }
        /// <summary>
        /// Only 0, 1 and 3 are named; a reading of 2 becomes an unnamed value that is never equal
        /// to Running, so the code treats it as not running.
        /// </summary>
        public enum StatusE { Stopped = 0, Running = 1, Shutdown = 3 }

        private VMBasicInstrument baseVM = null;

        private StatusE _status = StatusE.Stopped;
        public VMQrometricFPG100Control.StatusE Status { get { return this._status; } set { this._status = value; this.RaisePropertyChanged("Status"); } }

        private int _runStatus = 0; // 0 == unknown; 1 == waiting; 2 == ok
        public int RunStatus { get { return this._runStatus; } set { this._runStatus = value; this.RaisePropertyChanged("RunStatus"); } }

        /// <summary>
        /// Start or Stop while the instrument has not yet confirmed a user request, Idle otherwise;
        /// Data_NewValues clears it on confirmation, and a forced Sync clears it unconditionally.
        /// </summary>
        private ActionE _initiateAction = ActionE.Idle;

        public SetPoint TemperatureSetPoint { get; set; }

        public IProfilerData PData { get; set; }

        public ObservableProperty<string> LanguageChanged { get; set; } = new ObservableProperty<string>() { Content = "" };
        public ObservableProperty<bool> IsActionChangeAllowed { get; set; } = new ObservableProperty<bool>() { Content = false };
        /// <summary>
        /// UserData holds the action the next button press will request, and
        /// ExecutedSetRunStateCommand branches on it rather than on Status.
        /// </summary>
        public LngTxtProperty<ActionE> LngTxtAction { get; set; } = new LngTxtProperty<ActionE>() { UserData = ActionE.Start };


        public VMQrometricFPG100Control(MQrometricFPG100Reader reader)
        {
            PData = reader.PData;

            this.SyncCommand = new RelayCommand(this.ExecuteSyncCommand);
            this.SetPtCommand = new RelayCommand<SetPoint>(this.ExecutedSetPtCommand, this.CanExecuteSetPtCommand);
            this.SetRunStateCommand = new RelayCommand(this.ExecutedSetRunStateCommand, this.CanExecuteSetRunStateCommand);

            this.baseVM = reader.DV;
            this.QrometricFPG100reader = reader;
            // Pairs the SatTempSP channel, which receives new values, with the SatTemp channel,
            // both resolved through the reader's base view model.
            this.TemperatureSetPoint = new SetPoint(this.baseVM, InstrumentQrometricFPG100.ChannelKeyE.SatTempSP, InstrumentQrometricFPG100.ChannelKeyE.SatTemp);

            // From here on every data batch from the reader runs Data_NewValues.
            this.QrometricFPG100reader.Data.NewValues += this.Data_NewValues;

            LanguageMan.Instance.Register("Start", null);
            LanguageMan.Instance.Register("Stop", null);

            // Until the first forced Sync the button offers Start, whatever the instrument is
            // doing.
            LanguageMan.Instance.BindProperty("Start", this.LngTxtAction); // default
            LanguageMan.Instance.SaveLanguage("", "");

            LanguageMan.Instance.LanguageChangedEvent += this.LanguageChangedEvent;
        }

        public RelayCommand SyncCommand { get; set; }
        public RelayCommand<SetPoint> SetPtCommand { get; set; }
        public RelayCommand SetRunStateCommand { get; set; }

        private void ExecuteSyncCommand()
        {
            this.Sync(true);
        }

        private void SetPointChangedEvent(object sender, SetPoint.SetPointChangedEventArgs e)
        {
            e.ModifiedSetPoint.UpdateStatus(ReportRowImage.Red);
            this.QrometricFPG100reader.SendSetPt((InstrumentQrometricFPG100.ChannelKeyE)e.ModifiedSetPoint.SetPtKey, e.ModifiedSetPoint.SetPtSI);
        }

        private void LanguageChangedEvent(object sender, LanguageMan.LanguageChangedEventArgs e)
        {
            this.LanguageChanged.Content = e.LanguageKey;

        }

        private void Sync(bool force = false)
        {
            if (force)
            {
                // The double reading is cast to the enum, so 1.0 gives Running and 0.0 gives
                // Stopped.
                this.Status = (StatusE)this.QrometricFPG100reader.Data.GetValueInUnitSI(InstrumentQrometricFPG100.ChannelKeyE.ActualStatus.ToString());
                this._initiateAction = ActionE.Idle;
                this.IsActionChangeAllowed.Content = true;
                this.RunStatus = 2;

                if (this.Status == StatusE.Running)
                    LanguageMan.Instance.BindProperty("Stop", this.LngTxtAction, ActionE.Stop);
                else if (this.Status != StatusE.Running)
                    LanguageMan.Instance.BindProperty("Start", this.LngTxtAction, ActionE.Start);
            }

            // Reloads the set point from the instrument when forced or when its current value is
            // -900 or lower; otherwise a value already set is left unchanged.
            if (force || this.TemperatureSetPoint.SetPt <= -900)
            {
                double valueSI = this.QrometricFPG100reader.Data.GetValueInUnitSI(InstrumentQrometricFPG100.ChannelKeyE.SatTempSP.ToString());
                Physics.UnitE unit = this.QrometricFPG100reader.Data.GetUnitUser(InstrumentQrometricFPG100.ChannelKeyE.SatTempSP.ToString());
                // Passes the user's unit for that channel along with the SI value read from the
                // instrument.
                this.TemperatureSetPoint.SetValueInSI(valueSI, unit);
            }
        }

        private void Data_NewValues(object sender, EventArgs args)
        {
            // Non-forced, so this only refreshes the set point while it is still at or below -900
            // and never touches the pending action.
            this.Sync();

            // Status here comes from the SatTempCont channel, while a forced Sync reads
            // ActualStatus; whichever writes last stands until the next batch.
            this.Status = (StatusE)this.QrometricFPG100reader.Data.GetValueInUnitSI(InstrumentQrometricFPG100.ChannelKeyE.SatTempCont.ToString());

            // Example: after Start, a batch still reporting Stopped falls to the last branch,
            // keeping the button locked and RunStatus at 1; the first batch reporting Running
            // relabels the button to Stop, unlocks it and clears the action.
            if (this._initiateAction == ActionE.Start && this.Status == StatusE.Running)
            {
                LanguageMan.Instance.BindProperty("Stop", this.LngTxtAction, ActionE.Stop);
                this.IsActionChangeAllowed.Content = true;
                this.RunStatus = 2;
                this._initiateAction = ActionE.Idle;
            }
            else if (this._initiateAction == ActionE.Stop && this.Status != StatusE.Running)
            {
                LanguageMan.Instance.BindProperty("Start", this.LngTxtAction, ActionE.Start);
                this.IsActionChangeAllowed.Content = true;
                this.RunStatus = 2;
                this._initiateAction = ActionE.Idle;
            }
            else if (this._initiateAction != ActionE.Idle)
            {
                this.IsActionChangeAllowed.Content = false;
                this.RunStatus = 1;
            }

            // Every batch hands the instrument's reported set point to UpdateStatus, whatever the
            // branch above did.
            double valueSI = this.QrometricFPG100reader.Data.GetValueInUnitSI(InstrumentQrometricFPG100.ChannelKeyE.SatTempSP.ToString());
            this.TemperatureSetPoint.UpdateStatus(valueSI);
        }

        private bool CanExecuteSetPtCommand(SetPoint setPoint)
        {
            return true;
        }
        private async void ExecutedSetPtCommand(SetPoint setPoint)
        {
            // The dialog opens on the current set point in the user's unit, with bounds of
            // double.MinValue and double.MaxValue and a two-decimal format.
            var vm = new VMValueSetter(setPoint.SetPtKey.ToString(),
                    setPoint.SetPt,
                    this.QrometricFPG100reader.Data.GetUnitUser(setPoint.SetPtKey.ToString()),
                    double.MinValue,
                    double.MaxValue,
                    false, "0.00");

            if (VMValueSetter.ExecuteValueSetter(vm))
            {
                // Setting the value and sending it run on the thread pool; the status mark below
                // is set after the await, back on the calling context.
                await Task.Run(() =>
                {
                    setPoint.SetValue(vm.Value.Content, vm.ValueUnit.Content);
                    this.QrometricFPG100reader.SendSetPt((InstrumentQrometricFPG100.ChannelKeyE)setPoint.SetPtKey, setPoint.SetPtSI);
                });
                // Marked red after sending; the next UpdateStatus call, such as the one in
                // Data_NewValues, updates it again.
                setPoint.UpdateStatus(ReportRowImage.Red);
            }
        }

        private bool CanExecuteSetRunStateCommand()
        {
            return true;
        }
        private async void ExecutedSetRunStateCommand()
        {
            // Branching on the label keeps the request consistent with what the button showed when
            // pressed.
            if (this.LngTxtAction.UserData == ActionE.Start)
            {
                this._initiateAction = ActionE.Start;
                this.RunStatus = 1;
                this.IsActionChangeAllowed.Content = false;

                // Starting needs no confirmation; the button stays locked until Data_NewValues
                // sees Running or a forced Sync runs.
                await Task.Run(() => this.QrometricFPG100reader.StartGenerator());
            }
            else
            {
                var result = MessageBox.Show("Stop Generator?", "Confirm",
                    System.Windows.Forms.MessageBoxButtons.YesNo);
                // Any answer other than Yes returns before any state changes.
                if (result != DialogResult.Yes) return;

                this._initiateAction = ActionE.Stop;
                this.RunStatus = 1;
                this.IsActionChangeAllowed.Content = false;

                await Task.Run(() =>
                {
                    this._initiateAction = ActionE.Stop;
                    this.QrometricFPG100reader.StopGenerator();
                });
            }
        }
    }
}
