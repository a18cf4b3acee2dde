/*
 * Computes a mixing ratio from four channels of the same reader, each read in SI units through its
 * channel's owning reader. The four channels are the source mixing ratio, its dilution factor, the
 * step count and the setpoint mix value. Each channel is looked up by key on every property
 * access. Any exception during the reads or the arithmetic makes the result -999.
 */
using NLog;
using System;
using EldeTra.instruments;
using EldeTra.MVVM.Basic;

namespace EldeTra.MVVM.LNISwissGasSonimix
{
    class CVMixingRatio : MBasicInstrumentCalculatedValue
    {
        private readonly MBasicInstrumentReader _reader;

        public CVMixingRatio(MBasicInstrumentReader reader, string key) : base(key, reader.Data, string.Empty)
        {
            _reader = reader;
        }

        public MBasicInstrumentChannel SourceRatio => _reader.GetChannel(LNISwissGasSonimixKey.SourceMixingRatio);

        public MBasicInstrumentChannel SourceRatioDilutionFactor => _reader.GetChannel(LNISwissGasSonimixKey.SourceMixingRatioDilutionFactor);

        public MBasicInstrumentChannel SetPointStep => _reader.GetChannel(LNISwissGasSonimixKey.SetPtMixValue);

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
                double setpointStep = this.SetPointStep.Owner.Reader.Data.GetValueInUnitSI(this.SetPointStep.Key);
                // Evaluated left to right as ((ratio * dilutionFactor) / steps) * setpointStep;
                // e.g. 100 * 0.5 / 10 * 4 = 20. Because these are doubles, a step count of zero
                // gives infinity or NaN instead of an exception, so it does not reach the -999
                // branch.
                value = ratio * dilutionFactor / steps * setpointStep;
            }
            catch (Exception)
            {
                value = -999.0;
            }
            return value;
        }
    }
}
