/*
 * Drives a humidity generator over a serial port and keeps its readings and set points in the
 * shared instrument data channels. The private constructor is reached through CreateObject. It
 * registers every channel and adds the menu and control views. After that, each call of the
 * DoAdditionalWork override queries actual values, set points and valve positions, parses them in
 * ReadTS2500Values and then resends the last stored set points. Set points come in through
 * SendSetPt, the profiler notification or the public Set methods, and each of these remembers its
 * value in a nullable field so the cycle can repeat it. Every command write takes one static lock,
 * and the dew point, frost point and saturator pressure set points are kept consistent with each
 * other through HumidityCalc.
 */
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using EldeTra.lib;
using EldeTra.MVVM.Profiler;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Communication;
using static DRASATIX.WPF.Tools.Communication.LockableSerialPort;
using DRASATIX.WPF.Tools.Physics;
using NLog;
using PCLTools.Navigation;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;

namespace EldeTra.MVVM.TS2500
{
    /// <summary>
    /// TS2500 instrument business object node.
    /// </summary>
    public class MTS2500Reader : MBasicInstrumentReaderWithProfiler, IProfiler
    {
        #region Public Properties

        /// <summary>
        /// Channel layout chosen for the profiler; the constructor stores the factory argument in
        /// _profilerMode.
        /// </summary>
        public enum ProfilerModeE
        {
            TwoChannels, ThreeChannels, FourChannels
        }

        /// <summary>
        /// Control modes of the generator. Unknown is the default value of _controlMode, so a new
        /// reader resends no mode-specific set point until one has been sent. Profiler steps are
        /// cast to this type to choose which set point to send.
        /// </summary>
        public enum TS2500ControlModes
        {
            Unknown,
            ControlModeRHPcTs,
            ControlModeRHPcTc,
            ControlModeSP,
            ControlModeDP,
            ControlModeFP
        }

        public int SatTempCnt;
        /// <summary>
        /// Profiler data for this instrument; the constructor initializes it after the menu has
        /// been added and before the control view is added.
        /// </summary>
        public IProfilerData PData { get; set; } = new ProfilerDataTS2500();

        /// <summary>
        /// Starts at double.MinValue, far below any real reading, and can only be changed inside
        /// this class.
        /// </summary>
        public double SatTemperatureInstrumentSetPtInSI { get; private set; } = double.MinValue;

        public double FlowInstrumentSetPt { get; private set; } = double.MinValue;

        /// <summary>
        /// Holds -999 until a cycle of DoAdditionalWork gets past the valve step and copies the
        /// chamber temperature channel, in SI, into it.
        /// </summary>
        public double ChamberTemperature = -999d;
        public double SatTemp = -999d;

        public int ChamberTemperatureCnt { get; set; }

        /// <summary>
        /// Last saturator pressure written with a "PS=" command, in the channel's machine unit.
        /// SetSatPress and SetSaturationPressure both update it before they write, so it changes
        /// even when the write then fails.
        /// </summary>
        public double SetPtSatPressInUnitMachineLocal { get; set; }

        /// <summary>
        /// Each of these counters only wraps a private field that starts at 6.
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

        #endregion

        #region Private Attributes

        /// <summary>
        /// Logger object
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Lock object to avoid a parallel write to the serial port
        /// </summary>
        private static object _lockObject = new object();

        /// <summary>
        /// Last set point of each kind, in machine units, and null until a value has been given.
        /// The Set methods store a non-null argument here and fall back to the stored value when
        /// they are called without one, which is how DoAdditionalWork resends the previous set
        /// points after every successful read.
        /// </summary>
        private double? _satPressInUnitMachine;
        private double? _rh1InUnitMachine;
        private double? _rh2InUnitMachine;
        private double? _satTemperatureInUnitMachine;
        private double? _flewRateInUnitMachine;
        private double? _dewPointInUnitMachine;
        private double? _frostPointInUnitMachine;
        /// <summary>
        /// Mode of the last humidity-type set point. SetSatPress, SetRH1, SetRH2, SetDewPointInSI
        /// and SetFrostPointInSI overwrite it, while the saturator temperature and flow set points
        /// leave it unchanged.
        /// </summary>
        private TS2500ControlModes _controlMode;

        private int setPtSatTempCnt = 6;
        private int setPtFlowCnt = 6;
        private int setPtSatPressCnt = 6;
        private int setPtRHPctsCnt = 6;
        private int setPtRHPctcCnt = 6;
        private int setCtlModeCnt = 6;
        #endregion

        #region Public Methods

        /// <summary>
        /// Factory for the reader. A constructor cannot return null, so this method turns a reader
        /// whose state is not Ready into a null result for the caller.
        /// </summary>
        public static MTS2500Reader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data,
            bool debugMode, ProfilerModeE profilerMode)
        {
            MTS2500Reader obj = new MTS2500Reader(iosp, data, debugMode, profilerMode);
            // An Undefined state after construction is promoted to Ready. Any other state that is
            // not Ready makes the factory return null.
            if (obj.State == StateE.Undefined)
            {
                obj.State = StateE.Ready;
            }

            return obj.State != StateE.Ready ? null : obj;
        }

