/*
 * Describes three dew point mirror variants for the instrument communication layer. The 473 part
 * supplies the names of its terminal commands, while the 474 and SLX parts each build one serial
 * port setup. Each GetIC creates a SerialCommunication with port settings, the queries used to
 * connect, identify and read serial number and version, and CRLF terminators, then registers
 * measurement channels. A channel is a reading name used as the shared key into parallel tables:
 * the query sent, its physical category, its unit, and for the frost point a highlight flag. Extra
 * diagnostic channels are added only when settings reached through Controller.Instance ask for
 * them. The channel set therefore depends on configuration at the moment GetIC runs.
 */
using EldeTra.Core;
using DRASATIX.WPF.Tools.Physics;
using System.Collections.Generic;
using EldeTra.MVVM.Instruments._Shared.MiniTerm;

namespace EldeTra.instruments
{
    public partial class InstrumentCommunications
    {
        private partial class Instrument473 : InstrumentBase
        {
            /// <summary>
            /// The property initializer gives this variant its key before any constructor body or
            /// method runs, and only derived code can change it through the protected setter.
            /// </summary>
            public override KeyE Key { get; protected set; } = KeyE.DRASATIX473;
            /// <summary>
            /// Expected identification text for the 473; the SLX setup below uses the same string
            /// as its IdnGroup.
            /// </summary>
            public override string IdnConfirm { get; protected set; } = "473";

