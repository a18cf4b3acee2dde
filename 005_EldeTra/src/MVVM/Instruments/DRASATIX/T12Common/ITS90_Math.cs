/*
 * Converts resistance readings to temperature using ITS-90 reference functions plus deviation
 * corrections. The instance path takes R001 as the reference resistance and coeffA0 or coeffB0 as
 * deviation coefficients. It forms the resistance ratio, subtracts the deviation, and inverts a
 * reference function by iterating from 273.16 until it matches within 1e-9. The static Its90K and
 * Its90Sr5K take all coefficients as arguments, clamp their inputs and evaluate inverse
 * polynomials directly, returning kelvin; the C variants subtract 273.15. R001 must be set before
 * CalcTemperature, since the ratio divides by it.
 */
using System;

namespace EldeTra.MVVM.Instruments.DRASATIX.T12Common
{
    class ITS90_Math
    {
        /// <summary>
        /// Coefficients for WRT90b0, a power series in (ln(T/273.16)+1.5)/1.5 whose sum is then
        /// exponentiated.
        /// </summary>
        private double[] a = new double[]
        {
            -2.13534729,
            3.1832472,
            -1.80143597,
            0.71727204,
            0.50344027,
            -0.61899395,
            -0.05332322,
            0.28021362,
            0.10715224,
            -0.29302865,
            0.04459872,
            0.11868632,
            -0.05248134,
        };

        /// <summary>
        /// Inverse-series coefficients for ratios below 1; CalcTk evaluates the same values inline
        /// in Horner form.
        /// </summary>
        private double[] b = new double[]
        {
            0.183324722,
            0.240975303,
            0.209108771,
            0.190439972,
            0.142648498,
            0.077993465,
            0.012475611,
            -0.032267127,
            -0.075291522,
            -0.05647067,
            0.076201285,
            0.123893204,
            -0.029201193,
            -0.091173542,
            0.001317696,
            0.026025526,
        };

        /// <summary>
        /// Coefficients for WRT90a0, a power series in (T-754.15)/481.
        /// </summary>
        private double[] c = new double[]
        {
            2.78157254,
            1.64650916,
            -0.1371439,
            -0.00649767,
            -0.00234444,
            0.00511868,
            0.00187982,
            -0.00204472,
            -0.00046122,
            0.00045724,
        };

        /// <summary>
        /// Inverse-series coefficients for ratios of 1 and above, matching the inline series in
        /// CalcTk.
        /// </summary>
        private double[] d = new double[]
        {
            439.932854,
            472.41802,
            37.684494,
            7.472018,
            2.920828,
            0.005184,
            -0.963864,
            -0.188732,
            0.191203,
            0.049025,
        };

        private double r0;
        public double R001 { get => r0; set => r0 = value; }
        /// <summary>
        /// Public deviation coefficients, all zero after construction, so DEVa0 and DEVb0 return 0
        /// until a caller sets them.
        /// </summary>
        public CoeffAboveZero coeffA0;
        public CoeffBelowZero coeffB0;


        public ITS90_Math()
        {
            coeffA0 = new CoeffAboveZero();
            coeffB0 = new CoeffBelowZero();
        }

        private double WRT90a0(double t90)
        {
            double w = c[0];
            for (int i = 1; i <= 9; i++)
            {
                w = w + c[i] * Math.Pow((t90 - 754.15) / 481, i);
            }

            return w;
        }

        private double WRT90b0(double T90)
        {
            double w = a[0];
            for (int i = 1; i <= 12; i++)
            {
                w = w + a[i] * Math.Pow(((Math.Log(T90 / 273.16) + 1.5) / 1.5), i);
            }

            return Math.Exp(w);
        }

        /// <summary>
        /// Adds terms in the order a, b, c, d and returns at the first zero coefficient, so a zero
        /// a gives 0 even when b is set. The d term applies only when the ratio exceeds the WRT90a0
        /// value at 933.473, and it uses the square of that excess.
        /// </summary>
        private double DEVa0(double WT90)
        {
            if (coeffA0.a == 0)
            {
                return 0;
            }

            double dev = coeffA0.a * (WT90 - 1);

            if (coeffA0.b == 0)
            {
                return dev;
            }

            dev = dev + coeffA0.b * Math.Pow((WT90 - 1), 2);

            if (coeffA0.c == 0)
            {
                return dev;
            }

            dev = dev + coeffA0.c * Math.Pow((WT90 - 1), 3);

            if (coeffA0.d == 0)
            {
                return dev;
            }

            double wAl = WRT90a0(933.473);
            if (WT90 > wAl)
            {
                dev = dev + coeffA0.d * Math.Pow((WT90 - wAl), 2);
            }

            return dev;
        }

        private double DEVb0(double WT90)
        {
            return coeffB0.a * (WT90 - 1) +
                    coeffB0.b * (WT90 - 1) * Math.Log(WT90);
        }

        /// <summary>
        /// Recursive search: cnt is decremented before the test, so a start of 150 allows 149
        /// evaluations and then returns 0. The step simplifies to temperature + (target - wrt90) *
        /// 100; for example, a ratio 0.01 below target raises the guess by 1.
        /// </summary>
        private double CalcWRT90a0(double target, double error, double temperature, int cnt)
        {
            cnt--;
            if (cnt == 0)
            {
                return 0;
            }

            double wrt90 = WRT90a0(temperature);

            if (Math.Abs(wrt90 - target) < error)
            {
                return temperature;
            }

            double newtemp = ((target - wrt90) * 100 / temperature + 1) * temperature;

            return CalcWRT90a0(target, error, newtemp, cnt);
        }

