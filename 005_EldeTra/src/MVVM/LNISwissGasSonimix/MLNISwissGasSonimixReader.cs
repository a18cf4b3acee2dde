/*
 * Drives a gas-mixing instrument over a locked serial port as an instrument reader with profiler
 * support. The private constructor registers measured, set-point, reference, constant and
 * calculated channels and the UI, then Initialize sends the SREM and EGAK setup commands;
 * CreateObject returns null when that setup marked the reader invalid. Each polling cycle,
 * DoAdditionalWork copies constants and referenced channel values into the data, queries ASTZ,
 * parses the SLST value and resends the cached mix set point when it differs. Set points arrive
 * through the nested SetPoint, SendSetPt or profiler steps, and each path ends in ExecuteCommand,
 * which writes SLST and requests a fresh read. MixValueSetPt uses Double.MinValue to mean "not yet
 * loaded".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DRASATIX.WPF.Tools.Communication;
using DRASATIX.WPF.Tools.Physics;
using NLog;
using EldeTra.MVVM.Basic;
using EldeTra.lib;
using EldeTra.lib.PropertyCollection;
using EldeTra.DataView;
using PCLTools.Navigation;
using EldeTra.MVVM.Instruments.LNISwissGasSonimix;
using EldeTra.instruments;
using EldeTra.MVVM.Profiler;
using DRASATIX.WPF.Tools.Command;
using EldeTra.MVVM.Instruments._Shared.Scripting;
using EldeTra.MVVM.Instruments._Shared.Profiler;

namespace EldeTra.MVVM.LNISwissGasSonimix
{
    /// <summary>
    /// Serial access is bracketed by SerialPort.Lock and Unlock with a label naming the caller, and
    /// Unlock is placed after each try/catch so it runs when the guarded work throws; the static
    /// _lockObject additionally serialises SendSetPt.
    /// </summary>
    public class MLNISwissGasSonimixReader : MBasicInstrumentReaderWithProfiler, IProfiler
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static, so one lock is shared by every reader of this class; only SendSetPt takes it,
        /// and it is separate from the serial-port lock.
        /// </summary>
        private static Object _lockObject = new Object();

        /// <summary>
        /// Remote-access adapter for one set-point key; it keeps the owning reader and reads or
        /// writes that reader's cached MixValueSetPt under the serial-port lock.
        /// </summary>
        public class SetPoint : MBasicInstrumentReader.AbstractSetPoint
        {
            MLNISwissGasSonimixReader _reader;

            public SetPoint(string key, MLNISwissGasSonimixReader reader) : base(key)
            {
                this._reader = reader;
            }

            /// <summary>
            /// Returns -999.999 unless Key parses as SetPtMixValue; the value comes from the cache,
            /// which may lazily load from the data channel, so no instrument query happens here.
            /// Exceptions are swallowed and the lock is still released.
            /// </summary>
            public override double Get()
            {
                double valueInUnitMachine = -999.999;
                _reader.SerialPort.Lock("SetPoint.Get");
                try
                {
                    LNISwissGasSonimixKey _key;
                    // Key holds the enum name given at construction; TryParse maps it back, so a
                    // string that is not an enum name leaves the -999.999 result.
                    if (Enum.TryParse(Key, out _key))
                    {
                        switch (_key)
                        {
                            case LNISwissGasSonimixKey.SetPtMixValue:
                                {
                                    valueInUnitMachine = _reader.MixValueSetPt;
                                    break;
                                }
                            default:
                                break;
                        }
                    }
                }
                catch (Exception reason)
                {
                }
                _reader.SerialPort.Unlock("SetPoint.Get");
                return valueInUnitMachine;
            }

            public override bool Set(double value)
            {
                string errorReason = "";
                return Set(value, ref errorReason);
            }

            /// <summary>
            /// Stores the value in the reader's cache and sends it at once through ExecuteCommand,
            /// which takes the serial-port lock again while this method still holds it. Unlike
            /// SendSetPt, the value is not clamped to the Steps range. Any other parsed enum key
            /// returns false.
            /// </summary>
            public override bool Set(double value, ref string error)
            {
                bool result = true;
                _reader.SerialPort.Lock("SetPoint.Set");
                try
                {
                    LNISwissGasSonimixKey _key;
                    if (Enum.TryParse(Key, out _key))
                    {
                        switch (_key)
                        {
                            case LNISwissGasSonimixKey.SetPtMixValue:
                                {
                                    _reader.MixValueSetPt = value;
                                    _reader.ExecuteCommand(LNISwissGasSonimixCommands.SetMixValue);
                                    break;
                                }
                            default:
                                {
                                    result = false;
                                    break;
                                }
                        }
                    }
                }
                catch (Exception reason)
                {
                }
                _reader.SerialPort.Unlock("SetPoint.Set");
                return result;
            }
        }

        /// <summary>
        /// Instrument channel number passed to every command (SREM, EGAK, ASTZ, SLST); it starts at
        /// 0, so the constructor's Initialize addresses channel 0.
        /// </summary>
        private int _channel;
        public int Channel
        {
            get { return _channel; }
            // Changing the channel re-runs Initialize. That resends the setup commands to the new
            // channel, clears the cached set point and blocks for 500 ms. A failure there marks
            // the reader Invalid.
            set
            {
                _channel = value;
                this.Initialize();
                base.RaisePropertyChanged("Channel");
            }
        }

        /// <summary>
        /// Double.MinValue marks "not loaded"; Initialize resets the field to it, so the next read
        /// reloads from the SetPtMixValue data channel.
        /// </summary>
        private double _mixValueSetPt = Double.MinValue;
        public double MixValueSetPt
        {
            get
            {
                // CompareTo returns 0 only for exactly Double.MinValue, so any real value,
                // including -999.999, is kept. Example: after Initialize the first get pulls the
                // stored SI value, say 500, and later gets return 500 without touching the data.
                if (_mixValueSetPt.CompareTo(Double.MinValue) == 0)
                {
                    _mixValueSetPt = _data.GetValueInUnitSI(LNISwissGasSonimixKey.SetPtMixValue.ToString());
                }
                return _mixValueSetPt;
            }
            set { _mixValueSetPt = value; }
        }

        /// <summary>
        /// Adds this reader's single remote set point to SetPoints under the SetPtMixValue key,
        /// paired with a SetPoint adapter bound to this instance.
        /// </summary>
        public override void RegisterSetPoints(Dictionary<string, ISetPt> setPoints)
        {
            SetPoints.Add(LNISwissGasSonimixKey.SetPtMixValue.ToString(), new SetPoint(LNISwissGasSonimixKey.SetPtMixValue.ToString(), this));
        }

        /// <summary>
        /// Profile mode chosen at creation; the constructor stores it in _profilerMode, with
        /// ThreeChannels as the default.
        /// </summary>
        public enum ProfilerModeE { TwoChannels, ThreeChannels, FourChannels };
        private ProfilerModeE _profilerMode = ProfilerModeE.ThreeChannels; 

        /// <summary>
        /// The only command ExecuteCommand handles; it maps to the SLST write of MixValueSetPt.
        /// </summary>
        public enum LNISwissGasSonimixCommands { SetMixValue };

        /// <summary>
        /// Profiler data object; the constructor calls its Initialize(null, false) before it builds
        /// the control view.
        /// </summary>
        public IProfilerData PData { get; set; } = new ProfilerDataLNISwissGasSonimix();

        public double MixValueInstrumentSetPtInSI { get; private set; } = Double.MinValue;

        /// <summary>
        /// Generates an instance of the class MLNISwissGasSonimixReader
        /// </summary>
        /// ************************************************************************
        public static MLNISwissGasSonimixReader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, InstrumentCommunications.KeyE key, bool debugMode, ProfilerModeE profilerMode)
        {
            MLNISwissGasSonimixReader result = new MLNISwissGasSonimixReader(iosp, data, key, debugMode, profilerMode);

            // A reader whose construction left State Undefined counts as a success and is promoted
            // to Ready. Initialize sets Invalid on a communication failure, which falls through to
            // the null return.
            if (result.State == MBasicInstrumentReader.StateE.Undefined)
            {
                result.State = MBasicInstrumentReader.StateE.Ready;
            }

            if (result.State != MBasicInstrumentReader.StateE.Ready)
            {
                return null;
            }
            return result;
        }

        /// <summary>
        /// Channels are registered before the menu, the profiler data and Initialize use this
        /// reader. The source, reference and ambient-pressure inputs each get an AddChannel entry,
        /// which GetChannel later resolves, possibly to another reader's channel. Each also gets a
        /// data channel that holds the value DoAdditionalWork copies in every cycle.
        /// </summary>
        private MLNISwissGasSonimixReader(ConcreteCommunication iosp, MBasicInstrumentData data, InstrumentCommunications.KeyE key, bool debugMode = false, ProfilerModeE profilerMode = ProfilerModeE.ThreeChannels) : base(iosp, data, debugMode, true, false, false)
        {
            this._profilerMode = profilerMode;
            // Measured value parsed from the ASTZ reply; its machine and SI units are both ppm, so
            // storing in machine units needs no scaling.
            data.Channels.Add(new MBasicInstrumentChannel(LNISwissGasSonimixKey.ActualMixValue.ToString(), new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPPM, Physics.UnitE.DimensionlessInPPM));
            // Set-point channel: DoAdditionalWork writes the instrument's reported value back into
            // it, and MixValueSetPt lazily loads from it.
            data.Channels.Add(new MBasicInstrumentChannel(LNISwissGasSonimixKey.SetPtMixValue.ToString(), new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPPM, Physics.UnitE.DimensionlessInPPM, MBasicInstrumentChannel.TypeE.SetPointWithRemoteAccess));

            AddChannel(Physics.CategoryE.Dimensionless, LNISwissGasSonimixKey.SourceMixingRatio, "Source mixing ratio");
            Data.Channels.Add(new MBasicInstrumentChannel(LNISwissGasSonimixKey.SourceMixingRatio.ToString(), new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPPM, Physics.UnitE.DimensionlessInPPM));

            AddChannel(Physics.CategoryE.Dimensionless, LNISwissGasSonimixKey.ReferenceMixingRatio, "Reference mixing ratio");
            Data.Channels.Add(new MBasicInstrumentChannel(LNISwissGasSonimixKey.ReferenceMixingRatio.ToString(), new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPPM, Physics.UnitE.DimensionlessInPPM));

            AddChannel(Physics.CategoryE.Pressure, LNISwissGasSonimixKey.AmbientPressure, "Ambient pressure");
            Data.Channels.Add(new MBasicInstrumentChannel(LNISwissGasSonimixKey.AmbientPressure.ToString(), new OwnerInfo(this), Physics.CategoryE.Pressure, Physics.UnitE.PressureInPascal, Physics.UnitE.PressureInPascal));

            // Constant channels: the literal is the default handed to AddConstantChannel, and
            // DoAdditionalWork copies any value GetConstant returns into the data channel each
            // cycle. Steps (1023) is also the upper clamp in SendSetPt.
            Int32 steps = 1023;
            Data.Channels.Add(new MBasicInstrumentChannel(LNISwissGasSonimixKey.Steps.ToString(), new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPPM, Physics.UnitE.DimensionlessInPPM));
            AddConstantChannel(LNISwissGasSonimixKey.Steps, "Steps", "", steps);

            int sourceMixingRatioDilutionFactor = 1;
            Data.Channels.Add(new MBasicInstrumentChannel(LNISwissGasSonimixKey.SourceMixingRatioDilutionFactor.ToString(), new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPPM, Physics.UnitE.DimensionlessInPPM));
            AddConstantChannel(LNISwissGasSonimixKey.SourceMixingRatioDilutionFactor, "Source mixing ratio factor", "", sourceMixingRatioDilutionFactor);

            // 101325 Pa is one standard atmosphere, used as the default fixed pressure.
            int fixPressure = 101325;
            Data.Channels.Add(new MBasicInstrumentChannel(LNISwissGasSonimixKey.FixPressure.ToString(), new OwnerInfo(this), Physics.CategoryE.Pressure, Physics.UnitE.PressureInPascal, Physics.UnitE.PressureInPascal));
            AddConstantChannel(LNISwissGasSonimixKey.FixPressure, "Fix pressure", "Pa", fixPressure);

            // Each calculated-value object gets this reader and the key of the channel it fills;
            // that channel is added just before it under the same key.
            Data.Channels.Add(new MBasicInstrumentChannel(LNISwissGasSonimixKey.CalculatedMixingRatio.ToString(), new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPPM, Physics.UnitE.DimensionlessInPPM));
            Data.AddCalculatedValue(new CVMixingRatio(this, LNISwissGasSonimixKey.CalculatedMixingRatio.ToString()));

            Data.Channels.Add(new MBasicInstrumentChannel(LNISwissGasSonimixKey.CalculatedMixingRatioActual.ToString(), new OwnerInfo(this), DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Dimensionless, DRASATIX.WPF.Tools.Physics.Physics.UnitE.DimensionlessInPPM, DRASATIX.WPF.Tools.Physics.Physics.UnitE.DimensionlessInPPM));
            Data.AddCalculatedValue(new CVMixingRatioActual(this, LNISwissGasSonimixKey.CalculatedMixingRatioActual.ToString()));

            Data.Channels.Add(new MBasicInstrumentChannel(LNISwissGasSonimixKey.CalculatedFrostpoint.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius));
            Data.AddCalculatedValue(new CVFrostpoint(this, LNISwissGasSonimixKey.CalculatedFrostpoint.ToString()));

            // Menu built from CreateTree; PostActionHandler receives the reason of a chosen item.
            UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentMenu(UC, this, CreateTree(), null, PostActionHandler));

            this.PData.Initialize(null, false);
            UC.AddContent(InstrumentView.ContentSection.Section3, new VLNISwissGasSonimixControl(new VMLNISwissGasSonimixControl(this)), false);
            // Runs the instrument setup on channel 0; a failure sets State to Invalid, which
            // CreateObject turns into a null result.
            Initialize();
        }

        /// <summary>
        /// Initialize the device before first usage of the device.
        /// Called in constructor.
        /// </summary>
        /// ************************************************************************
        private void Initialize()
        {
            // The cache is cleared first so a channel change does not keep the previous set point;
            // the next read reloads it from the data.
            MixValueSetPt = Double.MinValue;
            SerialPort.Lock("Initialize");
            try
            {
                // SREM goes first, then EGAK with the fixed gas N2, the vapour setting Dry and
                // absolute 1000000, both addressed to the current Channel.
                Commands.SREM(SerialPort, Channel);

                String gasSaturated = "N2";
                String vaporSaturated = "Dry";
                String absolute = "1000000";
                Commands.EGAK(SerialPort, gasSaturated, vaporSaturated, absolute, Channel, "");
            }
            catch (System.Exception reason)
            {
                // An instrument that does not answer is not configured: the reader is marked
                // invalid, so CreateObject gives null.
                State = StateE.Invalid;
            }
            // Unlock follows the catch, so the port is released whether or not setup failed; the
            // 500 ms pause then delays every caller, including the Channel setter.
            SerialPort.Unlock("Initialize");
            System.Threading.Thread.Sleep(500);
        }

        /// <summary>
        /// Sets the given set point to a new value.
        /// </summary>
        ///
        /// <param name="setPt">          The new set point value.
        /// Note, set points are outside the general order, that means no events are raised, data are directly
        /// written into the device.</param>
        /// ************************************************************************
        public void SendSetPt(LNISwissGasSonimixKey key, double valueInSI)
        {
            Physics.UnitE unitMachine = this._data.Channels.FirstOrDefault(c => c.Key == key.ToString()).UnitMachine;
            Physics.UnitMan.Instance.FromSI(valueInSI, unitMachine);

            // The static lock serialises set-point writes across all instances; the serial-port
            // lock itself is taken inside ExecuteCommand.
            lock (_lockObject)
            {
                // Only SetPtMixValue is handled; any other key sends nothing.
                switch (key)
                {
                    case LNISwissGasSonimixKey.SetPtMixValue:
                        int steps_lower;
                        double steps_upper;
                        steps_lower = 0;
                        // Clamp to [0, Steps]. Example: with Steps = 1023, 1500 becomes 1023 and
                        // -5 becomes 0, while 400 passes unchanged.
                        steps_upper = _data.GetValueInUnitSI(LNISwissGasSonimixKey.Steps.ToString());
                        if (valueInSI < steps_lower)
                        {
                            valueInSI = steps_lower;
                        }
                        if (valueInSI > steps_upper)
                        {
                            valueInSI = steps_upper;
                        }
                        // The clamped value becomes the cache that DoAdditionalWork later compares
                        // with the instrument reading.
                        MixValueSetPt = valueInSI;
                        ExecuteCommand(LNISwissGasSonimixCommands.SetMixValue);
                        break;
                }
            }
        }

        /// <summary>
        /// Per-cycle poll: refresh constants and referenced inputs, read the instrument under the
        /// serial-port lock, enforce the cached set point, then signal completion. An exception is
        /// logged and skips the rest of the try, but Unlock and OnDataUpdateComplete still run.
        /// </summary>
        protected override void DoAdditionalWork()
        {
            double noValue = -999;
            double mixValueInUnitMachine = noValue;
            try
            {
                double? value;
                // GetConstant gives null when no value is available, and then the data channel
                // keeps its earlier value.
                value = GetConstant(LNISwissGasSonimixKey.Steps);
                if (value.HasValue)
                {
                    Data.SetValueInUnitSI(LNISwissGasSonimixKey.Steps.ToString(), value.Value);
                }
                value = GetConstant(LNISwissGasSonimixKey.SourceMixingRatioDilutionFactor);
                if (value.HasValue)
                {
                    Data.SetValueInUnitSI(LNISwissGasSonimixKey.SourceMixingRatioDilutionFactor.ToString(), value.Value);
                }
                value = GetConstant(LNISwissGasSonimixKey.FixPressure);
                if (value.HasValue)
                {
                    Data.SetValueInUnitSI(LNISwissGasSonimixKey.FixPressure.ToString(), value.Value);
                }

                // Each input is read in SI from the data of the reader that owns the resolved
                // channel; an unresolved or ownerless channel stores -999 instead.
                MBasicInstrumentChannel chSrc =GetChannel(LNISwissGasSonimixKey.SourceMixingRatio);
                value = chSrc != null && chSrc.Owner != null ? chSrc.Owner.Reader.Data.GetValueInUnitSI(chSrc.Key) : noValue;
                // value was just assigned a plain double by the conditional, so .Value cannot be
                // empty here.
                Data.SetValueInUnitSI(LNISwissGasSonimixKey.SourceMixingRatio.ToString(), value.Value);

                MBasicInstrumentChannel chRef = GetChannel(LNISwissGasSonimixKey.ReferenceMixingRatio);
                value = chRef != null && chRef.Owner != null ? chRef.Owner.Reader.Data.GetValueInUnitSI(chRef.Key) : noValue;
                Data.SetValueInUnitSI(LNISwissGasSonimixKey.ReferenceMixingRatio.ToString(), value.Value);

                MBasicInstrumentChannel chPressure = GetChannel(LNISwissGasSonimixKey.AmbientPressure);
                value = chPressure != null && chPressure.Owner != null ? chPressure.Owner.Reader.Data.GetValueInUnitSI(chPressure.Key) : noValue;
                Data.SetValueInUnitSI(LNISwissGasSonimixKey.AmbientPressure.ToString(), value.Value);

                SerialPort.Lock("DoAdditionalWork");
                String reply;
                // ASTZ returns a status line; in the sample replies below the SLST field holds the
                // mix value, padded with spaces and sometimes without a leading digit.
                reply = Commands.ASTZ(SerialPort, Channel);
                double mixRatioActual = -999.999;
                Regex regex;
                Match match;
                // :ASTZ00315SLST 998.27SPRO100  .00SRTN001524                    K0A 50                    00                                      
                // :ASTZ00315SLST   .00SPRO   .01SRTN00152415                     K0A 50                    00                                  
                // :ASTZ00395SLST   .00SPRO 50.00SRTN00151615                     K0A 50                    00                                  
                // :ASTZ00395SLST   .00SPRO 50.00SRTN00151615                     K0A 50                    00                                  
                // :ASTZ00315SLST   .34SPRO    .00SRTN00151215                     K0A 50                    00                                  
                // :ASTZ00315SLST 202.21SPRO100  .00SRTN00153115                     K0A 50                    00                                  
                // :ASTZ00315SLST   .81SPRO    .00SRTN00151115                     K0A 50                    00                                  
                regex = new Regex(@".*:ASTZ.*SLST\s*(?<value>[-+]*\d*[,.]*[\d]*)\s*.*");
                // The greedy .* anchors on the last SLST in the reply, spaces after it are
                // skipped, and the group takes an optional sign, digits, a decimal mark and
                // digits. Example: "SLST 998.27SPRO" yields 998.27 and "SLST   .00SPRO" yields
                // .00, which parses to 0; a comma form such as 1,5 matches but fails to parse.
                match = regex.Match(reply);
                if (match.Success)
                {

                    // Double.TryParse reads the instrument's decimal point with the invariant
                    // culture and leaves 0 on failure. A reply that matches the pattern but whose
                    // number can't be parsed therefore stores 0, not -999.999. Only a reply with
                    // no match keeps -999.999.
                    Double.TryParse(match.Groups[1].Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out mixRatioActual);
                }
                // ActualMixValue receives the parsed reading in machine units; -999.999 here means
                // the reply had no SLST match.
                _data.SetValueInUnitMachine(LNISwissGasSonimixKey.ActualMixValue.ToString(), mixRatioActual);
                mixValueInUnitMachine = mixRatioActual;

                // The reading is converted with the set-point channel's machine unit so it can be
                // compared with the SI cache.
                double mixValueInstrumentInSI = Physics.UnitMan.Instance.ToSI(mixValueInUnitMachine, _data.GetUnitMachine(LNISwissGasSonimixKey.SetPtMixValue.ToString()));
                // Enforcement is skipped while no real set point exists, because Double.MinValue
                // and the -999 values both fail this test. The getter may load the cache from the
                // data at this point.
                if (MixValueSetPt > -900)
                {
                    // Exact comparison: a cache of 50 and a reading of 50.00 match, so nothing is
                    // sent; a cache of 50 and a reading of 0 trigger an SLST resend and a fresh
                    // ASTZ.
                    if (MixValueSetPt.CompareTo(mixValueInstrumentInSI) != 0)
                    {
                        ExecuteCommand(LNISwissGasSonimixCommands.SetMixValue);
                        // ExecuteCommand locks the serial port again while this method holds it;
                        // the new reply is parsed the same way as the first.
                        reply = Commands.ASTZ(SerialPort, Channel);
                        mixRatioActual = -999.999;
                        regex = new Regex(@".*:ASTZ.*SLST\s*(?<value>[-+]*\d*[,.]*[\d]*)\s*.*");
                        match = regex.Match(reply);
                        if (match.Success)
                        {
                            Double.TryParse(match.Groups[1].Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out mixRatioActual);
                        }
                        mixValueInUnitMachine = mixRatioActual;
                    }
                }
                // The set-point channel records what the instrument reports after any resend, not
                // the cache; when there is no real set point, this is the first reading.
                _data.SetValueInUnitMachine(LNISwissGasSonimixKey.SetPtMixValue.ToString(), mixValueInUnitMachine);
            }
            catch (Exception reason)
            {
                // Only the message is logged; values written to the data before the failure stay
                // in place.
                Logger.Error("Communication error: " + reason.Message);
            }
            SerialPort.Unlock("DoAdditionalWork");
            // Raised after every cycle, including one that failed.
            this.OnDataUpdateComplete();
        }

        /// <summary>
        /// Single entry point for instrument writes; callers set MixValueSetPt first because the
        /// command reads it at send time.
        /// </summary>
        public void ExecuteCommand(LNISwissGasSonimixCommands command)
        {
            SerialPort.Lock("DoAdditionalWork");
            try
            { 
                switch (command)
                {
                    case LNISwissGasSonimixCommands.SetMixValue:
                        // The set point is sent with the invariant decimal point. ForceRead asks for
                        // a fresh read after the write.
                        Commands.SLST(this.SerialPort, MixValueSetPt.ToString(System.Globalization.CultureInfo.InvariantCulture), Channel);
                        ForceRead = true;
                        break;
                }              
            }
            catch (Exception reason)
            {

            }
            SerialPort.Unlock("DoAdditionalWork");
        }

        protected override void Profiler_RegisterProperties()
        {

        }

        public override bool Profiler_NotificationReceived(Record<PropertyWithLanguage<PropertyKeysE>> setPoint, int index, Step step)
        {

            // Only the Temperature and Status properties of the step's own record are read.
            List<Enum> items = new List<Enum> {PropertyKeysE.Temperature, PropertyKeysE.Status};

            var settings = step.Record.GetProperties(items);
            StatusE status = (StatusE)settings[PropertyKeysE.Status].Value;
            // A completed step sends nothing. Otherwise the step's Temperature value, taken as °C,
            // is converted to SI and used as the mix set point. It is sent, and an immediate poll
            // cycle follows so the data reflect the instrument.
            if (status != StatusE.Completed)
            {
                MixValueSetPt = Physics.UnitMan.Instance.ToSI((double)settings[PropertyKeysE.Temperature].Value, Physics.UnitE.TemperatureInCelsius);
                ExecuteCommand(LNISwissGasSonimixCommands.SetMixValue);
                this.DoAdditionalWork();            
            }

            // Returns true in every case, whether or not the step was completed.
            return (true);
        }


        //  NaviItem tree
        //-----------------
        private TreeNode<NaviItemBase> CreateTree()
        {
            const NaviItemBase.ActivationE hidden = NaviItemBase.ActivationE.Hidden;
            const NaviItemBase.ActivationE disabled = NaviItemBase.ActivationE.Disabled;
            const NaviItemBase.ActivationE enabled = NaviItemBase.ActivationE.Enabled;
            // isActive is the activation for the nodes that are not always hidden: enabled only
            // when the full-menu-tree beta feature is on, otherwise disabled.
            NaviItemBase.ActivationE isActive = Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree ? enabled : disabled;

            // The root is hidden, and each leaf carries a ReasonE that PostActionHandler switches
            // on.
            TreeNode<NaviItemBase> tree = new TreeNode<NaviItemBase>(new NaviItem("root", hidden));

            //  Session
            //-------------
            var sessionNode = tree.AddChild(new NaviItem("Session", hidden));
            sessionNode.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, hidden));
            sessionNode.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, hidden));
            sessionNode.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, hidden));

            //  Data
            //-------------
            var dataNode = tree.AddChild(new NaviItem("Data", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? hidden : isActive));

            // Average and stddev
            var averageAndStdDevNode = dataNode.AddChild(new NaviItem("Average and stddev", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? hidden : isActive));
            // When EnableAverageAndStdDevClearing is on, the Data and Average nodes are hidden;
            // otherwise they follow isActive. The sample-window leaves are hidden in every case.
            averageAndStdDevNode.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, hidden));
            averageAndStdDevNode.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, hidden));
            averageAndStdDevNode.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, hidden));
            averageAndStdDevNode.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, hidden));
            averageAndStdDevNode.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, hidden));
            averageAndStdDevNode.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, hidden));
            averageAndStdDevNode.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, hidden));

            //  Settings
            //-------------
            var settingsNode = tree.AddChild(new NaviItem("Settings", hidden));
            // Common is the only leaf that follows isActive; every other leaf in this tree is
            // hidden.
            settingsNode.AddChild(new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon, isActive));

            // Units
            //----------------
            var unitsNode = settingsNode.AddChild(new NaviItem("Units", hidden));

            // Pressure
            var pressureNode = unitsNode.AddChild(new NaviItem("Pressure", hidden));
            // Unit leaves carry the UnitE to apply as their extra argument.
            pressureNode.AddChild(new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, hidden, Physics.UnitE.PressureInPascal));
            pressureNode.AddChild(new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, hidden, Physics.UnitE.PressureInHectoPascal));
            pressureNode.AddChild(new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, hidden, Physics.UnitE.PressureInMilliBar));
            pressureNode.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, hidden, Physics.UnitE.PressureInBar));
            pressureNode.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, hidden, Physics.UnitE.PressureInPsia));

            // Flow                                 
            var flowNode = unitsNode.AddChild(new NaviItem("Flow", hidden));
            flowNode.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, hidden, Physics.UnitE.FlowInLitersPerMinute));
            flowNode.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, hidden, Physics.UnitE.FlowInLitersPerHour));

            // Temperature
            var temperatureNode = unitsNode.AddChild(new NaviItem("Temperature", hidden));
            temperatureNode.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, hidden, Physics.UnitE.TemperatureInCelsius));
            temperatureNode.AddChild(new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, hidden, Physics.UnitE.TemperatureInKelvin));
            temperatureNode.AddChild(new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, hidden, Physics.UnitE.TemperatureInFahrenheit));

            var absHumidityNode = unitsNode.AddChild(new NaviItem("Absolute humidity", hidden));
            absHumidityNode.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, hidden, Physics.UnitE.AbsHumidityInGrammPerLiter));
            absHumidityNode.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, hidden, Physics.UnitE.AbsHumidityInGrammPerMeters3));
            absHumidityNode.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, hidden, Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));

            // Language
            //-----------
            var languageNode = settingsNode.AddChild(new NaviItem("Language", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport ? hidden : isActive));
            // Language leaves carry the language name string; their parent node is hidden when
            // EnableLanguageSupport is on.
            languageNode.AddChild(new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, hidden, "Development"));
            languageNode.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, hidden, "English"));
            languageNode.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, hidden, "German"));
            languageNode.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, hidden, "French"));

            // Its reason, OnSetReferences, is the only one PostActionHandler acts on.
            settingsNode.AddChild(new NaviItem("Select references", NaviItem.ReasonE.OnSetReferences, hidden));

            //  Tools
            //--------
            var toolsNode = tree.AddChild(new NaviItem("Tools", hidden));
            toolsNode.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, hidden));

            //  About
            //--------
            var aboutNode = tree.AddChild(new NaviItem("About", hidden));
            aboutNode.AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp, hidden));

            return tree;
        }

        private void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
        {
            // Only OnSetReferences does work, by opening SelectReferences; OnHelp and all other
            // reasons do nothing, and the data and type arguments are not read.
            switch (reason)
            {
                case NaviItem.ReasonE.OnHelp:
                    break;
                case NaviItem.ReasonE.OnSetReferences:
                    SelectReferences();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Opens the reader's settings modally; only an accepted dialog calls DV.UpdateKeyList and
        /// saves Settings.
        /// </summary>
        public void SelectReferences()
        {
            VMBasicInstrumentSettings vm = new VMBasicInstrumentSettings(Settings)
            {
                SizeToVerticalContent = false,
                WindowHeight = 800,
                ShowChannelsTitle = false
            };
            VBasicInstrumentSettings v = new VBasicInstrumentSettings(vm);
            v.ShowDialog();
            // DialogResult is a nullable bool, so a cancelled or closed dialog gives false or null
            // and skips both calls.
            if (v.DialogResult == true)
            {
                DV.UpdateKeyList();
                Settings.Save(true);
            }
        }
    }
}
