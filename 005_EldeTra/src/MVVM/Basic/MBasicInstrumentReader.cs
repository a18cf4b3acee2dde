using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Communication;
using DRASATIX.WPF.Tools.Communication.Network;
using DRASATIX.WPF.Tools.Physics;
using EldeTra.Core.Scanning.SerialCom;
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.MVVM.Instruments._Shared.Scripting;
using EldeTra.MVVM.Instruments.Basic;
using EldeTra.MVVM.Settings;
using NLog;

namespace EldeTra.MVVM.Basic
{
    /// <summary>
    /// Base of every instrument reader. It opens the instrument's communication, builds one channel
    /// per entry of the descriptor's SingleRead tables, and runs the reading cycle on its own
    /// thread: the descriptor's requests are sent and their replies stored in Data, then the
    /// subclass adds its own work in DoAdditionalWork, then the data set is completed and
    /// EvtDataUpdateComplete is raised.
    /// </summary>
    public abstract class MBasicInstrumentReader : DRASATIX.WPF.Tools.Command.ObservableClass, IScripting, ISettingsChanged, ScriptNRunLib.IBasicInstrumentReader4ScriptNRun
    {
        #region Types

        /// <summary>
        /// Life cycle of a reader. A constructor that went through leaves Undefined; CreateObject
        /// then promotes it to Ready, which starts the reading cycle.
        /// </summary>
        public enum StateE
        {
            Undefined = 0,
            Ready,
            Invalid,
            InvalidRemoveReader,
            Error
        }

        /// <summary>
        /// State of the device itself as shown by the control panels.
        /// </summary>
        public enum InstrumentState
        {
            On,
            Off,
            Error
        }

        /// <summary>
        /// Actions another part of the program can ask a reader to run (see ExecuteAction).
        /// </summary>
        public enum ActionE
        {
            Start,
            Stop
        }

        public delegate void EventDelegate();

        /// <summary>
        /// Asks the menu views to rename an entry of the navigation tree.
        /// </summary>
        public class NavigationTreeTextChangedArgs : EventArgs
        {
            public enum OptionE
            {
                StartWith,
                EndsWith,
                Contains,
                Equals
            }

            public NavigationTreeTextChangedArgs(string oldText, string newText, OptionE option)
            {
                OldText = oldText;
                NewText = newText;
                Option = option;
            }

            public string OldText { get; private set; }
            public string NewText { get; private set; }
            public OptionE Option { get; private set; }
        }

        /// <summary>
        /// A set point a script can write and read by its key. Subclasses register theirs in
        /// RegisterSetPoints.
        /// </summary>
        public abstract class AbstractSetPoint : ISetPt
        {
            protected AbstractSetPoint(string key)
            {
                Key = key;
            }

            public string Key { get; private set; }

            public abstract double Get();

            public abstract bool Set(double value);

            public abstract bool Set(double value, ref string error);
        }

        #endregion

        #region Fields

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Value stored for a channel whose request got no usable reply.
        /// </summary>
        private const double ErrorValue = -999;

        protected MBasicInstrumentData _data;

        /// <summary>
        /// Set by readers that fetch all their values in DoAdditionalWork, so the cycle does not
        /// send the descriptor's requests as well.
        /// </summary>
        protected bool _skipReadingValuesByBasicInstrumentReader;

        private readonly bool _debugMode;
        private StateE _state = StateE.Undefined;
        private ICommunication _comm;

        /// <summary>
        /// The view is kept untyped and built on first use of UC, so the model runs where no WPF
        /// is present.
        /// </summary>
        private object _uc;
        private VMBasicInstrument _dv;
        private MBasicInstrumentSettings _settings;
        private MBasicInstrumentChannel.AccessLevelE _accessLevel = MBasicInstrumentChannel.AccessLevelE.Standard;

        private Thread _readingThread;
        private readonly AutoResetEvent _wakeUp = new AutoResetEvent(false);
        private volatile bool _stopReading;
        private bool _setPointsRegistered;

        /// <summary>
        /// Shortest reading cycle, start to start.
        /// </summary>
        private const double MinimumCycleInS = 0.1;

        /// <summary>
        /// Whether the subclass completed the data set (and then told the listeners) in this
        /// cycle, on the reading thread.
        /// </summary>
        private bool _dataSetCompletedInCycle;
        private bool _updateRaisedInCycle;

