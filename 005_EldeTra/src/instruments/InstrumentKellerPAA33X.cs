/*
 * Builds a serial profile for a pressure instrument with AutoDiscover set to 0. No serial-number,
 * identification, id or version request is given: each is an empty string, and the identification
 * list holds one empty entry. Commands and replies both end with a bare carriage return at 9600
 * baud. Info is set to an empty string rather than an explanatory note.
 */
using DRASATIX.WPF.Tools.Physics;
using System.Collections.Generic;

namespace EldeTra.instruments
{
    public partial class InstrumentCommunications
    {
        private class InstrumentKellerPAA33X : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.KellerPAA33X;
            public override string IdnConfirm { get; protected set; } = "Keller";
            internal override List<InstrumentCommunication> GetIC()
            {
                SerialCommunication serial = new SerialCommunication(Key);
                serial.AutoDiscover = 0;
                serial.BaudRate = 9600;
                serial.WriteTimeOut = 200;
                serial.ReadTimeOut = 200;
                serial.ConnectRequest = "";
                serial.SnRequest = "";
                serial.SnConfirmRegex = "";
                // An entry is still added, so the identification list holds one item instead of
                // being left empty.
                serial.IdnRequests.Add("");
                serial.IdnConfirm = IdnConfirm;
                serial.IdnConfirmRegex = "";
                serial.IdRequest = "";
                serial.IdConfirmRegex = "";
                serial.TerminatorSend = "\r";
                serial.TerminatorReceive   = "\r";
                serial.VersionRequest = "";
                serial.Label = "PAA-33X";
                serial.Company = "Keller";
                serial.Info = "";
                return new List<InstrumentCommunication> {serial};
            }
        }
    }
}
