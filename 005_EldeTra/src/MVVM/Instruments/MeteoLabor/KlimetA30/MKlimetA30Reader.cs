/*
 * Reads pressure, four temperatures, dew point and relative humidity from a serial-attached meter
 * and publishes them as instrument channels. CreateObject is the entry point. It runs the private
 * constructor, which does four things in order: it registers seven channels in the shared Data
 * object, attaches a context menu built by CreateTree, reopens the serial port at 2400 baud and
 * sends two setup commands. The base reader then calls DoAdditionalWork. That method sends "AQ",
 * matches the reply against a comma-separated pattern, and writes the parsed numbers into the
 * channels. The constructor and the parser are linked by the channel key strings, each taken from
 * an InstrumentMeteoLaborKlimetA30Key name.
 */
using System;
using System.Globalization;
using System.IO.Ports;
using System.Windows;

using EldeTra;
using EldeTra.Core;
using DRASATIX.WPF.Tools;
using DRASATIX.WPF.Tools.Communication;
using PCLTools.Navigation;
using DRASATIX.WPF.Tools.Physics;
using EldeTra.DataView;
using EldeTra.MVVM.Basic;
using EldeTra.instruments;

using System.Text.RegularExpressions;

namespace EldeTra.MVVM.Instruments.MeteoLabor.KlimetA30
{
  /// <summary>
  /// Builds on MBasicInstrumentReader, which supplies the Data, SerialPort, UC, ConcreteComm and
  /// State members that this class fills in and uses.
  /// </summary>
  public class MKlimetA30Reader : MBasicInstrumentReader
  {
    /// <summary>
    /// The constructor is private, so this is the only way to get a reader from outside the class,
    /// and callers must be ready for null when setup left the state at anything other than
    /// Undefined or Ready.
    /// </summary>
    public static MKlimetA30Reader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
    {
      MKlimetA30Reader obj = new MKlimetA30Reader(iosp, data, debugMode);

      // A reader left in Undefined after construction is promoted to Ready; any other state means
      // setup failed and the caller gets null instead of a half-initialised reader.
      if (obj.State == StateE.Undefined) { obj.State = StateE.Ready; }

      return (obj.State == StateE.Ready) ? obj : null;
    }

    /// <summary>
    /// The instrument data and the port go to the base constructor first, in the order data then
    /// port, so Data, UC and SerialPort are usable in the body below.
    /// </summary>
    private MKlimetA30Reader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode) : base(data, iosp, debugMode)
    {
      // Each channel is looked up later by its key string, the enum member's name.
      // DoAdditionalWork passes the same ToString() keys, so a channel added here and a value set
      // there must use the same enum member. Machine and user units are equal, so values start out
      // displayed exactly as received.
      data.Channels.Add(new MBasicInstrumentChannel(InstrumentMeteoLaborKlimetA30Key.Pressure.ToString(),
                                                      new OwnerInfo(this),
                                                      category: Physics.CategoryE.Pressure,
                                                      unitMachine: Physics.UnitE.PressureInPascal,
                                                      unitUser: Physics.UnitE.PressureInPascal));

      data.Channels.Add(new MBasicInstrumentChannel(InstrumentMeteoLaborKlimetA30Key.Temperature1.ToString(),
                                                      new OwnerInfo(this),
                                                      category: Physics.CategoryE.Temperature,
                                                      unitMachine: Physics.UnitE.TemperatureInCelsius,
                                                      unitUser: Physics.UnitE.TemperatureInCelsius));

      data.Channels.Add(new MBasicInstrumentChannel(InstrumentMeteoLaborKlimetA30Key.Temperature2.ToString(),
                                                      new OwnerInfo(this),
                                                      category: Physics.CategoryE.Temperature,
                                                      unitMachine: Physics.UnitE.TemperatureInCelsius,
                                                      unitUser: Physics.UnitE.TemperatureInCelsius));

      data.Channels.Add(new MBasicInstrumentChannel(InstrumentMeteoLaborKlimetA30Key.Temperature3.ToString(),
                                                      new OwnerInfo(this),
                                                      category: Physics.CategoryE.Temperature,
                                                      unitMachine: Physics.UnitE.TemperatureInCelsius,
                                                      unitUser: Physics.UnitE.TemperatureInCelsius));

      data.Channels.Add(new MBasicInstrumentChannel(InstrumentMeteoLaborKlimetA30Key.Temperature4.ToString(),
                                                      new OwnerInfo(this),
                                                      category: Physics.CategoryE.Temperature,
                                                      unitMachine: Physics.UnitE.TemperatureInCelsius,
                                                      unitUser: Physics.UnitE.TemperatureInCelsius));

      data.Channels.Add(new MBasicInstrumentChannel(InstrumentMeteoLaborKlimetA30Key.DewPoint.ToString(),
                                                      new OwnerInfo(this),
                                                      category: Physics.CategoryE.Temperature,
                                                      unitMachine: Physics.UnitE.TemperatureInCelsius,
                                                      unitUser: Physics.UnitE.TemperatureInCelsius));

      // Relative humidity is stored as a dimensionless percentage; the parsed number is taken as
      // already being a percent, with no scaling.
      data.Channels.Add(new MBasicInstrumentChannel(InstrumentMeteoLaborKlimetA30Key.RH.ToString(),
                                                      new OwnerInfo(this),
                                                      category: Physics.CategoryE.Dimensionless,
                                                      unitMachine: Physics.UnitE.DimensionlessInPercent,
                                                      unitUser: Physics.UnitE.DimensionlessInPercent));

      // The menu goes into section 3 of the instrument view, and PostActionHandler is passed as
      // the callback for item selections.
      UC.AddContent(InstrumentView.ContentSection.Section3,
                    new AddContentMenu(UC, this, CreateTree(), null, PostActionHandler));

      // The port is closed before its line settings change and is reopened afterwards, so the two
      // setup commands below go out at the new settings.
      SerialPort.Close("MKlimetA30Reader");

      // This gives 2400 baud, 8 data bits and no parity; stop bits and handshake are not touched
      // here, so they keep whatever values the port already had.
      SerialPort.BaudRate                = 2400;
      SerialPort.DataBits                = 8;
      SerialPort.Parity                  = Parity.None;

      SerialPort.Open("MKlimetA30Reader", true);

      // set mode to average mode

      SerialPort.Write("AVQ" + ConcreteComm.Communication.TerminatorSend, 0);
      // Each command is sent with the send terminator appended, and neither write is followed by a
      // read in this method.
      SerialPort.Write("AD10" + ConcreteComm.Communication.TerminatorSend, 0);
    }