        /// <summary>
        /// Send a set point to the TS2500
        /// </summary>
        /// <param name="key"></param>
        /// <param name="valueInSI"></param>
        public void SendSetPt(TS2500Key key, double valueInSI)
        {
            // Finds the channel whose key equals the enum name of the key and uses that channel's
            // machine unit to convert the SI value, because all the Set methods below expect
            // machine units. For example, 100000 Pa becomes 1 when the channel's machine unit is
            // bar.
            Physics.UnitE unitMachine = _data.Channels.FirstOrDefault(c => c.Key == key.ToString()).UnitMachine;
            double valueInUnitMachine = Physics.UnitMan.Instance.FromSI(valueInSI, unitMachine);

            // Each Set method takes the same static lock again. C# locks are reentrant for the
            // thread that holds them, so the nesting does not block, and the conversion and write
            // run without another write from this class in between.
            lock (_lockObject)
            {
                // Keys that are not set points fall to default and send nothing. Dew and frost
                // point go through methods that convert back to SI and send a derived saturator
                // pressure, not the value itself.
                switch (key)
                {
                    case TS2500Key.SetPtRHPcTs:
                        SetRH1(true, valueInUnitMachine);
                        break;
                    case TS2500Key.SetPtRHPcTc:
                        SetRH2(true, valueInUnitMachine);
                        break;
                    case TS2500Key.SetPtSatPress:
                        SetSatPress(true, valueInUnitMachine);
                        break;
                    case TS2500Key.SetPtDewPoint:
                        SetDewPoint(valueInUnitMachine);
                        break;
                    case TS2500Key.SetPtFrostPoint:
                        SetFrostPoint(valueInUnitMachine);
                        break;
                    case TS2500Key.SetPtSatTemp:
                        SetSaturationTemperature(valueInUnitMachine);
                        break;
                    case TS2500Key.SetPtFlow:
                        SetFlowRate(valueInUnitMachine);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Set the saturator pressure set point
        /// </summary>
        public void SetSatPress(bool force, double? satPressInUnitMachine = null)
        {
            // A null argument keeps the stored pressure, so the parameterless resend from
            // DoAdditionalWork repeats the last value. If no pressure was ever stored, the method
            // returns without touching the port.
            _satPressInUnitMachine = satPressInUnitMachine.HasValue ? satPressInUnitMachine : _satPressInUnitMachine;
            if (!_satPressInUnitMachine.HasValue)
            {
                return;
            }

            lock (_lockObject)
            {
                // With this mode set, each cycle resends the saturator pressure rather than a
                // humidity or dew point value.
                _controlMode = TS2500ControlModes.ControlModeSP;
                SetPtSatPressInUnitMachineLocal = _satPressInUnitMachine.Value;

                // The dew and frost point set points are derived from the saturator temperature
                // set point, this pressure and the actual chamber pressure, so their channels
                // agree with the pressure being sent.
                double setSatTempInSI = _data.GetValueInUnitSI(TS2500Key.SetPtSatTemp.ToString());
                double chamberPressInSI = _data.GetValueInUnitSI(TS2500Key.ActualChamberPress.ToString());
                Physics.UnitE satPressUnit = this.Data.GetUnitMachine(TS2500Key.SetPtSatPress.ToString());
                // The pressure is converted from the SetPtSatPress channel's machine unit into SI
                // before HumidityCalc uses it.
                double satPressInSI = Physics.UnitMan.Instance.ToSI(SetPtSatPressInUnitMachineLocal, satPressUnit);

                double dewPointInSI = HumidityCalc.CalculateDP(setSatTempInSI, satPressInSI, chamberPressInSI);
                _data.SetValueInUnitSI(TS2500Key.SetPtDewPoint.ToString(), dewPointInSI);

                // At or above zero the frost point equals the dew point. Below zero the dew point
                // is shifted by 273.15 to get the vapor pressure over water, and the frost point
                // at that vapor pressure is shifted back; a dew point of -10 is passed as 263.15.
                double frostPointInSI = dewPointInSI;
                if (dewPointInSI < 0.0d)
                {
                    frostPointInSI = HumidityCalc.FP(HumidityCalc.SaturationVaporPressureOverWater(dewPointInSI + 273.15)) - 273.15;
                }
                _data.SetValueInUnitSI(TS2500Key.SetPtFrostPoint.ToString(), frostPointInSI);

                // The value is rounded to five decimals and formatted with the en-US culture, so
                // the decimal separator is a point whatever the PC's locale; 1.234567 goes out as
                // "PS=1.23457". A null reply from WriteAndRead counts as a failed write.
                if (SerialPort.WriteAndRead("PS=" + Convert.ToString(Math.Round(_satPressInUnitMachine.Value, 5), CultureInfo.CreateSpecificCulture("en-US")),
                        ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive) == null)
                {
                    // After a failed write, the error query "?ER" is sent with
                    // ExceptionHandlingE.ReturnStringEmpty and its reply is only logged. The
                    // stored set point and control mode stay changed.
                    string result = SerialPort.WriteAndRead("?ER", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, ExceptionHandlingE.ReturnStringEmpty);
                    Logger.Error("Set saturator pressure (\"PS\") communication problem (TS2500 error code: " + result + ")");
                }
            }
        }

        /// <summary>
        /// Set the relative humidity set point (RHPcTs)
        /// </summary>
        public void SetRH1(bool force, double? rh1InUnitMachine = null)
        {
            // Uses the same store-or-reuse rule as SetSatPress: a null argument resends the stored
            // value, and nothing is sent until a value exists.
            _rh1InUnitMachine = rh1InUnitMachine.HasValue ? rh1InUnitMachine : _rh1InUnitMachine;
            if (!_rh1InUnitMachine.HasValue)
            {
                return;
            }

            lock (_lockObject)
            {
                _controlMode = TS2500ControlModes.ControlModeRHPcTs;
                // The value is written without rounding; with en-US formatting, 45.5 is sent as
                // "R1=45.5".
                if (SerialPort.WriteAndRead("R1=" + Convert.ToString(_rh1InUnitMachine, CultureInfo.CreateSpecificCulture("en-US")),
                        ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive) == null)
                {
                    string result = SerialPort.WriteAndRead("?ER", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, ExceptionHandlingE.ReturnStringEmpty);
                    Logger.Error("Set RHPcTs (\"R1\") communication problem (TS2500 error code: " + result + ")");
                }
            }
        }

        /// <summary>
        /// Set the relative humidity set point (RHPcTc)
        /// </summary>
        public void SetRH2(bool force, double? rh2InUnitMachine = null)
        {
            // Works like SetRH1 for the second relative humidity set point, but writes with the
            // "R2=" command and selects its own control mode.
            _rh2InUnitMachine = rh2InUnitMachine.HasValue ? rh2InUnitMachine : _rh2InUnitMachine;
            if (!_rh2InUnitMachine.HasValue)
            {
                return;
            }

            lock (_lockObject)
            {
                _controlMode = TS2500ControlModes.ControlModeRHPcTc;
                if (SerialPort.WriteAndRead("R2=" + Convert.ToString(_rh2InUnitMachine, CultureInfo.CreateSpecificCulture("en-US")),
                        ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive) == null)
                {
                    string result = SerialPort.WriteAndRead("?ER", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, ExceptionHandlingE.ReturnStringEmpty);
                    Logger.Error("Set RHPcTc (\"R2\")  communication problem (TS2500 error code: " + result + ")");
                }
            }
        }

        /// <summary>
        /// Set the saturator temperature set point
        /// </summary>
        public void SetSaturationTemperature(double? satTemperatureInUnitMachine = null)
        {
            // Stores or reuses the saturator temperature like the other Set methods but leaves
            // _controlMode as it is. DoAdditionalWork resends the temperature in every mode before
            // the mode-specific set point.
            _satTemperatureInUnitMachine = satTemperatureInUnitMachine.HasValue ? satTemperatureInUnitMachine : _satTemperatureInUnitMachine;
            if (!_satTemperatureInUnitMachine.HasValue)
            {
                return;
            }

            lock (_lockObject)
            {
                // Sent as "TS=" followed by the value in en-US format, without rounding.
                if (SerialPort.WriteAndRead("TS=" + Convert.ToString(_satTemperatureInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")),
                        ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive) == null)
                {
                    string result = SerialPort.WriteAndRead("?ER", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, ExceptionHandlingE.ReturnStringEmpty);
                    Logger.Error("Set saturator temperature (\"TS\") communication problem (TS2500 error code: " + result + ")");
                }
            }
        }

        /// <summary>
        /// Set the flow rate set point
        /// </summary>
        public void SetFlowRate(double? flewRateInUnitMachine = null)
        {
            // Stores or reuses the flow set point without changing _controlMode; DoAdditionalWork
            // resends it on every successful cycle, whatever the mode.
            _flewRateInUnitMachine = flewRateInUnitMachine.HasValue ? flewRateInUnitMachine : _flewRateInUnitMachine;
            if (!_flewRateInUnitMachine.HasValue)
            {
                return;
            }

            lock (_lockObject)
            {
                // Sent as "FS=" followed by the value in en-US format, without rounding.
                if (SerialPort.WriteAndRead("FS=" + Convert.ToString(_flewRateInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")),
                        ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive) == null)
                {
                    string result = SerialPort.WriteAndRead("?ER", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, ExceptionHandlingE.ReturnStringEmpty);
                    Logger.Error("Set flow rate (\"FS\") communication problem (TS2500 error code: " + result + ")");
                }
            }
        }

        /// <summary>
        /// Set the dew point set point
        /// </summary>
        public void SetDewPoint(double? dewPointInUnitMachine = null)
        {
            // Converts the given or stored dew point from the SetPtDewPoint channel's machine unit
            // into SI and passes it to SetDewPointInSI, which derives and sends a saturator
            // pressure. A value must already be stored; ReadTS2500Values fills this field on its
            // first successful read if nothing was set before.
            _dewPointInUnitMachine = dewPointInUnitMachine.HasValue ? dewPointInUnitMachine : _dewPointInUnitMachine;
            Physics.UnitE unitMachine = _data.Channels.FirstOrDefault(c => c.Key == TS2500Key.SetPtDewPoint.ToString()).UnitMachine;
            double dewPointInSI = Physics.UnitMan.Instance.ToSI(_dewPointInUnitMachine.Value, unitMachine);
            SetDewPointInSI(dewPointInSI);
        }

        /// <summary>
        /// Set the dew point set point in SI, the saturator pressure is derived from it
        /// </summary>
        public void SetDewPointInSI(double dewPointInSI)
        {
            // Only the final write in SetSaturationPressure takes the static lock; the mode and
            // channel updates here are made outside it.
            _controlMode = TS2500ControlModes.ControlModeDP;
            double setSatTempInSI = _data.GetValueInUnitSI(TS2500Key.SetPtSatTemp.ToString());
            double chamberPressInSI = _data.GetValueInUnitSI(TS2500Key.ActualChamberPress.ToString());

            // A value below -900, such as the -999 placeholder this class uses, is replaced by the
            // dew point computed from the saturator temperature set point, the actual saturator
            // pressure and the actual chamber pressure. A missing set point therefore falls back
            // to what the generator is currently producing.
            if (dewPointInSI < -900d)
            {
                dewPointInSI = HumidityCalc.CalculateDP(setSatTempInSI, _data.GetValueInUnitSI(TS2500Key.ActualSatPress.ToString()), chamberPressInSI);
            }
            _data.SetValueInUnitSI(TS2500Key.SetPtDewPoint.ToString(), dewPointInSI);

            // The frost point equals the dew point at or above zero. Below zero it is derived
            // through the vapor pressure over water, as in SetSatPress.
            double frostPointInSI = dewPointInSI;
            if (dewPointInSI < 0.0d)
            {
                frostPointInSI = HumidityCalc.FP(HumidityCalc.SaturationVaporPressureOverWater(dewPointInSI + 273.15)) - 273.15;
            }
            _data.SetValueInUnitSI(TS2500Key.SetPtFrostPoint.ToString(), frostPointInSI);

            // The saturator pressure for this dew point comes from the saturator temperature set
            // point and the actual chamber pressure. It is sent only when it exceeds 95 percent of
            // the chamber pressure: at 100000 Pa chamber pressure, 96000 Pa is sent, but 90000 Pa
            // is not, and then only the channels and the mode change.
            double satPressInSI = HumidityCalc.CalculateSatPressure(dewPointInSI, setSatTempInSI, chamberPressInSI);
            if (satPressInSI > chamberPressInSI * 0.95)
            {
                SetSaturationPressure(satPressInSI);
            }
        }

        /// <summary>
        /// Set the frost point set point
        /// </summary>
        public void SetFrostPoint(double? frostPointInUnitMachine = null)
        {
            // Works like SetDewPoint for the frost point: converts from the SetPtFrostPoint
            // channel's machine unit into SI and passes the value on. A value must already be
            // stored here or have been filled by ReadTS2500Values.
            _frostPointInUnitMachine = frostPointInUnitMachine.HasValue ? frostPointInUnitMachine : _frostPointInUnitMachine;
            Physics.UnitE unitMachine = _data.Channels.FirstOrDefault(c => c.Key == TS2500Key.SetPtFrostPoint.ToString()).UnitMachine;
            double frostPointInSI = Physics.UnitMan.Instance.ToSI(_frostPointInUnitMachine.Value, unitMachine);
            SetFrostPointInSI(frostPointInSI);
        }

        /// <summary>
        /// Set the frost point set point in SI, the saturator pressure is derived from it
        /// </summary>
        public void SetFrostPointInSI(double frostPointInSI)
        {
            _controlMode = TS2500ControlModes.ControlModeFP;
            double setSatTempInSI = _data.GetValueInUnitSI(TS2500Key.SetPtSatTemp.ToString());
            double chamberPressInSI = _data.GetValueInUnitSI(TS2500Key.ActualChamberPress.ToString());

            // Values below -900 fall back to the frost point computed from the saturator
            // temperature set point and the actual saturator and chamber pressures.
            if (frostPointInSI < -900d)
            {
                frostPointInSI = HumidityCalc.CalculateFP(setSatTempInSI, _data.GetValueInUnitSI(TS2500Key.ActualSatPress.ToString()), chamberPressInSI);
            }
            _data.SetValueInUnitSI(TS2500Key.SetPtFrostPoint.ToString(), frostPointInSI);

            // Reverses the dew point path. Below zero, the frost point shifted by 273.15 gives the
            // vapor pressure over ice, and the dew point at that vapor pressure is shifted back.
            // At or above zero both values are equal.
            double dewPointInSI = frostPointInSI;
            if (dewPointInSI < 0.0d)
            {
                dewPointInSI = HumidityCalc.DP(HumidityCalc.SaturationVaporPressureOverIce(frostPointInSI + 273.15)) - 273.15;
            }
            _data.SetValueInUnitSI(TS2500Key.SetPtDewPoint.ToString(), dewPointInSI);

            // The pressure is still derived from the dew point, not the frost point, and the same
            // 95 percent of chamber pressure threshold applies before anything is sent.
            double satPressInSI = HumidityCalc.CalculateSatPressure(dewPointInSI, setSatTempInSI, chamberPressInSI);
            if (satPressInSI > chamberPressInSI * 0.95)
            {
                SetSaturationPressure(satPressInSI);
            }
        }

        /// <summary>
        /// Send the saturator pressure set point
        /// </summary>
        /// <param name="valueInSI"></param>
        public void SetSaturationPressure(double valueInSI)
        {
            // An infinite pressure returns at once, without a write and without changing
            // SetPtSatPressInUnitMachineLocal.
            if (double.IsInfinity(valueInSI))
            {
                return;
            }

            // The SI pressure is converted into the SetPtSatPress channel's machine unit and
            // rounded to five decimals before formatting, so the stored local value and the sent
            // text are the same number.
            Physics.UnitE unitMachine = _data.Channels.FirstOrDefault(c => c.Key == TS2500Key.SetPtSatPress.ToString()).UnitMachine;
            double valueInUnitMachine = Math.Round(Physics.UnitMan.Instance.FromSI(valueInSI, unitMachine), 5);
            string valueText = Convert.ToString(valueInUnitMachine, CultureInfo.CreateSpecificCulture("en-US"));

            lock (_lockObject)
            {
                // Unlike SetSatPress, this changes neither _controlMode nor
                // _satPressInUnitMachine. In dew or frost point mode, each resend therefore goes
                // through SetDewPoint or SetFrostPoint again and recomputes the pressure from the
                // current chamber pressure.
                SetPtSatPressInUnitMachineLocal = valueInUnitMachine;
                if (SerialPort.WriteAndRead("PS=" + valueText,
                        ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive) == null)
                {
                    string result = SerialPort.WriteAndRead("?ER", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, ExceptionHandlingE.ReturnStringEmpty);
                    Logger.Error("Set saturator pressure (\"PS\") communication problem (TS2500 error code: " + result + ")");
                }
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Starts as ThreeChannels, but the constructor replaces it with the factory argument.
        /// </summary>
        private ProfilerModeE _profilerMode = ProfilerModeE.ThreeChannels;

        /// <summary>
        /// Registers every channel this reader writes before any view is built. The cycle and the
        /// Set methods look channels up by the enum name of their key, so each key used elsewhere
        /// in the class needs its channel here.
        /// </summary>
        private MTS2500Reader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode, ProfilerModeE profilerMode) :

            base(iosp, data, debugMode, true)
        {
            this._profilerMode = profilerMode;
            
            // Each channel is created with this reader as owner, a physical category and two
            // units. The calculated dew and frost point channels are refilled from actual values
            // on every successful read.
            data.Channels.Add( 
                new MBasicInstrumentChannel(
                    TS2500Key.CalcDewPoint.ToString(),
                    new OwnerInfo(this),
                    Physics.CategoryE.Temperature,
                    Physics.UnitE.TemperatureInCelsius,
                    Physics.UnitE.TemperatureInCelsius));
            data.Channels.Add( 
                new MBasicInstrumentChannel(
                    TS2500Key.CalcFrostPoint.ToString(),
                    new OwnerInfo(this),
                    Physics.CategoryE.Temperature,
                    Physics.UnitE.TemperatureInCelsius,
                    Physics.UnitE.TemperatureInCelsius));
            data.Channels.Add( 
                new MBasicInstrumentChannel(
                    TS2500Key.ActualRHPcTc.ToString(),
                    new OwnerInfo(this),
                    Physics.CategoryE.Dimensionless,
                    Physics.UnitE.DimensionlessInPercent,
                    Physics.UnitE.DimensionlessInPercent));
            data.Channels.Add( 
                new MBasicInstrumentChannel(
                    TS2500Key.ActualRHPcTs.ToString(),
                    new OwnerInfo(this),
                    Physics.CategoryE.Dimensionless,
                    Physics.UnitE.DimensionlessInPercent,
                    Physics.UnitE.DimensionlessInPercent));
            // Pressure channels are declared with psia and bar, while temperature, flow and
            // dimensionless channels use the same unit twice.
            data.Channels.Add( 
                new MBasicInstrumentChannel(
                    TS2500Key.ActualSatPress.ToString(),
                    new OwnerInfo(this),
                    Physics.CategoryE.Pressure,
                    Physics.UnitE.PressureInPsia,
                    Physics.UnitE.PressureInBar));
            data.Channels.Add( 
                new MBasicInstrumentChannel(
                    TS2500Key.ActualSatTemp.ToString(),
                    new OwnerInfo(this),
                    Physics.CategoryE.Temperature,
                    Physics.UnitE.TemperatureInCelsius,
                    Physics.UnitE.TemperatureInCelsius));
            data.Channels.Add( 
                new MBasicInstrumentChannel(
                    TS2500Key.ActualChamberPress.ToString(),
                    new OwnerInfo(this),
                    Physics.CategoryE.Pressure,
                    Physics.UnitE.PressureInPsia,
                    Physics.UnitE.PressureInBar));
            data.Channels.Add( 
                new MBasicInstrumentChannel(
                    TS2500Key.ActualChamberTemp.ToString(),
                    new OwnerInfo(this),
                    Physics.CategoryE.Temperature,
                    Physics.UnitE.TemperatureInCelsius,
                    Physics.UnitE.TemperatureInCelsius));
            data.Channels.Add( 
                new MBasicInstrumentChannel(
                    TS2500Key.ActualFlow.ToString(),
                    new OwnerInfo(this),
                    Physics.CategoryE.Flow,
                    Physics.UnitE.FlowInLitersPerMinute,
                    Physics.UnitE.FlowInLitersPerMinute));
            data.Channels.Add( 
                new MBasicInstrumentChannel(
                    TS2500Key.ActualStatus.ToString(),
                    new OwnerInfo(this),
                    Physics.CategoryE.Dimensionless,
                    Physics.UnitE.DimensionlessWithNoFactor,
                    Physics.UnitE.DimensionlessWithNoFactor));
            data.Channels.Add( 
                new MBasicInstrumentChannel(
                    TS2500Key.ValveFlow.ToString(),
                    new OwnerInfo(this),
                    Physics.CategoryE.Dimensionless,
                    Physics.UnitE.DimensionlessWithNoFactor,
                    Physics.UnitE.DimensionlessWithNoFactor));
            data.Channels.Add( 
                new MBasicInstrumentChannel(
                    TS2500Key.ValveExpansion.ToString(),
                    new OwnerInfo(this),
                    Physics.CategoryE.Dimensionless,
                    Physics.UnitE.DimensionlessWithNoFactor,
                    Physics.UnitE.DimensionlessWithNoFactor));
            data.Channels.Add( 
                new MBasicInstrumentChannel(
                    TS2500Key.SetPtDewPoint.ToString(),
                    new OwnerInfo(this),
                    Physics.CategoryE.Temperature,
                    Physics.UnitE.TemperatureInCelsius,
                    Physics.UnitE.TemperatureInCelsius));
            data.Channels.Add( 
                new MBasicInstrumentChannel(
                    TS2500Key.SetPtFrostPoint.ToString(),
                    new OwnerInfo(this),
                    Physics.CategoryE.Temperature,
                    Physics.UnitE.TemperatureInCelsius,
                    Physics.UnitE.TemperatureInCelsius));
            data.Channels.Add( 
                new MBasicInstrumentChannel(
                    TS2500Key.SetPtRHPcTc.ToString(),
                    new OwnerInfo(this),
                    Physics.CategoryE.Dimensionless,
                    Physics.UnitE.DimensionlessInPercent,
                    Physics.UnitE.DimensionlessInPercent));
            data.Channels.Add( 
                new MBasicInstrumentChannel(
                    TS2500Key.SetPtRHPcTs.ToString(),
                    new OwnerInfo(this),
                    Physics.CategoryE.Dimensionless,
                    Physics.UnitE.DimensionlessInPercent,
                    Physics.UnitE.DimensionlessInPercent));
            data.Channels.Add( 
                new MBasicInstrumentChannel(
                    TS2500Key.SetPtSatPress.ToString(),
                    new OwnerInfo(this),
                    Physics.CategoryE.Pressure,
                    Physics.UnitE.PressureInPsia,
                    Physics.UnitE.PressureInBar));
            data.Channels.Add( 
                new MBasicInstrumentChannel(
                    TS2500Key.SetPtSatTemp.ToString(),
                    new OwnerInfo(this),
                    Physics.CategoryE.Temperature,
                    Physics.UnitE.TemperatureInCelsius,
                    Physics.UnitE.TemperatureInCelsius));
            data.Channels.Add( 
                new MBasicInstrumentChannel(
                    TS2500Key.SetPtFlow.ToString(),
                    new OwnerInfo(this),
                    Physics.CategoryE.Flow,
                    Physics.UnitE.FlowInLitersPerMinute,
                    Physics.UnitE.FlowInLitersPerMinute));
            data.Channels.Add( 
                new MBasicInstrumentChannel(
                    TS2500Key.SetPtCtrlMode.ToString(),
                    new OwnerInfo(this),
                    Physics.CategoryE.Dimensionless,
                    Physics.UnitE.DimensionlessWithNoFactor,
                    Physics.UnitE.DimensionlessWithNoFactor));

            // The reference temperature channel is kept in a local because it is added to the data
            // and also registered with AddChannel under the temperature category; DoAdditionalWork
            // later calls GetChannel with this same key.
            MBasicInstrumentChannel refTempChannel = new MBasicInstrumentChannel(
                    TS2500Key.ReferenceTemperature.ToString(),
                    new OwnerInfo(this),
                    Physics.CategoryE.Temperature,
                    Physics.UnitE.TemperatureInCelsius,
                    Physics.UnitE.TemperatureInCelsius);

            this.Data.Channels.Add( refTempChannel);

            AddChannel( 
                Physics.CategoryE.Temperature,
                TS2500Key.ReferenceTemperature.ToString(),
                refTempChannel);
            
            // The corrected dew and frost point channels are filled each cycle from the reference
            // temperature, or set to -999 when no reference channel is found.
            data.Channels.Add(
                new MBasicInstrumentChannel(
                    TS2500Key.CorrectedDewPoint.ToString(),
                    new OwnerInfo(this),
                    Physics.CategoryE.Temperature,
                    Physics.UnitE.TemperatureInCelsius,
                    Physics.UnitE.TemperatureInCelsius));
            data.Channels.Add(
                new MBasicInstrumentChannel(
                    TS2500Key.CorrectedFrostPoint.ToString(),
                    new OwnerInfo(this),
                    Physics.CategoryE.Temperature,
                    Physics.UnitE.TemperatureInCelsius,
                    Physics.UnitE.TemperatureInCelsius));                
           

            // The menu is built with CreateTree and routes selections to PostActionHandler. The
            // profiler data is initialized before the control view is added, and that view
            // receives this reader through its view model.
            UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentMenu(UC, this, CreateTree(), null, PostActionHandler));
            PData.Initialize();
            UC.AddContent(InstrumentView.ContentSection.Section3,
                          new VTS2500Control(new VMTS2500Control(this)));
        }

        /// <summary>
        /// Cyclic reading of the actual values, set points and valve positions
        /// </summary>
        protected override void DoAdditionalWork()
        {
            // The port is locked by name for the whole cycle and unlocked at the end. The catch
            // below swallows every exception thrown in the try block, so Unlock is reached after
            // any failure inside it.
            SerialPort.Lock(nameof(DoAdditionalWork));
            Console.WriteLine("loop");

            // Empty strings stand for "no reply". Each later step checks them, so a failed query
            // skips every step that depends on it, and the set point query runs only after a
            // non-empty actual values reply.
            string actuals = "";
            string setPts = "";
            try
            {
                // Each query holds the static lock only around its own write and read, so set
                // point writes from other threads can come between the queries.
                lock (_lockObject)
                {
                    actuals = SerialPort.WriteAndRead("?",
                        ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive);
                    if (actuals == null)
                    {
                        string result = SerialPort.WriteAndRead("?ER", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, ExceptionHandlingE.ReturnStringEmpty);
                        Logger.Error("Read actual values (\"?\") communication problem (TS2500 error code: " + result + ")");
                    }
                }

                if (!string.IsNullOrEmpty(actuals))
                {
                    // Half-second pauses separate the queries. A cycle in which both reads succeed
                    // sleeps three times, 1.5 s in all, plus the time spent on the port.
                    Thread.Sleep(500);
                    lock (_lockObject)
                    {
                        setPts = SerialPort.WriteAndRead("?SP",
                            ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive);
                        if (setPts == null)
                        {
                            string result = SerialPort.WriteAndRead("?ER", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, ExceptionHandlingE.ReturnStringEmpty);
                            Logger.Error("Read set points (\"?SP\") communication problem (TS2500 error code: " + result + ")");
                        }
                    }
                }

                // Set points are resent only after replies that ReadTS2500Values could fully
                // parse; a failed or malformed read leaves the generator untouched for this cycle.
                if (!string.IsNullOrEmpty(actuals) && !string.IsNullOrEmpty(setPts))
                {
                    Thread.Sleep(500);
                    // Because the stored values are resent every cycle, set points changed on the
                    // generator itself are overwritten with the last values sent from here.
                    // Temperature and flow go first, then only the set point of the current mode.
                    // With Unknown, only temperature and flow are resent, and each still sends
                    // nothing if it was never stored.
                    if (ReadTS2500Values(actuals, setPts))
                    {
                        // resend the last set points
                        SetSaturationTemperature();
                        SetFlowRate();
                        if (_controlMode == TS2500ControlModes.ControlModeDP)
                        {
                            SetDewPoint();
                        }
                        else if (_controlMode == TS2500ControlModes.ControlModeFP)
                        {
                            SetFrostPoint();
                        }
                        else if (_controlMode == TS2500ControlModes.ControlModeSP)
                        {
                            // SetSatPress recomputes the dew and frost point channels before it
                            // resends the pressure.
                            SetSatPress(false);
                        }
                        else if (_controlMode == TS2500ControlModes.ControlModeRHPcTs)
                        {
                            SetRH1(false);
                        }
                        else if (_controlMode == TS2500ControlModes.ControlModeRHPcTc)
                        {
                            SetRH2(false);
                        }
                    }
                }

                // Valve positions are queried on every cycle, even when the earlier queries
                // failed.
                Thread.Sleep(500);
                string valvePositions = "";
                lock (_lockObject)
                {
                    valvePositions = SerialPort.WriteAndRead("?VP",
                        ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive);
                    if (valvePositions == null)
                    {
                        string result = SerialPort.WriteAndRead("?ER", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, ExceptionHandlingE.ReturnStringEmpty);
                        Logger.Error("Read vpositions (\"?VP\") communication problem (TS2500 error code: " + result + ")");
                    }
                }

                // The reply is split on commas: "12.5,40" stores 12.5 as ValveFlow and 40 as
                // ValveExpansion, both in machine units. A reply with fewer than two fields, or a
                // number that does not parse, throws; the catch then ends the cycle and skips the
                // chamber temperature and reference steps.
                if (!string.IsNullOrEmpty(valvePositions))
                {
                    Console.WriteLine(valvePositions);
                    string[] positions = valvePositions.Split(',');
                    _data.SetValueInUnitMachine(TS2500Key.ValveFlow.ToString(), Convert.ToDouble(positions[0], CultureInfo.CreateSpecificCulture("en-US")));
                    _data.SetValueInUnitMachine(TS2500Key.ValveExpansion.ToString(), Convert.ToDouble(positions[1], CultureInfo.CreateSpecificCulture("en-US")));
                }

                // Copies the chamber temperature channel, in SI, into the public field and sets
                // its counter to 20.
                ChamberTemperature = _data.GetValueInUnitSI(TS2500Key.ActualChamberTemp.ToString());
                ChamberTemperatureCnt = 20;

                // dew and frost point corrected by the selected temperature reference
                MBasicInstrumentChannel refChannel = GetChannel(TS2500Key.ReferenceTemperature.ToString());
                // The reference value is read through the channel's owner reader, not directly
                // from this reader's data, and copied into this reader's ReferenceTemperature
                // channel. The corrected dew and frost points then use it in place of the
                // saturator temperature, together with the actual saturator and chamber pressures.
                if (refChannel != null)
                {
                    double refTempInSI = refChannel.Owner.Reader.Data.GetValueInUnitSI(refChannel.Key);
                    this.Data.SetValueInUnitSI(TS2500Key.ReferenceTemperature.ToString(), refTempInSI);

                    double satPressInSI = this.Data.GetValueInUnitSI(TS2500Key.ActualSatPress.ToString());
                    double chamberPressInSI = this.Data.GetValueInUnitSI(TS2500Key.ActualChamberPress.ToString());

                    double correctedDewPoint = HumidityCalc.CalculateDP(refTempInSI, satPressInSI, chamberPressInSI);
                    this.Data.SetValueInUnitSI(TS2500Key.CorrectedDewPoint.ToString(), correctedDewPoint);

                    double correctedFrostPoint = HumidityCalc.CalculateFP(refTempInSI, satPressInSI, chamberPressInSI);
                    this.Data.SetValueInUnitSI(TS2500Key.CorrectedFrostPoint.ToString(), correctedFrostPoint);
                }
                else
                {
                    // Without a reference channel, all three values are set to -999, the
                    // placeholder this class uses for unavailable values.
                    this.Data.SetValueInUnitSI(TS2500Key.ReferenceTemperature.ToString(), -999);
                    this.Data.SetValueInUnitSI(TS2500Key.CorrectedDewPoint.ToString(), -999);
                    this.Data.SetValueInUnitSI(TS2500Key.CorrectedFrostPoint.ToString(), -999);
                }
            }
            catch (Exception)
            {
                // errors are ignored, the next cycle reads again
            }

            SerialPort.Unlock(nameof(DoAdditionalWork));
        }

        /// <summary>
        /// Parses the replies to "?" and "?SP" into the actual and set point channels, then fills
        /// the derived dew and frost point channels. Returns true only when both replies have the
        /// expected field counts and every field parses. On an exception it logs the message and
        /// returns false, and any channels written before the failure keep their new values.
        /// </summary>
        private bool ReadTS2500Values(string actuals, string setPts)
        {
            if (string.IsNullOrEmpty(actuals) || string.IsNullOrEmpty(setPts))
            {
                return false;
            }

            try
            {
                // The actual values reply must have exactly 8 comma-separated fields and the set
                // point reply exactly 6. Any other count returns false before a channel is
                // written, so "45,2" written with a comma decimal adds a field and fails this
                // check.
                string[] actLines = actuals.Split(',');
                if (actLines.Length != 8)
                {
                    return false;
                }
                
                string[] setPtLines = setPts.Split(',');
                if (setPtLines.Length != 6)
                {
                    return false;
                }

                // Fields map by position: the two relative humidities, then saturator pressure,
                // chamber pressure, saturator temperature, chamber temperature, flow and status.
                // Each is trimmed and parsed with the en-US culture, so " 45.2" gives 45.2.
                _data.SetValueInUnitMachine(TS2500Key.ActualRHPcTs.ToString(), double.Parse(actLines[0].Trim(), CultureInfo.CreateSpecificCulture("en-US")));
                _data.SetValueInUnitMachine(TS2500Key.ActualRHPcTc.ToString(), double.Parse(actLines[1].Trim(), CultureInfo.CreateSpecificCulture("en-US")));
                _data.SetValueInUnitMachine(TS2500Key.ActualSatPress.ToString(), double.Parse(actLines[2].Trim(), CultureInfo.CreateSpecificCulture("en-US")));
                _data.SetValueInUnitMachine(TS2500Key.ActualChamberPress.ToString(), double.Parse(actLines[3].Trim(), CultureInfo.CreateSpecificCulture("en-US")));
                _data.SetValueInUnitMachine(TS2500Key.ActualSatTemp.ToString(), double.Parse(actLines[4].Trim(), CultureInfo.CreateSpecificCulture("en-US")));
                _data.SetValueInUnitMachine(TS2500Key.ActualChamberTemp.ToString(), double.Parse(actLines[5].Trim(), CultureInfo.CreateSpecificCulture("en-US")));
                _data.SetValueInUnitMachine(TS2500Key.ActualFlow.ToString(), double.Parse(actLines[6].Trim(), CultureInfo.CreateSpecificCulture("en-US")));
                _data.SetValueInUnitMachine(TS2500Key.ActualStatus.ToString(), double.Parse(actLines[7].Trim(), CultureInfo.CreateSpecificCulture("en-US")));

                // Set point fields are, in order, the two relative humidities, saturator pressure,
                // saturator temperature, flow and control mode. The first five are stored in
                // machine units.
                _data.SetValueInUnitMachine(TS2500Key.SetPtRHPcTs.ToString(), double.Parse(setPtLines[0].Trim(), CultureInfo.CreateSpecificCulture("en-US")));
                _data.SetValueInUnitMachine(TS2500Key.SetPtRHPcTc.ToString(), double.Parse(setPtLines[1].Trim(), CultureInfo.CreateSpecificCulture("en-US")));
                _data.SetValueInUnitMachine(TS2500Key.SetPtSatPress.ToString(), double.Parse(setPtLines[2].Trim(), CultureInfo.CreateSpecificCulture("en-US")));
                _data.SetValueInUnitMachine(TS2500Key.SetPtSatTemp.ToString(), double.Parse(setPtLines[3].Trim(), CultureInfo.CreateSpecificCulture("en-US")));
                _data.SetValueInUnitMachine(TS2500Key.SetPtFlow.ToString(), double.Parse(setPtLines[4].Trim(), CultureInfo.CreateSpecificCulture("en-US")));
                // The control mode number goes into a dimensionless channel with no factor,
                // written through SetValueInUnitSI.
                double setPointCtrlMode = double.Parse(setPtLines[5].Trim(), CultureInfo.CreateSpecificCulture("en-US"));
                _data.SetValueInUnitSI(TS2500Key.SetPtCtrlMode.ToString(), setPointCtrlMode);

                var satTempInSI = _data.GetValueInUnitSI(TS2500Key.ActualSatTemp.ToString());
                var satPressInSI = _data.GetValueInUnitSI(TS2500Key.ActualSatPress.ToString());
                var chamberPressInSI = _data.GetValueInUnitSI(TS2500Key.ActualChamberPress.ToString());

                // The dew point implied by the generator's own set points is computed from the set
                // saturator temperature and pressure together with the actual chamber pressure.
                var tSetSatTempInSI = _data.GetValueInUnitSI(TS2500Key.SetPtSatTemp.ToString());
                var tSetSatPressInSI = _data.GetValueInUnitSI(TS2500Key.SetPtSatPress.ToString());
                var tSetChamberPressInSI = _data.GetValueInUnitSI(TS2500Key.ActualChamberPress.ToString());
                var tSetDewPointInSI = HumidityCalc.CalculateDP(tSetSatTempInSI, tSetSatPressInSI, tSetChamberPressInSI );  
                               
                // The implied value is used only when no dew point set point is stored yet, either
                // from SetDewPoint or from an earlier read. It is then kept in machine units, so
                // later reads show that stored value rather than recomputing it from the
                // generator's set points.
                if (!_dewPointInUnitMachine.HasValue)
                {                     
                    _data.SetValueInUnitSI(TS2500Key.SetPtDewPoint.ToString(), tSetDewPointInSI );
					var setPointUnit = _data.GetUnitMachine(TS2500Key.SetPtDewPoint.ToString());
					_dewPointInUnitMachine = Physics.UnitMan.Instance.FromSI(tSetDewPointInSI, setPointUnit);
                }

                // The frost point set point follows the same first-time rule. It is derived from
                // the implied dew point through the vapor pressure over water when that dew point
                // is below zero.
                if (!_frostPointInUnitMachine.HasValue)
                {
                    double tSetFrostPointInSI = tSetDewPointInSI;
                    if (tSetDewPointInSI < 0.0d)
                    {
                        tSetFrostPointInSI = HumidityCalc.FP(HumidityCalc.SaturationVaporPressureOverWater(tSetDewPointInSI + 273.15)) - 273.15;
                    }
                    _data.SetValueInUnitSI(TS2500Key.SetPtFrostPoint.ToString(), tSetFrostPointInSI);
					
					var setPointUnit = _data.GetUnitMachine(TS2500Key.SetPtFrostPoint.ToString());
                    _frostPointInUnitMachine = Physics.UnitMan.Instance.FromSI(tSetFrostPointInSI, setPointUnit);
                }
                
                //fix wrong dew and frost point set point values
                //must be done after the control mode is updated
                _data.SetValueInUnitMachine(TS2500Key.SetPtDewPoint.ToString(), _dewPointInUnitMachine.HasValue? _dewPointInUnitMachine.Value:-999);
                // The stored dew and frost point set points, in machine units, replace whatever
                // was just written to these channels.
                _data.SetValueInUnitMachine(TS2500Key.SetPtFrostPoint.ToString(), _frostPointInUnitMachine.HasValue ? _frostPointInUnitMachine.Value : -999);

                // The calculated dew and frost points use the actual saturator temperature,
                // saturator pressure and chamber pressure just parsed, read back in SI.
                var satTempInSIAggregated = _data.GetValueInUnitSI(TS2500Key.ActualSatTemp.ToString());
                var satPressInSIAggregated = _data.GetValueInUnitSI(TS2500Key.ActualSatPress.ToString());
                var chamberPressInSIAggregated = _data.GetValueInUnitSI(TS2500Key.ActualChamberPress.ToString());

                var dpAggregated = HumidityCalc.CalculateDP(satTempInSIAggregated, satPressInSIAggregated, chamberPressInSIAggregated);
                
                _data.SetValueInUnitSI(TS2500Key.CalcDewPoint.ToString(), dpAggregated);

                var fpAggregated = HumidityCalc.CalculateFP(satTempInSIAggregated, satPressInSIAggregated, chamberPressInSIAggregated);

                _data.SetValueInUnitSI(TS2500Key.CalcFrostPoint.ToString(), fpAggregated);
            

                return true;
            }
            catch(Exception ex)
            {
                // Parse and format errors end up here. After the message is logged,
                // DoAdditionalWork skips the set point resend for this cycle.
                Logger.Error("ReadTS2500Values: " + ex.Message);

                return false;
            }
        }         

        /// <summary>
        /// Start generating humidity.
        /// </summary>
        internal void StartGenerator()
        {
            // Sends "RUN" under the static lock. A null reply triggers the same "?ER" query and
            // log entry as the set point writes.
            lock (_lockObject)
            {
                if (SerialPort.WriteAndRead("RUN",
                        ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive) == null)
                {
                    // error occured, call read error code, may be exception occured
                    string result = SerialPort.WriteAndRead("?ER", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, ExceptionHandlingE.ReturnStringEmpty);
                    Logger.Error("Start instrument (\"RUN\")  communication problem (TS2500 error code: " + result + ")");
                }
            }
        }

        /// <summary>
        /// Stop generating humidity.
        /// </summary>
        internal void StopGenerator()
        {
            // Sends "STOP" the same way StartGenerator sends "RUN".
            lock (_lockObject)
            {
                if (SerialPort.WriteAndRead("STOP",
                        ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive) == null)
                {
                    // error occured, call read error code, may be exception occured
                    string result = SerialPort.WriteAndRead("?ER", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, ExceptionHandlingE.ReturnStringEmpty);
                    Logger.Error("Stop instrument (\"STOP\")  communication problem (TS2500 error code: " + result + ")");
                }
            }
        }

        /// <summary>
        /// Left empty, so this reader registers no profiler properties of its own.
        /// </summary>
        protected override void Profiler_RegisterProperties()
        {
        }

        /// <summary>
        /// Handle the notification of the profiler => new step
        /// </summary>
        /// <param name="setPoint"></param>
        /// <param name="index"></param>
        /// <param name="step"></param>
        /// <returns></returns>
        public override bool Profiler_NotificationReceived(lib.PropertyCollection.Record<PropertyWithLanguage<PropertyKeysE>> setPoint, int index, Step step)
        {
            // Fetches five properties of the step's record in one call. Each is then looked up by
            // key, so the returned dictionary must contain all five.
            List<Enum> properties = new List<Enum>()
                {
                    PropertyKeysE.ControlMode,
                    PropertyKeysE.ControlValue,
                    PropertyKeysE.SatTemperature,
                    PropertyKeysE.Flow,
                    PropertyKeysE.Status
                };

            Dictionary<Enum, IObservableProperty> results = step.Record.GetProperties(properties);

            // Steps already marked Completed are ignored. For any other status, saturator
            // temperature and flow are sent first, then the control value for the step's mode.
            if ((StatusE)results[PropertyKeysE.Status].Value != StatusE.Completed)
            {
                // One named port lock covers every set point write of this step.
                SerialPort.Lock(nameof(Profiler_NotificationReceived));
                try
                {
                
                // Temperature and flow are passed to SendSetPt as SI values with no conversion
                // here; SendSetPt converts them into each channel's machine unit.
                SendSetPt(TS2500Key.SetPtSatTemp, (double)results[PropertyKeysE.SatTemperature].Value);
                SendSetPt(TS2500Key.SetPtFlow, (double)results[PropertyKeysE.Flow].Value);

                // The control value is converted into SI from a fixed unit per mode: percent for
                // both relative humidities, pascal for saturator pressure, and degrees Celsius for
                // dew and frost point. A value of 50 in a relative humidity mode is read as 50
                // percent before SendSetPt turns it into the channel's machine unit. Unknown sends
                // nothing.
                TS2500ControlModes controlMode = (TS2500ControlModes)results[PropertyKeysE.ControlMode].Value;
                double controlValue = (double)results[PropertyKeysE.ControlValue].Value;
                switch (controlMode)
                {
                    case TS2500ControlModes.ControlModeRHPcTs:
                        SendSetPt(TS2500Key.SetPtRHPcTs, Physics.UnitMan.Instance.ToSI(controlValue, Physics.UnitE.DimensionlessInPercent));
                        break;
                    case TS2500ControlModes.ControlModeRHPcTc:
                        SendSetPt(TS2500Key.SetPtRHPcTc, Physics.UnitMan.Instance.ToSI(controlValue, Physics.UnitE.DimensionlessInPercent));
                        break;
                    case TS2500ControlModes.ControlModeSP:
                        SendSetPt(TS2500Key.SetPtSatPress, Physics.UnitMan.Instance.ToSI(controlValue, Physics.UnitE.PressureInPascal));
                        break;
                    case TS2500ControlModes.ControlModeDP:
                        SendSetPt(TS2500Key.SetPtDewPoint, Physics.UnitMan.Instance.ToSI(controlValue, Physics.UnitE.TemperatureInCelsius));
                        break;
                    case TS2500ControlModes.ControlModeFP:
                        SendSetPt(TS2500Key.SetPtFrostPoint, Physics.UnitMan.Instance.ToSI(controlValue, Physics.UnitE.TemperatureInCelsius));
                        break;
                    default:
                        break;
                }

                }
                finally
                {
                    // Unlock is in a finally block, so the port is released even when SendSetPt
                    // throws.
                    SerialPort.Unlock(nameof(Profiler_NotificationReceived));
                }
            }

            // Returns true for every step, including completed steps and steps whose writes
            // failed.
            return true;
        }

        /// <summary>
        /// Create tree of the device specific menu
        /// </summary>
        /// <returns></returns>
        private TreeNode<NaviItemBase> CreateTree()
        {
            // standard activation of the menu items
            NaviItemBase.ActivationE activation = NaviItemBase.ActivationE.Enabled;

            // hidden menu items show disabled in case the full menu tree is enabled, else they are hidden
            NaviItemBase.ActivationE hide = Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree
                ? NaviItemBase.ActivationE.Disabled
                : NaviItemBase.ActivationE.Hidden;

            // The tree has five top-level nodes: Session, Data, Settings, Tools and About.
            NaviItemBase root = new NaviItem("root");
            TreeNode<NaviItemBase> rootNode = new TreeNode<NaviItemBase>(root);

            // session menu
            NaviItemBase sessionItem = new NaviItem("Session");
            TreeNode<NaviItemBase> sessionNode = rootNode.AddChild(sessionItem);

            // Items built with a ReasonE carry an action reason; every item built with only a name
            // has children in this tree.
            NaviItemBase loadItem = new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, activation);
            sessionNode.AddChild(loadItem);
            
            NaviItemBase saveItem = new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, activation);
            sessionNode.AddChild(saveItem);
            
            NaviItemBase disconnectItem = new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, activation);
            sessionNode.AddChild(disconnectItem);

            // data menu
            NaviItemBase dataItem = new NaviItem("Data", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? activation : hide);
            // The Data node and its average node use the enabled activation only when
            // EnableAverageAndStdDevClearing is set. Otherwise they get the hide value, which is
            // Disabled with ShowFullMenuTree and Hidden without it. The temperature reference item
            // under Data is always enabled.
            TreeNode<NaviItemBase> dataNode = rootNode.AddChild(dataItem);

            // data -> average and stddev  
            NaviItemBase avgStddevItem = new NaviItem("Average and stddev", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? activation : hide);
            TreeNode<NaviItemBase> avgStddevNode = dataNode.AddChild(avgStddevItem);

            NaviItemBase numOfSamplesAverageStddevItem = new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, activation);
            avgStddevNode.AddChild(numOfSamplesAverageStddevItem);

            NaviItemBase oneMinAverageStddevItem = new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, activation);
            avgStddevNode.AddChild(oneMinAverageStddevItem);

            NaviItemBase fiveMinAverageStddevItem = new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, activation);
            avgStddevNode.AddChild(fiveMinAverageStddevItem);