        #endregion

        #region Construction

        /// <summary>
        /// Used by readers that set up their communication themselves.
        /// </summary>
        protected MBasicInstrumentReader()
        {
            SetPoints = new Dictionary<string, ISetPt>();
            SingleRead = new Dictionary<string, string>();
        }

        /// <param name="data">holds the channels and values of this instrument</param>
        /// <param name="iosp">the connection found by the scanner or entered by the user</param>
        /// <param name="debugMode">generate debug output</param>
        /// <param name="todoCleanSolution_WorkaroundForHGx01">the instrument is driven by its own
        /// driver: the port is opened, but the descriptor's requests are not sent</param>
        /// <param name="suppressCommunication">the instrument is not reached through the port (e.g.
        /// a VISA bus): the port is neither opened nor read</param>
        protected MBasicInstrumentReader(MBasicInstrumentData data, ConcreteCommunication iosp, bool debugMode, bool todoCleanSolution_WorkaroundForHGx01 = false, bool suppressCommunication = false)
            : this()
        {
            _debugMode = debugMode;
            ConcreteComm = iosp;
            _data = data;
            _data.Owner = this;
            _skipReadingValuesByBasicInstrumentReader = todoCleanSolution_WorkaroundForHGx01 || suppressCommunication;

            if (!suppressCommunication)
            {
                OpenCommunication();
            }

            AddDescriptorChannels();

            _dv = new VMBasicInstrument(this);
        }

