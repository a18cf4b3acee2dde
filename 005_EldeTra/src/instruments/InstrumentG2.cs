/*
 * Builds the G2 connection description by copying the serial settings and channel tables of the G1
 * connection. Only the parts that identify the instrument are changed. Channels are limited to the
 * names of InstrumentG2Key that G1 also defines, so a change to a G1 channel carries over to G2.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EldeTra.instruments
{
    public partial class InstrumentCommunications
    {
        /// <summary>
        /// G2 humidity generator. It speaks the G1 protocol (MG2Reader serves both), so its channels
        /// are the G1 channels whose names InstrumentG2Key shares.
        /// </summary>
        private class InstrumentG2 : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.MBWG2;

            public override string IdnConfirm { get; protected set; } = "G2";

            internal override List<InstrumentCommunication> GetIC()
            {
                // A new InstrumentG1 is created only to read its first serial connection; First
                // throws if G1 defines none.
                var g1 = (SerialCommunication)new InstrumentG1().IC.First(c => c is SerialCommunication);

                // IdnRequests is copied into a new list so that editing one connection's list does
                // not change the other's. The G1 identity regex is cleared, and the expected
                // identity becomes this class's "G2".
                var g2 = new SerialCommunication(Key)
                {
                    IsEnabled = g1.IsEnabled,
                    AutoDiscover = g1.AutoDiscover,
                    BaudRate = g1.BaudRate,
                    WriteTimeOut = g1.WriteTimeOut,
                    ReadTimeOut = g1.ReadTimeOut,
                    ConnectRequest = g1.ConnectRequest,
                    SnRequest = g1.SnRequest,
                    SnConfirmRegex = g1.SnConfirmRegex,
                    IdnRequests = new List<string>(g1.IdnRequests),
                    IdRequest = g1.IdRequest,
                    IdConfirmRegex = g1.IdConfirmRegex,
                    TerminatorSend = g1.TerminatorSend,
                    TerminatorReceive = g1.TerminatorReceive,
                    VersionRequest = g1.VersionRequest,
                    IdnConfirmRegex = "",
                    IdnConfirm = IdnConfirm,
                    Label = "G2 Humidity Generator",
                    Company = g1.Company,
                };

                // A G2 key name with no G1 request string is skipped entirely, so no channel is
                // created with only its side tables filled.
                foreach (string key in Enum.GetNames(typeof(InstrumentG2Key)))
                {
                    string request;
                    if (!g1.SingleReadStrings.TryGetValue(key, out request))
                    {
                        continue;
                    }
                    g2.SingleReadStrings[key] = request;
                    // Each side table is copied only where G1 has an entry, so a channel that
                    // lacks a unit or factor in G1 lacks it in G2 too.
                    if (g1.SingleReadTypes.ContainsKey(key)) g2.SingleReadTypes[key] = g1.SingleReadTypes[key];
                    if (g1.SingleReadUnits.ContainsKey(key)) g2.SingleReadUnits[key] = g1.SingleReadUnits[key];
                    if (g1.SingleReadType.ContainsKey(key)) g2.SingleReadType[key] = g1.SingleReadType[key];
                    if (g1.SingleReadFactor.ContainsKey(key)) g2.SingleReadFactor[key] = g1.SingleReadFactor[key];
                    if (g1.SingleReadRegex.ContainsKey(key)) g2.SingleReadRegex[key] = g1.SingleReadRegex[key];
                    if (g1.SingleReadIsDebug.ContainsKey(key)) g2.SingleReadIsDebug[key] = g1.SingleReadIsDebug[key];
                    if (g1.SingleReadIsHighlighted.ContainsKey(key)) g2.SingleReadIsHighlighted[key] = g1.SingleReadIsHighlighted[key];
                }

                return new List<InstrumentCommunication> { g2 };
            }
        }
    }
}
