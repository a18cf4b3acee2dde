/*
 * Talks to a humidity generator over a locked serial port and turns its readings into extra
 * derived channels. The constructor asks the device for its control mode, inserts five
 * mixing-ratio and percent-volume channels into the channel list, and adds a menu and a control
 * view when a main window exists. Each setter keeps its last value in a nullable field and writes
 * it to the device. DoAdditionalWork resends the saturation temperature, the flow and the setpoint
 * of the active mode on each call, then recomputes the derived channels. Profiler steps and
 * SendSetPt turn SI values into the device's own units and pass them to the same setters, so the
 * mode field and the cached values are shared by all three paths.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.lib;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using DRASATIX.WPF.Tools.Communication;
using DRASATIX.WPF.Tools.Physics;
using NLog;
using PCLTools.Navigation;

namespace EldeTra.MVVM.G1
{
    /// <summary>
    /// Reader for one generator that also acts as an IProfiler. The mode-specific setters replace
    /// _controlMode, and every device write goes through the shared lock object.
    /// </summary>
    public class MG1ReaderNew : MBasicInstrumentReaderWithProfiler, IProfiler
    {
        private static readonly Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static, so every instance of this reader shares one lock. Writes from two generators are
        /// serialized against each other, not only writes to one device.
        /// </summary>
        private static object _lockObject = new object();

        /// <summary>
        /// Modes the cycle and the profiler can drive. The constructor maps only the device replies
        /// SP, DP, FP, RH, RH2 and RH3. MixingRatio and PercentVolume have no reply of their own:
        /// they are reached only through the setters and work by writing a computed saturation
        /// pressure setpoint.
        /// </summary>
        public enum G1ControlModes {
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
        /// The constructor stores the chosen value in _profilerMode. The ThreeChannels default
        /// holds only until then.
        /// </summary>
        public enum ProfilerModeE
        {
            TwoChannels,
            ThreeChannels,
            FourChannels
        }

        /// <summary>
        /// Set once in the constructor through the private setter of SubType.
        /// </summary>
        public enum SubTypeE
        {
            G1,
            G2
        }

        public SubTypeE SubType { get; private set; }

        /// <summary>
        /// Factory that callers must null-check. An Undefined state after construction is promoted
        /// to Ready, so only a state the base class set to something other than Undefined or Ready
        /// yields null, and the half-built reader is dropped.
        /// </summary>
        public static MG1ReaderNew CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode, ProfilerModeE profilerMode, SubTypeE subType)
        {
            var reader = new MG1ReaderNew(iosp, data, debugMode, profilerMode, subType);

            if (reader.State == StateE.Undefined)
                reader.State = StateE.Ready;

            return reader.State != StateE.Ready ? null : reader;
        }

        /// <summary>
        /// Replaced by the constructor argument, so the default matters only if that assignment is
        /// removed.
        /// </summary>
        private ProfilerModeE _profilerMode = ProfilerModeE.ThreeChannels;
        
        /// <summary>
        /// Filled by PData.Initialize in the constructor, after the menu and before the views are
        /// added.
        /// </summary>
        public IProfilerData PData { get; set; } = new ProfilerDataG1();

        /// <summary>
        /// Both start at double.MinValue, a value no real setpoint takes, so readers can tell a
        /// value that was never filled in.
        /// </summary>
        public double SatTemperatureInstrumentSetPtInSI { get; private set; } = double.MinValue;

        public double FlowInstrumentSetPt { get; private set; } = double.MinValue;

        /// <summary>
        /// DoAdditionalWork and SetMixingRatio each declare a local with this same name, so their
        /// calculations neither read nor change this field.
        /// </summary>
        public double SatTemp = -999d;

        /// <summary>
        /// Six counters that all start at 6. They are exposed one to one through the SetPt...Cnt
        /// and SetCtlModeCnt properties further down.
        /// </summary>
        private int setPtSatTempCnt = 6;
        private int setPtFlowCnt = 6;
        private int setPtSatPressCnt = 6;
        private int setPtRHPctsCnt = 6;
        private int setPtRHPctcCnt = 6;
        private int setCtlModeCnt = 6;

        /// <summary>
        /// Order matters here: the base reader must exist before SerialPort and _data are used. The
        /// channel list must be extended before any derived value is stored, and the mode must be
        /// read from the device before DoAdditionalWork decides what to resend.
        /// </summary>
        private MG1ReaderNew(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode, ProfilerModeE profilerMode, SubTypeE subtype)
            : base(iosp, data, debugMode, true, false, false)
        {
            SubType = subtype;
            _profilerMode = profilerMode;
            // The new channel is not kept in a variable. DoAdditionalWork later finds
            // "ReferenceTemperature" by name through GetChannel and skips the corrected dew and
            // frost points when that lookup returns null.
            new MBasicInstrumentChannel("ReferenceTemperature", new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius);

            // Add some channels that are not included in the default instrument setup
            data.Channels.Insert(4, new MBasicInstrumentChannel(G1Key.MixingRatioSetPt.ToString(), new OwnerInfo(this),
                Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPPM, Physics.UnitE.DimensionlessInPPM, false));
            // Each Insert shifts the items after it, so every index counts the list as left by the
            // inserts before it. MixingRatioSetPt goes to 4 and MixingRatio to 13.
            // MixingRatioLimit at 5 pushes MixingRatio to 14, and PercentVolumeSetPt at 6 pushes
            // it to 15. PercentVolume at 16 then lands right after it. Insert(13) needs the list
            // to hold at least 12 channels beforehand.
            data.Channels.Insert(13, new MBasicInstrumentChannel(G1Key.MixingRatio.ToString(), new OwnerInfo(this),
                Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPPM, Physics.UnitE.DimensionlessInPPM, false));
            data.Channels.Insert(5, new MBasicInstrumentChannel(G1Key.MixingRatioLimit.ToString(), new OwnerInfo(this),
                Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPPM, Physics.UnitE.DimensionlessInPPM, false));
            data.Channels.Insert(6, new MBasicInstrumentChannel(G1Key.PercentVolumeSetPt.ToString(), new OwnerInfo(this),
                Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPercent, Physics.UnitE.DimensionlessInPercent, false));
            data.Channels.Insert(16, new MBasicInstrumentChannel(G1Key.PercentVolume.ToString(), new OwnerInfo(this),
                Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPercent, Physics.UnitE.DimensionlessInPercent, false));

            // Asks the device for its current mode so the first cycles resend the matching
            // setpoint kind.
            var response = SerialPort.WriteAndRead("ctrlmode?", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive,
                3, 10);

            Console.WriteLine(response);
            // The reply is compared as an exact string. Anything not listed, including a null
            // reply, which a string switch also sends to default, starts the reader in frost point
            // mode.
            switch (response)
            {
                case "SP":
                    _controlMode = G1ControlModes.ControlModeSP;
                    break;
                case "DP":
                    _controlMode = G1ControlModes.ControlModeDP;
                    break;
                case "FP":
                    _controlMode = G1ControlModes.ControlModeFP;
                    break;
                case "RH":
                    _controlMode = G1ControlModes.ControlModeRH1;
                    break;
                case "RH2":
                    _controlMode = G1ControlModes.ControlModeRH2;
                    break;
                case "RH3":
                    _controlMode = G1ControlModes.ControlModeRH3;
                    break;
                default:
                    _controlMode = G1ControlModes.ControlModeFP;
                    break;
            }

            // Display additional control buttons, only where the main window is
            if (Core.Controller.Instance.HasMainWindow)
            {
                AddMenu();
            }

            PData.Initialize();
            
            if (Core.Controller.Instance.HasMainWindow)
            {
                AddViews();
            }
        }

        /// <summary>
        /// Puts the navigation menu built by CreateTree into section 3 of the instrument view.
        /// PostActionHandler receives the items the user picks.
        /// </summary>
        private void AddMenu()
        {
            UC.AddContent(InstrumentView.ContentSection.Section3,
                new AddContentMenu(UC, this, CreateTree(),
                    null, PostActionHandler));
        }

        /// <summary>
        /// The control view gets a view model that holds this reader, so its edits arrive through
        /// the public setters here.
        /// </summary>
        private void AddViews()
        {
            UC.AddContent(InstrumentView.ContentSection.Section3, new VG1ControlNew(new VMG1ControlNew(this)), false);
        }

        /// <summary>
        /// Entry point for a setpoint given in SI. The value is converted to the machine unit of
        /// the channel whose key matches, then passed to the setter for that key. If no channel has
        /// that key, FirstOrDefault returns null and the unit lookup throws. The catch below
        /// swallows that and any exception from the setter, so nothing is sent and the caller gets
        /// no signal.
        /// </summary>
        public void SendSetPt(G1Key key, double valueInSI)
        {
            try
            {
                var uInMachine = _data.Channels.FirstOrDefault(c => c.Key == key.ToString()).UnitMachine;
                var value = Physics.UnitMan.Instance.FromSI(valueInSI, uInMachine);

                // The setters take _lockObject again inside. Monitor locks are reentrant on the
                // same thread, so this nesting does not block.
                lock (_lockObject)
                {

                    switch (key)
                    {
                        case G1Key.RH1SET:
                            SetRH1(true, value);
                            break;
                        case G1Key.RH2SET:
                            SetRH2(true, value);
                            break;
                        case G1Key.RH3SET:
                            SetRH3(true, value);
                            break;
                        case G1Key.PSPIDSETPT:
                            SetSatPress(true, value);
                            break;
                        // Passes setControlMode true, so this path switches the reader into
                        // mixing-ratio mode.
                        case G1Key.MixingRatioSetPt:
                            SetMixingRatio(true, value, true);
                            break;
                        case G1Key.PercentVolumeSetPt:
                            SetPercentVolume(true, value);
                            break;
                        case G1Key.DPSET:
                            SetDewPoint(value);
                            break;
                        case G1Key.FPSET:
                            SetFrostPoint(value);
                            break;
                        case G1Key.TSSET:
                            SetSaturationTemperature(value);
                            break;
                        case G1Key.FLOWSET:
                            SetFlowRate(value);
                            break;
                        // The limit is computed by DoAdditionalWork, so a value sent for it is
                        // dropped. Keys not named in this switch are dropped in the same way.
                        case G1Key.MixingRatioLimit:
                            break;
                    }
                }
            }
            catch (Exception)
            {
                //do nothing
            }
        }

        /// <summary>
        /// The port lock is taken first and the setters then take _lockObject, the same order as in
        /// Profiler_NotificationReceived. Keeping that order lets the two paths never wait on each
        /// other in reverse. Every exception inside the try is swallowed, so Unlock is always
        /// reached once Lock has returned.
        /// </summary>
        protected override void DoAdditionalWork()
        {
            SerialPort.Lock("DoAdditionalWork");
            Console.WriteLine("loop");
            try
            {
                // Temperature and flow are resent every cycle whatever the mode. In mixing-ratio
                // or percent-volume mode SetSaturationTemperature also rewrites the pressure
                // setpoint, and the branch below writes it again, so that mode sends pspid.setpt
                // twice per cycle.
                SetSaturationTemperature();
                SetFlowRate();

                // Only the setpoint of the active mode is resent. The other cached values stay in
                // their fields for a later switch back, and Unknown resends no mode setpoint.
                if (_controlMode == G1ControlModes.ControlModeDP)
                {
                    SetDewPoint();
                }
                else if (_controlMode == G1ControlModes.ControlModeFP)
                {
                    SetFrostPoint();
                }
                else if (_controlMode == G1ControlModes.ControlModeSP)
                {
                    SetSatPress(false);
                }
                else if (_controlMode == G1ControlModes.ControlModeMixingRatio)
                {
                    SetMixingRatio(false);
                }
                else if (_controlMode == G1ControlModes.ControlModePercentVolume)
                {
                    SetPercentVolume(false);
                }
                else if (_controlMode == G1ControlModes.ControlModeRH1)
                {
                    SetRH1(false);
                }
                else if (_controlMode == G1ControlModes.ControlModeRH2)
                {
                    SetRH2(false);
                }
                else if (_controlMode == G1ControlModes.ControlModeRH3)
                {
                    SetRH3(false);
                }

                // Measured mixing ratio, from the measured saturation fluid temperature and
                // saturation pressure in SI.
                var SatTemp = Data.GetValueInUnitSI(G1Key.SATFLUIDTEMP.ToString());
                var SatPress = Data.GetValueInUnitSI(G1Key.SATPRESSURE.ToString());
                var mixingRatio = HumidityCalc.ppmvWithEnh(SatTemp, SatPress);
                var actMixingRatioPpmv = Physics.UnitMan.Instance.ToSI(mixingRatio, Physics.UnitE.DimensionlessInPPM);

                // Only NaN is replaced. An infinite result is stored as it is.
                if (double.IsNaN(actMixingRatioPpmv))
                {
                    actMixingRatioPpmv = -950;
                }

                Data.SetValueInUnitSI(G1Key.MixingRatio.ToString(), actMixingRatioPpmv);

                // The setpoint figure comes from the TSSET and PSPIDSETPT channel values, not from
                // the cached fields, so it follows whatever the channels last held.
                var SatTempSetPoint = Data.GetValueInUnitSI(G1Key.TSSET.ToString());
                var SatPressSetPoint = Data.GetValueInUnitSI(G1Key.PSPIDSETPT.ToString());
                var mixingRatioSetPoint = HumidityCalc.ppmvWithEnh(SatTempSetPoint, SatPressSetPoint);
                var setMixingRatioPpmv = Physics.UnitMan.Instance.ToSI(mixingRatioSetPoint, Physics.UnitE.DimensionlessInPPM);

                Data.SetValueInUnitSI(G1Key.MixingRatioSetPt.ToString(), setMixingRatioPpmv);


                var satPressureInChamber = Data.GetValueInUnitSI(G1Key.REGULATEDPRESSURE.ToString());

                // The limit uses 95 % of the regulated pressure in the chamber with the saturation
                // temperature setpoint. For example, a regulated 200000 Pa passes 190000 Pa.
                var mixingRatioLimit =
                    HumidityCalc.ppmvWithEnh(SatTempSetPoint, satPressureInChamber * 0.95);

                var mixingRatioLimitPpmv = Physics.UnitMan.Instance.ToSI(mixingRatioLimit, Physics.UnitE.DimensionlessInPPM);

                Data.SetValueInUnitSI(G1Key.MixingRatioLimit.ToString(), mixingRatioLimitPpmv);

                // This repeats the ppmv calculation used for the mixing ratio, so both channels
                // hold the same physical quantity; the percent channel shows it in percent.
                var percVol = HumidityCalc.ppmvWithEnh(SatTemp, SatPress);
                var actPercVol = Physics.UnitMan.Instance.ToSI(percVol, Physics.UnitE.DimensionlessInPPM);
                
                if (double.IsNaN(actPercVol))
                {
                    actPercVol = -950;
                }
                
                Data.SetValueInUnitSI(G1Key.PercentVolume.ToString(), actPercVol);

                // The setpoint counterpart uses the same TSSET and PSPIDSETPT inputs as the mixing
                // ratio setpoint above, so both setpoint channels get the same number.
                var percVolSetPoint = HumidityCalc.ppmvWithEnh(SatTempSetPoint, SatPressSetPoint);
                var setPercVolPerVol = Physics.UnitMan.Instance.ToSI(percVolSetPoint, Physics.UnitE.DimensionlessInPPM);
                
                Data.SetValueInUnitSI(G1Key.PercentVolumeSetPt.ToString(), setPercVolPerVol);
                
                // The reference value is read through the data of the reader that owns the
                // channel, not through this reader's Data. It is then copied into this reader's
                // ReferenceTemperature channel.
                var refTemp = GetChannel("ReferenceTemperature");

                if (refTemp != null)
                {
                    var refVal = refTemp?.Owner.Reader.Data.GetValueInUnitSI(refTemp.Key) ?? -999;
                    Data.SetValueInUnitSI("ReferenceTemperature", refVal);

                    // The corrections combine the reference temperature with the measured
                    // saturation pressure and the chamber pressure. Dew point and frost point are
                    // computed separately from the same three inputs.
                    SatPress = Data.GetValueInUnitSI(G1Key.SATPRESSURE.ToString());
                    var chamberPress = Data.GetValueInUnitSI(G1Key.CHAMBERPRESSURE.ToString());
                    var correctedDP = HumidityCalc.CalculateDP(refVal, SatPress, chamberPress);
                    Data.SetValueInUnitSI("CorrectedDewPoint", correctedDP);
      
                    var correctedFP = HumidityCalc.CalculateFP(refVal, SatPress, chamberPress);
                    Data.SetValueInUnitSI("CorrectedFrostPoint", correctedFP);
                }

            }
            catch (Exception)
            {
                //do nothing
            }

            SerialPort.Unlock("DoAdditionalWork");
        }

        /// <summary>
        /// A null argument means resend the cached value. If nothing has been cached yet, the
        /// method returns after switching the mode and writes nothing. The value is already in the
        /// machine unit, and the en-US culture keeps a decimal point whatever the UI culture, so
        /// 1234.5 goes out as "pspid.setpt=1234.5".
        /// </summary>
        public void SetSatPress(bool force, double? satPressInUnitMachine = null)
        {
            _controlMode = G1ControlModes.ControlModeSP;
            _satPressInUnitMachine = satPressInUnitMachine.HasValue ? satPressInUnitMachine : _satPressInUnitMachine;

            if (!_satPressInUnitMachine.HasValue)
                return;
                 
            lock (_lockObject)
            {
                SerialPort.WriteAndRead("pspid.setpt=" + Convert.ToString(_satPressInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")),
                    ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10);
            }
      
        }

        /// <summary>
        /// The device has no mixing-ratio command, so the cached ppm value is turned into a
        /// saturation pressure and sent as the pspid setpoint. SetSaturationTemperature calls this
        /// with setControlMode false so that recomputing does not itself change the mode.
        /// </summary>
        public void SetMixingRatio(bool force, double? mixingRatioInUnitMachine = null, bool setControlMode = true)
        {
            if (setControlMode) {
                _controlMode = G1ControlModes.ControlModeMixingRatio;
            }

            _mixingRatioInUnitMachine = mixingRatioInUnitMachine.HasValue ? mixingRatioInUnitMachine : _mixingRatioInUnitMachine;

            if (!_mixingRatioInUnitMachine.HasValue)
                return;
                
            var SatTemp = Data.GetValueInUnitSI(G1Key.TSSET.ToString());
            // The target pressure depends on the saturation temperature setpoint read from the
            // TSSET channel. That is why a new temperature has to trigger this method again.
            var newSatPresInPsia = HumidityCalc.MixingRatioToSatPressureWithEnh(Physics.UnitMan.Instance.ToSI((double)_mixingRatioInUnitMachine, Physics.UnitE.DimensionlessInPPM), HumidityCalc.CtoK(SatTemp));

            double maxSatPres = HumidityCalc.GetSatPressureForPPMV(SatTemp, (double)_mixingRatioInUnitMachine);
            lock (_lockObject)
            {
                // The result is sent in the machine unit of the SATPRESSURE channel. SetSatPress
                // and SendSetPt use the unit of PSPIDSETPT instead.
                var unit = _data.Channels.FirstOrDefault(c => c.Key == G1Key.SATPRESSURE.ToString()).UnitMachine;
                var pressure = Physics.UnitMan.Instance.FromSI(newSatPresInPsia, unit);
                SerialPort.WriteAndRead("pspid.setpt=" + Convert.ToString(pressure, CultureInfo.CreateSpecificCulture("en-US")),
                    ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10);
            }
        }

        /// <summary>
        /// Works like SetMixingRatio, but the pressure comes from the chamber pressure, the raw
        /// percent value and the saturation temperature setpoint.
        /// </summary>
        public void SetPercentVolume(bool force, double? percentVolumeInUnitMachine = null, bool setControlMode = true)
        {
            if (setControlMode)
            {
                _controlMode = G1ControlModes.ControlModePercentVolume;
            }

            _percentVolumeInUnitMachine = percentVolumeInUnitMachine.HasValue ? percentVolumeInUnitMachine : _percentVolumeInUnitMachine;

            if (!_percentVolumeInUnitMachine.HasValue)
                return;
                
            var SatTemp = Data.GetValueInUnitSI(G1Key.TSSET.ToString());
            var pressure = Physics.UnitMan.Instance.ToSI((double)_percentVolumeInUnitMachine, Physics.UnitE.DimensionlessInPercent);
            
            // The cached percent goes in unconverted, in its machine unit, while the chamber
            // pressure is read in SI.
            var newSatPresInPsia = HumidityCalc.GetSatPressureForPercentByVolume(Data.GetValueInUnitSI(G1Key.CHAMBERPRESSURE.ToString()),
                                                                                        (double)_percentVolumeInUnitMachine, SatTemp);
                                                                                        
            lock (_lockObject)
            {
                var unit = _data.Channels.FirstOrDefault(c => c.Key == G1Key.SATPRESSURE.ToString()).UnitMachine;
                var setPressure = Physics.UnitMan.Instance.FromSI(newSatPresInPsia, unit);
                
                SerialPort.WriteAndRead("pspid.setpt=" + Convert.ToString(setPressure, CultureInfo.CreateSpecificCulture("en-US")),
                    ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10);
            }
        }

        /// <summary>
        /// RH1 to RH3 follow the same pattern: switch the mode, cache a value or reuse the cached
        /// one, and send it only if one exists. Only the command prefix differs.
        /// </summary>
        public void SetRH1(bool force, double? rh1InUnitMachine = null)
        {
            _controlMode = G1ControlModes.ControlModeRH1;
            _rh1InUnitMachine = rh1InUnitMachine.HasValue ? rh1InUnitMachine : _rh1InUnitMachine;

            if (!_rh1InUnitMachine.HasValue)
                return;
                 
            lock (_lockObject)
            {
                SerialPort.WriteAndRead("rh1set=" + Convert.ToString(_rh1InUnitMachine, CultureInfo.CreateSpecificCulture("en-US")),
                    ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10);
            }
        }

        public void SetRH2(bool force, double? rh2InUnitMachine = null)
        {
            _controlMode = G1ControlModes.ControlModeRH2;
            _rh2InUnitMachine = rh2InUnitMachine.HasValue ? rh2InUnitMachine : _rh2InUnitMachine;

            if (!_rh2InUnitMachine.HasValue)
                return;
                 
            lock (_lockObject)
            {
                SerialPort.WriteAndRead("rh2set=" + Convert.ToString(_rh2InUnitMachine, CultureInfo.CreateSpecificCulture("en-US")),
                    ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10);
            }
        }

        public void SetRH3(bool force, double? rh3InUnitMachine = null)
        {
            _controlMode = G1ControlModes.ControlModeRH3;
            _rh3InUnitMachine = rh3InUnitMachine.HasValue ? rh3InUnitMachine : _rh3InUnitMachine;

            if (!_rh3InUnitMachine.HasValue)
                return;
                 
            lock (_lockObject)
            {
                SerialPort.WriteAndRead("rh3set=" + Convert.ToString(_rh3InUnitMachine, CultureInfo.CreateSpecificCulture("en-US")),
                    ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10);
            }
        }

        /// <summary>
        /// Does not change the mode, because the temperature applies in every mode. After tsset,
        /// the modes whose pressure is derived from the temperature recompute and resend it, so the
        /// pressure setpoint keeps the requested mixing ratio or percent volume.
        /// </summary>
        public void SetSaturationTemperature(double? satTemperatureInUnitMachine = null)
        {
            _satTemperatureInUnitMachine = satTemperatureInUnitMachine.HasValue ? satTemperatureInUnitMachine : _satTemperatureInUnitMachine;

            if (!_satTemperatureInUnitMachine.HasValue)
                return;
                 
            lock (_lockObject)
            {
                SerialPort.WriteAndRead("tsset=" + Convert.ToString(_satTemperatureInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")),
                    ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10);
            }
            
            if (_controlMode == G1ControlModes.ControlModeMixingRatio)
            {
                SetMixingRatio(true, _mixingRatioInUnitMachine, false);
            }
            else if (_controlMode == G1ControlModes.ControlModePercentVolume)
            {
              SetPercentVolume(true, _percentVolumeInUnitMachine, false);
            }
        }

        /// <summary>
        /// Like SetSaturationTemperature, it leaves the mode unchanged and only caches and resends
        /// the flow.
        /// </summary>
        public void SetFlowRate(double? flewRateInUnitMachine = null)
        {
            _flewRateInUnitMachine = flewRateInUnitMachine.HasValue ? flewRateInUnitMachine : _flewRateInUnitMachine;

            if (!_flewRateInUnitMachine.HasValue)
                return;
                 
            lock (_lockObject)
            {
                SerialPort.WriteAndRead("flowset=" + Convert.ToString(_flewRateInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")),
                    ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10);
            }
        }

        /// <summary>
        /// Dew point and frost point setters each switch the mode and write their own command with
        /// the cached machine-unit value.
        /// </summary>
        public void SetDewPoint(double? dewPointInUnitMachine = null)
        {
            _controlMode = G1ControlModes.ControlModeDP;
            _dewPointInUnitMachine = dewPointInUnitMachine.HasValue ? dewPointInUnitMachine : _dewPointInUnitMachine;

            if (!_dewPointInUnitMachine.HasValue)
                return;
                 
            lock (_lockObject)
            {
                SerialPort.WriteAndRead("dpset=" + Convert.ToString(_dewPointInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")),
                    ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10);
                   
            }
        }

        public void SetFrostPoint(double? frostPointInUnitMachine = null)
        {
            _controlMode = G1ControlModes.ControlModeFP;
            _frostPointInUnitMachine = frostPointInUnitMachine.HasValue ? frostPointInUnitMachine : _frostPointInUnitMachine;

            if (!_frostPointInUnitMachine.HasValue)
                return;
                
            lock (_lockObject)
            {
                SerialPort.WriteAndRead("fpset=" + Convert.ToString(_frostPointInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")),
                    ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10);
                    
            }
        }

        public int SatTempCnt;
        
        /// <summary>
        /// Last value per setpoint kind, in machine units. Null means no value has been given since
        /// construction. Changing the mode leaves the other fields alone, so switching back resends
        /// the earlier value.
        /// </summary>
        private double? _satPressInUnitMachine = null,
            _mixingRatioInUnitMachine = null,
            _percentVolumeInUnitMachine = null,
            _rh1InUnitMachine = null,
            _rh2InUnitMachine = null,
            _rh3InUnitMachine = null,
            _satTemperatureInUnitMachine = null,
            _flewRateInUnitMachine = null,
            _dewPointInUnitMachine = null,
            _frostPointInUnitMachine = null;

        /// <summary>
        /// Written by the constructor from the device reply and by the mode setters. Read by
        /// DoAdditionalWork and SetSaturationTemperature to pick what is resent.
        /// </summary>
        public G1ControlModes _controlMode;
        
        /// <summary>
        /// Written by SetSaturationPressure before the device answers, so it holds the requested
        /// value even when the write fails.
        /// </summary>
        public double SetPtSatPressInUnitMachineLocal { get; set; }

        /// <summary>
        /// Takes SI, converts it to the machine unit of PSPIDSETPT and rounds to five decimals, so
        /// 101325.123456 becomes 101325.12346. Infinite input returns without sending anything.
        /// </summary>
        public void SetSaturationPressure(double valueInSI)
        {
            if (double.IsInfinity(valueInSI))
                return;

            var unit = _data.Channels.FirstOrDefault(c => c.Key == G1Key.PSPIDSETPT.ToString()).UnitMachine;
            var valueInUnitMachine = Math.Round(Physics.UnitMan.Instance.FromSI(valueInSI, unit), 5);
            var valueText = Convert.ToString(valueInUnitMachine, CultureInfo.CreateSpecificCulture("en-US"));

            if (string.IsNullOrEmpty(valueText))
                ShowError(valueText);

            lock (_lockObject)
            {
                SetPtSatPressInUnitMachineLocal = valueInUnitMachine;

                // A null reply to PS= is taken as a failed write. The device is then asked for its
                // error code with the ReturnStringEmpty handling, and that code is put in the log.
                if (SerialPort.WriteAndRead("PS=" + Convert.ToString(valueInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")),
                    ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10) == null)
                {
                    var errorCode = SerialPort.WriteAndRead("?ER", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive,
                        0, 10, LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty);
                    Logger.Error("Set saturator pressure (\"PS\") communication problem (TS2500 error code: " + errorCode + ")");
                }
            }
        }

        /// <summary>
        /// The six properties below read and write the counter fields directly, with no checks.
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

        public object SaveConfigWindowPosition { get; private set; }

        /// <summary>Start the generator</summary>
        internal void StartGenerator()
        {
            // Uses Write rather than WriteAndRead, so no reply is awaited. The send terminator is
            // therefore appended by hand.
            lock (_lockObject)
            {
                SerialPort.Write("run=1" + ConcreteComm.Communication.TerminatorSend, 0);
            }
        }

        /// <summary>Stop the generator</summary>
        internal void StopGenerator()
        {
            // Same as StartGenerator, with run=0.
            lock (_lockObject)
            {
                SerialPort.Write("run=0" + ConcreteComm.Communication.TerminatorSend, 0);
            }
        }
        
        #region Profiler

        /// <summary>
        /// Registers no properties, so the profiler gets none from this reader.
        /// </summary>
        protected override void Profiler_RegisterProperties()
        {

        }

        /// <summary>
        /// Handles one profiler step. A step whose Status is Completed is ignored. Otherwise
        /// saturation temperature and flow are sent first, then the control value for the step's
        /// mode, all while the port is locked. Any outcome that does not throw returns true.
        /// </summary>
        public override bool Profiler_NotificationReceived(lib.PropertyCollection.Record<PropertyWithLanguage<EldeTra.MVVM.Profiler.PropertyKeysE>> setPoint, int index, EldeTra.MVVM.Profiler.Step step)
        {
            if ((EldeTra.MVVM.Profiler.StatusE)step.Record.GetProperties(new List<Enum> {
                EldeTra.MVVM.Profiler.PropertyKeysE.ControlMode,
                EldeTra.MVVM.Profiler.PropertyKeysE.ControlValue,
                EldeTra.MVVM.Profiler.PropertyKeysE.SatTemperature,
                EldeTra.MVVM.Profiler.PropertyKeysE.Flow,
                EldeTra.MVVM.Profiler.PropertyKeysE.Status
            })[EldeTra.MVVM.Profiler.PropertyKeysE.Status].Value != EldeTra.MVVM.Profiler.StatusE.Completed)
            {
                // Unlock is in a finally, so a step value that is missing or no number does not
                // leave the port locked.
                SerialPort.Lock("Profiler_NotificationReceived");
                // Temperature and flow are passed to SendSetPt as if already in SI, without
                // conversion. Sending them first means a mixing-ratio or percent-volume setpoint
                // that follows is computed against the new temperature.
                try
                {
                    // Set saturation temperature
                    SendSetPt(G1Key.TSSET, (double)(step.Record.GetProperties(new List<Enum> { EldeTra.MVVM.Profiler.PropertyKeysE.SatTemperature }))[EldeTra.MVVM.Profiler.PropertyKeysE.SatTemperature].Value);

                    // Set flow
                    SendSetPt(G1Key.FLOWSET, (double)(step.Record.GetProperties(new List<Enum> { EldeTra.MVVM.Profiler.PropertyKeysE.Flow }))[EldeTra.MVVM.Profiler.PropertyKeysE.Flow].Value);


                    // The mode value must unbox to G1ControlModes. Unknown matches no case, so no
                    // control setpoint is sent.
                    switch ((G1ControlModes)(step.Record.GetProperties(new List<Enum> { EldeTra.MVVM.Profiler.PropertyKeysE.ControlMode }))[EldeTra.MVVM.Profiler.PropertyKeysE.ControlMode].Value)
                    {
                        case G1ControlModes.ControlModeRH1:
                            SendSetPt(G1Key.RH1SET, Physics.UnitMan.Instance.ToSI((double)(step.Record.GetProperties(new List<Enum> { EldeTra.MVVM.Profiler.PropertyKeysE.ControlValue }))[EldeTra.MVVM.Profiler.PropertyKeysE.ControlValue].Value, Physics.UnitE.DimensionlessInPercent));
                            break;
                        case G1ControlModes.ControlModeRH2:
                            SendSetPt(G1Key.RH2SET, Physics.UnitMan.Instance.ToSI((double)(step.Record.GetProperties(new List<Enum> { EldeTra.MVVM.Profiler.PropertyKeysE.ControlValue }))[EldeTra.MVVM.Profiler.PropertyKeysE.ControlValue].Value,Physics.UnitE.DimensionlessInPercent));
                            break;
                        case G1ControlModes.ControlModeRH3:
                            SendSetPt(G1Key.RH3SET, Physics.UnitMan.Instance.ToSI((double)(step.Record.GetProperties(new List<Enum> { EldeTra.MVVM.Profiler.PropertyKeysE.ControlValue }))[EldeTra.MVVM.Profiler.PropertyKeysE.ControlValue].Value,Physics.UnitE.DimensionlessInPercent));
                            break;
                        case G1ControlModes.ControlModeSP:
                            // Each control value is first read in a fixed unit per mode and
                            // converted to SI. SendSetPt then converts it to the channel's machine
                            // unit. For example, 1500 read as Pa would reach the device as 15 if
                            // the PSPIDSETPT machine unit were hPa.
                            SendSetPt(G1Key.PSPIDSETPT, Physics.UnitMan.Instance.ToSI((double)(step.Record.GetProperties(new List<Enum> { EldeTra.MVVM.Profiler.PropertyKeysE.ControlValue }))[EldeTra.MVVM.Profiler.PropertyKeysE.ControlValue].Value,Physics.UnitE.PressureInPascal));
                            break;
                        case G1ControlModes.ControlModeMixingRatio:
                            SendSetPt(G1Key.MixingRatioSetPt, Physics.UnitMan.Instance.ToSI((double)(step.Record.GetProperties(new List<Enum> { EldeTra.MVVM.Profiler.PropertyKeysE.ControlValue }))[EldeTra.MVVM.Profiler.PropertyKeysE.ControlValue].Value,Physics.UnitE.DimensionlessInPPM));
                            break;
                        case G1ControlModes.ControlModePercentVolume:
                            SendSetPt(G1Key.PercentVolumeSetPt, Physics.UnitMan.Instance.ToSI((double)(step.Record.GetProperties(new List<Enum> { EldeTra.MVVM.Profiler.PropertyKeysE.ControlValue }))[EldeTra.MVVM.Profiler.PropertyKeysE.ControlValue].Value,Physics.UnitE.DimensionlessInPercent));
                            break;
                        case G1ControlModes.ControlModeDP:
                            SendSetPt(G1Key.DPSET, Physics.UnitMan.Instance.ToSI((double)(step.Record.GetProperties(new List<Enum> { EldeTra.MVVM.Profiler.PropertyKeysE.ControlValue }))[EldeTra.MVVM.Profiler.PropertyKeysE.ControlValue].Value,Physics.UnitE.TemperatureInCelsius));
                            break;
                        case G1ControlModes.ControlModeFP:
                            SendSetPt(G1Key.FPSET, Physics.UnitMan.Instance.ToSI((double)(step.Record.GetProperties(new List<Enum> { EldeTra.MVVM.Profiler.PropertyKeysE.ControlValue }))[EldeTra.MVVM.Profiler.PropertyKeysE.ControlValue].Value,Physics.UnitE.TemperatureInCelsius));
                            break;
                    }
                }
                finally
                {
                    SerialPort.Unlock("Profiler_NotificationReceived");
                }
            }
            return true;
        }

        #endregion
        
        /// <summary>
        /// activated and enabled both mean Enabled. showTreeExtension is Enabled only with the
        /// ShowFullMenuTree beta flag and Hidden otherwise, so beta-gated nodes fall back to it
        /// when their own flag is off.
        /// </summary>
        private TreeNode<NaviItemBase> CreateTree()
        {
            const NaviItemBase.ActivationE
                enabled = NaviItemBase.ActivationE.Enabled,
                activated = NaviItemBase.ActivationE.Enabled,
                invisible = NaviItemBase.ActivationE.Hidden;

            var showTreeExtension = Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree ? activated : invisible;

            var tree = new TreeNode<NaviItemBase>(new NaviItem("root", enabled));
            
            var sessionNode = tree.AddChild(new NaviItem("Session", enabled));
            sessionNode.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, enabled));
            sessionNode.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, enabled));
            sessionNode.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, enabled));

            // The Data node and its averaging submenu follow the same beta flag, so the submenu is
            // never shown under a hidden parent unless ShowFullMenuTree is on.
            var dataNode = tree.AddChild(new NaviItem("Data", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? enabled : showTreeExtension));

            var averageAndStdDev = dataNode.AddChild(new NaviItem("Average and stddev", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing
                ? enabled
                : showTreeExtension));
            averageAndStdDev.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, enabled));
            averageAndStdDev.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, enabled));
            averageAndStdDev.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, enabled));
            averageAndStdDev.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, enabled));
            averageAndStdDev.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, enabled));
            averageAndStdDev.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, enabled));
            averageAndStdDev.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, enabled));

            // Always Hidden, yet PostActionHandler still handles OnSetReferences when something
            // raises it.
            dataNode.AddChild(new NaviItem("Select temperature reference", NaviItem.ReasonE.OnSetReferences, invisible));
            
            var settingsNode = tree.AddChild(new NaviItem("Settings", enabled));
            settingsNode.AddChild(new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon, showTreeExtension));
            var unitsNode = settingsNode.AddChild(new NaviItem("Units", enabled));
            var pressureNode = unitsNode.AddChild(new NaviItem("Pressure", enabled));
            // Unit items carry the unit enum as their payload, and language items carry the
            // language name as a string.
            pressureNode.AddChild(new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInPascal));
            pressureNode.AddChild(new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInHectoPascal));
            pressureNode.AddChild(new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInMilliBar));
            pressureNode.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInBar));
            pressureNode.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInPsia));
            var flowNode = unitsNode.AddChild(new NaviItem("Flow", enabled));
            flowNode.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.FlowInLitersPerMinute));
            flowNode.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.FlowInLitersPerHour));
            var temperatureNode = unitsNode.AddChild(new NaviItem("Temperature", enabled));
            temperatureNode.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInCelsius));
            temperatureNode.AddChild(new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInKelvin));
            temperatureNode.AddChild(new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInFahrenheit));
            var absoluteHumidityNode = unitsNode.AddChild(new NaviItem("Absolute humidity", enabled));
            absoluteHumidityNode.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInGrammPerLiter));
            absoluteHumidityNode.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInGrammPerMeters3));
            absoluteHumidityNode.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));
            var languageNode = settingsNode.AddChild(new NaviItem("Language", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport ? enabled : showTreeExtension));
            languageNode.AddChild(new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, enabled,"Development"));
            languageNode.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, enabled,"English"));
            languageNode.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, enabled,"German"));
            languageNode.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, enabled,"French"));

            var toolsNode = tree.AddChild(new NaviItem("Tools", enabled));
            toolsNode.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, enabled));

            var aboutNode = tree.AddChild(new NaviItem("About", enabled));
            aboutNode.AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp, enabled));
            
            return tree;
        }

        /// <summary>
        /// Only OnHelp and OnSetReferences are acted on here. Every other reason passes through the
        /// switch without effect.
        /// </summary>
        private void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
        {
            switch (reason)
            {
                case NaviItem.ReasonE.OnHelp:

                    const string onHelpText = "Important notes" +
                                              "\r\n- A setpoint is sent to the G1 after changing a value" +
                                              "\r\n  (changing the mode does not send a value automatically)" +
                                              "\r\n- Use the refresh button to reload the setpoints from the G1" +
                                              "\r\n- Colors" +
                                              "\r\n  Green: Value synchronized" +
                                              "\r\n  Yellow: Control mode not synchronized or value" +
                                              "\r\n          setting in progress" +
                                              "\r\n  Red: Value setting in progress or value not synchronized" +
                                              "\r\n- Mixed ratio limit: According to the regulated (input)" +
                                              "\r\n  pressure and the saturation temperature" +
                                              "\r\n  the limit of the mixing ration is computed";

                    // Modal, so the menu action does not return until the box is closed.
                    MessageBox.Show(onHelpText, "G1 help", MessageBoxButton.OK, MessageBoxImage.Information);
                    break;
                case NaviItem.ReasonE.OnSetReferences:
				    SelectTemperatureReference();
                    break;
            }
        }

        /// <summary>
        /// Opens the settings dialog with the channel and constant titles and the constants hidden.
        /// DialogResult is a nullable bool, so only an explicit true updates the DV key list and
        /// saves. A cancel or a plain close leaves both untouched.
        /// </summary>
        public void SelectTemperatureReference()
		{
            var vmSettings = new VMBasicInstrumentSettings(this.Settings);
            vmSettings.ShowChannelsTitle = false;
            vmSettings.ShowConstantsTitle = false;
            vmSettings.ShowConstants = false;

            var vSettings = new VBasicInstrumentSettings(vmSettings);
            vSettings.ShowDialog();

            if (vSettings.DialogResult == true)
            {
                DV.UpdateKeyList();
                this.Settings.Save(true);
            }

		}
    }
}
