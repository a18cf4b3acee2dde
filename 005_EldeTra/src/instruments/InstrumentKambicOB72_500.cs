/*
 * Builds an autodetectable serial profile for a bath model queried with "ID?". This is the only
 * bath profile here at 19200 baud. The serial-number regex expects a space after "ID=" and a dash
 * before the digits. The identification and id regexes expect the compact ID=model+serial form.
 * Requests end with a carriage return, and replies with carriage return plus line feed.
 */
using DRASATIX.WPF.Tools.Physics;
using System;
using System.Collections.Generic;

namespace EldeTra.instruments
{
    public partial class InstrumentCommunications
    {
        private class InstrumentKambicOB72_500 : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.KambicOB7_2_500;
            public override string IdnConfirm { get; protected set; } = "OB7/2ULT-500";
            internal override List<InstrumentCommunication> GetIC()
            {
                SerialCommunication serial = new SerialCommunication(Key);
                serial.AutoDiscover = 1;
                serial.BaudRate = 19200;
                serial.WriteTimeOut = 200;
                serial.ReadTimeOut = 200;
                serial.ConnectRequest = "";
                serial.SnRequest = "ID?";
                // Spaces around the dash are optional, so "ID= OB-7/2X - 42" gives serial 42.
                serial.SnConfirmRegex = ".*ID= OB-7/2[a-zA-Z]*\\s*-\\s*(?<value>\\d*)\\s*";
                serial.IdnRequests.Add("ID?");
                serial.IdnConfirm = IdnConfirm;
                // The escaped slash matches a plain slash, so "ID=OB7/2X42" yields OB7/2X.
                serial.IdnConfirmRegex = ".*ID=(?<value>OB7\\/2[a-zA-Z]*)\\d*.*";
                serial.IdRequest = "ID?";
                serial.IdConfirmRegex = ".*ID=(?<value>OB7\\/2[a-zA-Z]*)\\d*.*";
                serial.TerminatorSend = "\r";
                serial.TerminatorReceive = "\r\n";
                serial.VersionRequest = "";
                      serial.Label = "Temperature Bath OB7/2 V5.00";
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
