using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using DRASATIX.WPF.Tools.Environment;
using EldeTra.Core;
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.lib;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Virtual.Type1;
using EldeTra.MVVM.Virtual.VirtualBase;
using EldeTra.MVVM.Virtual.VirtualLRS;
using EldeTra.MVVM.Virtual.VirtualPPT;
using EldeTra.MVVM.Virtual.VirtualPython;
using Xunit;
using static EldeTra.Tests.InstrumentFamiliesTests;

namespace EldeTra.Tests
{
	/// <summary>
	/// Virtual instruments as the program joins them: Controller.AddVirtualDevice and
	/// ConnectNewInstrument (or ActivateVirtualInstrument, the main window's button) create the
	/// reader, its slots are bound to channels of another connected instrument as the settings
	/// dialogs bind them, and its reading cycle computes its channels from that instrument's data.
	/// The source is a DRASATIX 473 dew point mirror, a stand-in on a socat pty pair.
	/// </summary>
	[Collection("Controller")]
	public class VirtualInstrumentTests : IDisposable
	{
		#region Stand-in

		/// <summary>
		/// Stand-in 473 at the far end of a socat pty pair, lines ending with CR LF. It answers
		/// "sn?", "id?", "idn?" and "version?", the head pressure "p?" and ambient pressure "pa?" in
		/// mbar and the mirror temperature "tm?" in °C from its fields, and every other query with 0.
		/// </summary>
		private sealed class Mirror473 : PtyDevice
		{
			public const string Serial = "473-4711";

			public double HeadPressureInMbar = 3000;
			public double AmbientPressureInMbar = 1013.25;
			public double MirrorTempInC = -10.25;

			public Mirror473() : base("473", 9600)
			{
			}

			protected override void Serve()
			{
				string request = Port.ReadTo("\r\n").Trim();
				string answer;
				switch (request)
				{
					case "sn?": answer = Serial; break;
					case "id?":
					case "idn?": answer = "473"; break;
					case "version?": answer = "2.1"; break;
					case "p?": answer = Number(HeadPressureInMbar); break;
					case "pa?": answer = Number(AmbientPressureInMbar); break;
					case "tm?": answer = Number(MirrorTempInC); break;
					default: answer = request.EndsWith("?") ? "0" : null; break;
				}
				if (answer != null)
				{
					Port.Write(answer + "\r\n");
				}
			}

			private static string Number(double value)
			{
				return value.ToString(CultureInfo.InvariantCulture);
			}
		}

		#endregion

		private readonly Mirror473 _mirror;
		private readonly ConcreteCommunication _mirrorIosp;
		private readonly List<ConcreteCommunication> _connected = new List<ConcreteCommunication>();

		/// <summary>
		/// The 473 is connected for each test, with its readings in; everything connected is
		/// disconnected after it.
		/// </summary>
		public VirtualInstrumentTests()
		{
			// What the program's start does: the application directory with the shipped language file.
			InstrumentFamiliesTests.PrepareApplicationDirectory();

			_mirror = new Mirror473();
			_mirrorIosp = new ConcreteCommunication(InstrumentCommunications.GetSerialIC(InstrumentCommunications.KeyE.DRASATIX473), _mirror.ProgramEnd, "473", Mirror473.Serial, "");
			MBasicInstrumentReader mirror = Connect(_mirrorIosp);
			Assert.True(Until(mirror, () => Near(mirror.Data.GetValueInUnitSI("MirrorTemp"), _mirror.MirrorTempInC), 10));
		}

		public void Dispose()
		{
			foreach (ConcreteCommunication iosp in _connected)
			{
				Controller.Instance.DisconnectInstrument(iosp);
			}
			// A disconnected serial instrument goes to the scanner's list, which it never came from.
			Controller.Instance.AvailableInstruments.Remove(_mirrorIosp);
			_mirror.Dispose();
		}

		private MBasicInstrumentReader Connect(ConcreteCommunication iosp)
		{
			Assert.NotNull(iosp);
			Controller.Instance.ConnectNewInstrument(iosp);
			MBasicInstrumentReader reader = Controller.Instance.BasicReaders.Values.FirstOrDefault(r => r.ConcreteComm == iosp);
			Assert.NotNull(reader);
			_connected.Insert(0, iosp);
			return reader;
		}

