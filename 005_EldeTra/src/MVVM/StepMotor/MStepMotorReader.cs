/*
 * Drives a serial-connected step motor as a measurement instrument and can regulate a flow or
 * pressure read from another instrument by moving the motor. The constructor probes the port,
 * picks the model, registers constant and data channels and loads a preset. After that,
 * DoAdditionalWork runs each cycle under _lock: it publishes preset values, reads the linked Flow
 * and Pressure channels and moves the motor in one of three ways: a manual position, a
 * proportional step computed here, or a PID controller that calls back into pvFunction, spFunction
 * and outFunction. Preset files, menu actions, profiler records and the SetPoint adapter all read
 * and write the shared PresetStepMotor object.
 */
using EldeTra.Configuration;
using EldeTra.DataView;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments.DRASATIX.StepMotor;
using EldeTra.MVVM.Instruments._Shared.Scripting;
using DRASATIX.WPF.Tools.Environment;
using DRASATIX.WPF.Tools.File;
using DRASATIX.WPF.Tools.Physics;
using NLog;
using PCLTools.Navigation;
using PIDLibrary;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using NaviItemBase = PCLTools.Navigation.NaviItemBase;

namespace EldeTra.MVVM.StepMotor
{
    public class MStepMotorReader : MBasicInstrumentReaderWithProfiler
    {
        /// <summary>
        /// Maps one string key onto one field of the reader's PresetStepMotor (or onto the
        /// ForceInitialization constant), so generic set-point code can read and write preset
        /// values as doubles. Flags come out as 1.0 or 0.0.
        /// </summary>
        public class SetPoint : MBasicInstrumentReader.AbstractSetPoint
        {
            private MStepMotorReader _reader;

            /// <summary>
            /// The key is stored unchanged and picks the branch in Get and Set. A key that matches
            /// no case still builds, but Get returns -999.999 and Set returns false.
            /// </summary>
            public SetPoint(string key, MStepMotorReader reader) : base(key.ToString())
            {
                _reader = reader;
            }

            public override double Get()
            {
                // -999.999 is what callers get for any key that no case below matches.
                double result = -999.999;

                switch (Key)
                {
                    case "ForceInitialization":
                        result = (double)_reader.GetConstant("ForceInitialization");
                        break;
                    case "SetPositionManually":
                        // The mode flags are derived from one enum field, so at most one of
                        // SetPositionManually, UsePIDController and UseCustomPIDController reads
                        // 1.0 at a time. UsePressure and UseFlow likewise share OP_ReferenceType.
                        result = (_reader.PresetStepMotor.OP_Mode == PresetInstrumentStepMotor.ModeE.ManuallyPosition) ? 1.0 : 0.0;
                        break;
                    case "PositionSet":
                        result = result = _reader.PresetStepMotor.OP_PositionSet;
                        break;
                    case "UsePressure":
                        result = (_reader.PresetStepMotor.OP_ReferenceType == PresetInstrumentStepMotor.ReferenceTypeE.Pressure) ? 1.0 : 0.0;
                        break;
                    case "PressureSet":
                        result = _reader.PresetStepMotor.OP_SetPointPressure;
                        break;
                    case "UseFlow":
                        result = (_reader.PresetStepMotor.OP_ReferenceType == PresetInstrumentStepMotor.ReferenceTypeE.Flow) ? 1.0 : 0.0;
                        break;
                    case "FlowSet":
                        result = _reader.PresetStepMotor.OP_SetPointFlow;
                        break;
                    case "UsePIDController":
                        result = (_reader.PresetStepMotor.OP_Mode == PresetInstrumentStepMotor.ModeE.PIDController) ? 1.0 : 0.0;
                        break;
                    case "UseCustomPIDController":
                        result = (_reader.PresetStepMotor.OP_Mode == PresetInstrumentStepMotor.ModeE.CustomPIDController) ? 1.0: 0.0;
                        break;
                    case "P":
                        result = _reader.PresetStepMotor.PID.OP_P;
                        break;
                    case "I":
                        result = _reader.PresetStepMotor.PID.OP_I;
                        break;
                    case "D":
                        result = _reader.PresetStepMotor.PID.OP_D;
                        break;
                    case "IMin":
                        result = _reader.PresetStepMotor.PID.OP_IMin;
                        break;
                    case "IMax":
                        result = _reader.PresetStepMotor.PID.OP_IMax;
                        break;
                    case "PvMin":
                        result = _reader.PresetStepMotor.PID.OP_PVMin;
                        break;
                    case "PvMax":
                        result = _reader.PresetStepMotor.PID.OP_PVMax;
                        break;
                    case "OutMin":
                        result = _reader.PresetStepMotor.PID.OP_OutMin;
                        break;
                    case "OutMax":
                        result = _reader.PresetStepMotor.PID.OP_OutMax;
                        break;
                    case "OutOffset":
                        result = _reader.PresetStepMotor.PID.OP_OutOffset;
                        break;
                    default:
                        break;
                }

                return result;
            }

            public override bool Set(double value)
            {
                // The error text is thrown away; only the success flag is passed back.
                string error = "";

                return Set(value, ref error);
            }

            public override bool Set(double value, ref string error)
            {
                // Stays true for every known key, even for flag keys whose value is too low to
                // change anything; only an unknown key makes it false.
                bool success = true;

                switch (Key)
                {
                    case "ForceInitialization":
                        // Writes the constant that DoAdditionalWork reads on its next cycle. Any
                        // value above zero triggers an initialization there, and the loop then
                        // resets the constant to 0.
                        _reader.SetConstant("ForceInitialization", value);
                        break;
                    case "SetPositionManually":
                        // Flags only act when the value is above 0.5. A value of 0.5 or below
                        // changes nothing, because the mode is one enum: to leave manual mode,
                        // select another mode with 1.0 instead.
                        if (value > 0.5)
                            _reader.PresetStepMotor.OP_Mode = PresetInstrumentStepMotor.ModeE.ManuallyPosition;
                        break;
                    case "PositionSet":
                        _reader.PresetStepMotor.OP_PositionSet = value;
                        break;
                    case "UsePressure":
                        // Setting UsePressure to 1.0 replaces a Flow reference type, and setting
                        // UseFlow replaces Pressure. Sending 0.0 to either leaves OP_ReferenceType
                        // unchanged.
                        if (value > 0.5)
                            _reader.PresetStepMotor.OP_ReferenceType = PresetInstrumentStepMotor.ReferenceTypeE.Pressure;
                        break;
                    case "PressureSet":
                        _reader.PresetStepMotor.OP_SetPointPressure = value;
                        break;
                    case "UseFlow":
                        if (value > 0.5)
                            _reader.PresetStepMotor.OP_ReferenceType = PresetInstrumentStepMotor.ReferenceTypeE.Flow;
                        break;
                    case "FlowSet":
                        _reader.PresetStepMotor.OP_SetPointFlow = value;
                        break;
                    case "UsePIDController":
                        if (value > 0.5)
                            _reader.PresetStepMotor.OP_Mode = PresetInstrumentStepMotor.ModeE.PIDController;
                        break;
                    case "UseCustomPIDController":
                        if (value > 0.5)
                            _reader.PresetStepMotor.OP_Mode = PresetInstrumentStepMotor.ModeE.CustomPIDController;
                        break;
                    case "P":
                        // PID gains and limits go into PresetStepMotor.PID. The same object
                        // becomes the controller's Model in LoadPreset(object) and when _pid is
                        // created, so the next PID cycle sees changes made here.
                        _reader.PresetStepMotor.PID.OP_P = value;
                        break;
                    case "I":
                        _reader.PresetStepMotor.PID.OP_I = value;
                        break;
                    case "D":
                        _reader.PresetStepMotor.PID.OP_D = value;
                        break;
                    case "IMin":
                        _reader.PresetStepMotor.PID.OP_IMin = value;
                        break;
                    case "IMax":
                        _reader.PresetStepMotor.PID.OP_IMax = value;
                        break;
                    case "PvMin":
                        _reader.PresetStepMotor.PID.OP_PVMin = value;
                        break;
                    case "PvMax":
                        _reader.PresetStepMotor.PID.OP_PVMax = value;
                        break;
                    case "OutMin":
                        _reader.PresetStepMotor.PID.OP_OutMin = value;
                        break;
                    case "OutMax":
                        _reader.PresetStepMotor.PID.OP_OutMax = value;
                        break;
                    case "OutOffset":
                        _reader.PresetStepMotor.PID.OP_OutOffset = value;
                        break;
                    default:
                        success = false;
                        break;
                }

                return success;
            }
        }

        /// <summary>
        /// Profiler control modes. The numbers are fixed, and each mode maps to an abbreviation and
        /// to a serial command prefix in ControlSetPtUser.
        /// </summary>
        public enum StepMotorControlModes
        {
            ControlModeDP = 0,
            ControlModeFP = 1,
            ControlModeRH1 = 2,
            ControlModeRH2 = 3,
            ControlModeRH3 = 4,
        }

