/*
 * Computes the reference dew point of the LRS2 as a calculated value from three SI values the
 * virtual LRS2 reader publishes: the corrected saturator temperature, the corrected head pressure
 * of the unit under test and the corrected saturator pressure.
 */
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
    class CVDPcalc : MBasicInstrumentCalculatedValue
    {

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly MVirtualBaseReader _reader;

        /// <summary>
        /// Berechnung des Referenz-Taupunktes im LRS
        /// </summary>
        /// <param name="reader">Instanz des VirtualLRS</param>
        /// <param name="key">Key der Berechneten Größe</param>
        public CVDPcalc(MVirtualBaseReader reader, string key)
            : base(key, reader.Data, String.Empty)
        {
            _reader = reader;
        }

        protected override double DoCalculation()
        {
            // These keys are written by the LRS2 reader's DoAdditionalWork, which stores -999 when
            // an input is missing.
            double T_si = _reader.Data.GetValueInUnitSI(VirtualLRS2Key.SaturatorTemperatureCorrected.ToString());
            double pa_si = _reader.Data.GetValueInUnitSI(VirtualLRS2Key.HeadPressureUUTCorrected.ToString());        // Absolutdruck auf EN600025 bzw. GR-139 Korrigiert
            double p_si = _reader.Data.GetValueInUnitSI(VirtualLRS2Key.SaturatorPressureCorrected.ToString());   // Satpressure auf EN600025 bzw. GR-139 Korrigiert

            double r_dp = -998;
            try
            {
                // Only the dew point calculation is called, without an overWater argument. Any
                // exception turns the result into -999.
                r_dp = HumidityCalc.CalculateDP(T_si, p_si, pa_si);
            }
            catch(Exception)
            {
                 r_dp = -999;
            }

            return r_dp;

        }      

    }
}
