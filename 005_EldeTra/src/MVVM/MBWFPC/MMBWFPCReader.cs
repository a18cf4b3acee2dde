/*
 * Drives a flow and pressure controller over a serial link. The constructor registers seven data
 * channels and adds the menu and control views when a main window exists. It then sends three
 * setup commands (appearance, advanced and pressure unit Bar) and shows a warning if any of them
 * is not confirmed. DoAdditionalWork polls the device's state, set points and actual values under
 * the serial-port lock, stores them in the channels, and then flags whether every read succeeded.
 * New set points arrive through SendSetPt, the nested SetPoint objects or profiler steps; each is
 * cached in SI and sent in device units by ExecuteCommand.
 */
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.lib;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using EldeTra.MVVM.Instruments._Shared.Scripting;
using EldeTra.MVVM.Instruments.MBWFPC;
using NLog;
using PCLTools.Navigation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using static EldeTra.MVVM.Basic.InstrumentView;

namespace EldeTra.MVVM.MBWFPC
{
	/// <summary>
	/// Implements IProfiler so that profiler steps reach Profiler_NotificationReceived, which
	/// pushes each step's flow and pressure to the device.
	/// </summary>
	public class MMBWFPCReader : MBasicInstrumentReaderWithProfiler, IProfiler
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Static, so every reader instance shares one lock object; SendSetPt holds it while
		/// storing and sending a set point, which serializes those calls across all readers.
		/// </summary>
		private static object _lockObject = new object();


		/// <summary>
		/// Cached flow set point in SI. The value double.MinValue means it is not yet known, and
		/// the FlowSetPt getter then loads it from the SetPtFlow channel.
		/// </summary>
		private double _flowSetPt;

		/// <summary>
		/// Cached pressure set point in SI, with the same double.MinValue marker, loaded from the
		/// SetPtPressure channel.
		/// </summary>
		private double _pressureSetPt;


		/// <summary>
		/// Profiler data for this instrument; the constructor calls Initialize on it before any
		/// views are added.
		/// </summary>
		public IProfilerData PData { get; set; } = new ProfilerDataMBWFPC();


		public double FlowInstrumentSetPtInSI { get; private set; } = double.MinValue;


		public double PressureInstrumentSetPtInSI { get; private set; } = double.MinValue;

		/// <summary>
		/// Taken from the constructor argument, which defaults to three channels.
		/// </summary>
		private ProfilerModeE _profilerMode = ProfilerModeE.ThreeChannels;