        /// <summary>
        /// Registers one SetPoint adapter for each key handled in SetPoint.Get and SetPoint.Set.
        /// Each key string is passed twice, once as the dictionary key and once as the adapter key,
        /// so both must stay the same when a key is renamed.
        /// </summary>
        public override void RegisterSetPoints(Dictionary<string, ISetPt> setPoints)
        {
            SetPoints.Add("ForceInitialization", new SetPoint("ForceInitialization", this));
            SetPoints.Add("SetPositionManually", new SetPoint("SetPositionManually", this));
            SetPoints.Add("PositionSet", new SetPoint("PositionSet", this));
            SetPoints.Add("UsePressure", new SetPoint("UsePressure", this));
            SetPoints.Add("PressureSet", new SetPoint("PressureSet", this));
            SetPoints.Add("UseFlow", new SetPoint("UseFlow", this));
            SetPoints.Add("FlowSet", new SetPoint("FlowSet", this));
            SetPoints.Add("UsePIDController", new SetPoint("UsePIDController", this));
            SetPoints.Add("UseCustomPIDController", new SetPoint("UseCustomPIDController", this));
            SetPoints.Add("P", new SetPoint("P", this));
            SetPoints.Add("I", new SetPoint("I", this));
            SetPoints.Add("D", new SetPoint("D", this));
            SetPoints.Add("IMin", new SetPoint("IMin", this));
            SetPoints.Add("IMax", new SetPoint("IMax", this));
            SetPoints.Add("PvMin", new SetPoint("PvMin", this));
            SetPoints.Add("PvMax", new SetPoint("PvMax", this));
            SetPoints.Add("OutMin", new SetPoint("OutMin", this));
            SetPoints.Add("OutMax", new SetPoint("OutMax", this));
            SetPoints.Add("OutOffset", new SetPoint("OutOffset", this));
        }

        // step motor base class logger
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static, so it is shared by all readers. It is read only in Profiler_RegisterProperties,
        /// where it picks the description listing the allowed control modes.
        /// </summary>
        private static bool _isG1 = false;
        /// <summary>
        /// Defaults to ControlModeDP (0) until a profiler record sets it. ControlSetPtUser uses it
        /// to choose which command to send.
        /// </summary>
        private StepMotorControlModes _StepMotorControlMode;
        /// <summary>
        /// The three user set points start at double.MinValue in the constructor. ControlSetPtUser
        /// treats that value as "unset" and sends nothing for it.
        /// </summary>
        private double _userSetptSatTemperature;
        private double _userSetptFlowrate;
        private double _userSetptControl;
        /// <summary>
        /// Created lazily on the first DoAdditionalWork cycle and kept for the reader's lifetime.
        /// LoadPreset(object) swaps its Model whenever a new preset is loaded.
        /// </summary>
        private PID _pid;

        public string StepMotorControlModeToAbbr(StepMotorControlModes mode)
        {
            // Any enum value outside the five cases, for example (StepMotorControlModes)7, yields
            // "Invalid".
            string result = "Invalid";

            switch (mode)
            {
                case StepMotorControlModes.ControlModeDP:
                    result = "DP";
                    break;
                case StepMotorControlModes.ControlModeFP:
                    result = "FP";
                    break;
                case StepMotorControlModes.ControlModeRH1:
                    result = "RH1";
                    break;
                case StepMotorControlModes.ControlModeRH2:
                    result = "RH2";
                    break;
                case StepMotorControlModes.ControlModeRH3:
                    result = "RH3";
                    break;
            }

            return result;
        }

