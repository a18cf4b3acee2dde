/*
 * Defines enums whose members name and number, from 0 upward, the fields of individual script
 * commands: background read, beep, channel get and set, database calls, debug, file and directory
 * checks, echo, file write and Gecko parameters. It also defines IScript, the interface through
 * which a running script reaches its host. Through IScript a script reads the delay between
 * commands, gets the monitor document, drives a progress display by value, maximum, text and
 * visibility, and reads and sets skip and stop flags. It sends text through WriteToCOM and gets
 * back the owning VMMiniTerm.
 */
using DRASATIX.WPF.Tools.Command;

using ScriptNRunLib;

using System;
using System.IO.Ports;
using System.Windows.Documents;


namespace EldeTra.MVVM.MiniTerm
{
  /// <summary>
  /// Members run without gaps from Alias at 0 to UseMSecs at 6.
  /// </summary>
  public enum BackgroundReadE : int
  {
    Alias = 0,
    Stop = 1,
    File = 2,
    Channels = 3,
    CalculatedChannels = 4,
    IntervalInSecs = 5,
    UseMSecs = 6
  }

  public enum BeepE : int
  {
    Frequency = 0,
    Duration = 1
  }

  public enum ChannelGetE : int
  {
    InstrumentKey = 0,
    Serial = 1,
    Key = 2,
    ValueType = 3,
    ShowErrors = 4,
    Variable = 5,
    ActionFalse = 6
  }

  public enum ChannelGetInfoE : int
  {
    InstrumentKey = 0,
    Serial = 1,
    /// <summary>
    /// ShowErrors has no explicit value, so it follows Serial as 2, Variable becomes 3 and
    /// ActionFalse becomes 4. This enum has no Key or ValueType slot, so its trailing members sit
    /// two lower than in ChannelGetE.
    /// </summary>
    ShowErrors,
    Variable,
    ActionFalse,
  }

  public enum ChannelSetE : int
  {
    InstrumentKey = 0,
    Serial = 1,
    Key = 2,
    Value = 3,
    ShowErrors = 4,
    Variable = 5,
    ActionFalse = 6,
  }

  public enum DBCreateE : int
  {
    ApiServerUrl = 0,
    FilePath = 1,
    ShowErrors = 2,
    Variable = 3,
    ActionFalse = 4,

  }

  /// <summary>
  /// Same shape as DBCreateE, with ManufacturerSN and MBWNR at 1 and 2 in place of FilePath, which
  /// shifts ShowErrors to 3.
  /// </summary>
  public enum DBCreateEquipmentE : int
  {
    ApiServerUrl = 0,
    ManufacturerSN = 1,
    MBWNR = 2,
    ShowErrors = 3,
    Variable = 4,
    ActionFalse = 5,
  }

  public enum DBCreateEquipmentChannelsE : int
  {
    ApiServerUrl = 0,
    EquipmentChannelName = 1,
    EquipmentChannelTypeID = 2,
    EquipmentID = 3,
    ShowErrors = 4,
    Variable = 5,
    ActionFalse = 6,
  }

  /// <summary>
  /// The six coefficients occupy 4 through 9, so ShowErrors lands at 10 and ActionFalse at 12.
  /// </summary>
  public enum DBCreateEquipmentChannelCoeffsE : int
  {
    ApiServerUrl = 0,
    EquipmentChannelCoeffName = 1,
    EquipmentChannelID = 2,
    TimeStamp = 3,
    Coeff1 = 4,
    Coeff2 = 5,
    Coeff3 = 6,
    Coeff4 = 7,
    Coeff5 = 8,
    Coeff6 = 9,
    ShowErrors = 10,
    Variable = 11,
    ActionFalse = 12,
  }

  /// <summary>
  /// Unlike the other database enums, this one carries both ActionTrue at 3 and ActionFalse at 4.
  /// </summary>
  public enum DBIsAvailableE : int
  {
    ApiServerUrl = 0,
    ShowErrors = 1,
    Variable = 2,
    ActionTrue = 3,
    ActionFalse = 4,
  }

