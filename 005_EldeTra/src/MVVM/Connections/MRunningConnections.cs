/*
 * Mirrors Controller.Instance.InstrumentsConnected as MRunningConnection rows titled "Running
 * connections". InstrumentsConnected is passed as both change sources of the base class. Each
 * change to it therefore rebuilds the list through SynchronizeCollection.
 */
using System.Collections.Specialized;
using EldeTra.Core;
using EldeTra.DataView;

namespace EldeTra.MVVM.Connections
{
    public class MRunningConnections : MConnectionsBase<MRunningConnection>
    {
        public MRunningConnections(bool loadDummyData = false):base(Controller.Instance.InstrumentsConnected, Controller.Instance.InstrumentsConnected, "Running connections", loadDummyData)
        {
            SynchronizeCollection();
        }

        public override void LoadDummyData()
        {
            _connections.Add(new MRunningConnection() { DeviceName = "Device 1", Serial = "111-11", Details = "Detail 1" });
            _connections.Add(new MRunningConnection() { DeviceName = "Device 7", Serial = "222-22", Details = "Detail 2" });
            _connections.Add(new MRunningConnection() { DeviceName = "Device 8", Serial = "333-33", Details = "Detail 3" });
        }

        public override void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            SynchronizeCollection();
        }

        void SynchronizeCollection()
        {
            // The whole list is rebuilt on each change event. A disconnected instrument's row
            // disappears and a newly connected one appears.
            _connections.Clear();
            foreach (ConcreteCommunication concreteCommunication in Controller.Instance.InstrumentsConnected)
            {
                // Company comes from the instrument's Communication object, and the port name
                // fills Details.
                _connections.Add(new MRunningConnection() { Instrument = concreteCommunication, Company = concreteCommunication.Communication.Company, DeviceName = concreteCommunication.LabelExt, Serial = concreteCommunication.Serial, Details = concreteCommunication.PortName});
            }
        }

    }
}
