using System;
using System.Threading.Tasks;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Language;
using static EldeTra.MVVM.Instruments.Generator.GeneratorTools;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using EldeTra.instruments;
using DRASATIX.WPF.Tools.UserControls.WindowValueInput;

namespace EldeTra.MVVM.MBWFPC

{
    public class VMMBWFPCControl : ObservableClass
    {
        private VMBasicInstrument baseVM;
        public ObservableProperty<string> LanguageChanged { get; set; } = new ObservableProperty<string> { Content = "" };

        public MMBWFPCReader MBWFPCreader { get; private set; }

        public SetPoint FlowSetPoint { get; set; }

        public SetPoint PressureSetPoint { get; set; }
        public ObservableProperty<bool> IsActionChangeAllowed { get; set; } = new ObservableProperty<bool> { Content = false };
        public IProfilerData PData { get; set; }
        public VMMBWFPCControl(MMBWFPCReader reader)
        {
            PData = reader.PData;
            SyncCommand = new RelayCommand(ExecuteSyncCommand);

            SetPtCommand = new RelayCommand<SetPoint>(ExecutedSetPtCommand, CanExecuteSetPtCommand);

            // gather the information we need for setting the channels
            baseVM = reader.DV;

            MBWFPCreader = reader;

            // create setpoint for flow
            FlowSetPoint = new SetPoint(baseVM, MBWFPCKey.SetPtFlow, MBWFPCKey.Flow, -999, null); // will be overridden at update because we have to 'interprete' setpt 

            // create setpoint for pressure
            PressureSetPoint = new SetPoint(baseVM, MBWFPCKey.SetPtPressure, MBWFPCKey.Pressure, -999, null); // will be overridden at update because we have to 'interprete' setpt 


            // event management receive data handler, called to update display and status
            MBWFPCreader.Data.NewValues += Data_NewValues;

            // LanguageChangedEvent abonnieren, z. B. um die GUI an die neue Sprache anpassen zu können  
            LanguageMan.Instance.LanguageChangedEvent += LanguageChangedEvent;
        }

        private void ExecuteSyncCommand()
        {
            Sync(true);
        }

        private void LanguageChangedEvent(object sender, LanguageMan.LanguageChangedEventArgs e)
        {
            LanguageChanged.Content = e.LanguageKey;
        }

        /// <summary>
        /// Without force, a setpoint is read back only while it still holds the uninitialised
        /// marker, so a value at or below -900 is refetched each time.
        /// </summary>
        private void Sync(bool force = false)
        {
            // always try (once) to initialize setpt... we had -999 and if we have sucess we do not need to do this again..partial sync is okay
            if (force || FlowSetPoint.SetPt <= -900)
            {
                // The value is taken in SI but stored together with the user unit, so the setpoint
                // can be shown in the unit the operator chose.
                var value = MBWFPCreader.Data.GetValueInUnitSI(MBWFPCKey.SetPtFlow.ToString());
                var unit = MBWFPCreader.Data.GetUnitUser(MBWFPCKey.SetPtFlow.ToString());
                FlowSetPoint.SetValueInSI(value, unit);
            }

            // always try (once) to initialize setpt... we had -999 and if we have sucess we do not need to do this again..partial sync is okay
            if (force || PressureSetPoint.SetPt <= -900)
            {
                var value = MBWFPCreader.Data.GetValueInUnitSI(MBWFPCKey.SetPtPressure.ToString());
                var unit = MBWFPCreader.Data.GetUnitUser(MBWFPCKey.SetPtPressure.ToString());
                PressureSetPoint.SetValueInSI(value, unit);
            }
        }

        // Callback that is called when there is a response from the instrument
        private void Data_NewValues(object sender, EventArgs args)
        {
            Sync(true);
        }



        #region SyncCommand

        public RelayCommand SyncCommand { get; set; }

        #endregion


        #region SetPtCommand

        public RelayCommand<SetPoint> SetPtCommand { get; set; }

        private bool CanExecuteSetPtCommand(SetPoint setPoint)
        {
            return true;
        }

        /// <summary>
        /// async void because it is an ICommand handler; an exception thrown inside the Task.Run is
        /// rethrown here and is not observed by any caller.
        /// </summary>
        private async void ExecutedSetPtCommand(SetPoint setPoint)
        {
            // The dialog has no range limit, so any double the operator types is sent.
            VMValueSetter vm = new VMValueSetter(setPoint.SetPtKey.ToString(), setPoint.SetPt, MBWFPCreader.Data.GetUnitUser(setPoint.SetPtKey.ToString()), double.MinValue, double.MaxValue, isInteger: false, formatStr: "0.00");
            if (VMValueSetter.ExecuteValueSetter(vm))
            {
                // Setting and sending run off the UI thread so the instrument round trip does not
                // freeze the window.
                await Task.Run(() =>
                {
                    setPoint.SetValue(vm.Value.Content, vm.ValueUnit.Content);
                    MBWFPCreader.SendSetPt((MBWFPCKey)setPoint.SetPtKey, setPoint.SetPtSI);
                });
                // flush buffer to get the lates setpt SetValue sets it. so update the image
                setPoint.UpdateStatus(MVVM._Lib.IntToImageConverter.ReportRowImage.Red);
            }

        }

        #endregion
    }
}