		private static bool Near(double value, double expected)
		{
			return Math.Abs(value - expected) < 1e-6;
		}

		/// <summary>
		/// A virtual device connected as the program connects one, with the slots it offers
		/// refreshed as its settings dialog does.
		/// </summary>
		private T ConnectVirtual<T>(InstrumentCommunications.KeyE key) where T : MBasicInstrumentReader, IVirtualReader
		{
			ConcreteCommunication iosp = Controller.Instance.AddVirtualDevice(InstrumentCommunications.GetVirtualIC(key), VirtualSerialNumber.GetUnique());
			var reader = (T)Connect(iosp);
			new VMVirtualBaseSettings(reader.Model);
			return reader;
		}

		/// <summary>
		/// Saturation vapour pressure over ice in Pa (t in °C) and its enhancement factor in air
		/// at p (Pa), the formulas with the coefficients HumidityCalc uses.
		/// </summary>
		private static double EsIce(double t)
		{
			double k = t + 273.15;
			return Math.Exp(-5866.6426 / k + 22.32870244 + 0.0139387003 * k - 3.4262402E-05 * k * k + 2.7040955E-08 * k * k * k + 0.67063522 * Math.Log(k));
		}

		private static double FIce(double p, double t)
		{
			double es = EsIce(t);
			double alpha = 0.00036444900 + 0.0000293675850 * t + 0.00000048874766 * t * t + 0.0000000043669918 * t * t * t;
			double beta = Math.Exp(-10.727100 + 0.076215115 * t - 0.00017490155 * t * t + 0.0000024668279 * t * t * t);
			return Math.Exp(alpha * (1 - es / p) + beta * (p / es - 1));
		}

		/// <summary>
		/// Frost point at the ambient pressure of gas saturated over ice at the saturator's
		/// temperature and pressure: the mole fraction of water, f·es/p, is the same in both.
		/// </summary>
		private static double FrostPoint(double satTemp, double satPress, double ambPress)
		{
			double moleFraction = FIce(satPress, satTemp) * EsIce(satTemp) / satPress;
			double low = -100, high = satTemp;
			for (int i = 0; i < 100; i++)
			{
				double mid = (low + high) / 2;
				if (FIce(ambPress, mid) * EsIce(mid) / ambPress < moleFraction) { low = mid; } else { high = mid; }
			}
			return (low + high) / 2;
		}

		/// <summary>
		/// Binds the slot as the user does in the settings dialog: the 473's channel from the
		/// slot's candidates.
		/// </summary>
		private static void Bind(IVirtualReader reader, string title, string channelKey)
		{
			MVirtualBaseSettings.Selected slot = reader.Model.SelectedChannels.Single(c => c.Title == title);
			slot.Channel = slot.AvailableChannels.Single(s => s.Channel.Key == channelKey && s.Channel.Owner.Serial == Mirror473.Serial).Channel;
		}

		[Fact]
		public void Mirror473_ItsPeltierCurrentChannel_IsACurrentInAmperes()
		{
			MBasicInstrumentData data = Controller.Instance.BasicDatas[UniqueKey.Get(InstrumentCommunications.KeyE.DRASATIX473, Mirror473.Serial)];
			Assert.Equal(DRASATIX.WPF.Tools.Physics.Physics.UnitE.CurrentInAmperes, data.GetUnitMachine("PeltierCurrent"));
		}

