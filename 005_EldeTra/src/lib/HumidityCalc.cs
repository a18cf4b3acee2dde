using System;
using System.Collections.Generic;
using System.Linq;

namespace EldeTra.lib
{
    /// <summary>
    /// Humidity Calculation
    /// </summary>
    /// <date>09.02.2021</date>
    /// <para>Calculates dewpoint, frost point and relative humidity </para>
    /// <remarks>Alle formulations are based on the officials formulations of the 
    /// <ref>2007 Revised Release on the IAPS Formulation 1984 for the Thermodynamic Properties of
    /// Ordinary Water Substance For General and Scientific Use </ref></remarks>
    public class HumidityCalc
    {
        /// <summary>
        /// The mode for the humidity sensor for selecting the ice or water range
        /// </summary>
        public enum ModeE
        {
            /// <summary>
            /// Changing between 273.16 K to 373.15 K
            /// </summary>
            OverWater,
            /// <summary>
            /// Changing between 173.15 K to 273.15 K
            /// </summary>
            OverIce
        }

        #region Physical ConstantsHUmidityCalcConstants

        // dryless value: https://de.wikipedia.org/wiki/Luftfeuchtigkeit hyperlink is broken
        //https://en.wikipedia.org/wiki/Molar_mass Rounded Values by Wikipedia
        /// <summary>
        /// Molar mass of water according to Atmospheric Chemistry and Physics 
        /// [18.01528(33) g mol−1]https://www.atmos-chem-phys.net/5/2461/2005/acp-5-2461-2005.pdf
        /// </summary>
        public const double MolWeightForWater = 18.01528;
        /// <summary>
        /// Molar mass of air NIST [28.9644(2) g mol−1]
        /// </summary>
        public const double MolWeightForDryAir = 28.9644;
        /// <summary>
        /// Molar mass of Nitrogen [28.0134 g mol−1]
        /// </summary>
        public const double MolWeightForN2 = 28.0134;


        #endregion
        /// <summary>
        /// Dispatches on the caller's mode with no range check, so a temperature outside the chosen
        /// phase's range is still evaluated by that phase's formula.
        /// </summary>
        private static double SaturationVaporPressure(ModeE mode, double t)
        {
            if (mode == ModeE.OverWater)
            {
                return SaturationVaporPressureOverWater(t);
            }
            return SaturationVaporPressureOverIce(t);
        }

        /// <summary>
        /// Temperature is in Kelvin. Water covers 273.16 K up to 373.15 K and ice covers 173.15 K up
        /// to 273.16 K. Values below 173.15 K or from 373.15 K up fall into neither range and return
        /// double.MinValue, so callers must test for that sentinel before using the result.
        /// </summary>
        public static double SaturationVaporPressure(double t)
        {
            if (t >= 273.16 && t < 373.15)
            {
                return SaturationVaporPressureOverWater(t);
            }

            if (t >= 173.15 && t < 273.16)
            {
                return SaturationVaporPressureOverIce(t);
            }

            return double.MinValue;
        }
        /// <summary>
        /// Saturation Vapour Pressure over water
        /// </summary>
        /// <param name="t">Temperature in Kelvin</param>
        public static double SaturationVaporPressureOverWater(double t)
        {            
            // The sum is ln(es) = c0/T² + c1/T + c2 + c3·T + c4·T² + c5·T³ + c6·T⁴ + c7·ln T, with
            // T in Kelvin. The same table is repeated in Ew, so any change to a coefficient has to
            // be made in both places.
            double[] coef = new double[8];
            coef[0] = -2836.5744;
            coef[1] = -6028.076559;
            coef[2] = 19.54263612;
            coef[3] = -0.02737830188;
            coef[4] = 1.6261698E-05;
            coef[5] = 7.0229056E-10;
            coef[6] = -1.8680009E-13;
            coef[7] = 2.7150305;
            double result = 0;

            // The exponent i - 2 runs from -2 to 4, which gives the c0/T² term first. Changing the
            // loop bound or the offset shifts every coefficient onto the wrong power.
            for (int i = 0; i <= 6; i++)
            {
                result = result + coef[i] * Math.Pow(t, i - 2);
            }
            result = result + coef[7] * Math.Log(t);
            result = Math.Exp(result);
            return result;
        }

        /// <summary>
        /// Saturation Vapour Pressure over ice
        /// </summary>
        /// <param name="t">Temperature in Kelvin</param>
        public static double SaturationVaporPressureOverIce(double t)
        {
            // Here ln(es) = c0/T + c1 + c2·T + c3·T² + c4·T³ + c5·ln T, with T in Kelvin. The same
            // table is repeated in Ei.
            double[] coef = new double[6];
            coef[0] = -5866.6426;
            coef[1] = 22.32870244;
            coef[2] = 0.0139387003;
            coef[3] = -3.4262402E-05;
            coef[4] = 2.7040955E-08;
            coef[5] = 0.6706352200;
            double result = 0;
            // The exponent i - 1 runs from -1 to 3, so the first coefficient divides by T.
            for (int i = 0; i <= 4; i++)
            {
                result = result + coef[i] * Math.Pow(t, i - 1);
            }
            result = result + coef[5] * Math.Log(t);
            result = Math.Exp(result);
            return result;
        }