		private MMBWFPCReader(ConcreteCommunication iosp, MBasicInstrumentData data, InstrumentCommunications.KeyE key, bool debugMode = false, ProfilerModeE profilerMode = ProfilerModeE.ThreeChannels)
			: base(iosp, data, debugMode, true, false, false)
		{
			_profilerMode = profilerMode;
			// Each channel key is the MBWFPCKey name, which DoAdditionalWork, SendSetPt and
			// SetPoint use to find the channel again. Flow channels use L/min and pressure
			// channels use bar, the same units ExecuteCommand sends.
			data.Channels.Add(new MBasicInstrumentChannel(MBWFPCKey.IsRunning.ToString(), new OwnerInfo(this), DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Dimensionless, DRASATIX.WPF.Tools.Physics.Physics.UnitE.DimensionlessWithNoFactor));

			data.Channels.Add(new MBasicInstrumentChannel(MBWFPCKey.SetPtFlow.ToString(), new OwnerInfo(this), DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Flow, DRASATIX.WPF.Tools.Physics.Physics.UnitE.FlowInLitersPerMinute));

			data.Channels.Add(new MBasicInstrumentChannel(MBWFPCKey.Flow.ToString(), new OwnerInfo(this), DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Flow, DRASATIX.WPF.Tools.Physics.Physics.UnitE.FlowInLitersPerMinute));

			data.Channels.Add(new MBasicInstrumentChannel(MBWFPCKey.Coordinate.ToString(), new OwnerInfo(this), DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Dimensionless, DRASATIX.WPF.Tools.Physics.Physics.UnitE.DimensionlessWithNoFactor));
			data.Channels.Add(new MBasicInstrumentChannel(MBWFPCKey.SetPtPressure.ToString(), new OwnerInfo(this), DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Pressure, DRASATIX.WPF.Tools.Physics.Physics.UnitE.PressureInBar));

			data.Channels.Add(new MBasicInstrumentChannel(MBWFPCKey.Pressure.ToString(), new OwnerInfo(this), DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Pressure, DRASATIX.WPF.Tools.Physics.Physics.UnitE.PressureInBar));

			// After each poll this holds 1 or 0, telling whether every read in DoAdditionalWork
			// succeeded.
			data.Channels.Add(new MBasicInstrumentChannel(MBWFPCKey.IsMeasureLoopOk.ToString(), new OwnerInfo(this), DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Dimensionless, DRASATIX.WPF.Tools.Physics.Physics.UnitE.DimensionlessWithNoFactor));

			PData.Initialize();
			// The views exist only where the program's main window is.
			if (Core.Controller.Instance.HasMainWindow)
			{
				AddViews();
			}


			// Collects one message per setup command that was not confirmed, so all failures
			// appear together in a single dialog.
			List<string> initFaults = new List<string>();
			string dummy = "";
			// Each setup command is written and read back in up to five rounds. The reply must
			// contain the given text, checked as an unanchored, case-sensitive regex match, for
			// example 'Pressure unit = Bar' for the unit query. The reply itself lands in dummy
			// and is not used.
			if (!SetAndReadChannel("appearance=none", "appearance?", ref dummy, "NONE", 5)) { initFaults.Add("Could not set 'appearance=none'"); }
			if (!SetAndReadChannel("advanced=0", "advanced?", ref dummy, "0", 5)) { initFaults.Add("Could not set 'advanced=0'"); }
			// The unit matters because DoAdditionalWork stores the raw Pres?/PresAct? numbers in
			// bar channels, and ExecuteCommand sends pressures in bar.
			if (!SetAndReadChannel("PresUnit=Bar", "PresUnit?", ref dummy, "Pressure unit = Bar", 5)) { initFaults.Add("Could not set 'PresUnit=Bar'"); }

			if (initFaults.Count > 0)
			{
				ShowInitializationWarning(initFaults);
			}


			// Runs last, so both set points start at the double.MinValue marker and are loaded
			// from the channels on first read.
			Initialize(key);
		}

		private void AddViews()
		{
			// The menu tree comes from CreateTree; its Start, Stop and Help choices also reach
			// PostActionHandler.
			UC.AddContent(ContentSection.Section3, new AddContentMenu(UC, this, CreateTree(), postActionHandler: PostActionHandler));
			UC.AddContent(ContentSection.Section3, new VMBWFPCControl(new VMMBWFPCControl(this)), false);
		}

		/// <summary>
		/// The dialog is shown by a method of its own, so the reader also runs where WPF is absent.
		/// </summary>
		private static void ShowInitializationWarning(List<string> initFaults)
		{
			System.Windows.MessageBox.Show(string.Join(Environment.NewLine, initFaults), "FPC initialization warning", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
		}

		/// <summary>
		/// The key argument is not used here. Resetting to double.MinValue makes the getters reload
		/// from the data channels.
		/// </summary>
		private void Initialize(InstrumentCommunications.KeyE key)
		{
			FlowSetPt = double.MinValue;
			PressureSetPt = double.MinValue;
		}


		/// <summary>
		/// The only way to build a reader, since the constructor is private. An Undefined state
		/// after construction is promoted to Ready; any other non-Ready state makes this return
		/// null, so callers must check for null.
		/// </summary>
		public static MMBWFPCReader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, InstrumentCommunications.KeyE key, bool debugMode, ProfilerModeE profilerMode = ProfilerModeE.ThreeChannels)
		{
			MMBWFPCReader reader = new MMBWFPCReader(iosp, data, key, debugMode: debugMode, profilerMode: profilerMode);
			if (reader.State == StateE.Undefined)
			{
				reader.State = StateE.Ready;
			}
			if (reader.State != StateE.Ready)
			{
				return null;
			}
			else
			{
				return reader;
			}
		}


