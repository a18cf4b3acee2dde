/*
 * Builds an autodetectable serial profile for a bath model identified by the "ID?" reply. Separate
 * regexes cut the serial number and the model text from the same ID=model+option+serial reply.
 * Both terminators are a bare carriage return, at 9600 baud. The Info text tells the user which
 * reply format is required for autodetection.
 */
using DRASATIX.WPF.Tools.Physics;
using System;
using System.Collections.Generic;

namespace EldeTra.instruments
{
    public partial class InstrumentCommunications
    {
        private class InstrumentKambicOB50_2 : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.KambicOB50_2;
            public override string IdnConfirm { get; protected set; } = "OB-50/2";

            internal override List<InstrumentCommunication> GetIC()
            {
                SerialCommunication serial = new SerialCommunication(Key);
                serial.AutoDiscover = 1;
                serial.BaudRate = 9600;
                serial.WriteTimeOut = 200;
                serial.ReadTimeOut = 200;
                serial.ConnectRequest = "";
                serial.SnRequest = "ID?";
                // Option letters are skipped, then the digits after optional spaces are captured:
                // "ID=OB-50A 5678" gives serial 5678.
                serial.SnConfirmRegex = ".*ID=OB-50[a-zA-Z]*\\s*(?<value>\\d*)\\s*";
                serial.IdnRequests.Add("ID?");
                serial.IdnConfirm = IdnConfirm;
                // The model with its option letters is captured and the trailing serial digits are
                // dropped: "ID=OB-50A5678" gives OB-50A.
                serial.IdnConfirmRegex = ".*ID=(?<value>OB-50[a-zA-Z]*)\\d*.*";
                serial.IdRequest = "ID?";
                serial.IdConfirmRegex = ".*ID=(?<value>OB-50[a-zA-Z]*)\\d*.*";
                serial.TerminatorSend = "\r";
                serial.TerminatorReceive = "\r";
                serial.VersionRequest = "";
                serial.Label = "Temperature Bath OB-50/2";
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
