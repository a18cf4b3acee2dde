/*
 * Connects to a serial measuring instrument, identifies it and turns its text data responses into
 * values for named measurement channels. The private constructor queries the serial number over
 * the port, loads the preset kept for that serial number, and picks a channel configuration file
 * whose patterns all match a sample data response. The chosen configuration becomes the
 * instrument's channels, and each DoAdditionalWork call requests fresh data and extracts one value
 * per channel with that channel's regex. The remaining methods pick, load and save preset files
 * whose names are built from the company, key and serial number held on ConcreteComm.
 */
using EldeTra.Configuration;
using EldeTra.DataView;
using EldeTra.MVVM.Basic;
using DRASATIX.WPF.Tools.Communication;
using DRASATIX.WPF.Tools.File;
using DRASATIX.WPF.Tools.Physics;
using NLog;
using PCLTools.Navigation;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Environment = DRASATIX.WPF.Tools.Environment.Directories;

namespace EldeTra.MVVM.Ahlborn.AlmemoX
{
#pragma warning disable IDE1006 // Benennungsstile
    /// <summary>
    /// Instrument reader for this device family; instances are only produced through CreateObject
    /// because the constructor is private and does all the serial handshaking.
    /// </summary>
    public class AhlbornAlmemoX : MBasicInstrumentReader
#pragma warning restore IDE1006 // Benennungsstile
    {
        // Direkte Instanziierung verhindern => CreateObject()-Methode verwenden
        public static AhlbornAlmemoX CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
        {
            // The constructor does the whole serial handshake and channel detection before State
            // is checked below.
            var result = new AhlbornAlmemoX(iosp, data, debugMode);

            // A state left undefined by construction is taken as success and promoted to Ready.
            if ((result.State == StateE.Undefined))
            {
                result.State = StateE.Ready;
            }

            // Any other state means the connection failed, so callers get null instead of a
            // half-initialised reader.
            if (result.State != StateE.Ready)
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Builds the runtime channel from one entry of the detected configuration; the entry's
        /// regex is kept as the channel's ValueRegex, which DoAdditionalWork later uses to pull the
        /// value out of each data response.
        /// </summary>
        private MBasicInstrumentChannel CreateChannel(Channel channel)
        {
            // The factor is fixed at 1.0, so the value extracted by the regex is stored unscaled
            // in the machine unit.
            MBasicInstrumentChannel result = new(key: channel.Key,
                                                 owner: new OwnerInfo(this),
                                                 category: channel.Category,
                                                 unitMachine: channel.UnitMachine,
                                                 unitUser: channel.UnitUser,
                                                 valueRegex: channel.RegexPattern,
                                                 factor: 1.0,
                                                 channelType: MBasicInstrumentChannel.TypeE.MeasuredValue);

            return result;
        }
        /// <summary>
        /// Replaced by the constructor and by both LoadPreset overloads; its ChannelsFilePath
        /// records which channel configuration file was last chosen.
        /// </summary>
        public PresetInstrumentAhlbornAlmemoX Preset { get; set; } = new PresetInstrumentAhlbornAlmemoX();

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Starts empty; the constructor's LoadPreset call fills it from the preset's channel file,
        /// and detection replaces it only when a file matches the data response.
        /// </summary>
        private Channels _channels = new Channels();

        /// <summary>
        /// Runs the full connection sequence: port setup, serial number query, preset load, channel
        /// detection and menu creation, in that order, because later steps depend on earlier ones.
        /// </summary>
        private AhlbornAlmemoX(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
            : base(data, iosp, debugMode, false, false)
        {
            // Collects raw responses and the chosen file name, and is written to the log in a
            // single entry at the end.
            var measureResult = "";

            // One-character string built from byte 3; it is passed as the third argument of every
            // WriteAndRead call in this class.
            var aux = new byte[] { 3 };
            var aux1 = Encoding.ASCII.GetString(aux);

            // Handshaking is switched off while RTS and DTR are held high before the first command
            // is sent.
            SerialPort.Handshake = Handshake.None;
            SerialPort.RtsEnable = true;
            SerialPort.DtrEnable = true;

            Thread.Sleep(500);

            // The first t0 is sent and any failure is only logged, so the serial number query
            // below still runs.
            try
            {
                ((ICommunication)SerialPort).WriteAndRead("t0", "", aux1, 0, 10, LockableSerialPort.ExceptionHandlingE.ThrowException);
            }
            catch (Exception ex)
            {
                Logger.Info("0.1: " + ex.Message);
            }

            // Up to three attempts to read the serial number; the loop ends early once a non-empty
            // string has been read.
            var cnt = 3;
            var serial = "";
            while (string.IsNullOrEmpty(serial) && cnt > 0)
            {
                // Stale bytes are cleared before each attempt so the serial number read is not
                // mixed with leftovers from earlier commands.
                SerialPort.DiscardBuffer();
                Thread.Sleep(500);

                try
                {
                    var result = ((ICommunication)SerialPort).WriteAndRead("f1", "", aux1, 0);
                    Logger.Info("1.0: " + result);

                    // This command waits for the "SN." marker; ReadTo then takes everything up to
                    // the next CRLF as the serial number.
                    result = ((ICommunication)SerialPort).WriteAndRead("P19", "", "SN.", 0);
                    Logger.Info("1.1: " + result);

                    // Hier wird die Seriennummer erwartet
                    result = serial = SerialPort.ReadTo("\r\n");
                    Logger.Info("3: " + result);
                    SerialPort.DiscardBuffer();
                }
                catch (Exception exc)
                {
                    // On failure t0 is sent twice with short pauses before the next attempt; an
                    // exception from these calls is not caught here and leaves the constructor.
                    Logger.Info("4: " + exc.Message);
                    ((ICommunication)SerialPort).WriteAndRead("t0", "", aux1, 0, 10, LockableSerialPort.ExceptionHandlingE.ThrowException, true, false);
                    Thread.Sleep(100);
                    ((ICommunication)SerialPort).WriteAndRead("t0", "", aux1, 0, 10, LockableSerialPort.ExceptionHandlingE.ThrowException, true, false);
                    Thread.Sleep(100);
                }

                cnt--;
            }

            // Guarantees a non-null string, so an instrument that never answered ends up with an
            // empty serial.
            serial = !string.IsNullOrEmpty(serial) ? serial : "";

            // The serial becomes part of the preset file names built in GetPresetFilePaths, so
            // every character that is not allowed in a file name is replaced, e.g. "AB/12" becomes
            // "AB_12".
            foreach (char invalidFileNameChar in Path.GetInvalidFileNameChars())
            {
                serial = serial.Replace(invalidFileNameChar, '_');
            }

            // Must come before LoadPreset, because the latest and serial-default preset paths are
            // built from ConcreteComm.Serial.
            SetIdentification(serial);

            Logger.Info("5: " + serial);

            // Also fills _channels through LoadPreset(sender), which gives channel detection below
            // a fallback when no configuration file matches.
            Preset = LoadPreset(PresetPersitencyE.Latest) as PresetInstrumentAhlbornAlmemoX;

            Logger.Info("6:");

            cnt = 3;
            var resultS1 = "";
            // Retries until the data response starts with "S1", with at most three attempts; an
            // empty or otherwise prefixed reply triggers another round.
            while ((string.IsNullOrEmpty(resultS1) || !resultS1.StartsWith("S1") || resultS1.Length < 2) && cnt > 0)
            {
                try
                {
                    // N0 is sent first and the code waits 500 ms before S1 requests the data line
                    // that channel detection is tested against.
                    var result = ((ICommunication)SerialPort).WriteAndRead("N0", ConcreteComm.Communication.TerminatorSend, aux1, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty, true, false);
                    Logger.Info("7: " + serial);

                    Thread.Sleep(500);

                    resultS1 = ((ICommunication)SerialPort).WriteAndRead("S1", ConcreteComm.Communication.TerminatorSend, aux1, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty, true, false);
                    Logger.Info("8: " + resultS1);
                    // Each attempt's raw response is appended, so the final log shows every S1
                    // reply and not just the last one.
                    measureResult = measureResult + "***S1DATA***" + System.Environment.NewLine + resultS1 + System.Environment.NewLine;
                }
                catch (Exception exc)
                {
                    Logger.Info("9: " + exc.Message);

                    ((ICommunication)SerialPort).WriteAndRead("t0", ConcreteComm.Communication.TerminatorSend, aux1, 0, 10, LockableSerialPort.ExceptionHandlingE.ThrowException, true, false);
                    Thread.Sleep(100);
                    ((ICommunication)SerialPort).WriteAndRead("t0", ConcreteComm.Communication.TerminatorSend, aux1, 0, 10, LockableSerialPort.ExceptionHandlingE.ThrowException, true, false);
                    Thread.Sleep(100);
                    // Cleared so that a partial response from a failed attempt cannot be used for
                    // channel detection.
                    resultS1 = "";
                }

                cnt--;
            }

            Logger.Info("10:");

            // Kanalkonfiguration finden
            if (!string.IsNullOrEmpty(resultS1))
            {
                var dir = Environment.ApplicationDirectory + @"\settings\Presets\Ahlborn\AlmemoX\Channels";
                Logger.Info("11: " + dir);
                // Every channel configuration file in the instrument's Channels preset folder is a
                // candidate.
                var files = Directory.EnumerateFiles(dir, "*.chx").ToList();

                // The file stored in the preset is moved to the front of the list. A
                // case-insensitive match removes its duplicate, so it is tested only once and wins
                // ties in the selection below.
                if (File.Exists(Preset.ChannelsFilePath))
                {
                    var fileName = files.FirstOrDefault(f => f.Equals(Preset.ChannelsFilePath, StringComparison.OrdinalIgnoreCase));

                    if (fileName != null)
                    {
                        files.Remove(fileName);
                    }

                    files.Insert(0, Preset.ChannelsFilePath);
                }

                Logger.Info("12: " + files.Count);

                Dictionary<string, Channels> channelSetups = new();
                foreach (var file in files)
                {
                    try
                    {
                        // The current _channels is passed as the second argument of Deserialize.
                        var channels = Channels.Deserialize<Channels>(file, _channels);

                        // Test, ob ALLE Datenkanäle mit dieser Kanalkonfiguration erkannt werden
                        foreach (var channel in channels.ChannelList)
                        {
                            var regexPattern = new Regex(channel.RegexPattern, RegexOptions.Singleline);
                            var isMatch = regexPattern.Match(resultS1);

                            if (!isMatch.Success)
                            {
                                channels = null;
                                break;
                            }
                        }

                        if (channels != null)
                        {
                            channelSetups.Add(file, channels);
                            
                            Logger.Info("13: " + file);
                        }
                    }
                    catch (Exception exc)
                    {
                        // A file that cannot be read or has an invalid pattern is logged and
                        // skipped, and detection continues with the next file.
                        Logger.Info("14: " + exc.Message);
                    }
                }

                if (channelSetups.Count > 0)
                {
                    Logger.Info("15:");
                    // Picks the accepted file with the most channels. The sort is stable, so ties
                    // keep list order; e.g. preset file with 3 channels and another with 3 gives
                    // the preset file, but a third file with 5 channels wins.
                    var channelsUsed = channelSetups.OrderByDescending(f => f.Value.ChannelList.Count).FirstOrDefault();
                    Logger.Info("16: " + channelsUsed);
                    measureResult = measureResult + "***FILE*** " + channelsUsed.Key + System.Environment.NewLine;

                    _channels = channelsUsed.Value;

                    // The winner is written back as the latest preset, so the next connection
                    // tests it first.
                    Preset.ChannelsFilePath = channelsUsed.Key;
                    SavePreset(Preset, PresetPersitencyE.Latest);

                    Logger.Info("17: " + Preset.ChannelsFilePath);
                }

                // If no file matched, _channels still holds what the preset's channel file
                // provided, and those channels are registered instead.
                Logger.Info("18: " + _channels.ChannelList.Count);
                foreach (var channel in _channels.ChannelList)
                {
                    data.Channels.Add(CreateChannel(channel));
                }
            }

            Logger.Info("19:");
            // Adds the navigation menu to the view; menu actions arrive at PostActionHandler.
            UC.AddContent(
                section: InstrumentView.ContentSection.Section3,
                control: new AddContentMenu(UC, this, CreateTree(), null, PostActionHandler));

            // Logs everything collected during construction as one entry.
            Logger.Info(measureResult);
        }

        /// <summary>
        /// Stores the serial on ConcreteComm, where GetPresetFilePaths and SavePreset read it for
        /// file naming.
        /// </summary>
        private void SetIdentification(string serial)
        {
            ConcreteComm.Serial = serial;
        }

        /// <summary>
        /// Requests one data response and updates every channel whose pattern matches it; runs
        /// after the base class work.
        /// </summary>
        protected override void DoAdditionalWork()
        {
            base.DoAdditionalWork();

            var measureResult = "";

            Thread.Sleep(500);

            var aux = new byte[] { 3 };
            var aux1 = Encoding.ASCII.GetString(aux);

            try
            {
                // The response is parsed as returned; no check on the "S1" prefix is made here,
                // unlike in the constructor.
                var result = ((ICommunication)SerialPort).WriteAndRead("S1", ConcreteComm.Communication.TerminatorSend, aux1, 1, 10, LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty, true, false);
                measureResult = measureResult + "***S1DATA**** " + result + "; " + System.Environment.NewLine;

                foreach (var channel in _data.Channels)
                {
                    // Group 1 of each channel regex must capture the number; e.g. a pattern whose
                    // group matches "23.5" yields 23.5.
                    var regexPattern = new Regex(channel.ValueRegex, RegexOptions.Singleline);
                    var isMatch = regexPattern.Match(result);

                    if (isMatch.Success)
                    {
                        var value = -999.999;
                        try
                        {
                            // en-US parsing makes '.' the decimal separator regardless of the
                            // machine's culture.
                            value = Convert.ToDouble(isMatch.Groups[1].Value, CultureInfo.CreateSpecificCulture("en-US"));
                        }
                        catch (Exception)
                        {
                            // An unparseable capture is still stored, as -999.999, rather than
                            // keeping the previous value.
                            value = -999.999;
                        }

                        // A channel whose pattern does not match keeps its previous value, since
                        // only matched channels are written.
                        _data.SetValueInUnitMachine(channel.Key, Convert.ToDouble(value));

                        measureResult = measureResult + "***VALUE**** " + value.ToString() + "; ";
                    }
                }

                measureResult += System.Environment.NewLine;
            }
            catch (Exception exc)
            {
                // After a failed read, N0 and then t0 twice are sent; an exception from these
                // calls is not caught and leaves the method.
                measureResult = measureResult + "***EX**** " + exc.Message + System.Environment.NewLine;

                ((ICommunication)SerialPort).WriteAndRead("N0", ConcreteComm.Communication.TerminatorSend, aux1, 1, 10, LockableSerialPort.ExceptionHandlingE.ThrowException, true, false);
                ((ICommunication)SerialPort).WriteAndRead("t0", ConcreteComm.Communication.TerminatorSend, aux1, 1, 10, LockableSerialPort.ExceptionHandlingE.ThrowException, true, false);
                Thread.Sleep(100);
                ((ICommunication)SerialPort).WriteAndRead("t0", ConcreteComm.Communication.TerminatorSend, aux1, 1, 10, LockableSerialPort.ExceptionHandlingE.ThrowException, true, false);
                Thread.Sleep(100);
            }

            // Clears the port after every cycle, successful or not, so the next request starts
            // from an empty buffer.
            SerialPort.DiscardBuffer();
        }

        /// <summary>
        /// Builds the navigation tree; items that carry a reason are dispatched to
        /// PostActionHandler, and unit and language items also carry their target value as payload.
        /// </summary>
        private TreeNode<NaviItemBase> CreateTree()
        {
            var enabled = NaviItemBase.ActivationE.Enabled;
            var disabled = NaviItemBase.ActivationE.Disabled;
            var hidden = NaviItemBase.ActivationE.Hidden;
            // With ShowFullMenuTree set, developer entries appear disabled; otherwise they are
            // hidden.
            var showDEV = Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree ? disabled : hidden;

            var tree = new TreeNode<NaviItemBase>(new NaviItem("root", enabled));

            var session = tree.AddChild(new NaviItem("Session", enabled));
            session.AddChild(new NaviItem("Load latest preset", NaviItem.ReasonE.OnLoadLatest, showDEV));
            session.AddChild(new NaviItem("Load backup preset", NaviItem.ReasonE.OnLoadSerialDefault, showDEV));
            session.AddChild(new NaviItem("Load default", NaviItem.ReasonE.OnLoadInstrumentDefault, showDEV));
            session.AddChild(new NaviItem("Save as latest preset", NaviItem.ReasonE.OnSaveLatest, showDEV));
            session.AddChild(new NaviItem("Save as backup preset", NaviItem.ReasonE.OnSaveSerialDefault, showDEV));
            session.AddChild(new NaviItem("Save as default", NaviItem.ReasonE.OnSaveInstrumentDefault, showDEV));
            session.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, showDEV));
            session.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, showDEV));

