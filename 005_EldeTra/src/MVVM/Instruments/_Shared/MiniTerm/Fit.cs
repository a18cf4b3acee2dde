/*
 * Fits a least-squares polynomial through point pairs and reports how well it matches. The test
 * routine runs the fit on a fixed set of data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearRegression;

namespace EldeTra.MVVM.Instruments._Shared.MiniTerm
{
    public class Fit
    {
        /// <summary>
        /// The coefficients come back in ascending power order, as MathNet returns them. The fit is
        /// evaluated at every x, and R² is taken between those fitted values and y.
        /// </summary>
        public static double[] Polyfit(double[] x, double[] y, int degree, out double rsquared)
        {
            var p = MathNet.Numerics.Fit.Polynomial(x, y, degree, DirectRegressionMethod.QR);
            
            List<double> valPol= new List<double>();
            foreach (var item in x)
            {
                valPol.Add(MathNet.Numerics.Polynomial.Evaluate(item, p));
            }
            rsquared =  MathNet.Numerics.GoodnessOfFit.RSquared(valPol.ToArray(),y);
            return p;
        }

        /// <summary>
        /// The sample y values follow x²+1, so the degree-2 fit matches them exactly. The shared
        /// rsqaured variable holds only the last result, from degree 3.
        /// </summary>
        public static void DoTest()
        {
            double[] x1 = { 1, 2, 3, 4, 5 };
            double[] y1 = { 2, 5, 10, 17, 26 };

            Double rsqaured;
            var result1=Polyfit(x1, y1, 1, out rsqaured);
            var result2 = Polyfit(x1, y1, 2, out rsqaured);
            var result3 = Polyfit(x1, y1, 3, out rsqaured);
        }
    }
}
