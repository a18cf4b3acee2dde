/*
 * Computes the difference between a unit-under-test temperature and the reference frostpoint, both
 * read in SI units. The constructor's prt argument selects the temperature source: 2 picks the
 * second PRT channel, and any other value uses the display channel.
 */
using NLog;
using System;
using EldeTra.instruments;
using EldeTra.MVVM.Basic;

namespace EldeTra.MVVM.LNISwissGasSonimix
{
    class CVdevDP : MBasicInstrumentCalculatedValue
    {
        private readonly MBasicInstrumentReader _reader;

        private int _prt;

        public CVdevDP(MBasicInstrumentReader reader, string key, int prt) : base(key, reader.Data, string.Empty)
        {
            _reader = reader;
            _prt = prt;
        }

        public MBasicInstrumentChannel UUTTemp1 => _reader.GetChannel(CommonChannelKey.UUTDisplay.ToString());

        public MBasicInstrumentChannel UUTTemp2 => _reader.GetChannel(CommonChannelKey.UUT2ndPRT.ToString());

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        protected override double DoCalculation()
        {
            // The display channel is read even when the second PRT is selected, so it must
            // resolve. Exceptions from these reads are not caught here and propagate out of the
            // method.
            double uutTemp = this.UUTTemp1.Owner.Reader.Data.GetValueInUnitSI(this.UUTTemp1.Key);
            if (_prt == 2)
            {
                uutTemp = this.UUTTemp2.Owner.Reader.Data.GetValueInUnitSI(this.UUTTemp2.Key);
            }
            double value = -998.0;
            try
            {
                // Only this read and the subtraction fall back to -999 on an exception; e.g. a UUT
                // value of 263.35 minus a reference of 263.15 gives 0.2.
                value = uutTemp - this._reader.Data.GetValueInUnitSI(CommonChannelKey.ReferenceFrostpoint.ToString());
            }
            catch (Exception)
            {
                value = -999.0;
            }
            return value;
        }
    }
}