  /// <summary>
  /// Eleven data fields sit between ApiServerUrl at 0 and ShowErrors at 12.
  /// </summary>
  public enum DBUpdateEquipmentE : int
  {
    ApiServerUrl = 0,
    EquipmentID = 1,
    ManufacturerSN = 2,
    SN = 3,
    LaborNr = 4,
    EquipmentModelID = 5,
    ParentEquipmentID = 6,
    ClientID = 7,
    CustomLabel = 8,
    ProductionDate = 9,
    HWVersion = 10,
    SWVersion = 11,
    ShowErrors = 12,
    Variable = 13,
    ActionFalse = 14,
  }

  public enum DebugE : int
  {
    Common = 0,
    Variable = 1
  }

  /// <summary>
  /// Create at 3 and CreateIfNotExistent at 5 are separate members, as are CopyToPath and
  /// MoveToPath.
  /// </summary>
  public enum DirectoryExistsE : int
  {
    DirectoryPath = 0,
    CopyToPath = 1,
    MoveToPath = 2,
    Create = 3,
    DeleteIfExistent = 4,
    CreateIfNotExistent = 5,
    Variable = 6,
    ActionTrue = 7,
    ActionFalse = 8
  }

  /// <summary>
  /// 31 members numbered 0 to 30; the last two name the separator choices.
  /// </summary>
  public enum EchoE : int
  {
    FilePath = 0,
    Content = 1,
    Debug = 2,
    Decoration = 3,
    Foreground = 4,
    Fontweight = 5,
    Fontsize = 6,
    Fontfamily = 7,
    Fontstyle = 8,
    SpaceSizeBefore = 9,
    SpaceSizeAfter = 10,
    ReplaceLastNParagraphs = 11,
    Preset = 12,
    Script = 13,
    ScriptVersion = 14,
    Components = 15,
    TestName = 16,
    TestID = 17,
    TestDescription = 18,
    UUT = 19,
    ExpectedResult = 20,
    TestResult = 21,
    TestStatus = 22,
    TestConditions = 23,
    TestTimeStamp = 24,
    TestDuration = 25,
    TestDurationUnit = 26,
    Tester = 27,
    Remarks = 28,
    SemicolonSeparator = 29,
    PipeSeparator = 30,
  }

  /// <summary>
  /// Mirrors DirectoryExistsE without the two create members, so Variable sits at 4 instead of 6.
  /// </summary>
  public enum FileExistsE : int
  {
    FilePath = 0,
    CopyToPath = 1,
    MoveToPath = 2,
    DeleteIfExistent = 3,
    Variable = 4,
    ActionTrue = 5,
    ActionFalse = 6
  }
  public enum FileWriteE : int
  {
    FilePath = 0,
    Content = 1,
    Append = 2
  }
  /// <summary>
  /// Variable follows the name directly; the setter enum below puts Value between them and moves
  /// Variable to 2.
  /// </summary>
  public enum GeckoGetParameterE : int
  {
    Name = 0,
    Variable = 1
  }

  public enum GeckoSetParameterE : int
  {
    Name = 0,
    Value = 1,
    Variable = 2
  }

  public interface IScript
  {
    int GetDelayBetweenCommandsInMs();

    /// <summary>
    /// The monitor document, a FlowDocument, or null where the host has no view. Typed as object
    /// so that a host also loads where WPF is absent.
    /// </summary>
    object GetResponseText();

    bool GetSkipAction();

    void SetSkipAction(bool value);

    int GetProgressValue();

    void SetProgressValue(int value);

    int GetProgressMax();

    void SetProgressMax(int value);

    string GetProgressText();

    void SetProgressText(string value);

    bool GetShowProgress();

    void SetShowProgress(bool value);

    /// <summary>
    /// responseText is passed by ref, so an implementation can update the caller's variable besides
    /// returning a string. The optional prefix defaults to an empty string and writeReadDelayInMs
    /// defaults to 50.
    /// </summary>
    string WriteToCOM(string s, bool showInCommandView, bool showInMonitor, ref string responseText, string prefix = "", int writeReadDelayInMs = 50);

    /// <summary>
    /// Ties the interface to the concrete VMMiniTerm view model.
    /// </summary>
    VMMiniTerm GetOwnerVM();

    /// <summary>
    /// Read and write sides of the stop flag that a running script shares with its host.
    /// </summary>
    bool GetStop();

    void SetStop(bool value);
  }
}
