using System;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Virtual.VirtualBase;
using NLog;

namespace EldeTra.MVVM.Virtual.VirtualFlowReference
{
    /// <summary>
    /// (Temperature + Pressure) in SI units times CylinderVolume. Example: 2 + 4 = 6, and volume
    /// 0.5 gives 3. An unedited volume of 0 gives 0.
    /// </summary>
    class MVirtualFlowReferenceCalculatedValue1 : MBasicInstrumentCalculatedValue
    {
        private readonly MVirtualBaseReader _reader;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public MVirtualFlowReferenceCalculatedValue1(MVirtualBaseReader reader, string key) : base(key, reader.Data, string.Empty)
        {
            _reader = reader;
        }
        
        public MBasicInstrumentChannel Temperature => _reader.GetChannel("Temperature");

        public MBasicInstrumentChannel Pressure => _reader.GetChannel("Pressure");

        public double? CylinderVolume => _reader.GetConstant("CylinderVolume");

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
                val *= (double) CylinderVolume;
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