		/// <summary>
		/// Lazy getter: while the field equals double.MinValue, it is loaded in SI from the
		/// SetPtFlow channel, and if that load also yields double.MinValue the next get tries
		/// again. The setter only stores the value; ExecuteCommand must be called to send it to the
		/// device.
		/// </summary>
		public double FlowSetPt 
		{ 
			get
			{
				if (_flowSetPt.CompareTo(double.MinValue) == 0)
				{
					_flowSetPt = this._data.GetValueInUnitSI(MBWFPCKey.SetPtFlow.ToString());
				}
				return _flowSetPt;
			}
			set
			{
				_flowSetPt = value;
			}
		}
		/// <summary>
		/// Same lazy pattern as FlowSetPt, loading from the SetPtPressure channel.
		/// </summary>
		public double PressureSetPt
		{
			get
			{
				if (_pressureSetPt.CompareTo(double.MinValue) == 0)
				{
					_pressureSetPt = this._data.GetValueInUnitSI(MBWFPCKey.SetPtPressure.ToString());
				}
				return _pressureSetPt;
			}
			set
			{
				_pressureSetPt = value;
			}
		}



		/// <summary>
		/// Adds the flow and pressure set points, bound to this reader, to the reader's SetPoints
		/// collection under their channel key names.
		/// </summary>
		public override void RegisterSetPoints(Dictionary<string, ISetPt> setPoints)
		{
			SetPoints.Add(MBWFPCKey.SetPtFlow.ToString(), new SetPoint(MBWFPCKey.SetPtFlow.ToString(), this));
			SetPoints.Add(MBWFPCKey.SetPtPressure.ToString(), new SetPoint(MBWFPCKey.SetPtPressure.ToString(), this));
		}
		/// <summary>
		/// Stores the SI value in the matching cached property and sends it via ExecuteCommand,
		/// both inside the static lock; keys other than SetPtFlow and SetPtPressure do nothing. The
		/// channel lookup before the lock needs a channel with the key's name, otherwise reading
		/// UnitMachine throws.
		/// </summary>
		public void SendSetPt(MBWFPCKey key, double valueInSI)
		{
			DRASATIX.WPF.Tools.Physics.Physics.UnitE unitMachine = _data.Channels.FirstOrDefault(c => c.Key == key.ToString()).UnitMachine;
			DRASATIX.WPF.Tools.Physics.Physics.UnitMan.Instance.FromSI(valueInSI, unitMachine);
			lock (_lockObject)
			{
				switch (key)
				{
					case MBWFPCKey.SetPtFlow:
						FlowSetPt = valueInSI;
						ExecuteCommand(MBWFPCCommands.SetFlow);
						return;
					case MBWFPCKey.SetPtPressure:
						PressureSetPt = valueInSI;
						ExecuteCommand(MBWFPCCommands.SetPressure);
						return;
				}
			}
		}