            /// <summary>
            /// Builds the terminal command list by handing every name in templates to
            /// CreateCommands with the DRASATIXCommand type, then copying the result into a fresh
            /// list owned by the caller.
            /// </summary>
            internal override List<MMiniTermCommands.Command> GetCommands()
            {
                // Starting from an empty list means the returned list holds exactly what
                // CreateCommands produced and nothing else.
                var result = new List<MMiniTermCommands.Command>();
                // Command names exactly as they are handed on: spelling, case and trailing dots
                // are kept. Some names appear both with and without a trailing dot (Stability,
                // SteamTrap, Pump, WaterValve), so they are separate entries. The order here is
                // the order CreateCommands receives. To offer a new command in the terminal, add
                // its name to this list.
                var templates = new List<string>()
                {
                    "ReadPD",
                    "ReadTm",
                    "ReadUni",
                    "All",
                    "Allwi",
                    "AllHdr",
                    "DP",
                    "FP",
                    "RH",
                    "RHw",
                    "PPMv",
                    "PPMw",
                    "AH",
                    "SH",
                    "VP",
                    "P",
                    "P2",
                    "Ph",
                    "Pa",
                    "Px",
                    "Pr",
                    "Pt",
                    "Flow",
                    "Tx",
                    "Tc",
                    "Tp",
                    "Tm",
                    "Th",
                    "Om",
                    "Ox",
                    "CPU",
                    "Free",
                    "Stat",
                    "Stable",
                    "Version",
                    "FFReleaseDelay",
                    "FFDelayCount",
                    "UseFixedExtTemp",
                    "FixedExtTemp",
                    "UseFixedPressure",
                    "FixedPressure",
                    "MaxPressure",
                    "Time",
                    "CommandInterval",
                    "Command",
                    "RefOhmsHi",
                    "RefOhmsLo",
                    "RefOhms10k",
                    "Ref5Volt",
                    "DScale",
                    "CpuType",
                    "TEMP1",
                    "TEMP2",
                    "TEMP3",
                    "PELTI",
                    "LampVoltage",
                    "LEDCurrentmA",
                    "StorageInterval",
                    "GraphTimeSpan",
                    "ForceFrost.",
                    "WaterValve.",
                    "Stability.",
                    "Stability",
                    "StatusLine.",
                    "Graph1.",
                    "Graph2.",
                    "Graph3.",
                    "Graph4.",
                    "Graph5.",
                    "Line1.",
                    "Line2.",
                    "Line3.",
                    "Line4.",
                    "Line5.",
                    "Line6.",
                    "Param1",
                    "Param2",
                    "Param3",
                    "Param4",
                    "Param5",
                    "Store1.",
                    "Store2.",
                    "MaxTemp",
                    "TUnits",
                    "PUnits",
                    "FUnits",
                    "PVUnits",
                    "PWUnits",
                    "AHUnits",
                    "SHUnits",
                    "VPUnits",
                    "VUnits",
                    "AUnits",
                    "OUnits",
                    "RHUnits",
                    "Language",
                    "TempResolution",
                    "NTCResolution",
                    "CalcRHAtPx",
                    "UseExtPressure",
                    "UseStdPressure",
                    "StdPressure",
                    "StdPrText",
                    "ExtPrText",
                    "DPFPHold",
                    "DPFPHoldText",
                    "Baud",
                    "DontCoolBelow",
                    "DontHeatAbove",
                    "OscX",
                    "UseMaxIntegral",
                    "SaveCfg",
                    "IntOffsetAutoCalc",
                    "IntOffset",
                    "FPScale",
                    "FPOffset",
                    "RH16Scale",
                    "RH16Offset",
                    "T16Scale",
                    "T16Offset",
                    "MinHeadRemovalTemp",
                    "Contamination",
                    "EnableContamination",
                    "ContaminationDelayTime",
                    "TouchCal.",
                    "LDRCal.",
                    "MirrorTempCal.",
                    "PreTempCal.",
                    "IntTubeTempCal1.",
                    "IntTubeTempCal2.",
                    "IntTube1Offset",
                    "IntTube2Offset",
                    "FittingOffset",
                    "BattICal.",
                    "BattVCal.",
                    "BoxTempCal.",
                    "HeadTempCal.",
                    "ExtTempCal.",
                    "ExtTubeTempCal.",
                    "FlowTempCal.",
                    "RefTempCal.",
                    "AbsPressCal.",
                    "Press2Cal.",
                    "RelPressCal.",
                    "ExtPressCal.",
                    "FlowCal.",
                    "PeltVCal.",
                    "PeltICal.",
                    "T1Cal.",
                    "T2Cal.",
                    "T3Cal.",
                    "TZeroCal.",
                    "RefOhms10kCal.",
                    "RefOhmsLoCal.",
                    "RefOhmsHiCal.",
                    "Mgas",
                    "CarrierGas",
                    "CarrierMW",
                    "HiParam",
                    "LastParam.",
                    "HiMenu",
                    "AdjDamping",
                    "AdjustLight",
                    "LDRTempComp",
                    "LDRTempComp2",
                    "LDRTempCompAvg",
                    "CalcLDRTempComp",
                    "LampBase",
                    "AutoLamp",
                    "Ana1.",
                    "Ana2.",
                    "Ana3.",
                    "Ana4.",
                    "GetFile",
                    "GetDir",
                    "MkDir",
                    "RmDir",
                    "DelFile",
                    "Rename",
                    "Access1",
                    "Access2",
                    "PW",
                    "OhmsCalMode",
                    "OhmResolution",
                    "AutoSaveCfg",
                    "AutoSavePID",
                    "AutoSaveCal",
                    "SavePID",
                    "SaveCal",
                    "HasRemoteHead",
                    "HasFlowMeter",
                    "HasBlock",
                    "HasHeadHeater",
                    "HasTubeHeater",
                    "HasCompressor",
                    "Has473HXFan",
                    "UseAutoPCDelta",
                    "CleanMirrorLampVoltage",
                    "ClickTime",
                    "ORIS.",
                    "AMC.",
                    "SteamTrap.",
                    "SteamTrap",
                    "Beeper.",
                    "Pump.",
                    "Pump",
                    "Control",
                    "TempControl",
                    "Heater",
                    "PreCooler",
                    "WaterValve",
                    "MirrorCheck",
                    "MirrorCleaning",
                    "HeatWatchDog.",
                    "PeltWatchDog.",
                    "PeltEnable.",
                    "PeltHeatCool.",
                    "Fan.",
                    "HeadFlow.",
                    "Backlight.",
                    "Compressor.",
                    "LDRPID.",
                    "MirrorTempPID.",
                    "DhaPID.",
                    "PreCoolerPID.",
                    "PreHtrPID.",
                    "IntHtr1PID.",
                    "IntHtr2PID.",
                    "BoxHtrPID.",
                    "ExtHtrPID.",
                    "FittingHtrPID.",
                    "HeadHtrPID.",
                    "FanPID.",
                    "PowerBoxFanPID.",
                    "PIDText.",
                    "LDRP.",
                    "LDRI.",
                    "LDRD.",
                    "LDRX.",
                    "LDRZ.",
                    "LDRS.",
                    "AutoLDR",
                    "AutoLDRBand",
                    "AutoLDRAvg",
                    "DispHold",
                    "AllowDispHold",
                    "ForceFrostDelta",
                    "FanDelta",
                    "HasRelP",
                    "LampPivotVoltage",
                    "LampPivotTemp",
                    "HeadTempAverage",
                    "HasORIS",
                    "HasSteamTrap",
                    "HasPump",
                    "AnaOutputs",
                    "FlowTempComp0",
                    "FlowTempComp1",
                    "HasPumpMotor",
                    "PostEvapMin",
                    "HoldRelay",
                    "UseNH3",
                    "HighestPercent",
                    "IceTestCoolTo",
                    "IceTestTolerance",
                    "IceTestMinus5",
                    "WhichMeter4",
                    "HasRPT350",
                    "UseRPT350AsPrimary",
                    "AutoDensityLimits",
                    "UseFastCooling",
                    "FastCoolingDelay",
                    "FastCoolingWaitTime",
                    "AllowFastCooling",
                    "FastCoolingTarget",
                    "DryMirrorLevel",
                    "WetMirrorLevel",
                    "MaxTimeSpan",
                    "GraphUnits90",
                    "Mwater",
                    "ADF",
                    "ADLDR",
                    "ADPa",
                    "ADP2",
                    "ADPeltI",
                    "ADTb",
                    "ADTc",
                    "ADTh",
                    "ADTit2",
                    "ADTit1",
                    "ADTm",
                    "ADTp",
                    "ADTx",
                    "ADTxt",
                    "ADBattI",
                    "ADBattV",
                    "ADT10k",
                    "AD4wH",
                    "AD4wL",
                    "ADT1",
                    "ADT2",
                    "ADT3",
                    "ADTZero",
                    "PeltierDA",
                    "LampDA",
                    "NoLight",
                    "ID",
                    "IDN",
                    "SN",
                    "MaxDepression",
                    "Allow",
                    "XSendFile",
                    "Reboot",
                    "OutPortA",
                    "OutPortB",
                    "DACPortBase",
                    "ADCPortBase",
                    "KeyScanPort",
                    "TouchPOWDLY",
                    "TouchRPDNT",
                    "TouchFILT",
                    "TouchSETDLY",
                    "TouchCtrlPort",
                    "TouchDataPort",
                    "TouchReadDelay",
                    "PT4wPort",
                    "PDPort",
                    "UnivPort",
                    "UseMutex",
                    "MuxDelay",
                    "PDAvg",
                    "PDAvgBand",
                    "DAQLoopTime",
                    "DA416IsaSetPort",
                    "DA416IsaClrPort",
                    "DA416IsaGetPort",
                    "DA416IsaWritePort",
                    "DA416IsaPresent",
                    "PCT.",
                    "CalcImethod",
                    "StabilityLimit",
                    "getKey",
                    "DAQIF12Port",
                    "HXFanDebug"
                };
                // The whole template list goes to CreateCommands in a single call, together with
                // the DRASATIXCommand type, so every entry gets the same command type; how a name
                // becomes a command is decided inside CreateCommands.
                var commands = EldeTra.MVVM.Instruments._Shared.MiniTerm.MMiniTermCommands.Command.CreateCommands(EldeTra.MVVM.Instruments._Shared.MiniTerm.MMiniTermCommands.Command.CommandTypeE.DRASATIXCommand, templates);
                // AddRange copies the produced commands into result, so the returned list is a
                // separate List object, not whatever collection CreateCommands handed back.
                result.AddRange(commands);
                return result;
            }
        }

