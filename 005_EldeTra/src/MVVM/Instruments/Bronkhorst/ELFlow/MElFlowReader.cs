/*
 * Drives a flow instrument over a serial link whose requests and replies are colon-prefixed hex
 * strings. The constructor reads two identifying strings from the device. Only when the second one
 * contains F-131M does it add a setpoint channel and a control view. Each poll through
 * DoAdditionalWork reads a raw percent value, flow and temperature as hex-encoded floats, and the
 * device setpoint, and stores them on the data channels. It rewrites the setpoint when the device
 * value differs from the cached FlowSetPt. SetPoint, SendSetPt and the profiler callback all set
 * FlowSetPt first and then reach WriteSetPoint through ExecuteCommand, each layer locking the
 * serial port again while the outer lock is held.
 */
using EldeTra.lib;
using EldeTra.lib.PropertyCollection;
using EldeTra.instruments;
using EldeTra.DataView;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.BronkhorstELFlow;
using EldeTra.MVVM.Instruments._Shared;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using EldeTra.MVVM.Instruments._Shared.Scripting;
using EldeTra.MVVM.Instruments.Bronkhorst.ELFlow;
using EldeTra.MVVM.Instruments.BronkhorstELFlow;
using EldeTra.MVVM.Profiler;
using DRASATIX.WPF.Tools.Communication;
using DRASATIX.WPF.Tools.Physics;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Global = DRASATIX.WPF.Tools;

namespace EldeTra.MVVM.Instruments.Bronkhorst.ELFlow
{
    public class MElFlowReader : MBasicInstrumentReaderWithProfiler
    {

        /// <summary>
        /// ExecuteCommand acts only on SetFlow; any other value falls through its switch and sends
        /// nothing.
        /// </summary>
        public enum BronkhorstElFlowCommands
        {
            SetFlow = 0,
        }
        public enum ProfilerModeE
        {
            TwoChannels = 0,
            ThreeChannels,
            FourChannels
        }

        #region Logging

        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        #endregion

        /// <summary>
        /// Exposes the flow setpoint to generic setpoint consumers by key. The key string must
        /// parse to BronkhorstELFlowKey.SetPtFlow; every call holds the reader's serial lock for
        /// its whole duration.
        /// </summary>
        public class SetPoint : MBasicInstrumentReader.AbstractSetPoint
        {
            MElFlowReader _reader;
            
            public SetPoint(string key, MElFlowReader reader) : base(key)
            {
                _reader = reader;
            }

            /// <summary>
            /// Returns the cached FlowSetPt in SI, which may trigger a one-time load from the data
            /// store. It returns -999.999 when the key doesn't parse or names another key. Because
            /// the catch swallows every exception, the Unlock below always runs.
            /// </summary>
            public override double Get()
            {
                double flow = -999.999;

                _reader.SerialPort.Lock("SetPoint.Get");
                try
                {
                    if (Enum.TryParse(Key, out BronkhorstELFlowKey key))
                    {
                        if (key == BronkhorstELFlowKey.SetPtFlow)
                        {
                            flow = _reader.FlowSetPt;
                        }
                    }
                }
                catch (Exception)
                {
                }
                _reader.SerialPort.Unlock("SetPoint.Get");

                return flow;
            }

            public override bool Set(double value)
            {
                var error = "";

                return Set(value, ref error);
            }

            /// <summary>
            /// Stores the value in FlowSetPt before ExecuteCommand, because WriteSetPoint reads the
            /// value to send from that property. A key that parses to anything other than SetPtFlow
            /// gives false. Exceptions are swallowed, so Unlock still runs.
            /// </summary>
            public override bool Set(double value, ref string error)
            {
                var result = true;

                _reader.SerialPort.Lock("SetPoint.Set");
                try
                {
                    if (Enum.TryParse(Key, out BronkhorstELFlowKey  key))
                    {
                        if (key == BronkhorstELFlowKey.SetPtFlow)
                        {
                            _reader.FlowSetPt = value;
                            _reader.ExecuteCommand(BronkhorstElFlowCommands.SetFlow);
                        }
                        else
                        {
                            result = false;
                        }
                    }
                }
                catch (Exception)
                {
                }
                _reader.SerialPort.Unlock("SetPoint.Set");

                return result;
            }
        }

