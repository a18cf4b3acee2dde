/*
 * Lists one MVirtualConnection per known communication of virtual type, under the title "Misc
 * devices". It rebuilds the whole list when the connected instruments or the known communications
 * change.
 */
using System.Collections.Specialized;
using System.Linq;
using EldeTra.Core;
using EldeTra.instruments;

namespace EldeTra.MVVM.Connections
{
    public class MVirtualConnections: MConnectionsBase<MVirtualConnection>
    {
        public MVirtualConnections(bool loadDummyData = false):base(Controller.Instance.InstrumentsConnected, Controller.Instance.KnownCommunications, "Misc devices", loadDummyData)
        {
            SynchronizeCollection();
        }

        public override void LoadDummyData()
        {
            _connections.Add(new MVirtualConnection() { Company = "A", DeviceName = "Device 1"});
            _connections.Add(new MVirtualConnection() { Company = "BB", DeviceName = "Device 7"});
            _connections.Add(new MVirtualConnection() { Company = "CCC", DeviceName = "Device 8"});
        }

        public override void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            SynchronizeCollection();
        }

        void SynchronizeCollection()
        {
            _connections.Clear();
            // ToList works on a snapshot of the filtered known communications while the rows are
            // built.
            foreach (InstrumentCommunication i in Controller.Instance.KnownCommunications.Where(i => i.CommunicationType == InstrumentCommunicationType.Virtual).ToList())
            {
                var vCom = i as VirtualCommunication;
                // Instrument keeps the known communication itself, which the connect command hands
                // to AddVirtualDevice.
                var mConnection = new MVirtualConnection()
                {
                    Company = i.Company,
                    DeviceName = i.Label,
                    Instrument = i
                };
                // A null serial leaves the row's Serial? placeholder. That keeps the connect
                // command disabled until the user supplies a serial.
                if (vCom.Serial!=null)
                {
                    mConnection.Serial = vCom.Serial;
                }
                _connections.Add(mConnection);
            }
            
        }

    }
}
