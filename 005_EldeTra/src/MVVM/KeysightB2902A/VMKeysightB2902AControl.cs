/*
 * View model for the current-source control. It wraps MKeysightB2902AReader, exposes a current set
 * point and sends user-chosen values to the reader. CurrentSetPoint starts at the sentinel -999,
 * which Sync treats as not yet loaded. Each NewValues event from the reader's Data runs Sync; the
 * first event also forces a sync, and the status is refreshed with the reader's SI set point. The
 * set-point command opens a value dialog and, if it is accepted, sends the value on a background
 * task. Language events are mirrored into LanguageChanged for binding.
 */
using EldeTra.Core;
using EldeTra.instruments;
using EldeTra.lib;
using EldeTra.MVVM._Lib;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using static EldeTra.MVVM.Instruments.Generator.GeneratorTools;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Language;
using DRASATIX.WPF.Tools.Physics;
using DRASATIX.WPF.Tools.UserControls.SetPoint;
using System;
using System.Windows;
using DRASATIX.WPF.Tools.UserControls.WindowValueInput;
namespace EldeTra.MVVM.KeysightB2902A
{
    public class VMKeysightB2902AControl : DRASATIX.WPF.Tools.Command.ObservableClass
    {
        private MVVM.Basic.VMBasicInstrument baseVM;
        /// <summary>
        /// Public so the view can pass the reader to the profiler window.
        /// </summary>
        public MKeysightB2902AReader _reader { get; private set; }
        public VmSetPoint VmSetPointCurrent { get; set; }

        public SetPoint CurrentSetPoint { get; set; }

        public DRASATIX.WPF.Tools.Command.ObservableProperty<string> LanguageChanged { get; set; }
        = new DRASATIX.WPF.Tools.Command.ObservableProperty<string>()
        {
            Content = ""
        };
        public IProfilerData PData { get; set; }
        public DRASATIX.WPF.Tools.Command.ObservableProperty<bool> IsActionChangeAllowed { get; set; }
        = new DRASATIX.WPF.Tools.Command.ObservableProperty<bool>()
        {
            Content = false // default none of them are controllable
        };
        public VMKeysightB2902AControl(MKeysightB2902AReader reader)
        {
            // Wraps the reader's MSetPointCurrent model in a set-point view model.
            VmSetPointCurrent = new DRASATIX.WPF.Tools.UserControls.SetPoint.VmSetPoint(reader.MSetPointCurrent, true);
            PData = reader.PData;
            SyncCommand = new DRASATIX.WPF.Tools.Command.RelayCommand(ExecuteSyncCommand);
            SetPtCommand = new DRASATIX.WPF.Tools.Command.RelayCommand<SetPoint>(ExecutedSetPtCommand, CanExecuteSetPtCommand);
            baseVM = reader.DV;
            _reader = reader;

            // Starts at -999, below the -900 threshold in Sync, so the first Sync copies the
            // device value in.
            CurrentSetPoint = new SetPoint(baseVM, instruments.KeysightB2902AKey.SetPtCurrent,
                instruments.KeysightB2902AKey.Channel2Current,
               -999,
                null);

            _reader.Data.NewValues += Data_NewValues;
            LanguageMan.Instance.LanguageChangedEvent += LanguageChangedEvent;


        }

        /// <summary>
        /// Set after the first NewValues event has forced a sync.
        /// </summary>
        private bool _firstRun = true;

        private void ExecuteSyncCommand()
        {
            Sync(true);
        }
        /// <summary>
        /// Marks the row red, then sends the modified set point in SI units under its key, cast to
        /// KeysightB2902AKey.
        /// </summary>
        private void SetPointChangedEvent(object sender, SetPoint.SetPointChangedEventArgs e)
        {
            e.ModifiedSetPoint.UpdateStatus(IntToImageConverter.ReportRowImage.Red);

            _reader.SendSetPt((KeysightB2902AKey)e.ModifiedSetPoint.SetPtKey, e.ModifiedSetPoint.SetPtSI);
        }

