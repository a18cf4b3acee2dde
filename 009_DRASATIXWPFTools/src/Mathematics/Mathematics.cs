/*
 * Static helpers for statistics and number formatting. The mean and the standard deviation work on
 * a slice of an array given by an offset and a count. The standard deviation calls the mean twice:
 * once for the slice and once for its squared deviations. FormatDouble uses fixed notation in the
 * middle range and exponent notation outside it.
 */
using System;

namespace DRASATIX.WPF.Tools.Mathematics
{
    public class Mathematics
    {
        /// <summary>
        /// Sums items elements starting at offset and divides by items: data {1,2,3,4} with offset
        /// 1 and items 2 gives (2+3)/2 = 2.5. With items 0 the result is 0/0, which is NaN.
        /// </summary>
        public static double ArithmeticMean(double[] data, int offset, int items)
        {
            if ((offset + items) > data.Length)
            {
                throw new IndexOutOfRangeException("Offset and Number of Items are larger than _data.Length");
            }

            double result = 0;
            for (int i = 0; i < items; i++)
            {
                result += data[offset + i];
            }
            return result / items;
        }

        public static double ArithmeticMean(double[] data)
        {
            return ArithmeticMean(data, 0, data.Length);
        }

        public static double StandardDeviation(double[] data, int offset, int nrOfItems)
        {
            if ((offset + nrOfItems) > data.Length)
            {
                throw new IndexOutOfRangeException("Offset and Number of Items are larger than _data.Length");
            }

            int i;
            double mean;
            double[] carr = new double[nrOfItems];

            mean = ArithmeticMean(data, offset, nrOfItems);
            for (i = 0; i < nrOfItems; i++)
            {
                carr[i] = Math.Pow(data[offset + i] - mean, 2);
            }
            
            // Dividing by the count rather than the count minus one gives the population
            // deviation: {2,4,4,4,5,5,7,9} has mean 5 and squared deviations summing to 32, so
            // 32/8 = 4 and the result is 2.
            return Math.Sqrt(ArithmeticMean(carr));
        }

        public static double StandardDeviation(double[] data)
        {
            return StandardDeviation(data, 0, data.Length);
        }

        public static string FormatDouble(double value, int nrOfSignificantDigits)
        {
            if (value == 0)
            {
                return "0";
            }

            // memorize sign of value
            double valueToReturn = value;

            value = Math.Abs(value);

            // testing shows that doubles have an automatic decimal placement for digits between approx 0.0001 and 99999
            // 10000 is arbitray chosen to uniform representation; interestingly it seems to be valid independent on the number
            // of significant digits
            if ((value > 0.0001) && (value < 10000))
            {
                // Trace with 4 digits: 123.456 is divided three times down to 0.123456, which
                // leaves 1 decimal and gives "123.5". With 3 digits, 0.00123 is multiplied twice,
                // which leaves 5 decimals and gives "0.00123".
                int digitsAfterDecimalPoint = nrOfSignificantDigits; // default for values <1
                while (value > 1)
                {
                    digitsAfterDecimalPoint--;
                    value /= 10;
                }
                // Leading zeros after the decimal point carry no significant digits.
                while (value < 0.1)
                {
                    digitsAfterDecimalPoint++;
                    value *= 10;
                }
                // 5000 with 2 digits drives the count down to -2, which "f" cannot take, so the
                // count becomes 0 and the value prints as "5000".
                if (digitsAfterDecimalPoint < 0)
                {
                    digitsAfterDecimalPoint = 0;
                }
                return valueToReturn.ToString("f" + digitsAfterDecimalPoint.ToString());
            }
            else
            {
                // very small and very big values required exponential number representation
                string customFormat = GetCustomFormat(nrOfSignificantDigits);
                return valueToReturn.ToString(customFormat);
            }
        }

        private static string GetCustomFormat(int nrOfSignificantDigits)
        {
            if (nrOfSignificantDigits < 1)
            {
                return "f0";
            }
            // exponential number representation
            string customFormat = "0.";
            // 3 digits give "0.00e0", so 123456 prints as "1.23e5".
            for (int i = 0; i < nrOfSignificantDigits - 1; i++)
            {
                customFormat += "0";
            }
            customFormat += "e0";
            return customFormat;
        }
    }
}
