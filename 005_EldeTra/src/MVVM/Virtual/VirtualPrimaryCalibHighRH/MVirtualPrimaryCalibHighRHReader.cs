/*
 * Reads pressures and temperatures from channels of other instruments, combines them into
 * saturator, outlet and head pressures, and sends setpoints to a generator over a serial port as
 * text telegrams such as "PS=", "R1=", "R2=", "TS=" and "FS=". The constructor registers input,
 * constant and set-point channels by title, and DoAdditionalWork later finds them again by those
 * exact titles, so the strings in both places must match. Setpoint writes enter through SendSetPt,
 * which converts SI values to each channel's machine unit and picks a setter under a static lock
 * shared by every instance. Each setter caches its last value, so calling it with no argument
 * resends that value. Dew and frost point setpoints are converted into each other and into a
 * saturation pressure, which is only sent above 95 % of chamber pressure. The file also builds the
 * navigation menu, the reference-selection dialog and the profiler window with its grid columns.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Ivi.Visa;
using EldeTra.instruments;
using DRASATIX.WPF.Tools.Communication;
using DRASATIX.WPF.Tools.Controls.DataGrid;
using PCLTools;
using EldeTra.MVVM.VirtualPrimaryCalibHighRH;
using EldeTra.lib;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using EldeTra.MVVM.Instruments._Shared.Scripting;
using EldeTra.MVVM.Profiler;
using EldeTra.MVVM.ProfilerNew;
using DRASATIX.WPF.Tools.Physics;
using NLog;
using PCLTools.Navigation;
using EldeTra.Core;
using EldeTra.DataView;
using NationalInstruments.Visa;
using DRASATIX.WPF.Tools.Converters;
using System.Windows.Controls;
using System.Data;
using EldeTra.MVVM.Instruments.BrooksGF80;
using System.Linq;
using System.Windows;
using ScriptNRunLib;
using EldeTra.MVVM.Virtual.VirtualPrimaryCalibHighRH;

namespace EldeTra.MVVM.Virtual.VirtualPrimaryCalibHighRH
{
    public class MVirtualPrimaryCalibHighRHReader : MBasicInstrumentReaderWithProfiler, IProfiler
    {
        #region SetPoint

        /// <summary>
        /// Set-point entry registered under a key. Get returns the constant -999.999 and both Set
        /// overloads return false without touching the reader or the serial port, so a caller that
        /// checks the result sees every write through this type as failed.
        /// </summary>
        public class SetPoint : AbstractSetPoint
        {
            private MVirtualPrimaryCalibHighRHReader _reader;

            public SetPoint(string key, MVirtualPrimaryCalibHighRHReader reader) : base(key)
            {
                _reader = reader;
            }

            public override double Get()
            {
                return -999.999;
            }

            public override bool Set(double value)
            {
                string error = string.Empty;
                // Passes a local error string by reference to the two-argument overload; anything
                // that overload wrote into it would be discarded here, and the boolean result is
                // all the caller gets back.
                return Set(value, ref error);
            }

            public override bool Set(double value, ref string error)
            {
                return false;
            }
        }

        #endregion
        #region Properties

        /// <summary>
        /// One logger for the whole class; every failed telegram exchange below is reported through
        /// it together with the generator's error code.
        /// </summary>
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Static, so one lock is shared by every instance of this reader, not one lock per object.
        /// SendSetPt takes this lock and then calls setters that take it again; that is allowed
        /// because a C# lock can be re-entered by the thread that already holds it.
        /// </summary>
        private static object _lockObject = new object();

        /// <summary>
        /// Records which kind of setpoint was written last. SetSatPress, SetRH1, SetRH2,
        /// SetDewPointInSI and SetFrostPointInSI each set it. Temperature and flow writes leave it
        /// as it was. Until one of those five runs it holds Unknown, the enum's default value.
        /// </summary>
        private VirtualPrimaryCalibHighRHModes _controlMode;

        public enum VirtualPrimaryCalibHighRHModes
        {
            Unknown,
            ControlModeRHPcTs,
            ControlModeRHPcTc,
            ControlModeSP,
            ControlModeDP,
            ControlModeFP
        };

        public enum ProfilerModeE
        {
            TwoChannels,
            ThreeChannels,
            FourChannels
        }

        /// <summary>
        /// Saturation pressure setpoint most recently sent with "PS=", in the machine unit. Both
        /// SetSatPress and SetSaturationPressure write it inside the lock, just before their
        /// telegram goes out.
        /// </summary>
        public double SetPtSatPressInUnitMachineLocal { get; set; }

        /// <summary>
        /// Last value passed to each setter, in machine units. A setter that is called with null
        /// falls back to its cached value, and a field stays null until its setter first gets a
        /// real value. SetSaturationPressure never writes _satPressInUnitMachine, so a later
        /// SetSatPress(…, null) resends the older cached value instead of the pressure it computed.
        /// </summary>
        private double? _satPressInUnitMachine = null;
        private double? _rh1InUnitMachine = null;
        private double? _rh2InUnitMachine = null;
        private double? _satTemperatureInUnitMachine = null;
        private double? _flewRateInUnitMachine = null;
        private double? _dewPointInUnitMachine = null;
        private double? _frostPointInUnitMachine = null;


        #endregion

        #region Public functions
        /// <summary>
        /// Adds two entries, keyed "SatTemperature" and "Flow", to the reader's own SetPoints
        /// collection. The setPoints argument is not used; the entries land in the inherited
        /// collection instead.
        /// </summary>
        public override void RegisterSetPoints(Dictionary<string, ISetPt> setPoints)
        {
            SetPoints.Add("SatTemperature", new SetPoint("SatTemperature", this));
            SetPoints.Add("Flow", new SetPoint("Flow", this));
        }
        #endregion

        #region Static functions
        /// <summary>
        /// Builds a reader and moves it from Undefined to Ready. It returns null unless the final
        /// state is Ready, so a constructor that left the reader in any other state produces no
        /// object.
        /// </summary>
        public static MVirtualPrimaryCalibHighRHReader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
        {
            MVirtualPrimaryCalibHighRHReader reader = new MVirtualPrimaryCalibHighRHReader(iosp, data, debugMode);

            if (reader.State == StateE.Undefined)
            {
                reader.State = StateE.Ready;
            }

            return reader.State != StateE.Ready ? null : reader;
        }
        #endregion

        #region Virtual functions

        #endregion

        #region Profiler members

        /// <summary>
        /// Auto-property initializers run before the base constructor, so PData already holds an
        /// instance when the constructor body calls PData.Initialize and later hands it to the
        /// profiler window.
        /// </summary>
        public IProfilerData PData { get; set; } = new ProfilerDataDRASATIXPrimaryCalibHighRH();
        #endregion

        #region C'tor
        /// <summary>
        /// The three boolean arguments are passed to the base class unnamed. The body first
        /// declares the input slots that DoAdditionalWork reads by title. It then adds the reader's
        /// own output channels in the data set, some of them tied to set-point or input titles.
        /// Last come the menu, the profiler data initialisation and the reader's view. Renaming a
        /// title here without changing the matching string in DoAdditionalWork makes that lookup
        /// fail.
        /// </summary>
        public MVirtualPrimaryCalibHighRHReader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
            : base(iosp, data, debugMode, true, false, false)
        {
            // Input slots picked by category and title; DoAdditionalWork resolves each through
            // GetChannel and reads its value from the owning instrument's data. Here and below,
            // each title must match the string used there.
            AddChannel(Physics.CategoryE.Temperature, "Saturator Temperature");
            AddChannel(Physics.CategoryE.Pressure, "Ambient Pressure");
            AddChannel(Physics.CategoryE.Pressure, "Sat Pressure rel.");
            // Additive correction in pascal, default 0. It is added to ambient plus relative
            // saturator pressure to form "Saturator Pressure".
            AddConstantChannel("Sat Pressure Correction", Physics.UnitMan.Instance.GetUnitString(Physics.UnitE.PressureInPascal), 0.0);
            AddChannel(Physics.CategoryE.Pressure, "Sat Outlet Pressure rel.");
            // Unitless factor, default 0. DoAdditionalWork multiplies the relative outlet pressure
            // by it, so at the default the head pressure is just the ambient pressure.
            AddConstantChannel("Head P / Sat Outlet", "", 0.0);
            // Two more temperature inputs keyed by CommonChannelKey names; this file does not read
            // them itself.
            AddChannel(Physics.CategoryE.Temperature, CommonChannelKey.UUTDisplay.ToString());
            AddChannel(Physics.CategoryE.Temperature, CommonChannelKey.UUT2ndPRT.ToString());

            string strKey = "Saturator Temperature";
            // Output channel in °C for both display and machine unit. It shares its key with the
            // input title "Saturator Temperature", and DoAdditionalWork copies the input's value
            // into it.
            Data.Channels.Add(new MBasicInstrumentChannel(strKey, new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, string.Empty, 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));

            strKey = "Saturator Pressure";
            Data.Channels.Add(new MBasicInstrumentChannel(strKey, new OwnerInfo(this), Physics.CategoryE.Pressure, Physics.UnitE.PressureInPascal, Physics.UnitE.PressureInPascal, false, string.Empty, 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));

            strKey = "Outlet Pressure";
            Data.Channels.Add(new MBasicInstrumentChannel(strKey, new OwnerInfo(this), Physics.CategoryE.Pressure, Physics.UnitE.PressureInPascal, Physics.UnitE.PressureInPascal, false, string.Empty, 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));

            strKey = "Head Pressure";
            Data.Channels.Add(new MBasicInstrumentChannel(strKey, new OwnerInfo(this), Physics.CategoryE.Pressure, Physics.UnitE.PressureInPascal, Physics.UnitE.PressureInPascal, false, string.Empty, 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));

            strKey = "UUT Deviation";
            Data.Channels.Add(new MBasicInstrumentChannel(strKey, new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, string.Empty, 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));
            // CVdevDP is attached to the channel key just added, with argument 1. The next call uses
            // argument 2.
            Data.AddCalculatedValue(new CVdevDP(this, strKey, 1));

            strKey = "UUT Deviation 2";
            Data.Channels.Add(new MBasicInstrumentChannel(strKey, new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, string.Empty, 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));
            Data.AddCalculatedValue(new CVdevDP(this, strKey, 2));

            strKey = "ReferenceTemperature";
            // This channel object is both stored in Data.Channels and handed to AddChannel, so the
            // same instance serves as output channel and as reference input.
            MBasicInstrumentChannel channel = new MBasicInstrumentChannel(strKey, new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, string.Empty, 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue);
            Data.Channels.Add(channel);
            AddChannel(Physics.CategoryE.Temperature, "ReferenceTemperature", channel);

            strKey = "G1PPreSatTemperature";
            channel = new MBasicInstrumentChannel(strKey, new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, string.Empty, 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue);
            Data.Channels.Add(channel);
            // Registers "G1P presaturation temperature" as a selectable set-point title.
            // DoAdditionalWork looks the title up in Settings.SelectedSetPtChannels and copies the
            // chosen channel's value into "G1PPreSatTemperature".
            AddSetPtChannel(Physics.CategoryE.Temperature, "G1P presaturation temperature", channel);

            strKey = "G1PPreSatTemperatureOffset";
            channel = new MBasicInstrumentChannel(strKey, new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, string.Empty, 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue);
            Data.Channels.Add(channel);
            // Each offset pair works the same way: a data channel keyed "...Offset" plus a
            // constant with default 0 whose value DoAdditionalWork copies into that channel.
            AddConstantChannel("G1P presaturator offset", "", 0);

            strKey = "HeatController1";
            channel = new MBasicInstrumentChannel(strKey, new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, string.Empty, 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue);
            Data.Channels.Add(channel);
            AddSetPtChannel(Physics.CategoryE.Temperature, "Heat controller 1", channel);

            strKey = "HeatController1Offset";
            channel = new MBasicInstrumentChannel(strKey, new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, string.Empty, 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue);
            Data.Channels.Add(channel);
            AddConstantChannel("Heat controller 1 offset", "", 0);

            strKey = "HeatController2";
            channel = new MBasicInstrumentChannel(strKey, new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, string.Empty, 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue);
            Data.Channels.Add(channel);
            AddSetPtChannel(Physics.CategoryE.Temperature, "Heat controller 2", channel);

            strKey = "HeatController2Offset";
            channel = new MBasicInstrumentChannel(strKey, new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, string.Empty, 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue);
            Data.Channels.Add(channel);
            AddConstantChannel("Heat controller 2 offset", "", 0);

            strKey = "HeatController3";
            channel = new MBasicInstrumentChannel(strKey, new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, string.Empty, 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue);
            Data.Channels.Add(channel);
            AddSetPtChannel(Physics.CategoryE.Temperature, "Heat controller 3", channel);

            strKey = "HeatController3Offset";
            channel = new MBasicInstrumentChannel(strKey, new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, string.Empty, 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue);
            Data.Channels.Add(channel);
            AddConstantChannel("Heat controller 3 offset", "", 0);

            // Adds the navigation menu built by CreateTree. Menu actions come back through
            // PostActionHandler.
            UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentMenu(UC, this, CreateTree(), default, PostActionHandler));

            // Initialises the profiler data before OpenProfiler can pass it to a profiler window.
            PData.Initialize(default, false);

            // Adds the reader's own view, backed by a view model built around this instance, to
            // the same content section as the menu.
            UC.AddContent(InstrumentView.ContentSection.Section3, new EldeTra.MVVM.VirtualPrimaryCalibHighRH.VVirtualPrimaryCalibHighRHReader(new EldeTra.MVVM.VirtualPrimaryCalibHighRH.VMVirtualPrimaryCalibHighRHReader(this)), false);
        }
        #endregion

        /// <summary>
        /// Recomputes the reader's output channels from the linked inputs. Set-point values are
        /// copied first, then offsets, saturator temperature and finally the three pressures. -999
        /// serves as the invalid marker, and each pressure is only built when every input is above
        /// it. A missing input channel yields -999, which then spreads to each pressure that
        /// depends on it.
        /// </summary>
        protected override void DoAdditionalWork()
        {

            // Marker for an unreadable input. The checks below use a strict "> -999", so an input
            // of exactly -999 or lower also counts as invalid.
            int invalidValue = -999;

            // Finds the set-point selection by exact title. If no title matches or the selection
            // has no channel, nothing is written and "G1PPreSatTemperature" keeps its previous
            // value.
            MBasicInstrumentSettings.SelectedSetPt groupDelaySetPt = Settings.SelectedSetPtChannels.FirstOrDefault(c => c.Title.CompareTo("G1P presaturation temperature") == 0);

            if (groupDelaySetPt != null)
            {
                if (groupDelaySetPt.Channel != null)
                {
                    // Reads the selected channel's value from its owner, so the value copied is
                    // whatever the owner reports.
                    double g1pPreSatTemperatureInSI = (groupDelaySetPt.Channel != null) ? groupDelaySetPt.Channel.Owner.Reader.Data.GetValueInUnitSI(groupDelaySetPt.Channel.Key) : invalidValue;
                    // Copied in SI without conversion or offset. The offset goes to its own
                    // channel on the next line.
                    Data.SetValueInUnitSI("G1PPreSatTemperature", g1pPreSatTemperatureInSI);
                }
            }

            var value2 = GetConstant("G1P presaturator offset");
            // When no constant with that title exists, the offset channel gets -999.999.
            Data.SetValueInUnitSI("G1PPreSatTemperatureOffset", value2 != null ? value2.Value : -999.999);

            // Each of the three heat controller blocks follows the same pattern as the
            // presaturation block above: copy the selected set-point channel's SI value if one is
            // chosen, then copy its offset constant.
            MBasicInstrumentSettings.SelectedSetPt heatCtrl1SetPt = Settings.SelectedSetPtChannels.FirstOrDefault(c => c.Title.CompareTo("Heat controller 1") == 0);

            if (heatCtrl1SetPt != null)
            {
                if (heatCtrl1SetPt.Channel != null)
                {
                    double heatCtrl1InSI = (heatCtrl1SetPt.Channel != null) ? heatCtrl1SetPt.Channel.Owner.Reader.Data.GetValueInUnitSI(heatCtrl1SetPt.Channel.Key) : invalidValue;
                    Data.SetValueInUnitSI("HeatController1", heatCtrl1InSI);
                }
            }

            var value3 = GetConstant("Heat controller 1 offset");
            Data.SetValueInUnitSI("HeatController1Offset", value3 != null ? value3.Value : -999.999);

            MBasicInstrumentSettings.SelectedSetPt heatCtrl2SetPt = Settings.SelectedSetPtChannels.FirstOrDefault(c => c.Title.CompareTo("Heat controller 2") == 0);

            if (heatCtrl2SetPt != null)
            {
                if (heatCtrl2SetPt.Channel != null)
                {
                    double heatCtrl2InSI = (heatCtrl2SetPt.Channel != null) ? heatCtrl2SetPt.Channel.Owner.Reader.Data.GetValueInUnitSI(heatCtrl2SetPt.Channel.Key) : invalidValue;
                    Data.SetValueInUnitSI("HeatController2", heatCtrl2InSI);
                }
            }

            var value4 = GetConstant("Heat controller 2 offset");
            Data.SetValueInUnitSI("HeatController2Offset", value4 != null ? value4.Value : -999.999);

            MBasicInstrumentSettings.SelectedSetPt heatCtrl3SetPt = Settings.SelectedSetPtChannels.FirstOrDefault(c => c.Title.CompareTo("Heat controller 3") == 0);

            if (heatCtrl3SetPt != null)
            {
                if (heatCtrl3SetPt.Channel != null)
                {
                    double heatCtrl3InSI = (heatCtrl3SetPt.Channel != null) ? heatCtrl3SetPt.Channel.Owner.Reader.Data.GetValueInUnitSI(heatCtrl3SetPt.Channel.Key) : invalidValue;
                    Data.SetValueInUnitSI("HeatController3", heatCtrl3InSI);
                }
            }

            var value5 = GetConstant("Heat controller 3 offset");
            Data.SetValueInUnitSI("HeatController3Offset", value5 != null ? value5.Value : -999.999);

            // Reads the saturator temperature input through its owner and writes it to the output
            // channel with the same key. When the input slot is not found, -999 is written.
            MBasicInstrumentChannel chSatTemperature = GetChannel("Saturator Temperature");
            double satTemperatureInSI = (chSatTemperature != null) ? chSatTemperature.Owner.Reader.Data.GetValueInUnitSI(chSatTemperature.Key) : invalidValue;
            Data.SetValueInUnitSI("Saturator Temperature", satTemperatureInSI);

            MBasicInstrumentChannel chAmbPressure = GetChannel("Ambient Pressure");
            double ambPressureInSI = (chAmbPressure != null) ? chAmbPressure.Owner.Reader.Data.GetValueInUnitSI(chAmbPressure.Key) : invalidValue;

            MBasicInstrumentChannel chSatPressure = GetChannel("Sat Pressure rel.");
            double satPressureInSI = (chSatPressure != null) ? chSatPressure.Owner.Reader.Data.GetValueInUnitSI(chSatPressure.Key) : invalidValue;

            MBasicInstrumentChannel chSatOutletPressure = GetChannel("Sat Outlet Pressure rel.");
            double satOutletPressureInSI = (chSatOutletPressure != null) ? chSatOutletPressure.Owner.Reader.Data.GetValueInUnitSI(chSatOutletPressure.Key) : invalidValue;

            // Unlike the offset constants above, these two results are used without a null check.
            double correctionPressure = (double)GetConstant("Sat Pressure Correction").Value;
            double headPressureOffset = (double)GetConstant("Head P / Sat Outlet").Value;

            // Absolute saturator pressure = ambient + relative saturator pressure + correction.
            // Example: 101325 Pa + 200000 Pa + 0 Pa gives 301325 Pa. If any of the three is -999
            // or lower, -999 is stored.
            double satPressureCorrectedInSI = (ambPressureInSI > invalidValue && satPressureInSI > invalidValue && correctionPressure > invalidValue) ? ambPressureInSI + satPressureInSI + correctionPressure : invalidValue;
            Data.SetValueInUnitSI("Saturator Pressure", satPressureCorrectedInSI);

            // Absolute outlet pressure = ambient + relative outlet pressure, with no correction
            // term. Example: 101325 Pa + 50000 Pa gives 151325 Pa.
            double outletPressureCorrectedInSI = (ambPressureInSI > invalidValue && satOutletPressureInSI > invalidValue) ? ambPressureInSI + satOutletPressureInSI : invalidValue;
            Data.SetValueInUnitSI("Outlet Pressure", outletPressureCorrectedInSI);

            // The head factor scales only the relative outlet pressure before ambient is added.
            // Example: 101325 Pa + 50000 Pa × 0.5 gives 126325 Pa; with the default factor 0 the
            // result is 101325 Pa.
            double headPressureInSI = (ambPressureInSI > invalidValue && satOutletPressureInSI > invalidValue && headPressureOffset > invalidValue) ? ambPressureInSI + satOutletPressureInSI * headPressureOffset : invalidValue;
            Data.SetValueInUnitSI("Head Pressure", headPressureInSI);
        }

        #region Instrument Functions

        /// <summary>
        /// Sends "RUN" under the shared lock. A null reply counts as a failed exchange; the
        /// generator is then asked for its error code with "?ER" and the code is logged.
        /// </summary>
        internal void StartGenerator()
        {
            lock (_lockObject)
            {
                // Passes 0 and 10 to WriteAndRead as in every telegram in this file. With
                // ReturnNullString a failed exchange comes back as default (null), which the next
                // check detects.
                string telegramResult = SerialPort.WriteAndRead("RUN", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnNullString);

                if (telegramResult == default)
                {
                    // The error query uses ReturnStringEmpty, so the log line is built whatever
                    // that query returns.
                    string errorCode = SerialPort.WriteAndRead("?ER", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty);
                    Logger.Error("Start instrument (\"RUN\")  communication problem (TS2500 error code: " + errorCode + ")");
                }
            }
        }

        /// <summary>
        /// Same sequence as StartGenerator, using the "STOP" telegram.
        /// </summary>
        internal void StopGenerator()
        {
            lock (_lockObject)
            {
                string telegramResult = SerialPort.WriteAndRead("STOP", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnNullString);

                if (telegramResult == default)
                {
                    string errorCode = SerialPort.WriteAndRead("?ER", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty);
                    Logger.Error("Stop instrument (\"STOP\")  communication problem (TS2500 error code: " + errorCode + ")");
                }
            }
        }

        /// <summary>
        /// Entry point for setpoints in SI. It looks up the data channel whose key equals the enum
        /// name to find the machine unit, converts the value, and then picks the setter inside the
        /// lock. A key with no case below is converted but never sent.
        /// </summary>
        public void SendSetPt(VirtualPrimaryCalibHighRHKey key, double valueInSI)
        {
            // Needs a channel with exactly key.ToString() as key. FirstOrDefault gives null when
            // none matches, and reading UnitMachine from null throws.
            Physics.UnitE unitMachine = _data.Channels.FirstOrDefault(c => c.Key == key.ToString()).UnitMachine;
            // Example: if the channel's machine unit were hPa, 100000 Pa in SI would become 1000
            // here before being sent.
            double valueInUnitMachine = Physics.UnitMan.Instance.FromSI(valueInSI, unitMachine);

            lock (_lockObject)
            {
                // All setters run while this thread holds the lock. SetDewPoint and SetFrostPoint
                // take no lock of their own, so this is the only lock around their calculations
                // when called from here.
                switch (key)
                {
                    case VirtualPrimaryCalibHighRHKey.SetPtRHPcTs:
                        SetRH1(true, valueInUnitMachine);
                        break;

                    case VirtualPrimaryCalibHighRHKey.SetPtRHPcTc:
                        SetRH2(true, valueInUnitMachine);
                        break;

                    case VirtualPrimaryCalibHighRHKey.SetPtSatPress:
                        SetSatPress(true, valueInUnitMachine);
                        break;

                    case VirtualPrimaryCalibHighRHKey.SetPtDewPoint:
                        SetDewPoint(valueInUnitMachine);
                        break;

                    case VirtualPrimaryCalibHighRHKey.SetPtFrostPoint:
                        SetFrostPoint(valueInUnitMachine);
                        break;

                    case VirtualPrimaryCalibHighRHKey.SetPtSatTemp:
                        SetSaturationTemperature(valueInUnitMachine);
                        break;

                    case VirtualPrimaryCalibHighRHKey.SetPtFlow:
                        SetFlowRate(valueInUnitMachine);
                        break;
                }
            }
        }

        /// <summary>
        /// Sets saturation pressure mode, updates the dew and frost point setpoint channels from
        /// the new pressure, and then sends "PS=". force is not read.
        /// </summary>
        public void SetSatPress(bool force, double? satPressInUnitMachine = null)
        {
            // A null argument reuses the cached value. If nothing was ever cached, the method
            // returns before touching the mode or the port.
            _satPressInUnitMachine = satPressInUnitMachine ?? _satPressInUnitMachine;

            if (_satPressInUnitMachine == null)
            {
                return;
            }

            lock (_lockObject)
            {
                _controlMode = VirtualPrimaryCalibHighRHModes.ControlModeSP;
                
                SetPtSatPressInUnitMachineLocal = (double)_satPressInUnitMachine;

                // Works with the current saturation temperature setpoint and actual chamber
                // pressure from _data. The new pressure is converted back to SI so all three
                // values share one unit system.
                double satTempInSI = _data.GetValueInUnitSI("SetPtSatTemp");
                double chamberPressInSI = _data.GetValueInUnitSI(TS2500Key.ActualChamberPress.ToString());
                Physics.UnitE unitSatPressureLocal = Data.GetUnitMachine(TS2500Key.SetPtSatPress.ToString());
                double newSatPressInSI = Physics.UnitMan.Instance.ToSI(SetPtSatPressInUnitMachineLocal, unitSatPressureLocal);
                // The resulting dew point is stored at once, so the display follows the new
                // pressure before the generator confirms it.
                double dpValueInSI = HumidityCalc.CalculateDP(satTempInSI, newSatPressInSI, chamberPressInSI);
                _data.SetValueInUnitSI("SetPtDewPoint", dpValueInSI);

                double frostValueInSI = dpValueInSI;

                // The temperatures here are handled in Celsius: 273.15 is added before the
                // vapour-pressure call and subtracted after FP. Example: a dew point of -10 is
                // passed in as 263.15. At 0 or above the frost point equals the dew point.
                if (dpValueInSI < 0)
                {
                    frostValueInSI = HumidityCalc.FP(HumidityCalc.SaturationVaporPressureOverWater(dpValueInSI + 273.15)) - 273.15;
                }

                _data.SetValueInUnitSI("SetPtFrostPoint", frostValueInSI);

                // Rounded to five decimals and formatted with en-US so the decimal separator is
                // always a dot. Example: 1.234567 is sent as "PS=1.23457". On a null reply, "?ER"
                // is queried and logged.
                string telegramResult = SerialPort.WriteAndRead("PS=" + Convert.ToString(Math.Round((double)_satPressInUnitMachine, 5), CultureInfo.CreateSpecificCulture("en-US")), ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnNullString);
                if (telegramResult == default)
                {
                    string errorCode = SerialPort.WriteAndRead("?ER", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty);
                    Logger.Error("Set saturator pressure (\"PS\") communication problem (TS2500 error code: " + errorCode + ")");
                }
            }
        }

        /// <summary>
        /// Caches the value, sets mode ControlModeRHPcTs and sends "R1=". A null argument resends
        /// the cached value, and nothing happens if none was ever set. force is not read.
        /// </summary>
        public void SetRH1(bool force, double? rh1InUnitMachine = null)
        {
            _rh1InUnitMachine = rh1InUnitMachine ?? _rh1InUnitMachine;

            if (_rh1InUnitMachine == null)
            {
                return;
            }

            lock (_lockObject)
            {
                _controlMode = VirtualPrimaryCalibHighRHModes.ControlModeRHPcTs;

                // Unlike the "PS=" telegram the value is not rounded, but it is still formatted
                // with en-US so a dot is always the decimal separator.
                string telegramResult = SerialPort.WriteAndRead("R1=" + Convert.ToString(_rh1InUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnNullString);
                if (telegramResult == default)
                {
                    string errorCode = SerialPort.WriteAndRead("?ER", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty);
                    Logger.Error("Set RHPcTs (\"R1\") communication problem (TS2500 error code: " + errorCode + ")");
                }
            }
        }

        /// <summary>
        /// Same flow as SetRH1, with mode ControlModeRHPcTc and telegram "R2=".
        /// </summary>
        public void SetRH2(bool force, double? rh2InUnitMachine = null)
        {
            _rh2InUnitMachine = rh2InUnitMachine ?? _rh2InUnitMachine;

            if (_rh2InUnitMachine == null)
            {
                return;
            }

            lock (_lockObject)
            {
                _controlMode = VirtualPrimaryCalibHighRHModes.ControlModeRHPcTc;

                string telegramResult = SerialPort.WriteAndRead("R2=" + Convert.ToString(_rh2InUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnNullString);
                if (telegramResult == default)
                {
                    string errorCode = SerialPort.WriteAndRead("?ER", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty);
                    Logger.Error("Set RHPcTc (\"R2\")  communication problem (TS2500 error code: " + errorCode + ")");
                }
            }
        }

        /// <summary>
        /// Caches and sends "TS=" in the machine unit. It does not change _controlMode, and it does
        /// not update the "SetPtSatTemp" value that the dew, frost and pressure calculations read.
        /// </summary>
        public void SetSaturationTemperature(double? satTemperatureInUnitMachine = null)
        {
            _satTemperatureInUnitMachine = satTemperatureInUnitMachine ?? _satTemperatureInUnitMachine;

            if (_satTemperatureInUnitMachine == null)
            {
                return;
            }

            lock (_lockObject)
            {
                string telegramResult = SerialPort.WriteAndRead("TS=" + Convert.ToString(_satTemperatureInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnNullString);
                if (telegramResult == default)
                {
                    string errorCode = SerialPort.WriteAndRead("?ER", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty);
                    Logger.Error("Set saturator temperature (\"TS\") communication problem (TS2500 error code: " + errorCode + ")");
                }
            }
        }
        
        /// <summary>
        /// Caches and sends "FS=" in the machine unit. Like the temperature setter, it leaves
        /// _controlMode unchanged.
        /// </summary>
        public void SetFlowRate(double? flewRateInUnitMachine = null)
        {
            _flewRateInUnitMachine = flewRateInUnitMachine ?? _flewRateInUnitMachine;

            if (_flewRateInUnitMachine == null)
            {
                return;
            }

            lock (_lockObject)
            {
                string telegramResult = SerialPort.WriteAndRead("FS=" + Convert.ToString(_flewRateInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnNullString);
                if (telegramResult == default)
                {
                    string errorCode = SerialPort.WriteAndRead("?ER", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty);
                    Logger.Error("Set flow rate (\"FS\") communication problem (TS2500 error code: " + errorCode + ")");
                }
            }
        }

        /// <summary>
        /// Converts a dew point in machine units to SI using the "SetPtDewPoint" channel's unit and
        /// hands it on to SetDewPointInSI. Both the argument and the cache must not be null,
        /// because the cast to double needs a value.
        /// </summary>
        public void SetDewPoint(double? dewPointInUnitMachine = null)
        {
            _dewPointInUnitMachine = dewPointInUnitMachine ?? _dewPointInUnitMachine;
            Physics.UnitE unitMachine = _data.Channels.FirstOrDefault(c => c.Key == "SetPtDewPoint").UnitMachine;
            double newDewPointInSI = Physics.UnitMan.Instance.ToSI((double)_dewPointInUnitMachine, unitMachine);

            SetDewPointInSI(newDewPointInSI);
        }

        /// <summary>
        /// Sets dew point mode, stores the dew point and a matching frost point, and then works out
        /// the saturation pressure that gives this dew point at the current saturation temperature
        /// and chamber pressure. The method has no telegram of its own; only SetSaturationPressure
        /// may send one.
        /// </summary>
        public void SetDewPointInSI(double dewPointInSI)
        {
            _controlMode = VirtualPrimaryCalibHighRHModes.ControlModeDP;

            double satTempInSI = _data.GetValueInUnitSI("SetPtSatTemp");
            double chamberPressureInSI = _data.GetValueInUnitSI(TS2500Key.ActualChamberPress.ToString());

            // Any value below -900 means: take the dew point from the actual saturation pressure
            // rather than from the argument. The computed value then replaces the argument for
            // everything below.
            if (dewPointInSI < -900)
            {
                dewPointInSI = HumidityCalc.CalculateDP(satTempInSI, _data.GetValueInUnitSI(TS2500Key.ActualSatPress.ToString()), chamberPressureInSI);

                _data.SetValueInUnitSI("SetPtDewPoint", dewPointInSI);
            }
            else
            {
                _data.SetValueInUnitSI("SetPtDewPoint", dewPointInSI);
            }

            double frostValueInSI = dewPointInSI;

            // Below 0 the frost point is derived from the water vapour pressure at the dew point
            // (Celsius + 273.15). At 0 or above both values are the same.
            if (dewPointInSI < 0)
            {
                frostValueInSI = HumidityCalc.FP(HumidityCalc.SaturationVaporPressureOverWater(dewPointInSI + 273.15)) - 273.15;
            }

            _data.SetValueInUnitSI("SetPtFrostPoint", frostValueInSI);

            // Calculate necessary saturation pressure to avoid condensation in high flow chamber and measurement cell.

            double newSatPressInSI = HumidityCalc.CalculateSatPressure(dewPointInSI, satTempInSI, chamberPressureInSI);

            // Only a pressure above 95 % of chamber pressure is sent. Example: at 100000 Pa
            // chamber pressure, 120000 Pa is sent and 90000 Pa is not, so the generator keeps its
            // previous saturation pressure.
            if (newSatPressInSI > chamberPressureInSI * 0.95)
            {
                SetSaturationPressure(newSatPressInSI);
            }
        }

        /// <summary>
        /// Converts a frost point in machine units to SI using the "SetPtFrostPoint" channel's
        /// unit. Like SetDewPoint, it needs a non-null argument or cached value.
        /// </summary>
        public void SetFrostPoint(double? frostPointInUnitMachine = null)
        {
            _frostPointInUnitMachine = frostPointInUnitMachine ?? _frostPointInUnitMachine;
            Physics.UnitE unitMachine = _data.Channels.FirstOrDefault(c => c.Key == "SetPtFrostPoint").UnitMachine;
            double tempSollInSI = Physics.UnitMan.Instance.ToSI((double)_frostPointInUnitMachine, unitMachine);

            SetFrostPointInSI((double)tempSollInSI);
        }

        /// <summary>
        /// Mirror image of SetDewPointInSI. It sets frost point mode, stores the frost point and a
        /// derived dew point, and sends a saturation pressure only above 95 % of chamber pressure.
        /// </summary>
        public void SetFrostPointInSI(double frostPointInSI)
        {
            _controlMode = VirtualPrimaryCalibHighRHModes.ControlModeFP;

            double satTempInSI = _data.GetValueInUnitSI("SetPtSatTemp");
            double satPresInSI = _data.GetValueInUnitSI(TS2500Key.ActualSatPress.ToString());
            double chamberPressureInSI = _data.GetValueInUnitSI(TS2500Key.ActualChamberPress.ToString());

            // Below -900 the frost point is computed from the actual saturation pressure and
            // replaces the argument.
            if (frostPointInSI < -900)
            {
                frostPointInSI = HumidityCalc.CalculateFP(satTempInSI, _data.GetValueInUnitSI(TS2500Key.ActualSatPress.ToString()), chamberPressureInSI);

                _data.SetValueInUnitSI("SetPtFrostPoint", frostPointInSI);
            }
            else
            {
                _data.SetValueInUnitSI("SetPtFrostPoint", frostPointInSI);
            }

            double dewValue = frostPointInSI;

            // Below 0 the dew point is derived from the ice vapour pressure at the frost point
            // (Celsius + 273.15). At 0 or above it equals the frost point. The saturation pressure
            // is then computed from this dew point.
            if (dewValue < 0)
            {
                dewValue = HumidityCalc.DP(HumidityCalc.SaturationVaporPressureOverIce(frostPointInSI + 273.15)) - 273.15;
            }

            _data.SetValueInUnitSI("SetPtDewPoint", dewValue);

            double spVal = HumidityCalc.CalculateSatPressure(dewValue, satTempInSI, chamberPressureInSI);

            // The 95 % check uses the computed spVal, as in the dew point path.
            if (spVal > chamberPressureInSI * 0.95)
            {
                SetSaturationPressure(spVal);
            }
        }

        /// <summary>
        /// Converts an SI saturation pressure to the machine unit of the SetPtSatPress channel,
        /// rounds it to five decimals and sends "PS=". The mode and the _satPressInUnitMachine
        /// cache are left unchanged.
        /// </summary>
        public void SetSaturationPressure(double valueInSI)
        {
            // An infinite result of the pressure calculation is dropped and nothing is sent. NaN
            // is not caught by this check.
            if (double.IsInfinity(valueInSI))
            {
                return;
            }

            Physics.UnitE unitMachine = _data.Channels.FirstOrDefault(c => c.Key == TS2500Key.SetPtSatPress.ToString()).UnitMachine;
            // Rounding happens before the value is stored and formatted, so the local copy and the
            // telegram always agree. Example: 1.2345678 in the machine unit becomes 1.23457.
            double newSatPressureInUnitMachine = Math.Round(Physics.UnitMan.Instance.FromSI(valueInSI, unitMachine), 5);
            string cmdString = Convert.ToString(newSatPressureInUnitMachine, CultureInfo.CreateSpecificCulture("en-US"));

            if (string.IsNullOrEmpty(cmdString))
            {
                MessageBox.Show(cmdString);
            }

            lock (_lockObject)
            {
                // Updated before the telegram is sent, so it holds the new value even when the
                // exchange fails.
                SetPtSatPressInUnitMachineLocal = newSatPressureInUnitMachine;

                string telegramResult = SerialPort.WriteAndRead("PS=" + Convert.ToString(newSatPressureInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnNullString);
                if (telegramResult == default)
                {
                    string errorCode = SerialPort.WriteAndRead("?ER", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty);
                    Logger.Error("Set saturator pressure (\"PS\") communication problem (TS2500 error code: " + errorCode + ")");
                }
            }
        }

        #endregion

        #region Profiler functions

        protected override void Profiler_RegisterProperties()
        {
            
        }

        /// <summary>
        /// Reads the Status property of the step's record through GetProperties with the listed
        /// keys. No value is sent to the generator here, and the method returns true for every step
        /// that gets past that read.
        /// </summary>
        public override bool Profiler_NotificationReceived(lib.PropertyCollection.Record<PropertyWithLanguage<PropertyKeysE>> setPoint, int index, Step step)
        {
            List<Enum> newKeys = new List<Enum>
            {
                PropertyKeysE.ControlMode,
                PropertyKeysE.ControlValue,
                PropertyKeysE.SatTemperature,
                PropertyKeysE.Flow,
                PropertyKeysE.Status,
            };

            // The key list must contain Status, because the dictionary this call returns is
            // indexed by that key.
            StatusE status = (StatusE)step.Record.GetProperties(newKeys)[PropertyKeysE.Status].Value;

            return true;
        }

        #endregion

        /// <summary>
        /// Builds the menu tree handed to AddContentMenu. Items whose beta feature is off are
        /// greyed out when ShowFullMenuTree is set and hidden otherwise.
        /// </summary>
        private TreeNode<NaviItemBase> CreateTree()
        {
            NaviItemBase.ActivationE disabled = NaviItemBase.ActivationE.Disabled;
            NaviItemBase.ActivationE enabled = NaviItemBase.ActivationE.Enabled;
            NaviItemBase.ActivationE hidden = NaviItemBase.ActivationE.Hidden;

            // allMenus chooses between Disabled and Hidden. It never gives Enabled, so an item
            // that uses it alone can never be clicked.
            NaviItemBase.ActivationE allMenus = Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree ? disabled : hidden;

            TreeNode<NaviItemBase> root = new TreeNode<NaviItemBase>(new NaviItem("root", enabled));

            TreeNode<NaviItemBase> node1 = root.AddChild(new NaviItem("Session", enabled));
            node1.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, enabled));
            node1.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, enabled));
            node1.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, enabled));

            // The Data node and its average/stddev submenu are enabled only with
            // EnableAverageAndStdDevClearing; "Select references" under it is always created as
            // enabled.
            TreeNode<NaviItemBase> node2 = root.AddChild(new NaviItem("Data", Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? enabled : allMenus));
            {
                TreeNode<NaviItemBase> nodeStdDev = node2.AddChild(new NaviItem("Average and stddev", Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? enabled : allMenus));
                nodeStdDev.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, enabled));
                {
                    nodeStdDev.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, enabled));
                    nodeStdDev.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, enabled));
                    nodeStdDev.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, enabled));
                    nodeStdDev.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, enabled));
                    nodeStdDev.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, enabled));
                    nodeStdDev.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, enabled));
                }

                node2.AddChild(new NaviItem("Select references", NaviItem.ReasonE.OnSetReferences, enabled));
            }

            TreeNode<NaviItemBase> node3 = root.AddChild(new NaviItem("Settings", enabled));
            {
                // "Common" always uses allMenus, so it is never clickable.
                node3.AddChild(new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon, allMenus));

                TreeNode<NaviItemBase> node3_1 = node3.AddChild(new NaviItem("Units", enabled));
                {
                    TreeNode<NaviItemBase> node3_1_1 = node3_1.AddChild(new NaviItem("Pressure", enabled));
                    node3_1_1.AddChild(new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInPascal));
                    node3_1_1.AddChild(new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInHectoPascal));
                    node3_1_1.AddChild(new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInMilliBar));
                    node3_1_1.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInBar));
                    node3_1_1.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInPsia));

                    TreeNode<NaviItemBase> node3_1_2 = node3_1.AddChild(new NaviItem("Flow", enabled));
                    node3_1_2.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.FlowInLitersPerMinute));
                    node3_1_2.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.FlowInLitersPerHour));

                    TreeNode<NaviItemBase> node3_1_3 = node3_1.AddChild(new NaviItem("Temperature", enabled));
                    node3_1_3.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInCelsius));
                    node3_1_3.AddChild(new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInKelvin));
                    node3_1_3.AddChild(new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInFahrenheit));

                    TreeNode<NaviItemBase> node3_1_4 = node3_1.AddChild(new NaviItem("Absolute humidity", enabled));
                    node3_1_4.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInGrammPerMeters3));
                    node3_1_4.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInGrammPerMeters3));
                    node3_1_4.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));
                }

                // Each language item passes its name as the item's data.
                TreeNode<NaviItemBase> node3_2 = node3.AddChild(new NaviItem("Language", Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport ? enabled : allMenus));
                {
                    node3_2.AddChild(new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, enabled, "Development"));
                    node3_2.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, enabled, "English"));
                    node3_2.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, enabled, "German"));
                    node3_2.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, enabled, "French"));
                }
            }

            TreeNode<NaviItemBase> node4 = root.AddChild(new NaviItem("Tools", enabled));
            {
                node4.AddChild(new NaviItem("Profiler", NaviItem.ReasonE.OnOpenProfiler, enabled));
                node4.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, enabled));
            }

            TreeNode<NaviItemBase> node5 = root.AddChild(new NaviItem("About", enabled));
            node5.AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp, enabled));

            return root;
        }

        /// <summary>
        /// Handles three menu reasons: help, reference selection and opening the profiler. Every
        /// other reason is ignored here.
        /// </summary>
        private void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
        {
            switch (reason)
            {
                case NaviItem.ReasonE.OnHelp:
                    // Shows a fixed help text. It states that changing the control mode alone does
                    // not send a value, and it explains the three status colours.
                    MessageBox.Show("Important notes\r\n- A setpoint is sent to the TS2500 after changing a value (changing the mode does not send a value automatically)\r\n- Use the refresh button to reload the setpoints from the TS2500\r\n- Colors\r\n  Green: Value synchronized\r\n  Yellow: Control mode not synchronized or value setting in progress\r\n  Red: Value setting in progress or value not synchronized\r\n\r\nIf the Gecko software is connected to the TS2500 it is no longer possible to change setpoints by the TS2500 user interface because the values are overwritten by the Gecko software!", "TS2500 help", MessageBoxButton.OK, MessageBoxImage.Information);
                    break;

                case NaviItem.ReasonE.OnSetReferences:
                    SelectReferences();
                    break;

                case NaviItem.ReasonE.OnOpenProfiler:
                    OpenProfiler();
                    break;
            }
        }

        /// <summary>
        /// Opens the instrument settings in a modal dialog with the channel titles hidden. Only a
        /// result of true rebuilds the data view key list and saves the settings; false or null
        /// changes nothing here.
        /// </summary>
        public void SelectReferences()
        {
            VMBasicInstrumentSettings settingsVM = new VMBasicInstrumentSettings(Settings);

            settingsVM.ShowChannelsTitle = false;

            VBasicInstrumentSettings settingsView = new VBasicInstrumentSettings(settingsVM);
            settingsView.ShowDialog();

            if (settingsView.DialogResult == true)
            {
                // The key list is refreshed before saving, so the view matches the new references
                // at once.
                DV.UpdateKeyList();

                Settings.Save(true);
            }
        }

        /// <summary>
        /// Opens the profiler window without blocking. It is given this reader, the shared PData
        /// and SetupColumnsDictionary as the callback that fills its grid columns.
        /// </summary>
        private void OpenProfiler()
        {
            ProfilerNew.VProfiler profilerView = new ProfilerNew.VProfiler(new ProfilerNew.VMProfiler(this, PData, SetupColumnsDictionary));

            profilerView.Show();
        }

        /// <summary>
        /// Fills the column collections for edit mode and running mode. Both keys must be in the
        /// dictionary or the indexer throws KeyNotFoundException. The minute and second columns
        /// depend on the profiler workflow flags, and the extra example columns depend on
        /// EnableExampleCode.
        /// </summary>
        public void SetupColumnsDictionary(Dictionary<ProfilerNew.VMProfiler.DataGridColumnsE, ObservableCollection<DataGridColumn>> dictionary)
        {
            ObservableCollection<DataGridColumn> dataGridEditModeColumns = dictionary[ProfilerNew.VMProfiler.DataGridColumnsE.ColumnsInEditMode];

            dataGridEditModeColumns.Add(ColumnCreator.CreateTextColumns(2, PropertyKeysE.DurationInHours.ToString(), default));

            // Minute and second columns can be enabled separately; the hours column is always
            // added.
            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
            {
                dataGridEditModeColumns.Add(ColumnCreator.CreateTextColumns(3, PropertyKeysE.DurationInMin.ToString(), default));
            }
            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
            {
                dataGridEditModeColumns.Add(ColumnCreator.CreateTextColumns(4, PropertyKeysE.DurationInSec.ToString(), default));
            }

            dataGridEditModeColumns.Add(ColumnCreator.CreateTextColumns(8, PropertyKeysE.ControlValue.ToString(), default)); 
            dataGridEditModeColumns.Add(ColumnCreator.CreateTextColumns(9, PropertyKeysE.SatTemperature.ToString(), default));
            dataGridEditModeColumns.Add(ColumnCreator.CreateTextColumns(10, PropertyKeysE.Flow.ToString(), default));

            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                dataGridEditModeColumns.Add(ColumnCreator.CreateTextColumns(11, "AddReadOnlyText2", new ReadOnlyTextConverter(), default, true));
            }

            // Running mode adds a start column and a "StatusString" column. It gets a status combo
            // box only when example code is enabled.
            ObservableCollection<DataGridColumn> dataGridRunningModeColumns = dictionary[ProfilerNew.VMProfiler.DataGridColumnsE.ColumnsInRunningMode];

            dataGridRunningModeColumns.Add(ColumnCreator.CreateTextColumns(1, PropertyKeysE.Start.ToString(), default));
            dataGridRunningModeColumns.Add(ColumnCreator.CreateTextColumns(2, PropertyKeysE.DurationInHours.ToString(), default));

            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
            {
                dataGridRunningModeColumns.Add(ColumnCreator.CreateTextColumns(3, PropertyKeysE.DurationInMin.ToString(), default));
            }
            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
            {
                dataGridRunningModeColumns.Add(ColumnCreator.CreateTextColumns(4, PropertyKeysE.DurationInSec.ToString(), default));
            }

            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                dataGridRunningModeColumns.Add(ColumnCreator.CreateComboboxColumns(5, PropertyKeysE.Status.ToString(), typeof(StatusE)));
            }

            dataGridRunningModeColumns.Add(ColumnCreator.CreateTextColumns(6, "StatusString", default));
            dataGridRunningModeColumns.Add(ColumnCreator.CreateTextColumns(8, PropertyKeysE.ControlValue.ToString(), default));
            dataGridRunningModeColumns.Add(ColumnCreator.CreateTextColumns(9, PropertyKeysE.SatTemperature.ToString(), default));
            dataGridRunningModeColumns.Add(ColumnCreator.CreateTextColumns(10, PropertyKeysE.Flow.ToString(), default));

            // The same EnableExampleCode flag also adds a read-only text column to running mode,
            // as in edit mode.
            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                dataGridRunningModeColumns.Add(ColumnCreator.CreateTextColumns(10, "AddReadOnlyText2", new ReadOnlyTextConverter(), default, true));
            }
        }
    }
}
