/*
 * View model for a mix-value control that wraps one reader and exposes a single setpoint linked to
 * the set and actual mix-value keys. Each NewValues event from the reader's data refreshes that
 * setpoint from the reader's SI value in the user's unit. Language changes are copied into
 * LanguageChanged so bindings can react. The setpoint command opens a value dialog and applies and
 * sends the accepted value off the UI thread.
 */
using System;
using System.Collections.Generic;
using EldeTra.instruments;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using static EldeTra.MVVM.Instruments.Generator.GeneratorTools;
using static EldeTra.MVVM._Lib.IntToImageConverter;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Language;
using DRASATIX.WPF.Tools.Physics;
using DRASATIX.WPF.Tools.UserControls.WindowValueInput;

namespace EldeTra.MVVM.LNISwissGasSonimix {
    public class VMLNISwissGasSonimixControl : ObservableClass {
        private VMBasicInstrument baseVM;
        public MLNISwissGasSonimixReader LNISwissGasSonimixreader { get; private set; }

        public SetPoint MixValueSetPoint { get; set; }


        public ObservableProperty<string> LanguageChanged { get; set; } =
            new ObservableProperty<string>() { Content = "" };

        public ObservableProperty<bool> IsActionChangeAllowed { get; set; } =
            new ObservableProperty<bool>() { Content = false };

        public List<int> Channels { get; set; }

        public IProfilerData PData { get; set; }

        public VMLNISwissGasSonimixControl(
            MLNISwissGasSonimixReader reader
        ) {
            // The reader must be non-null: its profile data, DV and Data are all read here.
            PData = reader.PData;
            SyncCommand = new RelayCommand(ExecuteSyncCommand);
            SetPtCommand = new RelayCommand<SetPoint>(ExecutedSetPtCommand, CanExecuteSetPtCommand);
            baseVM = reader.DV;
            LNISwissGasSonimixreader = reader;


            MixValueSetPoint = new SetPoint(baseVM, LNISwissGasSonimixKey.SetPtMixValue,
                LNISwissGasSonimixKey.ActualMixValue, -999.0, null);


            // Keeps this view model updating for as long as the reader's data raises NewValues.
            LNISwissGasSonimixreader.Data.NewValues += Data_NewValues;
            LanguageMan.Instance.LanguageChangedEvent += LanguageChangedEvent;
            // Eleven entries, 0 through 10.
            Channels = new List<int>() { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
        }

        private void ExecuteSyncCommand() {
            Sync(true);
        }

        private void LanguageChangedEvent(object sender, LanguageMan.LanguageChangedEventArgs e) {
            LanguageChanged.Content = e.LanguageKey;
        }

        /// <summary>
        /// Reads the setpoint in SI and its user unit from the reader and hands both to the
        /// setpoint. Both callers pass true. Without force, a setpoint of 12.5 is left alone, while
        /// one at or below -900.0 (such as -999.0) is refreshed.
        /// </summary>
        private void Sync(bool force = false) {
            if (force || MixValueSetPoint.SetPt <= -900.0) {
                double value = LNISwissGasSonimixreader.Data.GetValueInUnitSI(
                    LNISwissGasSonimixKey.SetPtMixValue.ToString()
                );
                Physics.UnitE unitE =
                    LNISwissGasSonimixreader.Data.GetUnitUser(LNISwissGasSonimixKey.SetPtMixValue.ToString());
                MixValueSetPoint.SetValueInSI(value, unitE);
            }
        }

        private void Data_NewValues(object sender, EventArgs args) {
            Sync(true);
        }

        public RelayCommand SyncCommand { get; set; }
        public RelayCommand<SetPoint> SetPtCommand { get; set; }

        private bool CanExecuteSetPtCommand(SetPoint setPoint) { return true; }

        /// <summary>
        /// Value entry is unbounded (double.MinValue to double.MaxValue) and formatted with two
        /// decimals.
        /// </summary>
        private async void ExecutedSetPtCommand(SetPoint setPoint) {
            var vm = new VMValueSetter(
                setPoint.SetPtKey.ToString(),
                setPoint.SetPt,
                LNISwissGasSonimixreader.Data.GetUnitUser(setPoint.SetPtKey.ToString()),
                double.MinValue,
                double.MaxValue,
                false,
                "0.00");
            if (VMValueSetter.ExecuteValueSetter(vm)) {
                // SetValue runs before SendSetPt so SetPtSI already holds the new value when it is
                // sent. Both run on a thread-pool thread, and the status update runs after the
                // await completes.
                await System.Threading.Tasks.Task.Run(() => {
                    setPoint.SetValue(vm.Value.Content, vm.ValueUnit.Content);
                    LNISwissGasSonimixreader.SendSetPt((LNISwissGasSonimixKey)setPoint.SetPtKey, setPoint.SetPtSI);
                });
                setPoint.UpdateStatus(ReportRowImage.Red);
            }
        }
    }
}
