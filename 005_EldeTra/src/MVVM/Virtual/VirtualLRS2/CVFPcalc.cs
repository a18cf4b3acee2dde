using System;
using DRASATIX.WPF.Tools.Physics;
using NLog;
using NLog.Config;
using NLog.Targets;
using EldeTra.MVVM.Basic;
using EldeTra.lib;
using EldeTra.instruments;
using System.Windows.Threading;
using EldeTra.DataView;
using EldeTra.MVVM.Virtual.VirtualBase;

namespace EldeTra.MVVM.Virtual.VirtualLRS2
{
    /// <summary>
    /// Computes the reference frost point, or the dew point when isFrostPoint is false, from the
    /// corrected channels of MVirtualLRS2Reader.
    /// </summary>
    class CVFPcalc : MBasicInstrumentCalculatedValue
    {

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly MVirtualBaseReader _reader;
        private bool _isFrostPoint = true;

        /// <summary>
        /// Berechnung des Referenz-Frostpunktes im LRS
        /// </summary>
        /// <param name="reader">Instanz des VirtualLRS</param>
        /// <param name="key">Key der Berechneten Größe</param>
        public CVFPcalc(MVirtualBaseReader reader, string key, bool isFrostPoint)
            : base(key, reader.Data, String.Empty)
        {
            _reader = reader;
            _isFrostPoint = isFrostPoint;
        }

        /// <summary>
        /// -998 marks an unassigned result and -999 marks an exception in the humidity calculation.
        /// </summary>
        protected override double DoCalculation()
        {
            // These keys are written by MVirtualLRS2Reader.DoAdditionalWork. Values are read in SI
            // units.
            double T_si = _reader.Data.GetValueInUnitSI(VirtualLRS2Key.SaturatorTemperatureCorrected.ToString());
            double pa_si = _reader.Data.GetValueInUnitSI(VirtualLRS2Key.HeadPressureUUTCorrected.ToString());        // Absolutdruck auf EN600025 bzw. GR-139 Korrigiert
            double p_si = _reader.Data.GetValueInUnitSI(VirtualLRS2Key.SaturatorPressureCorrected.ToString());   // Satpressure auf EN600025 bzw. GR-139 Korrigiert

            double r_fp = -998;
            try
            {
                if (_isFrostPoint)
                {
                    r_fp = HumidityCalc.CalculateFP(T_si, p_si, pa_si, overWater: false);
                    // A positive frost point is recomputed as a dew point with the water
                    // reference.
                    if (r_fp > 0) r_fp = HumidityCalc.CalculateDP(T_si, p_si, pa_si, overWater: true);
                }
                else
                {
                    // In dew point mode the first calculation uses overWater false, and a
                    // positive result is recomputed with true.
                    r_fp = HumidityCalc.CalculateDP(T_si, p_si, pa_si, overWater: false);
                    if (r_fp > 0) r_fp = HumidityCalc.CalculateDP(T_si, p_si, pa_si, overWater: true);
                }
            }
            catch(Exception)
            {
                 r_fp = -999;
            }

            return r_fp;

        }      

    }
}
