/*
 * Stores scan-order history as XML. ScanOrderFile writes, reads and creates the file, and
 * ScanOrderData is the serialized shape, holding instrument keys and per-connection last-detection
 * entries. Every file operation takes one static lock, so calls from all instances run one at a
 * time. A call with an empty path uses the stored default path. Reading never throws, because any
 * failure yields an empty ScanOrderData.
 */
using System;
using NLog;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using DRASATIX.WPF.Tools.File;
using DRASATIX.WPF.Tools.Environment;
using EldeTra.instruments;

namespace EldeTra.Core.Scannig
{
    public class ScanOrderFile
    {
        private readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// This is the default path used whenever a method gets an empty filePath. SetFilePath
        /// changes it under the lock.
        /// </summary>
        private string _filePath = $@"{Directories.ApplicationDirectory}\Settings\GeckoInstrumentScanOrder.xml";

        public ScanOrderFile()
        {
        }
        
        public void SetFilePath(string filePath)
        {
            lock (_lockObject)
            {
                _filePath = filePath;
            }
        }

        public void Serialize(ScanOrderData data, string filePath = "")
        {
            lock (_lockObject)
            {
                string path = string.IsNullOrEmpty(filePath) ? _filePath : filePath;
                XmlSerializer serializer = new XmlSerializer(typeof(ScanOrderData));
                // Exceptions from opening or writing the file reach the caller, unlike in
                // Deserialize.
                TextWriter writer = new StreamWriter(path);
                serializer.Serialize(writer, data);
                writer.Close();
            }
        }
        
        public ScanOrderData Deserialize(string filePath = "")
        {
            // Created up front, so a missing file, unreadable XML or any other error returns this
            // empty instance instead of throwing.
            ScanOrderData data = new ScanOrderData();
            lock (_lockObject)
            {
                try
                {
                    string path = string.IsNullOrEmpty(filePath) ? _filePath : filePath;
                    using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(ScanOrderData));
                        data = (ScanOrderData)serializer.Deserialize(fs);
                        fs.Close();
                    }
                }
                catch (Exception)
                {
                }
            }
            return data;
        }

        public void CreateDefaultFile(string filePath = "", bool overwrite = false)
        {
            lock (_lockObject)
            {
                string path = string.IsNullOrEmpty(filePath) ? _filePath : filePath;
                // The directory is created and the file written only when no file exists at path.
                if (overwrite || !File.Exists(path))
                {
                    string settingsDir = Path.GetDirectoryName(path);
                    if (!Directory.Exists(settingsDir))
                    {
                        Directory.CreateDirectory(settingsDir);
                    }
                    if (!File.Exists(path))
                    {
                        // Serialize takes the same lock again. A Monitor lock is reentrant on one
                        // thread, so this does not block.
                        Serialize(new ScanOrderData(), path);
                    }
                }
            }
        }

        /// <summary>
        /// Static, so all ScanOrderFile instances share one lock.
        /// </summary>
        private static object _lockObject = new object();
    }

    [Serializable, XmlRoot("InstrumentScanOrder")]
    public class ScanOrderData
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Written as an Instruments element with one Key child per entry.
        /// </summary>
        [XmlArray("Instruments"), XmlArrayItem("Key")]
        public List<InstrumentCommunications.KeyE> InstrumentKeys
        {
            get { return _instrumentKeys; }
            set { _instrumentKeys = value; }
        }
        private List<InstrumentCommunications.KeyE> _instrumentKeys = new List<InstrumentCommunications.KeyE>();

        [XmlArray("InstrumentInfos"), XmlArrayItem("InstrumentInfo")]
        public List<InstrumentInfo> InstrumentInfos { get; set; } = new List<InstrumentInfo>();

        [XmlIgnore]
        public string FilePath 
        {
            get { return _filePath;  }
            set { _filePath = value; }
        }
        private string _filePath = string.Empty;

        [Serializable, XmlRoot("InstrumentInfo")]
        public class InstrumentInfo
        {
            public InstrumentCommunications.KeyE Key { get; set; }

            public string Connection { get; set; }

            [XmlIgnore]
            public DateTime LastDetection { get; set; }
            [XmlElement("LastDetection")]
            public string LastDetectionFormated
            {
                // Written to the second with no time zone, so fractional seconds are lost in a
                // save and load round trip. The text is read back with DateTime.Parse.
                get { return LastDetection.ToString("yyyy-MM-ddTHH:mm:ss"); }
                set { LastDetection = DateTime.Parse(value); }
            }
        }
    }
}
