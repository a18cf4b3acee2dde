/*
 * Drives a curve-generating instrument over a serial link by sending plain "name=value" text
 * commands. Ten generator parameters (three random offset/deviation pairs and four sine
 * parameters) each live in two places: a constant channel holding the wanted value and a
 * remote-access set-point channel holding the last value sent. The nested SetPoint class and
 * DoAdditionalWork both compare these two copies and write a command only when they differ, and
 * both hold the port lock while they write. Profiler steps supply saturation temperature, flow and
 * a control-mode-dependent set point, whose property setters send their commands at once.
 * Instances are built only through CreateObject, because the constructor is private.
 */
using System;
using System.Collections.Generic;
using DRASATIX.WPF.Tools;
using DRASATIX.WPF.Tools.Communication;
using DRASATIX.WPF.Tools.Physics;
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Scripting;
using EldeTra.MVVM.Profiler;
using EldeTra.lib;
using Record = EldeTra.lib.PropertyCollection.Record<EldeTra.lib.PropertyWithLanguage<EldeTra.MVVM.Profiler.PropertyKeysE>>;

namespace EldeTra.MVVM.CurveGenerator
{
    /// <summary>
    /// Instrument reader for the curve generator, built on the profiler-capable base reader so that
    /// profiler steps can push set points into it.
    /// </summary>
    public class MCurveGeneratorReader : MBasicInstrumentReaderWithProfiler
    {
        /// <summary>
        /// Control modes selectable per profiler step. CurveGeneratorControlModeToAbbr maps each
        /// mode to the text stored in profiler records, and AbbrToCurveGeneratorControlMode maps
        /// that text back.
        /// </summary>
        public enum CurveGeneratorControlModes
        {
            ControlModeDP,
            ControlModeFP,
            ControlModeRH1,
            ControlModeRH2,
            ControlModeRH3,
        }

        /// <summary>
        /// When true, the profiler description lists only DP, FP and RH1 as modes. Because the
        /// field is static, its value is shared by every reader instance.
        /// </summary>
        private static bool _isG1 = false;

        /// <summary>
        /// Current control mode. It selects which command ControlSetPtUser sends, and it starts as
        /// ControlModeDP, the enum's default value, until a profiler step assigns it.
        /// </summary>
        private CurveGeneratorControlModes _CurveGeneratorControlMode;
        /// <summary>
        /// The constructor sets these three user set points to double.MinValue, which serves as a
        /// "no value yet" marker; ControlSetPtUser checks for it before writing.
        /// </summary>
        private double _userSetptSatTemperature;
        private double _userSetptFlowrate;
        private double _userSetptControl;

        /// <summary>
        /// Registers one SetPoint per generator parameter on the SetPoints collection. Each key
        /// must match a data channel created in the constructor and a case in SetPoint.Get and
        /// SetPoint.Set, or that set point reads the sentinel and refuses writes.
        /// </summary>
        public override void RegisterSetPoints(Dictionary<string, ISetPt> setPoints)
        {
            SetPoints.Add("Random1OffsetSet",   new SetPoint("Random1OffsetSet", this));
            SetPoints.Add("Random1DeviationSet", new SetPoint("Random1DeviationSet", this));
            SetPoints.Add("Random2OffsetSet",   new SetPoint("Random2OffsetSet", this));
            SetPoints.Add("Random2DeviationSet", new SetPoint("Random2DeviationSet", this));
            SetPoints.Add("Random3OffsetSet",   new SetPoint("Random3OffsetSet", this));
            SetPoints.Add("Random3DeviationSet", new SetPoint("Random3DeviationSet", this));
            SetPoints.Add("SinusAmplitudeSet",  new SetPoint("SinusAmplitudeSet", this));
            SetPoints.Add("SinusPeriodSet",     new SetPoint("SinusPeriodSet", this));
            SetPoints.Add("SinusXOffsetSet",    new SetPoint("SinusXOffsetSet", this));
            SetPoints.Add("SinusYOffsetSet",    new SetPoint("SinusYOffsetSet", this));
        }

        /// <summary>
        /// Set-point adapter bound to a single key. It reads the matching data channel and, on
        /// write, updates the constant, the device and the channel together.
        /// </summary>
        public class SetPoint : MBasicInstrumentReader.AbstractSetPoint
        {
            /// <summary>
            /// Owning reader, used for its data channels, its constants and its serial port.
            /// </summary>
            private MCurveGeneratorReader _reader;

