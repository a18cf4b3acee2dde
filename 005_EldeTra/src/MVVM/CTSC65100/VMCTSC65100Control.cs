/*
 * Tracks the chamber's temperature and relative humidity set points and lets the user change
 * either one. Both set points are built on the reader's DV view model, each paired with its
 * actual-value key. A NewValues event from the reader forces Sync, which reloads each set point
 * from the reader's SI value with its user unit. The shared set-point command takes whichever
 * SetPoint the view passes, asks for a value, then stores and sends it on a pool thread.
 */
using static EldeTra.MVVM._Lib.IntToImageConverter;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using static EldeTra.MVVM.Instruments.Generator.GeneratorTools;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Language;
using DRASATIX.WPF.Tools.Physics;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DRASATIX.WPF.Tools.UserControls.WindowValueInput;

namespace EldeTra.MVVM.CTSC65100
{
    public class VMCTSC65100Control : ObservableClass
    {
        /// <summary>
        /// Updated with the key from each LanguageChangedEvent; it starts empty.
        /// </summary>
        public ObservableProperty<string> LanguageChanged { get; set; } = new ObservableProperty<string> { Content = "" };

        public ObservableProperty<bool> IsActionChangeAllowed { get; set; } = new ObservableProperty<bool> { Content = false };

        private VMBasicInstrument baseVM;
        public MCTSC65100Reader CTSC65100reader { get; private set; }

        /// <summary>
        /// Paired with ActualTemperature as its measured counterpart.
        /// </summary>
        public SetPoint TemperatureSetPoint { get; set; }
        /// <summary>
        /// Paired with ActualRH as its measured counterpart.
        /// </summary>
        public SetPoint RHSetPoint { get; set; }

        /// <summary>
        /// Eleven fixed values from 0 to 10.
        /// </summary>
        public List<int> Addresses { get; set; }

        public IProfilerData PData { get; set; }

        public VMCTSC65100Control(MCTSC65100Reader reader)
        {
            PData = reader.PData;

            SyncCommand = new RelayCommand(ExecuteSyncCommand);

            SetPtCommand = new RelayCommand<SetPoint>(ExecutedSetPtCommand, CanExecuteSetPtCommand);

            baseVM = reader.DV;
            this.CTSC65100reader = reader;

            TemperatureSetPoint = new SetPoint(
                baseVM,
                instruments.CTSC65100Key.SetPtTemperature,
                instruments.CTSC65100Key.ActualTemperature,
                -999,
                null
             );

            // As with the temperature set point, the -999 here is below Sync's -900 threshold.
            RHSetPoint = new SetPoint(
                baseVM,
                instruments.CTSC65100Key.SetPtRH,
                instruments.CTSC65100Key.ActualRH,
                -999,
                null
             );

            // Each data update now forces a full resync of both set points.
            CTSC65100reader.Data.NewValues += Data_NewValues;
            LanguageMan.Instance.LanguageChangedEvent += LanguageChangedEvent;

            Addresses = new List<int>() { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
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
            // The two set points are checked separately, so an unforced call could reload one and
            // leave the other. For example, temperature at -999 would reload while RH at 40 would
            // not. Both shown callers pass true, so both reload.
            if (force || TemperatureSetPoint.SetPt <= -900)
            {
                var Value = CTSC65100reader.Data.GetValueInUnitSI(instruments.CTSC65100Key.SetPtTemperature.ToString());
                var Unit = CTSC65100reader.Data.GetUnitUser(instruments.CTSC65100Key.SetPtTemperature.ToString());
                TemperatureSetPoint.SetValueInSI(Value, Unit);
            }

            if (force || RHSetPoint.SetPt <= -900)
            {
                // Reads the RH set point in SI and pairs it with the user unit, in the same way as
                // the temperature branch.
                var Value = CTSC65100reader.Data.GetValueInUnitSI(instruments.CTSC65100Key.SetPtRH.ToString());
                var Unit = CTSC65100reader.Data.GetUnitUser(instruments.CTSC65100Key.SetPtRH.ToString());
                RHSetPoint.SetValueInSI(Value, Unit);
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

        /// <summary>
        /// One command serves both set points; the key for the unit lookup, the dialog title and
        /// the send all come from the SetPoint passed in.
        /// </summary>
        private async void ExecutedSetPtCommand(SetPoint setPoint)
        {
            var vm = new VMValueSetter(
                setPoint.SetPtKey.ToString(),
                setPoint.SetPt,
                CTSC65100reader.Data.GetUnitUser(setPoint.SetPtKey.ToString()),
                double.MinValue,
                double.MaxValue, false, "0.00");

            // Any result other than true leaves the set point and the chamber unchanged.
            if (VMValueSetter.ExecuteValueSetter(vm) == true)
            {
                await Task.Run(() =>
                {
                    // Storing must come before sending, since SendSetPt reads SetPtSI. The cast
                    // requires a key of this enum.
                    setPoint.SetValue(vm.Value.Content, vm.ValueUnit.Content);
                    CTSC65100reader.SendSetPt((instruments.CTSC65100Key)setPoint.SetPtKey, setPoint.SetPtSI);
                });
                // Runs once the background store and send have completed.
                setPoint.UpdateStatus(ReportRowImage.Red);
            }
        }
        #endregion

    }
}
