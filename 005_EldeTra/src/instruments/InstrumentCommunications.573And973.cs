/*
 * Builds the serial communication setup for three related dew point mirror variants, each a
 * private nested class deriving from InstrumentBase. Each GetIC creates one SerialCommunication
 * tagged with the class's Key and sets the port settings. It then sets the request strings and
 * expected replies used to detect and identify the device. Last come the named read channels; each
 * is one label used as the key into parallel maps for query text, category and unit. Extra
 * channels are added only when settings in Controller.Instance.FeatureSet ask for them at the
 * moment GetIC runs. Each call returns a new one-element list.
 */
using EldeTra.Core;
using DRASATIX.WPF.Tools.Physics;
using System.Windows;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Controls;
using System.Windows.Input;
using static EldeTra.instruments.InstrumentCommunications;


namespace EldeTra.instruments
{
    public partial class InstrumentCommunications
    {
        /// <summary>
        /// Variant whose Key and IdnConfirm overrides, declared at the end of the class, feed the
        /// SerialCommunication built in GetIC.
        /// </summary>
        private class Instrument573 : InstrumentBase
        {
            /// <summary>
            /// Creates a new SerialCommunication on every call, so edits to a returned object do
            /// not reach later calls. Setup runs in a fixed order: connection and identification
            /// settings, then base channels, then the extended channels if the feature check
            /// passes. The result is a list holding exactly that one object.
            /// </summary>
            internal override List<InstrumentCommunication> GetIC()
            {
                // Key is the overridden auto-property, whose initializer has already run when any
                // method is called, so the communication is tagged with this class's key value.
                var ic = new SerialCommunication(Key);
                ic.IsEnabled = true;
                // AutoDiscover, baud rate and both timeouts have the same values in all three
                // variants, so a change here usually belongs in the other two classes as well.
                ic.AutoDiscover = 1;
                ic.BaudRate = 9600;
                ic.WriteTimeOut = 100;
                ic.ReadTimeOut = 100;
                // The connect request and the serial number request are the same text, "sn?".
                ic.ConnectRequest = "sn?";
                ic.SnRequest = "sn?";
                ic.SnConfirmRegex = "";
                // Adds to the IdnRequests collection rather than assigning it, unlike the
                // single-string requests around it.
                ic.IdnRequests.Add("idn?");
                ic.IdRequest = "id?";
                ic.IdConfirmRegex = "";
                // Both directions use carriage return plus line feed. None of the query strings
                // below carry their own line ending.
                ic.TerminatorSend = "\r\n";
                ic.TerminatorReceive = "\r\n";
                ic.VersionRequest = "version?";
                ic.IdnConfirmRegex = "";
                // Copies this class's IdnConfirm value ("573") onto the communication, so the
                // expected identity text lives in the property at the end of the class; changing
                // it there changes it here too.
                ic.IdnConfirm = this.IdnConfirm;
                // Label and Company are display text; only Label differs between the variants.
                ic.Label = "573 Dew Point Mirror";
                ic.Company = "DRASATIX";


                // A channel is defined by one label used as the key into SingleReadStrings (query
                // sent), SingleReadTypes (category) and SingleReadUnits (unit). The entries are
                // linked only by that label, so it must be spelled identically in every map of its
                // block. lbl is reused, so each block reassigns it before its first map write.
                // Every channel in this file pairs a unit whose name begins with its category's
                // name, e.g. TemperatureInCelsius with Temperature and DimensionlessInOhms with
                // Dimensionless.
                var lbl = "FrostPoint";
                ic.SingleReadStrings[lbl] = "fp?";
                ic.SingleReadTypes          [lbl] = Physics.CategoryE.Temperature;
                ic.SingleReadUnits          [lbl] = Physics.UnitE.TemperatureInCelsius;
                // FrostPoint is the only channel in this class given an entry in
                // SingleReadIsHighlighted; other channels get none.
                ic.SingleReadIsHighlighted  [lbl] = true;

                // Same category and unit as FrostPoint, but its own query, "dp?".
                lbl = "DewPoint";
                ic.SingleReadStrings[lbl] = "dp?";
                ic.SingleReadTypes[lbl] = Physics.CategoryE.Temperature;
                ic.SingleReadUnits[lbl] = Physics.UnitE.TemperatureInCelsius;

                // First non-temperature channel: Pressure category in hectopascals.
                lbl = "HeadPressure";
                ic.SingleReadStrings[lbl] = "p?";
                ic.SingleReadTypes  [lbl] = Physics.CategoryE.Pressure;
                ic.SingleReadUnits  [lbl] = Physics.UnitE.PressureInHectoPascal;

                lbl = "MirrorTemp";
                ic.SingleReadStrings[lbl] = "tm?";
                ic.SingleReadTypes[lbl] = Physics.CategoryE.Temperature;
                ic.SingleReadUnits[lbl] = Physics.UnitE.TemperatureInCelsius;

                // Resistance readings use the Dimensionless category with the ohms unit, as
                // ExternalOhms does below.
                lbl = "MirrorOhms";
                ic.SingleReadStrings[lbl] = "om?";
                ic.SingleReadTypes[lbl] = Physics.CategoryE.Dimensionless;
                ic.SingleReadUnits[lbl] = Physics.UnitE.DimensionlessInOhms;

                lbl = "ExternalTemp";
                ic.SingleReadStrings[lbl] = "tx?";
                ic.SingleReadTypes  [lbl] = Physics.CategoryE.Temperature;
                ic.SingleReadUnits  [lbl] = Physics.UnitE.TemperatureInCelsius;

                lbl = "ExternalOhms";
                ic.SingleReadStrings[lbl] = "ox?";
                ic.SingleReadTypes[lbl] = Physics.CategoryE.Dimensionless;
                ic.SingleReadUnits[lbl] = Physics.UnitE.DimensionlessInOhms;

                // Flow is read in liters per minute.
                lbl = "Flow";
                ic.SingleReadStrings[lbl] = "flow?";
                ic.SingleReadTypes  [lbl] = Physics.CategoryE.Flow;
                ic.SingleReadUnits  [lbl] = Physics.UnitE.FlowInLitersPerMinute;

                // RH and RHw differ only by the trailing letter of the label and query, and both
                // report percent. Query strings are kept exactly as written, mixed case included.
                lbl = "RH";
                ic.SingleReadStrings[lbl] = "RH?";
                ic.SingleReadTypes[lbl] = Physics.CategoryE.Dimensionless;
                ic.SingleReadUnits[lbl] = Physics.UnitE.DimensionlessInPercent;

                lbl = "RHw";
                ic.SingleReadStrings[lbl] = "RHw?";
                ic.SingleReadTypes[lbl] = Physics.CategoryE.Dimensionless;
                ic.SingleReadUnits[lbl] = Physics.UnitE.DimensionlessInPercent;

                // Reported under Dimensionless with the ppm unit.
                lbl = "PPMv";
                ic.SingleReadStrings[lbl] = "ppmv?";
                ic.SingleReadTypes[lbl] = Physics.CategoryE.Dimensionless;
                ic.SingleReadUnits[lbl] = Physics.UnitE.DimensionlessInPPM;

                lbl = "HeadTemp";
                ic.SingleReadStrings[lbl] = "th?";
                ic.SingleReadTypes[lbl] = Physics.CategoryE.Temperature;
                ic.SingleReadUnits[lbl] = Physics.UnitE.TemperatureInCelsius;

                // Label and query do not match here: "ldrpid.currentX?" is sent, and the reply is
                // filed under Voltage in volts.
                lbl = "Photodiode";
                ic.SingleReadStrings[lbl] = "ldrpid.currentX?";
                ic.SingleReadTypes[lbl] = Physics.CategoryE.Voltage;
                ic.SingleReadUnits[lbl] = Physics.UnitE.VoltageInVolts;

                lbl = "Lampvoltage";
                ic.SingleReadStrings[lbl] = "lampvoltage?";
                ic.SingleReadTypes[lbl] = Physics.CategoryE.Voltage;
                ic.SingleReadUnits[lbl] = Physics.UnitE.VoltageInVolts;

                // Temp1 is a base channel in this class, while Temp2 and Temp3 only appear in the
                // extended block.
                lbl = "Temp1";
                ic.SingleReadStrings[lbl] = "Temp1?";
                ic.SingleReadTypes[lbl] = Physics.CategoryE.Temperature;
                ic.SingleReadUnits[lbl] = Physics.UnitE.TemperatureInCelsius;

                // Read in amperes via the lower-case "pelti?"; the 973L class sends "PELTI?" under
                // the label Peltier with no unit factor.
                lbl = "PeltierCurrent";
                ic.SingleReadStrings[lbl] = "pelti?";
                ic.SingleReadTypes[lbl] = Physics.CategoryE.Current;
                ic.SingleReadUnits[lbl] = Physics.UnitE.CurrentInAmperes;

                // Stable carries no physical unit. DimensionlessWithNoFactor is used for it and
                // for every extended channel of this class except Temp2 and Temp3.
                lbl = "Stable";
                ic.SingleReadStrings[lbl] = "stable?";
                ic.SingleReadTypes[lbl] = Physics.CategoryE.Dimensionless;
                ic.SingleReadUnits[lbl] = Physics.UnitE.DimensionlessWithNoFactor;




                /*############## extended mode ##############*/
                if (
                    Controller.Instance.FeatureSet.EqualsInstrumentOption(ic.Key.ToString(), OptionKeyE.ShowLdrChannels,              true) ||
                    Controller.Instance.FeatureSet.DebugSettings.InternalFeatures.ShowAdditionalChannels
                    ) {

                    // Reached when the per-instrument option ShowLdrChannels equals true for this
                    // instrument, looked up by ic.Key as text, or when the internal debug flag
                    // ShowAdditionalChannels is on. Either one alone is enough. The check runs
                    // once per GetIC call, so a communication already built keeps the channel set
                    // it got.
                    lbl = "LDRPID.setPt";
                    ic.SingleReadStrings[lbl] = "LDRPID.setPt?";
                    ic.SingleReadTypes  [lbl] = Physics.CategoryE.Dimensionless;
                    ic.SingleReadUnits  [lbl] = Physics.UnitE.DimensionlessWithNoFactor;

                    // In the LDRPID blocks the label equals the query without its question mark,
                    // e.g. "LDRPID.P" sends "LDRPID.P?".
                    lbl = "LDRPID.P";
                    ic.SingleReadStrings[lbl] = "LDRPID.P?";
                    ic.SingleReadTypes  [lbl] = Physics.CategoryE.Dimensionless;
                    ic.SingleReadUnits  [lbl] = Physics.UnitE.DimensionlessWithNoFactor;

                    lbl = "LDRPID.I";
                    ic.SingleReadStrings[lbl] = "LDRPID.I?";
                    ic.SingleReadTypes  [lbl] = Physics.CategoryE.Dimensionless;
                    ic.SingleReadUnits  [lbl] = Physics.UnitE.DimensionlessWithNoFactor;

                    lbl = "LDRPID.D";
                    ic.SingleReadStrings[lbl] = "LDRPID.D?";
                    ic.SingleReadTypes  [lbl] = Physics.CategoryE.Dimensionless;
                    ic.SingleReadUnits  [lbl] = Physics.UnitE.DimensionlessWithNoFactor;

                    // The out entries come before the combined output and the gain entries; the
                    // order of blocks is the order the maps are filled.
                    lbl = "LDRPID.outP";
                    ic.SingleReadStrings[lbl] = "LDRPID.outP?";
                    ic.SingleReadTypes  [lbl] = Physics.CategoryE.Dimensionless;
                    ic.SingleReadUnits  [lbl] = Physics.UnitE.DimensionlessWithNoFactor;

                    lbl = "LDRPID.outI";
                    ic.SingleReadStrings[lbl] = "LDRPID.outI?";
                    ic.SingleReadTypes[lbl] = Physics.CategoryE.Dimensionless;
                    ic.SingleReadUnits[lbl] = Physics.UnitE.DimensionlessWithNoFactor;

                    lbl = "LDRPID.outD";
                    ic.SingleReadStrings[lbl] = "LDRPID.outD?";
                    ic.SingleReadTypes  [lbl] = Physics.CategoryE.Dimensionless;
                    ic.SingleReadUnits  [lbl] = Physics.UnitE.DimensionlessWithNoFactor;

                    lbl = "LDRPID.output";
                    ic.SingleReadStrings[lbl] = "LDRPID.output?";
                    ic.SingleReadTypes  [lbl] = Physics.CategoryE.Dimensionless;
                    ic.SingleReadUnits  [lbl] = Physics.UnitE.DimensionlessWithNoFactor;

                    lbl = "LDRPID.gainP";
                    ic.SingleReadStrings[lbl] = "LDRPID.gainP?";
                    ic.SingleReadTypes[lbl] = Physics.CategoryE.Dimensionless;
                    ic.SingleReadUnits[lbl] = Physics.UnitE.DimensionlessWithNoFactor;

                    lbl = "LDRPID.gainI";
                    ic.SingleReadStrings[lbl] = "LDRPID.gainI?";
                    ic.SingleReadTypes  [lbl] = Physics.CategoryE.Dimensionless;
                    ic.SingleReadUnits  [lbl] = Physics.UnitE.DimensionlessWithNoFactor;

                    lbl = "LDRPID.gainD";
                    ic.SingleReadStrings[lbl] = "LDRPID.gainD?";
                    ic.SingleReadTypes  [lbl] = Physics.CategoryE.Dimensionless;
                    ic.SingleReadUnits  [lbl] = Physics.UnitE.DimensionlessWithNoFactor;

                    // Label and query differ here: "MirrorTempPidOutput" sends
                    // "MirrorTempPid.output?", so a label cannot be derived from its query in
                    // general.
                    lbl = "MirrorTempPidOutput";
                    ic.SingleReadStrings[lbl] = "MirrorTempPid.output?";
                    ic.SingleReadTypes  [lbl] = Physics.CategoryE.Dimensionless;
                    ic.SingleReadUnits  [lbl] = Physics.UnitE.DimensionlessWithNoFactor;

                    // Read as a plain number with no unit factor.
                    lbl = "Contamination";
                    ic.SingleReadStrings[lbl] = "contamination?";
                    ic.SingleReadTypes  [lbl] = Physics.CategoryE.Dimensionless;
                    ic.SingleReadUnits  [lbl] = Physics.UnitE.DimensionlessWithNoFactor;


                    // Temp2 and Temp3 are the only extended channels with a physical category,
                    // reported in Celsius like Temp1.
                    lbl = "Temp2";
                    ic.SingleReadStrings[lbl] = "Temp2?";
                    ic.SingleReadTypes  [lbl] = Physics.CategoryE.Temperature;
                    ic.SingleReadUnits  [lbl] = Physics.UnitE.TemperatureInCelsius;

                    lbl = "Temp3";
                    ic.SingleReadStrings[lbl] = "Temp3?";
                    ic.SingleReadTypes[lbl] = Physics.CategoryE.Temperature;
                    ic.SingleReadUnits[lbl] = Physics.UnitE.TemperatureInCelsius;

                    // The fast cooling entries are read as unitless numbers, whatever their names
                    // suggest.
                    lbl = "FastCoolingTarget";
                    ic.SingleReadStrings[lbl] = "FastCoolingTarget?";
                    ic.SingleReadTypes[lbl] = Physics.CategoryE.Dimensionless;
                    ic.SingleReadUnits[lbl] = Physics.UnitE.DimensionlessWithNoFactor;

                    lbl = "AllowFastCooling";
                    ic.SingleReadStrings[lbl] = "AllowFastCooling?";
                    ic.SingleReadTypes[lbl] = Physics.CategoryE.Dimensionless;
                    ic.SingleReadUnits[lbl] = Physics.UnitE.DimensionlessWithNoFactor;

                    lbl = "FastCoolingWaitTime";
                    ic.SingleReadStrings[lbl] = "FastCoolingWaitTime?";
                    ic.SingleReadTypes[lbl] = Physics.CategoryE.Dimensionless;
                    ic.SingleReadUnits[lbl] = Physics.UnitE.DimensionlessWithNoFactor;

                    // The Stability entries send dotted, lower-camel queries that differ from
                    // their labels, e.g. StabilityAvgAbsVal sends "Stability.avgAbsVal?".
                    lbl = "StabilityValue";
                    ic.SingleReadStrings[lbl] = "Stability.val?";
                    ic.SingleReadTypes[lbl] = Physics.CategoryE.Dimensionless;
                    ic.SingleReadUnits[lbl] = Physics.UnitE.DimensionlessWithNoFactor;

                    lbl = "StabilityAvgValue";
                    ic.SingleReadStrings[lbl] = "Stability.avgVal?";
                    ic.SingleReadTypes[lbl] = Physics.CategoryE.Dimensionless;
                    ic.SingleReadUnits[lbl] = Physics.UnitE.DimensionlessWithNoFactor;

                    lbl = "StabilityAvgAbsVal";
                    ic.SingleReadStrings[lbl] = "Stability.avgAbsVal?";
                    ic.SingleReadTypes[lbl] = Physics.CategoryE.Dimensionless;
                    ic.SingleReadUnits[lbl] = Physics.UnitE.DimensionlessWithNoFactor;
                }


                // Wraps the single communication in a new list, one entry per call.
                var list = new List<InstrumentCommunication>();
                list.Add(ic);
                return list;
            }
            /// <summary>
            /// Auto-properties with initializers hold these values from construction. The protected
            /// setter lets only this class or a derived one reassign them.
            /// </summary>
            public override KeyE Key { get; protected set; } = KeyE.DRASATIX573;
            /// <summary>
            /// Expected identity text, copied into ic.IdnConfirm during GetIC.
            /// </summary>
            public override string IdnConfirm { get; protected set; } = "573";
        }
        
