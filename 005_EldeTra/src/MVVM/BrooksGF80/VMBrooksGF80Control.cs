/*
 * Binds one flow set point of the reader to its live data and sends user-entered set points back.
 * The set point is built on the reader's DV view model and paired with the FlowRate measure key.
 * The reader's NewValues event triggers a forced reload of the set point in SI with the user unit.
 * The set-point command asks for a value in a dialog, stores it, sends it on a pool thread and
 * then flags the row.
 */
using static EldeTra.MVVM._Lib.IntToImageConverter;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments.Bronkhorst.BrooksGF80;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using static EldeTra.MVVM.Instruments.Generator.GeneratorTools;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Language;
using DRASATIX.WPF.Tools.Physics;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DRASATIX.WPF.Tools.UserControls.WindowValueInput;

namespace EldeTra.MVVM.BrooksGF80
{
    public class VMBrooksGF80Control : ObservableClass
    {
        /// <summary>
        /// Receives the language key from each LanguageChangedEvent; it starts as an empty string.
        /// </summary>
        public ObservableProperty<string> LanguageChanged { get; set; } = new ObservableProperty<string> { Content = "" };

        public ObservableProperty<bool> IsActionChangeAllowed { get; set; } = new ObservableProperty<bool> { Content = false };

        private VMBasicInstrument baseVM;
        public MBrooksGF80Reader Reader { get; private set; }

        public SetPoint FlowSetPoint { get; set; }

        /// <summary>
        /// Fixed list of eleven values, 0 to 10.
        /// </summary>
        public List<int> Channels { get; set; }

        public IProfilerData PData { get; set; }

        public VMBrooksGF80Control(MBrooksGF80Reader reader)
        {
            PData = reader.PData;

            SyncCommand = new RelayCommand(ExecuteSyncCommand);

            SetPtCommand = new RelayCommand<SetPoint>(ExecutedSetPtCommand, CanExecuteSetPtCommand);

            baseVM = reader.DV;
            Reader = reader;

            // Sync's unforced check treats a set point at or below -900 as not loaded; -999 is
            // below that.
            FlowSetPoint = new SetPoint(
                baseVM,
                instruments.BrooksGF80Key.SetPtFlow,
                instruments.BrooksGF80Key.FlowRate,
                -999,
                null
             );

            // Subscribes the handler so that each data update forces Sync and overwrites the shown
            // set point with the reader's value.
            Reader.Data.NewValues += Data_NewValues;
            LanguageMan.Instance.LanguageChangedEvent += LanguageChangedEvent;

            Channels = new List<int>() { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
        }

        private void ExecuteSyncCommand()
        {
            Sync(true);
        }

        private void LanguageChangedEvent(object sender, LanguageMan.LanguageChangedEventArgs e)
        {
            LanguageChanged.Content = e.LanguageKey;
        }

        private void Sync(bool force = false)
        {
            // Both the command and the data handler pass true, so the -900 check only matters for
            // an unforced call.
            if (force || FlowSetPoint.SetPt <= -900)
            {
                var Value = Reader.Data.GetValueInUnitSI(instruments.BrooksGF80Key.SetPtFlow.ToString());
                var Unit = Reader.Data.GetUnitUser(instruments.BrooksGF80Key.SetPtFlow.ToString());
                FlowSetPoint.SetValueInSI(Value, Unit);
            }
        }

        private void Data_NewValues(object sender, EventArgs args)
        {
            Sync(true);
        }

        #region Commands
        public RelayCommand SyncCommand { get; set; }
        public RelayCommand<SetPoint> SetPtCommand { get; set; }

        private bool CanExecuteSetPtCommand(SetPoint setPoint)
        {
            return true;
        }

        private async void ExecutedSetPtCommand(SetPoint setPoint)
        {
            // The dialog starts from the current set point and the key's user unit, has no
            // effective bounds (double.MinValue to double.MaxValue) and uses the format "0.00".
            var vm = new VMValueSetter(
                setPoint.SetPtKey.ToString(),
                setPoint.SetPt,
                Reader.Data.GetUnitUser(setPoint.SetPtKey.ToString()),
                double.MinValue,
                double.MaxValue, false, "0.00");

            // Only a result of exactly true proceeds; otherwise nothing is stored or sent.
            if (VMValueSetter.ExecuteValueSetter(vm) == true)
            {
                await Task.Run(() =>
                {
                    // The order matters: SetValue converts the entry, and SendSetPt then sends the
                    // resulting SetPtSI. The key cast requires a key of this enum.
                    setPoint.SetValue(vm.Value.Content, vm.ValueUnit.Content);
                    Reader.SendSetPt((instruments.BrooksGF80Key)setPoint.SetPtKey, setPoint.SetPtSI);
                });
                // Set once the background send has completed.
                setPoint.UpdateStatus(ReportRowImage.Red);
            }
        }

        #endregion

    }
}
