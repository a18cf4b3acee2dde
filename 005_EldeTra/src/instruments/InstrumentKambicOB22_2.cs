/*
 * Builds an autodetectable serial profile for one bath model whose firmware answers "ID?" with a
 * reply of the form ID=model+option+serial. The serial-number, identification and id values are
 * all cut from that same reply by separate regexes. Sends and replies both end in a bare carriage
 * return. The Info text explains to the user how to check the reply format by hand.
 */
using DRASATIX.WPF.Tools.Physics;
using System;
using System.Collections.Generic;

namespace EldeTra.instruments
{
    public partial class InstrumentCommunications
    {
        private class InstrumentKambicOB22_2 : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.KambicOB22_2;
            public override string IdnConfirm { get; protected set; } = "OB-22/2";
            internal override List<InstrumentCommunication> GetIC()
            {
                SerialCommunication serial = new SerialCommunication(Key);
                serial.AutoDiscover = 1;
                serial.BaudRate = 9600;
                serial.WriteTimeOut = 200;
                serial.ReadTimeOut = 200;
                serial.ConnectRequest = "";
                serial.SnRequest = "ID?";
                // The regex skips the model and option letters and captures the digits after
                // optional spaces: "ID=OB222X 1234" gives serial 1234.
                serial.SnConfirmRegex = ".*ID=OB222[a-zA-Z]*\\s*(?<value>\\d*)\\s*";
                serial.IdnRequests.Add("ID?");
                serial.IdnConfirm = IdnConfirm;
                // The regex captures the model plus option letters and stops at the digits:
                // "ID=OB222X1234 FW" gives OB222X.
                serial.IdnConfirmRegex = ".*ID=(?<value>OB222[a-zA-Z]*)\\d*.*";
                serial.IdRequest = "ID?";
                serial.IdConfirmRegex = ".*ID=(?<value>OB222[a-zA-Z]*)\\d*.*";
                serial.TerminatorSend = "\r";
                serial.TerminatorReceive = "\r";
                serial.VersionRequest = "";
                serial.Label = "Temperature Bath OB-22/2";
                serial.Company = "Kambic";
                serial.Info =
                    "Autodetection only supported for instruments with id format" +
                    "\"ID=[Model][Option][Serial] FW V[n.nn] [DateTime]\"" +
                    "Connect manually and use MiniTerm " +
                    "with command \"ID?\" to check the format";
                return new List<InstrumentCommunication> {serial};
            }
        }
    }
}
