/*
 * Builds an autodetectable serial profile for a bath model queried with "ID?". Regexes read the
 * serial number and the model from an ID=model+option+serial reply. The model pattern uses a slash
 * between 7 and 2. Requests end with a carriage return, and replies with carriage return plus line
 * feed.
 */
using DRASATIX.WPF.Tools.Physics;
using System;
using System.Collections.Generic;

namespace EldeTra.instruments
{
    public partial class InstrumentCommunications
    {
        private class InstrumentKambicOB72_423 : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.KambicOB7_2_423;
            public override string IdnConfirm { get; protected set; } = "OB7/2ULT-423";
            internal override List<InstrumentCommunication> GetIC()
            {
                SerialCommunication serial = new SerialCommunication(Key);
                serial.AutoDiscover = 1;
                serial.BaudRate = 9600;
                serial.WriteTimeOut = 200;
                serial.ReadTimeOut = 200;
                serial.ConnectRequest = "";
                serial.SnRequest = "ID?"; 
                // The slash needs no escaping in .NET regex. With "ID=OB7/2X 42", the option
                // letters are skipped and serial 42 is captured.
                serial.SnConfirmRegex = ".*ID=OB7/2[a-zA-Z]*\\s*(?<value>\\d*)\\s*";
                serial.IdnRequests.Add("ID?");
                serial.IdnConfirm = IdnConfirm;
                // The model and its option letters are captured and the trailing digits are
                // excluded: "ID=OB7/2X42" gives OB7/2X.
                serial.IdnConfirmRegex = ".*ID=(?<value>OB7/2[a-zA-Z]*)\\d*.*";
                serial.IdRequest = "ID?";
                serial.IdConfirmRegex = ".*ID=(?<value>OB7/2[a-zA-Z]*)\\d*.*";
                serial.TerminatorSend = "\r";
                serial.TerminatorReceive = "\r\n";
                serial.VersionRequest = "";
                serial.Label = "Temperature Bath OB7/2 V4.23";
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
