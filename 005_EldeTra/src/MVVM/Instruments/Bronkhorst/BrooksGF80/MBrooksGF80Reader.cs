/*
 * Drives a gas mass flow controller over a serial link and plugs it into the instrument framework,
 * with a profiler hookup and scripting set points. CreateObject builds the reader. The private
 * constructor switches the port to odd parity and registers flow, temperature and flow set point
 * channels. It builds the menu and control view only when a main window exists. Each cycle,
 * DoAdditionalWork re-keys the reader under the current serial number, resolves the device's long
 * address, configures units and set point source, then reads flow, temperature and set point into
 * the channels. Set point writes from scripting, the profiler or SendSetPt store FlowSetPt and
 * send it through ExecuteCommand, which uses the long address found by the latest cycle.
 */
using BrooksGF80Communication;
using EldeTra.Core;
using EldeTra.DataView;
using EldeTra.lib;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.BrooksGF80;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using EldeTra.MVVM.Instruments._Shared.Scripting;
using EldeTra.MVVM.Instruments.BrooksGF80;
using EldeTra.MVVM.Profiler;
using DRASATIX.WPF.Tools.Communication;
using DRASATIX.WPF.Tools.Physics;
using NLog;
using PCLTools.Navigation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using static EldeTra.MVVM.Basic.MBasicInstrumentReader;
using static DRASATIX.WPF.Tools.Physics.Physics;

namespace EldeTra.MVVM.Instruments.Bronkhorst.BrooksGF80
{
    public class MBrooksGF80Reader : MBasicInstrumentReaderWithProfiler, INotifyPropertyChanged, IProfiler
    {
        #region class/enums

        /// <summary>
        /// Scripting set point bound to one key string; Get and Set parse Key into BrooksGF80Key
        /// and act only on SetPtFlow, so any other key falls through the switch.
        /// </summary>
        public class SetPoint : AbstractSetPoint
        {
            /// <summary>
            /// Reader whose port lock and FlowSetPt this set point works through.
            /// </summary>
            private MBrooksGF80Reader _reader;

            public SetPoint(string key, MBrooksGF80Reader reader) : base(key)
            {
                _reader = reader;
            }

            /// <summary>
            /// Returns -999.999 when Key does not parse, is not SetPtFlow, or reading throws. The
            /// value comes through FlowSetPt, so the first call may load it from the data channel.
            /// </summary>
            public override double Get()
            {
                double value = -999.999;

                // Holding the port lock keeps the read from interleaving with a cycle's exchange;
                // Unlock sits after the catch, so it also runs when an exception is caught.
                _reader.SerialPort.Lock("SetPoint.Get");

                try
                {
                    if (Enum.TryParse(Key, out instruments.BrooksGF80Key enumResult))
                    {
                        switch (enumResult)
                        {
                            case instruments.BrooksGF80Key.SetPtFlow:
                                {
                                    value = _reader.FlowSetPt;
                                    break;
                                }
                            default:
                                {
                                    break;
                                }
                        }
                    }
                }
                catch (Exception)
                {
                }

                _reader.SerialPort.Unlock("SetPoint.Get");

                return value;
            }

            /// <summary>
            /// Convenience overload that drops the error text.
            /// </summary>
            public override bool Set(double value)
            {
                string error = "";
                return Set(value, ref error);
            }

            /// <summary>
            /// Stores the value and sends it to the device at once. Returns false for a parsed key
            /// other than SetPtFlow, but true when Key does not parse or an exception is caught.
            /// </summary>
            public override bool Set(double value, ref string error)
            {
                bool retVal = true;

                _reader.SerialPort.Lock("SetPoint.Set");

                try
                {
                    if (Enum.TryParse(Key, out instruments.BrooksGF80Key enumResult))
                    {
                        switch (enumResult)
                        {
                            case instruments.BrooksGF80Key.SetPtFlow:
                                {
                                    // Must come before ExecuteCommand, which builds the outgoing
                                    // frame from FlowSetPt; Set already holds the port lock when
                                    // ExecuteCommand locks it again.
                                    _reader.FlowSetPt = value;
                                    _reader.ExecuteCommand(BrooksGF80Commands.SetFlow);
                                    break;
                                }
                            default:
                                {
                                    retVal = false;
                                    break;
                                }
                        }
                    }
                }
                catch (Exception)
                {
                }

                _reader.SerialPort.Unlock("SetPoint.Set");

                return retVal;
            }
        }

