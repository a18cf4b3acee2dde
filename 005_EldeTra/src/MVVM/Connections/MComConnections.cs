/*
 * Mirrors Controller.Instance.AvailableInstruments as a list of MComConnection rows titled "COM -
 * Auto detected". The base constructor subscribes to changes in both the connected and the
 * available instrument collections. Each change calls SynchronizeCollection, which discards all
 * rows and builds one per available instrument.
 */
using System.Collections.Specialized;
using EldeTra.Core;
using EldeTra.DataView;

namespace EldeTra.MVVM.Connections
{
    public class MComConnections : MConnectionsBase<MComConnection>
    {
        public MComConnections(bool loadDummyData = false) : base(Controller.Instance.InstrumentsConnected, Controller.Instance.AvailableInstruments, "COM - Auto detected", loadDummyData)
        {
            SynchronizeCollection();
        }

        public override void LoadDummyData()
        {
            _connections.Add(new MComConnection { Company = "CompanyA", DeviceName = "Device 1", ComName = "COM1", Serial = "111-11" });
            _connections.Add(new MComConnection { Company = "CompanyBB", DeviceName = "Device 7", ComName = "COM3", Serial = "222-22" });
            _connections.Add(new MComConnection { Company = "CompanyCCC", DeviceName = "Device 8", ComName = "COM4", Serial = "333-33" });
        }
        public override void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            SynchronizeCollection();
        }

        public void SynchronizeCollection()
        {
            // Rows are rebuilt rather than updated, so the list order follows AvailableInstruments
            // and the earlier row objects are dropped.
            _connections.Clear();
            foreach (ConcreteCommunication concreteCommunication in Controller.Instance.AvailableInstruments)
            {
                // DeviceName uses LabelExt, and Company comes from the instrument's Communication
                // object.
                _connections.Add(new MComConnection() {ComName = concreteCommunication.PortName, Company = concreteCommunication.Communication.Company, DeviceName = concreteCommunication.LabelExt, Serial = concreteCommunication.Serial, Instrument = concreteCommunication});
            }
        }

    }
}