        /// <summary>
        /// Dewpoint in Kelvin
        /// </summary>
        /// <param name="vappress">Vapour pressure [Pa] as a dependent of the mode gained from calculation formulations of SaturationVaporPressureOverWater or SaturationVaporPressureOverIce</param>
        /// <returns>Temperature in Kelvin</returns>
        public static double DP(double vappress)
        {
            // Rational fit in ln(e): T = Σαᵢ·(ln e)ⁱ / Σβᵢ·(ln e)ⁱ, giving Kelvin. A vapour
            // pressure of zero or less makes the log NaN or -infinity, and so does the result.
            // DP_C repeats these coefficients.
            double a = 0;
            double n = 0;
            double[] alpha = new double[4];
            double[] beta = new double[4];
            alpha[0] = 207.98233;
            alpha[1] = -20.156028;
            alpha[2] = 0.46778925;
            alpha[3] = -9.2288067E-06;
            beta[0] = 1;
            beta[1] = -0.13319669;
            beta[2] = 0.0056577518;
            beta[3] = -0.000075172865;
            for (int i = 0; i <= 3; i++)
            {
                a = a + alpha[i] * Math.Pow(Math.Log(vappress), i);
            }
            for (int i = 0; i <= 3; i++)
            {
                n = n + beta[i] * Math.Pow(Math.Log(vappress), i);
            }
            return a / n;
        }
        /// <summary>
        /// Frost point in Kelvin
        /// </summary>
        /// <param name="vappress">Vapour pressure [Pa] as a dependent of the mode gained from calculation formulations of SaturationVaporPressureOverWater or SaturationVaporPressureOverIce</param>
        /// <returns>Temperature in Kelvin</returns>
        public static double FP(double vappress)
        {
            // Inverse of the ice formula, with a quadratic numerator and a cubic denominator. The
            // result is in Kelvin, and the input must be greater than zero.
            double a = 0;
            double n = 0;
            double[] alpha = new double[3];
            double[] beta = new double[4];
            alpha[0] = 212.57969;
            alpha[1] = -10.264612;
            alpha[2] = 0.14354796;
            beta[0] = 1;
            beta[1] = -0.082871619;
            beta[2] = 0.0023540411;
            beta[3] = -0.000024363951;
            for (int i = 0; i <= 2; i++)
            {
                a = a + alpha[i] * Math.Pow(Math.Log(vappress), i);
            }
            for (int i = 0; i <= 3; i++)
            {
                n = n + beta[i] * Math.Pow(Math.Log(vappress), i);
            }
            return a / n;
        }
        /// <summary>
        /// The saturation vapour pressure above ice is checked.
        /// If it is below 273.15 K, the FP is calculcated.
        /// If it is larger, the DP is calculated
        /// </summary>
        /// <param name="vappress">Vapour pressure [Pa] as a dependent of the mode gained from calculation formulations of SaturationVaporPressureOverWater or SaturationVaporPressureOverIce</param>
        /// <returns>DP or FP in Celsius</returns>
        public static double GetFPDP(double vappress)
        {
            // The water inversion is tried first. Only when it yields a value below 0 °C is the
            // ice inversion used instead, so the switch happens at the computed dew point, not at
            // a pressure threshold.
            double t = DP(vappress) - 273.15;
            if (t < 0)
            {
                return FP(vappress) - 273.15;
            }
            return t;
        }

        /// <summary>
        /// Calculation of saturation vapor pressure with enhancement factors
        /// </summary>
        /// <param name="mode">chooseting of the water or ice domain for calculation</param>
        /// <param name="es">Pressure from function SaturationVaporPressureOverWater(double t) or SaturationVaporPressureOverIce(double t)</param>
        /// <param name="p">Chambre pressure [Pa]</param>
        /// <param name="t">Temperature [Celsius]</param>
        public static double EnhancementFactor(ModeE mode, double es, double p, double t)
        {
            // Here t is in Celsius, unlike the saturation-pressure functions, which take Kelvin.
            if (mode == ModeE.OverWater)
            {
                return EnhancementFactorForWater(es, p, t);
            }
            return EnhancementFactorForIce(es, p, t);
        }

        /// <summary>
        /// t is in Celsius. Water covers 0.01 °C up to 100 °C and ice covers -100 °C up to 0.01 °C.
        /// Anything outside those ranges returns double.MinValue, and a caller that multiplies by
        /// it without checking gets a huge negative value.
        /// </summary>
        public static double EnhancementFactor(double es, double p, double t)
        {
            if (t >= 1e-2 && t < 1e2)
            {
                return EnhancementFactorForWater(es, p, t);
            }

            if (t >= -1e2 && t < 1e-2)
            {
                return EnhancementFactorForIce(es, p, t);
            }
            return double.MinValue;
        }

        /// <summary>
        /// Calculation of saturation vapor pressure with enhancement factors
        /// </summary>
        /// <param name="es">Pressure from function SaturationVaporPressureOverWater(double t) or SaturationVaporPressureOverIce(double t)</param>
        /// <param name="p">Chambre pressure [Pa]</param>
        /// <param name="t">Temperature [Celsius]</param>
        public static double EnhancementFactorForWater(double es, double p, double t)
        {
            double a = 0;
            double n = 0;
            double x = 0;
            double[] alpha = new double[4];
            double[] beta = new double[4];
            alpha[0] = 0.00035362400;
            alpha[1] = 0.0000293283630;
            alpha[2] = 0.00000026168979;
            alpha[3] = 0.0000000085813609;
            beta[0] = -10.758800;
            beta[1] = 0.063268134;
            beta[2] = -0.00025368934;
            beta[3] = 0.00000063405286;
            for (int i = 0; i <= 3; i++)
            {
                // α(t) and the exponent inside β(t) are cubic polynomials in Celsius.
                a = a + alpha[i] * Math.Pow(t, i);
                x = x + beta[i] * Math.Pow(t, i);
            }
            n = Math.Exp(x);
            // f = exp[α(1 - es/p) + β(p/es - 1)]. Both es and p must be non-zero and in the same
            // unit. When p equals es the exponent is zero and f = 1.
            return Math.Exp(a * (1 - es / p) + n * (p / es - 1));
        }

        /// <summary>
        /// Calculation of saturation vapor pressure with enhancement factors above ice
        /// </summary>
        /// <param name="es">Pressure from function SaturationVaporPressureOverWater(double t) or SaturationVaporPressureOverIce(double t)</param>
        /// <param name="p">Chambre pressure [Pa]</param>
        /// <param name="t">Temperature [Celsius]</param>
        public static double EnhancementFactorForIce(double es, double p, double t)
        {
            double a = 0;
            double n = 0;
            double x = 0;
            double[] alpha = new double[4];
            double[] beta = new double[4];
            alpha[0] = 0.00036444900;
            alpha[1] = 0.0000293675850;
            alpha[2] = 0.00000048874766;
            alpha[3] = 0.0000000043669918;
            beta[0] = -10.727100;
            beta[1] = 0.076215115;
            beta[2] = -0.00017490155;
            beta[3] = 0.0000024668279;
            for (int i = 0; i <= 3; i++)
            {
                a = a + alpha[i] * Math.Pow(t, i);
                x = x + beta[i] * Math.Pow(t, i);
            }
            n = Math.Exp(x);
            return Math.Exp(a * (1 - es / p) + n * (p / es - 1));
        }

