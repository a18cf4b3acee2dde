/*
 * Drives a climate chamber over a serial link. The constructor reopens the port with odd parity
 * and registers four channels: actual and set temperature, and actual and set relative humidity.
 * Where a main window exists, it also adds a menu and a control view. Each polling pass in
 * DoAdditionalWork takes the port lock, reads temperature and then humidity, stores actual and set
 * values in machine units, and may resend the temperature setpoint. ExecuteCommand writes the
 * cached TemperatureSetPt or RHSetPt to the device, so the SetPoint class, SendSetPt and the
 * profiler callback each fill that cache before calling it.
 */
using EldeTra.instruments;
using InstrumentSimulator.Instruments.CTS;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Communication;
using DRASATIX.WPF.Tools.Physics;
using static DRASATIX.WPF.Tools.Physics.Physics;
using NLog;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using EldeTra.DataView;
using EldeTra.lib;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using EldeTra.MVVM.Instruments._Shared.Scripting;
using EldeTra.MVVM.Profiler;

namespace EldeTra.MVVM.CTSC65100
{
    // reader for compact climate chamber CTSC65100
    public class MCTSC65100Reader : MBasicInstrumentReaderWithProfiler, IProfiler
    {
        /// <summary>
        /// Used only by DoAdditionalWork, to log communication failures that escape the per-channel
        /// handlers.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static, so one lock object is shared by every reader instance; only SendSetPt locks on
        /// it.
        /// </summary>
        private static object _lockObject = new object();

        /// <summary>
        /// Every frame byte from the address on has bit 7 set; a single-byte encoding that maps each
        /// byte to one character (Latin-1) carries them unchanged, which the system's default
        /// encoding does not where it is UTF-8 or a multi-byte code page.
        /// </summary>
        private static readonly Encoding WireEncoding = Encoding.GetEncoding("iso-8859-1");

        /// <summary>
        /// Adds one SetPoint per writable channel to the SetPoints collection. Each is keyed by the
        /// enum member's name, so SetPoint can parse that key back into a CTSC65100Key.
        /// </summary>
        public override void RegisterSetPoints(Dictionary<string, ISetPt> setPoints)
        {
            SetPoints.Add(CTSC65100Key.SetPtTemperature.ToString(), new SetPoint(CTSC65100Key.SetPtTemperature.ToString(), this));
            SetPoints.Add(CTSC65100Key.SetPtRH.ToString(), new SetPoint(CTSC65100Key.SetPtRH.ToString(), this));
        }

        /// <summary>
        /// One member per write that ExecuteCommand can send; each one writes the matching cached
        /// setpoint.
        /// </summary>
        public enum CTSC65100Commands
        {
            SetTemperature,
            SetRH
        }

        /// <summary>
        /// Channel layout for the profiler, chosen when the reader is created; the constructor
        /// defaults it to ThreeChannels.
        /// </summary>
        public enum ProfilerModeE
        {
            TwoChannels,
            ThreeChannels,
            FourChannels
        }

        private ProfilerModeE _profilerMode = ProfilerModeE.ThreeChannels;

        /// <summary>
        /// Profiler data for this chamber type; the constructor calls Initialize on it before the
        /// views are added.
        /// </summary>
        public IProfilerData PData { get; set; } = new ProfilerDataCTSC65100();


        /// <summary>
        /// Adapts one named setpoint to this reader. Its key must be the name of a CTSC65100Key
        /// member, because Get and Set parse it with Enum.TryParse.
        /// </summary>
        public class SetPoint : AbstractSetPoint
        {
            private MCTSC65100Reader _reader;
            public SetPoint(string key, MCTSC65100Reader reader) : base(key)
            {
                _reader = reader;
            }