		/// <summary>
		/// One polling pass. The serial port stays locked, with the same Lock/Unlock pair that
		/// ExecuteCommand and SetPoint use, across all six query and reply pairs.
		/// </summary>
		protected override void DoAdditionalWork()
		{
			// Starts true and is ANDed with each read, so a single failed read makes
			// IsMeasureLoopOk 0.
			bool success = true;
			MBasicInstrumentChannel outChannel = null;
			SerialPort.Lock("DoAdditionalWork");

			outChannel = _data.Channels.FirstOrDefault(c => string.Compare(c.Key, MBWFPCKey.IsRunning.ToString()) == 0);
			if (outChannel != null)
			{
				string received = "";
				// Uses the string overload with no pattern and three attempts. The running flag is
				// 1 when the reply contains 'run state' in any letter case, and 0 otherwise,
				// including when no reply came.
				success &= ReadChannel("State?", ref received);

				double value = received.ToLower().Contains("run state") ? 1 : 0;
				this.Data.SetValueInUnitMachine(outChannel.Key, value);
			}

			outChannel = _data.Channels.FirstOrDefault(c => string.Compare(c.Key, MBWFPCKey.SetPtFlow.ToString()) == 0);
			if (outChannel != null)
			{
				// On failure ReadChannel leaves -999.999, and that value is still written to the
				// channel.
				double valueInSI = -999.999;
				// Flow? returns the set point, while FlowAct? below returns the actual flow. The
				// number is stored as the device gives it, in the channel's machine unit.
				success &= ReadChannel("Flow?", ref valueInSI);
				this.Data.SetValueInUnitMachine(outChannel.Key, valueInSI);
			}

			outChannel = _data.Channels.FirstOrDefault(c => string.Compare(c.Key, MBWFPCKey.Flow.ToString()) == 0);
			if (outChannel != null)
			{
				double valueInSI = -999.999;
				success &= ReadChannel("FlowAct?", ref valueInSI);
				this.Data.SetValueInUnitMachine(outChannel.Key, valueInSI);
			}

			outChannel = _data.Channels.FirstOrDefault(c => string.Compare(c.Key, MBWFPCKey.Coordinate.ToString()) == 0);
			if(outChannel != null)
            {
				double valueInSI = -999.999;
				success &= ReadChannel("Coord?", ref valueInSI);
				this.Data.SetValueInUnitMachine(outChannel.Key, valueInSI);
			}

			outChannel = _data.Channels.FirstOrDefault(c => string.Compare(c.Key, MBWFPCKey.SetPtPressure.ToString()) == 0);
			if (outChannel != null)
			{
				double valueInSI = - 999.999;
				// Pres? returns the pressure set point, while PresAct? below returns the measured
				// pressure.
				success &= ReadChannel("Pres?", ref valueInSI);
				this.Data.SetValueInUnitMachine(outChannel.Key, valueInSI);
			}

			outChannel = _data.Channels.FirstOrDefault(c => string.Compare(c.Key, MBWFPCKey.Pressure.ToString()) == 0);
			if (outChannel != null)
			{
				double valueInSI = -999.999;
				success &= ReadChannel("PresAct?", ref valueInSI);
				this.Data.SetValueInUnitMachine(outChannel.Key, valueInSI);
			}

			// Unlocked before the flag update below, which writes only to the data channels.
			SerialPort.Unlock("DoAdditionalWork");

			this.Data.SetValueInUnitMachine(MBWFPCKey.IsMeasureLoopOk.ToString(), (success) ? 1 : 0);

			// Fires only after all channels and the loop-ok flag are written, so listeners see one
			// complete pass.
			OnDataUpdateComplete();
		}


		/// <returns>true: measurement successful; false: measurement failed</returns>
		private bool ReadChannel(string code, ref double valueInSI)
		{
			// Makes up to three attempts, each one write plus one read with at most 1000 ms wait.
			// A null reply, or one that double.Parse rejects, uses up an attempt. For example,
			// replies 'ERR', null, '2.5' give true with 2.5 on the third try, while three bad
			// replies return false with -999.999.
			bool success = false;
			int retryMeasurementCountDown = 3;
			valueInSI = -999.999;

			while (!success && retryMeasurementCountDown > 0)
			{
				string result = SerialPort.WriteAndRead(code, ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, repetitionsMax: 1, maxWriteReadDelayInMs: 1000);
				if(result != null)
                {
					try
					{
						// The invariant culture parses '1.25' with a dot as the decimal separator
						// whatever the PC's regional settings. If Parse throws, valueInSI keeps
						// -999.999.
						valueInSI = double.Parse(result, CultureInfo.InvariantCulture);
						success = true;
					}
                    catch(Exception)
                    {
						//ignore parse exceptions and go to retry loop
                    }
                }
				retryMeasurementCountDown--;
			}
			return success;
		}

		/// <summary>
		/// Each round writes codeSet without reading, then makes one read of codeRead that must
		/// match regex. Both steps must succeed, or the whole round repeats, up to repetition
		/// rounds. value ends up as the last reply read.
		/// </summary>
		private bool SetAndReadChannel(string codeSet, string codeRead, ref string value, string regex="", int repetition = 3)
        {
			bool success = false;
			value = "";

			while (!success && repetition > 0)
            {
				success = SendCommand(codeSet);
				success &= ReadChannel(codeRead, ref value, regex, 1);
				repetition--;
            }

			return success;
		} 

		/// <returns>true: measurement successful; false: measurement failed</returns>
		private bool ReadChannel(string code, ref string value, string regex = "", int repetition = 3)
		{
			bool success = false;
			// Each attempt that gets a non-null reply stores it in value before the pattern check,
			// so after a failed match value still holds that last reply. An empty pattern accepts
			// any non-null reply.
			value = "";

			while (!success && repetition > 0)
			{
				string result = SerialPort.WriteAndRead(code, ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, repetitionsMax: 1, maxWriteReadDelayInMs: 1000);
				if (result != null)
				{
					value = result;
					success = true;
					if (!string.IsNullOrEmpty(regex))
                    {
						// Regex.Match searches anywhere in the reply and is case-sensitive, so
						// 'NONE' also matches a longer reply that contains it, but not 'none'.
						Regex r = new Regex(regex);
						success = r.Match(value).Success;
                    }
				}
				repetition--;
			}
			return success;
		}