        /// <summary>
        /// Registers one SetPoint under the key "SetPtFlow", bound to this reader, in the reader's
        /// own SetPoints collection.
        /// </summary>
        public override void RegisterSetPoints(Dictionary<string, ISetPt> setPoints)
        {
            SetPoints.Add(BronkhorstELFlowKey.SetPtFlow.ToString(), new SetPoint(BronkhorstELFlowKey.SetPtFlow.ToString(), this));
        }

        /// <summary>
        /// Static, so SendSetPt calls are serialized across all reader instances, not just this
        /// one.
        /// </summary>
        private static object _lockObject = new object();
        /// <summary>
        /// double.MinValue marks the cache as not loaded; the getter then fills it from the
        /// SetPtFlow channel in SI.
        /// </summary>
        private double _flowSetPt = double.MinValue;

        public double FlowSetPt
        {
            get
            {
                // Exact comparison against the sentinel. Any other value, including -999 from a
                // failed read, is returned as is without reloading.
                if (_flowSetPt.CompareTo(double.MinValue) == 0)
                {
                    _flowSetPt = _data.GetValueInUnitSI(BronkhorstELFlowKey.SetPtFlow.ToString());
                }

                return _flowSetPt;
            }
            set => _flowSetPt = value;
        }

        #region Profiler

        private ProfilerModeE _profilerMode = ProfilerModeE.ThreeChannels;

        public IProfilerData PData { get; set; } = new ProfilerDataBronkhorstElFlow();
        public double FlowInstrumentSetPtInSI { get; private set; } = double.MinValue;
        #endregion

        #region Constructor

        public static MElFlowReader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
        {
            var reader = new MElFlowReader(iosp, data, debugMode);
            // A reader still in Undefined after construction is promoted to Ready. Any other state
            // yields null so callers never get an unusable reader.
            if (reader.State == MBasicInstrumentReader.StateE.Undefined)
                reader.State = MBasicInstrumentReader.StateE.Ready;

            if (reader.State != MBasicInstrumentReader.StateE.Ready)
                return null;

            return reader;
        }

        /// <summary>
        /// Order matters: the three measurement channels are created before the port is queried.
        /// The setpoint channel, PData and the control view are added only after the device tag has
        /// been read, and only for a matching tag. The profilerMode parameter is stored and
        /// otherwise unused here.
        /// </summary>
        private MElFlowReader(
            ConcreteCommunication iosp, 
            MBasicInstrumentData data, 
            bool debugMode, 
            ProfilerModeE profilerMode = ProfilerModeE.ThreeChannels):
            base(
                iosp, 
                data, 
                debugMode, 
                true, 
                false,
                false)
        {
            var deviceTag = "";
            _profilerMode = profilerMode;


            SetupChannels();
            SerialPort.Lock("ElFlow");

            var request = ":0780047163716300\r\n";
            // An empty or failed reply leaves ConcreteComm.Serial unchanged. If the reply is too
            // short for its length prefix, Convert yields "?".
            var response = SerialPort.WriteAndRead(request, ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 2, 1000, LockableSerialPort.ExceptionHandlingE.ReturnNullString);
            if (!string.IsNullOrEmpty(response))
            {
                ConcreteComm.Serial = Convert(response, 13, "?");
            }

            request = ":0780047162716200\r\n";
            response = SerialPort.WriteAndRead(request, ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 2, 1000, LockableSerialPort.ExceptionHandlingE.ReturnNullString);
            if (!string.IsNullOrEmpty(response))
            {
                // A failed reply leaves deviceTag empty. A reply Convert can't parse gives "?",
                // and neither value matches the F-131M check below, so that device runs without a
                // setpoint channel.
                deviceTag = Convert(response, 13, "?");
            }

            SerialPort.Unlock("ElFlow");

            // The menu and the controller view are built only where the program's main window is.
            if (Core.Controller.Instance.HasMainWindow)
            {
                AddMenu();
            }
            // The match is case-insensitive and partial, so any tag containing the text counts.
            if (deviceTag.ToLower().Contains("F-131M".ToLower()))
            {
                SetupChannels(true);

                PData.Initialize();
                if (Core.Controller.Instance.HasMainWindow)
                {
                    AddControlView();
                }
                // Resets the setpoint cache to the sentinel, so the first FlowSetPt read loads it
                // from the freshly added channel.
                Initialize();
            }
        }