        #region Determination of pressure at chambre conditions

        /// <summary>
        /// Saturation vapor pressure calculation at a 
        /// </summary>
        /// <param name="RefDP">Dew point the sensor based on [Celsius]</param>
        /// <param name="RefP">Pressure of the chambre [Pa]</param>
        /// <param name="TestP">Pressure to test [Pa]</param>
        public static double getRefAtTestP(double RefDP, double RefP, double TestP)
        {
            // Scales the saturation pressure by TestP/RefP, assuming a constant mole fraction, and
            // inverts it back to a dew point in Kelvin. RefDP is in Celsius and is converted to
            // Kelvin for the saturation formula.
            return DP(SaturationVaporPressureOverWater(CtoK(RefDP))/RefP*TestP);
        }

        /// <summary>
        /// Calculation with enhancement factors 
        /// </summary>
        /// <param name="RefDP">Dew point the sensor based on [Celsius]</param>
        /// <param name="RefP">Pressure of the chambre [Pa]</param>
        /// <param name="TestP">Pressure to test [Pa]</param>
        public static double getRefAtTestPwithEnhancementFactors(double RefDP, double RefP, double TestP)
        {
            // RefDP is in Celsius and is converted to Kelvin for the saturation formula.
            double rvp = SaturationVaporPressureOverWater(CtoK(RefDP));
            double p1 = EnhancementFactorForWater(rvp, RefP, RefDP);
            // The water-vapour mole fraction is held constant, so the effective vapour pressure
            // scales with TestP/RefP.
            double fvp = TestP * rvp * p1 / RefP;
            double y = fvp;
            Console.WriteLine("dp1: " + KtoC(DP(y)));
            // Fixed-point iteration: each pass recomputes f at the dew point of the current
            // estimate and divides it back out of fvp. The three fixed passes stand in for a
            // convergence test.
            double f = EnhancementFactorForWater(y, TestP, DP(y) - 273.15);
            y = fvp / f;
            f = EnhancementFactorForWater(y, TestP, DP(y) - 273.15);
            y = fvp / f;
            f = EnhancementFactorForWater(y, TestP, DP(y) - 273.15);
            y = fvp / f;
            return DP(y);
        }


        #region Conversion

        public static double CtoK(double value)
        {
            return value + 273.15;
        }

        public static double KtoC(double value)
        {
            return value - 273.15;
        }

        #endregion

        /// <summary>
        /// Determining the satPress at testpressure by "inverse" enhancement factor calculation
        /// e.g. determining the saturation pressure that is required that this produces a certain dewpoint under known pressure conditions
        ///
        /// If usage is the calculation of the satPressure at the activated temperature and the testpressure then the
        /// return value of this method and the calledTemperature (similar to the provided satTempInCelsius of this method)
        /// would describe the first two values of the formulation set of: dp(ps, psat)
        /// </summary>
        public static double CalculateSatPressure(double dp, double satTemp, double chamberPress)
        {
            // Inputs are in Celsius. pSat1 is the saturation pressure at the saturator and pSat2
            // is the one at the target dew point.
            double pSat1 = HumidityCalc.SaturationVaporPressureOverWater(satTemp + 273.15);
            double pSat2 = HumidityCalc.SaturationVaporPressureOverWater(dp + 273.15);
            // A constant mole fraction gives the first estimate: p_sat =
            // p_chamber·es(satTemp)/es(dp). For example, with es(20 °C) ≈ 2339 Pa, es(10 °C) ≈
            // 1228 Pa and 101325 Pa in the chamber, the estimate is ≈ 193 kPa.
            double psat_est = chamberPress * pSat1 / pSat2;
            double satpressure = 0;
            //needed to determine the enh factor at the provided dp
            double f_dp = HumidityCalc.EnhancementFactorForWater(pSat2, chamberPress, dp);

            double enhancementfactor = HumidityCalc.EnhancementFactorForWater(pSat1, psat_est, satTemp);
            satpressure = psat_est * enhancementfactor / f_dp;
            // The saturator-side factor depends on the pressure being solved for, so it is refined
            // over five fixed passes with no convergence check.
            for (int i = 0; i < 5; i++)
            {
                enhancementfactor = HumidityCalc.EnhancementFactorForWater(pSat1, satpressure, satTemp);
                satpressure = psat_est * enhancementfactor / f_dp;
            }
            return satpressure;
        }
        /// <summary>
        /// This version also calculates the satPress but with saturation map over ice
        /// </summary>
        public static double CalculateSatPressureOverIce_NEW(double dp, double satTemp, double chamberPress)
        {
            // Same scheme as CalculateSatPressure but entirely on the ice formulas. Its body is
            // identical to CalculateSatPressureForFP.
            double pSat1 = HumidityCalc.SaturationVaporPressureOverIce(satTemp + 273.15);
            double pSat2 = HumidityCalc.SaturationVaporPressureOverIce(dp + 273.15);
            double psat_est = chamberPress * pSat1 / pSat2;
            double satpressure = 0;
            double f_dp = HumidityCalc.EnhancementFactorForIce(pSat2, chamberPress, dp);

            double enhancementfactor = HumidityCalc.EnhancementFactorForIce(pSat1, psat_est, satTemp);
            satpressure = psat_est * enhancementfactor / f_dp;
            for (int i = 0; i < 5; i++)
            {
                enhancementfactor = HumidityCalc.EnhancementFactorForIce(pSat1, satpressure, satTemp);
                satpressure = psat_est * enhancementfactor / f_dp;
            }
            return satpressure;
        }

