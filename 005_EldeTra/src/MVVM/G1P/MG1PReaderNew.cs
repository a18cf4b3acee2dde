/*
 * Sets and monitors humidity targets of an instrument reached over a serial port. The constructor
 * adds channels, switches on four controller loops by writing each command and checking its
 * readback, and builds the menu and control view. Each setter keeps the last requested value in a
 * nullable field and sends it as a text command. DoAdditionalWork, called by the base reader,
 * resends those stored values, picks the humidity target from _controlMode, and writes dew and
 * frost point derived from reference temperature, saturation pressure and chamber pressure. The
 * SetPoint class, SendSetPt and the profiler handler convert SI values to each channel's machine
 * unit before calling the setters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using EldeTra.DataView;
using EldeTra.lib;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using EldeTra.MVVM.Instruments._Shared.Scripting;
using EldeTra.MVVM.Profiler;
using DRASATIX.WPF.Tools.Physics;
using NLog;
using PCLTools.Navigation;

namespace EldeTra.MVVM.G1P
{
    /// <summary>
    /// Reader for one instrument connection. Nullable fields hold the last requested setpoints, and
    /// _controlMode decides which humidity target the periodic work resends. All port traffic goes
    /// through the inherited SerialPort and ConcreteComm terminators.
    /// </summary>
    public class MG1PReaderNew : MBasicInstrumentReaderWithProfiler, IProfiler
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static, so every instance of this reader uses this one monitor; writes from two
        /// connected readers are therefore serialized against each other, not only within one
        /// reader.
        /// </summary>
        private static object _lockObject = new object();

        /// <summary>
        ///     Profiler Support...
        /// </summary>
        private ProfilerModeE _profilerMode = ProfilerModeE.ThreeChannels;       
        #region IProfiler Members

        /// <summary>
        /// Profiler data container, created with the object; the constructor calls its Initialize
        /// after the menu is added and before the views are built.
        /// </summary>
        public IProfilerData PData { get; set; } = new ProfilerDataG1P();

        /// <summary>
        /// Adds five entries to the inherited SetPoints collection, keyed by the G1PKey enum names,
        /// each backed by a SetPoint bound to this reader. The setPoints argument itself is not
        /// written to.
        /// </summary>
        public override void RegisterSetPoints(Dictionary<string, ISetPt> setPoints)
        {
            SetPoints.Add(instruments.G1PKey.SetPtUse2Pressure.ToString(), new SetPoint(instruments.G1PKey.SetPtUse2Pressure.ToString(), this));
            SetPoints.Add(instruments.G1PKey.SetPtPreSatTemp.ToString(), new SetPoint(instruments.G1PKey.SetPtPreSatTemp.ToString(), this));
            SetPoints.Add(instruments.G1PKey.FLOWSET.ToString(), new SetPoint(instruments.G1PKey.FLOWSET.ToString(), this));
            SetPoints.Add(instruments.G1PKey.FPSET.ToString(), new SetPoint(instruments.G1PKey.FPSET.ToString(), this));
            SetPoints.Add(instruments.G1PKey.DPSET.ToString(), new SetPoint(instruments.G1PKey.DPSET.ToString(), this));
        }

        #endregion

        /// <summary>
        /// Remote set-point adapter. Its Key is a G1PKey name, which Get and Set parse back to
        /// choose the command or reader method. Both hold the reader's named port lock for the
        /// whole operation.
        /// </summary>
        public class SetPoint : AbstractSetPoint
        {
            /// <summary>
            /// Reader whose port, stored setpoints and channel units this adapter uses.
            /// </summary>
            private MG1PReaderNew _reader;

            public SetPoint(string key, MG1PReaderNew reader) : base(key)
            {
                _reader = reader;
            }

            /// <summary>
            /// Returns the current value for Key, or -999.999 when the key is not a G1PKey name,
            /// has no case here, or the read throws.
            /// </summary>
            public override double Get()
            {
                // Starting value that is returned unchanged when no case assigns a value.
                double val = -999.999;
                // Paired with the Unlock below under the same name; that Unlock sits after the
                // catch so it runs even if a case throws.
                _reader.SerialPort.Lock(nameof(SetPoint) + ".Get");
                try
                {
                    // A Key that does not parse as a G1PKey skips the switch entirely and leaves
                    // val at -999.999.
                    if (Enum.TryParse(Key, out instruments.G1PKey setPointKey))
                    {
                        switch (setPointKey)
                        {
                            case instruments.G1PKey.SetPtUse2Pressure:
                                // Reads back the value set by SetUse2Pressure's pspid.run=
                                // command, parsed with en-US rules. double.TryParse sets val to 0
                                // when the reply cannot be parsed, so a garbled reply returns 0,
                                // not -999.999.
                                double.TryParse(_reader.SerialPort.WriteAndRead("pspid.run?", _reader.ConcreteComm.Communication.TerminatorSend, _reader.ConcreteComm.Communication.TerminatorReceive), NumberStyles.Any, CultureInfo.CreateSpecificCulture("en-US"), out val);
                                break;
                            case instruments.G1PKey.SetPtPreSatTemp:
                                // Reads back the register written by SetPreSaturationTemperature;
                                // a failed parse also yields 0.
                                double.TryParse(_reader.SerialPort.WriteAndRead("tpctl.a0?", _reader.ConcreteComm.Communication.TerminatorSend, _reader.ConcreteComm.Communication.TerminatorReceive), NumberStyles.Any, CultureInfo.CreateSpecificCulture("en-US"), out val);
                                break;
                            case instruments.G1PKey.FLOWSET:
                                // Returns the stored flow setpoint, not a value read from the
                                // device. If no flow has been set, Value throws, the catch absorbs
                                // it and -999.999 is returned.
                                val = _reader.GetFlowRateInUnitMachine().Value;
                                break;
                            case instruments.G1PKey.FPSET:
                                // The only case that returns SI: the stored frost point is
                                // converted from the FPSET channel's machine unit. With no stored
                                // frost point the conversion throws and -999.999 is returned.
                                val = _reader.GetFrostPointInUnitSI().Value;
                                break;
                            case instruments.G1PKey.DPSET:
                                // Returns the stored dew point in machine unit, not converted to
                                // SI, and not read from the device.
                                val = _reader.GetDewPointInUnitMachine().Value;
                                break;
                        }
                    }
                }
                catch (Exception excep)
                {
                }
                // Released after the try/catch so every path through Get, including a caught
                // exception, frees the port.
                _reader.SerialPort.Unlock(nameof(SetPoint) + ".Get");
                return val;
            }

            /// <summary>
            /// Convenience overload that discards the error text.
            /// </summary>
            public override bool Set(double value)
            {
                string error = "";
                return Set(value, ref error);
            }

            /// <summary>
            /// Sends value for Key and returns true unless the parsed key has no case below. The
            /// error argument is not written here.
            /// </summary>
            public override bool Set(double value, ref string error)
            {
                bool successful = true;
                _reader.SerialPort.Lock(nameof(SetPoint) + ".Set");
                try
                {
                    // A Key that is not a G1PKey name skips the switch and the method still
                    // returns true; a caught exception also leaves the result true.
                    if (Enum.TryParse(Key, out instruments.G1PKey setPointKey))
                    {
                        switch (setPointKey)
                        {
                            case instruments.G1PKey.SetPtUse2Pressure:
                                // Passed through as given; SetUse2Pressure treats any value that
                                // truncates to 0 as off.
                                _reader.SetUse2Pressure(value);
                                break;
                            case instruments.G1PKey.SetPtPreSatTemp:
                                _reader.SetPreSaturationTemperature(value);
                                break;
                            case instruments.G1PKey.FLOWSET:
                                _reader.SetFlowRate(value);
                                break;
                            case instruments.G1PKey.FPSET:
                                {
                                    // Converts the SI value to the FPSET channel's machine unit,
                                    // because SetFrostPoint expects machine units. For example,
                                    // 263.15 K with a Celsius channel becomes -10 before it is
                                    // stored and converted back to SI inside SetFrostPoint.
                                    DRASATIX.WPF.Tools.Physics.Physics.UnitE selectedUnit = _reader._data.Channels.FirstOrDefault((c) => c.Key == EldeTra.instruments.G1PKey.FPSET.ToString()).UnitMachine;
                                    double valInUnitMachine = DRASATIX.WPF.Tools.Physics.Physics.UnitMan.Instance.FromSI(value, selectedUnit);
                                    _reader.SetFrostPoint(valInUnitMachine);
                                }
                                break;
                            case instruments.G1PKey.DPSET:
                                {
                                    // Same SI-to-machine conversion as FPSET, using the DPSET
                                    // channel's unit, before the value is sent as dpset=.
                                    DRASATIX.WPF.Tools.Physics.Physics.UnitE selectedUnit = _reader._data.Channels.FirstOrDefault((c) => c.Key == EldeTra.instruments.G1PKey.DPSET.ToString()).UnitMachine;
                                    double valInUnitMachine = DRASATIX.WPF.Tools.Physics.Physics.UnitMan.Instance.FromSI(value, selectedUnit);
                                    _reader.SetDewPoint(valInUnitMachine);
                                }
                                break;
                            // Keys such as TSSET or RH1SET are not handled here; they report
                            // failure and send nothing. SendSetPt covers them.
                            default:
                                successful = false;
                                break;
                        }
                    }
                }
                catch (Exception excep)
                {
                }
                // Releases the port after the try/catch, whatever the switch did.
                _reader.SerialPort.Unlock(nameof(SetPoint) + ".Set");
                return successful;
            }
        }

        /// <summary>
        /// Humidity target that DoAdditionalWork resends. The profiler handler casts its stored
        /// ControlMode value to this enum, so the numeric values must stay fixed.
        /// </summary>
        public enum G1PControlModes
        {
            Unknown = 0,
            ControlModeRH1 = 1,
            ControlModeRH2 = 2,
            ControlModeRH3 = 3,
            ControlModeDP = 4,
            ControlModeFP = 5,
            ControlModeSP = 6,
            ControlModeMixingRatio = 7,
            ControlModePercentVolume = 8
        }

        /// <summary>
        /// Profiler channel layout; the value passed to CreateObject is stored in _profilerMode.
        /// </summary>
        public enum ProfilerModeE
        {
            /// <summary>
            ///     Reference temperature and saturation temperature.
            /// </summary>
            TwoChannels,

            /// <summary>
            ///     Reference temperature, saturation temperature and flow.
            /// </summary>
            ThreeChannels,

            /// <summary>
            ///     Dew/Frost point, reference temperature, saturation temperature and flow.
            /// </summary>
            FourChannels,
        }

        /// <summary>
        /// Instrument variant passed to CreateObject and kept in SubType.
        /// </summary>
        public enum SubTypeE
        {
            G1P,
            G2
        }

        /// <summary>
        /// Set once in the constructor from the subtype argument.
        /// </summary>
        public MG1PReaderNew.SubTypeE SubType { get; private set; }
        public int SatTempCnt = 0;

        #region MBasicInstrumentReader Members

        /// <summary>
        /// Builds the reader and returns it only if its State ends up Ready. An Undefined state
        /// after construction is promoted to Ready; any other state makes the factory return null.
        /// </summary>
        public static MG1PReaderNew CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode, ProfilerModeE profilerMode, MG1PReaderNew.SubTypeE subType)
        {
            MG1PReaderNew mg1pReader = new MG1PReaderNew(iosp, data, debugMode, profilerMode, subType);
            // Undefined is treated as a successful construction and promoted to Ready.
            if (mg1pReader.State == StateE.Undefined)
            {
                mg1pReader.State = StateE.Ready;
            }
            // Any state other than Ready after the promotion is treated as a failed connection.
            if (mg1pReader.State != StateE.Ready)
            {
                return null;
            }
            return mg1pReader;
        }

        /// <summary>
        /// These instrument setpoint properties start at double.MinValue and can only be changed
        /// from inside this class.
        /// </summary>
        public double Use2PressureInstrumentSetPtInSI { get; private set; } = double.MinValue;

        public double PreSatTemperatureInstrumentSetPtInSI { get; private set; } = double.MinValue;

        public double SatTemperatureInstrumentSetPtInSI { get; private set; } = double.MinValue;

        public double FlowInstrumentSetPt { get; private set; } = double.MinValue;

        public double UseFlowCorrectionInstrumentSetPtInSI { get; private set; } = double.MinValue;
        public double SatTemp = -999;

        /// <summary>
        /// Last requested values, in each channel's machine unit. Null means nothing was requested
        /// yet; the matching setter then returns without sending when called with no argument.
        /// </summary>
        private double? _satPressInUnitMachine = null;

        private double? _mixingRatioInUnitMachine = null;

        private double? _percentVolumeInUnitMachine = null;

        private double? _rh1InUnitMachine = null;
        private double? _rh2InUnitMachine = null;
        private double? _rh3InUnitMachine = null;

        private double? _dewPointInUnitMachine = null;
        private double? _frostPointInUnitMachine = null;

        /// <summary>
        /// Kept as a bool and sent as 1.0 or 0.0 by SetUse2Pressure.
        /// </summary>
        private bool? _use2PressureInUnitMachine = null;
        private double? _preSatTemperatureInUnitMachine = null;
        private double? _satTemperatureInUnitMachine = null;
        private double? _flowRateInUnitMachine = null;
        /// <summary>
        /// Starts as false rather than null, so SetFlowRate can read its Value before any flow
        /// correction request has arrived.
        /// </summary>
        private bool? _useFlowCorrectionInUnitMachine = false;
        /// <summary>
        /// Corrected flow that DoAdditionalWork publishes to the FlowSetCorrected channel; -999 is
        /// published until SetFlowRate computes a value.
        /// </summary>
        private double? _flowCorrectedInUnitMachine = -999;

        /// <summary>
        /// Counters that start at 6 and are exposed through the Set...Cnt properties below.
        /// </summary>
        private int setPtSatTempCnt = 6;
        private int setPtFlowCnt = 6;
        private int setPtSatPressCnt = 6;
        private int setPtRHPctsCnt = 6;
        private int setPtRHPctcCnt = 6;
        private int setCtlModeCnt = 6;

        /// <summary>
        /// Current humidity target. Each humidity setter assigns it, and DoAdditionalWork
        /// dispatches on it; Unknown resends no humidity setpoint.
        /// </summary>
        public G1PControlModes _controlMode;

        /// <summary>
        ///     Connection constructor, only to be called from within the CreateObject.
        /// </summary>
        /// <param name="iosp"></param>
        /// <param name="data"></param>
        /// <param name="debugMode"></param>
        private MG1PReaderNew(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode, ProfilerModeE profilerMode, MG1PReaderNew.SubTypeE subtype) : base(iosp, data, debugMode, true, false, false)
        {
            // Channels are added before the handshake so later Data lookups by key, such as FPSET
            // and DPSET in the setters, can find them.
            SubType = subtype;

            _profilerMode = profilerMode;
            // Reference temperature channel, held in Celsius for both display and machine unit.
            // DoAdditionalWork copies the value of whatever channel GetChannel returns for this
            // key into it.
            MBasicInstrumentChannel refTempChan = new MBasicInstrumentChannel(instruments.G1PKey.ReferenceTemperature.ToString(), new OwnerInfo(this), DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Temperature, DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInCelsius, DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInCelsius);
            // Added to Data.Channels and registered through AddChannel, which makes it the channel
            // GetChannel returns in DoAdditionalWork.
            Data.Channels.Add(refTempChan);
            AddChannel(DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Temperature, instruments.G1PKey.ReferenceTemperature, "Reference temperature", refTempChan);
            // Setpoint and computed channels, all in Celsius, that SetFrostPointInSI and
            // DoAdditionalWork write in SI.
            data.Channels.Add(new MBasicInstrumentChannel(instruments.G1PKey.DPSET.ToString(), new OwnerInfo(this), DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Temperature, DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInCelsius, DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInCelsius));
            // FPSET is the only channel here created with the SetPointWithRemoteAccess type.
            data.Channels.Add(new MBasicInstrumentChannel(instruments.G1PKey.FPSET.ToString(), new OwnerInfo(this), DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Temperature, DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInCelsius, DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInCelsius, channelType: MBasicInstrumentChannel.TypeE.SetPointWithRemoteAccess));
            data.Channels.Add(new MBasicInstrumentChannel(instruments.G1PKey.DEWPOINT.ToString(), new OwnerInfo(this), DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Temperature, DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInCelsius, DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInCelsius));
            data.Channels.Add(new MBasicInstrumentChannel(instruments.G1PKey.FROSTPOINT.ToString(), new OwnerInfo(this), DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Temperature, DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInCelsius, DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInCelsius));
            // Flag channel with no unit factor; DoAdditionalWork writes 1.0, 0.0 or -999 into it.
            data.Channels.Add(new MBasicInstrumentChannel(instruments.G1PKey.SetPtUseFlowCorrection.ToString(), new OwnerInfo(this), DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Dimensionless, DRASATIX.WPF.Tools.Physics.Physics.UnitE.DimensionlessWithNoFactor, DRASATIX.WPF.Tools.Physics.Physics.UnitE.DimensionlessWithNoFactor));
            // Corrected flow channel in liters per minute, filled from
            // _flowCorrectedInUnitMachine.
            data.Channels.Add(new MBasicInstrumentChannel(instruments.G1PKey.FlowSetCorrected.ToString(), new OwnerInfo(this), DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Flow, DRASATIX.WPF.Tools.Physics.Physics.UnitE.FlowInLitersPerMinute, DRASATIX.WPF.Tools.Physics.Physics.UnitE.FlowInLitersPerMinute));
            // Holds the port for the four write-then-query pairs so no other traffic can come
            // between a command and its readback.
            SerialPort.Lock("MG1PReaderNew.MG1PReaderNew");
            // Starts in frost point mode, so the first DoAdditionalWork calls SetFrostPoint, which
            // sends nothing until a frost point value exists.
            _controlMode = G1PControlModes.ControlModeFP;
            List<string> ackInitList = new List<string>();
            // Each of the four steps writes command=1 and then queries command?. Only a reply of
            // exactly "1" counts as success; a null, empty or different reply adds a line to
            // ackInitList.
            SerialPort.WriteAndRead("fpid.run=1", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 3);
            string sensorStateResponse = SerialPort.WriteAndRead("fpid.run?", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 3);
            if (string.IsNullOrEmpty(sensorStateResponse) || sensorStateResponse.CompareTo("1") != 0)
            {
                ackInitList.Add("Could not set " + "fpid.run=1");
            }
            SerialPort.WriteAndRead("airon=1", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 3);
            sensorStateResponse = SerialPort.WriteAndRead("airon?", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 3);
            if (string.IsNullOrEmpty(sensorStateResponse) || sensorStateResponse.CompareTo("1") != 0)
            {
                ackInitList.Add("Could not set " + "airon=1");
            }
            SerialPort.WriteAndRead("lppid.run=1", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 3);
            sensorStateResponse = SerialPort.WriteAndRead("lppid.run?", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 3);
            if (string.IsNullOrEmpty(sensorStateResponse) || sensorStateResponse.CompareTo("1") != 0)
            {
                ackInitList.Add("Could not set " + "lppid.run=1");
            }
            SerialPort.WriteAndRead("tppid.run=1", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 3);
            sensorStateResponse = SerialPort.WriteAndRead("tppid.run?", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 3);
            if (string.IsNullOrEmpty(sensorStateResponse) || sensorStateResponse.CompareTo("1") != 0)
            {
                ackInitList.Add("Could not set " + "tppid.run=1");
            }
            // Released before the message box is shown, so the blocking dialog does not keep the
            // port locked.
            SerialPort.Unlock("MG1PReaderNew.MG1PReaderNew");
            // One message lists every failed command; if all four replies were "1", nothing is
            // shown and the constructor continues.
            if (ackInitList.Count > 0)
            {
                ShowInitError(ackInitList);
            }
            // The menu is added before PData is initialized and the control view is added last.
            // The control view's view model receives this reader. Views only where the main window is.
            if (Core.Controller.Instance.HasMainWindow)
            {
                AddMenu();
            }
            PData.Initialize(null, false);
            if (Core.Controller.Instance.HasMainWindow)
            {
                AddViews();
            }
        }

        /// <summary>
        /// Blocking error dialog that joins the failed commands one per line and adds a request to
        /// reconnect.
        /// </summary>
        private static void ShowInitError(List<string> ackInitList)
        {
            MessageBox.Show(string.Join(Environment.NewLine, ackInitList) + Environment.NewLine + "Please disconnect and connect G1P again!", "G1P initialization error", MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <summary>
        /// Adds the navigation menu built by CreateTree to section 3, routing menu actions to
        /// PostActionHandler.
        /// </summary>
        private void AddMenu()
        {
            UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentMenu(UC, this, CreateTree(), null, PostActionHandler));
        }

        /// <summary>
        /// Adds the control view to section 3; its view model receives this reader.
        /// </summary>
        private void AddViews()
        {
            UC.AddContent(InstrumentView.ContentSection.Section3, new VG1PControlNew(new VMG1PControlNew(this)), false);
        }

        /// <summary>
        /// Central entry for setpoints given in SI. It converts valueInSI to the machine unit of
        /// the channel named by key and calls the matching setter, so the humidity setters switch
        /// _controlMode as a side effect.
        /// </summary>
        public void SendSetPt(instruments.G1PKey key, double valueInSI)
        {
            // Takes the port (after a reading cycle that holds it) before the set point is written.
            SerialPort.Lock("MG1PReaderNew.SendSetPt");
            try
            {
                // The channel for key must exist in _data; if it does not, the lookup throws, the
                // catch absorbs it and nothing is sent.
                DRASATIX.WPF.Tools.Physics.Physics.UnitE selectedUnit = _data.Channels.FirstOrDefault((c) => c.Key == key.ToString()).UnitMachine;
                double valInUnitMachine = DRASATIX.WPF.Tools.Physics.Physics.UnitMan.Instance.FromSI(valueInSI, selectedUnit);

                // Keys without a case here are ignored. For example, an SI value for TSSET is
                // converted to the TSSET channel's unit and sent as tsset=.
                switch (key)
                {
                    case instruments.G1PKey.RH1SET:
                        SetRH1(true, valInUnitMachine);
                        break;
                    case instruments.G1PKey.RH2SET:
                        SetRH2(true, valInUnitMachine);
                        break;
                    case instruments.G1PKey.RH3SET:
                        SetRH3(true, valInUnitMachine);
                        break;
                    case instruments.G1PKey.PSPIDSETPT:
                        SetSatPress(true, valInUnitMachine);
                        break;
                    case instruments.G1PKey.MixingRatioSetPt:
                        // Passes setControlMode true, so mixing ratio becomes the mode that
                        // DoAdditionalWork keeps resending.
                        SetMixingRatio(true, valInUnitMachine, true);
                        break;
                    case instruments.G1PKey.PercentVolumeSetPt:
                        SetPercentVolume(true, valInUnitMachine, true);
                        break;
                    case instruments.G1PKey.DPSET:
                        SetDewPoint(valInUnitMachine);
                        break;
                    case instruments.G1PKey.FPSET:
                        SetFrostPoint(valInUnitMachine);
                        break;
                    case instruments.G1PKey.SetPtUse2Pressure:
                        SetUse2Pressure(valInUnitMachine);
                        break;
                    case instruments.G1PKey.SetPtPreSatTemp:
                        SetPreSaturationTemperature(valInUnitMachine);
                        break;
                    case instruments.G1PKey.TSSET:
                        SetSaturationTemperature(valInUnitMachine);
                        break;
                    case instruments.G1PKey.FLOWSET:
                        SetFlowRate(valInUnitMachine);
                        break;
                    case instruments.G1PKey.SetPtUseFlowCorrection:
                        // The converted number is treated as a flag: any value that truncates to 0
                        // turns correction off.
                        SetUseFlowCorrection(valInUnitMachine);
                        break;
                }
            }
            catch (Exception excep)
            {
            }
            // Released after the try/catch so a failed conversion or send still frees the port.
            SerialPort.Unlock("MG1PReaderNew.SendSetPt");
        }

        /// <summary>
        /// Runs under the named port lock: resends every stored setpoint, then publishes the flow
        /// correction values and recomputes dew and frost point from the current measurements.
        /// </summary>
        protected override void DoAdditionalWork()
        {
            // The whole sequence is one locked block, so the resent setpoints and derived values
            // are not interleaved with other named-lock users.
            SerialPort.Lock("DoAdditionalWork");
            Console.WriteLine("loop");
            try
            {
                // Called without arguments, so each setter resends its last stored value and does
                // nothing if none was stored.
                SetUse2Pressure();
                SetSaturationTemperature();
                SetFlowRate();
                SetUseFlowCorrection();

                // Only the target of the current mode is resent. SetFrostPoint here also
                // recomputes FPSET, DPSET and possibly the saturation pressure setpoint from live
                // readings.
                if (_controlMode == G1PControlModes.ControlModeDP)
                {
                    SetDewPoint();
                }
                else if (_controlMode == G1PControlModes.ControlModeFP)
                {
                    SetFrostPoint();
                }
                else if (_controlMode == G1PControlModes.ControlModeSP)
                {
                    SetSatPress(false);
                }
                else if (_controlMode == G1PControlModes.ControlModeMixingRatio)
                {
                    SetMixingRatio(false);
                }
                else if (_controlMode == G1PControlModes.ControlModePercentVolume)
                {
                    SetPercentVolume(false);
                }
                else if (_controlMode == G1PControlModes.ControlModeRH1)
                {
                    SetRH1(false);
                }
                else if (_controlMode == G1PControlModes.ControlModeRH2)
                {
                    SetRH2(false);
                }
                else if (_controlMode == G1PControlModes.ControlModeRH3)
                {
                    SetRH3(false);
                }
                
                // Publishes 1.0 or 0.0 for the correction flag, and -999 only if the flag has
                // become null.
                if (_useFlowCorrectionInUnitMachine != null)
                {
                    Data.SetValueInUnitMachine(instruments.G1PKey.SetPtUseFlowCorrection.ToString(), (_useFlowCorrectionInUnitMachine != null && _useFlowCorrectionInUnitMachine.Value) ? 1.0 : 0.0);
                }
                else
                {
                    Data.SetValueInUnitMachine(instruments.G1PKey.SetPtUseFlowCorrection.ToString(), -999);
                }

                // Publishes the value last computed by SetFlowRate, which stays -999 while the
                // reference temperature is missing.
                if (_flowCorrectedInUnitMachine != null)
                {
                    Data.SetValueInUnitMachine(instruments.G1PKey.FlowSetCorrected.ToString(), _flowCorrectedInUnitMachine.Value);
                }
                else
                {
                    Data.SetValueInUnitMachine(instruments.G1PKey.FlowSetCorrected.ToString(), -999);
                }

                double dSatP = Data.GetValueInUnitSI(instruments.G1PKey.SATPRESSURE.ToString());
                double dSetSatP = Data.GetValueInUnitSI(instruments.G1PKey.PSPIDSETPT.ToString());

                // The reference channel can belong to another reader: its value is read through
                // refChannel.Owner.Reader and then copied into this reader's ReferenceTemperature
                // channel.
                MBasicInstrumentChannel refChannel = GetChannel(instruments.G1PKey.ReferenceTemperature);
                if (refChannel != null)
                {
                    // Falls back to -999 only if refChannel is null.
                    double refTemp = (refChannel != null ? refChannel.Owner.Reader.Data.GetValueInUnitSI(refChannel.Key) : -999);
                    Data.SetValueInUnitSI(EldeTra.instruments.G1PKey.ReferenceTemperature.ToString(), refTemp);

                    dSatP = Data.GetValueInUnitSI(EldeTra.instruments.G1PKey.SATPRESSURE.ToString());
                    double dPumpP = Data.GetValueInUnitSI(EldeTra.instruments.G1PKey.CHAMBERPRESSURE.ToString());
                    // Dew point derived from reference temperature, measured saturation pressure
                    // and chamber pressure.
                    double dDP = HumidityCalc.CalculateDP(refTemp, dSatP, dPumpP);
                    Data.SetValueInUnitSI(EldeTra.instruments.G1PKey.DEWPOINT.ToString(), dDP);
                    // Frost point derived from the same three inputs and written to the FROSTPOINT
                    // channel.
                    double dFP = HumidityCalc.CalculateFP(refTemp, dSatP, dPumpP);
                    Data.SetValueInUnitSI(EldeTra.instruments.G1PKey.FROSTPOINT.ToString(), dFP);
                }
            }
            catch (Exception excep)
            {
            }
            // Released after the try/catch so an exception in any step still frees the port for
            // the next caller.
            SerialPort.Unlock("DoAdditionalWork");
        }

        #region "Humidity set point control specific"

        /// <summary>
        /// Switches to saturation pressure mode even when there is nothing to send, then writes the
        /// stored pressure as pspid.setpt=.
        /// </summary>
        public void SetSatPress(bool force, double? satPressInUnitMachine = null)
        {
            _controlMode = G1PControlModes.ControlModeSP;

            // A null argument keeps the previous value, which is how DoAdditionalWork resends it.
            _satPressInUnitMachine = satPressInUnitMachine ?? _satPressInUnitMachine;
            if (_satPressInUnitMachine == null)
            {
                return;
            }

            lock (_lockObject)
            {
                // The stored value is sent as is in machine unit, with en-US formatting so the
                // decimal separator is a dot.
                SerialPort.WriteAndRead("pspid.setpt=" + Convert.ToString(_satPressInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive);
            }
        }

        /// <summary>
        /// Converts a mixing ratio given in ppm to a saturation pressure setpoint. setControlMode
        /// false lets SetSaturationTemperature recompute it without changing the mode.
        /// </summary>
        public void SetMixingRatio(bool force, double? mixingRatioInUnitMachine = null, bool setControlMode = true)
        {
            if (setControlMode)
            {
                _controlMode = G1PControlModes.ControlModeMixingRatio;
            }

            _mixingRatioInUnitMachine = mixingRatioInUnitMachine ?? _mixingRatioInUnitMachine;
            if (_mixingRatioInUnitMachine == null)
            {
                return;
            }

            // Reads the current saturation temperature setpoint from the TSSET channel, so a new
            // saturation temperature changes the pressure sent for the same ratio.
            double satT = Data.GetValueInUnitSI(instruments.G1PKey.TSSET.ToString());
            // The ppm value is converted to SI by the unit manager and the temperature passed
            // through CtoK; the result is the pressure that is actually sent.
            double enhSatPress = HumidityCalc.MixingRatioToSatPressureWithEnh(DRASATIX.WPF.Tools.Physics.Physics.UnitMan.Instance.ToSI(_mixingRatioInUnitMachine.Value, DRASATIX.WPF.Tools.Physics.Physics.UnitE.DimensionlessInPPM), HumidityCalc.CtoK(satT));
            double satPress = HumidityCalc.GetSatPressureForPPMV(satT, _mixingRatioInUnitMachine.Value);

            lock (_lockObject)
            {
                // Converts that pressure to the SATPRESSURE channel's machine unit before
                // formatting it into pspid.setpt=.
                DRASATIX.WPF.Tools.Physics.Physics.UnitE selectedUnit = _data.Channels.FirstOrDefault((c)=>c.Key == instruments.G1PKey.SATPRESSURE.ToString()).UnitMachine;
                double satPressInUnitMachine = DRASATIX.WPF.Tools.Physics.Physics.UnitMan.Instance.FromSI(enhSatPress, selectedUnit);
                SerialPort.WriteAndRead("pspid.setpt=" + Convert.ToString(satPressInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive);
            }
        }

        /// <summary>
        /// Percent-by-volume counterpart of SetMixingRatio, also sent as a pspid.setpt= pressure.
        /// </summary>
        public void SetPercentVolume(bool force, double? percentVolumeInUnitMachine = null, bool setControlMode = true)
        {
            if (setControlMode)
            {
                _controlMode = G1PControlModes.ControlModePercentVolume;
            }

            _percentVolumeInUnitMachine = percentVolumeInUnitMachine ?? _percentVolumeInUnitMachine;
            if (_percentVolumeInUnitMachine == null)
            {
                return;
            }

            double satT = Data.GetValueInUnitSI(instruments.G1PKey.TSSET.ToString());
            double enhSatPress = DRASATIX.WPF.Tools.Physics.Physics.UnitMan.Instance.ToSI(_percentVolumeInUnitMachine.Value, DRASATIX.WPF.Tools.Physics.Physics.UnitE.DimensionlessInPercent);
            // The pressure sent is derived from chamber pressure, the stored percentage and the
            // TSSET saturation temperature.
            double satPress = HumidityCalc.GetSatPressureForPercentByVolume(Data.GetValueInUnitSI(instruments.G1PKey.CHAMBERPRESSURE.ToString()), _percentVolumeInUnitMachine.Value, satT);

            lock (_lockObject)
            {
                DRASATIX.WPF.Tools.Physics.Physics.UnitE selectedUnit = _data.Channels.FirstOrDefault((c) => c.Key == instruments.G1PKey.SATPRESSURE.ToString()).UnitMachine;
                // Converted to the SATPRESSURE channel's machine unit so the command matches the
                // unit used for the pressure readings.
                double satPressInUnitMachine = DRASATIX.WPF.Tools.Physics.Physics.UnitMan.Instance.FromSI(satPress, selectedUnit);
                SerialPort.WriteAndRead("pspid.setpt=" + Convert.ToString(satPressInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive);
            }
        }

        /// <summary>
        /// Switches to RH1 mode and sends the stored value as rh1set=; a null argument resends the
        /// last value.
        /// </summary>
        public void SetRH1(bool force, double? rh1InUnitMachine = null)
        {
            _controlMode = G1PControlModes.ControlModeRH1;

            _rh1InUnitMachine = rh1InUnitMachine ?? _rh1InUnitMachine;
            if (_rh1InUnitMachine == null)
            {
                return;
            }

            lock (_lockObject)
            {
                SerialPort.WriteAndRead("rh1set=" + Convert.ToString(_rh1InUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive);
            }
        }

        /// <summary>
        /// Same as SetRH1 for the second channel, using rh2set=.
        /// </summary>
        public void SetRH2(bool force, double? rh2InUnitMachine = null)
        {
            _controlMode = G1PControlModes.ControlModeRH2;

            _rh2InUnitMachine = rh2InUnitMachine ?? _rh2InUnitMachine;
            if (_rh2InUnitMachine == null)
            {
                return;
            }

            lock (_lockObject)
            {
                SerialPort.WriteAndRead("rh2set=" + Convert.ToString(_rh2InUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive);
            }
        }

        /// <summary>
        /// Same as SetRH1 for the third channel, using rh3set=.
        /// </summary>
        public void SetRH3(bool force, double? rh3InUnitMachine = null)
        {
            _controlMode = G1PControlModes.ControlModeRH3;

            _rh3InUnitMachine = rh3InUnitMachine ?? _rh3InUnitMachine;
            if (_rh3InUnitMachine == null)
            {
                return;
            }

            lock (_lockObject)
            {
                SerialPort.WriteAndRead("rh3set=" + Convert.ToString(_rh3InUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive);
            }
        }

        #endregion

        #region "Use2Pressure control specific"
        /// <summary>
        ///     Get the use-2-pressure flag in unit machine.
        /// </summary>
        /// <returns> 1 if use2Pressure is set, otherwise 0</returns>
        public double? GetUse2PressureInUnitMachine()
        {
            // Never returns null despite its type: no stored flag reads as 0.0.
            return (_use2PressureInUnitMachine != null && _use2PressureInUnitMachine.Value) ? 1.0 : 0.0;
        }

        /// <summary>
        ///     Set the use-2-pressure flag.
        /// </summary>
        /// <param name="use2PressureAsDoubleInUnitMachine">
        ///     If null, the last value is sent again. If has value and the value equals 0, use2Pressure is set to false.
        ///     If has value and the value does not equal 0, use2Pressure is set to true.
        /// </param>
        public void SetUse2Pressure(double? use2PressureAsDoubleInUnitMachine = null)
        {
            // A new value replaces the flag; with no argument the stored flag is resent, and if
            // none exists the method returns without sending.
            if (use2PressureAsDoubleInUnitMachine != null)
            {
                // The cast truncates toward zero: 0.7 and -0.5 become 0 and switch the flag off,
                // while 1.5 becomes 1 and switches it on.
                _use2PressureInUnitMachine = ((int)use2PressureAsDoubleInUnitMachine.Value == 0) ? false : true;
            }
            else if (_use2PressureInUnitMachine == null)
            {
                return;
            }

            lock (_lockObject)
            {
                // Sent as 1 or 0, the form also read back by SetPoint.Get.
                double use2PressureInG1PUnitMachine = _use2PressureInUnitMachine.Value ? 1.0 : 0.0;
                SerialPort.WriteAndRead("pspid.run=" + Convert.ToString(use2PressureInG1PUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive);
            }
        }

        /// <summary>
        ///     Set pre-saturation temperature (in working range). The control mode is not switched.
        /// </summary>
        /// <param name="preSatTemperatureInUnitMachine">
        ///     If null, the last value is sent again.
        /// </param>
        public void SetPreSaturationTemperature(double? preSatTemperatureInUnitMachine = null)
        {
            // A null argument keeps the previous value; with none stored, nothing is sent.
            _preSatTemperatureInUnitMachine = preSatTemperatureInUnitMachine ?? _preSatTemperatureInUnitMachine;
            if (_preSatTemperatureInUnitMachine == null)
            {
                return;
            }

            lock (_lockObject)
            {
                // The same register that SetPoint.Get queries with tpctl.a0?.
                SerialPort.WriteAndRead("tpctl.a0=" + Convert.ToString(_preSatTemperatureInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive);
            }
        }

        /// <summary>
        ///     Set saturation temperature (in working range). The control mode is not switched.
        /// </summary>
        /// <param name="satTemperatureInUnitMachine">If null, the last value is sent again.</param>
        public void SetSaturationTemperature(double? satTemperatureInUnitMachine = null)
        {
            // A null argument resends the stored saturation temperature.
            _satTemperatureInUnitMachine = satTemperatureInUnitMachine ?? _satTemperatureInUnitMachine;
            if (_satTemperatureInUnitMachine == null)
            {
                return;
            }

            lock (_lockObject)
            {
                // Sent first, because the mixing ratio and percent volume setpoints below are
                // derived from the saturation temperature.
                SerialPort.WriteAndRead("tsset=" + Convert.ToString(_satTemperatureInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive);
            }

            // Recomputes the saturation pressure setpoint for the new temperature when a ratio or
            // volume target is active, passing false so the mode is kept.
            if (_controlMode == G1PControlModes.ControlModeMixingRatio)
            {
                SetMixingRatio(true, _mixingRatioInUnitMachine, false);
            }
            else if (_controlMode == G1PControlModes.ControlModePercentVolume)
            {
                SetPercentVolume(true, _percentVolumeInUnitMachine, false);
            }
        }
        #endregion

        #region "Use flow correction control specific"
        /// <summary>
        /// Like the use-2-pressure getter, returns 0.0 rather than null when no flag is stored.
        /// </summary>
        public double? GetUseFlowCorrectionInUnitMachine()
        {
            return (_useFlowCorrectionInUnitMachine != null && _useFlowCorrectionInUnitMachine.Value) ? 1.0 : 0.0;
        }

        /// <summary>
        ///     Set use flow correction (The unit must be in free running mode).
        /// </summary>
        /// <param name="useFlowCorrectionAsDoubleInUnitMachine">
        ///     If null, nothing will be set. If has value and the value equals 0, use flow correction is set to false.
        ///     If has value and the value does not equal 0, use flow correction is set to true.
        /// </param>
        public void SetUseFlowCorrection(double? useFlowCorrectionAsDoubleInUnitMachine = null)
        {
            // Truncates like SetUse2Pressure: any value whose integer part is 0 turns correction
            // off.
            if (useFlowCorrectionAsDoubleInUnitMachine != null)
            {
                _useFlowCorrectionInUnitMachine = ((int)useFlowCorrectionAsDoubleInUnitMachine.Value == 0) ? false : true;
            }
            else if (_useFlowCorrectionInUnitMachine == null)
            {
                return;
            }

            // Lock re-entry by the same thread is allowed, so SetFlowRate can take _lockObject
            // again inside this block; the flow is resent with or without correction.
            lock (_lockObject)
            {
                SetFlowRate();
            }
        }

        /// <summary>
        ///     Get flow rate in unit machine.
        /// </summary>
        /// <returns> Flow rate in unit machine.</returns>
        public double? GetFlowRateInUnitMachine()
        {
            // Last requested flow in machine unit, or null if none was set.
            return _flowRateInUnitMachine;
        }

        /// <summary>
        ///     Set flow rate in free running mode (The unit must be in free running mode).
        /// </summary>
        /// <param name="flewRateInUnitMachine">If null, the last value is sent again.</param>
        public void SetFlowRate(double? flewRateInUnitMachine = null)
        {
            // Parameter keeps its spelling; a null argument resends the stored flow.
            _flowRateInUnitMachine = flewRateInUnitMachine ?? _flowRateInUnitMachine;
            if (_flowRateInUnitMachine == null)
            {
                return;
            }

            lock (_lockObject)
            {
                // With correction on, the raw flow is corrected before sending; with it off, the
                // raw flow is sent.
                if (_useFlowCorrectionInUnitMachine.Value)
                {
                    double refTempInUnitSI = Data.GetValueInUnitSI(instruments.G1PKey.ReferenceTemperature.ToString());
                    // A reference temperature at or below -900, such as the -999 placeholder,
                    // counts as missing.
                    if (refTempInUnitSI > -900)
                    {
                        // 101325 Pa is the standard atmosphere. The corrected value is stored for
                        // DoAdditionalWork to publish and is what flowset= sends.
                        _flowCorrectedInUnitMachine = HumidityCalc.FlowCorrection.GetCorrectedFlow(refTempInUnitSI, _flowRateInUnitMachine.Value, 101325.0);
                        SerialPort.WriteAndRead("flowset=" + Convert.ToString(_flowCorrectedInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive);
                    }
                    else
                    {
                        // With no valid reference temperature, nothing is sent and -999 marks the
                        // corrected flow as unavailable.
                        _flowCorrectedInUnitMachine = -999;
                    }
                }
                else
                {
                    // Without correction the requested flow goes to the device unchanged.
                    SerialPort.WriteAndRead("flowset=" + Convert.ToString(_flowRateInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive);
                }
            }
        }
        #endregion

        #region "Dew point control specific"

        /// <summary>
        ///     Get dew point in unit machine.
        /// </summary>
        /// <returns> Dew point in unit machine.</returns>
        public double? GetDewPointInUnitMachine()
        {
            // Stored dew point in machine unit, or null if none was set.
            return _dewPointInUnitMachine;
        }

        /// <summary>
        ///     Set dew point and switch to dew point control mode.
        /// </summary>
        /// <param name="dewPointInUnitMachine">If null, the last value is sent again.</param>
        public void SetDewPoint(double? dewPointInUnitMachine = null)
        {
            // Switches to dew point mode before checking for a value, so calling it with nothing
            // stored still changes the mode.
            _controlMode = G1PControlModes.ControlModeDP;

            _dewPointInUnitMachine = dewPointInUnitMachine ?? _dewPointInUnitMachine;
            if (_dewPointInUnitMachine == null)
            {
                return;
            }

            lock (_lockObject)
            {
                // Sent as dpset= in the DPSET channel's machine unit.
                SerialPort.WriteAndRead("dpset=" + Convert.ToString(_dewPointInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive);
            }
        }

        #endregion

        #region "Frost point control specific"

        /// <summary>
        /// Converts the stored frost point from the FPSET channel's machine unit to SI; with no
        /// stored value, Value throws.
        /// </summary>
        public double? GetFrostPointInUnitSI()
        {
            DRASATIX.WPF.Tools.Physics.Physics.UnitE selectedUnit = _data.Channels.FirstOrDefault((c) => c.Key == instruments.G1PKey.FPSET.ToString()).UnitMachine;
            // For example, a stored -10 with a Celsius channel returns the SI value of -10 °C.
            return DRASATIX.WPF.Tools.Physics.Physics.UnitMan.Instance.ToSI(_frostPointInUnitMachine.Value, selectedUnit);
        }

        /// <summary>
        ///     Get frost point in unit machine.
        /// </summary>
        /// <returns> Frost point in unit machine.</returns>
        public double? GetFrostPointInUnitMachine()
        {
            return _frostPointInUnitMachine;
        }

        /// <summary>
        ///     Set frost point and switch to frost point control mode.
        /// </summary>
        /// <param name="frostPointInUnitMachine">If null, the last value is used again.</param>
        public void SetFrostPoint(double? frostPointInUnitMachine = null)
        {
            // The mode changes even when the method returns early below.
            _controlMode = G1PControlModes.ControlModeFP;

            // When there is neither a new nor a stored value, the method returns before touching
            // FPSET, DPSET or the saturation pressure.
            if (frostPointInUnitMachine == null && _frostPointInUnitMachine == null)
            {
                return;
            }

            // A new value replaces the stored one; otherwise the last value is used again.
            _frostPointInUnitMachine = frostPointInUnitMachine ?? _frostPointInUnitMachine;
            DRASATIX.WPF.Tools.Physics.Physics.UnitE selectedUnit = _data.Channels.FirstOrDefault((c) => c.Key == instruments.G1PKey.FPSET.ToString()).UnitMachine;
            // SetFrostPointInSI works in SI, so the machine-unit value is converted with the FPSET
            // channel's unit.
            double frostPointInSI = DRASATIX.WPF.Tools.Physics.Physics.UnitMan.Instance.ToSI(_frostPointInUnitMachine.Value, selectedUnit);

            SetFrostPointInSI(frostPointInSI);
        }

        /// <summary>
        /// Writes FPSET and DPSET, then sets a new saturation pressure target derived from them. It
        /// sends nothing unless the check on the last line passes.
        /// </summary>
        public void SetFrostPointInSI(double frostPointInSI)
        {
            double refTempInUnitSI = Data.GetValueInUnitSI(instruments.G1PKey.ReferenceTemperature.ToString());
            double satPressInUnitSI = Data.GetValueInUnitSI(instruments.G1PKey.SATPRESSURE.ToString());
            double chamberPressInUnitSI = Data.GetValueInUnitSI(instruments.G1PKey.CHAMBERPRESSURE.ToString());
            // Values below -900 are treated as placeholders: the frost point is recomputed from
            // the current reference temperature, saturation pressure and chamber pressure.
            if (frostPointInSI < -900)
            {
                frostPointInSI = HumidityCalc.CalculateFP(refTempInUnitSI, Data.GetValueInUnitSI(instruments.G1PKey.SATPRESSURE.ToString()), chamberPressInUnitSI);
                Data.SetValueInUnitSI(instruments.G1PKey.FPSET.ToString(), frostPointInSI);
            }
            else
            {
                Data.SetValueInUnitSI(instruments.G1PKey.FPSET.ToString(), frostPointInSI);
            }

            double frostPointForDpSet = frostPointInSI;
            // Below 0 the frost point is mapped to a dew point through the vapor pressure over
            // ice: +273.15 converts Celsius to kelvin for that call and -273.15 converts the
            // result back. At 0 or above it is copied unchanged.
            if (frostPointForDpSet < 0)
            {
                frostPointForDpSet = HumidityCalc.DP(HumidityCalc.SaturationVaporPressureOverIce(frostPointInSI + 273.15)) - 273.15;
            }
            // DPSET always receives the frost point value after that mapping.
            Data.SetValueInUnitSI(instruments.G1PKey.DPSET.ToString(), frostPointForDpSet);

            // Pressure setpoint derived from the dew point target, the reference temperature and
            // the chamber pressure.
            double calculatedSatPress = HumidityCalc.CalculateSatPressure(frostPointForDpSet, refTempInUnitSI, chamberPressInUnitSI);
            // Sent only when the reference temperature is above -999 and the measured saturation
            // pressure exceeds 95 % of chamber pressure. For example, with 200000 Pa in the
            // chamber, 195000 Pa passes and 150000 Pa does not.
            if (refTempInUnitSI > -999 && satPressInUnitSI > chamberPressInUnitSI * 0.95)
            {
                SetSaturationPressure(calculatedSatPress);
            }
        }

        #endregion

        #region "Saturation pressure control specific"

        /// <summary>
        /// Last saturation pressure value written by SetSaturationPressure, in machine unit after
        /// rounding.
        /// </summary>
        public double SetPtSatPressInUnitMachineLocal
        {
            get;
            set;
        }

        /// <summary>
        ///     Set saturation pressure in SI unit.
        /// </summary>
        /// <param name="valueInSI">A value in SI unit.</param>
        public void SetSaturationPressure(double valueInSI)
        {
            // Infinite values are dropped before any conversion or write.
            if (double.IsInfinity(valueInSI))
            {
                return;
            }

            DRASATIX.WPF.Tools.Physics.Physics.UnitE selectedUnit = _data.Channels.FirstOrDefault((c)=>c.Key == instruments.G1PKey.PSPIDSETPT.ToString()).UnitMachine;
            // Converted to the PSPIDSETPT channel's machine unit and rounded to 5 decimals; for
            // example, 1234.567891 hPa becomes 1234.56789.
            double val = Math.Round(DRASATIX.WPF.Tools.Physics.Physics.UnitMan.Instance.FromSI(valueInSI, selectedUnit), 5);
            string res = Convert.ToString(val, CultureInfo.CreateSpecificCulture("en-US"));
            if (string.IsNullOrEmpty(res))
            {
                ShowError(res);
            }

            lock (_lockObject)
            {
                SetPtSatPressInUnitMachineLocal = val;
                // Uses Write, not WriteAndRead, with the send terminator appended by hand, so no
                // reply is read. Only the static lock is taken here; callers hold the named port
                // lock.
                SerialPort.Write("pspid.setpt=" + Convert.ToString(val, CultureInfo.CreateSpecificCulture("en-US")) + ConcreteComm.Communication.TerminatorSend, 0);
            }
        }

        #endregion

        /// <summary>
        /// Plain accessors over the counter fields; they add no checks.
        /// </summary>
        public int SetPtSatTempCnt
        {
            get { return setPtSatTempCnt; }
            set { setPtSatTempCnt = value; }
        }

        public int SetPtFlowCnt
        {
            get { return setPtFlowCnt; }
            set { setPtFlowCnt = value; }
        }

        public int SetPtSatPressCnt
        {
            get { return setPtSatPressCnt; }
            set { setPtSatPressCnt = value; }
        }

        public int SetPtRHPctsCnt
        {
            get { return setPtRHPctsCnt; }
            set { setPtRHPctsCnt = value; }
        }

        public int SetPtRHPctcCnt
        {
            get { return setPtRHPctcCnt; }
            set { setPtRHPctcCnt = value; }
        }

        public int SetCtlModeCnt
        {
            get { return setCtlModeCnt; }
            set { setCtlModeCnt = value; }
        }

        #endregion

        #region "Profiler Support..."

        /// <summary>
        /// Empty override; the profiler properties used by this reader are read directly in
        /// Profiler_NotificationReceived.
        /// </summary>
        protected override void Profiler_RegisterProperties()
        {
        }

        /// <summary>
        ///     Sends the setpoints of a profiler step to the instrument.
        /// </summary>
        public override bool Profiler_NotificationReceived(EldeTra.lib.PropertyCollection.Record<EldeTra.lib.PropertyWithLanguage<PropertyKeysE>> setPoint, int index, EldeTra.MVVM.Profiler.Step step)
        {
            // === Get profiler properties =================
            List<Enum> props = new List<Enum>
            {
                PropertyKeysE.ControlMode,
                PropertyKeysE.ControlValue,
                PropertyKeysE.Use2Pressure,
                PropertyKeysE.PreSatTemperature,
                PropertyKeysE.SatTemperature,
                PropertyKeysE.Flow,
                PropertyKeysE.Status
            };
            // Each listed key must exist in the step record, because the dictionary lookups below
            // index it directly.
            Dictionary<Enum, DRASATIX.WPF.Tools.Command.IObservableProperty> propsDict = step.Record.GetProperties(props);

            // === Send setpoint to instrument ==================
            if ((StatusE)propsDict[PropertyKeysE.Status].Value != StatusE.Completed)
            {
                // Steps whose Status is Completed send nothing; every other step is sent under
                // this named lock, released in the finally.
                SerialPort.Lock(nameof(Profiler_NotificationReceived));
                try
                {
                    // The stored double is truncated to an int, so 0.9 counts as off and 1.0 as
                    // on.
                    bool bUse2Pressure = ((int)(double)propsDict[PropertyKeysE.Use2Pressure].Value != 0);
                    // Use-2-pressure, pre-saturation temperature and flow are always sent,
                    // whatever the flag.
                    SendSetPt(instruments.G1PKey.SetPtUse2Pressure, (double)propsDict[PropertyKeysE.Use2Pressure].Value);
                    SendSetPt(instruments.G1PKey.SetPtPreSatTemp, (double)propsDict[PropertyKeysE.PreSatTemperature].Value);
                    SendSetPt(instruments.G1PKey.FLOWSET, (double)propsDict[PropertyKeysE.Flow].Value);
                    // The humidity target is sent only when the flag is on; otherwise the current
                    // control mode and target stay as they were.
                    if (bUse2Pressure)
                    {
                        // The stored value is cast straight to the enum, so it must be one of its
                        // defined numbers.
                        MG1PReaderNew.G1PControlModes controlMode = (MG1PReaderNew.G1PControlModes)propsDict[PropertyKeysE.ControlMode].Value;
                        double controlVal = (double)propsDict[PropertyKeysE.ControlValue].Value;
                        switch (controlMode)
                        {
                            case G1PControlModes.ControlModeRH1:
                                // Each case first converts the stored value to SI from a fixed
                                // unit; SendSetPt then converts it back to the channel's machine
                                // unit.
                                SendSetPt(instruments.G1PKey.RH1SET, DRASATIX.WPF.Tools.Physics.Physics.UnitMan.Instance.ToSI(controlVal, DRASATIX.WPF.Tools.Physics.Physics.UnitE.DimensionlessInPercent));
                                break;
                            case G1PControlModes.ControlModeRH2:
                                SendSetPt(instruments.G1PKey.RH2SET, DRASATIX.WPF.Tools.Physics.Physics.UnitMan.Instance.ToSI(controlVal, DRASATIX.WPF.Tools.Physics.Physics.UnitE.DimensionlessInPercent));
                                break;
                            case G1PControlModes.ControlModeRH3:
                                SendSetPt(instruments.G1PKey.RH3SET, DRASATIX.WPF.Tools.Physics.Physics.UnitMan.Instance.ToSI(controlVal, DRASATIX.WPF.Tools.Physics.Physics.UnitE.DimensionlessInPercent));
                                break;
                            case G1PControlModes.ControlModeSP:
                                // The saturation pressure value is taken as pascals regardless of
                                // the unit shown elsewhere.
                                SendSetPt(instruments.G1PKey.PSPIDSETPT, DRASATIX.WPF.Tools.Physics.Physics.UnitMan.Instance.ToSI(controlVal, DRASATIX.WPF.Tools.Physics.Physics.UnitE.PressureInPascal));
                                break;
                            case G1PControlModes.ControlModeMixingRatio:
                                SendSetPt(instruments.G1PKey.MixingRatioSetPt, DRASATIX.WPF.Tools.Physics.Physics.UnitMan.Instance.ToSI(controlVal, DRASATIX.WPF.Tools.Physics.Physics.UnitE.DimensionlessInPPM));
                                break;
                            case G1PControlModes.ControlModePercentVolume:
                                SendSetPt(instruments.G1PKey.PercentVolumeSetPt, DRASATIX.WPF.Tools.Physics.Physics.UnitMan.Instance.ToSI(controlVal, DRASATIX.WPF.Tools.Physics.Physics.UnitE.DimensionlessInPercent));
                                break;
                            case G1PControlModes.ControlModeDP:
                                SendSetPt(instruments.G1PKey.DPSET, DRASATIX.WPF.Tools.Physics.Physics.UnitMan.Instance.ToSI(controlVal, DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInCelsius));
                                break;
                            case G1PControlModes.ControlModeFP:
                                SendSetPt(instruments.G1PKey.FPSET, DRASATIX.WPF.Tools.Physics.Physics.UnitMan.Instance.ToSI(controlVal, DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInCelsius));
                                break;
                        }
                    }
                }
                finally
                {
                    SerialPort.Unlock(nameof(Profiler_NotificationReceived));
                }
            }
            // Returns true for every step, including completed ones.
            return true;
        }
        #endregion

        /// <summary>
        /// Builds the navigation tree used by AddMenu. Leaves carry a ReasonE and, for unit and
        /// language entries, the value chosen.
        /// </summary>
        private TreeNode<NaviItemBase> CreateTree()
        {
            var state = NaviItemBase.ActivationE.Enabled;
            var inactiveState = NaviItemBase.ActivationE.Disabled;
            var hiddenState = NaviItemBase.ActivationE.Hidden;

            // Items gated by allowFullTree are shown disabled when the full-tree beta flag is set
            // and hidden otherwise.
            NaviItemBase.ActivationE allowFullTree = Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree ? inactiveState : hiddenState;
            // The data tab is enabled only by its own beta flag; otherwise it follows
            // allowFullTree.
            NaviItemBase.ActivationE allowAverageAndStdDevTab = Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? state : allowFullTree;

            TreeNode<NaviItemBase> methodRoot = new TreeNode<NaviItemBase>(new NaviItem("root", state));

            // === LEVEL 1: General tabs ==============================
            TreeNode<NaviItemBase> session = methodRoot.AddChild(new NaviItem("Session", state));
            session.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, state));
            session.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, state));
            session.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, state));

            // The tab and its parent use the same gating, so both are hidden or disabled together.
            TreeNode<NaviItemBase> data = methodRoot.AddChild(new NaviItem("Data", allowAverageAndStdDevTab));
            TreeNode<NaviItemBase> averageAndStdDev = data.AddChild(new NaviItem("Average and stddev", allowAverageAndStdDevTab));
            averageAndStdDev.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, state));
            averageAndStdDev.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, state));
            averageAndStdDev.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, state));
            averageAndStdDev.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, state));
            averageAndStdDev.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, state));
            averageAndStdDev.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, state));
            averageAndStdDev.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, state));

            TreeNode<NaviItemBase> commands = methodRoot.AddChild(new NaviItem("Commands", state));
            commands.AddChild(new NaviItem("Reboot", NaviItem.ReasonE.OnReboot, state));

            TreeNode<NaviItemBase> settings = methodRoot.AddChild(new NaviItem("Settings", state));
            settings.AddChild(new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon, allowFullTree));

            TreeNode<NaviItemBase> units = settings.AddChild(new NaviItem("Units", state));
            TreeNode<NaviItemBase> pressure = units.AddChild(new NaviItem("Pressure", state));
            pressure.AddChild(new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, state, DRASATIX.WPF.Tools.Physics.Physics.UnitE.PressureInPascal));
            pressure.AddChild(new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, state, DRASATIX.WPF.Tools.Physics.Physics.UnitE.PressureInHectoPascal));
            pressure.AddChild(new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, state, DRASATIX.WPF.Tools.Physics.Physics.UnitE.PressureInMilliBar));
            pressure.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, state, DRASATIX.WPF.Tools.Physics.Physics.UnitE.PressureInBar));
            pressure.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, state, DRASATIX.WPF.Tools.Physics.Physics.UnitE.PressureInPsia));

            TreeNode<NaviItemBase> flow = units.AddChild(new NaviItem("Flow", state));
            flow.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, state, DRASATIX.WPF.Tools.Physics.Physics.UnitE.FlowInLitersPerMinute));
            flow.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, state, DRASATIX.WPF.Tools.Physics.Physics.UnitE.FlowInLitersPerHour));

            TreeNode<NaviItemBase> temperature = units.AddChild(new NaviItem("Temperature", state));
            temperature.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, state, DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInCelsius));
            temperature.AddChild(new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, state, DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInKelvin));
            temperature.AddChild(new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, state, DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInFahrenheit));

            TreeNode<NaviItemBase> ah = units.AddChild(new NaviItem("Absolute humidity", state));
            ah.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, state, DRASATIX.WPF.Tools.Physics.Physics.UnitE.AbsHumidityInGrammPerLiter));
            ah.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, state, DRASATIX.WPF.Tools.Physics.Physics.UnitE.AbsHumidityInGrammPerMeters3));
            ah.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, state, DRASATIX.WPF.Tools.Physics.Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));

            // Language support has its own flag; without it the menu follows allowFullTree.
            TreeNode<NaviItemBase> language = settings.AddChild(new NaviItem("Language", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport ? state : allowFullTree));
            language.AddChild(new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, state, "Development"));
            language.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, state, "English"));
            language.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, state, "German"));
            language.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, state, "French"));

            settings.AddChild(new NaviItem("Select temperature reference", NaviItem.ReasonE.OnSetReferences, state));

            var tools = methodRoot.AddChild(new NaviItem("Tools", state));
            tools.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, state));

            var about = methodRoot.AddChild(new NaviItem("About", state));
            about.AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp, state));

            return methodRoot;
        }

        /// <summary>
        /// Handles only the reference selection and reboot reasons; every other reason falls
        /// through with no action here.
        /// </summary>
        private void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
        {
            switch (reason)
            {
                case NaviItem.ReasonE.OnSetReferences:
                    SelectTemperatureReference();
                    break;
                case NaviItem.ReasonE.OnReboot:
                    Reboot();
                    break;
            }
        }

        /// <summary>
        /// Sends the reboot command under the named port lock and waits for a reply with the usual
        /// terminators.
        /// </summary>
        public void Reboot()
        {
            SerialPort.Lock("MG1PReaderNew.Reboot");
            SerialPort.WriteAndRead("reboot=RHS", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive);
            SerialPort.Unlock("MG1PReaderNew.Reboot");
        }

        /// <summary>
        /// Opens a modal settings dialog with channel, constants and setpoint titles hidden, so
        /// only the reference selection remains in view.
        /// </summary>
        public void SelectTemperatureReference()
        {
            VMBasicInstrumentSettings vmMBasicInstrumentSettings = new VMBasicInstrumentSettings(Settings) { ShowChannelsTitle = false, ShowConstantsTitle = false, ShowConstants = false, ShowSetPtChannelsTitle = false };
            VBasicInstrumentSettings vbInstrumentSettings = new VBasicInstrumentSettings(vmMBasicInstrumentSettings);
            vbInstrumentSettings.ShowDialog();

            // === SAVE CONFIG ====================
            bool? dialogResult = vbInstrumentSettings.DialogResult;
            // Only an accepted dialog (true) refreshes the DV key list and saves the settings;
            // cancel or close (false or null) keeps the previous settings.
            if (dialogResult == true)
            {
                DV.UpdateKeyList();
                Settings.Save(true);
            }
        }

        #region MBasicInstrumentReader Members

        public object SaveConfigWindowPosition { get; private set; }

        #endregion

        #region Methods for 'GAS GENERATOR COMMAND'

        /// <summary>
        /// Starts the generator with run=1 through a one-way Write. It takes only the static lock,
        /// not the named port lock.
        /// </summary>
        internal void StartGenerator()
        {
            lock (_lockObject)
            {
                SerialPort.Write("run=1" + ConcreteComm.Communication.TerminatorSend, 0);
            }
        }

        /// <summary>
        /// Stops the generator with run=0, using the same one-way write and locking as
        /// StartGenerator.
        /// </summary>
        internal void StopGenerator()
        {
            lock (_lockObject)
            {
                SerialPort.Write("run=0" + ConcreteComm.Communication.TerminatorSend, 0);
            }
        }

        #endregion
    }
}
