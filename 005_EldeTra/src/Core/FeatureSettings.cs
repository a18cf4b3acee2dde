/*
 * Holds the feature settings as a tree of XML-serializable objects and moves that tree between
 * memory and a settings file. Deserialize reads the file from the default path or a given path. It
 * writes a default file first when none exists and falls back to a fresh object when reading
 * fails. Serialize writes the tree back, either to a given path or to the path the object keeps in
 * FilePath. The query methods look up per-instrument entries in InstrumentInfos by Id and turn
 * stored option texts back into typed values. The nested classes are the sections of the file, and
 * their property initializers supply the values for elements the file lacks.
 */
namespace EldeTra.Core
{
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Serialization;
    using System;
    using System.Linq;
    using NLog;

    [Serializable]
    [XmlRoot("FeatureSettings")]
    public class FeatureSettings
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Gets or sets File path of FetaureSetting.xml
        /// </summary>
        [XmlIgnore]
        public string FilePath { 
            // Marked XmlIgnore, so the path is never written to or read from the XML. It is set by
            // hand after a write (static Serialize) and after a read (Deserialize), and the
            // instance Serialize writes to it.
            get {
                return _filePath;
            }
            set {
                _filePath = value;
            } 
        }
        private string _filePath = string.Empty;

        /// <summary>
        /// Gets or sets Instrument infos
        /// </summary>
        [XmlArray("InstrumentInfos")]
        [XmlArrayItem("InstrumentInfo")]
        public List<InstrumentInfo> InstrumentInfos { get; set; } = new List<InstrumentInfo>();

        /// <summary>
        /// Gets or sets Communication settings
        /// </summary>
        public ComSettings CommunicationSettings { get; set; } = new ComSettings();

        /// <summary>
        /// Gets or sets Workflow settings
        /// </summary>
        public WfSettings WorkflowSettings { get; set; } = new WfSettings();

        /// <summary>
        /// Gets or sets Extended settings
        /// </summary>
        public ExtSettings ExtendedSettings { get; set; } = new ExtSettings();

        /// <summary>
        /// Gets or sets Common settings
        /// </summary>
        public Common CommonSettings { get; set; } = new Common();

        /// <summary>
        /// Gets or sets Debug settings
        /// </summary>
        public Debug DebugSettings { get; set; } = new Debug();

        /// <summary>
        /// Builds the object without touching the file system. The public constructor, whose
        /// parameters are all optional, still does not count as parameterless, so this is the one
        /// used to create instances while reading XML.
        /// </summary>
        private FeatureSettings()
        {
        }

        /// <summary>
        /// With the default argument, creating an instance writes a default settings file to the
        /// default path if none is there and points this instance's FilePath at that path. Passing
        /// false gives a plain in-memory object, which is how CreateDefaultFile avoids calling
        /// itself again.
        /// </summary>
        public FeatureSettings(bool createFeatureSettingsFileIfNotExistent = true, bool withDummyData = false)
        {
            if (createFeatureSettingsFileIfNotExistent)
            {
                CreateDefaultFile(withDummyData);
            }
        }

        /// <summary>
        /// Builds the path from the application directory by plain backslash concatenation. The
        /// Settings subfolder wins whenever that folder exists, even if the file itself lies only
        /// in the application folder.
        /// </summary>
        private static string GetDefaultPath()
        {
            string appDir = DRASATIX.WPF.Tools.Environment.Directories.ApplicationDirectory;

            // Normalfall: Settings-Datei im Anwendungsordner
            string featureSetttingsPath = appDir + "\\" + "GeckoFeatureSettings.xml";

            // Ausnahmefall: Settings-Datei im Unterordner "Settings", falls vorhanden
            if (Directory.Exists(appDir + "\\Settings"))
            {
                featureSetttingsPath = appDir + "\\Settings" + "\\" + "GeckoFeatureSettings.xml";
            }

            return featureSetttingsPath;
        }

