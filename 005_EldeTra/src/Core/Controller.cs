using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DRASATIX.WPF.Tools.Communication;
using EldeTra.API;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Scripting;
using EldeTra.MVVM.Settings;
using NLog;

namespace EldeTra.Core
{
    /// <summary>
    /// The program's central singleton. It loads the feature settings when it is first used, and
    /// MainWindow initializes it with the window (Controller.Window.cs): then it builds the main
    /// view model, the chart (Controller.Graph.cs) and the data logger's schedules. The connection
    /// members (scanner, connection lists, reader and data registries, connect and disconnect) are
    /// in Controller.Connections.cs.
    /// The main window and the chart are held as object, and the window interfaces
    /// (ISettingsNotification, IController4ScriptNRun) are served by <see cref="Host"/>, so this
    /// class also loads where WPF is absent (the tests run without it).
    /// </summary>
    internal partial class Controller : IController
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private static Controller _instance;

        /// <summary>
        /// Created on first use; that use reads the feature settings file (and writes a default
        /// one when there is none).
        /// </summary>
        public static Controller Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Controller();
                    _instance.LoadFeatureSettings();
                    _instance.InitializeChartModel();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Serves the interfaces whose members take a window (settings views, ScriptNRun), for this
        /// controller. It keeps no state, so a new one is handed out each time.
        /// </summary>
        public ControllerHost Host
        {
            get
            {
                return new ControllerHost(this);
            }
        }

        public FeatureSettings FeatureSet { get; set; }

        /// <summary>
        /// Set by the "-debug" argument: shows the virtual devices.
        /// </summary>
        public bool IsDebugMode { get; set; }

        /// <summary>
        /// Set by the "-language" argument: texts are tagged with their language lookup result.
        /// </summary>
        public bool DebugLanguage { get; set; }

        /// <summary>
        /// Logs the data of BasicDatas periodically and writes the report.
        /// </summary>
        public DataLog DataLogger { get; private set; }

        private Controller()
        {
            FeatureSet = new FeatureSettings(false);
            DataLogger = new DataLog(BasicDatas);
        }

        /// <summary>
        /// Reads the feature settings file. Without an instrument list in it, the instrument
        /// descriptors are built to list the supported ones, and they read Controller.Instance's
        /// FeatureSet: so this runs once Instance is set, and they see the defaults meanwhile.
        /// </summary>
        private void LoadFeatureSettings()
        {
            FeatureSet = FeatureSettings.Deserialize();
        }

        /// <summary>
        /// Connections area: fills the known communications and starts the scan.
        /// </summary>
        partial void InitializeConnections();

        /// <summary>
        /// Connections area: stops the scan and disconnects the instruments.
        /// </summary>
        partial void CloseConnections();

        /// <summary>
        /// Called when the main window closes: disconnects the instruments and stops the data log
        /// schedules.
        /// </summary>
        public void CloseApp()
        {
            CloseConnections();
            DataLogger.Shutdown();
        }

        /// <summary>
        /// True once Initialize(MainWindow) ran: readers build their views only then, so they can
        /// also be created without a window.
        /// </summary>
        public bool HasMainWindow
        {
            get
            {
                return _mainWindow != null;
            }
        }

        /// <summary>
        /// Puts the view of a connected instrument into the right panel of the main window. Does
        /// nothing without a main window.
        /// </summary>
        public void ShowInstrumentView(MBasicInstrumentReader reader)
        {
            if (HasMainWindow)
            {
                AddToDockPanelRight(reader);
            }
        }

        /// <summary>
        /// Takes the view of a disconnected instrument out of the right panel.
        /// </summary>
        public void HideInstrumentView(MBasicInstrumentReader reader)
        {
            if (HasMainWindow)
            {
                RemoveFromDockPanelRight(reader);
            }
        }

        /// <summary>
        /// Window side (Controller.Window.cs): the main window's right panel.
        /// </summary>
        partial void AddToDockPanelRight(MBasicInstrumentReader reader);
        partial void RemoveFromDockPanelRight(MBasicInstrumentReader reader);

        #region Chart

        /// <summary>
        /// Called by an instrument view with each new reading, and with reload after a unit
        /// change: the chart shows the instruments' history (Controller.Graph.cs).
        /// </summary>
        public void GraphLoadHistory(bool reload)
        {
            LoadChartHistory(reload);
        }

        /// <summary>
        /// Called when the channels of an instrument changed: the chart takes over the configured
        /// channels again.
        /// </summary>
        public void GraphUpdateKeys()
        {
            UpdateChartChannels();
        }

        /// <summary>
        /// Clears the chart and the history of the instruments shown in it.
        /// </summary>
        public void GraphClearHistory()
        {
            ClearChartHistory();
        }

        /// <summary>
        /// Applies the graph options to the axes.
        /// </summary>
        public void GraphRescale()
        {
            RescaleChart();
        }

        /// <summary>
        /// After a change of the user units: the instrument views and the chart show the values in
        /// the new units.
        /// </summary>
        public void UpdateUserUnits()
        {
            foreach (var reader in BasicReaders.Values)
            {
                reader.DV.UpdateUserUnits();
            }
            UpdateChartChannels();
        }

