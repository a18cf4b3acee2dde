/*
 * Builds the serial-port connection description for the G1 instrument and returns it as a
 * one-element list. GetIC creates one SerialCommunication and sets its port parameters and
 * handshake queries. It then fills per-channel tables keyed by G1Key member names: the query text
 * for reading each channel, its physical category, its unit, and a highlight flag for one channel.
 * Every call registers a fixed set of channels. A much larger diagnostic set, made of setpoints,
 * PID terms and valve coefficients, is added only when the controller's feature set passes its
 * ShowDiagChannels check for this instrument's key.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using EldeTra.Core;
using DRASATIX.WPF.Tools.Physics;
using System.Windows;

namespace EldeTra.instruments
{
    public partial class InstrumentCommunications

    {
        private partial class InstrumentG1 : InstrumentBase
        {
            /// <summary>
            /// Builds a new list and a new SerialCommunication on each call, and the list always
            /// holds exactly one entry. The diagnostic channels depend on the feature-set option as
            /// it stands at call time. Two calls made on either side of an option change can
            /// therefore return objects with different channel tables.
            /// </summary>
            internal override List<InstrumentCommunication> GetIC()
            {
                // Commands end in a bare carriage return, but replies are expected to end in
                // carriage return plus line feed. The two terminators are set independently.
                // ConnectRequest and SnRequest send the same "sn?" text. IdnRequests = { "idn?" }
                // is a collection initializer: it calls Add on the collection the new object
                // already holds rather than replacing it, so that property must be non-null after
                // construction. In IdnConfirm = IdnConfirm, the right-hand name is looked up on
                // this instrument (or its base), not on g1. That hands the instrument's own member
                // to the connection.
                var g1 = new SerialCommunication(Key)
                {
                    IsEnabled = true,
                    AutoDiscover = 1,
                    BaudRate = 9600,
                    WriteTimeOut = 500,
                    ReadTimeOut = 500,
                    ConnectRequest = "sn?",
                    SnRequest = "sn?",
                    SnConfirmRegex = "",
                    IdnRequests = { "idn?" },
                    IdRequest = "id?",
                    IdConfirmRegex = "",
                    TerminatorSend = "\r",
                    TerminatorReceive = "\r\n",
                    VersionRequest = "version?",
                    IdnConfirmRegex = "",
                    IdnConfirm = IdnConfirm,
                    Label = "G1 Humidity Generator",
                    Company = "Contoso",
                };

                // Every channel below follows one pattern: set k to the enum member's name, then
                // use that k to index each table, which keeps the tables aligned by key. For
                // example, G1Key.DPSET.ToString() yields "DPSET", so the next three lines store
                // "dpset?", Temperature and TemperatureInCelsius under "DPSET". The variable k is
                // reused by every block. A new block that forgot to reassign k would write its
                // values under the previous channel's key, and the new channel would get no
                // entries of its own.
                var k = G1Key.DPSET.ToString();
                // The stored query ends in '?' and carries no line terminator. The terminator is
                // kept separately in TerminatorSend on the connection object.
                g1.SingleReadStrings[k] = "dpset?";
                // Category and unit are always set as a pair. The pairs used in this method are
                // Temperature with TemperatureInCelsius, Pressure with PressureInHectoPascal, and
                // Dimensionless with either DimensionlessInPercent or FlowInLitersPerMinute.
                g1.SingleReadTypes[k] = Physics.CategoryE.Temperature;
                g1.SingleReadUnits[k] = Physics.UnitE.TemperatureInCelsius;

                k = G1Key.FPSET.ToString();
                g1.SingleReadStrings[k] = "fpset?";
                g1.SingleReadTypes[k] = Physics.CategoryE.Temperature;
                g1.SingleReadUnits[k] = Physics.UnitE.TemperatureInCelsius;

                // Percent readings use the Dimensionless category. The unit,
                // DimensionlessInPercent, is what marks them as percent.
                k = G1Key.RH1SET.ToString();
                g1.SingleReadStrings[k] = "rh1set?";
                g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                k = G1Key.TSSET.ToString();
                g1.SingleReadStrings[k] = "tsset?";
                g1.SingleReadTypes[k] = Physics.CategoryE.Temperature;
                g1.SingleReadUnits[k] = Physics.UnitE.TemperatureInCelsius;

                // PSPIDSETPT sits in the always-registered block. The other pspid. queries
                // (previn, p, i, d, out) are added only under ShowDiagChannels, so moving this
                // entry into that block would drop it from normal operation.
                k = G1Key.PSPIDSETPT.ToString();
                g1.SingleReadStrings[k] = "pspid.setpt?";
                g1.SingleReadTypes[k] = Physics.CategoryE.Pressure;
                g1.SingleReadUnits[k] = Physics.UnitE.PressureInHectoPascal;

                // FLOWSET pairs the Dimensionless category with the FlowInLitersPerMinute unit.
                // FLOWRATE, FLOWPIDPREVIN and FLOWPIDSETPT use the same pairing, so any change to
                // how flow channels are typed has to be made in all four places to keep them
                // consistent.
                k = G1Key.FLOWSET.ToString();
                g1.SingleReadStrings[k] = "flowset?";
                g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                g1.SingleReadUnits[k] = Physics.UnitE.FlowInLitersPerMinute;

                // RUN gets the same Dimensionless/percent pairing as the numeric percent channels;
                // the tables give it no separate type.
                k = G1Key.RUN.ToString();
                g1.SingleReadStrings[k] = "run?";
                g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                // Key names and query text follow no single rule: DEWPOINT sends "dp?" and
                // FROSTPOINT sends "fp?". The query for any new channel has to be written out by
                // hand, not derived from its key.
                k = G1Key.DEWPOINT.ToString();
                g1.SingleReadStrings[k] = "dp?";
                g1.SingleReadTypes[k] = Physics.CategoryE.Temperature;
                g1.SingleReadUnits[k] = Physics.UnitE.TemperatureInCelsius;
                // DEWPOINT is the only key written into SingleReadIsHighlighted. Every other key
                // is left out of that table rather than being set to false.
                g1.SingleReadIsHighlighted[k] = true;

                k = G1Key.FROSTPOINT.ToString();
                g1.SingleReadStrings[k] = "fp?";
                g1.SingleReadTypes[k] = Physics.CategoryE.Temperature;
                g1.SingleReadUnits[k] = Physics.UnitE.TemperatureInCelsius;

                k = G1Key.RH1.ToString();
                g1.SingleReadStrings[k] = "rh1?";
                g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                // SATPRESSURE, CHAMBERPRESSURE and REGULATEDPRESSURE are the always-registered
                // pressure channels, and all three use PressureInHectoPascal. Each one has its own
                // short query: "ps?", "pc?" and "pai?".
                k = G1Key.SATPRESSURE.ToString();
                g1.SingleReadStrings[k] = "ps?";
                g1.SingleReadTypes[k] = Physics.CategoryE.Pressure;
                g1.SingleReadUnits[k] = Physics.UnitE.PressureInHectoPascal;

                // Mixed-case keys such as EvPos and fvPos come straight from the enum member
                // names, so the table key keeps that casing ("EvPos"). The query text has its own
                // casing, "Evpos?", and the two are not tied to each other.
                k = G1Key.EvPos.ToString();
                g1.SingleReadStrings[k] = "Evpos?";
                g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                k = G1Key.SATFLUIDTEMP.ToString();
                g1.SingleReadStrings[k] = "ts?";
                g1.SingleReadTypes[k] = Physics.CategoryE.Temperature;
                g1.SingleReadUnits[k] = Physics.UnitE.TemperatureInCelsius;

                // The query here is just "f?". Short queries like this one and "t1?" are spelled
                // out individually, like every other channel.
                k = G1Key.FLOWRATE.ToString();
                g1.SingleReadStrings[k] = "f?";
                g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                g1.SingleReadUnits[k] = Physics.UnitE.FlowInLitersPerMinute;

                k = G1Key.fvPos.ToString();
                g1.SingleReadStrings[k] = "fvpos?";
                g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                // TEMP1 is the only channel in the always-registered set that reads "t1?". The
                // other temperatures here are setpoints or derived points with their own queries.
                k = G1Key.TEMP1.ToString();
                g1.SingleReadStrings[k] = "t1?";
                g1.SingleReadTypes[k] = Physics.CategoryE.Temperature;
                g1.SingleReadUnits[k] = Physics.UnitE.TemperatureInCelsius;

                k = G1Key.CHAMBERPRESSURE.ToString();
                g1.SingleReadStrings[k] = "pc?";
                g1.SingleReadTypes[k] = Physics.CategoryE.Pressure;
                g1.SingleReadUnits[k] = Physics.UnitE.PressureInHectoPascal;

                k = G1Key.REGULATEDPRESSURE.ToString();
                g1.SingleReadStrings[k] = "pai?";
                g1.SingleReadTypes[k] = Physics.CategoryE.Pressure;
                g1.SingleReadUnits[k] = Physics.UnitE.PressureInHectoPascal;

                // ESDREASON is the last channel registered on every call, again with the
                // Dimensionless/percent pairing. Everything after this point depends on the
                // feature-set check.
                k = G1Key.ESDREASON.ToString();
                g1.SingleReadStrings[k] = "esdreason?";
                g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                // The check passes g1.Key.ToString(), read back from the new object, together with
                // OptionKeyE.ShowDiagChannels and true. The block runs only when that call returns
                // true. The option is read once per GetIC call, so the channel set is fixed for
                // the object this call returns.
                if (Controller.Instance.FeatureSet.EqualsInstrumentOption(g1.Key.ToString(), OptionKeyE.ShowDiagChannels,
                    true))
                {
                    // The diagnostic block starts with extra temperature and level readings. They
                    // use the same per-key pattern as the main block, with k reassigned at the top
                    // of every group of lines.
                    k = G1Key.PRESATTEMP.ToString();
                    g1.SingleReadStrings[k] = "tp?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Temperature;
                    g1.SingleReadUnits[k] = Physics.UnitE.TemperatureInCelsius;

                    k = G1Key.SATOUTTUBETEMP.ToString();
                    g1.SingleReadStrings[k] = "tso?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Temperature;
                    g1.SingleReadUnits[k] = Physics.UnitE.TemperatureInCelsius;

                    // This key is the lower-case enum member tb, so its table key is "tb",
                    // matching the query "tb?".
                    k = G1Key.tb.ToString();
                    g1.SingleReadStrings[k] = "tb?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Temperature;
                    g1.SingleReadUnits[k] = Physics.UnitE.TemperatureInCelsius;

                    k = G1Key.EXPANSIONVALVETEMP.ToString();
                    g1.SingleReadStrings[k] = "tev?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Temperature;
                    g1.SingleReadUnits[k] = Physics.UnitE.TemperatureInCelsius;

                    // LEVELPRESAT and LEVELPRESATVALUE are two separate keys, with queries "lp?"
                    // and "lp.val?". Both are typed Dimensionless/percent.
                    k = G1Key.LEVELPRESAT.ToString();
                    g1.SingleReadStrings[k] = "lp?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.LEVELPRESATVALUE.ToString();
                    g1.SingleReadStrings[k] = "lp.val?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    // The fpid. group registers previn, setpt, p, i, d and out. The first two use
                    // the flow unit and the last four use percent. Their keys are the upper-case
                    // FLOWPID… members.
                    k = G1Key.FLOWPIDPREVIN.ToString();
                    g1.SingleReadStrings[k] = "fpid.previn?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.FlowInLitersPerMinute;

                    k = G1Key.FLOWPIDSETPT.ToString();
                    g1.SingleReadStrings[k] = "fpid.setpt?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.FlowInLitersPerMinute;

                    k = G1Key.FLOWPIDP.ToString();
                    g1.SingleReadStrings[k] = "fpid.p?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.FLOWPIDI.ToString();
                    g1.SingleReadStrings[k] = "fpid.i?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.FLOWPIDD.ToString();
                    g1.SingleReadStrings[k] = "fpid.d?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.FLOWPIDOUT.ToString();
                    g1.SingleReadStrings[k] = "fpid.out?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    // The pspid. diagnostic group has no setpt entry, because PSPIDSETPT is
                    // already registered in the always-present block. Its previn uses Pressure
                    // with hectopascals, and the p, i, d and out terms use percent.
                    k = G1Key.PSPIDPREVIN.ToString();
                    g1.SingleReadStrings[k] = "pspid.previn?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Pressure;
                    g1.SingleReadUnits[k] = Physics.UnitE.PressureInHectoPascal;

                    k = G1Key.PSPIDP.ToString();
                    g1.SingleReadStrings[k] = "pspid.p?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.PSPIDI.ToString();
                    g1.SingleReadStrings[k] = "pspid.i?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.PSPIDD.ToString();
                    g1.SingleReadStrings[k] = "pspid.d?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.PSPIDOUT.ToString();
                    g1.SingleReadStrings[k] = "pspid.out?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    // The tscpid. group has nine entries. It adds kp, ki and kd to the previn,
                    // setpt, p, i, d, out layout. Previn and setpt are temperatures in Celsius,
                    // and the rest are percent.
                    k = G1Key.TSCPIDPREVIN.ToString();
                    g1.SingleReadStrings[k] = "tscpid.previn?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Temperature;
                    g1.SingleReadUnits[k] = Physics.UnitE.TemperatureInCelsius;

                    k = G1Key.TSCPIDSETPT.ToString();
                    g1.SingleReadStrings[k] = "tscpid.setpt?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Temperature;
                    g1.SingleReadUnits[k] = Physics.UnitE.TemperatureInCelsius;

                    k = G1Key.TSCPIDP.ToString();
                    g1.SingleReadStrings[k] = "tscpid.p?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.TSCPIDI.ToString();
                    g1.SingleReadStrings[k] = "tscpid.i?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.TSCPIDD.ToString();
                    g1.SingleReadStrings[k] = "tscpid.d?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.TSCPIDKP.ToString();
                    g1.SingleReadStrings[k] = "tscpid.kp?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.TSCPIDKI.ToString();
                    g1.SingleReadStrings[k] = "tscpid.ki?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.TSCPIDKD.ToString();
                    g1.SingleReadStrings[k] = "tscpid.kd?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.TSCPIDOUT.ToString();
                    g1.SingleReadStrings[k] = "tscpid.out?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    // The TSHPID group uses the same nine-entry layout as tscpid, but its queries
                    // are written with an upper-case "TSHPID." prefix.
                    k = G1Key.TSHPIDPREVIN.ToString();
                    g1.SingleReadStrings[k] = "TSHPID.previn?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Temperature;
                    g1.SingleReadUnits[k] = Physics.UnitE.TemperatureInCelsius;

                    k = G1Key.TSHPIDSETPT.ToString();
                    g1.SingleReadStrings[k] = "TSHPID.setpt?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Temperature;
                    g1.SingleReadUnits[k] = Physics.UnitE.TemperatureInCelsius;

                    k = G1Key.TSHPIDP.ToString();
                    g1.SingleReadStrings[k] = "TSHPID.p?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.TSHPIDI.ToString();
                    g1.SingleReadStrings[k] = "TSHPID.i?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.TSHPIDD.ToString();
                    g1.SingleReadStrings[k] = "TSHPID.d?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.TSHPIDKP.ToString();
                    g1.SingleReadStrings[k] = "TSHPID.kp?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.TSHPIDKI.ToString();
                    g1.SingleReadStrings[k] = "TSHPID.ki?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.TSHPIDKD.ToString();
                    g1.SingleReadStrings[k] = "TSHPID.kd?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.TSHPIDOUT.ToString();
                    g1.SingleReadStrings[k] = "TSHPID.out?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    // The TEVPID group uses the shorter six-entry layout, without kp, ki or kd.
                    // Previn and setpt are temperatures, and the terms and output are percent.
                    k = G1Key.TEVPIDPREVIN.ToString();
                    g1.SingleReadStrings[k] = "TEVPID.previn?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Temperature;
                    g1.SingleReadUnits[k] = Physics.UnitE.TemperatureInCelsius;

                    k = G1Key.TEVPIDSETPT.ToString();
                    g1.SingleReadStrings[k] = "TEVPID.setpt?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Temperature;
                    g1.SingleReadUnits[k] = Physics.UnitE.TemperatureInCelsius;

                    k = G1Key.TEVPIDP.ToString();
                    g1.SingleReadStrings[k] = "TEVPID.p?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.TEVPIDI.ToString();
                    g1.SingleReadStrings[k] = "TEVPID.i?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.TEVPIDD.ToString();
                    g1.SingleReadStrings[k] = "TEVPID.d?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.TEVPIDOUT.ToString();
                    g1.SingleReadStrings[k] = "TEVPID.out?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    // The TPPID group matches the TEVPID layout: six entries, with temperature for
                    // previn and setpt.
                    k = G1Key.TPPIDPREVIN.ToString();
                    g1.SingleReadStrings[k] = "TPPID.previn?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Temperature;
                    g1.SingleReadUnits[k] = Physics.UnitE.TemperatureInCelsius;

                    k = G1Key.TPPIDSETPT.ToString();
                    g1.SingleReadStrings[k] = "TPPID.setpt?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Temperature;
                    g1.SingleReadUnits[k] = Physics.UnitE.TemperatureInCelsius;

                    k = G1Key.TPPIDP.ToString();
                    g1.SingleReadStrings[k] = "TPPID.p?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.TPPIDI.ToString();
                    g1.SingleReadStrings[k] = "TPPID.i?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.TPPIDD.ToString();
                    g1.SingleReadStrings[k] = "TPPID.d?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.TPPIDOUT.ToString();
                    g1.SingleReadStrings[k] = "TPPID.out?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    // In the TTPID group, previn and setpt use Dimensionless/percent rather than
                    // temperature, unlike the other PID groups. Every entry in this group is
                    // percent.
                    k = G1Key.TTPIDPREVIN.ToString();
                    g1.SingleReadStrings[k] = "TTPID.previn?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.TTPIDSETPT.ToString();
                    g1.SingleReadStrings[k] = "TTPID.setpt?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.TTPIDP.ToString();
                    g1.SingleReadStrings[k] = "TTPID.p?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.TTPIDI.ToString();
                    g1.SingleReadStrings[k] = "TTPID.i?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.TTPIDD.ToString();
                    g1.SingleReadStrings[k] = "TTPID.d?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.TTPIDOUT.ToString();
                    g1.SingleReadStrings[k] = "TTPID.out?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    // These keys are mixed-case enum members such as PspidGain and PspidKp,
                    // separate from the upper-case PSPID… members above. Their queries begin with
                    // "Pspid", and "Pspidgain?" has no dot before the suffix.
                    k = G1Key.PspidGain.ToString();
                    g1.SingleReadStrings[k] = "Pspidgain?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.PspidKp.ToString();
                    g1.SingleReadStrings[k] = "Pspid.kp?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.PspidKi.ToString();
                    g1.SingleReadStrings[k] = "Pspid.ki?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.PspidKd.ToString();
                    g1.SingleReadStrings[k] = "Pspid.kd?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.PspidP.ToString();
                    g1.SingleReadStrings[k] = "Pspid.p?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.PspidI.ToString();
                    g1.SingleReadStrings[k] = "Pspid.i?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.PspidD.ToString();
                    g1.SingleReadStrings[k] = "Pspid.d?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.PspidOut.ToString();
                    g1.SingleReadStrings[k] = "Pspid.out?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    // Ev.a0 to Ev.a3 are registered as four separate percent channels, keyed EvA0
                    // to EvA3. The fvA0 to fvA3 block at the end repeats this layout for the fv.
                    // prefix.
                    k = G1Key.EvA0.ToString();
                    g1.SingleReadStrings[k] = "Ev.a0?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.EvA1.ToString();
                    g1.SingleReadStrings[k] = "Ev.a1?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.EvA2.ToString();
                    g1.SingleReadStrings[k] = "Ev.a2?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.EvA3.ToString();
                    g1.SingleReadStrings[k] = "Ev.a3?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    // The FpidGain group mirrors the PspidGain group: one gain query without a dot
                    // ("Fpidgain?"), then kp, ki, kd, p, i, d and out. Its keys are the mixed-case
                    // fpid… enum members.
                    k = G1Key.FpidGain.ToString();
                    g1.SingleReadStrings[k] = "Fpidgain?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.fpidKp.ToString();
                    g1.SingleReadStrings[k] = "fpid.kp?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.fpidKi.ToString();
                    g1.SingleReadStrings[k] = "fpid.ki?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.fpidKd.ToString();
                    g1.SingleReadStrings[k] = "fpid.kd?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.fpidP.ToString();
                    g1.SingleReadStrings[k] = "fpid.p?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.fpidI.ToString();
                    g1.SingleReadStrings[k] = "fpid.i?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.fpidD.ToString();
                    g1.SingleReadStrings[k] = "fpid.d?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.fpidOut.ToString();
                    g1.SingleReadStrings[k] = "fpid.out?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    // These fv.a0 to fv.a3 coefficients are the last diagnostic channels. They are
                    // all percent, and their keys keep the lower-case fvA… enum spelling.
                    k = G1Key.fvA0.ToString();
                    g1.SingleReadStrings[k] = "fv.a0?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.fvA1.ToString();
                    g1.SingleReadStrings[k] = "fv.a1?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.fvA2.ToString();
                    g1.SingleReadStrings[k] = "fv.a2?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;

                    k = G1Key.fvA3.ToString();
                    g1.SingleReadStrings[k] = "fv.a3?";
                    g1.SingleReadTypes[k] = Physics.CategoryE.Dimensionless;
                    g1.SingleReadUnits[k] = Physics.UnitE.DimensionlessInPercent;
                }

                // The list is built here after all tables are filled, so callers never see a
                // partly configured connection. The list always has exactly one element.
                return new List<InstrumentCommunication> {g1};
            }
        }
    }
}
