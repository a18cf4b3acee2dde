/*
 * Builds the serial-link profile for the instrument type labelled "HB1 Humidity Generator". GetIC
 * creates one SerialCommunication tied to the instrument's Key and sets its connection and
 * identification settings. It then registers each channel under one key string in three parallel
 * dictionaries, holding the query command, the measurement category and the unit. A fourth
 * dictionary marks the few channels that are set points with remote access. A large extra block of
 * diagnostic and tuning channels is registered only when the controller's feature set enables
 * ShowDiagChannels for this instrument. The finished profile is returned inside a one-element
 * list.
 */
using System.Collections.Generic;
using EldeTra.Core;
using EldeTra.MVVM.Basic;
using DRASATIX.WPF.Tools.Physics;
using static DRASATIX.WPF.Tools.Physics.Physics;

namespace EldeTra.instruments {
    public partial class InstrumentCommunications
    {

        private partial class InstrumentHB1 : InstrumentBase
        {
            /// <summary>
            /// Each call builds a new SerialCommunication and returns it as the only element of the
            /// list, so callers never share one instance between calls. Entries are filled in a
            /// fixed order. The object initializer comes first, then the always-present channels
            /// through indexer assignment, and then the optional diagnostic channels through Add.
            /// Keys in the last group therefore meet dictionaries that already hold every earlier
            /// key.
            /// </summary>
            internal override List<InstrumentCommunication> GetIC()
            {
                // The initializer sets the link before any channel exists: 9600 baud, 500 for both
                // write and read timeouts, "\r" as the send terminator and "\r\n" as the receive
                // terminator. The connect request and the serial-number request are the same sn?
                // query. AutoDiscover is set to the number 1, so its meaning is defined by
                // SerialCommunication. The right-hand IdnConfirm is the member of that name
                // reachable from this class. Nested braces such as IdnRequests = { ... } and
                // SingleReadStrings = { [k] = v } add to the collections the object already owns
                // rather than replacing them.
                var ic = new SerialCommunication(Key)
                {
                    IsEnabled = true,
                    AutoDiscover = 1,
                    BaudRate = 9600,
                    WriteTimeOut = 500,
                    ReadTimeOut = 500,
                    ConnectRequest = "sn?",
                    SnRequest = "sn?",
                    SnConfirmRegex = "",
                    IdnRequests =
                    {
                        "idn?"
                    },
                    IdRequest = "id?",
                    IdConfirmRegex = "",
                    TerminatorSend = "\r",
                    TerminatorReceive = "\r\n",
                    VersionRequest = "version?",
                    IdnConfirmRegex = "",
                    IdnConfirm = IdnConfirm,
                    Label = "HB1 Humidity Generator",
                    Company = "Example Instruments",
                    
                    SingleReadStrings =
                    {
                        [ $"{G1PKey.SetPtUse2Pressure}" ] = "pspid.run?"
                    },
                    SingleReadTypes =
                    {
                        [ $"{G1PKey.SetPtUse2Pressure}" ]=  CategoryE.Dimensionless,
                    },
                    SingleReadUnits =
                    {
                        [ $"{G1PKey.SetPtUse2Pressure}" ]=  UnitE.DimensionlessWithNoFactor,
                    },

                    SingleReadType =
                    {
                        [ $"{G1PKey.SetPtUse2Pressure}" ]=  MBasicInstrumentChannel.TypeE.SetPointWithRemoteAccess,
                    },
                };

                // From here on, each always-present channel takes three statements under one key:
                // the command, the category and the unit. An enum's ToString() and its
                // interpolated form $"{...}" yield the same text, so the mixed styles still
                // address one entry. A new channel needs all three statements, otherwise it has a
                // command but no category or unit. Indexer assignment stores the value whether or
                // not the key is already there.
                ic.SingleReadStrings[G1PKey.FPIDRun.ToString()] = "fpid.run?";
                ic.SingleReadTypes[$"{G1PKey.FPIDRun}"] = CategoryE.Dimensionless;
                ic.SingleReadUnits[$"{G1PKey.FPIDRun}"] = UnitE.DimensionlessWithNoFactor;

                // airon? is registered as a dimensionless reading, like the run-state queries on
                // either side of it.
                ic.SingleReadStrings[G1PKey.AirOn.ToString()] = "airon?";
                ic.SingleReadTypes[$"{G1PKey.AirOn}"] = CategoryE.Dimensionless;
                ic.SingleReadUnits[$"{G1PKey.AirOn}"] = UnitE.DimensionlessWithNoFactor;

                // lppid.run? and tppid.run? follow the same dimensionless pattern as fpid.run?
                // above. Each keeps its own key, so the three states are tracked separately.
                ic.SingleReadStrings[G1PKey.LPPIDRun.ToString()] = "lppid.run?";
                ic.SingleReadTypes[$"{G1PKey.LPPIDRun}"] = CategoryE.Dimensionless;
                ic.SingleReadUnits[$"{G1PKey.LPPIDRun}"] = UnitE.DimensionlessWithNoFactor;

                ic.SingleReadStrings[G1PKey.TPPIDRun.ToString()] = "tppid.run?";
                ic.SingleReadTypes[$"{G1PKey.TPPIDRun}"] = CategoryE.Dimensionless;
                ic.SingleReadUnits[$"{G1PKey.TPPIDRun}"] = UnitE.DimensionlessWithNoFactor;

                // Throughout this method, Temperature is paired with TemperatureInCelsius,
                // Pressure with PressureInKiloPascal, Flow with FlowInLitersPerMinute and
                // Dimensionless with DimensionlessWithNoFactor. Category and unit sit in separate
                // dictionaries and nothing here checks one against the other, so a new key must
                // keep that pairing by hand.
                ic.SingleReadStrings[G1PKey.TSSET.ToString()] = "tsset?";
                ic.SingleReadTypes[$"{G1PKey.TSSET}"] = CategoryE.Temperature;
                ic.SingleReadUnits[$"{G1PKey.TSSET}"] = UnitE.TemperatureInCelsius;

                // pspid.run? in the initializer and pspid.setpt? here share a prefix but sit under
                // different keys. The run query is dimensionless, while the set point is a
                // pressure in kilopascal.
                ic.SingleReadStrings[G1PKey.PSPIDSETPT.ToString()] = "pspid.setpt?";
                ic.SingleReadTypes[$"{G1PKey.PSPIDSETPT}"] = CategoryE.Pressure;
                ic.SingleReadUnits[$"{G1PKey.PSPIDSETPT}"] = UnitE.PressureInKiloPascal;

                // flowset? is recorded as a flow in litres per minute, the same category and unit
                // as the measured flow rate f? further down.
                ic.SingleReadStrings[G1PKey.FLOWSET.ToString()] = "flowset?";
                ic.SingleReadTypes[$"{G1PKey.FLOWSET}"] = CategoryE.Flow;
                ic.SingleReadUnits[$"{G1PKey.FLOWSET}"] = UnitE.FlowInLitersPerMinute;

                // FLOWSET is one of exactly four keys given a SingleReadType entry in this method;
                // the others are SetPtUse2Pressure, SetPtPreSatTemp and SetPtHB1Heaters, and all
                // four get SetPointWithRemoteAccess. SingleReadType (singular) is a different
                // dictionary from SingleReadTypes, which holds the measurement category, so the
                // near-identical names must not be swapped.
                ic.SingleReadType[G1PKey.FLOWSET.ToString()] = MBasicInstrumentChannel.TypeE.SetPointWithRemoteAccess;

                // run? is kept apart from the per-prefix .run? queries and, like them, is recorded
                // as dimensionless.
                ic.SingleReadStrings[G1PKey.RUN.ToString()] = "run?";
                ic.SingleReadTypes[$"{G1PKey.RUN}"] = CategoryE.Dimensionless;
                ic.SingleReadUnits[$"{G1PKey.RUN}"] = UnitE.DimensionlessWithNoFactor;

                // Command strings are stored exactly as written, and their casing differs between
                // keys (ps? here, TEL? and Evpos? elsewhere). Each string must therefore be edited
                // with its exact case kept.
                ic.SingleReadStrings[G1PKey.SATPRESSURE.ToString()] = "ps?";
                ic.SingleReadTypes[$"{G1PKey.SATPRESSURE}"] = CategoryE.Pressure;
                ic.SingleReadUnits[$"{G1PKey.SATPRESSURE}"] = UnitE.PressureInKiloPascal;

                // Evpos? is a dimensionless reading. Its Ev.a0? to Ev.a3? companions are
                // registered only in the diagnostic block.
                ic.SingleReadStrings[G1PKey.EvPos.ToString()] = "Evpos?";
                ic.SingleReadTypes[$"{G1PKey.EvPos}"] = CategoryE.Dimensionless;
                ic.SingleReadUnits[$"{G1PKey.EvPos}"] = UnitE.DimensionlessWithNoFactor;

                // ts? is a temperature in Celsius under SATFLUIDTEMP, distinct from the tsset?
                // set-point key registered earlier.
                ic.SingleReadStrings[G1PKey.SATFLUIDTEMP.ToString()] = "ts?";
                ic.SingleReadTypes[$"{G1PKey.SATFLUIDTEMP}"] = CategoryE.Temperature;
                ic.SingleReadUnits[$"{G1PKey.SATFLUIDTEMP}"] = UnitE.TemperatureInCelsius;

                // f? is the shortest command in the table. Only its key and its flow category set
                // it apart from flowset?.
                ic.SingleReadStrings[G1PKey.FLOWRATE.ToString()] = "f?";
                ic.SingleReadTypes[$"{G1PKey.FLOWRATE}"] = CategoryE.Flow;
                ic.SingleReadUnits[$"{G1PKey.FLOWRATE}"] = UnitE.FlowInLitersPerMinute;

                // fvpos? is dimensionless, like Evpos?, and its fv.a0? to fv.a3? companions
                // likewise appear only in the diagnostic block.
                ic.SingleReadStrings[G1PKey.fvPos.ToString()] = "fvpos?";
                ic.SingleReadTypes[$"{G1PKey.fvPos}"] = CategoryE.Dimensionless;
                ic.SingleReadUnits[$"{G1PKey.fvPos}"] = UnitE.DimensionlessWithNoFactor;

                // t1? is registered as a plain temperature reading in Celsius.
                ic.SingleReadStrings[G1PKey.TEMP1.ToString()] = "t1?";
                ic.SingleReadTypes[$"{G1PKey.TEMP1}"] = CategoryE.Temperature;
                ic.SingleReadUnits[$"{G1PKey.TEMP1}"] = UnitE.TemperatureInCelsius;

                // pc? and pai? are both pressures in kilopascal but sit under separate keys,
                // CHAMBERPRESSURE and REGULATEDPRESSURE.
                ic.SingleReadStrings[G1PKey.CHAMBERPRESSURE.ToString()] = "pc?";
                ic.SingleReadTypes[$"{G1PKey.CHAMBERPRESSURE}"] = CategoryE.Pressure;
                ic.SingleReadUnits[$"{G1PKey.CHAMBERPRESSURE}"] = UnitE.PressureInKiloPascal;

                ic.SingleReadStrings[G1PKey.REGULATEDPRESSURE.ToString()] = "pai?";
                ic.SingleReadTypes[$"{G1PKey.REGULATEDPRESSURE}"] = CategoryE.Pressure;
                ic.SingleReadUnits[$"{G1PKey.REGULATEDPRESSURE}"] = UnitE.PressureInKiloPascal;

                // esdreason? is stored as a dimensionless value, like the state queries, not as a
                // physical quantity.
                ic.SingleReadStrings[G1PKey.ESDREASON.ToString()] = "esdreason?";
                ic.SingleReadTypes[$"{G1PKey.ESDREASON}"] = CategoryE.Dimensionless;
                ic.SingleReadUnits[$"{G1PKey.ESDREASON}"] = UnitE.DimensionlessWithNoFactor;

                // tp? reads a temperature in Celsius. The matching set-point query tpctl.a0?
                // follows under its own key.
                ic.SingleReadStrings[G1PKey.PRESATTEMP.ToString()] = "tp?";
                ic.SingleReadTypes[$"{G1PKey.PRESATTEMP}"] = CategoryE.Temperature;
                ic.SingleReadUnits[$"{G1PKey.PRESATTEMP}"] = UnitE.TemperatureInCelsius;

                // SetPtPreSatTemp uses tpctl.a0? and is the third key marked as a remote-access
                // set point, in the statement after the unit.
                ic.SingleReadStrings[G1PKey.SetPtPreSatTemp.ToString()] = "tpctl.a0?";
                ic.SingleReadTypes[$"{G1PKey.SetPtPreSatTemp}"] = CategoryE.Temperature;
                ic.SingleReadUnits[$"{G1PKey.SetPtPreSatTemp}"] = UnitE.TemperatureInCelsius;
                ic.SingleReadType[G1PKey.SetPtPreSatTemp.ToString()] = MBasicInstrumentChannel.TypeE.SetPointWithRemoteAccess;

                // Five groups of three now follow for the prefixes TEL, TTU, TFI, TEV and TAI, and
                // a sixth, TT, follows the same form. Each group holds a PID.run? query stored as
                // dimensionless, a CTL.A0? query stored as a temperature in Celsius and a bare
                // reading, also in Celsius. The TT group ends with TSO? instead of a query named
                // after its prefix.
                ic.SingleReadStrings[G1PKey.TELPIDRun.ToString()] = "TELPID.run?";
                ic.SingleReadTypes[$"{G1PKey.TELPIDRun}"] = CategoryE.Dimensionless;
                ic.SingleReadUnits[$"{G1PKey.TELPIDRun}"] = UnitE.DimensionlessWithNoFactor;

                ic.SingleReadStrings[G1PKey.TELCTLA0.ToString()] = "TELCTL.A0?";
                ic.SingleReadTypes[$"{G1PKey.TELCTLA0}"] = CategoryE.Temperature;
                ic.SingleReadUnits[$"{G1PKey.TELCTLA0}"] = UnitE.TemperatureInCelsius;

                ic.SingleReadStrings[G1PKey.TEL.ToString()] = "TEL?";
                ic.SingleReadTypes[$"{G1PKey.TEL}"] = CategoryE.Temperature;
                ic.SingleReadUnits[$"{G1PKey.TEL}"] = UnitE.TemperatureInCelsius;

                // The TTU group repeats the TEL layout: run state, A0 value and reading.
                ic.SingleReadStrings[G1PKey.TTUPIDRun.ToString()] = "TTUPID.run?";
                ic.SingleReadTypes[$"{G1PKey.TTUPIDRun}"] = CategoryE.Dimensionless;
                ic.SingleReadUnits[$"{G1PKey.TTUPIDRun}"] = UnitE.DimensionlessWithNoFactor;

                ic.SingleReadStrings[G1PKey.TTUCTLA0.ToString()] = "TTUCTL.A0?";
                ic.SingleReadTypes[$"{G1PKey.TTUCTLA0}"] = CategoryE.Temperature;
                ic.SingleReadUnits[$"{G1PKey.TTUCTLA0}"] = UnitE.TemperatureInCelsius;

                ic.SingleReadStrings[G1PKey.TTU.ToString()] = "TTU?";
                ic.SingleReadTypes[$"{G1PKey.TTU}"] = CategoryE.Temperature;
                ic.SingleReadUnits[$"{G1PKey.TTU}"] = UnitE.TemperatureInCelsius;

                // The TFI group repeats the same three-entry layout.
                ic.SingleReadStrings[G1PKey.TFIPIDRun.ToString()] = "TFIPID.run?";
                ic.SingleReadTypes[$"{G1PKey.TFIPIDRun}"] = CategoryE.Dimensionless;
                ic.SingleReadUnits[$"{G1PKey.TFIPIDRun}"] = UnitE.DimensionlessWithNoFactor;

                ic.SingleReadStrings[G1PKey.TFICTLA0.ToString()] = "TFICTL.A0?";
                ic.SingleReadTypes[$"{G1PKey.TFICTLA0}"] = CategoryE.Temperature;
                ic.SingleReadUnits[$"{G1PKey.TFICTLA0}"] = UnitE.TemperatureInCelsius;

                ic.SingleReadStrings[G1PKey.TFI.ToString()] = "TFI?";
                ic.SingleReadTypes[$"{G1PKey.TFI}"] = CategoryE.Temperature;
                ic.SingleReadUnits[$"{G1PKey.TFI}"] = UnitE.TemperatureInCelsius;

                // The TEV group uses the same layout. Its bare TEV? reading is a different key
                // from EXPANSIONVALVETEMP, which sends tev? only when diagnostics are enabled.
                ic.SingleReadStrings[G1PKey.TEVPIDRun.ToString()] = "TEVPID.run?";
                ic.SingleReadTypes[$"{G1PKey.TEVPIDRun}"] = CategoryE.Dimensionless;
                ic.SingleReadUnits[$"{G1PKey.TEVPIDRun}"] = UnitE.DimensionlessWithNoFactor;

                ic.SingleReadStrings[G1PKey.TEVCTLA0.ToString()] = "TEVCTL.A0?";
                ic.SingleReadTypes[$"{G1PKey.TEVCTLA0}"] = CategoryE.Temperature;
                ic.SingleReadUnits[$"{G1PKey.TEVCTLA0}"] = UnitE.TemperatureInCelsius;

                ic.SingleReadStrings[G1PKey.TEV.ToString()] = "TEV?";
                ic.SingleReadTypes[$"{G1PKey.TEV}"] = CategoryE.Temperature;
                ic.SingleReadUnits[$"{G1PKey.TEV}"] = UnitE.TemperatureInCelsius;

                // The TAI group repeats the same three-entry layout.
                ic.SingleReadStrings[G1PKey.TAIPIDRun.ToString()] = "TAIPID.run?";
                ic.SingleReadTypes[$"{G1PKey.TAIPIDRun}"] = CategoryE.Dimensionless;
                ic.SingleReadUnits[$"{G1PKey.TAIPIDRun}"] = UnitE.DimensionlessWithNoFactor;

                ic.SingleReadStrings[G1PKey.TAICTLA0.ToString()] = "TAICTL.A0?";
                ic.SingleReadTypes[$"{G1PKey.TAICTLA0}"] = CategoryE.Temperature;
                ic.SingleReadUnits[$"{G1PKey.TAICTLA0}"] = UnitE.TemperatureInCelsius;

                ic.SingleReadStrings[G1PKey.TAI.ToString()] = "TAI?";
                ic.SingleReadTypes[$"{G1PKey.TAI}"] = CategoryE.Temperature;
                ic.SingleReadUnits[$"{G1PKey.TAI}"] = UnitE.TemperatureInCelsius;

                // The TT group keeps the same run and A0 entries but takes its reading from TSO?.
                ic.SingleReadStrings[G1PKey.TTPIDRun.ToString()] = "TTPID.run?";
                ic.SingleReadTypes[$"{G1PKey.TTPIDRun}"] = CategoryE.Dimensionless;
                ic.SingleReadUnits[$"{G1PKey.TTPIDRun}"] = UnitE.DimensionlessWithNoFactor;

                ic.SingleReadStrings[G1PKey.TTCTLA0.ToString()] = "TTCTL.A0?";
                ic.SingleReadTypes[$"{G1PKey.TTCTLA0}"] = CategoryE.Temperature;
                ic.SingleReadUnits[$"{G1PKey.TTCTLA0}"] = UnitE.TemperatureInCelsius;

                // TSO? here is always registered under TSO. SATOUTTUBETEMP registers tso?
                // separately, and only inside the diagnostic block.
                ic.SingleReadStrings[G1PKey.TSO.ToString()] = "TSO?";
                ic.SingleReadTypes[$"{G1PKey.TSO}"] = CategoryE.Temperature;
                ic.SingleReadUnits[$"{G1PKey.TSO}"] = UnitE.TemperatureInCelsius;

                // The heater set-point key gets the same three entries as the other temperature
                // channels, and two statements later it gets the set-point marking.
                ic.SingleReadStrings[G1PKey.SetPtHB1Heaters.ToString()] = "";
                ic.SingleReadTypes[$"{G1PKey.SetPtHB1Heaters}"] = CategoryE.Temperature;
                ic.SingleReadUnits[$"{G1PKey.SetPtHB1Heaters}"] = UnitE.TemperatureInCelsius;

                // This is the fourth and last SetPointWithRemoteAccess entry. No key in the
                // diagnostic block receives one.
                ic.SingleReadType[G1PKey.SetPtHB1Heaters.ToString()] = MBasicInstrumentChannel.TypeE.SetPointWithRemoteAccess;

                // HB1Heaters uses the same category and unit as its set-point counterpart but gets
                // no SingleReadType entry.
                ic.SingleReadStrings[G1PKey.HB1Heaters.ToString()] = "";
                ic.SingleReadTypes[$"{G1PKey.HB1Heaters}"] = CategoryE.Temperature;
                ic.SingleReadUnits[$"{G1PKey.HB1Heaters}"] = UnitE.TemperatureInCelsius;


                // The block below runs only when EqualsInstrumentOption returns true for this
                // instrument's key, the ShowDiagChannels option and the value true. Otherwise the
                // profile holds just the channels registered above. ic.Key is the value passed to
                // the constructor, so the check uses the same key that identifies this
                // communication.
                if (Controller.Instance.FeatureSet.EqualsInstrumentOption(ic.Key.ToString(), OptionKeyE.ShowDiagChannels,
                        true))
                {
                    // The diagnostic entries use Add rather than indexer assignment. Add is meant
                    // for keys not yet present, so each key here has to differ from every key
                    // registered above and from every other key in this block.
                    ic.SingleReadStrings.Add(G1PKey.SATOUTTUBETEMP.ToString(), "tso?");
                    ic.SingleReadTypes.Add($"{G1PKey.SATOUTTUBETEMP}", CategoryE.Temperature);
                    ic.SingleReadUnits.Add($"{G1PKey.SATOUTTUBETEMP}", UnitE.TemperatureInCelsius);

                    // tb? is a further temperature reading in Celsius.
                    ic.SingleReadStrings.Add(G1PKey.tb.ToString(), "tb?");
                    ic.SingleReadTypes.Add($"{G1PKey.tb}", CategoryE.Temperature);
                    ic.SingleReadUnits.Add($"{G1PKey.tb}", UnitE.TemperatureInCelsius);

                    // tev? is stored under EXPANSIONVALVETEMP, next to the always-present TEV key
                    // that sends TEV?.
                    ic.SingleReadStrings.Add(G1PKey.EXPANSIONVALVETEMP.ToString(), "tev?");
                    ic.SingleReadTypes.Add($"{G1PKey.EXPANSIONVALVETEMP}", CategoryE.Temperature);
                    ic.SingleReadUnits.Add($"{G1PKey.EXPANSIONVALVETEMP}", UnitE.TemperatureInCelsius);
                    

                    // lp? and lp.val? are two dimensionless readings under separate keys.
                    ic.SingleReadStrings.Add(G1PKey.LEVELPRESAT.ToString(), "lp?");
                    ic.SingleReadTypes.Add($"{G1PKey.LEVELPRESAT}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.LEVELPRESAT}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.LEVELPRESATVALUE.ToString(), "lp.val?");
                    ic.SingleReadTypes.Add($"{G1PKey.LEVELPRESATVALUE}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.LEVELPRESATVALUE}", UnitE.DimensionlessWithNoFactor);

                    // The fpid group registers its previous input and set point as flow in litres
                    // per minute. Its p, i, d and out terms are dimensionless.
                    ic.SingleReadStrings.Add(G1PKey.FLOWPIDPREVIN.ToString(), "fpid.previn?");
                    ic.SingleReadTypes.Add($"{G1PKey.FLOWPIDPREVIN}", CategoryE.Flow);
                    ic.SingleReadUnits.Add($"{G1PKey.FLOWPIDPREVIN}", UnitE.FlowInLitersPerMinute);

                    ic.SingleReadStrings.Add(G1PKey.FLOWPIDSETPT.ToString(), "fpid.setpt?");
                    ic.SingleReadTypes.Add($"{G1PKey.FLOWPIDSETPT}", CategoryE.Flow);
                    ic.SingleReadUnits.Add($"{G1PKey.FLOWPIDSETPT}", UnitE.FlowInLitersPerMinute);

                    ic.SingleReadStrings.Add(G1PKey.FLOWPIDP.ToString(), "fpid.p?");
                    ic.SingleReadTypes.Add($"{G1PKey.FLOWPIDP}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.FLOWPIDP}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.FLOWPIDI.ToString(), "fpid.i?");
                    ic.SingleReadTypes.Add($"{G1PKey.FLOWPIDI}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.FLOWPIDI}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.FLOWPIDD.ToString(), "fpid.d?");
                    ic.SingleReadTypes.Add($"{G1PKey.FLOWPIDD}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.FLOWPIDD}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.FLOWPIDOUT.ToString(), "fpid.out?");
                    ic.SingleReadTypes.Add($"{G1PKey.FLOWPIDOUT}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.FLOWPIDOUT}", UnitE.DimensionlessWithNoFactor);

                    // The pspid group registers its previous input as pressure in kilopascal and
                    // its p, i, d and out terms as dimensionless. Its set-point query pspid.setpt?
                    // is the one registered earlier under PSPIDSETPT.
                    ic.SingleReadStrings.Add(G1PKey.PSPIDPREVIN.ToString(), "pspid.previn?");
                    ic.SingleReadTypes.Add($"{G1PKey.PSPIDPREVIN}", CategoryE.Pressure);
                    ic.SingleReadUnits.Add($"{G1PKey.PSPIDPREVIN}", UnitE.PressureInKiloPascal);

                    ic.SingleReadStrings.Add(G1PKey.PSPIDP.ToString(), "pspid.p?");
                    ic.SingleReadTypes.Add($"{G1PKey.PSPIDP}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.PSPIDP}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.PSPIDI.ToString(), "pspid.i?");
                    ic.SingleReadTypes.Add($"{G1PKey.PSPIDI}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.PSPIDI}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.PSPIDD.ToString(), "pspid.d?");
                    ic.SingleReadTypes.Add($"{G1PKey.PSPIDD}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.PSPIDD}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.PSPIDOUT.ToString(), "pspid.out?");
                    ic.SingleReadTypes.Add($"{G1PKey.PSPIDOUT}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.PSPIDOUT}", UnitE.DimensionlessWithNoFactor);

                    // The tscpid group has the widest layout in this block: previous input and set
                    // point in Celsius, then p, i, d, the kp, ki, kd gains and out, all
                    // dimensionless.
                    ic.SingleReadStrings.Add(G1PKey.TSCPIDPREVIN.ToString(), "tscpid.previn?");
                    ic.SingleReadTypes.Add($"{G1PKey.TSCPIDPREVIN}", CategoryE.Temperature);
                    ic.SingleReadUnits.Add($"{G1PKey.TSCPIDPREVIN}", UnitE.TemperatureInCelsius);

                    ic.SingleReadStrings.Add(G1PKey.TSCPIDSETPT.ToString(), "tscpid.setpt?");
                    ic.SingleReadTypes.Add($"{G1PKey.TSCPIDSETPT}", CategoryE.Temperature);
                    ic.SingleReadUnits.Add($"{G1PKey.TSCPIDSETPT}", UnitE.TemperatureInCelsius);

                    ic.SingleReadStrings.Add(G1PKey.TSCPIDP.ToString(), "tscpid.p?");
                    ic.SingleReadTypes.Add($"{G1PKey.TSCPIDP}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.TSCPIDP}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.TSCPIDI.ToString(), "tscpid.i?");
                    ic.SingleReadTypes.Add($"{G1PKey.TSCPIDI}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.TSCPIDI}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.TSCPIDD.ToString(), "tscpid.d?");
                    ic.SingleReadTypes.Add($"{G1PKey.TSCPIDD}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.TSCPIDD}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.TSCPIDKP.ToString(), "tscpid.kp?");
                    ic.SingleReadTypes.Add($"{G1PKey.TSCPIDKP}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.TSCPIDKP}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.TSCPIDKI.ToString(), "tscpid.ki?");
                    ic.SingleReadTypes.Add($"{G1PKey.TSCPIDKI}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.TSCPIDKI}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.TSCPIDKD.ToString(), "tscpid.kd?");
                    ic.SingleReadTypes.Add($"{G1PKey.TSCPIDKD}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.TSCPIDKD}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.TSCPIDOUT.ToString(), "tscpid.out?");
                    ic.SingleReadTypes.Add($"{G1PKey.TSCPIDOUT}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.TSCPIDOUT}", UnitE.DimensionlessWithNoFactor);





                    // The TSHPID group repeats the tscpid layout entry for entry, with upper-case
                    // prefixes in its commands.
                    ic.SingleReadStrings.Add(G1PKey.TSHPIDPREVIN.ToString(), "TSHPID.previn?");
                    ic.SingleReadTypes.Add($"{G1PKey.TSHPIDPREVIN}", CategoryE.Temperature);
                    ic.SingleReadUnits.Add($"{G1PKey.TSHPIDPREVIN}", UnitE.TemperatureInCelsius);

                    ic.SingleReadStrings.Add(G1PKey.TSHPIDSETPT.ToString(), "TSHPID.setpt?");
                    ic.SingleReadTypes.Add($"{G1PKey.TSHPIDSETPT}", CategoryE.Temperature);
                    ic.SingleReadUnits.Add($"{G1PKey.TSHPIDSETPT}", UnitE.TemperatureInCelsius);

                    ic.SingleReadStrings.Add(G1PKey.TSHPIDP.ToString(), "TSHPID.p?");
                    ic.SingleReadTypes.Add($"{G1PKey.TSHPIDP}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.TSHPIDP}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.TSHPIDI.ToString(), "TSHPID.i?");
                    ic.SingleReadTypes.Add($"{G1PKey.TSHPIDI}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.TSHPIDI}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.TSHPIDD.ToString(), "TSHPID.d?");
                    ic.SingleReadTypes.Add($"{G1PKey.TSHPIDD}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.TSHPIDD}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.TSHPIDKP.ToString(), "TSHPID.kp?");
                    ic.SingleReadTypes.Add($"{G1PKey.TSHPIDKP}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.TSHPIDKP}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.TSHPIDKI.ToString(), "TSHPID.ki?");
                    ic.SingleReadTypes.Add($"{G1PKey.TSHPIDKI}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.TSHPIDKI}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.TSHPIDKD.ToString(), "TSHPID.kd?");
                    ic.SingleReadTypes.Add($"{G1PKey.TSHPIDKD}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.TSHPIDKD}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.TSHPIDOUT.ToString(), "TSHPID.out?");
                    ic.SingleReadTypes.Add($"{G1PKey.TSHPIDOUT}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.TSHPIDOUT}", UnitE.DimensionlessWithNoFactor);



                    // The TEVPID group has previous input and set point in Celsius and p, i, d and
                    // out as dimensionless, with no kp, ki or kd entries.
                    ic.SingleReadStrings.Add(G1PKey.TEVPIDPREVIN.ToString(), "TEVPID.previn?");
                    ic.SingleReadTypes.Add($"{G1PKey.TEVPIDPREVIN}", CategoryE.Temperature);
                    ic.SingleReadUnits.Add($"{G1PKey.TEVPIDPREVIN}", UnitE.TemperatureInCelsius);

                    ic.SingleReadStrings.Add(G1PKey.TEVPIDSETPT.ToString(), "TEVPID.setpt?");
                    ic.SingleReadTypes.Add($"{G1PKey.TEVPIDSETPT}", CategoryE.Temperature);
                    ic.SingleReadUnits.Add($"{G1PKey.TEVPIDSETPT}", UnitE.TemperatureInCelsius);

                    ic.SingleReadStrings.Add(G1PKey.TEVPIDP.ToString(), "TEVPID.p?");
                    ic.SingleReadTypes.Add($"{G1PKey.TEVPIDP}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.TEVPIDP}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.TEVPIDI.ToString(), "TEVPID.i?");
                    ic.SingleReadTypes.Add($"{G1PKey.TEVPIDI}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.TEVPIDI}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.TEVPIDD.ToString(), "TEVPID.d?");
                    ic.SingleReadTypes.Add($"{G1PKey.TEVPIDD}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.TEVPIDD}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.TEVPIDOUT.ToString(), "TEVPID.out?");
                    ic.SingleReadTypes.Add($"{G1PKey.TEVPIDOUT}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.TEVPIDOUT}", UnitE.DimensionlessWithNoFactor);



                    // The TPPID group has the same six-entry layout as TEVPID, with previous input
                    // and set point in Celsius.
                    ic.SingleReadStrings.Add(G1PKey.TPPIDPREVIN.ToString(), "TPPID.previn?");
                    ic.SingleReadTypes.Add($"{G1PKey.TPPIDPREVIN}", CategoryE.Temperature);
                    ic.SingleReadUnits.Add($"{G1PKey.TPPIDPREVIN}", UnitE.TemperatureInCelsius);

                    ic.SingleReadStrings.Add(G1PKey.TPPIDSETPT.ToString(), "TPPID.setpt?");
                    ic.SingleReadTypes.Add($"{G1PKey.TPPIDSETPT}", CategoryE.Temperature);
                    ic.SingleReadUnits.Add($"{G1PKey.TPPIDSETPT}", UnitE.TemperatureInCelsius);

                    ic.SingleReadStrings.Add(G1PKey.TPPIDP.ToString(), "TPPID.p?");
                    ic.SingleReadTypes.Add($"{G1PKey.TPPIDP}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.TPPIDP}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.TPPIDI.ToString(), "TPPID.i?");
                    ic.SingleReadTypes.Add($"{G1PKey.TPPIDI}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.TPPIDI}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.TPPIDD.ToString(), "TPPID.d?");
                    ic.SingleReadTypes.Add($"{G1PKey.TPPIDD}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.TPPIDD}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.TPPIDOUT.ToString(), "TPPID.out?");
                    ic.SingleReadTypes.Add($"{G1PKey.TPPIDOUT}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.TPPIDOUT}", UnitE.DimensionlessWithNoFactor);

                    // The TTPID group also has six entries, but its previous input and set point
                    // are registered as dimensionless, not as temperature.
                    ic.SingleReadStrings.Add(G1PKey.TTPIDPREVIN.ToString(), "TTPID.previn?");
                    ic.SingleReadTypes.Add($"{G1PKey.TTPIDPREVIN}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.TTPIDPREVIN}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.TTPIDSETPT.ToString(), "TTPID.setpt?");
                    ic.SingleReadTypes.Add($"{G1PKey.TTPIDSETPT}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.TTPIDSETPT}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.TTPIDP.ToString(), "TTPID.p?");
                    ic.SingleReadTypes.Add($"{G1PKey.TTPIDP}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.TTPIDP}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.TTPIDI.ToString(), "TTPID.i?");
                    ic.SingleReadTypes.Add($"{G1PKey.TTPIDI}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.TTPIDI}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.TTPIDD.ToString(), "TTPID.d?");
                    ic.SingleReadTypes.Add($"{G1PKey.TTPIDD}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.TTPIDD}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.TTPIDOUT.ToString(), "TTPID.out?");
                    ic.SingleReadTypes.Add($"{G1PKey.TTPIDOUT}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.TTPIDOUT}", UnitE.DimensionlessWithNoFactor);



                    // The Pspid keys are separate enum members from the PSPID keys above, so both
                    // sets have their own entries. This group adds a gain query and kp, ki, kd
                    // alongside p, i, d and out, all dimensionless.
                    ic.SingleReadStrings.Add(G1PKey.PspidGain.ToString(), "Pspidgain?");
                    ic.SingleReadTypes.Add($"{G1PKey.PspidGain}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.PspidGain}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.PspidKp.ToString(), "Pspid.kp?");
                    ic.SingleReadTypes.Add($"{G1PKey.PspidKp}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.PspidKp}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.PspidKi.ToString(), "Pspid.ki?");
                    ic.SingleReadTypes.Add($"{G1PKey.PspidKi}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.PspidKi}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.PspidKd.ToString(), "Pspid.kd?");
                    ic.SingleReadTypes.Add($"{G1PKey.PspidKd}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.PspidKd}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.PspidP.ToString(), "Pspid.p?");
                    ic.SingleReadTypes.Add($"{G1PKey.PspidP}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.PspidP}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.PspidI.ToString(), "Pspid.i?");
                    ic.SingleReadTypes.Add($"{G1PKey.PspidI}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.PspidI}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.PspidD.ToString(), "Pspid.d?");
                    ic.SingleReadTypes.Add($"{G1PKey.PspidD}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.PspidD}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.PspidOut.ToString(), "Pspid.out?");
                    ic.SingleReadTypes.Add($"{G1PKey.PspidOut}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.PspidOut}", UnitE.DimensionlessWithNoFactor);



                    // Ev.a0? to Ev.a3? are four dimensionless queries under consecutive keys EvA0
                    // to EvA3.
                    ic.SingleReadStrings.Add(G1PKey.EvA0.ToString(), "Ev.a0?");
                    ic.SingleReadTypes.Add($"{G1PKey.EvA0}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.EvA0}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.EvA1.ToString(), "Ev.a1?");
                    ic.SingleReadTypes.Add($"{G1PKey.EvA1}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.EvA1}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.EvA2.ToString(), "Ev.a2?");
                    ic.SingleReadTypes.Add($"{G1PKey.EvA2}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.EvA2}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.EvA3.ToString(), "Ev.a3?");
                    ic.SingleReadTypes.Add($"{G1PKey.EvA3}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.EvA3}", UnitE.DimensionlessWithNoFactor);



                    // The Fpid group mirrors the Pspid layout: a gain query, then kp, ki, kd, p,
                    // i, d and out, all dimensionless.
                    ic.SingleReadStrings.Add(G1PKey.FpidGain.ToString(), "Fpidgain?");
                    ic.SingleReadTypes.Add($"{G1PKey.FpidGain}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.FpidGain}", UnitE.DimensionlessWithNoFactor);

                    // The lower-case fpid keys are separate enum members from the FLOWPID keys
                    // registered earlier in this block.
                    ic.SingleReadStrings.Add(G1PKey.fpidKp.ToString(), "fpid.kp?");
                    ic.SingleReadTypes.Add($"{G1PKey.fpidKp}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.fpidKp}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.fpidKi.ToString(), "fpid.ki?");
                    ic.SingleReadTypes.Add($"{G1PKey.fpidKi}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.fpidKi}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.fpidKd.ToString(), "fpid.kd?");
                    ic.SingleReadTypes.Add($"{G1PKey.fpidKd}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.fpidKd}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.fpidP.ToString(), "fpid.p?");
                    ic.SingleReadTypes.Add($"{G1PKey.fpidP}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.fpidP}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.fpidI.ToString(), "fpid.i?");
                    ic.SingleReadTypes.Add($"{G1PKey.fpidI}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.fpidI}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.fpidD.ToString(), "fpid.d?");
                    ic.SingleReadTypes.Add($"{G1PKey.fpidD}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.fpidD}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.fpidOut.ToString(), "fpid.out?");
                    ic.SingleReadTypes.Add($"{G1PKey.fpidOut}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.fpidOut}", UnitE.DimensionlessWithNoFactor);



                    // fv.a0? to fv.a3? mirror the Ev coefficient queries as four dimensionless
                    // entries.
                    ic.SingleReadStrings.Add(G1PKey.fvA0.ToString(), "fv.a0?");
                    ic.SingleReadTypes.Add($"{G1PKey.fvA0}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.fvA0}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.fvA1.ToString(), "fv.a1?");
                    ic.SingleReadTypes.Add($"{G1PKey.fvA1}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.fvA1}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.fvA2.ToString(), "fv.a2?");
                    ic.SingleReadTypes.Add($"{G1PKey.fvA2}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.fvA2}", UnitE.DimensionlessWithNoFactor);

                    ic.SingleReadStrings.Add(G1PKey.fvA3.ToString(), "fv.a3?");
                    ic.SingleReadTypes.Add($"{G1PKey.fvA3}", CategoryE.Dimensionless);
                    ic.SingleReadUnits.Add($"{G1PKey.fvA3}", UnitE.DimensionlessWithNoFactor);
                }
                // The list always holds exactly this one communication object, whether or not the
                // diagnostic block ran.
                return new List<InstrumentCommunication>
                {
                    ic
                };
            }
        }
    }
}
