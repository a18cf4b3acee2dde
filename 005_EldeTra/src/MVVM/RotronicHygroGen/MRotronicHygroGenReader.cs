/*
 * Connects over TCP to an instrument that reports and accepts humidity and temperature set points,
 * reads its values into sixteen data channels, and writes new set points back. CreateObject runs
 * the private constructor. The constructor adds the channels, connects with a three-second timeout
 * and may read the serials. On any failure it marks the reader Invalid, so the factory returns
 * null. Only a working reader gets its profiler data initialized and, where a main window exists,
 * its menu and controls. DoAdditionalWork sends one query per channel and stores each reply in
 * machine units. Set points arrive in SI through SendSetPt, directly or from profiler steps, are
 * converted to machine units, and are sent by SetControl, SetHumidity or SetTemperature, which
 * remember the last value and write under a lock shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.lib;
using EldeTra.lib.PropertyCollection;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using EldeTra.MVVM.Profiler;
using EldeTra.MVVM.RotronicHygroGen;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Communication.Network;
using DRASATIX.WPF.Tools.Physics;
using NLog;
using PCLTools.Navigation;

namespace EldeTra.MVVM.RotronicHygroGen
{
    public class MRotronicHygroGenReader : MBasicInstrumentReaderWithProfiler, IProfiler
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static, so every reader of this class uses the same lock object. SendSetPt holds it
        /// while calling a setter that locks it again. Monitor locks are re-entrant, so the same
        /// thread does not block itself there.
        /// </summary>
        private static object _lockObject = new object();
        /// <summary>
        /// Created only after the configured address parses; it stays null when it does not.
        /// </summary>
        private SynchronousSocketClient _client;
        /// <summary>
        /// Last control value in machine units. It stays null until a first value arrives, and a
        /// setter call without an argument resends it.
        /// </summary>
        private double? _controlInUnitMachine;
        private double? _humidityInUnitMachine;
        private double? _temperatureInUnitMachine;
        /// <summary>
        /// Replaced by the factory argument in the constructor.
        /// </summary>
        private ProfilerModeE _profilerMode = ProfilerModeE.ThreeChannels;

        public enum ProfilerModeE
        {
            TwoChannels,
            ThreeChannels,
            FourChannels
        }

        public double ControlInstrumentSetPt { get; private set; } = double.MinValue;
        public double HumidityInstrumentSetPtInSI { get; private set; } = double.MinValue;
        public double TemperatureInstrumentSetPt { get; private set; } = double.MinValue;

        /// <summary>
        /// The constructor is private, so this factory is the way to get a reader. A null result
        /// means the address, the connection or the serial query failed.
        /// </summary>
        public static MRotronicHygroGenReader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode, ProfilerModeE profilerMode)
        {
            MRotronicHygroGenReader reader = new MRotronicHygroGenReader(iosp, data, debugMode,profilerMode);
            // The constructor may already have set Invalid; only a reader still in Undefined is
            // promoted, so callers get either a ready reader or null.
            if (reader.State == StateE.Undefined)
            {
                reader.State = StateE.Ready;
            }
            return reader.State != StateE.Ready ? null : reader;
        }

        private MRotronicHygroGenReader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode, ProfilerModeE profilerMode)
            : base(iosp, data, debugMode, true, false)
        {
            // The constructor reads the IP address, port and configured serial from this object.
            var eth = iosp.Communication as EthernetCommunication;
            _profilerMode = profilerMode;
            // set data template
            data.Channels.Add(new MBasicInstrumentChannel(RotronicHygroGenKey.Temperature.ToString(), new OwnerInfo(this)
                , Physics.CategoryE.Temperature
                , Physics.UnitE.TemperatureInCelsius
                , Physics.UnitE.TemperatureInCelsius
                , false));
            // Each channel key is the enum name as text. DoAdditionalWork and the setters find
            // channels by that same text, so renaming an enum member or dropping a channel here
            // breaks those lookups. SetHumidity and SetTemperature read Factor from the SetPtRH
            // and SetPtTemperature channels and rely on them being present.
            data.Channels.Add(new MBasicInstrumentChannel(RotronicHygroGenKey.SetPtTemperature.ToString(), new OwnerInfo(this)
                , Physics.CategoryE.Temperature
                , Physics.UnitE.TemperatureInCelsius
                , Physics.UnitE.TemperatureInCelsius
                , false));
       
            data.Channels.Add(new MBasicInstrumentChannel(RotronicHygroGenKey.TemperatureReference.ToString(), new OwnerInfo(this)
                , Physics.CategoryE.Temperature
                , Physics.UnitE.TemperatureInCelsius
                , Physics.UnitE.TemperatureInCelsius
                , false));
            // The stable flags hold 0 or 1 as dimensionless values; DoAdditionalWork maps the
            // device's text reply to those numbers.
            data.Channels.Add(new MBasicInstrumentChannel(RotronicHygroGenKey.TemperatureStable.ToString(), new OwnerInfo(this)
                , Physics.CategoryE.Dimensionless
                , Physics.UnitE.DimensionlessWithNoFactor
                , Physics.UnitE.DimensionlessWithNoFactor
                , false));
            data.Channels.Add(new MBasicInstrumentChannel(RotronicHygroGenKey.RH.ToString(), new OwnerInfo(this)
                , Physics.CategoryE.Dimensionless
                ,Physics.UnitE.DimensionlessInPercent
                ,Physics.UnitE.DimensionlessInPercent
                , false));
            data.Channels.Add(new MBasicInstrumentChannel(RotronicHygroGenKey.SetPtRH.ToString(), new OwnerInfo(this)
                , Physics.CategoryE.Dimensionless
                ,Physics.UnitE.DimensionlessInPercent
                ,Physics.UnitE.DimensionlessInPercent
                , false));
            data.Channels.Add(new MBasicInstrumentChannel(RotronicHygroGenKey.RHReference.ToString(), new OwnerInfo(this)
                , Physics.CategoryE.Dimensionless
                ,Physics.UnitE.DimensionlessInPercent
                ,Physics.UnitE.DimensionlessInPercent
                , false));
            data.Channels.Add(new MBasicInstrumentChannel(RotronicHygroGenKey.RHStable.ToString(), new OwnerInfo(this)
                , Physics.CategoryE.Dimensionless
                ,Physics.UnitE.DimensionlessWithNoFactor
                ,Physics.UnitE.DimensionlessWithNoFactor
                , false));
            data.Channels.Add(new MBasicInstrumentChannel(RotronicHygroGenKey.WaterLevel.ToString(), new OwnerInfo(this)
                , Physics.CategoryE.Dimensionless
                ,Physics.UnitE.DimensionlessInPercent
                ,Physics.UnitE.DimensionlessInPercent
                , false));
            // The six external reference channels are added in the same order in which
            // DoAdditionalWork queries them.
            data.Channels.Add(new MBasicInstrumentChannel(RotronicHygroGenKey.ExternalReferenceTemperature.ToString(), new OwnerInfo(this)
                , Physics.CategoryE.Temperature
                , Physics.UnitE.TemperatureInCelsius
                , Physics.UnitE.TemperatureInCelsius
                , false));
            data.Channels.Add(new MBasicInstrumentChannel(RotronicHygroGenKey.ExternalReferenceDewpoint.ToString(), new OwnerInfo(this)
                , Physics.CategoryE.Temperature
                , Physics.UnitE.TemperatureInCelsius
                , Physics.UnitE.TemperatureInCelsius
                , false));
            data.Channels.Add(new MBasicInstrumentChannel(RotronicHygroGenKey.ExternalReferenceDewpointCorrection.ToString(), new OwnerInfo(this)
                , Physics.CategoryE.Temperature
                , Physics.UnitE.TemperatureInCelsius
                , Physics.UnitE.TemperatureInCelsius
                , false));
            data.Channels.Add(new MBasicInstrumentChannel(RotronicHygroGenKey.ExternalReferenceFrostpoint.ToString(), new OwnerInfo(this)
                , Physics.CategoryE.Temperature
                , Physics.UnitE.TemperatureInCelsius
                , Physics.UnitE.TemperatureInCelsius
                , false));
            
            data.Channels.Add(new MBasicInstrumentChannel(RotronicHygroGenKey.ExternalReferenceRH.ToString(), new OwnerInfo(this)
                , Physics.CategoryE.Dimensionless
                ,Physics.UnitE.DimensionlessInPercent
                ,Physics.UnitE.DimensionlessInPercent
                , false));
            data.Channels.Add(new MBasicInstrumentChannel(RotronicHygroGenKey.ExternalReferenceStable.ToString(), new OwnerInfo(this)
                , Physics.CategoryE.Dimensionless
                ,Physics.UnitE.DimensionlessWithNoFactor
                ,Physics.UnitE.DimensionlessWithNoFactor
                , false));
            data.Channels.Add(new MBasicInstrumentChannel(RotronicHygroGenKey.ProgramRun.ToString(), new OwnerInfo(this)
                , Physics.CategoryE.Dimensionless
                ,Physics.UnitE.DimensionlessWithNoFactor
                ,Physics.UnitE.DimensionlessWithNoFactor
                , false));
            
            // The address must be a literal IP. A host name fails TryParse and is reported as a
            // connection error without any socket being opened.
            bool done = IPAddress.TryParse(eth.IpAddress, out IPAddress ip);
            if (!done)
            {
                // done stays false, so the socket and serial steps are skipped and the reader is
                // marked Invalid below.
                ShowConnectionError(eth);
            }
            // Create socket and open connection.
            if (done)
            {
                _client = new SynchronousSocketClient();
                // Connect gets the address string and port. When it fails within the 3-second
                // timeout, done turns false and the same error path runs.
                done = _client.Connect(eth.IpAddress, eth.Port, connectTimeOut: new TimeSpan(0, 0, 3));
                if (!done)
                {
                    ShowConnectionError(eth);
                }
            }

            // Read serial
            // If reading fails for whatever reason -> invalid
            if (done && eth.Serial.CompareTo("Serial?") == 0)
            {
                // Read system serial
                string readBuffer = "";
                // The device is asked for its serial only when the configured serial is the
                // literal "Serial?". Any other configured serial is kept as it is.
                done = _client.SendAndReceive("HC2Serial?" + ConcreteComm.Communication.TerminatorSend, ref readBuffer);
                if (done && !string.IsNullOrEmpty(readBuffer))
                {
                    // Match returns the first match, which starts at the beginning of the reply,
                    // so m.Value holds the digits at its start. For example, "12345" followed by a
                    // line break gives "12345".
                    Regex r = new Regex(@"(?<serial>\d*)");
                    Match m = r.Match(readBuffer);
                    if (m.Success)
                    {
                        ConcreteComm.Serial = m.Value;
                    }
                }

                // Read controller serial
                done = _client.SendAndReceive("ControllerSerial?" + ConcreteComm.Communication.TerminatorSend, ref readBuffer);
                if (done && !string.IsNullOrEmpty(readBuffer))
                {
                    Regex r = new Regex(@"(?<serial>\d*)");
                    Match m = r.Match(readBuffer);
                    if (m.Success)
                    {
                        // The controller serial is appended after a hyphen, so system "1234" and
                        // controller "5678" become "1234-5678".
                        ConcreteComm.Serial = ConcreteComm.Serial + "-" + m.Value;
                    }
                }
            }

            // mark reader as invalid if connecting or reading failed
            if (!done)
            {
                // Returning here skips PData.Initialize and the views, and CreateObject then hands
                // back null.
                State = StateE.Invalid;
                return;
            }

            // Profiler data is set up only for a reader that connected and passed the serial step.
            PData.Initialize();

            // The menu and controls are added only after a successful connection, so an invalid
            // reader never shows them; and only where the program's main window is.
            if (Core.Controller.Instance.HasMainWindow)
            {
                AddViews();
            }
        }

        private void AddViews()
        {
            // The menu gets the tree from CreateTree and PostActionHandler as its callback. It is
            // added to Section3 before the control view, so it comes first in that section.
            UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentMenu(UC, this, CreateTree(), null, PostActionHandler));

            // add rotronic hyro gen controls to contents of instrument
            UC.AddContent(InstrumentView.ContentSection.Section3, new VRotronicHygroGenControl(new VMRotronicHygroGenControl(this)));
        }

        /// <summary>
        /// The error is logged, and shown in a dialog where the main window is (a method of its own,
        /// so a failed connection also ends where WPF is absent).
        /// </summary>
        private static void ShowConnectionError(EthernetCommunication eth)
        {
            string message = "Could not connect to ethernet device (" + eth.IpAddress + "/ " + eth.Port + "). Please check ip/port and reconnect.";
            Logger.Error(message);
            // Without a main window the error is only logged, so no dialog is opened.
            if (Core.Controller.Instance.HasMainWindow)
            {
                ShowConnectionErrorDialog(message);
            }
        }

        private static void ShowConnectionErrorDialog(string message)
        {
            MessageBox.Show(message, "HygroGen - Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public IProfilerData PData { get; set; } = new ProfilerDataRotronicHygroGen();

        /// <summary>
        /// Entry point for set points given in SI units. Only SetPtControl, SetPtRH and
        /// SetPtTemperature are handled. Any other key falls through the switch, and nothing is
        /// sent. The unit conversion runs before the lock is taken.
        /// </summary>
        public void SendSetPt(RotronicHygroGenKey key, double valueInSI)
        {
            // get machine unit of the channel; the control set point has none, its value is a
            // dimensionless 0 (off) or 1 (on)
            Physics.UnitE machineUnit = _data.Channels.FirstOrDefault(c => c.Key == key.ToString())?.UnitMachine ?? Physics.UnitE.DimensionlessWithNoFactor;

            // convert new setpoint into machine unit
            double setPtInSelectedUnit = Physics.UnitMan.Instance.FromSI(valueInSI, machineUnit);

            // The lock keeps a set-point write from interleaving with another writer's send on the
            // same socket.
            lock (_lockObject)
            {
                switch (key)
                {
                    case RotronicHygroGenKey.SetPtControl:
                        SetControl(setPtInSelectedUnit);
                        break;
                    case RotronicHygroGenKey.SetPtRH:
                        SetHumidity(setPtInSelectedUnit);
                        break;
                    case RotronicHygroGenKey.SetPtTemperature:
                        SetTemperature(setPtInSelectedUnit);
                        break;
                }
            }
        }

        /// <summary>
        /// Ends the reading cycle, then closes the reader's socket.
        /// </summary>
        public override void Stop()
        {
            base.Stop();
            // _client is still null when the address did not parse, so this check keeps Stop from
            // throwing for such a reader.
            if (_client != null)
            {
                _client.Close();
            }
        }

        protected override void DoAdditionalWork()
        {
            // When the socket is not connected, nothing is queried and every channel keeps its
            // last value.
            if (_client.IsConnected)
            {
                string line = "";

                // rotronic communication
                ConcreteComm.Communication.TerminatorSend = "\r\n";
                if (_client.SendAndReceive("Temp?" + ConcreteComm.Communication.TerminatorSend, ref line))
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        _data.SetValueInUnitMachine(RotronicHygroGenKey.Temperature.ToString(), ToDouble(line.Trim()));
                    }
                }
                if (_client.SendAndReceive("TempSP?" + ConcreteComm.Communication.TerminatorSend, ref line))
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        _data.SetValueInUnitMachine(RotronicHygroGenKey.SetPtTemperature.ToString(), ToDouble(line.Trim()));
                    }
                }
                if (_client.SendAndReceive("TempRef?" + ConcreteComm.Communication.TerminatorSend, ref line))
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        _data.SetValueInUnitMachine(RotronicHygroGenKey.TemperatureReference.ToString(), ToDouble(line.Trim()));
                    }
                }
                if (_client.SendAndReceive("TempStable?" + ConcreteComm.Communication.TerminatorSend, ref line))
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        // Any reply containing "false" in any letter case becomes 0, and every
                        // other non-empty reply becomes 1. "False" gives 0, while "True" or any
                        // unexpected text gives 1. RHStable and ExternalReferenceStable use the
                        // same rule.
                        _data.SetValueInUnitMachine(RotronicHygroGenKey.TemperatureStable.ToString(), line.Trim().ToLower().Contains("false") ? 0 : 1);
                    }
                }
                if (_client.SendAndReceive("RH?" + ConcreteComm.Communication.TerminatorSend, ref line))
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        _data.SetValueInUnitMachine(RotronicHygroGenKey.RH.ToString(), ToDouble(line.Trim()));
                    }
                }
                if (_client.SendAndReceive("RHSP?" + ConcreteComm.Communication.TerminatorSend, ref line))
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        _data.SetValueInUnitMachine(RotronicHygroGenKey.SetPtRH.ToString(), ToDouble(line.Trim()));
                    }
                }
                if (_client.SendAndReceive("RHRef?" + ConcreteComm.Communication.TerminatorSend, ref line))
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        _data.SetValueInUnitMachine(RotronicHygroGenKey.RHReference.ToString(), ToDouble(line.Trim()));
                    }
                }
                if (_client.SendAndReceive("RHStable?" + ConcreteComm.Communication.TerminatorSend, ref line))
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        _data.SetValueInUnitMachine(RotronicHygroGenKey.RHStable.ToString(), line.Trim().ToLower().Contains("false") ? 0 : 1);
                    }
                }
                if (_client.SendAndReceive("WaterLevel?" + ConcreteComm.Communication.TerminatorSend, ref line))
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        _data.SetValueInUnitMachine(RotronicHygroGenKey.WaterLevel.ToString(), ToDouble(line.Trim()));
                    }
                }
                // The external reference block fills the ExternalReference channels. Each one is
                // updated only when its own reply arrives.
                if (_client.SendAndReceive("ExtRefTemp?" + ConcreteComm.Communication.TerminatorSend, ref line))
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        _data.SetValueInUnitMachine(RotronicHygroGenKey.ExternalReferenceTemperature.ToString(), ToDouble(line.Trim()));
                    }
                }
                if (_client.SendAndReceive("ExtRefDP?" + ConcreteComm.Communication.TerminatorSend, ref line))
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        _data.SetValueInUnitMachine(RotronicHygroGenKey.ExternalReferenceDewpoint.ToString(), ToDouble(line.Trim()));
                    }
                }
                if (_client.SendAndReceive("ExtRefDPCorr?" + ConcreteComm.Communication.TerminatorSend, ref line))
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        _data.SetValueInUnitMachine(RotronicHygroGenKey.ExternalReferenceDewpointCorrection.ToString(), ToDouble(line.Trim()));
                    }
                }
                if (_client.SendAndReceive("ExtRefFP?" + ConcreteComm.Communication.TerminatorSend, ref line))
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        _data.SetValueInUnitMachine(RotronicHygroGenKey.ExternalReferenceFrostpoint.ToString(), ToDouble(line.Trim()));
                    }
                }
                if (_client.SendAndReceive("ExtRefRH?" + ConcreteComm.Communication.TerminatorSend, ref line))
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        _data.SetValueInUnitMachine(RotronicHygroGenKey.ExternalReferenceRH.ToString(), ToDouble(line.Trim()));
                    }
                }
                if (_client.SendAndReceive("ExtRefStable?" + ConcreteComm.Communication.TerminatorSend, ref line))
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        _data.SetValueInUnitMachine(RotronicHygroGenKey.ExternalReferenceStable.ToString(), line.Trim().ToLower().Contains("false") ? 0 : 1);
                    }
                }
                if (_client.SendAndReceive("ProgramRun?" + ConcreteComm.Communication.TerminatorSend, ref line))
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        _data.SetValueInUnitMachine(RotronicHygroGenKey.ProgramRun.ToString(), ToDouble(line.Trim()));
                    }
                }
            }
        }

        /// <summary>
        /// Parses with en-US rules and falls back to defaultValue, -999 unless a caller passes
        /// another. "1,234.5" gives 1234.5 because thousands separators are allowed. "abc" or an
        /// empty string gives -999.
        /// </summary>
        public double ToDouble(string data, double defaultValue = -999)
        {
            if (double.TryParse(data, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CreateSpecificCulture("en-US"), out double result))
            {
                // The string is checked and read with en-US rules, so "12.5" parses as 12.5 even
                // on a machine whose culture uses a comma.
                return double.Parse(data, CultureInfo.CreateSpecificCulture("en-US"));
            }
            else
            {
                return defaultValue;
            }
        }
        /// <summary>
        /// With no argument, the last stored control value is resent. If none was ever given,
        /// nothing is sent. The reply in answer is not inspected. The value is formatted with en-US
        /// rules, so 1 is sent as ":SETCTRL=1".
        /// </summary>
        public void SetControl(double? controlInUnitMachine = null)
        {
            // A null argument keeps the previous value instead of clearing it.
            _controlInUnitMachine = controlInUnitMachine ?? _controlInUnitMachine;

            if (!_controlInUnitMachine.HasValue)
            {
                return;
            }

            lock (_lockObject)
            {
                // Written through the socket, as the other setters are.
                string answer = "";
                _client.SendAndReceive(":SETCTRL=" + Convert.ToString(_controlInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")) + ConcreteComm.Communication.TerminatorSend, ref answer);
            }
        }

        /// <summary>
        /// Works like SetControl, but the stored value is first multiplied by the SetPtRH channel's
        /// Factor. With a Factor of 1, a value of 45.5 is sent as "RHSP=45.5", with a dot whatever
        /// the machine culture.
        /// </summary>
        public void SetHumidity(double? humidityInUnitMachine = null)
        {
            _humidityInUnitMachine = humidityInUnitMachine ?? _humidityInUnitMachine;

            if (!_humidityInUnitMachine.HasValue)
            {
                return;
            }
            lock (_lockObject)
            {
                // The SetPtRH channel is looked up by key at every call, so the current Factor is
                // used.
                double factor = _data.Channels.FirstOrDefault(c => c.Key == RotronicHygroGenKey.SetPtRH.ToString()).Factor;
                double target = _humidityInUnitMachine.Value * factor;
                string answer = "";
                _client.SendAndReceive("RHSP=" + Convert.ToString(target, CultureInfo.CreateSpecificCulture("en-US")) + ConcreteComm.Communication.TerminatorSend, ref answer);
            }
        }

        /// <summary>
        /// Same pattern as SetHumidity, using the SetPtTemperature channel's Factor and the
        /// "TempSP=" command.
        /// </summary>
        public void SetTemperature(double? temperatureInUnitMachine = null)
        {
            // The HasValue test has the same effect as ??: a null argument keeps the stored
            // temperature.
            _temperatureInUnitMachine = temperatureInUnitMachine.HasValue ? temperatureInUnitMachine : _temperatureInUnitMachine;

            if (!_temperatureInUnitMachine.HasValue)
            {
                return;
            }

            lock (_lockObject)
            {
                double factor = _data.Channels.FirstOrDefault(c => c.Key == RotronicHygroGenKey.SetPtTemperature.ToString()).Factor;
                double target = _temperatureInUnitMachine.Value * factor;
                string answer = "";
                // With Factor 1, a stored 23.5 is sent as "TempSP=23.5".
                _client.SendAndReceive("TempSP=" + Convert.ToString(target, CultureInfo.CreateSpecificCulture("en-US")) + ConcreteComm.Communication.TerminatorSend, ref answer);
            }
        }

        protected override void Profiler_RegisterProperties()
        {
        }

        /// <summary>
        /// Reads humidity, temperature and status from the step's record. Humidity is converted
        /// from percent and temperature from Celsius into SI. SendSetPt then converts them into the
        /// channels' machine units, so the device receives the profile values in its own units. The
        /// result is true in every case.
        /// </summary>
        public override bool Profiler_NotificationReceived(Record<PropertyWithLanguage<PropertyKeysE>> setPoint, int index, Step step)
        {
            // updating humidity profiler curve if new value is available
            List<Enum> setPtKeys = new List<Enum>
            {
                PropertyKeysE.Humidity,
                PropertyKeysE.Temperature,
                PropertyKeysE.Status,
            };

            // The lookups below expect all three keys in the result. A missing key throws
            // KeyNotFoundException. The (double) casts need each value boxed as a double, or they
            // throw InvalidCastException.
            Dictionary<Enum, IObservableProperty> resultProperties = step.Record.GetProperties(setPtKeys);

            // controls stop updating after step is completed
            if ((StatusE)resultProperties[PropertyKeysE.Status].Value != StatusE.Completed)
            {
                // Humidity is sent before temperature. Each SendSetPt call takes the lock
                // separately, so another writer may send between the two.
                SendSetPt(RotronicHygroGenKey.SetPtRH, Physics.UnitMan.Instance.ToSI((double)resultProperties[PropertyKeysE.Humidity].Value, Physics.UnitE.DimensionlessInPercent));
                SendSetPt(RotronicHygroGenKey.SetPtTemperature, Physics.UnitMan.Instance.ToSI((double)resultProperties[PropertyKeysE.Temperature].Value, Physics.UnitE.TemperatureInCelsius));
            }

            return true;
        }
        /// <summary>
        /// Builds the instrument menu. Items are shown or hidden from feature flags read here, so a
        /// flag change shows up only in a tree built after it.
        /// </summary>
        private TreeNode<NaviItemBase> CreateTree()
        {
            NaviItemBase.ActivationE show = NaviItemBase.ActivationE.Enabled;
            // joker is Enabled, the same as show; it marks items that are enabled whatever the
            // flags say.
            NaviItemBase.ActivationE joker = NaviItemBase.ActivationE.Enabled;
            NaviItemBase.ActivationE hide = NaviItemBase.ActivationE.Hidden;
            // activatedHide is the fallback for flagged items. They stay hidden unless the
            // ShowFullMenuTree beta flag is on, in which case they are enabled.
            NaviItemBase.ActivationE activatedHide = Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree ? joker : hide;

            TreeNode<NaviItemBase> root = new TreeNode<NaviItemBase>(new NaviItem("root"));

            #region SessionT
            TreeNode<NaviItemBase> session = root.AddChild(new NaviItem("Session"));
            // This reader is passed as the item's payload, alongside the OnChangeLabel reason.
            session.AddChild(new NaviItem("Change label", NaviItem.ReasonE.OnChangeLabel, joker, this));
            session.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad));
            session.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave));
            session.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect));
            #endregion SessionT

            #region DataT
            // The Data branch is shown when EnableAverageAndStdDevClearing is on. Otherwise it
            // follows activatedHide, as does its "Average and stddev" child.
            var data = root.AddChild(new NaviItem("Data", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? show : activatedHide));
            {
                var stdDevDeterminationModeMain = data.AddChild(new NaviItem("Average and stddev", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? show : activatedHide));
                stdDevDeterminationModeMain.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev));
                stdDevDeterminationModeMain.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev));
                stdDevDeterminationModeMain.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev));
                stdDevDeterminationModeMain.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev));
                stdDevDeterminationModeMain.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev));
                stdDevDeterminationModeMain.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev));
                stdDevDeterminationModeMain.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev));
            }
            #endregion DataT

            #region Settings
            var settings = root.AddChild(new NaviItem("Settings"));

            // Common settings have no flag of their own, so they appear only with the full menu
            // tree.
            var settingsCommon = settings.AddChild(new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon, activatedHide));

            var units = settings.AddChild(new NaviItem("Units"));
            {
                var pressureMain = units.AddChild(new NaviItem("Pressure"));
                {
                    // Each unit item carries its UnitE as payload with the OnUnitChanged reason,
                    // so one handler serves every unit choice.
                    pressureMain.AddChild(new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, show, Physics.UnitE.PressureInPascal));
                    pressureMain.AddChild(new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, show, Physics.UnitE.PressureInHectoPascal));
                    pressureMain.AddChild(new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, show, Physics.UnitE.PressureInMilliBar));
                    pressureMain.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, show, Physics.UnitE.PressureInBar));
                    pressureMain.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, show, Physics.UnitE.PressureInPsia));
                }

                var flowMain = units.AddChild(new NaviItem("Flow"));
                {
                    flowMain.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, show, Physics.UnitE.FlowInLitersPerMinute));
                    flowMain.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, show, Physics.UnitE.FlowInLitersPerHour));

                }

                var temperatureMain = units.AddChild(new NaviItem("Temperature"));
                {
                    temperatureMain.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, show, Physics.UnitE.TemperatureInCelsius));
                    temperatureMain.AddChild(new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, show, Physics.UnitE.TemperatureInKelvin));
                    temperatureMain.AddChild(new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, show, Physics.UnitE.TemperatureInFahrenheit));
                }

                var absoluteHumidityMain = units.AddChild(new NaviItem("Absolute humidity"));
                {
                    absoluteHumidityMain.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, show, Physics.UnitE.AbsHumidityInGrammPerLiter));
                    absoluteHumidityMain.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, show, Physics.UnitE.AbsHumidityInGrammPerMeters3));
                    absoluteHumidityMain.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, show, Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));
                }
            }

            // The Language branch follows EnableLanguageSupport, with activatedHide as the
            // fallback.
            var languages = settings.AddChild(new NaviItem("Language", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport ? show : activatedHide));

            // The payload string equals the label shown to the user.
            languages.AddChild(new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, show, "Development"));
            languages.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, show, "English"));
            languages.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, show, "German"));
            languages.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, show, "French"));
            #endregion Settings

            #region Tools
            TreeNode<NaviItemBase> tools = root.AddChild(new NaviItem("Tools"));
            // MiniTerm is enabled regardless of any flag.
            tools.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, joker));
            #endregion Tools

            #region MoreT
            // The top item is labelled "About" and holds only Help.
            TreeNode<NaviItemBase> more = root.AddChild(new NaviItem("About"));
            more.AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp, joker));
            #endregion MoreT

            // The root's children are Session, Data, Settings, Tools and About, in that order.
            return root;
        }
        
        private void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
        {
        }
    }
}
