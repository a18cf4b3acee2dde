/*
 * Reads the channels of a WT12mk2 instrument over the shared serial port and adds an
 * instrument-specific menu to the view. Construction builds the menu tree and hands it, with
 * PostActionHandler as the callback, to the view's content section. On each work cycle,
 * DoAdditionalWork groups the channels by the routing destination in their code and sends one
 * GetParams query per group. It writes the answers back into the channel data in the same order
 * the channels were queried. Serial access is wrapped in Lock and Unlock with a label naming the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

using PCLTools.Navigation;
using EldeTra.MVVM.Basic;
using NLog;
using EldeTra.Core;
using System.Threading;
using DRASATIX.WPF.Tools.Physics;

namespace EldeTra.MVVM.MBWT12mk2
{
    internal partial class MMBWT12mk2Reader : MBasicInstrumentReader
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Only a reader that ends up in the Ready state is returned. Any other state yields null,
        /// so callers must check for null.
        /// </summary>
        public static MMBWT12mk2Reader CreateObject(EldeTra.DataView.ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
        {
            var reader = new MMBWT12mk2Reader(iosp, data, debugMode);
            if (reader.State == StateE.Created)
            {
                reader.State = StateE.Ready;
            }

            return (reader.State == StateE.Ready) ? reader : null;
        }

        TelegramLib.TelegramCommunication.Instruments _connectedInstruments = new TelegramLib.TelegramCommunication.Instruments();

        private MMBWT12mk2Reader(EldeTra.DataView.ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode) : base(data, iosp, debugMode, false, false)
        {
            // The channel values for this instrument are fetched in DoAdditionalWork below.
            this._skipReadingValuesByBasicInstrumentReader = true;
            
            UC.AddContent(EldeTra.MVVM.Basic.InstrumentView.ContentSection.Section3, new EldeTra.MVVM.Basic.AddContentMenu(UC, this, CreateTree(), null, PostActionHandler));

            // Any exception from FindConnectedInstruments is caught and dropped, so construction
            // still completes and CreateObject decides by State alone.
            try
            {
                FindConnectedInstruments();
            }
            catch (Exception e)
            {

            }
        }

        protected override void DoAdditionalWork()
        {
            // The base work runs first, then the grouped queries.
            base.DoAdditionalWork();

            try
            {
                //bundling
                List<string> destinations = new List<string>() { "" };
                // Collects each distinct dst from codes shaped like "@src;dst@param". The named
                // groups are numbered src=1, dst=2 and value=3, so Groups[2] is dst. The initial
                // "" stands for channels with plain codes.
                foreach (var c in data.Channels)
                {
                    Regex rgx = new Regex(@"^\s*(?<src>@.*);(?<dst>.*)@(?<value>.*)$", RegexOptions.IgnoreCase);
                    Match m = rgx.Match(c.Code ?? "");

                    if (m.Success && !destinations.Contains(m.Groups[2].Value))
                    {
                        destinations.Add(m.Groups[2].Value);
                    }
                }

                foreach (var d in destinations)
                {
                    // The default group for "" holds every channel whose code does not start with
                    // "@". Channels with a null code are left out.
                    IEnumerable<MBasicInstrumentChannel> bundle = data.Channels.Where(c => c.Code != null && !c.Code.StartsWith("@"));

                    if (!String.IsNullOrEmpty(d))
                    {
                        // A non-empty destination selects the channels whose code names it as "dst"
                        // in "@src;dst@param"; channels without a code are skipped.
                        bundle = data.Channels.Where(c => Regex.Match(c.Code ?? "", @"^\s*(?<src>@.*);(?<dst>.*)@(?<value>.*)$").Groups["dst"].Value == d);
                    }

                    string navigationCode = "";
                    string keString = "";

                    // The bundle is a deferred query that is enumerated twice: once here to build
                    // the request and once when the reply is parsed. Both passes see data.Channels
                    // in the same order, and that order is what ties each answer to its channel,
                    // so the collection must not change between the passes.
                    foreach (var b in bundle)
                    {
                        if (!String.IsNullOrEmpty(keString))
                        {
                            keString += ",";
                        }

                        // The greedy nav group runs up to the last '@'. For example, "@A;B@temp?"
                        // gives the navigation code "@A;B@" and the key "temp". The navigation
                        // code sent is the one from the last matching channel.
                        Regex rgx = new Regex(@"^\s*(?<nav>@.*;.*@)(?<value>.*)$", RegexOptions.IgnoreCase);
                        Match m = rgx.Match(b.Code);

                        if (m.Success && !destinations.Contains(b.Code))
                        {
                            navigationCode = m.Groups[1].Value;
                            keString += m.Groups[2].Value.Replace("?", "");
                        }
                        else
                        {
                            // A plain code is sent whole with '?' removed. For example, codes "p?"
                            // and "t" give "p,t" and the request "|Q|GetParams(p,t)".
                            keString += b.Code.Replace("?", "");
                        }
                    }

                    //send
                    string code = navigationCode + "|Q|GetParams(" + keString + ")";

                    // Unlock comes after the try/catch, so the port is released whether or not
                    // WriteAndRead throws. A thrown exception leaves input empty, and no values
                    // are set for this group.
                    SerialPort.Lock("MMBWT12mk2Reader::DoAdditionalWork");
                    {
                        string input = "";
                        try
                        {
                            input = SerialPort.WriteAndRead(code, "\r\n", "\r\n", 1, 2000);
                        }
                        catch (Exception e)
                        {

                        }
                        SerialPort.Unlock("MMBWT12mk2Reader::DoAdditionalWork");

                        if (!String.IsNullOrEmpty(input))
                        {
                            // Named groups give keys=1 and args=2. Count 3 includes group 0. For
                            // example, the reply "...|GetParams(p,t|1.5,nan)" gives the args "1.5"
                            // and "nan".
                            Regex rgx = new Regex(@"^.*\|GetParams\((?<keys>.*)\|(?<args>.*)\)");
                            Match m = rgx.Match(input);
                            if (m.Success && m.Groups.Count == 3)
                            {
                                var keys = m.Groups[1].Value.Split(',');
                                var args = m.Groups[2].Value.Split(',');

                                int i = 0;
                                // Answers map to channels by position. If there are fewer args
                                // than channels, args[i] throws IndexOutOfRangeException, and the
                                // outer catch then ends the remaining groups for this cycle.
                                foreach (var b in bundle)
                                {
                                    double d_arg = -999.999;

                                    // "nan" in any letter case becomes NaN. Any other text that
                                    // does not parse as an en-US number, with '.' as the decimal
                                    // point, becomes -999.999.
                                    if (String.Compare(args[i], "nan", true) == 0)
                                    {
                                        d_arg = double.NaN;
                                    }
                                    else if (!double.TryParse(args[i], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CreateSpecificCulture("en-US"), out d_arg))
                                    {
                                        d_arg = -999.999;
                                    }

                                    // The parsed number is stored under the channel's Key through
                                    // the data object's SetValueInUnitMachine.
                                    this.Data.SetValueInUnitMachine(b.Key, d_arg);

                                    i++;
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception e)
            {
                // Any failure while building groups or parsing replies stops the whole cycle and
                // only prints "error" to the console.
                Console.WriteLine("error");
            }
        }


        /// <summary>
        /// Builds the menu tree shown in the view. Leaves carry the reason passed back to the
        /// handler, and unit and language leaves also carry a unit value or a language name.
        /// </summary>
        private TreeNode<NaviItemBase> CreateTree()
        {
            NaviItemBase.ActivationE alwaysService = NaviItemBase.ActivationE.OnlyService;
            NaviItemBase.ActivationE showAlways = NaviItemBase.ActivationE.Enabled;
            NaviItemBase.ActivationE showInService = NaviItemBase.ActivationE.EnabledAndVisible;

            // When the ShowFullMenuTree beta flag is set, ae becomes Enabled; otherwise it is
            // EnabledAndVisible. ae is applied to the session load/save entries, Common settings
            // and, unless their own beta flags override it, to Data, "Average and stddev" and
            // Language.
            NaviItemBase.ActivationE ae = Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree ? showAlways : showInService;

            var treeRoot = new TreeNode<NaviItemBase>(new NaviItem("root", alwaysService));

            var menuSession = treeRoot.AddChild(new NaviItem("Session", alwaysService));
            menuSession.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, ae));
            menuSession.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, ae));
            menuSession.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, alwaysService));

            // When the EnableAverageAndStdDevClearing flag is set, the Data and "Average and
            // stddev" nodes use OnlyService instead of ae.
            var menuData = treeRoot.AddChild(new NaviItem("Data", Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? alwaysService : ae));
            {
                var average = menuData.AddChild(new NaviItem("Average and stddev", Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? alwaysService : ae));
                {
                    average.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, alwaysService));
                    average.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, alwaysService));
                    average.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, alwaysService));
                    average.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, alwaysService));
                    average.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, alwaysService));
                    average.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, alwaysService));
                    average.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, alwaysService));
                }

                menuData.AddChild(new NaviItem("Select additional channels", NaviItem.ReasonE.OnSelectAdditionalChannels, alwaysService));

            }

            var menuSettings = treeRoot.AddChild(new NaviItem("Settings", alwaysService));
            {
                menuSettings.AddChild(new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon, ae));
                var units = menuSettings.AddChild(new NaviItem("Units", alwaysService));
                {
                    var pressure = units.AddChild(new NaviItem("Pressure", alwaysService));
                    // Every unit leaf shares the OnUnitChanged reason, so only the attached
                    // Physics.UnitE value tells the choices apart.
                    pressure.AddChild(new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, alwaysService, Physics.UnitE.Pa));
                    pressure.AddChild(new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, alwaysService, Physics.UnitE.HPa));
                    pressure.AddChild(new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, alwaysService, Physics.UnitE.MBar));
                    pressure.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, alwaysService, Physics.UnitE.Bar));
                    pressure.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, alwaysService, Physics.UnitE.Psi));
                    
                    var flow = units.AddChild(new NaviItem("Flow", alwaysService));
                    flow.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, alwaysService, Physics.UnitE.LMin));
                    flow.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, alwaysService, Physics.UnitE.LHour));

                    var temperature = units.AddChild(new NaviItem("Temperature", alwaysService));
                    temperature.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, alwaysService, Physics.UnitE.Celsius));
                    temperature.AddChild(new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, alwaysService, Physics.UnitE.Kelvin));
                    temperature.AddChild(new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, alwaysService, Physics.UnitE.Fahrenheit));

                    var absoluteHumidity = units.AddChild(new NaviItem("Absolute humidity", alwaysService));
                    absoluteHumidity.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, alwaysService, Physics.UnitE.GPerL));
                    absoluteHumidity.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, alwaysService, Physics.UnitE.GPerM3));
                    absoluteHumidity.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, alwaysService, Physics.UnitE.MgPerM3));

                }
                var language = menuSettings.AddChild(new NaviItem("Language", Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport ? alwaysService : ae));
                {
                    // Language leaves share OnLanguageChanged and are told apart by the attached
                    // language name string.
                    language.AddChild(new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, alwaysService, "Development"));
                    language.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, alwaysService, "English"));
                    language.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, alwaysService, "German"));
                    language.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, alwaysService, "French"));
                }

                menuSettings.AddChild(new NaviItem("SmartDevice", NaviItem.ReasonE.OnOpenSmartDeviceDialog, alwaysService));
            }

            var menuTools = treeRoot.AddChild(new NaviItem("Tools", alwaysService));
            {
                menuTools.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, alwaysService));
            }

            var menuAbout = treeRoot.AddChild(new NaviItem("About", showInService));
            {
                menuAbout.AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp, alwaysService));
            }

            return treeRoot;
        }

        /// <summary>
        /// Only the Help and smart-device reasons are handled here; every other reason passes
        /// through without action.
        /// </summary>
        private void PostActionHandler(NaviItem.ReasonE reason, Object data, Type type)
        {
            switch (reason)
            {
                case NaviItem.ReasonE.OnHelp:
                    var result = MessageBox.Show("(in work...)", "BasicInstrument help", MessageBoxButton.OK, MessageBoxImage.Information);
                    break;
                case NaviItem.ReasonE.OnOpenSmartDeviceDialog:
                    var vSmartDevices = new EldeTra.MVVM.Instruments._Shared.SmartDevice.VSmartDevices();
                    // The title includes the connection's serial, and the dialog is given the same
                    // SerialPort object this reader uses for its queries.
                    vSmartDevices.Model.Title = "T12mk2_" + ConcreteComm.Serial + ": Smart devices";
                    vSmartDevices.Model.SmartDevices.SetCommunication(SerialPort);
                    vSmartDevices.Show();
                    break;
            }
        }
    }
}
