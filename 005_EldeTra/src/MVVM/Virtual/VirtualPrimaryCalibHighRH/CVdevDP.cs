/*
 * Computes the difference between a UUT temperature channel of the shared reader and the reader's
 * reference frostpoint, both in SI units, as a calculated value.
 */
using System;
using EldeTra.MVVM.Basic;
using EldeTra.instruments;
using NLog;

namespace EldeTra.MVVM.Virtual.VirtualPrimaryCalibHighRH
{
    class CVdevDP : MBasicInstrumentCalculatedValue
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly MBasicInstrumentReaderWithProfiler _reader;
        private int _prt;

        public MBasicInstrumentChannel UUTTemp1
        {
            get { return _reader.GetChannel(CommonChannelKey.UUTDisplay.ToString()); }
        }

        public MBasicInstrumentChannel UUTTemp2
        {
            get { return _reader.GetChannel(CommonChannelKey.UUT2ndPRT.ToString()); }
        }

        public CVdevDP(MBasicInstrumentReaderWithProfiler reader, string key, int prt)
            : base(key, reader.Data, string.Empty)
        {
            _reader = reader;
            _prt = prt;
        }

        protected override double DoCalculation()
        {
            double UUTTemp = UUTTemp1.Owner.Reader.Data.GetValueInUnitSI(UUTTemp1.Key);
            // A prt of 2 selects the second PRT channel, and any other value keeps the display
            // channel.
            if (_prt == 2) UUTTemp = UUTTemp2.Owner.Reader.Data.GetValueInUnitSI(UUTTemp2.Key);

            double res = -998.0;
            try
            {
                // For example, SI readings of 283.15 and 281.15 give 2.0.
                res = UUTTemp - _reader.Data.GetValueInUnitSI(CommonChannelKey.ReferenceFrostpoint.ToString());
            }
            catch (Exception)
            {
                // Only the frostpoint read and subtraction are inside the try, so a failure there
                // returns -999.
                res = -999;
            }
            return res;
        }
    }
}
