/*
 * Converts a resistance ratio to an ITS-90 temperature by two separate routes, each choosing its
 * below-zero or above-zero formulas by whether the ratio is under 1. The instance route divides a
 * resistance by R001 and subtracts a deviation from coeffB0 or coeffA0. It then searches step by
 * step from 273.16 K for the temperature whose reference ratio (WRT90b0 or WRT90a0) matches,
 * returning kelvin. The static route clamps its inputs, takes a deviation from the passed
 * coefficients and evaluates the closed-form inverse polynomials in CalcTk.
 */
using System;


namespace EldeTra.MVVM.T12
{
    //------------------------------------------------------------------------------------------------------------------

    internal class ITS90_Math
    {
        #region inner classes

        public class CoeffAboveZero
        {
            public double a, b, c, d;
        }

        public class CoeffBelowZero
        {
            /// <summary>
            /// Deviation coefficients for ratios below 1; DEVb0 reads only a and b.
            /// </summary>
            public double a, b;
            public double[] c = new double[6];
        }

        #endregion
        //--------------------------------------------------------------------------------------------------------------
        #region Properties

        private double r0;
        /// <summary>
        /// This is the divisor in CalcTemperature, so it must be set to a non-zero value before
        /// that call.
        /// </summary>
        public double R001 { get { return r0; } set { r0 = value; } }
        public CoeffAboveZero coeffA0;
        public CoeffBelowZero coeffB0;

        #endregion
        //==============================================================================================================
        #region Fields

        double[] a = new double[] { 
			-2.13534729, 3.1832472, -1.80143597, 
			0.71727204,0.50344027, -0.61899395, 
			-0.05332322, 0.28021362, 
			0.10715224, -0.29302865, 
			0.04459872, 0.11868632, 
			-0.05248134 };

        /// <summary>
        /// Coefficients of UmkehrfunktionUnter0; CalcTk repeats the same values inline in its wr
        /// &lt; 1 branch.
        /// </summary>
        double[] b = new double[] { 
			0.183324722, 0.240975303, 0.209108771, 
			0.190439972,0.142648498, 0.077993465, 
			0.012475611, -0.032267127, -0.075291522, 
			-0.05647067, 0.076201285, 0.123893204, 
			-0.029201193, -0.091173542, 0.001317696, 
			0.026025526 };

        double[] c = new double[] { 
			2.78157254, 1.64650916, -0.1371439, 
			-0.00649767, -0.00234444, 0.00511868, 
			0.00187982, -0.00204472,-0.00046122, 
			0.00045724 };

        /// <summary>
        /// Coefficients of UmkehrfunktionUeber0, also written out inline in the wr &gt;= 1 branch
        /// of CalcTk.
        /// </summary>
        double[] d = new double[] { 
			439.932854, 472.41802, 37.684494, 7.472018, 
			2.920828, 0.005184, -0.963864,-0.188732, 
			0.191203, 0.049025 };

        #endregion
        //--------------------------------------------------------------------------------------------------------------
        #region methods

        public ITS90_Math()
        {
            this.coeffA0 = new CoeffAboveZero();
            this.coeffB0 = new CoeffBelowZero();
        }

        /// <summary>
        /// Sums c[0..9] as a power series in (T - 754.15)/481. At T = 273.16 the argument is about
        /// -1 and the ratio comes out at about 1.
        /// </summary>
        private double WRT90a0(double t90)
        {
            double x = c[0];
            for (int i = 1; i <= 9; i++)
            {
                x += c[i] * System.Math.Pow((t90 - 754.15) / 481, i);
            }
            return x;
        }
        /// <summary>
        /// Power series of the field a in (ln(T/273.16) + 1.5)/1.5, returned through exp. At T =
        /// 273.16 the argument is 1, the 13 coefficients sum to about 0 and the ratio is about 1.
        /// </summary>
        private double WRT90b0(double T90)
        {
            double x = a[0];
            for (int i = 1; i <= 12; i++)
            {
                x += a[i] * System.Math.Pow((System.Math.Log(T90 / 273.16, System.Math.E) + 1.5) / 1.5, i);
            }
            return System.Math.Exp(x);
        }

        private double DEVa0(double WT90)
        {
            // Terms are taken in order and the first zero coefficient ends the sum, so b, c and d
            // count only when every earlier one is non-zero. The d term is added only above the
            // ratio that WRT90a0 gives at 933.473.
            if (coeffA0.a == 0) return 0;
            double x = coeffA0.a * (WT90 - 1);
            if (coeffA0.b == 0) return x;
            x += coeffA0.b * System.Math.Pow(WT90 - 1, 2);
            if (coeffA0.c == 0) return x;
            x += coeffA0.c * System.Math.Pow(WT90 - 1, 3);
            if (coeffA0.d == 0) return x;
            if (WT90 > WRT90a0(933.473)) x += coeffA0.d * System.Math.Pow(WT90 - WRT90a0(933.473), 2);
            return x;
        }

        private double DEVb0(double WT90)
        {
            return this.coeffB0.a * (WT90 - 1) + this.coeffB0.b * (WT90 - 1) * System.Math.Log(WT90, System.Math.E);
        }

        private double CalcWRT90a0(double target, double error, double temperature, int cnt)
        {
            // Each call uses up one count, and the search returns 0 once the count runs out, so a
            // first call with 150 evaluates at most 149 temperatures.
            cnt--;
            if (cnt == 0) return 0;

            double currentval = WRT90a0(temperature);
            if (System.Math.Abs(currentval - target) < error) return temperature;

            // The next guess reduces to T + 100·(target - current). For example, a target of 1.1
            // against a ratio of about 1 at 273.16 moves the guess to about 283.16.
            return CalcWRT90a0(target, error, ((target - currentval) * 100 / temperature + 1) * temperature, cnt);
        }

