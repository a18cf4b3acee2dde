/*
 * Builds an autodetectable serial profile for a bath model queried with "ID?". The serial number
 * and the model are both extracted from an ID=model+option+serial reply. Requests end with a
 * carriage return, and replies with carriage return plus line feed. The model pattern here uses a
 * dash between 7 and 2, which sets it apart from the slash form of the neighbouring profiles.
 */
using DRASATIX.WPF.Tools.Physics;
using System;
using System.Collections.Generic;

namespace EldeTra.instruments
{
    public partial class InstrumentCommunications
    {
        private class InstrumentKambicOB72_417 : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.KambicOB7_2_417;
            public override string IdnConfirm { get; protected set; } = "OB7/2ULT-417";
            internal override List<InstrumentCommunication> GetIC()
            {
                SerialCommunication serial = new SerialCommunication(Key);
                serial.AutoDiscover = 1;
                serial.BaudRate = 9600;
                serial.WriteTimeOut = 200;
                serial.ReadTimeOut = 200;
                serial.ConnectRequest = "";
                serial.SnRequest = "ID?";
                // The option letters are skipped and the digits after optional spaces are
                // captured: "ID=OB7-2X 42" gives serial 42.
                serial.SnConfirmRegex = ".*ID=OB7-2[a-zA-Z]*\\s*(?<value>\\d*)\\s*";
                serial.IdnRequests.Add("ID?");
                serial.IdnConfirm = IdnConfirm;
                // The model with option letters is captured up to the first digit of the serial:
                // "ID=OB7-2X42" gives OB7-2X.
                serial.IdnConfirmRegex = ".*ID=(?<value>OB7-2[a-zA-Z]*)\\d*.*";
                serial.IdRequest = "ID?";
                serial.IdConfirmRegex = ".*ID=(?<value>OB7-2[a-zA-Z]*)\\d*.*";
                serial.TerminatorSend = "\r";
                serial.TerminatorReceive = "\r\n";
                serial.VersionRequest = "";
                serial.Label = "Temperature Bath OB-7/2 V4.17";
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