        /// <summary>
        /// Same as <see cref="CalculateSatPressure"/> but for the frost point
        /// </summary>
        public static double CalculateSatPressureForFP(double fp, double satTemp, double chamberPress)
        {
            double pSat1 = HumidityCalc.SaturationVaporPressureOverIce(satTemp + 273.15);
            double pSat2 = HumidityCalc.SaturationVaporPressureOverIce(fp + 273.15);
            double psat_est = chamberPress * pSat1 / pSat2;
            double satpressure = 0;
            double f_dp = HumidityCalc.EnhancementFactorForIce(pSat2, chamberPress, fp);

            double enhancementfactor = HumidityCalc.EnhancementFactorForIce(pSat1, psat_est, satTemp);
            satpressure = psat_est * enhancementfactor / f_dp;
            for (int i = 0; i < 5; i++)
            {
                enhancementfactor = HumidityCalc.EnhancementFactorForIce(pSat1, satpressure, satTemp);
                satpressure = psat_est * enhancementfactor / f_dp;
            }
            return satpressure;
        }

        /// <summary>
        /// Iterative search for the dew point that matches the chamber pressure
        /// </summary>
        private static double EnhForDP(double satTemp, double satPress, double chamberPress, double lastdp, double addToDP,
            int stepCnt, bool? overWater)
        {
            stepCnt++;
            // The arguments are passed in the order (satTemp, lastdp, satPress) into parameters
            // named (dp, satTemp, chamberPress). The search therefore varies the second argument
            // until the returned pressure matches chamberPress. An overWater value of null takes
            // the water branch.
            double resultVal =
                overWater.HasValue && !overWater.Value
                    ? CalculateSatPressureOverIce_NEW(satTemp, lastdp, satPress)
                    : CalculateSatPressure(satTemp, lastdp, satPress);
            // A result within 0.1 Pa counts as converged.
            if (Math.Abs(resultVal - chamberPress) < 0.1)
            {
                return lastdp;
            }

            // The recursion depth is capped at about 50 calls. Past that, the last estimate is
            // returned with no sign that it did not converge.
            if (stepCnt > 50)
            {
                return lastdp;
            }

            // Bisection-like step control: when the step points away from the target, its sign is
            // reversed and it is halved. A step already pointing the right way is kept at full
            // size.
            if (resultVal < chamberPress)
            {
                if (!(addToDP > 0))
                {
                    addToDP = -0.5 * addToDP;
                }
            }
            else
            {
                if (addToDP > 0)
                {
                    addToDP = -0.5 * addToDP;
                }
            }

            // Tail recursion, so the depth equals the step count, at most about 51 frames.
            return EnhForDP(satTemp, satPress, chamberPress, lastdp + addToDP, addToDP, stepCnt, overWater);
        }

        /// <summary>
        /// Same as <see cref="EnhForDP"/> but for the frost point
        /// </summary>
        private static double EnhForFP(double satTemp, double satPress, double chamberPress, double lastfp, double addToFP,
            int stepCnt, bool? overWater)
        {
            // The logic is the same as EnhForDP, including the argument order. The frost-point
            // callers shown use EnhForDP, not this method.
            stepCnt++;
            double resultval;
            if (overWater.HasValue && !overWater.Value)
            {
                resultval = CalculateSatPressureOverIce_NEW(satTemp, lastfp, satPress);
            }
            else
            {
                resultval = CalculateSatPressure(satTemp, lastfp, satPress);
            }

            if (Math.Abs(resultval - chamberPress) < 0.1)
            {
                return lastfp;
            }

            if (stepCnt > 50)
            {
                return lastfp;
            }

            if (resultval < chamberPress)
            {
                if (!(addToFP > 0))
                {
                    addToFP = -0.5 * addToFP;
                }
            }
            else
            {
                if (addToFP > 0)
                {
                    addToFP = -0.5 * addToFP;
                }
            }

            return EnhForFP(satTemp, satPress, chamberPress, lastfp + addToFP, addToFP, stepCnt, overWater);
        }

        /// <summary>
        /// Calculates the Dew Point by usage of a provided saturation pressure in the chamber
        /// </summary>
        public static double CalculateDP(double satTemp, double satPress, double chamberPress, bool? overWater = null)
        {
            // When no phase is given, the saturator temperature decides it: 0 °C or above counts
            // as water.
            if (!overWater.HasValue)
            {
                overWater = satTemp >= 0;
            }

            // The search starts at 10 °C with a first step of +10 °C.
            double resultVal = EnhForDP(satTemp, satPress, chamberPress, 10, 10, 0, overWater);
            // A negative result is passed through the saturation-pressure formula and back through
            // the dew-point inversion for the chosen phase.
            if (overWater.HasValue && overWater.Value && resultVal < 0)
            {
                resultVal = DP(SaturationVaporPressureOverWater(resultVal + 273.15)) - 273.15;
            }

            if (overWater.HasValue && !overWater.Value && resultVal < 0)
            {
                resultVal = DP(SaturationVaporPressureOverIce(resultVal + 273.15)) - 273.15;
            }

            return resultVal;
        }

        /// <summary>
        /// Calculates the Frost Point by usage of a provided saturation pressure in the chamber
        /// </summary>
        public static double CalculateFP(double satTemp, double satPress, double chamberPress, bool? overWater = null)
        {
            if (!overWater.HasValue)
            {
                overWater = satTemp >= 0;
            }

            // Calls EnhForDP, so the search is the same as in CalculateDP. Only the re-mapping of
            // negative results below uses FP.
            double resultVal = EnhForDP(satTemp, satPress, chamberPress, 10, 10, 0, overWater);
            if (overWater.HasValue && overWater.Value && resultVal < 0)
            {
                resultVal = FP(SaturationVaporPressureOverWater(resultVal + 273.15)) - 273.15;
            }

            if (overWater.HasValue && !overWater.Value && resultVal < 0)
            {
                resultVal = FP(SaturationVaporPressureOverIce(resultVal + 273.15)) - 273.15;
            }

            return resultVal;
        }