            /// <summary>
            /// Returns the cached setpoint for this key, or -999.999 if the key does not parse,
            /// names neither setpoint, or reading it throws. If the cache holds the double.MinValue
            /// marker, reading the property first loads the value from the channel data.
            /// </summary>
            public override double Get()
            {
                var v = -999.999d;

                // Holding the port lock keeps this read from interleaving with a polling pass or a
                // command that uses the same port.
                _reader.SerialPort.Lock("SetPoint.Get");

                try
                {
                    // Keys made in RegisterSetPoints come from CTSC65100Key.ToString(), so they
                    // parse back to the same member.
                    if (Enum.TryParse(this.Key, out CTSC65100Key key))
                    {
                        switch (key)
                        {
                            case CTSC65100Key.SetPtTemperature:
                                v = _reader.TemperatureSetPt;
                                break;
                            case CTSC65100Key.SetPtRH:
                                v = _reader.RHSetPt;
                                break;
                        }
                    }
                }
                catch (Exception)
                {
                }

                _reader.SerialPort.Unlock("SetPoint.Get");

                return v;
            }

            /// <summary>
            /// Convenience overload that discards the error text.
            /// </summary>
            public override bool Set(double value)
            {
                var err = "";
                return Set(value, ref err);
            }

            /// <summary>
            /// Returns false only for a key that parses but names neither setpoint. An unparsable
            /// key, or an exception swallowed by the catch, still returns true, and the error
            /// string is never written.
            /// </summary>
            public override bool Set(double value, ref string error)
            {
                bool retVal = true;

                _reader.SerialPort.Lock("SetPoint.Set");

                try
                {
                    if (Enum.TryParse(this.Key, out CTSC65100Key key))
                    {
                        switch (key)
                        {
                            case CTSC65100Key.SetPtTemperature:
                                // The value is cached before the command runs, because
                                // ExecuteCommand reads TemperatureSetPt rather than taking a
                                // parameter; the same order holds for RH below.
                                _reader.TemperatureSetPt = value;
                                _reader.ExecuteCommand(CTSC65100Commands.SetTemperature);
                                break;
                            case CTSC65100Key.SetPtRH:
                                _reader.RHSetPt = value;
                                _reader.ExecuteCommand(CTSC65100Commands.SetRH);
                                break;
                            default:
                                retVal = false;
                                break;
                        }
                    }
                }
                catch (Exception)
                {
                }

                _reader.SerialPort.Unlock("SetPoint.Set");

                return retVal;
            }
        }

        // additional properties
        public int Address
        {
            // Device address built into every read and write frame; the change notification lets
            // bound views refresh.
            get => _address;
            set
            {
                _address = value;
                RaisePropertyChanged("Address");
            }
        }
        private int _address;

        /// <summary>
        /// Reads lazily: while the field equals double.MinValue, the getter loads the channel's SI
        /// value from the data and keeps it. Later reads return that cached value until the setter
        /// or Initialize changes it.
        /// </summary>
        public double TemperatureSetPt
        {
            get {
                if (this._temperatureSetPt.CompareTo(double.MinValue) == 0)
                {
                    _temperatureSetPt = _data.GetValueInUnitSI(CTSC65100Key.SetPtTemperature.ToString());
                }
                return _temperatureSetPt;
            }
            set => _temperatureSetPt = value;
        }

        /// <summary>
        /// Same lazy rule as TemperatureSetPt, loading from the SetPtRH channel while the field
        /// holds double.MinValue.
        /// </summary>
        public double RHSetPt
        {
            get
            {
                if (this._rhSetPt.CompareTo(double.MinValue) == 0)
                {
                    _rhSetPt = _data.GetValueInUnitSI(CTSC65100Key.SetPtRH.ToString());
                }
                return _rhSetPt;
            }
            set => _rhSetPt = value;
        }

        /// <summary>
        /// Both fields start at 0 until Initialize, called at the end of the constructor, sets them
        /// to the double.MinValue marker.
        /// </summary>
        private double _temperatureSetPt;
        private double _rhSetPt;

