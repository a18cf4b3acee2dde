/*
 * Stores serializable settings for a step motor: model, control mode, manual position, a flow or
 * pressure reference with its channel and set point, and a PID controller. Most properties use a
 * backing field and call RaisePropertyChanged with the property's name. Their XmlElement names
 * drop the OP_ prefix. Setting a flow or pressure set point or unit also writes into PID, which
 * its initializer creates before any setter runs. The model constructor may replace the generic
 * initialization file path with a model-specific one.
 */
using DRASATIX.WPF.Tools.Physics;
using System;
using System.Xml.Serialization;
using static EldeTra.MVVM.Instruments.DRASATIX.StepMotor.VMStepMotorSettings;

namespace EldeTra.Configuration
{
    public class PresetInstrumentStepMotor : PresetInstrumentBase
    {
        #region Enums

        public enum ModeE
        {
            ManuallyPosition=0,
            PIDController=1,
            CustomPIDController=2
        }

        public enum ModelE
        {
            ModelUndefined,
            TMCL1140,
            TMCL1160,
        }

        public enum ReferenceTypeE
        {
            Flow,
            Pressure
        }
        #endregion

        /// <summary>
        /// XmlSerializer uses this constructor. It leaves the model undefined and InitConfigPath at
        /// its generic default.
        /// </summary>
        public PresetInstrumentStepMotor()
        {
            _model = ModelE.ModelUndefined;
        }

        public PresetInstrumentStepMotor(ModelE model)
        {
            _model = model;
            // TMCL1140 selects Default_TMCL1141.smi and TMCL1160 selects Default_TMCL1160.smi.
            // ModelUndefined and any other value keep Default.smi.
            switch(model)
            {
                case ModelE.TMCL1140:
                    InitConfigPath = DRASATIX.WPF.Tools.Environment.Directories.ApplicationDirectory + @"\settings\Presets\StepMotor\Initialization\Default_TMCL1141.smi";
                    break;
                case ModelE.TMCL1160:
                    InitConfigPath = DRASATIX.WPF.Tools.Environment.Directories.ApplicationDirectory + @"\settings\Presets\StepMotor\Initialization\Default_TMCL1160.smi";
                    break;
                case ModelE.ModelUndefined:                
                default:
                    break;
            }
        }

        private ModelE _model;
        [XmlElement("Model")]
        public ModelE OP_Model 
        { 
            get { return _model; }
            set { _model = value; RaisePropertyChanged("OP_Model"); } 
        }
        
        private ModeE _mode;
        [XmlElement("Mode")]
        public ModeE OP_Mode
        {
            get { return _mode; }
            set { _mode = value; RaisePropertyChanged("OP_Mode"); }
        }

        [XmlElement("PositionMode")]
        public PositionModeE OP_PositionMode
        {
            get { return _positionMode; }
            set { _positionMode = value; RaisePropertyChanged("OP_PositionMode"); }
        }
        private PositionModeE _positionMode;

        [XmlElement("PositionSet")]
        public double OP_PositionSet
        {
            get { return _positionSet; }
            set {  _positionSet = value; RaisePropertyChanged("OP_PositionSet"); }
        }
        private double _positionSet;

        /// <summary>
        /// These two flags are plain auto-properties that raise no change notification.
        /// </summary>
        public bool SetPositionManually { get; set; }
        public bool UseCustomPIDController { get; set; }

        /// <summary>
        /// The initializer runs before either constructor body, so the model constructor can
        /// overwrite this default.
        /// </summary>
        public string InitConfigPath { get; set; } = DRASATIX.WPF.Tools.Environment.Directories.ApplicationDirectory + @"\settings\Presets\StepMotor\Initialization\Default.smi";

        [XmlElement("ReferenceType")]
        public ReferenceTypeE OP_ReferenceType
        {
            get { return _referenceType; }
            set { _referenceType = value; RaisePropertyChanged("OP_ReferenceType"); }
        }
        private ReferenceTypeE _referenceType;

