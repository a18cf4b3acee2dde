/*
 * Builds an autodetectable serial profile for a climate-test device queried with "ID?". The serial
 * number is the run of digits placed directly after the model text. The identification and id
 * patterns only check that the model text appears and capture no value. Timeouts are 300, and both
 * terminators are carriage return plus line feed.
 */
using DRASATIX.WPF.Tools.Physics;
using System.Collections.Generic;

namespace EldeTra.instruments
{
    public partial class InstrumentCommunications
    {
        private class InstrumentKambicTK50CKLT : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.KambicTK50CKLT;
            public override string IdnConfirm { get; protected set; } = "TK50_CKLT";
            internal override List<InstrumentCommunication> GetIC()
            {
                SerialCommunication serial = new SerialCommunication(Key);
                serial.AutoDiscover = 1;
                serial.BaudRate = 9600;
                serial.WriteTimeOut = 300;
                serial.ReadTimeOut = 300;
                serial.ConnectRequest = "";
                serial.SnRequest = "ID?";
                // The digits must follow the model text with no gap: "TK50CKLT123 FW" gives 123,
                // while "TK50CKLT 123" gives an empty serial.
                serial.SnConfirmRegex = ".*TK50CKLT(?<value>\\d*)\\s*.*";
                serial.IdnRequests.Add("ID?");
                serial.IdnConfirm = IdnConfirm;
                // With no named group, this pattern is only a presence test for the model text
                // anywhere in the reply.
                serial.IdnConfirmRegex = ".*TK50CKLT.*";
                serial.IdRequest = "ID?";
                serial.IdConfirmRegex = ".*TK50CKLT.*";
                serial.TerminatorSend = "\r\n";
                serial.TerminatorReceive = "\r\n";
                serial.VersionRequest = "";
                serial.Label = "TK50_CKLT";
                serial.Company = "Kambic";
                return new List<InstrumentCommunication> {serial};
            }
        }
    }
}