        public StepMotorControlModes AbbrToStepMotorControlMode(string abbr)
        {
            // An unknown or null abbreviation falls through every case and yields ControlModeDP. A
            // profiler record with an empty or misspelled mode is therefore treated as DP, never
            // rejected.
            StepMotorControlModes result = StepMotorControlModes.ControlModeDP;

            switch (abbr)
            {
                case "DP":
                    result = StepMotorControlModes.ControlModeDP;
                    break;
                case "FP":
                    result = StepMotorControlModes.ControlModeFP;
                    break;
                case "RH1":
                    result = StepMotorControlModes.ControlModeRH1;
                    break;
                case "RH2":
                    result = StepMotorControlModes.ControlModeRH2;
                    break;
                case "RH3":
                    result = StepMotorControlModes.ControlModeRH3;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Set in the constructor only when the reported model name contains "1160" or "1140";
        /// otherwise it keeps its default. DoAdditionalWork and ForceInitialize use it to choose
        /// between Initialize and ZeroPosition.
        /// </summary>
        public PresetInstrumentStepMotor.ModelE Model { get; set; }
        /// <summary>
        /// Starts as an undefined-model preset so that members reading it work before the
        /// constructor replaces it. Its OP_Model chooses the preset file name in LoadPreset, so it
        /// has to be set to the detected model before any preset is loaded.
        /// </summary>
        public PresetInstrumentStepMotor PresetStepMotor { get; set;
        } = new PresetInstrumentStepMotor(PresetInstrumentStepMotor.ModelE.ModelUndefined);

        /// <summary>
        /// Static Creation of an Instrument 
        /// </summary>
        /// <param name="iosp"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static MStepMotorReader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode, bool isG1)
        {
            // A failure inside the constructor is caught there and sets State to Invalid, so this
            // check, not an exception, is how a caller learns that the port could not be used.
            MStepMotorReader reader = new MStepMotorReader(iosp, data, debugMode);

            // Undefined means the constructor finished without marking an error, so it is promoted
            // to Ready. Any other state except Ready, such as Invalid, makes the method return
            // null.
            if (reader.State == StateE.Undefined)
                reader.State = StateE.Ready;

            if (reader.State != StateE.Ready)
                return null;

            return reader;
        }

        /// <summary>
        /// Serialises the serial-port command sequences of DoAdditionalWork, ForceInitialize and
        /// ZeroPosition, so commands from the loop and from UI calls do not interleave on the port.
        /// </summary>
        private object _lock = new object();
        /// <summary>
        /// Construct StepMotor Form
        /// </summary>
        /// <param name="iosp"></param>
        /// <param name="data"></param>
        private MStepMotorReader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode) : base(iosp, data, debugMode, false, false, false)
        {
            // Any exception in this block shows a message box and marks the reader invalid, so
            // CreateObject returns null. The view is still built below.
            try
            {
                // double.MinValue is the "not set yet" marker that ControlSetPtUser checks before
                // sending anything.
                _userSetptControl = double.MinValue;
                _userSetptFlowrate = double.MinValue;
                _userSetptSatTemperature = double.MinValue;

                // Send an arbitrary command to the motor to test the port status
                string modelName = "", fwVersion = "";
                // The model and firmware text are used for the label only when this first query
                // succeeds. The model name is still tested below whatever the result, so an empty
                // name leaves Model at its default.
                if (ComStepMotor.GetModelAndFWVersion(SerialPort, ref modelName, ref fwVersion))
                {
                    ConcreteComm.LabelExt = "StepMotor " + modelName.ToString() + " (" + fwVersion.ToString() + ")";
                }
                int serialNumber = 0;
                ComStepMotor.GetSerialNumber(SerialPort, ref serialNumber);
                // A reported serial of 0 or below counts as missing, and a virtual serial built
                // from the communication Id is used instead. The serial becomes part of the Latest
                // and SerialDefault preset file names.
                if (serialNumber > 0)
                {
                    ConcreteComm.Serial = serialNumber.ToString() ?? "";
                }
                else
                {
                    ConcreteComm.Serial = VirtualSerialNumber.GetUnique(ConcreteComm.Communication.Id);
                }
                // The model must be known before the presets are loaded, because LoadPreset uses
                // PresetStepMotor.OP_Model as the file name postfix.
                if (modelName.Contains("1160"))
                {
                    Model = PresetInstrumentStepMotor.ModelE.TMCL1160;
                    PresetStepMotor = new PresetInstrumentStepMotor(Model);
                }
                else if (modelName.Contains("1140"))
                {
                    Model = PresetInstrumentStepMotor.ModelE.TMCL1140;
                    PresetStepMotor = new PresetInstrumentStepMotor(Model);
                }
                // First read the microstep rsolution parameter so that visible channels can be calculated correctly
                int stepsValue = -1, stepsFactor = -1;
                ComStepMotor.GetMicroStepResolution(SerialPort, ref stepsValue, ref stepsFactor);
                // Writes back the resolution value that was just read, so the motor keeps its
                // current setting.
                ComStepMotor.SetMicroStepResolution(SerialPort, stepsValue);
                // Unknown error, cannot receive any data from the step motor unless sending an arbitrary command (even if this command is unnecessary), i.e., in this case retrieve the firmware version
                ComStepMotor.GetModelAndFWVersion(SerialPort, ref modelName, ref fwVersion);
                ComStepMotor.GetModelAndFWVersion(SerialPort, ref modelName, ref fwVersion);
                ComStepMotor.GetModelAndFWVersion(SerialPort, ref modelName, ref fwVersion);
                ComStepMotor.GetModelAndFWVersion(SerialPort, ref modelName, ref fwVersion);
                ComStepMotor.GetModelAndFWVersion(SerialPort, ref modelName, ref fwVersion);
                // Settings are created with null here; the values that matter to this reader come
                // from PresetStepMotor, not from these settings.
                this.Settings = new MBasicInstrumentSettings(null);

                // Constants are seeded from the preset as it stands before LoadPreset runs, so
                // they hold the undefined or detected model's defaults. ForceInitialization starts
                // at 1, so the first DoAdditionalWork cycle initializes or zeroes the motor.
                // PressureSet and FlowSet start at 0.
                AddConstantChannel("ForceInitialization", "0/1", 1);

                AddConstantChannel("SetPositionManually", "0/1", PresetStepMotor.SetPositionManually ? 1.0 : 0.0);
                AddConstantChannel("PositionSet", "%", PresetStepMotor.OP_PositionSet);

                AddConstantChannel("UsePressure", "0/1", PresetStepMotor.UsePressure ? 1.0 : 0.0);
                AddConstantChannel("PressureSet", "Bar", 0.0f);

                AddConstantChannel("UseFlow", "0/1", PresetStepMotor.UseFlow ? 1.0 : 0.0);
                AddConstantChannel("FlowSet", "l/min", 0.0f);

                AddConstantChannel("UseCustomPIDController", "0/1", PresetStepMotor.UseCustomPIDController ? 1.0 : 0.0);
                AddConstantChannel("P", "-", PresetStepMotor.PID.OP_P);
                AddConstantChannel("I", "-", PresetStepMotor.PID.OP_I);
                AddConstantChannel("D", "-", PresetStepMotor.PID.OP_D);
                AddConstantChannel("IMin", "-", PresetStepMotor.PID.OP_IMin);
                AddConstantChannel("IMax", "-", PresetStepMotor.PID.OP_IMax);
                AddConstantChannel("PvMin", "-", PresetStepMotor.PID.OP_PVMin);
                AddConstantChannel("PvMax", "-", PresetStepMotor.PID.OP_PVMax);
                AddConstantChannel("OutMin", "-", PresetStepMotor.PID.OP_OutMin);
                AddConstantChannel("OutMax", "-", PresetStepMotor.PID.OP_OutMax);
                AddConstantChannel("OutOffset", "-", PresetStepMotor.PID.OP_OutOffset);

                // The first load runs before the Flow and Pressure channels exist. The load
                // further down repeats it after they are registered, so the channel links restored
                // through SetChannel can find them.
                PresetStepMotor = LoadPreset(PresetPersitencyE.Latest) as PresetInstrumentStepMotor;

                string newChannelKey;
                newChannelKey = "SetPositionManually";
                this.Data.Channels.Add(new MBasicInstrumentChannel(newChannelKey, new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPercent, Physics.UnitE.DimensionlessInPercent));
                newChannelKey = "UsePIDController";
                this.Data.Channels.Add(new MBasicInstrumentChannel(newChannelKey, new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPercent, Physics.UnitE.DimensionlessInPercent));
                newChannelKey = "UseCustomPIDController";
                this.Data.Channels.Add(new MBasicInstrumentChannel(newChannelKey, new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPercent, Physics.UnitE.DimensionlessInPercent));
                newChannelKey = "UsePressure";
                this.Data.Channels.Add(new MBasicInstrumentChannel(newChannelKey, new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPercent, Physics.UnitE.DimensionlessInPercent));
                newChannelKey = "PositionSet";
                this.Data.Channels.Add(new MBasicInstrumentChannel(newChannelKey, new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor));
                // Position holds the motor's reported position in whatever unit OP_PositionMode
                // selects, so it is registered as dimensionless with no factor.
                newChannelKey = "Position";
                this.Data.Channels.Add(new MBasicInstrumentChannel(newChannelKey, new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor));

                newChannelKey = "PressureSet";
                this.Data.Channels.Add(new MBasicInstrumentChannel(newChannelKey, new OwnerInfo(this), Physics.CategoryE.Pressure, Physics.UnitE.PressureInBar, Physics.UnitE.PressureInBar));

                // Pressure and Flow are also registered through AddChannel under their physical
                // category, which is what lets GetChannel and SetChannel link them to another
                // instrument's channel. The loop reads the actual values through those links.
                const string keyPressure = "Pressure";
                MBasicInstrumentChannel channelPressure = new MBasicInstrumentChannel(keyPressure, new OwnerInfo(this), Physics.CategoryE.Pressure, Physics.UnitE.PressureInBar, Physics.UnitE.PressureInBar);
                this.Data.Channels.Add(channelPressure);
                AddChannel(Physics.CategoryE.Pressure, channelPressure.Key, channelPressure);
                newChannelKey = "UseFlow";
                this.Data.Channels.Add(new MBasicInstrumentChannel(newChannelKey, new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPercent, Physics.UnitE.DimensionlessInPercent));
                newChannelKey = "FlowSet";
                this.Data.Channels.Add(new MBasicInstrumentChannel(newChannelKey, new OwnerInfo(this), Physics.CategoryE.Flow, Physics.UnitE.FlowInLitersPerMinute, Physics.UnitE.FlowInLitersPerMinute));

                const string keyFlow = "Flow";
                MBasicInstrumentChannel channelFlow = new MBasicInstrumentChannel(keyFlow, new OwnerInfo(this), Physics.CategoryE.Flow, Physics.UnitE.FlowInLitersPerMinute, Physics.UnitE.FlowInLitersPerMinute);
                this.Data.Channels.Add(channelFlow);
                AddChannel(Physics.CategoryE.Flow, channelFlow.Key, channelFlow);
                newChannelKey = "P";
                this.Data.Channels.Add(new MBasicInstrumentChannel(newChannelKey, new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPercent, Physics.UnitE.DimensionlessInPercent));
                newChannelKey = "I";
                this.Data.Channels.Add(new MBasicInstrumentChannel(newChannelKey, new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPercent, Physics.UnitE.DimensionlessInPercent));
                newChannelKey = "IMin";
                this.Data.Channels.Add(new MBasicInstrumentChannel(newChannelKey, new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPercent, Physics.UnitE.DimensionlessInPercent));
                newChannelKey = "IMax";
                this.Data.Channels.Add(new MBasicInstrumentChannel(newChannelKey, new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPercent, Physics.UnitE.DimensionlessInPercent));
                newChannelKey = "D";
                this.Data.Channels.Add(new MBasicInstrumentChannel(newChannelKey, new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPercent, Physics.UnitE.DimensionlessInPercent));
                newChannelKey = "PvMin";
                this.Data.Channels.Add(new MBasicInstrumentChannel(newChannelKey, new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPercent, Physics.UnitE.DimensionlessInPercent));
                newChannelKey = "PvMax";
                this.Data.Channels.Add(new MBasicInstrumentChannel(newChannelKey, new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPercent, Physics.UnitE.DimensionlessInPercent));
                newChannelKey = "OutMin";
                this.Data.Channels.Add(new MBasicInstrumentChannel(newChannelKey, new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPercent, Physics.UnitE.DimensionlessInPercent));
                newChannelKey = "OutMax";
                this.Data.Channels.Add(new MBasicInstrumentChannel(newChannelKey, new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPercent, Physics.UnitE.DimensionlessInPercent));
                newChannelKey = "OutOffset";
                this.Data.Channels.Add(new MBasicInstrumentChannel(newChannelKey, new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPercent, Physics.UnitE.DimensionlessInPercent));
                // These channels show the PID controller's output and scaled terms. outFunction
                // fills them while the PID runs, and DoAdditionalWork writes -999 into them while
                // the controller is not running.
                newChannelKey = "OutReal";
                this.Data.Channels.Add(new MBasicInstrumentChannel(newChannelKey, new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor));
                newChannelKey = "SPScaled";
                this.Data.Channels.Add(new MBasicInstrumentChannel(newChannelKey, new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor));
                newChannelKey = "PVScaled";
                this.Data.Channels.Add(new MBasicInstrumentChannel(newChannelKey, new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor));
                newChannelKey = "ErrorScaled";
                this.Data.Channels.Add(new MBasicInstrumentChannel(newChannelKey, new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor));
                newChannelKey = "PTermScaled";
                this.Data.Channels.Add(new MBasicInstrumentChannel(newChannelKey, new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor));
                newChannelKey = "ITermScaled";
                this.Data.Channels.Add(new MBasicInstrumentChannel(newChannelKey, new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor));
                newChannelKey = "DTermScaled";
                this.Data.Channels.Add(new MBasicInstrumentChannel(newChannelKey, new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor));
                newChannelKey = "OutRealScaled";
                this.Data.Channels.Add(new MBasicInstrumentChannel(newChannelKey, new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor));
                newChannelKey = "ForceInitialization";
                this.Data.Channels.Add(new MBasicInstrumentChannel(newChannelKey, new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPercent, Physics.UnitE.DimensionlessInPercent));
                // Receives the second value returned by GetMicroStepResolution in every cycle.
                newChannelKey = "UStepResolution";
                this.Data.Channels.Add(new MBasicInstrumentChannel(newChannelKey, new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPercent, Physics.UnitE.DimensionlessInPercent));

                // Loading again now applies the stored Flow and Pressure links to channels that
                // exist, and refreshes PresetStepMotor after all channels are in place.
                PresetStepMotor = LoadPreset(PresetPersitencyE.Latest) as PresetInstrumentStepMotor;
            }
            catch (Exception e)
            {
                MessageBox.Show("Could not connect step motor! Please check if com port is already opened and try again.", "Step motor", MessageBoxButton.OK, MessageBoxImage.Error);
                State = StateE.Invalid;
            }

            // The view and its menu are built even when the try block failed, so an invalid reader
            // still has a UI object. CreateObject then discards it.
            UC = new InstrumentView(this);
            UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentMenu(UC, this, CreateTree(), null, PostActionHandler));
        }