        /// <param name="t1">The temperature at the DP of the known humidity</param>
        /// <param name="p1">The selected pressure of the known temperature</param>
        /// <param name="t2">The temperature of the unknown humidity or relative humidity (RH)</param>
        /// <param name="p2">The target pressure for the relative humidity</param>
        public static double GetRHwithEnh(double t1, double p1, double t2, double p2)
        {
            // p1 goes into the satPress slot, so the dew point found is the one that matches
            // chamber pressure p2.
            double dp = HumidityCalc.CalculateDP(t1, p1, p2);
            double svp1 = HumidityCalc.SaturationVaporPressureOverWater(dp + 273.15);
            double svp2 = HumidityCalc.SaturationVaporPressureOverWater(t2 + 273.15);
            double f1 = HumidityCalc.EnhancementFactorForWater(svp1, p2, dp);
            double f2 = HumidityCalc.EnhancementFactorForWater(svp2, p2, t2);

            // RH = f(dp)·e(dp) / (f(t2)·e(t2)) × 100, with both factors taken at pressure p2.
            double rh = svp1 / svp2 * f1 / f2 * 100;
            return rh;
        }

        /// <summary>
        /// Returns the DP for a provided RH at a provided chambre pressure and chambre temp
        /// </summary>
        /// <param name="rhInPercent">Rel Humidity in % between 1..100</param>
        /// <param name="chamberTempInCelsius">Chambre Temp Celsius</param>
        /// <param name="ChamberPressInPascal">Chambre Pressure Pa</param>
        /// <returns>DP in Celsius</returns>
        public static double GetDPforRH(double rhInPercent, double chamberTempInCelsius, double ChamberPressInPascal)
        {
            // The input is a percentage, so 50 becomes 0.5.
            double rh = rhInPercent / 100;
            double ps1 = HumidityCalc.SaturationVaporPressureOverWater(chamberTempInCelsius + 273.15);
            double svp = rh * ps1;

            // Five fixed-point passes. Each one re-evaluates the denominator factor at the dew
            // point of the previous vapour-pressure estimate, starting from the value without
            // enhancement. Each pass also writes a line to the console.
            for (int i = 0; i < 5; i++)
            {
                svp = rh * ps1 *
                      HumidityCalc.EnhancementFactorForWater(ps1, ChamberPressInPascal, chamberTempInCelsius) /
                      HumidityCalc.EnhancementFactorForWater(svp, ChamberPressInPascal, HumidityCalc.DP(svp) - 273.15);
                Console.WriteLine("svp: {0}, dev: {1}", svp, HumidityCalc.DP(svp) - 273.15);
            }

            return HumidityCalc.DP(svp) - 273.15;
        }

        /// <summary>
        /// Returns the FP for a provided RH at a provided chambre pressure and chambre temp
        /// </summary>
        /// <param name="rhInPercent">Rel Humidity in % between 1..100</param>
        /// <param name="chamberTempInCelsius">Chambre Temp Celsius</param>
        /// <param name="ChamberPressInPascal">Chambre Pressure Pa</param>
        /// <returns>FP in Celsius</returns>
        public static double GetFPforRH(double rhInPercent, double chamberTempInCelsius, double ChamberPressInPascal)
        {
            double rh = rhInPercent / 100;
            double ps1 = HumidityCalc.SaturationVaporPressureOverWater(chamberTempInCelsius + 273.15);
            double svp = rh * ps1;

            for (int i = 0; i < 5; i++)
            {
                // The iteration is the same as in GetDPforRH, done entirely with water formulas.
                // Only the final inversion uses FP.
                svp = rh * ps1 *
                      HumidityCalc.EnhancementFactorForWater(ps1, ChamberPressInPascal, chamberTempInCelsius) /
                      HumidityCalc.EnhancementFactorForWater(svp, ChamberPressInPascal, HumidityCalc.DP(svp) - 273.15);
                Console.WriteLine("svp: {0}, dev: {1}", svp, HumidityCalc.DP(svp) - 273.15);
            }

            return HumidityCalc.FP(svp) - 273.15;
        }


        #endregion

        #region humidtiy via PPMv
        /// <summary>
        /// PPMv is the main requirement to calculate ppmw, mixing ratio etc
        /// </summary>
        /// <param name="satTemp">Saturation Temp</param>
        /// <param name="satPress">Saturation Pressure</param>
        /// <returns>PPMv</returns>
        public static double ppmv(double satTemp, double satPress)
        {
            // Returns parts per million, like ppmvWithEnh but without enhancement. If satPress
            // equals svp the divisor is zero.
            var svp = SaturationVaporPressureOverWater(satTemp + 273.15);
            return svp / (satPress - svp) * 1e6;
        }

        public static double ppmvWithEnh(double satTemp, double satPress)
        {
            double svp = SaturationVaporPressureOverWater(satTemp + 273.15);
            // Effective vapour pressure = f·es. The enhancement factor takes Celsius while the
            // saturation pressure takes Kelvin.
            svp = svp * EnhancementFactorForWater(svp, satPress, satTemp);
            return svp / (satPress - svp) * 1e6;
        }

