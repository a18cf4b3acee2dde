/*
 * Represents one connected instrument as a row that holds the live ConcreteCommunication. Its
 * disconnect command passes that instrument to Controller.Instance.DisconnectInstrument.
 */
using EldeTra.Core;
using EldeTra.DataView;
using EldeTra.instruments;
using DRASATIX.WPF.Tools.Command;
using NLog;

namespace EldeTra.MVVM.Connections
{
    public class MRunningConnection:MDisconnectionBase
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

        /// <summary>
        /// MRunningConnections fills this with the instrument's PortName.
        /// </summary>
        public string Details
        {
            get
            {
                return _details;
            }
            set
            {
                _details = value;
                RaisePropertyChanged();
            }
        }
        #endregion

        /// <summary>
        /// Rows without an instrument, such as the sample rows from LoadDummyData, cannot be
        /// disconnected.
        /// </summary>
        protected override bool CanExecuteRelayCommandDisconnect()
        {
            return _instrument!=null;
        }

        protected override void OnRunRelayCommandDisconnect()
        {
            Controller.Instance.DisconnectInstrument(_instrument);
        }

        #region FIELDS

        /// <summary>
        /// ComName keeps this placeholder for rows built by MRunningConnections, which put the port
        /// name in Details instead.
        /// </summary>
        string _comName = "COM?";
        string _details = "Details?";
        ConcreteCommunication _instrument;

        #endregion

    }
}
