/*
 * A view model that keeps three set points (humidity, temperature, and an Off/On control) in step
 * with a reader's data, and sends the values a user edits back to the device. Each time the
 * reader's Data raises NewValues, all three set points are reloaded from it. An edit runs through
 * a command, then a dialog, then SetPoint.SetValue in the user's unit, then Reader.SendSetPt with
 * the SI value on a pool thread, and ends by setting the set point's status. Language changes are
 * copied into LanguageChanged so that bound views can react.
 */
using EldeTra.instruments;
using EldeTra.MVVM._Lib;
using EldeTra.MVVM.Basic;
using static EldeTra.MVVM.Instruments.Generator.GeneratorTools;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using EldeTra.MVVM.RotronicHygroGen;
using DRASATIX.WPF.Tools.Physics;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Language;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DRASATIX.WPF.Tools.UserControls.WindowValueInput;
using DRASATIX.WPF.Tools.UserControls.WindowComboboxInput;


namespace EldeTra.MVVM.RotronicHygroGen
{
    public class VMRotronicHygroGenControl : ObservableClass
    {
        public MRotronicHygroGenReader Reader { get; private set; }

        public SetPoint HumiditySetPoint { get; set; }
        public SetPoint TemperatureSetPoint { get; set; }
        public SetPoint ControlSetPoint { get; set; }

        /// <summary>
        /// Holds the most recent language key from LanguageMan, which gives bindings a property
        /// that changes on every language switch.
        /// </summary>
        public DRASATIX.WPF.Tools.Command.ObservableProperty<string> LanguageChanged { get; set; } = new ObservableProperty<string>() { Content = "" };
        public DRASATIX.WPF.Tools.Command.ObservableProperty<bool> IsActionChangeAllowed { get; set; } = new ObservableProperty<bool>() { Content = false };
        public IProfilerData PData { get; set; }

