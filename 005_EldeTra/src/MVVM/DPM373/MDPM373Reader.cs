/*
 * Reads a DPM373 instrument through the shared base reader and adds reference and calculated
 * temperature channels around the instrument's own. The private constructor registers the generic
 * channels and falls back to two reference channels of its own when there are none. When a
 * reference temperature channel exists, it also adds dew point and frost point channels at ambient
 * pressure, then builds the navigation menu and the optional cracker control panel. Instances are
 * built through CreateObject. After each register read the base class calls DoAdditionalWork,
 * which copies the reference readings into this reader's data and computes the two calculated
 * values, or writes -999 when a reference is missing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using DRASATIX.WPF.Tools.Physics;
using EldeTra.Core;
using EldeTra.DataView;
using EldeTra.lib;
using PCLTools.Navigation;
using EldeTra.instruments;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments.Basic;
using EldeTra.MVVM.Settings;

namespace EldeTra.MVVM.DPM373
{
  /// <summary>
  /// Implements a DPM373 instrument reader.
  /// </summary>



  public partial class MDPM373Reader : MBasicInstrumentReader, INotifyPropertyChanged
  {

    /// <summary>
    /// Export helper for the cracker extension; the constructor points its Data at this reader's
    /// data so its rows use live values.
    /// </summary>
    public CrackerExtension CrackerData
    {
      get;
      set;
    } = new CrackerExtension();


    private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Creates a MDPM373Reader object.
    /// </summary>
    /// <param name="iosp">An open IO stream to communicate with the DPM373.</param>
    /// <param name="data">The instrument data object.</param>
    /// <param name="debugMode">If true, information is writted to the debug console.</param>
    /// <returns>A MDPM373Reader object if everything initialized correctly. Otherwise null.</returns>
    public static MDPM373Reader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
    {
      // A reader still in the Undefined state after construction is promoted to Ready; any other state
      // makes CreateObject return null.
      MDPM373Reader o = new MDPM373Reader(iosp, data, debugMode);
      if (o.State == MBasicInstrumentReader.StateE.Undefined)
        o.State = MBasicInstrumentReader.StateE.Ready;
      return o.State == MBasicInstrumentReader.StateE.Ready ? o : null;
    }

    /// <summary>
    /// Keys of the channels this reader adds itself; the constructor creates them and
    /// DoAdditionalWork writes their values on each read cycle.
    /// </summary>
    private string refSecondMirrorPrtKey = "r_SecondMirrorPrt";
    private string refTemperatureKey = "r_Temperature";
    private string calcDPatAmbientPKey = "c_DPatAmbientP";
    private string calcFPatAmbientPKey = "c_FPatAmbientP";

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="iosp">The open InputOutputStreamParameter instance.</param>
    /// <param name="data">The instrument data object.</param>
    /// <param name="debugMode">Boolean to get additional data in debug output.</param>
    private MDPM373Reader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
      : base(data, iosp, debugMode)
    {
      // The communication key is passed to both GetHelp and AddGeneriChannels.
      string key = iosp.Communication.Key.ToString();
      GenericChannels genericChannels = new GenericChannels();
      genericChannels.Help = GenericChannels.GetHelp(key);
      genericChannels.ChannelList = new List<GenericChannel>();

      MBasicInstrumentChannel channel;

      bool hasChannels = false;
      // hasChannels comes back through ref. When it stays false, both reference channels are
      // created here in Celsius so the lookups below find them.
      AddGeneriChannels(ref data, key, genericChannels, ref hasChannels);
      if (!hasChannels)
      {
        // no fixed channels available, so we add the extension
        channel = new MBasicInstrumentChannel(refTemperatureKey, new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false);
        this.Data.Channels.Add(channel);

        channel = new MBasicInstrumentChannel(refSecondMirrorPrtKey, new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false);
        this.Data.Channels.Add(channel);
      }
      // Looked up by key, whether the channel came from the generic set or from the fallback
      // above. The two calculated channels are added only when a reference temperature exists,
      // because DoAdditionalWork derives them from it.
      channel = data.Channels.FirstOrDefault(c => string.Compare(c.Key, refTemperatureKey) == 0);
      if (channel != null)
      {
        AddChannel(Physics.CategoryE.Temperature, refTemperatureKey, channel);
        data.Channels.Add(new MBasicInstrumentChannel(calcDPatAmbientPKey, new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false));
        data.Channels.Add(new MBasicInstrumentChannel(calcFPatAmbientPKey, new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false));
      }
      // The second mirror PRT channel gets no derived channels, only registration through
      // AddChannel.
      channel = data.Channels.FirstOrDefault(c => string.Compare(c.Key, refSecondMirrorPrtKey) == 0);
      if (channel != null)
      {
        AddChannel(Physics.CategoryE.Temperature, refSecondMirrorPrtKey, channel);
      }
      // Adds the menu built by CreateTree, with PostActionHandler receiving the chosen actions.
      this.UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentMenu(this.UC, this, CreateTree(), null, PostActionHandler));
      // The cracker control panel is added only when the feature set enables the CrackerExtension
      // option for the DRASATIX373 communication.
      if (Controller.Instance.FeatureSet.EqualsInstrumentOption(InstrumentCommunications.KeyE.DRASATIX373.ToString(), OptionKeyE.CrackerExtension, true))
      {
        UC.AddContent(InstrumentView.ContentSection.Section3, (new VDPM373Control(new VMDPM373Control(this))), false);
      }

      // Done last so CrackerData exports read the channels of this reader's Data.
      CrackerData.Data = Data;
    }

    /// <summary>
    /// This methode is called by the parent class after reading all registers to do additional work.
    /// </summary>
    protected override void DoAdditionalWork()
    {
      try
      {

        // Sentinel written in SI units for every value that cannot be obtained.
        int NotOk = -999;
        // Each reference value is read in SI from the data of the reader that owns the channel,
        // which for channels created by the constructor is this reader. It is then stored in this
        // reader's data under the same key.
        MBasicInstrumentChannel refpress = GetChannel(refSecondMirrorPrtKey);
        if (refpress != null)
        {
          double refpressvalue = refpress != null ? refpress.Owner.Reader.Data.GetValueInUnitSI(refpress.Key): NotOk;
          this.Data.SetValueInUnitSI(refSecondMirrorPrtKey, refpressvalue);
        }
        else
        {
          this.Data.SetValueInUnitSI(refSecondMirrorPrtKey, NotOk);
        }
      
        MBasicInstrumentChannel reftemp = GetChannel(refTemperatureKey);

        if (reftemp != null)
        {
          double temp = reftemp != null ? reftemp.Owner.Reader.Data.GetValueInUnitSI(reftemp.Key) : NotOk;
          this.Data.SetValueInUnitSI(refTemperatureKey, temp);

          // Dew point and frost point at ambient pressure come from HumidityCalc, using the
          // reference temperature with the instrument's head and ambient pressures, all in SI
          // units.
          double headpress = this.Data.GetValueInUnitSI(DPM373Key.HeadPressure.ToString());
          double ambientpress = this.Data.GetValueInUnitSI(DPM373Key.AmbientPressure.ToString());
          double dp = HumidityCalc.CalculateDP(temp, headpress, ambientpress);
          this.Data.SetValueInUnitSI(calcDPatAmbientPKey, dp);

          double fp = HumidityCalc.CalculateFP(temp, headpress, ambientpress);
          this.Data.SetValueInUnitSI(calcFPatAmbientPKey, fp);
        }
        else
        {
          // Without a reference temperature the calculated channels are also set to the sentinel,
          // so values from an earlier cycle are not kept.
          this.Data.SetValueInUnitSI(refTemperatureKey, NotOk);
          this.Data.SetValueInUnitSI(calcDPatAmbientPKey, NotOk);
          this.Data.SetValueInUnitSI(calcFPatAmbientPKey, NotOk);
        }
      }
      catch (System.Exception)
      {
      }
    }

    private static object _lockObject = new object();

    public object SaveConfigWindowPosition { get; private set; }

    /// <summary>
    /// Builds the navigation tree for this instrument. Each leaf carries a ReasonE identifying its
    /// action, and unit and language leaves also carry the unit value or language name as a
    /// payload.
    /// </summary>
    private TreeNode<NaviItemBase> CreateTree()
    {

      // create main tree
      NaviItemBase.ActivationE always = NaviItemBase.ActivationE.Enabled;
      NaviItemBase.ActivationE beta = NaviItemBase.ActivationE.Enabled;
      NaviItemBase.ActivationE disabled = NaviItemBase.ActivationE.Disabled;
      // always and beta are both Enabled. betaMode is Enabled only when the full menu tree is
      // switched on in the debug settings, and Disabled otherwise.
      NaviItemBase.ActivationE betaMode = Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree ? beta : disabled;

      #region Tree
      TreeNode<NaviItemBase> tree = new TreeNode<NaviItemBase>(new NaviItem("root", always)); // root node (without visual appearance)

      TreeNode<NaviItemBase> session = tree.AddChild(new NaviItem("Session", always));
      session.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, always));
      session.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, always));
      session.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, always));

      // The Data branch and its averaging node are enabled when average and stddev clearing is
      // enabled, and otherwise follow betaMode.
      TreeNode<NaviItemBase> data = tree.AddChild(new NaviItem("Data", Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? always : betaMode));
      TreeNode<NaviItemBase> averageandstddev = data.AddChild(new NaviItem("Average and stddev", Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? always : betaMode));
      averageandstddev.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, always));
      averageandstddev.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, always));
      averageandstddev.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, always));
      averageandstddev.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, always));
      averageandstddev.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, always));
      averageandstddev.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, always));
      averageandstddev.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, always));

      data.AddChild(new NaviItem("Select additional channels", NaviItem.ReasonE.OnSelectAdditionalChannels, always));

      TreeNode<NaviItemBase> settings = tree.AddChild(new NaviItem("Settings", always));

      // Common settings follow betaMode, so they are disabled unless the full menu tree is
      // switched on.
      settings.AddChild(new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon, betaMode));

      TreeNode<NaviItemBase> units = settings.AddChild(new NaviItem("Units", always));

      TreeNode<NaviItemBase> pressure = units.AddChild(new NaviItem("Pressure", always));
      pressure.AddChild(new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, always, Physics.UnitE.PressureInPascal));
      pressure.AddChild(new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, always, Physics.UnitE.PressureInHectoPascal));
      pressure.AddChild(new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, always, Physics.UnitE.PressureInMilliBar));
      pressure.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, always, Physics.UnitE.PressureInBar));
      pressure.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, always, Physics.UnitE.PressureInPsia));

      TreeNode<NaviItemBase> flow = units.AddChild(new NaviItem("Flow", always));
      flow.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, always, Physics.UnitE.FlowInLitersPerMinute));
      flow.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, always, Physics.UnitE.FlowInLitersPerHour));

      TreeNode<NaviItemBase> temperature = units.AddChild(new NaviItem("Temperature", always));
      temperature.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, always, Physics.UnitE.TemperatureInCelsius));
      temperature.AddChild(new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, always, Physics.UnitE.TemperatureInKelvin));
      temperature.AddChild(new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, always, Physics.UnitE.TemperatureInFahrenheit));

      TreeNode<NaviItemBase> humidity2 = units.AddChild(new NaviItem("Absolute humidity", always));
      humidity2.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, always, Physics.UnitE.AbsHumidityInGrammPerLiter));
      humidity2.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, always, Physics.UnitE.AbsHumidityInGrammPerMeters3));
      humidity2.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, always, Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));

      // The Language branch is enabled when language support is on, and otherwise follows
      // betaMode.
      TreeNode<NaviItemBase> language = settings.AddChild(new NaviItem("Language", Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport ? always : betaMode));
      language.AddChild(new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, always, "Development"));
      language.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, always, "English"));
      language.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, always, "German"));
      language.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, always, "French"));
      
      TreeNode<NaviItemBase> tools = tree.AddChild(new NaviItem("Tools", always));
      tools.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, always));


      // About is created disabled, while its Help leaf is marked always.
      TreeNode<NaviItemBase> about = tree.AddChild(new NaviItem("About", disabled));
      about.AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp, always));
      #endregion Tree

      return tree;
    }

    /// <summary>
    /// Only OnHelp and OnSelectAdditionalChannels are handled; every other reason goes to default
    /// and does nothing here.
    /// </summary>
    private void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
    {
      switch (reason)
      {
        case NaviItem.ReasonE.OnHelp:
          string message = "Important notes\r\n" +
          "- A setpoint is sent to the DPM373 after changing a value (changing the mode does not send a value automatically)\r\n" +
          "- Use the refresh button to reload the setpoints from the DPM373\r\n" +
          "- Colors\r\n" +
          "  Green: Value synchronized\r\n" +
          "  Yellow: Control mode not synchronized or value setting in progress\r\n" +
          "  Red: Value setting in progress or value not synchronized\r\n" +
          "\r\n" +
          "If the Gecko software is connected to the DPM373 it is no longer possible to change setpoints by the DPM373 user interface because the values are overwritten by the Gecko software!";
            MessageBox.Show(message, "DPM373 help", MessageBoxButton.OK, MessageBoxImage.Information);
          break;

        case NaviItem.ReasonE.OnSelectAdditionalChannels:
          SelectAdditionalChannels();
          break;

        default:
          break;
      }
    }

    /// <summary>
    /// Opens the instrument settings dialog limited to the channel list, with constants and
    /// setpoint channels hidden. A null DialogResult counts as cancelled. Only on OK is the data
    /// view's key list refreshed and the settings saved.
    /// </summary>
    public void SelectAdditionalChannels()
    {
      VMBasicInstrumentSettings viewModel = new VMBasicInstrumentSettings(Settings);
      viewModel.ShowChannelsTitle = true;
      viewModel.ShowConstantsTitle = false;
      viewModel.ShowConstants = false;
      viewModel.ShowSetPtChannels = false;
      viewModel.ShowSetPtChannelsTitle= false;
      VBasicInstrumentSettings vBasicInstrumentSettings = new VBasicInstrumentSettings(viewModel);
      vBasicInstrumentSettings.ShowDialog();
      if ((vBasicInstrumentSettings.DialogResult ?? false) == true)
      {
        DV.UpdateKeyList();
        Settings.Save(true);
      }
    }
  }
}
