/*
 * Describes instrument models for the communication layer. Each nested class derives from
 * InstrumentBase, fixes a KeyE and the identity text it expects (IdnConfirm), and overrides GetIC
 * to build the connection descriptors for that instrument. GetIC fills a SerialCommunication, plus
 * an EthernetCommunication for InstrumentMBWT12mk2, with baud rate, timeouts, send and receive
 * terminators and the connect, serial-number, id, idn and version query strings, then returns them
 * in a list. Some classes also register named single-read channels, each a query string with a
 * physical category and unit stored under one shared key, and classes that override GetCommands
 * turn keyword lists into terminal commands through Command.CreateCommands. InstrumentMBWT12mk2
 * also has helpers that merge configured generic channels into a SerialCommunication, taking the
 * caller's set before the model's stored set.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace EldeTra.instruments
{
    public partial class InstrumentCommunications
    {

        partial class Instrument473SLX : InstrumentBase
        {

            public override KeyE Key { get; protected set; } = KeyE.MBWSLX;
            public override string IdnConfirm { get; protected set; } = "DPM SLX";

            /// <summary>
            /// Builds this model's terminal command list. Every keyword below becomes a command of
            /// one command type, in list order. Unlike InstrumentT12, no full-string commands are
            /// appended afterwards.
            /// </summary>
            internal override List<MVVM.Instruments._Shared.MiniTerm.MMiniTermCommands.Command> GetCommands()
            {
                var result = new List<MVVM.Instruments._Shared.MiniTerm.MMiniTermCommands.Command>();

                // Keywords go to CreateCommands exactly as written, so a trailing dot makes a
                // separate entry: "Stability." and "Stability", "Pump." and "Pump", "SteamTrap."
                // and "SteamTrap", "WaterValve." and "WaterValve" each appear twice, once with the
                // dot and once without. The order of this list is the order passed on, so
                // inserting a keyword shifts every later entry.
                var keywords = new List<string>() { 
                 "ReadPD", "ReadTm", "ReadUni", "All", "Allwi", "AllHdr", 
                    "DP", "FP", "RH", "RHw", "PPMv", "PPMw", "AH", "SH", "VP", "P", "P2", "Ph", "Pa", "Px", "Pr", "Pt", "Flow", "Tx", "Tc", "Tp", "Tm", "Th", "Om", "Ox", "CPU", "Free", "Stat", "Stable",
                 "Version", "FFReleaseDelay", "FFDelayCount", "UseFixedExtTemp", "FixedExtTemp", "UseFixedPressure", "FixedPressure", "MaxPressure", 
                "Time", "CommandInterval", "Command", "RefOhmsHi", "RefOhmsLo", "RefOhms10k", "Ref5Volt", "DScale", "CpuType", "TEMP1", "TEMP2", "TEMP3", "PELTI", 
                "LampVoltage", "LEDCurrentmA",  "StorageInterval", "GraphTimeSpan", "ForceFrost.", "WaterValve.", "Stability.", "Stability", "StatusLine.", "Graph1.", "Graph2.", "Graph3.", "Graph4.", "Graph5.", "Line1.", 
                "Line2.", "Line3.", "Line4.", "Line5.", "Line6.", "Param1", "Param2", "Param3", "Param4", "Param5", "Store1.", "Store2.", 
                "MaxTemp", "TUnits", "PUnits", "FUnits", "PVUnits", "PWUnits", "AHUnits", "SHUnits", "VPUnits", 
                "VUnits", "AUnits", "OUnits", "RHUnits", "Language", "TempResolution", "NTCResolution", "CalcRHAtPx", "UseExtPressure", "UseStdPressure",
                 "StdPressure", "StdPrText", "ExtPrText", "DPFPHold", "DPFPHoldText", "Baud", "DontCoolBelow", "DontHeatAbove", "OscX", "UseMaxIntegral", 
                 "SaveCfg", "IntOffsetAutoCalc", "IntOffset", "FPScale", "FPOffset",
                 "RH16Scale", "RH16Offset", "T16Scale", "T16Offset", "MinHeadRemovalTemp", "Contamination", "EnableContamination", "ContaminationDelayTime", "TouchCal.", "LDRCal.", "MirrorTempCal.", 
                "PreTempCal.", "IntTubeTempCal1.", "IntTubeTempCal2.", "IntTube1Offset", "IntTube2Offset", "FittingOffset", "BattICal.", "BattVCal.", "BoxTempCal.", 
                "HeadTempCal.", "ExtTempCal.", "ExtTubeTempCal.", "FlowTempCal.", "RefTempCal.", "AbsPressCal.", "Press2Cal.", "RelPressCal.", "ExtPressCal.", "FlowCal.", "PeltVCal.",
                 "PeltICal.", "T1Cal.", "T2Cal.", "T3Cal.", "TZeroCal.", "RefOhms10kCal.", "RefOhmsLoCal.", "RefOhmsHiCal.", "Mgas", "CarrierGas", "CarrierMW", "HiParam", "LastParam.", 
                "HiMenu", "AdjDamping", "AdjustLight", "LDRTempComp", "LDRTempComp2", "LDRTempCompAvg", "CalcLDRTempComp", "LampBase", "AutoLamp", "Ana1.", "Ana2.", "Ana3.", "Ana4.", 
                "GetFile", "GetDir", "MkDir", "RmDir", "DelFile", "Rename", "Access1", "Access2", "PW", "OhmsCalMode", "OhmResolution", "AutoSaveCfg", "AutoSavePID", "AutoSaveCal", 
                "SavePID", "SaveCal", "HasRemoteHead", "HasFlowMeter", "HasBlock", "HasHeadHeater", "HasTubeHeater", "HasCompressor", "Has473HXFan", "UseAutoPCDelta", "CleanMirrorLampVoltage", 
                "ClickTime", "ORIS.", "AMC.", "SteamTrap.", "SteamTrap", "Beeper.", "Pump.", "Pump", "Control", "TempControl", "Heater", "PreCooler", "WaterValve", "MirrorCheck", "MirrorCleaning", 
                "HeatWatchDog.", "PeltWatchDog.", "PeltEnable.", "PeltHeatCool.", "Fan.", "HeadFlow.", "Backlight.", "Compressor.", "LDRPID.", 
                "MirrorTempPID.", "DhaPID.", "PreCoolerPID.", "PreHtrPID.", "IntHtr1PID.", "IntHtr2PID.", "BoxHtrPID.", "ExtHtrPID.", "FittingHtrPID.", "HeadHtrPID.", "FanPID.", 
                "PowerBoxFanPID.", "PIDText.", "LDRP.", "LDRI.", "LDRD.", "LDRX.", "LDRZ.", "LDRS.", "AutoLDR", "AutoLDRBand", "AutoLDRAvg", 
                "DispHold", "AllowDispHold", "ForceFrostDelta", "FanDelta", "HasRelP", "LampPivotVoltage", "LampPivotTemp", "HeadTempAverage", "HasORIS", "HasSteamTrap", "HasPump", 
                "AnaOutputs", "FlowTempComp0", "FlowTempComp1", "HasPumpMotor", "PostEvapMin", "HoldRelay", "UseNH3", "HighestPercent", 
                 "IceTestCoolTo", "IceTestTolerance", "IceTestMinus5", "WhichMeter4", "HasRPT350", "UseRPT350AsPrimary", "AutoDensityLimits", "UseFastCooling", "FastCoolingDelay", 
                 "FastCoolingWaitTime", "AllowFastCooling", "FastCoolingTarget", "DryMirrorLevel", "WetMirrorLevel", "MaxTimeSpan", "GraphUnits90", "Mwater", "ADF", "ADLDR", 
                 "ADPa", "ADP2", "ADPeltI", "ADTb", "ADTc", "ADTh", "ADTit2", "ADTit1", "ADTm", "ADTp", "ADTx", "ADTxt", "ADBattI", "ADBattV", "ADT10k", "AD4wH", "AD4wL", "ADT1", "ADT2", "ADT3", "ADTZero",
                 "PeltierDA", "LampDA", "NoLight",
                 "ID", "IDN", "SN", "MaxDepression",
                 "Allow", "XSendFile", "Reboot", 
                 "OutPortA", "OutPortB", "DACPortBase", "ADCPortBase", "KeyScanPort", "TouchPOWDLY", "TouchRPDNT", "TouchFILT", "TouchSETDLY", "TouchCtrlPort", "TouchDataPort", 
                 "TouchReadDelay", "PT4wPort", "PDPort", "UnivPort", "UseMutex", "MuxDelay", "PDAvg", "PDAvgBand", "DAQLoopTime", "DA416IsaSetPort", "DA416IsaClrPort", "DA416IsaGetPort", "DA416IsaWritePort", "DA416IsaPresent", 
                 "PCT.", "CalcImethod", "StabilityLimit", "getKey", "DAQIF12Port", "HXFanDebug"};

                // The whole keyword list is converted in one call. Because result is still empty
                // here, the order CreateCommands returns is the final order of the list.
                var commands = MVVM.Instruments._Shared.MiniTerm.MMiniTermCommands.Command.CreateCommands(MVVM.Instruments._Shared.MiniTerm.MMiniTermCommands.Command.CommandTypeE.DRASATIXCommand, keywords);
                result.AddRange(commands);

                return result;
            }
        }

        class Instrument473LedTest : InstrumentBase
        {

            public override KeyE Key { get; protected set; } = KeyE.DRASATIX473LedTest;
            public override string IdnConfirm { get; protected set; } = "5114";

            /// <summary>
            /// Returns a single serial descriptor: auto-discovery 1, 115200 baud, and write and
            /// read timeouts of 100.
            /// </summary>
            internal override List<InstrumentCommunication> GetIC()
            {

                // The same "sn?" query serves as both the connect request and the serial-number
                // request, while id, idn and version each have their own query. Every message is
                // sent with a CR LF terminator and replies are expected to end the same way. All
                // three confirm regexes are empty strings, and IdnConfirm is copied from the class
                // property.
                SerialCommunication ic = new SerialCommunication(Key)
                {
                    IsEnabled = true,
                    AutoDiscover = 1,
                    BaudRate = 115200,
                    WriteTimeOut = 100,
                    ReadTimeOut = 100,
                    ConnectRequest = "sn?",
                    SnRequest = "sn?",
                    SnConfirmRegex = "",
                    IdRequest = "id?",
                    IdConfirmRegex = "",
                    IdnRequests = { "idn?" },
                    TerminatorSend = "\r\n",
                    TerminatorReceive = "\r\n",
                    VersionRequest = "version?",
                    IdnConfirmRegex = "",
                    IdnConfirm = IdnConfirm,
                    Label = "473 LED Test",
                    Company = "DRASATIX",
                };
                // Only this one serial descriptor is offered for the model; there is no network
                // alternative.
                return new List<InstrumentCommunication>() { ic };

            }
        }

        class InstrumentDP30V1 : InstrumentBase
        {

            public override KeyE Key { get; protected set; } = KeyE.MBWDP30V1;
            public override string IdnConfirm { get; protected set; } = "DP30V1";

            /// <summary>
            /// Auto-discovery is 0 and every request string is empty. The serial settings come only
            /// from 9600 baud, timeouts of 100 and a bare CR terminator in both directions.
            /// </summary>
            internal override List<InstrumentCommunication> GetIC()
            {

                // Writing IdnRequests = { "" } uses a collection initializer, so it adds one empty
                // string to the collection rather than leaving the collection empty.
                SerialCommunication ic = new SerialCommunication(Key)
                {
                    IsEnabled = true,
                    AutoDiscover = 0,
                    BaudRate = 9600,
                    WriteTimeOut = 100,
                    ReadTimeOut = 100,
                    ConnectRequest = "",
                    SnRequest = "",
                    SnConfirmRegex = "",
                    IdRequest = "",
                    IdConfirmRegex = "",
                    IdnRequests = { "" },
                    TerminatorSend = "\r",
                    TerminatorReceive = "\r",
                    VersionRequest = "",
                    IdnConfirmRegex = "",
                    IdnConfirm = IdnConfirm,
                    Label = "DP30V1 Dew Point Mirror",
                    Company = "DRASATIX",
                };
                return new List<InstrumentCommunication>() { ic };

            }
        }

        class InstrumentUIDAQ : InstrumentBase
        {

            public override KeyE Key { get; protected set; } = KeyE.MBWUIDAQ;
            public override string IdnConfirm { get; protected set; } = "UIDAQ";

            /// <summary>
            /// Builds one serial descriptor with CR terminators at 9600 baud, then registers
            /// sixteen read channels on it before returning it.
            /// </summary>
            internal override List<InstrumentCommunication> GetIC()
            {

                // The query set matches the other discoverable entries in this file ("sn?" for
                // both connect and serial number, then "id?", "idn?" and "version?"). Only the
                // terminator differs: a plain CR here instead of CR LF.
                SerialCommunication ic = new SerialCommunication(Key)
                {
                    IsEnabled = true,
                    AutoDiscover = 1,
                    BaudRate = 9600,
                    WriteTimeOut = 100,
                    ReadTimeOut = 100,
                    ConnectRequest = "sn?",
                    SnRequest = "sn?",
                    SnConfirmRegex = "",
                    IdRequest = "id?",
                    IdConfirmRegex = "",
                    IdnRequests = { "idn?" },
                    TerminatorSend = "\r",
                    TerminatorReceive = "\r",
                    VersionRequest = "version?",
                    IdnConfirmRegex = "",
                    IdnConfirm = IdnConfirm,
                    Label = "UIDAQ Analog Box",
                    Company = "DRASATIX",
                };

                {
                    // Each block registers one read channel. The key is the enum member's name
                    // (here "U1"), and the query sent is that name followed by "?". The same key
                    // indexes the string, category and unit maps, so all three must use the
                    // identical key. The braces only scope the local key, so every block can reuse
                    // the name.
                    var key = UIDAQ8CHKey.U1.ToString();
                    ic.SingleReadStrings[key] = "U1?";
                    ic.SingleReadTypes[key] = DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Voltage;
                    ic.SingleReadUnits[key] = DRASATIX.WPF.Tools.Physics.Physics.UnitE.VoltageInVolts;
                }
                {
                    var key = UIDAQ8CHKey.U2.ToString();
                    ic.SingleReadStrings[key] = "U2?";
                    ic.SingleReadTypes[key] = DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Voltage;
                    ic.SingleReadUnits[key] = DRASATIX.WPF.Tools.Physics.Physics.UnitE.VoltageInVolts;
                }
                {
                    var key = UIDAQ8CHKey.U3.ToString();
                    ic.SingleReadStrings[key] = "U3?";
                    ic.SingleReadTypes[key] = DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Voltage;
                    ic.SingleReadUnits[key] = DRASATIX.WPF.Tools.Physics.Physics.UnitE.VoltageInVolts;
                }
                {
                    var key = UIDAQ8CHKey.U4.ToString();
                    ic.SingleReadStrings[key] = "U4?";
                    ic.SingleReadTypes[key] = DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Voltage;
                    ic.SingleReadUnits[key] = DRASATIX.WPF.Tools.Physics.Physics.UnitE.VoltageInVolts;
                }
                {
                    var key = UIDAQ8CHKey.U5.ToString();
                    ic.SingleReadStrings[key] = "U5?";
                    ic.SingleReadTypes[key] = DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Voltage;
                    ic.SingleReadUnits[key] = DRASATIX.WPF.Tools.Physics.Physics.UnitE.VoltageInVolts;
                }
                {
                    var key = UIDAQ8CHKey.U6.ToString();
                    ic.SingleReadStrings[key] = "U6?";
                    ic.SingleReadTypes[key] = DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Voltage;
                    ic.SingleReadUnits[key] = DRASATIX.WPF.Tools.Physics.Physics.UnitE.VoltageInVolts;
                }
                {
                    var key = UIDAQ8CHKey.U7.ToString();
                    ic.SingleReadStrings[key] = "U7?";
                    ic.SingleReadTypes[key] = DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Voltage;
                    ic.SingleReadUnits[key] = DRASATIX.WPF.Tools.Physics.Physics.UnitE.VoltageInVolts;
                }
                {
                    // U1 to U8 follow the same pattern, and all of them are read as voltages in
                    // volts.
                    var key = UIDAQ8CHKey.U8.ToString();
                    ic.SingleReadStrings[key] = "U8?";
                    ic.SingleReadTypes[key] = DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Voltage;
                    ic.SingleReadUnits[key] = DRASATIX.WPF.Tools.Physics.Physics.UnitE.VoltageInVolts;
                }


                {
                    // The eight current channels mirror the voltage ones with keys I1 to I8. They
                    // are typed as current and recorded in milliamperes rather than amperes.
                    var key = UIDAQ8CHKey.I1.ToString();
                    ic.SingleReadStrings[key] = "I1?";
                    ic.SingleReadTypes[key] = DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Current;
                    ic.SingleReadUnits[key] = DRASATIX.WPF.Tools.Physics.Physics.UnitE.CurrentInMilliAmperes;
                }
                {
                    var key = UIDAQ8CHKey.I2.ToString();
                    ic.SingleReadStrings[key] = "I2?";
                    ic.SingleReadTypes[key] = DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Current;
                    ic.SingleReadUnits[key] = DRASATIX.WPF.Tools.Physics.Physics.UnitE.CurrentInMilliAmperes;
                }
                {
                    var key = UIDAQ8CHKey.I3.ToString();
                    ic.SingleReadStrings[key] = "I3?";
                    ic.SingleReadTypes[key] = DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Current;
                    ic.SingleReadUnits[key] = DRASATIX.WPF.Tools.Physics.Physics.UnitE.CurrentInMilliAmperes;
                }
                {
                    var key = UIDAQ8CHKey.I4.ToString();
                    ic.SingleReadStrings[key] = "I4?";
                    ic.SingleReadTypes[key] = DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Current;
                    ic.SingleReadUnits[key] = DRASATIX.WPF.Tools.Physics.Physics.UnitE.CurrentInMilliAmperes;
                }
                {
                    var key = UIDAQ8CHKey.I5.ToString();
                    ic.SingleReadStrings[key] = "I5?";
                    ic.SingleReadTypes[key] = DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Current;
                    ic.SingleReadUnits[key] = DRASATIX.WPF.Tools.Physics.Physics.UnitE.CurrentInMilliAmperes;
                }
                {
                    var key = UIDAQ8CHKey.I6.ToString();
                    ic.SingleReadStrings[key] = "I6?";
                    ic.SingleReadTypes[key] = DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Current;
                    ic.SingleReadUnits[key] = DRASATIX.WPF.Tools.Physics.Physics.UnitE.CurrentInMilliAmperes;
                }
                {
                    var key = UIDAQ8CHKey.I7.ToString();
                    ic.SingleReadStrings[key] = "I7?";
                    ic.SingleReadTypes[key] = DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Current;
                    ic.SingleReadUnits[key] = DRASATIX.WPF.Tools.Physics.Physics.UnitE.CurrentInMilliAmperes;
                }
                {
                    var key = UIDAQ8CHKey.I8.ToString();
                    ic.SingleReadStrings[key] = "I8?";
                    ic.SingleReadTypes[key] = DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Current;
                    ic.SingleReadUnits[key] = DRASATIX.WPF.Tools.Physics.Physics.UnitE.CurrentInMilliAmperes;
                }

                // The single descriptor returned carries all sixteen channels: eight voltage and
                // eight current.
                return new List<InstrumentCommunication>() { ic };

            }
        }

        class InstrumentT12 : InstrumentBase
        {

            public override KeyE Key { get; protected set; } = KeyE.MBWT12;
            public override string IdnConfirm { get; protected set; } = "T12";


            /// <summary>
            /// Same settings as Instrument473LedTest apart from 9600 baud instead of 115200: CR LF
            /// terminators, timeouts of 100, and "sn?" for both connect and serial number.
            /// </summary>
            internal override List<InstrumentCommunication> GetIC()
            {

                SerialCommunication ic = new SerialCommunication(Key)
                {
                    IsEnabled = true,
                    AutoDiscover = 1,
                    BaudRate = 9600,
                    WriteTimeOut = 100,
                    ReadTimeOut = 100,
                    ConnectRequest = "sn?",
                    SnRequest = "sn?",
                    SnConfirmRegex = "",
                    IdRequest = "id?",
                    IdConfirmRegex = "",
                    IdnRequests = { "idn?" },
                    TerminatorSend = "\r\n",
                    TerminatorReceive = "\r\n",
                    VersionRequest = "version?",
                    IdnConfirmRegex = "",
                    IdnConfirm = IdnConfirm,
                    Label = "T12 Thermometer",
                    Company = "DRASATIX",
                };
                return new List<InstrumentCommunication>() { ic };

            }

            /// <summary>
            /// Converts the keywords in one CreateCommands call, then appends two fixed full-string
            /// commands.
            /// </summary>
            internal override List<MVVM.Instruments._Shared.MiniTerm.MMiniTermCommands.Command> GetCommands()
            {

                var result = new List<MVVM.Instruments._Shared.MiniTerm.MMiniTermCommands.Command>();

                // "C[value]A" and "C[value]B" are passed as literal text, bracketed placeholder
                // included, exactly like the plain keywords.
                var keywords = new List<string>() { 
                "ID", "IDN", "SN", "RL", "RH", "VER", "VERSION",
                "I", "C[value]A", "C[value]B", "Answer"};

                var commands = MVVM.Instruments._Shared.MiniTerm.MMiniTermCommands.Command.CreateCommands(MVVM.Instruments._Shared.MiniTerm.MMiniTermCommands.Command.CommandTypeE.DRASATIXCommand, keywords);
                result.AddRange(commands);

                // Added as complete strings, so "=DRASATIX" is sent exactly as written. These go
                // last in the list.
                result.Add(new MVVM.Instruments._Shared.MiniTerm.MMiniTermCommands.Command(MVVM.Instruments._Shared.MiniTerm.MMiniTermCommands.Command.CommandTypeE.DRASATIXCommand, @"SAVE=DRASATIX"));
                result.Add(new MVVM.Instruments._Shared.MiniTerm.MMiniTermCommands.Command(MVVM.Instruments._Shared.MiniTerm.MMiniTermCommands.Command.CommandTypeE.DRASATIXCommand, @"REBOOT=DRASATIX"));

                // Holds what CreateCommands produced for the eleven keywords, followed by the two
                // full-string commands.
                return result;

            }

        }
        class InstrumentT12_24 : InstrumentBase
        {

            public override KeyE Key { get; protected set; } = KeyE.MBWT12_24bit;
            public override string IdnConfirm { get; protected set; } = "T12_24bit";


            /// <summary>
            /// Identical to InstrumentT12's descriptor except for the key, the identity text and
            /// the label. Write and read timeouts are 200 instead of 100.
            /// </summary>
            internal override List<InstrumentCommunication> GetIC()
            {

                SerialCommunication ic = new SerialCommunication(Key)
                {
                    IsEnabled = true,
                    AutoDiscover = 1,
                    BaudRate = 9600,
                    WriteTimeOut = 200,
                    ReadTimeOut = 200,
                    ConnectRequest = "sn?",
                    SnRequest = "sn?",
                    SnConfirmRegex = "",
                    IdRequest = "id?",
                    IdConfirmRegex = "",
                    IdnRequests = { "idn?" },
                    TerminatorSend = "\r\n",
                    TerminatorReceive = "\r\n",
                    VersionRequest = "version?",
                    IdnConfirmRegex = "",
                    IdnConfirm = IdnConfirm,
                    Label = "T12 Thermometer 24bit",
                    Company = "DRASATIX",
                };
                return new List<InstrumentCommunication>() { ic };

            }

            /// <summary>
            /// Produces the same list as InstrumentT12: the same eleven keywords, then the same two
            /// full-string commands appended last.
            /// </summary>
            internal override List<MVVM.Instruments._Shared.MiniTerm.MMiniTermCommands.Command> GetCommands()
            {

                var result = new List<MVVM.Instruments._Shared.MiniTerm.MMiniTermCommands.Command>();

                var keywords = new List<string>() {
                "ID", "IDN", "SN", "RL", "RH", "VER", "VERSION",
                "I", "C[value]A", "C[value]B", "Answer"};

                var commands = MVVM.Instruments._Shared.MiniTerm.MMiniTermCommands.Command.CreateCommands(MVVM.Instruments._Shared.MiniTerm.MMiniTermCommands.Command.CommandTypeE.DRASATIXCommand, keywords);
                result.AddRange(commands);

                result.Add(new MVVM.Instruments._Shared.MiniTerm.MMiniTermCommands.Command(MVVM.Instruments._Shared.MiniTerm.MMiniTermCommands.Command.CommandTypeE.DRASATIXCommand, @"SAVE=DRASATIX"));
                result.Add(new MVVM.Instruments._Shared.MiniTerm.MMiniTermCommands.Command(MVVM.Instruments._Shared.MiniTerm.MMiniTermCommands.Command.CommandTypeE.DRASATIXCommand, @"REBOOT=DRASATIX"));

                return result;

            }

        }
        class InstrumentMBWT12mk2 : InstrumentBase
        {

            public override KeyE Key { get; protected set; } = KeyE.MBWT12mk2;
            public override string IdnConfirm { get; protected set; } = "T12S";

            /// <summary>
            /// Returns two descriptors for the same instrument, a serial one and a network one,
            /// both using this model's Key and label.
            /// </summary>
            internal override List<InstrumentCommunication> GetIC()
            {

                // Runs at 115200 baud, with a write timeout of 1000 and a read timeout of 2000.
                // The connect step sends "id?" and checks the reply against "T12mk2|T12S", a regex
                // alternation that matches either text. ConnectRepetition is 1, and ConnectResult
                // selects DontOpenDialogWithErrorMessage. The same alternation is the
                // IdnConfirmRegex, and "id?" is used for connect, id and the only idn request. The
                // version query is "fwver?".
                SerialCommunication ic = new SerialCommunication(Key)
                {
                    IsEnabled = true,
                    AutoDiscover = 1,
                    BaudRate = 115200,
                    WriteTimeOut = 1000,
                    ReadTimeOut = 2000,
                    ConnectRequest = "id?",
                    ConnectConfirmRegex = "T12mk2|T12S",
                    ConnectRepetition = 1,
                    ConnectResult = InstrumentCommunication.ConnectResultE.DontOpenDialogWithErrorMessage,
                    SnRequest = "sn?",
                    SnConfirmRegex = "",
                    IdnRequests = { "id?" },
                    IdRequest = "id?",
                    IdConfirmRegex = "",
                    TerminatorSend = "\r\n",
                    TerminatorReceive = "\r\n",
                    VersionRequest = "fwver?",
                    IdnConfirmRegex = "T12mk2|T12S",
                    IdnConfirm = IdnConfirm,
                    Label = "T12S Thermometer",
                    Company = "DRASATIX",
                };

                // Network alternative on port 1231 with an empty Serial. Unlike the serial entry,
                // its connect request is "sn?", and it sets no ConnectConfirmRegex,
                // ConnectRepetition, ConnectResult, baud or timeouts. Terminators, idn settings
                // and label match the serial entry.
                EthernetCommunication icEth = new EthernetCommunication(Key)
                {
                    AutoDiscover = 1,
                    Port = 1231,
                    Serial = "",
                    ConnectRequest = "sn?",
                    SnRequest = "sn?",
                    SnConfirmRegex = "",
                    IdnRequests = { "id?" },
                    IdRequest = "id?",
                    IdConfirmRegex = "",
                    TerminatorSend = "\r\n",
                    TerminatorReceive = "\r\n",
                    VersionRequest = "fwver?",
                    IdnConfirmRegex = "T12mk2|T12S",
                    IdnConfirm = IdnConfirm,
                    Label = "T12S Thermometer",
                    Company = "DRASATIX",
                };

                // The serial descriptor comes first and the Ethernet descriptor second.
                return new List<InstrumentCommunication>() { ic, icEth };

            }

            /// <summary>
            /// Merges two channel sources into ic by calling AddGenericChannels2 twice. The
            /// caller's channels go first (null is accepted and ignored by the helper), then the
            /// set from GenericChannels.GetChannels(model). A key already present is skipped, so a
            /// key defined in both sources keeps the caller's definition and the stored duplicate
            /// only raises a warning. Keys registered on ic before this call take precedence over
            /// both sources.
            /// </summary>
            internal void AddGeneriChannels(ref SerialCommunication ic, string model, MVVM.Instruments.Basic.GenericChannels channels = null)
            {

                var chConfig = MVVM.Instruments.Basic.GenericChannels.GetChannels(model);

                // This order decides precedence. Swapping the two calls would let the model's
                // stored channels win over the passed ones.
                AddGenericChannels2(ref ic, channels, model);
                AddGenericChannels2(ref ic, chConfig, model);

            }
            /// <summary>
            /// Copies each usable channel of one GenericChannels set into ic's keyed read maps. The
            /// model argument appears only in the duplicate-key warning text.
            /// </summary>
            internal void AddGenericChannels2(ref SerialCommunication ic, MVVM.Instruments.Basic.GenericChannels channels, string model)
            {

                // A missing set or a missing ChannelList adds nothing and raises no error.
                if (channels == null || channels.ChannelList == null)
                {
                    return;
                }
                foreach (var ch in channels.ChannelList)
                {

                    // Skips disabled channels and any channel whose key, lowered with ToLower,
                    // equals "example". For instance, "Example" and "EXAMPLE" are both left out.
                    if (ch.Enabled && ch.Key.ToLower().CompareTo("example") != 0)
                    {

                        // Existing keys are never overwritten. A duplicate shows a modal warning
                        // that names the model's ChannelConfig.xml under .\settings, and that
                        // channel is dropped. The loop resumes with the next channel after OK is
                        // pressed.
                        if (ic.SingleReadStrings.ContainsKey(ch.Key))
                        {
                            System.Windows.MessageBox.Show("Duplicated key '" + ch.Key + "' in .\\settings\\" + model + "\\ChannelConfig.xml", "Channel configuration warning", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                        }
                        else
                        {



                            // Every map is written under this same key, so the query code,
                            // category, machine unit, highlight flag and factor stay aligned for
                            // each channel.
                            var key = ch.Key;
                            ic.SingleReadStrings[key] = ch.Code;
                            ic.SingleReadTypes[key] = ch.Category;
                            ic.SingleReadUnits[key] = ch.UnitMachine;
                            ic.SingleReadIsHighlighted[key] = ch.IsHighlighted;
                            // Stores the reciprocal of the channel's Factor; for example, a
                            // floating-point Factor of 4 is stored as 0.25.
                            ic.SingleReadFactor[key] = 1 / ch.Factor;
                            // A SingleReadRegex entry is added only when the channel supplies a
                            // non-empty pattern. Channels without one leave that map untouched.
                            if (!string.IsNullOrEmpty(ch.Regex))
                            {
                                ic.SingleReadRegex[key] = ch.Regex;
                            }
                        }
                    }
                }
            }
        }

        class InstrumentTb : InstrumentBase
        {

            public override KeyE Key { get; protected set; } = KeyE.Bath;
            public override string IdnConfirm { get; protected set; } = "Bath";

            /// <summary>
            /// Returns one serial descriptor with two fixed temperature channels.
            /// </summary>
            internal override List<InstrumentCommunication> GetIC()
            {
                // IsEnabled is not set here, unlike the classes above, so it keeps whatever
                // SerialCommunication starts with. Commands end with CR, but replies are expected
                // to end with CR LF. The read timeout of 3000 is far longer than the write timeout
                // of 100.
                SerialCommunication ic = new SerialCommunication(Key)
                {
                    AutoDiscover = 1,
                    BaudRate = 9600,
                    WriteTimeOut = 100,
                    ReadTimeOut = 3000,
                    ConnectRequest = "sn?",
                    SnRequest = "sn?",
                    SnConfirmRegex = "",
                    IdRequest = "id?",
                    IdConfirmRegex = "",
                    IdnRequests = { "idn?" },
                    TerminatorSend = "\r",
                    TerminatorReceive = "\r\n",
                    VersionRequest = "version?",
                    IdnConfirmRegex = "",
                    IdnConfirm = IdnConfirm,
                    Label = "Temperature Bath",
                    Company = "DRASATIX",
                };


                {
                    // Channels here are keyed by plain strings rather than enum names.
                    // "Temperature" is queried with "tb?", and "TemperatureNominal" below with
                    // "sp?"; both are recorded in degrees Celsius.
                    var key = "Temperature";
                    ic.SingleReadStrings[key] = "tb?";
                    ic.SingleReadTypes[key] = DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Temperature;
                    ic.SingleReadUnits[key] = DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInCelsius;
                    // Only the measured temperature is marked highlighted. The nominal channel
                    // adds no SingleReadIsHighlighted entry.
                    ic.SingleReadIsHighlighted[key] = true;
                }
                {
                    var key = "TemperatureNominal";
                    ic.SingleReadStrings[key] = "sp?";
                    ic.SingleReadTypes[key] = DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Temperature;
                    ic.SingleReadUnits[key] = DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInCelsius;
                }

                return new List<InstrumentCommunication>() { ic };
            }

        }
        class InstrumentTS2500 : InstrumentBase
        {

            public override KeyE Key { get; protected set; } = KeyE.TS2500;
            public override string IdnConfirm { get; protected set; } = "2500";

            /// <summary>
            /// Returns one serial descriptor with no read channels and no query strings.
            /// </summary>
            internal override List<InstrumentCommunication> GetIC()
            {

                // Auto-discovery is 0, and every request string, including the single IdnRequests
                // entry, is empty. The serial settings come from 2400 baud, a write timeout of
                // 300, a read timeout of 3000, CR on send and CR LF on receive. IsEnabled is not
                // set.
                SerialCommunication ic = new SerialCommunication(Key)
                {
                    AutoDiscover = 0,
                    BaudRate = 2400,
                    WriteTimeOut = 300,
                    ReadTimeOut = 3000,
                    ConnectRequest = "",
                    SnRequest = "",
                    SnConfirmRegex = "",
                    IdnRequests = { "" },
                    IdnConfirm = IdnConfirm,
                    IdnConfirmRegex = "",
                    IdRequest = "",
                    IdConfirmRegex = "",
                    TerminatorSend = "\r",
                    TerminatorReceive = "\r\n",
                    VersionRequest = "",
                    Label = "TS 2500",
                    Company = "Thunder Scientific",
                };

                return new List<InstrumentCommunication>() { ic };

            }
        }
        class InstrumentTS3900 : InstrumentBase
        {

            public override KeyE Key { get; protected set; } = KeyE.TS3900;
            public override string IdnConfirm { get; protected set; } = "3900";

            internal override List<InstrumentCommunication> GetIC()
            {

                // Same as InstrumentTS2500 apart from 9600 baud, the key, the identity text and
                // the label. All requests stay empty and auto-discovery stays 0.
                SerialCommunication ic = new SerialCommunication(Key)
                {
                    AutoDiscover = 0,
                    BaudRate = 9600,
                    WriteTimeOut = 300,
                    ReadTimeOut = 3000,
                    ConnectRequest = "",
                    SnRequest = "",
                    SnConfirmRegex = "",
                    IdnRequests = { "" },
                    IdnConfirm = IdnConfirm,
                    IdnConfirmRegex = "",
                    IdRequest = "",
                    IdConfirmRegex = "",
                    TerminatorSend = "\r",
                    TerminatorReceive = "\r\n",
                    VersionRequest = "",
                    Label = "TS 3900",
                    Company = "Thunder Scientific",
                };

                return new List<InstrumentCommunication>() { ic };

            }
        }
    }

}
