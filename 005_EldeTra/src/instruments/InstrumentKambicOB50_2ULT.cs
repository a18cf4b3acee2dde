/*
 * Builds an autodetectable serial profile for a bath model whose "ID?" reply uses a colon and dash
 * layout, unlike the ID= form of the related models. The serial number and the model text are both
 * extracted from that reply. Both terminators are a bare carriage return. The Info text shows a
 * sample reply, so a user can compare the format by hand.
 */
using DRASATIX.WPF.Tools.Physics;
using System.Collections.Generic;

namespace EldeTra.instruments
{
    public partial class InstrumentCommunications
    {
        private class InstrumentKambicOB50_2ULT : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.KambicOB50_2ULT;
            public override string IdnConfirm { get; protected set; } = "OB-50/2ULT";

            internal override List<InstrumentCommunication> GetIC()
            {
                SerialCommunication serial = new SerialCommunication(Key);
                serial.AutoDiscover = 1;
                serial.BaudRate = 9600;
                serial.WriteTimeOut = 200;
                serial.ReadTimeOut = 200;
                serial.ConnectRequest = "";
                serial.SnRequest = "ID?";
                // After the model, any dashes and spaces are skipped and the digits are captured:
                // "ID: OB-50/2ULT - 1234" gives serial 1234.
                serial.SnConfirmRegex = ".*ID: OB-50/2ULT -*\\s*(?<value>\\d*)\\s*";
                serial.IdnRequests.Add("ID?");
                serial.IdnConfirm = IdnConfirm;
                // The captured group is the literal model text, so a matching reply always yields
                // exactly the IdnConfirm string.
                serial.IdnConfirmRegex = ".*ID: (?<value>OB-50/2ULT) - \\d*.*";
                serial.IdRequest = "ID?";
                serial.IdConfirmRegex = ".*ID: (?<value>OB-50/2ULT*) - \\d*.*";
                serial.TerminatorSend = "\r";
                serial.TerminatorReceive = "\r";
                serial.VersionRequest = "";
                serial.Label = "Temperature Bath OB-50/2ULT";
                serial.Company = "Kambic";
                serial.Info =
                    "Autodetection only supported for instruments with id format" +
                    "\"ID: OB-50/2ULT - 16105251 FW V5.00  Jul  3 2019  08:58:01\"" +
                    "Connect manually and use MiniTerm " +
                    "with command \"ID?\" to check the format";
                return new List<InstrumentCommunication> {serial};
            }
        }
    }
}