		[Fact]
		public void Ppt_ComputesSumAndAverageOfTwoPressuresAndATemperatureOfAnotherInstrument()
		{
			var ppt = ConnectVirtual<MVirtualPPTReader>(InstrumentCommunications.KeyE.VirtualDevicePpt);
			Bind(ppt, "Pressure 1", "HeadPressure");
			Bind(ppt, "Pressure 2", "AmbientPressure");
			Bind(ppt, "Temperature", "MirrorTemp");
			ppt.Model.Constants.Single(c => c.Title == "Factor 1").Value = 0.5;
			ppt.Model.Constants.Single(c => c.Title == "Factor 2").Value = 2;

			// In SI units: pascal and degrees Celsius (the program's SI temperature).
			double sum = _mirror.HeadPressureInMbar * 100 + _mirror.AmbientPressureInMbar * 100 + _mirror.MirrorTempInC;
			// Both are filled at the end of the same cycle.
			Assert.True(Until(ppt, () => Near(ppt.Data.GetValueInUnitSI("AdditionResult"), sum * 0.5) && Near(ppt.Data.GetValueInUnitSI("AverageResult"), sum * 2 / 3), 10), ppt.Data.GetValueInUnitSI("AdditionResult").ToString(CultureInfo.InvariantCulture));

			// A new reading of the source comes through in the next cycle.
			_mirror.HeadPressureInMbar = 2500;
			double newSum = 250000 + _mirror.AmbientPressureInMbar * 100 + _mirror.MirrorTempInC;
			Assert.True(Until(ppt, () => Near(ppt.Data.GetValueInUnitSI("AverageResult"), newSum * 2 / 3), 10));
		}

		[Fact]
		public void Lrs_ComputesTheReferenceFrostPointOfTheSaturatorAtAmbientPressure()
		{
			var lrs = ConnectVirtual<MVirtualLRSReader>(InstrumentCommunications.KeyE.VirtualDeviceLRScal);
			Bind(lrs, "Saturator Temperature", "MirrorTemp");
			Bind(lrs, "Saturator Pressure abs.", "HeadPressure");
			Bind(lrs, "Ambient Pressure", "AmbientPressure");
			// The correction is entered in mbar, like the constant's unit says.
			lrs.Model.Constants.Single(c => c.Title == "Sat Pressure Correction").Value = 2;

			double satPress = (_mirror.HeadPressureInMbar + 2) * 100;
			double expected = FrostPoint(_mirror.MirrorTempInC, satPress, _mirror.AmbientPressureInMbar * 100);
			string key = CommonChannelKey.ReferenceFrostpoint.ToString();
			Assert.True(Until(lrs, () => Math.Abs(lrs.Data.GetValueInUnitSI(key) - expected) < 0.01 && Near(lrs.Data.GetValueInUnitSI("Saturator Pressure Corrected"), satPress), 10), lrs.Data.GetValueInUnitSI(key).ToString(CultureInfo.InvariantCulture) + " vs " + expected.ToString(CultureInfo.InvariantCulture));
		}

		[Fact]
		public void MixingRatioToSatPressureWithEnh_AtZeroDegrees_GivesThePressureOfThatMixingRatioOverIce()
		{
			double p = HumidityCalc.MixingRatioToSatPressureWithEnh(0.005, 273.15);
			double e = FIce(p, 0) * EsIce(0);
			Assert.Equal(0.005, e / (p - e), 7);
		}

		[Fact]
		public void Ppt_WithAnUnboundSlot_GivesTheErrorValue()
		{
			var ppt = ConnectVirtual<MVirtualPPTReader>(InstrumentCommunications.KeyE.VirtualDevicePpt);
			Bind(ppt, "Pressure 1", "HeadPressure");
			Bind(ppt, "Pressure 2", "AmbientPressure");
			Bind(ppt, "Temperature", "MirrorTemp");
			ppt.Model.Constants.Single(c => c.Title == "Factor 1").Value = 1;
			Assert.True(Until(ppt, () => ppt.Data.GetValueInUnitSI("AdditionResult") > 0, 10));

			// The slot loses its channel, as when the dialog no longer finds it.
			ppt.Model.SelectedChannels.Single(c => c.Title == "Pressure 2").Channel = null;
			Assert.True(Until(ppt, () => ppt.Data.GetValueInUnitSI("AdditionResult") == -999 && ppt.Data.GetValueInUnitSI("AverageResult") == -999, 10));
		}

		[Fact]
		public void Python_ComputesItsResultFromAnotherInstrumentsChannel_ThroughTheShippedExampleScript()
		{
			// The example ships beside the exe; the device copies it from the help folder of the current
			// directory, which the program's start makes the application directory.
			const string helpFolder = @".\help\instruments\DRASATIX_VDPython";
			Directory.CreateDirectory(helpFolder);
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "help", "instruments", "DRASATIX_VDPython", "VDPython_Example.py"), Path.Combine(helpFolder, "VDPython_Example.py"), true);

