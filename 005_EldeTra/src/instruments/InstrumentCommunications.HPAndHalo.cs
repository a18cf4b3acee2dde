/*
 * Describes three serial instruments for the partial InstrumentCommunications class. Each nested
 * class fixes its Key and IdnConfirm text, and its GetIC builds one SerialCommunication with port
 * settings, request strings, reply-matching regexes, terminators and labels, returned in a
 * one-item list. The two HP classes also have methods that copy enabled channel definitions into
 * that SerialCommunication's SingleRead dictionaries. All of those dictionaries are keyed by the
 * channel key, so the read string, type, unit, highlight flag, factor and optional regex for one
 * key stay together. The Halo class instead writes its two channels straight into those
 * dictionaries inside GetIC.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight.Messaging;
using DRASATIX.WPF.Tools.Physics;

namespace EldeTra.instruments
{
    public partial class InstrumentCommunications
    {
        #region INSTRUMENT HP3458A
        /// <summary>
        /// Instrument descriptor whose Key and IdnConfirm are set by initializers; GetIC copies
        /// IdnConfirm onto the SerialCommunication it builds.
        /// </summary>
        private class InstrumentHP3458A : InstrumentCommunications.InstrumentBase
        {
            //https://literature.cdn.keysight.com/litweb/pdf/03458-90027.pdf?id=6574842
            //4-26

            override public KeyE Key
            {
                get;
                protected set;
            } = KeyE.HP3458A;

            override public string IdnConfirm
            {
                get;
                protected set;
            } = "HP3458A";

            /// <summary>
            /// Each call builds a new SerialCommunication, so settings changed on one returned
            /// object do not carry into the next call; the list holds exactly this one entry.
            /// </summary>
            internal override List<InstrumentCommunication> GetIC()
            {
                var sc = new SerialCommunication(Key);
                sc.AutoDiscover = 0; //dont Auto-Discover instruments connected to this port
                sc.BaudRate = 9600;
                sc.WriteTimeOut = 1000;
                sc.ReadTimeOut = 1000;
                sc.ConnectRequest = "sn?"; // to prevent opening of empty ports
                sc.SnRequest = "sn?"; // I am there, promised by "CONNECT"
                sc.SnConfirmRegex = ""; //serial number is not important, so we will not check it
                sc.IdnRequests.Add("id?"); //identify yourself
                sc.IdRequest = "id?";
                // The leading and trailing .* let the reply match when HP3458A appears anywhere in
                // it, e.g. with extra text before or after the model name.
                sc.IdConfirmRegex = ".*HP3458A.*";
                sc.TerminatorSend = "\r\n";
                sc.TerminatorReceive = "\r\n";
                sc.VersionRequest = "fwver?"; //which firmware version are you?
                sc.IdnConfirmRegex = ".*HP3458A.*";
                sc.IdnConfirm = IdnConfirm;
                sc.Label = "HP3458A DMM";
                sc.Company = "HP";

                return new List<InstrumentCommunication>()
                {
                    sc
                };
            }

            /// <summary>
            /// Merges two channel sets into ic: first the caller's channels, then those GetChannels
            /// returns for model. A key already in SingleReadStrings is skipped, so a caller
            /// channel wins over a generic one with the same key, and the generic duplicate raises
            /// the warning box.
            /// </summary>
            internal void AddGeneriChannels(ref SerialCommunication ic, string model, MVVM.Instruments.Basic.GenericChannels channels = null)
            {
                var generic = MVVM.Instruments.Basic.GenericChannels.GetChannels(model);
                this.AddGenericChannels2(ref ic, channels, model);
                this.AddGenericChannels2(ref ic, generic, model);
            }

            internal void AddGenericChannels2(ref SerialCommunication ic, MVVM.Instruments.Basic.GenericChannels channels, string model)
            {

                // A null set or null list does nothing, which lets AddGeneriChannels pass its
                // optional channels argument through unchecked.
                if (channels == null || channels.ChannelList == null)
                    return;
                foreach (var i in channels.ChannelList)
                {

                    // Disabled channels, and any whose key is example in any letter case (e.g.
                    // Example), are left out of every dictionary.
                    if (i.Enabled && i.Key.ToLower().CompareTo("example") != 0)
                    {
                        // SingleReadStrings serves as the record of keys already taken; the
                        // duplicate is reported and skipped, so the first definition's entries
                        // stay intact.
                        if (ic.SingleReadStrings.ContainsKey(i.Key))
                        {
                            System.Windows.MessageBox.Show("Duplicated key '" + i.Key + "' in .\\settings\\" + model + "\\ChannelConfig.xml", "Channel configuration warning", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                            continue;
                        }

                        var key = i.Key;
                        ic.SingleReadStrings[key] = i.Code; //key associated with command
                        ic.SingleReadTypes[key] = i.Category; //key associated with units used for commmunication, instrument specific
                        ic.SingleReadUnits[key] = i.UnitMachine;
                        ic.SingleReadIsHighlighted[key] = i.IsHighlighted;

                        // Stores the reciprocal of the configured factor, e.g. a Factor of 1000 is
                        // kept as 0.001; a Factor of 0 gives infinity rather than an exception.
                        ic.SingleReadFactor[key] = 1d / i.Factor;

                        // Without a regex the key gets no SingleReadRegex entry, while the other
                        // five dictionaries get one for each accepted key.
                        if (!String.IsNullOrEmpty(i.Regex))
                            ic.SingleReadRegex[key] = i.Regex;
                    }
                }
            }
        }
        #endregion

        #region INSTRUMENT HP34401A
        /// <summary>
        /// Same setup as the HP3458A descriptor except for the key, the identity text, the label
        /// and the model name its regexes look for.
        /// </summary>
        private class InstrumentHP34401A : InstrumentCommunications.InstrumentBase
        {
            override public KeyE Key
            {
                get;
                protected set;
            } = KeyE.HP34401A;

            override public string IdnConfirm
            {
                get;
                protected set;
            } = "HP34401A";

            internal override List<InstrumentCommunication> GetIC()
            {
                var sc = new SerialCommunication(Key);
                sc.AutoDiscover = 0; //dont Auto-Discover instruments connected to this port
                sc.BaudRate = 9600;
                sc.WriteTimeOut = 1000;
                sc.ReadTimeOut = 1000;
                sc.ConnectRequest = "sn?"; // to prevent opening of empty ports
                sc.SnRequest = "sn?"; // I am there, promised by "CONNECT"
                sc.SnConfirmRegex = ""; //serial number is not important, so we will not check it
                sc.IdnRequests.Add("id?"); //identify yourself
                sc.IdRequest = "id?";
                sc.IdConfirmRegex = ".*HP34401A.*";
                sc.TerminatorSend = "\r\n";
                sc.TerminatorReceive = "\r\n";
                sc.VersionRequest = "fwver?"; //which firmware version are you?
                sc.IdnConfirmRegex = ".*HP34401A.*";
                sc.IdnConfirm = IdnConfirm;
                sc.Label = "HP34401A DMM";
                sc.Company = "HP";

                return new List<InstrumentCommunication>()
                {
                    sc
                };
            }

            /// <summary>
            /// Works like the HP3458A version: the caller's channels go in first, then the generic
            /// ones for model, and duplicate keys are warned about and skipped.
            /// </summary>
            internal void AddGeneriChannels(ref SerialCommunication ic, string model, MVVM.Instruments.Basic.GenericChannels channels = null)
            {
                var generic = MVVM.Instruments.Basic.GenericChannels.GetChannels(model);
                this.AddGenericChannels2(ref ic, channels, model);
                this.AddGenericChannels2(ref ic, generic, model);
            }

            internal void AddGenericChannels2(ref SerialCommunication ic, MVVM.Instruments.Basic.GenericChannels channels, string model)
            {

                if (channels == null || channels.ChannelList == null)
                    return;
                foreach (var i in channels.ChannelList)
                {

                    if (i.Enabled && i.Key.ToLower().CompareTo("example") != 0)
                    {
                        if (ic.SingleReadStrings.ContainsKey(i.Key))
                        {
                            System.Windows.MessageBox.Show("Duplicated key '" + i.Key + "' in .\\settings\\" + model + "\\ChannelConfig.xml", "Channel configuration warning", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                            continue;
                        }

                        var key = i.Key;
                        ic.SingleReadStrings[key] = i.Code; //key associated with command
                        ic.SingleReadTypes[key] = i.Category; //key associated with units used for commmunication, instrument specific
                        ic.SingleReadUnits[key] = i.UnitMachine;
                        ic.SingleReadIsHighlighted[key] = i.IsHighlighted;

                        // Same reciprocal rule as above, e.g. a Factor of 0.5 is stored as 2.
                        ic.SingleReadFactor[key] = 1d / i.Factor;

                        if (!String.IsNullOrEmpty(i.Regex))
                            ic.SingleReadRegex[key] = i.Regex;
                    }
                }
            }
        }
        #endregion

        #region INSTRUMENT HaloM7500S
        /// <summary>
        /// Unlike the HP descriptors, this one has no channel-merging methods; its channels are
        /// fixed in GetIC.
        /// </summary>
        private class InstrumentHaloM7500S : InstrumentCommunications.InstrumentBase
        {
            //https://www.halo-technology.com/wp-content/uploads/2021/11/Hro-2.pdf 4-30

            override public KeyE Key
            {
                get;
                protected set;
            } = KeyE.HaloM7500S;

            override public string IdnConfirm
            {
                get;
                protected set;
            } = "HaloM7500S";

            internal override List<InstrumentCommunication> GetIC()
            {
                var sc = new SerialCommunication(Key);
                sc.AutoDiscover = 0; //dont Auto-Discover instruments connected to this port
                sc.BaudRate = 9600;
                // Both timeouts are three times the 1000 used by the HP descriptors.
                sc.WriteTimeOut = 3000;
                sc.ReadTimeOut = 3000;
                sc.ConnectRequest = ""; // to prevent opening of empty ports
                sc.SnRequest = ""; // I am there, promised by "CONNECT"
                sc.SnConfirmRegex = ""; //serial number is not important, so we will not check it
                sc.IdnRequests.Add(""); //identify yourself
                sc.IdRequest = "";
                sc.IdConfirmRegex = "";
                // Requests are sent ending in a carriage return only, while replies are expected
                // to end in a carriage return plus line feed.
                sc.TerminatorSend = "\r";
                sc.TerminatorReceive = "\r\n";
                sc.VersionRequest = ""; //which firmware version are you?
                sc.IdnConfirmRegex = "";
                sc.IdnConfirm = IdnConfirm;
                sc.Label = "M7500-S";
                sc.Company = "Halo";

                //set channels configured for this instruement
                string key = "ppbv";

                // The ppbv channel sends conc and reports a dimensionless value in parts per
                // billion, marked as highlighted; no SingleReadFactor or SingleReadRegex entry is
                // set for it.
                sc.SingleReadStrings[key] = "conc";
                sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                sc.SingleReadUnits[key] = Physics.UnitE.DimensionlessInPPB;
                sc.SingleReadIsHighlighted[key] = true;

                // The key variable is reused, so these assignments file the opmode request under
                // OpMode; this channel gets no SingleReadIsHighlighted entry.
                key = "OpMode";
                sc.SingleReadStrings[key] = "opmode";
                sc.SingleReadTypes[key] = Physics.CategoryE.Dimensionless;
                sc.SingleReadUnits[key] = Physics.UnitE.EnergyInJoules;

                return new List<InstrumentCommunication>()
                {
                    sc
                };
            }
        }
        #endregion
    }
}
