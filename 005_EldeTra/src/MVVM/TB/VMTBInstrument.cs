/*
 * Defines a serializable probe record with coefficients for two calculation modes and a helper
 * that converts a resistance into a temperature by iteratively inverting reference polynomials. It
 * also defines an instrument view model. CalcTemperature divides the resistance by R001, picks a
 * branch by whether that ratio is below 1, subtracts a deviation built from the probe
 * coefficients, then searches for the temperature whose reference ratio matches. The view model
 * copies the instrument's measured temperature after each data update and sends the nominal
 * setpoint over the reader's serial port when its command runs.
 */
using EldeTra.MVVM.Basic;
using NLog;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace EldeTra.MVVM.TB
{
    #region T12Probe
    /// <summary>
    /// Sortable by label through IComparable. The field initializers and SetDefaultValues set the
    /// same CVD defaults.
    /// </summary>
    [Serializable]
    public class T12Probe : IComparable
    {
        private string label = "new Probe";
        private double r0 = 100;
        private double a = 0.0039083;
        private double b = -0.000000577500;
        private double c = -0.000000000004183;

        /// <summary>
        /// RTPW starts at 100, while the other ITS-90 coefficients start at zero.
        /// </summary>
        private double its90rtpw = 100;
        private double its90a4;
        private double its90b4;
        private double its90a7;
        private double its90b7;
        private double its90c7;

        /// <summary>
        /// New probes use CVD mode until TemperatureCalculationMode is changed.
        /// </summary>
        private CalculationMode calculationMode = CalculationMode.CVD;

        /// <summary>
        /// Identity and change-date text, both plain strings with no format enforced.
        /// </summary>
        private string guid;
        private string dateLastChange;

        [Category("CVD Coeffs")]
        public double R0
        {
            get { return r0; }
            set { r0 = value; }
        }

        [Category("CVD Coeffs")]
        public double A
        {
            get { return a; }
            set { a = value; }
        }

        [Category("CVD Coeffs")]
        public double B
        {
            get { return b; }
            set { b = value; }
        }

        [Category("CVD Coeffs")]
        public double C
        {
            get { return c; }
            set { c = value; }
        }

        [Category("ITS-90 Coeffs")]
        public double RTPW
        {
            get { return its90rtpw; }
            set { its90rtpw = value; }
        }

        [Category("ITS-90 Coeffs")]
        public double A4
        {
            get { return its90a4; }
            set { its90a4 = value; }
        }

        [Category("ITS-90 Coeffs")]
        public double B4
        {
            get { return its90b4; }
            set { its90b4 = value; }
        }


        [Category("ITS-90 Coeffs")]
        public double A7
        {
            get { return its90a7; }
            set { its90a7 = value; }
        }

        [Category("ITS-90 Coeffs")]
        public double B7
        {
            get { return its90b7; }
            set { its90b7 = value; }
        }

        [Category("ITS-90 Coeffs")]
        public double C7
        {
            get { return its90c7; }
            set { its90c7 = value; }
        }

        [Category("Settings")]
        public CalculationMode TemperatureCalculationMode
        {
            get { return calculationMode; }
            set { calculationMode = value; }
        }

        [Category("Settings")]
        public string Label
        {
            get { return label; }
            set { label = value; }
        }

      

        public string DateLastChange
        {
            get { return dateLastChange; }
            set { dateLastChange = value; }
        }

        public string GUID
        {
            get { return guid; }
            set { guid = value; }
        }

        /// <summary>
        /// Each new probe gets a fresh GUID string. The change date is set to the literal text
        /// "now", not a timestamp.
        /// </summary>
        public T12Probe()
        {            
            SetDefaultValues();
            CreateNewGUID();
            DateLastChange = "now";
        }      

        private void CreateNewGUID()
        {
            guid = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Called from the constructor, so an override in a subclass runs before that subclass's
        /// own constructor body. Only the label and CVD coefficients are reset; ITS-90 values,
        /// mode, GUID and date are left unchanged.
        /// </summary>
        public virtual void SetDefaultValues()
        {
             label = "new Probe";
             r0 = 100;
             a = 0.0039083;
             b = -0.000000577500;
             c = -0.000000000004183;
        }

        public override string ToString()
        {
            return label;
        }

        /// <summary>
        /// Orders by Label using string.CompareTo, which is culture-sensitive. Any argument that is
        /// not a T12Probe, including null, throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is T12Probe)
            {
                T12Probe t12 = (T12Probe)obj;
                return this.label.CompareTo(t12.Label);
            }
            throw new ArgumentException("object is not a T12Probe");
        }
    }

    #endregion

    #region ITS90


    /// <summary>
    /// Holds the probe's deviation coefficients and reference resistance R001 and converts a
    /// measured resistance to temperature. The four private arrays are fixed coefficients filled
    /// identically for every instance.
    /// </summary>
    class ITS90_Math
    {
        /// <summary>
        /// defnested class for easier access to data
        /// </summary>
        public class CoeffAboveZero
        {
            /// <summary>
            /// Used when the ratio is 1 or more. DEVa0 stops at the first of these that is zero.
            /// </summary>
            public double a;
            public double b;
            public double c;
            public double d;
        }

        /// <summary>
        /// defnested class for easier access to data
        /// </summary>
        public class CoeffBelowZero
        {
            public double a;
            public double b;
            /// <summary>
            /// Used when the ratio is below 1. DEVb0 reads a and b.
            /// </summary>
            public double[] c = new double[6];
        }

        /// <summary>
        /// CalcTemperature divides by this value, so it must be set to a nonzero value first.
        /// </summary>
        private double r0;
        public double R001
        {
            get { return r0; }
            set { r0 = value; }
        }

        public CoeffAboveZero coeffA0;
        public CoeffBelowZero coeffB0;
        //coeffs for reference function under zero

        private double[] a = new double[]  {    -2.13534729,
                                                3.1832472,
													-1.80143597,
													0.71727204,
													0.50344027,
													-0.61899395,
													-5.332322E-2,
													0.28021362,
													0.10715224,
													-0.29302865,
													4.459872E-2,
													0.11868632,
													-5.248134E-2};
        //coeffs for temperaturecalculation under zero
        private double[] b = new double[] {     0.183324722,
                                                0.240975303,
                                                0.209108771,
                                                0.190439972,
                                                0.142648498,
                                                7.7993465E-2,
                                                1.2475611E-2,
                                                -3.2267127E-2,
                                                -7.5291522E-2,
                                                -5.64706700E-2,
                                                7.6201285E-2,
                                                0.123893204,
                                                -2.92011930E-2,
                                                -9.1173542E-2,
                                                1.317696E-3,
                                                2.6025526E-2};

        private double[] c = new double [] {    2.781572540,
												1.646509160,
												-1.371439e-1,
												-6.49767e-3,
												-2.344440e-3,
												5.118680e-3,
												1.879820e-3,
												-2.044720e-3,
												-4.612200e-4,
												4.572400e-4
											};

        private double[] d = new double []  {   439.932854,
													472.418020,
													37.684494,
													7.472018,
													2.920828,
													5.184000e-3,
													-9.638640e-1,
													-1.887320e-1,
													1.912030e-1,
													4.902500e-2
											};


        public ITS90_Math()
        {
            coeffA0 = new CoeffAboveZero();
            coeffB0 = new CoeffBelowZero();
        }

        /// <summary>
        /// Returns c[0] plus c[i] times the i-th power of (t90 - 754.15)/481, for i from 1 to 9.
        /// </summary>
        private double WRT90a0(double t90)
        {
            double sum = c[0];

            for (int i = 1; i <= 9; i++)
                sum += c[i] * Math.Pow((t90 - 754.15) / 481.0, i);

            return sum;
        }

        /// <summary>
        /// Returns the exponential of a[0] plus a[i] times the i-th power of
        /// (ln(T90/273.16)+1.5)/1.5, for i from 1 to 12. T90 must be positive for the logarithm.
        /// </summary>
        private double WRT90b0(double T90)
        {
            double sum = a[0];

            for (int i = 1; i <= 12; i++)
                sum += a[i] * Math.Pow((Math.Log(T90 / 273.16) + 1.5) / 1.5, i);

            return Math.Exp(sum);
        }

        /// <summary>
        /// Adds terms in the order a, b, c, d and returns as soon as a coefficient is zero, so a
        /// zero a returns 0 even if b is set. The d term applies only when the ratio exceeds the
        /// reference ratio at 933.473.
        /// </summary>
        private double DEVa0(double WT90)
        {
            if (coeffA0.a == 0)
                return 0;
            double sum = coeffA0.a * (WT90 - 1);

            if (coeffA0.b == 0) return sum;
            sum += coeffA0.b * Math.Pow(WT90 - 1, 2);

            if (coeffA0.c == 0) return sum;
            sum += coeffA0.c * Math.Pow(WT90 - 1, 3);

            if (coeffA0.d == 0) return sum;
            if (WT90 > WRT90a0(933.473)) sum += coeffA0.d * Math.Pow(WT90 - WRT90a0(933.473), 2);

            return sum;
        }

        /// <summary>
        /// At a ratio of exactly 1, both terms vanish and the deviation is 0.
        /// </summary>
        private double DEVb0(double WT90)
        {
            return coeffB0.a * (WT90 - 1) + coeffB0.b * (WT90 - 1) * Math.Log(WT90);
        }

        /// <summary>
        /// Each step moves the guess by 100 times the residual, because
        /// ((target-actual)*100/temperature+1)*temperature equals temperature+(target-actual)*100.
        /// For example, a residual of 0.001 at 273.16 gives 273.26. The counter is decremented
        /// before the test, so a start of 150 allows 149 evaluations before returning 0.
        /// </summary>
        private double CalcWRT90a0(double target, double error, double temperature, int cnt)
        {
            //check counter
            cnt--;
            if (cnt == 0) return 0;

            //value to fit?
            double actual = WRT90a0(temperature);
            if (Math.Abs(actual - target) < error) return temperature;

            //calculate new temperature guess
            double nextTemp = ((target - actual) * 100 / temperature + 1) * temperature;

            return CalcWRT90a0(target, error, nextTemp, cnt);
        }

        /// <summary>
        /// Same iteration as CalcWRT90a0, but against the reference function used for ratios below
        /// 1.
        /// </summary>
        private double CalcWRT90b0(double target, double error, double temperature, int cnt)
        {
            //check counter
            cnt--;
            if (cnt == 0) return 0;

            //value to fit?
            double actual = WRT90b0(temperature);
            if (Math.Abs(actual - target) < error) return temperature;

            //calculate new temperature guess
            double nextTemp = ((target - actual) * 100 / temperature + 1) * temperature;

            return CalcWRT90b0(target, error, nextTemp, cnt);
        }

        /// <summary>
        /// For example, R001 = 100 and rt90 = 90 give a ratio of 0.9, so the below-1 deviation is
        /// subtracted and the matching reference is inverted. A ratio of exactly 1 takes the other
        /// branch. Both searches start at 273.16 with tolerance 1e-9 and 150 steps, and return 0 if
        /// no guess fits.
        /// </summary>
        public double CalcTemperature(double rt90)
        {
            double DEV = 0;


            //find first guess for temperature
            double wrt90 = rt90 / r0;
            if (wrt90 < 1.0)
            {
                DEV = DEVb0(wrt90);
                return CalcWRT90b0(wrt90 - DEV, 0.000000001, 273.16, 150);
            }
            else
            {
                DEV = DEVa0(wrt90);
                return CalcWRT90a0(wrt90 - DEV, 0.000000001, 273.16, 150);
            }
        }

        /// <summary>
        /// Evaluates d[0] plus d[i] times the i-th power of (wrt90-2.64)/1.64, for i from 1 to 9,
        /// without iteration.
        /// </summary>
        private double UmkehrfunktionUeber0(double wrt90)
        {
            double sum = d[0];
            for (int i = 1; i <= 9; i++)
                sum += d[i] * Math.Pow((wrt90 - 2.64) / 1.64, i);

            return sum;
        }

        /// <summary>
        /// Evaluates b[0] plus b[i] times the i-th power of (wrt90^(1/6)-0.65)/0.35, for i from 1
        /// to 15, and scales the sum by 273.16 at the end.
        /// </summary>
        private double UmkehrfunktionUnter0(double wrt90)
        {
            double sum = b[0];
            for (int i = 1; i <= 15; i++)
                sum += b[i] * Math.Pow((Math.Pow(wrt90, (1.0 / 6.0)) - 0.65) / 0.35, i);
            return sum * 273.16;
        }
    }
    #endregion
}
#region VM for data in GUI