            NaviItemBase tenMinAverageStddevItem = new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, activation);
            avgStddevNode.AddChild(tenMinAverageStddevItem);

            NaviItemBase fifteenMinAverageStddevItem = new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, activation);
            avgStddevNode.AddChild(fifteenMinAverageStddevItem);

            NaviItemBase thirtyMinAverageStddevItem = new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, activation);
            avgStddevNode.AddChild(thirtyMinAverageStddevItem);

            NaviItemBase sixtyMinAverageStddevItem = new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, activation);
            avgStddevNode.AddChild(sixtyMinAverageStddevItem);
                       
            NaviItemBase temperatureReferenzItem = new NaviItem("Select temperature reference", NaviItem.ReasonE.OnSetReferences, activation);
            dataNode.AddChild(temperatureReferenzItem);


            // settings menu
            NaviItemBase settingsItem = new NaviItem("Settings");
            TreeNode<NaviItemBase> settingsNode = rootNode.AddChild(settingsItem);

            // The Common settings item always gets the hide value.
            NaviItemBase commonItem = new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon, hide);
            settingsNode.AddChild(commonItem);

            NaviItemBase unitsitem = new NaviItem("Units");
            TreeNode<NaviItemBase> unitsNode = settingsNode.AddChild(unitsitem);

            // settings -> units -> pressure
            NaviItemBase pressureItem = new NaviItem("Pressure");
            TreeNode<NaviItemBase> pressureNode = unitsNode.AddChild(pressureItem);

            // Each unit item passes the unit it selects as its last argument, together with the
            // OnUnitChanged reason.
            NaviItemBase paItem = new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, activation, Physics.UnitE.PressureInPascal);
            pressureNode.AddChild(paItem);

            NaviItemBase hpaItem = new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, activation, Physics.UnitE.PressureInHectoPascal);
            pressureNode.AddChild(hpaItem);

            NaviItemBase mbarItem = new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, activation, Physics.UnitE.PressureInMilliBar);
            pressureNode.AddChild(mbarItem);

            NaviItemBase barItem = new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, activation, Physics.UnitE.PressureInBar);
            pressureNode.AddChild(barItem);

            NaviItemBase psiItem = new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, activation, Physics.UnitE.PressureInPsia);
            pressureNode.AddChild(psiItem);


            // settings -> units -> flow
            NaviItemBase flowItem = new NaviItem("Flow");
            TreeNode<NaviItemBase> flowNode = unitsNode.AddChild(flowItem);

            NaviItemBase lperminItem = new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, activation, Physics.UnitE.FlowInLitersPerMinute);
            flowNode.AddChild(lperminItem);

            NaviItemBase lperhourItem = new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, activation, Physics.UnitE.FlowInLitersPerHour);
            flowNode.AddChild(lperhourItem);


            // settings -> units -> temperature
            NaviItemBase temperatureItem = new NaviItem("Temperature");
            TreeNode<NaviItemBase> temperatureNode = unitsNode.AddChild(temperatureItem);

            NaviItemBase degreecItem = new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, activation, Physics.UnitE.TemperatureInCelsius);
            temperatureNode.AddChild(degreecItem);

            NaviItemBase kelvinItem = new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, activation, Physics.UnitE.TemperatureInKelvin);
            temperatureNode.AddChild(kelvinItem);

            NaviItemBase fItem = new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, activation, Physics.UnitE.TemperatureInFahrenheit);
            temperatureNode.AddChild(fItem);


            // settings -> units -> absolutehumidity
            NaviItemBase absolutehumidityhumidityItem = new NaviItem("Absolute humidity");
            TreeNode<NaviItemBase> absolutehumidityNode = unitsNode.AddChild(absolutehumidityhumidityItem);

            NaviItemBase gperlItem = new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, activation, Physics.UnitE.AbsHumidityInGrammPerLiter);
            absolutehumidityNode.AddChild(gperlItem);

            NaviItemBase gperm3Item = new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, activation, Physics.UnitE.AbsHumidityInGrammPerMeters3);
            absolutehumidityNode.AddChild(gperm3Item);

            NaviItemBase mgperm3Item = new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, activation, Physics.UnitE.AbsHumidityInMilliGrammPerMeters3);
            absolutehumidityNode.AddChild(mgperm3Item);
                        
            // settings -> language
            NaviItemBase languageItem = new NaviItem("Language", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport ? activation : hide);
            // The language node depends on EnableLanguageSupport, and each language item passes
            // the language name as its argument.
            TreeNode<NaviItemBase> languageNode = settingsNode.AddChild(languageItem);

            NaviItemBase developmentItem = new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, activation, "Development");
            languageNode.AddChild(developmentItem);

            NaviItemBase englishItem = new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, activation, "English");
            languageNode.AddChild(englishItem);

            NaviItemBase germanItem = new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, activation, "German");
            languageNode.AddChild(germanItem);

            NaviItemBase frenchItem = new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, activation, "French");
            languageNode.AddChild(frenchItem);

            // tools menu
            NaviItemBase toolsItem = new NaviItem("Tools");
            TreeNode<NaviItemBase> toolsNode = rootNode.AddChild(toolsItem);

            NaviItemBase minitermItem = new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, activation);
            toolsNode.AddChild(minitermItem);


            // help menu
            NaviItemBase helpTreeItem = new NaviItem("About");
            TreeNode<NaviItemBase> helpTreeNode = rootNode.AddChild(helpTreeItem);

            NaviItemBase helpItem = new NaviItem("Help", NaviItem.ReasonE.OnHelp, activation);
            helpTreeNode.AddChild(helpItem);

            return rootNode;
        }

        /// <summary>
        /// Handle the potential post navigation actions
        /// </summary>
        /// <param name="reason"></param>
        /// <param name="data"></param>
        /// <param name="type"></param>
        private void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
        {
            // Only OnHelp and OnSetReferences are handled here; every other reason reaches default
            // and does nothing in this handler.
            switch (reason)
            {               
                case NaviItem.ReasonE.OnHelp:
                    // MessageBox.Show blocks until the user presses OK.
                    MessageBox.Show("Important notes\r\n" +
                           "- A setpoint is sent to the TS2500 after changing a value (changing the mode does not send a value automatically)\r\n" +
                           "- Use the refresh button to reload the setpoints from the TS2500\r\n" +
                           "- Colors\r\n" +
                                 "  Green: Value synchronized\r\n" +
                                 "  Yellow: Control mode not synchronized or value setting in progress\r\n" +
                                 "  Red: Value setting in progress or value not synchronized\r\n\r\n" +
                           "If the Gecko software is connected to the TS2500 it is no longer possible to change setpoints by the TS2500 user interface because the values are overwritten by the Gecko software!",
                           "TS2500 help",
                           MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    break;                    
                // Opens the modal reference selection dialog; settings are saved only when it is
                // confirmed.
                case NaviItem.ReasonE.OnSetReferences:
                    SelectTemperatureReference();
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Show dialog box to select the temperature reference channel
        /// </summary>
        public void SelectTemperatureReference()
        {
            // The settings dialog is shown without the channel and constant titles and without the
            // constants.
            VMBasicInstrumentSettings viewModel = new VMBasicInstrumentSettings(Settings) { ShowChannelsTitle = false, ShowConstantsTitle = false, ShowConstants=false };

            VBasicInstrumentSettings view = new VBasicInstrumentSettings(viewModel);
            view.ShowDialog();

            // DialogResult is a nullable bool, so a closed or cancelled dialog gives false or null
            // and nothing is updated or saved; only true continues.
            if (view.DialogResult == true)
            {
                // Update all contents by DV.UpdateKeyList and communicate via SaveSettings
                DV.UpdateKeyList();
                // The key list is refreshed before the settings are saved.
                Settings.Save(true);
            }
        }

        #endregion


    }
}
