/*
 * Drives a TS3900 over a serial link. A cyclic poll reads actual values and set points into
 * instrument channels, sends cached set points again and derives dew and frost points from a
 * reference temperature. DoAdditionalWork sends "?" and then "?SP", parses both comma-separated
 * replies in ReadTS3900Values and then calls the Set… methods. Those all funnel into SetSetPoint,
 * which sends "<command>=<value>". Set points given in SI through SendSetPt, for example by
 * profiler steps, are converted to the channel's machine unit and cached in nullable fields so
 * later poll cycles can send them again. Every device exchange runs under the static _lockObject;
 * CreateObject is the entry point and returns null unless the new reader ends up Ready.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.lib;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using EldeTra.MVVM.Profiler;
using DRASATIX.WPF.Tools.Communication;
using DRASATIX.WPF.Tools.Physics;
using static PCLTools.Navigation.NaviItemBase;

namespace EldeTra.MVVM.TS3900
{
    public class MTS3900Reader : MBasicInstrumentReaderWithProfiler, IProfiler
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Because the field is static, every TS3900 reader in the process shares one monitor, so
        /// their exchanges are serialized too. Monitor locks are reentrant, so SendSetPt can hold
        /// this lock while the Set… methods and SetSetPoint take it again on the same thread
        /// without blocking.
        /// </summary>
        private static object _lockObject = new object(); // dieses lock sperrt nur das Lesen/Schreiben vom TS3900 (z.B. nicht das Loggen - nicht die Command-Messages). Es sperrt das Lesen und Setzen (manuell eingegebene SPs da gleiches Com-Objekt.

        /// <summary>
        /// Last set point per quantity, in the device's machine unit. Each stays null until a value
        /// is first passed to its Set… method, and while it is null SetSetPoint sends nothing for
        /// that quantity. DoAdditionalWork depends on these caches to send set points again every
        /// cycle; values read back from "?SP" never fill them.
        /// </summary>
        private double? _frostPointInUnitMachine;
        private double? _dewPointInUnitMachine;
        private double? _ppmvInUnitMachine;
        private double? _ppmwInUnitMachine;
        private double? _rhInUnitMachine;
        private double? _satPressInUnitMachine;
        private double? _satTempInUnitMachine;
        private double? _flowInUnitMachine;
        
        /// <summary>
        /// Channel layout chosen by the caller of CreateObject and kept in _profilerMode.
        /// </summary>
        public enum ProfilerModeE
        {
            TwoChannels,
            ThreeChannels,
            FourChannels
        }
        public object SaveConfigWindowPosition { get; private set; }

        /// <summary>
        /// The constructor is private, so this is the only way to build a reader. A reader still
        /// Undefined after construction is promoted to Ready. Any other state makes the method
        /// return null instead of the instance, so callers must check the result before use.
        /// </summary>
        public static MTS3900Reader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode, ProfilerModeE profilerMode)
        {
            var res = new MTS3900Reader(iosp, data, debugMode, profilerMode);

            if (res.State == StateE.Undefined) res.State = StateE.Ready;
            
            return res.State == StateE.Ready ? res : null;
        }

        /// <summary>
        /// Profiler data for this instrument type; the constructor calls Initialize(null) on it
        /// after the menu has been added.
        /// </summary>
        public IProfilerData PData { get; set; } = new ProfilerDataTS3900();

        /// <summary>
        /// Selects which humidity set point DoAdditionalWork sends again. It starts as Unknown, so
        /// no mode-specific set point is repeated until SetSetPoint has sent one with a known mode.
        /// It is only changed by SetSetPoint, never by the control-mode field read back from the
        /// device.
        /// </summary>
        private TS3900ControlModes _controlMode = TS3900ControlModes.Unknown;

        public double SatTemperatureInstrumentSetPtInSI { get; private set; } = double.MinValue;
        public double FlowInstrumentSetPt { get; private set; } = double.MinValue;
        /// <summary>
        /// Test temperature in SI, refreshed on each poll cycle unless an exception ends the cycle
        /// earlier; -999 is only the start value.
        /// </summary>
        public double TestTemperature = -999;

        /// <summary>
        /// ControlModeFP to ControlModeSP take 0 to 5 by declaration order. Unknown is also the
        /// default of SetSetPoint, where it means "keep the current _controlMode". That is how
        /// saturation temperature and flow are sent without switching the mode.
        /// </summary>
        public enum TS3900ControlModes
        {
            ControlModeFP,
            ControlModeDP,
            ControlModePPMv,
            ControlModePPMw,
            ControlModeRH,
            ControlModeSP,
            Unknown = 99
        }

        /// <summary>
        /// The initializer is always replaced by the constructor argument.
        /// </summary>
        private ProfilerModeE _profilerMode = ProfilerModeE.ThreeChannels;

        private MTS3900Reader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode, ProfilerModeE profilerMode) : base(iosp, data, debugMode, true, false, false)
        {
            _profilerMode = profilerMode;

            // Channel keys are the TS3900Key names, so every later lookup by key.ToString() finds
            // them. The first eleven channels follow the field order of the "?" reply and the next
            // eleven that of the "?SP" reply, as ReadTS3900Values fills them by index. Pressure
            // channels get two different units, psia and bar; the other channels get the same unit
            // twice.
            data.Channels.Add(new MBasicInstrumentChannel(TS3900Key.FrostPoint.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
            data.Channels.Add(new MBasicInstrumentChannel(TS3900Key.DewPoint.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
            data.Channels.Add(new MBasicInstrumentChannel(TS3900Key.PPMv.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.DimensionlessInPPM, Physics.UnitE.DimensionlessInPPM, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
            data.Channels.Add(new MBasicInstrumentChannel(TS3900Key.PPMw.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.DimensionlessInPPM, Physics.UnitE.DimensionlessInPPM, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
            data.Channels.Add(new MBasicInstrumentChannel(TS3900Key.RH.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.DimensionlessInPercent, Physics.UnitE.DimensionlessInPercent, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
            data.Channels.Add(new MBasicInstrumentChannel(TS3900Key.SatPress.ToString(), new OwnerInfo(this), Physics.CategoryE.Pressure, Physics.UnitE.PressureInPsia, Physics.UnitE.PressureInBar, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
            data.Channels.Add(new MBasicInstrumentChannel(TS3900Key.SatTemp.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
            data.Channels.Add(new MBasicInstrumentChannel(TS3900Key.TestPress.ToString(), new OwnerInfo(this), Physics.CategoryE.Pressure, Physics.UnitE.PressureInPsia, Physics.UnitE.PressureInBar, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
            data.Channels.Add(new MBasicInstrumentChannel(TS3900Key.TestTemp.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
            data.Channels.Add(new MBasicInstrumentChannel(TS3900Key.Flow.ToString(), new OwnerInfo(this), Physics.CategoryE.Flow, Physics.UnitE.FlowInLitersPerMinute, Physics.UnitE.FlowInLitersPerMinute, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
            data.Channels.Add(new MBasicInstrumentChannel(TS3900Key.Status.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.Unknown, Physics.UnitE.Unknown, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
            data.Channels.Add(new MBasicInstrumentChannel(TS3900Key.SetPtFrostPoint.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
            data.Channels.Add(new MBasicInstrumentChannel(TS3900Key.SetPtDewPoint.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
            data.Channels.Add(new MBasicInstrumentChannel(TS3900Key.SetPtPPMv.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.DimensionlessInPPM, Physics.UnitE.DimensionlessInPPM, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
            data.Channels.Add(new MBasicInstrumentChannel(TS3900Key.SetPtPPMw.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.DimensionlessInPPM, Physics.UnitE.DimensionlessInPPM, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
            data.Channels.Add(new MBasicInstrumentChannel(TS3900Key.SetPtRH.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.DimensionlessInPercent, Physics.UnitE.DimensionlessInPercent, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
            data.Channels.Add(new MBasicInstrumentChannel(TS3900Key.SetPtSatPress.ToString(), new OwnerInfo(this), Physics.CategoryE.Pressure, Physics.UnitE.PressureInPsia, Physics.UnitE.PressureInBar, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
            data.Channels.Add(new MBasicInstrumentChannel(TS3900Key.SetPtSatTemp.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
            data.Channels.Add(new MBasicInstrumentChannel(TS3900Key.SetPtTestPress.ToString(), new OwnerInfo(this), Physics.CategoryE.Pressure, Physics.UnitE.PressureInPsia, Physics.UnitE.PressureInBar, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
            data.Channels.Add(new MBasicInstrumentChannel(TS3900Key.SetPtTestTemp.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
            data.Channels.Add(new MBasicInstrumentChannel(TS3900Key.SetPtFlow.ToString(), new OwnerInfo(this), Physics.CategoryE.Flow, Physics.UnitE.FlowInLitersPerMinute, Physics.UnitE.FlowInLitersPerMinute, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
            data.Channels.Add(new MBasicInstrumentChannel(TS3900Key.SetPtCtrlMode.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.Unknown, Physics.UnitE.Unknown, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
            // The reference temperature channel is added through Data rather than the data
            // argument. It is also registered with AddChannel under the same key that
            // DoAdditionalWork later passes to GetChannel.
            var x = new MBasicInstrumentChannel(TS3900Key.ReferenceTemperature.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue);
            Data.Channels.Add(x);
            AddChannel(Physics.CategoryE.Temperature, TS3900Key.ReferenceTemperature.ToString(), x);

            // These two channels are never filled from the device. DoAdditionalWork computes them
            // from the reference temperature and the two pressures.
            data.Channels.Add(new MBasicInstrumentChannel(TS3900Key.CalcDewPoint.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
            data.Channels.Add(new MBasicInstrumentChannel(TS3900Key.CalcFrostPoint.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));

            // Adds the menu built by CreateTree; selected entries are passed to PostActionHandler.
            UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentMenu(UC, this, CreateTree(), null, PostActionHandler));

            PData.Initialize(null);

            // The control view gets this reader through its view model.
            UC.AddContent(InstrumentView.ContentSection.Section3, new VTS3900Control(new VMTS3900Control(this)), false);
        }

        /// <summary>
        /// Converts an SI value to the machine unit of the channel named by key. It then calls the
        /// matching Set… method with that value, which caches it, makes it the current mode where
        /// the setter carries one, and sends it. The key must name a registered channel: otherwise
        /// FirstOrDefault returns null and reading UnitMachine throws. Keys without a case, such as
        /// SetPtTestPress or SetPtTestTemp, are converted but nothing is sent.
        /// </summary>
        public void SendSetPt(TS3900Key key, double valueInSI)
        {
            var unitMachine = _data.Channels.FirstOrDefault(c => c.Key == key.ToString()).UnitMachine;
            double valueInUnit = Physics.UnitMan.Instance.FromSI(valueInSI, unitMachine);
            lock (_lockObject)
            {
                switch (key)
                {
                    case TS3900Key.SetPtFrostPoint: SetFrostPoint(true, valueInUnit); break;
                    case TS3900Key.SetPtDewPoint: SetDewPoint(true, valueInUnit); break;
                    case TS3900Key.SetPtPPMv: SetPPMv(true, valueInUnit); break;
                    case TS3900Key.SetPtPPMw: SetPPMw(true, valueInUnit); break;
                    case TS3900Key.SetPtRH: SetRH(true, valueInUnit); break;
                    case TS3900Key.SetPtSatPress: SetSatPress(true, valueInUnit); break;
                    case TS3900Key.SetPtSatTemp: SetSatTemp(true, valueInUnit); break;
                    case TS3900Key.SetPtFlow: SetFlow(true, valueInUnit); break;
                }
            }
        }

        protected override void DoAdditionalWork()
        {
            // The port lock is held for the whole cycle. Because the catch below swallows every
            // exception, the Unlock at the end is reached on every path.
            SerialPort.Lock(nameof(DoAdditionalWork));

            Console.WriteLine("loop");

            string commandMessage = "";
            string setPoints = "";

            try
            {
                lock (_lockObject)
                {
                    // Queries the actual values, with 10 as the reply span as noted inline. A null
                    // reply triggers a "?ER" query for the device error code, which is only
                    // logged; the cycle then skips the set-point query and parsing because the
                    // reply is empty.
                    commandMessage = SerialPort.WriteAndRead(
                        "?",
                        ConcreteComm.Communication.TerminatorSend,
                        ConcreteComm.Communication.TerminatorReceive,
                        0,
                        10, // das hier ist die Spanne, bis 1.Zeichen vom SR zurückkommt
                        LockableSerialPort.ExceptionHandlingE.ThrowException
                    );

                    if (commandMessage == null)
                    {
                        var failureCode = SerialPort.WriteAndRead(
                            "?ER",
                            ConcreteComm.Communication.TerminatorSend,
                            ConcreteComm.Communication.TerminatorReceive);
                        Logger.Error($"Read actual values (\"?\") communication problem (TS3900 error code: {failureCode})");
                    }
                }

                // The set points are queried only after a non-empty actual-value reply and a
                // half-second pause. When both replies arrive, the cycle spends at least one
                // second in the two sleeps.
                if (!string.IsNullOrEmpty(commandMessage))
                {
                    Thread.Sleep(500);

                    lock (_lockObject)
                    {
                        setPoints = SerialPort.WriteAndRead(
                            "?SP", 
                            ConcreteComm.Communication.TerminatorSend,
                            ConcreteComm.Communication.TerminatorReceive,
                            0,
                            10,
                            LockableSerialPort.ExceptionHandlingE.ThrowException);
                        if (setPoints == null)
                        {
                            var failureCode = SerialPort.WriteAndRead(
                                "?ER", 
                                ConcreteComm.Communication.TerminatorSend,
                                ConcreteComm.Communication.TerminatorReceive);
                            Logger.Error($"Read set points (\"?SP\") communication problem (TS3900 error code: {failureCode})");
                        }
                    }
                }

                // Parsing needs both replies. If either is null or empty, the channels keep their
                // previous values, but the test and reference temperature steps below still run.
                if (!string.IsNullOrEmpty(commandMessage) && !string.IsNullOrEmpty(setPoints))
                {
                    Thread.Sleep(500);

                    // After a successful parse, the cached set points are sent again: saturation
                    // temperature and flow on every such cycle, plus the set point of the current
                    // control mode. Each is sent only if its cache is non-null. A freshly created
                    // reader therefore sends nothing here until a value has been given, for
                    // example through SendSetPt.
                    if (ReadTS3900Values(commandMessage, setPoints))
                    {
                        SetSatTemp(false);
                        SetFlow(false);

                        switch (_controlMode)
                        {
                            case TS3900ControlModes.ControlModeFP: SetFrostPoint(false); break;
                            case TS3900ControlModes.ControlModeDP: SetDewPoint(false); break;
                            case TS3900ControlModes.ControlModePPMv: SetPPMv(false); break;
                            case TS3900ControlModes.ControlModePPMw: SetPPMw(false); break;
                            case TS3900ControlModes.ControlModeRH: SetRH(false); break;
                            case TS3900ControlModes.ControlModeSP: SetSatPress(false); break;
                            default: break;
                        }
                    }
                }
                
                // Read after parsing, so it carries this cycle's TestTemp when parsing succeeded
                // and the previous value otherwise.
                TestTemperature = _data.GetValueInUnitSI(TS3900Key.TestTemp.ToString());
                TestTemperatureCnt = 20;

                // The reference temperature is read in SI from the data of the reader that owns
                // the referenced channel. It is copied into this reader's ReferenceTemperature
                // channel. If no channel is found, ReferenceTemperature, CalcDewPoint and
                // CalcFrostPoint all keep their previous values.
                var referenceTemperatureChannel = GetChannel(TS3900Key.ReferenceTemperature.ToString());
                if (referenceTemperatureChannel != null)
                {
                    const int err = -999;
                    var temperature = referenceTemperatureChannel != null ? referenceTemperatureChannel.Owner.Reader.Data.GetValueInUnitSI(referenceTemperatureChannel.Key) : err;
                    Data.SetValueInUnitSI(TS3900Key.ReferenceTemperature.ToString(), temperature);                    
                    
                    var pressure = Data.GetValueInUnitSI(TS3900Key.SatPress.ToString());
                    var testPressure = Data.GetValueInUnitSI(TS3900Key.TestPress.ToString());
                    // HumidityCalc gets the reference temperature, the saturation pressure and the
                    // test pressure, all in SI. Its results are stored in SI too, so unit
                    // conversion for display is left to the channels.
                    double dewPoint = HumidityCalc.CalculateDP(temperature, pressure, testPressure);
                    Data.SetValueInUnitSI(TS3900Key.CalcDewPoint.ToString(), dewPoint);

                    double frostPoint = HumidityCalc.CalculateFP(temperature, pressure, testPressure);
                    Data.SetValueInUnitSI(TS3900Key.CalcFrostPoint.ToString(), frostPoint);

                }
            }
            catch (Exception)
            {
                
            }
            SerialPort.Unlock(nameof(DoAdditionalWork));
        }

        /// <summary>
        /// Public mirror of the last frost point given, in machine units, 0 until the first one.
        /// Only the nullable cache field decides whether anything is sent.
        /// </summary>
        public double SetPtFrostPointInUnitMachineLocal { get; set; } = 0;
        /// <summary>
        /// With a value, the method stores it in the cache and the mirror and sends it. Without
        /// one, as the poll loop calls it, it sends the cached value again, or does nothing if none
        /// was ever given. Any call that reaches sending makes ControlModeFP the current mode, even
        /// if the device then answers null.
        /// </summary>
        public void SetFrostPoint(bool force, double? frostPointInUnitMachine = null)
        {
            if (frostPointInUnitMachine != null) { _frostPointInUnitMachine = frostPointInUnitMachine; SetPtFrostPointInUnitMachineLocal = frostPointInUnitMachine.Value; }
            SetSetPoint(force, SetPtFrostPointInUnitMachineLocal, _frostPointInUnitMachine, frostPointInUnitMachine, "FP",TS3900ControlModes.ControlModeFP);
        }

        public double SetPtDewPointInUnitMachineLocal { get; set; } = 0;
        /// <summary>
        /// Same caching and sending rule as SetFrostPoint, here for dew point; reaching the send
        /// makes ControlModeDP current.
        /// </summary>
        public void SetDewPoint(bool force, double? dewPointInUnitMachine = null)
        {
            if (dewPointInUnitMachine != null) { _dewPointInUnitMachine = dewPointInUnitMachine; SetPtDewPointInUnitMachineLocal = dewPointInUnitMachine.Value; }
            SetSetPoint(force, SetPtDewPointInUnitMachineLocal, _dewPointInUnitMachine, dewPointInUnitMachine, "DP", TS3900ControlModes.ControlModeDP);
        }

        public double SetPtPPMvInUnitMachineLocal { get; set; } = 0;
        /// <summary>
        /// Same rule for PPMv; reaching the send makes ControlModePPMv current.
        /// </summary>
        public void SetPPMv(bool force, double? ppmvInUnitMachine = null)
        {
            if (ppmvInUnitMachine != null) { _ppmvInUnitMachine = ppmvInUnitMachine; SetPtPPMvInUnitMachineLocal = ppmvInUnitMachine.Value; }
            SetSetPoint(force, SetPtPPMvInUnitMachineLocal, _ppmvInUnitMachine, ppmvInUnitMachine, "PV", TS3900ControlModes.ControlModePPMv);
        }

        public double SetPtPPMwInUnitMachineLocal { get; set; } = 0;
        /// <summary>
        /// Same rule for PPMw; reaching the send makes ControlModePPMw current.
        /// </summary>
        public void SetPPMw(bool force, double? ppmwInUnitMachine = null)
        {
            if (ppmwInUnitMachine != null) { _ppmwInUnitMachine = ppmwInUnitMachine; SetPtPPMwInUnitMachineLocal = ppmwInUnitMachine.Value; }
            SetSetPoint(force, SetPtPPMwInUnitMachineLocal, _ppmwInUnitMachine, ppmwInUnitMachine, "PW", TS3900ControlModes.ControlModePPMw);
        }

        public double SetPtRHInUnitMachineLocal { get; set; } = 0;
        /// <summary>
        /// Same rule for relative humidity; reaching the send makes ControlModeRH current.
        /// </summary>
        public void SetRH(bool force, double? rhInUnitMachine = null)
        {
            if (rhInUnitMachine != null) { _rhInUnitMachine = rhInUnitMachine; SetPtRHInUnitMachineLocal = rhInUnitMachine.Value; }
            SetSetPoint(force, SetPtRHInUnitMachineLocal, _rhInUnitMachine, rhInUnitMachine, "RH", TS3900ControlModes.ControlModeRH);
        }

        public double SetPtSatPressInUnitMachineLocal { get; set; } = 0;
        /// <summary>
        /// Same rule for saturation pressure; reaching the send makes ControlModeSP current.
        /// </summary>
        public void SetSatPress(bool force, double? satPressInUnitMachine = null)
        {
            if (satPressInUnitMachine != null) { _satPressInUnitMachine = satPressInUnitMachine; SetPtSatPressInUnitMachineLocal = satPressInUnitMachine.Value; }
            SetSetPoint(force, SetPtSatPressInUnitMachineLocal, _satPressInUnitMachine, satPressInUnitMachine, "PS", TS3900ControlModes.ControlModeSP);
        }

        public double SetPtSatTempInUnitMachineLocal { get; set; } = 0;
        /// <summary>
        /// Same caching rule, but it passes Unknown, so sending a saturation temperature never
        /// changes the control mode. The poll loop sends it again after every successful parse,
        /// whatever the mode.
        /// </summary>
        public void SetSatTemp(bool force, double? satTempInUnitMachine = null)
        {
            if (satTempInUnitMachine != null) { _satTempInUnitMachine = satTempInUnitMachine; SetPtSatTempInUnitMachineLocal = satTempInUnitMachine.Value; }
            SetSetPoint(force, SetPtSatTempInUnitMachineLocal, _satTempInUnitMachine, satTempInUnitMachine, "TS", TS3900ControlModes.Unknown);
        }

        public int TestTemperatureCnt { get; set; } = 0;

        public double SetPtFlowInUnitMachineLocal { get; set; } = 0;
        /// <summary>
        /// Same as SetSatTemp for flow: Unknown keeps the current mode, and the cached value is
        /// sent again after every successful parse.
        /// </summary>
        public void SetFlow(bool force, double? flowInUnitMachine = null)
        {
            if (flowInUnitMachine != null) { _flowInUnitMachine = flowInUnitMachine; SetPtFlowInUnitMachineLocal = flowInUnitMachine.Value; }
            SetSetPoint(force, SetPtFlowInUnitMachineLocal, _flowInUnitMachine, flowInUnitMachine, "FL", TS3900ControlModes.Unknown);
        }

        public int SetCtlModeCnt { get; set; } = 6;

        /// <summary>
        /// Sends "GEN" under _lockObject. A null reply only leads to a "?ER" query and a log entry;
        /// nothing is retried or reported back to the caller.
        /// </summary>
        internal void StartGenerator()
        {
            const string _message = "GEN";
            lock (_lockObject)
            {
                string response = SerialPort.WriteAndRead(_message, ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ThrowException);
                if (response == null)
                {
                    var failureCode = SerialPort.WriteAndRead(
                        "?ER", ConcreteComm.Communication.TerminatorSend,
                        ConcreteComm.Communication.TerminatorReceive);
                    Logger.Error($"Start instrument (\"{_message}\")  communication problem (TS3900 error code: {failureCode})");
                }
            }
        }
        /// <summary>
        /// Same pattern as StartGenerator with "STO".
        /// </summary>
        internal void StopGenerator()
        {   
            const string message = "STO";
            lock (_lockObject)
            {
                string response = SerialPort.WriteAndRead(message, ConcreteComm.Communication.TerminatorSend,
                    ConcreteComm.Communication.TerminatorReceive, 0, 10,
                    LockableSerialPort.ExceptionHandlingE.ThrowException);
                if (response == null)
                {
                    var failureCode = SerialPort.WriteAndRead(
                        "?ER", 
                        ConcreteComm.Communication.TerminatorSend,
                        ConcreteComm.Communication.TerminatorReceive);
                    Logger.Error($"Stop instrument (\"{message}\")  communication problem (TS3900 error code: {failureCode})");
                }
            }
        }

        /// <summary>
        /// Both replies must split on commas into exactly 11 fields, or nothing is written and
        /// false is returned. For example "1.5,2.5,3" gives 3 fields, and a reply with a trailing
        /// comma gains an empty twelfth field; both are rejected.
        /// </summary>
        private bool ReadTS3900Values(string actuals, string setPts)
        {
            if (string.IsNullOrEmpty(actuals) || string.IsNullOrEmpty(setPts)) { return false; }

            try
            {
                string[] vals = actuals.Split(new char[] { ',' });
                if (vals.Length != 11) // falls ein Result zurückkommt, dass nicht mit 11 Werten geteilt wird - dann wird abgebrochen
                {
                    return false;
                }

                string[] sp = setPts.Split(new char[] { ',' });
                if (sp.Length != 11) { return false; }

                // Fields are trimmed and parsed with en-US rules, so a period is the decimal
                // separator whatever the machine's culture; " -40.25" stores -40.25 in FrostPoint
                // in machine units. Values are written in field order. A field that fails to parse
                // throws after the earlier fields were stored, so a false result can follow a
                // partial update.
                _data.SetValueInUnitMachine(TS3900Key.FrostPoint.ToString(), double.Parse(vals[0].Trim(), CultureInfo.CreateSpecificCulture("en-US")));
                _data.SetValueInUnitMachine(TS3900Key.DewPoint.ToString(), double.Parse(vals[1].Trim(), CultureInfo.CreateSpecificCulture("en-US")));
                _data.SetValueInUnitMachine(TS3900Key.PPMv.ToString(), double.Parse(vals[2].Trim(), CultureInfo.CreateSpecificCulture("en-US")));
                _data.SetValueInUnitMachine(TS3900Key.PPMw.ToString(), double.Parse(vals[3].Trim(), CultureInfo.CreateSpecificCulture("en-US")));
                _data.SetValueInUnitMachine(TS3900Key.RH.ToString(), double.Parse(vals[4].Trim(), CultureInfo.CreateSpecificCulture("en-US")));
                _data.SetValueInUnitMachine(TS3900Key.SatPress.ToString(), double.Parse(vals[5].Trim(), CultureInfo.CreateSpecificCulture("en-US")));
                _data.SetValueInUnitMachine(TS3900Key.SatTemp.ToString(), double.Parse(vals[6].Trim(), CultureInfo.CreateSpecificCulture("en-US")));
                _data.SetValueInUnitMachine(TS3900Key.TestPress.ToString(), double.Parse(vals[7].Trim(), CultureInfo.CreateSpecificCulture("en-US")));
                _data.SetValueInUnitMachine(TS3900Key.TestTemp.ToString(), double.Parse(vals[8].Trim(), CultureInfo.CreateSpecificCulture("en-US")));
                _data.SetValueInUnitMachine(TS3900Key.Flow.ToString(), double.Parse(vals[9].Trim(), CultureInfo.CreateSpecificCulture("en-US")));
                _data.SetValueInUnitMachine(TS3900Key.Status.ToString(), double.Parse(vals[10].Trim(), CultureInfo.CreateSpecificCulture("en-US")));

                // Set-point fields 0 to 9 go to the SetPt channels in the same order as
                // actual-value fields 0 to 9. Field 10 differs between the replies: status in "?"
                // and control mode in "?SP".
                _data.SetValueInUnitMachine(TS3900Key.SetPtFrostPoint.ToString(), double.Parse(sp[0].Trim(), CultureInfo.CreateSpecificCulture("en-US")));
                _data.SetValueInUnitMachine(TS3900Key.SetPtDewPoint.ToString(), double.Parse(sp[1].Trim(), CultureInfo.CreateSpecificCulture("en-US")));
                _data.SetValueInUnitMachine(TS3900Key.SetPtPPMv.ToString(), double.Parse(sp[2].Trim(), CultureInfo.CreateSpecificCulture("en-US")));
                _data.SetValueInUnitMachine(TS3900Key.SetPtPPMw.ToString(), double.Parse(sp[3].Trim(), CultureInfo.CreateSpecificCulture("en-US")));
                _data.SetValueInUnitMachine(TS3900Key.SetPtRH.ToString(), double.Parse(sp[4].Trim(), CultureInfo.CreateSpecificCulture("en-US")));
                _data.SetValueInUnitMachine(TS3900Key.SetPtSatPress.ToString(), double.Parse(sp[5].Trim(), CultureInfo.CreateSpecificCulture("en-US")));
                _data.SetValueInUnitMachine(TS3900Key.SetPtSatTemp.ToString(), double.Parse(sp[6].Trim(), CultureInfo.CreateSpecificCulture("en-US")));
                _data.SetValueInUnitMachine(TS3900Key.SetPtTestPress.ToString(), double.Parse(sp[7].Trim(), CultureInfo.CreateSpecificCulture("en-US")));
                _data.SetValueInUnitMachine(TS3900Key.SetPtTestTemp.ToString(), double.Parse(sp[8].Trim(), CultureInfo.CreateSpecificCulture("en-US")));
                _data.SetValueInUnitMachine(TS3900Key.SetPtFlow.ToString(), double.Parse(sp[9].Trim(), CultureInfo.CreateSpecificCulture("en-US")));

                // The control mode is stored as a plain number through the SI setter because its
                // channel has no unit. It does not change _controlMode.
                double controlMode = double.Parse(sp[10].Trim(), CultureInfo.CreateSpecificCulture("en-US"));
                _data.SetValueInUnitSI(TS3900Key.SetPtCtrlMode.ToString(), controlMode);

                return true;
            }
            catch (Exception e)
            {
                Logger.Error("ReadTS3900Values: " + e.Message);
                return false;
            }
        }


        /// <summary>
        /// The value to send is the passed value, or the cached one if none was passed; if both are
        /// null, the method returns before taking the lock. The value parameters and
        /// setPtInUnitMachineLocal are copies, so assigning them here changes nothing outside. The
        /// Set… callers keep the cache fields and mirror properties current.
        /// </summary>
        private void SetSetPoint(bool force, double setPtInUnitMachineLocal, double? _valueInUnitMachine, double? valueInUnitMachine, string command, TS3900ControlModes controlMode = TS3900ControlModes.Unknown)
        {
            _valueInUnitMachine = valueInUnitMachine != null ? valueInUnitMachine : _valueInUnitMachine;
            if (_valueInUnitMachine == null) return;

            lock (_lockObject)
            {
                // The mode is switched before sending, so it changes even when the device answers
                // null.
                if (controlMode != TS3900ControlModes.Unknown) _controlMode = controlMode;
                setPtInUnitMachineLocal = (double)_valueInUnitMachine;
                // Builds "<command>=<value>" with the value rounded to five decimals and formatted
                // en-US. For example a saturation temperature of -20.1234567 is sent as
                // "TS=-20.12346".
                string response = SerialPort.WriteAndRead(command + "=" + Convert.ToString(Math.Round((double)_valueInUnitMachine, 5), CultureInfo.CreateSpecificCulture("en-US")), ConcreteComm.Communication.TerminatorSend,
                    ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ThrowException);
                if (response == null)
                {
                    var failureCode = SerialPort.WriteAndRead(
                        "?ER", 
                        ConcreteComm.Communication.TerminatorSend,
                        ConcreteComm.Communication.TerminatorReceive);
                    Logger.Error($"Set point ({command}) communication problem (TS3900 error code: {failureCode})");
                }
            }
        }
        /// <summary>
        /// Left empty: this reader adds no profiler properties of its own.
        /// </summary>
        protected override void Profiler_RegisterProperties()
        {
        }

        /// <summary>
        /// Applies one profiler step unless its Status is Completed. It always returns true,
        /// whether or not anything was sent. The values come from step.Record, not from the
        /// setPoint argument. The port lock is taken before SendSetPt takes _lockObject, the same
        /// order as in DoAdditionalWork, and the finally block releases it.
        /// </summary>
        public override bool Profiler_NotificationReceived(lib.PropertyCollection.Record<PropertyWithLanguage<PropertyKeysE>> setPoint, int index, Step step)
        {
            var keyList = new List<Enum>{PropertyKeysE.ControlMode, PropertyKeysE.ControlValue, PropertyKeysE.SatTemperature, PropertyKeysE.Flow, PropertyKeysE.Status};
            var setPointData = step.Record.GetProperties(keyList);

            if ((StatusE)setPointData[PropertyKeysE.Status].Value != StatusE.Completed)
            {
                SerialPort.Lock(nameof(Profiler_NotificationReceived));
                try
                {

                // SatTemperature and Flow are passed as if already in SI. SendSetPt converts them
                // to the channels' machine units, and neither changes the control mode.
                SendSetPt(TS3900Key.SetPtSatTemp, (double)setPointData[PropertyKeysE.SatTemperature].Value);

                SendSetPt(TS3900Key.SetPtFlow, (double)setPointData[PropertyKeysE.Flow].Value);
                var controlMode = (TS3900ControlModes)setPointData[PropertyKeysE.ControlMode].Value;
                double value = (double)setPointData[PropertyKeysE.ControlValue].Value;
                // was weiter geschickt werden muss
                switch (controlMode)
                {
                    // ControlValue is first converted to SI from a fixed unit per mode: percent
                    // for RH, pascal for saturation pressure, Celsius for dew and frost point.
                    // SendSetPt then converts it to the channel's machine unit and makes that mode
                    // current. PPMv, PPMw and any other mode send nothing beyond temperature and
                    // flow.
                    case TS3900ControlModes.ControlModeRH:  SendSetPt(TS3900Key.SetPtRH, Physics.UnitMan.Instance.ToSI(value, Physics.UnitE.DimensionlessInPercent)); break;
                    case TS3900ControlModes.ControlModeSP:  SendSetPt(TS3900Key.SetPtSatPress, Physics.UnitMan.Instance.ToSI(value, Physics.UnitE.PressureInPascal)); break;
                    case TS3900ControlModes.ControlModeDP:  SendSetPt(TS3900Key.SetPtDewPoint, Physics.UnitMan.Instance.ToSI(value, Physics.UnitE.TemperatureInCelsius)); break;
                    case TS3900ControlModes.ControlModeFP:  SendSetPt(TS3900Key.SetPtFrostPoint, Physics.UnitMan.Instance.ToSI(value, Physics.UnitE.TemperatureInCelsius)); break;
                    default: break;
                }

                }
                finally
                {
                    SerialPort.Unlock(nameof(Profiler_NotificationReceived));
                }
            }

            return true;
        }

        /// <summary>
        /// Builds the instrument menu tree. c0 is always enabled, and c is enabled only when the
        /// full-menu-tree beta flag is set, so "Common" depends on that flag. Data, its average
        /// submenu and Language use c0 when their own beta flag is on and fall back to c otherwise.
        /// </summary>
        private PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> CreateTree()
        {
            PCLTools.Navigation.NaviItemBase.ActivationE c0 = ActivationE.Enabled;
            PCLTools.Navigation.NaviItemBase.ActivationE c1 = ActivationE.Enabled;
            PCLTools.Navigation.NaviItemBase.ActivationE c2 = ActivationE.Disabled;
            PCLTools.Navigation.NaviItemBase.ActivationE c =
                Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree ?
                c1 : c2;

            var root = new PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase>(new NaviItem("root", c0));

            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> session = root.AddChild(new NaviItem("Session", c0));
            session.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, c0));
            session.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, c0));
            session.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, c0));

            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> data = root.AddChild(new NaviItem("Data", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? c0 : c));
            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> averageAndStdDev = data.AddChild(new NaviItem("Average and stddev", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? c0 : c));
            averageAndStdDev.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, c0));
            averageAndStdDev.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, c0));
            averageAndStdDev.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, c0));
            averageAndStdDev.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, c0));
            averageAndStdDev.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, c0));
            averageAndStdDev.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, c0));
            averageAndStdDev.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, c0));
            data.AddChild(new NaviItem("Select temperature reference", NaviItem.ReasonE.OnSetReferences, c0));

            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> settings = root.AddChild(new NaviItem("Settings", c0));
            settings.AddChild(new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon, c));

            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> units = settings.AddChild(new NaviItem("Units", c0));

            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> pres = units.AddChild(new NaviItem("Pressure", c0));
            // Unit leaves carry their UnitE as payload with the OnUnitChanged reason; language
            // leaves carry the language name as a string.
            pres.AddChild(new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, c0, Physics.UnitE.PressureInPascal));
            pres.AddChild(new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, c0, Physics.UnitE.PressureInHectoPascal));
            pres.AddChild(new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, c0, Physics.UnitE.PressureInMilliBar));
            pres.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, c0, Physics.UnitE.PressureInBar));
            pres.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, c0, Physics.UnitE.PressureInPsia));

            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> flow = units.AddChild(new NaviItem("Flow", c0));
            flow.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, c0, Physics.UnitE.FlowInLitersPerMinute));
            flow.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, c0, Physics.UnitE.FlowInCubicMetersPerHour));

            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> temp = units.AddChild(new NaviItem("Temperature", c0));
            temp.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, c0, Physics.UnitE.TemperatureInCelsius));
            temp.AddChild(new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, c0, Physics.UnitE.TemperatureInKelvin));
            temp.AddChild(new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, c0, Physics.UnitE.TemperatureInFahrenheit));

            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> ah = units.AddChild(new NaviItem("Absolute humidity", c0));
            ah.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, c0, Physics.UnitE.AbsHumidityInGrammPerMeters3));
            ah.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, c0, Physics.UnitE.AbsHumidityInGrammPerMeters3));
            ah.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, c0, Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));

            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> lang = settings.AddChild(new NaviItem("Language", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport ? c0 : c));
            lang.AddChild(new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, c0, "Development"));
            lang.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, c0, "English"));
            lang.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, c0, "German"));
            lang.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, c0, "French"));

            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> tools = root.AddChild(new NaviItem("Tools", c0));
            tools.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, c0, null));

            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> help = root.AddChild(new NaviItem("About", c0));
            help.AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp, c0, null));

            return root;
        }


        /// <summary>
        /// Handles only OnHelp, shown as a modal message box, and OnSetReferences. Every other
        /// reason passes through this switch with no action.
        /// </summary>
        private void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
        {
            switch (reason)
            {
                case NaviItem.ReasonE.OnHelp:
                    System.Windows.MessageBox.Show(
@"Important notes
- A setpoint is sent to the TS3900 after changing a value (changing the mode does not send a value automatically)
- Use the refresh button to reload the setpoints from the TS3900
- Colors
  Green: Value synchronized
  Yellow: Control mode not synchronized or value setting in progress
  Red: Value setting in progress or value not synchronized

If the Gecko software is connected to the TS3900 it is no longer possible to change setpoints by the TS3900 user interface because the values are overwritten by the Gecko software!",
                    "TS3900 help", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);

                    break;
                case NaviItem.ReasonE.OnSetReferences: SelectTemperatureReference(); break;
            }
        }

        /// <summary>
        /// Opens the temperature reference selection dialog window
        /// </summary>
        public void SelectTemperatureReference()
        {
            var vm = new VMBasicInstrumentSettings(Settings);
            vm.ShowChannelsTitle = false;
            vm.ShowConstantsTitle = false;
            vm.ShowConstants = false;
            var id = new VBasicInstrumentSettings(vm);
            id.ShowDialog();
            // Keys and settings are refreshed and saved only when the dialog returns true.
            // Cancelling or closing it skips both the key refresh and the save.
            if (id.DialogResult == true)
            {
                DV.UpdateKeyList();
                Settings.Save(true);
            }
        }
    }

}