        private double CalcWRT90b0(double target, double error, double temperature, int cnt)
        {
            cnt--;
            if (cnt == 0) return 0;

            double currentval = WRT90b0(temperature);
            if (System.Math.Abs(currentval - target) < error) return temperature;

            return CalcWRT90b0(target, error, ((target - currentval) * 100 / temperature + 1) * temperature, cnt);
        }

        public double CalcTemperature(double rt90)
        {
            double t = 0, wr;
            // Below ratio 1 the coeffB0 deviation and the WRT90b0 search apply, otherwise coeffA0
            // and WRT90a0. Both searches start at 273.16 with a tolerance of 1e-9 and return
            // kelvin, or 0 if no match is found.
            wr = rt90 / r0;     // RTPW/R(T) → W(RT90) 
            if (wr < 1)
            {
                t = DEVb0(wr);         //  W(RT90) ≙ W(Rt) 
                return CalcWRT90b0(wr - t, 1e-9, 273.16, 150);  //  W(RT) → T(RT) 
            }

            t = DEVa0(wr);             //  W(RT90) ≙ W(Rt) 
            return CalcWRT90a0(wr - t, 1e-9, 273.16, 150);     //  W(RT) → T(RT) 

        }

        /// <summary>
        /// Same polynomial as the wr &gt;= 1 branch of CalcTk but without the + 273.15, so the
        /// value is on the Celsius scale, while UmkehrfunktionUnter0 gives kelvin.
        /// </summary>
        private double UmkehrfunktionUeber0(double wrt90)
        {
            double x = d[0];
            for (int i = 1; i <= 9; i++)
            {
                x += d[i] * System.Math.Pow((wrt90 - 2.64) / 1.64, i);
            }
            return (x);
        }

        private double UmkehrfunktionUnter0(double wrt90)
        {
            double x = b[0];
            for (int i = 1; i <= 15; i++)
            {
                x += b[i] * System.Math.Pow((System.Math.Pow(wrt90, 1.0 / 6.0) - 0.65) / 0.35, i);
            }
            return (x * 273.16);
        }

        #endregion
        //--------------------------------------------------------------------------------------------------------------
        #region ACLARET

        public static double Its90C(double rtpw, double a, double b, double c, double a4, double b4, double r)
        {
            double K = Its90K(rtpw, a, b, c, a4, b4, r);
            return K - 273.15;
        }

        public static double Its90Sr5C(double rtpw, double a5, double b5, double r)
        {
            double K = Its90Sr5K(rtpw, a5, b5, r);
            return K - 273.15;
        }

        public static double Its90K(double rtpw, double a, double b, double c, double a4, double b4, double r)
        {
            // Clamping rtpw to [0.01, 2000] and the ratio to [0.01, 4] keeps the divisor and the
            // logarithm's argument positive.
            rtpw = Contain(rtpw, 0.01, 2000);

            double w = r / rtpw;
            w = Contain(w, 0.01, 4);

            double dw = w - 1;

            double Dev; //Deviation
            // From ratio 1 upward the deviation is the cubic a·dw + b·dw² + c·dw³ in Horner form;
            // below 1 it is a4·dw + b4·dw·ln w.
            if (w >= 1)
            {
                Dev = ((c * dw + b) * dw + a) * dw;
            }
            else
            {
                Dev = a4 * dw + b4 * dw * Math.Log(w);
            }

            return CalcTk(w - Dev);
        }

        public static double Its90Sr5K(double rtpw, double a5, double b5, double r)
        {
            rtpw = Contain(rtpw, 0.01, 2000);

            double w = Contain(r / rtpw, 0.01, 4);

            double dw = w - 1;

            // A single quadratic, a5·dw + b5·dw², serves both sides of ratio 1.
            double Dev = (b5 * dw + a5) * dw;

            return CalcTk(w - Dev);
        }

        private static double CalcTk(double wr)
        {
            // The ratio is clamped to [0.1, 4]. For example, wr = 1 gives zwr = -1, where the ten
            // terms cancel to about 0, so Tk = 273.15.
            wr = Contain(wr, 0.1, 4);

            double Tk; //Tk
            if (wr >= 1)
            {
                double zwr = (wr - 2.64) / 1.64;

                Tk = (
                    ((((((((0.049025 * zwr + 0.191203)
                    * zwr - 0.188732) * zwr - 0.963864) * zwr + 0.005184) * zwr + 2.920828)
                    * zwr + 7.472018) * zwr + 37.684494) * zwr + 472.41802) * zwr + 439.932854) + 273.15;
            }
            else
            {
                double zwr = (Math.Pow(wr, 1 / (double)6) - 0.65) / 0.35;
                Tk = (
                   (
                   (
                   (
                   (
                   (
                   (
                   (
                   (
                   (
                   (
                   (
                   (
                   (
                   (0.026025526 * zwr + 0.001317696) * zwr - 0.091173542) * zwr - 0.029201193) * zwr + 0.123893204) * zwr + 0.076201285) * zwr - 0.05647067) * zwr - 0.075291522) * zwr - 0.032267127) * zwr + 0.012475611) * zwr + 0.077993465) * zwr + 0.142648498) * zwr + 0.190439972) * zwr + 0.209108771) * zwr + 0.240975303) * zwr + 0.183324722) * 273.16;
            }

            return Tk;
        }
        #endregion
        //--------------------------------------------------------------------------------------------------------------
        #region tools

        private static double Contain(double value, double min, double max)
        {
            // Clamps into [min, max]; for example, Contain(5000, 0.01, 2000) is 2000.
            double v = value < min ? min : value;
            v = value > max ? max : v;
            return v;
        }
        #endregion
        //--------------------------------------------------------------------------------------------------------------
    }
}
