/*
 * Configures the serial link to the G1P humidity generator by filling one SerialCommunication
 * object with port settings, handshake requests and a table of read channels, then returning it as
 * a one-item list. Each channel is described by writing the same string key into parallel maps:
 * the request text, the physical category, the unit and, for a few channels, a channel type. A
 * core set of channels is always registered. A much larger group of controller and diagnostic
 * readings is added only when the instrument's ShowDiagChannels option is on. Each call to GetIC
 * builds a new object from scratch, so nothing carries over between calls.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using EldeTra.MVVM.Basic;
using DRASATIX.WPF.Tools.Physics;

namespace EldeTra.instruments
{
    public partial class InstrumentCommunications
    {
        /// <summary>
        /// contains instrument communication
        /// </summary>
        private partial class InstrumentG1P :InstrumentBase
        {
            /// <summary>
            /// - build command strings
            /// - set scp read only options
            /// </summary>
            /// <returns></returns>
            internal override List<InstrumentCommunication> GetIC()
            {
                // A new object is created on every call and given this instrument's Key. The
                // option check further down looks the instrument up by sc.Key, so which channel
                // set is built depends on the key stored in this object.
                SerialCommunication sc = new SerialCommunication(Key);
                // The returned object carries IsEnabled set to true, and nothing later in this
                // method clears it.
                sc.IsEnabled = true;
                sc.AutoDiscover = 1;
                // 9600 is a standard serial baud rate, and it has to agree with the rate set on
                // the instrument for any request or reply to get through.
                sc.BaudRate = 9600;
                // Write and read timeouts are kept equal at 500. If the instrument's reply time
                // changes, revisit both values together so the two directions stay bounded alike.
                sc.WriteTimeOut =  500;
                sc.ReadTimeOut = 500;
                // ConnectRequest and SnRequest are given the identical text sn?. Editing only one
                // of them makes the two requests differ.
                sc.ConnectRequest = "sn?";
                sc.SnRequest = "sn?";
                // The serial number, id and idn confirm regexes are all left as empty strings. The
                // idn check is instead given this class's own IdnConfirm member a few lines below.
                sc.SnConfirmRegex = "";
                // IdnRequests is a collection, unlike the single-string requests around it. This
                // line appends idn? to that collection rather than assigning a single value.
                sc.IdnRequests.Add("idn?");
                sc.IdRequest = "id?";
                sc.IdConfirmRegex = "";
                // Outgoing text is set to end with a carriage return only, while incoming text is
                // set to end with carriage return plus line feed. The two are separate values, so
                // changing either one affects only its own direction.
                sc.TerminatorSend = "\r";
                sc.TerminatorReceive = "\r\n";
                // VersionRequest is a separate query from the sn?, id? and idn? requests set
                // above.
                sc.VersionRequest = "version?";
                sc.IdnConfirmRegex = "";
                // IdnConfirm is assigned this instrument's own IdnConfirm member, the only confirm
                // setting here that is not an empty regex string.
                sc.IdnConfirm = IdnConfirm;
                // Label and Company are fixed text written into the object and do not depend on
                // Key.
                sc.Label = "G1P Humidity Generator";
                sc.Company = "DRASATIX";
                
                // Requests to read a Single Value
                // Key, Request, Unit & Category

                string key = G1PKey.SetPtUse2Pressure.ToString();
                // Each channel block writes the same key into SingleReadStrings (the request
                // text), SingleReadTypes (the physical category) and SingleReadUnits. The key is
                // the text of the G1PKey member, so renaming that member changes the key in every
                // map at once. Throughout this method, category and unit are kept in step:
                // Temperature goes with Celsius, Pressure with hectopascal, Flow with millilitres
                // per minute, and Dimensionless with the no-factor unit.
                sc.SingleReadStrings[key] = "pspid.run?";
                // This channel queries pspid.run? yet is registered as a dimensionless value
                // rather than as a pressure.
                sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;
                // SingleReadType, the singular name, is a fourth map. It is filled only for
                // channels of the kind SetPointWithRemoteAccess: in this method that means this
                // key, FLOWSET and SetPtPreSatTemp, and no other channel gets an entry.
                sc.SingleReadType[key] = MBasicInstrumentChannel.TypeE.SetPointWithRemoteAccess;

                // FPIDRun, AirOn, LPPIDRun, TPPIDRun and RUN are all registered as dimensionless
                // with no unit factor, and none of them gets a SingleReadType entry.
                key = G1PKey.FPIDRun.ToString();
                sc.SingleReadStrings[key] = "fpid.run?";
                sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                key = G1PKey.AirOn.ToString();
                sc.SingleReadStrings[key] = "airon?";
                sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                key = G1PKey.LPPIDRun.ToString();
                sc.SingleReadStrings[key] = "lppid.run?";
                sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                // The tppid.run? text here is lower case, while the TPPID controller readings in
                // the diagnostic block use upper-case TPPID texts. Both spellings are stored
                // exactly as written.
                key = G1PKey.TPPIDRun.ToString();
                sc.SingleReadStrings[key] = "tppid.run?";
                sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                // TSSET reads tsset? as a Celsius temperature. Unlike SetPtPreSatTemp below, it
                // gets no SingleReadType entry.
                key = G1PKey.TSSET.ToString();
                sc.SingleReadStrings[key] = "tsset?";
                sc.SingleReadTypes[key] = Physics.CategoryE.Temperature;
                sc.SingleReadUnits[key] = Physics.UnitE.TemperatureInCelsius;

                // PSPIDSETPT reads pspid.setpt? as a hectopascal pressure. It is a different key
                // from SetPtUse2Pressure, which queries pspid.run? instead.
                key = G1PKey.PSPIDSETPT.ToString();
                sc.SingleReadStrings[key] = "pspid.setpt?";
                sc.SingleReadTypes[key] = Physics.CategoryE.Pressure;
                sc.SingleReadUnits[key] = Physics.UnitE.PressureInHectoPascal;

                // FLOWSET queries flowset? in millilitres per minute and is the second channel
                // marked SetPointWithRemoteAccess.
                key = G1PKey.FLOWSET.ToString();
                sc.SingleReadStrings[key] = "flowset?";
                sc.SingleReadTypes[key] = Physics.CategoryE.Flow;
                sc.SingleReadUnits[key] = Physics.UnitE.FlowInMilliLitersPerMinute;
                sc.SingleReadType[key] = MBasicInstrumentChannel.TypeE.SetPointWithRemoteAccess;

                key = G1PKey.RUN.ToString();
                sc.SingleReadStrings[key] = "run?";
                sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                // SATPRESSURE (ps?), CHAMBERPRESSURE (pc?) and REGULATEDPRESSURE (pai?) all use
                // hectopascal, the same unit as PSPIDSETPT.
                key = G1PKey.SATPRESSURE.ToString();
                sc.SingleReadStrings[key] = "ps?";
                sc.SingleReadTypes[key] = Physics.CategoryE.Pressure;
                sc.SingleReadUnits[key] = Physics.UnitE.PressureInHectoPascal;

                // EvPos queries Evpos? and fvPos below queries fvpos?. The request strings are
                // stored exactly as written, so the mixed letter case seen across this method is
                // kept in the stored text.
                key = G1PKey.EvPos.ToString();
                sc.SingleReadStrings[key] = "Evpos?";
                sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                // SATFLUIDTEMP (ts?), TEMP1 (t1?) and PRESATTEMP (tp?) are all Celsius
                // temperatures, like TSSET.
                key = G1PKey.SATFLUIDTEMP.ToString();
                sc.SingleReadStrings[key] = "ts?";
                sc.SingleReadTypes[key] = Physics.CategoryE.Temperature;
                sc.SingleReadUnits[key] = Physics.UnitE.TemperatureInCelsius;

                // FLOWRATE reads f? in the same flow unit as FLOWSET, so the measured and set flow
                // values share one unit with no conversion between them.
                key = G1PKey.FLOWRATE.ToString();
                sc.SingleReadStrings[key] = "f?";
                sc.SingleReadTypes[key] = Physics.CategoryE.Flow;
                sc.SingleReadUnits[key] = Physics.UnitE.FlowInMilliLitersPerMinute;

                key = G1PKey.fvPos.ToString();
                sc.SingleReadStrings[key] = "fvpos?";
                sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                key = G1PKey.TEMP1.ToString();
                sc.SingleReadStrings[key] = "t1?";
                sc.SingleReadTypes[key] = Physics.CategoryE.Temperature;
                sc.SingleReadUnits[key] = Physics.UnitE.TemperatureInCelsius;

                key = G1PKey.CHAMBERPRESSURE.ToString();
                sc.SingleReadStrings[key] = "pc?";
                sc.SingleReadTypes[key] = Physics.CategoryE.Pressure;
                sc.SingleReadUnits[key] = Physics.UnitE.PressureInHectoPascal;

                key = G1PKey.REGULATEDPRESSURE.ToString();
                sc.SingleReadStrings[key] = "pai?";
                sc.SingleReadTypes[key] = Physics.CategoryE.Pressure;
                sc.SingleReadUnits[key] = Physics.UnitE.PressureInHectoPascal;

                // ESDREASON is registered as dimensionless, so the reply to esdreason? is stored
                // under the no-factor unit rather than as a physical quantity.
                key = G1PKey.ESDREASON.ToString();
                sc.SingleReadStrings[key] = "esdreason?";
                sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                key = G1PKey.PRESATTEMP.ToString();
                sc.SingleReadStrings[key] = "tp?";
                sc.SingleReadTypes[key] = Physics.CategoryE.Temperature;
                sc.SingleReadUnits[key] = Physics.UnitE.TemperatureInCelsius;

                // SetPtPreSatTemp reads tpctl.a0? as a Celsius temperature. It is the third and
                // last channel marked SetPointWithRemoteAccess, and every channel after this point
                // is conditional.
                key = G1PKey.SetPtPreSatTemp.ToString();
                sc.SingleReadStrings[key] = "tpctl.a0?";
                sc.SingleReadTypes[key] = Physics.CategoryE.Temperature;
                sc.SingleReadUnits[key] = Physics.UnitE.TemperatureInCelsius;
                sc.SingleReadType[key] = MBasicInstrumentChannel.TypeE.SetPointWithRemoteAccess;

                // The diagnostic block is added only when the feature set reports ShowDiagChannels
                // equal to true for this object's key. The check runs once per GetIC call, so
                // switching the option takes effect only on the next call. When the option is off,
                // the returned object holds just the core channels above.
                if (Core.Controller.Instance.FeatureSet.EqualsInstrumentOption(sc.Key.ToString(), Core.OptionKeyE.ShowDiagChannels, true))
                {

                    // SATOUTTUBETEMP (tso?), tb (tb?) and EXPANSIONVALVETEMP (tev?) are extra
                    // Celsius readings. LEVELPRESAT and LEVELPRESATVALUE that follow are
                    // dimensionless.
                    key = G1PKey.SATOUTTUBETEMP.ToString();
                    sc.SingleReadStrings[key] = "tso?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Temperature;
                    sc.SingleReadUnits[key] = Physics.UnitE.TemperatureInCelsius;

                    key = G1PKey.tb.ToString();
                    sc.SingleReadStrings[key] = "tb?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Temperature;
                    sc.SingleReadUnits[key] = Physics.UnitE.TemperatureInCelsius;

                    key = G1PKey.EXPANSIONVALVETEMP.ToString();
                    sc.SingleReadStrings[key] = "tev?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Temperature;
                    sc.SingleReadUnits[key] = Physics.UnitE.TemperatureInCelsius;

                    key = G1PKey.LEVELPRESAT.ToString();
                    sc.SingleReadStrings[key] = "lp?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.LEVELPRESATVALUE.ToString();
                    sc.SingleReadStrings[key] = "lp.val?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    // The FLOWPID group starts here. Its previn and setpt entries carry the flow
                    // unit, while p, i, d and out are registered dimensionless. The fpid.p?,
                    // fpid.i?, fpid.d? and fpid.out? texts reappear later under the fpidP, fpidI,
                    // fpidD and fpidOut keys, so each of those requests is stored under two keys.
                    key = G1PKey.FLOWPIDPREVIN.ToString();
                    sc.SingleReadStrings[key] = "fpid.previn?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Flow;
                    sc.SingleReadUnits[key] = Physics.UnitE.FlowInMilliLitersPerMinute;

                    key = G1PKey.FLOWPIDSETPT.ToString();
                    sc.SingleReadStrings[key] = "fpid.setpt?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Flow;
                    sc.SingleReadUnits[key] = Physics.UnitE.FlowInMilliLitersPerMinute;

                    key = G1PKey.FLOWPIDP.ToString();
                    sc.SingleReadStrings[key] = "fpid.p?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.FLOWPIDI.ToString();
                    sc.SingleReadStrings[key] = "fpid.i?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.FLOWPIDD.ToString();
                    sc.SingleReadStrings[key] = "fpid.d?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.FLOWPIDOUT.ToString();
                    sc.SingleReadStrings[key] = "fpid.out?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    // The PSPID group has no setpt entry; the pressure set point is read as
                    // PSPIDSETPT above. Here previn is a hectopascal pressure, and p, i, d and out
                    // are dimensionless.
                    key = G1PKey.PSPIDPREVIN.ToString();
                    sc.SingleReadStrings[key] = "pspid.previn?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Pressure;
                    sc.SingleReadUnits[key] = Physics.UnitE.PressureInHectoPascal;

                    key = G1PKey.PSPIDP.ToString();
                    sc.SingleReadStrings[key] = "pspid.p?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.PSPIDI.ToString();
                    sc.SingleReadStrings[key] = "pspid.i?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.PSPIDD.ToString();
                    sc.SingleReadStrings[key] = "pspid.d?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.PSPIDOUT.ToString();
                    sc.SingleReadStrings[key] = "pspid.out?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    // The tscpid group has kp, ki and kd queries in addition to p, i, d and out.
                    // Only previn and setpt carry Celsius; the seven other entries are
                    // dimensionless.
                    key = G1PKey.TSCPIDPREVIN.ToString();
                    sc.SingleReadStrings[key] = "tscpid.previn?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Temperature;
                    sc.SingleReadUnits[key] = Physics.UnitE.TemperatureInCelsius;

                    key = G1PKey.TSCPIDSETPT.ToString();
                    sc.SingleReadStrings[key] = "tscpid.setpt?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Temperature;
                    sc.SingleReadUnits[key] = Physics.UnitE.TemperatureInCelsius;

                    key = G1PKey.TSCPIDP.ToString();
                    sc.SingleReadStrings[key] = "tscpid.p?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.TSCPIDI.ToString();
                    sc.SingleReadStrings[key] = "tscpid.i?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.TSCPIDD.ToString();
                    sc.SingleReadStrings[key] = "tscpid.d?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.TSCPIDKP.ToString();
                    sc.SingleReadStrings[key] = "tscpid.kp?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.TSCPIDKI.ToString();
                    sc.SingleReadStrings[key] = "tscpid.ki?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.TSCPIDKD.ToString();
                    sc.SingleReadStrings[key] = "tscpid.kd?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.TSCPIDOUT.ToString();
                    sc.SingleReadStrings[key] = "tscpid.out?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    // The TSHPID group follows the tscpid layout key for key, but its request
                    // texts use upper-case TSHPID. That case is kept exactly as written.
                    key = G1PKey.TSHPIDPREVIN.ToString();
                    sc.SingleReadStrings[key] = "TSHPID.previn?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Temperature;
                    sc.SingleReadUnits[key] = Physics.UnitE.TemperatureInCelsius;

                    key = G1PKey.TSHPIDSETPT.ToString();
                    sc.SingleReadStrings[key] = "TSHPID.setpt?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Temperature;
                    sc.SingleReadUnits[key] = Physics.UnitE.TemperatureInCelsius;

                    key = G1PKey.TSHPIDP.ToString();
                    sc.SingleReadStrings[key] = "TSHPID.p?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.TSHPIDI.ToString();
                    sc.SingleReadStrings[key] = "TSHPID.i?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.TSHPIDD.ToString();
                    sc.SingleReadStrings[key] = "TSHPID.d?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.TSHPIDKP.ToString();
                    sc.SingleReadStrings[key] = "TSHPID.kp?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.TSHPIDKI.ToString();
                    sc.SingleReadStrings[key] = "TSHPID.ki?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.TSHPIDKD.ToString();
                    sc.SingleReadStrings[key] = "TSHPID.kd?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.TSHPIDOUT.ToString();
                    sc.SingleReadStrings[key] = "TSHPID.out?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    // TEVPID has six entries: previn and setpt in Celsius, then p, i, d and out as
                    // dimensionless. The TPPID group below has the same shape.
                    key = G1PKey.TEVPIDPREVIN.ToString();
                    sc.SingleReadStrings[key] = "TEVPID.previn?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Temperature;
                    sc.SingleReadUnits[key] = Physics.UnitE.TemperatureInCelsius;

                    key = G1PKey.TEVPIDSETPT.ToString();
                    sc.SingleReadStrings[key] = "TEVPID.setpt?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Temperature;
                    sc.SingleReadUnits[key] = Physics.UnitE.TemperatureInCelsius;

                    key = G1PKey.TEVPIDP.ToString();
                    sc.SingleReadStrings[key] = "TEVPID.p?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.TEVPIDI.ToString();
                    sc.SingleReadStrings[key] = "TEVPID.i?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.TEVPIDD.ToString();
                    sc.SingleReadStrings[key] = "TEVPID.d?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.TEVPIDOUT.ToString();
                    sc.SingleReadStrings[key] = "TEVPID.out?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    // The TPPID previn and setpt entries are Celsius temperatures, matching TSSET
                    // and the other temperature readings.
                    key = G1PKey.TPPIDPREVIN.ToString();
                    sc.SingleReadStrings[key] = "TPPID.previn?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Temperature;
                    sc.SingleReadUnits[key] = Physics.UnitE.TemperatureInCelsius;

                    key = G1PKey.TPPIDSETPT.ToString();
                    sc.SingleReadStrings[key] = "TPPID.setpt?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Temperature;
                    sc.SingleReadUnits[key] = Physics.UnitE.TemperatureInCelsius;

                    key = G1PKey.TPPIDP.ToString();
                    sc.SingleReadStrings[key] = "TPPID.p?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.TPPIDI.ToString();
                    sc.SingleReadStrings[key] = "TPPID.i?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.TPPIDD.ToString();
                    sc.SingleReadStrings[key] = "TPPID.d?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.TPPIDOUT.ToString();
                    sc.SingleReadStrings[key] = "TPPID.out?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    // TTPID differs from the other controller groups: its previn and setpt are
                    // registered dimensionless with no unit factor, not as a temperature, pressure
                    // or flow.
                    key = G1PKey.TTPIDPREVIN.ToString();
                    sc.SingleReadStrings[key] = "TTPID.previn?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.TTPIDSETPT.ToString();
                    sc.SingleReadStrings[key] = "TTPID.setpt?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.TTPIDP.ToString();
                    sc.SingleReadStrings[key] = "TTPID.p?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.TTPIDI.ToString();
                    sc.SingleReadStrings[key] = "TTPID.i?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.TTPIDD.ToString();
                    sc.SingleReadStrings[key] = "TTPID.d?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.TTPIDOUT.ToString();
                    sc.SingleReadStrings[key] = "TTPID.out?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    // Pspidgain? and the Pspid.kp?, Pspid.ki? and Pspid.kd? queries that follow
                    // have no counterpart in the lower-case pspid group above.
                    key = G1PKey.PspidGain.ToString();
                    sc.SingleReadStrings[key] = "Pspidgain?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.PspidKp.ToString();
                    sc.SingleReadStrings[key] = "Pspid.kp?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.PspidKi.ToString();
                    sc.SingleReadStrings[key] = "Pspid.ki?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.PspidKd.ToString();
                    sc.SingleReadStrings[key] = "Pspid.kd?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    // Pspid.p?, Pspid.i?, Pspid.d? and Pspid.out? differ from the pspid.p? to
                    // pspid.out? texts above only in letter case. They are stored under separate
                    // keys, so removing one set leaves the other in place.
                    key = G1PKey.PspidP.ToString();
                    sc.SingleReadStrings[key] = "Pspid.p?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.PspidI.ToString();
                    sc.SingleReadStrings[key] = "Pspid.i?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.PspidD.ToString();
                    sc.SingleReadStrings[key] = "Pspid.d?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.PspidOut.ToString();
                    sc.SingleReadStrings[key] = "Pspid.out?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    // Ev.a0? through Ev.a3? are four dimensionless values registered in order from
                    // a0 to a3.
                    key = G1PKey.EvA0.ToString();
                    sc.SingleReadStrings[key] = "Ev.a0?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.EvA1.ToString();
                    sc.SingleReadStrings[key] = "Ev.a1?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.EvA2.ToString();
                    sc.SingleReadStrings[key] = "Ev.a2?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.EvA3.ToString();
                    sc.SingleReadStrings[key] = "Ev.a3?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    // Fpidgain? and the fpid.kp?, fpid.ki? and fpid.kd? queries that follow have
                    // no counterpart in the FLOWPID group above.
                    key = G1PKey.FpidGain.ToString();
                    sc.SingleReadStrings[key] = "Fpidgain?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.fpidKp.ToString();
                    sc.SingleReadStrings[key] = "fpid.kp?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.fpidKi.ToString();
                    sc.SingleReadStrings[key] = "fpid.ki?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.fpidKd.ToString();
                    sc.SingleReadStrings[key] = "fpid.kd?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    // These four entries store exactly the same request text as FLOWPIDP,
                    // FLOWPIDI, FLOWPIDD and FLOWPIDOUT, but under their own keys. Editing a text
                    // in one place does not change the other.
                    key = G1PKey.fpidP.ToString();
                    sc.SingleReadStrings[key] = "fpid.p?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.fpidI.ToString();
                    sc.SingleReadStrings[key] = "fpid.i?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.fpidD.ToString();
                    sc.SingleReadStrings[key] = "fpid.d?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.fpidOut.ToString();
                    sc.SingleReadStrings[key] = "fpid.out?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    // fv.a0? to fv.a3? mirror the Ev.a0? to Ev.a3? entries and close the
                    // diagnostic block. Any channel added after the closing brace becomes part of
                    // the core set instead.
                    key = G1PKey.fvA0.ToString();
                    sc.SingleReadStrings[key] = "fv.a0?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.fvA1.ToString();
                    sc.SingleReadStrings[key] = "fv.a1?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.fvA2.ToString();
                    sc.SingleReadStrings[key] = "fv.a2?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                    key = G1PKey.fvA3.ToString();
                    sc.SingleReadStrings[key] = "fv.a3?";
                    sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                    sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessWithNoFactor;

                }
                // Returns a new list holding only the configured object, so this override always
                // yields exactly one communication for the instrument.
                return new List<InstrumentCommunication>() { sc };
            }
        }
    }
}