    /// <summary>
    /// Each call sends one "AQ" request and, on a well-formed reply, updates all seven channels
    /// from that single reply line.
    /// </summary>
    protected override void DoAdditionalWork()
    {
      // The leading .* is greedy, so matching anchors on the last date and time in the reply. The
      // dots in the date part are unescaped and match any character. Fourteen comma-separated
      // fields must follow the time. Example: "X,12.03.24,
      // 10:15:30,101325.0,21.5,21.4,21.6,21.3,10.2,45.1,2.0,0.01,0.02,0.01,0.03,0.05,0.2" gives
      // pressure "101325.0", temp1 "21.5" and rh "45.1". With greedy groups, any extra commas end
      // up inside the earlier fields.
      string regEspr = @".*,[\d][\d].[\d][\d].[\d][\d], [\d][\d]:[\d][\d]:[\d][\d],(?<pressure>.*),(?<temp1>.*),(?<temp2>.*),(?<temp3>.*),(?<temp4>.*),(?<dewpoint>.*),(?<rh>.*),(?<pressurestd>.*),(?<temp1std>.*),(?<temp2std>.*),(?<temp3std>.*),(?<temp4std>.*),(?<dewpointstd>.*),(?<rhstd>.*)";

      // The request string is framed with the send terminator, and the read waits for the receive
      // terminator. The whole returned string is then given to the regex.
      string data = ((ICommunication)SerialPort).WriteAndRead("AQ",
                                                               ConcreteComm.Communication.TerminatorSend,
                                                               ConcreteComm.Communication.TerminatorReceive,
                                                               3,
                                                               1000,
                                                               LockableSerialPort.ExceptionHandlingE.ThrowException,
                                                               true,
                                                               false);

      // The pattern object is built anew on every call, from the local string above.
      Regex regEx = new Regex(regEspr);
      Match match = regEx.Match(data);
      // When the reply does not fit the pattern, no channel is written, so every channel keeps the
      // value from the previous successful sample.
      if (match.Success)
      {
        // Groups are read by number, not name; unnamed groups would shift the numbering, so adding
        // any capturing group before these breaks the mapping. double.Parse uses the invariant
        // culture, so the meter's decimal point is read the same on every system, and a
        // non-numeric field throws instead of skipping the sample.
        Data.SetValueInUnitMachine(InstrumentMeteoLaborKlimetA30Key.Pressure.ToString(),    double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture));
        Data.SetValueInUnitMachine(InstrumentMeteoLaborKlimetA30Key.Temperature1.ToString(),double.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture));
        Data.SetValueInUnitMachine(InstrumentMeteoLaborKlimetA30Key.Temperature2.ToString(),double.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture));
        Data.SetValueInUnitMachine(InstrumentMeteoLaborKlimetA30Key.Temperature3.ToString(),double.Parse(match.Groups[4].Value, CultureInfo.InvariantCulture));
        Data.SetValueInUnitMachine(InstrumentMeteoLaborKlimetA30Key.Temperature4.ToString(),double.Parse(match.Groups[5].Value, CultureInfo.InvariantCulture));
        Data.SetValueInUnitMachine(InstrumentMeteoLaborKlimetA30Key.DewPoint.ToString(),    double.Parse(match.Groups[6].Value, CultureInfo.InvariantCulture));
        // Only groups 1 to 7 are stored. Groups 8 to 14 still have to match, so a reply with fewer
        // than fourteen fields after the time fails the match and updates nothing.
        Data.SetValueInUnitMachine(InstrumentMeteoLaborKlimetA30Key.RH.ToString(),          double.Parse(match.Groups[7].Value, CultureInfo.InvariantCulture));
      }
    }

    #region context menu
    /// <summary>
    /// Returns the menu tree given to AddContentMenu. Each leaf carries a ReasonE value that tells
    /// the handler what was chosen. Unit and language leaves also carry the unit enum or language
    /// name as an extra argument.
    /// </summary>
    private TreeNode<NaviItemBase> CreateTree()
    {
      NaviItemBase.ActivationE Enabled = NaviItemBase.ActivationE.Enabled;
      // Warning holds the same value as Enabled, so the Reboot item and any item resolved to beta
      // while the full tree is shown are simply enabled.
      NaviItemBase.ActivationE Warning = NaviItemBase.ActivationE.Enabled;
      NaviItemBase.ActivationE disabled = NaviItemBase.ActivationE.Disabled;
      // Items marked beta are enabled when the full menu tree is enabled in the debug
      // settings, and Disabled otherwise.
      NaviItemBase.ActivationE beta = Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree ? Warning : disabled;

      TreeNode<NaviItemBase> tree = new TreeNode<NaviItemBase>(new NaviItem("root", Enabled));

      var Session = tree.AddChild(new NaviItem("Session", Enabled));
      Session.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, Enabled));
      Session.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, Enabled));
      Session.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, Enabled));

      // Inside this method the local named Data is the menu node and hides the reader's Data
      // property. The node and its averaging child are enabled when average clearing is switched
      // on, and otherwise fall back to the beta activation.
      var Data = tree.AddChild(new NaviItem("Data", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? 
                                                                            Enabled : 
                                                                            beta));
      var Average = Data.AddChild(new NaviItem("Average and stddev", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? 
                                                                                                                          Enabled: 
                                                                                                                           beta)); 
      // The averaging leaves differ only in their ReasonE: one is based on a sample count and the
      // others on time windows from 1 to 60 minutes.
      Average.AddChild(new NaviItem("Num of samples",     NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, Enabled));
      Average.AddChild(new NaviItem("Last 1 minutes",     NaviItem.ReasonE.On1MinAverageAndStdDev,         Enabled));
      Average.AddChild(new NaviItem("Last 5 minutes",     NaviItem.ReasonE.On5MinAverageAndStdDev,         Enabled));
      Average.AddChild(new NaviItem("Last 10 minutes",    NaviItem.ReasonE.On10MinAverageAndStdDev,        Enabled));
      Average.AddChild(new NaviItem("Last 15 minutes",    NaviItem.ReasonE.On15MinAverageAndStdDev,        Enabled));
      Average.AddChild(new NaviItem("Last 30 minutes",    NaviItem.ReasonE.On30MinAverageAndStdDev,        Enabled));
      Average.AddChild(new NaviItem("Last 60 minutes",    NaviItem.ReasonE.On60MinAverageAndStdDev,        Enabled));

      var commands = tree.AddChild(new NaviItem("Commands", Enabled));
      commands.AddChild(new NaviItem("Reboot",                      NaviItem.ReasonE.OnReboot, Warning));
      commands.AddChild(new NaviItem("Automatic mirrorcheck on",    NaviItem.ReasonE.OnAmcOn,  Enabled));
      commands.AddChild(new NaviItem("Automatic mirrorcheck off",   NaviItem.ReasonE.OnAmcOff, Enabled));
      
      var settings = tree.AddChild(new NaviItem("Settings", Enabled));
      settings.AddChild(new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon, beta));
      var unit = settings.AddChild(new NaviItem("Units", Enabled));
      var pressure = unit.AddChild(new NaviItem("Pressure", Enabled));
      // Every unit leaf uses the same OnUnitChanged reason, so the handler can tell them apart
      // only by the Physics.UnitE value passed as the extra argument.
      pressure.AddChild(new NaviItem("Pa",         NaviItem.ReasonE.OnUnitChanged, Enabled, Physics.UnitE.PressureInPascal));
      pressure.AddChild(new NaviItem("hPa",        NaviItem.ReasonE.OnUnitChanged, Enabled, Physics.UnitE.PressureInHectoPascal));
      pressure.AddChild(new NaviItem("mBar",       NaviItem.ReasonE.OnUnitChanged, Enabled, Physics.UnitE.PressureInMilliBar));
      pressure.AddChild(new NaviItem("Bar",        NaviItem.ReasonE.OnUnitChanged, Enabled, Physics.UnitE.PressureInBar));
      pressure.AddChild(new NaviItem("PSI",        NaviItem.ReasonE.OnUnitChanged, Enabled, Physics.UnitE.PressureInPsia));
      var flow = unit.AddChild(new NaviItem("Flow", Enabled));
      flow.AddChild(new NaviItem("L/Min",          NaviItem.ReasonE.OnUnitChanged, Enabled, Physics.UnitE.FlowInLitersPerMinute));
      flow.AddChild(new NaviItem("L/Hour",         NaviItem.ReasonE.OnUnitChanged, Enabled, Physics.UnitE.FlowInLitersPerHour));
      var temperature = unit.AddChild(new NaviItem("Temperature", Enabled));
      temperature.AddChild(new NaviItem("°C",      NaviItem.ReasonE.OnUnitChanged, Enabled, Physics.UnitE.TemperatureInCelsius));
      temperature.AddChild(new NaviItem("K",       NaviItem.ReasonE.OnUnitChanged, Enabled, Physics.UnitE.TemperatureInKelvin));
      temperature.AddChild(new NaviItem("F",       NaviItem.ReasonE.OnUnitChanged, Enabled, Physics.UnitE.TemperatureInFahrenheit));
      var humidity = unit.AddChild(new NaviItem("Absolute humidity", Enabled));
      humidity.AddChild(new NaviItem("g/L",        NaviItem.ReasonE.OnUnitChanged, Enabled, Physics.UnitE.AbsHumidityInGrammPerLiter));
      humidity.AddChild(new NaviItem("g/m3",       NaviItem.ReasonE.OnUnitChanged, Enabled, Physics.UnitE.AbsHumidityInGrammPerMeters3));
      humidity.AddChild(new NaviItem("mg/m3",      NaviItem.ReasonE.OnUnitChanged, Enabled, Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));

      // The language branch is enabled when language support is switched on, and otherwise follows
      // the beta activation. Each leaf passes its language name as a plain string.
      var language = settings.AddChild(new NaviItem("Language", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport ? Enabled : beta));
      language.AddChild(new NaviItem("Development",NaviItem.ReasonE.OnLanguageChanged, Enabled, "Development"));
      language.AddChild(new NaviItem("English",    NaviItem.ReasonE.OnLanguageChanged, Enabled, "English"));
      language.AddChild(new NaviItem("German",     NaviItem.ReasonE.OnLanguageChanged, Enabled, "German"));
      language.AddChild(new NaviItem("French",     NaviItem.ReasonE.OnLanguageChanged, Enabled, "French"));

      settings.AddChild(new NaviItem("Set coefficients", NaviItem.ReasonE.OnSetCoefficients, Enabled));

      var Tools = tree.AddChild(new NaviItem("Tools", Enabled));
      Tools.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, Enabled));

      var About = tree.AddChild(new NaviItem("About", Enabled));
      About.AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp, Enabled));

      return tree;
    }

    /// <summary>
    /// Handed to AddContentMenu in the constructor together with the tree. Its body is empty, so no
    /// code in this class reacts to the reason, payload or type of a chosen item.
    /// </summary>
    private void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
    {
    }
    #endregion
  }
}
