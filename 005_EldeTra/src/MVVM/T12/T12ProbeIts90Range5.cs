using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace EldeTra.MVVM.T12
{
    /// <summary>
    /// CategoryOrder fixes the order of groups in the property grid, including groups whose
    /// properties the base class supplies.
    /// </summary>
    [Serializable]
    [CategoryOrder("Main settings", 1)]
    [CategoryOrder("Resistance", 2)]
    [CategoryOrder("CVD Coeffs", 3)]
    [CategoryOrder("ITS-90 Coeffs", 4)]
    [CategoryOrder("ITS-90 Coeffs (range 4)", 5)]
    [CategoryOrder("ITS-90 Coeffs (range 5)", 6)]
    [CategoryOrder("Options", 7)]
    public class T12ProbeIts90Range5 : T12ProbeHeader
    {
        /// <summary>
        /// Property-grid adapter over a T12Probe that exposes RTPW and the range-5 ITS-90
        /// coefficients A5 and B5. Each property reads and writes straight through _t12Probe,
        /// inherited from T12ProbeHeader.
        /// </summary>
        public T12ProbeIts90Range5(T12Probe t12Probe)
            : base(t12Probe)
        {
        }

        [Category("Resistance")]
        [Browsable(true)]
        public double RTPW
        {
            get
            {
                return _t12Probe.RTPW;
            }
            set
            {
                // Boxed double comparison: a changed value marks the probe modified, and NaN
                // replaced by NaN counts as unchanged. IsModified is only ever set to true here.
                if (!object.Equals(_t12Probe.RTPW, value))
                {
                    IsModified = true;
                }

                // The value is written and the change raised even when it is unchanged.
                _t12Probe.RTPW = value;
                RaisePropertyChanged("RTPW");
            }
        }

        // ITS-90 Coeffs range 5

        [Category("ITS-90 Coeffs (range 5)")]
        [Browsable(true)]
        [DisplayName("A5")]
        public double A5
        {
            get
            {
                return _t12Probe.A5;
            }
            set
            {
                if (!object.Equals(_t12Probe.A5, value))
                {
                    IsModified = true;
                }

                _t12Probe.A5 = value;
                RaisePropertyChanged("A5");
            }
        }

        [Category("ITS-90 Coeffs (range 5)")]
        [Browsable(true)]
        [DisplayName("B5")]
        public double B5
        {
            get
            {
                return _t12Probe.B5;
            }
            set
            {
                if (!object.Equals(_t12Probe.B5, value))
                {
                    IsModified = true;
                }

                _t12Probe.B5 = value;
                RaisePropertyChanged("B5");
            }
        }
    }
}
