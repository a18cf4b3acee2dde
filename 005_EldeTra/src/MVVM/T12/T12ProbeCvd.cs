/*
 * Shows a probe's R0 and its Callendar-Van Dusen coefficients A, B and C in a property grid, under
 * the Resistance and CVD Coeffs categories. These sit between the header's main settings and its
 * options. Each property reads and writes the wrapped probe directly, then notifies the grid, so
 * the view keeps no values of its own.
 */
using System;
using System.ComponentModel;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace EldeTra.MVVM.T12
{
    /// <summary>
    /// Property-grid view of a probe in CVD mode: R0 and the Callendar-Van Dusen coefficients on
    /// top of the header.
    /// </summary>
    [Serializable]
    [CategoryOrder("Main settings", 1)]
    [CategoryOrder("Resistance", 2)]
    [CategoryOrder("CVD Coeffs", 3)]
    [CategoryOrder("Options", 7)]
    public class T12ProbeCvd : T12ProbeHeader
    {
        public T12ProbeCvd(T12Probe t12Probe)
            : base(t12Probe)
        {
        }

        [Category("Resistance")]
        [Browsable(true)]
        public double R0
        {
            get
            {
                return _t12Probe.R0;
            }
            set
            {
                _t12Probe.R0 = value;
                // The name passed must match the property name, or the grid will not refresh this
                // row.
                RaisePropertyChanged("R0");
            }
        }

        /// <summary>
        /// Category order 3 places these coefficients after Resistance (2) and before Options (7).
        /// </summary>
        [Category("CVD Coeffs")]
        [Browsable(true)]
        public double A
        {
            get
            {
                return _t12Probe.A;
            }
            set
            {
                _t12Probe.A = value;
                RaisePropertyChanged("A");
            }
        }

        [Category("CVD Coeffs")]
        [Browsable(true)]
        public double B
        {
            get
            {
                return _t12Probe.B;
            }
            set
            {
                _t12Probe.B = value;
                RaisePropertyChanged("B");
            }
        }

        [Category("CVD Coeffs")]
        [Browsable(true)]
        public double C
        {
            get
            {
                return _t12Probe.C;
            }
            set
            {
                _t12Probe.C = value;
                RaisePropertyChanged("C");
            }
        }
    }
}
