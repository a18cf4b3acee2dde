/*
 * Supplies the panel's set-temperature command and exposes the instrument view model so the view
 * can open a profiler on its reader. When an instrument is given, its own command is reused, so
 * the panel button runs the instrument's set-temperature dialog. Without one, an always-enabled
 * command with an empty action is created instead.
 */
using EldeTra.instruments;
using DRASATIX.WPF.Tools.Command;
using System.Windows.Input;

namespace EldeTra.MVVM.FCR
{
    public class VmFCRAddContentControlPanel : ObservableClass
    {
        public  VmFCRInstrument VmFCRInstrument { get; set; }
        /// <summary>
        /// Typed as ICommand so it can hold either the local command or the instrument's
        /// RelayCommand.
        /// </summary>
        public  ICommand RelayCommandSetTemperature { get; private set; }

        public VmFCRAddContentControlPanel( VmFCRInstrument vmFCRInstrument )
        {
            VmFCRInstrument = vmFCRInstrument;
            if( vmFCRInstrument == null )
            {
                RelayCommandSetTemperature = new RelayCommand( OnRunRelayCommandSetTemperature , CanExecuteRelayCommandSetTemperature );
            }
            else
            {
                RelayCommandSetTemperature = vmFCRInstrument.RelayCommandSetTemperature;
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