        public override void SavePreset(object sender)
        {
            // GetChannel returns the linked source channel or null. Its owner's instrument key and
            // serial, plus its own key, are saved so that LoadPreset(object) can restore the link
            // with SetChannel. Without a link, the values already stored in the preset stay as
            // they are.
            MBasicInstrumentChannel flowChannel = GetChannel("Flow");
            if (flowChannel != null)
            {
                PresetStepMotor.OP_FlowChannel.InstrumentKey = flowChannel.Owner.InstrumentKey;
                PresetStepMotor.OP_FlowChannel.Serial = flowChannel.Owner.Serial;
                PresetStepMotor.OP_FlowChannel.ChannelKey = flowChannel.Key;
            }
            MBasicInstrumentChannel pressureChannel = GetChannel("Pressure");
            if (pressureChannel != null)
            {
                PresetStepMotor.OP_PressureChannel.InstrumentKey = pressureChannel.Owner.InstrumentKey;
                PresetStepMotor.OP_PressureChannel.Serial = pressureChannel.Owner.Serial;
                PresetStepMotor.OP_PressureChannel.ChannelKey = pressureChannel.Key;
            }
            // Saving always targets the Latest file, the one LoadPreset(PresetPersitencyE.Latest)
            // tries first.
            SavePreset(PresetStepMotor, PresetPersitencyE.Latest);
        }

        /// <summary>
        /// Applies the current PresetStepMotor to the live objects: it relinks the Flow and
        /// Pressure channels and points an existing PID controller at the preset's PID model. Both
        /// LoadPreset overloads call it right after replacing PresetStepMotor.
        /// </summary>
        public override void LoadPreset(object sender)
        {
            PresetInstrumentStepMotor.Channel flowChannel = PresetStepMotor.OP_FlowChannel;
            SetChannel("Flow", flowChannel.InstrumentKey, flowChannel.Serial, flowChannel.ChannelKey);
            PresetInstrumentStepMotor.Channel pressureChannel = PresetStepMotor.OP_PressureChannel;
            SetChannel("Pressure", pressureChannel.InstrumentKey, pressureChannel.Serial, pressureChannel.ChannelKey);
            // Before the first DoAdditionalWork cycle _pid is still null. It is then built
            // directly from PresetStepMotor.PID, so nothing is lost by skipping this step.
            if (_pid != null)
            {
                _pid.Model = PresetStepMotor.PID;
            }
        }

        public override void NotifyInstrumentConnected()
        {
            // Reloading on connect or disconnect reruns SetChannel, so Flow and Pressure links are
            // rebuilt when other instruments appear or disappear.
            this.LoadPreset(PresetPersitencyE.Latest);
        }

        public override void NotifyInstrumentDisconnected()
        {
            this.LoadPreset(PresetPersitencyE.Latest);
        }

