/*
 * Fits a least-squares polynomial with MathNet's QR-based solver and reports how well it matches.
 * Polyfit returns the coefficients, lowest power first, and the R² between the polynomial
 * evaluated at each x and the observed y.
 */
using MathNet.Numerics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace EldeTra.MVVM.Instruments._Shared.MiniTerm
{
	public class Fit
	{

		public static Double[] Polyfit(double[] x, double[] y, int degree, out double rsquared)
		{
			var coeffs = MathNet.Numerics.Fit.Polynomial(x, y, degree, MathNet.Numerics.LinearRegression.DirectRegressionMethod.QR);
			List<Double> newVal = new List<double>();
			foreach (var val in x)
			{
				newVal.Add(MathNet.Numerics.Polynomial.Evaluate(val, coeffs));
			}
			rsquared = GoodnessOfFit.RSquared(newVal.ToArray(), y);
			return coeffs;
		}

		public static void DoTest()
		{
			// y equals x²+1, so the degree 2 and 3 fits should give an R² of 1 up to rounding,
			// while the straight line gives less; all results are discarded.
			double[] x = { 1, 2, 3, 4, 5,  };
			double[] y = { 2, 5, 10, 17, 26,  };
			double rsquared;

			Polyfit(x, y, 1, out rsquared);
			Polyfit(x, y, 2, out rsquared);
			Polyfit(x, y, 3, out rsquared);
		}
	}
}
