/*
 * Builds the settings the program uses to talk to one serial-port instrument, as data only. GetIC
 * fills a single SerialCommunication object with port settings, identification queries and a table
 * of readable channels, then returns it in a one-element list. Each channel is registered by
 * writing one key, the name of a G1PKey member, into parallel collections for query text, physical
 * category and unit. A few setpoints also get a channel kind entry marking remote access. A fixed
 * set of process and setpoint channels is always registered, and a much larger diagnostic set of
 * controller terms and coefficients is added only when the feature set enables diagnostic channels
 * for this instrument's key.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using EldeTra.Core;
using EldeTra.MVVM.Basic;
using NLog;
using static DRASATIX.WPF.Tools.Physics.Physics;

namespace EldeTra.instruments
{
    public partial class InstrumentCommunications
    {
        private partial class InstrumentG1PNew : InstrumentBase
        {
            /// <summary>
            /// Identity of this instrument type. GetIC passes it to the SerialCommunication
            /// constructor, so the communication object is built around this value. The protected
            /// setter lets only this class hierarchy replace it.
            /// </summary>
            public override KeyE Key { get; protected set; } = KeyE.MBWG1POldGUI;
            /// <summary>
            /// Expected identification text for this instrument. GetIC copies it onto the
            /// communication object's IdnConfirm, so any code that checks identification replies on
            /// that object compares against this value.
            /// </summary>
            public override string IdnConfirm { get; protected set; } = "G1POldGUI";

            /// <summary>
            /// Builds a new configuration on every call. Nothing is cached, so each call creates a
            /// fresh SerialCommunication and checks the diagnostic option again. The returned list
            /// always holds exactly one entry, and every channel registered below travels inside
            /// that object.
            /// </summary>
            internal override List<InstrumentCommunication> GetIC()
            {
                // The local is named instrumentKey, but it holds the whole serial configuration.
                // Every setting and channel below is applied to this one object before it is
                // returned.
                SerialCommunication instrumentKey = new SerialCommunication(Key);

                // The object is enabled from the start. AutoDiscover is set to the value 1 exactly
                // as given, and its meaning is defined by SerialCommunication.
                instrumentKey.IsEnabled = true;
                instrumentKey.AutoDiscover = 1;

                // The instrument's port must run at 9600 baud, or no query below will get a
                // readable reply. Both timeouts are 500, in whatever unit SerialCommunication
                // applies to them.
                instrumentKey.BaudRate = 9600;
                instrumentKey.WriteTimeOut = 500;
                instrumentKey.ReadTimeOut = 500;
                // The connect check and the serial-number query use the same request text. A
                // device that answers one of them therefore answers the other too.
                instrumentKey.ConnectRequest = "sn?";
                instrumentKey.SnRequest = "sn?";
                instrumentKey.SnConfirmRegex = "";
                // IdnRequests is a collection, so Add appends this query to any requests already
                // present rather than replacing them. Calling GetIC again builds a new object, so
                // entries do not pile up across calls.
                instrumentKey.IdnRequests.Add("idn?");
                instrumentKey.IdRequest = "id?";
                instrumentKey.IdConfirmRegex = "";
                // A carriage return is appended to each request when it is sent, while replies are
                // expected to end in carriage return plus line feed. The two terminators are set
                // independently, so changing one does not require changing the other.
                instrumentKey.TerminatorSend = "\r";
                instrumentKey.TerminatorReceive = "\r\n";
                instrumentKey.VersionRequest = "version?";
                instrumentKey.IdnConfirmRegex = "";
                // Copies this class's identification text onto the communication object, which
                // keeps the two in step even if a subclass overrides IdnConfirm.
                instrumentKey.IdnConfirm = IdnConfirm;
                // Label and Company are descriptive strings carried on the communication object
                // alongside the technical settings.
                instrumentKey.Label = "G1P(OldGUI) Humidity Generator";
                instrumentKey.Company = "Vendorco";

                // add read values

                string key = G1PKey.SetPtUse2Pressure.ToString();
                // Every channel below is registered the same way. The key is the G1PKey member
                // name, so SetPtUse2Pressure yields the string "SetPtUse2Pressure". The same
                // string is then used in SingleReadStrings, SingleReadTypes and SingleReadUnits,
                // so query, category and unit line up under one key. Renaming an enum member
                // changes the key text seen by any code that looks channels up by name.
                instrumentKey.SingleReadStrings[key] = "pspid.run?";
                instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;
                // Only three channels get an entry in SingleReadType: this one, FLOWSET and
                // SetPtPreSatTemp. Each of them is marked SetPointWithRemoteAccess. All other keys
                // set no entry in this collection. This setpoint carries the dimensionless
                // category and unit.
                instrumentKey.SingleReadType[key] = MBasicInstrumentChannel.TypeE.SetPointWithRemoteAccess;

                // The key variable is reused for each block. Each block must assign key before its
                // writes, or those writes would overwrite the previous channel's entries instead
                // of creating a new channel.
                key = G1PKey.FPIDRun.ToString();
                instrumentKey.SingleReadStrings[key] = "fpid.run?";
                instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                // Run flags, valve positions and similar status values are registered with the
                // dimensionless category and the dimensionless unit with no factor. No physical
                // unit is attached to them.
                key = G1PKey.AirOn.ToString();
                instrumentKey.SingleReadStrings[key] = "airon?";
                instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                // Run state of the lppid controller. Its tuning terms are not queried anywhere in
                // this method.
                key = G1PKey.LPPIDRun.ToString();
                instrumentKey.SingleReadStrings[key] = "lppid.run?";
                instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                // Run state of the tppid controller. Its detailed terms appear later in the
                // diagnostic block under the upper-case TPPID prefix.
                key = G1PKey.TPPIDRun.ToString();
                instrumentKey.SingleReadStrings[key] = "tppid.run?";
                instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                // Temperature channels in this method all use Celsius. Pressure channels use
                // millibar, and flow channels use litres per minute. A value read under a key is
                // tagged with the unit assigned to that key here.
                key = G1PKey.TSSET.ToString();
                instrumentKey.SingleReadStrings[key] = "tsset?";
                instrumentKey.SingleReadTypes[key] = CategoryE.Temperature;
                instrumentKey.SingleReadUnits[key] = UnitE.TemperatureInCelsius;

                // Pressure setpoint query registered without a SingleReadType entry, unlike
                // SetPtUse2Pressure. The diagnostic block adds pspid's previn and gain terms but
                // not pspid.setpt again, so this is the only place that query is registered.
                key = G1PKey.PSPIDSETPT.ToString();
                instrumentKey.SingleReadStrings[key] = "pspid.setpt?";
                instrumentKey.SingleReadTypes[key] = CategoryE.Pressure;
                instrumentKey.SingleReadUnits[key] = UnitE.PressureInMilliBar;

                // Second of the three remotely accessible setpoints, in litres per minute.
                // FLOWRATE further down reads a flow value in the same unit through the "f?"
                // query.
                key = G1PKey.FLOWSET.ToString();
                instrumentKey.SingleReadStrings[key] = "flowset?";
                instrumentKey.SingleReadTypes[key] = CategoryE.Flow;
                instrumentKey.SingleReadUnits[key] = UnitE.FlowInLitersPerMinute;
                instrumentKey.SingleReadType[key] = MBasicInstrumentChannel.TypeE.SetPointWithRemoteAccess;

                // Overall run state, kept dimensionless like the per-controller run flags above.
                key = G1PKey.RUN.ToString();
                instrumentKey.SingleReadStrings[key] = "run?";
                instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                // Pressure reading in millibar, the same unit as the pressure setpoint registered
                // above.
                key = G1PKey.SATPRESSURE.ToString();
                instrumentKey.SingleReadStrings[key] = "ps?";
                instrumentKey.SingleReadTypes[key] = CategoryE.Pressure;
                instrumentKey.SingleReadUnits[key] = UnitE.PressureInMilliBar;

                // The query text begins with a capital letter while most queries here are lower
                // case. Strings are stored exactly as written.
                key = G1PKey.EvPos.ToString();
                instrumentKey.SingleReadStrings[key] = "Evpos?";
                instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                // Temperature reading in Celsius, typed like the TSSET temperature setpoint above.
                key = G1PKey.SATFLUIDTEMP.ToString();
                instrumentKey.SingleReadStrings[key] = "ts?";
                instrumentKey.SingleReadTypes[key] = CategoryE.Temperature;
                instrumentKey.SingleReadUnits[key] = UnitE.TemperatureInCelsius;

                // Flow reading in litres per minute, the same category and unit as FLOWSET.
                key = G1PKey.FLOWRATE.ToString();
                instrumentKey.SingleReadStrings[key] = "f?";
                instrumentKey.SingleReadTypes[key] = CategoryE.Flow;
                instrumentKey.SingleReadUnits[key] = UnitE.FlowInLitersPerMinute;

                // Enum member names keep their letter case in the key, so this key is the string
                // "fvPos".
                key = G1PKey.fvPos.ToString();
                instrumentKey.SingleReadStrings[key] = "fvpos?";
                instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                // Temperature reading in Celsius, registered in the base set, so it is present
                // whether or not diagnostics are enabled.
                key = G1PKey.TEMP1.ToString();
                instrumentKey.SingleReadStrings[key] = "t1?";
                instrumentKey.SingleReadTypes[key] = CategoryE.Temperature;
                instrumentKey.SingleReadUnits[key] = UnitE.TemperatureInCelsius;

                // Pressure reading in millibar, registered in the base set.
                key = G1PKey.CHAMBERPRESSURE.ToString();
                instrumentKey.SingleReadStrings[key] = "pc?";
                instrumentKey.SingleReadTypes[key] = CategoryE.Pressure;
                instrumentKey.SingleReadUnits[key] = UnitE.PressureInMilliBar;

                // Another millibar pressure reading, also part of the base set.
                key = G1PKey.REGULATEDPRESSURE.ToString();
                instrumentKey.SingleReadStrings[key] = "pai?";
                instrumentKey.SingleReadTypes[key] = CategoryE.Pressure;
                instrumentKey.SingleReadUnits[key] = UnitE.PressureInMilliBar;

                // Carries the dimensionless category and unit, so any value returned is not tagged
                // with a physical unit.
                key = G1PKey.ESDREASON.ToString();
                instrumentKey.SingleReadStrings[key] = "esdreason?";
                instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                // Temperature reading in Celsius. SetPtPreSatTemp below is registered with the
                // same category and unit.
                key = G1PKey.PRESATTEMP.ToString();
                instrumentKey.SingleReadStrings[key] = "tp?";
                instrumentKey.SingleReadTypes[key] = CategoryE.Temperature;
                instrumentKey.SingleReadUnits[key] = UnitE.TemperatureInCelsius;

                // Third and last remotely accessible setpoint, in Celsius. It completes the base
                // channel set that is registered regardless of the diagnostic option.
                key = G1PKey.SetPtPreSatTemp.ToString();
                instrumentKey.SingleReadStrings[key] = "tpctl.a0?";
                instrumentKey.SingleReadTypes[key] = CategoryE.Temperature;
                instrumentKey.SingleReadUnits[key] = UnitE.TemperatureInCelsius;
                instrumentKey.SingleReadType[key] = MBasicInstrumentChannel.TypeE.SetPointWithRemoteAccess;

                // Asks the application-wide controller's feature set whether the ShowDiagChannels
                // option equals true for this instrument's key, passed in its text form. The check
                // runs each time GetIC runs, not once per class.
                var isDiagEnabled = Controller.Instance.FeatureSet.EqualsInstrumentOption(instrumentKey.Key.ToString(), OptionKeyE.ShowDiagChannels, true);

                // When the option is off, none of the following keys are added. The returned
                // object then carries only the base channels registered above.
                if (isDiagEnabled)
                {
                    {
                        // The diagnostic block starts with extra temperatures and level readings.
                        // It then registers, per controller prefix, that controller's previn,
                        // setpt, p, i, d, out and, for some prefixes, gain queries.
                        key = G1PKey.SATOUTTUBETEMP.ToString();
                        instrumentKey.SingleReadStrings[key] = "tso?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Temperature;
                        instrumentKey.SingleReadUnits[key] = UnitE.TemperatureInCelsius;

                        key = G1PKey.tb.ToString();
                        instrumentKey.SingleReadStrings[key] = "tb?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Temperature;
                        instrumentKey.SingleReadUnits[key] = UnitE.TemperatureInCelsius;

                        key = G1PKey.EXPANSIONVALVETEMP.ToString();
                        instrumentKey.SingleReadStrings[key] = "tev?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Temperature;
                        instrumentKey.SingleReadUnits[key] = UnitE.TemperatureInCelsius;

                        // Two level entries, lp and lp.val, each get their own key and are both
                        // dimensionless.
                        key = G1PKey.LEVELPRESAT.ToString();
                        instrumentKey.SingleReadStrings[key] = "lp?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.LEVELPRESATVALUE.ToString();
                        instrumentKey.SingleReadStrings[key] = "lp.val?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        // For the fpid controller, previn and setpt are typed as flow in litres
                        // per minute, while its p, i, d and out terms below are dimensionless.
                        key = G1PKey.FLOWPIDPREVIN.ToString();
                        instrumentKey.SingleReadStrings[key] = "fpid.previn?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Flow;
                        instrumentKey.SingleReadUnits[key] = UnitE.FlowInLitersPerMinute;

                        key = G1PKey.FLOWPIDSETPT.ToString();
                        instrumentKey.SingleReadStrings[key] = "fpid.setpt?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Flow;
                        instrumentKey.SingleReadUnits[key] = UnitE.FlowInLitersPerMinute;

                        // The fpid.p?, fpid.i?, fpid.d? and fpid.out? queries are registered again
                        // further down under the keys fpidP, fpidI, fpidD and fpidOut. The same
                        // query text therefore ends up stored under two different keys.
                        key = G1PKey.FLOWPIDP.ToString();
                        instrumentKey.SingleReadStrings[key] = "fpid.p?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.FLOWPIDI.ToString();
                        instrumentKey.SingleReadStrings[key] = "fpid.i?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.FLOWPIDD.ToString();
                        instrumentKey.SingleReadStrings[key] = "fpid.d?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.FLOWPIDOUT.ToString();
                        instrumentKey.SingleReadStrings[key] = "fpid.out?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        // pspid's previn is typed as pressure in millibar. pspid.setpt is not
                        // repeated here because PSPIDSETPT already registers it in the base set.
                        key = G1PKey.PSPIDPREVIN.ToString();
                        instrumentKey.SingleReadStrings[key] = "pspid.previn?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Pressure;
                        instrumentKey.SingleReadUnits[key] = UnitE.PressureInMilliBar;

                        // These lower-case pspid queries differ only in letter case from the
                        // Pspid.p?, Pspid.i?, Pspid.d? and Pspid.out? queries registered later
                        // under the PspidP-style keys. The two groups use distinct keys and
                        // distinct strings.
                        key = G1PKey.PSPIDP.ToString();
                        instrumentKey.SingleReadStrings[key] = "pspid.p?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.PSPIDI.ToString();
                        instrumentKey.SingleReadStrings[key] = "pspid.i?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.PSPIDD.ToString();
                        instrumentKey.SingleReadStrings[key] = "pspid.d?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.PSPIDOUT.ToString();
                        instrumentKey.SingleReadStrings[key] = "pspid.out?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        // tscpid's previn and setpt are temperatures in Celsius, the same pattern
                        // the TSHPID, TEVPID and TPPID blocks follow.
                        key = G1PKey.TSCPIDPREVIN.ToString();
                        instrumentKey.SingleReadStrings[key] = "tscpid.previn?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Temperature;
                        instrumentKey.SingleReadUnits[key] = UnitE.TemperatureInCelsius;

                        key = G1PKey.TSCPIDSETPT.ToString();
                        instrumentKey.SingleReadStrings[key] = "tscpid.setpt?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Temperature;
                        instrumentKey.SingleReadUnits[key] = UnitE.TemperatureInCelsius;

                        key = G1PKey.TSCPIDP.ToString();
                        instrumentKey.SingleReadStrings[key] = "tscpid.p?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.TSCPIDI.ToString();
                        instrumentKey.SingleReadStrings[key] = "tscpid.i?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.TSCPIDD.ToString();
                        instrumentKey.SingleReadStrings[key] = "tscpid.d?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        // tscpid and TSHPID also expose kp, ki and kd queries. The fpid and Pspid
                        // sets get theirs further down, while TEVPID, TPPID and TTPID register
                        // none.
                        key = G1PKey.TSCPIDKP.ToString();
                        instrumentKey.SingleReadStrings[key] = "tscpid.kp?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.TSCPIDKI.ToString();
                        instrumentKey.SingleReadStrings[key] = "tscpid.ki?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.TSCPIDKD.ToString();
                        instrumentKey.SingleReadStrings[key] = "tscpid.kd?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.TSCPIDOUT.ToString();
                        instrumentKey.SingleReadStrings[key] = "tscpid.out?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        // This controller prefix is written in upper case in the query text and is
                        // stored exactly that way.
                        key = G1PKey.TSHPIDPREVIN.ToString();
                        instrumentKey.SingleReadStrings[key] = "TSHPID.previn?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Temperature;
                        instrumentKey.SingleReadUnits[key] = UnitE.TemperatureInCelsius;

                        key = G1PKey.TSHPIDSETPT.ToString();
                        instrumentKey.SingleReadStrings[key] = "TSHPID.setpt?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Temperature;
                        instrumentKey.SingleReadUnits[key] = UnitE.TemperatureInCelsius;

                        key = G1PKey.TSHPIDP.ToString();
                        instrumentKey.SingleReadStrings[key] = "TSHPID.p?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.TSHPIDI.ToString();
                        instrumentKey.SingleReadStrings[key] = "TSHPID.i?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.TSHPIDD.ToString();
                        instrumentKey.SingleReadStrings[key] = "TSHPID.d?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.TSHPIDKP.ToString();
                        instrumentKey.SingleReadStrings[key] = "TSHPID.kp?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.TSHPIDKI.ToString();
                        instrumentKey.SingleReadStrings[key] = "TSHPID.ki?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.TSHPIDKD.ToString();
                        instrumentKey.SingleReadStrings[key] = "TSHPID.kd?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.TSHPIDOUT.ToString();
                        instrumentKey.SingleReadStrings[key] = "TSHPID.out?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        // The TEVPID block registers previn, setpt, p, i, d and out, and has no
                        // gain queries.
                        key = G1PKey.TEVPIDPREVIN.ToString();
                        instrumentKey.SingleReadStrings[key] = "TEVPID.previn?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Temperature;
                        instrumentKey.SingleReadUnits[key] = UnitE.TemperatureInCelsius;

                        key = G1PKey.TEVPIDSETPT.ToString();
                        instrumentKey.SingleReadStrings[key] = "TEVPID.setpt?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Temperature;
                        instrumentKey.SingleReadUnits[key] = UnitE.TemperatureInCelsius;

                        key = G1PKey.TEVPIDP.ToString();
                        instrumentKey.SingleReadStrings[key] = "TEVPID.p?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.TEVPIDI.ToString();
                        instrumentKey.SingleReadStrings[key] = "TEVPID.i?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.TEVPIDD.ToString();
                        instrumentKey.SingleReadStrings[key] = "TEVPID.d?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;
                        
                        key = G1PKey.TEVPIDOUT.ToString();
                        instrumentKey.SingleReadStrings[key] = "TEVPID.out?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;
                        
                        // TPPID details. Its run flag TPPIDRun is in the base set, while these
                        // terms only appear with diagnostics on.
                        key = G1PKey.TPPIDPREVIN.ToString();
                        instrumentKey.SingleReadStrings[key] = "TPPID.previn?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Temperature;
                        instrumentKey.SingleReadUnits[key] = UnitE.TemperatureInCelsius;

                        key = G1PKey.TPPIDSETPT.ToString();
                        instrumentKey.SingleReadStrings[key] = "TPPID.setpt?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Temperature;
                        instrumentKey.SingleReadUnits[key] = UnitE.TemperatureInCelsius;

                        key = G1PKey.TPPIDP.ToString();
                        instrumentKey.SingleReadStrings[key] = "TPPID.p?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.TPPIDI.ToString();
                        instrumentKey.SingleReadStrings[key] = "TPPID.i?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.TPPIDD.ToString();
                        instrumentKey.SingleReadStrings[key] = "TPPID.d?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.TPPIDOUT.ToString();
                        instrumentKey.SingleReadStrings[key] = "TPPID.out?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        // TTPID's previn and setpt carry the dimensionless category and unit, not
                        // Celsius.
                        key = G1PKey.TTPIDPREVIN.ToString();
                        instrumentKey.SingleReadStrings[key] = "TTPID.previn?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.TTPIDSETPT.ToString();
                        instrumentKey.SingleReadStrings[key] = "TTPID.setpt?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.TTPIDP.ToString();
                        instrumentKey.SingleReadStrings[key] = "TTPID.p?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.TTPIDI.ToString();
                        instrumentKey.SingleReadStrings[key] = "TTPID.i?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.TTPIDD.ToString();
                        instrumentKey.SingleReadStrings[key] = "TTPID.d?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.TTPIDOUT.ToString();
                        instrumentKey.SingleReadStrings[key] = "TTPID.out?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        // Pspid gain query. Keys in this group use mixed-case member names such as
                        // PspidGain, which keeps them distinct from the upper-case PSPID keys
                        // above.
                        key = G1PKey.PspidGain.ToString();
                        instrumentKey.SingleReadStrings[key] = "Pspidgain?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.PspidKp.ToString();
                        instrumentKey.SingleReadStrings[key] = "Pspid.kp?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.PspidKi.ToString();
                        instrumentKey.SingleReadStrings[key] = "Pspid.ki?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.PspidKd.ToString();
                        instrumentKey.SingleReadStrings[key] = "Pspid.kd?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        // PspidP and PSPIDP are different enum members, so their key strings
                        // differ and both entries are kept.
                        key = G1PKey.PspidP.ToString();
                        instrumentKey.SingleReadStrings[key] = "Pspid.p?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.PspidI.ToString();
                        instrumentKey.SingleReadStrings[key] = "Pspid.i?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.PspidD.ToString();
                        instrumentKey.SingleReadStrings[key] = "Pspid.d?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.PspidOut.ToString();
                        instrumentKey.SingleReadStrings[key] = "Pspid.out?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        // Four indexed entries, a0 to a3, for the Ev prefix. All four are
                        // dimensionless. The fv prefix repeats the same four-entry pattern at the
                        // end.
                        key = G1PKey.EvA0.ToString();
                        instrumentKey.SingleReadStrings[key] = "Ev.a0?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.EvA1.ToString();
                        instrumentKey.SingleReadStrings[key] = "Ev.a1?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.EvA2.ToString();
                        instrumentKey.SingleReadStrings[key] = "Ev.a2?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.EvA3.ToString();
                        instrumentKey.SingleReadStrings[key] = "Ev.a3?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        // Fpid gain query. The fpid gain and term group follows, mirroring the
                        // Pspid group above.
                        key = G1PKey.FpidGain.ToString();
                        instrumentKey.SingleReadStrings[key] = "Fpidgain?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        // fpid gain queries kp, ki and kd, registered under lower-case-prefixed
                        // keys.
                        key = G1PKey.fpidKp.ToString();
                        instrumentKey.SingleReadStrings[key] = "fpid.kp?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.fpidKi.ToString();
                        instrumentKey.SingleReadStrings[key] = "fpid.ki?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.fpidKd.ToString();
                        instrumentKey.SingleReadStrings[key] = "fpid.kd?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        // Same query text as the FLOWPIDP entry above, stored under a different
                        // key.
                        key = G1PKey.fpidP.ToString();
                        instrumentKey.SingleReadStrings[key] = "fpid.p?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.fpidI.ToString();
                        instrumentKey.SingleReadStrings[key] = "fpid.i?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.fpidD.ToString();
                        instrumentKey.SingleReadStrings[key] = "fpid.d?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.fpidOut.ToString();
                        instrumentKey.SingleReadStrings[key] = "fpid.out?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        // Last diagnostic group: the fv.a0 to fv.a3 entries, matching the Ev
                        // coefficient pattern above.
                        key = G1PKey.fvA0.ToString();
                        instrumentKey.SingleReadStrings[key] = "fv.a0?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.fvA1.ToString();
                        instrumentKey.SingleReadStrings[key] = "fv.a1?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.fvA2.ToString();
                        instrumentKey.SingleReadStrings[key] = "fv.a2?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;

                        key = G1PKey.fvA3.ToString();
                        instrumentKey.SingleReadStrings[key] = "fv.a3?";
                        instrumentKey.SingleReadTypes[key] = CategoryE.Dimensionless;
                        instrumentKey.SingleReadUnits[key] = UnitE.DimensionlessWithNoFactor;
                    }
                }

                // The single configured object is wrapped in a list to match GetIC's return type.
                // With diagnostics off it holds the base channels only, and with them on it holds
                // both sets.
                return new List<InstrumentCommunication> { instrumentKey };
            }
        }
    }
}