#endregion

namespace EldeTra.MVVM.TB
{
    /// <summary>
    /// View Model to instrument data from the guage gui (*.xaml)
    /// </summary>
    public class VMTBInstrument : VMBasicInstrument
    {
        /// <summary>
        /// The same reader is also handed to the base class. This typed reference is kept for the
        /// temperature data and serial writes.
        /// </summary>
        private MTBReader tbReader;
        public MTBReader TBReader
        {
            get { return tbReader; }
        }

        private double _satTemperatureNominal;
        public double SatTemperatureNominal
        {
            get { return _satTemperatureNominal; }
            set 
            {
                _satTemperatureNominal = value;
                RaisePropertyChanged("SatTemperatureNominal"); 
            }
        }

        private double _satTemperature;       
        public double SatTemperature
        {
            get { return _satTemperature; }
            set 
            {
                _satTemperature = value;
                RaisePropertyChanged("SatTemperature"); 
            }
        }

        public DRASATIX.WPF.Tools.Command.RelayCommand RelayCommandSetSatTemperature { get; private set; }

        /// <summary>
        /// Subscribing here makes SatTemperature follow each data update. The starting values 0 and
        /// 25 are shown until the first update arrives.
        /// </summary>
        public VMTBInstrument(MTBReader reader) : base(reader, true)
        {
            tbReader = reader;
            tbReader.EvtDataUpdateComplete += new MBasicInstrumentReader.EventDelegate(tbReader_EvtDataUpdateComplete);
            this.SatTemperatureNominal = 0;
            this.SatTemperature = 25;
            RelayCommandSetSatTemperature = new DRASATIX.WPF.Tools.Command.RelayCommand(this.OnRunRelayCommandSetSatTemperature, this.CanExecuteRelayCommandSetSatTemperature);
            
        }

        /// <summary>
        /// Runs on whichever thread raises the reader's event and takes the Temperature entry in SI
        /// units.
        /// </summary>
        private void tbReader_EvtDataUpdateComplete()
        {
            SatTemperature = tbReader.Data.GetValueInUnitSI("Temperature");
        }

        public void UpdateDescriptions()
        {          
        }    

        /// <summary>
        /// The base key list update runs first, then UpdateDescriptions is called.
        /// </summary>
        public override void UpdateKeyList()
        {
            base.UpdateKeyList();
            UpdateDescriptions();
        }

        /// <summary>
        /// Sends the nominal saturator temperature to the instrument
        /// </summary>
        private void OnRunRelayCommandSetSatTemperature()
        {

            // ToString uses the invariant culture, so the decimal separator is always a point,
            // for example "sp=25.5".
            string cmd = "sp=" + this.SatTemperatureNominal.ToString(CultureInfo.InvariantCulture);

            // The command text goes to the reader's serial port as built; nothing here waits for a
            // reply.
            tbReader.WriteToSerialPort(cmd);

        }

        /// <summary>
        /// Always true, so the command is never disabled.
        /// </summary>
        private bool CanExecuteRelayCommandSetSatTemperature()
        {
            return true;
        }
       
    }
}
