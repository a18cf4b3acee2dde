/*
 * Builds the serial profile for a humidity/temperature adapter using single-letter commands. It
 * opens the line with DTR enabled. "i" serves as the connect, id and identification request, and
 * "s" is the serial-number request. The regexes extract the serial number and the id from labelled
 * replies.
 */
using DRASATIX.WPF.Tools.Physics;
using System.Collections.Generic;

namespace EldeTra.instruments
{
    public partial class InstrumentCommunications
    {
        private class InstrumentIstHyt : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.IstHyt;
            public override string IdnConfirm { get; protected set; } = "id: ist hyt adapter";
            internal override List<InstrumentCommunication> GetIC()
            {
                // The serial-number regex captures everything after "sn:" and any spaces, so "sn:
                // 12345" yields 12345. The id regex likewise turns "id: ist hyt adapter" into the
                // IdnConfirm text.
                SerialCommunication serial = new SerialCommunication(Key)
                {
                    AutoDiscover = 1,
                    BaudRate = 9600,
                    DtrEnable = true,
                    WriteTimeOut = 100,
                    ReadTimeOut = 100,
                    ConnectRequest = "i",
                    SnRequest = "s",
                    SnConfirmRegex = ".*sn:\\s*(?<value>.*).*",
                    IdRequest = "i",
                    IdConfirmRegex = ".*id:\\s*(?<value>.*).*",
                    TerminatorSend = "\r\n",
                    TerminatorReceive = "\r\n",
                    VersionRequest = "",
                    IdnConfirmRegex = "",
                    IdnConfirm = IdnConfirm,
                    Label = "HYT",
                    Company = "IST",
                };
                // IdnRequests is appended to rather than assigned in the initializer, so the list
                // already held by the object is kept.
                serial.IdnRequests.Add("i");
                return new List<InstrumentCommunication> { serial };
            }
        }
    }
}
