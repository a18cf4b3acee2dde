/*
 * Describes, for each supported instrument, how to reach it: every nested class pairs a KeyE value
 * and an identity string with a GetIC method that builds one communication settings object and
 * returns it alone in a new list. Most entries build a SerialCommunication with baud rate,
 * timeouts, line terminators, request strings and response patterns. InstrumentHygroGen builds an
 * EthernetCommunication with a port, and InstrumentQuaneNex builds a VirtualCommunication. The Key
 * override goes to each constructor and the IdnConfirm override is copied into the settings, so
 * both overrides stay in step with the built object. GetIC keeps no state between calls, and
 * InstrumentDigiQuartz also fills per-field read commands.
 */
#region imports

using System.Collections.Generic;
using DRASATIX.WPF.Tools.Physics;

#endregion

namespace EldeTra.instruments
{

    public partial class InstrumentCommunications
    {

        # region HeatedDewPointTransfer

        #endregion

        # region instruments

        /// <summary>
        /// Serial settings at 9600 baud in which the same "Id?" query is used for connecting,
        /// serial number, identification and version. All the response patterns below are therefore
        /// written against one reply layout: a tag followed by comma-separated fields.
        /// </summary>
        private class InstrumentMensorCpg2500 : InstrumentBase
        {
            /// <summary>
            /// GetIC hands this value to the SerialCommunication constructor, so the constructor
            /// always receives whatever this property holds.
            /// </summary>
            public override KeyE Key { get; protected set; } = KeyE.MensorCpg2500;
            /// <summary>
            /// In the object initializer in GetIC, the right-hand IdnConfirm resolves to this
            /// property and not to the new object's member. That is how the value is copied across;
            /// the same pattern repeats in every class below.
            /// </summary>
            public override string IdnConfirm { get; protected set; } = "Cpg2500";

            internal override List<InstrumentCommunication> GetIC()
            {
                // Read as .NET patterns, the serial pattern captures the second-to-last comma
                // field after the tag. For reply text ending in the tag then ",ABC,12345,1.0", the
                // greedy ".*," backs off until one comma remains, so serial is 12345. The Id and
                // Idn patterns need two commas after their group, so model is ABC. Adding another
                // field to the reply would shift both captures, and the group names here are
                // serial and model rather than value.
                SerialCommunication i1127 = new SerialCommunication(Key)
                {
                    AutoDiscover = 1,
                    BaudRate = 9600,
                    WriteTimeOut = 200,
                    ReadTimeOut = 200,
                    ConnectRequest = "Id?",
                    SnRequest = "Id?",
                    SnConfirmRegex = @".*MENSOR,.*,(?<serial>.*),.*",
                    IdnRequests = { "Id?" },
                    IdRequest = "Id?",
                    IdConfirmRegex = @".*MENSOR,(?<model>.*),.*,.*",
                    TerminatorSend = "\r\n",
                    TerminatorReceive = "\r\n",
                    VersionRequest = "Id?",
                    IdnConfirmRegex = @".*MENSOR,(?<model>.*),.*,.*",
                    IdnConfirm = IdnConfirm,
                    Label = "CPG 25000 Pressure Indicator",
                    Company = "Mensor" // https://www.mensor.com/product-category/pressure-indicators/
                };
                // Each call builds a new list around a newly created object, so a caller changing
                // the returned settings does not affect later calls.
                return new List<InstrumentCommunication>() { i1127 };
            }
        }

        /// <summary>
        /// Serial settings at 2400 baud with 500 for both timeouts. This is the only entry here
        /// that sets IsEnabled explicitly.
        /// </summary>
        private class InstrumentKlimetA30 : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.MeteoLaborKlimetA30;
            public override string IdnConfirm { get; protected set; } = "A30";

            internal override List<InstrumentCommunication> GetIC()
            {
                // "AI" serves as connect, serial, Id and Idn request, and VersionRequest is left
                // empty. The serial pattern keeps everything after the last ", SN " in the reply:
                // for the fixed model prefix, a version "2.1", then ", SN 4711", value is 4711.
                // The Id and Idn patterns only require the prefix up to "-V", so any version text
                // after it still matches.
                SerialCommunication i1127 = new SerialCommunication(Key)
                {
                    IsEnabled = true,
                    AutoDiscover = 0,
                    BaudRate = 2400,
                    WriteTimeOut = 500,
                    ReadTimeOut = 500,
                    ConnectRequest = "AI",
                    SnRequest = "AI",
                    SnConfirmRegex = "Klimet A30-V.*, SN (?<value>.*)",
                    IdnRequests = { "AI" },
                    IdRequest = "AI",
                    IdConfirmRegex = "Klimet A30-V.*",
                    TerminatorSend = "\r\n",
                    TerminatorReceive = "\r\n",
                    VersionRequest = "",
                    IdnConfirmRegex = "Klimet A30-V.*",
                    IdnConfirm = IdnConfirm,
                    Label = "KlimetA30",
                    Company = "MeteoLabor"
                };
                return new List<InstrumentCommunication>() { i1127 };
            }
        }

