/*
 * Hosts the buttons for a virtual type-1 reader: one opens the channel-selection dialog and one
 * opens the profiler window. The constructor binds the control to the reader's view data (DV) and
 * builds one profiler view model up front. The settings click copies the reader's current three
 * selections into a fresh settings model and builds a view model that leaves out the reader's own
 * instrument. It passes the result back to the reader only when the dialog is accepted and all
 * three selections are complete.
 */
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

            // Built once per control, so every profiler window opened by the button shares this
            // same view model.
            _vmProfiler = new VMProfiler(_owner);

            DataContext = _owner.DV;
        }


        public void HidePopup()
        {
            myPopup.IsOpen = false;
        }

        private void ButtonSettings_Click(object sender, RoutedEventArgs e)
        {
            MVirtualType1Settings model = new MVirtualType1Settings() { Pressure1 = _owner.Pressure1, Pressure2 = _owner.Pressure2, Temperature = _owner.Temperature };
            VMVirtualType1Settings vm = new VMVirtualType1Settings(_owner.ConcreteComm.LabelExt, _owner.ConcreteComm.Serial, model);
            // HasSelection is false when no other instrument offers both a pressure and a
            // temperature channel; the dialog is then never shown.
            if (!vm.HasSelection)
            {
                MessageBox.Show("Please connect at least one instrument with two pressure channels and one temperature channel!", "Information", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            VVirtualType1SettingsMain dlg = new VVirtualType1SettingsMain(vm);
            bool? accepted = dlg.ShowDialog();
            // ShowDialog gives null or false on cancel; only true with all three selections
            // complete reaches ApplySettings, so a partial choice leaves the reader unchanged.
            if (accepted == true && vm.Selected.IsComplete)
            {
                _owner.ApplySettings(vm.Selected);
            }
        }

        private void ButtonProfiler_Click(object sender, RoutedEventArgs e)
        {
            VProfiler profilerView = new VProfiler(_vmProfiler);
            profilerView.Show();
        }
    }
}
