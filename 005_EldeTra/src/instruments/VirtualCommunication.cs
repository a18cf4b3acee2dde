 /*
  * Represents a Virtual-type instrument and adds a Serial kept as an ordinary property rather than
  * in a dictionary. Serial therefore reads null until it is set, and ToString then prints it as
  * empty.
  */
 using System;
using DRASATIX.WPF.Tools.Physics;

namespace EldeTra.instruments
{
    public class VirtualCommunication : InstrumentCommunication
    {
        public string Serial { get; set; }

        #region Construction Functions

        public VirtualCommunication(InstrumentCommunications.KeyE key) : base(InstrumentCommunicationType.Virtual, key)
        {
        }

        #endregion

        #region Overrides of Object

        public override string ToString()
        {
            return $"{Company} | {IdnConfirm} | {CommunicationType} | {Serial}";
        }

        #endregion
    }
}