        /// <summary>
        /// Chart side (Controller.Graph.cs); without a chart control only the channels' series
        /// are kept.
        /// </summary>
        partial void InitializeChartModel();
        partial void InitializeChart(DockPanel panel);
        partial void LoadChartHistory(bool reload);
        partial void UpdateChartChannels();
        partial void ClearChartHistory();
        partial void RescaleChart();

        #endregion

        #region Settings

        /// <summary>
        /// Apply and OK save the settings and apply them to the data logger and the chart; Cancel
        /// and Discard read the saved settings back. OK and Cancel close the settings window.
        /// </summary>
        public void SettingsChanged(Window source, Reason reason)
        {
            switch (reason)
            {
                case Reason.Apply:
                case Reason.Okay:
                    MGeckoSettings.Instance.Serialize();
                    ApplySettings();
                    break;
                case Reason.Cancel:
                case Reason.Discard:
                    MGeckoSettings.Instance.Deserialize();
                    break;
            }
            if (source != null && (reason == Reason.Okay || reason == Reason.Cancel))
            {
                source.Close();
            }
        }

        /// <summary>
        /// The log and report intervals and the log folder are taken over when they changed; the
        /// units of the general page become the global user units, as at the start. Internal for
        /// the tests, which can't reach SettingsChanged (it takes the window).
        /// </summary>
        internal void ApplySettings()
        {
            MSettingsData.CommonParameters common = MGeckoSettings.Instance.MSettingsData.Common;
            DataLogger.UpdateIfParameterHasChanged(common.WriteToLogInS, common.LogPathExtended);
            DataLogger.UpdateIfReportParameterHasChanged(common.WriteToReportInS);
            MGeckoSettings.Instance.Load();
            UpdateUserUnits();
            GraphRescale();
        }

        #endregion

        #region Data log

        /// <summary>
        /// Sets up logging and reporting with the intervals of the settings, into the log folder
        /// of this start (LogPathExtended).
        /// </summary>
        public void DataLoggerSetup()
        {
            MSettingsData.CommonParameters common = MGeckoSettings.Instance.MSettingsData.Common;
            DataLogger.Setup(common.WriteToLogInS, common.LogPathExtended);
            DataLogger.SetupReport(common.WriteToReportInS);
        }

        public string GetLogPath()
        {
            return DataLogger.GetLogPath();
        }

        /// <summary>
        /// Logging continues in a new folder named with the time of now.
        /// </summary>
        public void CreateNewLogFolder()
        {
            MGeckoSettings.Instance.UpdateStartupDateTime();
            DataLoggerSetup();
        }

        public void OpenExplorerLogfile()
        {
            OpenExplorer(DataLogger.GetLogPath());
        }

        public void OpenExplorer(string path)
        {
            Process.Start("explorer.exe", "\"" + path + "\"");
        }

        #endregion

        #region Pelnedex

        /// <summary>
        /// The open connection to pelnedex; null when not connected.
        /// </summary>
        private pelnedex.Communication _pelnedex;

        /// <summary>
        /// Connects to pelnedex as the agent of the feature settings, or disconnects when
        /// connected. While connected, the enabled channels of the connected instruments are sent
        /// at the interval pelnedex asks for, one column per channel (by its UniqueId).
        /// </summary>
        public async Task ConnectDisconnectToPelnedex()
        {
            if (_pelnedex != null)
            {
                _pelnedex.Close();
                _pelnedex = null;
                return;
            }
            FeatureSettings.Common.CmnFeature.CmnFeaturePelnedex settings = FeatureSet.CommonSettings.Feature.Pelnedex;
            pelnedex.Communication communication = new pelnedex.Communication(settings.AgentId, settings.Password, settings.OrganizationId, settings.URL);
            if (communication.Open() != (int)pelnedex.webSocketState.Opened)
            {
                Logger.Warn("Pelnedex: could not connect to " + settings.URL);
                return;
            }
            _pelnedex = communication;
            List<MBasicInstrumentChannel> channels = GetAllChannelsFlat().Where(c => c.IsEnabled).ToList();
            communication.SetChannelConfiguration(channels.Select((c, i) => new pelnedex.ChannelConfiguration() { Column = (short)i, Name = c.UniqueId }).ToList());
            while (_pelnedex == communication)
            {
                List<pelnedex.ValueChannel> values = channels.Select(c => new pelnedex.ValueChannel() { Name = c.UniqueId, Value = c.Owner.Reader.Data.GetValueInUnitUser(c.Key) }).ToList();
                await communication.SendData(long.Parse(DateTime.Now.ToString("yyyyMMddHHmmss")), values);
                await Task.Delay(Math.Max(1, communication.intervalInSeconds) * 1000);
            }
        }

        #endregion

        #region API (IController, FxAPI)