		/// <summary>
		/// Only writes; any reply the device sends is not read here. An exception from Write is
		/// caught and reported as false.
		/// </summary>
		private bool SendCommand(string code)
        {
			bool success = true;
			try
            {
				SerialPort.Write(code + ConcreteComm.Communication.TerminatorSend);
            }
			catch(Exception)
            {
				success = false;
            }
			return success;
        }


		/// <summary>
		/// Selects which cached set point ExecuteCommand sends.
		/// </summary>
		public enum MBWFPCCommands
		{
			SetFlow,
			SetPressure
		}

		/// <summary>
		/// Converts the cached SI set point to the device unit (L/min or bar), formats it with the
		/// invariant culture and sends it as 'Flow=&lt;n&gt;' or 'Pres=&lt;n&gt;' plus the send
		/// terminator; 1.5 L/min, for example, goes out as 'Flow=1.5'. Each command is sent twice,
		/// 500 ms apart. Exceptions are swallowed, and the port is unlocked after the catch, so a
		/// failed send still releases the lock.
		/// </summary>
		public void ExecuteCommand(MBWFPCCommands command)
		{
			SerialPort.Lock("DoAdditionalWork");
			try
			{
				double valueInMyProcessingUnits = -999.999;
				switch (command)
				{
					case MBWFPCCommands.SetFlow:
						valueInMyProcessingUnits = DRASATIX.WPF.Tools.Physics.Physics.UnitMan.Instance.FromSI(FlowSetPt, DRASATIX.WPF.Tools.Physics.Physics.UnitE.FlowInLitersPerMinute);
						this.SerialPort.Send($"Flow={valueInMyProcessingUnits.ToString(CultureInfo.InvariantCulture)}{ConcreteComm.Communication.TerminatorSend}");
						// Only the flow command sets ForceRead, once after each send; the pressure
						// branch does not.
						this.ForceRead = true;
						Thread.Sleep(500);
						this.SerialPort.Send($"Flow={valueInMyProcessingUnits.ToString(CultureInfo.InvariantCulture)}{ConcreteComm.Communication.TerminatorSend}");
						this.ForceRead = true;
						break;
					case MBWFPCCommands.SetPressure:
						valueInMyProcessingUnits = DRASATIX.WPF.Tools.Physics.Physics.UnitMan.Instance.FromSI(PressureSetPt, DRASATIX.WPF.Tools.Physics.Physics.UnitE.PressureInBar);
						this.SerialPort.Send($"Pres={valueInMyProcessingUnits.ToString(CultureInfo.InvariantCulture)}{ConcreteComm.Communication.TerminatorSend}");
						Thread.Sleep(500);
						this.SerialPort.Send($"Pres={valueInMyProcessingUnits.ToString(CultureInfo.InvariantCulture)}{ConcreteComm.Communication.TerminatorSend}");
						break;
					default:
						break;
				}
			}
			catch (Exception)
			{
			}
			SerialPort.Unlock("DoAdditionalWork");
		}


		/// <summary>
		/// Passed to the constructor and kept in _profilerMode.
		/// </summary>
		public enum ProfilerModeE
		{
			TwoChannels,
			ThreeChannels, 
			FourChannels
		}



		protected override void Profiler_RegisterProperties()
		{


		}