        /// <summary>
        /// Variant with the same connection setup as the 573 class but a smaller channel set. It
        /// adds VaporPressure, and its extended channels depend on the debug flag alone.
        /// </summary>
        private class Instrument973 : InstrumentBase
        {
            /// <summary>
            /// Same structure as the 573 GetIC: one new SerialCommunication, base channels,
            /// optional extended channels, and a one-element list. Temp1 and PeltierCurrent are not
            /// among its base channels.
            /// </summary>
            internal override List<InstrumentCommunication> GetIC()
            {
                // Tagged with this class's Key, which is read from its initializer.
                var ic = new SerialCommunication(Key);
                ic.IsEnabled = true;
                ic.AutoDiscover = 1;
                ic.BaudRate = 9600;
                ic.WriteTimeOut = 100;
                ic.ReadTimeOut = 100;
                // Connection and serial number requests are the same text, as in the 573 class.
                ic.ConnectRequest = "sn?";
                ic.SnRequest = "sn?";
                ic.SnConfirmRegex = "";
                ic.IdnRequests.Add("idn?");
                ic.IdRequest = "id?";
                ic.IdConfirmRegex = "";
                ic.TerminatorSend = "\r\n";
                ic.TerminatorReceive = "\r\n";
                ic.VersionRequest = "version?";
                ic.IdnConfirmRegex = "";
                // Copies "973", the value of this class's IdnConfirm. The 973L class uses the same
                // text as its IdnGroup.
                ic.IdnConfirm = this.IdnConfirm;
                // Only the display label differs from the 573 setup block.
                ic.Label = "973 Dew Point Mirror";
                ic.Company = "DRASATIX";


                // Channels follow the label-keyed pattern described for the 573 class; FrostPoint
                // is again the only highlighted one.
                var lbl = "FrostPoint";
                ic.SingleReadStrings[lbl] = "fp?";
                ic.SingleReadTypes  [lbl] = Physics.CategoryE.Temperature;
                ic.SingleReadUnits  [lbl] = Physics.UnitE.TemperatureInCelsius;
                ic.SingleReadIsHighlighted  [lbl] = true;

                lbl = "DewPoint";
                ic.SingleReadStrings[lbl] = "dp?";
                ic.SingleReadTypes[lbl] = Physics.CategoryE.Temperature;
                ic.SingleReadUnits[lbl] = Physics.UnitE.TemperatureInCelsius;

                lbl = "HeadPressure";
                ic.SingleReadStrings[lbl] = "p?";
                ic.SingleReadTypes  [lbl] = Physics.CategoryE.Pressure;
                ic.SingleReadUnits  [lbl] = Physics.UnitE.PressureInHectoPascal;

                lbl = "MirrorTemp";
                ic.SingleReadStrings[lbl] = "tm?";
                ic.SingleReadTypes[lbl] = Physics.CategoryE.Temperature;
                ic.SingleReadUnits[lbl] = Physics.UnitE.TemperatureInCelsius;

                lbl = "MirrorOhms";
                ic.SingleReadStrings[lbl] = "om?";
                ic.SingleReadTypes[lbl] = Physics.CategoryE.Dimensionless;
                ic.SingleReadUnits[lbl] = Physics.UnitE.DimensionlessInOhms;

                lbl = "ExternalTemp";
                ic.SingleReadStrings[lbl] = "tx?";
                ic.SingleReadTypes  [lbl] = Physics.CategoryE.Temperature;
                ic.SingleReadUnits  [lbl] = Physics.UnitE.TemperatureInCelsius;

                lbl = "ExternalOhms";
                ic.SingleReadStrings[lbl] = "ox?";
                ic.SingleReadTypes[lbl] = Physics.CategoryE.Dimensionless;
                ic.SingleReadUnits[lbl] = Physics.UnitE.DimensionlessInOhms;

                lbl = "Flow";
                ic.SingleReadStrings[lbl] = "flow?";
                ic.SingleReadTypes  [lbl] = Physics.CategoryE.Flow;
                ic.SingleReadUnits  [lbl] = Physics.UnitE.FlowInLitersPerMinute;

                lbl = "RH";
                ic.SingleReadStrings[lbl] = "RH?";
                ic.SingleReadTypes[lbl] = Physics.CategoryE.Dimensionless;
                ic.SingleReadUnits[lbl] = Physics.UnitE.DimensionlessInPercent;

                lbl = "RHw";
                ic.SingleReadStrings[lbl] = "RHw?";
                ic.SingleReadTypes[lbl] = Physics.CategoryE.Dimensionless;
                ic.SingleReadUnits[lbl] = Physics.UnitE.DimensionlessInPercent;

                lbl = "PPMv";
                ic.SingleReadStrings[lbl] = "ppmv?";
                ic.SingleReadTypes[lbl] = Physics.CategoryE.Dimensionless;
                ic.SingleReadUnits[lbl] = Physics.UnitE.DimensionlessInPPM;

                lbl = "HeadTemp";
                ic.SingleReadStrings[lbl] = "th?";
                ic.SingleReadTypes[lbl] = Physics.CategoryE.Temperature;
                ic.SingleReadUnits[lbl] = Physics.UnitE.TemperatureInCelsius;

                // Sends "ldrpid.currentX?" and files the reply under Voltage in volts, as in the
                // 573 class.
                lbl = "Photodiode";
                ic.SingleReadStrings[lbl] = "ldrpid.currentX?";
                ic.SingleReadTypes[lbl] = Physics.CategoryE.Voltage;
                ic.SingleReadUnits[lbl] = Physics.UnitE.VoltageInVolts;

                lbl = "Lampvoltage";
                ic.SingleReadStrings[lbl] = "lampvoltage?";
                ic.SingleReadTypes[lbl] = Physics.CategoryE.Voltage;
                ic.SingleReadUnits[lbl] = Physics.UnitE.VoltageInVolts;

                // Unitless, like the extended PID entries below.
                lbl = "Stable";
                ic.SingleReadStrings[lbl] = "stable?";
                ic.SingleReadTypes[lbl] = Physics.CategoryE.Dimensionless;
                ic.SingleReadUnits[lbl] = Physics.UnitE.DimensionlessWithNoFactor;


                // Present here and in the 973L class but not in the 573 class; reported in
                // hectopascals like HeadPressure.
                lbl = "VaporPressure";
                ic.SingleReadStrings[lbl] = "vp?";
                ic.SingleReadTypes[lbl] = Physics.CategoryE.Pressure;
                ic.SingleReadUnits[lbl] = Physics.UnitE.PressureInHectoPascal;




                /*############## extended mode ##############*/
                if (
                    Controller.Instance.FeatureSet.DebugSettings.InternalFeatures.ShowAdditionalChannels
                    ) {
                    // This block depends only on ShowAdditionalChannels. No per-instrument
                    // ShowLdrChannels check exists here, so these two PID outputs appear only with
                    // the debug flag on.
                    lbl = "LDRPID.output";
                    ic.SingleReadStrings[lbl] = "LDRPID.output?";
                    ic.SingleReadTypes  [lbl] = Physics.CategoryE.Dimensionless;
                    ic.SingleReadUnits  [lbl] = Physics.UnitE.DimensionlessWithNoFactor;

                    // Query and label differ, as in the 573 class.
                    lbl = "MirrorTempPidOutput";
                    ic.SingleReadStrings[lbl] = "MirrorTempPid.output?";
                    ic.SingleReadTypes  [lbl] = Physics.CategoryE.Dimensionless;
                    ic.SingleReadUnits  [lbl] = Physics.UnitE.DimensionlessWithNoFactor;
                }


                // Single communication returned in a new list.
                var list = new List<InstrumentCommunication>();
                list.Add(ic);
                return list;
            }
            /// <summary>
            /// Key tags the communication built in GetIC. IdnConfirm "973" is the expected identity
            /// text, and the 973L class reuses it as its IdnGroup.
            /// </summary>
            public override KeyE Key { get; protected set; } = KeyE.DRASATIX973;
            public override string IdnConfirm { get; protected set; } = "973";
        }
        