        /// <summary>
        /// Serial links use the shared port of the port manager with the descriptor's line
        /// settings, network links a TCP connection. A link that cannot be opened leaves the reader
        /// in InvalidRemoveReader.
        /// </summary>
        private void OpenCommunication()
        {
            InstrumentCommunication ic = ConcreteComm.Communication;
            string owner = GetType().Name;
            try
            {
                if (ic is SerialCommunication serial)
                {
                    SerialPort = SerialPortManager.Instance.Get(ConcreteComm.PortName);
                    SerialPort.Close(owner);
                    SerialPort.BaudRate = serial.BaudRate;
                    SerialPort.DtrEnable = serial.DtrEnable;
                    SerialPort.ReadTimeout = serial.ReadTimeOut;
                    SerialPort.WriteTimeout = serial.WriteTimeOut;
                    _comm = SerialPort;
                    if (!SerialPort.Open(owner))
                    {
                        State = StateE.InvalidRemoveReader;
                        return;
                    }
                }
                else if (ic is EthernetCommunication ethernet)
                {
                    _comm = new Tcp(new TcpConfig(ethernet.IpAddress, ethernet.Port, ethernet.TerminatorSend, ethernet.TerminatorReceive));
                    if (!_comm.Connect(false))
                    {
                        State = StateE.InvalidRemoveReader;
                        return;
                    }
                }
                else
                {
                    return;
                }

                if (!string.IsNullOrEmpty(ic.VersionRequest))
                {
                    ConcreteComm.Version = _comm.WriteAndRead(ic.VersionRequest, ic.TerminatorSend, ic.TerminatorReceive, 0, 1000, LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty, true);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Could not open the communication of " + ConcreteComm.LabelCombined + ": " + ex.Message);
                State = StateE.InvalidRemoveReader;
            }
        }

        /// <summary>
        /// One channel per key of the descriptor's SingleReadStrings; keys with a request are read
        /// in every cycle.
        /// </summary>
        private void AddDescriptorChannels()
        {
            InstrumentCommunication ic = ConcreteComm.Communication;
            foreach (KeyValuePair<string, string> kvp in ic.SingleReadStrings)
            {
                string key = kvp.Key;
                Physics.UnitE unit;
                ic.SingleReadUnits.TryGetValue(key, out unit);
                Physics.CategoryE category;
                if (!ic.SingleReadTypes.TryGetValue(key, out category))
                {
                    category = Physics.UnitMan.Instance.GetCategory(unit);
                }
                bool isHighlighted;
                ic.SingleReadIsHighlighted.TryGetValue(key, out isHighlighted);
                string regex;
                if (!ic.SingleReadRegex.TryGetValue(key, out regex))
                {
                    regex = "";
                }
                double factor;
                if (!ic.SingleReadFactor.TryGetValue(key, out factor))
                {
                    factor = 1.0;
                }
                MBasicInstrumentChannel.TypeE type;
                if (!ic.SingleReadType.TryGetValue(key, out type))
                {
                    type = MBasicInstrumentChannel.TypeE.MeasuredValue;
                }

                var channel = new MBasicInstrumentChannel(key, new OwnerInfo(this), kvp.Value, category, unit, unit, isHighlighted, regex, factor, type);
                bool isDebug;
                if (ic.SingleReadIsDebug.TryGetValue(key, out isDebug) && isDebug)
                {
                    channel.AccessLevel = MBasicInstrumentChannel.AccessLevelE.Debug;
                }
                _data.Channels.Add(channel);

                if (!string.IsNullOrEmpty(kvp.Value))
                {
                    SingleRead[key] = kvp.Value;
                }
            }
        }

        #endregion

        #region Properties

        public ConcreteCommunication ConcreteComm { get; protected set; }

        /// <summary>
        /// The shared serial port of a serial link; null for other links.
        /// </summary>
        public LockableSerialPort SerialPort { get; protected set; }

        /// <summary>
        /// The link of this instrument, whatever its kind; null for virtual instruments.
        /// </summary>
        public ICommunication Comm
        {
            get { return _comm; }
        }

        public MBasicInstrumentData Data
        {
            get { return _data; }
        }

        public VMBasicInstrument DV
        {
            get { return _dv; }
            protected set { _dv = value; }
        }

        /// <summary>
        /// The view of the instrument; built the first time it is asked for.
        /// </summary>
        public InstrumentView UC
        {
            get
            {
                if (_uc == null)
                {
                    _uc = new InstrumentView(this);
                }
                return (InstrumentView)_uc;
            }
            set
            {
                _uc = value;
            }
        }

        /// <summary>
        /// Channel selections and constants of this instrument, stored per instrument and serial;
        /// loaded the first time they are asked for.
        /// </summary>
        public MBasicInstrumentSettings Settings
        {
            get
            {
                if (_settings == null)
                {
                    _settings = new MBasicInstrumentSettings(GetSettingsFilePath());
                }
                return _settings;
            }
            set
            {
                _settings = value;
            }
        }

        /// <summary>
        /// Requests the cycle sends, by channel key.
        /// </summary>
        public Dictionary<string, string> SingleRead { get; private set; }

        public Dictionary<string, ISetPt> SetPoints { get; set; }

        public bool IsDebugMode
        {
            get { return _debugMode; }
        }

        public StateE State
        {
            get { return _state; }
            set
            {
                _state = value;
                RaisePropertyChanged("State");
                if (_state == StateE.Ready)
                {
                    StartReading();
                }
            }
        }

        /// <summary>
        /// Setting it starts the next cycle at once instead of waiting for the read interval.
        /// </summary>
        public bool ForceRead
        {
            get { return false; }
            set
            {
                if (value)
                {
                    _wakeUp.Set();
                }
            }
        }

        /// <summary>
        /// Which channels are shown: a channel is enabled when its level is at most this one.
        /// </summary>
        public MBasicInstrumentChannel.AccessLevelE AccessLevel
        {
            get { return _accessLevel; }
            set
            {
                _accessLevel = value;
                _data.Channels.UpdateIsEnable(value);
                RaisePropertyChanged("AccessLevel");
            }
        }

        public string ConcreteCommKey
        {
            get { return ConcreteComm.Communication.Key.ToString(); }
        }

        public string ConcreteCommId
        {
            get { return ConcreteComm.Id; }
        }

        public string ConcreteCommCompany
        {
            get { return ConcreteComm.Communication.Company; }
        }

        public string ConcreteCommLabelExt
        {
            get { return ConcreteComm.LabelExt; }
        }

        public string ConcreteCommSerial
        {
            get { return ConcreteComm.Serial; }
        }

        public string ConcreteCommTerminatorSend
        {
            get { return ConcreteComm.Communication.TerminatorSend; }
        }

        public string ConcreteCommTerminatorReceive
        {
            get { return ConcreteComm.Communication.TerminatorReceive; }
        }

        #endregion

        #region Events

        public event EventDelegate EvtDataUpdateComplete;

        public event EventHandler<NavigationTreeTextChangedArgs> NavigationTreeTextChangedEvent;

        protected void OnDataUpdateComplete()
        {
            if (_dataSetCompletedInCycle && Thread.CurrentThread == _readingThread)
            {
                _updateRaisedInCycle = true;
            }
            EvtDataUpdateComplete?.Invoke();
        }

        protected void RaiseNavigationTreeChanged(NavigationTreeTextChangedArgs args)
        {
            NavigationTreeTextChangedEvent?.Invoke(this, args);
        }

        #endregion

        #region Reading cycle

        /// <summary>
        /// Starts the reading thread once; it runs until Stop.
        /// </summary>
        private void StartReading()
        {
            if (!_setPointsRegistered)
            {
                _setPointsRegistered = true;
                RegisterSetPoints(SetPoints);
            }

            if (_readingThread != null)
            {
                return;
            }

            _stopReading = false;
            _readingThread = new Thread(ReadingLoop) { IsBackground = true, Name = "Reader " + ConcreteComm.LabelCombined };
            _readingThread.Start();
        }

        /// <summary>
        /// Ends the reading cycle and releases the link. Called when the instrument is
        /// disconnected; a reader with a link of its own releases that too.
        /// </summary>
        public virtual void Stop()
        {
            _stopReading = true;
            _wakeUp.Set();
            if (_readingThread != null && _readingThread != Thread.CurrentThread)
            {
                _readingThread.Join(10000);
            }
            _readingThread = null;

            string owner = GetType().Name;
            try
            {
                if (SerialPort != null)
                {
                    SerialPort.Close(owner);
                }
                else if (_comm != null)
                {
                    _comm.Disconnect(false);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Closing the communication of " + ConcreteComm.LabelCombined + ": " + ex.Message);
            }
        }

        /// <summary>
        /// The error is logged, and shown in a dialog where the main window is. The dialog is
        /// shown by a method of its own, so the reader also runs where WPF is absent.
        /// </summary>
        protected void ShowError(string message)
        {
            Logger.Error(GetType().Name + ": " + message);
            if (Core.Controller.Instance.HasMainWindow)
            {
                ShowDialog(message);
            }
        }

        private static void ShowDialog(string message)
        {
            System.Windows.MessageBox.Show(message);
        }

        /// <summary>
        /// After each cycle the loop waits the read interval of the settings (zero: none); a cycle
        /// that took less than MinimumCycleInS (one without I/O) is stretched to it, so it does not
        /// spin. Cycles with real I/O take longer and keep their timing.
        /// </summary>
        private void ReadingLoop()
        {
            while (!_stopReading)
            {
                DateTime start = DateTime.UtcNow;
                if (State == StateE.Ready)
                {
                    ReadCycle();
                }

                double intervalInS = MGeckoSettings.Instance.MSettingsData.Common.ReadFromInstrumentInS;
                double restOfMinimumInS = MinimumCycleInS - (DateTime.UtcNow - start).TotalSeconds;
                _wakeUp.WaitOne(TimeSpan.FromSeconds(Math.Max(0, Math.Max(intervalInS, restOfMinimumInS))));
            }
        }

        /// <summary>
        /// One reading: the descriptor's requests, the subclass's work, then the completed data
        /// set goes into the history and the listeners are told. A subclass that completes the
        /// data set itself in DoAdditionalWork (and tells the listeners) is not followed by a
        /// second data set (or a second notice).
        /// </summary>
        private void ReadCycle()
        {
            _dataSetCompletedInCycle = false;
            _updateRaisedInCycle = false;
            MBasicInstrumentData.NewValuesEventHandler completed = (sender, args) =>
            {
                if (Thread.CurrentThread == _readingThread)
                {
                    _dataSetCompletedInCycle = true;
                }
            };
            _data.NewValues += completed;
            try
            {
                if (!_skipReadingValuesByBasicInstrumentReader && _comm != null)
                {
                    ReadSingleValues();
                }

                DoAdditionalWork();
            }
            catch (Exception ex)
            {
                Logger.Error("Reading " + ConcreteComm.LabelCombined + ": " + ex.Message);
            }
            finally
            {
                _data.NewValues -= completed;
            }

            if (_stopReading)
            {
                return;
            }

            if (!_dataSetCompletedInCycle)
            {
                _data.DataSetComplete();
                OnDataUpdateComplete();
            }
            else if (!_updateRaisedInCycle)
            {
                OnDataUpdateComplete();
            }
        }

        /// <summary>
        /// Sends each request of SingleRead and stores the reply in the channel's machine unit,
        /// divided by the channel factor; the channel's regex picks the number out of the reply
        /// (its first group). A request without a usable reply stores -999.
        /// </summary>
        private void ReadSingleValues()
        {
            InstrumentCommunication ic = ConcreteComm.Communication;
            int timeoutInMs = SerialPort != null ? SerialPort.ReadTimeout : 1000;

            _comm.Lock("MBasicInstrumentReader");
            try
            {
                foreach (KeyValuePair<string, string> request in SingleRead.ToList())
                {
                    if (_stopReading)
                    {
                        return;
                    }

                    MBasicInstrumentChannel channel = _data.Channels.FirstOrDefault(c => c.Key == request.Key);
                    if (channel == null)
                    {
                        continue;
                    }

                    string response = _comm.WriteAndRead(request.Value, ic.TerminatorSend, ic.TerminatorReceive, 0, timeoutInMs, LockableSerialPort.ExceptionHandlingE.ReturnNullString, true);
                    double value;
                    if (ParseValue(response, channel.ValueRegex, out value))
                    {
                        _data.SetValueInUnitMachine(channel.Key, value / channel.Factor);
                    }
                    else
                    {
                        _data.SetValueInUnitSI(channel.Key, ErrorValue);
                        if (_debugMode)
                        {
                            Logger.Debug(ConcreteComm.LabelCombined + ": no value for " + request.Value + " (reply: " + (response ?? "timeout") + ")");
                        }
                    }
                }
            }
            finally
            {
                _comm.Unlock("MBasicInstrumentReader");
            }
        }

        private static bool ParseValue(string response, string valueRegex, out double value)
        {
            value = ErrorValue;
            if (response == null)
            {
                return false;
            }

            string text = response.Trim();
            if (!string.IsNullOrEmpty(valueRegex))
            {
                Match m = Regex.Match(text, valueRegex);
                if (!m.Success)
                {
                    return false;
                }
                text = m.Groups.Count > 1 ? m.Groups[1].Value : m.Value;
            }

            return double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.CreateSpecificCulture("en-US"), out value);
        }

        /// <summary>
        /// The instrument's own work in every cycle, after the descriptor's requests were read.
        /// </summary>
        protected virtual void DoAdditionalWork()
        {
        }

        #endregion

        #region Communication helpers

        /// <summary>
        /// Sends a command with the descriptor's send terminator, without waiting for a reply.
        /// </summary>
        public void WriteToSerialPort(string command)
        {
            SerialPort.Write(command + ConcreteComm.Communication.TerminatorSend);
        }

        /// <summary>
        /// Adds the instrument menu (with the MiniTerm) to the view.
        /// </summary>
        protected void AddMiniTerm()
        {
            UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentMenu(UC, this), false);
        }