        /// <summary>
        /// Commands that ExecuteCommand understands; SetFlow writes FlowSetPt to the device.
        /// </summary>
        public enum BrooksGF80Commands
        {
            SetFlow
        }

        /// <summary>
        /// Profiler channel layout passed to the constructor and kept in _profilerMode;
        /// CreateObject relies on the ThreeChannels default.
        /// </summary>
        public enum ProfilerModeE
        {
            TwoChannels = 0,
            ThreeChannels = 1,
            FourChannels = 2,
        }

        #endregion class/enums

        #region members

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private int _serialNumber;
        /// <summary>
        /// double.MinValue is the "not loaded yet" marker that the FlowSetPt getter checks before
        /// pulling the value from the data channel.
        /// </summary>
        private double _flowSetPt = double.MinValue;
        /// <summary>
        /// Device long address from GetUniqueId. Every command frame is built with it, so it stays
        /// null until a cycle succeeds in the lookup.
        /// </summary>
        private List<byte> _longAddress;

        /// <summary>
        /// Static, so SendSetPt calls on every reader instance share one lock.
        /// </summary>
        private static object _lockObject = new object();

        public double FlowInstrumentSetPtInSI { get; private set; } = double.MinValue;

        #endregion members

        #region IInstrument

        /// <summary>
        /// Reader will be registered for incoming scripting commands
        /// </summary>
        /// <param name="setPoints"></param>
        public override void RegisterSetPoints(Dictionary<string, ISetPt> setPoints)
        {
            //Key = command
            SetPoints.Add(instruments.BrooksGF80Key.SetPtFlow.ToString(), new SetPoint(instruments.BrooksGF80Key.SetPtFlow.ToString(), this));
        }

        /// <summary>
        /// Lazily loaded set point. While the field still holds the marker, a read fetches the
        /// SetPtFlow channel value in SI and caches it. After a set to 2.5, reads return 2.5
        /// without consulting the channel.
        /// </summary>
        public double FlowSetPt
        {
            get
            {
                // Exact comparison against the marker; any other value, including a real zero,
                // counts as loaded.
                if (_flowSetPt.CompareTo(double.MinValue) == 0)
                {
                    _flowSetPt = _data.GetValueInUnitSI(instruments.BrooksGF80Key.SetPtFlow.ToString());
                }

                return _flowSetPt;
            }
            set
            {
                _flowSetPt = value;
            }
        }

        #endregion IInstrument

        #region INotifyPropertyChanged

        /// <summary>
        /// Serial number entered by the user; the setter notifies bindings. DoAdditionalWork
        /// compares it with ConcreteComm.Serial to re-key the reader and passes it to GetUniqueId.
        /// </summary>
        public int SerialNumber
        {
            get
            {
                return _serialNumber;
            }
            set
            {
                _serialNumber = value;
                RaisePropertyChanged(nameof(SerialNumber));
            }
        }

        #endregion INotifyPropertyChanged

        #region Constructors

        //Use CreateObject instead
        private MBrooksGF80Reader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode, ProfilerModeE profilerMode = ProfilerModeE.ThreeChannels) :
            base(iosp, data, debugMode, true, false, false)
        {
            //set serial port parameters
            SerialPort.Close(nameof(MBrooksGF80Reader));
            // Parity is changed while the port is closed, then the port is reopened with the new
            // setting.
            SerialPort.Parity = Parity.Odd;
            SerialPort.Open(nameof(MBrooksGF80Reader), true);
            // Matches the default SerialNumber of 0, so the first cycle does no re-keying until
            // the user enters a number.
            ConcreteComm.Serial = "0";


            //set profiler mode
            _profilerMode = profilerMode;

            //setup channels
            SetupChannels();

            // Profiler data is initialized before the menu and the control view are attached,
            // which are built only where the program's main window is.
            PData.Initialize(null, false);
            // Menu and control view need the main window, so without one the reader runs headless
            // with only channels and profiler data.
            if (Controller.Instance.HasMainWindow)
            {
                AddViews();
            }
        }

