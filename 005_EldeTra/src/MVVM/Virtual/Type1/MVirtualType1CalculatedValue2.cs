/*
 * Averages the SI values of the two selected pressure channels and the selected temperature
 * channel by summing them from the source data model and dividing by three.
 */
using EldeTra.MVVM.Basic;
using System;
using NLog;


namespace EldeTra.MVVM.Virtual.Type1
{
    internal class MVirtualType1CalculatedValue2 : MBasicInstrumentCalculatedValue
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly MVirtualType1Settings _selected;

        public MVirtualType1CalculatedValue2(MVirtualType1Settings selected, string key, MBasicInstrumentData source) : base(key, source, string.Empty)
        {
            _selected = selected;
        }

        protected override double DoCalculation()
        {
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



            // The division applies to every outcome of the try block: a failed first lookup yields
            // -998.0 / 3, and a partial sum such as 2 + 3 becomes 5 / 3.
            return result/3;
        }
    }
}
