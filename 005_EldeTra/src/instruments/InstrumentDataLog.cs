/*
 * Builds the serial profile for a data-logger instrument and creates one readable channel for
 * every value of InstrumentDataLogKey. The channels are not listed by hand: they are generated, so
 * adding an enum value adds a channel whose query is its name followed by "?". Values whose names
 * contain "FP" are read as frequency in hertz, and all others as length in millimetres. None of
 * the channels sets a highlight flag.
 */
using DRASATIX.WPF.Tools.Physics;
using System.Collections.Generic;

namespace EldeTra.instruments
{
    public partial class InstrumentCommunications
    {
        private class InstrumentDataLog : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.DRASATIXDataLog;
            public override string IdnConfirm { get; protected set; } = "DataLog";
            internal override List<InstrumentCommunication> GetIC()
            {
                SerialCommunication serial = new SerialCommunication(Key);
                serial.IsEnabled = true;
                serial.AutoDiscover = 1;
                serial.BaudRate = 9600;
                serial.WriteTimeOut = 200;
                serial.ReadTimeOut = 200;
                serial.ConnectRequest = "sn?"; 
                serial.SnRequest = "sn?";
                serial.SnConfirmRegex = "";
                serial.IdnRequests.Add("idn?");
                serial.IdRequest = "id?";
                serial.IdConfirmRegex = "";
                serial.TerminatorSend =  "\r\n" ;
                serial.TerminatorReceive =  "\r\n" ;
                serial.VersionRequest = "version?";
                serial.IdnConfirmRegex =  "";
                serial.IdnConfirm = IdnConfirm;
                serial.Label = "DataLog";
                serial.Company = "DRASATIX";
                // Enum.GetValues yields every declared value, so the channel set follows the enum
                // definition exactly.
                foreach (InstrumentDataLogKey key in System.Enum.GetValues(typeof(InstrumentDataLogKey)))
                {
                    var keyString = key.ToString();
                    // The test is case-sensitive and matches "FP" anywhere in the name, not just
                    // as a prefix.
                    if (key.ToString().Contains("FP")) 
                    {
                        serial.SingleReadStrings[keyString] = key + "?";
                        serial.SingleReadTypes[keyString] = Physics.CategoryE.Frequency;
                        serial.SingleReadUnits[keyString] = Physics.UnitE.FrequencyInHertz;
                        continue;
                    } 
                    // Any name without "FP" gets the length category, so a new non-length value
                    // would need its own branch.
                    serial.SingleReadStrings[keyString] = key + "?";
                    serial.SingleReadTypes[keyString] = Physics.CategoryE.Length;
                    serial.SingleReadUnits[keyString] = Physics.UnitE.LengthInMilliMeters;
                }
                return new List<InstrumentCommunication> {serial };
            }
        }
    }
}
