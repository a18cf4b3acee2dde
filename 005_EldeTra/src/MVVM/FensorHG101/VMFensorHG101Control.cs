/*
 * A view model for a humidity generator panel that exposes two setpoints, humidity and manual
 * mode, whose values are stored in the reader. On every NewValues event from the reader's data it
 * calls Sync, which copies only setpoints that are still unset; SyncCommand forces the copy.
 * SetPtCommand opens a value or selection dialog for the chosen setpoint and, once the dialog is
 * confirmed, sends the new value to the reader on a background task.
 */
using DRASATIX.WPF.Tools.UserControls.WindowComboboxInput;
using MSetPoint = DRASATIX.WPF.Tools.UserControls.SetPoint.MSetPoint;
using DRASATIX.WPF.Tools.UserControls.WindowValueInput;
using EldeTra.instruments;
using EldeTra.MVVM.Basic;
using static EldeTra.MVVM.Instruments.Generator.GeneratorTools;
using EldeTra.MVVM.Instruments._Shared.Profiler;

using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Language;
using DRASATIX.WPF.Tools.Physics;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace EldeTra.MVVM.FensorHG101
{

    public class VMFensorHG101Control : ObservableClass
    {
        private VMBasicInstrument baseVM;

        public MFensorHG101Reader FensorHG101reader { get; private set; }

        /// <summary>
        /// Reads and writes go straight to the reader's property, so this view model keeps no copy
        /// of its own.
        /// </summary>
        public SetPoint HumiditySetPoint
        {
            get
            {
                return FensorHG101reader.HumiditySetPoint;
            }
            set
            {
                FensorHG101reader.HumiditySetPoint = value;
            }
        }
        public SetPoint ManualModeSetPoint
        {
            get
            {
                return FensorHG101reader.ManualModeSetPoint;
            }
            set
            {
                FensorHG101reader.ManualModeSetPoint = value;
            }
        }

        public SetPoint TemperatureSetPoint { get; set; }
        public SetPoint ControlSetPoint { get; set; }

        public IProfilerData PData { get; set; }

        //language
        public ObservableProperty<string> LanguageChanged { get; set; } = new ObservableProperty<string>() { Content = "" };

        public ObservableProperty<bool> IsActionChangeAllowed { get; set; } = new ObservableProperty<bool>() { Content = false };

        /// <summary>
        /// The reader must already provide PData, DV and Data. The setpoints are created before
        /// NewValues is subscribed, so Sync never runs on unset properties.
        /// </summary>
        public VMFensorHG101Control(MFensorHG101Reader reader)
        {
            PData = reader.PData;

            SyncCommand = new DRASATIX.WPF.Tools.Command.RelayCommand(ExecuteSyncCommand);
            SetPtCommand = new RelayCommand<SetPoint>(ExecutedSetPtCommand, CanExecuteSetPtCommand);

            baseVM = reader.DV;
            FensorHG101reader = reader;

            HumiditySetPoint = new SetPoint(
                baseVM, FensorHG101Key.SetPtHumidity, FensorHG101Key.ActualHumidity, 0);
            ManualModeSetPoint = new SetPoint(
              baseVM, FensorHG101Key.SetPtManualMode, FensorHG101Key.ActualManualMode, 0, MSetPoint.Mapping.GetOnOffSelection());

            // Each batch of new values triggers Sync without force.
            FensorHG101reader.Data.NewValues += Data_NewValues;
            LanguageMan.Instance.LanguageChangedEvent += LanguageChangedEvent;
        }


        public DRASATIX.WPF.Tools.Command.RelayCommand SyncCommand { get; set; }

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
            // A setpoint at or below -900 counts as not yet set. Without force, values are copied
            // from the data only until a real value exists, so later incoming data leaves a value
            // the user chose alone. SyncCommand passes true and overwrites both setpoints.
            if (force || HumiditySetPoint.SetPt <= -900d)
            {
                var value = FensorHG101reader.Data.GetValueInUnitSI(FensorHG101Key.SetPtHumidity.ToString());
                var unit = FensorHG101reader.Data.GetUnitUser(FensorHG101Key.SetPtHumidity.ToString());
                HumiditySetPoint.SetValueInSI(value, unit);
            }

            if (force || ManualModeSetPoint.SetPt <= -900d)
            {
                var value = FensorHG101reader.Data.GetValueInUnitSI(FensorHG101Key.SetPtManualMode.ToString());
                var unit = FensorHG101reader.Data.GetUnitUser(FensorHG101Key.SetPtManualMode.ToString());
                // The manual mode setpoint is set to the value read above it.
                ManualModeSetPoint.SetValueInSI(value, unit);
            }

            // Status is refreshed on every call, whether or not a value was copied.
            HumiditySetPoint.UpdateStatus(HumiditySetPoint.SetPtSI);
            ManualModeSetPoint.UpdateStatus(ManualModeSetPoint.SetPt);


        }

        private void Data_NewValues(object sender, EventArgs args)
        {
            Sync(false);
        }

        public RelayCommand<SetPoint> SetPtCommand { get; set; }

        private bool CanExecuteSetPtCommand(SetPoint setPoint)
        {
            return true;
        }

        private async void ExecutedSetPtCommand(SetPoint setPoint)
        {

            VMSetterBase vm = null;

            switch ((FensorHG101Key) setPoint.SetPtKey)
            {
                case FensorHG101Key.SetPtHumidity:
                    vm = new VMValueSetter(setPoint.SetPtKey.ToString(), setPoint.SetPt, 
                        FensorHG101reader.Data.GetUnitUser(setPoint.SetPtKey.ToString()), double.MinValue, double.MaxValue, false, "0.00");
                    break;
                case FensorHG101Key.SetPtManualMode:
                    // The selection dialog starts on the mapping whose value equals the current
                    // setpoint; if none matches, FirstOrDefault yields null.
                    vm = new VMSelectionSetter(setPoint.SetPtKey.ToString(), setPoint.Mappings.FirstOrDefault(s => Convert.ToDouble(s.Value) == setPoint.SetPt),
                        FensorHG101reader.Data.GetUnitUser(setPoint.SetPtKey.ToString()), setPoint.Mappings);
                    break;
            }

            // Nothing is applied or sent unless the dialog is confirmed.
            if (VMSetterBase.ExecuteSetter(vm))
            {
                // Applying and sending run on a worker thread so the exchange with the device does
                // not block the UI. An exception there is shown in a message box instead of
                // propagating.
                await Task.Run(() =>
                {
                    try
                    {
                        // The dialog value is stored in its user unit first, and the SI form read
                        // back through SetPtSI is what SendSetPt receives.
                        setPoint.SetValue(vm.GetValueAsDouble(), vm.ValueUnit.Content);
                        FensorHG101reader.SendSetPt((FensorHG101Key) setPoint.SetPtKey, setPoint.SetPtSI);

                    }
                    catch
                    {
                        System.Windows.Forms.MessageBox.Show("Could not set setpoint (" + vm.GetValueAsDouble().ToString() + ")",
                            "HG101 - VMSetterBase.ExecuteSetter");
                    }
                });

                // This runs after the background task finishes, whether sending succeeded or
                // failed.
                setPoint.UpdateStatus(_Lib.IntToImageConverter.ReportRowImage.Red);
            }
        }


    }
}
