/*
 * Builds request telegrams for a device-side server, sends them through an ITelegramCommunication
 * and turns the typed reply payloads into plain results, while recording problems in a shared
 * ProgressMessages collector. Almost every request method has the same shape: fill the Control
 * with source and destination, wrap a request data object in a MessageV1 with a key, call
 * SendRequest, then branch on the runtime type of Payload.Data (the expected reply type,
 * DataCmnResultV1, DataCmnErrorV1, or anything else). Most overloads without an out parameter
 * forward to a variant that also hands back the raw reply payload. The batch methods over
 * Instruments run queries in parallel, gather results under a lock in a dictionary, and write them
 * back to the instrument objects only after the parallel loop ends. Many success flags are
 * computed as !messages.HasErrors, so an error already in the collector makes later calls that
 * share it report failure too.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;

namespace TelegramLib
{
  /// <summary>
  /// Holds only static request helpers and nested data types; the outer class keeps no state of its
  /// own.
  /// </summary>
  public class TelegramCommunication
  {
    /// <summary>
    /// One status entry. Its text is built once in the constructor and the setters are private, so
    /// the entry cannot change after it is created.
    /// </summary>
    public class ProgressMessage : INotifyPropertyChanged
    {
      public event PropertyChangedEventHandler PropertyChanged;
      protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
      {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }
      /// <summary>
      /// Severity of an entry; ProgressMessages filters by it and ranks entries by it in
      /// HighestLevel.
      /// </summary>
      public enum LevelE
      {
        LevelInfo = 0,
        LevelWarning = 1,
        LevelError = 2,
      }
      private string _message = "";
      /// <summary>
      /// The action is prefixed to the text. Example: level Warning, action "GetSmartDevices",
      /// message "D1 | B1: No devices detected" gives Message "GetSmartDevices: D1 | B1: No devices
      /// detected".
      /// </summary>
      public ProgressMessage(LevelE level, string action, string message)
      {
        Level = level;
        Message = action + ": " + message;
      }
      public string Message { get { return _message; } private set { _message = value; OnPropertyChanged(); } }
      public LevelE Level { get { return _level; } private set { _level = value; OnPropertyChanged(); } }
      private LevelE _level;
    }

    /// <summary>
    /// Collector that the request helpers write into. A caller passes one instance through a series
    /// of calls and then reads HasErrors, the string views, or shows it with ShowMessageBox.
    /// </summary>
    public class ProgressMessages : INotifyPropertyChanged
    {
      /// <summary>
      /// Fixed messages; AddStandardMessage maps each one to its text and level.
      /// </summary>
      public enum MessageE
      {
        Warning_UnexpectedResponse,
        Error_NoResponse,
        Error_UnknownResponse,
      }

      public event PropertyChangedEventHandler PropertyChanged;
      protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
      {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }

      /// <summary>
      /// The setter raises PropertyChanged, but Add and Clear on the List&lt;T&gt; do not, and
      /// ShowMessageBox assigns the backing field directly, so it does not raise the event either.
      /// </summary>
      public List<ProgressMessage> Messages { get { return _messages; } private set { _messages = value; OnPropertyChanged(); } }
      public string ErrorsAsString { get { return GetAsString(ProgressMessage.LevelE.LevelError); } }
      public string WarningsAsString { get { return GetAsString(ProgressMessage.LevelE.LevelWarning); } }
      public string InfoAsString { get { return GetAsString(ProgressMessage.LevelE.LevelInfo); } }
      /// <summary>
      /// Always three headed sections, with "-" standing in for an empty section. Example with a
      /// single error "X": "Errors", "X", blank line, "Warnings", "-", blank line, "Info", "-".
      /// </summary>
      public string MessagesAsString { get { return "Errors" + Environment.NewLine + ErrorsAsString + Environment.NewLine + Environment.NewLine + "Warnings" + Environment.NewLine + WarningsAsString + Environment.NewLine + Environment.NewLine + "Info" + Environment.NewLine + InfoAsString; } }
      public bool HasErrors { get { return _messages.Any(m => m.Level == ProgressMessage.LevelE.LevelError); } }
      public bool HasWarnings { get { return _messages.Any(m => m.Level == ProgressMessage.LevelE.LevelWarning); } }
      public bool HasInfo { get { return _messages.Any(m => m.Level == ProgressMessage.LevelE.LevelInfo); } }
      public bool HasEntries { get { return _messages.Count > 0; } }
      /// <summary>
      /// Returns Error if any error exists, else Warning if any warning exists, else Info. It also
      /// returns Info for an empty list.
      /// </summary>
      public ProgressMessage.LevelE HighestLevel { get
        {
          return HasErrors ? ProgressMessage.LevelE.LevelError : (HasWarnings ? ProgressMessage.LevelE.LevelWarning : ProgressMessage.LevelE.LevelInfo);
        }
      }
      /// <summary>
      /// Joins the Message texts of the matching entries with newlines, with no trailing newline,
      /// and returns "-" when nothing matches, so no section in MessagesAsString is blank.
      /// </summary>
      private string GetAsString(ProgressMessage.LevelE level)
      {
        string s = "";

        var messages = _messages.Where(m => m.Level == level);
        if (messages.Count() > 0)
        {
          foreach (var message in messages)
          {
            if (s.Length > 0)
            {
              s += Environment.NewLine;
            }
            s += message.Message;
          }
        }
        else
        {
          s = "-";
        }

        return s;
      }
      /// <summary>
      /// Backing list. Several parallel batch helpers add to it at the same time, which is why the
      /// add path below takes _messagesLock.
      /// </summary>
      private List<ProgressMessage> _messages = new List<ProgressMessage>();
      /// <summary>
      /// Same as the overload below, with no module segment in the text.
      /// </summary>
      public void AddFirmwareMessages(string action, string destination, string boardLabel, DataCmnErrorV1 cmnError)
      {
        AddFirmwareMessages(action, destination, boardLabel, null, cmnError);
      }
      /// <summary>
      /// Every string in cmnError.Errors becomes its own Error-level entry. The device helpers pass
      /// the port as module, so those entries read "destination | board | port: text".
      /// </summary>
      public void AddFirmwareMessages(string action, string destination, string boardLabel, string module, DataCmnErrorV1 cmnError)
      {
        // An empty Errors list adds nothing, so a firmware error reply with no texts leaves
        // HasErrors unchanged.
        foreach (string message in cmnError.Errors)
        {
          if (string.IsNullOrEmpty(module))
          {
            AddMessage(ProgressMessage.LevelE.LevelError, action, destination, boardLabel, message);
          }
          else
          {
            AddMessage(ProgressMessage.LevelE.LevelError, action, destination, boardLabel, module, message);
          }
        }
      }

      /// <summary>
      /// Only AddMessage(ProgressMessage) takes this lock; ClearMessages and the read-only
      /// properties do not.
      /// </summary>
      private readonly object _messagesLock = new object();

      /// <summary>
      /// Every other add overload ends up here, so this is the one place where entries are added
      /// under the lock.
      /// </summary>
      public void AddMessage(ProgressMessage message)
      {
        lock (_messagesLock)
        {
          Messages.Add(message);
        }
      }

      public void AddMessage(ProgressMessage.LevelE level, string action, string destination, string boardLabel, string message)
      {
        AddMessage(level, action, destination, boardLabel, null, message);
      }

      /// <summary>
      /// Builds "destination | boardLabel[ | module]: message", and ProgressMessage then prefixes
      /// the action. Example: ("Init", "D1", "B1", "COM3", "No response") gives "Init: D1 | B1 |
      /// COM3: No response". A null or empty module drops its segment.
      /// </summary>
      public void AddMessage(ProgressMessage.LevelE level, string action, string destination, string boardLabel, string module, string message)
      {
        string s = destination + " | " + boardLabel;
        if (!string.IsNullOrEmpty(module))
        {
          s += " | " + module;
        }
        s += ": " + message;
        AddMessage(new ProgressMessage(level, action, s));
      }

      public void AddStandardMessage(string action, string destination, string boardLabel, ProgressMessages.MessageE message)
      {
        AddStandardMessage(action, destination, boardLabel, null, message);
      }

      /// <summary>
      /// Unexpected response is added as a warning, and No response and Unknown response as errors.
      /// A value not listed in the switch would keep the Info level and an empty text.
      /// </summary>
      public void AddStandardMessage(string action, string destination, string boardLabel, string module, ProgressMessages.MessageE message)
      {
        string s = "";
        ProgressMessage.LevelE l = ProgressMessage.LevelE.LevelInfo;

        switch (message)
        {
          case ProgressMessages.MessageE.Warning_UnexpectedResponse:
            s += "Unexpected response"; l = ProgressMessage.LevelE.LevelWarning;
            break;
          case ProgressMessages.MessageE.Error_NoResponse:
            s += "No response"; l = ProgressMessage.LevelE.LevelError;
            break;
          case ProgressMessages.MessageE.Error_UnknownResponse:
            s += "Unknown response"; l = ProgressMessage.LevelE.LevelError;
            break;
        }
        AddMessage(l, action, destination, boardLabel, module, s);
      }
      /// <summary>
      /// Clears the list without taking _messagesLock and without raising PropertyChanged.
      /// </summary>
      public void ClearMessages()
      {
        Messages.Clear();
      }

      /// <summary>
      /// A non-null argument makes this instance take over that collector's list object, so both
      /// then share one list and later adds through either one show up in both. Passing null shows
      /// this instance's own entries.
      /// </summary>
      public void ShowMessageBox(ProgressMessages messages, bool showHelpText = true)
      {
        if (messages != null)
        {
          _messages = messages._messages;
        }
        // MessagesAsString always contains its section headings, so this test is true even for an
        // empty list, and the box is then shown with the Information icon.
        if (!string.IsNullOrEmpty(MessagesAsString))
        {
          MessageBoxImage messageBoxImage = MessageBoxImage.Information;
          // The icon follows the most severe level present, so a single error outranks any number
          // of warnings.
          switch (HighestLevel)
          {
            case ProgressMessage.LevelE.LevelError:
              messageBoxImage = MessageBoxImage.Error;
              break;
            case ProgressMessage.LevelE.LevelWarning:
              messageBoxImage = MessageBoxImage.Warning;
              break;
            case ProgressMessage.LevelE.LevelInfo:
              messageBoxImage = MessageBoxImage.Information;
              break;
          }

          string s = MessagesAsString;
          if (showHelpText)
          {
            s += Environment.NewLine + Environment.NewLine + "(Click into the status bar to reopen this error dialog)";
          }
          // The WPF MessageBox is modal and blocks the calling thread until the user clicks OK.
          MessageBox.Show(s, "Smart device status", MessageBoxButton.OK, messageBoxImage);
        }
      }
    }

    /// <summary>
    /// Key/value pair filled by GetParameters. Keys come from the reply's ParamIds and values from
    /// the reply's results at the same index.
    /// </summary>
    public class Parameter
    {
      public string Key { get; set; }
      public string Value { get; set; }
    }

    /// <summary>
    /// Device info entries in the form the SetSmartDeviceInfo request takes as input.
    /// </summary>
    public class Parameters : List<SmartDeviceInfo>
    {
      /// <summary>
      /// Maps each entry to new SetSmartDeviceInfo(Name, Value) and keeps the order; an empty list
      /// gives an empty list.
      /// </summary>
      public List<SetSmartDeviceInfo> ToSetSmartDeviceInfoList()
      {
        List<SetSmartDeviceInfo> castedList = new List<SetSmartDeviceInfo>();
        this.ForEach(i => castedList.Add(new SetSmartDeviceInfo(i.Name, i.Value)));
        return castedList;
      }
    }

    /// <summary>
    /// Bindable pair of a destination and the architectures reported for it.
    /// </summary>
    public class Architecture : INotifyPropertyChanged
    {
      public event PropertyChangedEventHandler PropertyChanged;
      protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
      {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }

      private string _destination;
      public string Destination
      {
        get
        {
          return _destination;
        }
        set
        {
          // The equality guard skips the notification when the value is unchanged. The SmartDevice
          // setters use the same pattern.
          if (value == _destination)
            return;
          _destination = value;
          OnPropertyChanged();
        }
      }
      private System.Collections.ObjectModel.ObservableCollection<SmartDeviceArchitecture> _architectures = new System.Collections.ObjectModel.ObservableCollection<SmartDeviceArchitecture>();
      public System.Collections.ObjectModel.ObservableCollection<SmartDeviceArchitecture> Architectures
      {
        get
        {
          return _architectures;
        }
        // Unlike Destination, this setter notifies on every assignment, even when the same
        // collection instance is assigned again.
        set
        {
          _architectures = value;
          OnPropertyChanged();
        }
      }
    }

    /// <summary>
    /// Bindable view of one device. Destination and BoardLabel identify the instrument it was found
    /// on, and Port selects the device on that instrument in later requests.
    /// </summary>
    public class SmartDevice : INotifyPropertyChanged
    {
      public event PropertyChangedEventHandler PropertyChanged;
      protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
      {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }

      /// <summary>
      /// Id and Sn split Destination at underscores. Example: "A12_3456" gives Id "A12" and Sn
      /// "3456"; "A_B_C" gives "A" and "B" and ignores the rest. Without an underscore both are
      /// null.
      /// </summary>
      public string Id
      {
        get
        {
          // Id and Sn are computed on each read, so a change to Destination raises PropertyChanged
          // for Destination only, not for Id or Sn.
          return (string.IsNullOrEmpty(Destination) || !Destination.Contains("_")) ? null : Destination.Split('_')[0];
        }
      }
      public string Sn
      {
        get
        {
          return (string.IsNullOrEmpty(Destination) || !Destination.Contains("_")) ? null : Destination.Split('_')[1];
        }
      }

      private string _destination;
      public string Destination
      {
        get { return _destination; }
        set
        {
          if (value == _destination)
            return;
          _destination = value;
          OnPropertyChanged();
        }
      }

      private string _boardLabel;
      public string BoardLabel
      {
        get { return _boardLabel; }
        set
        {
          if (value == _boardLabel)
            return;
          _boardLabel = value;
          OnPropertyChanged();
        }
      }

      private string _port;
      public string Port
      {
        get { return _port; }
        set
        {
          if (value == _port)
            return;
          _port = value;
          OnPropertyChanged();
        }
      }
      private string _model;
      public string Model
      {
        get { return _model; }
        set
        {
          if (value == _model)
            return;
          _model = value;
          OnPropertyChanged();
        }
      }

      private string _serial;
      public string Serial
      {
        get { return _serial; }
        set
        {
          if (value == _serial)
            return;
          _serial = value;
          OnPropertyChanged();
        }
      }

      private string _description;
      public string Description
      {
        get { return _description; }
        set
        {
          if (value == _description)
            return;
          _description = value;
          OnPropertyChanged();
        }
      }

      private string _state;
      public string State
      {
        get { return _state; }
        set
        {
          if (value == _state)
            return;
          _state = value;
          OnPropertyChanged();
        }
      }

      /// <summary>
      /// The setter notifies only when a different collection instance is assigned. Adding or
      /// removing items is reported by the ObservableCollection's own CollectionChanged event.
      /// </summary>
      private System.Collections.ObjectModel.ObservableCollection<SmartDeviceInfo> _parameter = new System.Collections.ObjectModel.ObservableCollection<SmartDeviceInfo>();
      public System.Collections.ObjectModel.ObservableCollection<SmartDeviceInfo> Parameters
      {
        get { return _parameter; }
        set
        {
          if (value == _parameter)
            return;
          _parameter = value;
          OnPropertyChanged();
        }
      }
    }

    /// <summary>
    /// Plain holder with no change notifications. Architectures and SmartDevices start empty and
    /// are filled by the GetArchitectures and GetSmartDevices overloads that take an Instrument.
    /// </summary>
    public class Instrument
    {
      public string Destination { get; set; }
      public string BoardLabel { get; set; }
      public List<SmartDeviceArchitecture> Architectures { get; set; } = new List<SmartDeviceArchitecture>();
      public List<SmartDevice> SmartDevices { get; set; } = new List<SmartDevice>();
      public Instrument(string destination, string boardLabel)
      {
        Destination = destination;
        BoardLabel = boardLabel;
      }
    }
    public class Instruments : List<Instrument>
    {
      /// <summary>
      /// Concatenates devices in instrument order and then in device order. The list holds the same
      /// SmartDevice objects, so editing an item changes the instrument's device too.
      /// </summary>
      public List<SmartDevice> GetFlatListOfSmartDevices()
      {
        List<SmartDevice> flatList = new List<SmartDevice>();
        ForEach(i => i.SmartDevices.ForEach(d => flatList.Add(d)));
        return flatList;
      }
    }

    #region Errors...
    public static List<Error> GetErrors(string source, string destination, string boardLabel, ITelegramCommunication communication, ProgressMessages messages)
    {
      // if no out parameter required [Mar2023]
      return GetErrors(source, destination, boardLabel, communication, messages, out DataBase payloadData);
    }

    /// <summary>
    /// Returns an empty list rather than null when there is no reply or the reply is unexpected.
    /// Only a DataGetErrorsResV1 reply fills the list. A DataCmnErrorV1 reply is recorded as
    /// "Unknown response", not as its firmware texts.
    /// </summary>
    public static List<Error> GetErrors(string source, string destination, string boardLabel, ITelegramCommunication communication, ProgressMessages messages, out DataBase payloadData)
    {
      Telegram telegram = new Telegram();

      ControlV0_1 control = new ControlV0_1()
      {
        Source = source,
        Destination = destination
      };
      telegram.Control = control;
      // Assigned before sending, so the out value is null on every path where no reply payload
      // arrived.
      payloadData = null;

      string action = "GetErrors";

      List<Error> errors = new List<Error>();
      DataGetErrorsReqV1 req = new DataGetErrorsReqV1();
      MessageV1 payload = new MessageV1(MessageV1.MsgTypeE.Request, MessageV1.KeyE.GetErrors, req);
      telegram.Payload = payload;

      // SendRequest may return null, or a telegram without a payload; both cases are reported as
      // "No response".
      Telegram serverReqRes = communication.SendRequest(telegram);

      if ((serverReqRes == null) || (serverReqRes.Payload == null))
      {
        messages.AddStandardMessage(action, destination, boardLabel, ProgressMessages.MessageE.Error_NoResponse);
      }
      else
      {
        // The raw data is handed out whatever its type, so a caller can inspect error or result
        // replies that produced no list.
        payloadData = serverReqRes.Payload.Data;

        if (payloadData is DataGetErrorsResV1)
        {
          // The reply's Errors list is returned as is; if the reply carries null, this method
          // returns null despite the empty-list default.
          errors = (serverReqRes.Payload.Data as DataGetErrorsResV1).Errors;
        }
        else if (payloadData is DataCmnResultV1)
        {
          // any container not expected for GetErrors
        }
        else if (payloadData is DataCmnErrorV1)
        {
          messages.AddStandardMessage(action, destination, boardLabel, ProgressMessages.MessageE.Error_UnknownResponse);
        }
        else
        {
          messages.AddStandardMessage(action, destination, boardLabel, ProgressMessages.MessageE.Error_UnknownResponse);
        }
      }

      return errors;
    }
    #endregion//Errors...

    #region Parameters...
    /// <summary>
    /// Splits on commas with no trimming and no removal of empty items. Example: "a, b" gives ["a",
    /// " b"] and "" gives [""]. A null string throws when Split is called.
    /// </summary>
    public static List<Parameter> GetParameters(string source, string destination, string boardLabel, string paramIdsAsString, ITelegramCommunication communication, ProgressMessages messages)
    {
      List<string> paramIds = paramIdsAsString.Split(new char[] { ',' }).ToList<string>();
      return GetParameters(source, destination, boardLabel, paramIds, communication, messages);
    }

    public static List<Parameter> GetParameters(string source, string destination, string boardLabel, List<string> paramIds, ITelegramCommunication communication, ProgressMessages messages)
    {
      // if no out parameter required [Mar2023]
      return GetParameters(source, destination, boardLabel, paramIds, communication, messages, out DataBase payloadData);
    }

    /// <summary>
    /// Returns null on no reply, on a result or error reply, and also when the reply lists zero
    /// ParamIds. It never returns an empty list.
    /// </summary>
    public static List<Parameter> GetParameters(string source, string destination, string boardLabel, List<string> paramIds, ITelegramCommunication communication, ProgressMessages messages, out DataBase payloadData)
    {
      List<Parameter> parameters = null;
      Telegram telegram = new Telegram();

      ControlV0_1 control = new ControlV0_1()
      {
        Source = source,
        Destination = destination
      };
      telegram.Control = control;
      payloadData = null;

      string action = "GetParameters";

      DataGetParamsReqV1 req = new DataGetParamsReqV1(paramIds);
      MessageV1 payload = new MessageV1(MessageV1.MsgTypeE.Request, MessageV1.KeyE.GetParams, req);
      telegram.Payload = payload;
      Telegram serverReqRes = communication.SendRequest(telegram);

      if ((serverReqRes == null) || (serverReqRes.Payload == null))
      {
        messages.AddStandardMessage(action, destination, boardLabel, ProgressMessages.MessageE.Error_NoResponse);
      }
      else
      {
        payloadData = serverReqRes.Payload.Data;
        DataGetParamsResV1 dataGetParamsResL1 = payloadData as DataGetParamsResV1;
        if (dataGetParamsResL1 != null)
        {
          payloadData = dataGetParamsResL1;
          var p = dataGetParamsResL1;
          // Pairs ParamIds[i] with Result.Result[i] by index, and result values beyond
          // ParamIds.Count are ignored. Example: ids ["P1","P2"] with results ["5","7"] give P1=5
          // and P2=7.
          if (p.ParamIds.Count > 0)
          {
            parameters = new List<Parameter>();
            for (int i = 0; i < p.ParamIds.Count; i++)
            {
              // The values are taken from the reply as they are; no conversion is done here.
              parameters.Add(new Parameter() { Key = p.ParamIds[i], Value = p.Result.Result[i] });
            }
          }
        }
        else if (payloadData is DataCmnResultV1)
        {
          // any container not expected for GetParameters
        }
        else
        {
          DataCmnErrorV1 dataCmnErrorL1 = payloadData as DataCmnErrorV1;
          if (dataCmnErrorL1 != null)
          {
            messages.AddFirmwareMessages(action, destination, boardLabel, dataCmnErrorL1);
          }
          else
          {
            messages.AddStandardMessage(action, destination, boardLabel, ProgressMessages.MessageE.Error_UnknownResponse);
          }
        }
      }

      return parameters;
    }
    #endregion//Parameters...

    #region ParamDescription...
    /// <summary>
    /// Enum.TryParse here is case-sensitive and also accepts numeric strings. On a parse failure
    /// the method returns null without adding any message.
    /// </summary>
    public static List<ParamDescription> GetParamDescription(string source, string destination, string boardLabel, string paramFullCode, bool recursive, string contentAsString, DataGetParamDescriptionReqV1.PersistencyE persistency, DataGetParamDescriptionReqV1.ModeE mode, string userPassword, ITelegramCommunication communication, ProgressMessages messages, CallbackProgress eventCallback, Func<bool> IsCancelled)
    {
      DataGetParamDescriptionReqV1.ContentE content;
      if (Enum.TryParse(contentAsString, out content))
      {
        return GetParamDescription(source, destination, boardLabel, paramFullCode, recursive, content, persistency, mode, userPassword, communication, messages, eventCallback, IsCancelled);
      }
      return null;
    }

    public static List<ParamDescription> GetParamDescription(string source, string destination, string boardLabel, string paramFullCode, bool recursive, DataGetParamDescriptionReqV1.ContentE content, DataGetParamDescriptionReqV1.PersistencyE persistency, DataGetParamDescriptionReqV1.ModeE mode, string userPassword, ITelegramCommunication communication, ProgressMessages messages, CallbackProgress eventCallback, Func<bool> IsCancelled)
    {
      // if no out parameter required [Mar2023]
      return GetParamDescription(source, destination, boardLabel, paramFullCode, recursive, content, persistency, mode, userPassword, communication, messages, out DataBase payloadData, eventCallback, IsCancelled);
    }

    /// <summary>
    /// Multi-package request: SendRequestLooping calls cbLooping once for each package received,
    /// and the callback collects descriptions from packages that arrive in order. This variant
    /// never writes to messages, and payloadData stays null on every path.
    /// </summary>
    public static List<ParamDescription> GetParamDescription(string source, string destination, string boardLabel, string paramFullCode, bool recursive, DataGetParamDescriptionReqV1.ContentE content, DataGetParamDescriptionReqV1.PersistencyE persistency, DataGetParamDescriptionReqV1.ModeE mode, string userPassword, ITelegramCommunication communication, ProgressMessages messages, out DataBase payloadData, CallbackProgress eventCallback, Func<bool> IsCancelled)
    {
      payloadData = null;
      List<ParamDescription> parameters = null;
      // Number of the next package to accept. The closure captures it, so it persists across
      // callback calls.
      int expectedPackage = 0;
      Telegram telegram = new Telegram();

      ControlV0_1 control = new ControlV0_1()
      {
        Source = source,
        Destination = destination
      };
      telegram.Control = control;

      DataGetParamDescriptionReqV1 req = new DataGetParamDescriptionReqV1(paramFullCode, recursive, content, persistency, mode, userPassword);
      MessageV1 payload = new MessageV1(MessageV1.MsgTypeE.Request, MessageV1.KeyE.GetParamDescription, req);
      telegram.Payload = payload;

      // Forwards progress with packageNr shifted by one and a fixed 0 as the first argument. The
      // callback runs even for packages that are dropped below.
      CallbackLooping cbLooping = delegate (int packageNr, int packagesTotal, int packageSize, int timeoutInMs, string label, Telegram packageTelegram)
      {
        eventCallback?.Invoke(0, packagesTotal, packageNr + 1 /*<-start with 1*/, timeoutInMs, label, packageTelegram);

        // Packages whose data is of another type are ignored and do not advance expectedPackage.
        if ((packageTelegram.Payload.Data) is DataGetParamDescriptionResV1)
        {
          var realPackage = (packageTelegram.Payload.Data as DataGetParamDescriptionResV1);

          // check if package is the expected one
          if (realPackage.PackageNr == expectedPackage)
          {
            // The list is created lazily, so if no package is accepted the method returns null.
            if (parameters == null)
            {
              parameters = new List<ParamDescription>();
            }
            parameters.AddRange(realPackage.Parameters);
            expectedPackage++;
          }
        }
      };

      // A false result maps to null. A true result returns whatever was collected, which may still
      // be null.
      bool b = communication.SendRequestLooping(telegram, cbLooping, IsCancelled: IsCancelled);
      if (b == false)
      {
        return null; // operation cancelled by user
      }

      return parameters;
    }
    #endregion//ParamDescription...

    #region SetParameter...
    /// <summary>
    /// Converts the text to code/value pairs with DataSetParamsReqV1.StringToParams and then
    /// forwards to the list overload.
    /// </summary>
    public static bool SetParameters(string source, string destination, string boardLabel, string paramIdsAsString, ITelegramCommunication communication, ProgressMessages messages)
    {
      List<DataSetParamsReqV1.CodeValue> parameters = DataSetParamsReqV1.StringToParams(paramIdsAsString);
      return SetParameters(source, destination, boardLabel, parameters, communication, messages);
    }

    public static bool SetParameters(string source, string destination, string boardLabel, List<DataSetParamsReqV1.CodeValue> parameters, ITelegramCommunication communication, ProgressMessages messages)
    {
      // if no out parameter required [Mar2023]
      return SetParameters(source, destination, boardLabel, parameters, communication, messages, out DataBase payloadData);
    }

    /// <summary>
    /// Returns true for either a DataSetParamsResV1 or a DataCmnResultV1 reply. It returns false on
    /// no reply, a firmware error, or an unknown reply, and each of those is also recorded in
    /// messages. The result reflects only this call, not earlier entries in the collector.
    /// </summary>
    public static bool SetParameters(string source, string destination, string boardLabel, List<DataSetParamsReqV1.CodeValue> parameters, ITelegramCommunication communication, ProgressMessages messages, out DataBase payloadData)
    {
      Telegram telegram = new Telegram();

      ControlV0_1 control = new ControlV0_1()
      {
        Source = source,
        Destination = destination
      };
      telegram.Control = control;
      payloadData = null;

      string action = "SetParameters";

      bool br = false;
      DataSetParamsReqV1 req = new DataSetParamsReqV1(parameters);
      MessageV1 payload = new MessageV1(MessageV1.MsgTypeE.Request, MessageV1.KeyE.SetParams, req);
      telegram.Payload = payload;
      Telegram serverReqRes = communication.SendRequest(telegram);

      if ((serverReqRes == null) || (serverReqRes.Payload == null))
      {
        messages.AddStandardMessage(action, destination, boardLabel, ProgressMessages.MessageE.Error_NoResponse);
      }
      else
      {
        payloadData = serverReqRes.Payload.Data;
        DataSetParamsResV1 dataSetPar = payloadData as DataSetParamsResV1;
        if (dataSetPar != null)
        {
          payloadData = dataSetPar;    // went through with out errors
          br = true;
        }
        else if (payloadData is DataCmnResultV1)
        {
          br = true;  // went through with out errors
        }
        else
        {
          DataCmnErrorV1 dataCmnError = payloadData as DataCmnErrorV1;
          if (dataCmnError != null)
          {
            messages.AddFirmwareMessages(action, destination, boardLabel, dataCmnError);
          }
          else
          {
            messages.AddStandardMessage(action, destination, boardLabel, ProgressMessages.MessageE.Error_UnknownResponse);
          }
        }
      }

      return br;
    }
    #endregion//SetParameter...

    #region SmartDevice...
    public static List<SmartDevice> GetSmartDevices(string source, string destination, string boardLabel, ITelegramCommunication communication, ProgressMessages messages)
    {
      // if no out parameter required [Mar2023]
      return GetSmartDevices(source, destination, boardLabel, communication, messages, out DataBase payloadData);
    }

    /// <summary>
    /// Returns null on any failure and also when zero devices are reported. Each device gets the
    /// requested destination and boardLabel, and its other fields are copied from the reply item.
    /// </summary>
    public static List<SmartDevice> GetSmartDevices(string source, string destination, string boardLabel, ITelegramCommunication communication, ProgressMessages messages, out DataBase payloadData)
    {
      List<SmartDevice> smartDevices = null;
      Telegram telegram = new Telegram();

      ControlV0_1 control = new ControlV0_1()
      {
        Source = source,
        Destination = destination
      };
      telegram.Control = control;
      payloadData = null;

      string action = "GetSmartDevices";

      DataGetSmartDevicesReqV1 req = new DataGetSmartDevicesReqV1();
      MessageV1 payload = new MessageV1(MessageV1.MsgTypeE.Request, MessageV1.KeyE.GetSmartDevices, req);
      telegram.Payload = payload;

      Telegram serverReqRes = communication.SendRequest(telegram);
      if ((serverReqRes == null) || (serverReqRes.Payload == null))
      {
        messages.AddStandardMessage(action, destination, boardLabel, ProgressMessages.MessageE.Error_NoResponse);
      }
      else
      {
        payloadData = serverReqRes.Payload.Data;
        DataGetSmartDevicesResV1 dataGetSmartDevices = payloadData as DataGetSmartDevicesResV1;
        if (dataGetSmartDevices != null)
        {
          payloadData = dataGetSmartDevices;
          if (dataGetSmartDevices.Devices.Count > 0)
          {
            smartDevices = new List<SmartDevice>();
            dataGetSmartDevices.Devices.ForEach(d =>
              smartDevices.Add(new SmartDevice() { Destination = destination, BoardLabel = boardLabel, Model = d.Model, Serial = d.Serial, Port = d.Port, State = d.State, Description = d.Description }));
          }
          else
          {
            // An empty device list and a bare result reply both count as warnings, so HasErrors
            // stays unchanged.
            messages.AddMessage(ProgressMessage.LevelE.LevelWarning, action, destination, boardLabel, "No devices detected");
          }
        }
        else if (payloadData is DataCmnResultV1)
        {
          messages.AddMessage(ProgressMessage.LevelE.LevelWarning, action, destination, boardLabel, "No devices detected");
        }
        else
        {
          DataCmnErrorV1 dataCmnError = payloadData as DataCmnErrorV1;
          if (dataCmnError != null)
          {
            messages.AddFirmwareMessages(action, destination, boardLabel, dataCmnError);
          }
          else
          {
            messages.AddStandardMessage(action, destination, boardLabel, ProgressMessages.MessageE.Error_UnknownResponse);
          }
        }
      }

      return smartDevices;
    }

    public static bool GetSmartDevices(string source, ref Instrument instrument, ITelegramCommunication communication, ProgressMessages messages)
    {
      // if no out parameter required [Mar2023]
      return GetSmartDevices(source, ref instrument, communication, messages, out DataBase payloadData);
    }

    /// <summary>
    /// instrument.SmartDevices is replaced only when the query returned a list; on failure or an
    /// empty reply the old devices remain.
    /// </summary>
    public static bool GetSmartDevices(string source, ref Instrument instrument, ITelegramCommunication communication, ProgressMessages messages, out DataBase payloadData)
    {
      bool found = false;

      List<SmartDevice> smartDevices = GetSmartDevices(source, instrument.Destination, instrument.BoardLabel, communication, messages, out payloadData);
      if (smartDevices != null)
      {
        instrument.SmartDevices = smartDevices;
        found = true;
      }
      return found;
    }

    /// <summary>
    /// Queries every instrument at the same time using the same messages collector. Devices are
    /// gathered in sharedDictionary under lockMe and applied after the parallel loop ends.
    /// Instruments that fail or report no devices keep their old lists. The result is false if the
    /// collector holds any error, including errors recorded before this call.
    /// </summary>
    public static bool GetSmartDevices(string source, ref Instruments instruments, ITelegramCommunication communication, ProgressMessages messages)
    {
      Dictionary<Instrument, List<SmartDevice>> sharedDictionary = new Dictionary<Instrument, List<SmartDevice>>();
      object lockMe = new object();
      Parallel.ForEach(instruments, instrument =>
      {
        var smartDevices = GetSmartDevices(source, instrument.Destination, instrument.BoardLabel, communication, messages);
        if ((smartDevices != null) && (smartDevices.Count > 0))
        {
          lock (lockMe)
          {
            List<SmartDevice> sds = new List<SmartDevice>();
            smartDevices.ForEach(i => sds.Add(i));
            // Dictionary.Add throws on a duplicate key, so the same Instrument object appearing
            // twice in instruments makes Parallel.ForEach throw an AggregateException.
            sharedDictionary.Add(instrument, sds);
          }
        }
      });

      // The write-back runs after Parallel.ForEach returns, so the SmartDevices lists are changed
      // on the calling thread only.
      foreach (var item in sharedDictionary)
      {
        item.Key.SmartDevices.Clear();
        item.Value.ForEach(v => item.Key.SmartDevices.Add(v));
      }

      return !messages.HasErrors;
    }

    public static List<SmartDeviceArchitecture> GetArchitectures(string source, string destination, string boardLabel, ITelegramCommunication communication, ProgressMessages messages)
    {
      // if no out parameter required [Mar2023]
      return GetArchitectures(source, destination, boardLabel, communication, messages, out DataBase payloadData);
    }

    /// <summary>
    /// A reply with a null Architectures gives a warning and returns null. A non-null but empty
    /// Architectures returns an empty list with no warning, which differs from GetSmartDevices.
    /// </summary>
    public static List<SmartDeviceArchitecture> GetArchitectures(string source, string destination, string boardLabel, ITelegramCommunication communication, ProgressMessages messages, out DataBase payloadData)
    {
      List<SmartDeviceArchitecture> smartDeviceArchitectures = null;
      Telegram telegram = new Telegram();

      ControlV0_1 control = new ControlV0_1()
      {
        Source = source,
        Destination = destination
      };
      telegram.Control = control;
      payloadData = null;

      string action = "GetArchitectures";

      DataGetSmartDeviceArchitecturesReqV1 req = new DataGetSmartDeviceArchitecturesReqV1();
      MessageV1 payload = new MessageV1(MessageV1.MsgTypeE.Request, MessageV1.KeyE.GetSmartDeviceArchitectures, req);
      telegram.Payload = payload;

      Telegram serverReqRes = communication.SendRequest(telegram);
      if ((serverReqRes == null) || (serverReqRes.Payload == null))
      {
        messages.AddStandardMessage(action, destination, boardLabel, ProgressMessages.MessageE.Error_NoResponse);
      }
      else
      {
        payloadData = serverReqRes.Payload.Data;
        if (payloadData is DataGetSmartDeviceArchitecturesResV1)
        {
          DataGetSmartDeviceArchitecturesResV1 getPramArch = serverReqRes.Payload.Data as DataGetSmartDeviceArchitecturesResV1;
          if ((getPramArch != null) && (getPramArch.Architectures != null))
          {
            smartDeviceArchitectures = new List<SmartDeviceArchitecture>();
            foreach (var item in getPramArch.Architectures)
            {
              smartDeviceArchitectures.Add(item);
            }
          }
          else
          {
            messages.AddMessage(ProgressMessage.LevelE.LevelWarning, action, destination, boardLabel, "No architecture detected");
          }
        }
        else if (payloadData is DataCmnResultV1)
        {
          messages.AddMessage(ProgressMessage.LevelE.LevelWarning, action, destination, boardLabel, "No architecture detected");
        }
        else
        {
          DataCmnErrorV1 dataCmnError = payloadData as DataCmnErrorV1;
          if (dataCmnError != null)
          {
            messages.AddFirmwareMessages(action, destination, boardLabel, dataCmnError);
          }
          else
          {
            messages.AddStandardMessage(action, destination, boardLabel, ProgressMessages.MessageE.Error_UnknownResponse);
          }
        }
      }

      return smartDeviceArchitectures;
    }
    public static bool GetArchitectures(string source, ref Instrument instrument, ITelegramCommunication communication, ProgressMessages messages)
    {
      // if no out parameter required [Mar2023]
      return GetArchitectures(source, ref instrument, communication, messages, out DataBase payloadData);
    }

    public static bool GetArchitectures(string source, ref Instrument instrument, ITelegramCommunication communication, ProgressMessages messages, out DataBase payloadData)
    {
      // Clearing first means that a failed query leaves the instrument with no architectures
      // rather than its previous ones.
      instrument.Architectures.Clear();

      List<SmartDeviceArchitecture> smartDeviceArchitectures = GetArchitectures(source, instrument.Destination, instrument.BoardLabel, communication, messages, out payloadData);
      if ((smartDeviceArchitectures != null) && (smartDeviceArchitectures.Count > 0))
      {
        var architectures = instrument.Architectures;
        smartDeviceArchitectures.ForEach(a => architectures.Add(a));
      }
      return !messages.HasErrors;
    }

    public static bool SmartDeviceInitialize(string source, string destination, string boardLabel, string port, string model, int version, ITelegramCommunication communication, ProgressMessages messages, CallbackProgress eventCallback)
    {
      // if no out parameter required [Mar2023]
      return SmartDeviceInitialize(source, destination, boardLabel, port, model, version, communication, messages, out DataBase payloadData, eventCallback);
    }

    /// <summary>
    /// The port is passed as the module, so every entry reads "destination | board | port". A
    /// success reply adds nothing. A bare result reply adds only a warning and therefore does not
    /// change the result.
    /// </summary>
    public static bool SmartDeviceInitialize(string source, string destination, string boardLabel, string port, string model, int version, ITelegramCommunication communication, ProgressMessages messages, out DataBase payloadData, CallbackProgress eventCallback)
    {
      Telegram telegram = new Telegram();

      ControlV0_1 control = new ControlV0_1()
      {
        Source = source,
        Destination = destination
      };
      telegram.Control = control;
      payloadData = null;

      string action = "SmartDeviceInitialize";

      DataInitializeSmartDeviceReqV1 req = new DataInitializeSmartDeviceReqV1();
      req.Port = port;
      req.Architecture = model;
      // The version is sent as its decimal string; for example 3 becomes "3".
      req.Version = version.ToString();
      MessageV1 payload = new MessageV1(MessageV1.MsgTypeE.Request, MessageV1.KeyE.InitializeSmartDevice, req);
      telegram.Payload = payload;

      Telegram serverReqRes = communication.SendRequest(telegram, eventCallback, 15000);
      if ((serverReqRes == null) || (serverReqRes.Payload == null))
      {
        messages.AddStandardMessage(action, destination, boardLabel, port, ProgressMessages.MessageE.Error_NoResponse);
      }
      else
      {
        payloadData = serverReqRes.Payload.Data;
        if (payloadData is DataInitializeSmartDeviceResV1)
        {
          // went through with out errors
        }
        else if (payloadData is DataCmnResultV1)
        {
          messages.AddStandardMessage(action, destination, boardLabel, port, ProgressMessages.MessageE.Warning_UnexpectedResponse);
        }
        else
        {
          DataCmnErrorV1 dataCmnError = payloadData as DataCmnErrorV1;
          if (dataCmnError != null)
          {
            messages.AddFirmwareMessages(action, destination, boardLabel, port, dataCmnError);
          }
          else
          {
            messages.AddStandardMessage(action, destination, boardLabel, port, ProgressMessages.MessageE.Error_UnknownResponse);
          }
        }
      }

      return !messages.HasErrors;
    }

    public static bool SetSmartDeviceInfo(string source, string destination, string boardLabel, string port, Parameters parameters, ITelegramCommunication communication, ProgressMessages messages, CallbackProgress eventCallback)
    {
      // if no out parameter required [Mar2023]
      return SetSmartDeviceInfo(source, destination, boardLabel, port, parameters, communication, messages, out DataBase payloadData, eventCallback);
    }

    /// <summary>
    /// The reply handling is the reverse of SmartDeviceInitialize: a DataCmnResultV1 reply counts
    /// as success, and a DataSetSmartDeviceInfoResV1 reply is recorded as an unexpected-response
    /// warning. Neither adds an error, so both return true unless the collector already holds
    /// errors.
    /// </summary>
    public static bool SetSmartDeviceInfo(string source, string destination, string boardLabel, string port, Parameters parameters, ITelegramCommunication communication, ProgressMessages messages, out DataBase payloadData, CallbackProgress eventCallback)
    {
      Telegram telegram = new Telegram();

      ControlV0_1 control = new ControlV0_1()
      {
        Source = source,
        Destination = destination
      };
      telegram.Control = control;
      payloadData = null;

      string action = "SetSmartDeviceInfo";

      DataSetSmartDeviceInfoReqV1 req = new DataSetSmartDeviceInfoReqV1();
      req.Port = port;
      req.DeviceInfos = parameters.ToSetSmartDeviceInfoList();
      MessageV1 payload = new MessageV1(MessageV1.MsgTypeE.Request, MessageV1.KeyE.SetSmartDeviceInfo, req);
      telegram.Payload = payload;

      Telegram serverReqRes = communication.SendRequest(telegram, eventCallback, 15000);
      if ((serverReqRes == null) || (serverReqRes.Payload == null))
      {
        messages.AddStandardMessage(action, destination, boardLabel, port, ProgressMessages.MessageE.Error_NoResponse);
      }
      else
      {
        payloadData = serverReqRes.Payload.Data;
        if (payloadData is DataSetSmartDeviceInfoResV1)
        {
          messages.AddStandardMessage(action, destination, boardLabel, port, ProgressMessages.MessageE.Warning_UnexpectedResponse);
        }
        else if (payloadData is DataCmnResultV1)
        {
          // went through with out errors
        }
        else
        {
          DataCmnErrorV1 dataCmnError = payloadData as DataCmnErrorV1;
          if (dataCmnError != null)
          {
            messages.AddFirmwareMessages(action, destination, boardLabel, port, dataCmnError);
          }
          else
          {
            messages.AddStandardMessage(action, destination, boardLabel, port, ProgressMessages.MessageE.Error_UnknownResponse);
          }
        }
      }

      return !messages.HasErrors;
    }
    public static bool SetSmartDeviceInfo(string source, Instrument instrument, string port, Parameters parameters, ITelegramCommunication communication, ProgressMessages messages, CallbackProgress eventCallback)
    {
      // if no out parameter required [Mar2023]
      return SetSmartDeviceInfo(source, instrument.Destination, instrument.BoardLabel, port, parameters, communication, messages, out DataBase payloadData, eventCallback);
    }

    public static bool SetSmartDeviceInfo(string source, Instrument instrument, string port, Parameters parameters, ITelegramCommunication communication, ProgressMessages messages, out DataBase payloadData, CallbackProgress eventCallback)
    {
      return SetSmartDeviceInfo(source, instrument.Destination, instrument.BoardLabel, port, parameters, communication, messages, out payloadData, eventCallback);
    }

    /// <summary>
    /// Sends one request per device, one after another, to that device's own Destination,
    /// BoardLabel and Port, and continues after a failure. The result comes from
    /// messages.HasErrors.
    /// </summary>
    public static bool SetSmartDeviceInfo(string source, Instrument instrument, ITelegramCommunication communication, ProgressMessages messages, CallbackProgress eventCallback)
    {
      bool b = true;

      foreach (var smartDevice in instrument.SmartDevices)
      {
        Parameters parameters = new Parameters();
        // ToList takes a snapshot of the observable collection before its items are copied into
        // the Parameters list used for the request.
        smartDevice.Parameters.ToList().ForEach(p => parameters.Add(p));
        b &= SetSmartDeviceInfo(source, smartDevice.Destination, smartDevice.BoardLabel, smartDevice.Port, parameters, communication, messages, eventCallback);
      }

      return !messages.HasErrors;
    }

    /// <summary>
    /// Returns the reply object itself, even when it carries no DeviceInfos (a warning is added in
    /// that case), and returns null on every other outcome. No payload is handed out through an out
    /// parameter.
    /// </summary>
    public static DataGetSmartDeviceInfoResV1 GetSmartDeviceInfo(string source, string destination, string boardLabel, string port, ITelegramCommunication communication, ProgressMessages messages)
    {
      DataGetSmartDeviceInfoResV1 deviceInfo = null;
      Telegram telegram = new Telegram();

      ControlV0_1 control = new ControlV0_1()
      {
        Source = source,
        Destination = destination
      };
      telegram.Control = control;

      string action = "GetSmartDeviceInfo";

      DataGetSmartDeviceInfoReqV1 req = new DataGetSmartDeviceInfoReqV1();
      req.Port = port;
      MessageV1 payload = new MessageV1(MessageV1.MsgTypeE.Request, MessageV1.KeyE.GetSmartDeviceInfo, req);
      telegram.Payload = payload;

      Telegram serverReqRes = communication.SendRequest(telegram);
      if ((serverReqRes == null) || (serverReqRes.Payload == null))
      {
        messages.AddStandardMessage(action, destination, boardLabel, port, ProgressMessages.MessageE.Error_NoResponse);
      }
      else
      {
        DataGetSmartDeviceInfoResV1 dataGetSmartDevicesInfo = serverReqRes.Payload.Data as DataGetSmartDeviceInfoResV1;
        if (dataGetSmartDevicesInfo != null)
        {
          deviceInfo = dataGetSmartDevicesInfo;
          // A null and an empty DeviceInfos list are treated alike: both give the "No parameters
          // detected" warning.
          if ((deviceInfo.DeviceInfos == null) || (deviceInfo.DeviceInfos.Count == 0))
          {
            messages.AddMessage(ProgressMessage.LevelE.LevelWarning, action, destination, boardLabel, port, "No parameters detected");
          }
        }
        else if (serverReqRes.Payload.Data is DataCmnResultV1)
        {
          messages.AddMessage(ProgressMessage.LevelE.LevelWarning, action, destination, boardLabel, port, "No parameters detected");
        }
        else
        {
          DataCmnErrorV1 dataCmnError = serverReqRes.Payload.Data as DataCmnErrorV1;
          if (dataCmnError != null)
          {
            messages.AddFirmwareMessages(action, destination, boardLabel, port, dataCmnError);
          }
          else
          {
            messages.AddStandardMessage(action, destination, boardLabel, port, ProgressMessages.MessageE.Error_UnknownResponse);
          }
        }
      }

      return deviceInfo;
    }

    /// <summary>
    /// Runs instruments in parallel and the devices of each instrument one after another.
    /// Instruments with an empty Destination are skipped. Requests use the instrument's Destination
    /// and BoardLabel, together with each device's Port. Results are keyed by SmartDevice, so the
    /// same device object listed twice makes Dictionary.Add throw.
    /// </summary>
    public static bool GetSmartDeviceParmeters(string source, ref Instruments instruments, ITelegramCommunication communication, ProgressMessages messages)
    {
      Dictionary<SmartDevice, Parameters> sharedDictionary = new Dictionary<SmartDevice, Parameters>();
      object lockMe = new object();
      Parallel.ForEach(instruments, instrument =>
      {
        if (!string.IsNullOrEmpty(instrument.Destination))
        {
          foreach (var smartDevice in instrument.SmartDevices)
          {
            DataGetSmartDeviceInfoResV1 deviceParam = GetSmartDeviceInfo(source, instrument.Destination, instrument.BoardLabel, smartDevice.Port, communication, messages);
            if (deviceParam != null)
            {
              lock (lockMe)
              {
                Parameters dps = new Parameters();
                // When DeviceInfos is null, dps stays empty, and the write-back below then clears
                // that device's parameters.
                deviceParam.DeviceInfos?.ForEach(i => dps.Add(new SmartDeviceInfo(i)));
                sharedDictionary.Add(smartDevice, dps);
              }
            }
          }
        }
      });

      foreach (var item in sharedDictionary)
      {
        // Clear raises a Reset notification, and each Add raises its own notification, on the
        // calling thread, because this loop runs after the parallel part ends.
        item.Key.Parameters.Clear();
        item.Value.ForEach(v => item.Key.Parameters.Add(v));
      }

      // Like the other batch helpers, the result reflects every error in the collector, not only
      // those from this call.
      return !messages.HasErrors;
    }
    #endregion//SmartDevice...
  }
}