        /// <summary>
        /// Same search and the same 0 result on non-convergence as CalcWRT90a0, but it matches
        /// against WRT90b0.
        /// </summary>
        private double CalcWRT90b0(double target, double error, double temperature, int cnt)
        {
            cnt--;
            if (cnt == 0)
            {
                return 0;
            }

            double wrt90 = WRT90b0(temperature);

            if (Math.Abs(wrt90 - target) < error)
            {
                return temperature;
            }

            double newtemp = ((target - wrt90) * 100 / temperature + 1) * temperature;

            return CalcWRT90b0(target, error, newtemp, cnt);
        }

        /// <summary>
        /// Picks the branch by rt90 / R001: below 1 uses the b0 functions, otherwise the a0 ones.
        /// The deviation is subtracted before inversion. The result is in kelvin, or 0 if the
        /// search did not converge.
        /// </summary>
        public double CalcTemperature(double rt90)
        {
            double align = 0;
            double wrt = rt90 / r0;

            if (wrt < 1)
            {
                align = DEVb0(wrt);
                return CalcWRT90b0(wrt - align, 0.000000001, 273.16, 150);
            }

            align = DEVa0(wrt);
            return CalcWRT90a0(wrt - align, 0.000000001, 273.16, 150);
        }

        /// <summary>
        /// Sums the d series in (W-2.64)/1.64; CalcTk adds 273.15 to the same sum.
        /// </summary>
        private double UmkehrfunktionUeber0(double wrt90)
        {
            double newtemp = d[0];
            for (int i = 1; i <= 9; i++)
            {
                newtemp = newtemp + d[i] * Math.Pow((wrt90 - 2.64) / 1.64, i);
            }

            return newtemp;
        }

        /// <summary>
        /// Sums the b series in (W^(1/6)-0.65)/0.35 and scales by 273.16 to give kelvin.
        /// </summary>
        private double UmkehrfunktionUnter0(double wrt90)
        {
            double newtemp = b[0];
            for (int i = 1; i <= 15; i++)
            {
                newtemp = newtemp + b[i] * Math.Pow(((Math.Pow(wrt90, 1.0 / 6.0) - 0.65) / 0.35), i);
            }

            return newtemp * 273.16;
        }

        public class CoeffAboveZero
        {
            public double a;
            public double b;
            public double c;
            public double d;
        }

        public class CoeffBelowZero
        {
            public double a;
            public double b;
            public double[] c = new double[6];
        }

        /// <summary>
        /// Celsius form: subtracts 273.15 from the kelvin result.
        /// </summary>
        public static double Its90C(double rtpw, double a, double b, double c, double a4, double b4, double r)
        {
            return Its90K(rtpw, a, b, c, a4, b4, r) - 273.15;
        }
        public static double Its90Sr5C(double rtpw, double a5, double b5, double r)
        {
            return Its90Sr5K(rtpw, a5, b5, r) - 273.15;
        }
        /// <summary>
        /// rtpw and the ratio r / rtpw are clamped first, so out-of-range inputs give a boundary
        /// temperature instead of failing. At a ratio of 1 or above, the deviation is a·x + b·x² +
        /// c·x³ with x = wr - 1; below 1 it is a4·x + b4·x·ln(wr). The corrected ratio goes to
        /// CalcTk.
        /// </summary>
        public static double Its90K(double rtpw, double a, double b, double c, double a4, double b4, double r)
        {
            rtpw = Contain(rtpw, 0.01, 2000.0);

            double wr = r / rtpw;
            wr = Contain(wr, 0.01, 4.0);

            double x = wr - 1;

            double wrt;
            if (wr >= 1)
            {
                wrt = c * x * x * x + b * x * x + a * x;
            }
            else
            {
                wrt = a4 * x + b4 * x * Math.Log(wr);
            }
            return CalcTk(wr - wrt);
        }

        /// <summary>
        /// Single-branch variant whose deviation a5·x + b5·x² applies to every ratio.
        /// </summary>
        public static double Its90Sr5K(double rtpw, double a5, double b5, double r)
        {
            rtpw = Contain(rtpw, 0.01, 2000.0);

            double wr = r / rtpw;
            wr = Contain(wr, 0.01, 4.0);

            double x = wr - 1;
            double wrt = (b5 * x + a5) * x;
            return CalcTk(wr - wrt);
        }

        /// <summary>
        /// The ratio is clamped again, to 0.1–4. Example: wr = 1 gives x = -1, where the above-1
        /// series sums to 0.01, so the result is 273.16 K.
        /// </summary>
        private static double CalcTk(double wr)
        {
            double adjTemp;
            double x;
            wr = Contain(wr, 0.1, 4.0);
            if (wr >= 1)
            {
                x = (wr - 2.64) / 1.64;
                adjTemp = ((((((((0.049025 * x + 0.191203) * x - 0.188732) * x - 0.963864) * x + 0.005184) * x + 2.920828) * x + 7.472018) * x + 37.684494) * x + 472.41802) * x + 439.932854 + 273.15;
            }
            else
            {
                x = (Math.Pow(wr, 1 / 6.0) - 0.65) / 0.35;
                adjTemp = (((((((((((((((0.026025526 * x + 0.001317696) * x - 0.091173542) * x - 0.029201193) * x + 0.123893204) * x + 0.076201285) * x - 0.05647067) * x - 0.075291522) * x - 0.032267127) * x + 0.012475611) * x + 0.077993465) * x + 0.142648498) * x + 0.190439972) * x + 0.209108771) * x + 0.240975303) * x + 0.183324722) * 273.16;
            }
            return adjTemp;
        }

        /// <summary>
        /// Limits value to the closed range from min to max.
        /// </summary>
        private static double Contain(double value, double min, double max)
        {
            double v = value < min ? min : value;
            v = value > max ? max : v;

            return v;
        }
    }
}
