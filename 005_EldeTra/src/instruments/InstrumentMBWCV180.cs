/*
 * Builds the profiles for a chamber-validation device reachable over serial or Ethernet and
 * returns both in one list, serial first. The serial profile runs at 115200 baud with long
 * timeouts and a single connect attempt. It confirms the connect reply against the IdnConfirm
 * text. The Ethernet profile uses TCP port 1231 and starts with a serial-number query. Two further
 * methods merge user-defined channels into a profile. Channels passed in by the caller are applied
 * before those loaded for the model, and a key already present is skipped with a warning dialog.
 */
using DRASATIX.WPF.Tools.Physics;
using System;
using System.Collections.Generic;
using System.Windows;
using EldeTra.MVVM.Instruments.Basic;

namespace EldeTra.instruments
{
    public partial class InstrumentCommunications
    {
        private class InstrumentMBWCV180 : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.MBWCV180;
            public override string IdnConfirm { get; protected set; } = "CV180";
            internal override List<InstrumentCommunication> GetIC()
            {
                // serial
                SerialCommunication serial = new SerialCommunication(Key);
                serial.IsEnabled = true;
                serial.AutoDiscover = 1;
                serial.BaudRate = 115200;
                // Timeouts are 25 times the 200 used by most profiles here.
                serial.WriteTimeOut = 5000;
                serial.ReadTimeOut = 5000;
                serial.ConnectRequest = "id?";
                // The IdnConfirm text is used as the pattern the connect reply must match, so
                // "CV180" anywhere in the reply confirms the device.
                serial.ConnectConfirmRegex = IdnConfirm;
                serial.ConnectRepetition = 1;
                serial.ConnectResult = InstrumentCommunication.ConnectResultE.DontOpenDialogWithErrorMessage;
                serial.SnRequest = "sn?";
                serial.SnConfirmRegex = "";
                serial.IdnRequests.Add("id?");
                serial.IdRequest =  "id?";
                serial.IdConfirmRegex =  "";
                serial.TerminatorSend = "\r\n";
                serial.TerminatorReceive =  "\r\n";
                serial.VersionRequest =  "fwver?";
                serial.IdnConfirmRegex =  "";
                serial.IdnConfirm = IdnConfirm;
                serial.Label = "CV180 Chamber-Validation";
                serial.Company = "DRASATIX";
                //ethernet
                EthernetCommunication ethernet = new EthernetCommunication(Key);
                ethernet.AutoDiscover = 1;
                ethernet.Port = 1231;
                ethernet.Serial =  "";
                // The Ethernet connect sends "sn?", while the serial connect sends "id?". The two
                // transports therefore open with different queries.
                ethernet.ConnectRequest = "sn?";
                ethernet.SnRequest = "sn?";
                ethernet.SnConfirmRegex = "";
                ethernet.IdnRequests.Add("id?");
                ethernet.IdRequest =  "id?";
                ethernet.IdConfirmRegex =  "";
                ethernet.TerminatorSend = "\r\n";
                ethernet.TerminatorReceive =  "\r\n";
                ethernet.VersionRequest =  "fwver?";
                ethernet.IdnConfirmRegex =  "";
                ethernet.IdnConfirm = IdnConfirm;
                ethernet.Label = "CV180 Chamber-Validation";
                ethernet.Company = "DRASATIX";
                // The list order puts serial before Ethernet, and callers that take the first
                // entry get the serial profile.
                return new List<InstrumentCommunication> { serial, ethernet};
            }

            /// <summary>
            /// The caller's channels go in first, so when a key appears both there and in the
            /// model's loaded configuration, the caller's entry is kept and the loaded one triggers
            /// the duplicate warning.
            /// </summary>
            internal void AddGeneriChannels(ref InstrumentCommunication ic, string model, GenericChannels channels = null)
            {
                GenericChannels gcs = GenericChannels.GetChannels(model);
                AddGenericChannels2(ref ic, channels, model);
                AddGenericChannels2(ref ic, gcs, model);
            }

            internal void AddGenericChannels2(ref InstrumentCommunication ic, GenericChannels channels, string model)
            {
                // A missing channel set or a missing channel list is ignored, so the optional
                // channels argument can be left null.
                if (channels == null || channels.ChannelList == null)
                {
                    return;
                }
                foreach (var gc in channels.ChannelList)
                {
                    // Disabled channels and any channel keyed "example" in any letter case are
                    // skipped without notice.
                    if (gc.Enabled && gc.Key.ToLower().CompareTo("example")!=0)
                    {
                        // Duplicates are detected only through SingleReadStrings, so a key set
                        // earlier, by GetIC or by the first channel set, wins. Each duplicate
                        // shows its own modal dialog.
                        if (ic.SingleReadStrings.ContainsKey(gc.Key))
                        {
                            MessageBox.Show(
                                "Duplicated key '" + gc.Key + "' in .\\settings\\" + model + "\\ChannelConfig.xml",
                                "Channel configuration warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                            continue;
                        }
                        String key = gc.Key;
                        ic.SingleReadStrings[key] = gc.Code;
                        ic.SingleReadTypes[key] = gc.Category;
                        ic.SingleReadUnits[key] = gc.UnitMachine;
                        ic.SingleReadIsHighlighted[key] = gc.IsHighlighted;
                        // The stored factor is the inverse of the configured one: a Factor of 1000
                        // is stored as 0.001.
                        ic.SingleReadFactor[key] =1/gc.Factor;
                        // A regex is stored only when one is given, so a key without one keeps no
                        // regex entry from this call.
                        if (!String.IsNullOrEmpty(gc.Regex))
                        {
                            ic.SingleReadRegex[key] = gc.Regex; 
                        }
                    }
                }
            }
        }
    }
}
