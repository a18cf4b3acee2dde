/*
 * Calculated values for the virtual saturator reader. CVrefDP derives a reference dew point, or a
 * frost point below zero, from saturator temperature and pressures. CVdevDP subtracts the
 * reference frost point from a UUT temperature. Both look up their channels and constants through
 * the reader on every calculation, read values from the Data of each channel's owning reader, and
 * return -999 when a step inside their try block throws.
 */
using System;
using EldeTra.lib;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Virtual.VirtualBase;
using DRASATIX.WPF.Tools.Physics;
using NLog;

namespace EldeTra.MVVM.Virtual.VirtualSTS
{
    class CVdevDP : MBasicInstrumentCalculatedValue
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly MVirtualBaseReader _reader;
        /// <summary>
        /// 2 selects UUT2ndPRT; any other value keeps UUTDisplay.
        /// </summary>
        int _prt;

        public CVdevDP(MVirtualBaseReader reader, string key, int prt)
            : base(key, reader.Data, string.Empty)
        {
            _reader = reader;
            _prt = prt;
        }
        public MBasicInstrumentChannel UUTTemp1
        {
            get { return _reader.GetChannel(instruments.CommonChannelKey.UUTDisplay.ToString()); }
        }
        public MBasicInstrumentChannel UUTTemp2
        {
            get { return _reader.GetChannel(instruments.CommonChannelKey.UUT2ndPRT.ToString()); }
        }

        protected override double DoCalculation()
        {
            // This read happens before the try block, as does the UUT2ndPRT read when _prt is 2,
            // so failures there propagate instead of yielding -999.
            double UUTTemp = UUTTemp1.Owner.Reader.Data.GetValueInUnitSI(UUTTemp1.Key);
            if (_prt == 2)
            {
                UUTTemp = (double)UUTTemp2.Owner.Reader.Data.GetValueInUnitSI(UUTTemp2.Key);
            }
            double dev = -998;
            try
            {
                // Both deviation variants subtract ReferenceFrostpoint taken from this reader's
                // own Data, e.g. 278.35 - 278.15 gives 0.2.
                dev = (UUTTemp - (double)_reader.Data.GetValueInUnitSI(instruments.CommonChannelKey.ReferenceFrostpoint.ToString()));
            }
            catch (Exception)
            {
                dev = -999;
            }
            return dev;
        }
    }
    class CVrefDP : MBasicInstrumentCalculatedValue
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private bool _IceBelowZero;
        private readonly MVirtualBaseReader _reader;

        public CVrefDP(MVirtualBaseReader reader, string key, bool IceBelowZero)
            : base(key, reader.Data, string.Empty)
        {
            _IceBelowZero = IceBelowZero;
            _reader = reader;
        }
        public MBasicInstrumentChannel SatTemp
        {
            get { return _reader.GetChannel("Saturator Temperature"); }
        }
        public MBasicInstrumentChannel Pamb
        {
            get { return _reader.GetChannel("Ambient Pressure"); }
        }
        public MBasicInstrumentChannel Psat
        {
            get { return _reader.GetChannel("Sat Pressure rel."); }
        }
        public MBasicInstrumentChannel Pout
        {
            get { return _reader.GetChannel("Sat Outlet Pressure rel."); }
        }
        public double? CorrPSat
        {
            get { return _reader.GetConstant("Sat Pressure Correction"); }
        }
        public double? RatioSatHead
        {
            get { return _reader.GetConstant("Head P / Sat Outlet"); }
        }

        protected override double DoCalculation()
        {
            double satDP = -998;
            try
            {
                // Casting an unset constant (a null double?) throws InvalidOperationException, and
                // a null channel throws on .Owner; the catch turns either into -999.
                double Psat_abs =
                    (double)Pamb.Owner.Reader.Data.GetValueInUnitSI(Pamb.Key) +
                    (double)Psat.Owner.Reader.Data.GetValueInUnitSI(Psat.Key) +
                    (double)CorrPSat;
                // Same formula as the head pressure in MVirtualSTSReader: ambient plus relative
                // outlet pressure times the ratio.
                double Pout_abs =
                    (double)Pamb.Owner.Reader.Data.GetValueInUnitSI(Pamb.Key) + (double)Pout.Owner.Reader.Data.GetValueInUnitSI(Pout.Key) * (double)RatioSatHead;

                // HumidityCalc receives the saturator temperature and the two absolute pressures
                // and returns the dew point used as the reference.
                satDP = (double)HumidityCalc.CalculateDP((double)SatTemp.Owner.Reader.Data.GetValueInUnitSI(SatTemp.Key), Psat_abs, Pout_abs);
                if (_IceBelowZero && satDP < 0)
                {
                    // For the frostpoint variant a negative dew point is converted to kelvin, then
                    // to vapor pressure over water, then to the frost point for that pressure, and
                    // back to °C; results of zero or above stay unchanged.
                    satDP = HumidityCalc.FP(HumidityCalc.SaturationVaporPressureOverWater(satDP + 273.15)) - 273.15;
                }
            }
            catch (Exception)
            {
                satDP = -999;
            }
            return satDP;
        }
    }
}
