 /*
  * Represents an instrument of the Specific communication type and adds nothing to the shared
  * settings except that type tag. ToString shows the company, the identification reply and the
  * type, and it throws until Company and IdnConfirm have been set.
  */
 using System;

// ReSharper disable StyleCop.SA1310 // FieldNamesMustNotContainUnderscore
// ReSharper disable StyleCop.SA1308 // VariableNamesMustNotBePrefixed

namespace EldeTra.instruments
{
    public class SpecificCommunication : InstrumentCommunication
    {
        #region Construction Functions

        public SpecificCommunication(InstrumentCommunications.KeyE key) : base(InstrumentCommunicationType.Specific, key)
        {
        }
        #endregion

        #region Overrides of Object

        public override string ToString()
        {
            return $"{Company} | {IdnConfirm} | {CommunicationType}";
        }

        #endregion
    }
}
