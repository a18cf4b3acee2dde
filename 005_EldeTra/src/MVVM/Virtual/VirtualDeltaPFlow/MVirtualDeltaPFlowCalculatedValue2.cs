using System;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Virtual.VirtualBase;
using NLog;

namespace EldeTra.MVVM.Virtual.VirtualDeltaPFlow
{
    /// <summary>
    /// Same as CalculatedValue1, then divided by 3. Example: 2 + 4 = 6, and A0..A2 = 1, 2, 3 gives
    /// 36, then 12.
    /// </summary>
    class MVirtualDeltaPFlowCalculatedValue2 : MBasicInstrumentCalculatedValue
    {
        private readonly MVirtualBaseReader _reader;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public MVirtualDeltaPFlowCalculatedValue2(MVirtualBaseReader reader, string key) : base(key, reader.Data, string.Empty)
        {
            _reader = reader;
        }
        
        public MBasicInstrumentChannel Temperature => _reader.GetChannel("Temperature");

        public MBasicInstrumentChannel Pressure => _reader.GetChannel("Pressure");

        public double? A0 => _reader.GetConstant("A0");
        public double? A1 => _reader.GetConstant("A1");
        public double? A2 => _reader.GetConstant("A2");

        protected override double DoCalculation()
        {
            //--- HOLD IN MIND THAT THIS METHOD ISEXCUTED IN A OWN THREAD AND NO GUARANTEE ABOUT MESSAGE TIME CYCLE
            //--- IS GIVEN, MEANING IF CALLED THE IS NO NEW MESSAGE MAY A ERROR HAS OCCURED OR DELAYED NO TIMEOUT INFORMATION
            //--- IS AVAILABLE

            double val = -998;

            try
            {
                val = Temperature.Owner.Reader.Data.GetValueInUnitSI(Temperature.Key);
                val += Pressure.Owner.Reader.Data.GetValueInUnitSI(Pressure.Key);
                val *= (double)A0 + (double)A1 + (double)A2;
                val /= 3;
            }
            catch (Exception)
            {
                // -999 marks any failure: an unpicked channel, a missing constant (null cast to
                // double) or a read error.
                val = -999;
            }

            return val;
        }
    }
}
