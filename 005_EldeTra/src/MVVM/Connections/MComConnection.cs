/*
 * Represents one auto-detected serial instrument as a row. Its connect command passes the stored
 * ConcreteCommunication to Controller.Instance.ConnectNewInstrument. MComConnections fills ComName
 * and Instrument from each detected instrument.
 */
using EldeTra.Core;
using EldeTra.DataView;
using EldeTra.instruments;
using DRASATIX.WPF.Tools.Command;
using NLog;

namespace EldeTra.MVVM.Connections
{
    public class MComConnection:MConnectionBase
    {
        #region Properties

        public string ComName
        {
            get { return _comName; }
            set { _comName = value; RaisePropertyChanged();}
        }
        public ConcreteCommunication Instrument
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

        /// <summary>
        /// Connecting is enabled only once Instrument is set. The sample rows from
        /// MComConnections.LoadDummyData have no instrument, so their command stays disabled.
        /// </summary>
        protected override bool CanExecuteRelayCommandConnect(object data)
        {
            return _instrument!=null;
        }

        protected override void OnRunRelayCommandConnect(object data)
        {
            Controller.Instance.ConnectNewInstrument(_instrument);
        }

        #region FIELDS

        string _comName = "COM?";
        ConcreteCommunication _instrument;

        #endregion

    }
}
