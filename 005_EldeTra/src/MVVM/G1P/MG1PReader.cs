/*
 * Drives a humidity generator instrument over a shared serial port. At construction it switches
 * the instrument's control loops on. It then turns user, remote and profiler set points into
 * write-and-verify commands, and derives dew point, frost point and heater means from channel
 * data. Set points arrive through MSetPoint change events, the nested SetPoint class and profiler
 * steps, and all end in the Set… methods, which cache the last value in a nullable field before
 * sending it. DoAdditionalWork re-sends the cached flow and the set point of the current
 * _controlMode, so those fields are the state that links every path. Each device exchange sits
 * between SerialPort.Lock and Unlock, and several entry points catch every exception so that their
 * Unlock still runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using EldeTra.Core;
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.lib;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using EldeTra.MVVM.Instruments._Shared.Scripting;
using EldeTra.MVVM.Profiler;
using DRASATIX.WPF.Tools.Communication;
using DRASATIX.WPF.Tools.Language;
using DRASATIX.WPF.Tools.Physics;
using static DRASATIX.WPF.Tools.Physics.Physics;
using NLog;
using DRASATIX.WPF.Tools.UserControls.SetPoint;
using PCLTools.Navigation;

namespace EldeTra.MVVM.G1P
{
    public class MG1PReader : MBasicInstrumentReaderWithProfiler, IProfiler
    {
        /// <summary>
        /// Adapter that exposes one G1P set point under a string key. The key is parsed as a G1PKey
        /// on every call, so a key that is not a G1PKey name makes Get return its default and Set
        /// do nothing. Both directions hold the reader's serial port lock for the whole call.
        /// </summary>
        public class SetPoint : AbstractSetPoint
        {
            #region Members

            /// <summary>
            /// Reader whose serial port, communication terminators and setters every call goes
            /// through.
            /// </summary>
            private MG1PReader _reader;

            #endregion

            #region Constructors

            public SetPoint(string key, MG1PReader reader) : base(key)
            {
                _reader = reader;
            }

            #endregion

            #region Methods

            /// <summary>
            /// Reads the current value for Key. Three keys query the instrument directly and parse
            /// the reply with en-US rules, so a dot is the decimal separator. FLOWSET, FPSET and
            /// DPSET return the reader's cached values instead of asking the device. Keys not in
            /// the switch return -999.999.
            /// </summary>
            public override double Get()
            {
                var value = -999.999;
                _reader.SerialPort.Lock("SetPoint.Get");
                try
                {
                    if (Enum.TryParse(Key, out G1PKey fullKey))
                        switch (fullKey)
                        {
                            case G1PKey.SetPtUse2Pressure:
                                // double.TryParse writes 0 to value when the reply does not parse,
                                // so an unreadable reply yields 0 rather than -999.999.
                                double.TryParse(_reader.SerialPort.WriteAndRead("pspid.run?", _reader.ConcreteComm.Communication.TerminatorSend, _reader.ConcreteComm.Communication.TerminatorReceive), NumberStyles.Any, CultureInfo.CreateSpecificCulture("en-US"), out value);
                                break;
                            case G1PKey.SetPtPreSatTemp:
                                double.TryParse(_reader.SerialPort.WriteAndRead("tpctl.a0?", _reader.ConcreteComm.Communication.TerminatorSend, _reader.ConcreteComm.Communication.TerminatorReceive), NumberStyles.Any, CultureInfo.CreateSpecificCulture("en-US"), out value);
                                break;
                            case G1PKey.SetPtHB1Heaters:
                                double.TryParse(_reader.SerialPort.WriteAndRead("telctl.a0?", _reader.ConcreteComm.Communication.TerminatorSend, _reader.ConcreteComm.Communication.TerminatorReceive), NumberStyles.Any, CultureInfo.CreateSpecificCulture("en-US"), out value);
                                break;
                            case G1PKey.FLOWSET:
                                // Reading .Value on a null cache throws InvalidOperationException,
                                // which the catch swallows, leaving -999.999. This is the result
                                // until a flow rate has been set once.
                                value = _reader.GetFlowRateInUnitMachine().Value;
                                break;
                            case G1PKey.FPSET:
                                // FPSET comes back converted to SI through the FPSET channel unit,
                                // while FLOWSET and DPSET come back in machine units. With no
                                // frost point cached, the cast inside throws into the catch.
                                value = _reader.GetFrostPointInUnitSI().Value;
                                break;
                            case G1PKey.DPSET:
                                value = _reader.GetDewPointInUnitMachine().Value;
                                break;
                        }
                }
                catch
                {
                    // ignored
                }

                // Unlock sits after a catch that swallows everything, so the lock taken above is
                // released on every path through the try.
                _reader.SerialPort.Unlock("SetPoint.Get");
                return value;
            }

            /// <summary>
            /// Overload for callers that need no error text; the text is dropped.
            /// </summary>
            public override bool Set(double value)
            {
                var dummy = "";
                return Set(value, ref dummy);
            }

            /// <summary>
            /// Forwards value to the matching reader setter under the port lock. The result is
            /// false only when Key parses to a G1PKey outside the six listed cases. A key that does
            /// not parse, or a setter that throws, still returns true because the exception is
            /// swallowed. The error argument is not written here.
            /// </summary>
            public override bool Set(double value, ref string error)
            {
                var success = true;
                _reader.SerialPort.Lock("SetPoint.Set");

                try
                {
                    if (Enum.TryParse(Key, out G1PKey fullKey))
                        switch (fullKey)
                        {
                            case G1PKey.SetPtUse2Pressure:
                                _reader.SetUse2Pressure(value);
                                break;
                            case G1PKey.SetPtPreSatTemp:
                                _reader.SetPreSaturationTemperature(value);
                                break;
                            case G1PKey.SetPtHB1Heaters:
                                _reader.SetHB1Heaters(value);
                                break;
                            case G1PKey.FLOWSET:
                                _reader.SetFlowRate(value);
                                break;
                            case G1PKey.FPSET:
                                // value arrives in SI. It is converted to the FPSET channel's
                                // machine unit here, and SetFrostPoint converts it back to SI with
                                // the same unit before working out the saturation pressure.
                                // FirstOrDefault yields null if no FPSET channel exists, and the
                                // member access then throws into the catch.
                                var unitFP = _reader._data.Channels.FirstOrDefault(c => c.Key == G1PKey.FPSET.ToString()).UnitMachine;
                                var FP = UnitMan.Instance.FromSI(value, unitFP);
                                _reader.SetFrostPoint(FP);
                                break;
                            case G1PKey.DPSET:
                                var unitDP = _reader._data.Channels.FirstOrDefault(c => c.Key == G1PKey.DPSET.ToString()).UnitMachine;
                                var DP = UnitMan.Instance.FromSI(value, unitDP);
                                _reader.SetDewPoint(DP);
                                break;
                            default:
                                success = false;
                                break;
                        }
                }
                catch
                {
                    // ignored
                }

                _reader.SerialPort.Unlock("SetPoint.Set");
                return success;
            }
            #endregion
        }
        #region Members

        #endregion

        #region Constructors

        #endregion

        #region Methods

        /// <summary>
        /// Registers six remote set points in the inherited SetPoints collection, each keyed by its
        /// enum name and bound to this reader. The keys must match the cases in SetPoint.Get and
        /// SetPoint.Set; otherwise Get returns its default and Set reports false.
        /// </summary>
        public override void RegisterSetPoints(Dictionary<string, ISetPt> setPoints)
        {
            SetPoints.Add(G1PKey.SetPtUse2Pressure.ToString(), new MG1PReader.SetPoint(G1PKey.SetPtUse2Pressure.ToString(), this));
            SetPoints.Add(G1PKey.SetPtPreSatTemp.ToString(), new MG1PReader.SetPoint(G1PKey.SetPtPreSatTemp.ToString(), this));
            SetPoints.Add(G1PKey.SetPtHB1Heaters.ToString(), new MG1PReader.SetPoint(G1PKey.SetPtHB1Heaters.ToString(), this));
            SetPoints.Add(G1PKey.FLOWSET.ToString(), new MG1PReader.SetPoint(G1PKey.FLOWSET.ToString(), this));
            SetPoints.Add(G1PKey.FPSET.ToString(), new MG1PReader.SetPoint(G1PKey.FPSET.ToString(), this));
            SetPoints.Add(G1PKey.DPSET.ToString(), new MG1PReader.SetPoint(G1PKey.DPSET.ToString(), this));
        }

        /// <summary>
        /// Control modes of the reader. Their implicit values 0 to 8 line up with
        /// controlModeMappings in the constructor and with the cast of the profiler's control mode,
        /// so reordering members would change which mode a stored number selects.
        /// </summary>
        public enum G1PControlModes
        {
            Unknown,
            ControlModeRH1,
            ControlModeRH2,
            ControlModeRH3,
            ControlModeDP,
            ControlModeFP,
            ControlModeSP,
            ControlModeMixingRatio,
            ControlModePercentVolume
        }

        /// <summary>
        /// Key the instrument was connected as. The constructor also copies it to the communication
        /// object. KeyE.MBWHB1 adds six heater loops at start-up and the heater means in
        /// DoAdditionalWork.
        /// </summary>
        public InstrumentCommunications.KeyE SubType { get; private set; }

        /// <summary>
        /// The only way to create a reader, since the constructor is private. A State still
        /// Undefined after construction is promoted to Ready. Any other state set during
        /// construction makes this return null, so callers must check for null.
        /// </summary>
        public static MG1PReader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode, ProfilerModeE profilerMode, InstrumentCommunications.KeyE connectAs)
        {
            var inst = new MG1PReader(iosp, data, debugMode, profilerMode, connectAs);
            if (inst.State == StateE.Undefined) inst.State = StateE.Ready;

            return inst.State == StateE.Ready ? inst : null;
        }

        /// <summary>
        /// Set point models built in the constructor. Each uses GetValueInUnitSI as its value
        /// source and reports user changes through MSetPoint_SetPtChangedEvent.
        /// </summary>
        public DRASATIX.WPF.Tools.UserControls.SetPoint.MSetPoint MSetPointUse2Pressure { get; set; }
        public DRASATIX.WPF.Tools.UserControls.SetPoint.MSetPoint MSetPointFrostPoint { get; set; }
        public DRASATIX.WPF.Tools.UserControls.SetPoint.MSetPoint MSetPointPreSaturationTemperature { get; set; }
        public DRASATIX.WPF.Tools.UserControls.SetPoint.MSetPoint MSetPointFlowRate { get; set; }
        public DRASATIX.WPF.Tools.UserControls.SetPoint.MSetPoint MSetPointUseFlowCorrection { get; set; }
        public DRASATIX.WPF.Tools.UserControls.SetPoint.MSetPoint MSetPointSatPressureSetPoint { get; set; }
        public DRASATIX.WPF.Tools.UserControls.SetPoint.MSetPoint MSetPointHB1HeatersSetPoint { get; set; }

        #region Setpoint fetcher/validator

        /// <summary>
        /// Value source shared by every MSetPoint. Local… keys return the value the user entered in
        /// that MSetPoint; other keys return the live channel value in SI from Data. The key must
        /// be a G1PKey, because unboxing another enum type throws InvalidCastException. The
        /// MSetPoint properties must already be assigned when a Local… key is asked for.
        /// </summary>
        private double GetValueInUnitSI(Enum key)
        {
            if ((G1PKey)key == G1PKey.LocalSetPtUse2Pressure) return MSetPointUse2Pressure.LocalSetPtInUnitSI;
            if ((G1PKey)key == G1PKey.SetPtUse2Pressure) return Data.GetValueInUnitSI(G1PKey.SetPtUse2Pressure.ToString());
            if ((G1PKey)key == G1PKey.LocalSetPtFrostPoint) return MSetPointFrostPoint.LocalSetPtInUnitSI;
            if ((G1PKey)key == G1PKey.FPSET) return Data.GetValueInUnitSI(G1PKey.FPSET.ToString());
            if ((G1PKey)key == G1PKey.FROSTPOINT) return Data.GetValueInUnitSI(G1PKey.FROSTPOINT.ToString());
            if ((G1PKey)key == G1PKey.LocalSetPtPreSatTemperature) return MSetPointPreSaturationTemperature.LocalSetPtInUnitSI;
            if ((G1PKey)key == G1PKey.SetPtPreSatTemp) return Data.GetValueInUnitSI(G1PKey.SetPtPreSatTemp.ToString());
            if ((G1PKey)key == G1PKey.PRESATTEMP) return Data.GetValueInUnitSI(G1PKey.PRESATTEMP.ToString());
            if ((G1PKey)key == G1PKey.LocalSetPtHB1HeatersSetPoint) return MSetPointHB1HeatersSetPoint.LocalSetPtInUnitSI;
            if ((G1PKey)key == G1PKey.SetPtHB1Heaters) return Data.GetValueInUnitSI(G1PKey.SetPtHB1Heaters.ToString());
            if ((G1PKey)key == G1PKey.HB1Heaters) return Data.GetValueInUnitSI(G1PKey.HB1Heaters.ToString());
            if ((G1PKey)key == G1PKey.LocalSetPtFlowRate) return MSetPointFlowRate.LocalSetPtInUnitSI;
            if ((G1PKey)key == G1PKey.FLOWSET) return Data.GetValueInUnitSI(G1PKey.FLOWSET.ToString());
            // Comparison value for the flow set point. When the use-flow-correction entry is
            // exactly 1, it is the corrected flow converted from the FLOWSET channel's machine
            // unit to SI; otherwise it is the flow the user entered. Before any corrected flow is
            // computed the field holds -999, which is then converted like any other number.
            if ((G1PKey)key == G1PKey.LocalCompareSetPtFlowRate) return MSetPointUseFlowCorrection.LocalSetPtInUnitSI == 1 ? UnitMan.Instance.ToSI(_flowCorrectedInUnitMachine.Value, Data.GetUnitMachine(G1PKey.FLOWSET.ToString())) : MSetPointFlowRate.LocalSetPtInUnitSI;
            if ((G1PKey)key == G1PKey.FLOWRATE) return Data.GetValueInUnitSI(G1PKey.FLOWRATE.ToString());
            if ((G1PKey)key == G1PKey.LocalSetPtUseFlowCorrection) return MSetPointUseFlowCorrection.LocalSetPtInUnitSI;
            if ((G1PKey)key == G1PKey.LocalSetPtSatPressureSetPoint) return MSetPointSatPressureSetPoint.LocalSetPtInUnitSI;
            if ((G1PKey)key == G1PKey.SetPtUseFlowCorrection) return Data.GetValueInUnitSI(G1PKey.SetPtUseFlowCorrection.ToString());
            // Any key not listed above falls through to the fixed value 10.
            return 10;
        }

        /// <summary>
        /// Validator for the use-flow-correction entry only; any other key, or a value of 0,
        /// passes. Turning correction on is refused with an error box when the entered value is
        /// above -900 but the reference temperature reads -900 or below. SetFlowRate needs a
        /// reference temperature to compute the corrected flow.
        /// </summary>
        private bool Validate(Enum key, double value)
        {
            if ((G1PKey)key == G1PKey.LocalSetPtUseFlowCorrection && value != 0)
            {
                var referenceTemp = Data.GetValueInUnitSI(G1PKey.ReferenceTemperature.ToString());
                // For example, an entry of 1 with a reference temperature of -999 is refused,
                // while the same entry with 21.5 is accepted.
                if (MSetPointUseFlowCorrection.LocalSetPtInUnitUser > -900 && referenceTemp <= -900)
                {
                    var caption = LanguageMan.Instance.GetText("Setpoint error");
                    var messageBoxText = LanguageMan.Instance.GetText("Could not set flowrate. If flow correction is enabled a reference temperature channel has to be defined.");
                    var res = MessageBox.Show(messageBoxText, caption, MessageBoxButton.OK, MessageBoxImage.Error);

                    return false;
                }
            }

            return true;
        }

        #endregion

        public enum ProfilerModeE
        {
            TwoChannels,
            ThreeChannels,
            FourChannels
        }

        /// <summary>
        /// Profiler data for this instrument. It is initialised once near the end of the
        /// constructor with Initialize(null, false).
        /// </summary>
        public IProfilerData PData { get; set; } = new ProfilerDataG1P();
        /// <summary>
        /// Overwritten by the constructor's profilerMode argument, so this initializer only holds
        /// until then.
        /// </summary>
        private ProfilerModeE _profilerMode = ProfilerModeE.ThreeChannels;

        public double Use2PressureInstrumentSetPtInSI { get; private set; } = double.MinValue;
        public double PreSatTemperatureInstrumentSetPtInSI { get; private set; } = double.MinValue;
        public double HB1HeatersInstrumentSetPtInSI { get; private set; } = double.MinValue;
        public double SatTemperatureInstrumentSetPtInSI { get; private set; } = double.MinValue;
        public double FlowInstrumentSetPt { get; private set; } = double.MinValue;
        public double UseFlowCorrectionInstrumentSetPtInSI { get; private set; } = double.MinValue;

        public int SatTempCnt = 0;
        public double SatTemp = -999;

        /// <summary>
        /// Active control mode. DoAdditionalWork uses it to pick which cached set point to re-send.
        /// The mode setters switch it on entry, even when they then return without sending; the
        /// mixing ratio and percent volume setters do so only when setControlMode is true. The
        /// constructor starts in ControlModeFP.
        /// </summary>
        public G1PControlModes _controlMode;

        #region Members G1P
        /// <summary>
        /// The correction flag starts false, so flows are sent uncorrected until
        /// SetUseFlowCorrection turns it on. The corrected flow starts at -999 and is published in
        /// FlowSetCorrected by DoAdditionalWork.
        /// </summary>
        private bool? _useFlowCorrectionInUnitMachine = false;
        private double? _flowCorrectedInUnitMachine = -999;
        #endregion

        /// <summary>
        /// Last set points in machine units, cached by their setters. null means no value has been
        /// given yet. The parameterless calls from DoAdditionalWork re-send the cached value, or
        /// return at once while it is null.
        /// </summary>
        private double? _satPressInUnitMachine;
        private double? _mixingRatioInUnitMachine;
        private double? _percentVolumeInUnitMachine;
        private double? _rh1InUnitMachine;
        private double? _rh2InUnitMachine;
        private double? _rh3InUnitMachine;

        private bool? _use2PressureInUnitMachine;
        private double? _preSatTemperatureInUnitMachine;
        private double? _hb1HeatersInUnitMachine;
        private double? _satTemperatureInUnitMachine;
        private double? _flowRateInUnitMachine;

        private double? _dewPointInUnitMachine;
        private double? _frostPointInUnitMachine;

        /// <summary>
        /// Builds the set point models and extra channels. Then, holding the port lock, it switches
        /// the instrument's control loops on with write-and-verify pairs, collecting every failure
        /// instead of stopping at the first. Failures are shown together after the lock is
        /// released. The menu and view are added only when the application has a main window, so
        /// the reader can also run without one.
        /// </summary>
        private MG1PReader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode, ProfilerModeE profilerMode, InstrumentCommunications.KeyE connectAs) : base(iosp, data, debugMode, true, false, false)
        {
            SubType = connectAs;
            // The communication object is given the same connection key, so code working with iosp
            // sees the same subtype.
            iosp.ConnectedAs = connectAs;

            // Labels for the two on/off set points: 0 shows Off and 1 shows On. Both MSetPoints
            // share this one collection instance.
            var offOnMappings = new System.Collections.ObjectModel.ObservableCollection<MSetPoint.Mapping>
            {
                new MSetPoint.Mapping { Value = 0, Label = "Off" },
                new MSetPoint.Mapping { Value = 1, Label = "On" }
            };

            // Labels for control-mode numbers. The values must stay in step with the order of
            // G1PControlModes.
            var controlModeMappings = new System.Collections.ObjectModel.ObservableCollection<MSetPoint.Mapping>
            {
                new MSetPoint.Mapping { Value = 0, Label = "Unknown" },
                new MSetPoint.Mapping { Value = 1, Label = "ControlModeRH1" },
                new MSetPoint.Mapping { Value = 2, Label = "ControlModeRH2" },
                new MSetPoint.Mapping { Value = 3, Label = "ControlModeRH3" },
                new MSetPoint.Mapping { Value = 4, Label = "ControlModeDP" },
                new MSetPoint.Mapping { Value = 5, Label = "ControlModeFP" },
                new MSetPoint.Mapping { Value = 6, Label = "ControlModeSP" },
                new MSetPoint.Mapping { Value = 7, Label = "ControlModeMixingRatio" },
                new MSetPoint.Mapping { Value = 8, Label = "ControlModePercentVolume" }
            };

            // Each MSetPoint gets a caption, the shared value source, the G1PKey values it will
            // ask that source for, a unit and a range. Here the range is 0 to 1; for the frost
            // point it is -150 to 150. Every model is wired to the same change handler, which
            // routes through SendSetPt.
            MSetPointUse2Pressure = new MSetPoint("Use 2 pressure", GetValueInUnitSI, G1PKey.LocalSetPtUse2Pressure, G1PKey.SetPtUse2Pressure, G1PKey.SetPtUse2Pressure, Physics.UnitE.DimensionlessWithNoFactor, 0, 1, true) { Mappings = offOnMappings };
            MSetPointUse2Pressure.SetPtChangedEvent += MSetPoint_SetPtChangedEvent;

            MSetPointFrostPoint = new MSetPoint("Frostpoint", GetValueInUnitSI, G1PKey.LocalSetPtFrostPoint, G1PKey.FPSET, G1PKey.FROSTPOINT, Physics.UnitE.TemperatureInCelsius, -150.0, 150.0, false);
            MSetPointFrostPoint.SetPtChangedEvent += MSetPoint_SetPtChangedEvent;

            // The flow model also gets LocalCompareSetPtFlowRate, which GetValueInUnitSI answers
            // with either the corrected flow or the entered flow.
            MSetPointFlowRate = new MSetPoint("Flowrate", GetValueInUnitSI, G1PKey.LocalSetPtFlowRate, G1PKey.LocalCompareSetPtFlowRate, G1PKey.FLOWSET, G1PKey.FLOWRATE, Physics.UnitE.FlowInLitersPerMinute, 0, 20, false);
            MSetPointFlowRate.SetPtChangedEvent += MSetPoint_SetPtChangedEvent;

            // Starts at 0 to 100. SetPreSaturationTemperatureLimitation later moves the upper
            // limit between 100 and 200.
            MSetPointPreSaturationTemperature = new MSetPoint("Presaturation temperatre", GetValueInUnitSI, G1PKey.LocalSetPtPreSatTemperature, G1PKey.SetPtPreSatTemp, G1PKey.PRESATTEMP, Physics.UnitE.TemperatureInCelsius, 0, 100, false);
            MSetPointPreSaturationTemperature.SetPtChangedEvent += MSetPoint_SetPtChangedEvent;

            MSetPointHB1HeatersSetPoint = new MSetPoint("HB1 heaters", GetValueInUnitSI, G1PKey.LocalSetPtHB1HeatersSetPoint, G1PKey.SetPtHB1Heaters, G1PKey.HB1Heaters, Physics.UnitE.TemperatureInCelsius, -150.0, 150.0, false);
            MSetPointHB1HeatersSetPoint.SetPtChangedEvent += MSetPoint_SetPtChangedEvent;

            // Only this model is given Validate, so only changes to use flow correction can be
            // refused before they are sent.
            MSetPointUseFlowCorrection = new MSetPoint("Use flow correction", GetValueInUnitSI, Validate, G1PKey.LocalSetPtUseFlowCorrection, G1PKey.SetPtUseFlowCorrection, G1PKey.SetPtUseFlowCorrection, Physics.UnitE.DimensionlessWithNoFactor, 0, 1, true) { Mappings = offOnMappings };
            MSetPointUseFlowCorrection.SetPtChangedEvent += MSetPoint_SetPtChangedEvent;

            MSetPointSatPressureSetPoint = new MSetPoint("Saturation pressure", GetValueInUnitSI, G1PKey.LocalSetPtSatPressureSetPoint, G1PKey.SetPtPreSatTemp, G1PKey.SATPRESSURE, Physics.UnitE.PressureInPascal, 0, 2000000, false);
            MSetPointSatPressureSetPoint.SetPtChangedEvent += MSetPoint_SetPtChangedEvent;

            _profilerMode = profilerMode;

            // Reference temperature channel, registered both in Data and through AddChannel.
            // DoAdditionalWork fills it from the channel that GetChannel returns for this key.
            // Flow correction, Validate and the dew and frost point calculations read it.
            var channelReferenceTemperature = new MBasicInstrumentChannel(G1PKey.ReferenceTemperature.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "");
            Data.Channels.Add(channelReferenceTemperature);
            AddChannel(Physics.CategoryE.Temperature, G1PKey.ReferenceTemperature, "Reference temperature", channelReferenceTemperature);

            // Channels for values this reader computes or sets rather than reads from the device.
            // FPSET is the only one created with the set-point-with-remote-access type.
            data.Channels.Add(new MBasicInstrumentChannel(G1PKey.DPSET.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, ""));
            data.Channels.Add(new MBasicInstrumentChannel(G1PKey.FPSET.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, MBasicInstrumentChannel.TypeE.SetPointWithRemoteAccess));
            data.Channels.Add(new MBasicInstrumentChannel(G1PKey.DEWPOINT.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, ""));
            data.Channels.Add(new MBasicInstrumentChannel(G1PKey.FROSTPOINT.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, ""));
            data.Channels.Add(new MBasicInstrumentChannel(G1PKey.SetPtUseFlowCorrection.ToString(), new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor, false, ""));
            data.Channels.Add(new MBasicInstrumentChannel(G1PKey.FlowSetCorrected.ToString(), new OwnerInfo(this), Physics.CategoryE.Flow, Physics.UnitE.FlowInLitersPerMinute, Physics.UnitE.FlowInLitersPerMinute, false, ""));

            // The whole start-up sequence runs under one lock, so other lock holders cannot
            // interleave with the writes and their verification reads.
            SerialPort.Lock("MG1PReader.MG1PReader");

            // Starts in frost point mode. With no frost point cached yet, DoAdditionalWork's call
            // to SetFrostPoint returns at once until one is given.
            _controlMode = G1PControlModes.ControlModeFP;

            // Each WriteAndValidate returns null on success or a message on failure. The failures
            // are gathered here so that every step is still attempted.
            var exceptionList = new List<string>();

            // turn run flag on
            var ex = WriteAndValidate("fpid.run=1", "fpid.run?", "1");
            if (ex != null) exceptionList.Add(ex);

            ex = WriteAndValidate("airon=1", "airon?", "1");
            if (ex != null) exceptionList.Add(ex);

            // turn lppid on
            ex = WriteAndValidate("lppid.run=1", "lppid.run?", "1");
            if (ex != null) exceptionList.Add(ex);

            // turn TP line on
            ex = WriteAndValidate("tppid.run=1", "tppid.run?", "1");
            if (ex != null) exceptionList.Add(ex);

            // Only the MBWHB1 subtype switches on these six heater loops; other subtypes skip
            // them.
            if (SubType == InstrumentCommunications.KeyE.MBWHB1)
            {
                // turn TEL heater on
                ex = WriteAndValidate("TELPID.run=1", "TELPID.run?", "1");
                if (ex != null) exceptionList.Add(ex);

                // turn TTU heater on
                ex = WriteAndValidate("TTUPID.run=1", "TTUPID.run?", "1");
                if (ex != null) exceptionList.Add(ex);

                // turn TFI heater on
                ex = WriteAndValidate("TFIPID.run=1", "TFIPID.run?", "1");
                if (ex != null) exceptionList.Add(ex);

                // turn TEV heater on
                ex = WriteAndValidate("TEVPID.run=1", "TEVPID.run?", "1");
                if (ex != null) exceptionList.Add(ex);

                // turn TAI heater on
                ex = WriteAndValidate("TAIPID.run=1", "TAIPID.run?", "1");
                if (ex != null) exceptionList.Add(ex);

                // turn TT heaters on
                ex = WriteAndValidate("TTPID.run=1", "TTPID.run?", "1");
                if (ex != null) exceptionList.Add(ex);
            }
           
            // Released before any message box, so the modal dialog does not hold the port.
            SerialPort.Unlock("MG1PReader.MG1PReader");

            if (exceptionList.Count > 0)
            {
                ShowInitError(exceptionList);
            }

            // Adds the instrument menu, only where the main window is. Actions chosen in it are
            // routed to PostActionHandler.
            if (Core.Controller.Instance.HasMainWindow)
            {
                AddMenu();
            }

            // Profiler data is initialised whether or not a main window exists; only the menu and
            // the view depend on it.
            PData.Initialize(null, false);
            if (Core.Controller.Instance.HasMainWindow)
            {
                AddViews();
            }
        }

        /// <summary>
        /// Joins all failure messages, one per line, and asks the user to reconnect. It only
        /// informs the user and leaves the reader's state as it is.
        /// </summary>
        private static void ShowInitError(List<string> exceptionList)
        {
            MessageBox.Show(string.Join(Environment.NewLine, exceptionList) + Environment.NewLine + "Please disconnect and connect G1P again!", "G1P initialization error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Menu content built by CreateTree goes into Section3 of UC.
        /// </summary>
        private void AddMenu()
        {
            UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentMenu(UC, this, CreateTree(), null, PostActionHandler));
        }

        /// <summary>
        /// Adds the G1P control view, bound to a view model over this reader, also into Section3.
        /// </summary>
        private void AddViews()
        {
            UC.AddContent(InstrumentView.ContentSection.Section3, new VG1PControl(new VMG1PControl(this)), false);
        }

        #region OnSetPointChanged

        /// <summary>
        /// Forwards a user change from any MSetPoint. The event's read key picks the instrument
        /// command in SendSetPt, and the locally entered value is passed in SI.
        /// </summary>
        private void MSetPoint_SetPtChangedEvent(object sender, MSetPoint.SetPtChangedEventArgs e)
        {            
            SendSetPt((G1PKey)e.ReadSetPtKey, e.LocalSetPtInUnitSI);
        }

        #endregion

        #region OnNotificationReceived

        /// <summary>
        /// Central dispatcher from an SI value to an instrument setter. It finds the channel whose
        /// Key equals the enum name, converts the value to that channel's machine unit and calls
        /// the setter for the key. A key without a channel, or one missing from the switch, sends
        /// nothing. Exceptions are swallowed so the lock is always released, and the setters take
        /// the port lock again inside this one.
        /// </summary>
        public void SendSetPt(G1PKey key, double valueInSI)
        {
            SerialPort.Lock("MG1PReader.SendSetPt");
            try
            {
                var channel = _data.Channels.FirstOrDefault(c => c.Key == key.ToString());
                if (channel != null)
                {
                    var unitMachine = channel.UnitMachine;

                    // The setters all expect machine units. For example, for FLOWSET with a
                    // channel in L/Min, FromSI turns the SI flow into L/Min before flowset= is
                    // written.
                    var valueInMachine = UnitMan.Instance.FromSI(valueInSI, unitMachine);

                    // The RH, saturation pressure, mixing ratio and percent volume keys pass force
                    // true; the other setters take only the value. A mode setter reached here also
                    // changes _controlMode, so a dew point sent through this switch makes
                    // DoAdditionalWork keep re-sending the dew point.
                    switch (key)
                    {
                        case G1PKey.RH1SET:
                            SetRH1(true, valueInMachine);
                            break;
                        case G1PKey.RH2SET:
                            SetRH2(true, valueInMachine);
                            break;
                        case G1PKey.RH3SET:
                            SetRH3(true, valueInMachine);
                            break;
                        case G1PKey.PSPIDSETPT:
                            SetSatPress(true, valueInMachine);
                            break;
                        case G1PKey.MixingRatioSetPt:
                            SetMixingRatio(true, valueInMachine);
                            break;
                        case G1PKey.PercentVolumeSetPt:
                            SetPercentVolume(true, valueInMachine); ;
                            break;
                        case G1PKey.DPSET:
                            SetDewPoint(valueInMachine);
                            break;
                        case G1PKey.FPSET:
                            SetFrostPoint(valueInMachine);
                            break;
                        case G1PKey.SetPtUse2Pressure:
                            SetUse2Pressure(valueInMachine);
                            break;
                        case G1PKey.SetPtPreSatTemp:
                            SetPreSaturationTemperature(valueInMachine);
                            break;
                        case G1PKey.SetPtHB1Heaters:
                            SetHB1Heaters(valueInMachine);
                            break;
                        case G1PKey.TSSET:
                            SetSaturationTemperature(valueInMachine);
                            break;
                        case G1PKey.FLOWSET:
                            SetFlowRate(valueInMachine);
                            break;
                        case G1PKey.SetPtUseFlowCorrection:
                            SetUseFlowCorrection(valueInMachine);
                            break;
                    }
                }
            }
            catch (Exception) { }
            SerialPort.Unlock("MG1PReader.SendSetPt");
        }

        #endregion

        /// <summary>
        /// On each call, under the port lock, it: re-sends the cached flow and the set point of the
        /// current mode; publishes the flow-correction state; recomputes dew and frost point from
        /// the reference temperature; and, for MBWHB1, averages the heater values. Any exception
        /// ends the pass silently, and the unlock still runs.
        /// </summary>
        protected override void DoAdditionalWork()
        {
            SerialPort.Lock("DoAdditionalWork");
            Console.WriteLine("loop");
            try
            {
                // Flow is re-sent in every mode, before the mode-specific set point. With no
                // cached flow, SetFlowRate returns without sending.
                SetFlowRate();

                // Only one cached set point is re-sent per call, chosen by _controlMode. Unknown
                // matches no branch and sends nothing.
                if (_controlMode == G1PControlModes.ControlModeDP)
                    SetDewPoint();
                else if (_controlMode == G1PControlModes.ControlModeFP)
                    SetFrostPoint();

                else if (_controlMode == G1PControlModes.ControlModeSP) SetSatPress(false);
                else if (_controlMode == G1PControlModes.ControlModeMixingRatio) SetMixingRatio(false);
                else if (_controlMode == G1PControlModes.ControlModePercentVolume) SetPercentVolume(false);
                else if (_controlMode == G1PControlModes.ControlModeRH1) SetRH1(false);
                else if (_controlMode == G1PControlModes.ControlModeRH2) SetRH2(false);
                else if (_controlMode == G1PControlModes.ControlModeRH3) SetRH3(false);

                // Hack for UseFlowCorrection so that it shows always correct 
                if (_useFlowCorrectionInUnitMachine != null)
                    Data.SetValueInUnitMachine(G1PKey.SetPtUseFlowCorrection.ToString(), _useFlowCorrectionInUnitMachine != null && _useFlowCorrectionInUnitMachine.Value ? 1 : 0);
                else
                    Data.SetValueInUnitMachine(G1PKey.SetPtUseFlowCorrection.ToString(), -999);

                // Publishes the corrected flow, or -999 while the cache is null, so
                // FlowSetCorrected always carries a number.
                if (_flowCorrectedInUnitMachine != null)
                    Data.SetValueInUnitMachine(G1PKey.FlowSetCorrected.ToString(), (double)_flowCorrectedInUnitMachine);
                else
                    Data.SetValueInUnitMachine(G1PKey.FlowSetCorrected.ToString(), -999);

                var satTemperature = Data.GetValueInUnitSI(G1PKey.SATPRESSURE.ToString());
                var hb1Heaters = Data.GetValueInUnitSI(G1PKey.HB1Heaters.ToString());
                var mixingRatio = Data.GetValueInUnitSI(G1PKey.PSPIDSETPT.ToString());

                // The reference temperature is read from the Data of the reader that owns the
                // assigned channel, which may be another instrument. It is then copied into this
                // reader's ReferenceTemperature channel. Without an assigned channel, the dew and
                // frost point channels keep their previous values.
                var channelReferenceTemperature = GetChannel(G1PKey.ReferenceTemperature);
                if (channelReferenceTemperature != null)
                {
                    var referenceTemperature = channelReferenceTemperature != null ? channelReferenceTemperature.Owner.Reader.Data.GetValueInUnitSI(channelReferenceTemperature.Key) : -999;
                    Data.SetValueInUnitSI(G1PKey.ReferenceTemperature.ToString(), referenceTemperature);

                    satTemperature = Data.GetValueInUnitSI(G1PKey.SATPRESSURE.ToString());
                    var chamberPressure = Data.GetValueInUnitSI(G1PKey.CHAMBERPRESSURE.ToString());

                    // Dew point and frost point are both derived from the same three SI inputs:
                    // the reference temperature, the SATPRESSURE value re-read just above, and the
                    // chamber pressure.
                    var dewPoint = HumidityCalc.CalculateDP(referenceTemperature, satTemperature, chamberPressure);
                    Data.SetValueInUnitSI(G1PKey.DEWPOINT.ToString(), dewPoint);

                    var frostPoint = HumidityCalc.CalculateFP(referenceTemperature, satTemperature, chamberPressure);
                    Data.SetValueInUnitSI(G1PKey.FROSTPOINT.ToString(), frostPoint);
                }

                // MBWHB1 only: the HB1 set point and temperature are plain means of six channels.
                // For example, set points 40, 40, 40, 40, 40 and 46 give 246 / 6 = 41.
                if (SubType == InstrumentCommunications.KeyE.MBWHB1)
                {
                    var TELCTLA0 = Data.GetValueInUnitSI(G1PKey.TELCTLA0.ToString());
                    var TTUCTLA0 = Data.GetValueInUnitSI(G1PKey.TTUCTLA0.ToString());
                    var TFICTLA0 = Data.GetValueInUnitSI(G1PKey.TFICTLA0.ToString());
                    var TEVCTLA0 = Data.GetValueInUnitSI(G1PKey.TEVCTLA0.ToString());
                    var TAICTLA0 = Data.GetValueInUnitSI(G1PKey.TAICTLA0.ToString());
                    var TTCTLA0 = Data.GetValueInUnitSI(G1PKey.TTCTLA0.ToString());
                    var hb1heatersSetPoint = (TELCTLA0 + TTUCTLA0 + TFICTLA0 + TEVCTLA0 + TAICTLA0 + TTCTLA0) / 6;
                    Data.SetValueInUnitSI(G1PKey.SetPtHB1Heaters.ToString(), hb1heatersSetPoint);

                    var TEL = Data.GetValueInUnitSI(G1PKey.TEL.ToString());
                    var TTU = Data.GetValueInUnitSI(G1PKey.TTU.ToString());
                    var TFI = Data.GetValueInUnitSI(G1PKey.TFI.ToString());
                    var TEV = Data.GetValueInUnitSI(G1PKey.TEV.ToString());
                    var TAI = Data.GetValueInUnitSI(G1PKey.TAI.ToString());
                    var TSO = Data.GetValueInUnitSI(G1PKey.TSO.ToString());
                    var hb1heatersTemp = (TEL + TTU + TFI + TEV + TAI + TSO) / 6;
                    Data.SetValueInUnitSI(G1PKey.HB1Heaters.ToString(), hb1heatersTemp);
                }
            }
            catch (Exception) { }
            SerialPort.Unlock("DoAdditionalWork");
        }

        public double SetPtSatPressInUnitMachineLocal { get; set; }

        /// <summary>
        /// Saturation pressure mode. It switches _controlMode first and caches the value when one
        /// is given. It then writes pspid.setpt with an en-US decimal point and verifies it through
        /// pspid.setpt?. With nothing cached it returns before taking the lock; a NaN is cached but
        /// never written.
        /// </summary>
        public void SetSatPress(bool force, double? satPressInUnitMachine = null)
        {
            _controlMode = G1PControlModes.ControlModeSP;
            _satPressInUnitMachine = satPressInUnitMachine ?? _satPressInUnitMachine;

            if (_satPressInUnitMachine == null)
                return;

            SerialPort.Lock("SetSatPress");
            if (_satPressInUnitMachine != null && !double.IsNaN((double)_satPressInUnitMachine))
                WriteAndValidate("pspid.setpt=" + Convert.ToString(_satPressInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), "pspid.setpt?", _satPressInUnitMachine, PrecisionModeE.PrecisionOfExpected);
            SerialPort.Unlock("SetSatPress");
        }

        /// <summary>
        /// Mixing ratio mode: the cached ppm value is turned into a saturation pressure and written
        /// as pspid.setpt. Passing setControlMode false lets SetSaturationTemperature recompute
        /// without changing the mode. With nothing cached it returns before any calculation.
        /// </summary>
        public void SetMixingRatio(bool force, double? mixingRatioInUnitMachine = null, bool setControlMode = true)
        {
            if (setControlMode)
                _controlMode = G1PControlModes.ControlModeMixingRatio;

            _mixingRatioInUnitMachine = mixingRatioInUnitMachine ?? _mixingRatioInUnitMachine;

            if (_mixingRatioInUnitMachine == null)
                return;

            // The TSSET channel value in SI is passed through CtoK to get Kelvin. The ppm value is
            // converted to SI before the enhanced saturation pressure is computed.
            var satTemperature = Data.GetValueInUnitSI(G1PKey.TSSET.ToString());
            var ip = UnitMan.Instance.ToSI((double)_mixingRatioInUnitMachine, Physics.UnitE.DimensionlessInPPM);
            var satPress = HumidityCalc.MixingRatioToSatPressureWithEnh(ip, HumidityCalc.CtoK(satTemperature));
            var frostPoint = HumidityCalc.GetSatPressureForPPMV(satTemperature, (double)_mixingRatioInUnitMachine);

            SerialPort.Lock("SetMixingRatio");

            // Requires a SATPRESSURE channel; without one, FirstOrDefault returns null and the
            // member access throws. The result is converted to that channel's machine unit before
            // writing.
            var unit = _data.Channels.FirstOrDefault(c => c.Key == G1PKey.SATPRESSURE.ToString()).UnitMachine;
            var satPressInUnitMachine = UnitMan.Instance.FromSI(satPress, unit);

            if (!double.IsNaN((double)satPressInUnitMachine))
                WriteAndValidate("pspid.setpt=" + Convert.ToString(satPressInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), "pspid.setpt?", satPressInUnitMachine, PrecisionModeE.PrecisionOfExpected);

            SerialPort.Unlock("SetMixingRatio");
        }

        /// <summary>
        /// Percent volume mode, built like SetMixingRatio. The saturation pressure comes from the
        /// chamber pressure in SI, the cached value as given in machine units, and the TSSET value
        /// in SI. It is then converted to the SATPRESSURE channel unit and written as pspid.setpt.
        /// </summary>
        public void SetPercentVolume(bool force, double? percentVolumeInUnitMachine = null, bool setControlMode = true)
        {
            if (setControlMode)
                _controlMode = G1PControlModes.ControlModePercentVolume;

            _percentVolumeInUnitMachine = percentVolumeInUnitMachine ?? _percentVolumeInUnitMachine;

            if (_percentVolumeInUnitMachine == null)
                return;

            var satTemperature = Data.GetValueInUnitSI(G1PKey.TSSET.ToString());
            var percentVolume = UnitMan.Instance.ToSI((double)_percentVolumeInUnitMachine, Physics.UnitE.DimensionlessInPercent);
            var satPress = HumidityCalc.GetSatPressureForPercentByVolume(Data.GetValueInUnitSI(G1PKey.CHAMBERPRESSURE.ToString()), (double)_percentVolumeInUnitMachine, satTemperature);

            SerialPort.Lock("SetPercentVolume");

            var unit = _data.Channels.FirstOrDefault(c => c.Key == G1PKey.SATPRESSURE.ToString()).UnitMachine;
            var satPressInUnitMachine = UnitMan.Instance.FromSI(satPress, unit);

            if (!double.IsNaN((double)satPressInUnitMachine))
                WriteAndValidate("pspid.setpt=" + Convert.ToString(satPressInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), "pspid.setpt?", satPressInUnitMachine, PrecisionModeE.PrecisionOfExpected);

            SerialPort.Unlock("SetMixingRatio");
        }

        /// <summary>
        /// Relative humidity mode 1: switches the mode, caches the value, writes rh1set and
        /// verifies it with rh1set?. A NaN is cached but not written.
        /// </summary>
        public void SetRH1(bool force, double? rh1InUnitMachine = null)
        {
            _controlMode = G1PControlModes.ControlModeRH1;

            _rh1InUnitMachine = rh1InUnitMachine ?? _rh1InUnitMachine;

            if (_rh1InUnitMachine == null)
                return;

            SerialPort.Lock("SetRH1");
            if (_rh1InUnitMachine != null && !double.IsNaN((double)_rh1InUnitMachine))
                WriteAndValidate("rh1set=" + Convert.ToString(_rh1InUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), "rh1set?", _rh1InUnitMachine, PrecisionModeE.PrecisionOfExpected);
            SerialPort.Unlock("SetRH1");
        }

        /// <summary>
        /// Same steps as SetRH1, using rh2set and ControlModeRH2.
        /// </summary>
        public void SetRH2(bool force, double? rh2InUnitMachine = null)
        {
            _controlMode = G1PControlModes.ControlModeRH2;

            _rh2InUnitMachine = rh2InUnitMachine ?? _rh2InUnitMachine;

            if (_rh2InUnitMachine == null)
                return;

            SerialPort.Lock("SetRH2");
            if (_rh2InUnitMachine != null && !double.IsNaN((double)_rh2InUnitMachine))
                WriteAndValidate("rh2set=" + Convert.ToString(_rh2InUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), "rh2set?", _rh2InUnitMachine, PrecisionModeE.PrecisionOfExpected);
            SerialPort.Unlock("SetRH2");
        }

        /// <summary>
        /// Same steps as SetRH1, using rh3set and ControlModeRH3.
        /// </summary>
        public void SetRH3(bool force, double? rh3InUnitMachine = null)
        {
            _controlMode = G1PControlModes.ControlModeRH3;

            _rh3InUnitMachine = rh3InUnitMachine ?? _rh3InUnitMachine;

            if (_rh3InUnitMachine == null)
                return;

            SerialPort.Lock("SetRH3");
            if (_rh3InUnitMachine != null && !double.IsNaN((double)_rh3InUnitMachine))
                WriteAndValidate("rh3set=" + Convert.ToString(_rh3InUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), "rh3set?", _rh3InUnitMachine, PrecisionModeE.PrecisionOfExpected);
            SerialPort.Unlock("SetRH3");
        }

        #region Set Setpoints

        /// <summary>
        /// Returns 1 only when the cached flag is true; both false and never-set give 0.
        /// </summary>
        public double? GetUse2PressureInUnitMachine()
        {
            return _use2PressureInUnitMachine == true ? 1 : 0;
        }

        /// <summary>
        /// Turns the number into a flag by truncating to int: 0.7 becomes 0 and so false, 1.9
        /// becomes 1 and so true, and -1 is true. A null argument re-sends the cached flag, or does
        /// nothing if no flag was ever set. Unlike the mode setters, it leaves _controlMode alone.
        /// </summary>
        public void SetUse2Pressure(double? use2PressureAsDoubleInUnitMachine = null)
        {
            if (use2PressureAsDoubleInUnitMachine != null)
                _use2PressureInUnitMachine = (int)use2PressureAsDoubleInUnitMachine.Value != 0;
            else if (_use2PressureInUnitMachine == null)
                return;

            SerialPort.Lock("SetUse2Pressure");
            // The flag is written and compared as text. True gives pspid.run=1, and the reply must
            // be 1, since 1.0 formats as 1 under en-US.
            var stringToUse2PressureInUnitMachine = Convert.ToString(_use2PressureInUnitMachine == true ? (1.0) : (0.0), CultureInfo.CreateSpecificCulture("en-US"));
            WriteAndValidate($"pspid.run={stringToUse2PressureInUnitMachine}", "pspid.run?", stringToUse2PressureInUnitMachine);
            SerialPort.Unlock("SetUse2Pressure");
        }

        /// <summary>
        /// Caches the value like the other setters, then writes tpctl.a0 only when the value is
        /// above -900. A value of -900 or lower is cached but never sent.
        /// </summary>
        public void SetPreSaturationTemperature(double? preSatTemperatureInUnitMachine = null)
        {
            _preSatTemperatureInUnitMachine = preSatTemperatureInUnitMachine ?? _preSatTemperatureInUnitMachine;

            if (_preSatTemperatureInUnitMachine == null)
                return;

            SerialPort.Lock("SetPreSaturationTemperature");
            if (_preSatTemperatureInUnitMachine > -900)
            {
                if (_preSatTemperatureInUnitMachine != null && !double.IsNaN((double)_preSatTemperatureInUnitMachine))
                    WriteAndValidate("tpctl.a0=" + Convert.ToString(_preSatTemperatureInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), "tpctl.a0?", _preSatTemperatureInUnitMachine, PrecisionModeE.PrecisionOfExpected);
            }
            SerialPort.Unlock("SetPreSaturationTemperature");
        }

        /// <summary>
        /// Writes the same set point to the six heater controllers telctl, ttuctl, tfictl, tevctl,
        /// taictl and ttctl, in that order, verifying each one separately. A failing controller
        /// does not stop the rest. Values of -900 or below are cached but not written.
        /// </summary>
        public void SetHB1Heaters(double? hb1HeatersInUnitMachine = null)
        {
            _hb1HeatersInUnitMachine = hb1HeatersInUnitMachine ?? _hb1HeatersInUnitMachine;

            if (_hb1HeatersInUnitMachine == null)
                return;

            SerialPort.Lock("SetHB1Heaters");
            if (_hb1HeatersInUnitMachine > -900)
            {
                var exceptionList = new List<string>();
                var result = "";
                if (_hb1HeatersInUnitMachine != null && !double.IsNaN((double)_hb1HeatersInUnitMachine))
                {
                    result = WriteAndValidate("telctl.a0=" + Convert.ToString(_hb1HeatersInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), "telctl.a0?", _hb1HeatersInUnitMachine, PrecisionModeE.PrecisionOfExpected);
                    if (result != null) exceptionList.Add(result);
                }
                if (_hb1HeatersInUnitMachine != null && !double.IsNaN((double)_hb1HeatersInUnitMachine))
                {
                    result = WriteAndValidate("ttuctl.a0=" + Convert.ToString(_hb1HeatersInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), "ttuctl.a0? ", _hb1HeatersInUnitMachine, PrecisionModeE.PrecisionOfExpected);
                    if (result != null) exceptionList.Add(result);
                }
                if (_hb1HeatersInUnitMachine != null && !double.IsNaN((double)_hb1HeatersInUnitMachine))
                {
                    result = WriteAndValidate("tfictl.a0=" + Convert.ToString(_hb1HeatersInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), "tfictl.a0?", _hb1HeatersInUnitMachine, PrecisionModeE.PrecisionOfExpected);
                    if (result != null) exceptionList.Add(result);
                }
                if (_hb1HeatersInUnitMachine != null && !double.IsNaN((double)_hb1HeatersInUnitMachine))
                {
                    result = WriteAndValidate("tevctl.a0=" + Convert.ToString(_hb1HeatersInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), "tevctl.a0?", _hb1HeatersInUnitMachine, PrecisionModeE.PrecisionOfExpected);
                    if (result != null) exceptionList.Add(result);
                }
                if (_hb1HeatersInUnitMachine != null && !double.IsNaN((double)_hb1HeatersInUnitMachine))
                {
                    result = WriteAndValidate("taictl.a0=" + Convert.ToString(_hb1HeatersInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), "taictl.a0?", _hb1HeatersInUnitMachine, PrecisionModeE.PrecisionOfExpected);
                    if (result != null) exceptionList.Add(result);
                }
                if (_hb1HeatersInUnitMachine != null && !double.IsNaN((double)_hb1HeatersInUnitMachine))
                {
                    result = WriteAndValidate("ttctl.a0=" + Convert.ToString(_hb1HeatersInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), "ttctl.a0?", _hb1HeatersInUnitMachine, PrecisionModeE.PrecisionOfExpected);
                    if (result != null) exceptionList.Add(result);
                }
            }
            SerialPort.Unlock("SetHB1Heaters");
        }

        /// <summary>
        /// Numeric write-and-verify helper. It sends writeCommand, reads back with readCommand and
        /// has the port compare the reply with expectedResponse in the given precision mode,
        /// passing 5000, 500 and 1000 through. It returns null on success and an error text
        /// otherwise, for example "Timeout for WriteAndValidate: flowset=2.5 / 2.5". A null
        /// expected value sends nothing and returns the error text.
        /// </summary>
        private string WriteAndValidate(string writeCommand, string readCommand, double? expectedResponse, PrecisionModeE precisionMode)
        {
            var okay = expectedResponse.HasValue;
            if (okay) okay = SerialPort.WriteAndValidate(ICommunication.PrioE.Safe, writeCommand, ConcreteComm.Communication.TerminatorSend, readCommand, expectedResponse.Value, precisionMode, ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 5000, 500, 1000);
            if (!okay) return "Timeout for WriteAndValidate: " + writeCommand + " / " + expectedResponse;
            return null;
        }

        /// <summary>
        /// Text variant used for on/off and run flags; the reply is checked against
        /// expectedResponse as a string. For example, it writes airon=1 and expects 1 from airon?.
        /// </summary>
        private string WriteAndValidate(string writeCommand, string readCommand, string expectedResponse)
        {
            var okay = SerialPort.WriteAndValidate(ICommunication.PrioE.Safe, writeCommand, ConcreteComm.Communication.TerminatorSend, readCommand, expectedResponse, ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 5000, 500, 1000);
            if (!okay) return "Timeout for WriteAndValidate: " + writeCommand + " / " + expectedResponse;
            return null;
        }

        /// <summary>
        /// Writes the saturation temperature as tsset. In mixing ratio or percent volume mode it
        /// then recomputes and re-sends the saturation pressure without changing the mode. The
        /// recalculation runs after the unlock and takes the lock itself. With nothing cached, the
        /// method returns before that step too.
        /// </summary>
        public void SetSaturationTemperature(double? satTemperatureInUnitMachine = null)
        {
            _satTemperatureInUnitMachine = satTemperatureInUnitMachine ?? _satTemperatureInUnitMachine;

            if (_satTemperatureInUnitMachine == null)
                return;

            SerialPort.Lock("SetPreSaturationTemperature");
            if (_satTemperatureInUnitMachine != null && !double.IsNaN((double)_satTemperatureInUnitMachine))
                WriteAndValidate("tsset=" + Convert.ToString(_satTemperatureInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), "tsset?", _satTemperatureInUnitMachine, PrecisionModeE.PrecisionOfExpected);
            SerialPort.Unlock("SetPreSaturationTemperature");

            if (_controlMode == G1PControlModes.ControlModeMixingRatio)
                SetMixingRatio(true, _mixingRatioInUnitMachine, false);
            else if (_controlMode == G1PControlModes.ControlModePercentVolume)
                SetPercentVolume(true, _percentVolumeInUnitMachine, false);
        }

        /// <summary>
        /// Returns 1 only for a cached true; false or unset gives 0.
        /// </summary>
        public double? GetUseFlowCorrectionInUnitMachine()
        {
            return _useFlowCorrectionInUnitMachine == true ? 1 : 0;
        }

        /// <summary>
        /// Sets the correction flag from the number by truncation, so 1 turns it on and 0 turns it
        /// off. It then re-sends the cached flow, so the instrument at once gets the corrected or
        /// the plain flow. A null argument with a flag already set just re-sends.
        /// </summary>
        public void SetUseFlowCorrection(double? useFlowCorrectionAsDoubleInUnitMachine = null)
        {
            if (useFlowCorrectionAsDoubleInUnitMachine != null)
                _useFlowCorrectionInUnitMachine = (int)useFlowCorrectionAsDoubleInUnitMachine.Value != 0;
            else if (_useFlowCorrectionInUnitMachine == null)
                return;

            SerialPort.Lock("SetUseFlowCorrection");
            SetFlowRate();
            SerialPort.Unlock("SetUseFlowCorrection");
        }

        /// <summary>
        /// The flow as last given to SetFlowRate, not the corrected value; null until a flow is
        /// set.
        /// </summary>
        public double? GetFlowRateInUnitMachine()
        {
            return _flowRateInUnitMachine;
        }

        /// <summary>
        /// Caches the flow and writes flowset, verified with flowset?. With nothing cached it
        /// returns before taking the lock.
        /// </summary>
        public void SetFlowRate(double? flewRateInUnitMachine = null)
        {
            _flowRateInUnitMachine = flewRateInUnitMachine ?? _flowRateInUnitMachine;

            if (_flowRateInUnitMachine == null)
                return;

            SerialPort.Lock("SetFlowRate");
            // With correction on, the value sent is GetCorrectedFlow of the reference temperature,
            // the cached flow and 101325.0, which is one standard atmosphere in pascals.
            if (_useFlowCorrectionInUnitMachine == true)
            {
                var referenceTemperature = Data.GetValueInUnitSI(G1PKey.ReferenceTemperature.ToString());
                if (referenceTemperature > -900)
                {
                    _flowCorrectedInUnitMachine = HumidityCalc.FlowCorrection.GetCorrectedFlow(referenceTemperature, (double)_flowRateInUnitMachine, 101325.0);
                    if (_flowCorrectedInUnitMachine != null && !double.IsNaN((double)_flowCorrectedInUnitMachine))
                        WriteAndValidate("flowset=" + Convert.ToString(_flowCorrectedInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), "flowset?", _flowCorrectedInUnitMachine, PrecisionModeE.PrecisionOfExpected);
                }
                else
                {
                    // Nothing is written to the instrument in this branch. The -999 shows up in
                    // FlowSetCorrected on the next DoAdditionalWork.
                    _flowCorrectedInUnitMachine = -999.0;
                    var caption = LanguageMan.Instance.GetText("Setpoint error");
                    var messageBoxText = LanguageMan.Instance.GetText("Could not set flowrate. If flow correction is enabled a reference temperature channel has to be defined.");
                }          
            }
            else
            {
                // With correction off, the cached flow is sent unchanged when it is above -900.
                if (_flowRateInUnitMachine > -900)
                {
                    if (_flowRateInUnitMachine != null && !double.IsNaN((double)_flowRateInUnitMachine))
                        WriteAndValidate("flowset=" + Convert.ToString(_flowRateInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), "flowset?", _flowRateInUnitMachine, PrecisionModeE.PrecisionOfExpected);
                }
            }
            SerialPort.Unlock("SetFlowRate");
        }

        // DP Setpoint
        public double? GetDewPointInUnitMachine()
        {
            return _dewPointInUnitMachine;
        }

        /// <summary>
        /// Dew point mode: switches the mode, caches the value and writes dpset with an en-US
        /// decimal point. Unlike the frost point, it sends the value directly and computes no
        /// saturation pressure.
        /// </summary>
        public void SetDewPoint(double? dewPointInUnitMachine = null)
        {
            _controlMode = G1PControlModes.ControlModeDP;

            _dewPointInUnitMachine = dewPointInUnitMachine ?? _dewPointInUnitMachine;

            if (_dewPointInUnitMachine == null)
                return;

            SerialPort.Lock("SetDewPoint");
            if (_dewPointInUnitMachine != null && !double.IsNaN((double)_dewPointInUnitMachine))
                WriteAndValidate("dpset=" + Convert.ToString(_dewPointInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), "dpset?", _dewPointInUnitMachine, PrecisionModeE.PrecisionOfExpected);
            SerialPort.Unlock("SetDewPoint");
        }
        
        /// <summary>
        /// Returns the cached frost point converted to SI with the FPSET channel unit. The cast to
        /// double throws while nothing is cached, so SetPoint.Get relies on its catch in that case.
        /// </summary>
        public double? GetFrostPointInUnitSI()
        {
            var unitMachine = _data.Channels.FirstOrDefault(c => c.Key == G1PKey.FPSET.ToString()).UnitMachine;
            return UnitMan.Instance.ToSI((double)_frostPointInUnitMachine, unitMachine);
        }

        public double? GetFrostPointInUnitMachine()
        {
            return _frostPointInUnitMachine;
        }

        /// <summary>
        /// Frost point mode: caches the value in machine units, converts it to SI with the FPSET
        /// channel unit and passes it to SetFrostPointInSI.
        /// </summary>
        public void SetFrostPoint(double? frostPointInUnitMachine = null)
        {
            _controlMode = G1PControlModes.ControlModeFP;

            // Returns only when both the argument and the cache are null; by then the mode has
            // already been switched.
            if (frostPointInUnitMachine == null && _frostPointInUnitMachine == null) return;
            _frostPointInUnitMachine = frostPointInUnitMachine ?? _frostPointInUnitMachine;
            var unitMachine = _data.Channels.FirstOrDefault(c => c.Key == G1PKey.FPSET.ToString()).UnitMachine;
            var frostPointInSI = UnitMan.Instance.ToSI((double)_frostPointInUnitMachine, unitMachine);

            SetFrostPointInSI(frostPointInSI);
        }

        /// <summary>
        /// Turns a frost point in SI into what the instrument needs. It publishes FPSET and the
        /// matching DPSET, computes a saturation pressure from the dew point, reference temperature
        /// and chamber pressure, and sends that pressure only when the measured conditions allow
        /// it.
        /// </summary>
        public void SetFrostPointInSI(double frostPointInSI)
        {
            var referenceTemperature = _data.GetValueInUnitSI(G1PKey.ReferenceTemperature.ToString());
            var satPressure = _data.GetValueInUnitSI(G1PKey.SATPRESSURE.ToString());
            var chamberPressure = _data.GetValueInUnitSI(G1PKey.CHAMBERPRESSURE.ToString());

            // A frost point of -900 or below is replaced by the frost point calculated from the
            // current measurements, and that value is published instead.
            if (frostPointInSI < -900)
            {
                frostPointInSI = HumidityCalc.CalculateFP(referenceTemperature, _data.GetValueInUnitSI(G1PKey.SATPRESSURE.ToString()), chamberPressure);
                _data.SetValueInUnitSI(G1PKey.FPSET.ToString(), frostPointInSI);
            }
            else _data.SetValueInUnitSI(G1PKey.FPSET.ToString(), frostPointInSI);

            // At or above zero, the dew point equals the frost point, so 5 stays 5. Below zero,
            // the vapour pressure over ice at the frost point (in Kelvin, via +273.15) is turned
            // into a dew point and shifted back by 273.15. This treats the SI temperature as
            // Celsius.
            var dewPointInSI = frostPointInSI;
            if (dewPointInSI < 0.0)
            {
                dewPointInSI = HumidityCalc.DP(HumidityCalc.SaturationVaporPressureOverIce(frostPointInSI + 273.15)) - 273.15;
            }
            _data.SetValueInUnitSI(G1PKey.DPSET.ToString(), dewPointInSI);

            var saturationPressureInSI = HumidityCalc.CalculateSatPressure(dewPointInSI, referenceTemperature, chamberPressure);

            // The pressure is sent only when the reference temperature is above -999 and the
            // measured saturation pressure exceeds 95 % of the chamber pressure. For example, with
            // the chamber at 100000 the measured value must be above 95000. Otherwise FPSET and
            // DPSET are still updated, but nothing is written.
            if (referenceTemperature > -999 && satPressure > chamberPressure * 0.95) SetSaturationPressure(saturationPressureInSI);
        }

        /// <summary>
        /// Writes a saturation pressure given in SI as pspid.setpt. Infinite inputs are dropped
        /// before the unit lookup. The value is converted to the PSPIDSETPT channel unit and
        /// rounded to 5 decimals, so 1234.5678912 becomes 1234.56789. It is also kept in
        /// SetPtSatPressInUnitMachineLocal, even when NaN.
        /// </summary>
        public void SetSaturationPressure(double valueInSI)
        {
            if (double.IsInfinity(valueInSI)) return;

            var unitMachine = _data.Channels.FirstOrDefault(c => c.Key == G1PKey.PSPIDSETPT.ToString()).UnitMachine;
            var satPressInUnitMAchine = Math.Round(UnitMan.Instance.FromSI(valueInSI, unitMachine), 5);

            SerialPort.Lock("SetSaturationPressure");
            SetPtSatPressInUnitMachineLocal = satPressInUnitMAchine;
            if (!double.IsNaN(satPressInUnitMAchine))
                WriteAndValidate("pspid.setpt=" + Convert.ToString(satPressInUnitMAchine, CultureInfo.CreateSpecificCulture("en-US")), "pspid.setpt?", satPressInUnitMAchine, PrecisionModeE.PrecisionOfExpected);
            SerialPort.Unlock("SetSaturationPressure");
        }

        #endregion

        #region Set setpoint change counters

        public int SetPtSatTempCnt { get; set; } = 6;
        public int SetPtFlowCnt { get; set; } = 6;
        public int SetPtSatPressCnt { get; set; } = 6;
        public int SetPtRHPctsCnt { get; set; } = 6;
        public int SetPtRHPctcCnt { get; set; } = 6;
        public int SetCtlModeCnt { get; set; } = 6;

        #endregion

        public object SaveConfigWindowPosition { get; private set; }
         
        #region Generator functions

        /// <summary>
        /// Starts the generator by writing run=1 and checking that run? answers 1.
        /// </summary>
        internal void StartGenerator()
        {
            SerialPort.Lock("StartGenerator");
            int val = 1;
            WriteAndValidate($"run={val}", "run?", val.ToString());
            SerialPort.Unlock("StartGenerator");
        }

        /// <summary>
        /// Stops the generator by writing run=0 and checking that run? answers 0.
        /// </summary>
        internal void StopGenerator()
        {
            SerialPort.Lock("StopGenerator");
            int val = 0;
            WriteAndValidate($"run={val}", "run?", val.ToString());
            SerialPort.Unlock("StopGenerator");
        }

        #endregion

        protected override void Profiler_RegisterProperties()
        {
        }

        /// <summary>
        /// Applies one profiler step. Unless the step status is Completed, it sends use two
        /// pressure, pre-saturation temperature, heaters and flow under the port lock. Only when
        /// use two pressure is on does it also send the control value for the step's control mode.
        /// The finally block releases the lock even when a missing property or a bad cast throws,
        /// and such exceptions reach the caller; otherwise it returns true.
        /// </summary>
        public override bool Profiler_NotificationReceived(lib.PropertyCollection.Record<EldeTra.lib.PropertyWithLanguage<PropertyKeysE>> setPoint, int index, Step step)
        {
            var dictionaryKeysFilter = new List<Enum> { PropertyKeysE.ControlMode, PropertyKeysE.ControlValue, PropertyKeysE.Use2Pressure, PropertyKeysE.PreSatTemperature, PropertyKeysE.Heaters, PropertyKeysE.SatTemperature, PropertyKeysE.Flow, PropertyKeysE.Status };
            var values = step.Record.GetProperties(dictionaryKeysFilter);

            if ((StatusE)values[PropertyKeysE.Status].Value != StatusE.Completed)
            {
                SerialPort.Lock("Profiler_NotificationReceived");
                try
                {
                    // The stored value is truncated to decide the flag: 1.0 turns it on, while 0.0
                    // or 0.5 leaves it off and skips the control value.
                    var use2Pressure = (int)(double)values[PropertyKeysE.Use2Pressure].Value != 0;

                    // These four values are passed to SendSetPt as they are stored, with no unit
                    // conversion here.
                    SendSetPt(G1PKey.SetPtUse2Pressure, (double)values[PropertyKeysE.Use2Pressure].Value);
                    SendSetPt(G1PKey.SetPtPreSatTemp, (double)values[PropertyKeysE.PreSatTemperature].Value);
                    SendSetPt(G1PKey.SetPtHB1Heaters, (double)values[PropertyKeysE.Heaters].Value);
                    SendSetPt(G1PKey.FLOWSET, (double)values[PropertyKeysE.Flow].Value);

                    if (use2Pressure)
                    {
                        var controlMode = (G1PControlModes)values[PropertyKeysE.ControlMode].Value;
                        var controlValue = (double)values[PropertyKeysE.ControlValue].Value;

                        // The control value is taken in the unit named in each case and converted
                        // to SI; SendSetPt then converts it to machine units. For example,
                        // ControlModeDP with 10 sends 10 °C through DPSET. Unknown sends nothing,
                        // and each case switches _controlMode through its setter.
                        switch (controlMode)
                        {
                            case G1PControlModes.ControlModeRH1:
                                SendSetPt(G1PKey.RH1SET, UnitMan.Instance.ToSI(controlValue, Physics.UnitE.DimensionlessInPercent));
                                break;
                            case G1PControlModes.ControlModeRH2:
                                SendSetPt(G1PKey.RH2SET, UnitMan.Instance.ToSI(controlValue, Physics.UnitE.DimensionlessInPercent));
                                break;
                            case G1PControlModes.ControlModeRH3:
                                SendSetPt(G1PKey.RH3SET, UnitMan.Instance.ToSI(controlValue, Physics.UnitE.DimensionlessInPercent));
                                break;
                            case G1PControlModes.ControlModeSP:
                                SendSetPt(G1PKey.PSPIDSETPT, UnitMan.Instance.ToSI(controlValue, Physics.UnitE.PressureInPascal));
                                break;
                            case G1PControlModes.ControlModeMixingRatio:
                                SendSetPt(G1PKey.MixingRatioSetPt, UnitMan.Instance.ToSI(controlValue, Physics.UnitE.DimensionlessInPPM));
                                break;
                            case G1PControlModes.ControlModePercentVolume:
                                SendSetPt(G1PKey.PercentVolumeSetPt, UnitMan.Instance.ToSI(controlValue, Physics.UnitE.DimensionlessInPercent));
                                break;
                            case G1PControlModes.ControlModeDP:
                                SendSetPt(G1PKey.DPSET, UnitMan.Instance.ToSI(controlValue, Physics.UnitE.TemperatureInCelsius));
                                break;
                            case G1PControlModes.ControlModeFP:
                                SendSetPt(G1PKey.FPSET, UnitMan.Instance.ToSI(controlValue, Physics.UnitE.TemperatureInCelsius));
                                break;
                        }
                    }
                }
                finally
                {
                    SerialPort.Unlock("Profiler_NotificationReceived");
                }
            }
            return true;
        }

        #region Navigation
        
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Builds the instrument menu. Beta features decide whether Data and Language are enabled
        /// or fall back to visible, which is Disabled when the full menu tree is shown and Hidden
        /// otherwise. Each leaf carries a ReasonE and, for units and languages, a value passed
        /// along with it.
        /// </summary>
        private TreeNode<NaviItemBase> CreateTree()
        {
            var activeFlag = NaviItemBase.ActivationE.Enabled;
            var activeContextMenuFlag = NaviItemBase.ActivationE.Disabled;
            var invisibleFlag = NaviItemBase.ActivationE.Hidden;
            // Hidden menu entries show disabled when the full menu tree is enabled in the debug
            // settings.
            var visible = Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree
                ? activeContextMenuFlag
                : invisibleFlag;

            var tree = new TreeNode<NaviItemBase>(new NaviItem("root", activeFlag));

            var session = tree.AddChild(new NaviItem("Session", activeFlag));
            session.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, activeFlag));
            session.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, activeFlag));
            session.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, activeFlag));

            // The Data node and its Average and stddev child share one flag, while the time-window
            // entries under it are always enabled.
            var averageAndStdDev = tree.AddChild(new NaviItem("Data", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? activeFlag : visible))
                .AddChild(new NaviItem("Average and stddev", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? activeFlag : visible));
            averageAndStdDev.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, activeFlag));
            averageAndStdDev.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, activeFlag));
            averageAndStdDev.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, activeFlag));
            averageAndStdDev.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, activeFlag));
            averageAndStdDev.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, activeFlag));
            averageAndStdDev.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, activeFlag));
            averageAndStdDev.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, activeFlag));

            tree.AddChild(new NaviItem("Commands", activeFlag)).AddChild(new NaviItem("Reboot", NaviItem.ReasonE.OnReboot, activeFlag));

            var settings = tree.AddChild(new NaviItem("Settings", activeFlag));
            settings.AddChild(new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon, visible));

            var units = settings.AddChild(new NaviItem("Units", activeFlag));

            var pressure = units.AddChild(new NaviItem("Pressure", activeFlag));
            pressure.AddChild(new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, activeFlag, Physics.UnitE.PressureInPascal));
            pressure.AddChild(new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, activeFlag, Physics.UnitE.PressureInHectoPascal));
            pressure.AddChild(new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, activeFlag, Physics.UnitE.PressureInMilliBar));
            pressure.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, activeFlag, Physics.UnitE.PressureInBar));
            pressure.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, activeFlag, Physics.UnitE.PressureInPsia));

            var flow = units.AddChild(new NaviItem("Flow", activeFlag));
            flow.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, activeFlag, Physics.UnitE.FlowInLitersPerMinute));
            flow.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, activeFlag, Physics.UnitE.FlowInLitersPerHour));

            var temperature = units.AddChild(new NaviItem("Temperature", activeFlag));
            temperature.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, activeFlag, Physics.UnitE.TemperatureInCelsius));
            temperature.AddChild(new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, activeFlag, Physics.UnitE.TemperatureInKelvin));
            temperature.AddChild(new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, activeFlag, Physics.UnitE.TemperatureInFahrenheit));

            var absoluteHumidity = units.AddChild(new NaviItem("Absolute humidity", activeFlag));
            absoluteHumidity.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, activeFlag, Physics.UnitE.AbsHumidityInGrammPerLiter));
            absoluteHumidity.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, activeFlag, Physics.UnitE.AbsHumidityInGrammPerMeters3));
            absoluteHumidity.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, activeFlag, Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));

            var language = settings.AddChild(new NaviItem("Language", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport ? activeFlag : visible));
            language.AddChild(new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, activeFlag, "Development"));
            language.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, activeFlag, "English"));
            language.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, activeFlag, "German"));
            language.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, activeFlag, "French"));

            settings.AddChild(new NaviItem("Select temperature reference", NaviItem.ReasonE.OnSetReferences, activeFlag));

            // The two range entries map to OnRangeLimited and OnRangeUnlimited, which
            // PostActionHandler turns into upper limits of 100 and 200.
            var preSaturationLimit = settings.AddChild(new NaviItem("Pre-Saturation temperature limit", activeFlag));
            preSaturationLimit.AddChild(new NaviItem("0-100°C (default)", NaviItem.ReasonE.OnRangeLimited, activeFlag));
            preSaturationLimit.AddChild(new NaviItem("Unlimited (advanced user)", NaviItem.ReasonE.OnRangeUnlimited, activeFlag));

            tree.AddChild(new NaviItem("Tools", activeFlag)).AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, activeFlag));

            tree.AddChild(new NaviItem("About", activeFlag)).AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp, activeFlag));

            return tree;
        }

        /// <summary>
        /// Handles only four menu reasons: reference selection, the two pre-saturation ranges and
        /// reboot. Any other reason passes through this switch with no action.
        /// </summary>
        private void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
        {
            switch (reason)
            {
                case NaviItem.ReasonE.OnSetReferences:
                    SelectTemperatureReference();
                    break;
                case NaviItem.ReasonE.OnRangeLimited:
                    SetPreSaturationTemperatureLimitation(true);
                    break;
                case NaviItem.ReasonE.OnRangeUnlimited:
                    SetPreSaturationTemperatureLimitation(false);
                    break;
                case NaviItem.ReasonE.OnReboot:
                    Reboot();
                    break;
            }
        }

        /// <summary>
        /// Sends the reboot command with the send terminator and reads no reply, so nothing is
        /// verified.
        /// </summary>
        public void Reboot()
        {
            SerialPort.Lock("MG1PReader.Reboot");
            SerialPort.Write("reboot=RHS" + ConcreteComm.Communication.TerminatorSend, 0);
            SerialPort.Unlock("MG1PReader.Reboot");
        }

        /// <summary>
        /// Opens the settings dialog with titles and constants hidden, so the user can pick the
        /// reference temperature channel. Only a dialog result of true runs DV.UpdateKeyList and
        /// Settings.Save(true); cancelling leaves everything as it was.
        /// </summary>
        public void SelectTemperatureReference()
        {
            var vms = new VMBasicInstrumentSettings(Settings)
            {
                ShowChannelsTitle = false,
                ShowConstantsTitle = false,
                ShowConstants = false,
                ShowSetPtChannelsTitle = false
            };
            var dlg = new VBasicInstrumentSettings(vms);
            dlg.ShowDialog();

            if (dlg.DialogResult == true)
            {
                DV.UpdateKeyList();
                Settings.Save(true);
            }
        }

        /// <summary>
        /// The lower limit stays 0; the upper limit is 100 when limited and 200 otherwise. This
        /// changes only the entry limits of the model, not anything on the instrument.
        /// </summary>
        public void SetPreSaturationTemperatureLimitation(bool limited = true)
        {
            MSetPointPreSaturationTemperature.LimitMin = 0;
            if (limited) MSetPointPreSaturationTemperature.LimitMax = 100;
            else MSetPointPreSaturationTemperature.LimitMax = 200;
        }

        #endregion

        #endregion
    }
}