        /// <summary>
        /// Secant solve for the total pressure p at which the mixing ratio f·es/(p - f·es) equals
        /// rSet. TSet is in Kelvin and must lie within a range that SaturationVaporPressure
        /// accepts, otherwise es is double.MinValue. rSet must be non-zero because it is a divisor.
        /// </summary>
        public static double MixingRatioToSatPressureWithEnh(double rSet, double TSet, double pr = 1e-6)
        {
            //pr> Precision Factor (stop criterium, default: 10-6 = 1ppmv)

            List<double> pSatGuess = new List<double>();
            List<double> mixingRatio = new List<double>();
            List<double> enhancementFactors = new List<double>();
            List<double> dif = new List<double>();
            //saturation water vapour pressure
            double es = SaturationVaporPressure(TSet);
            // The first guess ignores enhancement: p = es/r + es. For example, es = 2339 Pa and r
            // = 0.01 give 236 239 Pa.
            pSatGuess.Add(es / rSet + es);
            // E is called with Celsius and passed as es to the Celsius enhancement-factor
            // overload.
            enhancementFactors.Add(EnhancementFactor(E(KtoC(TSet)), pSatGuess[0], KtoC(TSet)));
            mixingRatio.Add(MixingRatio(es * enhancementFactors[0], pSatGuess[0]));
            dif.Add(mixingRatio[0] - rSet);
            double deviation = Math.Abs(dif.Last() / rSet);

            //Calculation of 2nd Step
            pSatGuess.Add(1.01 * pSatGuess.First());
            enhancementFactors.Add(EnhancementFactor(E(KtoC(TSet)), pSatGuess.Last(), KtoC(TSet)));
            mixingRatio.Add(MixingRatio(es * enhancementFactors.Last(), pSatGuess.Last()));
            dif.Add(mixingRatio.Last() - rSet);
            deviation = Math.Abs(dif.Last() / rSet);

            double dr_dep = (mixingRatio.Last() - mixingRatio[mixingRatio.Count - 2]) /
                            (pSatGuess.Last() - pSatGuess[pSatGuess.Count - 2]);

            int? i = 0;
            while (deviation > pr)
            {
                // Secant update: p_next = p - dif/slope. If the slope is zero, or the two guesses
                // coincide, this produces infinity or NaN.
                pSatGuess.Add(pSatGuess.Last() - dif.Last() * (1 / dr_dep));
                // The search stops once a guess exceeds 5 MPa. The last, unconverged guess is
                // still returned. Only the local i is set to null, which is not observable by the
                // caller.
                if (pSatGuess.Last() > 5e6)
                {
                    i = null;
                    break;
                }

                enhancementFactors.Add(EnhancementFactor(E(KtoC(TSet)), pSatGuess.Last(), KtoC(TSet)));
                mixingRatio.Add(MixingRatio(es * enhancementFactors.Last(), pSatGuess.Last()));
                dif.Add(mixingRatio.Last() - rSet);
                deviation = Math.Abs(dif.Last() / rSet);
                dr_dep = (mixingRatio.Last() - mixingRatio[mixingRatio.Count - 2]) /
                         (pSatGuess.Last() - pSatGuess[pSatGuess.Count - 2]);
                i++;
            }

            return pSatGuess.Last();
        }

        public static double MixingRatio(double e, double p)
        {
            // r = e/(p - e). The result is dimensionless and diverges as e approaches p.
            return e / (p - e);
        }

        #region PPMw to PPMv

        public static double GetPPMwForDryAir(double ppmv)
        {
            // Converts a volume fraction to a mass fraction using the molar-mass ratio. For
            // example, 1000 ppmv × 18.01528 / 28.9644 ≈ 622 ppmw.
            return (ppmv * MolWeightForWater) / MolWeightForDryAir;
        }

        public static double GetPPMwForN2(double ppmv)
        {
            // Uses MolWeightForN2 as the carrier molar mass.
            return (ppmv * MolWeightForWater) / MolWeightForN2;
        }

        /// <summary>
        /// Current temperature dependent value of the partial relative humidity
        /// </summary>
        public static double GetSatPressureForPPMV(double satTemp, double ppmv)
        {
            double svp = SaturationVaporPressureOverWater(satTemp + 273.15);
            //First Iteration Value for the calculation afterwards
            double lastResult = (svp / ppmv) * (1e6) + svp;
            // The first step is 50 000 Pa. Its sign and size are adjusted as the search runs.
            return GetSatPressureForPPMVRecursive(satTemp, ppmv, lastResult, 50000, 0);
        }

        /// <summary>
        /// Algorithm for the idea of <seealso cref="GetSatPressureForPPMV"/>
        /// </summary>
        private static double GetSatPressureForPPMVRecursive(double satTemp, double ppmv, double lastResult, double step,
            int stepCnt)
        {
            //Step count for the recusrsion to avoid long running loops
            stepCnt++;

            // ppmvWithEnh takes (satTemp, pressure), so the pressure is what is being searched.
            double val = ppmvWithEnh(satTemp, lastResult);

            // The depth is capped at about 30. The last estimate is returned even if it is outside
            // tolerance.
            if (stepCnt > 30)
            {
                return lastResult;
            }

            // The tolerance is 0.01 in ppmv units.
            if (Math.Abs(val - ppmv) < 0.01)
            {
                //That's the precision, 
                return lastResult;
            }

            // ppmv falls as pressure rises, so a value that is too high needs a positive step.
            // Reversing the sign also halves the step.
            if (val > ppmv)
            {
                if (!(step > 0))
                {
                    step = -(0.5) * step;
                }
            }
            else
            {
                if (step > 0)
                {
                    step = -(0.5) * step;
                }
            }

            return GetSatPressureForPPMVRecursive(satTemp, ppmv, lastResult + step, step, stepCnt);
        }

        #endregion

        #region Percent By Volume

        /// <summary>
        /// Calcualtion of SatPress for a precentage of a certain chambre pressure.
        ///
        /// To calc the dp you can now use the result of this method e.g. 
        /// <see cref="CalculateDP"/>
        /// </summary>
        /// <param name="chamberPressureInPascal">ChamberPress</param>
        /// <param name="percentVolumeInPercent">Required percentage of the HumidPressure by the chambre pressure</param>
        /// <param name="satTempInCelsius">the sat temperature</param>
        /// <returns>SatPress in Pa</returns>
        public static double GetSatPressureForPercentByVolume(double chamberPressureInPascal,
            double percentVolumeInPercent, double satTempInCelsius)
        {
            // Partial pressure = chamber pressure × vol%. For example, 101325 Pa at 2 % gives
            // 2026.5 Pa.
            double p = chamberPressureInPascal * percentVolumeInPercent / 100;
            var enh = GetEnhancementFactorRecursiveForDPFP(p, chamberPressureInPascal);
            // The enhancement factor is removed first so that the inversion works on the pure
            // saturation pressure.
            var dp = KtoC(DP(p / enh));
            return CalculateSatPressure(dp, satTempInCelsius, chamberPressureInPascal);
        }

