/*
 * Nested G1 instrument type that overrides the base instrument's key and identity-confirmation
 * string with fixed initial values.
 */
using System.Windows;
using EldeTra;

namespace EldeTra.instruments
{
    public partial class InstrumentCommunications
    {

        private partial class InstrumentG1 : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.MBWG1;
            /// <summary>
            /// Protected setters let only this type or its subclasses replace these defaults.
            /// </summary>
            public override string IdnConfirm { get; protected set; } = "G1";

            public InstrumentG1()
                : base()
            {
            }

        } // InstrumentG1
    } // class InstrumentCommunications
} // namespace EldeTra.instruments