        /// <summary>
        /// The connected instruments: instrument key and serial.
        /// </summary>
        public List<FxAPI.InstrumentInfo> GetInstruments()
        {
            return BasicReaders.Keys.Select(k => new FxAPI.InstrumentInfo() { ModelKey = k.Key.ToString(), SN = k.Serial }).ToList();
        }

        public List<FxAPI.InstrumentDataInfo> GetAllChannels()
        {
            return BasicReaders.Keys.Select(k => new FxAPI.InstrumentDataInfo()
            {
                ModelKey = k.Key.ToString(),
                SN = k.Serial,
                Data = GetInstrumentChannels(k.Key.ToString(), k.Serial)
            }).ToList();
        }

        /// <summary>
        /// The channels of all connected instruments in one sequence.
        /// </summary>
        public IEnumerable<MBasicInstrumentChannel> GetAllChannelsFlat()
        {
            return BasicReaders.Values.SelectMany(r => r.Data.Channels);
        }

        /// <summary>
        /// The enabled channels of an instrument with their values in the user unit; null for an
        /// instrument that is not connected.
        /// </summary>
        public List<FxAPI.ChannelData> GetInstrumentChannels(string modelKey, string sn)
        {
            MBasicInstrumentReader reader = FindReader(modelKey, sn);
            if (reader == null)
            {
                return null;
            }
            return reader.Data.Channels.Where(c => c.IsEnabled).Select(c => GetChannelData(reader.Data, c)).ToList();
        }

        /// <summary>
        /// Null for an instrument that is not connected or a channel it does not have.
        /// </summary>
        public FxAPI.ChannelData GetInstrumentChannel(string modelKey, string sn, string channelKey)
        {
            MBasicInstrumentReader reader = FindReader(modelKey, sn);
            MBasicInstrumentChannel channel = reader?.Data.Channels.FirstOrDefault(c => c.Key == channelKey);
            if (channel == null)
            {
                return null;
            }
            return GetChannelData(reader.Data, channel);
        }

        /// <summary>
        /// Sets the set point of the channel through the instrument's reader.
        /// </summary>
        public bool SetInstrumentChannelValue(string modelKey, string sn, string channelKey, double value, ref string message)
        {
            MBasicInstrumentReader reader = FindReader(modelKey, sn);
            if (reader == null)
            {
                message = "Instrument " + modelKey + " " + sn + " is not connected";
                return false;
            }
            return reader.SetPt(channelKey, value, ref message);
        }

        private FxAPI.ChannelData GetChannelData(MBasicInstrumentData data, MBasicInstrumentChannel channel)
        {
            return new FxAPI.ChannelData()
            {
                Key = channel.Key,
                Label = channel.Description,
                Value = data.GetValueInUnitUser(channel.Key),
                Unit = data.GetStringUnitUser(channel.Key)
            };
        }

        /// <summary>
        /// The reader of a connected instrument by its key name and serial; null when there is
        /// none.
        /// </summary>
        private MBasicInstrumentReader FindReader(string instrumentKey, string serial)
        {
            UniqueKey key = UniqueKey.Get(instrumentKey, serial);
            MBasicInstrumentReader reader = null;
            if (key != null)
            {
                BasicReaders.TryGetValue(key, out reader);
            }
            return reader;
        }

        #endregion

        #region ScriptNRun (served through Host)

        /// <summary>
        /// The communications of the connected instruments, by "Key_Serial".
        /// </summary>
        public Dictionary<string, ICommunication> Comms
        {
            get
            {
                return BasicReaders.ToDictionary(r => r.Key.UniqueKeyAsString, r => r.Value.Comm);
            }
        }

        public bool DataLoggerAddToReport(string comment, bool suppressConfirmDialog, out string header, out string line)
        {
            return DataLogger.AddToReport(comment, suppressConfirmDialog, out header, out line);
        }

        /// <summary>
        /// The keys of the instrument's channels, separated by ";".
        /// </summary>
        public bool ChannelGetInfo(string instrumentKey, string serial, ref string value)
        {
            MBasicInstrumentReader reader = FindReader(instrumentKey, serial);
            if (reader == null)
            {
                return false;
            }
            value = string.Join(";", reader.Data.Channels.Select(c => c.Key));
            return true;
        }

        /// <summary>
        /// valueType names a ValueTypeE: Actual, Average, StdDeviation or
        /// NumOfUsedSamplesForAvgAndStddev.
        /// </summary>
        public bool ChannelGet(string instrumentKey, string serial, string key, ref string value, string valueType)
        {
            MBasicInstrumentReader reader = FindReader(instrumentKey, serial);
            ValueTypeE type;
            if (reader == null || !Enum.TryParse(valueType, true, out type) || !reader.Data.Channels.Any(c => c.Key == key))
            {
                return false;
            }
            value = reader.GetChannelValue(key, type).ToString();
            return true;
        }

        public bool ChannelSet(string instrumentKey, string serial, string key, string value)
        {
            MBasicInstrumentReader reader = FindReader(instrumentKey, serial);
            double setPoint;
            if (reader == null || !double.TryParse(value, out setPoint))
            {
                return false;
            }
            return reader.SetPt(key, setPoint);
        }

        #endregion
    }
}
