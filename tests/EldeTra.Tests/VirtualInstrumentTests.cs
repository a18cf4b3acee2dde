using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using DRASATIX.WPF.Tools.Environment;
using DRASATIX.WPF.Tools.File;
using DRASATIX.WPF.Tools.Language;
using EldeTra.Core;
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Virtual.Type1;
using EldeTra.MVVM.Virtual.VirtualBase;
using EldeTra.MVVM.Virtual.VirtualPPT;
using Xunit;

namespace EldeTra.Tests
{
	/// <summary>
	/// Virtual instruments as the program joins them: Controller.AddVirtualDevice and
	/// ConnectNewInstrument (or ActivateVirtualInstrument, the main window's button) create the
	/// reader, its slots are bound to channels of another connected instrument as the settings
	/// dialogs bind them, and its reading cycle computes its channels from that instrument's data.
	/// The source is a DRASATIX 973 dew point mirror, a stand-in on a socat pty pair.
	/// </summary>
	[Collection("Controller")]
	public class VirtualInstrumentTests : IDisposable
	{
		#region Stand-in

		/// <summary>
		/// Stand-in 973 at the far end of a socat pty pair, lines ending with CR LF. It answers
		/// "sn?", "id?", "idn?" and "version?", the head pressure "p?" and vapour pressure "vp?" in
		/// hPa and the mirror temperature "tm?" in °C from its fields, and every other query with 0.
		/// </summary>
		private sealed class Mirror973 : IDisposable
		{
			public const string Serial = "973-4711";

			private readonly Process _socat;
			private readonly SerialPort _port;
			private readonly Thread _thread;
			private readonly string _deviceEnd;
			private volatile bool _stop;

			public string ProgramEnd { get; }

			public double HeadPressureInHPa = 1013.25;
			public double VaporPressureInHPa = 12.5;
			public double MirrorTempInC = -10.25;

			public Mirror973()
			{
				DrasatixWpfToolsTests.PtyShim.Install();
				string id = Guid.NewGuid().ToString("N").Substring(0, 8);
				ProgramEnd = Path.Combine(Path.GetTempPath(), "eldetra-973-" + id + "-a");
				_deviceEnd = Path.Combine(Path.GetTempPath(), "eldetra-973-" + id + "-b");
				_socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={ProgramEnd} pty,raw,echo=0,link={_deviceEnd}") { UseShellExecute = false });
				for (int i = 0; i < 100 && !(File.Exists(ProgramEnd) && File.Exists(_deviceEnd)); i++)
				{
					Thread.Sleep(50);
				}
				_port = new SerialPort(_deviceEnd, 9600) { ReadTimeout = 100, Encoding = Encoding.ASCII };
				_port.Open();
				_thread = new Thread(Serve) { IsBackground = true };
				_thread.Start();
			}

			private void Serve()
			{
				while (!_stop)
				{
					string request;
					try
					{
						request = _port.ReadTo("\r\n").Trim();
					}
					catch (TimeoutException)
					{
						continue;
					}
					string answer;
					switch (request)
					{
						case "sn?": answer = Serial; break;
						case "id?":
						case "idn?": answer = "973"; break;
						case "version?": answer = "2.1"; break;
						case "p?": answer = Number(HeadPressureInHPa); break;
						case "vp?": answer = Number(VaporPressureInHPa); break;
						case "tm?": answer = Number(MirrorTempInC); break;
						default: answer = request.EndsWith("?") ? "0" : null; break;
					}
					if (answer != null)
					{
						_port.Write(answer + "\r\n");
					}
				}
			}

			private static string Number(double value)
			{
				return value.ToString(CultureInfo.InvariantCulture);
			}

			public void Dispose()
			{
				_stop = true;
				_thread.Join();
				_port.Close();
				try { _socat.Kill(); } catch (InvalidOperationException) { }
				_socat.WaitForExit();
				_socat.Dispose();
				File.Delete(ProgramEnd);
				File.Delete(_deviceEnd);
			}
		}

		#endregion

		private readonly Mirror973 _mirror;
		private readonly ConcreteCommunication _mirrorIosp;
		private readonly List<ConcreteCommunication> _connected = new List<ConcreteCommunication>();

		/// <summary>
		/// The 973 is connected for each test, with its readings in; everything connected is
		/// disconnected after it.
		/// </summary>
		public VirtualInstrumentTests()
		{
			string dir;
			try { dir = Directories.ApplicationDirectory; }
			catch (Exception)
			{
				dir = Path.Combine(Path.GetTempPath(), "EldeTra.Tests-" + Process.GetCurrentProcess().Id);
				Directory.CreateDirectory(dir);
				Directories.ApplicationDirectory = dir;
			}
			string english = Path.Combine(dir, "Settings\\Language\\English.lng");
			if (!File.Exists(english))
			{
				FileSerializerBase.Serialize(new Language("English", new ObservableCollection<Translation>()), english);
			}

			_mirror = new Mirror973();
			_mirrorIosp = new ConcreteCommunication(InstrumentCommunications.GetSerialIC(InstrumentCommunications.KeyE.DRASATIX973), _mirror.ProgramEnd, "973", Mirror973.Serial, "");
			MBasicInstrumentReader mirror = Connect(_mirrorIosp);
			Assert.True(Until(() => Near(mirror.Data.GetValueInUnitSI("MirrorTemp"), _mirror.MirrorTempInC), 10, mirror));
		}

