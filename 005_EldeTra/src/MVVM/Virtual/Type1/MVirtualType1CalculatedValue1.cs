/*
 * Sums the SI values of the two selected pressure channels and the selected temperature channel,
 * all read from the data model given to the constructor, and returns the sum as the calculated
 * value.
 */
using System;
using static DRASATIX.WPF.Tools.Physics.Physics;
using EldeTra.MVVM.Basic;
using NLog;

namespace EldeTra.MVVM.Virtual.Type1
{
    internal class MVirtualType1CalculatedValue1: MBasicInstrumentCalculatedValue
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly MVirtualType1Settings _selected;

        public MVirtualType1CalculatedValue1(MVirtualType1Settings selected, string key, MBasicInstrumentData source) : base(key, source, string.Empty)
        {
            _selected = selected;
        }

        protected override double DoCalculation()
        {
            // If the first lookup throws, -998.0 comes back unchanged; if a later one throws, the
            // partial sum is returned, for example 2 + 3 = 5 when only the temperature lookup
            // fails.
            double result = -998.0;
            try
            {
                result = SourceModel.GetValueInUnitSI(_selected.Pressure1.Key);
                result += SourceModel.GetValueInUnitSI(_selected.Pressure2.Key);
                result += SourceModel.GetValueInUnitSI(_selected.Temperature.Key);
            }
            catch (Exception)
            {
            }



            return result;
        }
    }
}
