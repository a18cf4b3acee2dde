/*
 * A virtual reader that computes two flow channels in liters from a user-chosen temperature
 * channel, a user-chosen pressure channel and the constant CylinderVolume. Only CreateObject
 * builds it, and it returns the reader only if the state ends Ready, an Undefined state being
 * promoted to Ready.
 */
using EldeTra.DataView;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Virtual.VirtualBase;
using EldeTra.MVVM.Virtual.VirtualFlowReference;
using static DRASATIX.WPF.Tools.Physics.Physics;

namespace EldeTra.MVVM.Virtual.VirtualDeltaPFlow
{
    public class MVirtualFlowReferenceReader : MVirtualBaseReader
    {
        public static MVirtualFlowReferenceReader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
        {
            var reader = new MVirtualFlowReferenceReader(iosp, data, debugMode); ;

            if (reader.State == StateE.Undefined)
            { //still zero state? Ready
                reader.State = StateE.Ready;
            }

            if (reader.State != StateE.Ready) { return null; }

            return reader;
        }
        
        private MVirtualFlowReferenceReader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode) : base(iosp, data, debugMode)
        {
            AddChannel(CategoryE.Temperature, "Temperature");
            AddChannel(CategoryE.Pressure, "Pressure");

            // Starts at 0, so both flows read 0 until the value is set in the settings dialog; the
            // title must match the one the calculated values look up.
            AddConstantChannel("CylinderVolume");

            string key = "Flow";
            Data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), CategoryE.Flow, UnitE.VolumeInLiters, UnitE.VolumeInLiters, false));
            // Flow is (T + p) * CylinderVolume in SI units, and Flow@Std is a third of it; T 300,
            // p 100000 and a volume of 2 give 200600 and 66866.67.
            Data.AddCalculatedValue(new MVirtualFlowReferenceCalculatedValue1(this, key));

            key = "Flow@Std";
            Data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), CategoryE.Flow, UnitE.VolumeInLiters, UnitE.VolumeInLiters, false));
            Data.AddCalculatedValue(new MVirtualFlowReferenceCalculatedValue2(this, key));

        }

       
        protected override void DoAdditionalWork()
        {
            
        }
    }
}
