/*
 * Builds a serial profile for a temperature bath that can only be connected manually. AutoDiscover
 * is 0, and the Info text tells the user that autodetection is not supported. The only request
 * string that is not empty is "ID?".
 */
using DRASATIX.WPF.Tools.Physics;
using System.Collections.Generic;

namespace EldeTra.instruments
{
    public partial class InstrumentCommunications
    {
        private class InstrumentKambicBathGeneric : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.KambicBathGeneric;
            public override string IdnConfirm { get; protected set; } = "KambicGeneric";
            internal override List<InstrumentCommunication> GetIC()
            {
                // IsEnabled is not set here, unlike in some other profiles, so it keeps whatever
                // value the constructor gives.
                SerialCommunication serial = new SerialCommunication(Key);
                serial.AutoDiscover = 0;
                serial.BaudRate = 9600;
                serial.WriteTimeOut = 200;
                serial.ReadTimeOut = 200;
                serial.ConnectRequest = ""; 
                serial.SnRequest = "";
                serial.SnConfirmRegex = "";
                serial.IdnRequests.Add("");
                serial.IdnConfirm = IdnConfirm;
                serial.IdnConfirmRegex = "";  
                serial.IdRequest = "ID?";
                serial.IdConfirmRegex = "";
                // Sends end with a carriage return alone, while replies are expected to end with
                // carriage return plus line feed.
                serial.TerminatorSend =  "\r";
                serial.TerminatorReceive =  "\r\n";
                serial.VersionRequest = "";
                serial.Label = "Temperature Bath Generic";
                serial.Company = "Kambic";
                serial.Info = "Autodetection not supported";
                return new List<InstrumentCommunication> {serial};
            }
        }
    }
}
