/*
 * Computes the same mixing ratio as the setpoint variant, but scales it by the channel keyed
 * ActualMixValue instead of SetPtMixValue. All four channels are resolved by key on each access
 * and read in SI units. Any exception while reading or calculating gives -999.
 */
using NLog;
using System;
using EldeTra.instruments;
using EldeTra.MVVM.Basic;

namespace EldeTra.MVVM.LNISwissGasSonimix
{
    class CVMixingRatioActual : MBasicInstrumentCalculatedValue
    {
        private readonly MBasicInstrumentReader _reader;

        public CVMixingRatioActual(MBasicInstrumentReader reader, string key) : base(key, reader.Data, string.Empty)
        {
            _reader = reader;
        }

        public MBasicInstrumentChannel SourceRatio => _reader.GetChannel(LNISwissGasSonimixKey.SourceMixingRatio);

        public MBasicInstrumentChannel SourceRatioDilutionFactor => _reader.GetChannel(LNISwissGasSonimixKey.SourceMixingRatioDilutionFactor);

        /// <summary>
        /// This is the only channel that differs from the setpoint calculation, and it is looked up
        /// again on every access.
        /// </summary>
        public MBasicInstrumentChannel Step => _reader.GetChannel(LNISwissGasSonimixKey.ActualMixValue);

        public MBasicInstrumentChannel Steps => _reader.GetChannel(LNISwissGasSonimixKey.Steps);

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        protected override double DoCalculation()
        {
            double value = -998.0;
            try
            {
                double ratio = this.SourceRatio.Owner.Reader.Data.GetValueInUnitSI(this.SourceRatio.Key);
                double dilutionFactor = this.SourceRatioDilutionFactor.Owner.Reader.Data.GetValueInUnitSI(this.SourceRatioDilutionFactor.Key);
                double steps = this.Steps.Owner.Reader.Data.GetValueInUnitSI(this.Steps.Key);
                double step = this.Step.Owner.Reader.Data.GetValueInUnitSI(this.Step.Key);
                // Evaluated as ((ratio * dilutionFactor) / steps) * step; e.g. 200 * 0.1 / 20 * 5
                // = 5. A zero step count yields infinity or NaN, not -999.
                value = ratio * dilutionFactor / steps * step;
            }
            catch (Exception)
            {
                value = -999.0;
            }
            return value;
        }
    }
}
