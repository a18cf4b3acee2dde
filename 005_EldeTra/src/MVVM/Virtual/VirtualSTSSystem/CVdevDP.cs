/*
 * Computes how far a unit-under-test temperature is from the reference frostpoint, in SI units.
 * The UUT reading comes from either its display channel or its second PRT channel, chosen by an
 * index given at construction.
 */
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Virtual.VirtualBase;
using EldeTra.DataView;
using EldeTra.instruments;
using DRASATIX.WPF.Tools.Physics;
using System;
using ExpressionEvaluator;
using NLog;

namespace EldeTra.MVVM.Virtual.VirtualSTSSystem
{
    #region calculated value
    class CVdevDP : MBasicInstrumentCalculatedValue
    {
        public CVdevDP(MBasicInstrumentReaderWithProfiler reader, string key, int prt) :
            base(key, reader.Data, string.Empty)
        {
            _reader = reader;
            _prt = prt;
        }

        private readonly MBasicInstrumentReaderWithProfiler _reader;
        /// <summary>
        /// Selects the UUT source: 2 means the second PRT, and any other value means the display
        /// channel.
        /// </summary>
        private int _prt;

        #region private fields
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        #endregion
        public MBasicInstrumentChannel UUTTemp1
        {
            get
            {
                return _reader.GetChannel(CommonChannelKey.UUTDisplay.ToString());
            }
        }
        public MBasicInstrumentChannel UUTTemp2
        {
            get
            {
                return _reader.GetChannel(CommonChannelKey.UUT2ndPRT.ToString());
            }
        }
        #region MBasicInstrumentCalculatedValue - public methods
        protected override double DoCalculation()
        {
            // The display channel is read first whatever _prt is, and this happens outside the
            // try. Both lookups must therefore succeed, and a failure here reaches the caller
            // instead of becoming -999.
            double UUTTemp = UUTTemp1.Owner.Reader.Data.GetValueInUnitSI(UUTTemp1.Key);
            if(_prt == 2)
            {
                UUTTemp = UUTTemp2.Owner.Reader.Data.GetValueInUnitSI(UUTTemp2.Key);
            }
            double result = -998;
            try
            {
                // For example, UUT 253.20 K and frostpoint 253.05 K give 0.15. Any exception in
                // this subtraction yields -999.
                result = UUTTemp - _reader.Data.GetValueInUnitSI(CommonChannelKey.ReferenceFrostpoint.ToString());

            }
            catch (Exception)
            {
                result = -999;
            }
            return result;
        }

        #endregion
    }
    #endregion

}