        public VMRotronicHygroGenControl(MRotronicHygroGenReader reader)
        {
            PData = reader.PData;

            this.SyncCommand = new RelayCommand(this.ExecuteSyncCommand);
            this.SetPtCommand = new RelayCommand<SetPoint>(this.ExecutedSetPtCommand, this.CanExecuteSetPtCommand);
            this.SetPtControlCommand = new RelayCommand<SetPoint>(this.ExecutedSetPtControlCommand, this.CanExecuteSetPtControlCommand);

            // The same instrument view model is handed to every SetPoint built below.
            _vm = reader.DV;
            Reader = reader;

            HumiditySetPoint = new SetPoint(_vm, RotronicHygroGenKey.SetPtRH, RotronicHygroGenKey.RH);
            TemperatureSetPoint = new SetPoint(_vm, RotronicHygroGenKey.SetPtTemperature, RotronicHygroGenKey.Temperature);

            var setPtControlMappings = new ObservableCollection<DRASATIX.WPF.Tools.UserControls.SetPoint.MSetPoint.Mapping>();

            // Off maps to 0 and On to 1. ExecutedSetPtControlCommand matches the current SetPt
            // against these values to preselect an entry in the dialog.
            setPtControlMappings.Add(new DRASATIX.WPF.Tools.UserControls.SetPoint.MSetPoint.Mapping() { Label = "Off", Value = 0 });
            setPtControlMappings.Add(new DRASATIX.WPF.Tools.UserControls.SetPoint.MSetPoint.Mapping() { Label = "On", Value = 1 });

            ControlSetPoint = new SetPoint(_vm, RotronicHygroGenKey.SetPtControl, RotronicHygroGenKey.ActualControl, -999.0, setPtControlMappings);

            // This is subscribed only after all three set points exist, because the handler calls
            // Sync, which dereferences each of them.
            Reader.Data.NewValues += Data_NewValues;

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
        /// For each set point, Sync reloads the SI value and the user unit from the reader when
        /// forced or when SetPt is at or below -900. For example, with force false, a humidity
        /// SetPt of 45 is left alone, while a temperature SetPt of -999 is reloaded. Both callers
        /// in this class pass true.
        /// </summary>
        private void Sync(bool force = false)
        {
            if (force || HumiditySetPoint.SetPt <= -900.0)
            {
                // The key's enum name is the lookup string into Reader.Data.
                double setPtRHSI = Reader.Data.GetValueInUnitSI(RotronicHygroGenKey.SetPtRH.ToString());
                Physics.UnitE setPtRHUnitUser = Reader.Data.GetUnitUser(RotronicHygroGenKey.SetPtRH.ToString());
                HumiditySetPoint.SetValueInSI(setPtRHSI, setPtRHUnitUser);
            }

            if (force || TemperatureSetPoint.SetPt <= -900.0)
            {
                double setPtTemperatureSI = Reader.Data.GetValueInUnitSI(RotronicHygroGenKey.SetPtTemperature.ToString());
                Physics.UnitE setPtTemperatureUnitUser = Reader.Data.GetUnitUser(RotronicHygroGenKey.SetPtTemperature.ToString());
                TemperatureSetPoint.SetValueInSI(setPtTemperatureSI, setPtTemperatureUnitUser);
            }

            if (force || ControlSetPoint.SetPt <= -900.0)
            {
                double setPtControlSI = Reader.Data.GetValueInUnitSI(RotronicHygroGenKey.SetPtControl.ToString());
                Physics.UnitE setPtControlUnitUser = Reader.Data.GetUnitUser(RotronicHygroGenKey.SetPtControl.ToString());
                ControlSetPoint.SetValueInSI(setPtControlSI, setPtControlUnitUser);
            }
        }

        private void Data_NewValues(object sender, System.EventArgs args)
        {
            Sync(true);
        }



        private VMBasicInstrument _vm;

        public RelayCommand SyncCommand { get; set; }
        public RelayCommand<SetPoint> SetPtCommand { get; set; }

        private bool CanExecuteSetPtCommand(SetPoint setPoint)
        {
            return true;
        }

        /// <summary>
        /// The dialog opens on the UI thread, preset with the current SetPt and the user unit for
        /// that key. If it returns false, nothing is sent.
        /// </summary>
        private async void ExecutedSetPtCommand(SetPoint setPoint)
        {
            var vm = new VMValueSetter(setPoint.SetPtKey.ToString(), setPoint.SetPt, Reader.Data.GetUnitUser(setPoint.SetPtKey.ToString()));

            bool ok2 = VMValueSetter.ExecuteValueSetter(vm);

            if (!ok2) { return; }

            // SetValue and the device send run off the UI thread. After the await, the WPF
            // dispatcher context brings execution back to the UI thread for UpdateStatus.
            await Task.Run(() =>
            {
                setPoint.SetValue(vm.Value.Content, vm.ValueUnit.Content);
                // The cast requires SetPtKey to hold a RotronicHygroGenKey. SetPtSI is read after
                // SetValue, so it reflects the value just entered.
                Reader.SendSetPt((RotronicHygroGenKey)setPoint.SetPtKey, setPoint.SetPtSI);
            });
            // The status is set only after the send has returned. The value itself is refreshed by
            // the next NewValues event.
            setPoint.UpdateStatus(_Lib.IntToImageConverter.ReportRowImage.Red);
        }

        public RelayCommand<SetPoint> SetPtControlCommand { get; set; }

        private bool CanExecuteSetPtControlCommand(SetPoint setPoint)
        {
            return true;
        }

        private async void ExecutedSetPtControlCommand(SetPoint setPoint)
        {

            // This finds the mapping whose numeric value equals the current SetPt, so a SetPt of
            // 1.0 preselects On. If no mapping matches, for example with -999, the dialog receives
            // null.
            var setPtControlSI = setPoint.Mappings.FirstOrDefault(s => Convert.ToDouble(s.Value) == setPoint.SetPt);
            var svm = new VMSelectionSetter(setPoint.SetPtKey.ToString(), setPtControlSI, Reader.Data.GetUnitUser(setPoint.SetPtKey.ToString()), setPoint.Mappings);

            bool ok = VMSelectionSetter.ExecuteSelectionSetter(svm);

            if (!ok) { return; }

            await Task.Run(() =>
            {
                // The mapping's value is turned into a double, so 0 and 1 reach the device through
                // the same path as numeric setpoints. The control set point has no channel, so no
                // user unit: its value is dimensionless.
                setPoint.SetValue(Convert.ToDouble(svm.Value.Content.Value), Physics.UnitE.DimensionlessWithNoFactor);
                Reader.SendSetPt((RotronicHygroGenKey)setPoint.SetPtKey, setPoint.SetPtSI);
            });
            setPoint.UpdateStatus(_Lib.IntToImageConverter.ReportRowImage.Red);
        }

    }
}
