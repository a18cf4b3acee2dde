/*
 * Statistics and formatting helpers for double arrays and values. StandardDeviation first takes
 * the ArithmeticMean of the requested slice, then averages the squared deviations in a temporary
 * array, so it divides by the count. FormatDouble uses fixed-point decimals for magnitudes between
 * 0.0001 and 10000, and a scientific custom format from GetCustomFormat otherwise.
 */
using System;

namespace Gecko.Lib
{
    public static class MathAndNumbers
    {
        public static double ArithmeticMean(double[] data, int offset, int items)
        {
            // Only the end of the slice is checked here; with zero items the sum is 0 and the
            // result is 0/0, which is NaN.
            if (offset + items > data.Length)
            {
                throw new IndexOutOfRangeException("Offset and Number of Items are larger than _data.Length");
            }

            int i;
            double value = 0;
            for (i = 0; i < items; i++)
            {
                value = value + data[offset + i];
            }

            return value / items;
        }

        public static double ArithmeticMean(double[] data)
        {
            return ArithmeticMean(data, 0, data.Length);
        }

        public static double StandardDeviation(double[] data, int offset, int nrOfItems)
        {
            if (offset + nrOfItems > data.Length)
            {
                throw new IndexOutOfRangeException("Offset and Number of Items are larger than _data.Length");
            }

            int i;
            double mean;
            double[] squares = new double[nrOfItems];

            mean = ArithmeticMean(data, offset, nrOfItems);
            for (i = 0; i < nrOfItems; i++)
            {
                squares[i] = Math.Pow((data[offset + i] - mean), 2);
            }

            // The squares array holds exactly nrOfItems values, so its whole-array mean divides by
            // the count: for 2 and 4 the mean is 3, the squares are 1 and 1, and the result is 1.
            return Math.Sqrt(ArithmeticMean(squares));
        }

        public static double StandardDeviation(double[] data)
        {
            return StandardDeviation(data, 0, data.Length);
        }

        public static string FormatDouble(this double value, int nrOfSignificantDigits)
        {
            if (value == 0)
            {
                return "0";
            }

            double orgValue = value;

            value = Math.Abs(value);

            // Example: 123.456 with 4 digits is divided three times to 0.123, leaving 1 decimal,
            // so it prints "123.5".
            if (value > 0.0001 && value < 10000)
            {
                int nrOfStringDecimalDigit = nrOfSignificantDigits;
                while (value > 1)
                {
                    nrOfStringDecimalDigit--;
                    value = value / 10;
                }

                // Leading zeros after the decimal point carry no significant digits.
                while (value < 0.1)
                {
                    nrOfStringDecimalDigit++;
                    value = value * 10;
                }

                // Example: 9999 with 2 digits reaches -2 and is clamped to 0, so it prints "9999".
                nrOfStringDecimalDigit = Math.Max(0, nrOfStringDecimalDigit);
                return orgValue.ToString("f" + nrOfStringDecimalDigit.ToString());
            }

            string format = GetCustomFormat(nrOfSignificantDigits);
            return orgValue.ToString(format);
        }

        private static string GetCustomFormat(int nrOfSignificantDigits)
        {
            if (nrOfSignificantDigits < 1)
                return "f0";

            // For 3 digits the format is "0.00e0": one leading digit plus two decimals.
            string format = "0.";
            for (int i = 0; i < nrOfSignificantDigits - 1; i++)
            {
                format = format + "0";
            }

            format = format + "e0";
            return format;
        }

    }
}
