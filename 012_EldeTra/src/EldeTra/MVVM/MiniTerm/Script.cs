/*
 * Parses a script file into a list of instruction objects and runs it. A map of string variables
 * is kept while it runs, and every instruction field is resolved through that map before use.
 * RunScriptFile is the entry point: it rebuilds the port, reader, variable and stopwatch state,
 * parses the file (ReadFile expands #include lines), and then steps an index through the list.
 * Each step either advances the index or lets Goto set it to a label. Variables are written
 * through UpdateVariableMap, which can persist them to XML files, and are read back by replacing
 * "[name]" and "[REGEX|pattern]" tokens in ReplaceVariableKeyByVariableValue. Dialogs and document
 * work go to the WPF dispatcher only when a main window exists, and at the end of a run background
 * readers are asked to stop and the connections the script opened are closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ScriptNRunLib;
using DRASATIX.WPF.Tools.Communication;
using DRASATIX.WPF.Tools.Communication.Network;
using System.Text.RegularExpressions;
using System.Windows.Documents;
using System.Xml.Serialization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using EldeTra.MVVM.Instruments._Shared.MiniTerm; //VMiniTerm
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Globalization; //CultureInfo
using System.Windows.Threading;
using System.Data; //DataTable

namespace EldeTra.MVVM.MiniTerm
{
  /// <summary>
  /// All state of a run lives in instance fields, so one instance carries one run at a time.
  /// RunScriptFile rebuilds the port, reader, stopwatch and variable maps when it starts, while the
  /// constructor only stores the path, owner and option marks.
  /// </summary>
  public class Script : IScriptFx
  {
    /// <summary>
    /// Set by RunScriptFile from its scriptData argument. Every view access, progress bar, stop and
    /// skip flag and COM write of a run goes through it, so the execution methods need a run to
    /// have started.
    /// </summary>
    IScript _data = null;

    /// <summary>
    /// May stay null. The Gecko-only steps then hit a null reference, which their own catch blocks
    /// report, and RunScriptFile skips seeding the Gecko connections and LOGPATH.
    /// </summary>
    public ScriptNRunLib.Gecko4ScriptNRun GeckoMiniTerm { get; set; } = null;
    public string ScriptFilePath { get; private set; }
    /// <summary>
    /// Null when no script path is set, otherwise the folder part of the path. AdaptFilePath looks
    /// here first for relative include and executable paths, and RunScriptFile stores the value as
    /// SCRIPTDIR.
    /// </summary>
    public string ScriptDirectory
    {
      get
      {
        if (string.IsNullOrEmpty(ScriptFilePath) == true)
        {
          return null;
        }
        return Path.GetDirectoryName(ScriptFilePath);
      }
    }

    #region Application variables

    /// <summary>
    /// Every built-in variable is tagged with this group. GetVariable matches on group and name, so
    /// the trace and debug checks only see an entry whose Group is still "Application".
    /// </summary>
    const string _groupApplication                  = "Application";
    const string _variableTrace                     = "TRACE";
    const string _variableTraceVariableRaw          = "TRACE_VariableRaw";
    const string _variableTraceVariableSolved       = "TRACE_VariableSolved";
    const string _variableDebug                     = "DEBUG";
    const string _variableDebugVariable             = "DEBUG_Variable";
    const string _variableOutputMaxStringLength     = "OUTPUT_MaxStringLength";

    /// <summary>
    /// Adds the built-in entries and leaves any key that already exists untouched. Only the three
    /// format entries get a value here. The date and time entries get theirs from
    /// UpdateApplicationVariables at the end, and the trace, debug and output-length entries start
    /// without a value, which IsTrue reads as false. ExtendedVariableMap must already exist;
    /// RunScriptFile creates it just before this call.
    /// </summary>
    void InitializeApplicationVariables()
    {
      if (ExtendedVariableMap.ContainsKey("DATEFORMAT") == false)
      {
        InstructionSetVariable variable = new InstructionSetVariable();
        variable.Params.SetValue(SetVariableE.Group, _groupApplication);
        variable.Params.SetValue(SetVariableE.Name, "DATEFORMAT");
        variable.Params.SetValue(SetVariableE.Value, "yyyy/MM/dd");
        variable.Params.SetValue(SetVariableE.Description, "Date format");
        ExtendedVariableMap["DATEFORMAT"] = variable;
      }
      if (ExtendedVariableMap.ContainsKey("DATE") == false)
      {
        InstructionSetVariable variable = new InstructionSetVariable();
        variable.Params.SetValue(SetVariableE.Group, _groupApplication);
        variable.Params.SetValue(SetVariableE.Name, "DATE");
        variable.Params.SetValue(SetVariableE.Description, "Date (in format [DATEFORMAT])");
        ExtendedVariableMap["DATE"] = variable;
      }
      if (ExtendedVariableMap.ContainsKey("DATEINUTC") == false)
      {
        InstructionSetVariable variable = new InstructionSetVariable();
        variable.Params.SetValue(SetVariableE.Group, _groupApplication);
        variable.Params.SetValue(SetVariableE.Name, "DATEINUTC");
        variable.Params.SetValue(SetVariableE.Description, "Date in UTC (in format [DATEFORMAT])");
        ExtendedVariableMap["DATEINUTC"] = variable;
      }
      if (ExtendedVariableMap.ContainsKey("TIMEFORMAT") == false)
      {
        InstructionSetVariable variable = new InstructionSetVariable();
        variable.Params.SetValue(SetVariableE.Group, _groupApplication);
        variable.Params.SetValue(SetVariableE.Name, "TIMEFORMAT");
        variable.Params.SetValue(SetVariableE.Value, "HH:mm:ss");
        variable.Params.SetValue(SetVariableE.Description, "Time format");
        ExtendedVariableMap["TIMEFORMAT"] = variable;
      }
      if (ExtendedVariableMap.ContainsKey("TIME") == false)
      {
        InstructionSetVariable variable = new InstructionSetVariable();
        variable.Params.SetValue(SetVariableE.Group, _groupApplication);
        variable.Params.SetValue(SetVariableE.Name, "TIME");
        variable.Params.SetValue(SetVariableE.Description, "Time (in format [TIMEFORMAT])");
        ExtendedVariableMap["TIME"] = variable;
      }
      if (ExtendedVariableMap.ContainsKey("TIMEINUTC") == false)
      {
        InstructionSetVariable variable = new InstructionSetVariable();
        variable.Params.SetValue(SetVariableE.Group, _groupApplication);
        variable.Params.SetValue(SetVariableE.Name, "TIMEINUTC");
        variable.Params.SetValue(SetVariableE.Description, "Time in UTC (in format [TIMEFORMAT])");
        ExtendedVariableMap["TIMEINUTC"] = variable;
      }
      if (ExtendedVariableMap.ContainsKey("DATETIMEFORMAT") == false)
      {
        InstructionSetVariable variable = new InstructionSetVariable();
        variable.Params.SetValue(SetVariableE.Group, _groupApplication);
        variable.Params.SetValue(SetVariableE.Name, "DATETIMEFORMAT");
        variable.Params.SetValue(SetVariableE.Value, "yyyy/MM/dd HH:mm:ss");
        variable.Params.SetValue(SetVariableE.Description, "DateTime format");
        ExtendedVariableMap["DATETIMEFORMAT"] = variable;
      }
      if (ExtendedVariableMap.ContainsKey("DATETIME") == false)
      {
        InstructionSetVariable variable = new InstructionSetVariable();
        variable.Params.SetValue(SetVariableE.Group, _groupApplication);
        variable.Params.SetValue(SetVariableE.Name, "DATETIME");
        variable.Params.SetValue(SetVariableE.Description, "DateTime (in format [DATETIMEFORMAT])");
        ExtendedVariableMap["DATETIME"] = variable;
      }
      if (ExtendedVariableMap.ContainsKey("DATETIMEINUTC") == false)
      {
        InstructionSetVariable variable = new InstructionSetVariable();
        variable.Params.SetValue(SetVariableE.Group, _groupApplication);
        variable.Params.SetValue(SetVariableE.Name, "DATETIMEINUTC");
        variable.Params.SetValue(SetVariableE.Description, "DateTime in UTC (in format [DATETIMEFORMAT])");
        ExtendedVariableMap["DATETIMEINUTC"] = variable;
      }
      // APPDIR, SCRIPTDIR and SCRIPTFILEPATH are only declared here. RunScriptFile fills them
      // through UpdateVariableMap once the file is parsed.
      if (ExtendedVariableMap.ContainsKey("APPDIR") == false)
      {
        InstructionSetVariable variable = new InstructionSetVariable();
        variable.Params.SetValue(SetVariableE.Group, _groupApplication);
        variable.Params.SetValue(SetVariableE.Name, "APPDIR");
        variable.Params.SetValue(SetVariableE.Description, "Application directory");
        ExtendedVariableMap["APPDIR"] = variable;
      }
      if (ExtendedVariableMap.ContainsKey("SCRIPTDIR") == false)
      {
        InstructionSetVariable variable = new InstructionSetVariable();
        variable.Params.SetValue(SetVariableE.Group, _groupApplication);
        variable.Params.SetValue(SetVariableE.Name, "SCRIPTDIR");
        variable.Params.SetValue(SetVariableE.Description, "Script directory");
        ExtendedVariableMap["SCRIPTDIR"] = variable;
      }
      if (ExtendedVariableMap.ContainsKey("SCRIPTFILEPATH") == false)
      {
        InstructionSetVariable variable = new InstructionSetVariable();
        variable.Params.SetValue(SetVariableE.Group, _groupApplication);
        variable.Params.SetValue(SetVariableE.Name, "SCRIPTFILEPATH");
        variable.Params.SetValue(SetVariableE.Description, "Script path");
        ExtendedVariableMap["SCRIPTFILEPATH"] = variable;
      }
      // The flags from here on are switched on when a script sets their value to "true" in any
      // letter case. Without a value they stay off.
      if (ExtendedVariableMap.ContainsKey(_variableTrace) == false)
      {
        InstructionSetVariable variable = new InstructionSetVariable();
        variable.Params.SetValue(SetVariableE.Group, _groupApplication);
        variable.Params.SetValue(SetVariableE.Name, _variableTrace);
        variable.Params.SetValue(SetVariableE.Description, "Print trace information");
        ExtendedVariableMap[_variableTrace] = variable;
      }
      if (ExtendedVariableMap.ContainsKey(_variableTraceVariableRaw) == false)
      {
        InstructionSetVariable variable = new InstructionSetVariable();
        variable.Params.SetValue(SetVariableE.Group, _groupApplication);
        variable.Params.SetValue(SetVariableE.Name, _variableTraceVariableRaw);
        variable.Params.SetValue(SetVariableE.Description, "Print trace information");
        ExtendedVariableMap[_variableTraceVariableRaw] = variable;
      }
      if (ExtendedVariableMap.ContainsKey(_variableTraceVariableSolved) == false)
      {
        InstructionSetVariable variable = new InstructionSetVariable();
        variable.Params.SetValue(SetVariableE.Group, _groupApplication);
        variable.Params.SetValue(SetVariableE.Name, _variableTraceVariableSolved);
        variable.Params.SetValue(SetVariableE.Description, "Print trace information");
        ExtendedVariableMap[_variableTraceVariableSolved] = variable;
      }
      if (ExtendedVariableMap.ContainsKey(_variableDebug) == false)
      {
        InstructionSetVariable variable = new InstructionSetVariable();
        variable.Params.SetValue(SetVariableE.Group, _groupApplication);
        variable.Params.SetValue(SetVariableE.Name, _variableDebug);
        variable.Params.SetValue(SetVariableE.Description, "Print trace information");
        ExtendedVariableMap[_variableDebug] = variable;
      }
      if (ExtendedVariableMap.ContainsKey(_variableDebugVariable) == false)
      {
        InstructionSetVariable variable = new InstructionSetVariable();
        variable.Params.SetValue(SetVariableE.Group, _groupApplication);
        variable.Params.SetValue(SetVariableE.Name, _variableDebugVariable);
        variable.Params.SetValue(SetVariableE.Description, "Print trace information");
        ExtendedVariableMap[_variableDebugVariable] = variable;
      }
      // Read by the write-and-read step, where a positive number shortens long replies. With no
      // value it parses to 0, and replies are stored whole.
      if (ExtendedVariableMap.ContainsKey(_variableOutputMaxStringLength) == false)
      {
        InstructionSetVariable variable = new InstructionSetVariable();
        variable.Params.SetValue(SetVariableE.Group, _groupApplication);
        variable.Params.SetValue(SetVariableE.Name, _variableOutputMaxStringLength);
        variable.Params.SetValue(SetVariableE.Description, "Print trace information");
        ExtendedVariableMap[_variableOutputMaxStringLength] = variable;
      }

      // Fills the date and time entries right away, so they hold values even before the first
      // substitution refreshes them.
      UpdateApplicationVariables();
    }

    /// <summary>
    /// Picks the flag entry for the mode; any mode other than the two variable modes falls back to
    /// plain TRACE. The entry is read with IsTrue, so only the text "true" in any case enables
    /// tracing, and a missing entry or value gives false.
    /// </summary>
    public bool IsTraceEnabled(TraceE mode = TraceE.Common)
    {
      InstructionSetVariable trace = null;
      bool bResult = false;

      switch (mode)
      {
        case TraceE.VariableRaw:
          trace = GetVariable(_groupApplication, _variableTraceVariableRaw);
          break;
        case TraceE.VariableSolved:
          trace = GetVariable(_groupApplication, _variableTraceVariableSolved);
          break;
        case TraceE.Common:
        default:
          trace = GetVariable(_groupApplication, _variableTrace);
          break;
      }

      if (trace != null)
      {
        bResult = IsTrue(trace.Params.GetValue(SetVariableE.Value));
      }
      return bResult;
    }

    /// <summary>
    /// Same lookup as IsTraceEnabled, for the DEBUG flags. In UpdateVariableMap, DEBUG_Variable
    /// decides whether the variable debug window is refreshed after each write.
    /// </summary>
    public bool IsDebugEnabled(DebugE mode = DebugE.Common)
    {
      InstructionSetVariable debug = null;
      bool bResult = false;

      switch (mode)
      {
        case DebugE.Variable:
          debug = GetVariable(_groupApplication, _variableDebugVariable);
          break;
        case DebugE.Common:
        default:
          debug = GetVariable(_groupApplication, _variableDebug);
          break;
      }
      
      if (debug != null)
      {
        bResult = IsTrue(debug.Params.GetValue(SetVariableE.Value));
      }
      return bResult;
    }
    #endregion

    #region RS232
    /// <summary>
    /// Alias under which RunScriptFile registers the Gecko reader's connection. RS232CloseAll
    /// leaves this alias open.
    /// </summary>
    const string _geckoInstrument = "GeckoInstrument";
    /// <summary>
    /// Alias-to-connection map shared by the RS232, TCP, send, write-and-read and background-read
    /// steps. Serial and TCP aliases therefore share one namespace, and an alias already taken by
    /// either kind is refused. The map is null until RunScriptFile creates it.
    /// </summary>
    Dictionary<string, ICommunication> _serialPorts = null;
    /// <summary>
    /// One worker per background-read alias. The entry is replaced when a new reader starts and
    /// removed by that worker's completion handler.
    /// </summary>
    Dictionary<string, BackgroundWorker> _backgroundReaders = null;
    /// <summary>
    /// Start time of each stopwatch name. It is kept for the whole run and never reset within it.
    /// </summary>
    Dictionary<string, DateTime> _stopWatches = null;
    /// <summary>
    /// These marks and the separator reach only the catch-all command parser at the end of
    /// ParseLine. Every named instruction is parsed with the fixed marks "{", ":" and "}".
    /// </summary>
    string _optionStartMark = "{";
    string _optionEndMark = "}";
    string _optionSeparator = ":";
    /// <summary>
    /// Owner identity passed to Open, Close, Lock and Unlock of every connection the script uses.
    /// </summary>
    string _owner = "";
    /// <summary>
    /// Only stores its arguments. Nothing is parsed, opened or added to a variable map until
    /// RunScriptFile or FormatScript is called.
    /// </summary>
    public Script(string scriptFilePath, ScriptNRunLib.Gecko4ScriptNRun geckoMiniTerm = null, string owner = "", string optionStartMark = "{", string optionEndMark = "}", string optionSeparator = ":")
    {
      ScriptFilePath = scriptFilePath;
      GeckoMiniTerm = geckoMiniTerm;
      _owner = owner;
      _optionStartMark = optionStartMark;
      _optionEndMark = optionEndMark;
      _optionSeparator = optionSeparator;
    }

    /// <summary>
    /// Finds a connection by alias ignoring letter case, so "Dev" and "dev" find the same entry
    /// here, although the map's own ContainsKey checks are case-sensitive. Needs _serialPorts, so
    /// it only works during a run.
    /// </summary>
    ICommunication GetSerialPort(string alias)
    {
      KeyValuePair<string, ICommunication> instrument = _serialPorts.FirstOrDefault(p => p.Key.ToLower().CompareTo(alias.ToLower()) == 0);
      // The default pair from an unsuccessful FirstOrDefault has a null key, which is how "not
      // found" is told apart from a real entry.
      if (instrument.Key != null)
      {
        return instrument.Value;
      }
      return null;
    }

    /// <summary>
    /// Recomputes the date and time values from one reading of the clock, so DATE, TIME and
    /// DATETIME agree with each other. Each one uses the current value of its format entry, so a
    /// script that changes DATEFORMAT changes DATE at the next substitution. The UTC forms convert
    /// that same local reading.
    /// </summary>
    void UpdateApplicationVariables()
    {
      DateTime tmNow = DateTime.Now;
      if (ExtendedVariableMap.ContainsKey("DATE") == true)
      {
        // The invariant culture keeps '/' and ':' in the format strings as those characters
        // instead of the machine's date and time separators.
        ExtendedVariableMap["DATE"].Params.SetValue(SetVariableE.Value, tmNow.ToString(ExtendedVariableMap["DATEFORMAT"].Params.GetValue(SetVariableE.Value), CultureInfo.InvariantCulture));
      }
      if (ExtendedVariableMap.ContainsKey("DATEINUTC") == true)
      {
        ExtendedVariableMap["DATEINUTC"].Params.SetValue(SetVariableE.Value, tmNow.ToUniversalTime().ToString(ExtendedVariableMap["DATEFORMAT"].Params.GetValue(SetVariableE.Value), CultureInfo.InvariantCulture));
      }
      if (ExtendedVariableMap.ContainsKey("TIME") == true)
      {
        ExtendedVariableMap["TIME"].Params.SetValue(SetVariableE.Value, tmNow.ToString(ExtendedVariableMap["TIMEFORMAT"].Params.GetValue(SetVariableE.Value), CultureInfo.InvariantCulture));
      }
      if (ExtendedVariableMap.ContainsKey("TIMEINUTC") == true)
      {
        ExtendedVariableMap["TIMEINUTC"].Params.SetValue(SetVariableE.Value, tmNow.ToUniversalTime().ToString(ExtendedVariableMap["TIMEFORMAT"].Params.GetValue(SetVariableE.Value), CultureInfo.InvariantCulture));
      }
      if (ExtendedVariableMap.ContainsKey("DATETIME") == true)
      {
        ExtendedVariableMap["DATETIME"].Params.SetValue(SetVariableE.Value, tmNow.ToString(ExtendedVariableMap["DATETIMEFORMAT"].Params.GetValue(SetVariableE.Value), CultureInfo.InvariantCulture));
      }
      if (ExtendedVariableMap.ContainsKey("DATETIMEINUTC") == true)
      {
        ExtendedVariableMap["DATETIMEINUTC"].Params.SetValue(SetVariableE.Value, tmNow.ToUniversalTime().ToString(ExtendedVariableMap["DATETIMEFORMAT"].Params.GetValue(SetVariableE.Value), CultureInfo.InvariantCulture));
      }
    }

    /// <summary>
    /// Releases the run's connections. A key also held by the Gecko controller is skipped, the
    /// GeckoInstrument alias is left open, script-opened serial ports are closed under the owner
    /// and TCP clients are disconnected. Other connection types are left as they are. The map is
    /// cleared afterwards, so a later run starts with an empty alias table, including for the
    /// connections that were kept open.
    /// </summary>
    void RS232CloseAll(Gecko4ScriptNRun geckoMiniTerm)
    {
      string owner = _owner;

      foreach (KeyValuePair<string, ICommunication> item in _serialPorts)
      {
        if (GeckoMiniTerm != null && GeckoMiniTerm.IsValid && GeckoMiniTerm.Controller.Comms.ContainsKey(item.Key))
        {
          //Is already closed in ScriptNRun. Nothing to do here.
          continue;
        }
        if (item.Value is LockableSerialPort)
        {
          LockableSerialPort port = (item.Value as LockableSerialPort);
          if (item.Key != _geckoInstrument) //Keep standard connections!
          {
            port.Close(owner);
          }
        }
        if (item.Value is TcpClient)
        {
          TcpClient tcp = (item.Value as TcpClient);
          if (item.Key != _geckoInstrument) //Keep standard connections!
          {
            tcp.Disconnect();
          }
        }
      }
      _serialPorts.Clear();
    }
    #endregion

    #region Dictionary variables
    /// <summary>
    /// Name-to-variable map used by all substitution, persistence and lookups. Each run replaces it
    /// with a new empty map, so values only outlive a run through persistency files.
    /// </summary>
    public Dictionary<string, InstructionSetVariable> ExtendedVariableMap { get; private set; }

    /// <summary>
    /// Copies a directory tree. It throws DirectoryNotFoundException when the source is missing and
    /// creates the destination when needed. Each file is copied without overwriting, so a file
    /// already present at the target raises an IOException, which the directory-exists step turns
    /// into a false result.
    /// </summary>
    static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
    {
      // Get the subdirectories for the specified directory.
      DirectoryInfo dir = new DirectoryInfo(sourceDirName);

      if (!dir.Exists)
      {
        throw new DirectoryNotFoundException(
            "Source directory does not exist or could not be found: "
            + sourceDirName);
      }

      // The subdirectory list is taken before the destination is created. A destination made
      // inside the source at this level is therefore not in the list and is not copied into
      // itself.
      DirectoryInfo[] dirs = dir.GetDirectories();
      // If the destination directory doesn't exist, create it.
      if (!Directory.Exists(destDirName))
      {
        Directory.CreateDirectory(destDirName);
      }

      // Get the files in the directory and copy them to the new location.
      FileInfo[] files = dir.GetFiles();
      foreach (FileInfo file in files)
      {
        string temppath = System.IO.Path.Combine(destDirName, file.Name);
        file.CopyTo(temppath, false);
      }
      // If copying subdirectories, copy them and their contents to new location.
      if (copySubDirs)
      {
        foreach (DirectoryInfo subdir in dirs)
        {
          string temppath = System.IO.Path.Combine(destDirName, subdir.Name);
          DirectoryCopy(subdir.FullName, temppath, copySubDirs);
        }
      }
    }

    /// <summary>
    /// Sets idx to the position of the first label whose text equals gotoLabel (culture-sensitive,
    /// case-sensitive comparison) and sets gotoOccurred. If no label matches, both stay unchanged
    /// and the caller carries on with the next instruction. The search always starts at the top, so
    /// a duplicated label resolves to its first occurrence. Callers that add one afterwards resume
    /// after the label; the goto step adds one before calling and lands on the label itself, which
    /// does nothing.
    /// </summary>
    void Goto(List<InstructionBase> instructions, string gotoLabel, ref int idx, ref bool gotoOccurred)
    {
      int i = 0;

      foreach (InstructionBase inst in instructions)
      {
        if (inst is InstructionLabel == true && (inst as InstructionLabel).Label.CompareTo(gotoLabel) == 0)
        {
          idx = i;
          gotoOccurred = true;
          break;
        }
        i++;
      }
    }

    /// <summary>
    /// Only requests cancellation. The worker checks the flag between rows and between sleep
    /// slices, so it may still be running when this returns.
    /// </summary>
    void BackgroundReadersShutdown(BackgroundWorker worker)
    {
      if (worker != null)
      {
        worker.CancelAsync();
      }
    }

    /// <summary>
    /// Loops over a copied list of the entries, so a completion handler removing an entry meanwhile
    /// does not disturb the loop.
    /// </summary>
    void BackgroundReadersShutdownAll()
    {
      foreach (KeyValuePair<string, BackgroundWorker> entry in _backgroundReaders.ToList())
      {
        BackgroundReadersShutdown(entry.Value);
      }
    }

    /// <summary>
    /// Reports whether value contains its own key as "[key]", which would make substitution replace
    /// the token with itself forever. Example: key "X" with value "[X]+1" gives true and, by
    /// default, an error box. An empty key or value gives false. Only this direct self-reference is
    /// caught here; longer cycles are caught by the visited list in
    /// ReplaceVariableKeyByVariableValue.
    /// </summary>
    bool HasDeadLoop(string key, string value, bool showMessageBox = true)
    {
      if (string.IsNullOrEmpty(key) == true || string.IsNullOrEmpty(value) == true)
      {
        return false;
      }

      bool bResult = value.Contains("[" + key + "]");
      if (bResult == true && showMessageBox == true)
      {
        InstructionBase.ShowError("Dead loop in variable replacment" + Environment.NewLine + "Name: " + key + Environment.NewLine + "Value: " + value, "Error in script");
      }
      return bResult;
    }

    /// <summary>
    /// True only for "true" in any letter case. Null, "", "1", "yes" and "false" all give false.
    /// This is the boolean rule for most script flags.
    /// </summary>
    bool IsTrue(string value)
    {
      if (string.IsNullOrEmpty(value) == false && string.Compare(value, "true", true) == 0)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// False only for "true" in any letter case. Everything else, including null and "", gives
    /// true, so this is not a strict test for "false".
    /// </summary>
    bool IsFalse(string value)
    {
      if (string.IsNullOrEmpty(value) == false && string.Compare(value, "true", true) == 0)
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// One persisted entry: the variable's key and its value text. A list of these is serialized
    /// with XmlSerializer into a persistency file.
    /// </summary>
    public class PersistenceVariable
    {
      public string Key { get; set; }
      public string Variable { get; set; }
    }

    /// <summary>
    /// Writes the current values of all variables that share this variable's persistency path into
    /// one XML file. The path is resolved through variable substitution. An existing file is read
    /// first, so entries for variables not in the current map survive. Variables are grouped by
    /// their raw path text compared without letter case, so they persist together only when their
    /// PersistencyPath is written the same way before substitution. Keys are matched without letter
    /// case; a found entry is updated and a new one appended.
    /// </summary>
    void SaveVariableMap(InstructionSetVariable variable)
    {
      if (variable != null && string.IsNullOrEmpty(variable.Params.GetValue(SetVariableE.PersistencyPath)) == false)
      {
        List<PersistenceVariable> persistenceVariableList = new List<PersistenceVariable>();

        string filePath = ReplaceVariableKeyByVariableValue(variable.Params.GetValue(SetVariableE.PersistencyPath), false);
        // If the existing file cannot be read, the list stays empty, and the file is rewritten
        // with only the current map's variables for this path.
        if (File.Exists(filePath) == true)
        {
          try
          {
            using (System.IO.FileStream fs = File.OpenRead(filePath))
            {
              XmlSerializer reader = new XmlSerializer(typeof(List<PersistenceVariable>));
              persistenceVariableList = reader.Deserialize(fs) as List<PersistenceVariable>;
            }
          }
          catch(Exception)
          {
          }
          ;
        }
        else
        {
          // A bare file name has no directory part, in which case the working directory is used.
          string dir = Path.GetDirectoryName(filePath);
          if (string.IsNullOrEmpty(dir) == true)
          {
            dir = Environment.CurrentDirectory;
          }
          if (Directory.Exists(dir) == false)
          {
            Directory.CreateDirectory(dir);
          }
        }

        foreach (KeyValuePair<string, InstructionSetVariable> kvp in ExtendedVariableMap)
        {
          if (kvp.Value != null && string.IsNullOrEmpty(kvp.Value.Params.GetValue(SetVariableE.PersistencyPath)) == false)
          {
            if (kvp.Value.Params.GetValue(SetVariableE.PersistencyPath).ToLower().CompareTo(variable.Params.GetValue(SetVariableE.PersistencyPath).ToLower()) == 0)
            {
              PersistenceVariable searchedVariable = persistenceVariableList.FirstOrDefault(v => v.Key.ToLower().CompareTo(kvp.Key.ToLower()) == 0);
              if (searchedVariable == null)
              {
                persistenceVariableList.Add(new PersistenceVariable() { Key = kvp.Key, Variable = kvp.Value.Params.GetValue(SetVariableE.Value) });
              }
              else
              {
                searchedVariable.Variable = kvp.Value.Params.GetValue(SetVariableE.Value);
              }
            }
          }
        }

        // A StreamWriter without append truncates the file, so afterwards the file holds exactly
        // the merged list.
        using (StreamWriter writer = new StreamWriter(filePath))
        {
          XmlSerializer yourObjectIWantToSerialize_XmlSerializer = new XmlSerializer(persistenceVariableList.GetType());
          yourObjectIWantToSerialize_XmlSerializer.Serialize(writer, persistenceVariableList);
          writer.Flush();
        }
      }
    }

    /// <summary>
    /// Restores one variable from its persistency file. The entry whose key equals the variable's
    /// Name, ignoring letter case, is written back through UpdateVariableMap, which saves the file
    /// again. A missing file leaves the variable as the script set it, and read or parse errors are
    /// ignored. The set-variable step calls this right after placing the variable in the map, so a
    /// persisted value overrides the script's initial value.
    /// </summary>
    void LoadVariableMap(InstructionSetVariable variable)
    {
      if (variable != null && string.IsNullOrEmpty(variable.Params.GetValue(SetVariableE.PersistencyPath)) == false)
      {
        try
        {
          string filePath = ReplaceVariableKeyByVariableValue(variable.Params.GetValue(SetVariableE.PersistencyPath), false);
          if (File.Exists(filePath) == true)
          {
            List<PersistenceVariable> persistenceVariableList = new List<PersistenceVariable>();

            using (System.IO.FileStream fs = File.OpenRead(filePath))
            {
              XmlSerializer reader = new XmlSerializer(typeof(List<PersistenceVariable>));
              persistenceVariableList = reader.Deserialize(fs) as List<PersistenceVariable>;
            }
            PersistenceVariable searchedVariable = persistenceVariableList.FirstOrDefault(v => v.Key.ToLower().CompareTo(variable.Params.GetValue(SetVariableE.Name).ToLower()) == 0);
            if (searchedVariable != null)
            {
              UpdateVariableMap(searchedVariable.Key, searchedVariable.Variable);
            }
          }
        }
        catch(Exception)
        {
        }
        ;
      }
    }

    /// <summary>
    /// Finds a variable by its Group and Name parameters, both compared case-sensitively, rather
    /// than by its map key. Returns the first match, or null when none matches.
    /// </summary>
    public InstructionSetVariable GetVariable(string group, string member)
    {
      KeyValuePair<string, InstructionSetVariable> variable = ExtendedVariableMap.FirstOrDefault(v => string.Compare(v.Value.Params.GetValue(SetVariableE.Group), group) == 0 && string.Compare(v.Value.Params.GetValue(SetVariableE.Name), member) == 0);
      if (variable.Key == null)
      {
        return null;
      }
      return variable.Value;
    }

    /// <summary>
    /// Resolves the text like the two-argument overload, then maps the result. An empty result
    /// becomes null when emptyStringAsNull is set; otherwise the literal "_NULL_" becomes "" when
    /// _NULL_StringAsEmpty is set. The first rule wins when both are set. Example: a value
    /// resolving to "_NULL_" with only the second flag set gives "".
    /// </summary>
    public string ReplaceVariableKeyByVariableValue(string variableKey, bool emptyStringAsNull, bool _NULL_StringAsEmpty, bool getDebugString = false)
    {
      string replacedVariableKeyByVariableValue = ReplaceVariableKeyByVariableValue(variableKey, getDebugString);
      if (emptyStringAsNull == true && replacedVariableKeyByVariableValue == "")
      {
        replacedVariableKeyByVariableValue = null;
      }
      else if (_NULL_StringAsEmpty == true && replacedVariableKeyByVariableValue == "_NULL_")
      {
        replacedVariableKeyByVariableValue = "";
      }
      return replacedVariableKeyByVariableValue;
    }

    /// <summary>
    /// Resolves variable tokens in text in two stages. First, every "[key]" of the map is replaced
    /// by that key's raw value, in repeated passes until a pass replaces nothing, so values holding
    /// further tokens are expanded too. Then each "[REGEX|pattern]" is replaced by the value of the
    /// only key the pattern matches. Null or empty input is returned unchanged, without refreshing
    /// the clock variables. With getDebugString set, the chain of intermediate results is returned
    /// instead of the final text.
    /// </summary>
    public string ReplaceVariableKeyByVariableValue(string variableKey, bool getDebugString = false)
    {
      List<string> visitedList = new List<string>();
      string replacedVariableKeyByVariableValue = variableKey;
      string debugString = replacedVariableKeyByVariableValue;

      if (string.IsNullOrEmpty(replacedVariableKeyByVariableValue) == false)
      {
        // Refreshes the date and time entries first, so every resolution sees the current clock.
        UpdateApplicationVariables();
        //$Dictionary
        bool bUpdated = true;
        // Example with A = "x[B]" and B = "5": "[A]+1" becomes "x[B]+1" and then "x5+1" in the
        // same pass. The next pass finds nothing, and the debug string reads "[A]+1 -> x[B]+1 ->
        // x5+1". Keys are tried in the map's enumeration order, and String.Replace swaps every
        // occurrence of a token at once.
        while (bUpdated == true)
        {
          bUpdated = false;
          foreach (KeyValuePair<string, InstructionSetVariable> kvp in ExtendedVariableMap)
          {
            if (replacedVariableKeyByVariableValue.Contains("[" + kvp.Key + "]"))
            {
              replacedVariableKeyByVariableValue = replacedVariableKeyByVariableValue.Replace("[" + kvp.Key + "]", ExtendedVariableMap[kvp.Key].Params.GetValue(SetVariableE.Value));
              debugString = debugString + " -> " + replacedVariableKeyByVariableValue;
              // Every result after a replacement is remembered, and seeing one again means the
              // values refer to each other in a cycle. Example: with A = "[B]" and B = "[A]",
              // "[A]" becomes "[B]", then "[A]", then "[B]" again. That result is already listed,
              // so an error box shows the chain and the unchanged input is returned.
              if (visitedList.Contains(replacedVariableKeyByVariableValue) == true)
              {
                InstructionBase.ShowError("Dead loop in variable replacment" + Environment.NewLine + "Value: " + variableKey + Environment.NewLine + "Dead loop: " + debugString, "Error in script");
                return variableKey;
              }
              visitedList.Add(replacedVariableKeyByVariableValue);
              bUpdated = true;
            }
            //No variable exists
            else if (replacedVariableKeyByVariableValue.Contains("[") == false || replacedVariableKeyByVariableValue.Contains("]") == false)
            {
              bUpdated = false;
              break;
            }
          }
        }

        //$Regex
        string regexStart = "[REGEX|";
        // Counts the remaining regex tokens before each try and stops when the count has not
        // dropped since the last try. Only the first token is tried each time, so a token matching
        // no key or several keys stays in the text, and the tokens after it stay as well.
        int counter = 0;
        while (replacedVariableKeyByVariableValue.Contains(regexStart) == true)
        {
          int num = replacedVariableKeyByVariableValue.Split(new string[] { regexStart }, StringSplitOptions.None).Count() - 1;
          if (counter == num)
          {
            break;
          }
          counter = num;
          // The pattern is everything between "[REGEX|" and the next "]", so it cannot contain "]"
          // itself. The one named group is Groups[1].
          Regex fullPattern = new System.Text.RegularExpressions.Regex(@"\[REGEX\|(?<pattern>[^]]*)\]");
          Match match = fullPattern.Match(replacedVariableKeyByVariableValue);
          if (match.Success == true)
          {
            string pattern = match.Groups[1].Value;
            string searchResult = "";
            int count = 0;

            // The pattern is unanchored and searched in each key, so "TEMP" matches both "TEMP_1"
            // and "MAXTEMP". Example: if only TEMP_1 matches "^TEMP_", "[REGEX|^TEMP_]" becomes
            // TEMP_1's value. If TEMP_1 and TEMP_2 both match, the count is 2 and the token stays.
            // The value used is the raw stored value and is not substituted again.
            Regex regex = new Regex(pattern);
            foreach (KeyValuePair<string, InstructionSetVariable> kvp in ExtendedVariableMap)
            {
              Match result = regex.Match(kvp.Key);
              if(result.Success == true)
              {
                if (count == 0)
                {
                  searchResult = kvp.Value.Params.GetValue(SetVariableE.Value);
                }
                ++count;
              }
            }
            if(count == 1)
            {
              replacedVariableKeyByVariableValue = replacedVariableKeyByVariableValue.Replace(regexStart + pattern + "]", searchResult);
            }
          }
        }
      }

      if (getDebugString == false)
      {
        return replacedVariableKeyByVariableValue;
      }
      return debugString;
    }

    /// <summary>
    /// Sends the text as a DEBUG-styled line only when trace is set and a progress sink exists;
    /// otherwise the text is dropped.
    /// </summary>
    public void ReportDebug(bool trace, string text, IProgress<VMMiniTerm.ReportInfoBase> progress)
    {
      if (trace == true && progress != null)
      {
        progress.Report(new VMMiniTerm.ReportInfo(text + Environment.NewLine, VMMiniTerm.ReportInfo.PresetE.DEBUG));
      }
    }
    #endregion

    #region Script
    /// <summary>
    /// Filled by ParseLine, which creates the list on first use. RunScriptFile sets it to null
    /// before parsing, so each run starts from an empty list. It stays null when the file is
    /// missing or has no non-blank line.
    /// </summary>
    public List<InstructionBase> Instructions { get; set; } = null;

    /// <summary>
    /// Changes only the separator used by the catch-all command parser in ParseLine.
    /// </summary>
    public void SetSeparator(string separator)
    {
      _optionSeparator = separator;
    }

    /*
     * ParseFile
     */
    public Script ParseFile(string filePath, bool ignoreInclude)
    {
      // Reads the file with includes expanded and passes each non-empty line, with its key, to
      // ParseLine, which appends to Instructions. Blank lines are skipped, and a missing file
      // returns without parsing. The instance is returned so calls can be chained.
      Dictionary<int, string> lines = new Dictionary<int, string>();

      if (File.Exists(filePath) == false)
      {
        return this;
      }

      lines = ReadFile(filePath, ignoreInclude);
      foreach (KeyValuePair<int, string> entry in lines)
      {
        if (string.IsNullOrEmpty(entry.Value) == false)
        {
          // Undefined and Detected results carry on without a message. A line flagged as erroneous
          // is reported and stays out of the list. The message shows the entry as "[key, value]",
          // where the key is the main file's line number or, for included lines, the offset key
          // built by ReadFile.
          InstructionBase.ParseResultE result = ParseLine(entry.Value, entry.Key);
          switch (result)
          {
            case InstructionBase.ParseResultE.Undefined:
            case InstructionBase.ParseResultE.Detected:
              continue;
            case InstructionBase.ParseResultE.DetectedButErronous:
              InstructionBase.ShowError(string.Format("Parsing error in line. Line as command detected but command contains erroneous entries.{0}{1}{2}Erroneous line is ignored!", Environment.NewLine, entry.ToString(), Environment.NewLine), "ScriptNRun error");
              continue;
            default:
              InstructionBase.ShowError(string.Format("Parsing error in line. Line not detected as command.{0}{1}{2}Erroneous line is ignored!", Environment.NewLine, entry.ToString(), Environment.NewLine), "ScriptNRun error");
              continue;
          }
        }
      }
      return this;
    }

    /*
     * AdaptFilePath. Searches the filePath in the script or startup directory.
     */
    public string AdaptFilePath(string pathToCheck, string scriptDirectory)
    {
      // Rooted paths come back unchanged. A relative path is first made absolute against
      // scriptDirectory, or against the working directory when that is empty. That path is
      // returned when the file exists there or when no script directory is known. Otherwise the
      // startup directory is tried; if the file is not there either, the relative path is returned
      // as given. Example: "tools\a.exe" that exists only under the startup directory returns the
      // startup-directory path.
      if (Path.IsPathRooted(pathToCheck) == false)
      {
        //Search it in script directory
        string pathRelativeToScript = System.IO.Path.GetFullPath(Path.Combine(scriptDirectory, pathToCheck));
        if (File.Exists(pathRelativeToScript) == false && string.IsNullOrEmpty(scriptDirectory) == false)
        {
          //Search it in start directory
          string pathRelativetoStartupDiractory = System.IO.Path.GetFullPath(Path.Combine(DRASATIX.WPF.Tools.Environment.Directories.StartupDirectory, pathToCheck));
          if (File.Exists(pathRelativetoStartupDiractory) == true)
          {
            return pathRelativetoStartupDiractory;
          }
          else
          {
            return pathToCheck;
          }
        }
        else
        {
          return pathRelativeToScript;
        }
      }
      return pathToCheck;
    }

    /*
     * ReadFile. Adds running number (if #include option) will not anylonger falsify line numbers.
     */
    public Dictionary<int, string> ReadFile(string filePath, bool ignoreInclude)
    {
      // Reads a script file into entries keyed by line number, expanding #include lines in place
      // and joining lines that end in a backslash. Main-file lines keep their physical numbers,
      // and blank lines are kept as empty text, so messages point at the right line. ParseFile
      // walks the entries in enumeration order, which for this add-only dictionary follows the
      // order of the lines. A missing file shows an error and gives an empty result.
      Dictionary<int, string> hash = new Dictionary<int, string>();

      if (File.Exists(filePath) == false)
      {
        InstructionBase.ShowError("Could not read include file: " + filePath, "Include file error");
        return hash;
      }

      System.IO.StreamReader file = new System.IO.StreamReader(filePath);
      string line = "";
      string outLine = "";
      // Counts every physical line, including dropped ones, so keys stay equal to the line numbers
      // in the file.
      int l = 0;
      int ls = 100000;
      int is_before_last = ls;
      while ((line = file.ReadLine()) != null)
      {
        l++;
        // A line made of leading whitespace, this marker text and "///" is dropped completely and
        // never reaches the parser.
        Regex xxxPatternx = new Regex(@"^[\s\t]*xxxREMOVE_THIS_TO_REMOVE_COMMENTS_IN_INSTRUCTION_LISTxxx\/\/\/.*");
        Match xxxResultx = xxxPatternx.Match(line);
        if (xxxResultx.Success == true)
        {
          continue;
        }
        // Lines are trimmed first, so indentation never reaches the parser, and the "#include" and
        // backslash checks see the text without surrounding blanks.
        outLine += line.Trim();
        //Search option #include 
        if (ignoreInclude == false && outLine.StartsWith("#include"))
        {
          // The path is the rest of the line after "#include" is removed. It is resolved against
          // the script directory, then the startup directory. The included file is read with the
          // same ignoreInclude flag, so nested includes expand too.
          string includeFilePath = outLine.Trim().Replace("#include", "").Trim();
          includeFilePath = AdaptFilePath(includeFilePath, ScriptDirectory);

          // A missing include file shows an error and adds nothing, but the offset still grows for
          // the next include.
          Dictionary<int, string> includedHash = ReadFile(includeFilePath, ignoreInclude);
          foreach (KeyValuePair<int, string> entry in includedHash)
          {
            hash.Add(is_before_last + entry.Key, entry.Value);
          }
          is_before_last += ls;
          outLine = "";
        }
        else if (outLine.EndsWith("\\") == true)
        {
          // Example: "echo a \" followed by "b" is joined into "echo a b" and stored under the
          // number of the "b" line. The trailing backslash is cut, the text trimmed, and one space
          // added before the next line is appended.
          outLine = outLine.Substring(0, outLine.Length - 1).Trim();
          outLine += " ";
        }//Search multiline char (\)
        else
        {
          // A completed line is stored under the number of its last physical line.
          hash.Add(l, outLine);
          outLine = "";
        }
      }
      file.Close();

      return hash;
    }

    /*
     * Parse
     */
    public InstructionBase.ParseResultE ParseLine(string line, int lineNr)
    {
      // Turns one script line into an instruction appended to Instructions. Each type's IsCommand
      // is tried in the fixed order below, and the first that accepts the line wins, so a type
      // that would also accept another type's lines must come earlier. A line that no named parser
      // accepts is stored as a device command. Every path returns Detected except the parameter
      // path, which passes on its own result.
      if (Instructions == null)
      {
        Instructions = new List<InstructionBase>();
      }

      InstructionEcho instructionEcho;
      InstructionBeep instructionBeep;
      InstructionDirectoryExists instructionDirectoryExists;
      InstructionFileExists instructionFileExists;
      InstructionFileWrite instructionFileWrite;
      InstructionWait instructionWait;
      InstructionStopWatch instructionStopWatch;
      InstructionGeckoCreateNewLogFolder instructionGeckoCreateNewLogFolder;
      InstructionGeckoUpdateLogFolder instructionGeckoUpdateLogFolder;
      InstructionGoto instructionGoto;
      string subLine;
      InstructionLabel instructionLabel;
      InstructionComment instructionComment;
      InstructionInclude instructionInclude;
      InstructionAddToReport instructionAddToReport;
      InstructionParameter.ParameterE parameterE;
      string id;
      InstructionParameter instructionParameter;
      InstructionBase.ParseResultE parseResultE;
      InstructionSetVariable instructionSetVariable;
      InstructionUserInput instructionUserInput;
      InstructionMessageBox instructionMessageBox; 
      InstructionCustomMessageBox instructionCustomMessageBox; 
      InstructionPdfWrite instructionPdfWrite; 
      InstructionOpenUrl instructionOpenUrl; 
      InstructionRunExecutable instructionRunExecutable;
      InstructionBackgroundRead instructionBackgroundRead;
      InstructionIfThenElse instructionIfThenElse;
      InstructionSwitch instructionSwitch;
      InstructionCalculate instructionCalculate;
      InstructionPolynomialFit instructionPolynomialFit;
      InstructionRS232 instructionRS232;
      InstructionTCP instructionTCP;
      InstructionSend instructionSend;
      InstructionWriteAndRead instructionWriteAndRead;
      InstructionRegexFind instructionRegexFind;
      InstructionRegexReplace instructionRegexReplace;
      InstructionDBIsAvailable instructionDBIsAvailable;
      InstructionDBCreateEquipment instructionDBCreateEquipment;
      InstructionDBCreateEquipmentChannels instructionDBCreateEquipmentChannels;
      InstructionDBCreateEquipmentChannelCoeffs instructionDBCreateEquipmentChannelCoeffs;
      InstructionDBUpdateEquipment instructionDBUpdateEquipment;
      InstructionDBCreate instructionDBCreate;
      InstructionREST instructionREST;
      InstructionChannelGetInfo instructionChannelGetInfo;
      InstructionChannelGet instructionChannelGet;
      InstructionChannelSet instructionChannelSet;
      InstructionGeckoGetParameter instructionGeckoGetParameter;
      InstructionGeckoSetParameter instructionGeckoSetParameter;
      MatchCollection matchCollection;

      // The named instructions get the literal marks "{", ":" and "}", not this instance's
      // configurable option marks.
      if (InstructionEcho.IsCommand(this, line, lineNr, out instructionEcho, "{", ":", "}") == true)
      {
        Instructions.Add(instructionEcho);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionBeep.IsCommand(this, line, lineNr, out instructionBeep, "{", ":", "}") == true)
      {
        Instructions.Add(instructionBeep);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionDirectoryExists.IsCommand(this, line, lineNr, out instructionDirectoryExists, "{", ":", "}") == true)
      {
        Instructions.Add(instructionDirectoryExists);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionFileExists.IsCommand(this, line, lineNr, out instructionFileExists, "{", ":", "}") == true)
      {
        Instructions.Add(instructionFileExists);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionFileWrite.IsCommand(this, line, lineNr, out instructionFileWrite, "{", ":", "}") == true)
      {
        Instructions.Add(instructionFileWrite);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionWait.IsCommand(this, line, lineNr, out instructionWait, "{", ":", "}") == true)
      {
        Instructions.Add(instructionWait);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionStopWatch.IsCommand(this, line, lineNr, out instructionStopWatch, "{", ":", "}") == true)
      {
        Instructions.Add(instructionStopWatch);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionGeckoCreateNewLogFolder.IsCommand(this, line, lineNr, out instructionGeckoCreateNewLogFolder, "{", ":", "}") == true)
      {
        Instructions.Add(instructionGeckoCreateNewLogFolder);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionGeckoUpdateLogFolder.IsCommand(this, line, lineNr, out instructionGeckoUpdateLogFolder, "{", ":", "}") == true)
      {
        Instructions.Add(instructionGeckoUpdateLogFolder);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionGoto.IsCommand(this, line, out subLine) == true)
      {
        instructionGoto = new InstructionGoto(line, lineNr);
        instructionGoto.Label = subLine.Trim();
        Instructions.Add(instructionGoto);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionLabel.IsCommand(this, line, out subLine) == true)
      {
        instructionLabel = new InstructionLabel(line, lineNr);
        instructionLabel.Label = subLine.Trim();
        Instructions.Add(instructionLabel);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionComment.IsCommand(this, line, out subLine) == true)
      {
        instructionComment = new InstructionComment(line, lineNr);
        instructionComment.Comment = subLine.Trim();
        Instructions.Add(instructionComment);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionInclude.IsCommand(this, line, lineNr, out instructionInclude) == true)
      {
        Instructions.Add(instructionInclude);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionAddToReport.CreateCommand(this, line, lineNr, out instructionAddToReport) == true)
      {
        Instructions.Add(instructionAddToReport);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionParameter.IsCommand(this, line, out parameterE, out id, out parseResultE) == true)
      {
        if (parseResultE == InstructionBase.ParseResultE.Detected)
        {
          instructionParameter = new InstructionParameter(line, lineNr);
          instructionParameter.Parameter = parameterE;
          instructionParameter.Value = id;
          Instructions.Add(instructionParameter);
        }
        return parseResultE;
      }
      else if (InstructionSetVariable.IsCommand(this, line, lineNr, out instructionSetVariable, "{", ":", "}") == true)
      {
        Instructions.Add(instructionSetVariable);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionUserInput.IsCommand(this, line, lineNr, out instructionUserInput, "{", ":", "}") == true)
      {
        Instructions.Add(instructionUserInput);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionMessageBox.IsCommand(this, line, lineNr, out instructionMessageBox, "{", ":", "}") == true)
      {
        Instructions.Add(instructionMessageBox);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionCustomMessageBox.IsCommand(this, line, lineNr, out instructionCustomMessageBox, "{", ":", "}") == true)
      {
        Instructions.Add(instructionCustomMessageBox);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionPdfWrite.IsCommand(this, line, lineNr, out instructionPdfWrite, "{", ":", "}") == true)
      {
        Instructions.Add(instructionPdfWrite);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionOpenUrl.IsCommand(this, line, lineNr, out instructionOpenUrl, "{", ":", "}") == true)
      {
        Instructions.Add(instructionOpenUrl);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionRunExecutable.IsCommand(this, line, lineNr, out instructionRunExecutable, "{", ":", "}") == true)
      {
        Instructions.Add(instructionRunExecutable);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionBackgroundRead.IsCommand(this, line, lineNr, out instructionBackgroundRead, "{", ":", "}") == true)
      {
        Instructions.Add(instructionBackgroundRead);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionIfThenElse.IsCommand(this, line, lineNr, out instructionIfThenElse, "{", ":", "}") == true)
      {
        Instructions.Add(instructionIfThenElse);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionSwitch.IsCommand(this, line, lineNr, out instructionSwitch, "{", ":", "}") == true)
      {
        Instructions.Add(instructionSwitch);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionCalculate.IsCommand(this, line, lineNr, out instructionCalculate, "{", ":", "}") == true)
      {
        Instructions.Add(instructionCalculate);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionPolynomialFit.IsCommand(this, line, lineNr, out instructionPolynomialFit, "{", ":", "}") == true)
      {
        Instructions.Add(instructionPolynomialFit);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionRS232.IsCommand(this, line, lineNr, out instructionRS232, "{", ":", "}") == true)
      {
        Instructions.Add(instructionRS232);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionTCP.IsCommand(this, line, lineNr, out instructionTCP, "{", ":", "}") == true)
      {
        Instructions.Add(instructionTCP);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionSend.IsCommand(this, line, lineNr, out instructionSend, "{", ":", "}") == true)
      {
        Instructions.Add(instructionSend);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionWriteAndRead.IsCommand(this, line, lineNr, out instructionWriteAndRead, "{", ":", "}") == true)
      {
        Instructions.Add(instructionWriteAndRead);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionRegexFind.IsCommand(this, line, lineNr, out instructionRegexFind, "{", ":", "}") == true)
      {
        Instructions.Add(instructionRegexFind);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionRegexReplace.IsCommand(this, line, lineNr, out instructionRegexReplace, "{", ":", "}") == true)
      {
        Instructions.Add(instructionRegexReplace);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionDBIsAvailable.IsCommand(this, line, lineNr, out instructionDBIsAvailable, "{", ":", "}") == true)
      {
        Instructions.Add(instructionDBIsAvailable);
        return InstructionBase.ParseResultE.Detected;
      }
      // The longer names first: the command pattern has no word end, so "!dbcreateequipment"
      // also matches their lines.
      else if (InstructionDBCreateEquipmentChannelCoeffs.IsCommand(this, line, lineNr, out instructionDBCreateEquipmentChannelCoeffs, "{", ":", "}") == true)
      {
        Instructions.Add(instructionDBCreateEquipmentChannelCoeffs);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionDBCreateEquipmentChannels.IsCommand(this, line, lineNr, out instructionDBCreateEquipmentChannels, "{", ":", "}") == true)
      {
        Instructions.Add(instructionDBCreateEquipmentChannels);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionDBCreateEquipment.IsCommand(this, line, lineNr, out instructionDBCreateEquipment, "{", ":", "}") == true)
      {
        Instructions.Add(instructionDBCreateEquipment);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionDBUpdateEquipment.IsCommand(this, line, lineNr, out instructionDBUpdateEquipment, "{", ":", "}") == true)
      {
        Instructions.Add(instructionDBUpdateEquipment);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionDBCreate.IsCommand(this, line, lineNr, out instructionDBCreate, "{", ":", "}") == true)
      {
        Instructions.Add(instructionDBCreate);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionREST.IsCommand(this, line, lineNr, out instructionREST, "{", ":", "}") == true)
      {
        Instructions.Add(instructionREST);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionChannelGetInfo.IsCommand(this, line, lineNr, out instructionChannelGetInfo, "{", ":", "}") == true)
      {
        Instructions.Add(instructionChannelGetInfo);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionChannelGet.IsCommand(this, line, lineNr, out instructionChannelGet, "{", ":", "}") == true)
      {
        Instructions.Add(instructionChannelGet);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionChannelSet.IsCommand(this, line, lineNr, out instructionChannelSet, "{", ":", "}") == true)
      {
        Instructions.Add(instructionChannelSet);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionGeckoGetParameter.IsCommand(this, line, lineNr, out instructionGeckoGetParameter, "{", ":", "}") == true)
      {
        Instructions.Add(instructionGeckoGetParameter);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionGeckoSetParameter.IsCommand(this, line, lineNr, out instructionGeckoSetParameter, "{", ":", "}") == true)
      {
        Instructions.Add(instructionGeckoSetParameter);
        return InstructionBase.ParseResultE.Detected;
      }
      else if (InstructionBase.IsCommand(this, line, _optionStartMark, _optionSeparator, _optionEndMark, out matchCollection) == true)
      {
        InstructionCommand instructionCommand = new InstructionCommand(line, lineNr);
        if (matchCollection.Count > 0)
        {
          instructionCommand.Command = matchCollection[0].Groups[1].Value;
          foreach (Match match in matchCollection)
          {
            string key = match.Groups[2].Value;
            string value = match.Groups[3].Value;
            InstructionCommand.Option option = new InstructionCommand.Option() { Key = key, Value = value };
            if (instructionCommand.Options == null)
            {
              instructionCommand.Options = new List<InstructionCommand.Option>();
            }
            instructionCommand.Options.Add(option);
          }
          Instructions.Add(instructionCommand);
        }
        return InstructionBase.ParseResultE.Detected;
      }

      // Any other line becomes a command whose text is the whole line, with no options, so no line
      // is rejected at this point.
      InstructionCommand instructionCommandDefault = new InstructionCommand(line, lineNr);
      instructionCommandDefault.Command = line;
      Instructions.Add(instructionCommandDefault);
      return InstructionBase.ParseResultE.Detected;
    }

    /*
     * UpdateVariableMap
     */
    public void UpdateVariableMap(string key, string value)
    {
      // Stores a value under a key, then saves the variable's persistency file if it has one. An
      // empty key is ignored, and a value holding its own "[key]" is refused with an error box. A
      // new key gets a fresh variable object whose value is set here. A null value throws at
      // ToString; that error, like any other here, is reported through ReportDebug to Progress and
      // not thrown on. After the write, the variable debug window is refreshed when DEBUG_Variable
      // is true and a main window exists.
      try
      {
        if (string.IsNullOrEmpty(key) == true)
        {
          return;
        }
        if (HasDeadLoop(key, value) == false)
        {
          if (ExtendedVariableMap.ContainsKey(key) == false)
          {
            ExtendedVariableMap[key] = new InstructionSetVariable();
          }
          ExtendedVariableMap[key].Params.SetValue(SetVariableE.Value, value.ToString());
          // Saving runs after every write, so each change to a persisted variable rewrites its
          // file at once.
          SaveVariableMap(ExtendedVariableMap[key]);
        }
      }
      catch (Exception ex)
      {
        string report = "Script error (UpdateVariableMap)";
        report = InstructionBase.ToTitle(report, 3, 79, '-') + Environment.NewLine;
        report = report + "Could not set variable." + Environment.NewLine;
        report = report + "Key      : " + key + Environment.NewLine;
        report = report + "Value    : " + value + Environment.NewLine;
        report = report + "Exception:" + Environment.NewLine + ex.Message + Environment.NewLine;
        report = report + InstructionBase.ToTitle(null, 3, 79, '-');
        ReportDebug(true, report, Progress);
      }

      // The window is a WPF object, so it is updated through the dispatcher. Without a main window
      // nothing is shown.
      if (IsDebugEnabled(DebugE.Variable) == true && EldeTra.Core.Controller.Instance.HasMainWindow)
      {
        InvokeOnDispatcher(ShowVariableDebug);
      }
    }

    /// <summary>
    /// View work: shows the variables in their debug window, opened at first use.
    /// </summary>
    void ShowVariableDebug()
    {
      // The window is created and shown on the first call and reused afterwards; each call hands
      // it the whole map.
      if (_viewVariableDebug == null)
      {
        VMiniTermVariableDebug view = new VMiniTermVariableDebug();
        view.Show();
        _viewVariableDebug = view;
      }
      ((VMiniTermVariableDebug)_viewVariableDebug).GetViewModel().UpdateVariables(ExtendedVariableMap);
    }

    // Held as object: a field of a window type keeps the class from loading where WPF is absent.
    object _viewVariableDebug = null;

    /// <summary>
    /// Writes a normalized copy of the script beside it. The file is parsed into Instructions, each
    /// instruction is written back with ToScriptLine using the layout flags, and the text goes to
    /// "&lt;name&gt;_formatted&lt;ext&gt;", replacing any earlier copy. Example: "test.scr" yields
    /// "test_formatted.scr" in the same folder. An instruction that fails to print is left out and
    /// makes the result false, but the rest is still written. Nothing is written when no text
    /// results.
    /// </summary>
    public bool FormatScript(bool ignoreInclude, bool multiline, bool tabs, bool ignoreEmpties)
    {
      bool result = true;

      try
      {
        ParseFile(ScriptFilePath, ignoreInclude);
        string str = "";
        foreach (InstructionBase instruction in Instructions)
        {
          try
          {
            str += instruction.ToScriptLine(multiline, tabs, ignoreEmpties);
          }
          catch(Exception)
          {
            result = false;
          }
        }
        if (string.IsNullOrEmpty(str) == false)
        {
          string folderName = Path.GetDirectoryName(ScriptFilePath);
          string withoutExtension = Path.GetFileNameWithoutExtension(ScriptFilePath);
          string extension = Path.GetExtension(ScriptFilePath);
          string filepath = Path.Combine(folderName, withoutExtension + "_formatted" + extension);

          if (File.Exists(filepath) == true)
          {
            File.Delete(filepath);
          }
          File.WriteAllText(filepath, str);
        }
      }
      catch(Exception)
      {
        result = false;
      }
      return result;
    }