        private void AddMenu()
        {
            UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentMenu(UC, this, CreateTree(), null, PostActionHandler));
        }

        private void AddControlView()
        {
            UC.AddContent(InstrumentView.ContentSection.Section3, new VBronkhorstELFlowControl(new VMBronkhorstELFlowControl(this)), false);
        }

       #endregion

        private void Initialize()
        {
            FlowSetPt = double.MinValue;
        }


        /// <summary>
        /// Konvertiert ein gekapseltes Hexa-String in einen String.
        /// </summary>
        /// <param name="hexString"></param>
        /// <returns></returns>
        private string Convert(string hexString, int dataStartPos = 13, string defaultValue = "")
        {
            string s = "";

            try
            {
                var length = System.Convert.ToUInt32(hexString.Substring(1, 2), 16);

                for (int i = dataStartPos; i < 2 * length + 3 - 1; i += 2)
                {
                    try
                    {
                        char cValue = System.Convert.ToChar(System.Convert.ToUInt32(hexString.Substring(i, 2), 16));
                        if (cValue > 9)
                        {
                            s = s + cValue.ToString();
                        }
                    }
                    catch
                    { }
                }
            }
            catch (Exception)
            {
                s = defaultValue;
            }

            return s;
        }
        /// <summary>
        /// Parses the substring from dataStartPos as hex into an integer, for example "3E80" =
        /// 16000. An empty substring gives -999.999. Non-hex text makes Convert.ToInt32 throw, and
        /// that is not caught here.
        /// </summary>
        private double GetNumber(string hexString, int dataStartPos = 13, int numOfNibbles = -1)
        {
            double number = -999.999;

            var value = GetValue(hexString, dataStartPos, numOfNibbles);
            if (!string.IsNullOrEmpty(value))
            {
                number = System.Convert.ToInt32(value, 16);
            }

            return number;
        }
        /// <summary>
        /// Same parsing as GetNumber, but returns an int, with -999 when the substring is empty.
        /// </summary>
        private int GetInteger(string hexString, int dataStartPos = 13, int numOfNibbles = -1) { 
            int value = -999;

            var stringValue = GetValue(hexString, dataStartPos, numOfNibbles);
            if (!string.IsNullOrEmpty(stringValue))
            {
                value = System.Convert.ToInt32(stringValue, 16);             
            }

            return value;
        }
        /// <summary>
        /// Reinterprets the 32 parsed bits as an IEEE single rather than converting numerically.
        /// "3F800000" = 1065353216 becomes 1.0. GetBytes and ToSingle use the same byte order, so
        /// the bits survive unchanged. The -999 empty-input value has all exponent bits set and a
        /// nonzero mantissa, so it comes out as NaN.
        /// </summary>
        private double GetFloat(string hexString, int dataStartPos = 13, int numOfNibbles = -1)
        {
            var value = GetInteger(hexString, dataStartPos, numOfNibbles);

            var floatNumberBytes = BitConverter.GetBytes(value);
            return BitConverter.ToSingle(floatNumberBytes, 0);
        }

        /// <summary>
        /// A numOfNibbles of zero or less takes everything from dataStartPos to the end. An
        /// out-of-range start, or a count past the end, returns defaultValue.
        /// </summary>
        private string GetValue(string hexString, int dataStartPos = 13, int numOfNibbles = -1, string defaultValue = "")
        {
            string s = "";

            try
            {
                if (numOfNibbles > 0)
                {
                    s = hexString.Substring(dataStartPos, numOfNibbles);
                }
                else
                {
                    s = hexString.Substring(dataStartPos);
                }
            }
            catch (Exception)
            {
                s = defaultValue;
            }

            return s;
        }

