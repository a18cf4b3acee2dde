/*
 * Builds a serial profile for a temperature chamber that is connected manually, with AutoDiscover
 * 0 and an Info note. Identification sends two requests, "ID?" and "IDENT", in that order. The id
 * is pulled from the reply with a regex. Timeouts are 300 rather than the 200 used by the bath
 * profiles.
 */
using DRASATIX.WPF.Tools.Physics;
using System.Collections.Generic;

namespace EldeTra.instruments
{
    public partial class InstrumentCommunications
    {
        private class InstrumentKambicChamberGeneric : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.KambicChamberGeneric;
            public override string IdnConfirm { get; protected set; } = "KambicChamberGeneric";
            internal override List<InstrumentCommunication> GetIC()
            {
                SerialCommunication serial = new SerialCommunication(Key);
                serial.AutoDiscover = 0;
                serial.BaudRate = 9600;
                serial.WriteTimeOut = 300;
                serial.ReadTimeOut = 300;
                serial.ConnectRequest = ""; 
                serial.SnRequest = "";
                serial.SnConfirmRegex = "";
                // Both identification commands are queued, which allows for units that answer only
                // one of them.
                serial.IdnRequests.Add("ID?");
                serial.IdnRequests.Add("IDENT");
                serial.IdnConfirm = IdnConfirm;
                serial.IdnConfirmRegex = ""; 
                serial.IdRequest = "ID?";
                // Leading whitespace is skipped and everything after "ID:" is captured, so "
                // ID:ABC12" yields ABC12.
                serial.IdConfirmRegex = "\\s*ID:(?<value>.*)";
                serial.TerminatorSend =  "\r";
                serial.TerminatorReceive =  "\r\n";
                serial.VersionRequest = ""; 
                serial.Label = "Temperature Chamber Generic";
                serial.Company = "Kambic";
                serial.Info = "Autodetection not supported";
                return new List<InstrumentCommunication> {serial };
            }
        }
    }
}
