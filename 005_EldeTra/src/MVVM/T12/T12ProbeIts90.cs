/*
 * Shows a probe's ITS-90 values in a property grid: RTPW under Resistance, then the deviation
 * coefficients Ax, Bx and Cx (labelled A, B and C), then A4 and B4 in a range 4 category. These
 * sit between the header's main settings and its options. Every property passes straight through
 * to the wrapped probe and raises its change notification by property name, not by display name.
 */
using System;
using System.ComponentModel;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace EldeTra.MVVM.T12
{
    /// <summary>
    /// Property-grid view of a probe in ITS-90 mode: RTPW, the deviation coefficients above the
    /// triple point (A, B, C) and those of range 4 below it, on top of the header.
    /// </summary>
    [Serializable]
    [CategoryOrder("Main settings", 1)]
    [CategoryOrder("Resistance", 2)]
    [CategoryOrder("ITS-90 Coeffs", 4)]
    [CategoryOrder("ITS-90 Coeffs (range 4)", 5)]
    [CategoryOrder("Options", 7)]
    public class T12ProbeIts90 : T12ProbeHeader
    {
        public T12ProbeIts90(T12Probe t12Probe)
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
                _t12Probe.RTPW = value;
                RaisePropertyChanged("RTPW");
            }
        }

        /// <summary>
        /// The grid labels these A, B and C, while the properties and their notifications keep the
        /// names Ax, Bx and Cx, so code that binds to or listens for them must use the real names.
        /// </summary>
        [Category("ITS-90 Coeffs")]
        [Browsable(true)]
        [DisplayName("A")]
        public double Ax
        {
            get
            {
                return _t12Probe.Ax;
            }
            set
            {
                _t12Probe.Ax = value;
                RaisePropertyChanged("Ax");
            }
        }

        [Category("ITS-90 Coeffs")]
        [Browsable(true)]
        [DisplayName("B")]
        public double Bx
        {
            get
            {
                return _t12Probe.Bx;
            }
            set
            {
                _t12Probe.Bx = value;
                RaisePropertyChanged("Bx");
            }
        }

        [Category("ITS-90 Coeffs")]
        [Browsable(true)]
        [DisplayName("C")]
        public double Cx
        {
            get
            {
                return _t12Probe.Cx;
            }
            set
            {
                _t12Probe.Cx = value;
                RaisePropertyChanged("Cx");
            }
        }

        /// <summary>
        /// Category order 5 puts range 4 right after the main coefficients (4), while order 3 is
        /// the CVD view's coefficient category, so each mode's coefficients keep their own place
        /// relative to Resistance and Options.
        /// </summary>
        [Category("ITS-90 Coeffs (range 4)")]
        [Browsable(true)]
        [DisplayName("A4")]
        public double A4
        {
            get
            {
                return _t12Probe.A4;
            }
            set
            {
                _t12Probe.A4 = value;
                RaisePropertyChanged("A4");
            }
        }

        [Category("ITS-90 Coeffs (range 4)")]
        [Browsable(true)]
        [DisplayName("B4")]
        public double B4
        {
            get
            {
                return _t12Probe.B4;
            }
            set
            {
                _t12Probe.B4 = value;
                RaisePropertyChanged("B4");
            }
        }
    }
}