        #endregion

        #region Channels

        /// <summary>
        /// Adds the channels of a generic channel configuration: first the given ones, then those
        /// of the model's ChannelConfig.xml; a key that exists already is skipped. Each channel with
        /// a code is read in every cycle.
        /// </summary>
        protected void AddGeneriChannels(ref MBasicInstrumentData data, string model, GenericChannels channels)
        {
            bool hasChannels = false;
            AddGeneriChannels(ref data, model, channels, ref hasChannels);
        }

        /// <param name="hasChannels">true when at least one channel was added</param>
        protected void AddGeneriChannels(ref MBasicInstrumentData data, string model, GenericChannels channels, ref bool hasChannels)
        {
            var all = new List<GenericChannel>();
            if (channels != null && channels.ChannelList != null)
            {
                all.AddRange(channels.ChannelList);
            }
            GenericChannels fromFile = GenericChannels.GetChannels(model);
            if (fromFile != null && fromFile.ChannelList != null)
            {
                all.AddRange(fromFile.ChannelList);
            }

            foreach (GenericChannel c in all)
            {
                if (!c.Enabled || string.Compare(c.Key, GenericChannels.ExampleKey) == 0)
                {
                    continue;
                }
                if (data.Channels.Any(ch => ch.Key == c.Key))
                {
                    Logger.Warn($"Duplicated key '{c.Key}' in channel configuration of {model}");
                    continue;
                }

                var channel = new MBasicInstrumentChannel(c.Key, new OwnerInfo(this), c.Code, c.Category, c.UnitMachine, c.UnitMachine, c.IsHighlighted, c.Regex ?? "", 1 / c.Factor);
                channel.AccessLevel = c.AccessLevel;
                data.Channels.Add(channel);
                if (!string.IsNullOrEmpty(c.Code))
                {
                    SingleRead[c.Key] = c.Code;
                }
                hasChannels = true;
            }
        }

