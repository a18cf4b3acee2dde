/*
 * View model for a T12 instrument built on the shared basic-instrument model. It keeps the reader
 * and adds the FrostPoint value to the large view. Each key list rebuild relabels reference and
 * per-channel values from the reader's channel labels. The dewpoint and chamber pressure reference
 * members pass straight through to the reader.
 */
using System.Linq;
using EldeTra.instruments;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments.Basic;
using EldeTra.MVVM.Instruments.DRASATIX.T12Common;

namespace EldeTra.MVVM.T12
{
    public class VMT12Instrument : VMBasicInstrument
    {
        private IT12Reader t12reader;
        public IT12Reader T12reader
        {
            get
            {
                return t12reader;
            }
        }

        /// <summary>
        /// The base receives the reader's inner Reader; FrostPoint is looked up in AllValues, which
        /// the base has filled by then.
        /// </summary>
        public VMT12Instrument(IT12Reader reader) : base(reader.Reader, false)
        {
            t12reader = reader;

            ReadValuesSingleLine frostpoint = AllValues.FirstOrDefault(v => v.Key == "FrostPoint");
            LargeViewAdd(frostpoint);
        }

        /// <summary>
        /// Two passes over AllValues. The first gives fixed descriptions to the two reference keys.
        /// The second gives each display channel custom descriptions keyed by its number. For
        /// ChannelNo 3 the keys are "ch3temp", "ch3ohms" and "ch3rh", labelled as the label, then
        /// label plus " Ohms", then label plus " RH".
        /// </summary>
        public void UpdateDescriptions()
        {
            foreach (ReadValuesSingleLine rv in AllValues)
            {

                if (rv.Key == InstrumentT12Key.dewpointreference.ToString())
                {
                    rv.Channel.Description = "Dewpoint Reference";
                }

                if (rv.Key == InstrumentT12Key.chamberpressurereference.ToString())
                {
                    rv.Channel.Description = "Chamber pressure Reference";
                }
            }

            foreach (T12Channel t12ch in t12reader.ChannelsForDisplay)
            {
                string temperatureKey = "ch" + t12ch.ChannelNo + "temp";
                string resistanceKey = "ch" + t12ch.ChannelNo + "ohms";
                string rhKey = "ch" + t12ch.ChannelNo + "rh";

                foreach (ReadValuesSingleLine rv in AllValues)
                {
                    if (rv.Key == temperatureKey)
                    {
                        rv.Channel.CustomDescription = t12ch.Label;

                        // The same description is copied onto the reader's data channel with the
                        // same key; such a channel must exist, or the property access throws.
                        t12reader.Data.Channels.FirstOrDefault(c => c.Key == rv.Key).Description = rv.Channel.CustomDescription;
                    }
                    else if (rv.Key == resistanceKey)
                    {
                        rv.Channel.CustomDescription = t12ch.Label + " Ohms";

                        t12reader.Data.Channels.FirstOrDefault(c => c.Key == rv.Key).Description = rv.Channel.CustomDescription;
                    }
                    else if (rv.Key == rhKey)
                    {
                        rv.Channel.CustomDescription = t12ch.Label + " RH";

                        t12reader.Data.Channels.FirstOrDefault(c => c.Key == rv.Key).Description = rv.Channel.CustomDescription;
                    }
                }
            }
        }

        /// <summary>
        /// The base rebuild runs first, so the descriptions are applied to the new list of values.
        /// </summary>
        public override void UpdateKeyList()
        {
            base.UpdateKeyList();

            UpdateDescriptions();
        }

        /// <summary>
        /// This and the following five members delegate to the reader with no extra logic.
        /// </summary>
        internal bool IsModifiedDewpointReference(MBasicInstrumentData mBasicData, string p)
        {
            return t12reader.IsModifiedDewpointReference(mBasicData, p);
        }

        internal MBasicInstrumentData GetDewpointReference()
        {
            return t12reader.GetDewpointReference();
        }

        internal void SetDewpointReference(MBasicInstrumentData mBasicData, string p)
        {
            t12reader.SetDewpointReference(mBasicData, p);
        }

        internal bool IsModifiedChamberPressureReference(MBasicInstrumentData mBasicData, string p)
        {
            return t12reader.IsModifiedChamberPressureReference(mBasicData, p);
        }

        internal MBasicInstrumentData GetChamberPressureReference()
        {
            return t12reader.GetChamberPressureReference();
        }

        internal void SetChamberPressureReference(MBasicInstrumentData mBasicData, string p)
        {
            t12reader.SetChamberPressureReference(mBasicData, p);
        }
    }
}