            public SetPoint(string key, MCurveGeneratorReader reader) : base(key)
            {
                this._reader = reader;
            }

            /// <summary>
            /// Returns the set-point channel value in the user unit for the known keys. Any other
            /// key falls through the switch and returns the sentinel -999.999.
            /// </summary>
            public override double Get()
            {
                // Sentinel returned when Key matches none of the cases.
                double value = -999.999;

                switch (Key)
                {
                    case "Random1OffsetSet":
                        value = _reader.Data.GetValueInUnitUser("Random1OffsetSet");
                        break;
                    case "Random1DeviationSet":
                        value = _reader.Data.GetValueInUnitUser("Random1DeviationSet");
                        break;
                    case "Random2OffsetSet":
                        value = _reader.Data.GetValueInUnitUser("Random2OffsetSet");
                        break;
                    case "Random2DeviationSet":
                        value = _reader.Data.GetValueInUnitUser("Random2DeviationSet");
                        break;
                    case "Random3OffsetSet":
                        value = _reader.Data.GetValueInUnitUser("Random3OffsetSet");
                        break;
                    case "Random3DeviationSet":
                        value= _reader.Data.GetValueInUnitUser("Random3DeviationSet");
                        break;
                    case "SinusAmplitudeSet":
                        value = _reader.Data.GetValueInUnitUser("SinusAmplitudeSet");
                        break;
                    case "SinusPeriodSet":
                        value = _reader.Data.GetValueInUnitUser("SinusPeriodSet");
                        break;
                    case "SinusXOffsetSet":
                        value = _reader.Data.GetValueInUnitUser("SinusXOffsetSet");
                        break;
                    case "SinusYOffsetSet":
                        value = _reader.Data.GetValueInUnitUser("SinusYOffsetSet");
                        break;
                }

                return value;
            }

            /// <summary>
            /// Convenience overload. The error text produced by the full overload is discarded
            /// here.
            /// </summary>
            public override bool Set(double value)
            {
                string error = "";
                return Set(value, ref error);
            }

