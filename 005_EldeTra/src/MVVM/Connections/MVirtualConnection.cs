/*
 * Represents one virtual known communication as a row. Connecting passes the stored
 * InstrumentCommunication, with the serial given as the command parameter, to
 * Controller.Instance.AddVirtualDevice, then connects the result.
 */
using EldeTra.Core;
using EldeTra.DataView;
using EldeTra.instruments;
using DRASATIX.WPF.Tools.Command;
using NLog;

namespace EldeTra.MVVM.Connections
{
    public class MVirtualConnection:MConnectionBase
    {

        #region FIELDS

        InstrumentCommunication _instrument;

        #endregion

        #region Properties

        public InstrumentCommunication Instrument
        {
            get
            {
                return _instrument;
            }
            set
            {
                _instrument = value;
                RaisePropertyChanged();
            }
        }

        #endregion

        #region Constructors

        public MVirtualConnection()
        {
            Serial = "Serial?";
        }
        #endregion

        protected override bool CanExecuteRelayCommandConnect(object data)
        {
            // Needs a string serial that is not already connected and is not the Serial?
            // placeholder set in the constructor.
            return data is string a && !Controller.Instance.IsConnected(a) && a != "Serial?";
        }

        protected override void OnRunRelayCommandConnect(object data)
        {
            var cb = Controller.Instance.AddVirtualDevice(_instrument, data as string);
            // A null result from AddVirtualDevice skips the connect call.
            if (cb!=null)
                Controller.Instance.ConnectNewInstrument(cb);
        }
    }
}
