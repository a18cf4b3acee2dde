/*
 * Describes, for two instrument types nested in the InstrumentCommunications partial class, how
 * the program talks to each over a serial line and which values it can poll. Each type's GetIC
 * creates one SerialCommunication and sets its port, timing, terminator and identification
 * requests. It then fills four per-channel maps (request string, physical category, unit,
 * highlight flag) under a shared channel key and returns the object in a one-element list. Which
 * channels are added depends on flags read from the global Controller's feature set at the moment
 * GetIC runs, so a changed flag only takes effect on the next GetIC call. The two builders use the
 * same connection settings and differ in their channel lists and option checks.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using EldeTra.Core;
using DRASATIX.WPF.Tools.Physics;

namespace EldeTra.instruments
{
    public partial class InstrumentCommunications
    {
        #region Instrument 973SF6

        /// <summary>
        /// GetIC reads this class's own Key and IdnConfirm, so both must hold their values before
        /// it runs; the property initializers below make sure of that at construction.
        /// </summary>
        private class Instrument973SF6 : InstrumentBase
        {
            /// <summary>
            /// The property initializers below run before this base() call, so Key and IdnConfirm
            /// already hold their values while the base constructor executes.
            /// </summary>
            public Instrument973SF6() : base() { }

            /// <summary>
            /// Passed to the SerialCommunication constructor in GetIC. The protected setter allows
            /// it to be reassigned later, which would change the key of any configuration built
            /// after that.
            /// </summary>
            public override KeyE Key { get; protected set; } = KeyE.DRASATIX973SF6;

            /// <summary>
            /// Copied into tIC.IdnConfirm in GetIC, so editing this string changes the identity
            /// text that configuration carries.
            /// </summary>
            public override string IdnConfirm { get; protected set; } = "973SF6";

            #region GetIC
            /// <summary>
            /// Builds a fresh SerialCommunication on every call and caches nothing on the
            /// instrument, so callers get independent objects. The method adds 29 channels
            /// unconditionally and 2 more only when the debug flag checked near the end is set.
            /// </summary>
            internal override List<InstrumentCommunication> GetIC()
            {
                // Built from this instrument's Key; every setting below is applied to this one
                // object before it is returned.
                SerialCommunication tIC = new SerialCommunication(Key);

                // The configuration starts enabled.
                tIC.IsEnabled = true;
                tIC.AutoDiscover = 1;
                // The baud rate has to match the device's serial setting, or replies arrive
                // garbled.
                tIC.BaudRate = 9600;
                tIC.WriteTimeOut = 100;
                tIC.ReadTimeOut = 100;

                // ConnectRequest reuses the serial-number query, so the request sent on connect is
                // the same one SnRequest holds.
                tIC.ConnectRequest = "sn?";

                tIC.SnRequest = "sn?";
                tIC.SnConfirmRegex = "";

                // Add appends to IdnRequests rather than replacing it. The identity query and the
                // id query are configured separately, each with its own confirm regex field.
                tIC.IdnRequests.Add("idn?");
                tIC.IdRequest = "id?";
                tIC.IdConfirmRegex = "";

                // Outgoing requests and incoming replies both use a carriage return plus line feed
                // as their terminator.
                tIC.TerminatorSend = "\r\n";
                tIC.TerminatorReceive = "\r\n";

                tIC.VersionRequest = "version?";

                tIC.IdnConfirmRegex = "";
                // Takes the value of the IdnConfirm property above, which is "973SF6" for this
                // class.
                tIC.IdnConfirm = IdnConfirm;

                // Human-readable label for this model, kept on the configuration next to the
                // company text.
                tIC.Label = "973SF6 Dew Point Mirror";
                tIC.Company = "DRASATIX";

                // Reused for every channel block below. The key string is the only link between a
                // channel's request, category, unit and highlight entries, so each block must use
                // it identically in all of its assignments.
                string tKey;

                #region Readings

                // Each block maps one key to a request string, a category and a unit. For example,
                // "FrostPoint" gets the request "fp?", category Temperature and unit
                // TemperatureInCelsius.
                tKey = "FrostPoint";
                tIC.SingleReadStrings[tKey] = "fp?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Temperature;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.TemperatureInCelsius;
                // FrostPoint is the only channel in this method that gets a
                // SingleReadIsHighlighted entry; no other key is written to that map.
                tIC.SingleReadIsHighlighted[tKey] = true;

                // Needs its own key string, because an indexer assignment with an existing key
                // targets that key's entry rather than adding a second channel.
                tKey = "FrostPoint1";
                tIC.SingleReadStrings[tKey] = "fp1?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Temperature;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.TemperatureInCelsius;

                tKey = "DewPoint";
                tIC.SingleReadStrings[tKey] = "dp?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Temperature;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.TemperatureInCelsius;

                // From here through HumidityCalMode, the channels are all tagged Dimensionless
                // with DimensionlessWithNoFactor.
                tKey = "Control";
                tIC.SingleReadStrings[tKey] = "Control?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessWithNoFactor;

                tKey = "DoneWithDP";
                tIC.SingleReadStrings[tKey] = "DoneWithDP?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessWithNoFactor;

                tKey = "SF6VolHold";
                tIC.SingleReadStrings[tKey] = "SF6VolHold?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessWithNoFactor;

                tKey = "pump";
                tIC.SingleReadStrings[tKey] = "pump?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessWithNoFactor;

                tKey = "HumidityTest";
                tIC.SingleReadStrings[tKey] = "HumidityTest?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessWithNoFactor;

                tKey = "SF6PurityTest";
                tIC.SingleReadStrings[tKey] = "SF6PurityTest?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessWithNoFactor;

                tKey = "Recycle";
                tIC.SingleReadStrings[tKey] = "Recycle?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessWithNoFactor;

                tKey = "HumidityCalMode";
                tIC.SingleReadStrings[tKey] = "HumidityCalMode?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessWithNoFactor;

                // Unlike the SF6 channels around it, this one is a Temperature in Celsius.
                tKey = "SF6TempAt1013";
                tIC.SingleReadStrings[tKey] = "SF6TempAt1013?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Temperature;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.TemperatureInCelsius;

                tKey = "SF6Vol";
                tIC.SingleReadStrings[tKey] = "SF6Vol?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessWithNoFactor;

                // The channel key and the request string are independent: the key "HeadPressure"
                // sends "p?". Renaming the key changes how the maps are indexed, not what is sent.
                tKey = "HeadPressure";
                tIC.SingleReadStrings[tKey] = "p?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Pressure;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.PressureInMilliBar;

                // Two more pressure channels, both in millibar like HeadPressure.
                tKey = "PressureExt";
                tIC.SingleReadStrings[tKey] = "px?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Pressure;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.PressureInMilliBar;

                tKey = "PressureT";
                tIC.SingleReadStrings[tKey] = "pt?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Pressure;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.PressureInMilliBar;

                tKey = "MirrorTemp";
                tIC.SingleReadStrings[tKey] = "tm?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Temperature;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.TemperatureInCelsius;

                // Category and unit come from separate enum members and are set independently.
                // Here the category is Dimensionless while the unit is DimensionlessInOhms, and
                // the same pairing is used for ExternalOhms.
                tKey = "MirrorOhms";
                tIC.SingleReadStrings[tKey] = "om?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessInOhms;

                tKey = "ExternalTemp";
                tIC.SingleReadStrings[tKey] = "tx?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Temperature;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.TemperatureInCelsius;

                tKey = "ExternalOhms";
                tIC.SingleReadStrings[tKey] = "ox?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessInOhms;

                tKey = "Flow";
                tIC.SingleReadStrings[tKey] = "flow?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Volume;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.VolumeInLiters;

                // RH and RHw share category Dimensionless and unit DimensionlessInPercent but use
                // separate request strings.
                tKey = "RH";
                tIC.SingleReadStrings[tKey] = "RH?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessInPercent;

                tKey = "RHw";
                tIC.SingleReadStrings[tKey] = "RHw?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessInPercent;

                // PPMv and SO2 below both use DimensionlessInPPM.
                tKey = "PPMv";
                tIC.SingleReadStrings[tKey] = "ppmv?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessInPPM;

                tKey = "HeadTemp";
                tIC.SingleReadStrings[tKey] = "th?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Temperature;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.TemperatureInCelsius;

                tKey = "SO2";
                tIC.SingleReadStrings[tKey] = "SO2?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessInPPM;

                // The request uses a dotted, lower-case name that differs from the key
                // "Photodiode".
                tKey = "Photodiode";
                tIC.SingleReadStrings[tKey] = "ldrpid.currentX?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Current;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.CurrentInAmperes;

                tKey = "Lampvoltage";
                tIC.SingleReadStrings[tKey] = "lampvoltage?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Current;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.CurrentInAmperes;

                // Stable is the last channel this method always adds.
                tKey = "Stable";
                tIC.SingleReadStrings[tKey] = "stable?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessWithNoFactor;

                // Read from the global feature set when GetIC runs. When the flag is false, the
                // two keys below are absent from every map, so anything that looks them up must
                // cope with their absence.
                if (Controller.Instance.FeatureSet.DebugSettings.InternalFeatures.ShowAdditionalChannels)
                {
                    // The key keeps the dot of its request string, so here the key equals the
                    // request without its "?".
                    tKey = "LDRPID.output";
                    tIC.SingleReadStrings[tKey] = "LDRPID.output?";
                    tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                    tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessWithNoFactor;

                    // The key drops the dot that appears in the request "MirrorTempPid.output?".
                    tKey = "MirrorTempPidOutput";
                    tIC.SingleReadStrings[tKey] = "MirrorTempPid.output?";
                    tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                    tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessWithNoFactor;
                }

                #endregion

                // The single configured object is wrapped in a list to fit the override's return
                // type.
                return new List<InstrumentCommunication>() { tIC };
            }
            #endregion
        }

        #endregion Instrument 973SF6

        #region Instrument 473

        private partial class Instrument473 : InstrumentBase
        {
            #region GetIC
            /// <summary>
            /// Uses the same connection and identification setup as the 973SF6 builder. It then
            /// applies an optional statistics setting and adds 18 channels unconditionally, plus 22
            /// more when either the per-instrument option or the debug flag allows it. As with the
            /// other builder, each call returns a new object.
            /// </summary>
            internal override List<InstrumentCommunication> GetIC()
            {
                // tIC.Key is read back further down as the lookup string for per-instrument
                // options.
                SerialCommunication tIC = new SerialCommunication(Key);

                tIC.IsEnabled = true;
                tIC.AutoDiscover = 1;
                tIC.BaudRate = 9600;
                tIC.WriteTimeOut = 100;
                tIC.ReadTimeOut = 100;

                // The settings from here to the company text match the 973SF6 builder value for
                // value. Each builder sets its own copy, so a change made in one does not carry
                // over to the other.
                tIC.ConnectRequest = "sn?";

                tIC.SnRequest = "sn?";
                tIC.SnConfirmRegex = "";

                tIC.IdnRequests.Add("idn?");
                tIC.IdRequest = "id?";
                tIC.IdConfirmRegex = "";

                tIC.TerminatorSend = "\r\n";
                tIC.TerminatorReceive = "\r\n";

                tIC.VersionRequest = "version?";

                tIC.IdnConfirmRegex = "";
                // Takes this class's own IdnConfirm property, not the 973SF6 string.
                tIC.IdnConfirm = IdnConfirm;

                tIC.Label = "473 Dew Point Mirror";
                tIC.Company = "DRASATIX";

                string tKey;

                // The string form of tIC.Key selects this instrument's entry in the feature set.
                // When the option does not equal true, ShowStatisticChannels and its timeout keep
                // the values the SerialCommunication was constructed with.
                if (Controller.Instance.FeatureSet.EqualsInstrumentOption(tIC.Key.ToString(), OptionKeyE.ShowStatisticChannels, true))
                {
                    tIC.ShowStatisticChannels = true;

                    // Starts at -1, and that value is stored unless GetInstrumentOption writes
                    // through the ref parameter. For example, if the call leaves it untouched,
                    // ShowStatisticReadTimeoutInMs becomes -1; if it writes 500, the timeout
                    // becomes 500.
                    int tDelay = -1;
                    Controller.Instance.FeatureSet.GetInstrumentOption(tIC.Key.ToString(), OptionKeyE.ShowStatisticReadTimeoutInMs, ref tDelay);
                    tIC.ShowStatisticReadTimeoutInMs = tDelay;
                }

                #region Readings

                tKey = "FrostPoint";
                tIC.SingleReadStrings[tKey] = "fp?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Temperature;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.TemperatureInCelsius;
                // As in the 973SF6 builder, FrostPoint is the only highlighted channel.
                tIC.SingleReadIsHighlighted[tKey] = true;

                tKey = "DewPoint";
                tIC.SingleReadStrings[tKey] = "dp?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Temperature;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.TemperatureInCelsius;

                tKey = "HeadPressure";
                tIC.SingleReadStrings[tKey] = "p?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Pressure;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.PressureInMilliBar;

                // AmbientPressure ("pa?") and PreCoolerTemp ("tp?") appear only in this builder;
                // the 973SF6 builder has no key for them.
                tKey = "AmbientPressure";
                tIC.SingleReadStrings[tKey] = "pa?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Pressure;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.PressureInMilliBar;

                tKey = "MirrorTemp";
                tIC.SingleReadStrings[tKey] = "tm?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Temperature;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.TemperatureInCelsius;

                tKey = "MirrorOhms";
                tIC.SingleReadStrings[tKey] = "om?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessInOhms;

                tKey = "ExternalTemp";
                tIC.SingleReadStrings[tKey] = "tx?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Temperature;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.TemperatureInCelsius;

                tKey = "ExternalOhms";
                tIC.SingleReadStrings[tKey] = "ox?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessInOhms;

                tKey = "Flow";
                tIC.SingleReadStrings[tKey] = "flow?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Volume;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.VolumeInLiters;

                tKey = "PreCoolerTemp";
                tIC.SingleReadStrings[tKey] = "tp?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Temperature;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.TemperatureInCelsius;

                // The humidity, moisture and head temperature channels reuse the same keys and
                // requests as the 973SF6 builder.
                tKey = "RH";
                tIC.SingleReadStrings[tKey] = "RH?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessInPercent;

                tKey = "RHw";
                tIC.SingleReadStrings[tKey] = "RHw?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessInPercent;

                tKey = "PPMv";
                tIC.SingleReadStrings[tKey] = "ppmv?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessInPPM;

                tKey = "HeadTemp";
                tIC.SingleReadStrings[tKey] = "th?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Temperature;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.TemperatureInCelsius;

                // Same key and request as in the other builder, which keeps the channel under one
                // name across both instruments.
                tKey = "Photodiode";
                tIC.SingleReadStrings[tKey] = "ldrpid.currentX?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Current;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.CurrentInAmperes;

                tKey = "Lampvoltage";
                tIC.SingleReadStrings[tKey] = "lampvoltage?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Current;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.CurrentInAmperes;

                // The Peltier current in amperes, as on the 573.
                tKey = "PeltierCurrent";
                tIC.SingleReadStrings[tKey] = "pelti?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Current;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.CurrentInAmperes;

                // Stable closes the 18 channels this method always adds.
                tKey = "Stable";
                tIC.SingleReadStrings[tKey] = "stable?";
                tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessWithNoFactor;

                // Either condition is enough. With the ShowLdrChannels option true, all 22
                // channels below are added even if the debug flag is false; with both false, only
                // the 18 channels above remain. Because || short-circuits, the debug flag is only
                // read when the option check fails.
                if (Controller.Instance.FeatureSet.EqualsInstrumentOption(tIC.Key.ToString(), OptionKeyE.ShowLdrChannels, true) || Controller.Instance.FeatureSet.DebugSettings.InternalFeatures.ShowAdditionalChannels)
                {
                    // The first of eleven LDRPID keys (setPt, P, I, D, outP, outI, outD, output,
                    // gainP, gainI, gainD). Each key equals its request string without the
                    // trailing "?".
                    tKey = "LDRPID.setPt";
                    tIC.SingleReadStrings[tKey] = "LDRPID.setPt?";
                    tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                    tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessWithNoFactor;

                    tKey = "LDRPID.P";
                    tIC.SingleReadStrings[tKey] = "LDRPID.P?";
                    tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                    tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessWithNoFactor;

                    tKey = "LDRPID.I";
                    tIC.SingleReadStrings[tKey] = "LDRPID.I?";
                    tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                    tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessWithNoFactor;

                    tKey = "LDRPID.D";
                    tIC.SingleReadStrings[tKey] = "LDRPID.D?";
                    tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                    tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessWithNoFactor;

                    tKey = "LDRPID.outP";
                    tIC.SingleReadStrings[tKey] = "LDRPID.outP?";
                    tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                    tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessWithNoFactor;

                    tKey = "LDRPID.outI";
                    tIC.SingleReadStrings[tKey] = "LDRPID.outI?";
                    tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                    tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessWithNoFactor;

                    tKey = "LDRPID.outD";
                    tIC.SingleReadStrings[tKey] = "LDRPID.outD?";
                    tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                    tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessWithNoFactor;

                    // Same key and request as the debug channel in the 973SF6 builder. The two
                    // configurations are separate objects, so the shared key does not collide.
                    tKey = "LDRPID.output";
                    tIC.SingleReadStrings[tKey] = "LDRPID.output?";
                    tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                    tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessWithNoFactor;

                    tKey = "LDRPID.gainP";
                    tIC.SingleReadStrings[tKey] = "LDRPID.gainP?";
                    tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                    tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessWithNoFactor;

                    tKey = "LDRPID.gainI";
                    tIC.SingleReadStrings[tKey] = "LDRPID.gainI?";
                    tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                    tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessWithNoFactor;

                    tKey = "LDRPID.gainD";
                    tIC.SingleReadStrings[tKey] = "LDRPID.gainD?";
                    tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                    tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessWithNoFactor;

                    // The key drops the dot that appears in the request, as in the 973SF6 builder.
                    tKey = "MirrorTempPidOutput";
                    tIC.SingleReadStrings[tKey] = "MirrorTempPid.output?";
                    tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                    tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessWithNoFactor;

                    // Tagged Dimensionless with no factor, like the LDRPID channels above it.
                    tKey = "Contamination";
                    tIC.SingleReadStrings[tKey] = "contamination?";
                    tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                    tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessWithNoFactor;

                    // Temp1 to Temp3 are the only Temperature channels in this gated group, all in
                    // Celsius.
                    tKey = "Temp1";
                    tIC.SingleReadStrings[tKey] = "Temp1?";
                    tIC.SingleReadTypes[tKey] = Physics.CategoryE.Temperature;
                    tIC.SingleReadUnits[tKey] = Physics.UnitE.TemperatureInCelsius;

                    tKey = "Temp2";
                    tIC.SingleReadStrings[tKey] = "Temp2?";
                    tIC.SingleReadTypes[tKey] = Physics.CategoryE.Temperature;
                    tIC.SingleReadUnits[tKey] = Physics.UnitE.TemperatureInCelsius;

                    tKey = "Temp3";
                    tIC.SingleReadStrings[tKey] = "Temp3?";
                    tIC.SingleReadTypes[tKey] = Physics.CategoryE.Temperature;
                    tIC.SingleReadUnits[tKey] = Physics.UnitE.TemperatureInCelsius;

                    // The three FastCooling channels are all tagged DimensionlessWithNoFactor; the
                    // key equals the request minus its "?".
                    tKey = "FastCoolingTarget";
                    tIC.SingleReadStrings[tKey] = "FastCoolingTarget?";
                    tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                    tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessWithNoFactor;

                    tKey = "AllowFastCooling";
                    tIC.SingleReadStrings[tKey] = "AllowFastCooling?";
                    tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                    tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessWithNoFactor;

                    tKey = "FastCoolingWaitTime";
                    tIC.SingleReadStrings[tKey] = "FastCoolingWaitTime?";
                    tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                    tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessWithNoFactor;

                    // For the three Stability channels the keys differ from their dotted requests;
                    // for example, "StabilityValue" sends "Stability.val?".
                    tKey = "StabilityValue";
                    tIC.SingleReadStrings[tKey] = "Stability.val?";
                    tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                    tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessWithNoFactor;

                    tKey = "StabilityAvgValue";
                    tIC.SingleReadStrings[tKey] = "Stability.avgVal?";
                    tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                    tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessWithNoFactor;

                    // StabilityAvgAbsVal is the last gated channel; it uses the same Dimensionless
                    // tagging as the two before it.
                    tKey = "StabilityAvgAbsVal";
                    tIC.SingleReadStrings[tKey] = "Stability.avgAbsVal?";
                    tIC.SingleReadTypes[tKey] = Physics.CategoryE.Dimensionless;
                    tIC.SingleReadUnits[tKey] = Physics.UnitE.DimensionlessWithNoFactor;
                }

                #endregion

                // The single configured object is returned in a list, as in the 973SF6 builder.
                return new List<InstrumentCommunication>() { tIC };
            }
            #endregion
        }

        #endregion Instrument 473
    }
}