        /// <summary>
        /// Factory for readers. A reader still in the Undefined state after construction is moved
        /// to Ready. Any state other than Ready yields null, so callers must check the result.
        /// </summary>
        public static MCTSC65100Reader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, InstrumentCommunications.KeyE key, bool debugMode, ProfilerModeE profilerMode)
        {
            var obj = new MCTSC65100Reader(iosp, data, key, debugMode, profilerMode);
            if (obj.State == StateE.Undefined)
                obj.State = MBasicInstrumentReader.StateE.Ready;
            if (obj.State != StateE.Ready)
                return null;
            return obj;
        }

        // "private" constructor
        private MCTSC65100Reader(ConcreteCommunication iosp, MBasicInstrumentData data, InstrumentCommunications.KeyE key, bool debugMode = false, ProfilerModeE profilerMode = ProfilerModeE.ThreeChannels)
            : base(iosp, data, debugMode)
        {
            // Closes and reopens the port around the parity change so the odd-parity setting is in
            // force for every later exchange.
            SerialPort.Close("MCTSC65100Reader");
            SerialPort.Parity = Parity.Odd;
            SerialPort.Open("MCTSC65100Reader", true);

            // Stored from the factory argument; the field initializer's ThreeChannels applies only
            // until this assignment.
            _profilerMode = profilerMode;

            // Measured temperature, in Celsius both as shown and as read from the device.
            data.Channels.Add(new MBasicInstrumentChannel(
                CTSC65100Key.ActualTemperature.ToString(),
                new OwnerInfo(this),
                Physics.CategoryE.Temperature,
                Physics.UnitE.TemperatureInCelsius,
                Physics.UnitE.TemperatureInCelsius,
                false,
                "",
                1d,
                MBasicInstrumentChannel.TypeE.MeasuredValue));

            // The temperature setpoint channel; SetPointWithRemoteAccess marks it as a value this
            // reader can write.
            data.Channels.Add(new MBasicInstrumentChannel(
                CTSC65100Key.SetPtTemperature.ToString(),
                new OwnerInfo(this),
                Physics.CategoryE.Temperature,
                Physics.UnitE.TemperatureInCelsius,
                Physics.UnitE.TemperatureInCelsius,
                MBasicInstrumentChannel.TypeE.SetPointWithRemoteAccess));

            // Measured relative humidity, a dimensionless percentage in both units.
            data.Channels.Add(new MBasicInstrumentChannel(
                CTSC65100Key.ActualRH.ToString(),
                new OwnerInfo(this),
                Physics.CategoryE.Dimensionless,
                Physics.UnitE.DimensionlessInPercent,
                Physics.UnitE.DimensionlessInPercent,
                false,
                "",
                1d,
                MBasicInstrumentChannel.TypeE.MeasuredValue));

            // The humidity setpoint channel, writable like the temperature setpoint.
            data.Channels.Add(new MBasicInstrumentChannel(
                CTSC65100Key.SetPtRH.ToString(),
                new OwnerInfo(this),
                Physics.CategoryE.Dimensionless,
                Physics.UnitE.DimensionlessInPercent,
                Physics.UnitE.DimensionlessInPercent,
                MBasicInstrumentChannel.TypeE.SetPointWithRemoteAccess));


            PData.Initialize();

            // The views exist only where the program's main window is.
            if (Core.Controller.Instance.HasMainWindow)
            {
                // Adds the menu tree and the chamber control to Section3 of the instrument view.
                AddViews();
            }

            // Runs last, after the channels exist, so the first setpoint reads can load from those
            // channels.
            Initialize(key);
        }