        /// <summary>
        /// The 474 variant declares its own key and identification text here, plus a GetIC that
        /// describes how to reach it over a serial port and which readings to poll.
        /// </summary>
        private class Instrument474 : InstrumentBase
        {
            /// <summary>
            /// GetIC passes Key to the SerialCommunication constructor, so it must already hold
            /// DRASATIX474 when GetIC runs; the property initializer guarantees that.
            /// </summary>
            public override KeyE Key { get; protected set; } = KeyE.DRASATIX474;
            /// <summary>
            /// GetIC copies this value into the communication's IdnConfirm, so the setup carries
            /// 474 as its expected identification text.
            /// </summary>
            public override string IdnConfirm { get; protected set; } = "474";

            /// <summary>
            /// Builds a new SerialCommunication on every call. The optional channels depend on the
            /// debug flag at call time, so two calls can return different channel sets if settings
            /// change in between.
            /// </summary>
            internal override List<InstrumentCommunication> GetIC()
            {
                // The port runs at 9600 baud with write and read timeouts of 100. sn? serves as
                // both the connect probe and the serial-number query, and idn?, id? and version?
                // cover identification and firmware version. Every message is sent and read with a
                // carriage return plus line feed terminator. IdnRequests = { "idn?" } is a
                // collection initializer: it calls Add on the collection the constructor already
                // created instead of replacing it, so that collection must exist once construction
                // is done.
                var communication = new SerialCommunication(Key)
                {
                    IsEnabled = true,
                    AutoDiscover = 1,
                    BaudRate = 9600,
                    WriteTimeOut = 100,
                    ReadTimeOut = 100,

                    ConnectRequest = "sn?",
                    SnRequest = "sn?",
                    SnConfirmRegex = "",

                    IdnRequests = { "idn?" },
                    IdRequest = "id?",
                    IdConfirmRegex = "",

                    TerminatorSend = "\r\n",
                    TerminatorReceive = "\r\n",
                    VersionRequest = "version?",

                    IdnConfirmRegex = "",
                    IdnConfirm = IdnConfirm,

                    Label = "474 Dew Point Mirror",
                    Company = "DRASATIX",
                };

                // Each channel is a group of assignments that reuse the reading variable as the
                // key into SingleReadStrings (the query sent), SingleReadTypes (the physical
                // category) and SingleReadUnits (the unit), and sometimes SingleReadIsHighlighted.
                // All tables must use the same name for one channel. When adding a channel, copy a
                // whole group so the key stays consistent.
                var reading = "FrostPoint";
                communication.SingleReadStrings[reading] = "fp?";
                communication.SingleReadTypes[reading] = Physics.CategoryE.Temperature;
                communication.SingleReadUnits[reading] = Physics.UnitE.TemperatureInCelsius;
                // FrostPoint is the only channel this method marks as highlighted.
                communication.SingleReadIsHighlighted[reading] = true;

                // Dew point uses the same temperature category and Celsius unit as frost point,
                // but it is not highlighted.
                reading = "DewPoint";
                communication.SingleReadStrings[reading] = "dp?";
                communication.SingleReadTypes[reading] = Physics.CategoryE.Temperature;
                communication.SingleReadUnits[reading] = Physics.UnitE.TemperatureInCelsius;

                // HeadPressure and AmbientPressure differ only in their query, p? versus pa?; both
                // are registered in hectopascal.
                reading = "HeadPressure";
                communication.SingleReadStrings[reading] = "p?";
                communication.SingleReadTypes[reading] = Physics.CategoryE.Pressure;
                communication.SingleReadUnits[reading] = Physics.UnitE.PressureInHectoPascal;

                reading = "AmbientPressure";
                communication.SingleReadStrings[reading] = "pa?";
                communication.SingleReadTypes[reading] = Physics.CategoryE.Pressure;
                communication.SingleReadUnits[reading] = Physics.UnitE.PressureInHectoPascal;

                reading = "MirrorTemp";
                communication.SingleReadStrings[reading] = "tm?";
                communication.SingleReadTypes[reading] = Physics.CategoryE.Temperature;
                communication.SingleReadUnits[reading] = Physics.UnitE.TemperatureInCelsius;

                // Resistance is filed under the Dimensionless category with the
                // DimensionlessInOhms unit. The external resistance channel below follows the same
                // pattern with ox?.
                reading = "MirrorOhms";
                communication.SingleReadStrings[reading] = "om?";
                communication.SingleReadTypes[reading] = Physics.CategoryE.Dimensionless;
                communication.SingleReadUnits[reading] = Physics.UnitE.DimensionlessInOhms;

                reading = "ExternalTemp";
                communication.SingleReadStrings[reading] = "tx?";
                communication.SingleReadTypes[reading] = Physics.CategoryE.Temperature;
                communication.SingleReadUnits[reading] = Physics.UnitE.TemperatureInCelsius;

                reading = "ExternalOhms";
                communication.SingleReadStrings[reading] = "ox?";
                communication.SingleReadTypes[reading] = Physics.CategoryE.Dimensionless;
                communication.SingleReadUnits[reading] = Physics.UnitE.DimensionlessInOhms;

                // RH and RHw send upper-case queries while most others are lower case; every query
                // string is used exactly as written here.
                reading = "RH";
                communication.SingleReadStrings[reading] = "RH?";
                communication.SingleReadTypes[reading] = Physics.CategoryE.Dimensionless;
                communication.SingleReadUnits[reading] = Physics.UnitE.DimensionlessInPercent;

                reading = "RHw";
                communication.SingleReadStrings[reading] = "RHw?";
                communication.SingleReadTypes[reading] = Physics.CategoryE.Dimensionless;
                communication.SingleReadUnits[reading] = Physics.UnitE.DimensionlessInPercent;

                reading = "HeadTemp";
                communication.SingleReadStrings[reading] = "th?";
                communication.SingleReadTypes[reading] = Physics.CategoryE.Temperature;
                communication.SingleReadUnits[reading] = Physics.UnitE.TemperatureInCelsius;

                // Photodiode queries a field of the LDR controller, ldrpid.currentX?, and is
                // registered as a voltage in millivolts, like Lampvoltage below.
                reading = "Photodiode";
                communication.SingleReadStrings[reading] = "ldrpid.currentX?";
                communication.SingleReadTypes[reading] = Physics.CategoryE.Voltage;
                communication.SingleReadUnits[reading] = Physics.UnitE.VoltageInMilliVolts;

                reading = "Lampvoltage";
                communication.SingleReadStrings[reading] = "lampvoltage?";
                communication.SingleReadTypes[reading] = Physics.CategoryE.Voltage;
                communication.SingleReadUnits[reading] = Physics.UnitE.VoltageInMilliVolts;

                // The 474. prefix keeps these auxiliary temperature names apart from the Temp1 to
                // Temp3 names used in the SLX setup; they query temp1? to temp3? in Celsius.
                reading = "474.T1";
                communication.SingleReadStrings[reading] = "temp1?";
                communication.SingleReadTypes[reading] = Physics.CategoryE.Temperature;
                communication.SingleReadUnits[reading] = Physics.UnitE.TemperatureInCelsius;

                reading = "474.T2";
                communication.SingleReadStrings[reading] = "temp2?";
                communication.SingleReadTypes[reading] = Physics.CategoryE.Temperature;
                communication.SingleReadUnits[reading] = Physics.UnitE.TemperatureInCelsius;

                reading = "474.T3";
                communication.SingleReadStrings[reading] = "temp3?";
                communication.SingleReadTypes[reading] = Physics.CategoryE.Temperature;
                communication.SingleReadUnits[reading] = Physics.UnitE.TemperatureInCelsius;

                // 474.P1 sends the same p? query as HeadPressure, so two channel names are
                // registered with one query and the same unit.
                reading = "474.P1";
                communication.SingleReadStrings[reading] = "p?";
                communication.SingleReadTypes[reading] = Physics.CategoryE.Pressure;
                communication.SingleReadUnits[reading] = Physics.UnitE.PressureInHectoPascal;

                // P2? is written in upper case, unlike p? above.
                reading = "474.P2";
                communication.SingleReadStrings[reading] = "P2?";
                communication.SingleReadTypes[reading] = Physics.CategoryE.Pressure;
                communication.SingleReadUnits[reading] = Physics.UnitE.PressureInHectoPascal;

                // Stable has no physical unit and is registered as dimensionless with no factor.
                reading = "Stable";
                communication.SingleReadStrings[reading] = "stable?";
                communication.SingleReadTypes[reading] = Physics.CategoryE.Dimensionless;
                communication.SingleReadUnits[reading] = Physics.UnitE.DimensionlessWithNoFactor;

                // Read on every call through the Controller.Instance singleton. When the internal
                // ShowAdditionalChannels debug flag is off, the two PID output channels below are
                // not registered at all.
                if (Controller.Instance.FeatureSet.DebugSettings.InternalFeatures.ShowAdditionalChannels)
                {
                    // Both PID outputs are registered as unitless values.
                    reading = "LDRPID.output";
                    communication.SingleReadStrings[reading] = "LDRPID.output?";
                    communication.SingleReadTypes[reading] = Physics.CategoryE.Dimensionless;
                    communication.SingleReadUnits[reading] = Physics.UnitE.DimensionlessWithNoFactor;

                    reading = "MirrorTempPidOutput";
                    communication.SingleReadStrings[reading] = "MirrorTempPid.output?";
                    communication.SingleReadTypes[reading] = Physics.CategoryE.Dimensionless;
                    communication.SingleReadUnits[reading] = Physics.UnitE.DimensionlessWithNoFactor;
                }

                // The caller receives a one-element list holding the only communication this
                // method builds.
                return new List<InstrumentCommunication> { communication };
            }
        }

