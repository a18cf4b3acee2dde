/*
 * Builds an autodetectable serial profile for a bath model tied to one firmware version. The
 * identification and id regexes require the version text in the reply. No serial-number request is
 * configured, so only the model is taken from the "ID?" reply. Requests end in a carriage return,
 * and replies in carriage return plus line feed.
 */
using DRASATIX.WPF.Tools.Physics;
using System;
using System.Collections.Generic;

namespace EldeTra.instruments
{
    public partial class InstrumentCommunications
    {
        private class InstrumentKambicOB72_315 : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.KambicOB7_2_315;
            public override string IdnConfirm { get; protected set; } = "OB-7/2-315";

            internal override List<InstrumentCommunication> GetIC()
            {
                SerialCommunication serial = new SerialCommunication(Key);
                serial.AutoDiscover = 1;
                serial.BaudRate = 9600;
                serial.WriteTimeOut = 200;
                serial.ReadTimeOut = 200;
                serial.ConnectRequest = "";
                serial.SnRequest = "";
                serial.SnConfirmRegex = "";
                serial.IdnRequests.Add("ID?");
                serial.IdnConfirm = IdnConfirm;
                // The model, with an optional space and option letters, is captured before "FW
                // V3.15", as in "ID: OB-7/2 ULT FW V3.15" giving "OB-7/2 ULT". A reply reporting
                // another version does not match. The unescaped dot accepts any character in that
                // position.
                serial.IdnConfirmRegex = ".*ID:\\s*(?<value>OB-7\\/2\\s*[a-zA-Z]*)\\s*FW V3.15.*";
                serial.IdRequest = "ID?";
                serial.IdConfirmRegex = ".*ID:\\s*(?<value>OB-7\\/2\\s*[a-zA-Z]*)\\s*FW V3.15.*";
                serial.TerminatorSend = "\r";
                serial.TerminatorReceive = "\r\n";
                serial.VersionRequest = "";
                serial.Label = "Temperature Bath OB-7/2 V3.15";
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