        #endregion

        #region Channel selections and constants

        /// <summary>
        /// A slot of Settings that the user binds to a channel of any connected instrument; the key
        /// is also its title.
        /// </summary>
        protected void AddChannel(Physics.CategoryE category, string key, MBasicInstrumentChannel selectedChannel = null)
        {
            Settings.AddChannel(null, key, key, category, selectedChannel);
        }

        protected void AddChannel(Physics.CategoryE category, Enum key, string title, MBasicInstrumentChannel selectedChannel = null)
        {
            Settings.AddChannel(null, key, title, category, selectedChannel);
        }

        /// <summary>
        /// A slot of Settings bound to a set point channel (with remote access) of any connected
        /// instrument.
        /// </summary>
        protected void AddSetPtChannel(Physics.CategoryE category, Enum key, string title, MBasicInstrumentChannel selectedChannel = null)
        {
            Settings.AddSetPtChannel(null, key, title, category, selectedChannel);
        }

        protected void AddSetPtChannel(Physics.CategoryE category, string title, MBasicInstrumentChannel selectedChannel = null)
        {
            Settings.AddSetPtChannel(null, title, title, category, selectedChannel);
        }

        /// <summary>
        /// A constant of Settings the user can edit; the key is also its title.
        /// </summary>
        protected void AddConstantChannel(string key, string unit, double value = 0)
        {
            Settings.AddChannel(key, key, unit, value);
        }

