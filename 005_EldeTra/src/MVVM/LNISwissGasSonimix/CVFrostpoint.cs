/*
 * Calculates a frost point in degrees Celsius from the mixing-ratio channel and a pressure. The
 * pressure comes from the ambient pressure channel when one exists, and otherwise from the
 * fixed-pressure constant.
 */
using EldeTra.lib;
using EldeTra.MVVM.Basic;
using EldeTra.instruments;
using System;
using System.Security.Cryptography;

namespace EldeTra.MVVM.LNISwissGasSonimix
{
    class CVFrostpoint : MBasicInstrumentCalculatedValue
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        private readonly MBasicInstrumentReader _reader;
        public CVFrostpoint(MBasicInstrumentReader reader, string key) :
            base(key, reader.Data, string.Empty)
        {
            _reader = reader;

        }

        public MBasicInstrumentChannel CalculatedMixingRatio => _reader.GetChannel(LNISwissGasSonimixKey.CalculatedMixingRatio);
        public MBasicInstrumentChannel AmbientPressure => _reader.GetChannel(LNISwissGasSonimixKey.AmbientPressure);
        /// <summary>
        /// The cast unboxes the constant, so it throws unless the stored value is a boxed double.
        /// </summary>
        public double FixPressure => (double)_reader.GetConstant(LNISwissGasSonimixKey.FixPressure).Value;

        protected override double DoCalculation()
        {
            double mixingRatio = CalculatedMixingRatio.Owner.Reader.Data.GetValueInUnitSI(CalculatedMixingRatio.Key);
            double pressure = FixPressure;
            // Any exception while reading the ambient channel is swallowed, which keeps the fixed
            // pressure.
            if (AmbientPressure != null)
            {
                try
                {
                    pressure = AmbientPressure.Owner.Reader.Data.GetValueInUnitSI(AmbientPressure.Key);
                }
                catch (Exception) { }


            }

            double TdFrost = -998;
            try
            { 
                // Mixing ratio times total pressure gives the vapour pressure in SI units, for
                // example 0.001 × 100000 = 100. That value is divided by the enhancement factor
                // before FP, and subtracting 273.15 turns the kelvin result into Celsius.
                TdFrost = HumidityCalc.FP(mixingRatio * pressure / HumidityCalc.GetEnhancementFactorRecursiveForDPFP(mixingRatio * pressure, pressure)) - 273.15;
            }
            catch(Exception)
            {
                // An exception in the formula returns -999 instead of propagating.
                TdFrost = -999;
            }

            return TdFrost;
        }
    }
}