            /// <summary>
            /// Holds the serial-port lock for the whole switch, so this write cannot interleave
            /// with the resync writes in DoAdditionalWork, which takes the same lock. The lock must
            /// be released on every path, and the switch contains no early return.
            /// </summary>
            public override bool Set(double value, ref string error)
            {
                // Stays true for every known key, even when the value matches and nothing is sent.
                // It becomes false only in the default case.
                bool valueWasSet = true;

                ((ICommunication)_reader.SerialPort).Lock("MCurveGeneratorReader.SetPoint:Set");
                {
                    // Each case follows the same three steps: update the constant, send the device
                    // command, then record the sent value in the set-point channel. Keeping the
                    // channel equal to the constant stops DoAdditionalWork from sending the same
                    // value again.
                    switch (Key)
                    {
                        case "Random1OffsetSet":
                            // Exact double comparison against the stored constant. With
                            // Random1Offset at its default 10.0, Set(10.0) sends nothing;
                            // Set(12.5) stores 12.5, writes "random1Offset=12.5" plus the
                            // terminator, and records 12.5 in the channel.
                            if ((double)_reader.GetConstant("Random1Offset").Value != value)
                            {
                                _reader.SetConstant("Random1Offset", value);
                                // InvariantCulture keeps a dot as the decimal separator, so 12.5
                                // is never sent as "12,5" under a comma-decimal culture.
                                _reader.SerialPort.Write("random1Offset=" + value.ToString(System.Globalization.CultureInfo.InvariantCulture) + _reader.ConcreteComm.Communication.TerminatorSend);
                                // The channel is written in the SI unit while Get reads in the
                                // user unit. For these dimensionless channels both units are the
                                // same.
                                _reader.Data.SetValueInUnitSI("Random1OffsetSet", value);
                            }
                            break;
                        case "Random1DeviationSet":
                            if ((double)_reader.GetConstant("Random1Deviation").Value != value)
                            {
                                _reader.SetConstant("Random1Deviation", value);
                                _reader.SerialPort.Write("random1Deviation=" + value.ToString(System.Globalization.CultureInfo.InvariantCulture) + _reader.ConcreteComm.Communication.TerminatorSend);
                                _reader.Data.SetValueInUnitSI("Random1DeviationSet", value);
                            }
                            break;
                        case "Random2OffsetSet":
                            if ((double)_reader.GetConstant("Random2Offset").Value != value)
                            {
                                _reader.SetConstant("Random2Offset", value);
                                _reader.SerialPort.Write("random2Offset=" + value.ToString(System.Globalization.CultureInfo.InvariantCulture) + _reader.ConcreteComm.Communication.TerminatorSend);
                                _reader.Data.SetValueInUnitSI("Random2OffsetSet", value);
                            }
                            break;
                        case "Random2DeviationSet":
                            if ((double)_reader.GetConstant("Random2Deviation").Value != value)
                            {
                                _reader.SetConstant("Random2Deviation", value);
                                _reader.SerialPort.Write("random2Deviation=" + value.ToString(System.Globalization.CultureInfo.InvariantCulture) + _reader.ConcreteComm.Communication.TerminatorSend);
                                _reader.Data.SetValueInUnitSI("Random2DeviationSet", value);
                            }
                            break;
                        case "Random3OffsetSet":
                            if ((double)_reader.GetConstant("Random3Offset").Value != value)
                            {
                                _reader.SetConstant("Random3Offset", value);
                                _reader.SerialPort.Write("random3Offset=" + value.ToString(System.Globalization.CultureInfo.InvariantCulture) + _reader.ConcreteComm.Communication.TerminatorSend);
                                _reader.Data.SetValueInUnitSI("Random3OffsetSet", value);
                            }
                            break;
                        case "Random3DeviationSet":
                            if ((double)_reader.GetConstant("Random3Deviation").Value != value)
                            {
                                _reader.SetConstant("Random3Deviation", value);
                                _reader.SerialPort.Write("random3Deviation=" + value.ToString(System.Globalization.CultureInfo.InvariantCulture) + _reader.ConcreteComm.Communication.TerminatorSend);
                                _reader.Data.SetValueInUnitSI("Random3DeviationSet", value);
                            }
                            break;
                        case "SinusAmplitudeSet":
                            if ((double)_reader.GetConstant("SinusAmplitude").Value != value)
                            {
                                // The sine amplitude follows the same compare, store, send and
                                // record steps as the random parameters.
                                _reader.SetConstant("SinusAmplitude", value);
                                _reader.SerialPort.Write("sinusAmplitude=" + value.ToString(System.Globalization.CultureInfo.InvariantCulture) + _reader.ConcreteComm.Communication.TerminatorSend);
                                _reader.Data.SetValueInUnitSI("SinusAmplitudeSet", value);
                            }
                            break;
                        case "SinusPeriodSet":
                            if ((double)_reader.GetConstant("SinusPeriod").Value != value)
                            {
                                _reader.SetConstant("SinusPeriod", value);
                                // The device command name for the period is "sinusPeriodInSec",
                                // which differs from the constant key "SinusPeriod"; both names
                                // must be kept as they are.
                                _reader.SerialPort.Write("sinusPeriodInSec=" + value.ToString(System.Globalization.CultureInfo.InvariantCulture) + _reader.ConcreteComm.Communication.TerminatorSend);
                                _reader.Data.SetValueInUnitSI("SinusPeriodSet", value);
                            }
                            break;
                        case "SinusXOffsetSet":
                            if ((double)_reader.GetConstant("SinusXOffset").Value != value)
                            {
                                _reader.SetConstant("SinusXOffset", value);
                                // The X offset, like the period, is sent in seconds through
                                // "sinusXOffsetInSec".
                                _reader.SerialPort.Write("sinusXOffsetInSec=" + value.ToString(System.Globalization.CultureInfo.InvariantCulture) + _reader.ConcreteComm.Communication.TerminatorSend);
                                _reader.Data.SetValueInUnitSI("SinusXOffsetSet", value);
                            }
                            break;
                        case "SinusYOffsetSet":
                            if ((double)_reader.GetConstant("SinusYOffset").Value != value)
                            {
                                _reader.SetConstant("SinusYOffset", value);
                                _reader.SerialPort.Write("sinusYOffset=" + value.ToString(System.Globalization.CultureInfo.InvariantCulture) + _reader.ConcreteComm.Communication.TerminatorSend);
                                _reader.Data.SetValueInUnitSI("SinusYOffsetSet", value);
                            }
                            break;
                        // Unknown keys change no state and send nothing. The lock is still
                        // released after the switch.
                        default:
                            valueWasSet = false;
                            break;
                    }
                }

                ((ICommunication)_reader.SerialPort).Unlock("MCurveGeneratorReader.SetPoint:Set");

                // Reports whether Key was recognised, not whether anything was written.
                return valueWasSet;
            }
        }

