/*
 * Computes relative humidity as a fraction by dividing the saturation vapor pressure over water at
 * the dewpoint reference by the one at the source temperature. When the source model also has a
 * chamber pressure reference channel with a non-negative value, each pressure is scaled by its
 * enhancement factor. If there is no dewpoint channel, or anything throws, the initial value -998
 * is returned.
 */
using System;
using System.Linq;
using EldeTra.lib;
using EldeTra.MVVM.Basic;
using EldeTra.instruments;
using NLog;

namespace EldeTra.MVVM.T12
{
	class MT12CalculatedRHValue : MBasicInstrumentCalculatedValue
	{
		private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();


		public MT12CalculatedRHValue(string key, MBasicInstrumentData source, string sourceKey)
			: base(key, source, sourceKey)
		{
		}


		protected override double DoCalculation()
		{
			// Returned unchanged whenever the dewpoint branch is skipped or an exception occurs.
			double value = -998;
			try
			{
				// Matches by substring on channel keys, so any key containing the reference name
				// counts.
				if (SourceModel.Channels.FirstOrDefault(c => c.Key.Contains( InstrumentT12Key.dewpointreference.ToString() ))!= null)
				{
					// Calculate the saturation vapor pressure over water in Pa
					double dewpointTSI = SourceModel.GetValueInUnitSI( InstrumentT12Key.dewpointreference.ToString());
					// The saturation function gets the value plus 273.15, while the enhancement
					// factor below gets the unshifted dewpointTSI.
					double pDv = HumidityCalc.SaturationVaporPressureOverWater(dewpointTSI + 273.15);

					double temperatureTSI = SourceModel.GetValueInUnitSI(SourceKey);
					double pTv = HumidityCalc.SaturationVaporPressureOverWater(temperatureTSI + 273.15);

					//pa
					double chamberpressure = -999.999;// measured pressure in Pa
					if (SourceModel.Channels.FirstOrDefault(c => c.Key.Contains(InstrumentT12Key.chamberpressurereference.ToString())) != null)
					{
						chamberpressure =  SourceModel.GetValueInUnitSI(InstrumentT12Key.chamberpressurereference.ToString());
					}

					// A missing pressure channel leaves -999.999, which fails this test. Equal
					// dewpoint and temperature give matching pressures and factors, so the result
					// is 1.
					if (chamberpressure >= 0)
					{
						value = pDv / pTv * HumidityCalc.EnhancementFactorForWater(pDv, chamberpressure, dewpointTSI) / HumidityCalc.EnhancementFactorForWater(pTv, chamberpressure, temperatureTSI);
					}
					else
					{
						value = pDv / pTv;
					}

                    return value;
				}
			}
			catch (Exception)
			{
			}

			return value;
		}

	}
}