        /// <summary>
        /// Variant identified in two steps: it shares the IdnGroup text with the 973 class and is
        /// then told apart by a second-level request.
        /// </summary>
        private class Instrument973L : InstrumentBase
        {
            /// <summary>
            /// Differs from the other two mainly in detection. It sets IdnGroup and a second-level
            /// request and reply, and a non-empty IdConfirmRegex. Its base channel order differs,
            /// and its extended block adds display-module channels.
            /// </summary>
            internal override List<InstrumentCommunication> GetIC()
            {
                // Tagged with this class's Key, which is read from its initializer.
                var ic = new SerialCommunication(Key);
                ic.IsEnabled = true;
                ic.AutoDiscover = 1;
                ic.BaudRate = 9600;
                ic.WriteTimeOut = 100;
                ic.ReadTimeOut = 100;
                ic.ConnectRequest = "sn?";
                // Same text as Instrument973's IdnConfirm, while this class's own IdnConfirm,
                // copied three lines below, is "DPM 973L".
                ic.IdnGroup = "973";
                ic.IdnRequests.Add("");
                ic.IdnConfirmRegex = "";
                ic.IdnConfirm = this.IdnConfirm;
                // Second-level detection sends "id?" and expects "DPM 973L". That literal is also
                // this class's IdnConfirm and IdConfirmRegex, so renaming the model text means
                // editing the property and both literals.
                ic.Detection2ndLevelRequest = "id?";
                ic.Detection2ndLevelConfirmRegex = "";
                ic.Detection2ndLevelConfirm = "DPM 973L";
                ic.SnRequest = "sn?";
                ic.SnConfirmRegex = "";
                ic.IdRequest = "id?";
                // Unlike in the other two classes, IdConfirmRegex here holds the model text
                // instead of being empty.
                ic.IdConfirmRegex = "DPM 973L";
                ic.TerminatorSend = "\r\n";
                ic.TerminatorReceive = "\r\n";
                ic.VersionRequest = "version?";
                // Only display text; detection relies on the settings above.
                ic.Label = "973L Dew Point Mirror";
                ic.Company = "DRASATIX";


                // FrostPoint is again the only channel marked highlighted.
                var lbl = "FrostPoint";
                ic.SingleReadStrings[lbl] = "fp?";
                ic.SingleReadTypes  [lbl] = Physics.CategoryE.Temperature;
                ic.SingleReadUnits  [lbl] = Physics.UnitE.TemperatureInCelsius;
                ic.SingleReadIsHighlighted  [lbl] = true;

                lbl = "DewPoint";
                ic.SingleReadStrings[lbl] = "dp?";
                ic.SingleReadTypes[lbl] = Physics.CategoryE.Temperature;
                ic.SingleReadUnits[lbl] = Physics.UnitE.TemperatureInCelsius;

                lbl = "MirrorTemp";
                ic.SingleReadStrings[lbl] = "tm?";
                ic.SingleReadTypes[lbl] = Physics.CategoryE.Temperature;
                ic.SingleReadUnits[lbl] = Physics.UnitE.TemperatureInCelsius;

                //973 - driven front panel display module
                lbl = "PC Temperature";
                // Placed among the base channels, unlike the other display-module temperatures,
                // which are only in the extended block.
                ic.SingleReadStrings[lbl] = "TP?";
                ic.SingleReadTypes[lbl] = Physics.CategoryE.Temperature;
                ic.SingleReadUnits[lbl] = Physics.UnitE.TemperatureInCelsius;
                
                // Same channels as the 973 class from here on, listed in a different order.
                lbl = "HeadTemp";
                ic.SingleReadStrings[lbl] = "th?";
                ic.SingleReadTypes[lbl] = Physics.CategoryE.Temperature;
                ic.SingleReadUnits[lbl] = Physics.UnitE.TemperatureInCelsius;

                lbl = "ExternalTemp";
                ic.SingleReadStrings[lbl] = "tx?";
                ic.SingleReadTypes  [lbl] = Physics.CategoryE.Temperature;
                ic.SingleReadUnits  [lbl] = Physics.UnitE.TemperatureInCelsius;

                lbl = "HeadPressure";
                ic.SingleReadStrings[lbl] = "p?";
                ic.SingleReadTypes  [lbl] = Physics.CategoryE.Pressure;
                ic.SingleReadUnits  [lbl] = Physics.UnitE.PressureInHectoPascal;

                // Hectopascals, as in the 973 class.
                lbl = "VaporPressure";
                ic.SingleReadStrings[lbl] = "vp?";
                ic.SingleReadTypes[lbl] = Physics.CategoryE.Pressure;
                ic.SingleReadUnits[lbl] = Physics.UnitE.PressureInHectoPascal;

                lbl = "Flow";
                ic.SingleReadStrings[lbl] = "flow?";
                ic.SingleReadTypes  [lbl] = Physics.CategoryE.Flow;
                ic.SingleReadUnits  [lbl] = Physics.UnitE.FlowInLitersPerMinute;

                lbl = "RH";
                ic.SingleReadStrings[lbl] = "RH?";
                ic.SingleReadTypes[lbl] = Physics.CategoryE.Dimensionless;
                ic.SingleReadUnits[lbl] = Physics.UnitE.DimensionlessInPercent;

                lbl = "RHw";
                ic.SingleReadStrings[lbl] = "RHw?";
                ic.SingleReadTypes[lbl] = Physics.CategoryE.Dimensionless;
                ic.SingleReadUnits[lbl] = Physics.UnitE.DimensionlessInPercent;

                lbl = "PPMv";
                ic.SingleReadStrings[lbl] = "ppmv?";
                ic.SingleReadTypes[lbl] = Physics.CategoryE.Dimensionless;
                ic.SingleReadUnits[lbl] = Physics.UnitE.DimensionlessInPPM;

                // Sends "ldrpid.currentX?" and files the reply under volts, as in the other
                // classes.
                lbl = "Photodiode";
                ic.SingleReadStrings[lbl] = "ldrpid.currentX?";
                ic.SingleReadTypes[lbl] = Physics.CategoryE.Voltage;
                ic.SingleReadUnits[lbl] = Physics.UnitE.VoltageInVolts;

                lbl = "Lampvoltage";
                ic.SingleReadStrings[lbl] = "lampvoltage?";
                ic.SingleReadTypes[lbl] = Physics.CategoryE.Voltage;
                ic.SingleReadUnits[lbl] = Physics.UnitE.VoltageInVolts;

                lbl = "MirrorOhms";
                ic.SingleReadStrings[lbl] = "om?";
                ic.SingleReadTypes[lbl] = Physics.CategoryE.Dimensionless;
                ic.SingleReadUnits[lbl] = Physics.UnitE.DimensionlessInOhms;

                lbl = "ExternalOhms";
                ic.SingleReadStrings[lbl] = "ox?";
                ic.SingleReadTypes[lbl] = Physics.CategoryE.Dimensionless;
                ic.SingleReadUnits[lbl] = Physics.UnitE.DimensionlessInOhms;

                // Last base channel; unitless.
                lbl = "Stable";
                ic.SingleReadStrings[lbl] = "stable?";
                ic.SingleReadTypes[lbl] = Physics.CategoryE.Dimensionless;
                ic.SingleReadUnits[lbl] = Physics.UnitE.DimensionlessWithNoFactor;







                /*############## extended mode ##############*/
                if (
                    Controller.Instance.FeatureSet.DebugSettings.InternalFeatures.ShowAdditionalChannels
                    ) {
                    // Like the 973 class, this block depends only on the debug flag
                    // ShowAdditionalChannels.
                    lbl = "LDRPID.output";
                    ic.SingleReadStrings[lbl] = "LDRPID.output?";
                    ic.SingleReadTypes  [lbl] = Physics.CategoryE.Dimensionless;
                    ic.SingleReadUnits  [lbl] = Physics.UnitE.DimensionlessWithNoFactor;

                    lbl = "MirrorTempPidOutput";
                    ic.SingleReadStrings[lbl] = "MirrorTempPid.output?";
                    ic.SingleReadTypes  [lbl] = Physics.CategoryE.Dimensionless;
                    ic.SingleReadUnits  [lbl] = Physics.UnitE.DimensionlessWithNoFactor;

                    //973 - driven front panel display module
                    lbl = "PC Board Tempterature";
                    // Display-module channels added only under the debug flag. Labels with spaces
                    // are used as map keys exactly as written.
                    ic.SingleReadStrings[lbl] = "TDB?";
                    ic.SingleReadTypes  [lbl] = Physics.CategoryE.Temperature;
                    ic.SingleReadUnits  [lbl] = Physics.UnitE.TemperatureInCelsius;

                    lbl = "Power Box Temperature";
                    ic.SingleReadStrings[lbl] = "TPB?";
                    ic.SingleReadTypes  [lbl] = Physics.CategoryE.Temperature;
                    ic.SingleReadUnits  [lbl] = Physics.UnitE.TemperatureInCelsius;

                    lbl = "ST Heatsink Temperature";
                    ic.SingleReadStrings[lbl] = "THS?";
                    ic.SingleReadTypes  [lbl] = Physics.CategoryE.Temperature;
                    ic.SingleReadUnits  [lbl] = Physics.UnitE.TemperatureInCelsius;

                    // FAN?, CP? and HP? all report percent under the Dimensionless category.
                    lbl = "ST FAN";
                    ic.SingleReadStrings[lbl] = "FAN?";
                    ic.SingleReadTypes[lbl] = Physics.CategoryE.Dimensionless;
                    ic.SingleReadUnits[lbl] = Physics.UnitE.DimensionlessInPercent;

                    lbl = "ST Power";
                    ic.SingleReadStrings[lbl] = "CP?";
                    ic.SingleReadTypes[lbl] = Physics.CategoryE.Dimensionless;
                    ic.SingleReadUnits[lbl] = Physics.UnitE.DimensionlessInPercent;

                    lbl = "PC Heater";
                    ic.SingleReadStrings[lbl] = "HP?";
                    ic.SingleReadTypes[lbl] = Physics.CategoryE.Dimensionless;
                    ic.SingleReadUnits[lbl] = Physics.UnitE.DimensionlessInPercent;

                    // Upper-case "PELTI?" under the label Peltier with no unit factor, unlike the
                    // 573 class's PeltierCurrent in amperes.
                    lbl = "Peltier";
                    ic.SingleReadStrings[lbl] = "PELTI?";
                    ic.SingleReadTypes[lbl] = Physics.CategoryE.Dimensionless;
                    ic.SingleReadUnits[lbl] = Physics.UnitE.DimensionlessWithNoFactor;

                    // Celsius temperature read via "tpe?".
                    lbl = "PostEvapTemp";
                    ic.SingleReadStrings[lbl] = "tpe?";
                    ic.SingleReadTypes[lbl] = Physics.CategoryE.Temperature;
                    ic.SingleReadUnits[lbl] = Physics.UnitE.TemperatureInCelsius;
                }




                // Single communication returned in a new list.
                var list = new List<InstrumentCommunication>();
                list.Add(ic);
                return list;
            }
            /// <summary>
            /// Key used to tag the communication built in GetIC.
            /// </summary>
            public override KeyE Key { get; protected set; } = KeyE.DRASATIX973L;
            /// <summary>
            /// Same text as the Detection2ndLevelConfirm and IdConfirmRegex literals in GetIC. It
            /// is copied into ic.IdnConfirm.
            /// </summary>
            public override string IdnConfirm { get; protected set; } = "DPM 973L";
        }
        
    }
}