        /// <summary>
        /// Serial settings at 9600 baud that send with a lone carriage return but expect replies
        /// ending in carriage return plus line feed. This is why TerminatorSend and
        /// TerminatorReceive are set separately here.
        /// </summary>
        private class InstrumentGeOptiSonde : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.GEOptiSonde;
            public override string IdnConfirm { get; protected set; } = "Tdew C=";

            internal override List<InstrumentCommunication> GetIC()
            {
                // ReadTimeOut is ten times WriteTimeOut here (1000 against 100). Every request
                // string and pattern is the empty string, so only the transport values and the
                // identity text differ from the blank template.
                SerialCommunication i1127 = new SerialCommunication(Key)
                {
                    AutoDiscover = 1,
                    BaudRate = 9600,
                    WriteTimeOut = 100,
                    ReadTimeOut = 1000,
                    ConnectRequest = "",
                    SnRequest = "",
                    SnConfirmRegex = "",
                    IdnRequests = { "" },
                    IdRequest = "",
                    IdConfirmRegex = "",
                    TerminatorSend = "\r",
                    TerminatorReceive = "\r\n",
                    VersionRequest = "",
                    IdnConfirmRegex = "",
                    IdnConfirm = IdnConfirm,
                    Label = "Optisonde",
                    Company = "GE"
                };

                return new List<InstrumentCommunication>() { i1127 };
            }
        }

        /// <summary>
        /// Transport settings identical to InstrumentGeOptiSonde; only Key, IdnConfirm and Label
        /// differ. A change meant for both entries has to be made in both classes.
        /// </summary>
        private class InstrumentGeOptiSondeV2 : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.GEOptiSondeV2;

            public override string IdnConfirm { get; protected set; } = "GEOptisondeV2";

            internal override List<InstrumentCommunication> GetIC()
            {
                // Same baud rate, timeouts, terminators and empty requests as the first variant,
                // so the two objects are distinguished only by their key, identity text and label.
                SerialCommunication i1127 = new SerialCommunication(Key)
                {
                    AutoDiscover = 1,
                    BaudRate = 9600,
                    WriteTimeOut = 100,
                    ReadTimeOut = 1000,
                    ConnectRequest = "",
                    SnRequest = "",
                    SnConfirmRegex = "",
                    IdnRequests = { "" },
                    IdRequest = "",
                    IdConfirmRegex = "",
                    TerminatorSend = "\r",
                    TerminatorReceive = "\r\n",
                    VersionRequest = "",
                    IdnConfirmRegex = "",
                    IdnConfirm = IdnConfirm,
                    Label = "OptisondeV2",
                    Company = "GE"
                };

                return new List<InstrumentCommunication>() { i1127 };
            }
        }

        /// <summary>
        /// Serial settings at 19200 baud in which a single carriage return ends messages in both
        /// directions, unlike the mixed terminators of the preceding entries.
        /// </summary>
        private class InstrumentHygroClip2 : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.HygroClip2;
            public override string IdnConfirm { get; protected set; } = "HygroClip2";

            internal override List<InstrumentCommunication> GetIC()
            {
                // All requests and patterns are empty; 300 is used for both write and read
                // timeouts.
                SerialCommunication i1127 = new SerialCommunication(Key)
                {
                    AutoDiscover = 1,
                    BaudRate = 19200,
                    WriteTimeOut = 300,
                    ReadTimeOut = 300,
                    ConnectRequest = "",
                    SnRequest = "",
                    SnConfirmRegex = "",
                    IdnRequests = { "" },
                    IdRequest = "",
                    IdConfirmRegex = "",
                    TerminatorSend = "\r",
                    TerminatorReceive = "\r",
                    VersionRequest = "",
                    IdnConfirmRegex = "",
                    IdnConfirm = IdnConfirm,
                    Label = "HygroClip2",
                    Company = "Rotronic"
                };

                return new List<InstrumentCommunication>() { i1127 };
            }
        }

        /// <summary>
        /// Network entry: it builds an EthernetCommunication on port 6341 instead of a serial
        /// object, so no baud rate or timeouts are set.
        /// </summary>
        private class InstrumentHygroGen : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.HygroGen;
            public override string IdnConfirm { get; protected set; } = "HygroGen";

            internal override List<InstrumentCommunication> GetIC()
            {
                // Serial is preset to the text "Serial?" and IsSerialEditable is set to true. Both
                // are set only on this object in the document; the other entries leave them unset.
                EthernetCommunication i1204 = new EthernetCommunication(Key)
                {
                    AutoDiscover = 1,
                    Port = 6341,
                    Serial = "Serial?",
                    IsSerialEditable = true,
                    ConnectRequest = "",
                    SnRequest = "",
                    SnConfirmRegex = "",
                    IdnRequests = { "" },
                    IdRequest = "",
                    IdConfirmRegex = "",
                    TerminatorSend = "\r\n",
                    TerminatorReceive = "\r\n",
                    VersionRequest = "",
                    IdnConfirmRegex = "",
                    IdnConfirm = IdnConfirm,
                    Label = "HygroGen",
                    Company = "Rotronic"
                };

                return new List<InstrumentCommunication>() { i1204 };
            }
        }

        /// <summary>
        /// Serial settings at 9600 baud in which "VERS" is used for serial, Id, Idn and version
        /// requests. Every confirm pattern is left empty, and the ConnectRequest is empty too.
        /// </summary>
        private class InstrumentHMT330 : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.HMT330;
            public override string IdnConfirm { get; protected set; } = "HMT330";

            internal override List<InstrumentCommunication> GetIC()
            {
                // WriteTimeOut is 100 and ReadTimeOut 500, with a carriage return as terminator in
                // both directions.
                SerialCommunication i1317 = new SerialCommunication(Key)
                {
                    AutoDiscover = 1,
                    BaudRate = 9600,
                    WriteTimeOut = 100,
                    ReadTimeOut = 500,
                    ConnectRequest = "",
                    SnRequest = "VERS",
                    SnConfirmRegex = "",
                    IdnRequests = { "VERS" },
                    IdRequest = "VERS",
                    IdConfirmRegex = "",
                    TerminatorSend = "\r",
                    TerminatorReceive = "\r",
                    VersionRequest = "VERS",
                    IdnConfirmRegex = "",
                    IdnConfirm = IdnConfirm,
                    Label = "Vaisala 330 Series",
                    Company = "Vaisala"
                };

                return new List<InstrumentCommunication>() { i1317 };
            }
        }

        /// <summary>
        /// Serial settings at 19200 baud with different commands for serial number ("snum") and
        /// identity ("vers"), and AutoDiscover set to 0.
        /// </summary>
        private class InstrumentDPT14x : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.DPT14x;
            public override string IdnConfirm { get; protected set; } = "DPT14x";

            internal override List<InstrumentCommunication> GetIC()
            {
                // The serial pattern takes the alphanumeric run after "Serial number", optional
                // spaces, a colon and optional spaces: "Serial number : A1B2C3" gives value
                // A1B2C3. The Id and Idn patterns need the literal "DMT143", optional whitespace,
                // then three single digits each followed by any one character, so "DMT143 1.2.3"
                // gives value DMT143. In the Info text, "\\r \\n" in a regular string produces a
                // backslash followed by r or n, not control characters.
                SerialCommunication i1317 = new SerialCommunication(Key)
                {
                    AutoDiscover = 0,
                    BaudRate = 19200,
                    WriteTimeOut = 100,
                    ReadTimeOut = 100,
                    ConnectRequest = "",
                    SnRequest = "snum",
                    SnConfirmRegex = @".*Serial number\s*:\s*(?<value>[a-zA-Z\d]*)\s*",
                    IdnRequests = { "vers" },
                    IdRequest = "vers",
                    IdConfirmRegex = @".*(?<value>DMT143)\s*\d.\d.\d.*",
                    TerminatorSend = "\r",
                    TerminatorReceive = "\r",
                    VersionRequest = "",
                    IdnConfirmRegex = @".*(?<value>DMT143)\s*\d.\d.\d.*",
                    IdnConfirm = IdnConfirm,
                    Label = "DPT14x",
                    Company = "Vaisala",
                    Info =
                        "To work with Vaisala make sure the data output format is set to: \"form 3.2 \"Tdf = \" Tdf \" \" U3 3.2 \"Tdfatm = \" Tdfa \" \" U3 6.0 \"H2O = \" H2O \" \" U5 \\r \\n"
                };

                return new List<InstrumentCommunication>() { i1317 };
            }
        }

        /// <summary>
        /// Serial settings at 19200 baud like InstrumentDPT14x, but AutoDiscover is 1 and "snum"
        /// doubles as ConnectRequest. "vers" also serves as VersionRequest.
        /// </summary>
        private class InstrumentVaisalaDMT1xx : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.VaisalaDMT1xx;
            public override string IdnConfirm { get; protected set; } = "DMT1xx";

            internal override List<InstrumentCommunication> GetIC()
            {
                // The Id and Idn patterns let the leading ".*" back off to the last "DMT", then
                // take every digit after it. For "DMT152 1.0", value is DMT152, and trailing text
                // is ignored. The serial pattern matches the one used by InstrumentDPT14x, so
                // "Serial number: X9" yields X9.
                SerialCommunication i1317 = new SerialCommunication(Key)
                {
                    AutoDiscover = 1,
                    BaudRate = 19200,
                    WriteTimeOut = 100,
                    ReadTimeOut = 100,
                    ConnectRequest = "snum",
                    SnRequest = "snum",
                    SnConfirmRegex = @".*Serial number\s*:\s*(?<value>[a-zA-Z\d]*)\s*",
                    IdnRequests = { "vers" },
                    IdRequest = "vers",
                    IdConfirmRegex = @".*(?<value>DMT\d*).*",
                    TerminatorSend = "\r",
                    TerminatorReceive = "\r",
                    VersionRequest = "vers",
                    IdnConfirmRegex = @".*(?<value>DMT\d*).*",
                    IdnConfirm = IdnConfirm,
                    Label = "DMT1xx",
                    Company = "Vaisala",
                    Info = "To work with Vaisala make sure the data output format is set to: \"form 3.2 Tdf \" | \" STAT"
                };

                return new List<InstrumentCommunication>() { i1317 };
            }
        }

        /// <summary>
        /// Serial settings at 19200 baud with 500 timeouts. Both terminators, every request and
        /// every pattern are empty strings.
        /// </summary>
        private class InstrumentVaisalaHMP9 : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.VaisalaHMP9;
            public override string IdnConfirm { get; protected set; } = "HMP9";

            internal override List<InstrumentCommunication> GetIC()
            {
                // The Info text is character for character the same as in InstrumentDPT14x, so a
                // change to the required output format has to be made in both.
                SerialCommunication i1317 = new SerialCommunication(Key)
                {
                    AutoDiscover = 0,
                    BaudRate = 19200,
                    WriteTimeOut = 500,
                    ReadTimeOut = 500,
                    ConnectRequest = "",
                    SnRequest = "",
                    SnConfirmRegex = "",
                    IdnRequests = { "" },
                    IdRequest = "",
                    IdConfirmRegex = "",
                    TerminatorSend = "",
                    TerminatorReceive = "",
                    VersionRequest = "",
                    IdnConfirmRegex = "",
                    IdnConfirm = IdnConfirm,
                    Label = "HMP9",
                    Company = "Vaisala",
                    Info =
                        "To work with Vaisala make sure the data output format is set to: \"form 3.2 \"Tdf = \" Tdf \" \" U3 3.2 \"Tdfatm = \" Tdfa \" \" U3 6.0 \"H2O = \" H2O \" \" U5 \\r \\n"
                };

                return new List<InstrumentCommunication>() { i1317 };
            }
        }

        /// <summary>
        /// Serial settings at 9600 baud with 100 timeouts and no terminators, requests or patterns.
        /// </summary>
        private class InstrumentVoegtlinGasFlowMeter : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.VoegtlinGasFlowMeter;
            public override string IdnConfirm { get; protected set; } = "VoegtlinGasFlowMeter";

            internal override List<InstrumentCommunication> GetIC()
            {
                // Label and Company contain a non-ASCII "ö", so the source file's encoding must
                // preserve that character.
                SerialCommunication i1317 = new SerialCommunication(Key)
                {
                    AutoDiscover = 0,
                    BaudRate = 9600,
                    WriteTimeOut = 100,
                    ReadTimeOut = 100,
                    ConnectRequest = "",
                    SnRequest = "",
                    SnConfirmRegex = "",
                    IdnRequests = { "" },
                    IdRequest = "",
                    IdConfirmRegex = "",
                    TerminatorSend = "",
                    TerminatorReceive = "",
                    VersionRequest = "",
                    IdnConfirmRegex = "",
                    IdnConfirm = IdnConfirm,
                    Label = "vögtlin Flowmeter",
                    Company = "vögtlin"
                };

                return new List<InstrumentCommunication>() { i1317 };
            }
        }

        /// <summary>
        /// Serial settings at 9600 baud with 1000 for both timeouts. Key is KeyE.MBWFPC, which is
        /// the value the constructor receives regardless of the class name.
        /// </summary>
        private class Instrument_DRASATIX_FPC : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.MBWFPC;
            public override string IdnConfirm { get; protected set; } = "FPC";

            internal override List<InstrumentCommunication> GetIC()
            {
                // Three separate commands are configured: "Sn" for serial, "Idn" for
                // identification and "Id" for the Id request. No confirm pattern is given for any
                // of them, and both terminators are carriage return plus line feed.
                SerialCommunication i1317 = new SerialCommunication(Key)
                {
                    AutoDiscover = 0,
                    BaudRate = 9600,
                    WriteTimeOut = 1000,
                    ReadTimeOut = 1000,
                    ConnectRequest = "",
                    SnRequest = "Sn",
                    SnConfirmRegex = "",
                    IdnRequests = { "Idn" },
                    IdRequest = "Id",
                    IdConfirmRegex = "",
                    TerminatorSend = "\r\n",
                    TerminatorReceive = "\r\n",
                    VersionRequest = "",
                    IdnConfirmRegex = "",
                    IdnConfirm = IdnConfirm,
                    Label = "DRASATIX_FPC Flow pressure Controller",
                    Company = "DRASATIX"
                };

                return new List<InstrumentCommunication>() { i1317 };
            }
        }

        /// <summary>
        /// Serial settings at 9600 baud with 100 timeouts and empty terminators, requests and
        /// patterns.
        /// </summary>
        private class InstrumentGDHT20 : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.GDHT20;
            public override string IdnConfirm { get; protected set; } = "GDHT20";

            internal override List<InstrumentCommunication> GetIC()
            {
                SerialCommunication i1317 = new SerialCommunication(Key)
                {
                    AutoDiscover = 0,
                    BaudRate = 9600,
                    WriteTimeOut = 100,
                    ReadTimeOut = 100,
                    ConnectRequest = "",
                    SnRequest = "",
                    SnConfirmRegex = "",
                    IdnRequests = { "" },
                    IdRequest = "",
                    IdConfirmRegex = "",
                    TerminatorSend = "",
                    TerminatorReceive = "",
                    VersionRequest = "",
                    IdnConfirmRegex = "",
                    IdnConfirm = IdnConfirm,
                    Label = "GDHT-20",
                    Company = "Wika"
                };

                return new List<InstrumentCommunication>() { i1317 };
            }
        }

        /// <summary>
        /// Serial settings at 38400 baud, the highest rate in this document, with carriage return
        /// plus line feed terminators and 100 timeouts.
        /// </summary>
        private class InstrumentBronkhorstElFlow : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.ElFlow;
            public override string IdnConfirm { get; protected set; } = "ELFlow";

            internal override List<InstrumentCommunication> GetIC()
            {
                SerialCommunication i1317 = new SerialCommunication(Key)
                {
                    AutoDiscover = 0,
                    BaudRate = 38400,
                    WriteTimeOut = 100,
                    ReadTimeOut = 100,
                    ConnectRequest = "",
                    SnRequest = "",
                    SnConfirmRegex = "",
                    IdnRequests = { "" },
                    IdRequest = "",
                    IdConfirmRegex = "",
                    TerminatorSend = "\r\n",
                    TerminatorReceive = "\r\n",
                    VersionRequest = "",
                    IdnConfirmRegex = "",
                    IdnConfirm = IdnConfirm,
                    Label = "ELFlow",
                    Company = "Bronkhorst"
                };

                return new List<InstrumentCommunication>() { i1317 };
            }
        }

        /// <summary>
        /// Serial settings at 19200 baud with carriage return plus line feed in both directions and
        /// empty requests and patterns.
        /// </summary>
        private class InstrumentBrooksGF80 : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.BrooksGF80;
            public override string IdnConfirm { get; protected set; } = "BrooksGF80";

            internal override List<InstrumentCommunication> GetIC()
            {
                SerialCommunication i1317 = new SerialCommunication(Key)
                {
                    AutoDiscover = 0,
                    BaudRate = 19200,
                    WriteTimeOut = 100,
                    ReadTimeOut = 100,
                    ConnectRequest = "",
                    SnRequest = "",
                    SnConfirmRegex = "",
                    IdnRequests = { "" },
                    IdRequest = "",
                    IdConfirmRegex = "",
                    TerminatorSend = "\r\n",
                    TerminatorReceive = "\r\n",
                    VersionRequest = "",
                    IdnConfirmRegex = "",
                    IdnConfirm = IdnConfirm,
                    Label = "GF80",
                    Company = "Brooks"
                };

                return new List<InstrumentCommunication>() { i1317 };
            }
        }

        /// <summary>
        /// Serial settings at 9600 baud with 100 timeouts; terminators, requests and patterns are
        /// all empty.
        /// </summary>
        private class InstrumentCSIFAx : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.CSIFAx;
            public override string IdnConfirm { get; protected set; } = "CSIFAx";

            internal override List<InstrumentCommunication> GetIC()
            {
                SerialCommunication i1317 = new SerialCommunication(Key)
                {
                    AutoDiscover = 0,
                    BaudRate = 9600,
                    WriteTimeOut = 100,
                    ReadTimeOut = 100,
                    ConnectRequest = "",
                    SnRequest = "",
                    SnConfirmRegex = "",
                    IdnRequests = { "" },
                    IdRequest = "",
                    IdConfirmRegex = "",
                    TerminatorSend = "",
                    TerminatorReceive = "",
                    VersionRequest = "",
                    IdnConfirmRegex = "",
                    IdnConfirm = IdnConfirm,
                    Label = "FAx",
                    Company = "CS Instruments"
                };

                return new List<InstrumentCommunication>() { i1317 };
            }
        }

        /// <summary>
        /// Serial settings at 19200 baud with WriteTimeOut 200 and ReadTimeOut 500. They send with
        /// a carriage return and expect carriage return plus line feed back.
        /// </summary>
        private class InstrumentCTSC65100 : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.CTSC65100;
            public override string IdnConfirm { get; protected set; } = "CTSC65100";

            internal override List<InstrumentCommunication> GetIC()
            {
                // "*ver" is both the Idn and Id request. Its pattern allows leading whitespace,
                // needs "ver", any one character and the literal digits 7340, then a comma,
                // optional whitespace and a number. For "ver 7340, 1.05", value is 7340; a reply
                // with other digits in that place does not match.
                SerialCommunication i1317 = new SerialCommunication(Key)
                {
                    AutoDiscover = 0,
                    BaudRate = 19200,
                    WriteTimeOut = 200,
                    ReadTimeOut = 500,
                    ConnectRequest = "",
                    SnRequest = "",
                    SnConfirmRegex = "",
                    IdnRequests = { "*ver" },
                    IdRequest = "*ver",
                    IdConfirmRegex = @"\s*ver.(?<value>7340),\s*\d*.\d*",
                    TerminatorSend = "\r",
                    TerminatorReceive = "\r\n",
                    VersionRequest = "",
                    IdnConfirmRegex = @"\s*ver.(?<value>7340),\s*\d*.\d*",
                    IdnConfirm = IdnConfirm,
                    Label = "CTS C65/100",
                    Company = "CTS"
                };

                return new List<InstrumentCommunication>() { i1317 };
            }
        }

        /// <summary>
        /// Builds a VirtualCommunication, so no baud rate, timeouts or port are set. Terminators,
        /// requests and patterns are empty, and AutoDiscover is 1.
        /// </summary>
        private class InstrumentQuaneNex : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.quaneNex;
            public override string IdnConfirm { get; protected set; } = "quaneNex";

            internal override List<InstrumentCommunication> GetIC()
            {
                VirtualCommunication i1317 = new VirtualCommunication(Key)
                {
                    AutoDiscover = 1,
                    ConnectRequest = "",
                    SnRequest = "",
                    SnConfirmRegex = "",
                    IdnRequests = { "" },
                    IdRequest = "",
                    IdConfirmRegex = "",
                    TerminatorSend = "",
                    TerminatorReceive = "",
                    VersionRequest = "",
                    IdnConfirmRegex = "",
                    IdnConfirm = IdnConfirm,
                    Label = "quaneNex",
                    Company = "Novasina"
                };
                return new List<InstrumentCommunication>() { i1317 };
            }
        }

        /// <summary>
        /// Serial settings at 2400 baud with 500 timeouts that send with a carriage return and
        /// expect carriage return plus line feed back.
        /// </summary>
        private class InstrumentDHI : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.DHI;
            public override string IdnConfirm { get; protected set; } = "DHI";

            internal override List<InstrumentCommunication> GetIC()
            {
                SerialCommunication i1317 = new SerialCommunication(Key)
                {
                    AutoDiscover = 0,
                    BaudRate = 2400,
                    WriteTimeOut = 500,
                    ReadTimeOut = 500,
                    ConnectRequest = "",
                    SnRequest = "",
                    SnConfirmRegex = "",
                    IdnRequests = { "" },
                    IdRequest = "",
                    IdConfirmRegex = "",
                    TerminatorSend = "\r",
                    TerminatorReceive = "\r\n",
                    VersionRequest = "",
                    IdnConfirmRegex = "",
                    IdnConfirm = IdnConfirm,
                    Label = "DHI Molbox",
                    Company = "DHI"
                };

                return new List<InstrumentCommunication>() { i1317 };
            }
        }

        /// <summary>
        /// Serial settings at 9600 baud with 2500 for both timeouts, the longest in this document.
        /// This is the only entry that also sets up named single readings.
        /// </summary>
        private class InstrumentDigiQuartz : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.DigiQuartz;
            public override string IdnConfirm { get; protected set; } = "6000-200A";

            internal override List<InstrumentCommunication> GetIC()
            {
                // Every command here has the form "*0100" plus a two-letter code. The serial
                // pattern takes the digits after "0001SN=": a reply "*0001SN=123456" gives value
                // 123456. The same "*0100SN" is used as ConnectRequest, and "*0100MN" is used for
                // both Id and Idn.
                SerialCommunication i1317 = new SerialCommunication(Key)
                {
                    AutoDiscover = 1,
                    BaudRate = 9600,
                    WriteTimeOut = 2500,
                    ReadTimeOut = 2500,
                    ConnectRequest = "*0100SN",
                    SnRequest = "*0100SN",
                    SnConfirmRegex = @".*0001SN=(?<value>\d*)\s*",
                    IdnRequests = { "*0100MN" },
                    IdnConfirm = IdnConfirm,
                    IdnConfirmRegex = @".*0001MN=(?<value>[\d-a-zA-Z]*)\s*",
                    IdRequest = "*0100MN",
                    IdConfirmRegex = @".*0001MN=(?<value>[\d-a-zA-Z]*)\s*",
                    TerminatorSend = "\r\n",
                    TerminatorReceive = "\r\n",
                    VersionRequest = "*0100VR",
                    Label = "DigiQuartz",
                    Company = "ParoScientific"
                };

                // tField is reused as the key for two fields. Each field's command, category, unit
                // and pattern are all stored under one name, so the four collections line up. All
                // four assignments for a field must be made before tField is reassigned.
                string tField = "Pressure";
                i1317.SingleReadStrings[tField] = "*0100P3";
                i1317.SingleReadTypes[tField] = Physics.CategoryE.Pressure;
                i1317.SingleReadUnits[tField] = Physics.UnitE.PressureInBar;
                // The reply pattern skips the literal "*0001" and captures optional signs, digits,
                // any one character and more digits. "*000114.6959" yields 14.6959, and
                // "*0001-0.25" yields -0.25.
                i1317.SingleReadRegex[tField] = @"\*0001(?<value>[+-]*\d*.\d*)";

                // Temperature reuses the reply pattern of Pressure and differs only in command,
                // category and unit.
                tField = "Temperature";
                i1317.SingleReadStrings[tField] = "*0100Q3";
                i1317.SingleReadTypes[tField] = Physics.CategoryE.Temperature;
                i1317.SingleReadUnits[tField] = Physics.UnitE.TemperatureInCelsius;
                i1317.SingleReadRegex[tField] = @"\*0001(?<value>[+-]*\d*.\d*)";
                // The returned object carries both single-read fields in addition to the
                // identification settings.
                return new List<InstrumentCommunication>() { i1317 };
            }
        }

        /// <summary>
        /// Serial settings at 9600 baud with 100 timeouts and empty terminators, requests and
        /// patterns.
        /// </summary>
        private class InstrumentEdgeTechDewMaster : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.EdgeTechDewMaster;
            public override string IdnConfirm { get; protected set; } = "EdgeTech DewMaster";

            internal override List<InstrumentCommunication> GetIC()
            {
                SerialCommunication i1317 = new SerialCommunication(Key)
                {
                    AutoDiscover = 0,
                    BaudRate = 9600,
                    WriteTimeOut = 100,
                    ReadTimeOut = 100,
                    ConnectRequest = "",
                    SnRequest = "",
                    SnConfirmRegex = "",
                    IdnRequests = { "" },
                    IdRequest = "",
                    IdConfirmRegex = "",
                    TerminatorSend = "",
                    TerminatorReceive = "",
                    VersionRequest = "",
                    IdnConfirmRegex = "",
                    IdnConfirm = IdnConfirm,
                    Label = "DewMaster",
                    Company = "EdgeTech"
                };

                return new List<InstrumentCommunication>() { i1317 };
            }
        }

        /// <summary>
        /// Serial settings at 9600 baud with 100 timeouts and no terminators, requests or patterns.
        /// </summary>
        private class InstrumentEplUseEE355 : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.EplUseEE355;
            public override string IdnConfirm { get; protected set; } = "EPLUSE EE355";

            internal override List<InstrumentCommunication> GetIC()
            {
                SerialCommunication i1317 = new SerialCommunication(Key)
                {
                    AutoDiscover = 0,
                    BaudRate = 9600,
                    WriteTimeOut = 100,
                    ReadTimeOut = 100,
                    ConnectRequest = "",
                    SnRequest = "",
                    SnConfirmRegex = "",
                    IdnRequests = { "" },
                    IdRequest = "",
                    IdConfirmRegex = "",
                    TerminatorSend = "",
                    TerminatorReceive = "",
                    VersionRequest = "",
                    IdnConfirmRegex = "",
                    IdnConfirm = IdnConfirm,
                    Label = "EE355",
                    Company = "EPLUSE"
                };

                return new List<InstrumentCommunication>() { i1317 };
            }
        }

        /// <summary>
        /// Serial settings at 9600 baud that send with a carriage return and end received messages
        /// at character code 3, the same terminator as InstrumentAhlbornAlmemoX.
        /// </summary>
        private class InstrumentAhbornAlmemo2690 : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.AhbornAlmemo2690;
            public override string IdnConfirm { get; protected set; } = "A2690-8A";

            internal override List<InstrumentCommunication> GetIC()
            {
                // In C#, "\x03" is a variable-length hex escape. Appending a hex digit such as "a"
                // right after it in the same literal would change the character, so any extra text
                // belongs in a separate literal.
                SerialCommunication i1317 = new SerialCommunication(Key)
                {
                    AutoDiscover = 0,
                    BaudRate = 9600,
                    WriteTimeOut = 100,
                    ReadTimeOut = 100,
                    ConnectRequest = "",
                    SnRequest = "",
                    SnConfirmRegex = "",
                    IdnRequests = { "" },
                    IdRequest = "",
                    IdConfirmRegex = "",
                    TerminatorSend = "\r",
                    TerminatorReceive = "\x03",
                    VersionRequest = "",
                    IdnConfirmRegex = "",
                    IdnConfirm = IdnConfirm,
                    Label = "ALMEMO 2690-8A",
                    Company = "AMR"
                };

                return new List<InstrumentCommunication>() { i1317 };
            }
        }

        private partial class InstrumentAhlbornAlmemoX : InstrumentBase
        {
            /// <summary>
            /// Uses the class's Key and IdnConfirm members in the same way as the other entries. It
            /// configures the same terminators as InstrumentAhbornAlmemo2690, but with 2000 for
            /// both timeouts instead of 100.
            /// </summary>
            internal override List<InstrumentCommunication> GetIC()
            {
                SerialCommunication i1317 = new SerialCommunication(Key)
                {
                    AutoDiscover = 0,
                    BaudRate = 9600,
                    WriteTimeOut = 2000,
                    ReadTimeOut = 2000,
                    ConnectRequest = "",
                    SnRequest = "",
                    SnConfirmRegex = "",
                    IdnRequests = { "" },
                    IdRequest = "",
                    IdConfirmRegex = "",
                    TerminatorSend = "\r",
                    TerminatorReceive = "\x03", //The ETX (End of Text) character, ASCII keycode 3
                    VersionRequest = "",
                    IdnConfirmRegex = "",
                    IdnConfirm = IdnConfirm,
                    Label = "ALMEMO X",
                    Company = "Ahlborn"
                };

                // Like every other GetIC here, this returns a fresh one-element list, so callers
                // get an unshared object on each call.
                return new List<InstrumentCommunication>() { i1317 };
            }
        }

        # endregion
    }
}