#endregion

    #region Script execution
    /// <summary>
    /// Runs the action on the UI thread where the main window is, elsewhere on this thread. The
    /// dispatcher is reached by a method of its own, so the script also runs where WPF is absent.
    /// </summary>
    void InvokeOnUiThread(Action action)
    {
      // The caller waits for the action either way, so values set inside it can be read right
      // after the call.
      if (EldeTra.Core.Controller.Instance.HasMainWindow)
      {
        InvokeOnDispatcher(action);
      }
      else
      {
        action();
      }
    }

    static void InvokeOnDispatcher(Action action)
    {
      // Invoke is synchronous, and DispatcherPriority.Send puts the action ahead of other queued
      // work. Application.Current must exist, which the HasMainWindow checks in the callers
      // ensure.
      Application.Current.Dispatcher.Invoke(DispatcherPriority.Send, action);
    }

    /// <summary>
    /// View work: lays the monitor document out as an A4 page.
    /// </summary>
    void SetResponseTextPage()
    {
      FlowDocument responseText = (FlowDocument)_data.GetResponseText();
      responseText.PagePadding = new Thickness(10);
      responseText.ColumnGap = 0;
      // A4 in WPF units of 1/96 inch: 210 × 96 / 25.4 ≈ 793.7 wide and 297 × 96 / 25.4 ≈ 1122.5
      // high.
      responseText.PageWidth = 210.0 * 96.0 / 25.4;
      responseText.PageHeight = 297.0 * 96.0 / 25.4;
      // The column spans the page minus both paddings, 793.7 − 10 − 10 ≈ 773.7, so the document
      // lays out as a single column.
      responseText.ColumnWidth = responseText.PageWidth - responseText.PagePadding.Left - responseText.PagePadding.Right;    
    }

    /// <summary>
    /// Shows the user input dialog and waits until it is closed; gives its result's name.
    /// </summary>
    string ShowUserInput(string title, string group, bool showCollapseExpand, bool showUnSelect)
    {
      // Assigned inside the UI delegate, which InvokeOnUiThread runs synchronously, so the window
      // exists before WaitUntilClosed is reached.
      EldeTra.MVVM.Instruments._Shared.MiniTerm.VMiniTermUserInput userInputWindow = null;

      InvokeOnUiThread(delegate {
        userInputWindow = new EldeTra.MVVM.Instruments._Shared.MiniTerm.VMiniTermUserInput(_data.GetOwnerVM(), title, group, showCollapseExpand, showUnSelect);
        userInputWindow.Show();
      });
      DRASATIX.WPF.Tools.WindowExt.WaitableModelessWindow.WaitUntilClosed(userInputWindow);
      // The result's name is compared with the ResultE names Cancel and OK in the user-input step
      // to choose a jump.
      return userInputWindow.DialogResult.ToString();
    }

    /// <summary>
    /// Shows the message box the instruction describes and gives the name of its result; the
    /// result also goes to the variable, when one is named.
    /// </summary>
    string ShowMessageBox(string content, string title, string buttonString, string imageString, string defaultResultString, string optionsString, string variable)
    {
      MessageBoxResult messageBoxResult = MessageBoxResult.None;
      InvokeOnUiThread((Action)delegate
      {
        MessageBoxButton button = MessageBoxButton.OK;

        MessageBoxImage image = MessageBoxImage.Asterisk;

        MessageBoxResult defaultResult = MessageBoxResult.OK;

        MessageBoxOptions options = MessageBoxOptions.None;

        // The defaults are OK, Asterisk, OK and None, each the value 0 of its enum. A parsed value
        // replaces a default only when it is above 0, so a text that maps to 0 keeps the default.
        if (string.IsNullOrEmpty(buttonString) == false)
        {
          MessageBoxButton selectedButton = InstructionMessageBox.ToButton(buttonString);
          if (selectedButton > MessageBoxButton.OK)
          {
            button = selectedButton;
          }
        }

        if (string.IsNullOrEmpty(imageString) == false)
        {
          MessageBoxImage selectedImage = InstructionMessageBox.ToImage(imageString);
          if (selectedImage > MessageBoxImage.None)
          {
            image = selectedImage;
          }
        }

        if (string.IsNullOrEmpty(defaultResultString) == false)
        {
          MessageBoxResult selectedResult = InstructionMessageBox.ToResult(defaultResultString);
          if (selectedResult > MessageBoxResult.None)
          {
            defaultResult = selectedResult;
          }
        }

        if (string.IsNullOrEmpty(optionsString) == false)
        {
          MessageBoxOptions selctedOptions = InstructionMessageBox.ToOptions(optionsString);
          if (selctedOptions > MessageBoxOptions.None)
          {
            options = selctedOptions;
          }
        }

        messageBoxResult = MessageBox.Show(content, title, button, image, defaultResult, options);
        // The variable is written inside the UI delegate, right after the box closes and before
        // the caller sees the result.
        if (string.IsNullOrEmpty(variable) == false)
        {
          UpdateVariableMap(variable, messageBoxResult.ToString());
        }
      });
      // Returns enum names such as "Yes" or "Cancel", which the message-box step compares with
      // nameof values.
      return messageBoxResult.ToString();
    }

    /// <summary>
    /// Shows the custom message box of the instruction and waits until it is closed; gives the
    /// button text chosen.
    /// </summary>
    string ShowCustomMessageBox(InstructionCustomMessageBox instr)
    {
      // Both objects are assigned inside the synchronous UI delegate, so they exist when the wait
      // starts. Result holds the text of the button the user chose.
      EldeTra.MVVM.Instruments._Shared.MiniTerm.VMCustomMessageBox vm = null;
      EldeTra.MVVM.Instruments._Shared.MiniTerm.VCustomMessageBox v = null;
      InvokeOnUiThread(delegate {
        vm = new EldeTra.MVVM.Instruments._Shared.MiniTerm.VMCustomMessageBox(_data.GetOwnerVM());
        vm.Model.Setup(this, instr.Text, instr.ButtonLeft, instr.ButtonMiddle, instr.ButtonRight);
        v = new EldeTra.MVVM.Instruments._Shared.MiniTerm.VCustomMessageBox(vm);
        v.Show();  
      });
      DRASATIX.WPF.Tools.WindowExt.WaitableModelessWindow.WaitUntilClosed(v);
      return vm.Result;
    }

    /// <summary>
    /// Progress sink of the current run. It is kept here so UpdateVariableMap can report its errors
    /// outside RunScriptFile's own parameter.
    /// </summary>
    public IProgress<VMMiniTerm.ReportInfoBase> Progress { get; set; } = null;

    /// <summary>
    /// Runs the script. Returns false when the file is missing or yields no instruction, when a
    /// step ends the run, or when an exception escapes a step. A run halted by the stop flag of
    /// scriptData keeps true unless a failure came first. The list is walked by index i: each step
    /// either adds one to i or lets Goto set it to a label's position. Before returning, background
    /// readers are asked to stop and the connections the script opened are closed.
    /// </summary>
    public bool RunScriptFile(IProgress<VMMiniTerm.ReportInfoBase> progress, IScript scriptData)
    {
      bool result = false;

      Progress = progress;
      _data = scriptData;

      // The Gecko reader's connection and every controller connection are registered under their
      // aliases, so steps can use them without an RS232 or TCP step. RS232CloseAll later leaves
      // these open.
      _serialPorts = new Dictionary<string, ICommunication>();
      if (GeckoMiniTerm != null && GeckoMiniTerm.IsValid == true)
      {
        _serialPorts.Add(_geckoInstrument, GeckoMiniTerm.Reader.Comm);
        foreach (KeyValuePair<string, ICommunication> entry in GeckoMiniTerm.Controller.Comms)
        {
          _serialPorts.Add(entry.Key, entry.Value);
        }
      }
      _backgroundReaders = new Dictionary<string, BackgroundWorker>();

      // Variables and stopwatches start empty for every run, and the built-in entries are added
      // right after.
      ExtendedVariableMap = new Dictionary<string, InstructionSetVariable>();
      _stopWatches = new Dictionary<string, DateTime>();
      InitializeApplicationVariables();

      // Reset so a second run on the same instance does not append to the previous list. After
      // parsing it is still null only when the file was missing or had no non-blank line.
      Instructions = null;
      ParseFile(ScriptFilePath, false);

      // Returns false at once when there is nothing to run, after releasing the connections just
      // registered.
      if (Instructions == null)
      {
        RS232CloseAll(GeckoMiniTerm);
        return result;
      }
      
      //Defaults
      UpdateVariableMap("APPDIR", DRASATIX.WPF.Tools.Environment.Directories.StartupDirectory);
      // Set after parsing and before the first step, so every instruction can use [APPDIR],
      // [SCRIPTDIR] and [SCRIPTFILEPATH].
      UpdateVariableMap("SCRIPTDIR", ScriptDirectory);
      UpdateVariableMap("SCRIPTFILEPATH", ScriptFilePath);
      if (GeckoMiniTerm != null && GeckoMiniTerm.IsValid == true)
      {
        // LOGPATH is only set when a valid Gecko instance is attached. Otherwise "[LOGPATH]" stays
        // unresolved in any text that uses it.
        UpdateVariableMap("LOGPATH", GeckoMiniTerm.Controller.GetLogPath());
      }

      //Clear view before we start
      if (EldeTra.Core.Controller.Instance.HasMainWindow)
      {
        // Lays the monitor document out as one A4 column before the first output.
        InvokeOnDispatcher(SetResponseTextPage);
      }

      int instructionCounter = 0;
      // The total in the "[n/max]" prefix counts device commands and calculations, while the
      // running number counts device commands only.
      int instructionCounterMax = Instructions.Count(inst => inst is InstructionCommand || inst is InstructionCalculate);
      // Becomes true after the first successful jump and stays true. From then on, command
      // prefixes show "[?/?]" because the running number no longer follows script order.
      bool findLabel = false;
      int i = 0;
      result = true;
      // The stop flag is read before each step, so a stop request takes effect between steps, not
      // during a wait or a device exchange.
      while (_data.GetStop() == false && i < Instructions.Count)
      {
        try
        {
          InstructionBase instruction = Instructions[i];
          if (instruction is InstructionEcho)
          {
            InstructionEcho echo = instruction as InstructionEcho;

            // A non-empty preset is parsed as a generic option list and copied into the echo
            // instruction with Initialize, so its values replace the instruction's own fields.
            // Because the instruction object itself is changed, they still apply when a jump
            // brings the run back to this step.
            string preset = ReplaceVariableKeyByVariableValue(echo.Preset, false);
            if(string.IsNullOrEmpty(preset) == false)
            {
              string openMark = "{";
              string optionSeparator = ":";
              string closeMark = "}";
              string tag;
              Dictionary<EchoE, string> membersAndValues;
              if(InstructionBase.IsGeneric<EchoE>(this, preset, -1, "", out tag, out membersAndValues, openMark, optionSeparator, closeMark))
              {
                echo.Initialize(membersAndValues);
              }
            }

            string debug = ReplaceVariableKeyByVariableValue(echo.Debug, false);
            // When the debug option resolves to "true", the content is shown as its substitution
            // chain, from raw text through each step to the result, instead of the resolved text.
            string content = ReplaceVariableKeyByVariableValue(echo.Content, IsTrue(debug));
            string foreground = ReplaceVariableKeyByVariableValue(echo.Foreground, false);
            string decoration = ReplaceVariableKeyByVariableValue(echo.Decoration, false);
            string fontweight = ReplaceVariableKeyByVariableValue(echo.Fontweight, false);
            string fontSize = ReplaceVariableKeyByVariableValue(echo.Fontsize, false);
            string fontFamily = ReplaceVariableKeyByVariableValue(echo.Fontfamily, false);
            string fontStyle = ReplaceVariableKeyByVariableValue(echo.Fontstyle, false);
            string spaceSizeBefore = ReplaceVariableKeyByVariableValue(echo.SpaceSizeBefore, false);
            string spaceSizeAfter = ReplaceVariableKeyByVariableValue(echo.SpaceSizeAfter, false);
            string replaceLastNParagraphs = ReplaceVariableKeyByVariableValue(echo.ReplaceLastNParagraphs, false);
            string filepath = ReplaceVariableKeyByVariableValue(echo.FilePath, false);
            string script = ReplaceVariableKeyByVariableValue(echo.Script, false);
            string scriptVersion = ReplaceVariableKeyByVariableValue(echo.ScriptVersion, false);
            string components = ReplaceVariableKeyByVariableValue(echo.Components, false);
            string testName = ReplaceVariableKeyByVariableValue(echo.TestName, false);
            string testid = ReplaceVariableKeyByVariableValue(echo.TestID, false);
            string description = ReplaceVariableKeyByVariableValue(echo.TestDescription, false);
            string uut = ReplaceVariableKeyByVariableValue(echo.UUT, false);
            string expectedResult = ReplaceVariableKeyByVariableValue(echo.ExpectedResult, false);
            string testResults = ReplaceVariableKeyByVariableValue(echo.TestResult, false);
            string testStatus = ReplaceVariableKeyByVariableValue(echo.TestStatus, false);
            string testConditions = ReplaceVariableKeyByVariableValue(echo.TestConditions, false);
            string timestamp = ReplaceVariableKeyByVariableValue(echo.TestTimeStamp, false);
            string testDuration = ReplaceVariableKeyByVariableValue(echo.TestDuration, false);
            string testDurationUnit = ReplaceVariableKeyByVariableValue(echo.TestDurationUnit, false);
            string tester = ReplaceVariableKeyByVariableValue(echo.Tester, false);
            string remarks = ReplaceVariableKeyByVariableValue(echo.Remarks, false);
            string semicolonSeparator = ReplaceVariableKeyByVariableValue(echo.SemicolonSeparator, false);
            string pipeSeparator = ReplaceVariableKeyByVariableValue(echo.PipeSeparator, false);

            // A non-empty test name turns the echo into a test record. The shown text becomes a
            // list of all test fields, and the record is written to filepath through
            // ScriptResults.ToFile. An HTML file of the same name is made beside it using the
            // stylesheet ".\xml2Html.xsl", which is looked up relative to the working directory.
            // Example: filepath "r.xml" also yields "r.html". Errors while writing or converting
            // are ignored, and the list is still shown.
            if (string.IsNullOrEmpty(testName) == false)
            {
              try
              {
                content = "File path: " + filepath + Environment.NewLine;
                content += "Script: " + script + Environment.NewLine;
                content += "Script version: " + scriptVersion + Environment.NewLine;
                content += "Components: " + components + Environment.NewLine;
                content += "Test name: " + testName + Environment.NewLine;
                content += "Test id: " + testid + Environment.NewLine;
                content += "Test description: " + description + Environment.NewLine;
                content += "Test uut: " + uut + Environment.NewLine;
                content += "Expected result: " + expectedResult + Environment.NewLine;
                content += "Test result: " + testResults + Environment.NewLine;
                content += "Test status: " + testStatus + Environment.NewLine;
                content += "Test conditions: " + testConditions + Environment.NewLine;
                content += "Test timestamp: " + timestamp + Environment.NewLine;
                content += "Test duration: " + testDuration + " " + testDurationUnit + " " + Environment.NewLine;
                content += "Test tester: " + tester + Environment.NewLine;
                content += "Remarks: " + remarks + Environment.NewLine;
                content += "SemicolonSeparator: " + semicolonSeparator + Environment.NewLine;
                content += "PipeSeparator: " + pipeSeparator + Environment.NewLine;

                List<ScriptResult.Item> results = ScriptResult.Parse(expectedResult, testResults, semicolonSeparator, pipeSeparator);
                List<ScriptResult.Component> componentsList = ScriptResult.Parse(components, semicolonSeparator, pipeSeparator);
                ScriptResults.ToFile(new ScriptResult() { Script = script, ScriptVersion = scriptVersion, Components = componentsList, TestName = testName, TestID = testid, TestDescription = description, UUT = uut, Results = results, TestStatus = testStatus, TestConditions = testConditions, TimeStamp = timestamp, Duration = testDuration, DurationUnit = testDurationUnit, Tester = tester, Remarks = remarks }, filepath);

                string folderName = Path.GetDirectoryName(filepath);
                string withoutExtension = Path.GetFileNameWithoutExtension(filepath);
                ScriptResults.ConvertToHtml(filepath, System.IO.Path.Combine(folderName, withoutExtension + ".html"), @".\xml2Html.xsl");
              }
              catch (Exception)
              {
              }
            }
            // Output goes only to progress. Without a sink the echo shows nothing, though a test
            // record is still written.
            if (progress != null)
            {
              progress.Report(new VMMiniTerm.ReportInfo(content + Environment.NewLine, foreground, decoration, fontweight, fontSize, fontFamily, fontStyle, spaceSizeBefore, spaceSizeAfter, replaceLastNParagraphs));
            }
            ++i;
            continue;
          }
          else if (instruction is InstructionBeep)
          {
            string sfrequency = ReplaceVariableKeyByVariableValue((instruction as InstructionBeep).Frequency, false);
            string sduration = ReplaceVariableKeyByVariableValue((instruction as InstructionBeep).Duration, false);
            // Both values must parse as whole numbers; otherwise an error box is shown and the
            // step is skipped. Console.Beep throws for a frequency outside 37 to 32767 Hz or a
            // duration of 0 or less. That exception reaches the outer catch and ends the run.
            if (Int32.TryParse(sfrequency, out int frequency) == true && Int32.TryParse(sduration, out int duration) == true)
            {
              Console.Beep(frequency, duration);
            }
            else
            {
              InstructionBase.ShowError("Invalid variable value. Frequency = " + sfrequency + " Hz, Duration = " + sduration + " ms", "Error in command " + instruction.InstructionName);
            }

            ++i;
            continue;
          }
          else if (instruction is InstructionDirectoryExists)
          {
            // The steps act on one result in a fixed order: check existence; copy the tree when a
            // copy target is given; delete the directory when deleteifexistent is true; create it
            // when create is true, or when the result is false and createifnotexistent is true.
            // The final result is stored as "true" or "false" and selects actiontrue or
            // actionfalse.
            InstructionDirectoryExists directoryExists = instruction as InstructionDirectoryExists;

            string directoryPath = ReplaceVariableKeyByVariableValue(directoryExists.DirectoryPath, false);
            string copyToPath = ReplaceVariableKeyByVariableValue(directoryExists.CopyToPath, false);
            string create = ReplaceVariableKeyByVariableValue(directoryExists.Create, false);
            string deleteIfExistent = ReplaceVariableKeyByVariableValue(directoryExists.DeleteIfExistent, false);
            string createIfNotExistent = ReplaceVariableKeyByVariableValue(directoryExists.CreateIfNotExistent, false);
            string variable = ReplaceVariableKeyByVariableValue(directoryExists.Variable, false);
            string actionTrue = ReplaceVariableKeyByVariableValue(directoryExists.ActionTrue, false);
            string actionFalse = ReplaceVariableKeyByVariableValue(directoryExists.ActionFalse, false);
            try
            {
              bool bdeleteIfExistent = IsTrue(deleteIfExistent);
              bool bcreateIfNotExistent = IsTrue(createIfNotExistent);
              bool bcreate = IsTrue(create);
              bool execResult = Directory.Exists(directoryPath);
              // An existing directory with a copy target stays true only when the recursive copy
              // succeeds and the target then exists. A file already at the target makes the copy
              // throw, which gives false.
              if (execResult == true && string.IsNullOrEmpty(copyToPath) == false)
              {
                try
                {
                  DirectoryCopy(directoryPath, copyToPath, true);
                  execResult = execResult && Directory.Exists(copyToPath);
                }
                catch (Exception)
                {
                  execResult = false;
                }
              }
              if (execResult == true && bdeleteIfExistent == true)
              {
                try
                {
                  Directory.Delete(directoryPath, true);
                  // After a successful delete the result stays true, so true here means the
                  // directory existed and is now gone.
                  execResult = execResult && !Directory.Exists(directoryPath);
                }
                catch (Exception)
                {
                  execResult = false;
                }
              }
              // Example: a missing directory with createifnotexistent "true" skips copy and
              // delete, is created, and ends true, taking actiontrue. With create "true" the
              // directory is created even if it existed, which leaves a true result true.
              if (bcreate == true || (execResult == false && bcreateIfNotExistent == true))
              {
                try
                {
                  DirectoryInfo info = Directory.CreateDirectory(directoryPath);
                  execResult = execResult || (!info.Exists ? false : true);
                }
                catch (Exception)
                {
                  execResult = false;
                }
              }
              // A null or empty variable name makes UpdateVariableMap store nothing, so naming a
              // variable is optional.
              UpdateVariableMap(variable, execResult.ToString().ToLower());
              if (execResult == true)
              {
                if (string.IsNullOrEmpty(actionTrue) == false)
                {
                  Goto(Instructions, actionTrue, ref i, ref findLabel);
                }
              }
              else
              {
                if (string.IsNullOrEmpty(actionFalse) == false)
                {
                  Goto(Instructions, actionFalse, ref i, ref findLabel);
                }
              }
            }
            catch (Exception)
            {
              UpdateVariableMap(variable, false.ToString().ToLower());
              InstructionBase.ShowError("Invalid value(s) directorypath: " + directoryPath + "/ deleteifexistent: " + deleteIfExistent + "/ createifnotexistent: " + createIfNotExistent + "/ variable: " + variable + "/ actiontrue: " + actionTrue + "/ actionfalse: " + actionFalse, "Error in command fileexists");
            }
            // The report line is sent whether or not the step failed.
            if (progress != null)
            {
              progress.Report(new VMMiniTerm.ReportInfoBase("Directory exists: directorypath: " + directoryPath + "/ deleteifexistent: " + deleteIfExistent + "/ createifnotexistent: " + createIfNotExistent + "/ variable: " + variable + "/ actiontrue: " + actionTrue + "/ actionfalse: " + actionFalse + Environment.NewLine));
            }
            ++i;
            continue;
          }
          else if (instruction is InstructionFileExists)
          {
            InstructionFileExists fileExists = instruction as InstructionFileExists;

            string filePath = ReplaceVariableKeyByVariableValue(fileExists.FilePath, false);
            string copyToPath = ReplaceVariableKeyByVariableValue(fileExists.CopyToPath, false);
            string deleteIfExistent = ReplaceVariableKeyByVariableValue(fileExists.DeleteIfExistent, false);
            string variable = ReplaceVariableKeyByVariableValue(fileExists.Variable, false);
            string actionTrue = ReplaceVariableKeyByVariableValue(fileExists.ActionTrue, false);
            string actionFalse = ReplaceVariableKeyByVariableValue(fileExists.ActionFalse, false);
            try
            {
              // bool.Parse accepts only "true" or "false" in any letter case. An empty or other
              // deleteifexistent value throws, stores "false" and shows an error, without any
              // jump.
              bool bdeleteIfExistent = bool.Parse(deleteIfExistent);
              bool execResult = File.Exists(filePath);
              if (execResult == true && string.IsNullOrEmpty(copyToPath) == false)
              {
                try
                {
                  // The copy overwrites an existing target, unlike the directory copy.
                  File.Copy(filePath, copyToPath, true);
                  execResult = execResult && File.Exists(copyToPath);
                }
                catch (Exception)
                {
                  execResult = false;
                }
              }
              if (execResult == true && bdeleteIfExistent == true)
              {
                try
                {
                  File.Delete(filePath);
                  execResult = execResult && !File.Exists(filePath);
                }
                catch (Exception)
                {
                  execResult = false;
                }
              }
              UpdateVariableMap(variable, execResult.ToString().ToLower());
              if (execResult == true)
              {
                if (string.IsNullOrEmpty(actionTrue) == false)
                {
                  Goto(Instructions, actionTrue, ref i, ref findLabel);
                }
              }
              else
              {
                if (string.IsNullOrEmpty(actionFalse) == false)
                {
                  Goto(Instructions, actionFalse, ref i, ref findLabel);
                }
              }
            }
            catch (Exception)
            {
              UpdateVariableMap(variable, false.ToString().ToLower());
              InstructionBase.ShowError("Invalid value(s) filepath: " + filePath + "/ copytopath: " + copyToPath + "/ deleteifexistent: " + deleteIfExistent + "/ variable: " + variable + "/ actiontrue: " + actionTrue + "/ actionfalse: " + actionFalse, "Error in command fileexists");
            }
            if (progress != null)
            {
              progress.Report(new VMMiniTerm.ReportInfoBase("File exists: filepath: " + filePath + "/ copytopath: " + copyToPath + "/ deleteifexistent: " + deleteIfExistent + "/ variable: " + variable + "/ actiontrue: " + actionTrue + "/ actionfalse: " + actionFalse + Environment.NewLine));
            }
            ++i;
            continue;
          }
          else if (instruction is InstructionFileWrite)
          {
            string filePath = (instruction as InstructionFileWrite).FilePath;
            string content = (instruction as InstructionFileWrite).Content;
            string append = (instruction as InstructionFileWrite).Append;
            filePath = ReplaceVariableKeyByVariableValue(filePath, false);
            content = ReplaceVariableKeyByVariableValue(content, false);
            append = ReplaceVariableKeyByVariableValue(append, false);
            try
            {
              // Unless append is "true", an existing file is deleted first. The writer always
              // opens in append mode, so the net effect is overwrite or append, and a missing file
              // is created. WriteLine adds a line break after the content.
              if (IsTrue(append) == false && File.Exists(filePath) == true)
              {
                File.Delete(filePath);
              }
              using (StreamWriter tw = new StreamWriter(filePath, true))
              {
                tw.WriteLine(content);
                tw.Close();
              }
              if (progress != null)
              {
                progress.Report(new VMMiniTerm.ReportInfoBase(filePath + ": " + content + Environment.NewLine));
              }
            }
            catch (Exception ex)
            {
              // Write errors are only reported to progress, and the run goes on.
              if (progress != null)
              {
                progress.Report(new VMMiniTerm.ReportInfoBase("Could not write to file: " + filePath + Environment.NewLine + ex.Message));
              }
            }
            ++i;
            continue;
          }
          else if (instruction is InstructionWait)
          {
            string sms = (instruction as InstructionWait).MSecs;
            string ss = (instruction as InstructionWait).Secs;
            string smin = (instruction as InstructionWait).Mins;
            string sh = (instruction as InstructionWait).Hours;
            string instructionTimeElapsedInSec = (instruction as InstructionWait).TimeElapsedInSec;
            string actionSkipped = (instruction as InstructionWait).ActionSkipped;
            string actionFinished = (instruction as InstructionWait).ActionFinished;
            sms = ReplaceVariableKeyByVariableValue(sms, false);
            ss = ReplaceVariableKeyByVariableValue(ss, false);
            smin = ReplaceVariableKeyByVariableValue(smin, false);
            sh = ReplaceVariableKeyByVariableValue(sh, false);
            instructionTimeElapsedInSec = ReplaceVariableKeyByVariableValue(instructionTimeElapsedInSec, false);
            actionSkipped = ReplaceVariableKeyByVariableValue(actionSkipped, false);
            actionFinished = ReplaceVariableKeyByVariableValue(actionFinished, false);
            int ms = 0;
            int s = 0;
            int min = 0;
            int h = 0;
            try
            {
              // The four fields are parsed in order, and a failure stops parsing at that field:
              // earlier fields keep their numbers and later ones stay 0. The error box is shown
              // and the wait still runs. Example: msecs "500" and secs "x" give a 500 ms wait.
              ms = Int32.Parse(sms);
              s = Int32.Parse(ss);
              min = Int32.Parse(smin);
              h = Int32.Parse(sh);
            }
            catch (Exception)
            {
              InstructionBase.ShowError("Invalid value(s) hours: " + sh + "/ mins: " + smin + "/ secs: " + ss + "/ msecs: " + sms, "Error in command wait");
            }
            // Trace output shows the four fields as text after substitution, not the parsed
            // numbers.
            if (IsTraceEnabled(TraceE.Common) == true && progress != null)
            {
              progress.Report(new VMMiniTerm.ReportInfoBase("Wait for " + sh + "h " + smin + "min " + ss + "s " + sms + "ms " + Environment.NewLine));
            }

            // Example: 0 h, 1 min, 30 s and 250 ms give 60000 + 30000 + 250 = 90250 ms.
            int duration = 3600000 * h + 60000 * min + 1000 * s + ms;
            int spent = 0;
            // Waits longer than one second show a progress bar and sleep in slices of at most 1000
            // ms, so a skip request is noticed within a second. The 90250 ms example sleeps ninety
            // full slices and one of 250 ms, showing "3/90 seconds" after three slices. Shorter
            // waits sleep in one piece and cannot be skipped.
            if (duration > 1000)
            {
              InvokeOnUiThread((Action)delegate
              {
                // The skip flag is cleared before the bar is shown, so a click left over from an
                // earlier wait does not end this one.
                _data.SetSkipAction(false);
                _data.SetProgressMax(duration);
                _data.SetProgressValue(0);
                _data.SetShowProgress(true);
              });

              while (_data.GetSkipAction() == false && duration > 0)
              {
                int sleepingTimeInMs = 1000;
                sleepingTimeInMs = duration > 1000 ? 1000 : duration;
                System.Threading.Thread.Sleep(sleepingTimeInMs);
                spent += sleepingTimeInMs;
                InvokeOnUiThread((Action)delegate
                {
                  _data.SetProgressValue(spent);
                  _data.SetProgressText(string.Format("{0}/{1} seconds (click to skip action)", Convert.ToInt32(_data.GetProgressValue() / 1000), Convert.ToInt32(_data.GetProgressMax() / 1000)));
                });

                duration -= sleepingTimeInMs;
              }

              InvokeOnUiThread((Action)delegate
              {
                // The elapsed whole seconds are taken from the progress value, which counts only
                // finished slices, so a skip records the time actually waited. Example: skipping
                // after three slices stores "3".
                UpdateVariableMap(instructionTimeElapsedInSec, Convert.ToInt32(_data.GetProgressValue() / 1000).ToString());
                if (_data.GetSkipAction() == true)
                {
                  if (progress != null)
                  {
                    progress.Report(new VMMiniTerm.ReportInfoBase(string.Format("Wait skipped after {0} of {1} seconds", Convert.ToInt32(_data.GetProgressValue() / 1000), Convert.ToInt32(_data.GetProgressMax() / 1000)) + Environment.NewLine));
                  }
                  _data.SetProgressValue(_data.GetProgressMax());
                  _data.SetProgressText(string.Format("{0}/{1} seconds (click to skip action)", Convert.ToInt32(_data.GetProgressValue() / 1000), Convert.ToInt32(_data.GetProgressMax()) / 1000));
                }
                _data.SetShowProgress(false);
              });
            }
            else
            {
              UpdateVariableMap(instructionTimeElapsedInSec, Convert.ToInt32(_data.GetProgressValue() / 1000).ToString());
              System.Threading.Thread.Sleep(duration);
            }
            //Was exit from sleep possible by the user?
            if (_data.GetSkipAction() == false)
            {
              // The skip flag picks the jump: actionfinished after a full wait, actionskipped
              // after a skip. The flag is cleared afterwards so it does not carry into the next
              // step.
              if (string.IsNullOrEmpty(actionFinished) == false)
              {
                Goto(Instructions, actionFinished, ref i, ref findLabel);
              }
            }
            else
            {
              if(string.IsNullOrEmpty(actionSkipped) == false)
              {
                Goto(Instructions, actionSkipped, ref i, ref findLabel);
              }
            }

            _data.SetSkipAction(false);
            ++i;
            continue;
          }
          else if (instruction is InstructionStopWatch)
          {
            string variable = (instruction as InstructionStopWatch).Variable;
            variable = ReplaceVariableKeyByVariableValue(variable, false);
            try
            {
              DateTime startpoint = DateTime.Now;
              // The first use of a stopwatch name records the start and stores 0. Every later use
              // stores the seconds since that first use as text in the current culture, for
              // example "2.5" where the decimal separator is a point.
              if (_stopWatches.ContainsKey(variable) == false)
              {
                _stopWatches.Add(variable, startpoint);
              }
              TimeSpan time = startpoint - _stopWatches[variable];
              UpdateVariableMap(variable, time.TotalSeconds.ToString());
            }
            catch (Exception)
            {
              InstructionBase.ShowError("Invalid variable: " + variable, "Error in command stopwatch");
            }
            if (IsTraceEnabled(TraceE.Common) == true && progress != null)
            {
              progress.Report(new VMMiniTerm.ReportInfoBase("Stopwatch " + variable + Environment.NewLine));
            }
            ++i;
            continue;
          }
          else if (instruction is InstructionGeckoCreateNewLogFolder)
          {
            try
            {
              // Refreshes the logger's start time and setup, then stores the new log path in
              // LOGPATH. Without a Gecko instance the null reference lands in the catch and shows
              // the not-supported message.
              GeckoMiniTerm.GeckoSettings.UpdateStartupDateTime();
              GeckoMiniTerm.Controller.DataLoggerSetup();
              UpdateVariableMap("LOGPATH", GeckoMiniTerm.Controller.GetLogPath());
            }
            catch (Exception)
            {
              InstructionBase.ShowError("Command not supported by ScriptNRun. Make sure script is started by Gecko-MiniTerm!" + Environment.NewLine + "Value(s)", InstructionGeckoCreateNewLogFolder.COMMAND + ": Error(s)");
            }
            ++i;
            continue;
          }
          else if (instruction is InstructionGeckoUpdateLogFolder)
          {
            try
            {
              UpdateVariableMap("LOGPATH", GeckoMiniTerm.Controller.GetLogPath());
            }
            catch (Exception)
            {
              InstructionBase.ShowError("Command not supported by ScriptNRun. Make sure script is started by Gecko-MiniTerm!" + Environment.NewLine + "Value(s)", InstructionGeckoCreateNewLogFolder.COMMAND + ": Error(s)");
            }
            ++i;
            continue;
          }
          else if (instruction is InstructionGoto)
          {
            string gotoLabel = (instruction as InstructionGoto).Label;
            // The index moves past the goto first, so a missing label just continues with the next
            // instruction. A found label puts the index on the label, which the next step passes
            // over.
            ++i;
            Goto(Instructions, gotoLabel, ref i, ref findLabel);
            continue;
          }
          else if (instruction is InstructionLabel)
          {
            // Labels, comments and include lines do nothing at run time; ReadFile has already
            // expanded the includes.
            ++i;
            continue;
          }
          else if (instruction is InstructionComment)
          {
            ++i;
            continue;
          }
          else if (instruction is InstructionInclude)
          {
            ++i;
            continue;
          }
          else if (instruction is InstructionAddToReport)
          {
            InstructionAddToReport instr = instruction as InstructionAddToReport;
            instr.ResolveVariables(this, progress);
            bool debug = false;
            Boolean.TryParse(GetVariable(_groupApplication, _variableTrace).Params.GetValue(SetVariableE.Value), out debug);

            try
            {
              string replaceString;
              string replaceValue;
              // The logger returns ';'-separated variable names and values, and each name gets the
              // value at the same position. If there are fewer values than names, the index error
              // lands in the catch after the earlier pairs have been stored.
              GeckoMiniTerm.Controller.DataLoggerAddToReport(instr.Comment, true, out replaceString, out replaceValue);
              string[] strings = replaceString.Split(';');
              string[] values = replaceValue.Split(';');
              for (int index = 0; index < strings.Length; index++)
              {
                UpdateVariableMap(strings[index], values[index]);
              }
            }
            catch (Exception)
            {
              InstructionBase.ShowError("Command not supported by ScriptNRun. Make sure script is started by Gecko-MiniTerm!" + Environment.NewLine + "Value(s)" + Environment.NewLine + instr.ToParameterOutput(true), instr.InstructionName + ": Error(s)");
            }
            ++i;
            continue;
          }
          else if (instruction is InstructionParameter)
          {
            InstructionParameter.ParameterE parameter = (instruction as InstructionParameter).Parameter;
            // Parsed outside the step's try, so a non-numeric value reaches the outer catch and
            // ends the run.
            int value = Int32.Parse((instruction as InstructionParameter).Value);
            string error = "";
            try
            {
              if (progress != null)
              {
                progress.Report(new VMMiniTerm.ReportInfoBase("Change parameter \"" + parameter.ToString() + "\" to value \"" + value.ToString() + "\" " + Environment.NewLine));
              }

              switch (parameter)
              {
                case InstructionParameter.ParameterE.Size:
                  GeckoMiniTerm.GeckoSettings.CommonSize = value;
                  break;
                case InstructionParameter.ParameterE.WriteToLogInS:
                  GeckoMiniTerm.GeckoSettings.CommonWriteToLogInS = value;
                  break;
                case InstructionParameter.ParameterE.WriteToReportInS:
                  GeckoMiniTerm.GeckoSettings.CommonWriteToReportInS = value;
                  break;
                case InstructionParameter.ParameterE.ReadFromInstrumentInS:
                  GeckoMiniTerm.GeckoSettings.CommonReadFromInstrumentInS = value;
                  break;
                case InstructionParameter.ParameterE.ReadTimeLimitInS:
                  GeckoMiniTerm.GeckoSettings.CommonReadTimeLimitInS = value;
                  break;
                default:
                  error = "Parameter error: Parameter '" + parameter.ToString() + "' not supported'" + Environment.NewLine;
                  break;
              }
              // The settings are saved and applied only when the parameter was recognized.
              if (string.IsNullOrEmpty(error) == true)
              {
                GeckoMiniTerm.GeckoSettings.Serialize();
                GeckoMiniTerm.Controller.SettingsChanged(null, ScriptNRunLib.Gecko4ScriptNRun.Reason.Apply);
              }
            }
            catch (Exception)
            {
              error = "Parameter error: Parameter '" + parameter.ToString() + "' / Value '" + value.ToString() + "'" + Environment.NewLine;
            }

            // A parameter error ends the run with false only when a progress sink exists. Without
            // one, the error is dropped and the run goes on.
            if (progress != null && string.IsNullOrEmpty(error) == false)
            {
              if(progress != null)
              {
                progress.Report(new VMMiniTerm.ReportInfoBase(error));
              }
              result = false;
              break;
            }
            ++i;
            continue;
          }
          else if (instruction is InstructionRS232)
          {
            InstructionRS232 instr = instruction as InstructionRS232;
            instr.ResolveVariables(this, progress);
            Script.ResultE result1 = Script.ResultE.FAILED;
            // Aliases are compared case-sensitively here, unlike in GetSerialPort. A taken alias,
            // serial or TCP, shows an error, stores FAILED and ends the run with false.
            if (_serialPorts.ContainsKey(instr.Alias) == true)
            {
              InstructionBase.ShowError("Serialport with alias " + instr.Alias + " exists already", "Error in command rs232");
              UpdateVariableMap(instr.Variable, result1.ToString());
              if (string.IsNullOrEmpty(instr.ActionFalse) == false)
              {
                Goto(Instructions, instr.ActionFalse, ref i, ref findLabel);
              }
              result = false;
              break;
            }
            try
            {
              // The port is built from the instruction's resolved fields. Baud rate, data bits and
              // timeouts must be whole numbers, and stop bits, when given, must be a StopBits name
              // or number in any letter case. Any parse failure lands in the catch, and the
              // variable gets FAILED.
              LockableSerialPort port = new LockableSerialPort(instr.ComPort, 0, 1500, 1500);
              port.BaudRate = Int32.Parse(instr.BaudRate);
              port.DataBits = Int32.Parse(instr.DataBits);
              if (string.IsNullOrEmpty(instr.StopBits) == false)
              {
                port.StopBits = (System.IO.Ports.StopBits)Enum.Parse(typeof(System.IO.Ports.StopBits), instr.StopBits, true);
              }
              port.ReadTimeout = Int32.Parse(instr.ReadTimeout);
              port.WriteTimeout = Int32.Parse(instr.WriteTimeout);
              // Only a port that opened is registered, so a failed open leaves the alias free for
              // a later attempt.
              if (port.Open(_owner) == true)
              {
                _serialPorts.Add(instr.Alias, port);
                if (IsTraceEnabled() == true && progress != null)
                {
                  // With tracing on, the port name and baud rate are echoed as written after
                  // substitution.
                  progress.Report(new VMMiniTerm.ReportInfoBase(instr.ComPort + ": " + instr.BaudRate + Environment.NewLine));
                }
                result1 = Script.ResultE.SUCCESS;
              }
              else if (progress != null)
              {
                progress.Report(new VMMiniTerm.ReportInfoBase("Could not open rs232: " + instr.ComPort));
              }
            }
            catch (Exception ex)
            {
              if (progress != null)
              {
                progress.Report(new VMMiniTerm.ReportInfoBase("Could not open rs232: " + instr.ComPort + Environment.NewLine + ex.Message));
              }
            }
            // The variable receives the ResultE name, "SUCCESS" or "FAILED", and the matching
            // action jumps.
            UpdateVariableMap(instr.Variable, result1.ToString());
            if (result1 == Script.ResultE.SUCCESS && string.IsNullOrEmpty(instr.ActionTrue) == false)
            {
              Goto(Instructions, instr.ActionTrue, ref i, ref findLabel);
            }
            if (result1 == Script.ResultE.FAILED && string.IsNullOrEmpty(instr.ActionFalse) == false)
            {
              Goto(Instructions, instr.ActionFalse, ref i, ref findLabel);
            }
            ++i;
            continue;
          }
          else if (instruction is InstructionTCP)
          {
            InstructionTCP instr = instruction as InstructionTCP;
            instr.ResolveVariables(this, progress);
            Script.ResultE result1 = Script.ResultE.FAILED;
            // Same alias table as the serial ports, so a TCP alias cannot reuse an RS232 alias.
            if (_serialPorts.ContainsKey(instr.Alias) == true)
            {
              InstructionBase.ShowError("TCP with alias " + instr.Alias + " exists already", "Error in command TCP");
              UpdateVariableMap(instr.Variable, result1.ToString());
              if (string.IsNullOrEmpty(instr.ActionFalse) == false)
              {
                Goto(Instructions, instr.ActionFalse, ref i, ref findLabel);
              }
              result = false;
              break;
            }
            try
            {
              TcpClient tcp = new TcpClient();
              int port = Int32.Parse(instr.Port);
              // Only a client whose ConnectSync reports success is registered. On false, the
              // variable gets FAILED without a message.
              if (tcp.ConnectSync(instr.IP, port, 500) == true)
              {
                _serialPorts.Add(instr.Alias, tcp);
                if (IsTraceEnabled() == true && progress != null)
                {
                  progress.Report(new VMMiniTerm.ReportInfoBase(instr.IP + ": " + instr.Port + Environment.NewLine));
                }
                result1 = Script.ResultE.SUCCESS;
              }
            }
            catch (Exception ex)
            {
              if (progress != null)
              {
                progress.Report(new VMMiniTerm.ReportInfoBase("Could not write to rs232: " + instr.IP + Environment.NewLine + ex.Message));
              }
            }
            UpdateVariableMap(instr.Variable, result1.ToString());
            if (result1 == Script.ResultE.SUCCESS && string.IsNullOrEmpty(instr.ActionTrue) == false)
            {
              Goto(Instructions, instr.ActionTrue, ref i, ref findLabel);
            }
            if (result1 == Script.ResultE.FAILED && string.IsNullOrEmpty(instr.ActionFalse) == false)
            {
              Goto(Instructions, instr.ActionFalse, ref i, ref findLabel);
            }
            ++i;
            continue;
          }
          else if (instruction is InstructionSend)
          {
            InstructionSend instr = instruction as InstructionSend;
            instr.ResolveVariables(this, progress);
            // Escape sequences in the data become characters after substitution, so "\r\n" written
            // in the script is sent as carriage return and line feed.
            instr.Data = ReplaceEscapeCharacters(instr.Data);
            // A missing alias ends the run with false. This step has no fallback to the owner's
            // connection, unlike the write-and-read step.
            if (_serialPorts.ContainsKey(instr.Alias) == false)
            {
              if (progress != null)
              {
                progress.Report(new VMMiniTerm.ReportInfoBase("Interface with alias " + instr.Alias + " does not exist"));
              }
              result = false;
              break;
            }

            try
            {
              ICommunication port = _serialPorts[instr.Alias];
              // Send errors, including a failed lock, are reported to progress, and the run goes
              // on.
              port.Lock(_owner);
              port.Send(instr.Data);
              port.Unlock(_owner);
            }
            catch (Exception)
            {
              if (progress != null)
              {
                progress.Report(new VMMiniTerm.ReportInfoBase("Invalid value(s)" + Environment.NewLine + instr.ToParameterOutput(true)));
              }
            }
            ++i;
            continue;
          }
          else if (instruction is InstructionWriteAndRead)
          {
            InstructionWriteAndRead instr = instruction as InstructionWriteAndRead;
            instr.ResolveVariables(this, progress);
            // The data and both terminators are unescaped so they can hold control characters. The
            // count and timeout fields are unescaped too before they are parsed.
            instr.Data = ReplaceEscapeCharacters(instr.Data);
            instr.TxTermination = ReplaceEscapeCharacters(instr.TxTermination);
            instr.RxTermination = ReplaceEscapeCharacters(instr.RxTermination);
            instr.RxNumOfChars = ReplaceEscapeCharacters(instr.RxNumOfChars);
            instr.RxTimeoutInMs = ReplaceEscapeCharacters(instr.RxTimeoutInMs);
            // A missing or non-numeric OUTPUT_MaxStringLength parses to 0, which leaves replies
            // whole.
            Int32.TryParse(GetVariable(_groupApplication, _variableOutputMaxStringLength).Params.GetValue(SetVariableE.Value), out int outputMaxStringLength);

            // The run ends with false only when the alias is unknown and the owner has no
            // connection either. Otherwise the owner's connection serves as the fallback.
            if (_serialPorts.ContainsKey(instr.Alias) == false && _data.GetOwnerVM().Comm == null)
            {
              if (progress != null)
              {
                progress.Report(new VMMiniTerm.ReportInfoBase("Interface with alias " + instr.Alias + " does not exist"));
              }
              result = false;
              break;
            }

            try
            {
              // TryParse writes 0 on failure, replacing the -1. An empty count therefore selects
              // the terminator read, and an empty timeout selects the 1000 ms default below.
              int rxNumOfChars = -1;
              Int32.TryParse(instr.RxNumOfChars, out rxNumOfChars);
              int rxTimeoutInMs = -1;
              Int32.TryParse(instr.RxTimeoutInMs, out rxTimeoutInMs);
              ICommunication port = null;
              bool isAlreadyConnected = true;
              // A registered alias is used as it is. The owner's connection is connected for this
              // one exchange and disconnected afterwards, both while locked.
              if (_serialPorts.ContainsKey(instr.Alias) == true)
              {
                port = _serialPorts[instr.Alias];
              }
              else
              {
                port = _data.GetOwnerVM().Comm;
                isAlreadyConnected = false;
              }
              port.Lock(_owner);
              if (isAlreadyConnected == false)
              {
                port.Connect();
              }
              string value = "";
              try
              {
                // A positive count reads that many characters; otherwise the reply is read up to
                // the receive terminator. A timeout of 0 or less is replaced by 1000 ms.
                if (rxNumOfChars > 0)
                {
                  value = port.WriteAndRead(instr.Data, rxNumOfChars, rxTimeoutInMs > 0 ? rxTimeoutInMs : 1000);
                }
                else
                {
                  value = port.WriteAndRead(instr.Data, instr.TxTermination, instr.RxTermination, 3, rxTimeoutInMs > 0 ? rxTimeoutInMs : 1000);
                }
                // Example: with a limit of 5, the reply "ABCDEFG" is stored as "ABCDE...".
                if (value != null && outputMaxStringLength > 0 && value.Length > outputMaxStringLength)
                {
                  value = value.Substring(0, outputMaxStringLength) + "...";
                }
                UpdateVariableMap(instr.Variable, value);
              }
              catch
              {
              }
              // A failed exchange is ignored and leaves the variable unchanged; the disconnect and
              // unlock still run.
              if (isAlreadyConnected == false)
              {
                port.Disconnect();
              }
              port.Unlock(_owner);
            }
            catch (Exception ex)
            {
              if (progress != null)
              {
                progress.Report(new VMMiniTerm.ReportInfoBase("Invalid value(s)" + Environment.NewLine + instr.ToParameterOutput(true) + Environment.NewLine + "Exception:" + Environment.NewLine + ex.Message));
              }
            }
            ++i;
            continue;
          }
          else if (instruction is InstructionRegexFind)
          {
            InstructionRegexFind instr = instruction as InstructionRegexFind;
            instr.ResolveVariables(this, progress);
            try
            {
              int num = 0;
              string value = "";
              int matchNumber;
              int groupNumber;
              // Both numbers must parse; otherwise "" and 0 are stored. The match number counts
              // from 1 and is raised to 1 when lower, and the group number is raised to 0. Asking
              // for group 0 returns the first capture group when the pattern has one, and the full
              // match only when it has none.
              if (Int32.TryParse(instr.MatchNumber, out matchNumber) &&
                  Int32.TryParse(instr.GroupNumber, out groupNumber))
              {
                if (matchNumber < 1)
                {
                  matchNumber = 1;
                }
                if (groupNumber < 0)
                {
                  groupNumber = 0;
                }
                bool fullMatchBeforeGroupZero = true;
                // Example: pattern "(\d)(\w)" on "1a 2b" gives two matches of three groups each.
                // Match 2, group 0 returns "2", because group 1 takes priority. The stored count
                // is 6, counting full matches and groups alike.
                RegexMatches matches = new RegexMatches(instr.Pattern, instr.Text);
                if (matches.HasMatch(matchNumber, groupNumber) == true)
                {
                  value = matches.GetMatch(matchNumber, groupNumber, fullMatchBeforeGroupZero);
                }
                num = matches.GetCount(RegexMatches.CountModeE.All);
              }
              UpdateVariableMap(instr.Variable, value);
              UpdateVariableMap(instr.Matches, num.ToString());
            }
            catch (Exception)
            {
              if (progress != null)
              {
                progress.Report(new VMMiniTerm.ReportInfoBase("Invalid value(s)" + Environment.NewLine + instr.ToParameterOutput(true)));
              }
            }
            ++i;
            continue;
          }
          else if (instruction is InstructionRegexReplace)
          {
            InstructionRegexReplace instr = instruction as InstructionRegexReplace;
            instr.ResolveVariables(this, progress);
            try
            {
              int num = 0;
              string value = "";
              // Replaces every match. Example: pattern "a" with replacement "o" turns "banana"
              // into "bonono" and stores 3, counting full matches only.
              Regex regex = new Regex(instr.Pattern);
              value = regex.Replace(instr.Text, instr.Replacement);
              RegexMatches matches = new RegexMatches(instr.Pattern, instr.Text);
              num = matches.GetCount(RegexMatches.CountModeE.FullMatch);
              UpdateVariableMap(instr.Variable, value);
              UpdateVariableMap(instr.Matches, num.ToString());
            }
            catch (Exception)
            {
              if (progress != null)
              {
                progress.Report(new VMMiniTerm.ReportInfoBase("Invalid value(s)" + Environment.NewLine + instr.ToParameterOutput(true)));
              }
            }
            ++i;
            continue;
          }
          else if (instruction is InstructionCommand)
          {
            InstructionCommand instr = instruction as InstructionCommand;

            // Example prefix: with 120 counted instructions, the fifth command gets fill 3 − 1 =
            // 2, so PadLeft gives " 5" and the prefix is "[ 5/120]".
            ++instructionCounter;
            int fill = (int)Math.Floor(Math.Log10(instructionCounterMax) + 1) - (int)Math.Floor(Math.Log10(instructionCounter) + 1);
            string prefix = "[?/?]";
            if (findLabel == false)
            {
              prefix = "[" + instructionCounter.ToString().PadLeft(fill, ' ') + "/" + instructionCounterMax.ToString() + "]";
            }

            bool bContinue = false;
            int rxDelay = 10;
            string variable = null;
            string validation = null;
            string validationLessThan = null;
            string validationLessThanOrEqual = null;
            string validationEqual = null;
            string validationGreaterThanOrEqual = null;
            string validationGreaterThan = null;
            // Option keys are matched without letter case, and only non-empty values count.
            // "continue" must be a whole number, where non-zero means go on after a failed
            // validation. "txrxwaitms" replaces the default of 10 passed to WriteToCOM. A
            // non-numeric value for either throws and ends the run through the outer catch.
            if (instr.Options != null)
            {
              InstructionCommand.Option option;
              option = instr.Options.FirstOrDefault(o => o.Key.ToLower().CompareTo("continue") == 0);
              if (option != null && string.IsNullOrEmpty(option.Value) == false)
              {
                bContinue = (Int32.Parse(option.Value) != 0);
              }
              option = instr.Options.FirstOrDefault(o => o.Key.ToLower().CompareTo("txrxwaitms") == 0);
              if (option != null && string.IsNullOrEmpty(option.Value) == false)
              {
                rxDelay = Int32.Parse(option.Value);
              }
              option = instr.Options.FirstOrDefault(o => o.Key.ToLower().CompareTo("variable") == 0);
              if (option != null && string.IsNullOrEmpty(option.Value) == false)
              {
                variable = option.Value;
              }
              option = instr.Options.FirstOrDefault(o => o.Key.ToLower().CompareTo("validation<") == 0);
              if (option != null && string.IsNullOrEmpty(option.Value) == false)
              {
                validationLessThan = option.Value;
              }
              option = instr.Options.FirstOrDefault(o => o.Key.ToLower().CompareTo("validation<=") == 0);
              if (option != null && string.IsNullOrEmpty(option.Value) == false)
              {
                validationLessThanOrEqual = option.Value;
              }
              // "validation" without an operator compares the reply as text, case-sensitively. The
              // operator forms compare numbers.
              option = instr.Options.FirstOrDefault(o => o.Key.ToLower().CompareTo("validation") == 0);
              if (option != null && string.IsNullOrEmpty(option.Value) == false)
              {
                validation = option.Value;
              }
              option = instr.Options.FirstOrDefault(o => o.Key.ToLower().CompareTo("validation=") == 0);
              if (option != null && string.IsNullOrEmpty(option.Value) == false)
              {
                validationEqual = option.Value;
              }
              option = instr.Options.FirstOrDefault(o => o.Key.ToLower().CompareTo("validation>=") == 0);
              if (option != null && string.IsNullOrEmpty(option.Value) == false)
              {
                validationGreaterThanOrEqual = option.Value;
              }
              option = instr.Options.FirstOrDefault(o => o.Key.ToLower().CompareTo("validation>") == 0);
              if (option != null && string.IsNullOrEmpty(option.Value) == false)
              {
                validationGreaterThan = option.Value;
              }
            }

            string response = "";
            // The command is resolved at run time, so variables set by earlier steps are sent with
            // their current values. WriteToCOM returns the display row and passes the instrument's
            // reply back through response.
            string command = ReplaceVariableKeyByVariableValue(instr.Command, false);
            //If it is ASCII protocol script contains special character \r as command start (e.g. ss! = :ss!\r), this character will not be sent to instrument
            string row = _data.WriteToCOM(command, false, false, ref response, prefix, rxDelay);

            //Write variable
            if (string.IsNullOrEmpty(variable) == false)
            {
              // The reply is stored before validation, so the variable keeps a failing value too.
              UpdateVariableMap(variable, response);
            }

            //Validate instrument response
            double valueResponse;
            // The checks run in a fixed order: <, <=, text, =, >=, >. A numeric check applies only
            // when both the limit and the reply parse as numbers in the current culture; otherwise
            // it is skipped and counts as passed. The first failing check reports the row with its
            // reason. Then it either moves to the next instruction, when continue is set, or ends
            // the run with false. Example: a validation<= limit of 5 fails for reply "7.2" and
            // passes for "abc".
            double valueValidation;
            if (validationLessThan != null && double.TryParse(validationLessThan, out valueValidation) && double.TryParse(response, out valueResponse) && valueResponse >= valueValidation)
            {
              if (progress != null)
              {
                string msg = row;
                msg += "Validation error: '" + response + "' (response) is not less '" + validationLessThan + "' (validation)" + Environment.NewLine;
                if (progress != null)
                {
                  progress.Report(new VMMiniTerm.ReportInfoBase(msg));
                }
              }
              if (bContinue == true)
              {
                ++i;
                continue;
              }
              result = false;
              break;
            }

            if (validationLessThanOrEqual != null && double.TryParse(validationLessThanOrEqual, out valueValidation) && double.TryParse(response, out valueResponse) && valueResponse > valueValidation)
            {
              if (progress != null)
              {
                string msg = row;
                msg += "Validation error: '" + response + "' (response) is not less or equal '" + validationLessThanOrEqual + "' (validation)" + Environment.NewLine;
                if (progress != null)
                {
                  progress.Report(new VMMiniTerm.ReportInfoBase(msg));
                }
              }
              if (bContinue == true)
              {
                ++i;
                continue;
              }
              result = false;
              break;
            }

            if (validation != null && validation.CompareTo(response) != 0)
            {
              if (progress != null)
              {
                string msg = row;
                msg += "Validation error: '" + response + "' (response) is not equal '" + validation + "' (validation)" + Environment.NewLine;
                if (progress != null)
                {
                  progress.Report(new VMMiniTerm.ReportInfoBase(msg));
                }
              }
              if (bContinue == true)
              {
                ++i;
                continue;
              }
              result = false;
              break;
            }

            if (validationEqual != null && double.TryParse(validationEqual, out valueValidation) && double.TryParse(response, out valueResponse) && valueResponse != valueValidation)
            {
              if (progress != null)
              {
                string msg = row;
                msg += "Validation error: '" + response + "' (response) is not equal '" + validationEqual + "' (validation)" + Environment.NewLine;
                if (progress != null)
                {
                  progress.Report(new VMMiniTerm.ReportInfoBase(msg));
                }
              }
              if (bContinue == true)
              {
                ++i;
                continue;
              }
              result = false;
              break;
            }

            if (validationGreaterThanOrEqual != null && double.TryParse(validationGreaterThanOrEqual, out valueValidation) && double.TryParse(response, out valueResponse) && valueResponse < valueValidation)
            {
              if (progress != null)
              {
                string msg = row;
                msg += "Validation error: '" + response + "' (response) is not greater or equal '" + validationGreaterThanOrEqual + "' (validation)" + Environment.NewLine;
                if (progress != null)
                {
                  progress.Report(new VMMiniTerm.ReportInfoBase(msg));
                }
              }
              if (bContinue == true)
              {
                ++i;
                continue;
              }
              result = false;
              break;
            }

            if (validationGreaterThan != null && double.TryParse(validationGreaterThan, out valueValidation) && double.TryParse(response, out valueResponse) && valueResponse <= valueValidation)
            {
              string msg = row;
              msg += "Validation error: '" + response + "' (response) is not greater '" + validationGreaterThan + "' (validation)" + Environment.NewLine;
              if (progress != null)
              {
                progress.Report(new VMMiniTerm.ReportInfoBase(msg));
              }
              if (bContinue == true)
              {
                ++i;
                continue;
              }
              result = false;
              break;
            }

            // A passing command's row goes to progress as the step's output.
            if (progress != null)
            {
              progress.Report(new VMMiniTerm.ReportInfoBase(row));
            }
            // Only a command that passed every check waits the delay between commands. A failure
            // with continue set moves on without it.
            System.Threading.Thread.Sleep(_data.GetDelayBetweenCommandsInMs());
          }
          else if (instruction is InstructionCalculate)
          {
            InstructionCalculate instr = instruction as InstructionCalculate;
            instr.ResolveVariables(this, progress);
            Boolean.TryParse(GetVariable(_groupApplication, _variableTrace).Params.GetValue(SetVariableE.Value), out bool debug);

            Argument variable = instr.Variable;
            string report = "";
            try
            {
              // Expressions containing round( or absolute( in any letter case take the function
              // path. The patterns below are case-sensitive, so only the upper-case forms
              // ROUND(x,n,Dec), ROUND(x,n,SigDig) and ABSOLUTE(x) produce a value; other spellings
              // leave the variable unchanged.
              if (instr.Expression.Solved.ToLower().Contains("round(") || instr.Expression.Solved.ToLower().Contains("absolute("))
              {
                Dictionary<InstructionCalculate.ModeE,string> mode = new Dictionary<InstructionCalculate.ModeE, string>();
                // The argument part is greedy up to the last comma before the digit count, and it
                // is resolved again before parsing. Example, with a point as decimal separator:
                // ROUND([A],2,Dec) with A = 3.14159 stores "3.14". Math.Round rounds halves to
                // even, so 2.5 with 0 decimals gives "2".
                mode.Add(InstructionCalculate.ModeE.RoundDecimal, @"ROUND\((?<variable>.*),(?<value>\d*),Dec\)");
                mode.Add(InstructionCalculate.ModeE.RoundSigDig, @"ROUND\((?<variable>.*),(?<value>\d*),SigDig\)");
                mode.Add(InstructionCalculate.ModeE.Absolute, @"ABSOLUTE\((?<variable>.*)\)");

                foreach(KeyValuePair<InstructionCalculate.ModeE,string> selection in mode)
                {
                  Regex pattern = new Regex(selection.Value);
                  Match result1 = pattern.Match(instr.Expression.Solved);
                  if(result1.Success == true)
                  {
                    string value = string.Empty;

                    switch (selection.Key)
                    {
                      case InstructionCalculate.ModeE.RoundDecimal:
                        {
                          string buffer = result1.Groups[1].Value;
                          string buffer1 = ReplaceVariableKeyByVariableValue(buffer, false);
                          int round_num = Int32.Parse(result1.Groups[2].Value);
                          value = Math.Round(double.Parse(buffer1), round_num).ToString();
                          UpdateVariableMap(variable.Solved, value);
                        }
                        break;

                      case InstructionCalculate.ModeE.RoundSigDig:
                        {
                          string buffer = result1.Groups[1].Value;
                          string buffer1 = ReplaceVariableKeyByVariableValue(buffer, false);
                          int round_num = Int32.Parse(result1.Groups[2].Value);
                          value = DRASATIX.WPF.Tools.Mathematics.Mathematics.FormatDouble(double.Parse(buffer1), round_num).ToString();
                          UpdateVariableMap(variable.Solved, value);
                        }
                        break;

                      case InstructionCalculate.ModeE.Absolute:
                        {
                          string buffer = result1.Groups[1].Value;
                          value = Math.Abs(double.Parse(ReplaceVariableKeyByVariableValue(buffer, false))).ToString();
                          UpdateVariableMap(variable.Solved, value);
                        }
                        break;

                      default: break;
                    }
                  }
                }
              }
              else
              {
                // Other expressions are evaluated by DataTable.Compute, which handles arithmetic,
                // comparisons and its own functions. For example, "2*(3+4)" stores "14".
                DataTable dataTable = new DataTable();
                System.Object computed = dataTable.Compute(instr.Expression.Solved, string.Empty);

                if (string.IsNullOrEmpty(variable.Solved) == false)
                {
                  UpdateVariableMap(variable.Solved, computed.ToString());
                }
                else
                {
                  UpdateVariableMap(variable.Solved, string.IsNullOrEmpty(instr.DefaultResult.Solved) ? instr.Expression.Solved : instr.DefaultResult.Solved);
                }
              }
            }
            catch (Exception)
            {
              // A failing expression stores the default result, or the expression text itself when
              // no default is given. Example: "2+" without a default stores "2+".
              UpdateVariableMap(variable.Solved, string.IsNullOrEmpty(instr.DefaultResult.Solved) ? instr.Expression.Solved : instr.DefaultResult.Solved);
            }

            if (progress != null && string.IsNullOrEmpty(report) == false)
            {
              if (progress != null)
              {
                progress.Report(new VMMiniTerm.ReportInfoBase(report));
              }
              result = false;
              break;
            }
            ++i;
            continue;
          }
          else if (instruction is InstructionPolynomialFit)
          {
            InstructionPolynomialFit instr = instruction as InstructionPolynomialFit;
            string csvFilePath = ReplaceVariableKeyByVariableValue(instr.CsvFilePath, false);
            string xColumn = ReplaceVariableKeyByVariableValue(instr.XColumn, false);
            string yColumn = ReplaceVariableKeyByVariableValue(instr.YColumn, false);
            string delimiter = ReplaceVariableKeyByVariableValue(instr.Delimiter, false);
            string polyOrder = ReplaceVariableKeyByVariableValue(instr.PolyOrder, false);
            string variable = ReplaceVariableKeyByVariableValue(instr.Variable, false);
            string report = "";

            try
            {
              // Reads the two named columns from the CSV, splitting on the first character of the
              // delimiter, so an empty delimiter throws. The variable field is a ';'-separated
              // list of names. Each name is first set to "NotDefined"; then the first gets r² and
              // the rest get the coefficients in the order Polyfit returns them. There must be at
              // least one more name than coefficients; otherwise an error box is shown and the
              // names stay "NotDefined". Any exception also leaves every name at "NotDefined".
              CSV csv = new CSV();
              List<string> columnNames = new List<string>();
              columnNames.Add(xColumn);
              columnNames.Add(yColumn);
              csv.ReadCSV(csvFilePath, delimiter[0], columnNames);
              var column0 = csv.Columns.ElementAt(0);
              double[] x = CSV.ToDoubleArray(column0.Value);
              var column1 = csv.Columns.ElementAt(1);
              double[] y = CSV.ToDoubleArray(column1.Value);

              // get the polynomial coefficients
              double[] p = Fit.Polyfit(x, y, Int32.Parse(polyOrder), out double r2);

              string[] splitted = variable.Split(';');
              foreach(string split in splitted)
              {
                UpdateVariableMap(split, "NotDefined");
              }
              // Example: three coefficients need four names, such as "R2;C0;C1;C2".
              if (splitted.Count() - 1 < p.Count())
              {
                InstructionBase.ShowError("Polyorder " + polyOrder + " needs the same amout of variables to write", "PolynomialFit: Error");
              }
              else
              {
                string formatend = DRASATIX.WPF.Tools.Mathematics.Mathematics.FormatDouble(r2, 8).ToString();
                UpdateVariableMap(splitted[0], formatend);
                int count = 1;
                foreach (var n in p)
                {
                  formatend = DRASATIX.WPF.Tools.Mathematics.Mathematics.FormatDouble(n, 8).ToString();
                  UpdateVariableMap(splitted[count], formatend);
                  ++count;
                }
              }
            }
            catch (Exception)
            {
              string[] splitted = variable.Split(';');
              foreach (string split in splitted)
              {
                UpdateVariableMap(split, "NotDefined");
              }
            }

            if (progress != null && string.IsNullOrEmpty(report) == false)
            {
              if (progress != null)
              {
                progress.Report(new VMMiniTerm.ReportInfoBase(report));
              }
              result = false;
              break;
            }
            ++i;
            continue;
          }
          else if (instruction is InstructionSetVariable)
          {
            InstructionSetVariable variable = instruction as InstructionSetVariable;
            // The instruction's own line is parsed again on each execution. When that succeeds,
            // the object put into the map is a fresh one, and a preset applied to it below does
            // not change the parsed instruction in the list.
            if(variable != null && InstructionSetVariable.IsCommand(this, variable.Line, variable.LineNr, out variable, "{", ":", "}") == true)
            {
              variable = variable;
            }
            // A non-empty preset is parsed as a generic option list, and its values override the
            // variable's own parameters.
            string preset = ReplaceVariableKeyByVariableValue(variable.Params.GetValue(SetVariableE.Preset), false);
            if (string.IsNullOrEmpty(preset) == false)
            {
              string openMark = "{";
              string optionSeparator = ":";
              string closeMark = "}";
              string tag;
              Dictionary<SetVariableE, string> membersAndValues;
              if (InstructionBase.IsGeneric<SetVariableE>(this, preset, -1, "", out tag, out membersAndValues, openMark, optionSeparator, closeMark))
              {
                variable.Initialize(membersAndValues); 
              }
            }
            // Values are stored unresolved unless const is "true". A normal variable keeps its
            // "[X]" references and is resolved again at each use, while a const variable is frozen
            // to the value resolved now. Example: with B = "[A]+1" and A later changed from 1 to
            // 2, the next [B] gives "2+1"; as const it keeps "1+1".
            string actValue = ReplaceVariableKeyByVariableValue(variable.Params.GetValue(SetVariableE.Value), false);
            string constValue = ReplaceVariableKeyByVariableValue(variable.Params.GetValue(SetVariableE.Const), false);
            if (IsTrue(constValue) == true)
            {
              variable.Params.SetValue(SetVariableE.Value, actValue);
            }
            string name = ReplaceVariableKeyByVariableValue(variable.Params.GetValue(SetVariableE.Name), false);
            string report = "";
            // The self-reference check uses the raw name and value, and a refused variable is not
            // stored. The variable goes into the map under its resolved name. LoadVariableMap then
            // replaces its value with a persisted one when the variable has a persistency file.
            if (HasDeadLoop(variable.Params.GetValue(SetVariableE.Name), variable.Params.GetValue(SetVariableE.Value)) == false)
            {
              ExtendedVariableMap[name] = variable;
              LoadVariableMap(variable);
            }
            if (progress != null && string.IsNullOrEmpty(report) == false)
            {
              if (progress != null)
              {
                progress.Report(new VMMiniTerm.ReportInfoBase(report));
              }
              result = false;
              break;
            }
            ++i;
            continue;
          }
          else if (instruction is InstructionUserInput)
          {
            InstructionUserInput instr = instruction as InstructionUserInput;
            string title = ReplaceVariableKeyByVariableValue(instr.Title, false);
            string group = ReplaceVariableKeyByVariableValue(instr.Group, false);
            string showCollapseExpand = ReplaceVariableKeyByVariableValue(instr.ShowCollapseExpand, false);
            string showUnSelect = ReplaceVariableKeyByVariableValue(instr.ShowUnselectSelectAll, false);
            string variable = ReplaceVariableKeyByVariableValue(instr.Variable, false);
            string actionCancel = ReplaceVariableKeyByVariableValue(instr.ActionCancel, false);
            string actionOk = ReplaceVariableKeyByVariableValue(instr.ActionOK, false);
            string report = "";
            // The dialog is shown by a method of its own, so the script also runs where WPF is absent.
            string dialogResult = ShowUserInput(title, group, IsTrue(showCollapseExpand), IsTrue(showUnSelect));
            // The dialog's result name is stored in the variable, when one is named, whichever
            // button was used.
            if (string.IsNullOrEmpty(variable) == false)
            {
              UpdateVariableMap(variable, dialogResult);
            }

            if (progress != null && string.IsNullOrEmpty(report) == false)
            {
              if (progress != null)
              {
                progress.Report(new VMMiniTerm.ReportInfoBase(report));
              }
              result = false;
              break;
            }
            else if (dialogResult == nameof(EldeTra.MVVM.Instruments._Shared.MiniTerm.VMiniTermUserInput.ResultE.Cancel) && string.IsNullOrEmpty(actionCancel) == false)
            {
              // Only Cancel and OK have jump targets. Any other result, or a result whose action
              // is empty, goes on to the next instruction.
              Goto(Instructions, actionCancel, ref i, ref findLabel);
            }
            else if (dialogResult == nameof(EldeTra.MVVM.Instruments._Shared.MiniTerm.VMiniTermUserInput.ResultE.OK) && string.IsNullOrEmpty(actionOk) == false)
            {
              Goto(Instructions, actionOk, ref i, ref findLabel);
            }
            ++i;
            continue;
          }
          else if (instruction is InstructionMessageBox)
          {
            InstructionMessageBox instr = instruction as InstructionMessageBox;
            string content = ReplaceVariableKeyByVariableValue(instr.Content, false);
            // Escape sequences are decoded after substitution, so "\n" in the content becomes a
            // line break in the box.
            content = ReplaceEscapeCharacters(content);
            string title = ReplaceVariableKeyByVariableValue(instr.Title, false);
            string buttonString = ReplaceVariableKeyByVariableValue(instr.Button, false);
            string imageString = ReplaceVariableKeyByVariableValue(instr.Image, false);
            string defaultResultString = ReplaceVariableKeyByVariableValue(instr.DefaultResult, false);
            string optionsString = ReplaceVariableKeyByVariableValue(instr.Options, false);
            string variable = ReplaceVariableKeyByVariableValue(instr.Variable, false);
            string actionCancel = ReplaceVariableKeyByVariableValue(instr.ActionCancel, false);
            string actionOk = ReplaceVariableKeyByVariableValue(instr.ActionOK, false);
            string actionYes = ReplaceVariableKeyByVariableValue(instr.ActionYes, false);
            string actionNo = ReplaceVariableKeyByVariableValue(instr.ActionNo, false);
            string actionNone = ReplaceVariableKeyByVariableValue(instr.ActionNone, false);
            string report = "";

            // The dialog is shown by a method of its own, so the script also runs where WPF is absent.
            string messageBoxResult = ShowMessageBox(content, title, buttonString, imageString, defaultResultString, optionsString, variable);
            if (progress != null && string.IsNullOrEmpty(report) == false)
            {
              if (progress != null)
              {
                progress.Report(new VMMiniTerm.ReportInfoBase(report));
              }
              result = false;
              break;
            }
            else if (messageBoxResult == nameof(MessageBoxResult.Cancel) && string.IsNullOrEmpty(actionCancel) == false)
            {
              // The first branch whose result name matches and whose action is set makes the jump.
              // A result without a set action goes on to the next instruction.
              Goto(Instructions, actionCancel, ref i, ref findLabel);
            }
            else if (messageBoxResult == nameof(MessageBoxResult.OK) && string.IsNullOrEmpty(actionOk) == false)
            {
              Goto(Instructions, actionOk, ref i, ref findLabel);
            }
            else if (messageBoxResult == nameof(MessageBoxResult.Yes) && string.IsNullOrEmpty(actionYes) == false)
            {
              Goto(Instructions, actionYes, ref i, ref findLabel);
            }
            else if (messageBoxResult == nameof(MessageBoxResult.No) && string.IsNullOrEmpty(actionNo) == false)
            {
              Goto(Instructions, actionNo, ref i, ref findLabel);
            }
            else if (messageBoxResult == nameof(MessageBoxResult.None) && string.IsNullOrEmpty(actionNone) == false)
            {
              Goto(Instructions, actionNone, ref i, ref findLabel);
            }
            ++i;
            continue;
          }
          else if (instruction is InstructionCustomMessageBox)
          {
            InstructionCustomMessageBox instr = instruction as InstructionCustomMessageBox;
            instr.ResolveVariables(this, progress);
            Boolean.TryParse(GetVariable(_groupApplication, _variableTrace).Params.GetValue(SetVariableE.Value), out bool debug);

            // The dialog is shown by a method of its own, so the script also runs where WPF is absent.
            String result1 = ShowCustomMessageBox(instr);
            if (result1 != null && string.IsNullOrEmpty(instr.Variable) == false)
            {
              UpdateVariableMap(instr.Variable, result1.ToString());
            }

            // Buttons are matched by substring: the left button wins when its text contains the
            // result. Example: with left "Retry all", middle "Retry" and result "Retry", the run
            // jumps to the left action. A null or empty result makes no jump.
            if (string.IsNullOrEmpty(result1) == false && string.IsNullOrEmpty(instr.ButtonLeft) == false && instr.ButtonLeft.Contains(result1) == true && string.IsNullOrEmpty(instr.ActionLeft) == false)
            {
              Goto(Instructions, instr.ActionLeft, ref i, ref findLabel);
            }
            else if (string.IsNullOrEmpty(result1) == false && string.IsNullOrEmpty(instr.ButtonMiddle) == false && instr.ButtonMiddle.Contains(result1) == true && string.IsNullOrEmpty(instr.ActionMiddle) == false)
            {
              Goto(Instructions, instr.ActionMiddle, ref i, ref findLabel);
            }
            else if (string.IsNullOrEmpty(result1) == false && string.IsNullOrEmpty(instr.ButtonRight) == false && instr.ButtonRight.Contains(result1) == true && string.IsNullOrEmpty(instr.ActionRight) == false)
            {
              Goto(Instructions, instr.ActionRight, ref i, ref findLabel);
            }
            ++i;
            continue;
          }
          else if (instruction is InstructionPdfWrite)
          {
            InstructionPdfWrite instr = instruction as InstructionPdfWrite;
            string file = ReplaceVariableKeyByVariableValue(instr.File, false);
            string report = "";

            // The whole export runs on the UI thread because the document is a WPF object. An
            // existing file is deleted first, so the export writes a new one.
            InvokeOnUiThread((Action)delegate
            {
              if (File.Exists(file) == true)
              {
                File.Delete(file);
              }
              FlowDocument responseText = (FlowDocument)_data.GetResponseText();
              FlowDocument clone = VMMiniTerm.CloneContent(responseText);
              // The copy gets a padding of 50 and the A4 page size in 1/96-inch units, the same
              // page as the monitor layout but with wider margins.
              clone.PagePadding = new Thickness(50);
              clone.ColumnGap = 0;
              clone.PageWidth = 210.0 * 96.0 / 25.4;
              clone.PageHeight = 297.0 * 96.0 / 25.4;
              clone.ColumnWidth = responseText.PageWidth - responseText.PagePadding.Left - responseText.PagePadding.Right;
              DRASATIX.WPF.Tools.FileFormat.PDF.Export(ref clone, file);
            });

            if (progress != null && string.IsNullOrEmpty(report) == false)
            {
              if (progress != null)
              {
                progress.Report(new VMMiniTerm.ReportInfoBase(report));
              }
              result = false;
              break;
            }
            ++i;
            continue;
          }
          else if (instruction is InstructionOpenUrl)
          {
            InstructionOpenUrl instr = instruction as InstructionOpenUrl;
            string url = ReplaceVariableKeyByVariableValue(instr.Url, false);
            string report = "";
            // The URL is handed to the shell, which opens it with the registered program. A
            // failure ends the run through the outer catch.
            System.Diagnostics.Process.Start(url);

            if (progress != null && string.IsNullOrEmpty(report) == false)
            {
              if (progress != null)
              {
                progress.Report(new VMMiniTerm.ReportInfoBase(report));
              }
              result = false;
              break;
            }
            ++i;
            continue;
          }
          else if (instruction is InstructionRunExecutable)
          {
            InstructionRunExecutable instr = instruction as InstructionRunExecutable;
            string executablepath = ReplaceVariableKeyByVariableValue(instr.ExecutablePath, false);
            string arguments = ReplaceVariableKeyByVariableValue(instr.Arguments, false);
            string workingdir = ReplaceVariableKeyByVariableValue(instr.WorkingDirectory, false);
            string hidden = ReplaceVariableKeyByVariableValue(instr.Hidden, false);
            string report = "";

            // A relative executable path is looked up beside the script first, then in the startup
            // directory.
            executablepath = AdaptFilePath(executablepath, ScriptDirectory);

            System.Diagnostics.ProcessStartInfo startinfo = new System.Diagnostics.ProcessStartInfo(executablepath);
            if (string.IsNullOrEmpty(arguments) == false)
            {
              startinfo.Arguments = arguments;
            }
            if (string.IsNullOrEmpty(workingdir) == false)
            {
              startinfo.WorkingDirectory = workingdir;
            }
            // A hidden start turns off the shell so CreateNoWindow takes effect. The process is
            // not awaited, and the script goes on at once.
            if (IsTrue(hidden) == true)
            {
              startinfo.UseShellExecute = false;
              startinfo.CreateNoWindow = true;
            }
            System.Diagnostics.Process.Start(startinfo);

            if (progress != null && string.IsNullOrEmpty(report) == false)
            {
              if (progress != null)
              {
                progress.Report(new VMMiniTerm.ReportInfoBase(report));
              }
              result = false;
              break;
            }
            ++i;
            continue;
          }
          else if (instruction is InstructionBackgroundRead)
          {
            InstructionBackgroundRead instr = instruction as InstructionBackgroundRead;
            instr.ResolveVariables(this, progress);
            string progressReport = "";

            // Readers are keyed by alias, and an empty alias does nothing. A stop request cancels
            // the worker under the alias. Otherwise a new worker starts only when none is busy
            // under that alias, so a second start while one runs is ignored.
            if (string.IsNullOrEmpty(instr.Alias) == false)
            {
              if (_backgroundReaders.ContainsKey(instr.Alias) == false)
              {
                _backgroundReaders.Add(instr.Alias, new BackgroundWorker() { WorkerSupportsCancellation = true });
              }

              KeyValuePair<string, BackgroundWorker> worker = _backgroundReaders.FirstOrDefault(r => r.Key == instr.Alias);
              if (IsTrue(instr.Stop) == true)
              {
                worker.Value.CancelAsync();
              }
              else if (worker.Value.IsBusy == false)
              {
                // A fresh worker replaces the entry, so the handlers attached below are the only
                // ones it carries.
                worker = new KeyValuePair<string, BackgroundWorker>(instr.Alias, new BackgroundWorker() { WorkerSupportsCancellation = true });
                _backgroundReaders[instr.Alias] = worker.Value;
                // The channel lists are converted once, here on the script thread; the worker uses
                // the converted results together with the instruction's fields.
                Dictionary<string, List<InstructionBackgroundRead.Channel>> channelsConverted = instr.ConvertChannels(instr.Channels);
                List<InstructionBackgroundRead.CalculatedChannel> calculatedChannelsConverted = instr.ConvertCalculatedChannels(instr.CalculatedChannels);

                worker.Value.DoWork += delegate(object s, DoWorkEventArgs args) {
                  // Before the first row, each channel alias with a connection is asked once with
                  // "sn?". The reply, or the alias when the reply is empty, labels that alias's
                  // columns in the header.
                  Dictionary<string, string> serialIdentList = new Dictionary<string, string>();
                  foreach (KeyValuePair<string, List<InstructionBackgroundRead.Channel>> pair1 in channelsConverted)
                  {
                    foreach (var channel in pair1.Value)
                    {
                      if (serialIdentList.ContainsKey(channel.Alias) == false)
                      {
                        ICommunication serialPort = GetSerialPort(channel.Alias);
                        if (serialPort != null)
                        {
                          serialPort.Lock(_owner);
                          string value1 = serialPort.WriteAndRead("sn?", "\r\n", "\r\n", 3, 1000, LockableSerialPort.ExceptionHandlingE.ReturnNullString);
                          serialPort.Unlock(_owner);
                          if (string.IsNullOrEmpty(value1) == false)
                          {
                            serialIdentList.Add(channel.Alias, value1);
                          }
                          else
                          {
                            serialIdentList.Add(channel.Alias, channel.Alias);
                          }
                        }
                      }
                    }
                  }

                  // A file that already holds text gets two line breaks before the new header, so
                  // each session's block stands apart. The header is "TimeStamp", then "<ident>
                  // <label>" for each channel and the label of each calculated channel, all
                  // separated by ';'.
                  string value = "";
                  if (File.Exists(instr.File) == true && string.IsNullOrEmpty(File.ReadAllText(instr.File)) == false)
                  {
                    value += Environment.NewLine;
                    value += Environment.NewLine;
                  }
                  value += "TimeStamp";
                  foreach (KeyValuePair<string, List<InstructionBackgroundRead.Channel>> pair2 in channelsConverted)
                  {
                    foreach (var channel in pair2.Value)
                    {
                      value += ";" + serialIdentList[channel.Alias] + " " + channel.Label;
                    }
                  }
                  foreach (InstructionBackgroundRead.CalculatedChannel calculatedChannel in calculatedChannelsConverted)
                  {
                    value += ";" + calculatedChannel.Label;
                  }
                  value += Environment.NewLine;

                  File.AppendAllText(instr.File, value);
                  bool @continue = true;
                  DateTime tick = DateTime.Now;
                  double intervalInSecs = 1.0;
                  // TryParse writes 0 when the text does not parse, so a missing or unreadable
                  // interval gives 0 and no pause between rows.
                  double.TryParse(instr.IntervalInSecs, out intervalInSecs);
                  while (@continue == true)
                  {
                    // Each row starts with the local time, with milliseconds when usemsecs is
                    // "true" in any letter case.
                    value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    if (string.Compare(instr.UseMSecs, "true", true) == 0)
                    {
                      value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    }
                    bool foundReadValue = false;
                    Dictionary<string, double> variablesForCalculatedChannelsByChannels = new Dictionary<string, double>();
                    foreach (KeyValuePair<string, List<InstructionBackgroundRead.Channel>> pair1 in channelsConverted)
                    {
                      foreach (var channel in pair1.Value)
                      {
                        string value1 = "";
                        ICommunication serialPort = GetSerialPort(channel.Alias.ToLower());
                        if (serialPort != null)
                        {
                          serialPort.Lock(_owner);
                          value1 = serialPort.WriteAndRead(channel.Code, "\r\n", "\r\n", 3, 1000, LockableSerialPort.ExceptionHandlingE.ReturnNullString);
                          if (string.IsNullOrEmpty(value1) == false)
                          {
                            foundReadValue = true;
                          }
                          double number;
                          // A reply counts as a number only for channels of format "double". Its
                          // value is then formatted for the row and kept under the channel's key
                          // for the calculated channels. Other replies go into the row as
                          // received, and a channel without a connection leaves an empty field.
                          if (string.Compare(channel.Format, "double") == 0 && double.TryParse(value1, out number) == true)
                          {
                            value1 = DRASATIX.WPF.Tools.Mathematics.Mathematics.FormatDouble(number, 8).ToString();
                            variablesForCalculatedChannelsByChannels.Add(channel.Key, number);
                          }
                          serialPort.Unlock(_owner);
                        }
                        value += ";" + value1;
                      }
                    }
                    foreach (InstructionBackgroundRead.CalculatedChannel calculatedChannel in calculatedChannelsConverted)
                    {
                      // Channel keys in the formula are replaced by their numbers as text, and
                      // DataTable.Compute evaluates the result; a failure writes NaN. Example,
                      // with a point as decimal separator: "T1-T2" with T1 = 20.5 and T2 = 18
                      // becomes "20.5-18", giving 2.5.
                      string formula = calculatedChannel.Formula;
                      foreach (KeyValuePair<string, double> pair3 in variablesForCalculatedChannelsByChannels)
                      {
                        formula = formula.Replace(pair3.Key, pair3.Value.ToString());
                      }
                      DataTable dataTable = new DataTable();
                      string number = double.NaN.ToString();
                      try
                      {
                        number = dataTable.Compute(formula, string.Empty).ToString();
                      }
                      catch (Exception)
                      {
                      }
                      value += ";" + number;
                    }
                    value += Environment.NewLine;
                    // A row is written only when at least one channel answered, so a period in
                    // which every device was silent leaves no line.
                    if (foundReadValue == true)
                    {
                      File.AppendAllText(instr.File, value);
                    }
                    // Cancellation is checked after each row and after each sleep slice, so a stop
                    // takes effect within about half a second plus the time of one row.
                    if (worker.Value.CancellationPending) //Break Read
                    {
                      return;
                    }
                    DateTime tock = DateTime.Now;
                    // The next due time is the end of the previous row plus the interval, and the
                    // remaining time is slept in 500 ms slices. The pause is therefore rounded up
                    // to a multiple of 500 ms. Example: a 1 s interval and 200 ms of reading leave
                    // 800 ms, slept as two 500 ms slices. A row that takes longer than the
                    // interval is followed by the next row at once.
                    tick = tick.AddSeconds(intervalInSecs);
                    if (tick >= tock)
                    {
                      int sleepInMsecs = 500;
                      double diffInMsecs = (tick - tock).TotalMilliseconds;
                      while (diffInMsecs > 0)
                      {
                        System.Threading.Thread.Sleep(sleepInMsecs);
                        diffInMsecs -= sleepInMsecs;
                        if (worker.Value.CancellationPending) //Break Read
                        {
                          return;
                        }
                      }
                    }
                    tick = DateTime.Now;
                  }
                };
                // The entry is removed only when the worker ended without error and is still the
                // one registered under the alias, so a newer worker started under the same name
                // keeps its entry.
                worker.Value.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs args) {
                  if (args.Error == null && _backgroundReaders.TryGetValue(instr.Alias, out BackgroundWorker current) && current == s)
                  {
                    _backgroundReaders.Remove(instr.Alias);
                  }
                };
                // RunWorkerAsync returns at once; the script goes on while the reader writes rows
                // until it is cancelled.
                worker.Value.RunWorkerAsync();
              }
            }

            if (progress != null && string.IsNullOrEmpty(progressReport) == false)
            {
              if (progress != null)
              {
                progress.Report(new VMMiniTerm.ReportInfoBase(progressReport));
              }
              result = false;
              break;
            }
            ++i;
            continue;
          }
          else if (instruction is InstructionIfThenElse)
          {
            string expression = (instruction as InstructionIfThenElse).Expression;
            string regexPattern = (instruction as InstructionIfThenElse).RegexPattern;
            string regexValue = (instruction as InstructionIfThenElse).RegexValue;
            string containsGroup = (instruction as InstructionIfThenElse).ContainsGroup;
            string containsMember = (instruction as InstructionIfThenElse).ContainsMember;
            string actionTrue = (instruction as InstructionIfThenElse).ActionTrue;
            string actionFalse = (instruction as InstructionIfThenElse).ActionFalse;
            string actionException = (instruction as InstructionIfThenElse).ActionException;

            expression = ReplaceVariableKeyByVariableValue(expression, false);
            regexPattern = ReplaceVariableKeyByVariableValue(regexPattern, false);
            regexValue = ReplaceVariableKeyByVariableValue(regexValue, false);
            containsGroup = ReplaceVariableKeyByVariableValue(containsGroup, false);
            containsMember = ReplaceVariableKeyByVariableValue(containsMember, false);
            actionTrue = ReplaceVariableKeyByVariableValue(actionTrue, false);
            actionFalse = ReplaceVariableKeyByVariableValue(actionFalse, false);
            actionException = ReplaceVariableKeyByVariableValue(actionException, false);
            string report = "";

            // The index moves past this step before evaluating, so without a matching action the
            // run simply continues with the next instruction.
            ++i;
            try
            {
              bool action = false;

              // The first filled source decides the condition. An expression is evaluated by
              // DataTable.Compute, and its result must read as true or false. Otherwise a regex is
              // tested against the value; otherwise the check is whether a variable with the given
              // group and name exists. With none filled, the condition is false. Example: "5 > 3"
              // is true, while "1+1" yields 2, which bool.Parse rejects, so the exception action,
              // or else the false action, is taken.
              if (string.IsNullOrEmpty(expression) == false)
              {
                DataTable dataTable = new DataTable();
                action = bool.Parse(dataTable.Compute(expression, string.Empty).ToString());
              }
              else if (string.IsNullOrEmpty(regexPattern) == false && string.IsNullOrEmpty(regexValue) == false)
              {
                Regex regex = new Regex(regexPattern);
                action = regex.Match(regexValue).Success;
              }
              else if (string.IsNullOrEmpty(containsGroup) == false && string.IsNullOrEmpty(containsMember) == false)
              {
                action = ExtendedVariableMap.FirstOrDefault(v => string.Compare(v.Value.Params.GetValue(SetVariableE.Group), containsGroup) == 0 && string.Compare(v.Value.Params.GetValue(SetVariableE.Name), containsMember) == 0).Key != null;
              }

              if (action == true)
              {
                if (string.IsNullOrEmpty(actionTrue) == false)
                {
                  Goto(Instructions, actionTrue, ref i, ref findLabel);
                }
              }
              else if (string.IsNullOrEmpty(actionFalse) == false)
              {
                Goto(Instructions, actionFalse, ref i, ref findLabel);
              }
            }
            catch (Exception)
            {
              if (string.IsNullOrEmpty(actionException) == false)
              {
                Goto(Instructions, actionException, ref i, ref findLabel);
              }
              else if (string.IsNullOrEmpty(actionFalse) == false)
              {
                Goto(Instructions, actionFalse, ref i, ref findLabel);
              }
            }
            if (progress != null && string.IsNullOrEmpty(report) == false)
            {
              if (progress != null)
              {
                progress.Report(new VMMiniTerm.ReportInfoBase(report));
              }
              result = false;
              break;
            }
            continue;
          }
          else if (instruction is InstructionSwitch)
          {
            string value = (instruction as InstructionSwitch).Value;
            string unResolvedCases = (instruction as InstructionSwitch).Cases;

            value = ReplaceVariableKeyByVariableValue(value, false);
            unResolvedCases = ReplaceVariableKeyByVariableValue(unResolvedCases, false);
            List<Tuple<string, string, string>> casesList = new List<Tuple<string, string, string>>();
            // Cases are written as "{mode;condition;action}" one after another. The lazy groups
            // stop at the first ';' and the first '}', so mode and condition cannot contain ';'
            // and the action cannot contain '}'. The whole case text is resolved before it is
            // split.
            Regex groupings = new Regex(@"\s*{\s*(?<mode>.*?)\s*;\s*(?<condition>.*?)\s*;\s*(?<action>.*?)\s*}\s*");
            MatchCollection actions = groupings.Matches(unResolvedCases);
            if (actions != null && actions.Count > 0)
            {
              foreach(Match anaction in actions)
              {
                casesList.Add(new Tuple<string, string, string>(anaction.Groups[1].Value, anaction.Groups[2].Value, anaction.Groups[3].Value));
              }
            }
            string report = "";

            ++i;
            try
            {
              foreach (Tuple<string, string, string> item in casesList)
              {
                try
                {
                  // Mode "expr" evaluates the condition with DataTable.Compute, and mode "regex"
                  // tests it against the value; both names work in any letter case, and other
                  // modes never match. The first matching case with an action makes the jump and
                  // ends the search. Example: value "OK" with "{regex;^OK$;Good}{regex;.*;Other}"
                  // jumps to Good. A case that throws is skipped, and with no match the run
                  // continues after the switch.
                  string expression = item.Item1.ToLower().CompareTo("expr") == 0 ? item.Item2 : "";
                  string regexPattern = item.Item1.ToLower().CompareTo("regex") == 0 ? item.Item2 : "";
                  string action = item.Item3;
                  bool match = false;

                  if (string.IsNullOrEmpty(expression) == false)
                  {
                    DataTable dataTable = new DataTable();
                    match = bool.Parse(dataTable.Compute(expression, string.Empty).ToString());
                  }
                  else if (string.IsNullOrEmpty(regexPattern) == false && string.IsNullOrEmpty(value) == false)
                  {
                    Regex regex = new Regex(regexPattern);
                    match = regex.Match(value).Success;
                  }

                  if (match == true && string.IsNullOrEmpty(action) == false)
                  {
                    Goto(Instructions, action, ref i, ref findLabel);
                    break;
                  }
                }
                catch (Exception)
                {
                }
              }
            }
            catch (Exception)
            {
            }
            if (progress != null && string.IsNullOrEmpty(report) == false)
            {
              if (progress != null)
              {
                progress.Report(new VMMiniTerm.ReportInfoBase(report));
              }
              result = false;
              break;
            }
            continue;
          }
          else if (instruction is InstructionDBIsAvailable)
          {
            InstructionDBIsAvailable instr = instruction as InstructionDBIsAvailable;
            instr.ResolveVariables(this, progress);
            Boolean.TryParse(GetVariable(_groupApplication, _variableTrace).Params.GetValue(SetVariableE.Value), out bool debug);

            try
            {
              // ShowErrors must be "true" or "false" for Boolean.Parse. Any other text throws
              // before the server call, stores "false" and shows the parameter list.
              bool showErrors = Boolean.Parse(instr.ShowErrors);
              List<string> errors = new List<string>();
              // The check fills errors by reference; they are shown afterwards when ShowErrors is
              // true. The variable gets "true" or "false", and the matching action jumps.
              bool execResult = BriraBex.Custom.Connection.IsAvailable(instr.ApiServerUrl, ref errors);
              
              UpdateVariableMap(instr.Variable, execResult.ToString().ToLower());
              if (execResult == true)
              {
                if (string.IsNullOrEmpty(instr.ActionTrue) == false)
                {
                  Goto(Instructions, instr.ActionTrue, ref i, ref findLabel);
                }
              }
              else
              {
                if (string.IsNullOrEmpty(instr.ActionFalse) == false)
                {
                  Goto(Instructions, instr.ActionFalse, ref i, ref findLabel);
                }
              }
              if (showErrors == true && errors.Count > 0)
              {
                InstructionBase.ShowError(string.Join(Environment.NewLine, errors), instr.InstructionName + ": Error(s)");
              }
            }
            catch (Exception)
            {
              UpdateVariableMap(instr.Variable, false.ToString().ToLower());
              InstructionBase.ShowError("Invalid value(s)" + Environment.NewLine + instr.ToParameterOutput(true), instr.InstructionName + ": Error(s)");
            }
            ++i;
            continue;
          }
          else if (instruction is InstructionDBCreateEquipment)
          {
            InstructionDBCreateEquipment instr = instruction as InstructionDBCreateEquipment;
            instr.ResolveVariables(this, progress);
            Boolean.TryParse(GetVariable(_groupApplication, _variableTrace).Params.GetValue(SetVariableE.Value), out bool debug);

            try
            {
              bool showErrors = Boolean.Parse(instr.ShowErrors);
              List<string> errors = new List<string>();
              // MBWNR is optional: an empty field passes null, and anything else must be a whole
              // number. A negative id from Execute counts as failure and takes actionfalse. There
              // is no jump on success.
              int? mbwnr = !string.IsNullOrEmpty(instr.MBWNR) ? Int32.Parse(instr.MBWNR) : (int?)null;
              int id = instr.Execute(instr.ApiServerUrl, instr.ManufacturerSN, mbwnr, ref errors);
              UpdateVariableMap(instr.Variable, id.ToString().ToLower());
              if (id < 0)
              {
                if (string.IsNullOrEmpty(instr.ActionFalse) == false)
                {
                  Goto(Instructions, instr.ActionFalse, ref i, ref findLabel);
                }
              }
              if (showErrors == true && errors.Count > 0)
              {
                InstructionBase.ShowError(string.Join(Environment.NewLine, errors), instr.InstructionName + ": Error(s)");
              }
            }
            catch (Exception)
            {
              UpdateVariableMap(instr.Variable, false.ToString().ToLower());
              InstructionBase.ShowError("Invalid value(s)" + Environment.NewLine + instr.ToParameterOutput(true), instr.InstructionName + ": Error(s)");
            }
            ++i;
            continue;
          }
          else if (instruction is InstructionDBCreateEquipmentChannels)
          {
            InstructionDBCreateEquipmentChannels instr = instruction as InstructionDBCreateEquipmentChannels;
            instr.ResolveVariables(this, progress);
            Boolean.TryParse(GetVariable(_groupApplication, _variableTrace).Params.GetValue(SetVariableE.Value), out bool debug);

            try
            {
              bool showErrors = Boolean.Parse(instr.ShowErrors);
              List<string> errors = new List<string>();
              // Both ids are optional and passed as null when empty. Otherwise they must be whole
              // numbers, or the catch stores "false".
              int? equipmentchanneltypeid = !string.IsNullOrEmpty(instr.EquipmentChannelTypeID) ? Int32.Parse(instr.EquipmentChannelTypeID) : (int?)null;
              int? equipmentid = !string.IsNullOrEmpty(instr.EquipmentID) ? Int32.Parse(instr.EquipmentID) : (int?)null;              
              int id = instr.Execute(instr.ApiServerUrl, instr.EquipmentChannelName, equipmentchanneltypeid, equipmentid, ref errors);
              UpdateVariableMap(instr.Variable, id.ToString().ToLower());
              if (id < 0)
              {
                if (string.IsNullOrEmpty(instr.ActionFalse) == false)
                {
                  Goto(Instructions, instr.ActionFalse, ref i, ref findLabel);
                }
              }
              if (showErrors == true && errors.Count > 0)
              {
                InstructionBase.ShowError(string.Join(Environment.NewLine, errors), instr.InstructionName + ": Error(s)");
              }
            }
            catch (Exception)
            {
              UpdateVariableMap(instr.Variable, false.ToString().ToLower());
              InstructionBase.ShowError("Invalid value(s)" + Environment.NewLine + instr.ToParameterOutput(true), instr.InstructionName + ": Error(s)");
            }
            ++i;
            continue;
          }
          else if (instruction is InstructionDBCreateEquipmentChannelCoeffs)
          {
            InstructionDBCreateEquipmentChannelCoeffs instr = instruction as InstructionDBCreateEquipmentChannelCoeffs;
            instr.ResolveVariables(this, progress);
            Boolean.TryParse(GetVariable(_groupApplication, _variableTrace).Params.GetValue(SetVariableE.Value), out bool debug);

            try
            {
              bool showErrors = Boolean.Parse(instr.ShowErrors);
              List<string> errors = new List<string>();
              int? equipmentchannelid = !string.IsNullOrEmpty(instr.EquipmentChannelID) ? Int32.Parse(instr.EquipmentChannelID) : (int?)null;
              // The optional timestamp and coefficients are parsed in the current culture, so date
              // and decimal formats must match the machine's settings. Empty fields are passed as
              // null.
              DateTime? timestamp = !string.IsNullOrEmpty(instr.TimeStamp) ? DateTime.Parse(instr.TimeStamp) : (DateTime?)null;
              double? coeff1 = !string.IsNullOrEmpty(instr.Coeff1) ? Double.Parse(instr.Coeff1) : (double?)null;
              double? coeff2 = !string.IsNullOrEmpty(instr.Coeff2) ? Double.Parse(instr.Coeff2) : (double?)null;
              double? coeff3 = !string.IsNullOrEmpty(instr.Coeff3) ? Double.Parse(instr.Coeff3) : (double?)null;
              double? coeff4 = !string.IsNullOrEmpty(instr.Coeff4) ? Double.Parse(instr.Coeff4) : (double?)null;
              double? coeff5 = !string.IsNullOrEmpty(instr.Coeff5) ? Double.Parse(instr.Coeff5) : (double?)null;
              double? coeff6 = !string.IsNullOrEmpty(instr.Coeff6) ? Double.Parse(instr.Coeff6) : (double?)null;
              int id = instr.Execute(instr.ApiServerUrl, instr.EquipmentChannelCoeffName, equipmentchannelid, timestamp, coeff1, coeff2, coeff3, coeff4, coeff5, coeff6, ref errors);
              UpdateVariableMap(instr.Variable, id.ToString().ToLower());
              if (id < 0)
              {
                if (string.IsNullOrEmpty(instr.ActionFalse) == false)
                {
                  Goto(Instructions, instr.ActionFalse, ref i, ref findLabel);
                }
              }
              if (showErrors == true && errors.Count > 0)
              {
                InstructionBase.ShowError(string.Join(Environment.NewLine, errors), instr.InstructionName + ": Error(s)");
              }
            }
            catch (Exception)
            {
              UpdateVariableMap(instr.Variable, false.ToString().ToLower());
              InstructionBase.ShowError("Invalid value(s)" + Environment.NewLine + instr.ToParameterOutput(true), instr.InstructionName + ": Error(s)");
            }
            ++i;
            continue;
          }
          else if (instruction is InstructionDBUpdateEquipment)
          {
            InstructionDBUpdateEquipment instr = instruction as InstructionDBUpdateEquipment;
            instr.ResolveVariables(this, progress);
            Boolean.TryParse(GetVariable(_groupApplication, _variableTrace).Params.GetValue(SetVariableE.Value), out bool debug);

            try
            {
              bool showErrors = Boolean.Parse(instr.ShowErrors);
              List<string> errors = new List<string>();
              // Execute receives this script instance. The variable stores "true" or "false", and
              // only false takes a jump.
              bool execResult = instr.Execute(this, ref errors);

              UpdateVariableMap(instr.Variable, execResult.ToString().ToLower());
              if (execResult == false)
              {
                if (string.IsNullOrEmpty(instr.ActionFalse) == false)
                {
                  Goto(Instructions, instr.ActionFalse, ref i, ref findLabel);
                }
              }
              if (showErrors == true && errors.Count > 0)
              {
                InstructionBase.ShowError(string.Join(Environment.NewLine, errors), instr.InstructionName + ": Error(s)");
              }
            }
            catch (Exception)
            {
              UpdateVariableMap(instr.Variable, false.ToString().ToLower());
              InstructionBase.ShowError("Invalid value(s)" + Environment.NewLine + instr.ToParameterOutput(true), instr.InstructionName + ": Error(s)");
            }
            ++i;
            continue;
          }
          else if (instruction is InstructionDBCreate)
          {
            InstructionDBCreate instr = instruction as InstructionDBCreate;
            instr.ResolveVariables(this, progress);
            Boolean.TryParse(GetVariable(_groupApplication, _variableTrace).Params.GetValue(SetVariableE.Value), out bool debug);

            try
            {
              bool showErrors = Boolean.Parse(instr.ShowErrors);
              List<string> errors = new List<string>();
              // The database description is read from the file and then executed against the
              // server; errors from both stages collect in the same list.
              bool execResult = DBDataBase.FromFile(instr.FilePath, ref errors).Exectue(instr.ApiServerUrl, ref errors);

              UpdateVariableMap(instr.Variable, execResult.ToString().ToLower());
              if (execResult == false)
              {
                if (string.IsNullOrEmpty(instr.ActionFalse) == false)
                {
                  Goto(Instructions, instr.ActionFalse, ref i, ref findLabel);
                }
              }
              if (showErrors == true && errors.Count > 0)
              {
                InstructionBase.ShowError(string.Join(Environment.NewLine, errors), instr.InstructionName + ": Error(s)");
              }
            }
            catch (Exception)
            {
              UpdateVariableMap(instr.Variable, false.ToString().ToLower());
              InstructionBase.ShowError("Invalid value(s)" + Environment.NewLine + instr.ToParameterOutput(true), instr.InstructionName + ": Error(s)");
            }
            ++i;
            continue;
          }
          else if (instruction is InstructionREST)
          {
            InstructionREST instr = instruction as InstructionREST;
            instr.ResolveVariables(this, progress);
            Boolean.TryParse(GetVariable(_groupApplication, _variableTrace).Params.GetValue(SetVariableE.Value), out bool debug);

            try
            {
              bool showErrors = Boolean.Parse(instr.ShowErrors);
              List<string> errors = new List<string>();
              RestSharp.Method command = instr.ToCommandType();
              RestSharp.DataFormat bodyType = instr.ToBodyType();
              RestSharp.IRestResponse response = null;
              BriraBex.RESTBase rest = new BriraBex.RESTBase(command, instr.ApiServerUrl, instr.Command, "", bodyType, instr.Body);
              if (rest != null)
              {
                response = rest.SendRequest(ref errors);
              }
              // The variable's own name is the fallback text. It is stored when no response came
              // back, or when the response has neither an error message nor a status description.
              // Only a missing response takes actionfalse; an error reported in a response does
              // not.
              string message = instr.Variable;
              if (response != null)
              {
                if (response.ErrorMessage != null)
                {
                  message = response.ErrorMessage;
                }
                else if (response.StatusDescription != null)
                {
                  message = response.StatusDescription;
                }
              }
              UpdateVariableMap(instr.Variable, message);
              if ((response == null) && string.IsNullOrEmpty(instr.ActionFalse) == false)
              {
                Goto(Instructions, instr.ActionFalse, ref i, ref findLabel);
              }
              if (showErrors == true && errors.Count > 0)
              {
                InstructionBase.ShowError(string.Join(Environment.NewLine, errors), instr.InstructionName + ": Error(s)");
              }
            }
            catch (Exception)
            {
              UpdateVariableMap(instr.Variable, false.ToString().ToLower());
              InstructionBase.ShowError("Invalid value(s)" + Environment.NewLine + instr.ToParameterOutput(true), instr.InstructionName + ": Error(s)");
            }
            ++i;
            continue;
          }
          else if (instruction is InstructionChannelGetInfo)
          {
            InstructionChannelGetInfo instr = instruction as InstructionChannelGetInfo;
            instr.ResolveVariables(this, progress);
            Boolean.TryParse(GetVariable(_groupApplication, _variableTrace).Params.GetValue(SetVariableE.Value), out bool debug);

            try
            {
              string info = "";
              // The controller call runs before ShowErrors is parsed, so the call still happens
              // when ShowErrors is invalid; the catch then stores "false".
              bool execResult = GeckoMiniTerm.Controller.ChannelGetInfo(instr.InstrumentKey, instr.Serial, ref info);
              bool showErrors = Boolean.Parse(instr.ShowErrors);
              List<string> errors = new List<string>();
              string value = "No info available";
              if (execResult == true)
              {
                value = info;
              }
              else
              {
                errors.Add("Channel info for '" + instr.InstrumentKey + "." + instr.Serial + "': Not supported");
              }
              // The variable gets the info text on success and "No info available" on failure.
              UpdateVariableMap(instr.Variable, value);
              if (execResult == false)
              {
                if (string.IsNullOrEmpty(instr.ActionFalse) == false)
                {
                  Goto(Instructions, instr.ActionFalse, ref i, ref findLabel);
                }
              }
              if (showErrors == true && errors.Count > 0)
              {
                InstructionBase.ShowError(string.Join(Environment.NewLine, errors), instr.InstructionName + ": Error(s)");
              }
            }
            catch (Exception)
            {
              UpdateVariableMap(instr.Variable, false.ToString().ToLower());
              InstructionBase.ShowError("Invalid value(s)" + Environment.NewLine + instr.ToParameterOutput(true), instr.InstructionName + ": Error(s)");
            }
            ++i;
            continue;
          }
          else if (instruction is InstructionChannelGet)
          {
            InstructionChannelGet instr = instruction as InstructionChannelGet;
            instr.ResolveVariables(this, progress);
            Boolean.TryParse(GetVariable(_groupApplication, _variableTrace).Params.GetValue(SetVariableE.Value), out bool debug);

            try
            {
              string formattedValue = "";
              bool execResult = GeckoMiniTerm.Controller.ChannelGet(instr.InstrumentKey, instr.Serial, instr.Key, ref formattedValue, instr.ValueType);
              bool showErrors = Boolean.Parse(instr.ShowErrors);
              List<string> errors = new List<string>();
              // "-999.999" marks a failed read in the variable; a success stores the controller's
              // formatted value.
              string value = "-999.999";
              if (execResult == true)
              {
                value = formattedValue;
              }
              else
              {
                errors.Add("Channel '" + instr.Key + "': Could not get value");
              }
              UpdateVariableMap(instr.Variable, value);
              if (execResult == false)
              {
                if (string.IsNullOrEmpty(instr.ActionFalse) == false)
                {
                  Goto(Instructions, instr.ActionFalse, ref i, ref findLabel);
                }
              }
              if (showErrors == true && errors.Count > 0)
              {
                InstructionBase.ShowError(string.Join(Environment.NewLine, errors), instr.InstructionName + ": Error(s)");
              }
            }
            catch (Exception)
            {
              UpdateVariableMap(instr.Variable, false.ToString().ToLower());
              InstructionBase.ShowError("Invalid value(s)" + Environment.NewLine + instr.ToParameterOutput(true), instr.InstructionName + ": Error(s)");
            }
            ++i;
            continue;
          }
          else if (instruction is InstructionChannelSet)
          {
            InstructionChannelSet instr = instruction as InstructionChannelSet;
            instr.ResolveVariables(this, progress);
            Boolean.TryParse(GetVariable(_groupApplication, _variableTrace).Params.GetValue(SetVariableE.Value), out bool debug);

            try
            {
              // The value is written before ShowErrors is parsed. The variable then gets "1" for
              // success or "0" for failure.
              bool execResult = GeckoMiniTerm.Controller.ChannelSet(instr.InstrumentKey, instr.Serial, instr.Key, instr.Value);

              bool showErrors = Boolean.Parse(instr.ShowErrors);
              List<string> errors = new List<string>();
              string value = execResult == true ? "1" : "0";
              if (execResult == false)
              {
                errors.Add("Channel '" + instr.Key + "': Could not set value '" + instr.Value + "'");
              }
              UpdateVariableMap(instr.Variable, value);
              if (execResult == false)
              {
                if (string.IsNullOrEmpty(instr.ActionFalse) == false)
                {
                  Goto(Instructions, instr.ActionFalse, ref i, ref findLabel);
                }
              }
              if (showErrors == true && errors.Count > 0)
              {
                InstructionBase.ShowError(string.Join(Environment.NewLine, errors), instr.InstructionName + ": Error(s)");
              }
            }
            catch (Exception)
            {
              UpdateVariableMap(instr.Variable, false.ToString().ToLower());
              InstructionBase.ShowError("Invalid value(s)" + Environment.NewLine + instr.ToParameterOutput(true), instr.InstructionName + ": Error(s)");
            }
            ++i;
            continue;
          }
          else if (instruction is InstructionGeckoGetParameter)
          {
            InstructionGeckoGetParameter instr = instruction as InstructionGeckoGetParameter;
            instr.ResolveVariables(this, progress);
            instr.Name = ReplaceEscapeCharacters(instr.Name);

            try
            {
              string formattedValue = "";
              try
              {
                InstructionParameter.ParameterE parameter;
                // The name must be a ParameterE member name, compared case-sensitively, or a
                // number. An unknown name stores an empty string. A missing Gecko instance throws
                // inside the inner try, which also leaves an empty string.
                if(System.Enum.TryParse(instr.Name, out parameter) == true)
                {
                  switch (parameter)
                  {
                    case InstructionParameter.ParameterE.Size:
                      formattedValue = GeckoMiniTerm.GeckoSettings.CommonSize.ToString();
                      break;
                    case InstructionParameter.ParameterE.WriteToLogInS:
                      formattedValue = GeckoMiniTerm.GeckoSettings.CommonWriteToLogInS.ToString();
                      break;
                    case InstructionParameter.ParameterE.WriteToReportInS:
                      formattedValue = GeckoMiniTerm.GeckoSettings.CommonWriteToReportInS.ToString();
                      break;
                    case InstructionParameter.ParameterE.ReadFromInstrumentInS:
                      formattedValue = GeckoMiniTerm.GeckoSettings.CommonReadFromInstrumentInS.ToString();
                      break;
                    case InstructionParameter.ParameterE.ReadTimeLimitInS:
                      formattedValue = GeckoMiniTerm.GeckoSettings.CommonReadTimeLimitInS.ToString();
                      break;
                    default:
                      formattedValue = "Parameter error: Parameter '" + parameter.ToString() + "' not supported'" + Environment.NewLine;
                      break;
                  }
                }
              }
              catch
              {
              }
              UpdateVariableMap(instr.Variable, formattedValue);
            }
            catch (Exception ex)
            {
              if (progress != null)
              {
                progress.Report(new VMMiniTerm.ReportInfoBase("Invalid value(s)" + Environment.NewLine + instr.ToParameterOutput(true) + Environment.NewLine + "Exception:" + Environment.NewLine + ex.Message));
              }
            }
            ++i;
            continue;
          }
          else if (instruction is InstructionGeckoSetParameter)
          {
            InstructionGeckoSetParameter instr = instruction as InstructionGeckoSetParameter;
            instr.ResolveVariables(this, progress);
            instr.Name = ReplaceEscapeCharacters(instr.Name);
            instr.Value = ReplaceEscapeCharacters(instr.Value);

            try
            {
              string formattedValue = "";
              try
              {
                // Int32.MinValue marks a value that did not parse, so that exact number cannot be
                // set. The name must be a ParameterE member name or number. On success the
                // settings are saved and applied, and the value text is stored. An unparsed value
                // stores "", and an unsupported parameter stores the error text.
                int value = Int32.MinValue;
                try
                {
                  value = Int32.Parse(instr.Value);
                }
                catch
                {
                }

                InstructionParameter.ParameterE parameter;
                if (value > Int32.MinValue && System.Enum.TryParse(instr.Name, out parameter) == true)
                {
                  switch (parameter)
                  {
                    case InstructionParameter.ParameterE.Size:
                      GeckoMiniTerm.GeckoSettings.CommonSize = value;
                      break;
                    case InstructionParameter.ParameterE.WriteToLogInS:
                      GeckoMiniTerm.GeckoSettings.CommonWriteToLogInS = value;
                      break;
                    case InstructionParameter.ParameterE.WriteToReportInS:
                      GeckoMiniTerm.GeckoSettings.CommonWriteToReportInS = value;
                      break;
                    case InstructionParameter.ParameterE.ReadFromInstrumentInS:
                      GeckoMiniTerm.GeckoSettings.CommonReadFromInstrumentInS = value;
                      break;
                    case InstructionParameter.ParameterE.ReadTimeLimitInS:
                      GeckoMiniTerm.GeckoSettings.CommonReadTimeLimitInS = value;
                      break;
                    default:
                      formattedValue = "Parameter error: Parameter '" + parameter.ToString() + "' not supported'" + Environment.NewLine;
                      break;
                  }

                  if (string.IsNullOrEmpty(formattedValue) == true)
                  {
                    GeckoMiniTerm.GeckoSettings.Serialize();
                    GeckoMiniTerm.Controller.SettingsChanged(null, ScriptNRunLib.Gecko4ScriptNRun.Reason.Apply);

                    formattedValue = instr.Value;
                  }
                }
              }
              catch
              {
              }
              UpdateVariableMap(instr.Variable, formattedValue);
            }
            catch (Exception ex)
            {
              if (progress != null)
              {
                progress.Report(new VMMiniTerm.ReportInfoBase("Invalid value(s)" + Environment.NewLine + instr.ToParameterOutput(true) + Environment.NewLine + "Exception:" + Environment.NewLine + ex.Message));
              }
            }
            ++i;
            continue;
          }
          // Reached by device commands and by any instruction type that has no branch above; every
          // other step continues on its own.
          ++i;
        }
        catch (Exception ex)
        {
          // Any exception a step does not catch itself shows an error box and ends the run with
          // false. The cleanup below still runs.
          InstructionBase.ShowError("Exception occurred!" + Environment.NewLine + ex.Message, "MiniTerm: Script");
          result = false;
          break;
        }
      }

      // Readers get their cancel request before the connections are closed; the request does not
      // wait for them to end.
      BackgroundReadersShutdownAll();
      RS232CloseAll(GeckoMiniTerm);
      return result;
    }
    #endregion

    #region Tools

    /// <summary>
    /// The RS232 and TCP steps store these names in their result variables.
    /// </summary>
    enum ResultE
    {
      SUCCESS,
      FAILED
    };

    /// <summary>
    /// Collects every match of a pattern in a text, with each match's full text and the text of all
    /// its groups, for the regex steps. Match numbers in the methods below count from 1 and group
    /// numbers from 0, with group 0 being the full match.
    /// </summary>
    public class RegexMatches
    {
      public enum CountModeE
      {
        FullMatch,
        Group,
        All
      };

      public List<RegexMatch> Matches { get; set; } = new List<RegexMatch>();
      public RegexMatches() { }

      public RegexMatches(string pattern, string text)
      {
        Analyse(pattern, text);
      }

      /// <summary>
      /// Walks the matches with Match and NextMatch. Each match's group list starts with group 0
      /// and includes groups that did not take part, as empty text. Calling it again appends to the
      /// existing list.
      /// </summary>
      public void Analyse(string pattern, string text)
      {
        Regex pattern2 = new Regex(pattern);
        Match match = pattern2.Match(text);
        while (match.Success == true)
        {
          RegexMatch regexMatch = new RegexMatch();
          regexMatch.FullMatch = match.Value;
          foreach (object group in match.Groups)
          {
            regexMatch.Groups.Add(group.ToString());
          }
          Matches.Add(regexMatch);
          match = match.NextMatch();
        }
      }

      /// <summary>
      /// True when at least matchNumber matches exist. matchNumber counts from 1 and must be at
      /// least 1 for the indexing that follows in the callers; RegexFind ensures this.
      /// </summary>
      public bool HasMatch(int matchNumber)
      {
        return Matches.Count >= matchNumber;
      }

      public bool HasMatch(int matchNumber, int groupNumber)
      {
        bool result = false;
        if (this.HasMatch(matchNumber) == true)
        {
          result = Matches[matchNumber - 1].HasGroupNumber(groupNumber);
        }
        return result;
      }

      /// <summary>
      /// With the priority flag set, a request for group 0 returns group 1 when the match has one.
      /// A missing match or group gives "".
      /// </summary>
      public string GetMatch(int matchNumber, int groupNumber, bool prioriseFirstGroupBeforeFullMatch = false)
      {
        string result = "";
        if (prioriseFirstGroupBeforeFullMatch == true && groupNumber == 0 && HasMatch(matchNumber, 1))
        {
          groupNumber = 1;
        }
        if (this.HasMatch(matchNumber, groupNumber) == true)
        {
          result = Matches[matchNumber - 1].Groups[groupNumber].ToString();
        }
        return result;
      }

      /// <summary>
      /// FullMatch counts one per match, Group counts the capture groups of every match, and All
      /// adds both. Two matches of a pattern with two groups give 2, 4 and 6.
      /// </summary>
      public int GetCount(CountModeE countMode)
      {
        int count = 0;
        foreach (RegexMatch regexMatch in Matches)
        {
          for (int i = 0; i < regexMatch.Groups.Count; ++i)
          {
            if (i == 0 && (countMode == CountModeE.All || countMode == CountModeE.FullMatch))
            {
              ++count;
            }
            else if (i > 0 && (countMode == CountModeE.All || countMode == CountModeE.Group))
            {
              ++count;
            }
          }
        }
        return count;
      }
    }

    /// <summary>
    /// One match: FullMatch holds the matched text and Groups holds the text of every group by
    /// number, with Groups[0] equal to FullMatch.
    /// </summary>
    public class RegexMatch
    {
      public string FullMatch { get; set; } = null;
      public List<string> Groups { get; set; } = new List<string>();
      /// <summary>
      /// Group numbers count from 0, so a match with two capture groups has three entries and
      /// accepts numbers 0 to 2.
      /// </summary>
      public bool HasGroupNumber(int groupNumber)
      {
        return Groups.Count > groupNumber;
      }
    }

    /// <summary>
    /// Turns escape sequences written in script text into characters with Regex.Unescape: for
    /// example, "\r\n" becomes carriage return and line feed, and "\t" a tab. A null argument
    /// throws ArgumentNullException.
    /// </summary>
    public static string ReplaceEscapeCharacters(string variable)
    {
      variable = Regex.Unescape(variable);
      return variable;
    }
    #endregion
  }
}
