/*
 * Evaluates a sixth-degree polynomial of one source reading converted to its SI unit, using seven
 * coefficients that stay zero until SetCoefficient stores them and sets IsReady. DoCalculation
 * reads the source value through SourceModel and SourceKey on each call.
 */
using System;
using NLog;

namespace EldeTra.MVVM.Basic
{
    // Handles calculation of y = a_0*x^0 + a_1*x^1 + a_2*x^2 + ... + a_6*x^6,
    // where x = source's Key value in its SI unit
    internal class MBasicInstrumentCalculatedPolynomialValue : MBasicInstrumentCalculatedValue
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Coefficient of x^0; because Math.Pow(x, 0.0) is 1, this term acts as a constant offset.
        /// </summary>
        private double _a0 = 0.0;
        private double _a1 = 0.0;
        private double _a2 = 0.0;
        private double _a3 = 0.0;
        private double _a4 = 0.0;
        private double _a5 = 0.0;
        private double _a6 = 0.0;

        public MBasicInstrumentCalculatedPolynomialValue(
            string key,
            MBasicInstrumentData source,
            string sourceKey)
            : base(key, source, sourceKey) { }

        public void SetCoefficient(
            double a0,
            double a1,
            double a2,
            double a3,
            double a4,
            double a5,
            double a6)
        {
            _a0 = a0;
            _a1 = a1;
            _a2 = a2;
            _a3 = a3;
            _a4 = a4;
            _a5 = a5;
            _a6 = a6;
            // Set only after all seven coefficients are stored, and nothing in this class clears
            // it again.
            IsReady = true;
        }

        protected override double DoCalculation()
        {
            double result;
            // For example, with a0=1, a1=2, the other coefficients 0 and a source value x=3, the
            // result is 1 + 2*3 = 7.
            try
            {
                // Get source value
                double x = SourceModel.GetValueInUnitSI(SourceKey);

                // Calculate result value
                result = _a0 * Math.Pow(x, 0.0) +
                         _a1 * Math.Pow(x, 1.0) +
                         _a2 * Math.Pow(x, 2.0) +
                         _a3 * Math.Pow(x, 3.0) +
                         _a4 * Math.Pow(x, 4.0) +
                         _a5 * Math.Pow(x, 5.0) +
                         _a6 * Math.Pow(x, 6.0);
            }
            catch (Exception)
            {
                // Any exception from reading the source or computing yields the fixed value -997.0
                // instead of propagating.
                result = -997.0;
            }

            return result;
        }
    }
}