        private partial class Instrument473SLX : InstrumentBase
        {
            /// <summary>
            /// Builds the SLX serial setup. Compared with the 474, it joins identification group
            /// 473 and adds a second detection step. Statistic channels can be switched on from
            /// per-instrument options. Its base channel set adds flow, pre-cooler temperature, PPMv
            /// and Peltier current, and it has a larger optional block of LDR and diagnostic
            /// channels.
            /// </summary>
            internal override List<InstrumentCommunication> GetIC()
            {
                // Port settings, terminators and the sn?, id? and version? queries match the 474.
                // Detection has two stages: IdnGroup ties this setup to the 473 group, and
                // Detection2ndLevelRequest then sends id? and expects DPM SLX. IdnRequests again
                // uses a collection initializer, adding one entry to the existing collection. Key
                // and IdnConfirm come from this instance's own properties.
                var communication = new SerialCommunication(Key)
                {
                    IsEnabled = true,
                    AutoDiscover = 1,
                    BaudRate = 9600,
                    WriteTimeOut = 100,
                    ReadTimeOut = 100,

                    ConnectRequest = "sn?",
                    IdnGroup = "473",
                    IdnRequests = { "" },
                    IdnConfirmRegex = "",
                    IdnConfirm = IdnConfirm,
                    Detection2ndLevelRequest = "id?",
                    Detection2ndLevelConfirmRegex = "",
                    Detection2ndLevelConfirm = "DPM SLX",
                    IdRequest = "id?",
                    IdConfirmRegex = "",
                    SnRequest = "sn?",
                    SnConfirmRegex = "",
                    TerminatorSend = "\r\n",
                    TerminatorReceive = "\r\n",
                    VersionRequest = "version?",

                    Label = "SLX Dew Point Mirror",
                    Company = "DRASATIX"
                };

                // Per-instrument options are looked up with communication.Key.ToString(), which is
                // the enum member's name. Renaming that member therefore changes which option
                // entries apply. The block runs only when ShowStatisticChannels equals true.
                if (Controller.Instance.FeatureSet.EqualsInstrumentOption(communication.Key.ToString(), OptionKeyE.ShowStatisticChannels, true))
                {
                    // Turning statistic channels on is paired with setting their read timeout in
                    // the next lines.
                    communication.ShowStatisticChannels = true;
                    // The variable starts at -1 and is passed by ref; if the option lookup does
                    // not assign it, -1 is the value stored on the communication.
                    int statisticReadTimeoutInMs = -1;
                    // The configured value comes back through the ref argument, not as a return
                    // value.
                    Controller.Instance.FeatureSet.GetInstrumentOption(communication.Key.ToString(), OptionKeyE.ShowStatisticReadTimeoutInMs, ref statisticReadTimeoutInMs);
                    // This is only set when statistic channels are enabled; otherwise the
                    // communication keeps whatever value it already had.
                    communication.ShowStatisticReadTimeoutInMs = statisticReadTimeoutInMs;
                }

                // The base channels use the same names, queries and units as the 474 wherever they
                // overlap. The SLX adds Flow, PreCoolerTemp, PPMv and PeltierCurrent and has no
                // 474.-prefixed channels.
                var reading = "FrostPoint";
                communication.SingleReadStrings[reading] = "fp?";
                communication.SingleReadTypes[reading] = Physics.CategoryE.Temperature;
                communication.SingleReadUnits[reading] = Physics.UnitE.TemperatureInCelsius;
                // As in the 474 setup, FrostPoint is the only highlighted channel.
                communication.SingleReadIsHighlighted[reading] = true;

                reading = "DewPoint";
                communication.SingleReadStrings[reading] = "dp?";
                communication.SingleReadTypes[reading] = Physics.CategoryE.Temperature;
                communication.SingleReadUnits[reading] = Physics.UnitE.TemperatureInCelsius;

                reading = "HeadPressure";
                communication.SingleReadStrings[reading] = "p?";
                communication.SingleReadTypes[reading] = Physics.CategoryE.Pressure;
                communication.SingleReadUnits[reading] = Physics.UnitE.PressureInHectoPascal;

                reading = "AmbientPressure";
                communication.SingleReadStrings[reading] = "pa?";
                communication.SingleReadTypes[reading] = Physics.CategoryE.Pressure;
                communication.SingleReadUnits[reading] = Physics.UnitE.PressureInHectoPascal;

                reading = "MirrorTemp";
                communication.SingleReadStrings[reading] = "tm?";
                communication.SingleReadTypes[reading] = Physics.CategoryE.Temperature;
                communication.SingleReadUnits[reading] = Physics.UnitE.TemperatureInCelsius;

                reading = "MirrorOhms";
                communication.SingleReadStrings[reading] = "om?";
                communication.SingleReadTypes[reading] = Physics.CategoryE.Dimensionless;
                communication.SingleReadUnits[reading] = Physics.UnitE.DimensionlessInOhms;

                reading = "ExternalTemp";
                communication.SingleReadStrings[reading] = "tx?";
                communication.SingleReadTypes[reading] = Physics.CategoryE.Temperature;
                communication.SingleReadUnits[reading] = Physics.UnitE.TemperatureInCelsius;

                reading = "ExternalOhms";
                communication.SingleReadStrings[reading] = "ox?";
                communication.SingleReadTypes[reading] = Physics.CategoryE.Dimensionless;
                communication.SingleReadUnits[reading] = Physics.UnitE.DimensionlessInOhms;

                // Flow is registered under the Current category with milliamperes as its unit.
                reading = "Flow";
                communication.SingleReadStrings[reading] = "flow?";
                communication.SingleReadTypes[reading] = Physics.CategoryE.Current;
                communication.SingleReadUnits[reading] = Physics.UnitE.CurrentInMilliAmperes;

                // Pre-cooler temperature, queried with tp?, is in Celsius like the other
                // temperatures.
                reading = "PreCoolerTemp";
                communication.SingleReadStrings[reading] = "tp?";
                communication.SingleReadTypes[reading] = Physics.CategoryE.Temperature;
                communication.SingleReadUnits[reading] = Physics.UnitE.TemperatureInCelsius;

                reading = "RH";
                communication.SingleReadStrings[reading] = "RH?";
                communication.SingleReadTypes[reading] = Physics.CategoryE.Dimensionless;
                communication.SingleReadUnits[reading] = Physics.UnitE.DimensionlessInPercent;

                reading = "RHw";
                communication.SingleReadStrings[reading] = "RHw?";
                communication.SingleReadTypes[reading] = Physics.CategoryE.Dimensionless;
                communication.SingleReadUnits[reading] = Physics.UnitE.DimensionlessInPercent;

                // PPMv sends the lower-case ppmv? and uses the DimensionlessInPPM unit.
                reading = "PPMv";
                communication.SingleReadStrings[reading] = "ppmv?";
                communication.SingleReadTypes[reading] = Physics.CategoryE.Dimensionless;
                communication.SingleReadUnits[reading] = Physics.UnitE.DimensionlessInPPM;

                reading = "HeadTemp";
                communication.SingleReadStrings[reading] = "th?";
                communication.SingleReadTypes[reading] = Physics.CategoryE.Temperature;
                communication.SingleReadUnits[reading] = Physics.UnitE.TemperatureInCelsius;

                reading = "Photodiode";
                communication.SingleReadStrings[reading] = "ldrpid.currentX?";
                communication.SingleReadTypes[reading] = Physics.CategoryE.Voltage;
                communication.SingleReadUnits[reading] = Physics.UnitE.VoltageInMilliVolts;

                reading = "Lampvoltage";
                communication.SingleReadStrings[reading] = "lampvoltage?";
                communication.SingleReadTypes[reading] = Physics.CategoryE.Voltage;
                communication.SingleReadUnits[reading] = Physics.UnitE.VoltageInMilliVolts;

                // PeltierCurrent is registered in amperes, whereas Flow above uses milliamperes.
                reading = "PeltierCurrent";
                communication.SingleReadStrings[reading] = "pelti?";
                communication.SingleReadTypes[reading] = Physics.CategoryE.Current;
                communication.SingleReadUnits[reading] = Physics.UnitE.CurrentInAmperes;

                reading = "Stable";
                communication.SingleReadStrings[reading] = "stable?";
                communication.SingleReadTypes[reading] = Physics.CategoryE.Dimensionless;
                communication.SingleReadUnits[reading] = Physics.UnitE.DimensionlessWithNoFactor;

                // Either switch enables the block: the per-instrument ShowLdrChannels option equal
                // to true, or the global ShowAdditionalChannels debug flag. For example, with the
                // option unset and the debug flag on, every channel below is still added. Because
                // || short-circuits, the debug flag is not read when the option is true.
                if (Controller.Instance.FeatureSet.EqualsInstrumentOption(communication.Key.ToString(), OptionKeyE.ShowLdrChannels, true) || Controller.Instance.FeatureSet.DebugSettings.InternalFeatures.ShowAdditionalChannels)
                {
                    reading = "LDRPID.setPt";
                    communication.SingleReadStrings[reading] = "LDRPID.setPt?";
                    communication.SingleReadTypes[reading] = Physics.CategoryE.Dimensionless;
                    communication.SingleReadUnits[reading] = Physics.UnitE.DimensionlessWithNoFactor;

                    reading = "LDRPID.P";
                    communication.SingleReadStrings[reading] = "LDRPID.P?";
                    communication.SingleReadTypes[reading] = Physics.CategoryE.Dimensionless;
                    communication.SingleReadUnits[reading] = Physics.UnitE.DimensionlessWithNoFactor;

                    reading = "LDRPID.I";
                    communication.SingleReadStrings[reading] = "LDRPID.I?";
                    communication.SingleReadTypes[reading] = Physics.CategoryE.Dimensionless;
                    communication.SingleReadUnits[reading] = Physics.UnitE.DimensionlessWithNoFactor;

                    reading = "LDRPID.D";
                    communication.SingleReadStrings[reading] = "LDRPID.D?";
                    communication.SingleReadTypes[reading] = Physics.CategoryE.Dimensionless;
                    communication.SingleReadUnits[reading] = Physics.UnitE.DimensionlessWithNoFactor;

                    reading = "LDRPID.outP";
                    communication.SingleReadStrings[reading] = "LDRPID.outP?";
                    communication.SingleReadTypes[reading] = Physics.CategoryE.Dimensionless;
                    communication.SingleReadUnits[reading] = Physics.UnitE.DimensionlessWithNoFactor;

                    reading = "LDRPID.outI";
                    communication.SingleReadStrings[reading] = "LDRPID.outI?";
                    communication.SingleReadTypes[reading] = Physics.CategoryE.Dimensionless;
                    communication.SingleReadUnits[reading] = Physics.UnitE.DimensionlessWithNoFactor;

                    reading = "LDRPID.outD";
                    communication.SingleReadStrings[reading] = "LDRPID.outD?";
                    communication.SingleReadTypes[reading] = Physics.CategoryE.Dimensionless;
                    communication.SingleReadUnits[reading] = Physics.UnitE.DimensionlessWithNoFactor;

                    // Uses the same name and query as the 474's optional LDRPID.output channel.
                    reading = "LDRPID.output";
                    communication.SingleReadStrings[reading] = "LDRPID.output?";
                    communication.SingleReadTypes[reading] = Physics.CategoryE.Dimensionless;
                    communication.SingleReadUnits[reading] = Physics.UnitE.DimensionlessWithNoFactor;

                    reading = "LDRPID.gainP";
                    communication.SingleReadStrings[reading] = "LDRPID.gainP?";
                    communication.SingleReadTypes[reading] = Physics.CategoryE.Dimensionless;
                    communication.SingleReadUnits[reading] = Physics.UnitE.DimensionlessWithNoFactor;

                    reading = "LDRPID.gainI";
                    communication.SingleReadStrings[reading] = "LDRPID.gainI?";
                    communication.SingleReadTypes[reading] = Physics.CategoryE.Dimensionless;
                    communication.SingleReadUnits[reading] = Physics.UnitE.DimensionlessWithNoFactor;

                    reading = "LDRPID.gainD";
                    communication.SingleReadStrings[reading] = "LDRPID.gainD?";
                    communication.SingleReadTypes[reading] = Physics.CategoryE.Dimensionless;
                    communication.SingleReadUnits[reading] = Physics.UnitE.DimensionlessWithNoFactor;

                    // MirrorTempPidOutput also matches the 474's optional channel of the same name
                    // and query.
                    reading = "MirrorTempPidOutput";
                    communication.SingleReadStrings[reading] = "MirrorTempPid.output?";
                    communication.SingleReadTypes[reading] = Physics.CategoryE.Dimensionless;
                    communication.SingleReadUnits[reading] = Physics.UnitE.DimensionlessWithNoFactor;

                    reading = "Contamination";
                    communication.SingleReadStrings[reading] = "contamination?";
                    communication.SingleReadTypes[reading] = Physics.CategoryE.Dimensionless;
                    communication.SingleReadUnits[reading] = Physics.UnitE.DimensionlessWithNoFactor;

                    // Temp1 to Temp3 are the only Celsius channels in this optional block. They
                    // send Temp1? to Temp3?, where the 474 sends temp1? to temp3? under
                    // 474.-prefixed names.
                    reading = "Temp1";
                    communication.SingleReadStrings[reading] = "Temp1?";
                    communication.SingleReadTypes[reading] = Physics.CategoryE.Temperature;
                    communication.SingleReadUnits[reading] = Physics.UnitE.TemperatureInCelsius;

                    reading = "Temp2";
                    communication.SingleReadStrings[reading] = "Temp2?";
                    communication.SingleReadTypes[reading] = Physics.CategoryE.Temperature;
                    communication.SingleReadUnits[reading] = Physics.UnitE.TemperatureInCelsius;

                    reading = "Temp3";
                    communication.SingleReadStrings[reading] = "Temp3?";
                    communication.SingleReadTypes[reading] = Physics.CategoryE.Temperature;
                    communication.SingleReadUnits[reading] = Physics.UnitE.TemperatureInCelsius;

                    // Fast-cooling settings are registered as unitless values, including
                    // FastCoolingTarget and FastCoolingWaitTime.
                    reading = "FastCoolingTarget";
                    communication.SingleReadStrings[reading] = "FastCoolingTarget?";
                    communication.SingleReadTypes[reading] = Physics.CategoryE.Dimensionless;
                    communication.SingleReadUnits[reading] = Physics.UnitE.DimensionlessWithNoFactor;

                    reading = "AllowFastCooling";
                    communication.SingleReadStrings[reading] = "AllowFastCooling?";
                    communication.SingleReadTypes[reading] = Physics.CategoryE.Dimensionless;
                    communication.SingleReadUnits[reading] = Physics.UnitE.DimensionlessWithNoFactor;

                    reading = "FastCoolingWaitTime";
                    communication.SingleReadStrings[reading] = "FastCoolingWaitTime?";
                    communication.SingleReadTypes[reading] = Physics.CategoryE.Dimensionless;
                    communication.SingleReadUnits[reading] = Physics.UnitE.DimensionlessWithNoFactor;

                    // The three stability readings query dotted sub-fields of Stability (val,
                    // avgVal, avgAbsVal); their channel names drop the dot.
                    reading = "StabilityValue";
                    communication.SingleReadStrings[reading] = "Stability.val?";
                    communication.SingleReadTypes[reading] = Physics.CategoryE.Dimensionless;
                    communication.SingleReadUnits[reading] = Physics.UnitE.DimensionlessWithNoFactor;

                    reading = "StabilityAvgValue";
                    communication.SingleReadStrings[reading] = "Stability.avgVal?";
                    communication.SingleReadTypes[reading] = Physics.CategoryE.Dimensionless;
                    communication.SingleReadUnits[reading] = Physics.UnitE.DimensionlessWithNoFactor;

                    reading = "StabilityAvgAbsVal";
                    communication.SingleReadStrings[reading] = "Stability.avgAbsVal?";
                    communication.SingleReadTypes[reading] = Physics.CategoryE.Dimensionless;
                    communication.SingleReadUnits[reading] = Physics.UnitE.DimensionlessWithNoFactor;
                }

                // Returns the single SLX setup in a new list, as the 474 method does.
                return new List<InstrumentCommunication>() { communication };
            }
        }
    }
}
