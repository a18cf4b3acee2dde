/*
 * Gives the nested HB1 instrument fixed values for the base class's overridden Key and IdnConfirm
 * properties, which only this class or derived classes can reassign.
 */
using AlsaRel;
using NLog;
using ScriptNRunLib;
using System.Net.Sockets;
using Newtonsoft.Json;
using System.Security.AccessControl;
using System.Security;
using System.Windows.Media.Animation;
using System.Windows.Input;


namespace EldeTra.instruments
{
    public partial class InstrumentCommunications
    {
        private partial class InstrumentHB1 : InstrumentBase
        {
            override public KeyE Key { get; protected set; } = KeyE.MBWHB1;
            override public string IdnConfirm { get; protected set; } = "HB1";

            /// <summary>
            /// The body is empty because the property initializers have already set both values
            /// when it runs.
            /// </summary>
            public InstrumentHB1() 
            {
            }
        }
    }
}