        private void AddViews()
        {
            // The menu passes chosen items to PostActionHandler.
            UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentMenu(this.UC, this, CreateTree(), null, this.PostActionHandler));
            UC.AddContent(InstrumentView.ContentSection.Section3, new MVVM.Instruments.CTSC65100.VCTSC65100Control(new VMCTSC65100Control(this)));
        }

        /// <summary>
        /// Puts both cached setpoints back to the double.MinValue marker, so the next read of each
        /// property reloads it from the channel data.
        /// </summary>
        private void Initialize(InstrumentCommunications.KeyE key)
        {
            TemperatureSetPt = double.MinValue;
            RHSetPt = double.MinValue;
        }

        /// <summary>
        /// Looks up the channel whose key matches and converts the SI value into that channel's
        /// machine unit before caching and sending it. If no channel has that key, FirstOrDefault
        /// yields null and reading UnitMachine throws.
        /// </summary>
        public void SendSetPt(CTSC65100Key key, double valueInSI)
        {
            var unitMachine = _data.Channels.FirstOrDefault(c => c.Key == key.ToString()).UnitMachine;
            var valueInUnitMachine = Physics.UnitMan.Instance.FromSI(valueInSI, unitMachine);

            // Serializes SendSetPt calls across all instances. Keys other than the two setpoints
            // fall through the switch, and nothing is sent for them.
            lock (_lockObject)
            {
                switch (key)
                {
                    case CTSC65100Key.SetPtTemperature:
                        this.TemperatureSetPt = valueInUnitMachine;
                        this.ExecuteCommand(CTSC65100Commands.SetTemperature);
                        break;
                    case CTSC65100Key.SetPtRH:
                        this.RHSetPt = valueInUnitMachine;
                        this.ExecuteCommand(CTSC65100Commands.SetRH);
                        break;
                }
            }
        }

        /// <summary>
        /// One polling pass. It reads temperature and then humidity, each in its own try, so a
        /// failed temperature read still lets humidity be read. It then compares the device
        /// setpoint with the cached one and signals the data update.
        /// </summary>
        protected override void DoAdditionalWork()
        {
            // temperature and rh

            var temp = -999.0d;
            // temp and rh keep -999 when their read fails, and the comparison further down then
            // uses that value.
            var rh = -999.0d;

            try
            {
                // The lock is taken inside the outer try, but the unlock sits after the catch, so
                // the port is released on every path through this method.
                SerialPort.Lock("DoAdditionalWork");

                // read actual and set temperature

                try
                {
                    // A read-analog request for the temperature channel at the configured address;
                    // the reply carries both the actual value and the setpoint.
                    var bytes = CTSC65100Communication.CreateReadAnalogRequest(this.Address, CTSC65100Communication.AnalogChannelE.TemperatureInC);
                    // The request bytes pass through WireEncoding as a string and back, and
                    // the port encoding is set to the same encoding on the next line, so both
                    // conversions must use the same encoding for the bytes to reach the wire
                    // unchanged.
                    var message = WireEncoding.GetString(bytes.ToArray(), 0, bytes.Count);
                    SerialPort.SetEncoding(WireEncoding);
                    // The reply is read up to the 0x03 character given as the end string.
                    // ThrowException makes a failed exchange raise, which lands in the catch
                    // below.
                    var response = SerialPort.WriteAndRead(message, "", ((char)0x03).ToString(), 0, 1000, LockableSerialPort.ExceptionHandlingE.ThrowException, true);
                    var actual = 0.0d;
                    var setPoint = 0.0d;
                    // The reply string is turned back into bytes with the same single-byte
                    // encoding before parsing, so each received byte is restored as sent.
                    CTSC65100Communication.ParseReadAnalogResponse(new List<byte>(WireEncoding.GetBytes(response)), out actual, out setPoint);

                    // The parsed values are stored in machine units; the data object converts them
                    // for display.
                    _data.SetValueInUnitMachine(CTSC65100Key.ActualTemperature.ToString(), actual);
                    _data.SetValueInUnitMachine(CTSC65100Key.SetPtTemperature.ToString(), setPoint);
                    // Keeps the device's own temperature setpoint for the comparison with the
                    // cached value below.
                    temp = setPoint;
                }
                catch (Exception)
                {
                    // On any failure, both temperature channels get -999 so consumers can see that
                    // the read did not succeed.
                    _data.SetValueInUnitMachine(CTSC65100Key.ActualTemperature.ToString(), -999.0d);
                    _data.SetValueInUnitMachine(CTSC65100Key.SetPtTemperature.ToString(), -999.0d);
                }

                // read actual and set RH

                try
                {
                    // The same exchange as for temperature, asking for the humidity channel
                    // instead.
                    var bytes = CTSC65100Communication.CreateReadAnalogRequest(this.Address, CTSC65100Communication.AnalogChannelE.RHInPercent);
                    var message = WireEncoding.GetString(bytes.ToArray(), 0, bytes.Count);
                    SerialPort.SetEncoding(WireEncoding);
                    var response = SerialPort.WriteAndRead(message, "", ((char)0x03).ToString(), 0, 1000, LockableSerialPort.ExceptionHandlingE.ThrowException, true);
                    var actual = 0.0d;
                    var setPoint = 0.0d;
                    CTSC65100Communication.ParseReadAnalogResponse(new List<byte>(WireEncoding.GetBytes(response)), out actual, out setPoint);

                    _data.SetValueInUnitMachine(CTSC65100Key.ActualRH.ToString(), actual);
                    _data.SetValueInUnitMachine(CTSC65100Key.SetPtRH.ToString(), setPoint);
                    rh = setPoint;
                }
                catch (Exception)
                {
                    // On failure, both humidity channels get -999, as with temperature.
                    _data.SetValueInUnitMachine(CTSC65100Key.ActualRH.ToString(), -999.0d);
                    _data.SetValueInUnitMachine(CTSC65100Key.SetPtRH.ToString(), -999.0d);
                }


                // check if values in device changed and update
                {
                    try
                    {
                        // Converts the setpoint the device reported into SI so it can be compared
                        // with the cached TemperatureSetPt.
                        var valueInUnitSystem = Physics.UnitMan.Instance.ToSI(temp, _data.GetUnitMachine(CTSC65100Key.SetPtTemperature.ToString()));

                        // The -900 threshold skips both the double.MinValue marker and the -999
                        // failure value. For example, if the cache holds 25 and the device reports
                        // 20, the cached 25 is written back to the device.
                        if (this.TemperatureSetPt > -900.0d)
                        {
                            if (this.TemperatureSetPt.CompareTo(valueInUnitSystem) != 0)
                            {
                                this.ExecuteCommand(CTSC65100Commands.SetTemperature);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                {
                    try
                    {
                        var valueInUnitSystem = Physics.UnitMan.Instance.ToSI(rh, _data.GetUnitMachine(CTSC65100Key.SetPtRH.ToString()));

                        if (RHSetPt > -900.0d)
                        {
                            if (this.RHSetPt.CompareTo(valueInUnitSystem) != 0)
                            {
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception e)
            {
                // Catches what escapes the per-channel handlers, such as a failure in
                // SerialPort.Lock itself.
                Logger.Error("Communication error: " + e.Message);
            }

            SerialPort.Unlock("DoAdditionalWork");

            // Runs after the port is released, whether or not the reads succeeded.
            OnDataUpdateComplete();
        }

        /// <summary>
        /// Writes the cached setpoint for the given command under the port lock. All exceptions are
        /// swallowed, so the caller gets no sign of failure and the lock is always released.
        /// </summary>
        public void ExecuteCommand(CTSC65100Commands command)
        {
            SerialPort.Lock("ExecuteCommand");

            try
            {
                switch (command)
                {
                    case CTSC65100Commands.SetTemperature:
                        {
                            // If TemperatureSetPt still holds double.MinValue, its getter loads
                            // the current channel value first, and that value is what gets
                            // written.
                            var bytes = CTSC65100Communication.CreateWriteAnalogRequest(this.Address, CTSC65100Communication.AnalogChannelE.TemperatureInC, this.TemperatureSetPt);
                            var message = WireEncoding.GetString(bytes.ToArray(), 0, bytes.Count);
                            SerialPort.SetEncoding(WireEncoding);
                            var response = SerialPort.WriteAndRead(message, "", ((char)0x03).ToString(), 0, 1000, LockableSerialPort.ExceptionHandlingE.ThrowException, false);
                            // The setpoint channel is updated only when the reply is recognized as
                            // a write acknowledgement; otherwise it keeps the value from the last
                            // poll.
                            if (CTSC65100Communication.IsWriteAnalogResponse(new List<byte>(WireEncoding.GetBytes(response))))
                            {
                                _data.SetValueInUnitMachine(CTSC65100Key.SetPtTemperature.ToString(), this.TemperatureSetPt);
                            }
                            break;
                        }
                    case CTSC65100Commands.SetRH:
                        {
                            // Builds the humidity write from the cached RHSetPt, with the same
                            // acknowledgement rule as for temperature.
                            var bytes = CTSC65100Communication.CreateWriteAnalogRequest(this.Address, CTSC65100Communication.AnalogChannelE.RHInPercent, this.RHSetPt);
                            var message = WireEncoding.GetString(bytes.ToArray(), 0, bytes.Count);
                            SerialPort.SetEncoding(WireEncoding);
                            var response = SerialPort.WriteAndRead(message, "", ((char)0x03).ToString(), 0, 1000, LockableSerialPort.ExceptionHandlingE.ThrowException, false);
                            if (CTSC65100Communication.IsWriteAnalogResponse(new List<byte>(WireEncoding.GetBytes(response))))
                            {
                                _data.SetValueInUnitMachine(CTSC65100Key.SetPtRH.ToString(), this.RHSetPt);
                            }
                            break;
                        }
                }
            }
            catch (Exception)
            {
            }

            SerialPort.Unlock("ExecuteCommand");
        }

        #region Profiler

        /// <summary>
        /// This reader registers no profiler properties of its own.
        /// </summary>
        protected override void Profiler_RegisterProperties() { }

        /// <summary>
        /// For each profiler step not yet Completed, reads the step's temperature as Celsius,
        /// converts it to SI, caches and sends it, and then runs a polling pass at once so the data
        /// shows the device's answer. It returns true in every case so the profiler carries on.
        /// </summary>
        public override bool Profiler_NotificationReceived(lib.PropertyCollection.Record<PropertyWithLanguage<PropertyKeysE>> setPoint, int index, Step step)
        {
            var keys = new List<Enum>() { PropertyKeysE.Temperature, PropertyKeysE.Status };
            var properties = step.Record.GetProperties(keys);
            if ((StatusE)properties[PropertyKeysE.Status].Value != StatusE.Completed)
            {
                TemperatureSetPt = Physics.UnitMan.Instance.ToSI((double)properties[PropertyKeysE.Temperature].Value, Physics.UnitE.TemperatureInCelsius);
                this.ExecuteCommand(CTSC65100Commands.SetTemperature);
                DoAdditionalWork();
            }
            // go on
            return true;
        }

        public double TemperatureInstrumentSetPtInSI { get; private set; } = double.MinValue;
        #endregion

        #region Menu
        /// <summary>
        /// Builds the reader's menu tree. Beta feature flags decide whether some branches are
        /// enabled, disabled or hidden.
        /// </summary>
        private PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> CreateTree()
        {
            var enabled = PCLTools.Navigation.NaviItemBase.ActivationE.Enabled;
            var disabled = PCLTools.Navigation.NaviItemBase.ActivationE.Disabled;
            var hidden = PCLTools.Navigation.NaviItemBase.ActivationE.Hidden;
            // With the full menu tree enabled, setting items show disabled; otherwise they are
            // hidden.
            var actSettingMenuItems = Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree ? disabled : hidden;

            var root = new PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase>(new NaviItem("root", enabled));
            #region Session menu

            var sess = root.AddChild(new NaviItem("Session", enabled));
            sess.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, enabled, null));
            sess.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, enabled, null));
            sess.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, enabled, null));
            #endregion Session menu

            #region Data menu
            // The Data menu and its averaging submenu are enabled only with the
            // EnableAverageAndStdDevClearing flag; otherwise they follow actSettingMenuItems.
            var data = root.AddChild(new NaviItem("Data", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? enabled : actSettingMenuItems));

            var avg_all = data.AddChild(new NaviItem("Average and stddev", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? enabled : actSettingMenuItems));
            // Each item carries a ReasonE, which is handed to PostActionHandler when the item is
            // chosen.
            avg_all.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, enabled, null));
            avg_all.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, enabled, null));
            avg_all.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, enabled, null));
            avg_all.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, enabled, null));
            avg_all.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, enabled, null));
            avg_all.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, enabled, null));
            avg_all.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, enabled, null));

            #endregion Data menu

            #region Settings menu
            var settings = root.AddChild(new NaviItem("Settings", enabled));

            // Common always takes actSettingMenuItems, so it shows either disabled or hidden,
            // never enabled.
            settings.AddChild(new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon, actSettingMenuItems, null));
            var submenus_Units = settings.AddChild(new NaviItem("Units", enabled));
            #region Units of pressure
            var submenus_UnitsOfPressure = submenus_Units.AddChild(new NaviItem("Pressure", enabled));
            // Unit items pass the chosen Physics.UnitE as their data.
            submenus_UnitsOfPressure.AddChild(new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInPascal));
            submenus_UnitsOfPressure.AddChild(new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInHectoPascal));
            submenus_UnitsOfPressure.AddChild(new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInMilliBar));
            submenus_UnitsOfPressure.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInBar));
            submenus_UnitsOfPressure.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInPsia));
            #endregion Units of pressure
            #region Units of volume flow
            var submenus_UnitsOfFlow = submenus_Units.AddChild(new NaviItem("Flow", enabled));
            submenus_UnitsOfFlow.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.FlowInLitersPerMinute));
            submenus_UnitsOfFlow.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.FlowInLitersPerHour));
            #endregion Units of volume flow
            #region Units of temperature
            var submenus_UnitsOfTemperatureHumidity = submenus_Units.AddChild(new NaviItem("Temperature", enabled));
            submenus_UnitsOfTemperatureHumidity.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInCelsius));
            submenus_UnitsOfTemperatureHumidity.AddChild(new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInKelvin));
            submenus_UnitsOfTemperatureHumidity.AddChild(new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInFahrenheit));
            #endregion Units of temperature
            #region Units of humidity
            var submenus_UnitsOfAbsoluteHumidity = submenus_Units.AddChild(new NaviItem("Absolute humidity", enabled));
            submenus_UnitsOfAbsoluteHumidity.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInGrammPerLiter));
            submenus_UnitsOfAbsoluteHumidity.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInGrammPerMeters3));
            submenus_UnitsOfAbsoluteHumidity.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));
            #endregion Units of humidity

            // Language is enabled only with the EnableLanguageSupport flag.
            var submenus_Language = settings.AddChild(new NaviItem("Language", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport ? enabled : actSettingMenuItems));

            // Language items pass the language name as a string for their data.
            submenus_Language.AddChild(new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, enabled, "Development"));
            submenus_Language.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, enabled, "English"));
            submenus_Language.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, enabled, "German"));
            submenus_Language.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, enabled, "French"));

            #endregion Settings menu

            #region Tools menu

            var submenu_Tools = root.AddChild(new NaviItem("Tools", enabled));
            submenu_Tools.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, enabled, null));

            #endregion Tools menu

            #region About menu

            // The submenu_Tools variable is reused here to hold the About node.
            submenu_Tools = root.AddChild(new NaviItem("About", enabled));
            submenu_Tools.AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp, enabled, null));

            #endregion About menu

            return root;
        }
        /// <summary>
        /// Receives the reason, data and type of a chosen menu item; its body is empty, so this
        /// reader takes no action of its own.
        /// </summary>
        private void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
        {

        }

        #endregion Menu
    }
}
