using System;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Virtual.VirtualBase;
using NLog;

namespace EldeTra.MVVM.Virtual.VirtualPPT
{
    /// <summary>
    /// Fills "AdditionResult": Pressure 1 + Pressure 2 + Temperature in SI units, times "Factor 1".
    /// Example: 1 + 2 + 3 = 6, and factor 0.5 gives 3.
    /// </summary>
    class MVirtualPPTCalculatedValue1 : MBasicInstrumentCalculatedValue
    {
        private readonly MVirtualBaseReader _reader;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public MVirtualPPTCalculatedValue1(MVirtualBaseReader reader, string key) : base(key, reader.Data, string.Empty)
        {
            _reader = reader;
        }

        
        public MBasicInstrumentChannel Pressure1 => _reader.GetChannel("Pressure 1");

        public MBasicInstrumentChannel Pressure2 => _reader.GetChannel("Pressure 2");

        public MBasicInstrumentChannel Temperature => _reader.GetChannel("Temperature");

        public double? Factor1 => _reader.GetConstant("Factor 1");

        protected override double DoCalculation()
        {
            //--- HOLD IN MIND THAT THIS METHOD ISEXCUTED IN A OWN THREAD AND NO GUARANTEE ABOUT MESSAGE TIME CYCLE
            //--- IS GIVEN, MEANING IF CALLED THE IS NO NEW MESSAGE MAY A ERROR HAS OCCURED OR DELAYED NO TIMEOUT INFORMATION
            //--- IS AVAILABLE

            double val = -998;

            try
            {
                val = Pressure1.Owner.Reader.Data.GetValueInUnitSI(Pressure1.Key);
                val += Pressure2.Owner.Reader.Data.GetValueInUnitSI(Pressure2.Key);
                val += Temperature.Owner.Reader.Data.GetValueInUnitSI(Temperature.Key);
                val *= (double) Factor1;
            }
            catch (Exception)
            {
                // -999 marks any failure: an unpicked channel (null from GetChannel), a missing
                // constant (null cast to double) or a read error.
                val = -999;
            }
            
            return val;
        }
    }
}
