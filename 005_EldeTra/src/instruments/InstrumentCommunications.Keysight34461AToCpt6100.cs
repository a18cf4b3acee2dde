/*
 * Describes a set of instruments as nested InstrumentBase subclasses of the partial
 * InstrumentCommunications class. Each subclass fixes its Key and IdnConfirm, and its GetIC builds
 * the serial, network or virtual communication objects through which the instrument is found and
 * queried. GetIC fills each object with the connect, serial-number, identification and version
 * queries, the send and receive terminators, the regular expressions that confirm a reply, and
 * display labels. Some descriptors also register single-read channels in parallel dictionaries
 * keyed by an enum member name, holding query, category, unit and optionally a factor or highlight
 * flag. Four descriptors add AddGeneriChannels and AddGenericChannels2, which merge configured
 * channels into a SerialCommunication; GetIC never calls them, so a caller must run them after
 * GetIC.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using System.Windows;
using EldeTra.MVVM.Instruments.Basic;
using EldeTra.MVVM.Instruments;
using DRASATIX.WPF.Tools.Physics;

namespace EldeTra.instruments
{
    public partial class InstrumentCommunications
    {
        //*******************************
        //*      Keysight34461A         *
        //*******************************
        private class InstrumentKeysight34461A : InstrumentBase
        {
            /// <summary>
            /// Descriptor whose GetIC builds a VirtualCommunication rather than a serial one, so it
            /// sets no baud rate or timeouts; the IdnConfirm below is copied into that object by
            /// GetIC, so changing it changes what the communication object carries too.
            /// </summary>
            public override KeyE Key { get; protected set; } = KeyE.Keysight34461A;
            public override string IdnConfirm { get; protected set; } = "Keysight34461A";

            /// <summary>
            /// Returns a one-element list. ConnectRequest and SnRequest are the same query, and
            /// both confirm regexes accept any reply that contains the model text anywhere, since
            /// they begin and end with .* around it.
            /// </summary>
            internal override List<InstrumentCommunication> GetIC()
            {
                VirtualCommunication ic = new VirtualCommunication(Key);

                ic.AutoDiscover = 0;
                ic.ConnectRequest = "sn?";
                ic.SnRequest = "sn?";
                ic.SnConfirmRegex = "";
                ic.IdnRequests.Add("id?");
                ic.IdRequest = "id?";
                ic.IdConfirmRegex = ".*Keysight34461A.*";
                // CR LF ends both what is sent and what is expected back.
                ic.TerminatorSend = "\r\n";
                ic.TerminatorReceive = "\r\n";
                ic.VersionRequest = "fwver?";
                ic.IdnConfirmRegex = ".*Keysight34461A.*";
                ic.IdnConfirm = IdnConfirm;
                ic.Label = "Keysight34461A DMM";
                ic.Company = "Keysight";

                // Channel keys are enum member names taken through ToString, so renaming
                // Keysight34461AKey.Voltage changes the dictionary key that any lookup by string
                // must match. Both channels here get an empty request string, a category and a
                // unit, but no factor, highlight or regex entry.
                string key = Keysight34461AKey.Voltage.ToString();
                ic.SingleReadStrings[key] = "";
                ic.SingleReadTypes[key] = Physics.CategoryE.Voltage;
                ic.SingleReadUnits[key] = Physics.UnitE.VoltageInVolts;

                // The key variable is reused; this second channel is reported as a dimensionless
                // percentage rather than in volts.
                key = Keysight34461AKey.Error.ToString();
                ic.SingleReadStrings[key] = "";
                ic.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                ic.SingleReadUnits[key] = Physics.UnitE.DimensionlessInPercent;

                return new List<InstrumentCommunication> { ic };
            }

            /// <summary>
            /// Merges two channel sets into ic: first the caller's optional channels, then the set
            /// that GenericChannels.GetChannels returns for model. Because AddGenericChannels2
            /// skips any key already present, whatever is added first wins: keys set by GetIC beat
            /// both sets, and caller channels beat the model's set for the same key. A null
            /// channels argument is simply skipped. Entries are written into the object ic refers
            /// to; the reference itself is not reassigned.
            /// </summary>
            internal void AddGeneriChannels(ref SerialCommunication ic, string model, GenericChannels channels = null)
            {
                // The model's set is fetched before either merge runs, although it is applied
                // second.
                GenericChannels genericChannels = GenericChannels.GetChannels(model);
                AddGenericChannels2(ref ic, channels, model); ;
                AddGenericChannels2(ref ic, genericChannels, model);
            }

            /// <summary>
            /// Adds each enabled channel to ic's single-read dictionaries. A null set or a null
            /// ChannelList returns at once with ic unchanged.
            /// </summary>
            internal void AddGenericChannels2(ref SerialCommunication ic, GenericChannels channels, string model)
            {
                if (channels == null || channels.ChannelList == null)
                {
                    return;
                }
                foreach (GenericChannel c in channels.ChannelList)
                {
                    // Disabled channels are skipped, and so is any channel whose key lowers to
                    // example, so Example and EXAMPLE are skipped as well.
                    if (c.Enabled && c.Key.ToLower().CompareTo("example") != 0)
                    {
                        // The duplicate test looks only at SingleReadStrings, so it depends on
                        // every channel having an entry there. On a clash the existing entries
                        // stay as they were, a warning is shown, and the loop moves on to the next
                        // channel.
                        if (ic.SingleReadStrings.ContainsKey(c.Key))
                        {
                            // The modal box blocks until dismissed, once for every duplicated key.
                            System.Windows.MessageBox.Show($"Duplicated key '{c.Key}' in .\\settings\\{model}\\ChannelConfig.xml", "Channel configuration warning",
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                        else
                        {
                            string key = c.Key;
                            // One entry per dictionary under the same key keeps the parallel maps
                            // aligned; the unit stored is UnitMachine.
                            ic.SingleReadStrings[key] = c.Code;
                            ic.SingleReadTypes[key] = c.Category;
                            ic.SingleReadUnits[key] = c.UnitMachine;
                            ic.SingleReadIsHighlighted[key] = c.IsHighlighted;
                            // The stored factor is the reciprocal of the configured Factor,
                            // whereas the hard-coded channels elsewhere in this file store their
                            // factor as given, for example 10.
                            ic.SingleReadFactor[key] = 1 / c.Factor;
                            // A regex entry is written only when one is configured, so a channel
                            // without one leaves SingleReadRegex with no entry for its key.
                            if (!string.IsNullOrEmpty(c.Regex))
                            {
                                ic.SingleReadRegex[key] = c.Regex;
                            }
                        }
                    }
                }
            }

        }


        //*******************************
        //*        B2902A               *
        //*******************************
        private class InstrumentKeysightB2902A : InstrumentBase
        {
            /// <summary>
            /// Serial descriptor for which GetIC registers no channels of its own; in this class
            /// only the merge methods below add any.
            /// </summary>
            public override KeyE Key { get; protected set; } = KeyE.KeysightB2902A;
            public override string IdnConfirm { get; protected set; } = "B2902A";

            /// <summary>
            /// Same sn?, id? and fwver? queries and CR LF terminators as the virtual descriptor
            /// above, but over a serial link at 9600 baud with write and read timeouts of 1000
            /// each.
            /// </summary>
            internal override List<InstrumentCommunication> GetIC()
            {
                SerialCommunication ic = new SerialCommunication(Key);

                ic.AutoDiscover = 0;
                ic.BaudRate = 9600;
                ic.WriteTimeOut = 1000;
                ic.ReadTimeOut = 1000;
                ic.ConnectRequest = "sn?";
                ic.SnRequest = "sn?";
                ic.SnConfirmRegex = "";
                ic.IdnRequests.Add("id?");
                ic.IdRequest = "id?";
                // Both regexes accept any reply containing B2902A anywhere.
                ic.IdConfirmRegex = ".*B2902A.*";
                ic.TerminatorSend = "\r\n";
                ic.TerminatorReceive = "\r\n";
                ic.VersionRequest = "fwver?";
                ic.IdnConfirmRegex = ".*B2902A.*";
                ic.IdnConfirm = IdnConfirm;
                ic.Label = "B2902";
                ic.Company = "Keysight";

                return new List<InstrumentCommunication> { ic };
            }

            /// <summary>
            /// Same two-stage merge as in the virtual descriptor: caller channels first, then the
            /// model's set, with keys added earlier winning.
            /// </summary>
            internal void AddGeneriChannels(ref SerialCommunication ic, string model, GenericChannels channels = null)
            {
                GenericChannels genericChannels = GenericChannels.GetChannels(model);
                AddGenericChannels2(ref ic, channels, model); ;
                AddGenericChannels2(ref ic, genericChannels, model); ;
            }

            /// <summary>
            /// Same filter and write steps: disabled or example-named channels are skipped,
            /// duplicates produce a warning and keep the existing entry, the factor is stored as a
            /// reciprocal, and a regex is stored only when present.
            /// </summary>
            internal void AddGenericChannels2(ref SerialCommunication ic, GenericChannels channels, string model)
            {
                if (channels == null || channels.ChannelList == null)
                {
                    return;
                }
                foreach (GenericChannel c in channels.ChannelList)
                {
                    if (c.Enabled && c.Key.ToLower().CompareTo("example") != 0)
                    {
                        if (ic.SingleReadStrings.ContainsKey(c.Key))
                        {
                            System.Windows.MessageBox.Show($"Duplicated key '{c.Key}' in .\\settings\\{model}\\ChannelConfig.xml", "Channel configuration warning",
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                        else
                        {
                            string key = c.Key;
                            ic.SingleReadStrings[key] = c.Code;
                            ic.SingleReadTypes[key] = c.Category;
                            ic.SingleReadUnits[key] = c.UnitMachine;
                            ic.SingleReadIsHighlighted[key] = c.IsHighlighted;
                            // Reciprocal of the configured factor, as in the other merge methods.
                            ic.SingleReadFactor[key] = 1 / c.Factor;
                            if (!string.IsNullOrEmpty(c.Regex))
                            {
                                ic.SingleReadRegex[key] = c.Regex;
                            }
                        }
                    }
                }
            }

        }


        //*******************************
        //*       Fensor HG101WR             *
        //*******************************
        private class InstrumentFensorHG101 : InstrumentBase
        {
            /// <summary>
            /// Serial descriptor with colon-prefixed queries and CR as the terminator in both
            /// directions; it registers no channels.
            /// </summary>
            public override KeyE Key { get; protected set; } = KeyE.FensorHG101;
            public override string IdnConfirm { get; protected set; } = "Fensor HG-101";

            /// <summary>
            /// Write and read timeouts of 500, half the 1000 used by the descriptors above;
            /// AutoDiscover is 1 here where those set 0.
            /// </summary>
            internal override List<InstrumentCommunication> GetIC()
            {
                SerialCommunication ic = new SerialCommunication(Key);

                ic.AutoDiscover = 1;
                ic.BaudRate = 9600;
                ic.WriteTimeOut = 500;
                ic.ReadTimeOut = 500;
                ic.ConnectRequest = ":SN?";
                ic.SnRequest = ":SN?";
                ic.SnConfirmRegex = "";
                // The same :ID? query is used both as the IDN request and as the ID request.
                ic.IdnRequests.Add(":ID?");
                ic.IdnConfirm = IdnConfirm;
                ic.IdnConfirmRegex = "";
                ic.IdRequest = ":ID?";
                ic.IdConfirmRegex = "";
                ic.TerminatorSend = "\r";
                ic.TerminatorReceive = "\r";
                ic.VersionRequest = ":FW?";
                ic.Label = "HG-101";
                ic.Company = "Fensor";

                return new List<InstrumentCommunication> { ic };
            }
        }


        //*******************************
        //*       FensorHG201         *
        //*******************************
        private class InstrumentFensorHG201 : InstrumentBase
        {
            /// <summary>
            /// Link settings match the previous descriptor line for line; this one also registers
            /// six single-read channels.
            /// </summary>
            public override KeyE Key { get; protected set; } = KeyE.FensorHG201;
            public override string IdnConfirm { get; protected set; } = "Fensor HG-201";

            /// <summary>
            /// Only Key, IdnConfirm, Label and the channel block below differ from the previous
            /// GetIC.
            /// </summary>
            internal override List<InstrumentCommunication> GetIC()
            {
                SerialCommunication ic = new SerialCommunication(Key);

                ic.AutoDiscover = 1;
                ic.BaudRate = 9600;
                ic.WriteTimeOut = 500;
                ic.ReadTimeOut = 500;
                ic.ConnectRequest = ":SN?";
                ic.SnRequest = ":SN?";
                ic.SnConfirmRegex = "";
                ic.IdnRequests.Add(":ID?");
                ic.IdnConfirm = IdnConfirm;
                ic.IdnConfirmRegex = "";
                ic.IdRequest = ":ID?";
                ic.IdConfirmRegex = "";
                ic.TerminatorSend = "\r";
                ic.TerminatorReceive = "\r";
                ic.VersionRequest = ":FW?";
                ic.Label = "HG-201";
                ic.Company = "Fensor";

                // Six channels follow in actual/set-point pairs for control, humidity and
                // temperature; each set-point query is its actual query with SET inserted before
                // the question mark, as :RH? becomes :RHSET?. Every one is stored as not
                // highlighted.
                string key = InstrumentFensorHG201Key.ActualControl.ToString();
                ic.SingleReadStrings[key] = ":CTRL?";
                ic.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                ic.SingleReadUnits[key] = Physics.UnitE.DimensionlessInPercent;
                ic.SingleReadIsHighlighted[key] = false;

                key = InstrumentFensorHG201Key.ActualHumidity.ToString();
                ic.SingleReadStrings[key] = ":RH?";
                ic.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                ic.SingleReadUnits[key] = Physics.UnitE.DimensionlessInPercent;
                // Humidity and temperature, actual and set point, carry a factor of 10; the two
                // control channels get no factor entry at all.
                ic.SingleReadFactor[key] = 10;
                ic.SingleReadIsHighlighted[key] = false;

                key = InstrumentFensorHG201Key.ActualTemperature.ToString();
                ic.SingleReadStrings[key] = ":T?";
                // The temperature channels are in degrees Celsius; the other four are
                // dimensionless percentages.
                ic.SingleReadTypes[key] = Physics.CategoryE.Temperature;
                ic.SingleReadUnits[key] = Physics.UnitE.TemperatureInCelsius;
                ic.SingleReadFactor[key] = 10;
                ic.SingleReadIsHighlighted[key] = false;

                key = InstrumentFensorHG201Key.SetPtControl.ToString();
                ic.SingleReadStrings[key] = ":CTRLSET?";
                ic.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                ic.SingleReadUnits[key] = Physics.UnitE.DimensionlessInPercent;
                ic.SingleReadIsHighlighted[key] = false;

                key = InstrumentFensorHG201Key.SetPtHumidity.ToString();
                ic.SingleReadStrings[key] = ":RHSET?";
                ic.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                ic.SingleReadUnits[key] = Physics.UnitE.DimensionlessInPercent;
                ic.SingleReadFactor[key] = 10;
                ic.SingleReadIsHighlighted[key] = false;

                key = InstrumentFensorHG201Key.SetPtTemperature.ToString();
                ic.SingleReadStrings[key] = ":TSET?";
                ic.SingleReadTypes[key] = Physics.CategoryE.Temperature;
                ic.SingleReadUnits[key] = Physics.UnitE.TemperatureInCelsius;
                ic.SingleReadFactor[key] = 10;
                ic.SingleReadIsHighlighted[key] = false;

                return new List<InstrumentCommunication> { ic };
            }
        }


        //*******************************
        //*       Fluke2100         *
        //*******************************
        private class InstrumentFluke2100 : InstrumentBase
        {
            /// <summary>
            /// IdnConfirm is just the model number, which is also the only text the named group
            /// value can capture in the regexes below.
            /// </summary>
            public override KeyE Key { get; protected set; } = KeyE.Fluke2100;
            public override string IdnConfirm { get; protected set; } = "2100";

            /// <summary>
            /// Serial at 2400 baud with a write timeout of 200 and a read timeout of 500; commands
            /// end with CR, but replies are expected to end with CR LF.
            /// </summary>
            internal override List<InstrumentCommunication> GetIC()
            {
                SerialCommunication ic = new SerialCommunication(Key);

                ic.AutoDiscover = 1;
                ic.BaudRate = 2400;
                ic.WriteTimeOut = 200;
                ic.ReadTimeOut = 500;
                // Connect, serial-number and version requests are empty strings; *ver is the only
                // query set for this instrument.
                ic.ConnectRequest = "";
                ic.SnRequest = "";
                ic.SnConfirmRegex = "";
                ic.IdRequest = "*ver";
                // The named group value must read exactly 2100, and the dots are unescaped, so
                // they match any character. Example: the reply ver,2100, 1.5 matches, with ver
                // then the comma as the first dot, value = 2100, a comma, a space, 1, the second
                // dot on the literal dot, and 5.
                ic.IdConfirmRegex = "\\s*ver.(?<value>2100),\\s*\\d*.\\d*";
                ic.TerminatorSend = "\r";
                ic.TerminatorReceive = "\r\n";
                ic.VersionRequest = "";
                ic.IdnRequests.Add("*ver");
                ic.IdnConfirmRegex = "\\s*ver.(?<value>2100),\\s*\\d*.\\d*";
                ic.IdnConfirm = IdnConfirm;
                ic.Label = "Fluke2100";
                ic.Company = "Fluke";

                return new List<InstrumentCommunication> { ic };
            }
        }

        //*******************************
        //*       Fluke7011         *
        //*******************************
        private class InstrumentFluke7011 : InstrumentBase
        {
            /// <summary>
            /// Same shape as the previous descriptor; only the model number in IdnConfirm, in both
            /// regexes and in the label differs.
            /// </summary>
            public override KeyE Key { get; protected set; } = KeyE.Fluke7011;
            public override string IdnConfirm { get; protected set; } = "7011";

            internal override List<InstrumentCommunication> GetIC()
            {
                SerialCommunication ic = new SerialCommunication(Key);

                ic.AutoDiscover = 1;
                ic.BaudRate = 2400;
                ic.WriteTimeOut = 200;
                ic.ReadTimeOut = 500;
                ic.ConnectRequest = "";
                ic.SnRequest = "";
                ic.SnConfirmRegex = "";
                ic.IdRequest = "*ver";
                // Here the group value must read 7011; a reply such as ver,7011, 2.0 matches.
                ic.IdConfirmRegex = "\\s*ver.(?<value>7011),\\s*\\d*.\\d*";
                ic.TerminatorSend = "\r";
                ic.TerminatorReceive = "\r\n";
                ic.VersionRequest = "";
                ic.IdnRequests.Add("*ver");
                ic.IdnConfirmRegex = "\\s*ver.(?<value>7011),\\s*\\d*.\\d*";
                ic.IdnConfirm = IdnConfirm;
                ic.Label = "Fluke7011";
                ic.Company = "Fluke";

                return new List<InstrumentCommunication> { ic };
            }
        }

        //*******************************
        //*       Fluke7340             *
        //*******************************
        private class InstrumentFluke7340 : InstrumentBase
        {
            /// <summary>
            /// Third descriptor of the same shape, with 7340 as the model number in IdnConfirm,
            /// both regexes and the label.
            /// </summary>
            public override KeyE Key { get; protected set; } = KeyE.Fluke7340;
            public override string IdnConfirm { get; protected set; } = "7340";

            internal override List<InstrumentCommunication> GetIC()
            {
                SerialCommunication ic = new SerialCommunication(Key);

                ic.AutoDiscover = 1;
                ic.BaudRate = 2400;
                ic.WriteTimeOut = 200;
                ic.ReadTimeOut = 500;
                ic.ConnectRequest = "";
                ic.SnRequest = "";
                ic.SnConfirmRegex = "";
                ic.IdRequest = "*ver";
                // The group value must read 7340, for example from ver,7340, 1.2.
                ic.IdConfirmRegex = "\\s*ver.(?<value>7340),\\s*\\d*.\\d*";
                ic.TerminatorSend = "\r";
                ic.TerminatorReceive = "\r\n";
                ic.VersionRequest = "";
                ic.IdnRequests.Add("*ver");
                ic.IdnConfirmRegex = "\\s*ver.(?<value>7340),\\s*\\d*.\\d*";
                ic.IdnConfirm = IdnConfirm;
                ic.Label = "Fluke7340";
                ic.Company = "Fluke";

                return new List<InstrumentCommunication> { ic };
            }
        }


        //*******************************
        //*       Fluke8558A         *
        //*******************************
        private class InstrumentFluke8558A : InstrumentBase
        {
            /// <summary>
            /// Serial counterpart of the virtual descriptor at the top: same queries and CR LF
            /// terminators, 9600 baud, timeouts of 1000, and both regexes look for the model text
            /// as a substring.
            /// </summary>
            public override KeyE Key { get; protected set; } = KeyE.Fluke8558A;
            public override string IdnConfirm { get; protected set; } = "Fluke8558A";

            /// <summary>
            /// Registers no channels; the merge methods below are the only place in this class that
            /// adds any.
            /// </summary>
            internal override List<InstrumentCommunication> GetIC()
            {
                SerialCommunication ic = new SerialCommunication(Key);

                ic.AutoDiscover = 0;
                ic.BaudRate = 9600;
                ic.WriteTimeOut = 1000;
                ic.ReadTimeOut = 1000;
                ic.ConnectRequest = "sn?";
                ic.SnRequest = "sn?";
                ic.SnConfirmRegex = "";
                ic.IdnRequests.Add("id?");
                ic.IdRequest = "id?";
                ic.IdConfirmRegex = ".*Fluke8558A.*";
                ic.TerminatorSend = "\r\n";
                ic.TerminatorReceive = "\r\n";
                ic.VersionRequest = "fwver?";
                ic.IdnConfirmRegex = ".*Fluke8558A.*";
                ic.IdnConfirm = IdnConfirm;
                ic.Label = "Fluke8558A DMM";
                ic.Company = "Fluke";

                return new List<InstrumentCommunication> { ic };
            }

            /// <summary>
            /// Same merge order as above; since GetIC adds no channels here, a warning appears only
            /// for keys repeated within or between the caller's set and the model's set.
            /// </summary>
            internal void AddGeneriChannels(ref SerialCommunication ic, string model, GenericChannels channels = null)
            {
                GenericChannels genericChannels = GenericChannels.GetChannels(model);
                AddGenericChannels2(ref ic, channels, model); ;
                AddGenericChannels2(ref ic, genericChannels, model); ;
            }

            /// <summary>
            /// Null sets return early; otherwise each enabled, non-example channel is added unless
            /// its key is already in SingleReadStrings.
            /// </summary>
            internal void AddGenericChannels2(ref SerialCommunication ic, GenericChannels channels, string model)
            {
                if (channels == null || channels.ChannelList == null)
                {
                    return;
                }
                foreach (GenericChannel c in channels.ChannelList)
                {
                    if (c.Enabled && c.Key.ToLower().CompareTo("example") != 0)
                    {
                        if (ic.SingleReadStrings.ContainsKey(c.Key))
                        {
                            System.Windows.MessageBox.Show($"Duplicated key '{c.Key}' in .\\settings\\{model}\\ChannelConfig.xml", "Channel configuration warning",
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                        else
                        {
                            string key = c.Key;
                            ic.SingleReadStrings[key] = c.Code;
                            ic.SingleReadTypes[key] = c.Category;
                            ic.SingleReadUnits[key] = c.UnitMachine;
                            ic.SingleReadIsHighlighted[key] = c.IsHighlighted;
                            // Reciprocal of the configured factor again, unlike the factors
                            // written as given in GetIC bodies.
                            ic.SingleReadFactor[key] = 1 / c.Factor;
                            if (!string.IsNullOrEmpty(c.Regex))
                            {
                                ic.SingleReadRegex[key] = c.Regex;
                            }
                        }
                    }
                }
            }

        }


        //*******************************
        //*       QrometricFPG100       *
        //*******************************
        public class InstrumentQrometricFPG100 : InstrumentBase
        {
            /// <summary>
            /// Public, unlike the other descriptors here, together with its ChannelKeyE enum, so
            /// code outside InstrumentCommunications can name this type and its channel names.
            /// </summary>
            public override KeyE Key { get; protected set; } = KeyE.QrometricFPG100;
            public override string IdnConfirm { get; protected set; } = "QrometricFPG100";
            /// <summary>
            /// Channel names in a fixed order; their ToString names are the form in which the other
            /// descriptors in this file key their channels.
            /// </summary>
            public enum ChannelKeyE
            {
                SatTemp,
                SatTempCont,
                ActualSatPress,
                ActualChamberTemp,
                ActualChamberPress,
                ActualStatus,
                Ramp,
                ActualRHPcTc,
                ActualRHPcTs,
                ActualDewPoint,
                ActualFrostPoint,
                ValveFlow,
                ValveExpansion,
                SatTempSP,
                SetPtSatPress,
                SetPtRamp,
                SetPtDewPoint,
                SetPtFrostPoint,
                CalcDewPoint,
                CalcFrostPoint,
                SetPtRHPcTc,
                SetPtRHPcTs,
                SetPtCtrlMode,
            }
            /// <summary>
            /// Builds two links for the same instrument and returns them in the order serial, then
            /// Ethernet; both share Key, IdnConfirm and Company but use different query sets and
            /// labels.
            /// </summary>
            internal override List<InstrumentCommunication> GetIC()
            {
                SerialCommunication ic = new SerialCommunication(Key);

                // The only GetIC here that sets IsEnabled explicitly; its serial timeouts of 2000
                // are the longest in this file.
                ic.IsEnabled = true;
                ic.AutoDiscover = 1;
                ic.BaudRate = 9600;
                ic.WriteTimeOut = 2000;
                ic.ReadTimeOut = 2000;
                ic.ConnectRequest = "DSN";
                ic.SnRequest = "DSN";
                ic.SnConfirmRegex = "";
                ic.IdnRequests.Add("MDL");
                ic.IdRequest = "MDL";
                // Accepts any reply containing FPG, then any text, then -100; the plain reply
                // FPG-100 matches with the middle part empty.
                ic.IdConfirmRegex = ".*FPG.*-100.*";
                ic.TerminatorSend = "\r\n";
                ic.TerminatorReceive = "\r\n";
                ic.VersionRequest = "";
                ic.IdnConfirmRegex = ".*FPG.*-100.*";
                ic.IdnConfirm = IdnConfirm;
                ic.Label = "Qrometric FPG-100";
                ic.Company = "Qrometric";

                // The network link sets Port and an empty Serial; its serial-number,
                // identification and version queries (DBSer, DNN, CFV) differ from the serial
                // link's DSN and MDL.
                EthernetCommunication ec = new EthernetCommunication(Key);

                ec.AutoDiscover = 1;
                ec.Port = 6341;
                ec.Serial = "";
                ec.ConnectRequest = "DBSer";
                ec.SnRequest = "DBSer";
                ec.SnConfirmRegex = "";
                ec.IdnRequests.Add("DNN");
                ec.IdRequest = "DNN";
                ec.IdConfirmRegex = "";
                ec.TerminatorSend = "\r\n";
                ec.TerminatorReceive = "\r\n";
                ec.VersionRequest = "CFV";
                ec.IdnConfirmRegex = "";
                ec.IdnConfirm = IdnConfirm;
                ec.Label = "FPG-100";
                ec.Company = "Qrometric";

                return new List<InstrumentCommunication> { ic, ec };
            }

            /// <summary>
            /// Merges caller channels first and then the model's channels into the object passed as
            /// ic, with keys added first winning; nothing here touches the Ethernet link.
            /// </summary>
            internal void AddGeneriChannels(ref SerialCommunication ic, string model, GenericChannels channels = null)
            {
                GenericChannels genericChannels = GenericChannels.GetChannels(model);
                AddGenericChannels2(ref ic, channels, model); ;
                AddGenericChannels2(ref ic, genericChannels, model); ;
            }

            /// <summary>
            /// Same filtering as the other merge methods: a null set or list changes nothing,
            /// disabled and example-named channels are skipped, and duplicate keys keep their first
            /// entry after a warning.
            /// </summary>
            internal void AddGenericChannels2(ref SerialCommunication ic, GenericChannels channels, string model)
            {
                if (channels == null || channels.ChannelList == null)
                {
                    return;
                }
                foreach (GenericChannel c in channels.ChannelList)
                {
                    if (c.Enabled && c.Key.ToLower().CompareTo("example") != 0)
                    {
                        if (ic.SingleReadStrings.ContainsKey(c.Key))
                        {
                            System.Windows.MessageBox.Show($"Duplicated key '{c.Key}' in .\\settings\\{model}\\ChannelConfig.xml", "Channel configuration warning",
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                        else
                        {
                            string key = c.Key;
                            ic.SingleReadStrings[key] = c.Code;
                            ic.SingleReadTypes[key] = c.Category;
                            ic.SingleReadUnits[key] = c.UnitMachine;
                            ic.SingleReadIsHighlighted[key] = c.IsHighlighted;
                            // Reciprocal of the configured factor, as in every merge method of
                            // this file.
                            ic.SingleReadFactor[key] = 1 / c.Factor;
                            if (!string.IsNullOrEmpty(c.Regex))
                            {
                                ic.SingleReadRegex[key] = c.Regex;
                            }
                        }
                    }
                }
            }

        }

        //*******************************
        //*       LNISwissGasSonimix       *
        //*******************************
        private class InstrumentLNISwissGasSonimix : InstrumentBase
        {
            /// <summary>
            /// Serial descriptor with AutoDiscover 0 whose IdnConfirm and Label hold the same text.
            /// </summary>
            public override KeyE Key { get; protected set; } = KeyE.LNISwissGasSonimix;
            public override string IdnConfirm { get; protected set; } = "Sonimix-2106-1024";

            /// <summary>
            /// Sends *ver as the ID request with CR out and CR LF expected back; the IDN request
            /// list receives an empty-string entry, and every confirm regex is an empty string.
            /// </summary>
            internal override List<InstrumentCommunication> GetIC()
            {
                SerialCommunication ic = new SerialCommunication(Key);

                ic.AutoDiscover = 0;
                ic.BaudRate = 9600;
                ic.WriteTimeOut = 200;
                ic.ReadTimeOut = 500;
                ic.ConnectRequest = "";
                ic.SnRequest = "";
                ic.SnConfirmRegex = "";
                ic.IdRequest = "*ver";
                ic.IdConfirmRegex = "";
                ic.TerminatorSend = "\r";
                ic.TerminatorReceive = "\r\n";
                ic.VersionRequest = "";
                ic.IdnRequests.Add("");
                ic.IdnConfirmRegex = "";
                ic.IdnConfirm = IdnConfirm;
                ic.Label = "Sonimix-2106-1024";
                ic.Company = "LNISwissGas";

                return new List<InstrumentCommunication> { ic };
            }
        }

        //*******************************
        //*       PanasonicKT4R         *
        //*******************************
        private class InstrumentPanasonicKT4R : InstrumentBase
        {
            /// <summary>
            /// Differs from the next descriptor only in Key, IdnConfirm, Label and Company; both
            /// use ID? as the ID request at 9600 baud with timeouts of 200 and 500.
            /// </summary>
            public override KeyE Key { get; protected set; } = KeyE.PanasonicKT4R;
            public override string IdnConfirm { get; protected set; } = "PanasonicKT4R";

            /// <summary>
            /// Like the previous descriptor, the IDN request list receives an empty-string entry
            /// while ID? is set as IdRequest.
            /// </summary>
            internal override List<InstrumentCommunication> GetIC()
            {
                SerialCommunication ic = new SerialCommunication(Key);

                ic.AutoDiscover = 0;
                ic.BaudRate = 9600;
                ic.WriteTimeOut = 200;
                ic.ReadTimeOut = 500;
                ic.ConnectRequest = "";
                ic.SnRequest = "";
                ic.SnConfirmRegex = "";
                ic.IdnRequests.Add("");
                ic.IdRequest = "ID?";
                ic.IdConfirmRegex = "";
                ic.TerminatorSend = "\r";
                ic.TerminatorReceive = "\r\n";
                ic.VersionRequest = "";
                ic.IdnConfirmRegex = "";
                ic.IdnConfirm = IdnConfirm;
                ic.Label = "KT4R";
                ic.Company = "Panasonic";

                return new List<InstrumentCommunication> { ic };
            }
        }

        //*******************************
        //*       ShinkoFCR         *
        //*******************************
        private class InstrumentShinkoFCR : InstrumentBase
        {
            /// <summary>
            /// Same link settings as the previous descriptor; see its comment.
            /// </summary>
            public override KeyE Key { get; protected set; } = KeyE.ShinkoFCR;
            public override string IdnConfirm { get; protected set; } = "ShinkoFCR";

            internal override List<InstrumentCommunication> GetIC()
            {
                SerialCommunication ic = new SerialCommunication(Key);

                ic.AutoDiscover = 0;
                ic.BaudRate = 9600;
                ic.WriteTimeOut = 200;
                ic.ReadTimeOut = 500;
                ic.ConnectRequest = "";
                ic.SnRequest = "";
                ic.SnConfirmRegex = "";
                ic.IdnRequests.Add("");
                ic.IdRequest = "ID?";
                ic.IdConfirmRegex = "";
                ic.TerminatorSend = "\r";
                ic.TerminatorReceive = "\r\n";
                ic.VersionRequest = "";
                ic.IdnConfirmRegex = "";
                ic.IdnConfirm = IdnConfirm;
                ic.Label = "FCR";
                ic.Company = "Shinko";

                return new List<InstrumentCommunication> { ic };
            }
        }

        //*******************************
        //*       SrsBGA244             *
        //*******************************
        private class InstrumentSrsBGA244 : InstrumentBase
        {
            /// <summary>
            /// The only descriptor here that takes its serial number from the identification reply:
            /// SnRequest is *IDN? and SnConfirmRegex captures the number.
            /// </summary>
            public override KeyE Key { get; protected set; } = KeyE.SrsBGA244;
            public override string IdnConfirm { get; protected set; } = "BGA244HP";

            internal override List<InstrumentCommunication> GetIC()
            {
                SerialCommunication ic = new SerialCommunication(Key);

                ic.AutoDiscover = 1;
                ic.BaudRate = 9600;
                ic.WriteTimeOut = 300;
                ic.ReadTimeOut = 300;
                ic.ConnectRequest = "";
                ic.SnRequest = "*IDN?";
                // The named group value takes the digits right after s/n; for a reply with the
                // required prefix followed by HP,s/n012345,build7, the value is 012345.
                ic.SnConfirmRegex = ".*Stanford Research Systems,BGA244.*,s\\/n(?<value>\\d*),build.*";
                ic.IdnRequests.Add("*IDN?");
                ic.IdnConfirm = IdnConfirm;
                ic.IdnConfirmRegex = ".*Stanford Research Systems,BGA244.*";
                ic.IdRequest = "*IDN?";
                ic.IdConfirmRegex = ".*Stanford Research Systems,BGA244.*";
                // CR ends both sent commands and received replies here.
                ic.TerminatorSend = "\r";
                ic.TerminatorReceive = "\r";
                ic.VersionRequest = "";
                ic.Label = "BGA244HP";
                ic.Company = "SRS";

                // Five channels; PUSR is the only one with a physical category, pressure in
                // hectopascal, and the other four are dimensionless percentages. None is
                // highlighted and none has a factor entry.
                string key = InstrumentSrsBGA244Key.MSMD.ToString();
                ic.SingleReadStrings[key] = "MSMD?";
                ic.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                ic.SingleReadUnits[key] = Physics.UnitE.DimensionlessInPercent;
                ic.SingleReadIsHighlighted[key] = false;

                key = InstrumentSrsBGA244Key.UNCT.ToString();
                ic.SingleReadStrings[key] = "UNCT?";
                ic.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                ic.SingleReadUnits[key] = Physics.UnitE.DimensionlessInPercent;
                ic.SingleReadIsHighlighted[key] = false;


                key = InstrumentSrsBGA244Key.SSOS.ToString();
                ic.SingleReadStrings[key] = "SSOS?";
                ic.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                ic.SingleReadUnits[key] = Physics.UnitE.DimensionlessInPercent;
                ic.SingleReadIsHighlighted[key] = false;


                key = InstrumentSrsBGA244Key.NSOS.ToString();
                ic.SingleReadStrings[key] = "NSOS?";
                ic.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                ic.SingleReadUnits[key] = Physics.UnitE.DimensionlessInPercent;
                ic.SingleReadIsHighlighted[key] = false;


                key = InstrumentSrsBGA244Key.PUSR.ToString();
                ic.SingleReadStrings[key] = "PUSR?";
                ic.SingleReadTypes[key] = Physics.CategoryE.Pressure;
                ic.SingleReadUnits[key] = Physics.UnitE.PressureInHectoPascal;
                ic.SingleReadIsHighlighted[key] = false;

                return new List<InstrumentCommunication> { ic };
            }
        }

        //*******************************
        //*       Cpt6100         *
        //*******************************
        private class InstrumentCpt6100 : InstrumentBase
        {
            /// <summary>
            /// Serial descriptor in which one query string does every job of identification.
            /// </summary>
            public override KeyE Key { get; protected set; } = KeyE.Cpt6100;
            public override string IdnConfirm { get; protected set; } = "Cpt6100";

            /// <summary>
            /// Timeouts of 100 for write and read are the shortest in this file; #*ID? serves as
            /// connect, serial-number, identification and version request.
            /// </summary>
            internal override List<InstrumentCommunication> GetIC()
            {
                SerialCommunication ic = new SerialCommunication(Key);

                ic.AutoDiscover = 1;
                ic.BaudRate = 9600;
                ic.WriteTimeOut = 100;
                ic.ReadTimeOut = 100;
                ic.ConnectRequest = "#*ID?";
                ic.SnRequest = "#*ID?";
                ic.SnConfirmRegex = "";
                ic.IdnRequests.Add("#*ID?");
                ic.IdRequest = "#*ID?";
                ic.IdConfirmRegex = "";
                ic.TerminatorSend = "\r";
                ic.TerminatorReceive = "\r\n";
                ic.VersionRequest = "#*ID?";
                // Only the IDN check has a pattern: a space, any text, then a space directly
                // before the upper-case manufacturer token, which must be followed by a comma;
                // since .*? may match nothing, two spaces with the second right before that token
                // are enough.
                ic.IdnConfirmRegex = ".*? .*? MENSOR,.*";
                ic.IdnConfirm = IdnConfirm;
                ic.Label = "CPT 6100 Pressure Transducer";
                ic.Company = "Mensor";

                return new List<InstrumentCommunication> { ic };
            }
        }
    }
}