        private void LanguageChangedEvent(object sender, LanguageMan.LanguageChangedEventArgs e)
        {
            LanguageChanged.Content = e.LanguageKey;
        }
        /// <summary>
        /// Copies the reader's SI set point and its user unit into CurrentSetPoint when forced or
        /// while SetPt is still at or below -900. For example, -999 is overwritten, but a user
        /// value of 0.5 is left alone unless force is true.
        /// </summary>
        private void Sync(bool force = false)
        {

            if (force || CurrentSetPoint.SetPt <= -900)
            {
                double tsetsi = _reader.Data.GetValueInUnitSI(instruments.KeysightB2902AKey.SetPtCurrent.ToString());

                Physics.UnitE tsetuser = _reader.Data.GetUnitUser(instruments.KeysightB2902AKey.SetPtCurrent.ToString());

                CurrentSetPoint.SetValueInSI(tsetsi, tsetuser);

            }



        }
        /// <summary>
        /// Runs an unforced Sync, refreshes the status with the reader's current SI set point, and
        /// on the first event forces one full sync.
        /// </summary>
        private void Data_NewValues(object sender, EventArgs args)
        {
            Sync();
            double tset = Double.MaxValue;
            tset = _reader.Data.GetValueInUnitSI(instruments.KeysightB2902AKey.SetPtCurrent.ToString());

            CurrentSetPoint.UpdateStatus(tset);

            if (_firstRun)
            {
                Sync(true);
                _firstRun = false;
            }
        }



        public RelayCommand SyncCommand { get; set; }
        public RelayCommand<SetPoint> SetPtCommand { get; set; }
        private bool CanExecuteSetPtCommand(SetPoint setPoint)
        {
            return true;
        }

        /// <summary>
        /// async void handler: the dialog runs first, and only an accepted value goes on. The limit
        /// check, SetValue and SendSetPt run on a thread-pool task. After the await, the status is
        /// marked red even if the limit check returned early.
        /// </summary>
        private async void ExecutedSetPtCommand(SetPoint setPoint)
        {
            VMValueSetter viewModel = new VMValueSetter(
                       setPoint.SetPtKey.ToString(),
                       setPoint.SetPt,
                       _reader.Data.GetUnitUser(setPoint.SetPtKey.ToString()),
                       setPoint.LimitMin,
                       setPoint.LimitMax,
                       setPoint.IsInteger,
                       "0.00");

            if (VMValueSetter.ExecuteValueSetter(viewModel))
            {
                await System.Threading.Tasks.Task.Run(() =>
                {
                    if (!CheckLimits(viewModel.Value.Content, viewModel.ValueUnit.Content, setPoint))
                        return;
                    // ValueSetter Ready
                    setPoint.SetValue(viewModel.Value.Content, viewModel.ValueUnit.Content);

                    _reader.SendSetPt((KeysightB2902AKey)setPoint.SetPtKey, setPoint.SetPtSI);
                }
            );

                setPoint.UpdateStatus(IntToImageConverter.ReportRowImage.Red);
            }
        }
        /// <summary>
        /// Returns true for every input, so no value is rejected.
        /// </summary>
        private bool CheckLimits(double newValue, Physics.UnitE unit, SetPoint setPt)
        {

            return true;
        }


        /// <summary>
        /// Converts the saturation temperature from °C to K and computes the saturation pressure
        /// for the mixing ratio. The result is false when that pressure times limit exceeds the
        /// input pressure. For example, 100000 Pa × 1.05 = 105000, which is above an input of
        /// 104000, so the result is false.
        /// </summary>
        private bool CheckMixedRatioLimit(
            double mixedRatioSetInSI,
            double satTempInUnitSI,
            double inputPressureInSI,
            double limit = 1.05)
        {
            bool allOk = true;
            if (
                 HumidityCalc.MixingRatioToSatPressureWithEnh(
                     mixedRatioSetInSI,
                     HumidityCalc.CtoK(satTempInUnitSI)) * limit
                 > inputPressureInSI
                )
            {
                allOk = false; // not ok
            }

            return allOk;
        }

        public DRASATIX.WPF.Tools.Command.RelayCommand SetRunStateCommand { get; set; }


        /// <summary>
        /// Returns true, so the run-state command is never blocked by this check.
        /// </summary>
        private bool CanExecuteSetRunStateCommand()
        {
            return true;
        }
    }
}
