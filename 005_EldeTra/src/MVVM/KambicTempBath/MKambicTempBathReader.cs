/*
 * Polls a temperature bath over a serial link and sends it setpoints. The constructor builds the
 * channel list from the instrument key, asks generic devices for an ID, and adds the menu and
 * control views when a main window exists. Each DoAdditionalWork cycle takes the serial-port lock
 * and then the shared lock object. It reads values by the generic or model-specific path, applies
 * the reference temperature plus offset as a setpoint, publishes the data set, and parses a final
 * TX_ALL reply. Profiler steps and SendSetPt feed SetTemperature, which remembers the last value
 * and can resend it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using EldeTra.DataView;
using EldeTra.instruments;
using static EldeTra.instruments.InstrumentCommunications;
using EldeTra.lib;
using EldeTra.lib.PropertyCollection;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using EldeTra.MVVM.Profiler;
using DRASATIX.WPF.Tools.Physics;
using static DRASATIX.WPF.Tools.Physics.Physics;
using NLog;
using PCLTools.Navigation;
using MenuItem = System.Windows.Controls.MenuItem;

namespace EldeTra.MVVM.KambicTempBath
{
  public class MKambicTempBathReader : MBasicInstrumentReaderWithProfiler, IProfiler
  {
    #region statics

    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// The lock is static, so one lock orders command exchanges across every bath reader in the
    /// process. C# lock is re-entrant on the same thread, which lets SetTemperature and SendSetPt
    /// take it again while DoAdditionalWork already holds it.
    /// </summary>
    private static object _lockObject = new object();

    /// <summary>
    /// Chooses the model-specific behaviour: which extra channels Initialize adds, whether
    /// DoAdditionalWork takes the generic or the model path, and which reply pattern and group
    /// indices ReadInfo uses.
    /// </summary>
    private KeyE _key;
    
    /// <summary>
    /// Callers must check for null. An instance still Undefined after construction is promoted to
    /// Ready, and any other non-Ready state makes the factory return null instead of the object.
    /// </summary>
    public static MKambicTempBathReader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, KeyE key, bool debugMode, ProfilerModeE profilerMode)
    {
      var instance = new MKambicTempBathReader(iosp, data, key, debugMode, profilerMode);
      if (instance.State == StateE.Undefined) instance.State = StateE.Ready;
      if (instance.State != StateE.Ready) return null;
      return instance;
    }

    #endregion

    #region fields

    public enum ProfilerModeE
    {
      TwoChannels,
      ThreeChannels,
      FourChannels
    }

    private ProfilerModeE _profilerMode = ProfilerModeE.ThreeChannels;

    /// <summary>
    /// Initialized with Initialize(null, false) in the constructor, after the channels have been
    /// added.
    /// </summary>
    public IProfilerData PData { get; set; } = new ProfilerDataKambicTempBath();

    public double TemperatureInstrumentSetPtInSI { get; private set; } = Double.MinValue;
    public double Temperature = -999;
    public int TemperatureCnt;

    /// <summary>
    /// Default of 6, reachable only through the SetPtTemperatureCnt property.
    /// </summary>
    private int setPtTemperatureCnt = 6;

    /// <summary>
    /// Last setpoint in the bath's machine unit. It stays null until the first explicit value, and
    /// SetTemperature() without an argument resends it.
    /// </summary>
    private double? _temperatureInUnitMachine;

    #endregion

    #region constructor
    /// <summary>
    /// Runs in this order: the base constructor, storing key and mode, Initialize, PData
    /// initialisation, and finally the views. Initialize can already talk to the device, so the
    /// serial port must be usable once the base constructor returns.
    /// </summary>
    private MKambicTempBathReader(ConcreteCommunication iosp, MBasicInstrumentData data, KeyE key, bool debugMode,
      ProfilerModeE profilerMode) : 
      base(iosp, data, debugMode, true, false, false)
    {
      _key = key;
      _profilerMode = profilerMode;
      
      Initialize();

      PData.Initialize(null, false);
      // The views exist only where the program's main window is.
      if (Core.Controller.Instance.HasMainWindow)
      {
        AddViews();
      }
    }

    private void AddViews()
    {
      // The menu tree comes from CreateTree, and menu selections call back into PostActionHandler.
      var menu = new AddContentMenu(UC, this, CreateTree(), null, PostActionHandler);
      UC.AddContent(InstrumentView.ContentSection.Section3, menu);
      UC.AddContent(InstrumentView.ContentSection.Section3, new VKambicTempBathControl(new VMKambicTempBathControl(this)), false);
    }

    #endregion
    
    #region methods
    /// <summary>
    /// Every key gets HeatingPower, ActualStatus, Slope, StirringSpeedSet, Temperature,
    /// SetPtTemperature, RefTemperature and RefTemperatureOffset. OB50_2ULT also gets Average,
    /// BathPower and the four PID channels. The order of the Add calls sets the order of the
    /// channel list.
    /// </summary>
    private void Initialize()
    {
      if (_key == KeyE.KambicBathGeneric)
      {
        //Read "ID" from KambicBath in order to create a unique instrument name in RecentInstruments.xml
        string answer = SerialPort.WriteAndRead("ID?", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 1, 1000);
        // An empty or failed reply leaves Serial and LabelExt untouched.
        if (!string.IsNullOrEmpty(answer))
        {
          // The raw reply is cut to ten characters plus "...". For example, a 14-character reply
          // "ABCDEFGHIJKLMN" becomes "ABCDEFGHIJ...", while "Q1" is kept whole.
          string id = answer.Length > 10 ? answer.Substring(0, 10) + "..." : answer;
          // Takes the token after "ID=" or "ID:". A reply of "ID: BATH7" yields "BATH7", which is
          // preferred over the truncated raw text; with no match the truncated text is used.
          string isn = GetSingleMatch("\\s*ID\\s*[=:]\\s*(?<ID>\\S*)\\s*", answer);

          ConcreteComm.Serial = string.IsNullOrEmpty(isn) ? id : isn;
          ConcreteComm.LabelExt = string.IsNullOrEmpty(isn) ? id : isn;
        }
      }

      // True only for OB50_2ULT, which gates each of the extra channel blocks below.
      var extendedToPro = _key == KeyE.KambicOB50_2ULT;
      if (extendedToPro)
      {
        _data.Channels.Add(
          new MBasicInstrumentChannel(InstrumentKambicKey.Average.ToString(), new OwnerInfo(this),
          Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor,
          false, "", 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));
      }

      if (extendedToPro)
      {
        _data.Channels.Add(
          new MBasicInstrumentChannel(InstrumentKambicKey.BathPower.ToString(), new OwnerInfo(this),
          Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor,
          false, "", 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));
      }

      _data.Channels.Add(
        new MBasicInstrumentChannel(InstrumentKambicKey.HeatingPower.ToString(), new OwnerInfo(this),
          Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPercent, Physics.UnitE.DimensionlessInPercent,
          false, "", 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));

      if (extendedToPro)
      {
        _data.Channels.Add(
          new MBasicInstrumentChannel(InstrumentKambicKey.PidD.ToString(), new OwnerInfo(this),
          Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor,
          false, "", 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));
      }

      if (extendedToPro)
      {
        _data.Channels.Add(
          new MBasicInstrumentChannel(InstrumentKambicKey.PidI.ToString(), new OwnerInfo(this),
          Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor,
          false, "", 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));
      }

      if (extendedToPro)
      {
        _data.Channels.Add(
          new MBasicInstrumentChannel(InstrumentKambicKey.PidIy.ToString(), new OwnerInfo(this),
          Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor,
          false, "", 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));
      }

      if (extendedToPro)
      {
        _data.Channels.Add(
          new MBasicInstrumentChannel(InstrumentKambicKey.PidP.ToString(), new OwnerInfo(this),
          Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor,
          false, "", 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));
      }

      _data.Channels.Add(new MBasicInstrumentChannel(InstrumentKambicKey.ActualStatus.ToString(), new OwnerInfo(this),
          Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor,
          false, "", 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));

      _data.Channels.Add(new MBasicInstrumentChannel(InstrumentKambicKey.Slope.ToString(), new OwnerInfo(this),
          Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius,
          false, "", 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));

      _data.Channels.Add(new MBasicInstrumentChannel(InstrumentKambicKey.StirringSpeedSet.ToString(), new OwnerInfo(this),
          Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPercent, Physics.UnitE.DimensionlessInPercent,
          false, "", 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));

      _data.Channels.Add(
        new MBasicInstrumentChannel(InstrumentKambicKey.Temperature.ToString(), new OwnerInfo(this),
          Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius,
          false, "", 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));
      
      _data.Channels.Add(
        new MBasicInstrumentChannel(InstrumentKambicKey.SetPtTemperature.ToString(), new OwnerInfo(this),
          Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius,
          false, "", 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));

      // Besides being a normal channel, RefTemperature is registered through AddChannel under the
      // temperature category. DoAdditionalWork later resolves it with GetChannel and reads the
      // value from that channel owner's reader.
      var key = InstrumentKambicKey.RefTemperature.ToString();
      var channel = new MBasicInstrumentChannel(key, new OwnerInfo(this),
        Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius,
        false, "", 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue);
      _data.Channels.Add(channel);
      AddChannel(Physics.CategoryE.Temperature, InstrumentKambicKey.RefTemperature, "Reference temperature",  channel);

      key = InstrumentKambicKey.RefTemperatureOffset.ToString();
      channel = new MBasicInstrumentChannel(key, new OwnerInfo(this),
        Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius,
        false, "", 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue);
      Data.Channels.Add(channel);
      // Turns the offset into a constant that GetConstant reads back in DoAdditionalWork and
      // GetOffset.
      AddConstantChannel(key, "");
    }

    /// <summary>
    /// The key must name an existing channel, because its UnitMachine is read without a null check.
    /// Every key is converted from SI to that channel's machine unit, but only SetPtTemperature
    /// leads to a command.
    /// </summary>
    public void SendSetPt(InstrumentKambicKey key, double valueInSI)
    {
      var unitMachine = _data.Channels.FirstOrDefault(c => c.Key == key.ToString()).UnitMachine;
      var valueInMachine = Physics.UnitMan.Instance.FromSI(valueInSI, unitMachine);
      lock (_lockObject)
      {
        switch (key)
        {
          case InstrumentKambicKey.SetPtTemperature:
            SetTemperature(valueInMachine);
            break;
          default:
            break;
        }
      }
    }

    /// <summary>
    /// One polling cycle. The serial port stays locked for the whole cycle, and the catch-all
    /// handler swallows any exception so execution always reaches the Unlock at the end.
    /// </summary>
    protected override void DoAdditionalWork()
    {
      SerialPort.Lock("DoAdditionalWork");

      // Writes a marker line to the console on each cycle.
      Console.WriteLine("loop");
      var actuals = "";

      try
      {
        lock (_lockObject)
        {
          if (_key == KeyE.KambicBathGeneric)
          {
            // Generic devices have no fixed reply format, so each value is picked out with its own
            // pattern.
            ReadInfoGeneric();
          }
          else
          {
            if (_key == KeyE.KambicOB50_2ULT)
            {
              // AskFor gets -999.999 as its fallback value. The pattern accepts a comma or a point
              // as the decimal mark, so "Pb= 12,5" captures "12,5".
              var answer = SerialPort.AskFor(@"PB?" + ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, @"Pb=\s*(?<value>[-+]*\d*[,.]?\d*)\s*", -999.999, RegexOptions.IgnoreCase | RegexOptions.Multiline, "");
              _data.SetValueInUnitMachine(InstrumentKambicKey.PidP.ToString(), answer);
              ReadPidI();

              answer = SerialPort.AskFor(@"TD?" + ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, @"Td=\s*(?<value>[-+]*\d*[,.]?\d*)\s*", -999.999, RegexOptions.IgnoreCase | RegexOptions.Multiline, "");
              _data.SetValueInUnitMachine(InstrumentKambicKey.PidD.ToString(), answer);

              answer = SerialPort.AskFor(@"AVRG?" + ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, @"AVRG=\s*(?<value>[-+]*\d*[,.]?\d*)\s*", -999.999, RegexOptions.IgnoreCase | RegexOptions.Multiline, "");
              _data.SetValueInUnitMachine(InstrumentKambicKey.Average.ToString(), answer);
          
            }
            // Every non-generic key, including OB50_2ULT after its extra queries, reads the main
            // values through ReadInfo.
            ReadInfo();
          }
          
          double ofs = 0.0;
          // A set offset is written to its channel and used below. With none set, the channel
          // shows -993.0 and ofs stays 0.0.
          var offset = GetConstant(InstrumentKambicKey.RefTemperatureOffset.ToString());
          if (offset != null)
          {
            ofs = (double)offset;
            Data.SetValueInUnitSI(InstrumentKambicKey.RefTemperatureOffset.ToString(), ofs);
          }
          else
          {
            Data.SetValueInUnitSI(InstrumentKambicKey.RefTemperatureOffset.ToString(), -993.0);
          }

          double val = -999.999;
          var chan = GetChannel(InstrumentKambicKey.RefTemperature);
          // When no reference channel is resolved, chan is null and -999.999 is written instead.
          var valSync = chan?.Owner.Reader.Data.GetValueInUnitSI(chan.Key) ?? val;
          Data.SetValueInUnitSI(InstrumentKambicKey.RefTemperature.ToString(), valSync);

          // Values above -900 count as real readings, so the -999.999 fallback never produces a
          // setpoint.
          if (valSync > -900.0)
          {
            double refUnitMachine = chan.Owner.Reader.Data.GetValueInUnitMachine(chan.Key);
            // The reference is taken in its own machine unit, rounded to a whole number, and then
            // offset. A reference of 24.6 with offset 0.5 sends SETTEMP=25.5. Math.Round uses
            // banker's rounding by default, so 24.5 becomes 24.
            refUnitMachine = Math.Round(refUnitMachine); // fix rounding error
            SetTemperature(refUnitMachine + ofs);
          }

          // Marks the data set as complete and raises the update notification after all reads of
          // this cycle and before the final TX_ALL exchange.
          _data.DataSetComplete();
          OnDataUpdateComplete();

          // This exchange happens inside the shared lock, but its reply is parsed after the lock
          // is released. The serial-port lock is still held at that point.
          actuals = SerialPort.WriteAndRead("TX_ALL", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive);
          if (actuals == null)
          {
            Logger.Error("Read actual values (\"TX_ALL\") communication problem");
          }
        }
        
        if (!string.IsNullOrEmpty(actuals))
        {
          // ReadKambicTempBathValues returns true for any non-empty reply that raises no
          // exception, even when the pattern does not match. In those cases the remembered
          // setpoint is sent again.
          if (ReadKambicTempBathValues(actuals))
          {
            SetTemperature();
          }
        }
      }
      catch (Exception)
      {
      }

      SerialPort.Unlock("DoAdditionalWork");
    }

    /// <summary>
    /// Returns 0.0 when the constant is unset. DoAdditionalWork instead writes -993.0 to the offset
    /// channel in that case.
    /// </summary>
    public double GetOffset(InstrumentKambicKey offsetKey)
    {
      double offset = 0.0;
      var o = GetConstant(offsetKey.ToString());
      if (o != null)
      {
        offset = (double)o;
      }

      return offset;
    }
    
    /// <summary>
    /// The TI? reply carries two values. "Ti=120 YI=3.5" sets PidI to "120" and PidIy to "3.5". A
    /// failed exchange returns an empty string, the match fails, and both channels keep their
    /// previous values.
    /// </summary>
    private void ReadPidI()
    {
      var answer = Regex.Match(SerialPort.WriteAndRead(@"TI?" + ConcreteComm.Communication.TerminatorSend, "", ConcreteComm.Communication.TerminatorReceive, 0, 0, DRASATIX.WPF.Tools.Communication.LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty), @"Ti=\s*(?<Ti>[-+]?[\d.]+)\s*YI=\s*(?<YI>[-+]?[\d.]+)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
      // A count of 3 means the whole match plus the two named groups.
      if (answer.Success && answer.Groups.Count == 3)
      {
        _data.SetValueInUnitMachine(InstrumentKambicKey.PidI.ToString(), answer.Groups[1].Value, -999);
        _data.SetValueInUnitMachine(InstrumentKambicKey.PidIy.ToString(), answer.Groups[2].Value, -999);
      }
    }

    /// <summary>
    /// Returns the first capture group, or "" when the text does not match or the pattern has no
    /// group. With "T=30.050 Tset=30.000" and the T= pattern, the result is "30.050".
    /// </summary>
    private string GetSingleMatch(string pattern, string text)
    {
      string result = "";
      Regex rx = new Regex(pattern);
      var match = rx.Match(text);
      if (match.Success && match.Groups.Count >= 2)
      {
        result = match.Groups[1].Value;
      }
      return result;
    }
    
    /// <summary>
    /// TX_ALL is asked first with a null result on failure, and the shorter TXD query is used only
    /// when that reply is null or empty. Each key missing from the reply passes "" to
    /// SetValueInUnitMachine, with -999 as its fallback.
    /// </summary>
    private void ReadInfoGeneric()
    {
      //Try to read more detailed information from device
      string res = SerialPort.WriteAndRead("TX_ALL", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 1, 1000, DRASATIX.WPF.Tools.Communication.LockableSerialPort.ExceptionHandlingE.ReturnNullString);
      if (string.IsNullOrEmpty(res))
      {
        //Read simplified information from device
        res = SerialPort.WriteAndRead("TXD", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 1, 1000);//Format T=30.050 Tset=30.000 PWR=32
                                         //      Stir=50 Slop=10 Delt=0.005 RUN=1
      }
      if (!string.IsNullOrEmpty(res))
      {
        string result = "";
        //Temperature T
        result = GetSingleMatch(@"\s*T=\s*(?<T>[-+]?[\d.]+)", res);
        _data.SetValueInUnitMachine(InstrumentKambicKey.Temperature.ToString(), result, -999);
        //SetPtTemperature Tset
        result = GetSingleMatch(@"\s*Tset=\s*(?<T>[-+]?[\d.]+)", res);
        _data.SetValueInUnitMachine(InstrumentKambicKey.SetPtTemperature.ToString(), result, -999);
        //Command HeatingPower PWR
        result = GetSingleMatch(@"\s*PWR=\s*(?<T>[-+]?[\d.]+)", res);
        _data.SetValueInUnitMachine(InstrumentKambicKey.HeatingPower.ToString(), result, -999);
        //StirringSpeedSet
        result = GetSingleMatch(@"\s*Stir=\s*(?<T>[-+]?[\d.]+)", res);
        _data.SetValueInUnitMachine(InstrumentKambicKey.StirringSpeedSet.ToString(), result, -999);
        //Slope         
        result = GetSingleMatch(@"\s*Slop=\s*(?<T>[-+]?[\d.]+)", res);
        _data.SetValueInUnitMachine(InstrumentKambicKey.Slope.ToString(), result, -999);
        //Command ActualStatus    
        result = GetSingleMatch(@"\s*RUN=\s*(?<T>[-+]?[\d.]+)", res);
        _data.SetValueInUnitMachine(InstrumentKambicKey.ActualStatus.ToString(), result, -999);
      }
    }

    /// <summary>
    /// Each index is the position of a named group in its pattern, and NumOfGroups is the number of
    /// named groups plus one for the whole match. A reply must fill every group before any value is
    /// stored.
    /// </summary>
    private void ReadInfo()
    {
      int NumOfGroups = 14;
      int IdxT = 1;
      int IdxTSET = 2;
      int IdxPWR = 5;
      int IdxSTIR = 8;
      int IdxSlope = 9;
      int IdxState = 10;
      int IdxBathPower = 11;
      string CommandPattern = "";

      //Different wave communication depending on instrument type
      if (_key == KeyE.KambicOB7_2_315)
      {
        CommandPattern =
          @"T=\s*(?<T>[-+]?[\d.]+)\s*Tset=\s*(?<Tset>[-+]?[\d.]+)\s*T2=\s*(?<T2>[-+]?[\d.]+)\s*Pc=\s*(?<Pc>[-+]?[\d.]+)\s*PWR=\s*(?<PWR>[-+]?[\d.]+)%\s*X1=\s*(?<X1>[-+]?[\d.]+)\s*X2=\s*(?<X2>[-+]?[\d.]+)\s*Stir=\s*(?<Stir>[-+]?[\d.]+)\s*Slop=\s*(?<Slop>[-+]?[\d.]+)\s*RUN=\s*(?<RUN>[\d]+)\s*PON=\s*(?<PON>[\d]+)\s*K1=\s*(?<K1>[-+]?[\d.]+)\s*K2=\s*(?<K2>[-+]?[\d.]+)";
      }
      else if (_key == KeyE.KambicOB7_2_500)
      {
        CommandPattern =
          @"T=\s*(?<T>[-+]?[\d.]+)\s*Tset=\s*(?<Tset>[-+]?[\d.]+)\s*T2=\s*(?<T2>[-+]?[\d.]+)\s*Pc=\s*(?<Pc>[-+]?[\d.]+)\s*PWR=\s*(?<PWR>[-+]?[\d.]+)%\s*X1=\s*(?<X1>[-+]?[\d.]+)\s*X2=\s*(?<X2>[-+]?[\d.]+)\s*Stir=\s*(?<Stir>[-+]?[\d.]+)\s*Slop=\s*(?<Slop>[-+]?[\d.]+)\s*RUN=\s*(?<RUN>[\d]+)\s*PON=\s*(?<PON>[\d]+)\s*K1=\s*(?<K1>[-+]?[\d.]+)\s*K2=\s*(?<K2>[-+]?[\d.]+)";
      }
      else if (_key == KeyE.KambicOB7_2_319)
      {
        // Seven named groups (T, Tset, PWR, Stir, Slop, RUN, PON), so 8 in total, with BathPower
        // taken from PON at 7.
        NumOfGroups = 8;
        IdxT = 1;
        IdxTSET = 2;
        IdxPWR = 3;
        IdxSTIR = 4;
        IdxSlope = 5;
        IdxState = 6;
        IdxBathPower = 7;
        CommandPattern =
          @"T=\s*(?<T>[-+]?[\d.]+)\s*Tset=\s*(?<Tset>[-+]?[\d.]+)\s*PWR=\s*(?<PWR>[-+]?[\d.]+)%\s*Stir=\s*(?<Stir>[-+]?[\d.]+)\s*Slop=\s*(?<Slop>[-+]?[\d.]+)\s*RUN=\s*(?<RUN>[\d]+)\s*PON=\s*(?<PON>[\d]+)\s*";
      }
      else if (_key == KeyE.KambicOB7_2_417 ||
               _key == KeyE.KambicOB7_2_423 ||
               _key == KeyE.KambicOB22_2 ||
               _key == KeyE.KambicOB50_2)
      {
        // Twelve named groups, since T2 is absent, so PWR moves to 4, Stir to 7, Slop to 8, RUN to
        // 9, and PON to 10 for BathPower.
        NumOfGroups = 13;
        IdxT = 1;
        IdxTSET = 2;
        IdxPWR = 4;
        IdxSTIR = 7;
        IdxSlope = 8;
        IdxState = 9;
        IdxBathPower = 10;
        CommandPattern =
          @"T=\s*(?<T>[-+]?[\d.]+)\s*Tset=\s*(?<Tset>[-+]?[\d.]+)\s*Pc=\s*(?<Pc>[-+]?[\d.]+)\s*PWR=\s*(?<PWR>[-+]?[\d.]+)%\s*X1=\s*(?<X1>[-+]?[\d.]+)\s*X2=\s*(?<X2>[-+]?[\d.]+)\s*Stir=\s*(?<Stir>[-+]?[\d.]+)\s*Slop=\s*(?<Slop>[-+]?[\d.]+)\s*RUN=\s*(?<RUN>[\d]+)\s*PON=\s*(?<PON>[\d]+)\s*K1=\s*(?<K1>[-+]?[\d.]+)\s*K2=\s*(?<K2>[-+]?[\d.]+)";
      }
      else if (_key == KeyE.KambicOB50_2ULT)
      {
        // In this format Tsl (group 3) feeds Slope, and PWR precedes Pc. RUN is 9 and PON 10 for
        // BathPower, and the trailing ".*" tolerates extra fields after Y1.
        NumOfGroups = 14;
        IdxT = 1;
        IdxTSET = 2;
        IdxPWR = 4;
        IdxSTIR = 8;
        IdxSlope = 3;
        IdxState = 9;
        IdxBathPower = 10;
        CommandPattern = "TX_ALL: T=\\s*(?<T>[-+]?[\\d.]+)\\s*Tset=\\s*(?<Tset>[-+]?[\\d.]+)\\s*Tsl=\\s*(?<Tsl>[-+]?[\\d.]+)\\s*PWR=\\s*(?<PWR>[-+]?[\\d.]+)%\\s*Pc=\\s*(?<Pc>[-+]?[\\d.]+)\\s*X1=\\s*(?<X1>[-+]?[\\d.]+)\\s*X2=\\s*(?<X2>[-+]?[\\d.]+)\\s*Stir=\\s*(?<Stir>[-+]?[\\d.]+)\\s*RUN=\\s*(?<RUN>[\\d]+)\\s*PON=\\s*(?<PON>[\\d]+)\\s*C1=\\s*(?<C1>[-+]?[\\d.]+)\\s*C2=\\s*(?<C2>[-+]?[\\d.]+)\\s*Y1=\\s*(?<Y1>[-+]?[\\d.]+).*";
      }
      
      // Any key not matched above keeps an empty pattern, which matches with only one group, so
      // nothing is stored. Communication failures return an empty string and end the same way.
      // Each PWR pattern requires a "%" right after the number.
      var actuals = Regex.Match(SerialPort.WriteAndRead(@"TX_ALL" + ConcreteComm.Communication.TerminatorSend, "", ConcreteComm.Communication.TerminatorReceive, 0, 0, DRASATIX.WPF.Tools.Communication.LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty), CommandPattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
      if (actuals.Success && actuals.Groups.Count == NumOfGroups)
      {
        _data.SetValueInUnitMachine(InstrumentKambicKey.Temperature.ToString(), actuals.Groups[IdxT].Value, -999);
        _data.SetValueInUnitMachine(InstrumentKambicKey.SetPtTemperature.ToString(), actuals.Groups[IdxTSET].Value, -999);

        _data.SetValueInUnitMachine(InstrumentKambicKey.HeatingPower.ToString(), actuals.Groups[IdxPWR].Value, -999);
        _data.SetValueInUnitMachine(InstrumentKambicKey.StirringSpeedSet.ToString(), actuals.Groups[IdxSTIR].Value, -999);

        _data.SetValueInUnitMachine(InstrumentKambicKey.Slope.ToString(), actuals.Groups[IdxSlope].Value, -999);
        _data.SetValueInUnitMachine(InstrumentKambicKey.ActualStatus.ToString(), actuals.Groups[IdxState].Value, -999);

        _data.SetValueInUnitMachine(InstrumentKambicKey.BathPower.ToString(), actuals.Groups[IdxBathPower].Value, -999);
      }
    }

    /// <summary>
    /// Passing null resends the stored value, and nothing is sent before a first value exists. The
    /// value is formatted with en-US culture so the decimal mark is always a point, for example
    /// "SETTEMP=25.5".
    /// </summary>
    public void SetTemperature(double? temperatureInUnitMachine = null)
    {
      _temperatureInUnitMachine = temperatureInUnitMachine ?? _temperatureInUnitMachine;
      if (_temperatureInUnitMachine == null) return;

      lock (_lockObject)
      {
        string actuals = SerialPort.WriteAndRead("SETTEMP=" + Convert.ToString(_temperatureInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive);
        if (actuals == null)
        {
          // A null reply is only logged; the value stays stored and goes out again on the next
          // resend.
          Logger.Error("Set saturator temperature (\"SETTEMP\") communication problem)");
        }
      }
    }
    
    public int SetPtTemperatureCnt
    {
      get { return setPtTemperatureCnt; }
      set { setPtTemperatureCnt = value; }
    }

    public object SaveConfigWindowPosition { get; private set; }
    #endregion

    #region state machine

    /// <summary>
    /// Expects a reply like the one in the example below. Groups 1, 2 and 4 fill Temperature
    /// ("30.03"), SetPtTemperature ("30.00") and ActualStatus ("1"). A non-matching reply stores
    /// nothing but still returns true; false comes only from empty input or an exception.
    /// </summary>
    private bool ReadKambicTempBathValues(string actuals)
    {
      if (string.IsNullOrEmpty(actuals)) return false;

      try
      {
        //Example: TX_ALL: Tk=30.03 Tset=30.00 Tramp=30.00 RUN=1 HE=1 CN=1 ID=KAMBIC T-BAT Q1
        var rx = new Regex(@"TX_ALL:\s*Tk=\s*([+-]?\d*.\d*)\s*Tset=\s*([+-]?\d*.\d*)\s*Tramp=\s*([+-]?\d*.\d*)\s*RUN=\s*(\d*)\s*HE=\s*(\d*)\s*CN=\s*(\d*)\s*ID=\s*(.*)");
        var match = rx.Match(actuals);

        if (match.Success)
        {
          _data.SetValueInUnitMachine(InstrumentKambicKey.ActualStatus.ToString(), match.Groups[4].Value, -999);
          _data.SetValueInUnitMachine(InstrumentKambicKey.Temperature.ToString(), match.Groups[1].Value, -999);
          _data.SetValueInUnitMachine(InstrumentKambicKey.SetPtTemperature.ToString(), match.Groups[2].Value, -999);
        }

        return true;
      }
      catch (Exception exc)
      {
        Logger.Error("ReadKambicTempBathValues: " + exc.Message);
      }
      return false;
    }

    /// <summary>
    /// Sends START under the shared lock but without taking the serial-port lock itself. A null
    /// reply is logged and not retried.
    /// </summary>
    internal void StartGenerator()
    {
      lock (_lockObject)
      {
        string actuals = SerialPort.WriteAndRead("START", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive);
        if (actuals == null)
        {
          Logger.Error("Start instrument (\"START\")  communication problem");
        }
      }
    }

    /// <summary>
    /// Mirrors StartGenerator with the STOP command, including the same logging on a null reply.
    /// </summary>
    internal void StopGenerator()
    {
      lock (_lockObject)
      {
        string actuals = SerialPort.WriteAndRead("STOP", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive);
        if (actuals == null)
        {
          Logger.Error("Stop instrument (\"STOP\")  communication problem");
        }
      }
    }
    #endregion
    
    #region profiler
    protected override void Profiler_RegisterProperties()
    {
      
    }
    
    /// <summary>
    /// The values come from step.Record, not from the setPoint argument. Completed steps are
    /// skipped. Otherwise the temperature is treated as SI and sent through SendSetPt while the
    /// serial port is locked. The method returns true in every case.
    /// </summary>
    public override bool Profiler_NotificationReceived(Record<PropertyWithLanguage<PropertyKeysE>> setPoint, int index,
      Step step)
    {
      var propertyKeys = new List<Enum>
      {
        PropertyKeysE.Temperature,
        PropertyKeysE.Status
      };
      var setPointValues = step.Record.GetProperties(propertyKeys);

      if (((StatusE) setPointValues[PropertyKeysE.Status].Value) != StatusE.Completed)
      {
        SerialPort.Lock("Profiler_NotificationReceived");

        SendSetPt(InstrumentKambicKey.SetPtTemperature, (double) setPointValues[PropertyKeysE.Temperature].Value);

        SerialPort.Unlock("Profiler_NotificationReceived");  
      }

      return true;
    }
    #endregion
    #region tree
    /// <summary>
    /// hideAdaptive shows entries as Disabled when the full-tree debug flag is set and Hidden
    /// otherwise. The Data branch and the Language branch each switch between show and hideAdaptive
    /// on their own feature flag. Leaf items carry a reason, plus a unit or language name where one
    /// applies.
    /// </summary>
    private TreeNode<NaviItemBase> CreateTree()
    {
      var show = NaviItemBase.ActivationE.Enabled;
      var hide = NaviItemBase.ActivationE.Disabled;
      var hideAtRelease = NaviItemBase.ActivationE.Hidden;
      var hideAdaptive = Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree ? hide : hideAtRelease;

      var naviBar = new TreeNode<NaviItemBase>(new NaviItem("root", show));
      var session = naviBar.AddChild(new NaviItem("Session", show));
      session.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, show));
      session.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, show));
      session.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, show));

      var average = Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing
        ? show
        : hideAdaptive;
      var data = naviBar.AddChild(new NaviItem("Data", average));
      var am = data.AddChild(new NaviItem("Average and stddev", average));
      am.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, show));
      am.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, show));
      am.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, show));
      am.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, show));
      am.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, show));
      am.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, show));
      am.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, show));

      var settings = naviBar.AddChild(new NaviItem("Settings", show));

      settings.AddChild(new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon, hideAdaptive));
      
      var unit = settings.AddChild(new NaviItem("Units", show));
      var unitPressure = unit.AddChild(new NaviItem("Pressure", show));
      unitPressure.AddChild(new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, show, Physics.UnitE.PressureInPascal));
      unitPressure.AddChild(new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, show, Physics.UnitE.PressureInHectoPascal));
      unitPressure.AddChild(new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, show, Physics.UnitE.PressureInMilliBar));
      unitPressure.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, show, Physics.UnitE.PressureInBar));
      unitPressure.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, show, Physics.UnitE.PressureInPsia));

      var unitFlow = unit.AddChild(new NaviItem("Flow", show));
      unitFlow.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, show, Physics.UnitE.FlowInLitersPerMinute));
      unitFlow.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, show, Physics.UnitE.FlowInLitersPerHour));
      
      var temperatureUnit = unit.AddChild(new NaviItem("Temperature", show));
      temperatureUnit.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, show, Physics.UnitE.TemperatureInCelsius));
      temperatureUnit.AddChild(new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, show, Physics.UnitE.TemperatureInKelvin));
      temperatureUnit.AddChild(new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, show, Physics.UnitE.TemperatureInFahrenheit));

      var absoluteHumidityUnit = unit.AddChild(new NaviItem("Absolute humidity", show));
      absoluteHumidityUnit.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, show, Physics.UnitE.AbsHumidityInGrammPerLiter));
      absoluteHumidityUnit.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, show, Physics.UnitE.AbsHumidityInGrammPerMeters3));
      absoluteHumidityUnit.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, show, Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));

      var language = settings.AddChild(new NaviItem("Language",
        Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport ? show : hideAdaptive));
      
      language.AddChild(new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, show, "Development"));
      language.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, show, "English"));
      language.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, show, "German"));
      language.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, show, "French"));

      settings.AddChild(new NaviItem("Select references", NaviItem.ReasonE.OnSetReferences, show));

      var tools = naviBar.AddChild(new NaviItem("Tools", show));
      tools.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, show));
      
      var about = naviBar.AddChild(new NaviItem("About", show));
      about.AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp, show));

      return naviBar;
    }
    
    /// <summary>
    /// Acts only on OnHelp and OnSetReferences; every other reason falls through the switch without
    /// doing anything here.
    /// </summary>
    private void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
    {
      switch (reason)
      {
        case NaviItem.ReasonE.OnHelp:

          var message = "Important notes" +
            "\r\n- A setpoint is sent to the KambicTempBath after changing a value (changing the mode does not send a value automatically)" +
            "\r\n- Use the refresh button to reload the setpoints from the KambicTempBath" +
            "\r\n- Colors" +
            "\r\n  Green: Value synchronized" +
            "\r\n  Yellow: Control mode not synchronized or value setting in progress" +
            "\r\n  Red: Value setting in progress or value not synchronized" +
            "\r\n\r\nIf the Gecko software is connected to the KambicTempBath it is no longer possible to change setpoints by the KambicTempBath user interface because the values are overwritten by the Gecko software!";

          MessageBox.Show(message, "KambicTempBath help", MessageBoxButton.OK, MessageBoxImage.Information);
          break;
        case NaviItem.ReasonE.OnSetReferences:
          SelectReferences();
          break;
      }
    }

    /// <summary>
    /// The dialog is modal. The key list is updated and the settings are saved only when it closes
    /// with DialogResult true, so cancelling saves nothing.
    /// </summary>
    public void SelectReferences()
    {
      var settingsViewModel = new VMBasicInstrumentSettings(Settings);
      settingsViewModel.ShowChannelsTitle = false;
      var settingsView = new VBasicInstrumentSettings(settingsViewModel);
      settingsView.ShowDialog();
      if (settingsView.DialogResult == true)
      {
        DV.UpdateKeyList();
        Settings.Save(true);
      }
    }
    #endregion
  }
}
