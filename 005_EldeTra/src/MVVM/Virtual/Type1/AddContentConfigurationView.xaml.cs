using static DRASATIX.WPF.Tools.Physics.Physics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EldeTra.Core;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.ProfilerNew;
using EldeTra.settings;
using EldeTra.lib;

namespace EldeTra.MVVM.Virtual.Type1
{
    public partial class AddContentConfigurationView : UserControl
    {
        private readonly MVirtualType1Reader _owner;
        private readonly VMProfiler _vmProfiler;

        public AddContentConfigurationView(InstrumentView baseView, MVirtualType1Reader virtualDevice)
        {
            InitializeComponent();

            _owner = virtualDevice;

            _vmProfiler = new VMProfiler(_owner);

            DataContext = _owner.DV;
        }


        public void HidePopup()
        {
            myPopup.IsOpen = false;
        }

        /// <summary>
        /// Edits a copy of the current selections; the instrument keeps its old setup unless the
        /// dialog returns a complete selection.
        /// </summary>
        private void ButtonSettings_Click(object sender, RoutedEventArgs e)
        {
            MVirtualType1Settings model = new MVirtualType1Settings() { Pressure1 = _owner.Pressure1, Pressure2 = _owner.Pressure2, Temperature = _owner.Temperature };
            VMVirtualType1Settings vm = new VMVirtualType1Settings(_owner.ConcreteComm.LabelExt, _owner.ConcreteComm.Serial, model);
            if (!vm.HasSelection)
            {
                MessageBox.Show("Please connect at least one instrument with two pressure channels and one temperature channel!", "Information", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            VVirtualType1SettingsMain dlg = new VVirtualType1SettingsMain(vm);
            dlg.ShowDialog();
            if (vm.Selected.IsComplete)
            {
                _owner.Pressure1 = vm.Selected.Pressure1;
                _owner.Pressure2 = vm.Selected.Pressure2;
                _owner.Temperature = vm.Selected.Temperature;
                // Reads, history and channels are cleared before the new channels are added, so
                // old values are not mixed with the new channel set.
                _owner.SingleRead.Clear();
                _owner.Data.History.Clear();
                _owner.DV.HistoryCleared();
                _owner.Data.Channels.Clear();
                // Each mirrored channel reuses the source channel's key, which DoAdditionalWork
                // relies on to write values under the same key.
                _owner.Data.Channels.Add(new MBasicInstrumentChannel(vm.Selected.Pressure1.Key, new OwnerInfo(_owner), CategoryE.Pressure, UnitE.PressureInBar, UnitE.PressureInTorr));
                _owner.Data.Channels.Add(new MBasicInstrumentChannel(vm.Selected.Pressure2.Key, new OwnerInfo(_owner), CategoryE.Pressure, UnitE.PressureInBar, UnitE.PressureInTorr));
                _owner.Data.Channels.Add(new MBasicInstrumentChannel(vm.Selected.Temperature.Key, new OwnerInfo(_owner), CategoryE.Temperature, UnitE.TemperatureInCelsius, UnitE.PressureInTorr));

                string addKey = "AdditionResult";
                // Result channel is not physical and has no unit; the calculated value writes into
                // it under this same key.
                _owner.Data.Channels.Add(new MBasicInstrumentChannel(addKey, new OwnerInfo(_owner), CategoryE.Dimensionless, UnitE.DimensionlessWithNoFactor, UnitE.DimensionlessWithNoFactor));
                _owner.Data.AddCalculatedValue(new MVirtualType1CalculatedValue1(vm.Selected, addKey, _owner.Data));

                // Refreshes the view's key list after the channel set has been rebuilt.
                _owner.DV.UpdateKeyList();
            }
        }

        private void ButtonProfiler_Click(object sender, RoutedEventArgs e)
        {
            VProfiler profilerView = new VProfiler(_vmProfiler);
            profilerView.Show();
        }
    }
}
