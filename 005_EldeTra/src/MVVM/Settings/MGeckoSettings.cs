/*
 * Keeps the program's persisted settings in one lazily created shared instance and exposes parts
 * of them through the interface it implements. Construction reads the settings file into
 * MSettingsData, subscribes to unit changes and then passes each stored unit through UnitMan
 * validation. Changes flow both ways: a unit changed in UnitMan is copied into the settings and
 * saved at once, and a validated unit that differs from the stored one triggers a save. Every save
 * and load raises the matching Serialized or Deserialized event, and file access always goes
 * through a path helper that moves a settings file left in the application directory into the
 * settings subfolder.
 */
using DRASATIX.WPF.Tools.File;
using static DRASATIX.WPF.Tools.Physics.Physics;
using NLog;
using ScriptNRunLib;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace EldeTra.MVVM.Settings
{
  [Serializable]
  public class MGeckoSettings : INotifyPropertyChanged, IGeckoSettings4ScriptNRun
  {
    #region INotifyPropertyChanged

    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// The name defaults to the calling member, so a property setter can call this without
    /// arguments.
    /// </summary>
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion INotifyPropertyChanged

    #region Interface

    public void UpdateStartupDateTime()
    {
      this.MSettingsData.Common.UpdateStartupDateTime();
    }

    #region Common

    /// <summary>
    /// These accessors read and write straight into MSettingsData.Common and raise no change
    /// notification, so nothing is persisted until Serialize is called.
    /// </summary>
    public int CommonSize
    {
      get { return this.MSettingsData.Common.Size; }
      set { this.MSettingsData.Common.Size = value; }
    }

    public int CommonWriteToLogInS
    {
      get { return this.MSettingsData.Common.WriteToLogInS; }
      set { this.MSettingsData.Common.WriteToLogInS = value; }
    }

    public int CommonWriteToReportInS
    {
      get { return this.MSettingsData.Common.WriteToReportInS; }
      set { this.MSettingsData.Common.WriteToReportInS = value; }
    }

    public double CommonReadFromInstrumentInS
    {
      get { return this.MSettingsData.Common.ReadFromInstrumentInS; }
      set { this.MSettingsData.Common.ReadFromInstrumentInS = value; }
    }

    public int CommonReadTimeLimitInS
    {
      get { return this.MSettingsData.Common.ReadTimeLimitInS; }
      set { this.MSettingsData.Common.ReadTimeLimitInS = value; }
    }

    /// <summary>
    /// Read-only here; its value comes from the Common parameters.
    /// </summary>
    public string CommonLogPathExtended
    {
      get { return this.MSettingsData.Common.LogPathExtended; }
    }

    public string CommonInstrumentConfigBackupDirectory
    {
      get { return this.MSettingsData.Common.InstrumentConfigBackupDirectory; }
      set { this.MSettingsData.Common.InstrumentConfigBackupDirectory = value; }
    }

    #endregion Common

    public event EventHandler Deserialized;
    public void OnDeserialized()
    {
      if (Deserialized != null)
      {
        Deserialized(this, EventArgs.Empty);
      }
    }

    public event EventHandler Serialized;
    public void OnSerialized()
    {
      if (Serialized != null)
      {
        Serialized(this, EventArgs.Empty);
      }
    }

    #endregion Interface

    #region Singleton

    /// <summary>
    /// The instance is created on first access, so the first caller pays for reading the file,
    /// validating the data and possibly writing it back.
    /// </summary>
    public static MGeckoSettings Instance
    {
      get
      {
        if (instance == null)
        {
          instance = new MGeckoSettings();
        }
        return instance;
      }
    }

    /// <summary>
    /// The order matters: the data object must exist before Deserialize fills it, and the handler
    /// is attached before Load so that unit updates during validation can reach the settings.
    /// </summary>
    private MGeckoSettings()
    {
      this.MSettingsData = new MSettingsData();

      Deserialize();
      DRASATIX.WPF.Tools.Physics.Physics.UnitMan.Instance.UnitChangedEvent += Instance_UnitChangedEvent;

      Load();
    }

    private void Instance_UnitManLoadedEvent(object sender, EventArgs e)
    {
      Load();
    }

    #endregion Singleton

    /// <summary>
    /// The flag only moves from false to true. For example, if the stored flow unit is rejected and
    /// replaced by Validate while the other five units are kept, the flag is true after the flow
    /// step, stays true through the remaining steps, and the file is written once at the end.
    /// </summary>
    internal void Load()
    {
      bool serialize = false;
      UnitE unit;

      unit = UnitMan.Instance.Validate(this.MSettingsData.InstrumentsGeneral.AbsHumidityUnit, CategoryE.AbsHumidity);
      serialize = (unit != this.MSettingsData.InstrumentsGeneral.AbsHumidityUnit) ? true : serialize;
      UnitMan.Instance.SetUserUnit(unit, "Global");

      unit = UnitMan.Instance.Validate(this.MSettingsData.InstrumentsGeneral.FlowUnit, CategoryE.Flow);
      serialize = (unit != this.MSettingsData.InstrumentsGeneral.FlowUnit) ? true : serialize;
      UnitMan.Instance.SetUserUnit(unit, "Global");

      unit = UnitMan.Instance.Validate(this.MSettingsData.InstrumentsGeneral.PressureUnit, CategoryE.Pressure);
      serialize = (unit != this.MSettingsData.InstrumentsGeneral.PressureUnit) ? true : serialize;
      UnitMan.Instance.SetUserUnit(unit, "Global");

      unit = UnitMan.Instance.Validate(this.MSettingsData.InstrumentsGeneral.TemperatureUnit, CategoryE.Temperature);
      serialize = (unit != this.MSettingsData.InstrumentsGeneral.TemperatureUnit) ? true : serialize;
      UnitMan.Instance.SetUserUnit(unit, "Global");

      unit = UnitMan.Instance.Validate(this.MSettingsData.InstrumentsGeneral.CurrentUnit, CategoryE.Current);
      serialize = (unit != this.MSettingsData.InstrumentsGeneral.CurrentUnit) ? true : serialize;
      UnitMan.Instance.SetUserUnit(unit, "Global");

      unit = UnitMan.Instance.Validate(this.MSettingsData.InstrumentsGeneral.VoltageUnit, CategoryE.Voltage);
      serialize = (unit != this.MSettingsData.InstrumentsGeneral.VoltageUnit) ? true : serialize;
      UnitMan.Instance.SetUserUnit(unit, "Global");

      if (serialize)
      {
        this.Serialize();
      }
    }

    /// <summary>
    /// Categories outside these six leave the data unchanged, but the file is still written.
    /// </summary>
    void Instance_UnitChangedEvent(object sender, UnitMan.UnitChangedEventArgs e)
    {
      switch (e.Category)
      {
        case CategoryE.AbsHumidity:
          this.MSettingsData.InstrumentsGeneral.AbsHumidityUnit = e.Unit;
          break;
        case CategoryE.Flow:
          this.MSettingsData.InstrumentsGeneral.FlowUnit = e.Unit;
          break;
        case CategoryE.Pressure:
          this.MSettingsData.InstrumentsGeneral.PressureUnit = e.Unit;
          break;
        case CategoryE.Temperature:
          this.MSettingsData.InstrumentsGeneral.TemperatureUnit = e.Unit;
          break;
        case CategoryE.Current:
          this.MSettingsData.InstrumentsGeneral.CurrentUnit = e.Unit;
          break;
        case CategoryE.Voltage:  
          this.MSettingsData.InstrumentsGeneral.VoltageUnit = e.Unit;
          break;
      }

      this.Serialize();
    }

    /// <summary>
    /// The path under the settings subfolder is returned even when no file exists there, so the
    /// first save creates it in that place. A file left directly in the application directory is
    /// moved there only while the new location is still empty.
    /// </summary>
    private string GetGeckoSettingsPath()
    {
      string newSettingsFileName = DRASATIX.WPF.Tools.Environment.Directories.ApplicationDirectory + "\\settings\\GeckoSettings.strm";
      if (!System.IO.File.Exists(newSettingsFileName))
      {
        string oldSettingsFileName = DRASATIX.WPF.Tools.Environment.Directories.ApplicationDirectory + "\\GeckoSettings.strm";
        if (System.IO.File.Exists(oldSettingsFileName))
        {
          System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(newSettingsFileName));
          System.IO.File.Move(oldSettingsFileName, newSettingsFileName);
        }
      }

      return newSettingsFileName;
    }

    public EldeTra.MVVM._Lib.StaticHelper.PermissionE CheckPermission()
    {
      return EldeTra.MVVM._Lib.StaticHelper.CheckPermission(GetGeckoSettingsPath(), typeof(MSettingsData));
    }

    #region Serialization

    /// <summary>
    /// Writes the whole data object to the file and then raises Serialized.
    /// </summary>
    public void Serialize()
    {
      MSettingsData settings = this.MSettingsData;

      FileSerializerBase.SerializeObject(settings, GetGeckoSettingsPath());
      this.OnSerialized();
    }

    /// <summary>
    /// A null result (missing or unreadable file) is turned into an exception so that it takes the
    /// same catch path as a read failure: all four parameter groups are reset to defaults and saved
    /// at once. When the file loads, each group that is null is replaced on its own, so existing
    /// values in the other groups are kept.
    /// </summary>
    public void Deserialize()
    {
      try
      {
        MSettingsData tmpSettings = (MSettingsData)FileSerializerBase.DeserializeObject(GetGeckoSettingsPath());

        if (tmpSettings == null)
        {
          ShowSettingsFileError();
          throw new Exception("EldeTra settings file missing (GeckoSettings.strm) or corrupt content. Using default parameters.");
        }

        this.MSettingsData.Common = (tmpSettings.Common != null) ? tmpSettings.Common : new MSettingsData.CommonParameters();
        this.MSettingsData.InstrumentsGeneral = (tmpSettings.InstrumentsGeneral != null) ? tmpSettings.InstrumentsGeneral : new MSettingsData.InstrumentsGeneralParameters();
        this.MSettingsData.T12 = (tmpSettings.T12 != null) ? tmpSettings.T12 : new MSettingsData.T12Parameters();
        this.MSettingsData.GraphOptions = (tmpSettings.GraphOptions != null) ? tmpSettings.GraphOptions : new MSettingsData.GraphOptionsParameters();
      }
      catch (Exception)
      {
        this.MSettingsData.Common = new MSettingsData.CommonParameters();
        this.MSettingsData.InstrumentsGeneral = new MSettingsData.InstrumentsGeneralParameters();
        this.MSettingsData.T12 = new MSettingsData.T12Parameters();
        this.MSettingsData.GraphOptions = new MSettingsData.GraphOptionsParameters();

        this.Serialize();
      }

      // Common is non-null at this point on both paths, so its correction path can be read safely.
      this.MSettingsData.LoadInstrumentCorrections(this.MSettingsData.Common.InstrumentCorrectionPath);

      // When Validate returns true, the data is written back before Deserialized is raised.
      if (this.MSettingsData.Validate())
      {
        this.Serialize();
      }

      this.OnDeserialized();
    }

    /// <summary>
    /// The dialog is shown by a method of its own, so Deserialize also runs where WPF is absent
    /// (the tests); there the call throws and the defaults are used as after the dialog.
    /// </summary>
    private static void ShowSettingsFileError()
    {
      MessageBox.Show("EldeTra settings file missing (GeckoSettings.strm) or corrupt content. Using default parameters.", "Error while loading GeckoSettings.strm", MessageBoxButton.OK, MessageBoxImage.Error);
    }

    #endregion Serialization

    #region Properties

    public MSettingsData MSettingsData
    {
      get { return _settingsData; }
      set
      {
        _settingsData = value;
        OnPropertyChanged("MSettingsData");
      }
    }

    #endregion Properties

    #region Variables

    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private static MGeckoSettings instance;
    private MSettingsData _settingsData;

    #endregion Variables
  }
}