        protected void AddConstantChannel(Enum key, string title, string unit, double value)
        {
            Settings.AddChannel(key, title, unit, value);
        }

        /// <summary>
        /// The channel bound to a slot (or set point slot); null when the slot is unknown or
        /// unbound.
        /// </summary>
        public MBasicInstrumentChannel GetChannel(string key)
        {
            var selected = Settings.SelectedChannels.FirstOrDefault(c => c.Key == key);
            if (selected != null)
            {
                return selected.Channel;
            }
            var selectedSetPt = Settings.SelectedSetPtChannels.FirstOrDefault(c => c.Key == key);
            return selectedSetPt != null ? selectedSetPt.Channel : null;
        }

        public MBasicInstrumentChannel GetChannel(Enum key)
        {
            return GetChannel(key.ToString());
        }

        /// <summary>
        /// The channel bound to a set point slot; null when the slot is unknown or unbound.
        /// </summary>
        public MBasicInstrumentChannel GetSetPtChannel(Enum key)
        {
            var selectedSetPt = Settings.SelectedSetPtChannels.FirstOrDefault(c => c.Key == key.ToString());
            return selectedSetPt != null ? selectedSetPt.Channel : null;
        }

        /// <summary>
        /// Binds a slot to the channel of a connected instrument, given by its key and serial; the
        /// slot is unbound when that instrument or channel is not connected.
        /// </summary>
        public void SetChannel(string key, InstrumentCommunications.KeyE instrumentKey, string serial, string channelKey)
        {
            MBasicInstrumentChannel channel = null;
            MBasicInstrumentData data;
            if (Core.Controller.Instance.BasicDatas.TryGetValue(Core.UniqueKey.Get(instrumentKey, serial), out data))
            {
                channel = data.Channels.FirstOrDefault(c => c.Key == channelKey);
            }

            var selected = Settings.SelectedChannels.FirstOrDefault(c => c.Key == key);
            if (selected != null)
            {
                selected.Channel = channel;
                return;
            }
            var selectedSetPt = Settings.SelectedSetPtChannels.FirstOrDefault(c => c.Key == key);
            if (selectedSetPt != null)
            {
                selectedSetPt.Channel = channel;
            }
        }

