/*
 * Builds a serial profile for a flow-sensor evaluation kit that is not autodetected (AutoDiscover
 * 0). It runs at 115200 baud with carriage-return terminators. Every request string is empty, and
 * the identification list holds one empty entry. Info is set to an empty string.
 */
using DRASATIX.WPF.Tools.Physics;
using System.Collections.Generic;

namespace EldeTra.instruments
{
    public partial class InstrumentCommunications
    {
        private class InstrumentSensirionEKP5SDPx : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.SensirionEKP5SDPx;
            public override string IdnConfirm { get; protected set; } = "EK-P5_SDPx";
            internal override List<InstrumentCommunication> GetIC()
            {
                SerialCommunication serial = new SerialCommunication(Key);
                serial.AutoDiscover = 0;
                serial.BaudRate = 115200;
                serial.WriteTimeOut = 200;
                serial.ReadTimeOut = 200;
                serial.ConnectRequest = "";
                serial.SnRequest = "";
                serial.SnConfirmRegex = "";
                // The identification list gets a single empty entry rather than staying empty.
                serial.IdnRequests.Add("");
                serial.IdnConfirm = IdnConfirm;
                serial.IdnConfirmRegex = "";
                serial.IdRequest = "";
                serial.IdConfirmRegex = "";
                serial.TerminatorSend = "\r";
                serial.TerminatorReceive   = "\r";
                serial.VersionRequest = "";
                // The label names two sensor families, so one profile serves either of them.
                serial.Label = "EK-P5 SDP8XX/SDP3X";
                serial.Company = "Sensirion";
                serial.Info = "";
                return new List<InstrumentCommunication> {serial};
            }
        }
    }
}
