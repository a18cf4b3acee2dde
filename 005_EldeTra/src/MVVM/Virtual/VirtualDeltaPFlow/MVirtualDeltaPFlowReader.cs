/*
 * A virtual reader that computes two flow channels in liters from a user-chosen temperature
 * channel, a user-chosen pressure channel and the constants A0 to A2. CreateObject is the only way
 * to build it: it promotes an untouched Undefined state to Ready and returns null for any other
 * state that is not Ready.
 */
using EldeTra.DataView;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Virtual.VirtualBase;
using static DRASATIX.WPF.Tools.Physics.Physics;

namespace EldeTra.MVVM.Virtual.VirtualDeltaPFlow
{
    public class MVirtualDeltaPFlowReader : MVirtualBaseReader
    {
        public static MVirtualDeltaPFlowReader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
        {
            var reader = new MVirtualDeltaPFlowReader(iosp, data, debugMode); ;

            if (reader.State == StateE.Undefined)
            { //still zero state? Ready
                reader.State = StateE.Ready;
            }

            if (reader.State != StateE.Ready) { return null; }

            return reader;
        }
        
        private MVirtualDeltaPFlowReader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode) : base(iosp, data, debugMode)
        {
            // Titles must match the strings the calculated values pass to GetChannel and
            // GetConstant; a mismatch makes the lookup null and the value -999.
            AddChannel(CategoryE.Temperature, "Temperature");
            AddChannel(CategoryE.Pressure, "Pressure");

            AddConstantChannel("A0");
            AddConstantChannel("A1");
            AddConstantChannel("A2");

            string key = "Flow";
            Data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), CategoryE.Flow, UnitE.VolumeInLiters, UnitE.VolumeInLiters, false));
            // Flow is (T + p) * (A0 + A1 + A2) in SI units, and Flow@Std divides that by 3.
            // Example: T 293.15, p 100000, A0 1, A1 and A2 0 gives 100293.15 and 33431.05.
            Data.AddCalculatedValue(new MVirtualDeltaPFlowCalculatedValue1(this, key));

            key = "Flow@Std";
            Data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), CategoryE.Flow, UnitE.VolumeInLiters, UnitE.VolumeInLiters, false));
            Data.AddCalculatedValue(new MVirtualDeltaPFlowCalculatedValue2(this, key));

        }

       
        protected override void DoAdditionalWork()
        {
            
        }
    }
}