        public void CreateDefaultFile(bool withDummyData = false)
        {
            // This instance is always repointed at the default path, even when the file already
            // exists and nothing gets written.
            _filePath = GetDefaultPath();
            if (!File.Exists(_filePath))
            {
                // The file content comes from a separate, freshly built object, not from this
                // instance, so values already set here are not written. The arguments false, false
                // keep that object from creating a file itself.
                var newFs = new FeatureSettings(false, false);
                if (withDummyData)
                {
                    // The dummy data is a single SerialPortInfo with its initializer values: no
                    // port name, enabled, timeout factors 1 and summands 0.
                    newFs.CommunicationSettings = new ComSettings();
                    newFs.CommunicationSettings.SerialPortInfos = new List<ComSettings.SerialPortInfo>();
                    newFs.CommunicationSettings.SerialPortInfos.Add(new ComSettings.SerialPortInfo());
                }

                Serialize(newFs, _filePath);                
            }
        }

        /// <summary>
        /// Serializes an FeatureSettings object to specifie path
        /// </summary>
        /// <param name="featureSettings">FeatureSettings which shall be serialized</param>
        public static void Serialize(FeatureSettings featureSettings, string filePath)
        {
            // Overwrites any existing file. FilePath is set only after the write succeeds, so a
            // failing write leaves the object's previous path in place.
            var serializer = new XmlSerializer(typeof(FeatureSettings));
            TextWriter writer = new StreamWriter(filePath);
            serializer.Serialize(writer, featureSettings);
            writer.Close();
            featureSettings.FilePath = filePath;
        }

        /// <summary>
        /// Serializes an FeatureSettings object to internal filepath
        /// </summary>
        public void Serialize()
        {
            // Does nothing when the path is null; otherwise it replaces the file with the current
            // state of this instance.
            if (this._filePath != null)
            {
                var serializer = new XmlSerializer(typeof(FeatureSettings));
                TextWriter writer = new StreamWriter(this._filePath);
                serializer.Serialize(writer, this);
                writer.Close();
            }
        }

        /// <summary>
        /// Deserializes the default path FeatureSettings xml-File to an FeatureSettings object
        /// </summary>
        /// <returns>FeatureSettings object</returns>
        public static FeatureSettings Deserialize()
        {
            return Deserialize(GetDefaultPath());
        }

        /// <summary>
        /// Deserializes the specified path FeatureSettings xml-File to an FeatureSettings object
        /// </summary>
        /// <param name="filePath">File path to non default FeatureSettings xml-File</param>
        /// <returns>FeatureSettings object</returns>
        public static FeatureSettings Deserialize(string filePath)
        {
            FeatureSettings featureSettings = null;
            try
            {
                // A missing file is first created with defaults. Because new FeatureSettings()
                // uses its default argument, it also writes the default-path file if that one is
                // missing, so two files can appear when filePath is not the default path.
                if (!File.Exists(filePath))
                {
                    FeatureSettings.Serialize(new FeatureSettings(), filePath);
                }
                // Opening read-only with FileShare.Read lets other readers open the same file at
                // the same time.
                var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                var deserializer = new XmlSerializer(typeof(FeatureSettings));
                featureSettings = (FeatureSettings)deserializer.Deserialize(stream);
                featureSettings.FilePath = filePath;
                stream.Close();
            }
            catch (Exception)
            {
                // Any failure, such as unreadable XML or denied access, yields a default object.
                // Its FilePath is the default path set by its constructor, not filePath, so a
                // later instance Serialize writes to the default location.
                featureSettings = new FeatureSettings();
            }

            // An empty instrument list, whether from a new file or an empty element, is passed by
            // reference to SetSupported. That call can fill in or replace the object before it is
            // returned.
            if (featureSettings.InstrumentInfos.Count() == 0)
            {
                instruments.InstrumentCommunications.SetSupported(ref featureSettings);
            }

            return featureSettings;
        }

        public bool IsSupported(string instrumentId)
        {
            // True only for an entry with exactly this Id that is also enabled. If several entries
            // share the Id, any enabled one is enough.
            return this.InstrumentInfos.Any(i => i.Id == instrumentId && i.Enabled);
        }

