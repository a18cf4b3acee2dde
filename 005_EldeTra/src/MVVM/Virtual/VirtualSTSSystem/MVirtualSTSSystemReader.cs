/*
 * Acts as a virtual humidity-control reader. It mirrors values from reference channels owned by
 * other readers into its own Data, and it pushes setpoints back out to those references or over
 * its serial port. The constructor creates each channel and its reference slot, then attaches the
 * menu and the view. DoAdditionalWork copies every referenced value into Data in SI, writing
 * -999.999 where no reference is set, and derives heater setpoints from the rounded bath
 * temperature plus offsets. Setpoints from SetPoint objects or profiler steps all pass through
 * SendSetPt, which checks the mirrored two-pressure flag, converts SI to machine units and
 * dispatches by key, while serial commands share _lockObject.
 */
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.lib;
using EldeTra.lib.PropertyCollection;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using EldeTra.MVVM.Instruments._Shared.Scripting;
using EldeTra.MVVM.ProfilerNew;
using VMProfiler = EldeTra.MVVM.ProfilerNew.VMProfiler;
using EldeTra.MVVM.Profiler;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Communication;
using DRASATIX.WPF.Tools.Controls.DataGrid;
using DRASATIX.WPF.Tools.Physics;
using PCLTools.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace EldeTra.MVVM.Virtual.VirtualSTSSystem
{
	/// <summary>
	/// The profiler hooks lower down are overrides of the base reader. PData and
	/// SetupColumnsDictionary are what this class hands to the profiler window that is opened from
	/// the menu.
	/// </summary>
	public class MVirtualSTSSystemReader : MBasicInstrumentReaderWithProfiler, IProfiler
	{
		/// <summary>
		/// Receives one error line each time a serial command gets a null reply, including the raw
		/// reply of the follow-up ?ER query.
		/// </summary>
		private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Control modes of the generator. The setters record the last mode applied in
		/// _controlMode. Profiler_NotificationReceived casts a step's ControlMode value to this
		/// type and acts only on ControlModeSP, ControlModeDP and ControlModeFP.
		/// </summary>
		public enum VirtualSTSSystemModes
		{
			Unknown,
			ControlModeRHPcTs,
			ControlModeRHPcTc,
			ControlModeSP,
			ControlModeDP,
			ControlModeFP
		}

		/// <summary>
		/// Selects one of six heat controllers. SetHeatCtrl maps each member to the matching
		/// HeatCtrlNTemperatureSetPt key before it writes through the reference channel.
		/// </summary>
		public enum HeatCtrlE
		{
			HeatCtrl1,
			HeatCtrl2,
			HeatCtrl3,
			HeatCtrl4,
			HeatCtrl5,
			HeatCtrl6
		}

		#region Sub Classes

		/// <summary>
		/// Last machine-unit values passed to the corresponding setters, and a setter called with
		/// null reuses its cached value. For example, SetRH1(true, 45) followed by SetRH1(true)
		/// sends R1=45 twice. While a cache is still null, SetSatPress, SetRH1, SetRH2 and
		/// SetSaturationTemperature return without sending anything.
		/// </summary>
		private double? _satPressInUnitMachine;
		private double? _rh1InUnitMachine;
		private double? _rh2InUnitMachine;
		private double? _satTemperatureInUnitMachine;
		private double? _dewPointInUnitMachine;
		private double? _frostPointInUnitMachine;
		/// <summary>
		/// Starts at ControlModeFP. SetSatPress, SetRH1, SetRH2, SetDewPointInSI and
		/// SetFrostPointInSI each overwrite it with the mode they apply.
		/// </summary>
		VirtualSTSSystemModes _controlMode = VirtualSTSSystemModes.ControlModeFP;
		/// <summary>
		/// Guards every serial exchange, so a command and its follow-up ?ER query run back to back
		/// with no other caller's command in between. C# locks are reentrant, so SendSetPt can hold
		/// this lock while it calls SetRH1 or SetSatPress, which take it again on the same thread.
		/// </summary>
		private object _lockObject = new object();

		/// <summary>
		/// Writable setpoint registered under a key string. Set parses the key back into
		/// VirtualSTSSystemKey and forwards the four registered keys to SendSetPt with
		/// avoidMessageBox true, so a missing reference comes back in error instead of as a dialog.
		/// </summary>
		public class SetPoint : MBasicInstrumentReader.AbstractSetPoint
		{
			MVirtualSTSSystemReader _reader;
			public SetPoint(String key, MVirtualSTSSystemReader reader) : base(key)
			{
				_reader = reader;
			}

			/// <summary>
			/// Always returns -999.999, the missing-value marker this class uses throughout. Code
			/// in this class compares against -900 to tell that marker from a real reading.
			/// </summary>
			public override double Get()
			{
				return -999.999;
			}
			public override bool Set(double value)
			{
				// Convenience overload for callers that do not need the error text, which is
				// discarded.
				string error = "";
				return Set(value, ref error);
			} 
			public override bool Set(double value, ref string error)
			{
				bool success = true;
				try
				{
					VirtualSTSSystemKey result;
					// Enum.TryParse matches the stored key string against VirtualSTSSystemKey
					// names. This works because RegisterSetPoints builds each key with ToString on
					// the same enum member.
					if (Enum.TryParse(Key, out result))
					{
						switch (result)
						{
							case VirtualSTSSystemKey.G1PUse2PressureSetPt:
								success = _reader.SendSetPt(VirtualSTSSystemKey.G1PUse2PressureSetPt, value, ref error, true);
								break;
							case VirtualSTSSystemKey.G1PSetPtFrostPoint:
								success = _reader.SendSetPt(VirtualSTSSystemKey.G1PSetPtFrostPoint, value, ref error, true);
								break;
							case VirtualSTSSystemKey.BathSetPtSatTemp:
								success = _reader.SendSetPt(VirtualSTSSystemKey.BathSetPtSatTemp, value, ref error, true);
								break;
							case VirtualSTSSystemKey.G1PSetPtFlow:
								success = _reader.SendSetPt(VirtualSTSSystemKey.G1PSetPtFlow, value, ref error, true);
								break;
							// Any parsed key other than the four registered ones is refused with
							// false, and nothing is sent.
							default:
								success = false;
								break;
						}
					}
				}
				catch (Exception)
				{
				}
				return success;
			}
		}

		/// <summary>
		/// Adds one SetPoint per writable key to SetPoints, keyed by the same enum name the
		/// SetPoint stores, so a lookup by name and the parse inside Set agree. The four keys added
		/// here are exactly the ones Set routes to SendSetPt.
		/// </summary>
		public override void RegisterSetPoints(Dictionary<String, ISetPt> setPoints)
		{
			SetPoints.Add(VirtualSTSSystemKey.G1PUse2PressureSetPt.ToString(), new SetPoint(VirtualSTSSystemKey.G1PUse2PressureSetPt.ToString(), this));
			SetPoints.Add(VirtualSTSSystemKey.G1PSetPtFrostPoint.ToString(), new SetPoint(VirtualSTSSystemKey.G1PSetPtFrostPoint.ToString(), this));
			SetPoints.Add(VirtualSTSSystemKey.BathSetPtSatTemp.ToString(), new SetPoint(VirtualSTSSystemKey.BathSetPtSatTemp.ToString(), this));
			SetPoints.Add(VirtualSTSSystemKey.G1PSetPtFlow.ToString(), new SetPoint(VirtualSTSSystemKey.G1PSetPtFlow.ToString(), this));
		}

		/// <summary>
		/// Factory that returns a reader only when it ends construction in the Ready state. A
		/// reader whose State is still Undefined is promoted to Ready, and any other state makes
		/// the factory return null, so callers must check for null.
		/// </summary>
		public static MVirtualSTSSystemReader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
		{
			var reader = new MVirtualSTSSystemReader(iosp, data, debugMode);
			if (reader.State == StateE.Undefined)
				reader.State = StateE.Ready;

			if (reader.State != StateE.Ready)
				return null;

			return reader;
		}

		#endregion

		#region Profiler

		/// <summary>
		/// Profiler data for this reader. It is created with the instance, initialized once in the
		/// constructor and passed to each profiler window that OpenProfiler opens.
		/// </summary>
		public IProfilerData PData { get; set; } = new ProfilerDataDRASATIXVirtualSTSSystem();

		public enum ProfilerModeE
		{
			TwoChannels,
			ThreeChannels,
			FourChannels
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Builds the channel set. Most controlled quantities get a measured channel registered
		/// with AddChannel, a setpoint channel registered with AddSetPtChannel and, for
		/// temperatures, an offset registered with AddConstantChannel that defaults to 0. Every key
		/// DoAdditionalWork writes is created here. Each channel key is the enum name, which is how
		/// DoAdditionalWork and SendSetPt find the channel again.
		/// </summary>
		public MVirtualSTSSystemReader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode) : base(iosp, data, debugMode)
        {
            // Register channel(s)
			var channel = new MBasicInstrumentChannel(VirtualSTSSystemKey.RefAmbientPressure.ToString(), new OwnerInfo(this), Physics.CategoryE.Pressure, Physics.UnitE.PressureInPascal, Physics.UnitE.PressureInPascal);
			Data.Channels.Add(channel);
			// The three reference pressures are registered only with AddChannel. They are read and
			// mirrored, but none of this class's setters writes to them.
			AddChannel(Physics.CategoryE.Pressure, VirtualSTSSystemKey.RefAmbientPressure, "Ambient Pressure", null);
			channel = new MBasicInstrumentChannel(VirtualSTSSystemKey.RefSatPressureRelative.ToString(), new OwnerInfo(this), Physics.CategoryE.Pressure, Physics.UnitE.PressureInPascal, Physics.UnitE.PressureInPascal);
			Data.Channels.Add(channel);
			AddChannel(Physics.CategoryE.Pressure, VirtualSTSSystemKey.RefSatPressureRelative, "Sat Pressure rel.", null);
			channel = new MBasicInstrumentChannel(VirtualSTSSystemKey.RefSatOutletPressureRelative.ToString(), new OwnerInfo(this), Physics.CategoryE.Pressure, Physics.UnitE.PressureInPascal, Physics.UnitE.PressureInPascal);
			Data.Channels.Add(channel);
			AddChannel(Physics.CategoryE.Pressure, VirtualSTSSystemKey.RefSatOutletPressureRelative, "Sat Outlet Pressure rel.", null);
			// G1PUse2Pressure is dimensionless. SendSetPt treats its mirrored value below 0 as
			// unreadable and exactly 0 as two-pressure mode being off, and it refuses humidity
			// setpoints in both cases.
			channel = new MBasicInstrumentChannel(VirtualSTSSystemKey.G1PUse2Pressure.ToString(), new OwnerInfo(this), Physics.CategoryE.Pressure, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor);
			Data.Channels.Add(channel);
			AddChannel(Physics.CategoryE.Pressure, VirtualSTSSystemKey.G1PUse2Pressure, "G1P use 2 pressure", channel);
			channel = new MBasicInstrumentChannel(VirtualSTSSystemKey.G1PUse2PressureSetPt.ToString(), new OwnerInfo(this), Physics.CategoryE.Pressure, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor);
			Data.Channels.Add(channel);
			AddSetPtChannel(Physics.CategoryE.Pressure, VirtualSTSSystemKey.G1PUse2PressureSetPt, "G1P use 2 pressure", channel);
			channel = new MBasicInstrumentChannel(VirtualSTSSystemKey.G1PActualPreSatTemp.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius);
			Data.Channels.Add(channel);
			AddChannel(Physics.CategoryE.Temperature, VirtualSTSSystemKey.G1PActualPreSatTemp, "G1P presat temp", channel);
			channel = new MBasicInstrumentChannel(VirtualSTSSystemKey.G1PSetPtPreSatTemp.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius);
			Data.Channels.Add(channel);
			AddSetPtChannel(Physics.CategoryE.Temperature, VirtualSTSSystemKey.G1PSetPtPreSatTemp, "G1P presat temp", channel);
			channel = new MBasicInstrumentChannel(VirtualSTSSystemKey.G1PSetPtPreSatTempOffset.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius);
			Data.Channels.Add(channel);
			// Offsets are constants rather than references. GetOffset returns 0 when an offset is
			// missing, and DoAdditionalWork copies a present value into Data on each pass.
			AddConstantChannel(VirtualSTSSystemKey.G1PSetPtPreSatTempOffset, "G1P presat temp offset", "", 0);
			channel = new MBasicInstrumentChannel(VirtualSTSSystemKey.G1PActualFlow.ToString(), new OwnerInfo(this), Physics.CategoryE.Flow, Physics.UnitE.FlowInLitersPerMinute, Physics.UnitE.FlowInLitersPerMinute);
			Data.Channels.Add(channel);
			AddChannel(Physics.CategoryE.Flow, VirtualSTSSystemKey.G1PActualFlow, "G1P flow", channel);
			channel = new MBasicInstrumentChannel(VirtualSTSSystemKey.G1PSetPtFlow.ToString(), new OwnerInfo(this), Physics.CategoryE.Flow, Physics.UnitE.FlowInLitersPerMinute, Physics.UnitE.FlowInLitersPerMinute);
			Data.Channels.Add(channel);
			AddSetPtChannel(Physics.CategoryE.Flow, VirtualSTSSystemKey.G1PSetPtFlow, "G1P flow", channel);
			channel = new MBasicInstrumentChannel(VirtualSTSSystemKey.G1PActualFrostPoint.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius);
			Data.Channels.Add(channel);
			AddChannel(Physics.CategoryE.Temperature, VirtualSTSSystemKey.G1PActualFrostPoint, "G1P frostpoint", channel);
			channel = new MBasicInstrumentChannel(VirtualSTSSystemKey.G1PSetPtFrostPoint.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius);
			Data.Channels.Add(channel);
			AddSetPtChannel(Physics.CategoryE.Temperature, VirtualSTSSystemKey.G1PSetPtFrostPoint, "G1P frostpoint", channel);
			channel = new MBasicInstrumentChannel(VirtualSTSSystemKey.G1PActualSatPress.ToString(), new OwnerInfo(this), Physics.CategoryE.Pressure, Physics.UnitE.PressureInPascal, Physics.UnitE.PressureInPascal);
			Data.Channels.Add(channel);
			AddChannel(Physics.CategoryE.Pressure, VirtualSTSSystemKey.G1PActualSatPress, "G1P sat press", channel);
			// The saturation-pressure setpoint is registered with AddChannel, not AddSetPtChannel.
			// DoAdditionalWork reads it back with GetChannel to match.
			channel = new MBasicInstrumentChannel(VirtualSTSSystemKey.G1PSetPtSatPress.ToString(), new OwnerInfo(this), Physics.CategoryE.Pressure, Physics.UnitE.PressureInPascal, Physics.UnitE.PressureInPascal);
			Data.Channels.Add(channel);
			AddChannel(Physics.CategoryE.Pressure, VirtualSTSSystemKey.G1PSetPtSatPress, "G1P sat press setpoint", channel);
			channel = new MBasicInstrumentChannel(VirtualSTSSystemKey.BathActualSatTemp.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius);
			Data.Channels.Add(channel);
			AddChannel(Physics.CategoryE.Temperature, VirtualSTSSystemKey.BathActualSatTemp, "Bath sat temp", channel);
			channel = new MBasicInstrumentChannel(VirtualSTSSystemKey.BathSetPtSatTemp.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius);
			Data.Channels.Add(channel);
			AddSetPtChannel(Physics.CategoryE.Temperature, VirtualSTSSystemKey.BathSetPtSatTemp, "Bath sat temp", null);
			// Heat controllers 1 to 6 and the HB1 heaters each get a measured channel, a setpoint
			// channel and an offset channel. DoAdditionalWork drives every one of these setpoints
			// from the rounded bath temperature plus that controller's offset.
			channel = new MBasicInstrumentChannel(VirtualSTSSystemKey.HeatCtrl1Temperature.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius);
			Data.Channels.Add(channel);
			AddChannel(Physics.CategoryE.Temperature, VirtualSTSSystemKey.HeatCtrl1Temperature, "Heat controller 1 temp", channel);
			channel = new MBasicInstrumentChannel(VirtualSTSSystemKey.HeatCtrl1TemperatureSetPt.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius);
			Data.Channels.Add(channel);
			AddSetPtChannel(Physics.CategoryE.Temperature, VirtualSTSSystemKey.HeatCtrl1TemperatureSetPt, "Heat controller 1 temp", channel);
			channel = new MBasicInstrumentChannel(VirtualSTSSystemKey.HeatCtrl1TemperatureOffsetSetPt.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius);
			Data.Channels.Add(channel);
			AddConstantChannel(VirtualSTSSystemKey.HeatCtrl1TemperatureOffsetSetPt, "Heat controller 1 temp offset", "", 0);
			channel = new MBasicInstrumentChannel(VirtualSTSSystemKey.HeatCtrl2Temperature.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius);
			Data.Channels.Add(channel);
			AddChannel(Physics.CategoryE.Temperature, VirtualSTSSystemKey.HeatCtrl2Temperature, "Heat controller 2 temp", channel);
			channel = new MBasicInstrumentChannel(VirtualSTSSystemKey.HeatCtrl2TemperatureSetPt.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius);
			Data.Channels.Add(channel);
			AddSetPtChannel(Physics.CategoryE.Temperature, VirtualSTSSystemKey.HeatCtrl2TemperatureSetPt, "Heat controller 2 temp", channel);
			channel = new MBasicInstrumentChannel(VirtualSTSSystemKey.HeatCtrl2TemperatureOffsetSetPt.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius);
			Data.Channels.Add(channel);
			AddConstantChannel(VirtualSTSSystemKey.HeatCtrl2TemperatureOffsetSetPt, "Heat controller 2 temp offset", "", 0);
			channel = new MBasicInstrumentChannel(VirtualSTSSystemKey.HeatCtrl3Temperature.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius);
			Data.Channels.Add(channel);
			AddChannel(Physics.CategoryE.Temperature, VirtualSTSSystemKey.HeatCtrl3Temperature, "Heat controller 3 temp", channel);
			channel = new MBasicInstrumentChannel(VirtualSTSSystemKey.HeatCtrl3TemperatureSetPt.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius);
			Data.Channels.Add(channel);
			AddSetPtChannel(Physics.CategoryE.Temperature, VirtualSTSSystemKey.HeatCtrl3TemperatureSetPt, "Heat controller 3 temp", channel);
			channel = new MBasicInstrumentChannel(VirtualSTSSystemKey.HeatCtrl3TemperatureOffsetSetPt.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius);
			Data.Channels.Add(channel);
			AddConstantChannel(VirtualSTSSystemKey.HeatCtrl3TemperatureOffsetSetPt, "Heat controller 3 temp offset", "", 0);
			channel = new MBasicInstrumentChannel(VirtualSTSSystemKey.HeatCtrl4Temperature.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius);
			Data.Channels.Add(channel);
			AddChannel(Physics.CategoryE.Temperature, VirtualSTSSystemKey.HeatCtrl4Temperature, "Heat controller 4 temp", channel);
			channel = new MBasicInstrumentChannel(VirtualSTSSystemKey.HeatCtrl4TemperatureSetPt.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius);
			Data.Channels.Add(channel);
			AddSetPtChannel(Physics.CategoryE.Temperature, VirtualSTSSystemKey.HeatCtrl4TemperatureSetPt, "Heat controller 4 temp", channel);
			channel = new MBasicInstrumentChannel(VirtualSTSSystemKey.HeatCtrl4TemperatureOffsetSetPt.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius);
			Data.Channels.Add(channel);
			AddConstantChannel(VirtualSTSSystemKey.HeatCtrl4TemperatureOffsetSetPt, "Heat controller 4 temp offset", "", 0);
			channel = new MBasicInstrumentChannel(VirtualSTSSystemKey.HeatCtrl5Temperature.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius);
			Data.Channels.Add(channel);
			AddChannel(Physics.CategoryE.Temperature, VirtualSTSSystemKey.HeatCtrl5Temperature, "Heat controller 5 temp", channel);
			channel = new MBasicInstrumentChannel(VirtualSTSSystemKey.HeatCtrl5TemperatureSetPt.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius);
			Data.Channels.Add(channel);
			AddSetPtChannel(Physics.CategoryE.Temperature, VirtualSTSSystemKey.HeatCtrl5TemperatureSetPt, "Heat controller 5 temp", channel);
			channel = new MBasicInstrumentChannel(VirtualSTSSystemKey.HeatCtrl5TemperatureOffsetSetPt.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius);
			Data.Channels.Add(channel);
			AddConstantChannel(VirtualSTSSystemKey.HeatCtrl5TemperatureOffsetSetPt, "Heat controller 5 temp offset", "", 0);
			channel = new MBasicInstrumentChannel(VirtualSTSSystemKey.HeatCtrl6Temperature.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius);
			Data.Channels.Add(channel);
			AddChannel(Physics.CategoryE.Temperature, VirtualSTSSystemKey.HeatCtrl6Temperature, "Heat controller 6 temp", channel);
			channel = new MBasicInstrumentChannel(VirtualSTSSystemKey.HeatCtrl6TemperatureSetPt.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius);
			Data.Channels.Add(channel);
			AddSetPtChannel(Physics.CategoryE.Temperature, VirtualSTSSystemKey.HeatCtrl6TemperatureSetPt, "Heat controller 6 temp", channel);
			channel = new MBasicInstrumentChannel(VirtualSTSSystemKey.HeatCtrl6TemperatureOffsetSetPt.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius);
			Data.Channels.Add(channel);
			AddConstantChannel(VirtualSTSSystemKey.HeatCtrl6TemperatureOffsetSetPt, "Heat controller 6 temp offset", "", 0);
			channel = new MBasicInstrumentChannel(VirtualSTSSystemKey.HB1HeatersTemperature.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius);
			Data.Channels.Add(channel);
			AddChannel(Physics.CategoryE.Temperature, VirtualSTSSystemKey.HB1HeatersTemperature, "HB1 heaters temp", channel);
			channel = new MBasicInstrumentChannel(VirtualSTSSystemKey.HB1HeatersTemperatureSetPt.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius);
			Data.Channels.Add(channel);
			AddSetPtChannel(Physics.CategoryE.Temperature, VirtualSTSSystemKey.HB1HeatersTemperatureSetPt, "HB1 heaters temp", channel);
			channel = new MBasicInstrumentChannel(VirtualSTSSystemKey.HB1HeatersTemperatureOffsetSetPt.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius);
			Data.Channels.Add(channel);
			AddConstantChannel(VirtualSTSSystemKey.HB1HeatersTemperatureOffsetSetPt, "HB1 heaters temp offset", "", 0);

			// The navigation menu comes from CreateTree, and its selections are dispatched to
			// PostActionHandler.
			UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentMenu(UC, this, CreateTree(), null, PostActionHandler));

			// Profiler data is initialized here once, before any profiler window can be opened
			// with it.
			PData.Initialize();

			// Add instrument view to main window
			UC.AddContent(InstrumentView.ContentSection.Section3, new EldeTra.MVVM.VirtualSTSSystem.VVirtualSTSSystemReader(new EldeTra.MVVM.VirtualSTSSystem.VMVirtualSTSSystemReader(this)), false);
		}
		#endregion

		/// <summary>
		/// Runs one mirroring pass. For each channel it looks up the reference, reads the owner's
		/// value in SI and stores it under the same key in Data, storing -999.999 instead when the
		/// reference or its owner is missing. Offsets are copied only when their constant has a
		/// value, so a removed constant leaves the last copied value in place. Before any
		/// mirroring, the pass pushes new heater and pre-saturator setpoints derived from the
		/// current bath temperature.
		/// </summary>
		protected override void DoAdditionalWork()
		{
			var value = -999.999;
			double? constant;
			constant = null;
			// Missing-value marker, written into any channel whose reference is not set. Every >
			// -900 test in this class separates real values from this marker.
			var dewSetPt = -999.999;
			var frostSetPt = dewSetPt;
			// Despite its name, this variable holds the reference for the measured bath
			// temperature, BathActualSatTemp.
			var bathSatTSetPt = GetChannel(VirtualSTSSystemKey.BathActualSatTemp);
			// Falls back to the marker when the reference or its owner is missing. That also keeps
			// the machine-unit read inside the following block from running on a null reference.
			var satTemperatureInSIActual = bathSatTSetPt != null && bathSatTSetPt.Owner != null ? bathSatTSetPt.Owner.Reader.Data.GetValueInUnitSI(bathSatTSetPt.Key) : dewSetPt;
			Data.SetValueInUnitSI(VirtualSTSSystemKey.BathActualSatTemp.ToString(), satTemperatureInSIActual);
			// Heaters are driven only from a real bath reading. A missing reference gives -999.999
			// and leaves every heater and pre-saturator setpoint untouched for this pass.
			if (satTemperatureInSIActual > -900)
			{
				var ignore = "";
				// Reads the same bath reference again, this time in machine units, and the offsets
				// are added to that machine-unit value. Math.Round rounds halves to even, so 21.6
				// and 22.4 both give 22, and 22.5 also gives 22. With a HeatCtrl1 offset of 2,
				// heat controller 1 then receives 24.
				var sattempactual = bathSatTSetPt.Owner.Reader.Data.GetValueInUnitMachine(bathSatTSetPt.Key);
				sattempactual = Math.Round(sattempactual);
				// The same ignore string collects IsSelf messages from all eight calls, each
				// appended after a '/ ' separator, and is then dropped. The boolean results are
				// not checked, so one failing reference does not stop the remaining calls.
				SetHeatCtrl(HeatCtrlE.HeatCtrl1, sattempactual + GetOffset(VirtualSTSSystemKey.HeatCtrl1TemperatureOffsetSetPt), ref ignore);
				SetHeatCtrl(HeatCtrlE.HeatCtrl2, sattempactual + GetOffset(VirtualSTSSystemKey.HeatCtrl2TemperatureOffsetSetPt), ref ignore);
				SetHeatCtrl(HeatCtrlE.HeatCtrl3, sattempactual + GetOffset(VirtualSTSSystemKey.HeatCtrl3TemperatureOffsetSetPt), ref ignore);
				SetHeatCtrl(HeatCtrlE.HeatCtrl4, sattempactual + GetOffset(VirtualSTSSystemKey.HeatCtrl4TemperatureOffsetSetPt), ref ignore);
				SetHeatCtrl(HeatCtrlE.HeatCtrl5, sattempactual + GetOffset(VirtualSTSSystemKey.HeatCtrl5TemperatureOffsetSetPt), ref ignore);
				SetHeatCtrl(HeatCtrlE.HeatCtrl6, sattempactual + GetOffset(VirtualSTSSystemKey.HeatCtrl6TemperatureOffsetSetPt), ref ignore);
				// HB1 heaters and the pre-saturator use the same rounded base with their own
				// offsets. The pre-saturator goes through SetPreSatTemp rather than SetHeatCtrl.
				SetHB1Heaters(sattempactual + GetOffset(VirtualSTSSystemKey.HB1HeatersTemperatureOffsetSetPt), ref ignore);
				SetPreSatTemp(sattempactual + GetOffset(VirtualSTSSystemKey.G1PSetPtPreSatTempOffset), ref ignore);
			}
			// Setpoint mirrors follow the same rule as measured values but use GetSetPtChannel.
			// They read whatever the owner currently holds for that setpoint.
			var bathSatTSetPtSetpt = GetSetPtChannel(VirtualSTSSystemKey.BathSetPtSatTemp);
			if (bathSatTSetPtSetpt != null && bathSatTSetPtSetpt.Owner != null)
			{
				value = bathSatTSetPtSetpt.Owner.Reader.Data.GetValueInUnitSI(bathSatTSetPtSetpt.Key);
				Data.SetValueInUnitSI(VirtualSTSSystemKey.BathSetPtSatTemp.ToString(), value);
			}
			else
			{
				Data.SetValueInUnitSI(VirtualSTSSystemKey.BathSetPtSatTemp.ToString(), dewSetPt);
			}
			// SendSetPt's two-pressure check reads the value stored here, so it sees the state
			// from the most recent pass. Without a reference it sees -999.999 and refuses humidity
			// setpoints.
			var use2PressureAct = GetChannel(VirtualSTSSystemKey.G1PUse2Pressure);
			value = use2PressureAct != null && use2PressureAct.Owner != null ? use2PressureAct.Owner.Reader.Data.GetValueInUnitSI(use2PressureAct.Key) : dewSetPt;
			Data.SetValueInUnitSI(VirtualSTSSystemKey.G1PUse2Pressure.ToString(), value);
			var use2PressureSetPt = GetSetPtChannel(VirtualSTSSystemKey.G1PUse2PressureSetPt);
			if (use2PressureSetPt != null && use2PressureSetPt.Owner != null)
			{
				value = use2PressureSetPt.Owner.Reader.Data.GetValueInUnitSI(use2PressureSetPt.Key);
				Data.SetValueInUnitSI(VirtualSTSSystemKey.G1PUse2PressureSetPt.ToString(), value);
			}
			else
			{
				Data.SetValueInUnitSI(VirtualSTSSystemKey.G1PUse2PressureSetPt.ToString(), dewSetPt);
			}
			var preSatTemp = GetChannel(VirtualSTSSystemKey.G1PActualPreSatTemp);
			value = preSatTemp != null && preSatTemp.Owner != null ? preSatTemp.Owner.Reader.Data.GetValueInUnitSI(preSatTemp.Key) : dewSetPt;
			Data.SetValueInUnitSI(VirtualSTSSystemKey.G1PActualPreSatTemp.ToString(), value);
			// Reuses constant for the pre-saturator offset. Each heater block further down
			// reassigns it before use.
			constant = GetConstant(VirtualSTSSystemKey.G1PSetPtPreSatTempOffset);
			if (constant.HasValue)
			{
				Data.SetValueInUnitSI(VirtualSTSSystemKey.G1PSetPtPreSatTempOffset.ToString(), constant.Value);
			}
			var preSatTempSetPt = GetSetPtChannel(VirtualSTSSystemKey.G1PSetPtPreSatTemp);
			if (preSatTempSetPt != null && preSatTempSetPt.Owner != null)
			{
				if (frostSetPt > -900)
				{
					var v = frostSetPt + constant.Value;
					preSatTempSetPt.Owner.Reader.SetPt(preSatTempSetPt.Key.ToString(), v);
				}
				value = preSatTempSetPt.Owner.Reader.Data.GetValueInUnitSI(preSatTempSetPt.Key);
				Data.SetValueInUnitSI(VirtualSTSSystemKey.G1PSetPtPreSatTemp.ToString(), value);
			}
			else
			{
				Data.SetValueInUnitSI(VirtualSTSSystemKey.G1PSetPtPreSatTemp.ToString(), dewSetPt);
			}
			// Read with GetChannel because the constructor registered this setpoint through
			// AddChannel.
			var satPressActSetPt = GetChannel(VirtualSTSSystemKey.G1PSetPtSatPress);
			if (satPressActSetPt != null && satPressActSetPt.Owner != null)
			{
				value = satPressActSetPt.Owner.Reader.Data.GetValueInUnitSI(satPressActSetPt.Key);
				Data.SetValueInUnitSI(VirtualSTSSystemKey.G1PSetPtSatPress.ToString(), value);
			}
			else
			{
				Data.SetValueInUnitSI(VirtualSTSSystemKey.G1PSetPtSatPress.ToString(), dewSetPt);
			}
			var satPressAct = GetChannel(VirtualSTSSystemKey.G1PActualSatPress);
			value = satPressAct != null && satPressAct.Owner != null ? satPressAct.Owner.Reader.Data.GetValueInUnitSI(satPressAct.Key) : dewSetPt;
			Data.SetValueInUnitSI(VirtualSTSSystemKey.G1PActualSatPress.ToString(), value);
			// The three reference pressures are only mirrored; nothing in this class writes to
			// them.
			var refAmbientPressure = GetChannel(VirtualSTSSystemKey.RefAmbientPressure);
			value = refAmbientPressure != null && refAmbientPressure.Owner != null ? refAmbientPressure.Owner.Reader.Data.GetValueInUnitSI(refAmbientPressure.Key) : dewSetPt;
			Data.SetValueInUnitSI(VirtualSTSSystemKey.RefAmbientPressure.ToString(), value);
			var refSatPressure = GetChannel(VirtualSTSSystemKey.RefSatPressureRelative);
			value = refSatPressure != null && refSatPressure.Owner != null ? refSatPressure.Owner.Reader.Data.GetValueInUnitSI(refSatPressure.Key) : dewSetPt;
			Data.SetValueInUnitSI(VirtualSTSSystemKey.RefSatPressureRelative.ToString(), value);
			var refSatOutletPressure = GetChannel(VirtualSTSSystemKey.RefSatOutletPressureRelative);
			value = refSatOutletPressure != null && refSatOutletPressure.Owner != null ? refSatOutletPressure.Owner.Reader.Data.GetValueInUnitSI(refSatOutletPressure.Key) : dewSetPt;
			Data.SetValueInUnitSI(VirtualSTSSystemKey.RefSatOutletPressureRelative.ToString(), value);
			var flowActual = GetChannel(VirtualSTSSystemKey.G1PActualFlow);
			value = flowActual != null && flowActual.Owner != null ? flowActual.Owner.Reader.Data.GetValueInUnitSI(flowActual.Key) : dewSetPt;
			Data.SetValueInUnitSI(VirtualSTSSystemKey.G1PActualFlow.ToString(), value);
			// Flow, frost point and the heaters repeat the measured-then-setpoint mirroring. Each
			// falls back to -999.999 independently, so one missing reference does not blank the
			// others.
			var flowSetPt = GetSetPtChannel(VirtualSTSSystemKey.G1PSetPtFlow);
			if (flowSetPt != null && flowSetPt.Owner != null)
			{
				value = flowSetPt.Owner.Reader.Data.GetValueInUnitSI(flowSetPt.Key);
				Data.SetValueInUnitSI(VirtualSTSSystemKey.G1PSetPtFlow.ToString(), value);
			}
			else
			{
				Data.SetValueInUnitSI(VirtualSTSSystemKey.G1PSetPtFlow.ToString(), dewSetPt);
			}
			var frostpointAct = GetChannel(VirtualSTSSystemKey.G1PActualFrostPoint);
			value = frostpointAct != null && frostpointAct.Owner != null ? frostpointAct.Owner.Reader.Data.GetValueInUnitSI(frostpointAct.Key) : dewSetPt;
			Data.SetValueInUnitSI(VirtualSTSSystemKey.G1PActualFrostPoint.ToString(), value);
			var frostpointSetPt = GetSetPtChannel(VirtualSTSSystemKey.G1PSetPtFrostPoint);
			if (frostpointSetPt != null && frostpointSetPt.Owner != null)
			{
				value = frostpointSetPt.Owner.Reader.Data.GetValueInUnitSI(frostpointSetPt.Key);
				Data.SetValueInUnitSI(VirtualSTSSystemKey.G1PSetPtFrostPoint.ToString(), value);
			}
			else
			{
				Data.SetValueInUnitSI(VirtualSTSSystemKey.G1PSetPtFrostPoint.ToString(), dewSetPt);
			}
			// Each heater block mirrors the measured temperature, copies the offset constant when
			// present, then mirrors the setpoint channel. The seven blocks differ only in their
			// keys, so a change made to one block generally needs the same change in the others.
			var heatCtrl1Act = GetChannel(VirtualSTSSystemKey.HeatCtrl1Temperature);
			value = heatCtrl1Act != null && heatCtrl1Act.Owner != null ? heatCtrl1Act.Owner.Reader.Data.GetValueInUnitSI(heatCtrl1Act.Key) : dewSetPt;
			Data.SetValueInUnitSI(VirtualSTSSystemKey.HeatCtrl1Temperature.ToString(), value);
			constant = GetConstant(VirtualSTSSystemKey.HeatCtrl1TemperatureOffsetSetPt);
			if (constant.HasValue)
			{
				Data.SetValueInUnitSI(VirtualSTSSystemKey.HeatCtrl1TemperatureOffsetSetPt.ToString(), constant.Value);
			}
			var sp1 = GetSetPtChannel(VirtualSTSSystemKey.HeatCtrl1TemperatureSetPt);
			if (sp1 != null && sp1.Owner != null)
			{
				if (frostSetPt > -900)
				{
					var v = frostSetPt + constant.Value;
					sp1.Owner.Reader.SetPt(sp1.Key.ToString(), v);
				}
				value = sp1.Owner.Reader.Data.GetValueInUnitSI(sp1.Key);
				Data.SetValueInUnitSI(VirtualSTSSystemKey.HeatCtrl1TemperatureSetPt.ToString(), value);
			}
			else
			{
				Data.SetValueInUnitSI(VirtualSTSSystemKey.HeatCtrl1TemperatureSetPt.ToString(), dewSetPt);
			}
			var heatCtrl2Act = GetChannel(VirtualSTSSystemKey.HeatCtrl2Temperature);
			value = heatCtrl2Act != null && heatCtrl2Act.Owner != null ? heatCtrl2Act.Owner.Reader.Data.GetValueInUnitSI(heatCtrl2Act.Key) : dewSetPt;
			Data.SetValueInUnitSI(VirtualSTSSystemKey.HeatCtrl2Temperature.ToString(), value);
			constant = GetConstant(VirtualSTSSystemKey.HeatCtrl2TemperatureOffsetSetPt);
			if (constant.HasValue)
			{
				Data.SetValueInUnitSI(VirtualSTSSystemKey.HeatCtrl2TemperatureOffsetSetPt.ToString(), constant.Value);
			}
			var sp2 = GetSetPtChannel(VirtualSTSSystemKey.HeatCtrl2TemperatureSetPt);
			if (sp2 != null && sp2.Owner != null)
			{
				if (frostSetPt > -900)
				{
					var v = frostSetPt + constant.Value;
					sp2.Owner.Reader.SetPt(sp2.Key.ToString(), v);
				}
				value = sp2.Owner.Reader.Data.GetValueInUnitSI(sp2.Key);
				Data.SetValueInUnitSI(VirtualSTSSystemKey.HeatCtrl2TemperatureSetPt.ToString(), value);
			}
			else
			{
				Data.SetValueInUnitSI(VirtualSTSSystemKey.HeatCtrl2TemperatureSetPt.ToString(), dewSetPt);
			}
			var heatCtrl3Act = GetChannel(VirtualSTSSystemKey.HeatCtrl3Temperature);
			value = heatCtrl3Act != null && heatCtrl3Act.Owner != null ? heatCtrl3Act.Owner.Reader.Data.GetValueInUnitSI(heatCtrl3Act.Key) : dewSetPt;
			Data.SetValueInUnitSI(VirtualSTSSystemKey.HeatCtrl3Temperature.ToString(), value);
			constant = GetConstant(VirtualSTSSystemKey.HeatCtrl3TemperatureOffsetSetPt);
			if (constant.HasValue)
			{
				Data.SetValueInUnitSI(VirtualSTSSystemKey.HeatCtrl3TemperatureOffsetSetPt.ToString(), constant.Value);
			}
			var sp3 = GetSetPtChannel(VirtualSTSSystemKey.HeatCtrl3TemperatureSetPt);
			if (sp3 != null && sp3.Owner != null)
			{
				if (frostSetPt > -900)
				{
					var v = frostSetPt + constant.Value;
					sp3.Owner.Reader.SetPt(sp3.Key.ToString(), v);
				}
				value = sp3.Owner.Reader.Data.GetValueInUnitSI(sp3.Key);
				Data.SetValueInUnitSI(VirtualSTSSystemKey.HeatCtrl3TemperatureSetPt.ToString(), value);
			}
			else
			{
				Data.SetValueInUnitSI(VirtualSTSSystemKey.HeatCtrl3TemperatureSetPt.ToString(), dewSetPt);
			}
			var heatCtrl4Act = GetChannel(VirtualSTSSystemKey.HeatCtrl4Temperature);
			value = heatCtrl4Act != null && heatCtrl4Act.Owner != null ? heatCtrl4Act.Owner.Reader.Data.GetValueInUnitSI(heatCtrl4Act.Key) : dewSetPt;
			Data.SetValueInUnitSI(VirtualSTSSystemKey.HeatCtrl4Temperature.ToString(), value);
			constant = GetConstant(VirtualSTSSystemKey.HeatCtrl4TemperatureOffsetSetPt);
			if (constant.HasValue)
			{
				Data.SetValueInUnitSI(VirtualSTSSystemKey.HeatCtrl4TemperatureOffsetSetPt.ToString(), constant.Value);
			}
			var sp4 = GetSetPtChannel(VirtualSTSSystemKey.HeatCtrl4TemperatureSetPt);
			if (sp4 != null && sp4.Owner != null)
			{
				if (frostSetPt > -900)
				{
					var v = frostSetPt + constant.Value;
					sp4.Owner.Reader.SetPt(sp4.Key.ToString(), v);
				}
				value = sp4.Owner.Reader.Data.GetValueInUnitSI(sp4.Key);
				Data.SetValueInUnitSI(VirtualSTSSystemKey.HeatCtrl4TemperatureSetPt.ToString(), value);
			}
			else
			{
				Data.SetValueInUnitSI(VirtualSTSSystemKey.HeatCtrl4TemperatureSetPt.ToString(), dewSetPt);
			}
			var heatCtrl5Act = GetChannel(VirtualSTSSystemKey.HeatCtrl5Temperature);
			value = heatCtrl5Act != null && heatCtrl5Act.Owner != null ? heatCtrl5Act.Owner.Reader.Data.GetValueInUnitSI(heatCtrl5Act.Key) : dewSetPt;
			Data.SetValueInUnitSI(VirtualSTSSystemKey.HeatCtrl5Temperature.ToString(), value);
			constant = GetConstant(VirtualSTSSystemKey.HeatCtrl5TemperatureOffsetSetPt);
			if (constant.HasValue)
			{
				Data.SetValueInUnitSI(VirtualSTSSystemKey.HeatCtrl5TemperatureOffsetSetPt.ToString(), constant.Value);
			}
			var sp5 = GetSetPtChannel(VirtualSTSSystemKey.HeatCtrl5TemperatureSetPt);
			if (sp5 != null && sp5.Owner != null)
			{
				if (frostSetPt > -900)
				{
					var v = frostSetPt + constant.Value;
					sp5.Owner.Reader.SetPt(sp5.Key.ToString(), v);
				}
				value = sp5.Owner.Reader.Data.GetValueInUnitSI(sp5.Key);
				Data.SetValueInUnitSI(VirtualSTSSystemKey.HeatCtrl5TemperatureSetPt.ToString(), value);
			}
			else
			{
				Data.SetValueInUnitSI(VirtualSTSSystemKey.HeatCtrl5TemperatureSetPt.ToString(), dewSetPt);
			}
			var heatCtrl6Act = GetChannel(VirtualSTSSystemKey.HeatCtrl6Temperature);
			value = heatCtrl6Act != null && heatCtrl6Act.Owner != null ? heatCtrl6Act.Owner.Reader.Data.GetValueInUnitSI(heatCtrl6Act.Key) : dewSetPt;
			Data.SetValueInUnitSI(VirtualSTSSystemKey.HeatCtrl6Temperature.ToString(), value);
			constant = GetConstant(VirtualSTSSystemKey.HeatCtrl6TemperatureOffsetSetPt);
			if (constant.HasValue)
			{
				Data.SetValueInUnitSI(VirtualSTSSystemKey.HeatCtrl6TemperatureOffsetSetPt.ToString(), constant.Value);
			}
			var sp6 = GetSetPtChannel(VirtualSTSSystemKey.HeatCtrl6TemperatureSetPt);
			if (sp6 != null && sp6.Owner != null)
			{
				if (frostSetPt > -900)
				{
					var v = frostSetPt + constant.Value;
					sp6.Owner.Reader.SetPt(sp6.Key.ToString(), v);
				}
				value = sp6.Owner.Reader.Data.GetValueInUnitSI(sp6.Key);
				Data.SetValueInUnitSI(VirtualSTSSystemKey.HeatCtrl6TemperatureSetPt.ToString(), value);
			}
			else
			{
				Data.SetValueInUnitSI(VirtualSTSSystemKey.HeatCtrl6TemperatureSetPt.ToString(), dewSetPt);
			}
			// The HB1 heaters use the same block layout as the six heat controllers, with
			// HB1HeatersTemperatureOffsetSetPt as their offset.
			var hB1HeatersTemperatureAct = GetChannel(VirtualSTSSystemKey.HB1HeatersTemperature);
			value = hB1HeatersTemperatureAct != null && hB1HeatersTemperatureAct.Owner != null ? hB1HeatersTemperatureAct.Owner.Reader.Data.GetValueInUnitSI(hB1HeatersTemperatureAct.Key) : dewSetPt;
			Data.SetValueInUnitSI(VirtualSTSSystemKey.HB1HeatersTemperature.ToString(), value);
			constant = GetConstant(VirtualSTSSystemKey.HB1HeatersTemperatureOffsetSetPt);
			if (constant.HasValue)
			{
				Data.SetValueInUnitSI(VirtualSTSSystemKey.HB1HeatersTemperatureOffsetSetPt.ToString(), constant.Value);
			}
			var sp7 = GetSetPtChannel(VirtualSTSSystemKey.HB1HeatersTemperatureSetPt);
			if (sp7 != null && sp7.Owner != null)
			{
				if (frostSetPt > -900)
				{
					var v = frostSetPt + constant.Value;
					sp7.Owner.Reader.SetPt(sp7.Key.ToString(), v);
				}
				value = sp7.Owner.Reader.Data.GetValueInUnitSI(sp7.Key);
				Data.SetValueInUnitSI(VirtualSTSSystemKey.HB1HeatersTemperatureSetPt.ToString(), value);
			}
			else
			{
				Data.SetValueInUnitSI(VirtualSTSSystemKey.HB1HeatersTemperatureSetPt.ToString(), dewSetPt);
			}
		}

		//  Set everything synchron to BathSatT / other value becomes base on the formule set in that heater:
		public bool Set(VirtualSTSSystemKey key, double value, double errorVal, double bathSatTSetPt)
        {
            // Returns true only when a real bath setpoint (above -900) and a reference with an
            // owner are both present. In that case it writes bathSatTSetPt + value to the
            // reference; for example, 20 + 1.5 sends 21.5. In every case, the reference's current
            // value is stored under G1PSetPtPreSatTemp, or errorVal is stored when there is no
            // reference.
            bool sendToTS2500 = false;

            var setPtChannel = GetSetPtChannel(key);
            if (setPtChannel != null && setPtChannel.Owner != null)
            {
                double bathSatTSetPtInSICurrent;
                if (bathSatTSetPt > -900)
                {
                    var bathSatTSetPtInUnitMachine = bathSatTSetPt + value;
                    {
                        setPtChannel.Owner.Reader.SetPt(setPtChannel.Key.ToString(), bathSatTSetPtInUnitMachine);
                        sendToTS2500 = true;
                    }
                }

                bathSatTSetPtInSICurrent = setPtChannel.Owner.Reader.Data.GetValueInUnitSI(setPtChannel.Key);
                Data.SetValueInUnitSI(VirtualSTSSystemKey.G1PSetPtPreSatTemp.ToString(), bathSatTSetPtInSICurrent);
            }
            else
            {
                Data.SetValueInUnitSI(VirtualSTSSystemKey.G1PSetPtPreSatTemp.ToString(), errorVal);
            }

            return sendToTS2500;
        }

        /// <summary>
        /// Sends RUN under the serial lock, and a null reply is treated as failure. On failure, the
        /// ?ER query is sent with the empty-string handling mode and its reply is logged. Nothing
        /// is returned to the caller.
        /// </summary>
        internal void StartGenerator()
        {
            lock (_lockObject)
            {
                // RUN - Resumes control action. Starts a stopped system in wet bulb dew point control mode.
                var value = SerialPort.WriteAndRead("RUN", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnNullString, true, false);
                if (value == null)
                {
                    // ?ER - Error - Returns the errors detected during power-up and during operation. Errors that can returned are:
                    // 10 - PC Key is missing. Please insert it into the serial port
                    // 11 -  PC Key is not correct; it is needed for this instrument, please use correct sensor
                    var value2 = SerialPort.WriteAndRead("?ER", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty, true, false);
                    Logger.Error("Start instrument (\"RUN\")  communication problem (TS2500 error code: " + value2 + ")");
                }
            }
        }

        /// <summary>
        /// Works like StartGenerator but sends STOP. Failures are only logged, so callers cannot
        /// tell from this method whether the command succeeded.
        /// </summary>
        internal void StopGenerator()
        {
            lock (_lockObject)
            {
                // STOP - Stops control action - please set values first
                var value = SerialPort.WriteAndRead("STOP", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnNullString, true, false);
                if (value == null)
                {
                    // ?ER - Error - Returns the errors detected during power-up and during operation. Errors that can returned are:
                    // 10 - PC Key is missing. Please insert it into the serial port
                    // 11 -  PC Key is not correct; it is needed for this instrument, please use correct sensor
                    var value2 = SerialPort.WriteAndRead("?ER", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty, true, false);
                    Logger.Error("Stop instrument (\"STOP\")  communication problem (TS2500 error code: " + value2 + ")");
                }
            }
        }

        /// <summary>
        /// Overload that leaves avoidMessageBox false, so a missing reference pops up a warning
        /// dialog. Profiler steps use this overload.
        /// </summary>
        public bool SendSetPt(VirtualSTSSystemKey key, double valueInSI)
        {
            string error = "";
            return SendSetPt(key, valueInSI, ref error);
        }
        /// <summary>
        /// Resolves the channel for the key and checks the two-pressure gate for humidity keys. It
        /// then converts valueInSI to that channel's machine unit and calls the key's setter while
        /// holding _lockObject. The return value says whether the value was handed on, and error
        /// receives the refusal reason or, if a setter throws, the exception message.
        /// </summary>
        public bool SendSetPt(VirtualSTSSystemKey key, double valueInSI, ref String error, bool avoidMessageBox = false)
        {
            bool sendToTS2500 = false;
            // Looks for a measured channel first and falls back to the setpoint channel. This way
            // a key registered with AddChannel, such as G1PSetPtSatPress, still resolves.
            var channel = GetChannel(key);
            if (channel == null)
                channel = GetSetPtChannel(key);

			// With neither channel found, the call fails before any unit conversion. error always
			// receives the text, but the dialog appears only when avoidMessageBox is false.
			if (channel == null)
			{
				var str = "Channel not defined! Please select in menu:" + Environment.NewLine +
						  "Data -> Select references";

				error = "Missing reference channel: " + str;
				if (!avoidMessageBox)
					MessageBox.Show(str, "Missing reference channel", MessageBoxButton.OK, MessageBoxImage.Warning);
				return sendToTS2500;
			}

			// The resolved channel's machine unit decides the conversion applied before dispatch.
			var unitMachine = channel.UnitMachine;

			try
            {
                // Only RH, dew point and frost point setpoints are gated. Flow, bath,
                // pre-saturator, saturation pressure and the two-pressure switch itself pass
                // straight through, so the switch can be turned on while the gate is closed.
                if (key == VirtualSTSSystemKey.SetPtRHPcTs || key == VirtualSTSSystemKey.SetPtRHPcTc || key == VirtualSTSSystemKey.SetPtDewPoint || key == VirtualSTSSystemKey.G1PSetPtFrostPoint)
                {
                    var use2p = Data.GetValueInUnitSI(VirtualSTSSystemKey.G1PUse2Pressure.ToString());
					// A negative mirrored flag includes the -999.999 marker, which is written when
					// the G1PUse2Pressure reference is missing.
					if (use2p < 0) //TS2500 is off -> this should never happen because we cannot set without gen on
					{
						error = "Cannot read 2-pressure mode from G1P. G1P has to be connected correctly to set " + key.ToString();
						return sendToTS2500;
					}

					// Exactly 0 means two-pressure mode is off. Any positive value opens the gate.
					if (use2p == 0)
					{
						error = "Switch to 2-pressure mode to work with " + key.ToString();
						return sendToTS2500;
					}
					
				}

				// Converts from SI to the resolved channel's machine unit. Every setter in the
				// switch receives this converted value.
				var valueInTS2500 = Physics.UnitMan.Instance.FromSI(valueInSI, unitMachine, -1);
                lock (_lockObject)
                {
                    // Set before dispatch so that the void setters (RH1, RH2, saturation pressure,
                    // dew point) and keys with an empty case or no case report true. The bool
                    // setters overwrite it with their own result.
                    sendToTS2500 = true;
                    switch (key)
                    {
                        case VirtualSTSSystemKey.SetPtRHPcTs:
                            SetRH1(true, valueInTS2500);
                            break;
                        case VirtualSTSSystemKey.SetPtRHPcTc:
                            SetRH2(true, valueInTS2500);
                            break;
                        case VirtualSTSSystemKey.G1PSetPtSatPress:
                            SetSatPress(true, valueInTS2500);
                            break;
                        case VirtualSTSSystemKey.SetPtDewPoint:
                            SetDewPoint(valueInTS2500);
                            break;
                        case VirtualSTSSystemKey.G1PSetPtFrostPoint:
                            // SetFrostPoint converts this value back to SI with the reference's
                            // machine unit before writing it.
                            sendToTS2500 = SetFrostPoint(valueInTS2500, ref error);
                            break;
                        case VirtualSTSSystemKey.G1PSetPtFlow:
                            sendToTS2500 = SetFlowRate(valueInTS2500, ref error);
                            break;
                        case VirtualSTSSystemKey.G1PUse2PressureSetPt:
							sendToTS2500 = SetUse2Pressure(valueInTS2500, ref error);
							break;
                        case VirtualSTSSystemKey.BathSetPtSatTemp:
							// sendToTS2500 is true at this point, so &= leaves exactly
							// SetBathTemperature's result.
							sendToTS2500 &= SetBathTemperature(valueInTS2500, ref error);
							break;
                        case VirtualSTSSystemKey.G1PSetPtPreSatTemp:
							sendToTS2500 = SetPreSatTemp(valueInTS2500, ref error);
							break;
                        case VirtualSTSSystemKey.G1PSetPtPreSatTempOffset:
                            // These keys are accepted and converted, but nothing is sent for them.
                            break;
                        case VirtualSTSSystemKey.G1PActualSatPress:
                            break;
                        case VirtualSTSSystemKey.BathActualSatTemp:
                            break;
                        case VirtualSTSSystemKey.CalcDewPoint:
                            break;
                        case VirtualSTSSystemKey.CalcFrostPoint:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // A setter that throws has not sent its value.
                sendToTS2500 = false;
                // The exception message replaces any earlier text in error.
                error = ex.Message;
            }

            return sendToTS2500;
        }

        /// <summary>
        /// Caches the machine-unit saturation pressure, derives dew point and frost point setpoints
        /// from it, and sends PS=. The dew point uses the SetPtSatTemp value as the chamber
        /// temperature together with the actual chamber pressure, so both must already hold usable
        /// SI values in _data.
        /// </summary>
        public void SetSatPress(bool force, double? satPressInUnitMachine = null)
        {
            // A null argument keeps the cached value, so SetSatPress(true) resends the last
            // pressure. With no earlier value, it returns before taking the lock.
            _satPressInUnitMachine = satPressInUnitMachine == null ? _satPressInUnitMachine : satPressInUnitMachine;
            if (_satPressInUnitMachine == null)
                return;

            lock (_lockObject)
            {
                _controlMode = VirtualSTSSystemModes.ControlModeFP;

                SetPtSatPressInUnitMachineLocal = (double)_satPressInUnitMachine;
                var chamberTemp = _data.GetValueInUnitSI("SetPtSatTemp");
                var chamberPress = _data.GetValueInUnitSI(TS2500Key.ActualChamberPress.ToString());

                // The cached value is converted to SI with the machine unit of the SetPtSatPress
                // key in Data. CalculateDP therefore receives chamber temperature, saturator
                // pressure and chamber pressure all in SI.
                Physics.UnitE satPressUnit = Data.GetUnitMachine(TS2500Key.SetPtSatPress.ToString());
                var satPress = Physics.UnitMan.Instance.ToSI(SetPtSatPressInUnitMachineLocal, satPressUnit);
                var dp = HumidityCalc.CalculateDP(chamberTemp, satPress, chamberPress);
                _data.SetValueInUnitSI("SetPtDewPoint", (double)dp);

                double fp = (double)dp;
                // Below 0, the dew point is turned into a frost point. dp + 273.15 gives kelvin,
                // so -10 becomes 263.15. SaturationVaporPressureOverWater gives the vapor pressure
                // at that temperature, FP maps the pressure to a temperature in kelvin, and 273.15
                // is subtracted again. A dew point of 0 or above is stored unchanged as the frost
                // point.
                if (dp < 0)
                    fp = HumidityCalc.FP(HumidityCalc.SaturationVaporPressureOverWater((double)dp + 273.15)) - 273.15;

                _data.SetValueInUnitSI("SetPtFrostPoint", (double)fp);

                // PS= - Generator saturator pressure
                // Examples: PS=101325 (Pa)  PS=1013.25 (hPa)  PS=1013.25 (mbar)  PS=1.01325 (bar)  PS=14.6959 (Psi)  PS=NAN (Missing data value)
                var value = SerialPort.WriteAndRead("PS=" + Convert.ToString(Math.Round((double) _satPressInUnitMachine, 5), CultureInfo.CreateSpecificCulture("en-US")), ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnNullString, true, false);
                // Only a null reply is treated as failure; a non-null reply is not examined
                // further.
                if (value == null)
                {
                    // ?ER - Error - Returns the errors detected during power-up and during operation. Errors that can returned are:
                    // 10 - PC Key is missing. Please insert it into the serial port
                    // 11 -  PC Key is not correct; it is needed for this instrument, please use correct sensor
                    var value2 = SerialPort.WriteAndRead("?ER", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty, true, false);
                    Logger.Error("Set saturator pressure (\"PS\") communication problem (TS2500 error code: " + value2 + ")");
                }
            }
        }

        /// <summary>
        /// Switches to the RH PcTs mode and sends R1= with the value unrounded in en-US format. For
        /// example, 45.5 is sent as R1=45.5.
        /// </summary>
        public void SetRH1(bool force, double? rh1InUnitMachine = null)
        {
            _rh1InUnitMachine = rh1InUnitMachine == null ? _rh1InUnitMachine : rh1InUnitMachine;

            if (_rh1InUnitMachine == null)
                return;

            lock (_lockObject)
            {
                _controlMode = VirtualSTSSystemModes.ControlModeRHPcTs;

                // R1= -  Set RH PcTs, in %, to the T/H
                var value = SerialPort.WriteAndRead("R1=" + Convert.ToString(_rh1InUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnNullString, true, false);
                if (value == null)
                {
                    // ?ER - Error - Returns the errors detected during power-up and during operation. Errors that can returned are:
                    // 10 - PC Key is missing. Please insert it into the serial port
                    // 11 -  PC Key is not correct; it is needed for this instrument, please use correct sensor
                    var value2 = SerialPort.WriteAndRead("?ER", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty, true, false);
                    Logger.Error("Set RHPcTs (\"R1\") communication problem (TS2500 error code: " + value2 + ")");
                }
            }
        }

        /// <summary>
        /// Same as SetRH1, but for the PcTc mode with the R2= command.
        /// </summary>
        public void SetRH2(bool force, double? rh2InUnitMachine = null)
        {
            _rh2InUnitMachine = rh2InUnitMachine == null ? _rh2InUnitMachine : rh2InUnitMachine;

            if (_rh2InUnitMachine == null)
                return;

            lock (_lockObject)
            {
                _controlMode = VirtualSTSSystemModes.ControlModeRHPcTc;

                // R2= -  Set RH PcTc, in %, to the T/H
                var value = SerialPort.WriteAndRead("R2=" + Convert.ToString(_rh2InUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnNullString, true, false);
                if (value == null)
                {
                    // ?ER - Error - Returns the errors detected during power-up and during operation. Errors that can returned are:
                    // 10 - PC Key is missing. Please insert it into the serial port
                    // 11 -  PC Key is not correct; it is needed for this instrument, please use correct sensor
                    var value2 = SerialPort.WriteAndRead("?ER", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty, true, false);
                    Logger.Error("Set RHPcTc (\"R2\")  communication problem (TS2500 error code: " + value2 + ")");
                }
            }
        }

        /// <summary>
        /// Sends TS= with the cached saturator temperature. Unlike the other serial setters, it
        /// leaves _controlMode unchanged.
        /// </summary>
        public void SetSaturationTemperature(double? satTemperatureInUnitMachine = null)
        {
            _satTemperatureInUnitMachine = satTemperatureInUnitMachine == null ? _satTemperatureInUnitMachine : satTemperatureInUnitMachine;

            if (_satTemperatureInUnitMachine == null)
                return;

            lock (_lockObject)
            {
                // TS= - Set the saturator to the desired temperature
                var value = SerialPort.WriteAndRead("TS=" + Convert.ToString(_satTemperatureInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnNullString, true, false);
                if (value == null)
                {
                    // ?ER - Error - Returns the errors detected during power-up and during operation. Errors that can returned are:
                    // 10 - PC Key is missing. Please insert it into the serial port
                    // 11 -  PC Key is not correct; it is needed for this instrument, please use correct sensor
                    var value2 = SerialPort.WriteAndRead("?ER", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty, true, false);
                    Logger.Error("Set saturator temperature (\"TS\") communication problem (TS2500 error code: " + value2 + ")");
                }
            }
        }

		/// <summary>
		/// Overload for callers that have no error buffer.
		/// </summary>
		public bool SetUse2Pressure(double? use2PressureInUnitMachine = null)
		{
			string error = "";
			return SetUse2Pressure(use2PressureInUnitMachine, ref error);
		}
		/// <summary>
		/// Writes the value to whichever reader owns the G1PUse2PressureSetPt reference, passing it
		/// on unconverted. It returns false when the reference or its owner is missing, when the
		/// value is null, or when IsSelf finds the reference pointing back at this reader's own
		/// key.
		/// </summary>
		public bool SetUse2Pressure(double? use2PressureInUnitMachine, ref String error)
        {
            var use2PressureInUnitMachineSetPt = GetSetPtChannel(VirtualSTSSystemKey.G1PUse2PressureSetPt);
			if (use2PressureInUnitMachineSetPt != null && use2PressureInUnitMachineSetPt.Owner != null
                && use2PressureInUnitMachine != null && !IsSelf(use2PressureInUnitMachineSetPt.Owner.Reader, use2PressureInUnitMachineSetPt.Key, this, VirtualSTSSystemKey.G1PUse2PressureSetPt, ref error))
            {
                use2PressureInUnitMachineSetPt.Owner.Reader.SetPt(use2PressureInUnitMachineSetPt.Key, (double)use2PressureInUnitMachine);
				return true;
            }

			return false;
        }

        /// <summary>
        /// Reports whether a reference slot resolves to this reader's own channel of the same key.
        /// The &amp;&amp; short-circuits, so Enum.Parse runs only when the readers match, and there
        /// a channelKey that is not a VirtualSTSSystemKey name makes Enum.Parse throw. Messages are
        /// chained: an existing error of x becomes x followed by '/ ' and the new message.
        /// </summary>
        private bool IsSelf(MBasicInstrumentReader reader, String channelKey, MBasicInstrumentReader refReader, VirtualSTSSystemKey refChannelKey, ref String error)
        {
            if (reader == refReader &&
                (VirtualSTSSystemKey)Enum.Parse(typeof(VirtualSTSSystemKey), channelKey) == refChannelKey)
            {
                if (!String.IsNullOrEmpty(error))
                    error += "/ ";
                error += "Reference channel points to itself: " + channelKey;
                return true;
            }

            return false;
        }

        public bool SetPreSatTemp(double? preSatTempInUnitMachine = null)
        {
			string error = "";
            return SetPreSatTemp(preSatTempInUnitMachine, ref error);
		}
		/// <summary>
		/// Forwards the pre-saturator temperature to the owner of the G1PSetPtPreSatTemp reference,
		/// under the same guards as SetUse2Pressure. DoAdditionalWork calls it on each pass with
		/// the rounded bath temperature plus offset.
		/// </summary>
		public bool SetPreSatTemp(double? preSatTempInUnitMachine, ref String error)
        {
            var preSatTempInUnitMachineSetPt = GetSetPtChannel(VirtualSTSSystemKey.G1PSetPtPreSatTemp);
			if (preSatTempInUnitMachineSetPt != null && preSatTempInUnitMachineSetPt.Owner != null
				 && preSatTempInUnitMachine != null && !IsSelf(preSatTempInUnitMachineSetPt.Owner.Reader, preSatTempInUnitMachineSetPt.Key, this, VirtualSTSSystemKey.G1PSetPtPreSatTemp, ref error))
			{
                preSatTempInUnitMachineSetPt.Owner.Reader.SetPt(preSatTempInUnitMachineSetPt.Key, (double)preSatTempInUnitMachine);
				return true;
			}

			return false;
		}

		public bool SetHeatCtrl(HeatCtrlE heatCtrl, double? heatCtrlTempInUnitMachine = null)
		{
			string error = "";
			return SetHeatCtrl(heatCtrl, heatCtrlTempInUnitMachine, ref error);
		}
		/// <summary>
		/// Maps the controller to its setpoint key and forwards the temperature to that reference's
		/// owner. vst starts as HeatCtrl1Temperature only as an initializer, because every
		/// HeatCtrlE member is handled by the switch.
		/// </summary>
		public bool SetHeatCtrl(HeatCtrlE heatCtrl, double? heatCtrlTempInUnitMachine, ref String error)
        {
            var vst = VirtualSTSSystemKey.HeatCtrl1Temperature;
            switch(heatCtrl)
            {
                case HeatCtrlE.HeatCtrl1:
                    vst = VirtualSTSSystemKey.HeatCtrl1TemperatureSetPt;
                    break;
                case HeatCtrlE.HeatCtrl2:
                    vst = VirtualSTSSystemKey.HeatCtrl2TemperatureSetPt;
                    break;
                case HeatCtrlE.HeatCtrl3:
                    vst = VirtualSTSSystemKey.HeatCtrl3TemperatureSetPt;
                    break;
                case HeatCtrlE.HeatCtrl4:
                    vst = VirtualSTSSystemKey.HeatCtrl4TemperatureSetPt;
                    break;
                case HeatCtrlE.HeatCtrl5:
                    vst = VirtualSTSSystemKey.HeatCtrl5TemperatureSetPt;
                    break;
                case HeatCtrlE.HeatCtrl6:
                    vst = VirtualSTSSystemKey.HeatCtrl6TemperatureSetPt;
                    break;
            }

            var setPt = GetSetPtChannel(vst);
            if (setPt != null && setPt.Owner != null && heatCtrlTempInUnitMachine != null && !IsSelf(setPt.Owner.Reader, setPt.Key, this, vst, ref error))
            {
                setPt.Owner.Reader.SetPt(setPt.Key, (double)heatCtrlTempInUnitMachine);
				return true;
            }

			return false;
		}

		public bool SetHB1Heaters(double? heatersTempInUnitMachine = null)
		{
			string error = "";
			return SetHB1Heaters(heatersTempInUnitMachine, ref error);
		}
		/// <summary>
		/// Uses the same guard and forwarding as SetHeatCtrl, for the single
		/// HB1HeatersTemperatureSetPt key.
		/// </summary>
		public bool SetHB1Heaters(double? heatersTempInUnitMachine, ref String error)
        {
            var vst = VirtualSTSSystemKey.HB1HeatersTemperatureSetPt;

            var setPt = GetSetPtChannel(vst);
            if (setPt != null && setPt.Owner != null && heatersTempInUnitMachine != null && !IsSelf(setPt.Owner.Reader, setPt.Key, this, vst, ref error))
            {
                setPt.Owner.Reader.SetPt(setPt.Key, (double)heatersTempInUnitMachine);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Treats a missing offset constant as 0, so the heater then receives the rounded bath
		/// temperature itself.
		/// </summary>
		public double GetOffset(VirtualSTSSystemKey offsetKey)
        {
            var offsetInUnitMachine = GetConstant(offsetKey);
            if (offsetInUnitMachine != null)
                return offsetInUnitMachine.Value;

            return 0;
        }

        public bool SetBathTemperature(double? bathTempInUnitMachine = null)
        {
			string error = "";
            return SetBathTemperature(bathTempInUnitMachine, ref error);
		}
		/// <summary>
		/// Forwards the bath temperature to the owner of the BathSetPtSatTemp reference. Its guards
		/// and return value match SetUse2Pressure.
		/// </summary>
		public bool SetBathTemperature(double? bathTempInUnitMachine, ref String error)
        {
            var bathTempInUnitMachineSetPt = GetSetPtChannel(VirtualSTSSystemKey.BathSetPtSatTemp);
			if (bathTempInUnitMachineSetPt != null && bathTempInUnitMachineSetPt.Owner != null
				 && bathTempInUnitMachine != null && !IsSelf(bathTempInUnitMachineSetPt.Owner.Reader, bathTempInUnitMachineSetPt.Key, this, VirtualSTSSystemKey.BathSetPtSatTemp, ref error))
			{
                bathTempInUnitMachineSetPt.Owner.Reader.SetPt(bathTempInUnitMachineSetPt.Key, (double)bathTempInUnitMachine);
				return true;
			}

			return false;
		}

		public bool SetFlowRate(double? flewRateInUnitMachine = null)
		{
			string error = "";
			return SetFlowRate(flewRateInUnitMachine, ref error);
		}
		/// <summary>
		/// Forwards the flow rate to the owner of the G1PSetPtFlow reference, with the same guards.
		/// </summary>
		public bool SetFlowRate(double? flewRateInUnitMachine, ref String error)
        {
            var flowSetInUnitMachine = GetSetPtChannel(VirtualSTSSystemKey.G1PSetPtFlow);
			if (flowSetInUnitMachine != null && flowSetInUnitMachine.Owner != null
				 && flewRateInUnitMachine != null && !IsSelf(flowSetInUnitMachine.Owner.Reader, flowSetInUnitMachine.Key, this, VirtualSTSSystemKey.G1PSetPtFlow, ref error))
			{
                flowSetInUnitMachine.Owner.Reader.SetPt(flowSetInUnitMachine.Key, (double)flewRateInUnitMachine);
				return true;
            }

			return false;
        }

        /// <summary>
        /// Caches the machine-unit dew point, converts it to SI with the unit of the SetPtDewPoint
        /// channel in _data, and hands it to SetDewPointInSI. That channel must exist in
        /// _data.Channels, because its UnitMachine is read directly from the FirstOrDefault result.
        /// </summary>
        public void SetDewPoint(double? dewPointInUnitMachine = null)
        {
            _dewPointInUnitMachine = dewPointInUnitMachine == null ? _dewPointInUnitMachine : dewPointInUnitMachine;

            var dewPointUnitInUnitMachine = _data.Channels.FirstOrDefault(c => c.Key == "SetPtDewPoint").UnitMachine;
            var dewPointInSI = Physics.UnitMan.Instance.ToSI((double)_dewPointInUnitMachine, dewPointUnitInUnitMachine);
            SetDewPointInSI(dewPointInSI);
        }

        /// <summary>
        /// Stores the dew point setpoint, derives the frost point and, when the required saturator
        /// pressure is high enough, sends it through SetSaturationPressure, which takes the serial
        /// lock itself. A value below -900 is replaced by the dew point computed from the actual
        /// saturator and chamber pressures, so passing the marker keeps the current humidity.
        /// </summary>
        public void SetDewPointInSI(double dewPointInSI)
        {
            {
                _controlMode = VirtualSTSSystemModes.ControlModeDP;

                var chamberTemp = _data.GetValueInUnitSI("SetPtSatTemp");
                var chamberPress = _data.GetValueInUnitSI(TS2500Key.ActualChamberPress.ToString());

                var actualDp = HumidityCalc.CalculateDP(chamberTemp, _data.GetValueInUnitSI(TS2500Key.ActualSatPress.ToString()), chamberPress);
                if (dewPointInSI < -900)
                {
                    dewPointInSI = HumidityCalc.CalculateDP(chamberTemp, _data.GetValueInUnitSI(TS2500Key.ActualSatPress.ToString()), chamberPress);
                    _data.SetValueInUnitSI("SetPtDewPoint", (double)dewPointInSI);
                }
                else
                    _data.SetValueInUnitSI("SetPtDewPoint", (double)dewPointInSI);

                var ff = dewPointInSI;
                // Uses the same dew-to-frost conversion as SetSatPress. Below 0 the value goes
                // through kelvin, vapor pressure over water and FP; otherwise it is copied
                // unchanged.
                if (dewPointInSI < 0)
                    ff = HumidityCalc.FP(HumidityCalc.SaturationVaporPressureOverWater(dewPointInSI + 273.15)) - 273.15;

                _data.SetValueInUnitSI("SetPtFrostPoint", (double)ff);

                // CalculateSatPressure gives the saturator pressure required for this dew point,
                // and it is sent only above 95 % of chamber pressure. With 100000 Pa in the
                // chamber, 96000 Pa is sent and 90000 Pa is not.
                var sp = HumidityCalc.CalculateSatPressure((double)dewPointInSI, chamberTemp, chamberPress);
                if (sp > chamberPress * 0.95)
                {
                    SetSaturationPressure(sp);
                }
            }
        }

        public bool SetFrostPoint(double? frostPointInUnitMachine = null)
        {
			string error = "";
			return SetFrostPoint(frostPointInUnitMachine, ref error);
		}
		/// <summary>
		/// Caches the machine-unit frost point and writes its SI form to the owner of the
		/// G1PSetPtFrostPoint reference. Unlike the other forwarders, a null argument reuses the
		/// cached value rather than failing, and the method returns true only after the write.
		/// </summary>
		public bool SetFrostPoint(double? frostPointInUnitMachine, ref String error)
        {
            _frostPointInUnitMachine = frostPointInUnitMachine == null ? _frostPointInUnitMachine : frostPointInUnitMachine;

            var frostPointInUnitMachineSetPt = GetSetPtChannel(VirtualSTSSystemKey.G1PSetPtFrostPoint);
			if (frostPointInUnitMachineSetPt != null && frostPointInUnitMachineSetPt.Owner != null &&
				 !IsSelf(frostPointInUnitMachineSetPt.Owner.Reader, frostPointInUnitMachineSetPt.Key, this, VirtualSTSSystemKey.G1PSetPtFrostPoint, ref error))
			{
				// Throws if no frost point was ever given, because the cast of a null nullable
				// fails; the outer SendSetPt catch reports it as not sent.
				var frostPointInSI = Physics.UnitMan.Instance.ToSI((double)_frostPointInUnitMachine, frostPointInUnitMachineSetPt.UnitMachine);
				{
					frostPointInUnitMachineSetPt.Owner.Reader.SetPt(frostPointInUnitMachineSetPt.Key, frostPointInSI);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Frost-point counterpart of SetDewPointInSI. A value below -900 is replaced by the frost
        /// point computed from the actual pressures, and the result is then stored as
        /// SetPtFrostPoint.
        /// </summary>
        public void SetFrostPointInSI(double frostPointInSI)
        {
            {
                _controlMode = VirtualSTSSystemModes.ControlModeFP;

                var chamberTemp = _data.GetValueInUnitSI("SetPtSatTemp");
                var satPress = _data.GetValueInUnitSI(TS2500Key.ActualSatPress.ToString());
                var chamberPress = _data.GetValueInUnitSI(TS2500Key.ActualChamberPress.ToString());

                var actualFp = HumidityCalc.CalculateFP(chamberTemp, _data.GetValueInUnitSI(TS2500Key.ActualSatPress.ToString()), chamberPress);
                if (frostPointInSI < -900)
                {
                    frostPointInSI = HumidityCalc.CalculateFP(chamberTemp, _data.GetValueInUnitSI(TS2500Key.ActualSatPress.ToString()), chamberPress);
                    _data.SetValueInUnitSI("SetPtFrostPoint", (double)frostPointInSI);
                }
                else
                    _data.SetValueInUnitSI("SetPtFrostPoint", (double)frostPointInSI);

                var dp = frostPointInSI;
                // Below 0, the frost point is turned into a dew point via kelvin, saturation vapor
                // pressure over ice, DP and back to Celsius. A frost point of 0 or above is copied
                // unchanged.
                if (dp < 0)
                    dp = HumidityCalc.DP(HumidityCalc.SaturationVaporPressureOverIce(frostPointInSI + 273.15)) - 273.15;

                _data.SetValueInUnitSI("SetPtDewPoint", (double)dp);

                var sp = HumidityCalc.CalculateSatPressure((double)dp, chamberTemp, chamberPress);
                if (satPress > chamberPress * 0.95)
                {
                    SetSaturationPressure(sp);
                }
            }
        }

        /// <summary>
        /// Saturation pressure last sent, in machine units. SetSatPress and SetSaturationPressure
        /// update it before writing PS=.
        /// </summary>
        public double SetPtSatPressInUnitMachineLocal {get; set;}

        /// <summary>
        /// Converts an SI saturator pressure to the machine unit of SetPtSatPress in _data, rounds
        /// it to five decimals and sends PS= under the serial lock. Infinite input is dropped
        /// without sending anything.
        /// </summary>
        public void SetSaturationPressure(double valueInSI)
        {
            if (Double.IsInfinity(valueInSI))
            {
                return;
            }

            var unitMachine = _data.Channels.FirstOrDefault(c => c.Key == TS2500Key.SetPtSatPress.ToString()).UnitMachine;
            // Applies FromSI and then Math.Round to five places. A result of 1013.254678 becomes
            // 1013.25468, both in SetPtSatPressInUnitMachineLocal and in the command.
            var valueInUnitMachine = Math.Round(Physics.UnitMan.Instance.FromSI(valueInSI, unitMachine, -1), 5);
            var valueInUnitMachineString = Convert.ToString(valueInUnitMachine, CultureInfo.CreateSpecificCulture("en-US"));

            if (String.IsNullOrEmpty(valueInUnitMachineString))
                MessageBox.Show(valueInUnitMachineString);

            lock (_lockObject)
            {
                SetPtSatPressInUnitMachineLocal = valueInUnitMachine;

                // PS= - Generator saturator pressure
                // Examples: PS=101325 (Pa)  PS=1013.25 (hPa)  PS=1013.25 (mbar)  PS=1.01325 (bar)  PS=14.6959 (Psi)  PS=NAN (Missing data value)
                var value = SerialPort.WriteAndRead("PS=" + Convert.ToString(valueInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnNullString, true, false);
                if (value == null)
                {
                    // ?ER - Error - Returns the errors detected during power-up and during operation. Errors that can returned are:
                    // 10 - PC Key is missing. Please insert it into the serial port
                    // 11 -  PC Key is not correct; it is needed for this instrument, please use correct sensor
                    var value2 = SerialPort.WriteAndRead("?ER", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty, true, false);
                    Logger.Error("Set saturator pressure (\"PS\") communication problem (TS2500 error code: " + value2 + ")");
                }
            }
        }

        #region IProfiler

        protected override void Profiler_RegisterProperties()
        {
        }

        /// <summary>
        /// Applies one profiler step unless its Status is Completed. It sends the two-pressure
        /// switch, bath temperature and flow from the step, in that order. Then, only when
        /// Use2Pressure is nonzero, it sends the ControlValue for the step's mode. It always
        /// returns true, whatever the individual sends report.
        /// </summary>
        public override bool Profiler_NotificationReceived(Record<PropertyWithLanguage<PropertyKeysE>> setPoint, int index, Step step)
        {
            // Each Value is unboxed directly to its expected type, so a value boxed as another
            // type throws InvalidCastException.
            var keys = new List<Enum> { PropertyKeysE.ControlMode, PropertyKeysE.ControlValue, PropertyKeysE.Use2Pressure, PropertyKeysE.BathSatTemperature, PropertyKeysE.Flow, PropertyKeysE.Status };
            var result = step.Record.GetProperties(keys);

            // Completed steps are skipped entirely, so re-notifying a finished step sends nothing.
            if ((StatusE)result[PropertyKeysE.Status].Value != StatusE.Completed)
			{

				// The double is truncated to int before the test, so 0.7 counts as off while 1.0
				// and 1.4 count as on.
				var use2pressure = (int)(double)result[PropertyKeysE.Use2Pressure].Value != 0;
				// These three values are passed as SI without conversion. SendSetPt's gate reads
				// the mirrored G1PUse2Pressure from the last DoAdditionalWork pass, not the switch
				// value just sent.
				SendSetPt(VirtualSTSSystemKey.G1PUse2PressureSetPt, (double)result[PropertyKeysE.Use2Pressure].Value);
				SendSetPt(VirtualSTSSystemKey.BathSetPtSatTemp, (double)result[PropertyKeysE.BathSatTemperature].Value);
				SendSetPt(VirtualSTSSystemKey.G1PSetPtFlow, (double)result[PropertyKeysE.Flow].Value);
				if (use2pressure)
				{
					var mode = (VirtualSTSSystemModes)result[PropertyKeysE.ControlMode].Value;
					var val = (double)result[PropertyKeysE.ControlValue].Value;
					// ControlValue is given in Pa for saturation pressure and in °C for dew point
					// and frost point, and it is converted to SI here. The RH modes and Unknown
					// send nothing.
					switch (mode)
					{
						case VirtualSTSSystemModes.ControlModeSP:
							SendSetPt(VirtualSTSSystemKey.G1PSetPtSatPress, Physics.UnitMan.Instance.ToSI(val, Physics.UnitE.PressureInPascal));
							break;

						case VirtualSTSSystemModes.ControlModeDP:
							SendSetPt(VirtualSTSSystemKey.SetPtDewPoint, Physics.UnitMan.Instance.ToSI(val, Physics.UnitE.TemperatureInCelsius));
							break;

						case VirtualSTSSystemModes.ControlModeFP:
							SendSetPt(VirtualSTSSystemKey.G1PSetPtFrostPoint, Physics.UnitMan.Instance.ToSI(val, Physics.UnitE.TemperatureInCelsius));
							break;
					}
				}
			}
			return true;
        }

        #endregion

        #region Navigation
        /// <summary>
        /// Builds the reader's menu using three activation levels: Enabled, Disabled and Hidden.
        /// Beta entries show as disabled when ShowFullMenuTree is on and are hidden otherwise.
        /// Feature flags raise the Data and Language branches to enabled.
        /// </summary>
        private TreeNode<NaviItemBase> CreateTree()
        {
			var itemAtl = NaviItemBase.ActivationE.Enabled;
			var itemBtl = NaviItemBase.ActivationE.Disabled;
            var itemDtl = NaviItemBase.ActivationE.Hidden;
            var itemBetaTl = EldeTra.Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree ? itemBtl : itemDtl; //BETA

            var treeNode = new TreeNode<NaviItemBase>(new NaviItem("root", itemAtl));

            // Session
            var sessionTreeNode = treeNode.AddChild(new NaviItem("Session", itemAtl));
            sessionTreeNode.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, itemAtl));
            sessionTreeNode.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, itemAtl));
            sessionTreeNode.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, itemAtl));

            // Data
            var dataTreeNode = treeNode.AddChild(new NaviItem("Data", EldeTra.Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? itemAtl : itemBetaTl));
            var avgStdevTreeNode = dataTreeNode.AddChild(new NaviItem("Average and stddev", EldeTra.Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? itemAtl : itemBetaTl));
            avgStdevTreeNode.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, itemAtl));
            avgStdevTreeNode.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, itemAtl));
            avgStdevTreeNode.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, itemAtl));
            avgStdevTreeNode.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, itemAtl));
            avgStdevTreeNode.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, itemAtl));
            avgStdevTreeNode.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, itemAtl));
            avgStdevTreeNode.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, itemAtl));

            // Settings
            var settingsTreeNode = treeNode.AddChild(new NaviItem("Settings", itemAtl));
            settingsTreeNode.AddChild(new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon, itemBetaTl));

            // Units
            var unitsTreeNode = settingsTreeNode.AddChild(new NaviItem("Units", itemAtl));

            var pressureTreeNode = unitsTreeNode.AddChild(new NaviItem("Pressure", itemAtl));
            // Each unit entry carries the UnitE it switches to as its payload, and all of them
            // share OnUnitChanged as the reason.
            pressureTreeNode.AddChild(new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, itemAtl, DRASATIX.WPF.Tools.Physics.Physics.UnitE.PressureInPascal));
            pressureTreeNode.AddChild(new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, itemAtl, DRASATIX.WPF.Tools.Physics.Physics.UnitE.PressureInHectoPascal));
            pressureTreeNode.AddChild(new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, itemAtl, DRASATIX.WPF.Tools.Physics.Physics.UnitE.PressureInMilliBar));
            pressureTreeNode.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, itemAtl, DRASATIX.WPF.Tools.Physics.Physics.UnitE.PressureInBar));
            pressureTreeNode.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, itemAtl, DRASATIX.WPF.Tools.Physics.Physics.UnitE.PressureInPsia));

            var flowTreeNode = unitsTreeNode.AddChild(new NaviItem("Flow", itemAtl));
            flowTreeNode.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, itemAtl, DRASATIX.WPF.Tools.Physics.Physics.UnitE.FlowInLitersPerMinute));
            flowTreeNode.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, itemAtl, DRASATIX.WPF.Tools.Physics.Physics.UnitE.FlowInLitersPerHour));

            var temperatureTreeNode = unitsTreeNode.AddChild(new NaviItem("Temperature", itemAtl));
            temperatureTreeNode.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, itemAtl, DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInCelsius));
            temperatureTreeNode.AddChild(new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, itemAtl, DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInKelvin));
            temperatureTreeNode.AddChild(new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, itemAtl, DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInFahrenheit));

            var humTreeNode = unitsTreeNode.AddChild(new NaviItem("Absolute humidity", itemAtl));
            humTreeNode.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, itemAtl, DRASATIX.WPF.Tools.Physics.Physics.UnitE.AbsHumidityInGrammPerLiter));
            humTreeNode.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, itemAtl, DRASATIX.WPF.Tools.Physics.Physics.UnitE.AbsHumidityInGrammPerMeters3));
			humTreeNode.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, itemAtl, DRASATIX.WPF.Tools.Physics.Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));

			// Language
			var langTreeNode = settingsTreeNode.AddChild(new NaviItem("Language", EldeTra.Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport ? itemAtl : itemBetaTl));
            // Language entries share OnLanguageChanged and carry the language name string as their
            // payload.
            langTreeNode.AddChild(new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, itemAtl, "Development"));
            langTreeNode.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, itemAtl, "English"));
            langTreeNode.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, itemAtl, "German"));
            langTreeNode.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, itemAtl, "French"));

			settingsTreeNode.AddChild(new NaviItem("Select references", NaviItem.ReasonE.OnSetReferences, itemAtl));

			// Tools
			var toolsTreeNode = treeNode.AddChild(new NaviItem("Tools", itemAtl));
            // The Profiler entry is registered with the Hidden level. OpenProfiler is reached
            // through PostActionHandler when its reason arrives.
            toolsTreeNode.AddChild(new NaviItem("Profiler", NaviItem.ReasonE.OnOpenProfiler, itemDtl));
            toolsTreeNode.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, itemAtl));

            // Help
            var helpTreeNode = treeNode.AddChild(new NaviItem("About", itemAtl));
            var helpItem = helpTreeNode.AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp, itemAtl));

            return treeNode;
        }

		/// <summary>
		/// Handles only help, reference selection and opening the profiler. Every other reason
		/// passes through here without action.
		/// </summary>
		private void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
		{
			switch (reason)
			{
				case NaviItem.ReasonE.OnHelp:
					// The help dialog lists the color meanings used in the view. It also warns
					// that setpoints sent from this software overwrite values set at the
					// instrument.
					MessageBox.Show("Important notes\r\n" +
						"- A setpoint is sent to the TS2500 after changing a value (changing the mode does not send a value automatically)\r\n" +
						"- Use the refresh button to reload the setpoints from the TS2500\r\n" +
						"- Colors\r\n" +
						"  Green: Value synchronized\r\n" +
						"  Yellow: Control mode not synchronized or value setting in progress\r\n" +
						"  Red: Value setting in progress or value not synchronized\r\n\r\n" +
						"If the Gecko software is connected to the TS2500 it is no longer possible to change setpoints by the TS2500 user interface because the values are overwritten by the Gecko software!",
						"TS2500 help", MessageBoxButton.OK, MessageBoxImage.Information);
					break;
				case NaviItem.ReasonE.OnSetReferences:
					SelectReferences();
					break;
				case NaviItem.ReasonE.OnOpenProfiler:
					OpenProfiler();
					break;
			}
		}

		/// <summary>
		/// Shows the instrument settings modally with a fixed height of 800. Only a true
		/// DialogResult runs the follow-up key-list update and Settings.Save, so cancelling or
		/// closing saves nothing.
		/// </summary>
		public void SelectReferences()
		{
			var vm = new VMBasicInstrumentSettings(Settings);
			vm.SizeToVerticalContent = false;
			vm.WindowHeight = 800;
			vm.ShowChannelsTitle = false;

			var vwr = new VBasicInstrumentSettings(vm);
			vwr.ShowDialog();

			if (vwr.DialogResult == true)
			{
				DV.UpdateKeyList();
				Settings.Save();
			}
		}

		/// <summary>
		/// Opens a non-modal profiler window bound to this reader and PData. It passes
		/// SetupColumnsDictionary so the window can obtain this reader's grid columns.
		/// </summary>
		private void OpenProfiler()
		{
			var vwrProf = new ProfilerNew.VProfiler(new ProfilerNew.VMProfiler(this, PData, SetupColumnsDictionary));
			vwrProf.Show();
		}

		/// <summary>
		/// Fills the edit-mode and running-mode column lists for the profiler grids. Minute and
		/// second duration columns appear only with their workflow flags, and the Status combobox
		/// and read-only example columns appear only with EnableExampleCode. Running mode adds
		/// Start and StatusString, and both modes show ControlValue, BathSatTemperature and Flow.
		/// </summary>
		public void SetupColumnsDictionary(Dictionary<VMProfiler.DataGridColumnsE, ObservableCollection<System.Windows.Controls.DataGridColumn>> dictionary)
		{
			// EditProfile
			var columnsInEditModeProfileSuperColumnDefinition = dictionary[VMProfiler.DataGridColumnsE.ColumnsInEditMode];
			// The first argument is the position of the step's field the column binds; editing and
			// running grids use the same positions so the same property lines up in both.
			columnsInEditModeProfileSuperColumnDefinition.Add(ColumnCreator.CreateTextColumns(2, PropertyKeysE.DurationInHours.ToString(), null, null, isReadOnly: false, width: -1, visibility: Visibility.Visible));
			if (Core.Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
			{
				columnsInEditModeProfileSuperColumnDefinition.Add(ColumnCreator.CreateTextColumns(3, PropertyKeysE.DurationInMin.ToString(), null, null, isReadOnly: false, width: -1, visibility: Visibility.Visible));
			}
			if (Core.Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
			{
				columnsInEditModeProfileSuperColumnDefinition.Add(ColumnCreator.CreateTextColumns(4, PropertyKeysE.DurationInSec.ToString(), null, null, isReadOnly: false, width: -1, visibility: Visibility.Visible));
			}
			columnsInEditModeProfileSuperColumnDefinition.Add(ColumnCreator.CreateTextColumns(8, PropertyKeysE.ControlValue.ToString(), null, null, isReadOnly: false, width: -1, visibility: Visibility.Visible));
			columnsInEditModeProfileSuperColumnDefinition.Add(ColumnCreator.CreateTextColumns(10, PropertyKeysE.BathSatTemperature.ToString(), null, null, isReadOnly: false, width: -1, visibility: Visibility.Visible));
			columnsInEditModeProfileSuperColumnDefinition.Add(ColumnCreator.CreateTextColumns(11, PropertyKeysE.Flow.ToString(), null, null, isReadOnly: false, width: -1, visibility: Visibility.Visible));
			if (Core.Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
			{
				columnsInEditModeProfileSuperColumnDefinition.Add(ColumnCreator.CreateTextColumns(11, "AddReadOnlyText2", new ReadOnlyTextConverter(), null, isReadOnly: true, width: -1, visibility: Visibility.Visible));
			}

			// RunningProfile
			var columnsInRunningModeProfileSuperColumnDefinition = dictionary[VMProfiler.DataGridColumnsE.ColumnsInRunningMode];
			// Running mode starts with the Start column at position 1, ahead of the duration
			// columns it shares with edit mode.
			columnsInRunningModeProfileSuperColumnDefinition.Add(ColumnCreator.CreateTextColumns(1, PropertyKeysE.Start.ToString(), null, null, isReadOnly: false, width: -1, visibility: Visibility.Visible));
			columnsInRunningModeProfileSuperColumnDefinition.Add(ColumnCreator.CreateTextColumns(2, PropertyKeysE.DurationInHours.ToString(), null, null, isReadOnly: false, width: -1, visibility: Visibility.Visible));
			if (Core.Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
			{
				columnsInRunningModeProfileSuperColumnDefinition.Add(ColumnCreator.CreateTextColumns(3, PropertyKeysE.DurationInMin.ToString(), null, null, isReadOnly: false, width: -1, visibility: Visibility.Visible));
			}
			if (Core.Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
			{
				columnsInRunningModeProfileSuperColumnDefinition.Add(ColumnCreator.CreateTextColumns(4, PropertyKeysE.DurationInSec.ToString(), null, null, isReadOnly: false, width: -1, visibility: Visibility.Visible));
			}
			if (Core.Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
			{
				columnsInRunningModeProfileSuperColumnDefinition.Add(ColumnCreator.CreateComboboxColumns(5, PropertyKeysE.Status.ToString(), typeof(StatusE), null, isReadOnly: false, width: -1, visibility: Visibility.Visible));
			}
			columnsInRunningModeProfileSuperColumnDefinition.Add(ColumnCreator.CreateTextColumns(6, "StatusString", null, null, isReadOnly: false, width: -1, visibility: Visibility.Visible));
			columnsInRunningModeProfileSuperColumnDefinition.Add(ColumnCreator.CreateTextColumns(8, PropertyKeysE.ControlValue.ToString(), null, null, isReadOnly: false, width: -1, visibility: Visibility.Visible));
			columnsInRunningModeProfileSuperColumnDefinition.Add(ColumnCreator.CreateTextColumns(10, PropertyKeysE.BathSatTemperature.ToString(), null, null, isReadOnly: false, width: -1, visibility: Visibility.Visible));
			columnsInRunningModeProfileSuperColumnDefinition.Add(ColumnCreator.CreateTextColumns(11, PropertyKeysE.Flow.ToString(), null, null, isReadOnly: false, width: -1, visibility: Visibility.Visible));
			if (Core.Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
			{
				columnsInRunningModeProfileSuperColumnDefinition.Add(ColumnCreator.CreateTextColumns(10, "AddReadOnlyText2", new ReadOnlyTextConverter(), null, isReadOnly: true, width: -1, visibility: Visibility.Visible));
			}
			}
        #endregion
    }
}