			var python = ConnectVirtual<MVirtualPythonReader>(InstrumentCommunications.KeyE.VirtualDevicePython);
			try
			{
				Bind(python, "Channel 1", "MirrorTemp");
				python.Model.Constants.Single(c => c.Title == "Constant 1").Value = 30.5;
				Assert.True(Until(python, () => Near(python.Data.GetValueInUnitSI("Result"), _mirror.MirrorTempInC + 30.5), 10), python.Data.GetValueInUnitSI("Result").ToString(CultureInfo.InvariantCulture));
			}
			finally
			{
				// The device's own copy of the script.
				File.Delete(Path.Combine(python.SettingsFolder, "VDPython_" + python.ConcreteComm.Serial + ".py"));
			}
		}

		[Fact]
		public void Python_AScriptSavedWithLineFeedsOnly_StillDefinesItsChannels()
		{
			const string helpFolder = @".\help\instruments\DRASATIX_VDPython";
			Directory.CreateDirectory(helpFolder);
			string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "help", "instruments", "DRASATIX_VDPython", "VDPython_Example.py");
			// The example as an editor that saves Unix line endings leaves it.
			File.WriteAllText(Path.Combine(helpFolder, "VDPython_Example.py"), File.ReadAllText(shipped).Replace("\r\n", "\n"));

			var python = ConnectVirtual<MVirtualPythonReader>(InstrumentCommunications.KeyE.VirtualDevicePython);
			try
			{
				Assert.Contains(python.Model.SelectedChannels, c => c.Title == "Channel 1");
				Assert.Contains(python.Model.Constants, c => c.Title == "Constant 1");
				Assert.Contains(python.Data.Channels, c => c.Key == "Result");
			}
			finally
			{
				File.Delete(Path.Combine(python.SettingsFolder, "VDPython_" + python.ConcreteComm.Serial + ".py"));
				File.Copy(shipped, Path.Combine(helpFolder, "VDPython_Example.py"), true);
			}
		}

		[Fact]
		public void ActivatedVirtualInstrument_MirrorsTheChosenChannels_AndAddsThemUp()
		{
			Controller controller = Controller.Instance;
			List<UniqueKey> before = controller.BasicReaders.Keys.ToList();
			controller.ActivateVirtualInstrument();
			var type1 = (MVirtualType1Reader)controller.BasicReaders.Single(r => !before.Contains(r.Key)).Value;
			_connected.Insert(0, type1.ConcreteComm);
			Assert.Equal(InstrumentCommunications.KeyE.VirtualDeviceType1, type1.ConcreteComm.Communication.Key);

			// The settings dialog lists the other instruments' pressure and temperature channels.
			var current = new MVirtualType1Settings { Pressure1 = type1.Pressure1, Pressure2 = type1.Pressure2, Temperature = type1.Temperature };
			var vm = new VMVirtualType1Settings(type1.ConcreteComm.LabelExt, type1.ConcreteComm.Serial, current);
			Assert.True(vm.HasSelection);
			vm.Selected.Pressure1 = vm.PressureKeyList.Single(s => s.Serial == Mirror473.Serial && s.Key == "HeadPressure");
			vm.Selected.Pressure2 = vm.PressureKeyList.Single(s => s.Serial == Mirror473.Serial && s.Key == "AmbientPressure");
			vm.Selected.Temperature = vm.TemperatureKeyList.Single(s => s.Serial == Mirror473.Serial && s.Key == "MirrorTemp");
			Assert.True(vm.Selected.IsComplete);
			type1.ApplySettings(vm.Selected);

			double p1 = _mirror.HeadPressureInMbar * 100, p2 = _mirror.AmbientPressureInMbar * 100, t = _mirror.MirrorTempInC;
			Assert.True(Until(type1, () => Near(type1.Data.GetValueInUnitSI("AdditionResult"), p1 + p2 + t), 10), type1.Data.GetValueInUnitSI("AdditionResult").ToString(CultureInfo.InvariantCulture));
			Assert.Equal(p1, type1.Data.GetValueInUnitSI("HeadPressure"), 6);
			Assert.Equal(p2, type1.Data.GetValueInUnitSI("AmbientPressure"), 6);
			Assert.Equal(t, type1.Data.GetValueInUnitSI("MirrorTemp"), 6);
		}
	}
}