		/// <summary>
		/// Handles one profiler step. Unless the step's status is Completed, its flow (read as
		/// L/min) and pressure (read as Pa) become the SI set points, both are sent, and the device
		/// is polled at once to refresh the channels. A step pressure of 150000, for example, goes
		/// out as Pres=1.5 because ExecuteCommand converts to bar. Returns true whether or not
		/// anything was sent.
		/// </summary>
		public override bool Profiler_NotificationReceived(lib.PropertyCollection.Record<PropertyWithLanguage<Profiler.PropertyKeysE>> setPoint, int index, Profiler.Step step)
		{
			List<Enum> workerPropertyKeys = new List<Enum>()
			{
				Profiler.PropertyKeysE.Flow,
				Profiler.PropertyKeysE.Pressure,
				Profiler.PropertyKeysE.Status
			};

			var stepProperties = step.Record.GetProperties(workerPropertyKeys);
			// The casts need Status to hold a Profiler.StatusE and Flow and Pressure to hold boxed
			// doubles; a boxed int, for example, throws InvalidCastException.
			if ((Profiler.StatusE)stepProperties[Profiler.PropertyKeysE.Status].Value != Profiler.StatusE.Completed)
			{
				FlowSetPt = DRASATIX.WPF.Tools.Physics.Physics.UnitMan.Instance.ToSI((double)stepProperties[Profiler.PropertyKeysE.Flow].Value, DRASATIX.WPF.Tools.Physics.Physics.UnitE.FlowInLitersPerMinute);
				PressureSetPt = DRASATIX.WPF.Tools.Physics.Physics.UnitMan.Instance.ToSI((double)stepProperties[Profiler.PropertyKeysE.Pressure].Value, DRASATIX.WPF.Tools.Physics.Physics.UnitE.PressureInPascal);
				// Flow is sent before pressure. Each command includes a 500 ms pause, so a step
				// blocks for at least one second plus the poll.
				ExecuteCommand(MBWFPCCommands.SetFlow);
				ExecuteCommand(MBWFPCCommands.SetPressure);
				DoAdditionalWork();
			}
			return true;
		}

