/*
 * Reads dew point from a serial instrument and turns each reading into several channel values,
 * with a menu for the instrument view. CreateObject builds the reader through the private
 * constructor. The constructor sets up the port at 19200 baud, 8N1, reads the serial number, sets
 * the output form and adds five channels. On each cycle, DoAdditionalWork sends "send", splits the
 * reply at '|' and writes the status, the dew point, the fixed pressure, a ppmv value and a
 * recalculated dew point into the shared _data. The nested DataForm holds the form text that the
 * help dialog shows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

using EldeTra.Core;
using EldeTra.DataView;
using EldeTra.instruments;

using EldeTra.lib;
using EldeTra.MVVM.Basic;
using PCLTools;
using PCLTools.Navigation;
using DRASATIX.WPF.Tools.Physics;
using DRASATIX.WPF.Tools.Communication;
using System.Windows;
using NLog;
using System.Windows.Controls;


namespace EldeTra.MVVM.Vaisala.DMT1xx
{
  internal class MVaisalaDMT1xxReader : MBasicInstrumentReader
  {
    #region class members
    /// <summary>
    /// Line pressure in bar, shared by every instance because it is static. DoAdditionalWork stores
    /// it as SensorP and multiplies it by 100000 to get pascals for the ppmv formula, so 2.5 bar
    /// becomes 250000 Pa.
    /// </summary>
    public static double DMTPressure = 2.5;
    public static double DMTGISPressure = 5;


    #endregion
    #region private fields
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    #endregion

    #region private classes
    /// <summary>
    /// Keeps a lookup from a form enum to the command text that selects that output form. Here it
    /// is used to build the help text.
    /// </summary>
    class DataForm
    {
      #region nested types
      public enum DataFormE
      {
        Unknown,
        FormA,
      }
      #endregion
      /// <summary>
      /// Built lazily, and built again if the cached dictionary is null or empty. With the single
      /// entry it is filled once and then reused.
      /// </summary>
      public static Dictionary<DataFormE, string> DataForms
      {
        get
        {
          if (_dataForms == null || _dataForms.Count == 0)
          {
            _dataForms = GetSupportedForms();
          }
          return _dataForms;
        }
      }
      /// <summary>
      /// Returns the first key whose text equals the trimmed input, compared with string.CompareTo,
      /// and Unknown if none matches. A null argument throws at Trim.
      /// </summary>
      public static DataFormE CheckDataform(string data)
      {
        foreach (var d in DataForms)
        {
          if (d.Value.CompareTo(data.Trim()) == 0)
          {
            return d.Key;
          }
        }
        return DataFormE.Unknown;
      }
      #region private properties
      private static Dictionary<DataFormE, string> _dataForms;
      #endregion

      #region private class routines
      /// <summary>
      /// A new dictionary is made on each call. DataForms caches the result, so it is not rebuilt
      /// on every access.
      /// </summary>
      private static Dictionary<DataFormE, string> GetSupportedForms()
      {
        return new Dictionary<DataFormE, string>()
        {
        {DataFormE.FormA,"4.2 Tdf \" | \" STAT"}
        };
      }

      /// <summary>
      /// Joins every form text with the separator, which is a newline when null. With the one
      /// entry, the result is just that entry's text and the separator is never used.
      /// </summary>
      public static string DataFormsAsString(string separator = null)
      {
        string s = "";
        string sp = separator == null ? Environment.NewLine : separator;
        foreach (var d in DataForms)
        {
          if (s.Length > 0)
            s += sp;
          s += d.Value;
        }
        return s;
      }
      #endregion
    }
    #endregion
    #region public class methods
    /// <summary>
    /// The constructor sets State to Invalid on a port or form failure. Any state still Undefined
    /// is promoted to Ready, and anything that does not end up Ready makes this return null instead
    /// of a half-configured reader.
    /// </summary>
    public static MVaisalaDMT1xxReader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data,  bool debugMode)
    {
      MVaisalaDMT1xxReader d = new MVaisalaDMT1xxReader(iosp, data, debugMode);
      if (d.State == StateE.Undefined) d.State = StateE.Ready;
      return d.State == StateE.Ready ? d : null;
    }
    /// <summary>
    /// Errors while reading the serial and version are swallowed. A port that cannot be opened or
    /// a device that does not take the output form leaves the reader Invalid.
    /// </summary>
    private MVaisalaDMT1xxReader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode) : base(data, iosp, debugMode, false, false)
    {
      try
      {
        #region open serial port in any case
        // The port is closed first so that the new line settings are in place when it is reopened
        // below.
        SerialPort.Close("MVaisalaDMT1xxReader");
        SerialPort.BaudRate =  19200;
        SerialPort.DataBits = 8;
        SerialPort.StopBits =  System.IO.Ports.StopBits.One;

        SerialPort.Parity =  System.IO.Ports.Parity.None;

        SerialPort.Handshake =  System.IO.Ports.Handshake.None;

        SerialPort.Open("MVaisalaDMT1xxReader", true);
        #endregion

        #region Get Serial and firmware version and form information
        try
        {
          // The bare "form" command and the discards around it leave no stale bytes that the SNUM
          // read could take as its reply.
          SerialPort.DiscardBuffer(true, true);
          Thread.Sleep(50);
          WriteToSerialPort("form");
          Thread.Sleep(50);
          SerialPort.DiscardBuffer(true, true);
          Thread.Sleep(50);
          Thread.Sleep(50);


          //send "SNUM"
          string snum = SerialPort.WriteAndRead("SNUM", ConcreteComm.Communication.TerminatorSend,
            ConcreteComm.Communication.TerminatorReceive, 3, 1000, LockableSerialPort.ExceptionHandlingE.ThrowException, true, false);
          // The serial number is the text after the first ':'. A reply with no colon throws at
          // index 1, the empty catch swallows the error, and both Serial values keep what they
          // had.
          string[] snum_splitted = snum.Split(':');
          ConcreteComm.Serial = snum_splitted[1].Trim();
          iosp.Serial = ConcreteComm.Serial;
          //send "VERS"
          Thread.Sleep(50);
          // The version reply is trimmed and then discarded. This is still inside the swallowing
          // try, so a failure here does not make the reader Invalid.
          SerialPort.WriteAndRead("VERS", ConcreteComm.Communication.TerminatorSend,
            ConcreteComm.Communication.TerminatorReceive, 3, 1000, LockableSerialPort.ExceptionHandlingE.ThrowException, true, false).Trim();
          Thread.Sleep(50);
        }
        catch
        {
        }
        #endregion
        // This sets the output format that DoAdditionalWork parses, a dew point, a '|' separator
        // and a status. A failure here leaves the reader Invalid, so it is not created.
        System.Console.WriteLine(SerialPort.WriteAndRead("form 3.2 Tdf \" | \"STAT", ConcreteComm.Communication.TerminatorSend,
          ConcreteComm.Communication.TerminatorReceive, 3, 1000, LockableSerialPort.ExceptionHandlingE.ThrowException, true, false));
      }
      catch
      {
        // Only the state is changed. Execution goes on, so the channels below are still added to
        // data even though CreateObject will return null.
        State = StateE.Invalid;
      }
      #region channel setup
      #region main measurement channel
      // The channel names are the key enum names, and DoAdditionalWork writes values under the
      // same strings. Renaming a key changes both places at once.
      data.Channels.Add(new MBasicInstrumentChannel(InstrumentVaisalaDMT1xxKey.FP_DP.ToString(), new OwnerInfo(this),
        Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius,
        false, "", 1d, MBasicInstrumentChannel.TypeE.MeasuredValue));
      #endregion
      #region additional measurement channels
      data.Channels.Add(new MBasicInstrumentChannel(InstrumentVaisalaDMT1xxKey.Tdfstd.ToString(), new OwnerInfo(this),
        Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius,
        false, "", 1d, MBasicInstrumentChannel.TypeE.MeasuredValue));
      data.Channels.Add(new MBasicInstrumentChannel(InstrumentVaisalaDMT1xxKey.PPMV.ToString(), new OwnerInfo(this),
        Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPPM, Physics.UnitE.DimensionlessInPPM,
        false, "", 1d, MBasicInstrumentChannel.TypeE.MeasuredValue));
      // SensorP is declared in bar, the same unit as DMTPressure, so the stored 2.5 reads as 2.5
      // bar.
      data.Channels.Add(new MBasicInstrumentChannel(InstrumentVaisalaDMT1xxKey.SensorP.ToString(), new OwnerInfo(this),
        Physics.CategoryE.Pressure, Physics.UnitE.PressureInBar, Physics.UnitE.PressureInBar,
        false, "", 1d, MBasicInstrumentChannel.TypeE.MeasuredValue));
      data.Channels.Add(new MBasicInstrumentChannel(InstrumentVaisalaDMT1xxKey.Status.ToString(), new OwnerInfo(this),
        Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor,
        false, "", 1d, MBasicInstrumentChannel.TypeE.MeasuredValue));
      #endregion
      #endregion
      // The menu exists only where the program's main window is.
      if (Controller.Instance.HasMainWindow)
      {
        AddViews();
      }
    }

    private void AddViews()
    {
      // The menu goes into Section3, and PostActionHandler receives the item reasons that the menu
      // passes back.
      UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentMenu(UC, this, CreateTree(), null, PostActionHandler));
    }
    #endregion
    #region protected class methods
    protected override void DoAdditionalWork()
    {
      base.DoAdditionalWork();
      System.Console.WriteLine("Vaisala DPT 1xx");
      try
      {

        // Input is drained before the request so that a leftover line is not parsed as this reply.
        SerialPort.ReadExisting();
        WriteToSerialPort("send");
        // The reply is taken in one ReadExisting after a fixed one-second wait. An answer that
        // arrives later or only in part fails the split or the parse and ends up in the catch.
        Thread.Sleep(1000);
        string reply = SerialPort.ReadExisting();
        SerialPort.DiscardBuffer(true, true);
        System.Console.WriteLine("send: " + reply);



        string FP_s = "";
        // An example reply of "-40.12 | N" gives "-40.12 " and " N". A reply without '|' throws
        // when literals[1] is read, and nothing is stored for this cycle.
        string[] literals = reply.Trim().Split('|');
        FP_s = literals[0];
        string status_s = literals[1];

        // The checks are case-sensitive, and the first match wins: "h" gives 2, "H" gives 3, "A"
        // gives 4 and anything else gives 1. These are the codes that the help dialog lists.
        if (status_s.Contains("h"))
          _data.SetValueInUnitMachine(InstrumentVaisalaDMT1xxKey.Status.ToString(), 2);
        else if (status_s.Contains("H"))
          _data.SetValueInUnitMachine(InstrumentVaisalaDMT1xxKey.Status.ToString(), 3);
        else if (status_s.Contains("A"))
          _data.SetValueInUnitMachine(InstrumentVaisalaDMT1xxKey.Status.ToString(), 4);
        else
          _data.SetValueInUnitMachine(InstrumentVaisalaDMT1xxKey.Status.ToString(), 1);

        System.Console.WriteLine("FP | status: " + FP_s + " | " + status_s);
        // The parse uses the en-US culture so that a '.' decimal point works on any system locale.
        // The status has already been stored above, so an unparseable dew point still updates
        // Status before the catch.
        _data.SetValueInUnitMachine(InstrumentVaisalaDMT1xxKey.FP_DP.ToString(), Convert.ToDouble(FP_s, CultureInfo.CreateSpecificCulture("en-US")));
        _data.SetValueInUnitMachine(InstrumentVaisalaDMT1xxKey.SensorP.ToString(), DMTPressure);

        System.Console.WriteLine(DMTPressure.ToString() + " .. " + _data.GetValueInUnitSI(InstrumentVaisalaDMT1xxKey.SensorP.ToString()).ToString());

        double Em = HumidityCalc.E(Convert.ToDouble(FP_s, CultureInfo.CreateSpecificCulture("en-US")));
        // The formula takes the product of E and F, divides it by the pressure in Pa minus that
        // same product, and scales the result to parts per million. For example, at 2.5 bar a
        // product of 250 gives 250 / (250000 − 250) × 1000000 ≈ 1001.
        double PPM_V = Em*HumidityCalc.F(Convert.ToDouble(FP_s, CultureInfo.CreateSpecificCulture("en-US")), DMTPressure*100000) / ((DMTPressure * 100000) - (Em * HumidityCalc.F(Convert.ToDouble(FP_s, CultureInfo.CreateSpecificCulture("en-US")), DMTPressure * 100000)))*1000000;
        _data.SetValueInUnitMachine(InstrumentVaisalaDMT1xxKey.PPMV.ToString(), PPM_V);

        System.Console.WriteLine(Em.ToString() + " .. " + PPM_V.ToString());

        // Tdfstd is the dew point recalculated from Em/DMTPressure, the vapour pressure divided by
        // the line pressure in bar. The division by 1 leaves the value unchanged.
        _data.SetValueInUnitMachine(InstrumentVaisalaDMT1xxKey.Tdfstd.ToString(), HumidityCalc.GetFPDP(Em / DMTPressure / 1));
      }
      catch (Exception e)
      {
        // Every failure in the cycle is only written to the console. Values that were set before
        // the failure stay, and the rest keep their previous values.
        System.Console.WriteLine(e.Message);
      }
    }
    #endregion

    /// <summary>
    /// creates the menu tree
    /// </summary>
    /// <returns></returns>
    private TreeNode<NaviItemBase> CreateTree()
    {
      NaviItemBase.ActivationE enabled = NaviItemBase.ActivationE.Enabled;
      NaviItemBase.ActivationE disabled = NaviItemBase.ActivationE.Disabled;
      NaviItemBase.ActivationE hidden = NaviItemBase.ActivationE.Hidden;
      // Items not yet released are shown greyed out when ShowFullMenuTree is on, and hidden
      // otherwise.
      NaviItemBase.ActivationE notdebug = Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree ? disabled : hidden;
      var root = new TreeNode<NaviItemBase>(new NaviItem("root", enabled));
      var sessionNode = root.AddChild(new NaviItem("Session", enabled));
      sessionNode.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, enabled));
      sessionNode.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, enabled));
      sessionNode.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, enabled));
      // The Data branch and its averaging branch are enabled only when
      // EnableAverageAndStdDevClearing is on. Otherwise they fall back to the greyed-out or hidden
      // state.
      var dataNode =
        root.AddChild(new NaviItem("Data",
          Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing
            ? enabled
            : notdebug));
      var averageStdNode =
        dataNode.AddChild(new NaviItem("Average and stddev",
          Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing
            ? enabled
            : notdebug));
      averageStdNode.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, enabled));
      averageStdNode.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, enabled));
      averageStdNode.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, enabled));
      averageStdNode.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, enabled));
      averageStdNode.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, enabled));
      averageStdNode.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, enabled));
      averageStdNode.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, enabled));
      var settingsNode = root.AddChild(new NaviItem("Settings", enabled));
      settingsNode.AddChild(new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon, notdebug));
      var unitsNode = settingsNode.AddChild(new NaviItem("Units", enabled));
      var pressureNode = unitsNode.AddChild(new NaviItem("Pressure", enabled));
      // Each unit item carries the unit it selects as an extra argument along with OnUnitChanged.
      pressureNode.AddChild(new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInPascal));
      pressureNode.AddChild(new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInHectoPascal));
      pressureNode.AddChild(new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInMilliBar));
      pressureNode.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInBar));
      pressureNode.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInPsia));

      var flowNode = unitsNode.AddChild(new NaviItem("Flow", enabled));
      flowNode.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.FlowInLitersPerMinute));
      flowNode.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.FlowInLitersPerHour));




      var temperatureNode = unitsNode.AddChild(new NaviItem("Temperature", enabled));
      temperatureNode.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInCelsius));
      temperatureNode.AddChild(new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInKelvin));
      temperatureNode.AddChild(new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInFahrenheit));

      var wetnessNode = unitsNode.AddChild(new NaviItem("Absolute humidity", enabled));
      wetnessNode.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInGrammPerLiter));
      wetnessNode.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInGrammPerMeters3));
      wetnessNode.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));

      // The Language branch follows EnableLanguageSupport in the same way. Each child passes its
      // language name as the item data.
      var languageNode =
        settingsNode.AddChild(new NaviItem("Language",
          Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport
            ? NaviItem.ActivationE.Enabled
            : notdebug));
      languageNode.AddChild(new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, enabled, "Development"));
      languageNode.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, enabled, "English"));
      languageNode.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, enabled, "German"));
      languageNode.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, enabled, "French"));
      var toolsNode = root.AddChild(new NaviItem("Tools", enabled));
      toolsNode.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, enabled));
      var aboutNode = root.AddChild(new NaviItem("About", enabled));
      aboutNode.AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp, enabled));

      return root;
    }
    /// <summary>
    /// Only OnHelp is handled here, and every other reason is ignored by this handler. The help
    /// text uses DataFormsAsString with "|" as the separator, and its status list matches the codes
    /// set in DoAdditionalWork.
    /// </summary>
    private void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
    {
      if (reason == NaviItem.ReasonE.OnHelp)
      {
        // Here we are going to execute an action which is not only related to a menu item
        MessageBox.Show("Supported data format:" + Environment.NewLine +
          "form " + DataForm.DataFormsAsString("|") + Environment.NewLine +
          "Status:" + Environment.NewLine +
            "1: Measurement" + Environment.NewLine + 
            "2: Sensor heating active" + Environment.NewLine + 
            "3: Purge active" + Environment.NewLine + 
            "4: Autocalibration active", "Vaisala DMT1xx", MessageBoxButton.OK, MessageBoxImage.Exclamation);
      }
    }
  }
}