		public void Dispose()
		{
			foreach (ConcreteCommunication iosp in _connected)
			{
				Controller.Instance.DisconnectInstrument(iosp);
			}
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

		private static bool Until(Func<bool> done, double seconds, MBasicInstrumentReader reader)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!done() && DateTime.Now < end)
			{
				reader.ForceRead = true;
				Thread.Sleep(50);
			}
			return done();
		}

		private static bool Near(double value, double expected)
		{
			return Math.Abs(value - expected) < 1e-6;
		}

		/// <summary>
		/// A PPT device connected as the program connects a virtual device, with the slots it
		/// offers refreshed as its settings dialog does.
		/// </summary>
		private MVirtualPPTReader ConnectPpt()
		{
			ConcreteCommunication iosp = Controller.Instance.AddVirtualDevice(InstrumentCommunications.GetVirtualIC(InstrumentCommunications.KeyE.VirtualDevicePpt), VirtualSerialNumber.GetUnique());
			var ppt = (MVirtualPPTReader)Connect(iosp);
			new VMVirtualBaseSettings(ppt.Model);
			return ppt;
		}

		/// <summary>
		/// Binds the slot as the user does in the settings dialog: the 973's channel from the
		/// slot's candidates.
		/// </summary>
		private static void Bind(IVirtualReader reader, string title, string channelKey)
		{
			MVirtualBaseSettings.Selected slot = reader.Model.SelectedChannels.Single(c => c.Title == title);
			slot.Channel = slot.AvailableChannels.Single(s => s.Channel.Key == channelKey && s.Channel.Owner.Serial == Mirror973.Serial).Channel;
		}

		[Fact]
		public void Ppt_ComputesSumAndAverageOfTwoPressuresAndATemperatureOfAnotherInstrument()
		{
			MVirtualPPTReader ppt = ConnectPpt();
			Bind(ppt, "Pressure 1", "HeadPressure");
			Bind(ppt, "Pressure 2", "VaporPressure");
			Bind(ppt, "Temperature", "MirrorTemp");
			ppt.Model.Constants.Single(c => c.Title == "Factor 1").Value = 0.5;
			ppt.Model.Constants.Single(c => c.Title == "Factor 2").Value = 2;

			// In SI units: pascal and degrees Celsius (the program's SI temperature).
			double sum = _mirror.HeadPressureInHPa * 100 + _mirror.VaporPressureInHPa * 100 + _mirror.MirrorTempInC;
			Assert.True(Until(() => Near(ppt.Data.GetValueInUnitSI("AdditionResult"), sum * 0.5), 10, ppt), ppt.Data.GetValueInUnitSI("AdditionResult").ToString(CultureInfo.InvariantCulture));
			Assert.Equal(sum * 2 / 3, ppt.Data.GetValueInUnitSI("AverageResult"), 6);

			// A new reading of the source comes through in the next cycle.
			_mirror.HeadPressureInHPa = 950;
			double newSum = 95000 + _mirror.VaporPressureInHPa * 100 + _mirror.MirrorTempInC;
			Assert.True(Until(() => Near(ppt.Data.GetValueInUnitSI("AverageResult"), newSum * 2 / 3), 10, ppt));
		}

		[Fact]
		public void Ppt_WithAnUnboundSlot_GivesTheErrorValue()
		{
			MVirtualPPTReader ppt = ConnectPpt();
			Bind(ppt, "Pressure 1", "HeadPressure");
			Bind(ppt, "Temperature", "MirrorTemp");
			ppt.Model.Constants.Single(c => c.Title == "Factor 1").Value = 1;

			Assert.True(Until(() => ppt.Data.GetValueInUnitSI("AdditionResult") == -999, 10, ppt));
			Assert.Equal(-999, ppt.Data.GetValueInUnitSI("AverageResult"));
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
			vm.Selected.Pressure1 = vm.PressureKeyList.Single(s => s.Serial == Mirror973.Serial && s.Key == "HeadPressure");
			vm.Selected.Pressure2 = vm.PressureKeyList.Single(s => s.Serial == Mirror973.Serial && s.Key == "VaporPressure");
			vm.Selected.Temperature = vm.TemperatureKeyList.Single(s => s.Serial == Mirror973.Serial && s.Key == "MirrorTemp");
			Assert.True(vm.Selected.IsComplete);
			type1.ApplySettings(vm.Selected);

			double p1 = _mirror.HeadPressureInHPa * 100, p2 = _mirror.VaporPressureInHPa * 100, t = _mirror.MirrorTempInC;
			Assert.True(Until(() => Near(type1.Data.GetValueInUnitSI("AdditionResult"), p1 + p2 + t), 10, type1), type1.Data.GetValueInUnitSI("AdditionResult").ToString(CultureInfo.InvariantCulture));
			Assert.Equal(p1, type1.Data.GetValueInUnitSI("HeadPressure"), 6);
			Assert.Equal(p2, type1.Data.GetValueInUnitSI("VaporPressure"), 6);
			Assert.Equal(t, type1.Data.GetValueInUnitSI("MirrorTemp"), 6);
		}
	}
}
