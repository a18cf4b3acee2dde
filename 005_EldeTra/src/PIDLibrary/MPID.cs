using DRASATIX.WPF.Tools.Physics;
using DRASATIX.WPF.Tools.Command;
using System.Xml.Serialization;

namespace PIDLibrary
{
    /// <summary>
    /// Settings of a PID controller, kept in the step motor preset. The process value range
    /// (OP_PVMin..OP_PVMax) scales process and set point to fractions of that range; the gains and
    /// the integral limits work on those fractions; the output range (OP_OutMin..OP_OutMax) and
    /// OP_OutOffset are in the units of the driven output (e.g. motor steps).
    /// </summary>
    public class MPID : ObservableClass
    {
        private double _p = 1.0;
        private double _i;
        private double _d;
        private double _iMin = -1.0;
        private double _iMax = 1.0;
        private double _pvMin;
        private double _pvMax = 100.0;
        private double _outMin;
        private double _outMax = 100.0;
        private double _outOffset;
        private double _sp;
        private Physics.UnitE _spUnit;

        /// <summary>
        /// Proportional gain: scaled output per scaled error.
        /// </summary>
        [XmlElement("P")]
        public double OP_P { get { return _p; } set { _p = value; RaisePropertyChanged(); } }

        /// <summary>
        /// Integral gain: scaled output per scaled error and second.
        /// </summary>
        [XmlElement("I")]
        public double OP_I { get { return _i; } set { _i = value; RaisePropertyChanged(); } }

        /// <summary>
        /// Derivative gain: scaled output per scaled error change per second.
        /// </summary>
        [XmlElement("D")]
        public double OP_D { get { return _d; } set { _d = value; RaisePropertyChanged(); } }

        /// <summary>
        /// Lower limit of the integral term (scaled).
        /// </summary>
        [XmlElement("IMin")]
        public double OP_IMin { get { return _iMin; } set { _iMin = value; RaisePropertyChanged(); } }

        /// <summary>
        /// Upper limit of the integral term (scaled).
        /// </summary>
        [XmlElement("IMax")]
        public double OP_IMax { get { return _iMax; } set { _iMax = value; RaisePropertyChanged(); } }

        /// <summary>
        /// Process value that scales to 0.
        /// </summary>
        [XmlElement("PVMin")]
        public double OP_PVMin { get { return _pvMin; } set { _pvMin = value; RaisePropertyChanged(); } }

        /// <summary>
        /// Process value that scales to 1.
        /// </summary>
        [XmlElement("PVMax")]
        public double OP_PVMax { get { return _pvMax; } set { _pvMax = value; RaisePropertyChanged(); } }

        /// <summary>
        /// Lowest output; a scaled output of 0.
        /// </summary>
        [XmlElement("OutMin")]
        public double OP_OutMin { get { return _outMin; } set { _outMin = value; RaisePropertyChanged(); } }

        /// <summary>
        /// Highest output; a scaled output of 1.
        /// </summary>
        [XmlElement("OutMax")]
        public double OP_OutMax { get { return _outMax; } set { _outMax = value; RaisePropertyChanged(); } }

        /// <summary>
        /// Output added to the controller's result, in output units.
        /// </summary>
        [XmlElement("OutOffset")]
        public double OP_OutOffset { get { return _outOffset; } set { _outOffset = value; RaisePropertyChanged(); } }

        /// <summary>
        /// Set point, as the preset last gave it.
        /// </summary>
        [XmlElement("SP")]
        public double OP_SP { get { return _sp; } set { _sp = value; RaisePropertyChanged(); } }

        /// <summary>
        /// Unit of the set point.
        /// </summary>
        [XmlElement("SPUnit")]
        public Physics.UnitE OP_SPUnit { get { return _spUnit; } set { _spUnit = value; RaisePropertyChanged(); } }
    }
}