        public List<InstrumentInfo.Option> GetInstrumentOptions(string instrumentId)
        {
            // Takes the first entry with the Id whether or not it is enabled and returns that
            // entry's own list, so changes made by the caller change the settings. Null means
            // there is no such instrument.
            var info = this.InstrumentInfos.Find(i => i.Id == instrumentId);
            if (info != null)
            {
                return info.Options;
            }

            return null;
        }

        public bool ExistsInstrumentOption<T>(string instrumentId, OptionKeyE key)
        {
            try
            {
                // For an unknown instrument GetInstrumentOptions returns null and FirstOrDefault
                // throws; the catch turns that into false. T plays no part in this check.
                return GetInstrumentOptions(instrumentId).FirstOrDefault(o => o.Key == key) != null;                
            }
            catch
            {
                
            }
            return false;
        }

        public bool GetInstrumentOption<T>(string instrumentId, OptionKeyE key, ref T value)
        {
            try
            {
                InstrumentInfo.Option option = GetInstrumentOptions(instrumentId).FirstOrDefault(o => o.Key == key);
                if (option != null && option.Value != null)
                {
                    // The stored text is converted to T with Convert.ChangeType, so "5" becomes 5
                    // for int and "True" becomes true for bool. A text that does not fit T throws
                    // and ends in false, and value stays unchanged because the assignment comes
                    // after the conversion.
                    value = (T)Convert.ChangeType(option.Value.Value, typeof(T));
                    return true;
                }
            }
            catch
            { 
            }
            return false;
        }