        #endregion

        /// <summary>
        /// First Guess of SVP without EnhancementFactors
        /// </summary>
        public static double GetEnhancementFactorRecursiveForDPFP(double es, double p)
        {
            // The phase is chosen by the dew point of es inverted over water. A vapour pressure
            // that maps outside -300 °C up to 100 °C returns double.MinValue.
            var dp = KtoC(DP(es));

            if (dp >= 1e-2 && dp < 1e2)
            {
                return GetEnhancementFactorRecursiveWater(es, p);
            }

            if (dp >= -300 && dp < 1e-2)
            {
                return GetEnhancementFactorRecursiveIce(es, p);
            }

            return double.MinValue;
        }

        /// <summary>
        /// Recursion to narrow a result of a SVP without calculation enhancement factor
        /// </summary>
        private static double GetEnhancementFactorRecursiveIce(double es, double p)
        {
            // Starts from f = 1. Each pass evaluates f at the frost point of es/f. The 50 passes
            // are fixed, with no convergence test.
            double lastResult = 1;
            for (int i = 0; i < 50; i++)
            {
                var temp = KtoC(FP(es / lastResult));
                lastResult = EnhancementFactor(ModeE.OverIce, es / lastResult, p, temp);
            }

            return lastResult;
        }

        /// <summary>
        /// Recursion to narrow a result of a SVP without calculation enhancement factor
        /// </summary>
        private static double GetEnhancementFactorRecursiveWater(double es, double p)
        {
            // Same fixed-point scheme as the ice version, using the dew-point inversion.
            double lastResult = 1;
            for (int i = 0; i < 50; i++)
            {
                var temp = KtoC(DP(es / lastResult));
                lastResult = EnhancementFactor(ModeE.OverWater, es / lastResult, p, temp);
            }

            return lastResult;
        }


        #endregion


        #region Vapour Pressure

        public static double E(double t)
        {
            // Below 0 °C the ice formula is used. 0 °C itself uses water.
            if (t < 0)
            {
                return Ei(t);
            }

            return Ew(t);
        }

        /// <summary>
        /// Sättigungsdampfdruck für T über Wasser
        /// </summary>
        /// <param name="t">Temperatur [°C]</param>
        /// <returns>ES in Pa</returns>
        public static double Ew(double t)
        {
            double[] coef = new double[8];

            coef[0] = -2836.5744;
            coef[1] = -6028.076559;
            coef[2] = 19.54263612;
            coef[3] = -0.02737830188;
            coef[4] = 1.6261698E-05;
            coef[5] = 7.0229056E-10;
            coef[6] = -1.8680009E-13;
            coef[7] = 2.7150305;

            double result = 0;
            // Takes Celsius and converts internally, unlike SaturationVaporPressureOverWater,
            // which takes Kelvin.
            var t1 = t + 273.15;
            for (int i = 0; i <= 6; i++)
            {
                result = result + coef[i] * Math.Pow(t1, i - 2);
            }

            result = result + coef[7] * Math.Log(t1);
            result = Math.Exp(result);
            return result;
        }

        /// <summary>
        /// Sättigungsdampfdruck für T über Eis
        /// </summary>
        /// <param name="t">Temperatur [°C]</param>
        /// <returns>Es in Pa</returns>
        public static double Ei(double t)
        {
            double[] coef = new double[6];
            coef[0] = -5866.6426;
            coef[1] = 22.32870244;
            coef[2] = 0.0139387003;
            coef[3] = -3.4262402E-05;
            coef[4] = 2.7040955E-08;
            coef[5] = 0.6706352200;
            double result = 0;
            var t1 = t + 273.15;
            for (int i = 0; i <= 4; i++)
            {
                result = result + coef[i] * Math.Pow(t1, i - 1);
            }

            result = result + coef[5] * Math.Log(t1);
            result = Math.Exp(result);
            return result;
        }

        /// <summary>
        /// DP Temperatur
        /// </summary>
        /// <param name="vappress">Needs an vapor pressure (Pa)</param>
        /// <returns>DP (C)</returns>
        public static double DP_C(double vappress)
        {
            double a = 0;
            double n = 0;
            double[] alpha = new double[4];
            double[] beta = new double[4];
            alpha[0] = 207.98233;
            alpha[1] = -20.156028;
            alpha[2] = 0.46778925;
            alpha[3] = -9.2288067E-06;
            beta[0] = 1;
            beta[1] = -0.13319669;
            beta[2] = 0.0056577518;
            beta[3] = -0.000075172865;
            for (int i = 0; i <= 3; i++)
            {
                a = a + alpha[i] * Math.Pow(Math.Log(vappress), i);
            }

            for (int i = 0; i <= 3; i++)
            {
                n = n + beta[i] * Math.Pow(Math.Log(vappress), i);
            }

            return (a / n) - 273.15;
        }

        /// <summary>
        /// FP Temperatur über Eis
        /// </summary>
        /// <param name="vappress">Needs an vapor pressure (Pa)</param>
        /// <returns>FP (C)</returns>
        public static double FP_C(double vappress)
        {
            double a = 0;
            double n = 0;
            double[] alpha = new double[3];
            double[] beta = new double[4];
            alpha[0] = 212.57969;
            alpha[1] = -10.264612;
            alpha[2] = 0.14354796;
            beta[0] = 1;
            beta[1] = -0.082871619;
            beta[2] = 0.0023540411;
            beta[3] = -0.000024363951;
            for (int i = 0; i <= 2; i++)
            {
                a = a + alpha[i] * Math.Pow(Math.Log(vappress), i);
            }

            for (int i = 0; i <= 3; i++)
            {
                n = n + beta[i] * Math.Pow(Math.Log(vappress), i);
            }

            return (a / n) - 273.15;
        }