        /// <summary>
        /// Adds two items to Section3: a navigation menu from CreateTree whose actions go to
        /// PostActionHandler, then the flow control view bound to this reader.
        /// </summary>
        private void AddViews()
        {
            //link submenu tree to UC menu

            // create submenu content
            UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentMenu(UC, this,
                                                                                    CreateTree(),
                                                                                    null,
                                                                                    new Action<NaviItem.ReasonE, object, Type>(PostActionHandler)));
            UC.AddContent(InstrumentView.ContentSection.Section3, new VBrooksGF80Control(new VMBrooksGF80Control(this)), false);
        }

        /// <summary>
        /// Registers the three channels that every SetValueInUnitMachine call in the cycle writes
        /// to. Each uses its BrooksGF80Key name as the key. Flow and set point use L/min as both
        /// units, and temperature uses °C as both units.
        /// </summary>
        private void SetupChannels()
        {
            //setup internal channels
            MBasicInstrumentChannel channel = new MBasicInstrumentChannel(instruments.BrooksGF80Key.FlowRate.ToString(),
                                                                          new OwnerInfo(this),
                                                                          Physics.CategoryE.Flow,
                                                                          UnitE.FlowInLitersPerMinute,
                                                                          UnitE.FlowInLitersPerMinute);
            Data.Channels.Add(channel);
            channel = new MBasicInstrumentChannel(instruments.BrooksGF80Key.Temperature.ToString(),
                                                  new OwnerInfo(this),
                                                  Physics.CategoryE.Temperature,
                                                  UnitE.TemperatureInCelsius,
                                                  UnitE.TemperatureInCelsius);
            Data.Channels.Add(channel);
            channel = new MBasicInstrumentChannel(instruments.BrooksGF80Key.SetPtFlow.ToString(),
                                                  new OwnerInfo(this),
                                                  Physics.CategoryE.Flow,
                                                  UnitE.FlowInLitersPerMinute,
                                                  UnitE.FlowInLitersPerMinute);
            Data.Channels.Add(channel);
        }

        /// <summary>
        /// Factory for the private constructor. An Undefined state is promoted to Ready, and any
        /// other state besides Ready yields null instead of a reader.
        /// </summary>
        public static MBrooksGF80Reader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
        {
            MBrooksGF80Reader newReader = new MBrooksGF80Reader(iosp, data, debugMode);

            if (newReader.State == StateE.Undefined)
            {
                newReader.State = StateE.Ready;
            }

            if (newReader.State != StateE.Ready)
            {
                return null;
            }

            return newReader;
        }

        #endregion Constructors

        #region SetPoints

        /// <summary>
        /// Sends a set point value to the instrument
        /// </summary>
        /// <param name="key"></param>
        /// <param name="valueInSI"></param>
        public void SendSetPt(instruments.BrooksGF80Key key, double valueInSI)
        {
            // Finds the channel with the same key and converts the SI value into that channel's
            // machine unit before sending.
            UnitE unitFrom = _data.Channels.FirstOrDefault(c => c.Key == key.ToString()).UnitMachine;
            double valueInMachine = Physics.UnitMan.Instance.FromSI(valueInSI, unitFrom);

            //lock device commands
            lock (_lockObject)
            {
                // Only SetPtFlow sends anything; other keys are accepted and ignored.
                switch (key)
                {
                    case instruments.BrooksGF80Key.SetPtFlow:
                        // FlowSetPt receives the machine-unit value here, and ExecuteCommand then
                        // sends it labelled as L/min.
                        FlowSetPt = valueInMachine;
                        ExecuteCommand(BrooksGF80Commands.SetFlow);
                        break;
                    default:
                        break;
                }
            }
        }

        #endregion SetPoints

        #region Instrument Commands

        /// <summary>
        /// All work which has to be done within a cycle
        /// </summary>
        protected override void DoAdditionalWork()
        {
            // ok gates each stage, so a failed address lookup skips the measurement reads.
            bool ok = true;
            // A fresh protocol object per cycle; only the serial port and _longAddress carry over
            // between cycles.
            var brooksGF80Communication = new BrooksGF80Communication.BrooksGF80Communication();

            // The port stays locked for the whole cycle, and the finally releases it even when an
            // exchange throws.
            SerialPort.Lock("BrooksGF80");
            try
            {

            if (ok)
            {
                // Re-keys the controller registries when the serial number changes. For example,
                // Serial "0" and SerialNumber 12345678 removes the entries under (key,"0") and
                // adds this reader and its data under (key,"12345678").
                if (ConcreteComm.Serial != SerialNumber.ToString())
                {
                    UniqueKey uniqueKey = UniqueKey.Get(ConcreteComm.Communication.Key, ConcreteComm.Serial);
                    Controller.Instance.BasicReaders.Remove(uniqueKey);
                    Controller.Instance.BasicDatas.Remove(uniqueKey);
                    uniqueKey = UniqueKey.Get(ConcreteComm.Communication.Key, SerialNumber.ToString());
                    Controller.Instance.BasicReaders.Add(uniqueKey, this);
                    Controller.Instance.BasicDatas.Add(uniqueKey, _data);
                }

                // Updating Serial here keeps the next cycle from repeating the re-key.
                ConcreteComm.Serial = SerialNumber.ToString();

                // Resolves the device's long address from the serial number. Success triggers the
                // configuration commands, and failure writes the defaults below.
                ok &= brooksGF80Communication.GetUniqueId(SerialPort, SerialNumber, out _longAddress);
                if (ok)
                {
                    //reset config error and config change flag
                    var rr = new BrooksGF80Communication.BrooksGF80Communication.CommandResetConfigurationChangedFlag(_longAddress,
                                                                                                                       BrooksGF80Communication.BrooksGF80Protocol.FrameE.LongFrame,
                                                                                                                       BrooksGF80Communication.BrooksGF80Protocol.DirectionE.MasterToSlave);
                    // The results of these three configuration exchanges are not checked and do
                    // not affect ok.
                    brooksGF80Communication.GenericTxRx(SerialPort, _longAddress, rr);

                    //set flow unit to L/min
                    var su = new BrooksGF80Communication.BrooksGF80Communication.CommandSelectFlowUnit(_longAddress,
                                                                                                       BrooksGF80Communication.BrooksGF80Protocol.FlowReferenceE.Normal_273p15KelvinAnd1013p33mBar,
                                                                                                       BrooksGF80Communication.BrooksGF80Protocol.FlowRateUnitE.LitersPerMinute,
                                                                                                       BrooksGF80Communication.BrooksGF80Protocol.FrameE.LongFrame,
                                                                                                       BrooksGF80Communication.BrooksGF80Protocol.DirectionE.MasterToSlave);
                    // Flow unit L/min at normal reference conditions, matching the machine unit of
                    // the flow channels.
                    brooksGF80Communication.GenericTxRx(SerialPort, _longAddress, su);

                    //set fixed setpoint source
                    var ss = new BrooksGF80Communication.BrooksGF80Communication.CommandSetSetPointSource(_longAddress,
                                                                                                       BrooksGF80Communication.BrooksGF80Protocol.SetPointSourceE.DigitalCommunicationInput,
                                                                                                       BrooksGF80Communication.BrooksGF80Protocol.FrameE.LongFrame,
                                                                                                       BrooksGF80Communication.BrooksGF80Protocol.DirectionE.MasterToSlave);
                    // Selects the digital communication input as set point source, so set points
                    // written over this link are the ones the device follows.
                    brooksGF80Communication.GenericTxRx(SerialPort, _longAddress, ss);
                }
                else
                {
                    //no response: use default values, check again next time
                    int defVal = -999;
                    // -999 in machine units marks all three channels as having no reading while
                    // the address lookup fails; the lookup is retried next cycle.
                    _data.SetValueInUnitMachine(instruments.BrooksGF80Key.FlowRate.ToString(), defVal);
                    _data.SetValueInUnitMachine(instruments.BrooksGF80Key.Temperature.ToString(), defVal);
                    _data.SetValueInUnitMachine(instruments.BrooksGF80Key.SetPtFlow.ToString(), defVal);
                }
            }

            if (ok)
            {
                var cr = new BrooksGF80Communication.BrooksGF80Communication.CommandGetFlowRateAndTemperature(_longAddress,
                                                                                           BrooksGF80Communication.BrooksGF80Protocol.FrameE.LongFrame,
                                                                                           BrooksGF80Communication.BrooksGF80Protocol.DirectionE.MasterToSlave);
                // Both reads are always attempted, but ok is true only if both succeed. On any
                // failure nothing is written, and the channels keep their previous values.
                ok &= brooksGF80Communication.GenericTxRx(SerialPort, _longAddress, cr);

                var cs = new BrooksGF80Communication.BrooksGF80Communication.CommandGetFlowRateSetPoint(_longAddress,
                                                                                           BrooksGF80Communication.BrooksGF80Protocol.FrameE.LongFrame,
                                                                                           BrooksGF80Communication.BrooksGF80Protocol.DirectionE.MasterToSlave);
                ok &= brooksGF80Communication.GenericTxRx(SerialPort, _longAddress, cs);

                if (ok)
                {
                    // Each command's reply envelope is cast to its own Rx type to get the decoded
                    // fields.
                    _data.SetValueInUnitMachine(instruments.BrooksGF80Key.FlowRate.ToString(), ((BrooksGF80Communication.BrooksGF80Communication.CommandGetFlowRateAndTemperature.Rx)cr.RxEnv).FlowRate);
                    _data.SetValueInUnitMachine(instruments.BrooksGF80Key.Temperature.ToString(), ((BrooksGF80Communication.BrooksGF80Communication.CommandGetFlowRateAndTemperature.Rx)cr.RxEnv).Temperature);
                    _data.SetValueInUnitMachine(instruments.BrooksGF80Key.SetPtFlow.ToString(), ((BrooksGF80Communication.BrooksGF80Communication.CommandGetFlowRateSetPoint.Rx)cs.RxEnv).SetPoint);
                }
            }

            }
            finally
            {
                SerialPort.Unlock("BrooksGF80");
            }
        }

        /// <summary>
        /// Writes FlowSetPt, labelled L/min, to the long address found by the latest cycle. It runs
        /// under the port lock, catches and drops exceptions, and unlocks after the catch.
        /// </summary>
        public void ExecuteCommand(BrooksGF80Commands command)
        {
            SerialPort.Lock(nameof(DoAdditionalWork));
            try
            {
                switch (command)
                {
                    case BrooksGF80Commands.SetFlow:
                        { 
                            // A new protocol object per call, as in DoAdditionalWork.
                            var brooksGF80Communication = new BrooksGF80Communication.BrooksGF80Communication();
                            var cs = new BrooksGF80Communication.BrooksGF80Communication.CommandSetFlowRateSetPoint(_longAddress,
                                                                                       FlowSetPt,
                                                                                       BrooksGF80Communication.BrooksGF80Protocol.FlowRateUnitE.LitersPerMinute,
                                                                                       BrooksGF80Communication.BrooksGF80Protocol.FrameE.LongFrame,
                                                                                       BrooksGF80Communication.BrooksGF80Protocol.DirectionE.MasterToSlave);
                            brooksGF80Communication.GenericTxRx(SerialPort, _longAddress, cs);

                            // Set after the write goes out; only the SetFlow path sets it.
                            ForceRead = true;
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
            catch (Exception)
            {
            }

            SerialPort.Unlock(nameof(DoAdditionalWork));
        }
        #endregion Instrument Commands

        #region IProfiler

        /// <summary>
        /// Profiler data object, initialized in the constructor before any views are attached.
        /// </summary>
        public IProfilerData PData { get; set; } = new ProfilerDataBrooksGF80();
        private ProfilerModeE _profilerMode = ProfilerModeE.ThreeChannels;

        //register all properties the Instrument is able to get by a ProfilerSetpoint
        protected override void Profiler_RegisterProperties()
        {
        }

        /// <summary>
        /// Reads the Temperature and Status properties of the step record. For any status other
        /// than Completed, it sets FlowSetPt from the Temperature value converted from °C to SI,
        /// sends it, and runs a cycle at once to read back. Always returns true.
        /// </summary>
        public override bool Profiler_NotificationReceived(
            lib.PropertyCollection.Record<PropertyWithLanguage<PropertyKeysE>> setPoint,
            int index,
            Step step)
        {
            List<Enum> keys = new List<Enum>()
            {
                PropertyKeysE.Temperature,
                PropertyKeysE.Status
            };

            var profilerItems = step.Record.GetProperties(keys);
            var stepStatus = (StatusE)profilerItems[PropertyKeysE.Status].Value;
            if (stepStatus != StatusE.Completed)
            {
                FlowSetPt = Physics.UnitMan.Instance.ToSI((double)profilerItems[PropertyKeysE.Temperature].Value, Physics.UnitE.TemperatureInCelsius);
                ExecuteCommand(BrooksGF80Commands.SetFlow);
                // Runs a full cycle immediately, taking the port lock again, so the channels
                // reflect the new set point without waiting for the next cycle.
                DoAdditionalWork();
            }
            return true;
        }

        #endregion IProfiler

        #region Class functions

        /// <summary>
        /// Builds the navigation tree shown in the menu. envActivation is Enabled, tempActivation
        /// is Hidden, and betaActivation follows the ShowFullMenuTree debug flag. Data and Language
        /// are enabled when their own feature flags are on, and otherwise follow betaActivation.
        /// </summary>
        private TreeNode<NaviItemBase> CreateTree()
        {
            NaviItemBase.ActivationE envActivation = NaviItemBase.ActivationE.Enabled;
            NaviItemBase.ActivationE tempActivation = NaviItemBase.ActivationE.Hidden;
            NaviItemBase.ActivationE betaActivation = Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree ? NaviItemBase.ActivationE.Enabled : NaviItemBase.ActivationE.Hidden;
            // root node
            TreeNode<NaviItemBase> root = new TreeNode<NaviItemBase>(new NaviItem("root", envActivation));

            //Session menu
            TreeNode<NaviItemBase> session = root.AddChild(new NaviItem("Session", envActivation));
            // Session leaves raise OnLoad, OnSave and OnDisconnect reasons; PostActionHandler acts
            // only on OnHelp.
            session.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, envActivation));
            session.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, envActivation));
            session.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, envActivation));

            //Data menu
            TreeNode<NaviItemBase> data = root.AddChild(new NaviItem("Data", Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? envActivation : betaActivation));
            // Each leaf below selects an averaging window by its reason value: sample count, or
            // the last 1 to 60 minutes.
            TreeNode<NaviItemBase> dataAvErrStdDev = data.AddChild(new NaviItem("Average and stddev", Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? envActivation : betaActivation));

            dataAvErrStdDev.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, envActivation));
            dataAvErrStdDev.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, envActivation));
            dataAvErrStdDev.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, envActivation));
            dataAvErrStdDev.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, envActivation));
            dataAvErrStdDev.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, envActivation));
            dataAvErrStdDev.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, envActivation));
            dataAvErrStdDev.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, envActivation));

            //Commands menu
            TreeNode<NaviItemBase> commands = root.AddChild(new NaviItem("Commands", tempActivation));
            // Reboot is Enabled, but its parent Commands node uses tempActivation and is Hidden.
            commands.AddChild(new NaviItem("Reboot", NaviItem.ReasonE.OnReboot, NaviItemBase.ActivationE.Enabled));
            commands.AddChild(new NaviItem("Automatic mirrorcheck on", NaviItem.ReasonE.OnAmcOn, envActivation));
            commands.AddChild(new NaviItem("Automatic mirrorcheck off", NaviItem.ReasonE.OnAmcOff, envActivation));

            //Settings menu
            TreeNode<NaviItemBase> settings = root.AddChild(new NaviItem("Settings", envActivation));
            // Common settings appear only when betaActivation is Enabled.
            settings.AddChild(new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon, betaActivation));
            TreeNode<NaviItemBase> unit = settings.AddChild(new NaviItem("Units", envActivation));
            //units of pressure
            TreeNode<NaviItemBase> unitPressure = unit.AddChild(new NaviItem("Pressure", envActivation));
            // Unit leaves all raise OnUnitChanged and carry the chosen UnitE as payload.
            unitPressure.AddChild(new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, envActivation, UnitE.PressureInPascal));
            unitPressure.AddChild(new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, envActivation, UnitE.PressureInHectoPascal));
            unitPressure.AddChild(new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, envActivation, UnitE.PressureInMilliBar));
            unitPressure.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, envActivation, UnitE.PressureInBar));
            unitPressure.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, envActivation, UnitE.PressureInPsia));

            //units of flow
            TreeNode<NaviItemBase> unitFlow = unit.AddChild(new NaviItem("Flow", envActivation));
            unitFlow.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, envActivation, UnitE.FlowInLitersPerMinute));
            unitFlow.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, envActivation, UnitE.FlowInLitersPerHour));

            //units of temperature
            TreeNode<NaviItemBase> unitTemperature = unit.AddChild(new NaviItem("Temperature", envActivation));
            unitTemperature.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, envActivation, UnitE.TemperatureInCelsius));
            unitTemperature.AddChild(new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, envActivation, UnitE.TemperatureInKelvin));
            unitTemperature.AddChild(new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, envActivation, UnitE.TemperatureInFahrenheit));

            //units of absolute humidity
            TreeNode<NaviItemBase> unitAbsHum = unit.AddChild(new NaviItem("Absolute humidity", envActivation));
            unitAbsHum.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, envActivation, UnitE.AbsHumidityInGrammPerLiter));
            unitAbsHum.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, envActivation, UnitE.AbsHumidityInGrammPerMeters3));
            unitAbsHum.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, envActivation, UnitE.AbsHumidityInMilliGrammPerMeters3));

            TreeNode<NaviItemBase> lang = settings.AddChild(new NaviItem("Language", Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport ? envActivation : betaActivation));
            // Language leaves raise OnLanguageChanged and carry the language name string as
            // payload.
            lang.AddChild(new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, envActivation, "Development"));
            lang.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, envActivation, "English"));
            lang.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, envActivation, "German"));
            lang.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, envActivation, "French"));

            // Set coefficients uses tempActivation and is Hidden.
            settings.AddChild(new NaviItem("Set coefficients", NaviItem.ReasonE.OnSetCoefficients, tempActivation));

            //Tools
            TreeNode<NaviItemBase> tools = root.AddChild(new NaviItem("Tools", tempActivation));
            // MiniTerm and its Tools parent both use tempActivation and are Hidden.
            tools.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, tempActivation));

            //About menu
            TreeNode<NaviItemBase> about = root.AddChild(new NaviItem("About", envActivation));
            about.AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp, envActivation));

            return root;
        }

        /// <summary>
        /// Handles only OnHelp, showing connection instructions; every other reason passes through
        /// without action here.
        /// </summary>
        private void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
        {
            if (reason == NaviItem.ReasonE.OnHelp)
            {
                MessageBox.Show("Auto detection does not work. Please connect BrooksGF80 manually by setting the correct com port." + Environment.NewLine +
                    "The serial number has to be entered into the serial number box to get/set values." + Environment.NewLine +
                    "Valid serial number: The last 8 numbers of the serial number labelled on the instrument (remove special characters between)" + Environment.NewLine +
                    "(The serial number can be changed anytime. After change a new log file has been created using the new serial number)",
                    "BrooksGF80 help", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        #endregion
    }
}
