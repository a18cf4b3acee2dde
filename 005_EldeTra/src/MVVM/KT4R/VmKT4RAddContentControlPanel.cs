/*
 * Supplies the panel's set-temperature command. With an instrument view model it reuses that
 * model's command, so the button opens the set-point dialog and sends the value. Without one it
 * falls back to a locally built command that can always execute.
 */
using EldeTra.MVVM.Basic;
using DRASATIX.WPF.Tools.Command;
using System.Windows;
using System.Windows.Input;

namespace EldeTra.MVVM.KT4R
{
    public class VmKT4RAddContentControlPanel : ObservableClass
    {
        public VmKT4RInstrument VmKT4RInstrument { get; set; }
        public ICommand RelayCommandSetTemperature { get; private set; }

        public VmKT4RAddContentControlPanel(VmKT4RInstrument vmKT4RInstrument)
        {
            VmKT4RInstrument = vmKT4RInstrument;
            if (vmKT4RInstrument == null)
            {
                RelayCommandSetTemperature = new RelayCommand(OnRunRelayCommandSetTemperature, CanExecuteRelayCommandSetTemperature);
            }
            else
            {
                RelayCommandSetTemperature = vmKT4RInstrument.RelayCommandSetTemperature;

            }
        }

        private void OnRunRelayCommandSetTemperature()
        {
            
        }
        private bool CanExecuteRelayCommandSetTemperature()
        {
            return true;
        }
    }
}
