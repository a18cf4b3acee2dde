using System;
using System.Collections.Generic;

namespace EldeTra.Data
{
    /// <summary>
    /// One reading of an instrument: the value of each channel by its key (in SI units), with the
    /// time the reading was completed.
    /// </summary>
    public class ValueDictionary : Dictionary<string, double>, ICloneable
    {
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// A copy of the values and the time stamp, so the history keeps a reading that later
        /// readings do not change.
        /// </summary>
        public object Clone()
        {
            ValueDictionary copy = new ValueDictionary();
            foreach (KeyValuePair<string, double> kvp in this)
            {
                copy[kvp.Key] = kvp.Value;
            }
            copy.TimeStamp = TimeStamp;
            return copy;
        }
    }
}
