/*
 * Binds a Fluke 7011 reader's data to one temperature set point for the view. Every NewValues
 * event from the reader's data reloads the set point from the SetPtTemperature value, and
 * SyncCommand does the same on demand. SetPtCommand opens a value dialog, then applies the entered
 * value and passes it to the reader on a worker thread before setting the row status image.
 * Language changes are copied into LanguageChanged so bindings on it see the new key.
 */
using System.Windows;
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.MVVM.Basic;
using static EldeTra.MVVM.Instruments.Generator.GeneratorTools;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Language;
using System;
using System.Threading.Tasks;
using DRASATIX.WPF.Tools.UserControls.WindowValueInput;

namespace EldeTra.MVVM.Fluke7011
{
    /// <summary>
    /// View model for the Fluke 7011 control: temperature set point, sync and language handling
    /// </summary>
    public class VMFluke7011Control : ObservableClass
    {
        /// <summary>
        /// Taken from reader.DV in the constructor and used only to build TemperatureSetPoint.
        /// </summary>
        VMBasicInstrument baseVM;

        public DRASATIX.WPF.Tools.Command.ObservableProperty<string> LanguageChanged { get; set; } = new() { Content = "" };

        public DRASATIX.WPF.Tools.Command.ObservableProperty<bool> IsActionChangeAllowed { get; set; } = new() { Content = false };

        public MFluke7011Reader Fluke7011reader { get; private set; }

        public SetPoint TemperatureSetPoint { get; set; }
        public IProfilerData PData { get; set; }

        public VMFluke7011Control(MFluke7011Reader reader)
        {
            PData = reader.PData;
            SyncCommand = new RelayCommand(ExecuteSyncCommand);
            SetPtCommand = new RelayCommand<SetPoint>(ExecutedSetPtCommand, CanExecuteSetPtCommand);

            baseVM = reader.DV;
            Fluke7011reader = reader;

            TemperatureSetPoint = new SetPoint(baseVM, Fluke7011Key.SetPtTemperature, Fluke7011Key.ActualTemperature);

            Fluke7011reader.Data.NewValues += Data_NewValues;


            LanguageMan.Instance.LanguageChangedEvent += LanguageChangedEvent;
        }
        void ExecuteSyncCommand()
        {
            Sync(force: true);
        }
        private void LanguageChangedEvent(object sender, LanguageMan.LanguageChangedEventArgs e)
        {
            LanguageChanged.Content = e.LanguageKey;
        }




        private void Sync(bool force = false)
        {
            // Values at or below -900 count as unset, so without force an entered set point is
            // kept: SetPt -999 is overwritten, SetPt 25 is not. Both callers here pass force:
            // true.
            if (force || TemperatureSetPoint.SetPt <= -900) // Only when SetPt not set at all or force is set
            {
                double siValue = Fluke7011reader.Data.GetValueInUnitSI(Fluke7011Key.SetPtTemperature.ToString());
                var unitUser = Fluke7011reader.Data.GetUnitUser(Fluke7011Key.SetPtTemperature.ToString());
                TemperatureSetPoint.SetValueInSI(siValue, unitUser);
            }
        }

        private void Data_NewValues(object sender, EventArgs args)
        {
            Sync(force: true);
        }


        #region Commands

        public RelayCommand SyncCommand { get; set; }

        public RelayCommand<SetPoint> SetPtCommand { get; set; }

        /// <summary>Check can ExecutedSetPtCommand</summary>
        private bool CanExecuteSetPtCommand(SetPoint setPoint)
        {
            return true;
        }

        /// <summary>Execution of SetPt command. Communication with instrument</summary>
        private async void ExecutedSetPtCommand(SetPoint setPoint)
        {
            // Bounds are unlimited and two decimals are shown, so any double the dialog accepts
            // goes on to the instrument; the initial unit is the user unit of the same key.
            var vm = new VMValueSetter(setPoint.SetPtKey.ToString(), setPoint.SetPt, Fluke7011reader.Data.GetUnitUser(setPoint.SetPtKey.ToString()), min: double.MinValue, max: double.MaxValue, isInteger: false, formatStr: "0.00");
            if (VMValueSetter.ExecuteValueSetter(vm))
            {
                await Task.Run(() =>
                {
                    // SetValue runs first so that SetPtSI, read by SendSetPt on the next line,
                    // already reflects the newly entered value and unit.
                    setPoint.SetValue(vm.Value.Content, vm.ValueUnit.Content);
                    Fluke7011reader.SendSetPt((Fluke7011Key)setPoint.SetPtKey, setPoint.SetPtSI);
               });
                // Runs only after the worker task has finished, because the await resumes here
                // once both steps are done.
                setPoint.UpdateStatus(EldeTra.MVVM._Lib.IntToImageConverter.ReportRowImage.Red);
            }
        }
        #endregion

    }
}
