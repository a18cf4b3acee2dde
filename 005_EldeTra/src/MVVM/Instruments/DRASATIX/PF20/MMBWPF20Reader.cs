/*
 * Reads measurement values from a PF20 instrument and from the boards attached to it over a shared
 * communication, and offers a menu for the instrument view. Construction registers generic
 * channels, builds the menu when a main window exists, and asks the instrument for its boards.
 * That board list, kept in _connectedInstruments, labels the board queries in DoAdditionalWork and
 * feeds the smart-device dialog. Each DoAdditionalWork pass groups channel codes by destination
 * board and sends one combined GetParams query per board, as a JSON telegram or a plain text line
 * depending on a development setting. It then stores the parsed numbers in the data model, and
 * derived readers can hook in before and after through DoPreAdditionalWork and
 * DoPostAdditionalWork.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EldeTra.DataView;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments.Basic;
using EldeTra.MVVM.Instruments._Shared.ParamAccess.FileStorage;
using EldeTra.MVVM.Instruments._Shared.SmartDevice;
using DRASATIX.WPF.Tools.Communication;
using DRASATIX.WPF.Tools.Controls.Login;
using NLog;
using EldeTra.Core;
using EldeTra.MVVM.Settings;
using TelegramLib;
using System.Globalization;
using System.Security.Cryptography;
using DRASATIX.WPF.Tools.Environment;

namespace EldeTra.MVVM.Instruments.DRASATIX.PF20
{
   /// <summary>
   /// Konkrete Reader Klasse, die von der abstrakten Klasse MBasicInstrumentReader abgeleitet ist
   /// </summary>
   class MMBWPF20Reader : MBasicInstrumentReader
   {
      #region private, protected, internal fields
      private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
      protected NaviItem _userLevel = null;
      #endregion

      #region Construction, Destruction, overrides
      /// <summary>
      /// Factory: the instance is returned only if construction leaves it in the Ready state; any
      /// other state, including InvalidRemoveReader, yields null, so callers must check for null.
      /// </summary>
      public static MMBWPF20Reader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
      {
         MMBWPF20Reader instance = new MMBWPF20Reader(iosp, data, debugMode);

         if (instance.State == StateE.Ready)
         {
            instance.State = StateE.Ready;
         }

         if (instance.State != StateE.Ready)
            return null;

         return instance;
      }

      /// <summary>
      /// Boards reported by the instrument, each with its destination id and a display label;
      /// FindConnectedInstruments rebuilds it from scratch, DoAdditionalWork reads it for labels
      /// and the smart-device dialog receives it as its destinations.
      /// </summary>
      protected TelegramCommunication.Instruments _connectedInstruments = new TelegramCommunication.Instruments();

      /// <summary>
      /// Konstruktor und die für den Reader notwendigen Hardwaretreiber Kontrollen
      /// </summary>
      /// <param name="iosp"></param>
      /// <param name="data"></param>
      /// <param name="debugMode"></param>
      protected MMBWPF20Reader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode) : base(data, iosp, debugMode, false, false)
      {
         if (State == StateE.InvalidRemoveReader) //falls der LowLevel Treiber einen Fehler ausgibt
            return;

         // Set before the generic channel setup; the values of this reader's channels are read and
         // stored by DoAdditionalWork below.
         _skipReadingValuesByBasicInstrumentReader = true;

         // IdnConfirm is taken from ConcreteComm.Id; the smart-device dialog title later shows it
         // together with the serial.
         ConcreteComm.Communication.IdnConfirm = ConcreteComm.Id;

         // The communication key selects the help text; the GenericChannels object starts with an
         // empty channel list and is passed to AddGeneriChannels together with the data by
         // reference.
         string key = iosp.Communication.Key.ToString();
         Instruments.Basic.GenericChannels generic = new Instruments.Basic.GenericChannels()
         {
            Help = GenericChannels.GetHelp(key),
            ChannelList = new List<Instruments.Basic.GenericChannel>()
         };

         AddGeneriChannels(ref data, key, generic);

         // The views exist only where the program's main window is.
         if (Core.Controller.Instance.HasMainWindow)
         {
            AddViews();
         }

         //prevent exception in case instrument switch off
         try
         {

            // If the board query fails here, the board list stays empty and DoAdditionalWork then
            // labels each board query with its raw destination id.
            FindConnectedInstruments();
         }
         catch (Exception) { }
      }

      private void AddViews()
      {
         // The menu tree goes into the third content section, with PostActionHandler as the
         // handler for the menu's actions.
         UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentMenu(UC, this, CreateTree(), null, PostActionHandler));
      }

      protected void FindConnectedInstruments()
      {
         // Cleared first, so a failing Boards? query leaves an empty list rather than stale
         // entries from an earlier call.
         _connectedInstruments.Clear();
         // Boards? uses ThrowException, so a failure propagates to the caller; both calls in this
         // class catch it. The reply is a ';'-separated list of board ids.
         string response = Comm.WriteAndRead("Boards?", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 2, 1000, global::DRASATIX.WPF.Tools.Communication.LockableSerialPort.ExceptionHandlingE.ThrowException, true);
         if (!string.IsNullOrEmpty(response))
         {
            foreach (var id in response.Split(';'))
            {
               string label = id;
               // One label query per board, addressed as "@source;id@BoardLabel?", with this
               // program's unique name as source.
               string tel_2 = $"@{Helper.GetUniqueGeckoName()};{id}@BoardLabel?";
               // ReturnNullString here means one silent board does not stop the loop; that board
               // simply keeps its id as label.
               string response_2 = Comm.WriteAndRead(tel_2, ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 2, 1000, global::DRASATIX.WPF.Tools.Communication.LockableSerialPort.ExceptionHandlingE.ReturnNullString, true);
               if (!string.IsNullOrEmpty(response_2) && response_2.Contains("@"))
               {
                  // The label is the text after the last '@'; a reply "@X;Y@Left" gives the label
                  // "Left".
                  label = response_2.Substring(response_2.LastIndexOf("@") + 1);
               }
               _connectedInstruments.Add(new TelegramCommunication.Instrument(id, label));
            }
         }
      }

      protected override void DoAdditionalWork()
      {
         // Runs before the base work and outside the try block, so an exception thrown by a
         // derived hook escapes this method.
         DoPreAdditionalWork();

         base.DoAdditionalWork();
         try
         {
            // The empty destination stands for channels whose code is not board-addressed; it is
            // always queried first.
            List<string> destinations = new List<string>() { "" };
            foreach (MBasicInstrumentChannel data in _data.Channels)
            {
               // Codes of the form "@src;dst@param" name a board, and group 2 is dst. For codes
               // "@A;B@Temp?" and "@A;B@Press?" the list becomes "" and "B".
               Regex CommandRegEx = new Regex(@"^\s*(?<src>@.*);(?<dst>.*)@(?<value>.*)$", RegexOptions.IgnoreCase);
               Match CommandMatch = CommandRegEx.Match(data.Code ?? "");
               // A destination already in the list is not added again, so a board with several
               // channels is queried once.
               if (CommandMatch.Success && !destinations.Contains(CommandMatch.Groups[2].Value))
               {
                  destinations.Add(CommandMatch.Groups[2].Value);
               }
            }
            foreach (var destination in destinations)
            {
               string label = destination;
               var conInst = _connectedInstruments.FirstOrDefault(i => i.Destination == destination);
               if (conInst != null)
               {
                  label = conInst.BoardLabel;
               }
               // Default selection, used for the empty destination: channels with a code that does
               // not start with '@'.
               IEnumerable<MBasicInstrumentChannel> channels = _data.Channels.Where(c => !string.IsNullOrEmpty(c.Code) && !c.Code.StartsWith("@"));
               if (!string.IsNullOrEmpty(destination))
               {
                  // A board's channels are those whose code names it as "dst" in "@src;dst@param";
                  // channels without a code are skipped.
                  channels = (from c in _data.Channels where !string.IsNullOrEmpty(c.Code) && Regex.Match(c.Code, @"^\s*(?<src>@.*);(?<dst>.*)@(?<value>.*)$").Groups["dst"].Value == destination select c);
               }
               // seg keeps the "@src;dst@" prefix of the routed channels and cmd the comma-joined
               // parameter names; for the example above they end as "@A;B@" and "Temp,Press".
               string seg = "";
               string cmd = "";

               // Disabled channels are not queried; they are collected here and set to -999.999
               // after the query.
               List<MBasicInstrumentChannel> disabledChannels = new List<MBasicInstrumentChannel>();
               foreach (MBasicInstrumentChannel channel in channels)
               {
                  if (!channel.IsEnabled)
                  {
                     disabledChannels.Add(channel);
                     continue;
                  }

                  // The comma goes before every name but the first.
                  if (!string.IsNullOrEmpty(cmd))
                  {
                     cmd += ",";
                  }
                  Regex CommandRegEx = new Regex(@"^\s*(?<nav>@.*;.*@)(?<value>.*)$", RegexOptions.IgnoreCase);
                  Match CommandMatch = CommandRegEx.Match(channel.Code);
                  if (CommandMatch.Success && !destinations.Contains(channel.Code))
                  {
                     seg = CommandMatch.Groups[1].Value;
                     // The '?' is stripped from each name so cmd holds plain parameter names.
                     cmd += CommandMatch.Groups[2].Value.Replace("?", "");
                  }
                  else
                  {
                     // Codes without routing go in whole, minus '?', and seg stays empty, so the
                     // text query then starts with "|Q|".
                     cmd += channel.Code.Replace("?", "");
                  }
               }

               // A development setting picks the JSON telegram path; otherwise a single text line
               // is sent.
               if (Core.Controller.Instance.FeatureSet.DebugSettings.Development.EnableJsonTelegramForGetParams)
               {
                  var parameter = new TelegramCommunication.ProgressMessages();
                  var tels = TelegramCommunication.GetParameters(Helper.GetUniqueGeckoName(), destination, label, cmd, Comm, parameter);
                  if (tels != null && tels.Count > 0)
                  {
                     foreach (var param in tels)
                     {
                        // Replies are matched to channels by name, not by position: a channel's
                        // code with '?' removed must equal the reply key, ignoring case; keys with
                        // no such channel are skipped.
                        MBasicInstrumentChannel r = channels.FirstOrDefault(c => string.Compare(c.Code.Replace("?", ""), param.Key, true) == 0);
                        if (r != null)
                        {
                           // Parsing uses the en-US culture so '.' is the decimal separator
                           // whatever the machine's locale; "nan" in any letter case gives NaN.
                           double dValue = -999.999;
                           if (string.Compare(param.Value, "nan", true) == 0)
                           {
                              dValue = Double.NaN;
                           }
                           else if (!Double.TryParse(param.Value, NumberStyles.Any, CultureInfo.CreateSpecificCulture("en-US"), out dValue))
                           {
                              // TryParse leaves 0 on failure, so the -999.999 marker is set again
                              // for unparsable text.
                              dValue = -999.999;
                           }
                           Data.SetValueInUnitMachine(r.Key, dValue);
                        }
                        
                     }
                  }
               }
               else
               {
                  // Text form: the routing prefix, then "|Q|GetParams(names)", e.g.
                  // "@A;B@|Q|GetParams(Temp,Press)"; this path uses NewLine terminators rather
                  // than the connection's configured ones.
                  var msg = $"{seg}|Q|GetParams({cmd})";
                  // The catch directly around WriteAndRead makes sure Unlock is reached even when
                  // the exchange throws, leaving response empty so no values are stored.
                  Comm.Lock("MMBWPF20Reader::DoAdditionalWork");
                  string response = "";
                  try
                  {
                     response = Comm.WriteAndRead(msg, Environment.NewLine, Environment.NewLine, 1, 1000, global::DRASATIX.WPF.Tools.Communication.LockableSerialPort.ExceptionHandlingE.ThrowException);
                  }
                  catch (Exception) { }
                  Comm.Unlock("MMBWPF20Reader::DoAdditionalWork");

                  if (!string.IsNullOrEmpty(response))
                  {
                     // The expected reply holds names and values split by '|' inside the
                     // parentheses: "...|GetParams(Temp,Press|21.5,nan)" gives keys "Temp,Press"
                     // and args "21.5,nan".
                     Regex OkRegEx = new Regex(@"^.*\|GetParams\((?<keys>.*)\|(?<args>.*)\)");
                     Match OkMatch = OkRegEx.Match(response);
                     if (OkMatch.Success && OkMatch.Groups.Count == 3)
                     {
                        string[] keys = OkMatch.Groups[1].Value.Split(',');
                        string[] args = OkMatch.Groups[2].Value.Split(',');
                        int i = 0;
                        // Values are assigned by position: the i-th value goes to the i-th enabled
                        // channel, in the same order in which cmd was built. With args "21.5,nan",
                        // Temp gets 21.5 and Press NaN; channels beyond the last value get nothing
                        // new.
                        foreach (var key in channels)
                        {
                           if (!key.IsEnabled)
                              continue;
                           if (i >= args.Length)
                              break;

                           double dValue = -999.999;
                           if (string.Compare(args[i], "nan", true) == 0)
                           {
                              dValue = Double.NaN;
                           }
                           else if (!Double.TryParse(args[i], NumberStyles.Any, CultureInfo.CreateSpecificCulture("en-US"), out dValue))
                           {
                              dValue = -999.999;
                           }
                           Data.SetValueInUnitMachine(key.Key, dValue);
                           i++;
                        }
                     }
                  }
               }
               // Disabled channels get -999.999 on each pass, whichever path was used.
               foreach (var channel in disabledChannels)
               {
                  double dValue = -999.999;
                  Data.SetValueInUnitMachine(channel.Key, dValue);
               }
            }
         }
         catch (Exception)
         {
            // Any exception aborts the remaining destinations of this pass; only a console line
            // records it.
            Console.WriteLine("error");
         }

         try
         {
            // The post hook runs even after a failed read, and its own exceptions are swallowed.
            DoPostAdditionalWork();
         }
         catch (Exception) { }
      }

      /// <summary>
      /// Overwrite this function to execute device specific code before generic code was executed to read values from instrument
      /// </summary>
      protected virtual void DoPreAdditionalWork()
      {
         
      }

      /// <summary>
      /// Overwrite this function to execute device specific code after generic code was executed to read values from instrument
      /// </summary>
      protected virtual void DoPostAdditionalWork()
      {

      }

      /// <summary>
      /// Benutzer authentifizierung
      /// </summary>
      /// <param name="login"></param>
      /// <param name="useIfValid"></param>
      /// <returns></returns>
      protected bool IsUserValid(MLogin login, bool useIfValid)
      {
         bool isValid = true;
         // The stored password is unprotected for the current Windows user, with the user name
         // passed alongside, and sent as "user=" followed by the password.
         string pwd = Services.Common.Encryption.Unprotect(login.EncryptedPassword, login.UserName, DataProtectionScope.CurrentUser);
         Comm.Lock("IsUserValid");
         string result = Comm.WriteAndRead($"user={pwd}",ConcreteComm.Communication.TerminatorSend,ConcreteComm.Communication.TerminatorReceive, 1, 1000, global::DRASATIX.WPF.Tools.Communication.LockableSerialPort.ExceptionHandlingE.ThrowException);
         Comm.Unlock("IsUserValid");
         // A reply is rejected if it contains "error" in any letter case or any digit; otherwise
         // the reply text is taken as the user level.
         if (result.ToLower().Contains("error") || result.Any(char.IsDigit))
         {
            isValid = false;
         }
         else
         {
            // The navigation entry starting with "Userlevel" is retitled; a reply "Service" gives
            // "Userlevel 'Service'".
            this.RaiseNavigationTreeChanged(new NavigationTreeTextChangedArgs("Userlevel", $"Userlevel '{result}'", NavigationTreeTextChangedArgs.OptionE.StartWith));
         }
         return isValid;
      }

      /// <summary>
      /// Create tree for menu
      /// </summary>
      /// <returns></returns>
      private PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> CreateTree()
      {
         NaviItem.ActivationE enabled = NaviItem.ActivationE.Enabled;
         NaviItem.ActivationE hidden = NaviItem.ActivationE.Hidden;
         NaviItem.ActivationE disabled = NaviItem.ActivationE.Disabled;

         // If the beta flag is set, betaActivation items are hidden; otherwise they are shown but
         // disabled.
         NaviItem.ActivationE betaActivation = Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree ? hidden : disabled;

         // Leaves carry a ReasonE; PostActionHandler, handed to the menu together with this tree
         // in AddViews, acts on three of them.
         var root = new PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase>(new NaviItem("root", enabled));

         var menuSession = root.AddChild(new NaviItem("Session", enabled));
         menuSession.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, enabled));
         menuSession.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, enabled));
         menuSession.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, enabled));

         // The Data menu and its averaging submenu are enabled only by the average and stddev beta
         // switch; otherwise they take betaActivation.
         var menuData = root.AddChild(new NaviItem("Data", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? enabled : betaActivation));
         var menuAVGnSTDT = menuData.AddChild(new NaviItem("Average and stddev", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? enabled : betaActivation));
         menuAVGnSTDT.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, enabled));
         menuAVGnSTDT.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, enabled));
         menuAVGnSTDT.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, enabled));
         menuAVGnSTDT.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, enabled));
         menuAVGnSTDT.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, enabled));
         menuAVGnSTDT.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, enabled));
         menuAVGnSTDT.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, enabled));
         menuData.AddChild(new NaviItem("Select additional channels", NaviItem.ReasonE.OnSelectAdditionalChannels, enabled));

         var addChan = menuData.AddChild(new NaviItem("Additional channels", enabled));
         addChan.AddChild(new NaviItem("Standard", NaviItem.ReasonE.OnEnableStandardChannels, enabled));
         addChan.AddChild(new NaviItem("Advanced", NaviItem.ReasonE.OnEnableAdvancedChannels, enabled));
         addChan.AddChild(new NaviItem("Debug", NaviItem.ReasonE.OnEnableDebugChannels, enabled));

         var menuSetting = root.AddChild(new NaviItem("Settings", enabled));
         // Common settings always follow betaActivation, independent of the other switches.
         menuSetting.AddChild(new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon, betaActivation));
         var menuUnits = menuSetting.AddChild(new NaviItem("Units", disabled));
         var menuTemp = menuUnits.AddChild(new NaviItem("Temperature", enabled));
         // Unit entries all use OnUnitChanged and differ only by the unit value attached to each.
         menuTemp.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, enabled, global::DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInCelsius));
         menuTemp.AddChild(new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, enabled, global::DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInKelvin));
         menuTemp.AddChild(new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, enabled, global::DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInFahrenheit));

         var menuPress = menuUnits.AddChild(new NaviItem("Pressure", enabled));
         menuPress.AddChild(new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, enabled, global::DRASATIX.WPF.Tools.Physics.Physics.UnitE.PressureInPascal));
         menuPress.AddChild(new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, enabled, global::DRASATIX.WPF.Tools.Physics.Physics.UnitE.PressureInHectoPascal));
         menuPress.AddChild(new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, enabled, global::DRASATIX.WPF.Tools.Physics.Physics.UnitE.PressureInMilliBar));
         menuPress.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, enabled, global::DRASATIX.WPF.Tools.Physics.Physics.UnitE.PressureInBar));
         menuPress.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, enabled, global::DRASATIX.WPF.Tools.Physics.Physics.UnitE.PressureInPsia));

         var menuFlow = menuUnits.AddChild(new NaviItem("Flow", enabled));
         menuFlow.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, enabled, global::DRASATIX.WPF.Tools.Physics.Physics.UnitE.FlowInLitersPerMinute));
         menuFlow.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, enabled, global::DRASATIX.WPF.Tools.Physics.Physics.UnitE.FlowInLitersPerHour));

         var menuHumi = menuUnits.AddChild(new NaviItem("Absolute humidity", enabled));
         menuHumi.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, enabled, global::DRASATIX.WPF.Tools.Physics.Physics.UnitE.AbsHumidityInGrammPerLiter));
         menuHumi.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, enabled, global::DRASATIX.WPF.Tools.Physics.Physics.UnitE.AbsHumidityInGrammPerMeters3));
         menuHumi.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, enabled, global::DRASATIX.WPF.Tools.Physics.Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));

         var menuCurrent = menuUnits.AddChild(new NaviItem("Current", enabled));
         menuCurrent.AddChild(new NaviItem("uA", NaviItem.ReasonE.OnUnitChanged, enabled, global::DRASATIX.WPF.Tools.Physics.Physics.UnitE.CurrentInMicroAmperes));
         menuCurrent.AddChild(new NaviItem("mA", NaviItem.ReasonE.OnUnitChanged, enabled, global::DRASATIX.WPF.Tools.Physics.Physics.UnitE.CurrentInMilliAmperes));
         menuCurrent.AddChild(new NaviItem("A", NaviItem.ReasonE.OnUnitChanged, enabled, global::DRASATIX.WPF.Tools.Physics.Physics.UnitE.CurrentInAmperes));

         var menuVoltage = menuUnits.AddChild(new NaviItem("Voltage", enabled));
         menuVoltage.AddChild(new NaviItem("mV", NaviItem.ReasonE.OnUnitChanged, enabled, global::DRASATIX.WPF.Tools.Physics.Physics.UnitE.VoltageInMilliVolts));
         menuVoltage.AddChild(new NaviItem("V", NaviItem.ReasonE.OnUnitChanged, enabled, global::DRASATIX.WPF.Tools.Physics.Physics.UnitE.VoltageInVolts));

         var menuLang = menuSetting.AddChild(new NaviItem("Language", disabled));
         // Language entries likewise share OnLanguageChanged and carry the language name as a
         // string.
         menuLang.AddChild(new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, enabled, "Development"));
         menuLang.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, enabled, "English"));
         menuLang.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, enabled, "German"));
         menuLang.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, enabled, "French"));

         menuSetting.AddChild(new NaviItem("SmartDevice", NaviItem.ReasonE.OnOpenSmartDeviceDialog, enabled));
         menuSetting.AddChild(new NaviItem("Save config", NaviItem.ReasonE.OnSaveConfig, enabled));

         var menuTool = root.AddChild(new NaviItem("Tools", enabled));
         menuTool.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, enabled));

         var menuAbout = root.AddChild(new NaviItem("About", disabled));
         menuAbout.AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp, enabled));

         return root;
      }

      private void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
      {
         // Only three reasons are handled here; any other reason passes through without action.
         switch (reason)
         {
            case NaviItem.ReasonE.OnOpenSmartDeviceDialog:
               try
               {
                  // The board list is refreshed so the dialog sees current boards; if Boards?
                  // fails, the list has already been cleared and the dialog opens with no
                  // destinations.
                  FindConnectedInstruments();
               }
               catch (Exception) { }

               VSmartDevices dialog = new VSmartDevices(){Model = { Title = $"{ConcreteComm.Communication.IdnConfirm}_{ConcreteComm.Serial}: Smart devices"}};
               // The dialog shares this reader's communication and gets the same unique source
               // name used in the board telegrams.
               dialog.Model.SmartDevices.SetCommunication(Comm);
               dialog.Model.SmartDevices.SetSource(Helper.GetUniqueGeckoName());
               dialog.Model.SmartDevices.SetDestinations(this._connectedInstruments);
               dialog.Model.SmartDevices.SetExportDir(MGeckoSettings.Instance.CommonInstrumentConfigBackupDirectory);
               dialog.Model.SmartDevices.SetMainInstrument(ConcreteComm.Id, ConcreteComm.Serial);
               dialog.Show();
               break;
            case NaviItem.ReasonE.OnSaveConfig:
               
               // Serial is passed as both first and third argument with Id between; the backup
               // directory comes from the common settings.
               new FileStoragePF20(ConcreteComm.Serial, ConcreteComm.Id, ConcreteComm.Serial).ShowSettings(null, Comm, ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, MGeckoSettings.Instance.MSettingsData.Common.InstrumentConfigBackupDirectory, false, false, 50);
               break;

            case NaviItem.ReasonE.OnHelp:
               MessageBox.Show("(in work...)", "BasicInstrument help", MessageBoxButton.OK, MessageBoxImage.Asterisk);
               break;
         }
      }
      #endregion
   }
}