        /// <summary>
        /// Handles menu items from CreateTree. Load and save items map one to one onto LoadPreset
        /// and SavePreset with the matching persistency. Reasons without a case here, such as
        /// OnLoad, OnSave, OnDisconnect, unit, language and MiniTerm, do nothing in this handler.
        /// </summary>
        private void PostActionHandler(
                        NaviItem.ReasonE reason,
                        object data,
                        Type type
        )
        {
            switch (reason)
            {
                case NaviItem.ReasonE.Unknown:
                    break;

                case NaviItem.ReasonE.OnSettingsCommon:
                    try
                    {
                        VStepMotorSettings d = new VStepMotorSettings(new VMStepMotorSettings(this));

                        d.ShowDialog();
                        // Only a dialog closed with OK refreshes the key list and saves. This goes
                        // through SavePreset(object), so the current channel links are written
                        // into the Latest file too.
                        if (d.DialogResult == true)
                        {
                            DV.UpdateKeyList();
                            this.SavePreset(this);
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(
                            "Please try to reconnect the instrument. Exception message:" + Environment.NewLine + e.Message,
                            ConcreteComm.Id + " " + ConcreteComm.Serial + ": Exception occurred",
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
                    }
                    return;

                case NaviItem.ReasonE.OnLoadLatest:
                    this.LoadPreset(PresetPersitencyE.Latest);
                    return;

                case NaviItem.ReasonE.OnLoadSerialDefault:
                    this.LoadPreset(PresetPersitencyE.SerialDefault);
                    return;

                case NaviItem.ReasonE.OnLoadInstrumentDefault:
                    this.LoadPreset(PresetPersitencyE.InstrumentDefault);
                    return;

                case NaviItem.ReasonE.OnSaveLatest:
                    // These save items call the two-argument SavePreset directly, so unlike the
                    // settings dialog they do not copy the current channel links into the preset
                    // first.
                    this.SavePreset(PresetStepMotor, PresetPersitencyE.Latest);
                    return;

                case NaviItem.ReasonE.OnSaveSerialDefault:
                    this.SavePreset(PresetStepMotor, PresetPersitencyE.SerialDefault);
                    return;

                case NaviItem.ReasonE.OnSaveInstrumentDefault:
                    this.SavePreset(PresetStepMotor, PresetPersitencyE.InstrumentDefault);
                    return;

                case NaviItem.ReasonE.OnStepsChanged:
                    // data is the index 0 to 8 stored on the microstep menu items, for example 3
                    // for the "8 microsteps" entry. It is sent to the motor as is.
                    ComStepMotor.SetMicroStepResolution(SerialPort, (int)data);
                    break;

                default:
                    break;
            }
        }

        #region instrument specific methods

        /// <summary>
        /// Picks a preset file, deserialises it into PresetStepMotor, applies it and makes sure the
        /// standard files exist. Latest is used when asked for and present; otherwise Latest or
        /// SerialDefault fall back to the serial default file if it exists; anything else, or a
        /// missing file, ends at the instrument default path. For example, asking for SerialDefault
        /// never reads the Latest file.
        /// </summary>
        public PresetInstrumentBase LoadPreset(PresetPersitencyE persistency = PresetPersitencyE.Latest)
        {
            bool latestLoaded = false;
            string filePath = "";
            GetPresetFilePaths(out var instrumentDefaultFilePath, out var latestFilePath, out var serialDefaultFilePath, out var rootPath, @"settings\Presets\StepMotor", PresetStepMotor.OP_Model.ToString());
            if (persistency == PresetPersitencyE.Latest && File.Exists(latestFilePath))
            {
                filePath = latestFilePath;
                // latestLoaded keeps the helper below from writing the Latest file over the file
                // that was just read.
                latestLoaded = true;
            }
            else if ((persistency == PresetPersitencyE.SerialDefault || persistency == PresetPersitencyE.Latest) && File.Exists(serialDefaultFilePath))
            {
                filePath = serialDefaultFilePath;
            }
            else
            {
                filePath = instrumentDefaultFilePath;
            }
            ConcreteComm.PresetFilePath = filePath;
            // The fresh preset for the current model is passed as the fallback object for the
            // deserialiser, so the model is kept even when the file holds little.
            PresetInstrumentStepMotor presetStepMotor = FileSerializerBase.Deserialize<PresetInstrumentStepMotor>(filePath, new PresetInstrumentStepMotor(PresetStepMotor.OP_Model), true);
            // An init script path that points to no file is replaced by the default initialization
            // script under the application directory. ForceInitialize and the loop's
            // initialization pass this path to the motor.
            if (!File.Exists(presetStepMotor.InitConfigPath))
                presetStepMotor.InitConfigPath = Directories.ApplicationDirectory + @"\settings\Presets\StepMotor\Initialization\Default.smi";

            PresetStepMotor = presetStepMotor;
            LoadPreset(this);

            // Writes any missing default files and updates Latest from what was loaded, so after
            // the first run all three files exist for this serial.
            SavePreset(instrumentDefaultFilePath, serialDefaultFilePath, latestFilePath, latestLoaded, presetStepMotor);

            return presetStepMotor;
        }

        /// <summary>
        /// Loads a preset from an explicit path. A null, empty or missing path falls back to the
        /// Latest load above. The path counts as the Latest file only when it is equal, by ordinal
        /// string comparison, to the computed Latest path.
        /// </summary>
        public PresetInstrumentBase LoadPreset(string filePath)
        {
            // The postfix here is empty, so the instrument default path computed here is
            // "Default.ipf" without the model suffix that the persistency overload uses.
            GetPresetFilePaths(out var instrumentDefaultFilePath, out var latestFilePath, out var serialDefaultFilePath, out var rootPath, @"settings\Presets\StepMotor", ""); 
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                return LoadPreset(PresetPersitencyE.Latest);
            var latestLoaded = filePath.CompareTo(latestFilePath) == 0;
            ConcreteComm.PresetFilePath = filePath;
            var preset = FileSerializerBase.Deserialize<PresetInstrumentStepMotor>(filePath, new PresetInstrumentStepMotor(PresetStepMotor.OP_Model), true);
            PresetStepMotor = preset;
            LoadPreset(this);
            SavePreset(instrumentDefaultFilePath, serialDefaultFilePath, latestFilePath, latestLoaded, preset);

            return preset;
        }

        /// <summary>
        /// Only creates files that are missing, except Latest: Latest is rewritten every time
        /// unless it was the source just read. The instrument default is seeded from a fresh preset
        /// for the model, not from the loaded one.
        /// </summary>
        private void SavePreset(string instrumentDefaultFilePath, string serialDefaultFilePath, string latestFilePath, bool latestLoadedCondition , PresetInstrumentStepMotor preset)
        {
            if (!File.Exists(instrumentDefaultFilePath))
                FileSerializerBase.Serialize<PresetInstrumentStepMotor>(new PresetInstrumentStepMotor(PresetStepMotor.OP_Model), instrumentDefaultFilePath);
            if (!File.Exists(serialDefaultFilePath))
                FileSerializerBase.Serialize<PresetInstrumentStepMotor>(preset, serialDefaultFilePath);
            if (!latestLoadedCondition)
                FileSerializerBase.Serialize<PresetInstrumentStepMotor>(preset, latestFilePath);
        }

        /// <summary>
        /// Builds the three preset paths under rootRelative. With postfix "M" the default is
        /// "Default_M.ipf"; with an empty postfix it is "Default.ipf". The other two names join
        /// company, key and serial, for example "C_K_1234_Latest.ipf" and "C_K_1234_Default.ipf".
        /// </summary>
        private void GetPresetFilePaths(out string instrumentDefaultFilePath, out string latestFilePath, out string serialDefaultFilePath, out string rootPath, string rootRelative = @"settings\Presets\xyz", string postfix = "")
        {
            rootPath = Path.Combine(DRASATIX.WPF.Tools.Environment.Directories.ApplicationDirectory, rootRelative);
            if (!string.IsNullOrEmpty(postfix))
                postfix = "_" + postfix;
            instrumentDefaultFilePath = Path.Combine(rootPath, "Default" + postfix + ".ipf");
            latestFilePath = Path.Combine(rootPath, ConcreteComm.Communication.Company + "_" + ConcreteComm.Communication.Key + "_" + ConcreteComm.Serial + "_Latest.ipf");
            serialDefaultFilePath = Path.Combine(rootPath, ConcreteComm.Communication.Company + "_" + ConcreteComm.Communication.Key + "_" + ConcreteComm.Serial + "_Default.ipf");
        }

        /// <summary>
        /// Writes to the model's default file, e.g. "Default_TMCL1160.ipf", for InstrumentDefault,
        /// the file that LoadPreset(persistency) reads. An unknown persistency leaves the path empty.
        /// </summary>
        public bool SavePreset(PresetInstrumentBase preset, PresetPersitencyE persistency)
        {
            // Same folder and the same Latest and SerialDefault naming as GetPresetFilePaths, so
            // files saved here are the ones LoadPreset finds.
            string rootPath = DRASATIX.WPF.Tools.Environment.Directories.ApplicationDirectory + "\\settings\\Presets\\StepMotor";

            string filePath = "";
            if (persistency == PresetPersitencyE.InstrumentDefault)
                filePath = Path.Combine(rootPath, "Default_" + PresetStepMotor.OP_Model + ".ipf");
            else if (persistency == PresetPersitencyE.Latest)
                filePath = Path.Combine(rootPath, ConcreteComm.Communication.Company + "_" + ConcreteComm.Communication.Key + "_" + ConcreteComm.Serial + "_Latest.ipf");
            else if (persistency == PresetPersitencyE.SerialDefault)
                filePath = Path.Combine(rootPath, ConcreteComm.Communication.Company + "_" + ConcreteComm.Communication.Key + "_" + ConcreteComm.Serial + "_Default.ipf");

            ConcreteComm.PresetFilePath = filePath;
            FileSerializerBase.Serialize((preset as PresetInstrumentStepMotor), filePath);
            return true;
        }

        /// <summary>
        /// Saves to any path, and records it as the current preset file path like the other save
        /// and load methods.
        /// </summary>
        public bool SavePreset(PresetInstrumentBase preset, string filePath)
        {
            ConcreteComm.PresetFilePath = filePath;
            FileSerializerBase.Serialize((preset as PresetInstrumentStepMotor), filePath);
            return true;
        }

        public StepMotorControlModes StepMotorControlMode { get => _StepMotorControlMode; set => _StepMotorControlMode = value; }
        public double SatTemperatureSetPtUser
        {
            get => _userSetptSatTemperature;
            set
            {
                _userSetptSatTemperature = value;
                // Invariant culture keeps a '.' as the decimal separator whatever the system
                // locale, so for example 12.5 is sent as "tsset=12.5".
                WriteToSerialPort("tsset=" + _userSetptSatTemperature.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        public double FlowSetPtUser
        {
            get => _userSetptFlowrate;
            set
            {
                _userSetptFlowrate = value;
                // Each assignment sends the command at once, even when the value has not changed.
                WriteToSerialPort("flowset=" + _userSetptFlowrate.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        public double ControlSetPtUser
        {
            get => _userSetptControl;
            set
            {
                _userSetptControl = value;
                // double.MinValue is stored but not sent, which lets the field be reset without
                // writing to the port. Any other value is sent with the prefix of the current
                // StepMotorControlMode, for example 5.0 in RH2 mode becomes "rh2set=5".
                if (_userSetptControl.CompareTo(double.MinValue) != 0)
                {
                    switch (StepMotorControlMode)
                    {
                        case StepMotorControlModes.ControlModeDP:
                            WriteToSerialPort("dpset=" + _userSetptControl.ToString(System.Globalization.CultureInfo.InvariantCulture));
                            break;
                        case StepMotorControlModes.ControlModeFP:
                            WriteToSerialPort("fpset=" + _userSetptControl.ToString(System.Globalization.CultureInfo.InvariantCulture));
                            break;
                        case StepMotorControlModes.ControlModeRH1:
                            WriteToSerialPort("rh1set=" + _userSetptControl.ToString(System.Globalization.CultureInfo.InvariantCulture));
                            break;
                        case StepMotorControlModes.ControlModeRH2:
                            WriteToSerialPort("rh2set=" + _userSetptControl.ToString(System.Globalization.CultureInfo.InvariantCulture));
                            break;
                        case StepMotorControlModes.ControlModeRH3:
                            WriteToSerialPort("rh3set=" + _userSetptControl.ToString(System.Globalization.CultureInfo.InvariantCulture));
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// One control cycle. It publishes the microstep resolution and the preset values, reads
        /// the linked Flow and Pressure values and the motor position, then either moves to a
        /// manual position, applies a proportional step, or enables the PID and feeds it the actual
        /// value. Holding _lock keeps ForceInitialize and ZeroPosition from sending commands in the
        /// middle of a cycle.
        /// </summary>
        protected override void DoAdditionalWork()
        {
            lock (_lock)
            {
                try
                {
                    Console.WriteLine("loop");
                    int positionFactor = -1, stepsValue = -1;
                    // The first returned value is used below as the position factor for every
                    // position conversion; the second is published as UStepResolution. If the read
                    // fails, both stay at -1 and are passed on like that.
                    if (ComStepMotor.GetMicroStepResolution(SerialPort, ref positionFactor, ref stepsValue))
                    {
                        Data.SetValueInUnitSI("UStepResolution", stepsValue);
                    }

                    // Fetch new values for PID
                    double P, I, D, PvMin, PvMax, OutMin, OutMax, IMin, IMax, OutOffset, UseFlow, UsePressure, UsePID, UseCustomPID, unchanged_ForceInit, unchanged_ManuallyPos;
                    // -999 marks a missing value. It is written for an unlinked Flow or Pressure
                    // channel and for the PID outputs while the PID is not running, and
                    // outFunction skips any actual value at or below -900.
                    int unchanged_cycleCheck = -999;
                    // The controller is built once with callbacks into this reader: pvFunction
                    // supplies PIDActualValue, spFunction supplies the set point, and outFunction
                    // receives each output.
                    if (_pid == null)
                    {
                        PIDLibrary.GetDouble getPVCallback = new GetDouble(pvFunction);
                        PIDLibrary.GetDouble getSPCallback = new GetDouble(spFunction);
                        PIDLibrary.SetDouble setOUTCallback = new SetDouble(outFunction);
                        _pid = new PID(PresetStepMotor.PID, getPVCallback, getSPCallback, setOUTCallback);
                    }

                    double unchanged_ForceInitialize = (double)GetConstant("ForceInitialization");
                    unchanged_ForceInit = unchanged_ForceInitialize;
                    Data.SetValueInUnitSI("ForceInitialization", unchanged_ForceInit);
                    // Any value above zero starts an initialization: the PID is disabled first so
                    // it cannot move the motor during it, models detected as 1140 run Initialize
                    // and all others run ZeroPosition with the init script. The constant is reset
                    // to 0 afterwards, so this happens once for each request. This cycle still
                    // publishes the value it read.
                    if (unchanged_ForceInit > 0.0)
                    {
                        _pid.Disable();
                        if (Model == PresetInstrumentStepMotor.ModelE.TMCL1140)
                            ComStepMotor.Initialize(SerialPort, PresetStepMotor.InitConfigPath);
                        else
                            ComStepMotor.ZeroPosition(SerialPort, PresetStepMotor.InitConfigPath);
                        SetConstant("ForceInitialization", 0.0);
                    }

                    UsePressure = PresetStepMotor.OP_ReferenceType == PresetInstrumentStepMotor.ReferenceTypeE.Pressure ? 1.0 : 0.0;
                    Data.SetValueInUnitSI("UsePressure", UsePressure);
                    double pressureActualValue;
                    MBasicInstrumentChannel pressureChannel = GetChannel("Pressure");
                    // The actual value is read from the linked instrument's data in its machine
                    // unit and stored here with SetValueInUnitSI. Without a link it becomes -999.
                    pressureActualValue = (pressureChannel != null) ? pressureChannel.Owner.Reader.Data.GetValueInUnitMachine(pressureChannel.Key) : unchanged_cycleCheck;
                    Data.SetValueInUnitSI("Pressure", pressureActualValue);
                    double pressureSetpoint;
                    pressureSetpoint = PresetStepMotor.OP_SetPointPressure;
                    Data.SetValueInUnitSI("PressureSet", pressureSetpoint);
                    UseFlow = PresetStepMotor.OP_ReferenceType == PresetInstrumentStepMotor.ReferenceTypeE.Flow ? 1.0 : 0.0;
                    Data.SetValueInUnitSI("UseFlow", UseFlow);
                    double flowActualValue, flowSetpoint;
                    MBasicInstrumentChannel flowChannel = GetChannel("Flow");
                    flowActualValue = (flowChannel != null) ? flowChannel.Owner.Reader.Data.GetValueInUnitMachine(flowChannel.Key) : unchanged_cycleCheck;
                    Data.SetValueInUnitSI("Flow", flowActualValue);
                    flowSetpoint = PresetStepMotor.OP_SetPointFlow;
                    Data.SetValueInUnitSI("FlowSet", flowSetpoint);
                    UsePID = PresetStepMotor.OP_Mode == PresetInstrumentStepMotor.ModeE.PIDController ? 1.0 : 0.0;
                    Data.SetValueInUnitSI("UsePIDController", UsePID);
                    UseCustomPID = PresetStepMotor.OP_Mode == PresetInstrumentStepMotor.ModeE.CustomPIDController ? 1.0 : 0.0;
                    Data.SetValueInUnitSI("UseCustomPIDController", UseCustomPID);
                    P = PresetStepMotor.PID.OP_P;
                    Data.SetValueInUnitSI("P", P);
                    I = PresetStepMotor.PID.OP_I;
                    Data.SetValueInUnitSI("I", I);
                    D = PresetStepMotor.PID.OP_D;
                    Data.SetValueInUnitSI("D", D);
                    IMax = PresetStepMotor.PID.OP_IMax;
                    Data.SetValueInUnitSI("IMax", IMax);
                    IMin = PresetStepMotor.PID.OP_IMin;
                    Data.SetValueInUnitSI("IMin", IMin);
                    PvMax = PresetStepMotor.PID.OP_PVMax;
                    Data.SetValueInUnitSI("PvMax", PvMax);
                    PvMin = PresetStepMotor.PID.OP_PVMin;
                    Data.SetValueInUnitSI("PvMin", PvMin);
                    OutMax = PresetStepMotor.PID.OP_OutMax;
                    Data.SetValueInUnitSI("OutMax", OutMax);
                    OutMin = PresetStepMotor.PID.OP_OutMin;
                    Data.SetValueInUnitSI("OutMin", OutMin);
                    OutOffset = PresetStepMotor.PID.OP_OutOffset;
                    Data.SetValueInUnitSI("OutOffset", OutOffset);
                    double positionValue = 0.0;
                    // The position is read in the unit chosen by OP_PositionMode. If the mode
                    // matches no case, positionValue stays 0.0.
                    switch (PresetStepMotor.OP_PositionMode)
                    {
                        case VMStepMotorSettings.PositionModeE.Percent:
                            ComStepMotor.GetPositionValueInPercent(SerialPort, ref positionValue, positionFactor, 200, 8);
                            break;
                        case VMStepMotorSettings.PositionModeE.Angle:
                            ComStepMotor.GetPositionValueInAngle(SerialPort, ref positionValue, positionFactor, 200);
                            break;
                        case VMStepMotorSettings.PositionModeE.Absolute:
                            ComStepMotor.GetPositionValueInSteps(SerialPort, ref positionValue, positionFactor, 200);
                            break;
                    }
                    Data.SetValueInUnitMachine("Position", positionValue);
                    // Reads the constant again, after a possible reset above, so a cycle that just
                    // initialized the motor still runs the control step below.
                    if (GetConstant("ForceInitialization") < 1.0)
                    {
                        unchanged_ManuallyPos = (PresetStepMotor.OP_Mode == PresetInstrumentStepMotor.ModeE.ManuallyPosition) ? 1.0 : 0.0;
                        Data.SetValueInUnitMachine("SetPositionManually", unchanged_ManuallyPos);
                        // Manual mode wins over both controller modes. The PID is disabled and the
                        // motor is sent to OP_PositionSet, converted by the same position mode as
                        // the read above.
                        if (unchanged_ManuallyPos > 0.5)
                        {
                            _pid.Disable();
                            unchanged_ManuallyPos = PresetStepMotor.OP_PositionSet;
                            Data.SetValueInUnitMachine("PositionSet", unchanged_ManuallyPos);
                            bool setZero = false;
                            switch (PresetStepMotor.OP_PositionMode)
                            {
                                case VMStepMotorSettings.PositionModeE.Percent:
                                    setZero = ComStepMotor.GoPosAbsoluteValueInPercent(SerialPort, unchanged_ManuallyPos, positionFactor, 200, 8);
                                    break;
                                case VMStepMotorSettings.PositionModeE.Angle:
                                    setZero = ComStepMotor.GoPosAbsoluteValueInAngle(SerialPort, unchanged_ManuallyPos, positionFactor, 200);
                                    break;
                                case VMStepMotorSettings.PositionModeE.Absolute:
                                    setZero = ComStepMotor.GoPosAbsoluteValueInSteps(SerialPort, unchanged_ManuallyPos, positionFactor, 200);
                                    break;
                            }
                            // setZero stays false when no position mode case matched, so that case
                            // is reported as a failure too.
                            if (!setZero)
                            {
                                Logger.Error("StepMotor (" + ConcreteComm.Serial + "): Could not set position " + unchanged_ManuallyPos.ToString() + " by PID controller");
                                MessageBox.Show("Could not set manual position " + unchanged_ManuallyPos.ToString() + " (Please retry or start an initialization again)", "StepMotor Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                        else if (UseCustomPID > 0.5)
                        {
                            _pid.Disable();
                            if (UseFlow > 0.0)
                            {
                                // A proportional step relative to the current position. For
                                // example, position 40, P 0.5, flow 12 and set point 10 give 40 +
                                // 0.5 × 2 = 41. Flow is checked first; the two flags cannot both
                                // be set, since they come from one enum.
                                unchanged_ManuallyPos = positionValue + P * (flowActualValue - flowSetpoint);
                            }
                            else if (UsePressure > 0.0)
                            {
                                unchanged_ManuallyPos = positionValue + P * (pressureActualValue - pressureSetpoint);
                            }
                            else
                            {
                                // With neither Flow nor Pressure as reference the target is 0.0,
                                // so this mode moves the motor to position 0.
                                unchanged_ManuallyPos = 0.0;
                            }
                            Data.SetValueInUnitMachine("PositionSet", unchanged_ManuallyPos);
                            // The target goes to GoPosAbsolute without the position mode
                            // conversion that manual mode uses.
                            if (!ComStepMotor.GoPosAbsolute(SerialPort, unchanged_ManuallyPos))
                            {
                                Logger.Error("StepMotor (" + ConcreteComm.Serial + "): Could not set position " + unchanged_ManuallyPos.ToString() + " by PID controller");
                                MessageBox.Show("Could not set manual position " + unchanged_ManuallyPos.ToString() + " (Please retry or start an initialization again)", "StepMotor Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                        else
                        {
                            // Initialize PID
                            _pid.Enable();
                            if (UseFlow > 0.0)
                            {
                                // When the reference type is neither Flow nor Pressure,
                                // PIDActualValue keeps its previous value.
                                PIDActualValue = flowActualValue;
                            }
                            else if (UsePressure > 0.0)
                            {
                                PIDActualValue = pressureActualValue;
                            }
                        }
                    }
                    // Handle if PID is disabled
                    if (!_pid.IsRunning())
                    {
                        // This runs whenever the controller reports it is not running, which
                        // includes the manual and custom branches above that disable it, so the
                        // PID channels show -999 rather than stale outputs.
                        unchanged_cycleCheck = -999;
                        Data.SetValueInUnitSI("OutReal", unchanged_cycleCheck);
                        Data.SetValueInUnitSI("SPScaled", unchanged_cycleCheck);
                        Data.SetValueInUnitSI("PVScaled", unchanged_cycleCheck);
                        Data.SetValueInUnitSI("ErrorScaled", unchanged_cycleCheck);
                        Data.SetValueInUnitSI("PTermScaled", unchanged_cycleCheck);
                        Data.SetValueInUnitSI("ITermScaled", unchanged_cycleCheck);
                        Data.SetValueInUnitSI("DTermScaled", unchanged_cycleCheck);
                        Data.SetValueInUnitSI("OutRealScaled", unchanged_cycleCheck);
                    }
                }
                catch (Exception e)
                {
                    // Any failure in the cycle is swallowed after the port is closed and reopened;
                    // the next cycle starts again from the top.
                    SerialPort.Close("MStepMotorReader");
                    SerialPort.Open("MStepMotorReader", true);
                }
            }
        }
        /// <summary>
        /// Same initialization as the loop's ForceInitialization branch, but it neither disables
        /// the PID nor touches the ForceInitialization constant. The lock makes it wait until a
        /// running cycle has finished.
        /// </summary>
        public bool ForceInitialize()
        {
            bool result = false;

            lock (_lock)
            {
                if (Model == PresetInstrumentStepMotor.ModelE.TMCL1140)
                    result = ComStepMotor.Initialize(SerialPort, PresetStepMotor.InitConfigPath);
                else
                    result = ComStepMotor.ZeroPosition(SerialPort, PresetStepMotor.InitConfigPath);
            }

            return result;
        }
        public bool ZeroPosition()
        {
            bool result = false;
            lock (_lock)
            {
                // Always runs the fixed zero-position script in the application's settings folder,
                // whatever the model and the preset's init path.
                result = ComStepMotor.ZeroPosition(SerialPort, Directories.ApplicationDirectory + @"\settings\Presets\StepMotor\Scripts\ZeroPosition.smi");
            }
            return result;
        }
        /// <summary>
        /// The process value for the PID. DoAdditionalWork sets it from the linked Flow or Pressure
        /// value, and pvFunction hands it to the controller.
        /// </summary>
        public double PIDActualValue { get; set; }

        private double pvFunction()
        {
            return PIDActualValue;
        }

        private double spFunction()
        {
            if (PresetStepMotor.OP_ReferenceType == PresetInstrumentStepMotor.ReferenceTypeE.Flow)
            {
                return PresetStepMotor.OP_SetPointFlow;
            }
            else if (PresetStepMotor.OP_ReferenceType == PresetInstrumentStepMotor.ReferenceTypeE.Pressure)
            {
                return PresetStepMotor.OP_SetPointPressure;
            }
            else
            {
                // -999.999 is returned when the reference type is neither Flow nor Pressure.
                return -999.999;
            }
        }

        /// <summary>
        /// PID output callback. It publishes the scaled terms and moves the motor. It acts only
        /// when no initialization is pending (ForceInitialization below 1), the actual value is
        /// above -900 (so the -999 marker for an unlinked channel is skipped), and the mode is not
        /// manual. A null constant makes the lifted comparison false, so nothing happens then
        /// either.
        /// </summary>
        private void outFunction(
            double outReal, double spScaled, double pvScaled, double pvErrorScaled,
            double pTermScaled, double iTermScaled, double dTermScaled, double outRealScaled)
        {
            // Set new values for PID
            double setPointManually;
            double? unchanged_ForceInitializing = GetConstant("ForceInitialization");
            if (unchanged_ForceInitializing < 1.0 && PIDActualValue > (-900.0))
            {
                setPointManually = (PresetStepMotor.OP_Mode == PresetInstrumentStepMotor.ModeE.ManuallyPosition) ? 1.0 : 0.0;
                Data.SetValueInUnitMachine("SetPositionManually", setPointManually);
                if (setPointManually < 1.0)
                {
                    Data.SetValueInUnitSI("OutReal", outReal);
                    Data.SetValueInUnitSI("SPScaled", spScaled);
                    Data.SetValueInUnitSI("PVScaled", pvScaled);
                    Data.SetValueInUnitSI("ErrorScaled", pvErrorScaled);
                    Data.SetValueInUnitSI("PTermScaled", pTermScaled);
                    Data.SetValueInUnitSI("ITermScaled", iTermScaled);
                    Data.SetValueInUnitSI("DTermScaled", dTermScaled);
                    Data.SetValueInUnitSI("OutRealScaled", outRealScaled);
                    // Enable is called again on every accepted output.
                    _pid.Enable();
                    int positionFactor = 0;
                    double positionValue = 0.0;
                    ComStepMotor.GetPosition(SerialPort, ref positionFactor, ref positionValue);
                    // Without custom output, outReal is used directly as the absolute target. With
                    // it, outReal is an offset from the current position: position 30 and output
                    // 2.5 give 32.5.
                    if (!PresetStepMotor.OP_UseCustomOutput)
                    {
                        setPointManually = outReal;
                    }
                    else
                    {
                        setPointManually = positionValue + outReal;
                    }
                    Data.SetValueInUnitMachine("PositionSet", setPointManually);
                    // A failed move is only logged here; unlike the loop's manual and custom
                    // modes, no message box is shown.
                    if (!ComStepMotor.GoPosAbsolute(SerialPort, setPointManually))
                    {
                        Logger.Error("StepMotor (" + ConcreteComm.Serial + "): Could not set position " + setPointManually.ToString() + " by PID controller");
                    }
                }
            }
        }

        #endregion
        #region Profiler code

        /// <summary>
        /// Sends "run=1" and "run=0" as raw commands through WriteToSerialPort.
        /// </summary>
        internal void StartGenerator()
        {
            WriteToSerialPort("run=1");
        }

        internal void StopGenerator()
        {
            WriteToSerialPort("run=0");
        }

        /// <summary>
        /// Declares the fields of a profiler step with "0.0" as the default for numbers and "DP" as
        /// the default mode. Profiler_NotificationReceived reads them back by the same property
        /// keys.
        /// </summary>
        protected override void Profiler_RegisterProperties()
        {
            TemplateRecord.AddProperty(new lib.PropertyWithLanguage<Profiler.PropertyKeysE>(
                        Profiler.PropertyKeysE.SatTemperature,
                        "Label SatTemperature",
                        "0.0",
                        "AddParameter3")
                        );
            TemplateRecord.AddProperty(new lib.PropertyWithLanguage<Profiler.PropertyKeysE>(
                        Profiler.PropertyKeysE.DewPoint,
                        "Label DewPoint/FrostPoint",
                        "0.0",
                        "AddParameter4")
                        );

            TemplateRecord.AddProperty(new lib.PropertyWithLanguage<Profiler.PropertyKeysE>(
                        Profiler.PropertyKeysE.Humidity,
                        "Label Humidity",
                        "0.0",
                        "AddParameter4")
                        );

            TemplateRecord.AddProperty(new lib.PropertyWithLanguage<Profiler.PropertyKeysE>(
                        Profiler.PropertyKeysE.Flow,
                        "Label Flow",
                        "0.0",
                        "AddParameter4")
                        );

            TemplateRecord.AddProperty(new lib.PropertyWithLanguage<Profiler.PropertyKeysE>(
                        Profiler.PropertyKeysE.ControlMode,
                        "Control Mode",
                        StepMotorControlModeToAbbr(StepMotorControlModes.ControlModeDP),
                        "AddParameter4")
                        );
            // Only the description text changes here; the allowed modes are not enforced, and
            // AbbrToStepMotorControlMode accepts all five either way.
            if (_isG1)
            {
                TemplateRecord.AddProperty(new lib.PropertyWithLanguage<Profiler.PropertyKeysE>(
                    Profiler.PropertyKeysE.Description,
                    "Description",
                    "ControlMode: DP, FP, RH1",
                    "AddParameter4")
                    );
            }
            else
            {
                TemplateRecord.AddProperty(new lib.PropertyWithLanguage<Profiler.PropertyKeysE>(
                   Profiler.PropertyKeysE.Description,
                   "Description",
                   "ControlMode: DP, FP, RH1, RH2, RH3",
                   "AddParameter4")
                   );
            }
        }

        /// <summary>
        /// Applies one profiler step. The saturation temperature and flow are sent first. The mode
        /// must be set before ControlSetPtUser, because that setter picks its command from
        /// StepMotorControlMode. DP and FP take their value from DewPoint, the RH modes from
        /// Humidity. It always returns true.
        /// </summary>
        public override bool Profiler_NotificationReceived(
                              lib.PropertyCollection.Record<lib.PropertyWithLanguage<Profiler.PropertyKeysE>> setPoint,
                              int index,
                              Profiler.Step step)
        {
            var record = setPoint;
            SatTemperatureSetPtUser = record.GetDouble<Profiler.PropertyKeysE>(Profiler.PropertyKeysE.SatTemperature);
            FlowSetPtUser = record.GetDouble<Profiler.PropertyKeysE>(Profiler.PropertyKeysE.Flow);

            object mode = record.GetValue<Profiler.PropertyKeysE>(Profiler.PropertyKeysE.ControlMode);
            // as string gives null for a value that is not a string, and the mapping turns null
            // into DP.
            StepMotorControlMode = AbbrToStepMotorControlMode(mode as string);

            if (StepMotorControlMode == StepMotorControlModes.ControlModeDP ||
                StepMotorControlMode == StepMotorControlModes.ControlModeFP)
            {
                ControlSetPtUser = record.GetDouble<Profiler.PropertyKeysE>(Profiler.PropertyKeysE.DewPoint);
            }
            else
            {
                ControlSetPtUser = record.GetDouble<Profiler.PropertyKeysE>(Profiler.PropertyKeysE.Humidity);
            }

            return true;
        }

        #endregion Profiler Code

        #region AddContentMenu specific stuff

        /// <summary>
        /// Builds the instrument's menu tree. The Reason on each item is the value that
        /// PostActionHandler switches on, and the extra argument, such as the microstep index or
        /// unit, is what it receives as data.
        /// </summary>
        private TreeNode<NaviItemBase> CreateTree()
        {

            NaviItemBase.ActivationE enabled = NaviItemBase.ActivationE.Enabled;
            NaviItemBase.ActivationE hidden = NaviItemBase.ActivationE.Hidden;

            // Items given Activation are shown only when the full menu tree beta flag is on;
            // otherwise they are hidden.
            NaviItemBase.ActivationE Activation = Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree ? enabled : hidden;


            var itemRoot = new NaviItem("root", enabled);
            var treeRoot = new TreeNode<NaviItemBase>(itemRoot);

            var itemSession = new NaviItem("Session", enabled);
            TreeNode<NaviItemBase> ndSession = treeRoot.AddChild(itemSession);
            var itemLoad = new NaviItem("Load latest preset", NaviItem.ReasonE.OnLoadLatest, enabled);
            ndSession.AddChild(itemLoad);
            itemLoad = new NaviItem("Load backup preset", NaviItem.ReasonE.OnLoadSerialDefault, enabled);
            ndSession.AddChild(itemLoad);
            itemLoad = new NaviItem("Load default", NaviItem.ReasonE.OnLoadInstrumentDefault, enabled);
            ndSession.AddChild(itemLoad);
            var itemSave = new NaviItem("Save as latest preset", NaviItem.ReasonE.OnSaveLatest, enabled);
            ndSession.AddChild(itemSave);
            itemSave = new NaviItem("Save as backup preset", NaviItem.ReasonE.OnSaveSerialDefault, enabled);
            ndSession.AddChild(itemSave);
            itemSave = new NaviItem("Save as default", NaviItem.ReasonE.OnSaveInstrumentDefault, enabled);
            ndSession.AddChild(itemSave);

            itemLoad = new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, enabled);
            ndSession.AddChild(itemLoad);
            itemSave = new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, enabled);
            ndSession.AddChild(itemSave);

            var itemDisc = new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, enabled);
            ndSession.AddChild(itemDisc);

            // The Data branch is enabled by its own beta flag, and without that flag it falls back
            // to the full-menu setting.
            var itemData = new NaviItem("Data", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? enabled : Activation);
            TreeNode<NaviItemBase> ndData = treeRoot.AddChild(itemData);
            var itemSubData = new NaviItem("Average and stddev", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? enabled : Activation);
            TreeNode<NaviItemBase> ndDataSub = ndData.AddChild(itemSubData);

            ndDataSub.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, enabled));
            ndDataSub.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, enabled));
            ndDataSub.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, enabled));
            ndDataSub.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, enabled));
            ndDataSub.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, enabled));
            ndDataSub.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, enabled));
            ndDataSub.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, enabled));

            // Settings / ...
            var itemSettings = new NaviItem("Settings", enabled);
            TreeNode<NaviItemBase> ndSettings = treeRoot.AddChild(itemSettings);

            ndSettings.AddChild(new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon, enabled));

            var itemStepMotorSettings = new NaviItem("Microstep resolution", NaviItem.ReasonE.Unknown, enabled);
            var ndStepMotorSettings = ndSettings.AddChild(itemStepMotorSettings);

            // The number after each label is passed as data to OnStepsChanged, where it is cast to
            // int and sent to the motor, so these values must stay ints from 0 to 8.
            ndStepMotorSettings.AddChild(new NaviItem("[0]: Fullstep", NaviItem.ReasonE.OnStepsChanged, enabled, 0));
            ndStepMotorSettings.AddChild(new NaviItem("[1]: Halfstep", NaviItem.ReasonE.OnStepsChanged, enabled, 1));
            ndStepMotorSettings.AddChild(new NaviItem("[2]: 4 microsteps", NaviItem.ReasonE.OnStepsChanged, enabled, 2));
            ndStepMotorSettings.AddChild(new NaviItem("[3]: 8 microsteps", NaviItem.ReasonE.OnStepsChanged, enabled, 3));
            ndStepMotorSettings.AddChild(new NaviItem("[4]: 16 microsteps", NaviItem.ReasonE.OnStepsChanged, enabled, 4));
            ndStepMotorSettings.AddChild(new NaviItem("[5]: 32 microsteps", NaviItem.ReasonE.OnStepsChanged, enabled, 5));
            ndStepMotorSettings.AddChild(new NaviItem("[6]: 64 microsteps", NaviItem.ReasonE.OnStepsChanged, enabled, 6));
            ndStepMotorSettings.AddChild(new NaviItem("[7]: 128 microsteps", NaviItem.ReasonE.OnStepsChanged, enabled, 7));
            ndStepMotorSettings.AddChild(new NaviItem("[8]: 256 microsteps", NaviItem.ReasonE.OnStepsChanged, enabled, 8));

            // The Units branch itself is built with hidden (NotVisible), so its unit entries are built
            // but do not show.
            var itemUnit = new NaviItem("Units", hidden);
            var ndUnit = ndSettings.AddChild(itemUnit);

            var itemUnitType0 = new NaviItem("Temperature", enabled);
            var ndUnitType0 = ndUnit.AddChild(itemUnitType0);

            ndUnitType0.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInCelsius));
            ndUnitType0.AddChild(new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInKelvin));
            ndUnitType0.AddChild(new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInFahrenheit));

            var itemUnitType1 = new NaviItem("Pressure", enabled);
            var ndUnitType1 = ndUnit.AddChild(itemUnitType1);

            ndUnitType1.AddChild(new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInPascal));
            ndUnitType1.AddChild(new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInHectoPascal));
            ndUnitType1.AddChild(new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInMilliBar));
            ndUnitType1.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInBar));
            ndUnitType1.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInPsia));

            var itemUnitType2 = new NaviItem("Flow", enabled);
            var ndUnitType2 = ndUnit.AddChild(itemUnitType2);

            ndUnitType2.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.FlowInLitersPerMinute));
            ndUnitType2.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.FlowInLitersPerHour));

            var itemUnitType3 = new NaviItem("Absolute humidity", enabled);
            var ndUnitType3 = ndUnit.AddChild(itemUnitType3);

            ndUnitType3.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInGrammPerLiter));
            ndUnitType3.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInGrammPerMeters3));
            ndUnitType3.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));

            var itemUnitType4 = new NaviItem("Current", enabled);
            var ndUnitType4 = ndUnit.AddChild(itemUnitType4);

            ndUnitType4.AddChild(new NaviItem("uA", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.CurrentInMicroAmperes));
            ndUnitType4.AddChild(new NaviItem("mA", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.CurrentInMilliAmperes));
            ndUnitType4.AddChild(new NaviItem("A", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.CurrentInAmperes));

            var itemUnitType5 = new NaviItem("Voltage", enabled);
            var ndUnitType5 = ndUnit.AddChild(itemUnitType5);

            ndUnitType5.AddChild(new NaviItem("mV", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.VoltageInMilliVolts));
            ndUnitType5.AddChild(new NaviItem("V", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.VoltageInVolts));

            // The language items pass the language name as data; PostActionHandler has no case for
            // OnLanguageChanged.
            var itemLanguage = new NaviItem("Language", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport ? enabled : Activation);
            var ndLanguage = ndSettings.AddChild(itemLanguage);
            ndLanguage.AddChild(new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, enabled, "Development"));
            ndLanguage.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, enabled, "English"));
            ndLanguage.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, enabled, "German"));
            ndLanguage.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, enabled, "French"));

            var itemTools = new NaviItem("Tools", Activation);
            TreeNode<NaviItemBase> ndTools = treeRoot.AddChild(itemTools);
            // MiniTerm uses Activation for both its branch and its item, so it only appears with
            // the full menu tree flag.
            ndTools.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, Activation));

            return treeRoot;
        }

        #endregion AddContentMenu specific stuff
    }
}