        /// <summary>
        /// Converts a mode to the abbreviation stored in profiler records. A value outside the
        /// enum, for example (CurveGeneratorControlModes)7, yields "Invalid".
        /// </summary>
        public string CurveGeneratorControlModeToAbbr(CurveGeneratorControlModes mode)
        {
            string TMPabbr = "Invalid";
            switch (mode)
            {
                case CurveGeneratorControlModes.ControlModeDP:
                    TMPabbr = "DP";
                    break;
                case CurveGeneratorControlModes.ControlModeFP:
                    TMPabbr = "FP";
                    break;
                case CurveGeneratorControlModes.ControlModeRH1:
                    TMPabbr = "RH1";
                    break;
                case CurveGeneratorControlModes.ControlModeRH2:
                    TMPabbr = "RH2";
                    break;
                case CurveGeneratorControlModes.ControlModeRH3:
                    TMPabbr = "RH3";
                    break;
                default:
                    break;
            }

            return TMPabbr;
        }

        /// <summary>
        /// Converts a stored abbreviation back to a mode. The match is exact and case-sensitive, so
        /// "rh1", an empty string or a null (which C# sends to default) all fall back to
        /// ControlModeDP.
        /// </summary>
        public CurveGeneratorControlModes AbbrToCurveGeneratorControlMode(string abbr)
        {
            CurveGeneratorControlModes TMPmode = CurveGeneratorControlModes.ControlModeDP;

            switch (abbr)
            {
                case "DP":
                    TMPmode = CurveGeneratorControlModes.ControlModeDP;
                    break;
                case "FP":
                    TMPmode = CurveGeneratorControlModes.ControlModeFP;
                    break;
                case "RH1":
                    TMPmode = CurveGeneratorControlModes.ControlModeRH1;
                    break;
                case "RH2":
                    TMPmode = CurveGeneratorControlModes.ControlModeRH2;
                    break;
                case "RH3":
                    TMPmode = CurveGeneratorControlModes.ControlModeRH3;
                    break;
                default:
                    break;
            }

            return TMPmode;
        }

        /// <summary>
        /// Factory that builds the reader and returns it only if it ends in the Ready state, so
        /// callers must handle a null result.
        /// </summary>
        public static MCurveGeneratorReader CreateObject(ConcreteCommunication iosp,
            MBasicInstrumentData data,
            bool debugMode,
            bool isG1)
        {
            // The constructor registers the constants, channels and UI content before the state
            // check below.
            MCurveGeneratorReader reader = new MCurveGeneratorReader(iosp,
                data, debugMode);

            // A reader still in Undefined after construction is promoted to Ready. Any other state
            // returns null, so callers must check for null.
            if (reader.State == MBasicInstrumentReader.StateE.Undefined)
            {
                reader.State = MBasicInstrumentReader.StateE.Ready;
            }

            if (reader.State != MBasicInstrumentReader.StateE.Ready)
            {
                return null;
            }

            return reader;
        }