        /// <summary>
        /// Value of a constant; null when there is no constant with this key.
        /// </summary>
        public double? GetConstant(string key)
        {
            var constant = Settings.Constants.FirstOrDefault(c => c.Key == key);
            return constant != null ? constant.Value : (double?)null;
        }

        public double? GetConstant(Enum key)
        {
            return GetConstant(key.ToString());
        }

        public void SetConstant(string key, double value)
        {
            var constant = Settings.Constants.FirstOrDefault(c => c.Key == key);
            if (constant != null)
            {
                constant.Value = value;
            }
        }

        /// <summary>
        /// Told when another instrument was connected, so bindings to its channels can be restored.
        /// </summary>
        public virtual void NotifyInstrumentConnected()
        {
        }

        /// <summary>
        /// Told when another instrument was disconnected.
        /// </summary>
        public virtual void NotifyInstrumentDisconnected()
        {
        }

        #endregion

        #region Settings and presets

        private string GetSettingsFilePath()
        {
            string dir = Path.Combine(DRASATIX.WPF.Tools.Environment.Directories.ApplicationDirectory, "settings", "Presets", ConcreteComm.Communication.Key.ToString());
            return Path.Combine(dir, "ChannelSettings_" + ConcreteComm.Serial + ".xml");
        }

        public void LoadSettings()
        {
            Settings.Load();
            DV.UpdateKeyList();
        }

        /// <summary>
        /// Stores the filter and highlight choices of the view with the channel selections.
        /// </summary>
        public bool SaveSettings(bool showErrorMessage, bool createDirectory)
        {
            Settings.SetFilteredChannels(DV.AllValues);
            Settings.SetHighlighted(DV.ValuesGUILarge);
            if (createDirectory)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(GetSettingsFilePath()));
            }
            return Settings.Save(showErrorMessage);
        }

        public virtual void SavePreset(object sender)
        {
            SaveSettings(true, true);
        }

        public virtual void LoadPreset(object sender)
        {
            LoadSettings();
        }

        #endregion

        #region Actions and scripting

        /// <summary>
        /// Runs an action another part of the program asks for; false when this reader does not
        /// know it.
        /// </summary>
        public virtual bool ExecuteAction(object sender, ActionE action, object data)
        {
            return false;
        }

        /// <summary>
        /// Subclasses add their set points to SetPoints; called once when the reader becomes
        /// Ready.
        /// </summary>
        public virtual void RegisterSetPoints(Dictionary<string, ISetPt> setPoints)
        {
        }

        public bool SetPt(string key, double value)
        {
            string error = "";
            return SetPt(key, value, ref error);
        }

        public bool SetPt(string key, double value, ref string error)
        {
            ISetPt setPoint;
            if (!SetPoints.TryGetValue(key, out setPoint))
            {
                error = "Unknown set point '" + key + "'";
                return false;
            }
            return setPoint.Set(value, ref error);
        }

        /// <summary>
        /// The set point's value when one is registered under the key, else the channel's actual
        /// value.
        /// </summary>
        public double GetPt(string key)
        {
            return GetPt(key, ValueTypeE.Actual);
        }

        public double GetPt(string key, ValueTypeE valueType)
        {
            ISetPt setPoint;
            if (valueType == ValueTypeE.Actual && SetPoints.TryGetValue(key, out setPoint))
            {
                return setPoint.Get();
            }
            return GetChannelValue(key, valueType);
        }

        public double GetChannelValue(string key)
        {
            return GetChannelValue(key, ValueTypeE.Actual);
        }

        /// <summary>
        /// Value of a channel in its user unit; the statistics follow the averaging settings.
        /// </summary>
        public double GetChannelValue(string key, ValueTypeE valueType)
        {
            var common = MGeckoSettings.Instance.MSettingsData.Common;
            switch (valueType)
            {
                case ValueTypeE.Average:
                    return _data.GetValueAVGInUnitUser(key, common.AverageStddevMode, common.Size).Value;
                case ValueTypeE.StdDeviation:
                    return _data.GetValueStdDevInUnitUser(key, common.AverageStddevMode, common.Size).Value;
                case ValueTypeE.NumOfUsedSamplesForAvgAndStddev:
                    return _data.GetValueAVGInUnitSI(key, common.AverageStddevMode, common.Size).NumOfSamples;
                default:
                    return _data.GetValueInUnitUser(key);
            }
        }

        #endregion
    }
}
