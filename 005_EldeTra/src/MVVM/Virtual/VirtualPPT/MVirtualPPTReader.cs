/*
 * A virtual reader that combines two chosen pressure channels and one chosen temperature channel
 * with the constants Factor 1 and Factor 2 into two dimensionless results. CreateObject is the
 * only way to build it and returns null unless the state ends Ready.
 */
using EldeTra.DataView;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Virtual.VirtualBase;
using static DRASATIX.WPF.Tools.Physics.Physics;

namespace EldeTra.MVVM.Virtual.VirtualPPT
{
    public class MVirtualPPTReader : MVirtualBaseReader
    {
        public static MVirtualPPTReader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
        {
            var reader = new MVirtualPPTReader(iosp, data, debugMode); ;

            // Undefined after construction means nothing set another state, so the reader is promoted
            // to Ready.
            if (reader.State == StateE.Undefined)
            { //still zero state? Ready
                reader.State = StateE.Ready;
            }

            if (reader.State != StateE.Ready) { return null; }

            return reader;
        }
        
        private MVirtualPPTReader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode) : base(iosp, data, debugMode)
        {
            //Entries
            AddChannel(CategoryE.Pressure, "Pressure 1");
            // Titles must equal those the calculated values request, including the space in
            // "Pressure 1"; otherwise the lookup is null and the result is -999.
            AddChannel(CategoryE.Pressure, "Pressure 2");
            AddChannel(CategoryE.Temperature, "Temperature");

            AddConstantChannel("Factor 1");
            AddConstantChannel("Factor 2");

            //additional calc
            string key = "AdditionResult";
            Data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), CategoryE.Dimensionless, UnitE.DimensionlessWithNoFactor, UnitE.DimensionlessWithNoFactor, false));
            // AdditionResult is (p1 + p2 + T) * Factor 1, in SI units.
            Data.AddCalculatedValue(new MVirtualPPTCalculatedValue1(this, key));

            key = "AverageResult";
            Data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), CategoryE.Dimensionless, UnitE.DimensionlessWithNoFactor, UnitE.DimensionlessWithNoFactor, false));
            // AverageResult uses Factor 2 and divides by 3: p1 100000, p2 50000, T 300 and a
            // Factor 2 of 1 give 50100.
            Data.AddCalculatedValue(new MVirtualPPTCalculatedValue2(this, key));

        }

       
        protected override void DoAdditionalWork()
        {
            
        }
    }
}
