using System;

namespace DRASATIX.PCL.Tools.Math
{
    public class Compare
    {
        /// <summary>
        /// Checks whether the 2 values are at most the given number of double steps apart <para/>
        /// Values of opposite sign are only close if they are equal
        /// </summary>
        /// <param name="value1">First value to compare with</param>
        /// <param name="value2">Second value to compare with</param>
        /// <param name="units">Minimal number of double steps to be equal</param>
        /// <returns>True if the values are close enough</returns>
        public static bool HasMinimalDifferenceBySteps(double value1, double value2, int units)
        {
            // Finite doubles of the same sign have bit patterns in the same order as their values,
            // so the difference of those integers counts the representable steps between them.
            long first = BitConverter.DoubleToInt64Bits(value1);
            long second = BitConverter.DoubleToInt64Bits(value2);

            // Shifting right by 63 leaves 0 for a positive sign and -1 for a negative one.
            if ((first >> 63) != (second >> 63))
            {
                // opposite sign: only 0.0 and -0.0 count as equal
                return value1 == value2;
            }

            return System.Math.Abs(first - second) <= units;
        }

        public static bool HasMinimalDifferenceBySignDigits(double value1, double value2, int digits = 6)
        {
            // Double.MaxValue is passed through unrounded. Rounding it would overflow to infinity.
            double first = value1 == Double.MaxValue ? value1 : RoundToSignificantDigits(value1, digits);
            double second = value2 == Double.MaxValue ? value2 : RoundToSignificantDigits(value2, digits);
            // Gives true only when the two rounded values are exactly equal.
            return System.Math.Abs(first - second) > (double)0 ? false : true;
        }

        public static double RoundToSignificantDigits(double d, int digits)
        {
            if (d == 0)
                return 0;

            // The scale is the power of ten just above |d|. For d = 1234.5 the scale is 10^4, and
            // Round(0.12345, 3) * 10^4 gives 1230.
            double scale = System.Math.Pow(10, System.Math.Floor(System.Math.Log10(System.Math.Abs(d))) + 1);
            return scale * System.Math.Round(d / scale, digits);
        }

        public static string FormatDouble(double value, int nrOfSignificantDigits)
        {
            if (value == 0d)
                return "0";

            // "sign" keeps the original signed value for formatting. value becomes its magnitude,
            // used only to count digits.
            double sign = value;
            value = System.Math.Abs(value);

            if (value > 0 && value < System.Math.Pow(10, nrOfSignificantDigits))
            {
                int nrOfFractions = nrOfSignificantDigits;
                // Each integer digit uses up one fraction digit. With 123.456 and 5 significant
                // digits, the loop runs 3 times, giving "f2" and "123.46".
                while (value > 1)
                {
                    --nrOfFractions;
                    value /= 10;
                }

                return sign.ToString("f" + nrOfFractions);
            }
            else if (value > 0)
                return sign.ToString("f0");
            else
                return sign.ToString("e" + nrOfSignificantDigits);
        }

    }
}