            session.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, enabled));

            // The Data branch and its average/stddev sub-branch follow the same feature flag; when
            // it is off they fall back to the developer visibility.
            var data = tree.AddChild(new NaviItem("Data", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? enabled : showDEV));
            var averageStdDev = data.AddChild(new NaviItem("Average and stddev", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? enabled : showDEV));
            averageStdDev.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, enabled));
            averageStdDev.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, enabled));
            averageStdDev.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, enabled));
            averageStdDev.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, enabled));
            averageStdDev.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, enabled));
            averageStdDev.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, enabled));
            averageStdDev.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, enabled));

            var settings = tree.AddChild(new NaviItem("Settings", enabled));
            settings.AddChild(new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon, showDEV));

            var units = settings.AddChild(new NaviItem("Units", enabled));
            var pressure = units.AddChild(new NaviItem("Pressure", enabled));
            // Each unit entry carries its Physics.UnitE value as payload with the OnUnitChanged
            // reason.
            pressure.AddChild(new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInPascal));
            pressure.AddChild(new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInHectoPascal));
            pressure.AddChild(new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInMilliBar));
            pressure.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInBar));
            pressure.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInPsia));
            var flow = units.AddChild(new NaviItem("Flow", enabled));
            flow.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.FlowInLitersPerMinute));
            flow.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.FlowInLitersPerHour));
            var temperature = units.AddChild(new NaviItem("Temperature", enabled));
            temperature.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInCelsius));
            temperature.AddChild(new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInKelvin));
            temperature.AddChild(new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInFahrenheit));
            var relative = units.AddChild(new NaviItem("Absolute humidity", enabled));
            relative.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInGrammPerLiter));
            relative.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInGrammPerMeters3));
            relative.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));

            // Each language entry carries its language name string as payload.
            var language = settings.AddChild(new NaviItem("Language", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport ? enabled : showDEV));
            language.AddChild(new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, enabled, "Development"));
            language.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, enabled, "English"));
            language.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, enabled, "German"));
            language.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, enabled, "French"));

            var tools = tree.AddChild(new NaviItem("Tools", enabled));
            tools.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, enabled));

            var about = tree.AddChild(new NaviItem("About", enabled));
            about.AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp, enabled));

            return tree;
        }

        /// <summary>
        /// Handles only the preset load/save and help reasons; any other reason, such as a unit
        /// change or disconnect, does nothing in this method.
        /// </summary>
        private void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
        {
            switch (reason)
            {
                case NaviItem.ReasonE.OnLoadLatest:
                    // The returned preset is discarded; LoadPreset has already replaced Preset and
                    // reloaded the channels.
                    _ = LoadPreset(PresetPersitencyE.Latest);
                    break;

                case NaviItem.ReasonE.OnLoadSerialDefault:
                    _ = LoadPreset(PresetPersitencyE.SerialDefault);
                    break;

                case NaviItem.ReasonE.OnLoadInstrumentDefault:
                    _ = LoadPreset(PresetPersitencyE.InstrumentDefault);
                    break;

                case NaviItem.ReasonE.OnSaveLatest:
                    _ = SavePreset(Preset, PresetPersitencyE.Latest);
                    break;

                case NaviItem.ReasonE.OnSaveSerialDefault:
                    _ = SavePreset(Preset, PresetPersitencyE.SerialDefault);
                    break;

                case NaviItem.ReasonE.OnSaveInstrumentDefault:
                    _ = SavePreset(Preset, PresetPersitencyE.InstrumentDefault);
                    break;

                case NaviItem.ReasonE.OnHelp:
                    // Shows fixed troubleshooting text, including the commands to try and the rule
                    // that at least one channel file must match the S1 data.
                    _ = MessageBox.Show("In case of connection problems:\r\n" +
                                        "- Please restart ALMEMO instrument and try to connect again\r\n" +
                                        "- Disable COM port from instrument scanning (GeckoFeatureSettings.xml: SerialPortInfo | PortName = X -> Enabled = false)\r\n" +
                                        "- Send G00 (select instrument with default id 0) and S1 (data)\r\n" +
                                        "- Check channel config file under settings\\Presets\\Ahlborn\\AlmemoX\\Channels (at least one file must match the S1 data)", "ALMEMO help", MessageBoxButton.OK, MessageBoxImage.Information);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Saves the current preset as the latest preset for this serial.
        /// </summary>
        public override void SavePreset(object sender)
        {
            SavePreset(Preset, PresetPersitencyE.Latest);
        }

        /// <summary>
        /// Reloads the channel configuration from the file named in the preset, passing the current
        /// _channels to Deserialize.
        /// </summary>
        public override void LoadPreset(object sender)
        {
            _channels = Channels.Deserialize<Channels>(Preset.ChannelsFilePath, _channels, false);
        }

        /// <summary>
        /// Loads a preset from an explicit path; an empty or missing path falls back to the Latest
        /// lookup chain.
        /// </summary>
        public PresetInstrumentBase LoadPreset(string filePath)
        {
            GetPresetFilePaths(out var instrumentDefaultFilePath,
                               out var latestFilePath,
                               out var serialDefaultFilePath,
                               out var rootPath,
                               @"settings\Presets\Ahlborn\AlmemoX");

            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                return LoadPreset(PresetPersitencyE.Latest);
            }

            // When the chosen file is the latest preset itself, the latest file is not rewritten
            // afterwards.
            var latestLoadedCondition = filePath.CompareTo(latestFilePath) == 0;

            ConcreteComm.PresetFilePath = filePath;
            var preset = PresetInstrumentAhlbornAlmemoX.Deserialize<PresetInstrumentAhlbornAlmemoX>(filePath, new PresetInstrumentAhlbornAlmemoX());

            // Preset must be set before LoadPreset(sender) so the channel file path comes from the
            // newly loaded preset.
            Preset = preset;
            LoadPreset(sender: this);
            SavePreset(instrumentDefaultFilePath, serialDefaultFilePath, latestFilePath, latestLoadedCondition, preset);

            return preset;
        }

        /// <summary>
        /// Fills in missing preset files after a load: a missing instrument default gets a fresh
        /// preset, a missing serial default gets the loaded preset, and the latest file is
        /// rewritten unless it was the source.
        /// </summary>
        private void SavePreset(string instrumentDefaultFilePath,
                                string serialDefaultFilePath,
                                string latestFilePath,
                                bool latestLoadedCondition,
                                PresetInstrumentAhlbornAlmemoX preset)
        {
            //  Always write default as fallback
            if (!File.Exists(instrumentDefaultFilePath))
            {
                PresetInstrumentAhlbornAlmemoX.Serialize<PresetInstrumentAhlbornAlmemoX>(new PresetInstrumentAhlbornAlmemoX(), instrumentDefaultFilePath);
            }

            //  Always write serial
            if (!File.Exists(serialDefaultFilePath))
            {
                PresetInstrumentAhlbornAlmemoX.Serialize<PresetInstrumentAhlbornAlmemoX>(preset, serialDefaultFilePath);
            }

            if (!latestLoadedCondition)
            {
                PresetInstrumentAhlbornAlmemoX.Serialize<PresetInstrumentAhlbornAlmemoX>(preset, latestFilePath);
            }
        }

        /// <summary>
        /// Chooses a file by fallback: Latest tries latest, then serial default, then instrument
        /// default; SerialDefault tries serial default, then instrument default; any other value
        /// uses the instrument default.
        /// </summary>
        public PresetInstrumentBase LoadPreset(PresetPersitencyE persistency = PresetPersitencyE.Latest)
        {
            var latestLoadedCondition = false;
            var filePathLoad = "";

            GetPresetFilePaths(out var instrumentDefaultFilePath, out var latestFilePath, out var serialDefaultFilePath, out var rootPath, @"settings\Presets\Ahlborn\AlmemoX");

            // Check all user selectable cases and set correct file path => then continue common workflow
            if (persistency == PresetPersitencyE.Latest)
            {
                if (File.Exists(latestFilePath))
                {
                    filePathLoad = latestFilePath;
                    // Only a load from the latest file sets this flag. E.g. with no latest file
                    // but an existing serial default, that file is loaded and then copied to the
                    // latest path.
                    latestLoadedCondition = true;
                }
                else if (File.Exists(serialDefaultFilePath))
                {
                    filePathLoad = serialDefaultFilePath;
                }
                else
                {
                    filePathLoad = instrumentDefaultFilePath;
                }
            }
            else if (persistency == PresetPersitencyE.SerialDefault)
            {
                if (File.Exists(serialDefaultFilePath))
                {
                    filePathLoad = serialDefaultFilePath;
                }
                else
                {
                    filePathLoad = instrumentDefaultFilePath;
                }
            }
            else
            {
                filePathLoad = instrumentDefaultFilePath;
            }

            // Alle Dateien werden auf jeden Fall neu geschrieben bzw. aktualisiert beim Laden (neue Seriennummer etc.)
            ConcreteComm.PresetFilePath = filePathLoad;

            var preset = PresetInstrumentAhlbornAlmemoX.Deserialize<PresetInstrumentAhlbornAlmemoX>(filePathLoad, new PresetInstrumentAhlbornAlmemoX());

            Preset = preset;
            LoadPreset(sender: this);
            SavePreset(instrumentDefaultFilePath, serialDefaultFilePath, latestFilePath, latestLoadedCondition, preset);

            return preset;
        }

        /// <summary>
        /// Builds the three preset paths; e.g. company "X", key 7 and serial "123" give
        /// "X_7_123_Latest.ipf" and "X_7_123_Default.ipf", with "Default.ipf" shared by all
        /// instruments.
        /// </summary>
        private void GetPresetFilePaths(out string instrumentDefaultFilePath, out string latestFilePath, out string serialDefaultFilePath, out string rootPath, string rootRelative = @"settings\Presets\xyz")
        {
            rootPath = Path.Combine(Environment.ApplicationDirectory, rootRelative);
            instrumentDefaultFilePath = Path.Combine(rootPath, "Default.ipf");
            latestFilePath = Path.Combine(rootPath, ConcreteComm.Communication.Company + "_" + ConcreteComm.Communication.Key.ToString() + "_" + ConcreteComm.Serial + "_Latest.ipf");
            serialDefaultFilePath = Path.Combine(rootPath, ConcreteComm.Communication.Company + "_" + ConcreteComm.Communication.Key.ToString() + "_" + ConcreteComm.Serial + "_Default.ipf");
        }

        /// <summary>
        /// Writes the preset to the file for the given persistency, using the same naming as
        /// GetPresetFilePaths, and records that path on ConcreteComm; it returns true after
        /// serializing.
        /// </summary>
        public bool SavePreset(PresetInstrumentBase preset, PresetPersitencyE persistency)
        {
            var dir = Environment.ApplicationDirectory + @"\settings\Presets\Ahlborn\AlmemoX";
            var filePath = "";

            if (persistency == PresetPersitencyE.InstrumentDefault)
            {
                filePath = Path.Combine(dir, "Default.ipf");
            }
            else if (persistency == PresetPersitencyE.Latest)
            {
                filePath = Path.Combine(dir, ConcreteComm.Communication.Company + "_" + ConcreteComm.Communication.Key.ToString() + "_" + ConcreteComm.Serial + "_Latest.ipf");
            }
            else if (persistency == PresetPersitencyE.SerialDefault)
            {
                filePath = Path.Combine(dir, ConcreteComm.Communication.Company + "_" + ConcreteComm.Communication.Key.ToString() + "_" + ConcreteComm.Serial + "_Default.ipf");
            }

            ConcreteComm.PresetFilePath = filePath;
            PresetInstrumentAhlbornAlmemoX.Serialize<PresetInstrumentAhlbornAlmemoX>(preset as PresetInstrumentAhlbornAlmemoX, filePath);

            return true;
        }

        /// <summary>
        /// Writes the preset to an explicit path and records that path on ConcreteComm as the
        /// current preset file.
        /// </summary>
        public bool SavePreset(PresetInstrumentBase preset, string filePath)
        {
            ConcreteComm.PresetFilePath = filePath;
            PresetInstrumentAhlbornAlmemoX.Serialize<PresetInstrumentAhlbornAlmemoX>(preset as PresetInstrumentAhlbornAlmemoX, filePath);

            return true;
        }
    }
}
