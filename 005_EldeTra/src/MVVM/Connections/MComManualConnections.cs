/*
 * Keeps one MComManualConnection row per serial entry in Controller.Instance.KnownCommunications,
 * under the title "COM - Manually selected". Any change to the connected instruments or the known
 * communications rebuilds every row through SynchronizeCollection. That rebuild drops the port and
 * baud rate the user had chosen on the old rows.
 */
using System.Collections.Specialized;
using System.Linq;
using EldeTra.Core;
using EldeTra.instruments;

namespace EldeTra.MVVM.Connections
{
    public class MComManualConnections : MConnectionsBase<MComManualConnection>
    {
        public MComManualConnections(bool loadDummyData = false):base(Controller.Instance.InstrumentsConnected, Controller.Instance.KnownCommunications, "COM - Manually selected", loadDummyData)
        {
            SynchronizeCollection();
        }

        public override void LoadDummyData()
        {
            _connections.Add(new MComManualConnection { Company = "A", DeviceName = "Device 1", ComName = "COM1", Baudrate=9600});
            _connections.Add(new MComManualConnection { Company = "BB", DeviceName = "Device 7", ComName = "COM3", Baudrate=19200});
            _connections.Add(new MComManualConnection { Company = "CCC", DeviceName = "Device 8", ComName = "COM4", Baudrate=115200});
        }

        public override void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            SynchronizeCollection();
        }

        /// <summary>
        /// Rescans the ports for every row; each row holds its own port list.
        /// </summary>
        public void RefreshCom()
        {
            foreach (MComManualConnection cm in _connections)
            {
                cm.RefreshCom();
            }
        }

        void SynchronizeCollection()
        {
            _connections.Clear();
            foreach (
                InstrumentCommunication i in
                    Controller.Instance.KnownCommunications.Where(
                        i => i.CommunicationType == InstrumentCommunicationType.Serial).ToList())
            {
                var conf = i as SerialCommunication;
                // A stored rate of zero or less falls back to 9600. For example, a BaudRate of 0
                // gives a row showing 9600.
                int baud = conf.BaudRate > 0 ? conf.BaudRate : 9600;
                // Each new row has already scanned ports in its constructor, and the initializer
                // then sets ComName back to the placeholder.
                _connections.Add(new MComManualConnection()
                {
                    Company = i.Company,
                    DeviceName = i.Label,
                    Info = i.Info,
                    ComName = MComManualConnection.ComNameDefault,
                    Baudrate = baud
                });
            }
        }

    }
}