        /// <summary>
        /// Passes three false flags to the base reader, then prepares the reader in this order:
        /// user set points, settings, constant defaults, set-point channels, measured channels and
        /// finally the configuration view.
        /// </summary>
        private MCurveGeneratorReader(ConcreteCommunication iosp,
            MBasicInstrumentData data,
            bool debugMode) :
            base(iosp, data, debugMode, false, false, false)
        {
            // double.MinValue marks the user set points as unset, so ControlSetPtUser sends
            // nothing until a real value arrives.
            _userSetptControl = double.MinValue;
            _userSetptFlowrate = double.MinValue;
            _userSetptSatTemperature = double.MinValue;

            //------------------------------------------
            //configuration
            //------------------------------------------
            Settings = new MBasicInstrumentSettings(null);

            // Default values for the ten generator constants. SetPoint.Set and DoAdditionalWork
            // compare against these, and the set-point channels start separately, so at the first
            // DoAdditionalWork call any sine default that differs from its channel is sent.
            AddConstantChannel("Random1Offset",       "-", 10.0);
            AddConstantChannel("Random1Deviation",    "-", 1.0);
            AddConstantChannel("Random2Offset",       "-", 10.0);
            AddConstantChannel("Random2Deviation",    "-", 1.0);
            AddConstantChannel("Random3Offset",       "-", 10.0);
            AddConstantChannel("Random3Deviation",    "-", 1.0);

            AddConstantChannel("SinusAmplitude",      "-", 2.5);
            // Period and X offset use the unit label "S", matching the seconds-based time channels
            // created below.
            AddConstantChannel("SinusPeriod",         "S", 10.0);
            AddConstantChannel("SinusXOffset",        "S", 0.0);
            AddConstantChannel("SinusYOffset",        "-", 1.5);

            string key;

            // Set Point

            key = "Random1OffsetSet";
            // Remote-access set-point channels, one per SetPoint key. They hold the last value
            // written to the device and are the comparison target for the constants.
            this.Data.Channels.Add(new EldeTra.MVVM.Basic.MBasicInstrumentChannel(key, new EldeTra.MVVM.Basic.OwnerInfo((EldeTra.MVVM.Basic.MBasicInstrumentReader) this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor, EldeTra.MVVM.Basic.MBasicInstrumentChannel.TypeE.SetPointWithRemoteAccess));
            key = "Random1DeviationSet";
            this.Data.Channels.Add(new EldeTra.MVVM.Basic.MBasicInstrumentChannel(key, new EldeTra.MVVM.Basic.OwnerInfo((EldeTra.MVVM.Basic.MBasicInstrumentReader) this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor, EldeTra.MVVM.Basic.MBasicInstrumentChannel.TypeE.SetPointWithRemoteAccess));
            key = "Random2OffsetSet";
            this.Data.Channels.Add(new EldeTra.MVVM.Basic.MBasicInstrumentChannel(key, new EldeTra.MVVM.Basic.OwnerInfo((EldeTra.MVVM.Basic.MBasicInstrumentReader) this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor, EldeTra.MVVM.Basic.MBasicInstrumentChannel.TypeE.SetPointWithRemoteAccess));
            key = "Random2DeviationSet";
            this.Data.Channels.Add(new EldeTra.MVVM.Basic.MBasicInstrumentChannel(key, new EldeTra.MVVM.Basic.OwnerInfo((EldeTra.MVVM.Basic.MBasicInstrumentReader) this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor, EldeTra.MVVM.Basic.MBasicInstrumentChannel.TypeE.SetPointWithRemoteAccess));
            key = "Random3OffsetSet";
            this.Data.Channels.Add(new EldeTra.MVVM.Basic.MBasicInstrumentChannel(key, new EldeTra.MVVM.Basic.OwnerInfo((EldeTra.MVVM.Basic.MBasicInstrumentReader) this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor, EldeTra.MVVM.Basic.MBasicInstrumentChannel.TypeE.SetPointWithRemoteAccess));
            key = "Random3DeviationSet";
            this.Data.Channels.Add(new EldeTra.MVVM.Basic.MBasicInstrumentChannel(key, new EldeTra.MVVM.Basic.OwnerInfo((EldeTra.MVVM.Basic.MBasicInstrumentReader) this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor, EldeTra.MVVM.Basic.MBasicInstrumentChannel.TypeE.SetPointWithRemoteAccess));
            key = "SinusAmplitudeSet";
            this.Data.Channels.Add(new EldeTra.MVVM.Basic.MBasicInstrumentChannel(key, new EldeTra.MVVM.Basic.OwnerInfo((EldeTra.MVVM.Basic.MBasicInstrumentReader) this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor, EldeTra.MVVM.Basic.MBasicInstrumentChannel.TypeE.SetPointWithRemoteAccess));
            key = "SinusPeriodSet";
            // Period and X offset are time channels in seconds for both units, while the other set
            // points are dimensionless.
            this.Data.Channels.Add(new EldeTra.MVVM.Basic.MBasicInstrumentChannel(key, new EldeTra.MVVM.Basic.OwnerInfo((EldeTra.MVVM.Basic.MBasicInstrumentReader) this), Physics.CategoryE.Time, Physics.UnitE.TimeInSeconds, Physics.UnitE.TimeInSeconds, EldeTra.MVVM.Basic.MBasicInstrumentChannel.TypeE.SetPointWithRemoteAccess));
            key = "SinusXOffsetSet";
            this.Data.Channels.Add(new EldeTra.MVVM.Basic.MBasicInstrumentChannel(key, new EldeTra.MVVM.Basic.OwnerInfo((EldeTra.MVVM.Basic.MBasicInstrumentReader) this), Physics.CategoryE.Time, Physics.UnitE.TimeInSeconds, Physics.UnitE.TimeInSeconds, EldeTra.MVVM.Basic.MBasicInstrumentChannel.TypeE.SetPointWithRemoteAccess));
            key = "SinusYOffsetSet";
            this.Data.Channels.Add(new EldeTra.MVVM.Basic.MBasicInstrumentChannel(key, new EldeTra.MVVM.Basic.OwnerInfo((EldeTra.MVVM.Basic.MBasicInstrumentReader) this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor, EldeTra.MVVM.Basic.MBasicInstrumentChannel.TypeE.SetPointWithRemoteAccess));

            key = "RandomTempChannelPlus00";
            // Measured channels filled by DoAdditionalWork from the combination channel, each with
            // its own fixed offset.
            this.Data.Channels.Add(new EldeTra.MVVM.Basic.MBasicInstrumentChannel(key, new EldeTra.MVVM.Basic.OwnerInfo((EldeTra.MVVM.Basic.MBasicInstrumentReader) this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor, new bool?(false), "", 1.0, EldeTra.MVVM.Basic.MBasicInstrumentChannel.TypeE.MeasuredValue));
            key = "RandomTempChannelPlus10";
            this.Data.Channels.Add(new EldeTra.MVVM.Basic.MBasicInstrumentChannel(key, new EldeTra.MVVM.Basic.OwnerInfo((EldeTra.MVVM.Basic.MBasicInstrumentReader) this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor, new bool?(false), "", 1.0, EldeTra.MVVM.Basic.MBasicInstrumentChannel.TypeE.MeasuredValue));
            key = "RandomTempChannelPlus20";
            this.Data.Channels.Add(new EldeTra.MVVM.Basic.MBasicInstrumentChannel(key, new EldeTra.MVVM.Basic.OwnerInfo((EldeTra.MVVM.Basic.MBasicInstrumentReader) this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor, new bool?(false), "", 1.0, EldeTra.MVVM.Basic.MBasicInstrumentChannel.TypeE.MeasuredValue));

            // Adds the configuration view to section 3 of the instrument view, passing this reader
            // so the view can act on it.
            UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentConfigurationView(this.UC, this));
        }

        /// <summary>
        /// Plain accessor. Assign it before ControlSetPtUser, because that setter picks its command
        /// from this mode.
        /// </summary>
        public CurveGeneratorControlModes CurveGeneratorControlMode
        {
            get { return _CurveGeneratorControlMode; }
            set { _CurveGeneratorControlMode = value; }
        }

        /// <summary>
        /// Every assignment sends "tsset=" at once, even if the value is unchanged, and there is no
        /// double.MinValue check here. For example, 25.0 is sent as "tsset=25".
        /// </summary>
        public double SatTemperatureSetPtUser
        {
            get { return _userSetptSatTemperature; }
            set
            {
                _userSetptSatTemperature = value;
                WriteToSerialPort("tsset=" + _userSetptSatTemperature.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Every assignment sends "flowset=" immediately, with the same behaviour as the saturation
        /// temperature setter.
        /// </summary>
        public double FlowSetPtUser
        {
            get { return _userSetptFlowrate; }
            set
            {
                _userSetptFlowrate = value;
                WriteToSerialPort("flowset=" + _userSetptFlowrate.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// The value is stored first and sent only if it is not the double.MinValue marker. The
        /// command prefix depends on the current mode, for example 5.5 in ControlModeRH2 sends
        /// "rh2set=5.5".
        /// </summary>
        public double ControlSetPtUser
        {
            get { return _userSetptControl; }
            set
            {
                _userSetptControl = value;
                // Assigning double.MinValue clears the set point without contacting the device.
                if(_userSetptControl.CompareTo(double.MinValue) == 0)
                {
                    return;
                }

                // A mode outside the enum sends nothing, although the value is still stored.
                switch (this.CurveGeneratorControlMode)
                {
                    case CurveGeneratorControlModes.ControlModeDP:
                        WriteToSerialPort("dpset=" + _userSetptControl.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        break;
                    case CurveGeneratorControlModes.ControlModeFP:
                        WriteToSerialPort("fpset=" + _userSetptControl.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        break;
                    case CurveGeneratorControlModes.ControlModeRH1:
                        WriteToSerialPort("rh1set=" + _userSetptControl.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        break;
                    case CurveGeneratorControlModes.ControlModeRH2:
                        WriteToSerialPort("rh2set=" + _userSetptControl.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        break;
                    case CurveGeneratorControlModes.ControlModeRH3:
                        WriteToSerialPort("rh3set=" + _userSetptControl.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Runs two tasks on each call: it derives the three offset channels, then resends any sine
        /// constant that no longer matches its set-point channel. Only the four sine parameters are
        /// resynced here; the random parameters are sent only through SetPoint.Set.
        /// </summary>
        protected override void DoAdditionalWork()
        {
            {
                double valueTemperatureStable;

                // The combination channel is named through InstrumentCurveGeneratorKey and is the
                // base value for the derived channels.
                valueTemperatureStable = Data.GetValueInUnitSI(InstrumentCurveGeneratorKey.Combination.ToString());
                // Adds fixed offsets of 0, 10 and 20. A combination value of 21.3 gives 21.3, 31.3
                // and 41.3.
                Data.SetValueInUnitSI("RandomTempChannelPlus00", valueTemperatureStable + 0);
                Data.SetValueInUnitSI("RandomTempChannelPlus10", valueTemperatureStable + 10);
                Data.SetValueInUnitSI("RandomTempChannelPlus20", valueTemperatureStable + 20);
            }

            ((ICommunication)SerialPort).Lock("MCurveGeneratorReader:DoAdditionalWork");
            {
                // This block runs under the port lock. It picks up constants changed outside
                // SetPoint.Set, sends them, and records them so the same value is not resent on
                // the next call.
                double tempSetPt;

                // For example, with the amplitude constant set to 3.0 and the channel at 2.5,
                // "sinusAmplitude=3" is sent and the channel becomes 3.0. On the next call the
                // values match and nothing is written.
                tempSetPt = (double)GetConstant("SinusAmplitude").Value;
                if (tempSetPt != Data.GetValueInUnitSI("SinusAmplitudeSet"))
                {
                    SerialPort.Write("sinusAmplitude=" + tempSetPt.ToString(System.Globalization.CultureInfo.InvariantCulture) + ConcreteComm.Communication.TerminatorSend);
                    Data.SetValueInUnitSI("SinusAmplitudeSet", tempSetPt);
                }

                // The period uses the "sinusPeriodInSec" command, the same name that SetPoint.Set
                // uses.
                tempSetPt = (double)GetConstant("SinusPeriod").Value;
                if (tempSetPt != Data.GetValueInUnitSI("SinusPeriodSet"))
                {
                    SerialPort.Write("sinusPeriodInSec=" + tempSetPt.ToString(System.Globalization.CultureInfo.InvariantCulture) + ConcreteComm.Communication.TerminatorSend);
                    Data.SetValueInUnitSI("SinusPeriodSet", tempSetPt);
                }

                tempSetPt = (double)GetConstant("SinusXOffset").Value;
                if (tempSetPt != Data.GetValueInUnitSI("SinusXOffsetSet"))
                {
                    SerialPort.Write("sinusXOffsetInSec=" + tempSetPt.ToString(System.Globalization.CultureInfo.InvariantCulture) + ConcreteComm.Communication.TerminatorSend);
                    Data.SetValueInUnitSI("SinusXOffsetSet", tempSetPt);
                }

                tempSetPt = (double)GetConstant("SinusYOffset").Value;
                if (tempSetPt != Data.GetValueInUnitSI("SinusYOffsetSet"))
                {
                    SerialPort.Write("sinusYOffset=" + tempSetPt.ToString(System.Globalization.CultureInfo.InvariantCulture) + ConcreteComm.Communication.TerminatorSend);
                    Data.SetValueInUnitSI("SinusYOffsetSet", tempSetPt);
                }
            }
            ((ICommunication)SerialPort).Unlock("MCurveGeneratorReader:DoAdditionalWork");
        }

        /// <summary>
        /// Sends "run=1" through WriteToSerialPort, which takes no explicit terminator here, unlike
        /// the direct SerialPort.Write calls.
        /// </summary>
        internal void StartGenerator()
        {
            WriteToSerialPort("run=1");
        }

        /// <summary>
        /// Sends "run=0", the counterpart of StartGenerator.
        /// </summary>
        internal void StopGenerator()
        {
            WriteToSerialPort("run=0");
        }

        #region profiler region

        /// <summary>
        /// Defines the columns of a profiler record, each with a label, a default text and a
        /// parameter slot. Control mode defaults to "DP", and the description text lists the modes
        /// that are allowed.
        /// </summary>
        protected override void Profiler_RegisterProperties()
        {
            this.TemplateRecord.AddProperty(new PropertyWithLanguage<PropertyKeysE>(PropertyKeysE.SatTemperature, "Label SatTemperature", "0.0", "AddParameter3"));
            this.TemplateRecord.AddProperty(new PropertyWithLanguage<PropertyKeysE>(PropertyKeysE.DewPoint,      "Label DewPoint/FrostPoint", "0.0", "AddParameter4"));
            this.TemplateRecord.AddProperty(new PropertyWithLanguage<PropertyKeysE>(PropertyKeysE.Humidity,      "Label Humidity",      "0.0", "AddParameter4"));
            this.TemplateRecord.AddProperty(new PropertyWithLanguage<PropertyKeysE>(PropertyKeysE.Flow,          "Label Flow",          "0.0", "AddParameter4"));
            this.TemplateRecord.AddProperty(new PropertyWithLanguage<PropertyKeysE>(PropertyKeysE.ControlMode,    "Control Mode", CurveGeneratorControlModeToAbbr(CurveGeneratorControlModes.ControlModeDP), "AddParameter4"));
            // The static _isG1 flag selects the shorter mode list.
            if (_isG1)
            {
                this.TemplateRecord.AddProperty(new PropertyWithLanguage<PropertyKeysE>(PropertyKeysE.Description, "Description", "ControlMode: DP, FP, RH1", "AddParameter4"));
            }
            else
            {
                this.TemplateRecord.AddProperty(new PropertyWithLanguage<PropertyKeysE>(PropertyKeysE.Description, "Description", "ControlMode: DP, FP, RH1, RH2, RH3", "AddParameter4"));
            }
        }

        /// <summary>
        /// Applies one profiler step. Saturation temperature and flow are sent first, then the mode
        /// is assigned, and only then the control set point, because ControlSetPtUser chooses its
        /// command from the mode. Always returns true.
        /// </summary>
        public override bool Profiler_NotificationReceived(Record setPoint, int index, Step step)
        {
            Record curSetPoint = setPoint;

            SatTemperatureSetPtUser = curSetPoint.GetDouble(PropertyKeysE.SatTemperature);
            FlowSetPtUser = curSetPoint.GetDouble(PropertyKeysE.Flow);

            // The raw value is read as an object and cast with "as", so a non-string value becomes
            // null and maps to ControlModeDP.
            object LocalVar = curSetPoint.GetValue(PropertyKeysE.ControlMode);
            CurveGeneratorControlMode = AbbrToCurveGeneratorControlMode(LocalVar as string);

            // Dew-point and frost-point modes take the DewPoint column. All three RH modes take
            // the Humidity column.
            if ((CurveGeneratorControlMode == CurveGeneratorControlModes.ControlModeDP) || (CurveGeneratorControlMode == CurveGeneratorControlModes.ControlModeFP))
            {
                ControlSetPtUser = curSetPoint.GetDouble(PropertyKeysE.DewPoint);
            }
            else
            {
                ControlSetPtUser = curSetPoint.GetDouble(PropertyKeysE.Humidity);
            }
            return true;
        }

        #endregion
    }
}