        /// <summary>
        /// Without the flag it adds the three measurement channels: percent, flow in L/min and
        /// temperature in °C. With the flag it adds only the SetPtFlow channel in L/min. The
        /// constructor calls it once each way, so calling it again would add the same keys again.
        /// </summary>
        private void SetupChannels(bool additionalForController = false)
        {
            if (additionalForController == false)
            {
                MBasicInstrumentChannel ch = new MBasicInstrumentChannel(
                    BronkhorstELFlowKey.Measure.ToString(),
                    new OwnerInfo(this),
                    Global.Physics.Physics.CategoryE.Dimensionless,
                    Global.Physics.Physics.UnitE.DimensionlessInPercent,
                    Global.Physics.Physics.UnitE.DimensionlessInPercent,
                    false
                );
                Data.Channels.Add(ch);

                ch = new MBasicInstrumentChannel(
                    BronkhorstELFlowKey.FMeasure.ToString(),
                    new OwnerInfo(this),
                    Global.Physics.Physics.CategoryE.Flow,
                    Global.Physics.Physics.UnitE.FlowInLitersPerMinute,
                    Global.Physics.Physics.UnitE.FlowInLitersPerMinute,
                    false
                );
                Data.Channels.Add(ch);

                ch = new MBasicInstrumentChannel(
                    BronkhorstELFlowKey.Temperature.ToString(),
                    new OwnerInfo(this),
                    Global.Physics.Physics.CategoryE.Temperature,
                    Global.Physics.Physics.UnitE.TemperatureInCelsius,
                    Global.Physics.Physics.UnitE.TemperatureInCelsius,
                    false
                );
                Data.Channels.Add(ch);

            }
            else
            {
                MBasicInstrumentChannel ch = new MBasicInstrumentChannel(
                    BronkhorstELFlowKey.SetPtFlow.ToString(),
                    new OwnerInfo(this),
                    Global.Physics.Physics.CategoryE.Flow,
                    Global.Physics.Physics.UnitE.FlowInLitersPerMinute,
                    Global.Physics.Physics.UnitE.FlowInLitersPerMinute,
                    false
                );
                Data.Channels.Add(ch);
            }
        }
        /// <summary>
        /// Requires a channel with this key to exist, since its UnitMachine is read from the
        /// FirstOrDefault result. Only SetPtFlow triggers a write. The SI value goes into FlowSetPt
        /// unchanged, and the FromSI result is not assigned.
        /// </summary>
        public void SendSetPt(BronkhorstELFlowKey key, double valueInSI)
        {
            var outputUnit = _data.Channels.FirstOrDefault(c => c.Key == key.ToString()).UnitMachine;
            Global.Physics.Physics.UnitMan.Instance.FromSI(valueInSI, outputUnit);

            lock (_lockObject)
            {
                switch (key)
                {
                    case BronkhorstELFlowKey.SetPtFlow:
                        FlowSetPt = valueInSI;
                        ExecuteCommand(BronkhorstElFlowCommands.SetFlow);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Each request is sent with what the call passes as 1 and 1000, and an empty reply skips
        /// that value's update. The raw value is scaled by /32000*100, so 16000 gives 50 on the
        /// percent channel.
        /// </summary>
        protected override void DoAdditionalWork()
        {
            SerialPort.Lock("ElFlow");
            try
            {
                var request = ":06800421402147";
                var request2 = ":06800421402140";

                var measuredValue = 0.0;
                var deviceMeasurementModeRequest = ":06800401200120";
                var response = SerialPort.WriteAndRead(deviceMeasurementModeRequest, ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 1, 1000, LockableSerialPort.ExceptionHandlingE.ReturnNullString);
                if (!string.IsNullOrEmpty(response))
                {
                    measuredValue = GetNumber(response, 11);
                    measuredValue = (((measuredValue / 32000.0) * 100));
                    Data.SetValueInUnitMachine(BronkhorstELFlowKey.Measure.ToString(), measuredValue);
                }
            
                // The next two replies are read from position 11 as hex floats through GetFloat
                // and stored in machine units: flow in L/min, then temperature in °C.
                response = SerialPort.WriteAndRead(request2, ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 1, 1000, LockableSerialPort.ExceptionHandlingE.ReturnNullString);
                if (!string.IsNullOrEmpty(response))
                {
                    measuredValue = GetFloat(response, 11);
                    Data.SetValueInUnitMachine(BronkhorstELFlowKey.FMeasure.ToString(), measuredValue);
                }

                response = SerialPort.WriteAndRead(request, ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 1, 1000, LockableSerialPort.ExceptionHandlingE.ReturnNullString);
                if (!string.IsNullOrEmpty(response))
                {
                    measuredValue = GetFloat(response, 11);
                    Data.SetValueInUnitMachine(BronkhorstELFlowKey.Temperature.ToString(), measuredValue);
                }

                // valueInSI starts at -999 and stays there when the setpoint reply is empty. The
                // raw reply is scaled by /32000*10, so 16000 gives 5.
                var deviceValue = -999.0;
                var deviceSPRequest = ":06800401210121";
                var valueInSI = deviceValue;
                response = SerialPort.WriteAndRead(deviceSPRequest, ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 1, 1000, LockableSerialPort.ExceptionHandlingE.ReturnNullString);
                if (!string.IsNullOrEmpty(response))
                {
                    measuredValue = GetNumber(response, 11);
                    valueInSI = (((measuredValue / 32000.0) * 10));
                }

                var flowSetptInSI = Global.Physics.Physics.UnitMan.Instance.ToSI(valueInSI, _data.GetUnitMachine(BronkhorstELFlowKey.SetPtFlow.ToString()));
                // Values of -900 or below count as "no setpoint known", which covers the MinValue
                // sentinel. Otherwise any exact mismatch with the device value re-sends the cached
                // setpoint and reads it back. For example, a cache of 5 against a device value of
                // 4.99 triggers a rewrite, and a failed first read (-999) always does.
                if (FlowSetPt > -900)
                {
                    if (FlowSetPt.CompareTo(flowSetptInSI) != 0)
                    {
                        measuredValue = deviceValue;

                        ExecuteCommand(BronkhorstElFlowCommands.SetFlow);

                        response = SerialPort.WriteAndRead(deviceSPRequest, ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 1, 1000, LockableSerialPort.ExceptionHandlingE.ReturnNullString);
                        if (!string.IsNullOrEmpty(response))
                        {
                            measuredValue = GetNumber(response, 11);
                            measuredValue = (((measuredValue / 32000.0) * 10));
                        }

                        // A failed read-back leaves -999 here, and that value is what gets stored
                        // on the SetPtFlow channel below.
                        valueInSI = measuredValue;
                    }
                }

                _data.SetValueInUnitMachine(BronkhorstELFlowKey.SetPtFlow.ToString(), valueInSI);
            }
            finally
            {
                // Also when a reply that is no hex number makes the conversion throw.
                SerialPort.Unlock("ElFlow");
            }
        }
        /// <summary>
        /// Holds the serial lock across the write so the value sent and the ForceRead flag are set
        /// together. Exceptions are swallowed, so Unlock always runs. The bool from WriteSetPoint
        /// is not used.
        /// </summary>
        public void ExecuteCommand(BronkhorstElFlowCommands command)
        {
            var request = string.Empty;

            SerialPort.Lock("DoAdditionalWork");
            try
            {
                switch (command)
                {
                    case BronkhorstElFlowCommands.SetFlow:
                        WriteSetPoint(FlowSetPt);
                        ForceRead = true;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {
            }
            SerialPort.Unlock("DoAdditionalWork");
        }

        /// <summary>
        /// Scales L/min by *32000/10 and clamps to 0–32000 before formatting as four uppercase hex
        /// digits. For example, 2.5 gives 8000 and "1F40", while 12 gives 38400, which is clamped
        /// to 32000 and sent as "7D00". It returns true only when the reply contains the expected
        /// header.
        /// </summary>
        private bool WriteSetPoint(double valueInLPerMin)
        {
            bool result = false;
            
            SerialPort.Lock("ElFlow");

            var headerRequest = ":0680010121";
            var headerResponse = ":0480000005";
            var deviceValue = (((valueInLPerMin) * 32000.0) / 10.0);
            if (deviceValue > 32000.0)
            {
                deviceValue = 32000.0;
            }
            if (deviceValue < 0.0)
            {
                deviceValue = 0.0;
            }

            
            var request = headerRequest + ((int)Math.Round(deviceValue)).ToString("X4");
            var response = SerialPort.WriteAndRead(request, ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 1, 1000, LockableSerialPort.ExceptionHandlingE.ReturnNullString);
            if (!string.IsNullOrEmpty(response))
            {
                if (response.Contains(headerResponse))
                {
                    result = true;

                    // The clamped value is stored back, so a request of 12 shows as 10 on the
                    // SetPtFlow channel. On failure the channel is left untouched.
                    var physValue_SI = (((deviceValue) / 32000.0) * 10);

                    Data.SetValueInUnitMachine(BronkhorstELFlowKey.SetPtFlow.ToString(), physValue_SI);
                }
            }

            SerialPort.Unlock("ElFlow");

            return result;
        }

        #region Profiler

        protected override void Profiler_RegisterProperties()
        {
        }

        /// <summary>
        /// Reads the step's Temperature and Status properties. If Status is not Completed, it
        /// converts the Temperature value from Celsius to SI and uses it as the new FlowSetPt. It
        /// then writes it and runs one poll cycle at once, so the channels reflect the new value
        /// without waiting. It returns true in every case.
        /// </summary>
        public override bool Profiler_NotificationReceived(
            Record<PropertyWithLanguage<PropertyKeysE>> setPoint,
            int index,
            Step step)
        {
            var keys = new List<Enum> { PropertyKeysE.Temperature, PropertyKeysE.Status };
            var records = step.Record.GetProperties(keys);
            if ((StatusE)records[PropertyKeysE.Status].Value != StatusE.Completed)
            {
                FlowSetPt = Global.Physics.Physics.UnitMan.Instance.ToSI((double)records[PropertyKeysE.Temperature].Value, Global.Physics.Physics.UnitE.TemperatureInCelsius);

                ExecuteCommand(BronkhorstElFlowCommands.SetFlow);
                DoAdditionalWork();
            }

            return true;
        }

        #endregion

        #region Tree

        /// <summary>
        /// Builds the instrument menu tree. ShowFullMenuTree decides whether unit-setting entries
        /// are enabled or only disabled. The Data and Language branches are hidden when their own
        /// beta flag is true. All unit, language, tool and help leaves are created hidden. The
        /// Commands node is disabled while its Reboot child is enabled.
        /// </summary>
        private PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> CreateTree()
        {
            var notVisible = PCLTools.Navigation.NaviItemBase.ActivationE.Hidden;
            var visibleExecuteable = PCLTools.Navigation.NaviItemBase.ActivationE.Enabled;
            var notExecuteable = PCLTools.Navigation.NaviItemBase.ActivationE.Disabled;

            var activationForUnitSettings = Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree ? visibleExecuteable : notExecuteable;
            var tree = new PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase>(new NaviItem("root"));

            var sessionNavi = tree.AddChild(new NaviItem("Session"));
            sessionNavi.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad));
            sessionNavi.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave));
            sessionNavi.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect));