		/// <summary>
		/// Builds the instrument menu with three activation levels: Enabled, Hidden and Disabled.
		/// debugOrNot makes gated items visible but disabled when the full-menu-tree beta flag is
		/// on, and hides them otherwise.
		/// </summary>
		private TreeNode<NaviItemBase> CreateTree()
		{
			var imm = NaviItemBase.ActivationE.Enabled;
			var hide = NaviItemBase.ActivationE.Hidden;
			var auth = NaviItemBase.ActivationE.Disabled;

			var debugOrNot = (Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree) ? auth : hide;


			TreeNode<NaviItemBase> root = new TreeNode<NaviItemBase>(new NaviItem("root", imm));

			var session = root.AddChild(new NaviItem("Session", imm));
			session.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, imm));
			session.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, imm));
			session.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, imm));

			// The Data branch and its average subtree are enabled when the averaging beta flag is
			// on; otherwise they follow debugOrNot.
			var data = root.AddChild(new NaviItem("Data", (Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing) ? imm : debugOrNot));
			var avAndStd = data.AddChild(new NaviItem("Average and stddev", (Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing) ? imm : debugOrNot));
			avAndStd.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, imm));
			avAndStd.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, imm));
			avAndStd.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, imm));
			avAndStd.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, imm));
			avAndStd.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, imm));
			avAndStd.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, imm));
			avAndStd.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, imm));

			var cmds = root.AddChild(new NaviItem("Commands", imm));
			cmds.AddChild(new NaviItem("Start", NaviItem.ReasonE.OnStart, imm));
			cmds.AddChild(new NaviItem("Stop", NaviItem.ReasonE.OnStop, imm));

			var settings = root.AddChild(new NaviItem("Settings", imm));
			// 'Common' is never enabled here: it is only disabled or hidden, via debugOrNot.
			settings.AddChild(new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon, debugOrNot));

			// Units
			var units = settings.AddChild(new NaviItem("Units", imm));

			var press = units.AddChild(new NaviItem("Pressure", imm));
			// Each unit item carries its target UnitE as payload and uses the OnUnitChanged
			// reason.
			press.AddChild(new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, imm, DRASATIX.WPF.Tools.Physics.Physics.UnitE.PressureInPascal));
			press.AddChild(new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, imm, DRASATIX.WPF.Tools.Physics.Physics.UnitE.PressureInHectoPascal));
			press.AddChild(new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, imm, DRASATIX.WPF.Tools.Physics.Physics.UnitE.PressureInMilliBar));
			press.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, imm, DRASATIX.WPF.Tools.Physics.Physics.UnitE.PressureInBar));
			press.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, imm, DRASATIX.WPF.Tools.Physics.Physics.UnitE.PressureInPsia));

			var flow = units.AddChild(new NaviItem("Flow", imm));
			flow.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, imm, DRASATIX.WPF.Tools.Physics.Physics.UnitE.FlowInLitersPerMinute));
			flow.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, imm, DRASATIX.WPF.Tools.Physics.Physics.UnitE.FlowInLitersPerHour));

			var temp = units.AddChild(new NaviItem("Temperature", imm));
			temp.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, imm, DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInCelsius));
			temp.AddChild(new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, imm, DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInKelvin));
			temp.AddChild(new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, imm, DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInFahrenheit));

			var hum = units.AddChild(new NaviItem("Absolute humidity", imm));
			hum.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, imm, DRASATIX.WPF.Tools.Physics.Physics.UnitE.AbsHumidityInGrammPerLiter));
			hum.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, imm, DRASATIX.WPF.Tools.Physics.Physics.UnitE.AbsHumidityInGrammPerMeters3));
			hum.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, imm, DRASATIX.WPF.Tools.Physics.Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));

			// Languages

			var lang = settings.AddChild(new NaviItem("Language", (Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport) ? imm : debugOrNot));
			// Language items carry the language name as payload; the branch itself is gated by the
			// language beta flag.
			lang.AddChild(new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, imm, "Development"));
			lang.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, imm, "English"));
			lang.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, imm, "German"));
			lang.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, imm, "French"));

			var tools = root.AddChild(new NaviItem("Tools", imm));
			tools.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, imm));

			var about = root.AddChild(new NaviItem("About", imm));
			about.AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp, imm));

			return root;
		}



		// Additional notification handler for user notfications on top of the standard reaction
		private void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
		{
			// Start and Stop write 'Run' and 'Exit' to the device without reading a reply, and
			// Help opens a message box. Every other reason is left to the standard reaction.
			switch (reason)
			{
				case NaviItem.ReasonE.OnStart:
					SendCommand("Run");
					break;
				case NaviItem.ReasonE.OnStop:
					SendCommand("Exit");
					break;
				case NaviItem.ReasonE.OnHelp:
					System.Windows.MessageBox.Show("xxx");
					break;
				default:
					break;
			}
		}



		/// <summary>
		/// Set point bound to one reader. Key is the channel name, which Get and Set parse back
		/// into an MBWFPCKey.
		/// </summary>
		public class SetPoint : MBasicInstrumentReader.AbstractSetPoint
		{
			private MMBWFPCReader _reader;
			public SetPoint(string key, MMBWFPCReader reader) : base(key)
			{
				_reader = reader;
			}
			public override double Get()
			{
				// Returns the cached set point through the reader's getter, which loads from the
				// channel if the value is unknown; it is not a fresh device read. The port lock is
				// held meanwhile. A key other than SetPtFlow or SetPtPressure, or an exception,
				// yields -999.999.
				double value = -999.999;
				_reader.SerialPort.Lock("SetPoint.Get");
				try
				{
					if (Enum.TryParse(Key, out MBWFPCKey channel))
					{
						switch (channel)
						{
							case MBWFPCKey.SetPtFlow:
								value = _reader.FlowSetPt;
								break;
							case MBWFPCKey.SetPtPressure:
								value = _reader.PressureSetPt;
								break;
							default:
								break;
						}
					}
				}
				catch (Exception)
				{
				}
				_reader.SerialPort.Unlock("SetPoint.Get");
				return value;
			}
			public override bool Set(double value)
            {
				// The error text is discarded.
				string dummy = "";
				return Set(value, ref dummy);
            }

			public override bool Set(double value, ref string error)
			{
				// Stores the value, taken as SI, and sends it through ExecuteCommand, which locks
				// the port again while this method's own lock is held. A key that parses to
				// another MBWFPCKey returns false, and the error text is never filled in.
				bool success = true;
				_reader.SerialPort.Lock("SetPoint.Set");
				try
				{
					if (Enum.TryParse(Key, out MBWFPCKey channel))
					{
						switch (channel)
						{
							case MBWFPCKey.SetPtFlow:
								_reader.FlowSetPt = value;
								_reader.ExecuteCommand(MBWFPCCommands.SetFlow);
								break;
							case MBWFPCKey.SetPtPressure:
								_reader.PressureSetPt = value;
								_reader.ExecuteCommand(MBWFPCCommands.SetPressure);
								break;
							default:
								success = false;
								break;
						}
					}
				}
				catch (Exception)
				{
				}
				_reader.SerialPort.Unlock("SetPoint.Set");
				return success;
			}
		}
	}
}
