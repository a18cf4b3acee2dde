using System.Linq;
using DRASATIX.WPF.Tools.Environment;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using NLog;

using EldeTra.instruments;

namespace EldeTra.Core.Scannig
{
    /// <summary>
    /// Orders communications for scanning from the saved detection history and keeps that history
    /// up to date on each detection.
    /// </summary>
    public class ScanOrder
    {
        private readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        private ScanOrderData _data;
        private ScanOrderFile _file = new ScanOrderFile();

        private string _filePath = $@"{Directories.ApplicationDirectory}\Settings\GeckoInstrumentScanOrder.xml";

        /// <summary>
        /// Makes sure the file exists, then loads it; a load failure leaves an empty history.
        /// </summary>
        public ScanOrder()
        {
            _file.CreateDefaultFile(_filePath);
            _data = _file.Deserialize(_filePath);
        }

        public void Load(string filePath = "")
        {
            lock (_lockObject)
            {
                string path = string.IsNullOrEmpty(filePath) ? _filePath : filePath;
                _data = _file.Deserialize(path);
            }
        }

        public void Save(string filePath = "")
        {
            lock (_lockObject)
            {
                string path = string.IsNullOrEmpty(filePath) ? _filePath : filePath;
                _file.Serialize(_data, path);
            }
        }

        /// <summary>
        /// Orders the communications knwn from connection priority projects defined in ScanOrderData and ordering by last detection time.
        /// activerCommunication is ordered first, because it is still occupied by the "user / running program".
        /// </summary>
        /// <param name="communication">The provided communciations are the those, which are allowed for sanning.</param>
        /// <param name="communicationName">Active communication name.</param>
        /// <returns></returns>
        public ObservableCollection<InstrumentCommunication> Order(ObservableCollection<InstrumentCommunication> communication, string communicationName)
        {
            ObservableCollection<InstrumentCommunication> ordered = new ObservableCollection<InstrumentCommunication>();

            // Always ordered by last detection. With this approach Settings.xml files doesnot need to be updated
            // becaue new instruments or changes made in them do modify the history sorting.
            lock (_lockObject)
            {
                // Sorting by time comes first. PrioritizeComName then rebuilds the order from the
                // history, with the active connection's entries in front and each group kept in
                // its time order, because InstrumentInfos is stored newest first.
                ordered = OrderByLastDetection(communication);
                ordered = PrioritizeComName(ordered, communicationName);
            }

            return ordered;
        }

        /// <summary>
        /// Updates the priority list (move to first) with the instrument key, provided by the scand driver collection.
        /// </summary>
        /// <param name="key">The instrument key.</param>
        /// <param name="communicationName">The project name = the communication name ((&lt;product group&gt;_&lt;version&gt;) is the key of active communication.</param>
        public void Update(InstrumentCommunications.KeyE key, string communicationName, bool save = true)
        {
            lock (_lockObject)
            {
                // Remove and insert at the beginning
                if (_data.InstrumentKeys.Any(i => i == key))
                {
                    _data.InstrumentKeys.Remove(key);
                }
                _data.InstrumentKeys.Insert(0, key);

                // Update time
                UpdateLastDetection(key, communicationName);

                if (save)
                {
                    _file.Serialize(_data);
                }
            }
        }

        public void ClearHistory(InstrumentCommunications.KeyE key, string communicationName, bool save = true)
        {
        }

        private ObservableCollection<InstrumentCommunication> PrioritizeComName(ObservableCollection<InstrumentCommunication> communications, string communicationName)
        {
            ObservableCollection<InstrumentCommunication> prioritized = new ObservableCollection<InstrumentCommunication>();
            lock (_lockObject)
            {
                // The history entries for the active connection come first, followed by all the
                // others.
                var priorizedInstruments = _data.InstrumentInfos.Where(i => i.Connection == communicationName).ToList();
                priorizedInstruments.AddRange(_data.InstrumentInfos.Where(i => i.Connection != communicationName).ToList());
                prioritized = Fill(communications, priorizedInstruments);
            }
            return prioritized;
        }

        private List<string> PrioritizeComNames(List<string> communicationNames)
        {
            return new List<string>();
        }

        private ObservableCollection<InstrumentCommunication> OrderByLastDetection(ObservableCollection<InstrumentCommunication> communications)
        {
            ObservableCollection<InstrumentCommunication> ordered = new ObservableCollection<InstrumentCommunication>();
            lock (_lockObject)
            {
                var orderedInstruments = _data.InstrumentInfos.OrderByDescending(i => i.LastDetection).ToList();
                ordered = Fill(communications, orderedInstruments);
            }
            return ordered;
        }

        /// <summary>
        /// History order is kept. A key appears only once even when it has history under several
        /// connections. Communications with no history follow in their input order, and
        /// communications missing from the input are never added.
        /// </summary>
        private ObservableCollection<InstrumentCommunication> Fill(ObservableCollection<InstrumentCommunication> communications, List<ScanOrderData.InstrumentInfo> instruments)
        {
            ObservableCollection<InstrumentCommunication> filled = new ObservableCollection<InstrumentCommunication>();
            // Add history...
            foreach (var instrument in instruments)
            {
                var found = communications.FirstOrDefault(i => i.Key == instrument.Key);
                if (found != null && !filled.Any(i => i.Key == instrument.Key))
                {
                    filled.Add(found);
                }
            }
            // ...and new ones
            foreach (var communication in communications)
            {
                if (!filled.Any(i => i.Key == communication.Key))
                {
                    filled.Add(communication);
                }
            }
            return filled;
        }

        private void UpdateLastDetection(InstrumentCommunications.KeyE key, string connectionName, bool orderInstruments = true)
        {
            var item = _data.InstrumentInfos.FirstOrDefault(i => i.Key == key &&
                                                                 i.Connection == connectionName);
            if (item == null)
            {
                item = new ScanOrderData.InstrumentInfo() { Key = key, Connection = connectionName, LastDetection = System.DateTime.Now };
                _data.InstrumentInfos.Add(item);
            }
            item.LastDetection = System.DateTime.Now;
            // The history is kept sorted newest first, so it is saved in that order as well.
            _data.InstrumentInfos = _data.InstrumentInfos.OrderByDescending(i => i.LastDetection).ToList();
        }

        /// <summary>
        /// Static lock shared by all ScanOrder instances; it is separate from ScanOrderFile's lock.
        /// </summary>
        static private object _lockObject = new object();
    }
}