        #region Pressure as reference
        /// <summary>
        /// UsePressure and UseFlow are stored independently of OP_ReferenceType.
        /// </summary>
        public bool UsePressure { get; set; }

        [XmlElement("PressureChannel")]
        public Channel OP_PressureChannel
        {
            get { return _pressureChannel; }
            set { _pressureChannel = value; RaisePropertyChanged("OP_PressureChannel"); }
        }
        [XmlElement("SetPointPressure")]
        private Channel _pressureChannel = new Channel();

        /// <summary>
        /// Writes PID.OP_SP just as the flow set point does. Whichever of the two was set last is
        /// the value PID holds.
        /// </summary>
        public double OP_SetPointPressure
        {
            get { return _setPointPressure; }
            set
            {
                _setPointPressure = value;
                PID.OP_SP = value;
                RaisePropertyChanged("OP_SetPointPressure");
            }
        }
        private double _setPointPressure;

        [XmlElement("SetPointPressureUnit")]
        public Physics.UnitE OP_SetPointPressureUnit
        {
            get { return _setPointPressureUnit; }
            set
            {
                // Unknown is ignored: the stored unit and PID.OP_SPUnit keep their previous values
                // and no notification is raised.
                if (value != Physics.UnitE.Unknown)
                {
                    _setPointPressureUnit = value;
                    PID.OP_SPUnit = value;
                    RaisePropertyChanged("OP_SetPointPressureUnit");
                }
            }
        }
        private Physics.UnitE _setPointPressureUnit;
        #endregion

        #region Flow as reference       
        public bool UseFlow { get; set; }

        [XmlElement("FlowChannel")]
        public Channel OP_FlowChannel
        {
            get { return _flowChannel; }
            set { _flowChannel = value; RaisePropertyChanged("OP_FlowChannel"); }
        }
        private Channel _flowChannel = new Channel();

        [XmlElement("SetPointFlow")]
        public double OP_SetPointFlow
        {
            get { return _setPointFlow; }
            set
            {
                _setPointFlow = value;
                PID.OP_SP = value; 
                RaisePropertyChanged("OP_SetPointFlow");
            }
        }
        private double _setPointFlow;

        [XmlElement("SetPointFlowUnit")]
        public Physics.UnitE OP_SetPointFlowUnit
        {
            get { return _setPointFlowUnit; }
            set
            {
                // Follows the same rule as the pressure unit. Since both setters write
                // PID.OP_SPUnit, the unit set last is the one PID holds.
                if (value != Physics.UnitE.Unknown)
                {
                    _setPointFlowUnit = value;
                    PID.OP_SPUnit = value;
                    RaisePropertyChanged("OP_SetPointFlowUnit");
                }
            }
        }
        private Physics.UnitE _setPointFlowUnit;
        #endregion

        #region Advanced
        /// <summary>
        /// Created by its initializer so the set point setters can write into it during
        /// construction and XML loading. Assigning a new PID does not copy the current set points
        /// into it.
        /// </summary>
        public PIDLibrary.MPID PID { get; set; } = new PIDLibrary.MPID();

        [XmlElement("UseCustomOutput")]
        public bool OP_UseCustomOutput
        {
            get { return _useCustomOutput; }
            set { _useCustomOutput = value; RaisePropertyChanged("OP_UseCustomOutput"); }
        }
        private bool _useCustomOutput;
        #endregion

        #region Help nested classes
        /// <summary>
        /// Names the channel used as flow or pressure reference by instrument key, serial and
        /// channel key. Serial and ChannelKey start with fixed default strings until they are set.
        /// </summary>
        public class Channel : DRASATIX.WPF.Tools.Command.ObservableClass
        {
            public EldeTra.instruments.InstrumentCommunications.KeyE InstrumentKey { get; set; }
            public string Serial { get; set; } = "00-0000";
            public string ChannelKey { get; set; } = "Undefined";
        }
        #endregion
    }
}
