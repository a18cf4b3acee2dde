/*
 * Builds an autodetectable serial profile for a bath model queried with "ID?". It uses the
 * ID=model+option+serial reply layout with separate regexes for the serial number and the model
 * text. Requests end in a carriage return, and replies in carriage return plus line feed. The Info
 * text describes the reply format needed for autodetection.
 */
using DRASATIX.WPF.Tools.Physics;
using System;
using System.Collections.Generic;

namespace EldeTra.instruments
{
    public partial class InstrumentCommunications
    {
        private class InstrumentKambicOB72_319 : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.KambicOB7_2_319;
            public override string IdnConfirm { get; protected set; } = "OB-7/2-319";

            internal override List<InstrumentCommunication> GetIC()
            {
                SerialCommunication serial = new SerialCommunication(Key);
                serial.AutoDiscover = 1;
                serial.BaudRate = 9600;
                serial.WriteTimeOut = 200;
                serial.ReadTimeOut = 200;
                serial.ConnectRequest = "";
                serial.SnRequest = "ID?";
                // The model and option letters are skipped and the digits after optional spaces
                // are captured: "ID=OB-22-2A 99" gives serial 99.
                serial.SnConfirmRegex = ".*ID=OB-22-2[a-zA-Z]*\\s*(?<value>\\d*)\\s*";
                serial.IdnRequests.Add("ID?");
                serial.IdnConfirm = IdnConfirm;
                // The model text with its option letters is captured and the serial digits are
                // left out: "ID=OB-22-2A99" gives OB-22-2A.
                serial.IdnConfirmRegex = ".*ID=(?<value>OB-22-2[a-zA-Z]*)\\d*.*";
                serial.IdRequest = "ID?";
                serial.IdConfirmRegex = ".*ID=(?<value>OB-22-2[a-zA-Z]*)\\d*.*";
                serial.TerminatorSend = "\r";
                serial.TerminatorReceive = "\r\n";
                serial.VersionRequest = "";
                serial.Label = "Temperature Bath OB-7/2 V3.19";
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
