using System.Collections.Generic;

namespace EldeTra.instruments
{
    public partial class InstrumentCommunications
    {
        /// <summary>
        /// Step motor controller (TMCL). It speaks a binary protocol of its own (ComStepMotor), so
        /// it is connected by hand: no text requests, no channels read by the basic reader.
        /// </summary>
        private class InstrumentStepMotor : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.StepMotor;

            public override string IdnConfirm { get; protected set; } = "StepMotor";

            internal override List<InstrumentCommunication> GetIC()
            {
                var sc = new SerialCommunication(Key)
                {
                    AutoDiscover = 0,
                    BaudRate = 9600,
                    WriteTimeOut = 500,
                    ReadTimeOut = 500,
                    ConnectRequest = "",
                    SnRequest = "",
                    SnConfirmRegex = "",
                    IdRequest = "",
                    IdConfirmRegex = "",
                    TerminatorSend = "",
                    TerminatorReceive = "",
                    VersionRequest = "",
                    IdnConfirmRegex = "",
                    IdnConfirm = IdnConfirm,
                    Label = "StepMotor",
                    Company = "Trinamic",
                };

                return new List<InstrumentCommunication> { sc };
            }
        }
    }
}