        public static double FPDP(double vappress)
        {
            // E(0) is the saturation pressure over water at 0 °C. Pressures below it are inverted
            // as a frost point, the rest as a dew point.
            if (vappress < E(0))
            {
                return FP_C(vappress);
            }

            return DP_C(vappress);
        }

        #endregion



        /// <summary>
        /// Verhältnis zwischen FW und Wasserdampfdruck
        /// </summary>
        /// <param name="t">Temperatur [°C]</param>
        /// <param name="P">Luftdruck [Pa]</param>
        public static double Fw(double t, double P)
        {
            // F for water
            return Math.Exp(alphaw(t) * (1 - Ew(t) / P) + betaw(t) * (P / Ew(t) - 1));
        }

        /// <summary>
        /// Enhancement Factor
        /// </summary>
        /// <param name="t">Temperatur [°C]</param>
        /// <param name="P">Luftdruck [Pa]</param>
        public static double F(double t, double P)
        {
            // This uses the ice α/β tables together with E(t), which switches phase at 0 °C. At or
            // above 0 °C those tables fall back to the water coefficients.
            return Math.Exp(alphai(t) * (1 - E(t) / P) + betai(t) * (P / E(t) - 1));
        }

        #region Enhancement Factors #2

        /// <summary>
        /// Alpha w
        /// </summary>
        /// <param name="t">Temperatur [°C]</param>
        public static double alphaw(double t)
        {
            double[] alpha = new double[4];
            // The t < 0 set applies to supercooled water. The set for 0 °C and above matches
            // EnhancementFactorForWater.
            if (t < 0)
            {
                alpha[0] = 0.00036218300;
                alpha[1] = 0.0000260612440;
                alpha[2] = 0.00000038667770;
                alpha[3] = 0.0000000038268958;
            }
            else
            {
                alpha[0] = 0.00035362400;
                alpha[1] = 0.0000293283630;
                alpha[2] = 0.00000026168979;
                alpha[3] = 0.0000000085813609;
            }

            double result = 0;
            for (int i = 0; i < 4; i++)
            {
                result = result + alpha[i] * Math.Pow(t, i);
            }

            return result;
        }

        /// <summary>
        /// Alpha i
        /// </summary>
        /// <param name="t">Temperatur [°C]</param>
        public static double alphai(double t)
        {
            double[] alpha = new double[4];
            // Three bands: below -50 °C, -50 °C up to 0 °C, and 0 °C and above. The top band
            // reuses the water coefficients.
            if (t < -50)
            {
                alpha[0] = 0.0009883002200;
                alpha[1] = 0.0000574297010;
                alpha[2] = 0.00000089023096;
                alpha[3] = 0.0000000062038841;
            }
            else if (t < 0)
            {
                alpha[0] = 0.00036134500;
                alpha[1] = 0.0000294716850;
                alpha[2] = 0.00000052191167;
                alpha[3] = 0.0000000050194210;
            }
            else
            {
                alpha[0] = 0.00035362400;
                alpha[1] = 0.0000293283630;
                alpha[2] = 0.00000026168979;
                alpha[3] = 0.0000000085813609;
            }

            double result = 0;
            for (int i = 0; i < 4; i++)
            {
                result = result + alpha[i] * Math.Pow(t, i);
            }

            return result;
        }

        /// <summary>
        /// Beta w
        /// </summary>
        /// <param name="t">Temperatur [°C]</param>
        public static double betaw(double t)
        {
            double[] beta = new double[4];
            if (t < 0)
            {
                beta[0] = -10.760400;
                beta[1] = 0.063987441;
                beta[2] = -0.00026351566;
                beta[3] = 0.0000016725084;
            }
            else
            {
                beta[0] = -10.758800;
                beta[1] = 0.063268134;
                beta[2] = -0.00025368934;
                beta[3] = 0.00000063405286;
            }

            double result = 0;
            for (int i = 0; i < 4; i++)
            {
                result = result + beta[i] * Math.Pow(t, i);
            }

            // The exponential is applied here, so betaw returns β itself and not its logarithm.
            return Math.Exp(result);
        }

        /// <summary>
        /// Beta i
        /// </summary>
        /// <param name="t">Temperatur [°C]</param>
        public static double betai(double t)
        {
            double[] beta = new double[4];
            if (t < -50)
            {
                beta[0] = -10.41511300;
                beta[1] = 0.091177156;
                beta[2] = 0.000051128274;
                beta[3] = 0.0000035499292;
            }
            else if (t < 0)
            {
                beta[0] = -10.740100;
                beta[1] = 0.073698447;
                beta[2] = -0.00026890021;
                beta[3] = 0.0000015395086;
            }
            else
            {
                beta[0] = -10.758800;
                beta[1] = 0.063268134;
                beta[2] = -0.00025368934;
                beta[3] = 0.00000063405286;
            }

            double result = 0;
            for (int i = 0; i < 4; i++)
            {
                result = result + beta[i] * Math.Pow(t, i);
            }

            return Math.Exp(result);
        }

        #endregion

        /// <summary>
        /// Korrektur des Mess Flows
        /// </summary>
        public class FlowCorrection
        {
            public static double GetCorrectedFlow(double dewpointInC, double flowInAnything = 1.0,
                double pressureInPa = 101325)
            {
                // Below 0 °C the flow is returned unchanged, with no correction applied.
                if (dewpointInC < 0)
                {
                    return flowInAnything;
                }

                // At 100 °C or above the vapour pressure would reach atmospheric, so
                // double.MaxValue is returned as a sentinel.
                if (dewpointInC >= 100)
                {
                    return double.MaxValue;
                }

                // The vapour mole fraction is e(dp)/p. The flow is reduced by that dry-gas share.
                // For example, a dew point of 20 °C at 101325 Pa gives ≈ 0.0231, so a flow of 1.0
                // becomes ≈ 0.977.
                var vapourMoleFraction = SaturationVaporPressureOverWater(HumidityCalc.CtoK(dewpointInC)) / pressureInPa;
                var result = flowInAnything * (1 - (vapourMoleFraction));
                return result;
            }
        }
    }
}