            var dataNavi = tree.AddChild(new NaviItem("Data", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? notVisible : activationForUnitSettings));
            var averagingNavi = dataNavi.AddChild(new NaviItem("Average and stddev", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? notVisible : activationForUnitSettings));
            averagingNavi.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev));
            averagingNavi.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev));
            averagingNavi.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev));
            averagingNavi.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev));
            averagingNavi.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev));
            averagingNavi.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev));
            averagingNavi.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev));

            var commandsNavi = tree.AddChild(new NaviItem("Commands", notExecuteable));
            commandsNavi.AddChild(new NaviItem("Reboot", NaviItem.ReasonE.OnReboot, visibleExecuteable, null));
            commandsNavi.AddChild(new NaviItem("Automatic mirrorcheck on", NaviItem.ReasonE.OnAmcOn, notVisible));
            commandsNavi.AddChild(new NaviItem("Automatic mirrorcheck off", NaviItem.ReasonE.OnAmcOff, notVisible));
            

            var settingsNavi = tree.AddChild(new NaviItem("Settings"));
            settingsNavi.AddChild(new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon, activationForUnitSettings, null));

            var unitsNavi = settingsNavi.AddChild(new NaviItem("Units", notVisible));
            var pressNavi = unitsNavi.AddChild(new NaviItem("Pressure", notVisible));
            pressNavi.AddChild(new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, notVisible, Global.Physics.Physics.UnitE.PressureInPascal));
            pressNavi.AddChild(new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, notVisible, Global.Physics.Physics.UnitE.PressureInHectoPascal));
            pressNavi.AddChild(new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, notVisible, Global.Physics.Physics.UnitE.PressureInMilliBar));
            pressNavi.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, notVisible, Global.Physics.Physics.UnitE.PressureInBar));
            pressNavi.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, notVisible, Global.Physics.Physics.UnitE.PressureInPsia));
            var flowNavi = unitsNavi.AddChild(new NaviItem("Flow", notVisible));
            flowNavi.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, notVisible, Global.Physics.Physics.UnitE.FlowInLitersPerMinute));
            flowNavi.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, notVisible, Global.Physics.Physics.UnitE.FlowInLitersPerHour));
            var temperatureNavi = unitsNavi.AddChild(new NaviItem("Temperature", notVisible));
            temperatureNavi.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, notVisible, Global.Physics.Physics.UnitE.TemperatureInCelsius));
            temperatureNavi.AddChild(new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, notVisible, Global.Physics.Physics.UnitE.TemperatureInKelvin));
            temperatureNavi.AddChild(new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, notVisible, Global.Physics.Physics.UnitE.TemperatureInFahrenheit));
            var absHumidityNavi = unitsNavi.AddChild(new NaviItem("Absolute humidity", notVisible));
            absHumidityNavi.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, notVisible, Global.Physics.Physics.UnitE.AbsHumidityInGrammPerLiter));
            absHumidityNavi.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, notVisible, Global.Physics.Physics.UnitE.AbsHumidityInGrammPerMeters3));
            absHumidityNavi.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, notVisible, Global.Physics.Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));

            var languageNavi = settingsNavi.AddChild(new NaviItem("Language", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport ? notVisible : activationForUnitSettings));
            languageNavi.AddChild(new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, notVisible, "Development"));
            languageNavi.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, notVisible, "English"));
            languageNavi.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, notVisible, "German"));
            languageNavi.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, notVisible, "French"));

            settingsNavi.AddChild(new NaviItem("Set coefficients", NaviItem.ReasonE.OnSetCoefficients, notExecuteable, null));

            var toolsNavi = tree.AddChild(new NaviItem("Tools"));
            toolsNavi.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, notVisible));

            var aboutNavi = tree.AddChild(new NaviItem("About"));
            aboutNavi.AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp, notVisible));

            return tree;
        }

        private void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
        {
        }
        /// <summary>
        /// Appends the send terminator and writes without waiting for a reply, under its own lock
        /// label.
        /// </summary>
        private void SendCommand(string command)
        {
            SerialPort.Lock("SendCommand");
            SerialPort.Write(command + ConcreteComm.Communication.TerminatorSend);
            SerialPort.Unlock("SendCommand");
        }
        #endregion
    }
}
