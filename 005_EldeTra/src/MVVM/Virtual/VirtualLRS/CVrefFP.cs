/*
 * Computes the reference frost point of the LRS as a calculated value. It reads saturator
 * temperature, ambient pressure and corrected saturator pressure in SI units from the data of the
 * virtual LRS reader passed to it, and hands them to the humidity calculation.
 */
using System;
using DRASATIX.WPF.Tools.Physics;
using NLog;
using NLog.Config;
using NLog.Targets;
using EldeTra.MVVM.Basic;
using EldeTra.lib;
using System.Windows.Threading;
using EldeTra.DataView;
using EldeTra.MVVM.Virtual.VirtualBase;

namespace EldeTra.MVVM.Virtual.VirtualLRS
{
    class CVrefFP : MBasicInstrumentCalculatedValue
    {

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly MVirtualBaseReader _reader;

        /// <summary>
        /// Berechnung des Referenz-Frostpunktes im LRS
        /// </summary>
        /// <param name="reader">Instanz des VirtualLRS</param>
        /// <param name="key">Key der Berechneten Größe</param>
        public CVrefFP(MVirtualBaseReader reader, string key)
            : base(key, reader.Data, String.Empty)
        {

            _reader = reader;

        }

        protected override double DoCalculation()
        {
            double T_si = _reader.Data.GetValueInUnitSI("Saturator Temperature");
            double pa_si = _reader.Data.GetValueInUnitSI("Ambient Pressure");
            double p_si = _reader.Data.GetValueInUnitSI("Saturator Pressure Corrected");

            double r_fp = -998;
            try
            {
                // Frost point over ice is computed first. If that result is positive, the point is
                // recomputed over water instead. Any exception from either call yields -999.
                r_fp = HumidityCalc.CalculateFP(T_si, p_si, pa_si, overWater: false);
                if (r_fp > 0) r_fp = HumidityCalc.CalculateDP(T_si, p_si, pa_si, overWater: true);
            }
            catch(Exception)
            {
                 r_fp = -999;
            }

            return r_fp;

        }      

    }
}