        public bool EqualsInstrumentOption<T>(string instrumentId, OptionKeyE key, T value)
        {
            try
            {
                // Only a successful read is compared, using T's Equals. A missing option or a
                // failed conversion gives false instead of a comparison against default(T).
                T o = default(T);
                if (GetInstrumentOption<T>(instrumentId, key, ref o))
                {
                    return o.Equals(value);
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Informationen zu einem unterstuetzten Geraet
        /// </summary>
        [Serializable]
        [XmlRoot("InstrumentInfo")]
        public class InstrumentInfo
        {
            public string Id { get; set; }

            public bool Enabled { get; set; }

            public List<Option> Options { get; set; } = new List<Option>();

            public InstrumentInfo()
            {
            }

            [Serializable]
            public class Option
            {
                public OptionKeyE Key { get; set; }

                public OptionValue Value { get; set; }

                /// <summary>
                /// Parameterless constructor for creating instances while reading XML; code creates
                /// options through the public constructor.
                /// </summary>
                private Option()
                {
                }

                public Option(OptionKeyE key, object value)
                {
                    Key = key;
                    // The value is stored as text plus its runtime type name, so an int 5 becomes
                    // "5" with "System.Int32". Reading back uses only the text and the requested
                    // T, not ValueType. The value passed in must not be null, because ToString and
                    // GetType are called on it.
                    Value = new OptionValue(value.ToString(), value.GetType().ToString());
                }

                public class OptionValue
                {
                    /// <summary>
                    /// Written as an element whose content is the text and whose ValueType
                    /// attribute is the type name, for example ValueType="System.Int32" with
                    /// content 5.
                    /// </summary>
                    [XmlText]
                    public string Value { get; set; }

                    [XmlAttribute]
                    public string ValueType { get; set; }

                    /// <summary>
                    /// Parameterless constructor for creating instances while reading XML.
                    /// </summary>
                    private OptionValue()
                    {
                    }

                    public OptionValue(string value, string valueType)
                    {
                        Value = value;
                        ValueType = valueType;
                    }
                }
            }
        }

        /// <summary>
        /// Workflow-Einstellungen
        /// </summary>
        [Serializable]
        [XmlRoot("WorkflowSettings")]
        public class WfSettings
        {
            public WfSetScanner Scanner { get; set; } = new WfSetScanner();

            public WfSetMeasurement Measurement { get; set; } = new WfSetMeasurement();

            public ProfilerSet Profiler { get; set; } = new ProfilerSet();

            public WfSettings()
            {
            }

            [Serializable]
            [XmlRoot("Scanner")]
            public class WfSetScanner
            {
                public bool EnableScanAtStartup { get; set; } = true;

                public bool EnableSerialComScan { get; set; } = true;

                public bool EnableQuaneNexScan { get; set; } = true;

                public WfSetScanner()
                {
                }
            }

            [Serializable]
            [XmlRoot("Measurement")]
            public class WfSetMeasurement
            {
                public int NumOfDataPoints { get; set; } = 10000;

                public WfSetMeasurement()
                {
                }
            }

            [Serializable]
            [XmlRoot("Profiler")]
            public class ProfilerSet
            {
                public bool ShowSeconds { get; set; }

                public bool ShowMinutes { get; set; } = true;

                public ProfilerSet()
                {
                }
            }
        }

        /// <summary>
        /// Erweiterte Einstellungen
        /// </summary>
        [Serializable]
        [XmlRoot("ExtendedSettings")]
        public class ExtSettings
        {
            public ExtSetLogging Logging { get; set; } = new ExtSetLogging();

            public ExtSettings()
            {
            }

            [Serializable]
            [XmlRoot("Logging")]
            public class ExtSetLogging
            {
                public bool DataLogEveryFullRecord { get; set; }

                public bool DataLogUseSignificantDigits { get; set; }

                /// <summary>
                /// PeriodicDataLogJob.TimeStampNow reads this format for every log line. The
                /// default puts the year first and uses a 24-hour clock down to seconds.
                /// </summary>
                public string DataLogTimeStampFormat { get; set; } = "yyyy-MM-dd HH:mm:ss";

                public int DataLogNumOfSignificantDigits { get; set; } = 8;

                public string DataLogErrorValue { get; set; } = "Default";

                public ExtSetLogging()
                {
                }
            }
        }

        /// <summary>
        /// Kommunikations-Einstellungen
        /// </summary>
        [Serializable]
        [XmlRoot("ComSettings")]
        public class ComSettings
        {
            public SerialPortCmn SerialPortCommon { get; set; } = new SerialPortCmn();

            [XmlArray("SerialPortInfos")]
            [XmlArrayItem("SerialPortInfo")]
            public List<SerialPortInfo> SerialPortInfos { get; set; } = new List<SerialPortInfo>();

            public ComSettings()
            {
            }

            [Serializable]
            [XmlRoot("SerialPortCommon")]
            public class SerialPortCmn
            {
                public bool PortNamesSimpleCleaning { get; set; } = true;

                /// <summary>
                /// The C# literal holds the pattern (COM\d*), one group that captures "COM"
                /// followed by any number of digits, for example COM12.
                /// </summary>
                public string PortNamesRegexCleaning { get; set; } = "(COM\\d*)";

                public SerialPortCmn()
                {
                }
            }

            [Serializable]
            [XmlRoot("SerialPortInfo")]
            public class SerialPortInfo
            {
                public string PortName { get; set; }

                public bool Enabled { get; set; } = true;

                public double ReadTimeoutFactor { get; set; } = 1d;

                public double ReadTimeoutSummand { get; set; }

                public double WriteTimeoutFactor { get; set; } = 1d;

                public double WriteTimeoutSummand { get; set; }

                public int ClearingDelayInMs { get; set; }

                /// <summary>
                /// Sets the same values as the property initializers and fills in only the port
                /// name.
                /// </summary>
                public static SerialPortInfo GetDefaults(string portName)
                {
                    return new SerialPortInfo()
                    {
                        PortName = portName,
                        Enabled = true,
                        ReadTimeoutFactor = 1d,
                        ReadTimeoutSummand = 0d,
                        WriteTimeoutFactor = 1d,
                        WriteTimeoutSummand = 0d,
                        ClearingDelayInMs = 0
                    };
                }

                public SerialPortInfo()
                {
                }
            }
        }

        /// <summary>
        /// Allgemeine Einstellungen
        /// </summary>
        [Serializable]
        [XmlRoot("Common")]
        public class Common
        {
            public CmnFeature Feature { get; set; } = new CmnFeature();

            public CmnTemporary Temporary { get; set; } = new CmnTemporary();

            public Common()
            {
            }

            [Serializable]
            [XmlRoot("Feature")]
            public class CmnFeature
            {
                public bool EnableScripting { get; set; }

                /// <summary>
                /// 1000 ms is one second.
                /// </summary>
                public int CloseDelayOfConnectionsDialogInMs { get; set; } = 1000;

                public CmnFeatureAPI API { get; set; } = new CmnFeatureAPI();

                public CmnFeaturePelnedex Pelnedex { get; set; } = new CmnFeaturePelnedex();

                public CmnFeature()
                {
                }

                /// <summary>
                /// The pelnedex agent the data is sent as, and the websocket URL of pelnedex.
                /// </summary>
                [Serializable]
                [XmlRoot("Pelnedex")]
                public class CmnFeaturePelnedex
                {
                    public long AgentId { get; set; }

                    public string Password { get; set; } = string.Empty;

                    public long OrganizationId { get; set; }

                    public string URL { get; set; } = string.Empty;

                    public CmnFeaturePelnedex()
                    {
                    }
                }

                [Serializable]
                [XmlRoot("API")]
                public class CmnFeatureAPI
                {
                    public bool EnableAPI { get; set; }

                    public string URL { get; set; } = "http://*:1337/";

                    public CmnFeatureAPI()
                    {
                    }
                }
            }

            [Serializable]
            [XmlRoot("Temporary")]
            public class CmnTemporary
            {
                public CmdTemporaryT12mk2 T12mk2 { get; set; } = new CmdTemporaryT12mk2();

                public CmnTemporary()
                {
                }

                [Serializable]
                [XmlRoot("T12mk2")]
                public class CmdTemporaryT12mk2
                {
                    public bool EnableMeasurementCurrentIdx5 { get; set; } = true;

                    public CmdTemporaryT12mk2()
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Debug-Einstellungen
        /// </summary>
        [Serializable]
        [XmlRoot("Debug")]
        public class Debug
        {
            public DbgHistoryDummyData HistoryDummyData { get; set; } = new DbgHistoryDummyData();

            public DbgLogging Logging { get; set; } = new DbgLogging();

            public DbgBetaFeatures BetaFeatures { get; set; } = new DbgBetaFeatures();

            public DbgInternalFeatures InternalFeatures { get; set; } = new DbgInternalFeatures();

            public DbgDevelopment Development { get; set; } = new DbgDevelopment();

            public Debug()
            {
            }

            [Serializable]
            [XmlRoot("HistoryDummyData")]
            public class DbgHistoryDummyData
            {
                public bool Enable { get; set; }

                public int NumOfValues { get; set; } = 9000;

                public double ReadIntervalInS { get; set; } = 10d;

                public DbgHistoryDummyData()
                {
                }
            }

            [Serializable]
            [XmlRoot("Logging")]
            public class DbgLogging
            {
                public bool WriteHistoryAfterChartChannelSelection { get; set; }

                public bool WriteLogEvenIfValueDictionaryIsIncomplete { get; set; }

                /// <summary>
                /// PeriodicDataLogJob reads this flag. When it is true, every log run with an
                /// incomplete instrument reading opens a message box listing the missing channels.
                /// </summary>
                public bool ShowMissingChannels { get; set; }

                public DbgLogging()
                {
                }
            }

            [Serializable]
            [XmlRoot("BetaFeatures")]
            public class DbgBetaFeatures
            {
                public bool EnableUnreadyFeatures { get; set; }

                public bool EnableLanguageSupport { get; set; }

                public bool ShowFullMenuTree { get; set; }

                public bool EnablePelnedex { get; set; }

                public bool EnableAPITester { get; set; }

                public bool EnableAverageAndStdDevClearing { get; set; } = true;

                public bool SelectUnit { get; set; } = true;

                public DbgBetaFeatures()
                {
                }
            }

            [Serializable]
            [XmlRoot("InternalFeatures")]
            public class DbgInternalFeatures
            {
                public bool ShowAdditionalChannels { get; set; }

                public DbgInternalFeatures()
                {
                }
            }

            [Serializable]
            [XmlRoot("Development")]
            public class DbgDevelopment
            {
                public bool EnableExampleCode { get; set; }

                public bool EnablePelnedexComLog { get; set; }

                public bool EnableJsonTelegramForGetParams { get; set; }

                public DbgDevelopment()
                {
                }
            }
        }
    }
}
