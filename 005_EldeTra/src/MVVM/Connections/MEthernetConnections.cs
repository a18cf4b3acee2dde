/*
 * Lists one MEthernetConnection per known communication of network type, under the title "Ethernet
 * devices". Any change to the connected instruments or the known communications rebuilds all rows.
 * Address or port edits made on the previous rows are therefore discarded.
 */
using System.Collections.Specialized;
using System.Linq;
using EldeTra.Core;
using EldeTra.DataView;
using EldeTra.instruments;

namespace EldeTra.MVVM.Connections
{
    public class MEthernetConnections: MConnectionsBase<MEthernetConnection>
    {
        public MEthernetConnections(bool loadDummyData = false):base(Controller.Instance.InstrumentsConnected, Controller.Instance.KnownCommunications, "Ethernet devices", loadDummyData)
        {
            SynchronizeCollection();
        }

        public override void LoadDummyData()
        {
            _connections.Add(new MEthernetConnection(true) { Company = "A", DeviceName = "Device 1"});
            _connections.Add(new MEthernetConnection(true) { Company = "BB", DeviceName = "Device 7"});
            _connections.Add(new MEthernetConnection(true) { Company = "CCC", DeviceName = "Device 8"});
        }

        public override void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            SynchronizeCollection();
        }

        void SynchronizeCollection()
        {
            _connections.Clear();
            // ToList takes a snapshot of the filtered entries, so the loop does not enumerate the
            // live collection while building rows.
            foreach (InstrumentCommunication i in Controller.Instance.KnownCommunications.Where(i => i.CommunicationType == InstrumentCommunicationType.Network).ToList())
            {
                var ethernetCommunication = i as EthernetCommunication;
                // The settings start from the stored serial, editability, address and port. The
                // connect command's check therefore sees the known communication's values until
                // the user edits them.
                var networkConfig = new EthernetConnectionSettings(false)
                {
                    Serial = ethernetCommunication.Serial, 
                    IsSerialEditable = ethernetCommunication.IsSerialEditable, 
                    IpAddress = ethernetCommunication.IpAddress,
                    Port = ethernetCommunication.Port
                };
                // Passing false keeps the serial of the settings created in the constructor empty.
                // That object is replaced at once by the NetworkConfig set in this initializer.
                var mEthernetConnection = new MEthernetConnection(false)
                {
                    Serial = ethernetCommunication.Serial,
                    NetworkConfig = networkConfig,
                    Company = ethernetCommunication.Company,
                    DeviceName = ethernetCommunication.Label,
                    Instrument = ethernetCommunication
                };
                _connections.Add(mEthernetConnection);
            }
        }

    }
}
