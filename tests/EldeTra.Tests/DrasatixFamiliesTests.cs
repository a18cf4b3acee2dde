using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using DRASATIX.WPF.Tools.File;
using DRASATIX.WPF.Tools.Physics;
using DRASATIX.WPF.Tools.UserControls.SmartDevice;
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.MVVM.Instruments.Basic;
using EldeTra.MVVM.Instruments.DRASATIX.PF20.T12mk2;
using EldeTra.MVVM.MainWindow;
using EldeTra.MVVM.T12;
using EldeTra.MVVM._Lib;
using Newtonsoft.Json;
using TelegramLib;
using Xunit;
using static EldeTra.Tests.InstrumentFamiliesTests;

namespace EldeTra.Tests
{
	/// <summary>
	/// The maker's own instrument families, with the T12 temperature probe scanner as the pattern:
	/// its reader talks to a stand-in T12 at the far end of a socat pty pair, and its probes convert
	/// resistance to temperature (Callendar-Van Dusen, ITS-90).
	/// </summary>
	[Collection("Controller")]
	public class DrasatixFamiliesTests : IDisposable
	{
		/// <summary>
		/// Probe and channel configuration files a test stored; removed after it, with the store's
		/// folders when they are empty.
		/// </summary>
		private readonly List<string> _storedFiles = new List<string>();

		#region stand-in T12

		/// <summary>
		/// Stand-in T12 (mk2) on the far end of a socat pty pair, lines ending with CR LF. Text
		/// requests: "fwver?", "Boards?" (no boards), "rrl?"/"rrh?" (reference resistors),
		/// "CHn.LEGACY.CVD.X=v" (stores the probe coefficient and echoes it), "CHn.LEGACY.CVD.X?",
		/// "|Q|GetParams(a,b)", also to a board as "@src;id@|Q|GetParams(a,b)" (answers
		/// "|R|GetParams(a,b|va,vb)" and keeps the request in GetParams: "chn.ohms" is the resistance of
		/// the channel, "chn.temp" its temperature by Callendar-Van Dusen with the coefficients
		/// written to that channel), "Boards?" and "@src;id@BoardLabel?" from Boards (no answer for a board whose label is null). JSON
		/// telegrams: GetParams of the channel states (channel 1 enabled, legacy); to a board, the
		/// smart probes on its ports. Anything else gets no answer.
		/// </summary>
		private sealed class T12Device : PtyDevice
		{
			/// <summary>
			/// Resistance of each probe channel in ohms.
			/// </summary>
			public readonly ConcurrentDictionary<int, double> Ohms = new ConcurrentDictionary<int, double>();

			/// <summary>
			/// Probe coefficients as written by the program, e.g. "CH1.LEGACY.CVD.R0" -> "100.02".
			/// </summary>
			public readonly ConcurrentDictionary<string, string> Coefficients = new ConcurrentDictionary<string, string>();

			/// <summary>
			/// Boards by id, with their labels; a null label is not answered.
			/// </summary>
			public readonly ConcurrentDictionary<string, string> Boards = new ConcurrentDictionary<string, string>();

			/// <summary>
			/// Parameters of the smart probe on each port of a board, e.g. "ui1" -> "model" -> "Pt100s".
			/// </summary>
			public readonly ConcurrentDictionary<string, Dictionary<string, string>> SmartProbes = new ConcurrentDictionary<string, Dictionary<string, string>>();

			/// <summary>
			/// Port whose info answer carries no parameter list.
			/// </summary>
			public string PortWithoutParameterList;

			/// <summary>
			/// The GetParams requests in the order they came.
			/// </summary>
			public readonly ConcurrentQueue<string> GetParams = new ConcurrentQueue<string>();

			public T12Device() : base("t12", 115200)
			{
			}

			protected override void Serve()
			{
				// The program ends its GetParams line with the platform's new line.
				string answer = Answer(Port.ReadTo("\n").TrimEnd('\r'));
				if (answer != null)
				{
					Port.Write(answer + "\r\n");
				}
			}

			private string Answer(string request)
			{
				if (request == "fwver?")
					return "1.0.3";
				if (request == "Boards?")
					return string.Join(";", Boards.Keys);
				if (request == "rrl?")
					return "60.0012";
				if (request == "rrh?")
					return "139.9987";
				if (request.StartsWith("{"))
					return Telegram.ToJson(AnswerTelegram(JsonConvert.DeserializeObject<Telegram>(request)), Formatting.None);
				Match m = Regex.Match(request, @"^(CH\d+\.LEGACY\.CVD\.(R0|A|B|C))=(.*)$");
				if (m.Success)
				{
					Coefficients[m.Groups[1].Value] = m.Groups[3].Value;
					return m.Groups[3].Value;
				}
				m = Regex.Match(request, @"^(CH\d+\.LEGACY\.CVD\.(R0|A|B|C))\?$");
				if (m.Success)
					return Coefficients.TryGetValue(m.Groups[1].Value, out string v) ? v : "0";
				m = Regex.Match(request, @"^@([^;]*);([^@]*)@BoardLabel\?$");
				if (m.Success && Boards.TryGetValue(m.Groups[2].Value, out string label) && label != null)
					return "@" + m.Groups[2].Value + ";" + m.Groups[1].Value + "@" + label;
				m = Regex.Match(request, @"^(@[^;]*;[^@]*@)?\|Q\|GetParams\((.*)\)$");
				if (m.Success)
				{
					GetParams.Enqueue(request);
					string[] keys = m.Groups[2].Value.Split(',');
					return "|R|GetParams(" + string.Join(",", keys) + "|" + string.Join(",", keys.Select(Value)) + ")";
				}
				if (request.StartsWith("rrl="))
					return request.Substring(4);
				if (request.Contains("="))
					return "Error: unknown parameter";
				return null;
			}

			private Telegram AnswerTelegram(Telegram request)
			{
				DataBase res = request.Payload.Data is DataGetParamsReqV1 req ? AnswerGetParams(req) : AnswerSmartProbes(request.Control.Destination, request.Payload.Data);
				MessageV1 message = new MessageV1(MessageV1.MsgTypeE.Response, request.Payload.Key, res) { Reference = request.Payload.Reference };
				return new Telegram() { Control = new ControlV0_1() { Source = request.Control.Destination, Destination = request.Control.Source }, Payload = message };
			}

			private DataBase AnswerGetParams(DataGetParamsReqV1 req)
			{
				List<string> values = req.ParamIds.Select(p =>
				{
					Match m = Regex.Match(p, @"^ch(\d+)\.(.*)$");
					bool first = m.Groups[1].Value == "1";
					switch (m.Groups[2].Value)
					{
						case "isenabled": return first ? "1" : "0";
						case "isconnected": return first ? "1" : "0";
						case "issmart": return "0";
						case "allowlegacy": return "1";
						default: return "N/A";
					}
				}).ToList();
				return new DataGetParamsResV1() { ParamIds = req.ParamIds, Result = new DataGetParamsResV1.DataGetParamsResResult() { Result = values } };
			}

			/// <summary>
			/// A board's smart probes: GetSmartDevices lists them by port, GetSmartDeviceInfo gives the
			/// parameters of the port asked for, GetSmartDeviceArchitectures the models.
			/// </summary>
			private DataBase AnswerSmartProbes(string destination, DataBase request)
			{
				var probes = SmartProbes.Where(p => Boards.ContainsKey(destination)).OrderBy(p => p.Key).ToList();
				if (request is DataGetSmartDevicesReqV1)
					return new DataGetSmartDevicesResV1(probes.Select(p => new SmartDevice() { Model = p.Value["model"], Serial = p.Value["serialnumber"], Port = p.Key, State = "ok" }).ToList());
				if (request is DataGetSmartDeviceInfoReqV1 info)
					return new DataGetSmartDeviceInfoResV1(info.Port == PortWithoutParameterList ? null : probes.Where(p => p.Key == info.Port).SelectMany(p => p.Value).Select(v => new TelegramLib.SmartDeviceInfo(v.Key, v.Value, "string", v.Key, "rw")).ToList()) { Port = info.Port };
				return new DataGetSmartDeviceArchitecturesResV1(probes.Select(p => p.Value["model"]).Distinct().Select(m => new SmartDeviceArchitecture() { Model = m, ModelNumber = 1, Version = 1 }).ToList());
			}

			private string Value(string code)
			{
				Match m = Regex.Match(code, @"^ch(\d+)\.(ohms|temp)$");
				if (!m.Success)
					return "nan";
				int ch = int.Parse(m.Groups[1].Value);
				double ohms = Ohms.TryGetValue(ch, out double o) ? o : 100;
				if (m.Groups[2].Value == "ohms")
					return ohms.ToString("R", CultureInfo.InvariantCulture);
				string[] names = { "R0", "A", "B" };
				if (!names.All(n => Coefficients.ContainsKey($"CH{ch}.LEGACY.CVD.{n}")))
					return "nan";
				double[] c = names.Select(n => double.Parse(Coefficients[$"CH{ch}.LEGACY.CVD.{n}"], CultureInfo.InvariantCulture)).ToArray();
				return CvdAboveZero(ohms, c[0], c[1], c[2]).ToString("R", CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Stand-in x73 dew point mirror (lines ending with CR LF) that answers every query with a
		/// text that is no number.
		/// </summary>
		private sealed class X73Device : PtyDevice
		{
			public X73Device() : base("x73", 9600)
			{
			}

			protected override void Serve()
			{
				if (Port.ReadTo("\r\n").EndsWith("?"))
				{
					Port.Write("Error\r\n");
				}
			}
		}

		#endregion

		#region published equations

		/// <summary>
		/// Callendar-Van Dusen, R(t) = R0 [1 + A t + B t² + C (t - 100) t³], C only below 0 °C.
		/// </summary>
		private static double CvdResistance(double t, double r0, double a, double b, double c)
		{
			return r0 * (1 + a * t + b * t * t + (t < 0 ? c * (t - 100) * t * t * t : 0));
		}

		/// <summary>
		/// Callendar-Van Dusen solved for t at or above 0 °C (the quadratic).
		/// </summary>
		private static double CvdAboveZero(double r, double r0, double a, double b)
		{
			return (-a + Math.Sqrt(a * a - 4 * b * (1 - r / r0))) / (2 * b);
		}

		private static readonly double[] ReferenceA = { -2.13534729, 3.18324720, -1.80143597, 0.71727204, 0.50344027, -0.61899395, -0.05332322, 0.28021362, 0.10715224, -0.29302865, 0.04459872, 0.11868632, -0.05248134 };
		private static readonly double[] ReferenceC = { 2.78157254, 1.64650916, -0.13714390, -0.00649767, -0.00234444, 0.00511868, 0.00187982, -0.00204472, -0.00046122, 0.00045724 };

		/// <summary>
		/// ITS-90 reference function Wr(T90), T90 in kelvin: ln Wr = A0 + Σ Ai [(ln(T/273.16) + 1.5) / 1.5]^i
		/// below 273.16 K, Wr = C0 + Σ Ci [(T - 754.15) / 481]^i above.
		/// </summary>
		private static double ReferenceW(double t90)
		{
			if (t90 < 273.16)
			{
				double x = (Math.Log(t90 / 273.16) + 1.5) / 1.5;
				return Math.Exp(ReferenceA.Select((a, i) => a * Math.Pow(x, i)).Sum());
			}
			double y = (t90 - 754.15) / 481;
			return ReferenceC.Select((c, i) => c * Math.Pow(y, i)).Sum();
		}

		/// <summary>
		/// The resistance an SPRT shows at t (°C): W - Wr(T90) = ΔW(W) solved for W by bisection,
		/// times R(TPW).
		/// </summary>
		private static double Its90Resistance(double t, double rtpw, Func<double, double> deviation)
		{
			double wr = ReferenceW(t + 273.15);
			double lo = 0.05, hi = 4.5;
			for (int i = 0; i < 200; i++)
			{
				double w = (lo + hi) / 2;
				if (w - deviation(w) < wr)
					lo = w;
				else
					hi = w;
			}
			return (lo + hi) / 2 * rtpw;
		}

		#endregion

		public DrasatixFamiliesTests()
		{
			PrepareApplicationDirectory();
			// The T12's channels: temperature and resistance of probe channel 1, keyed as the device
			// names them.
			FileSerializerBase.Serialize(new GenericChannels()
			{
				ChannelList =
				{
					new GenericChannel("Temperature CH 01", true, "ch1.temp?", Physics.UnitE.TemperatureInCelsius, true),
					new GenericChannel("Resistance CH 01", true, "ch1.ohms?", Physics.UnitE.DimensionlessInOhms),
				}
			}, GenericChannels.GetFilePath(InstrumentCommunications.KeyE.MBWT12mk2.ToString()));
		}

		/// <summary>
		/// A probe in the probe store, and a stored channel configuration of the scanner with this
		/// serial that puts it on channel 1 (index 0) and a probe not in the store on channel 2.
		/// </summary>
		private T12Probe StoreProbeOnChannel1(string serial)
		{
			T12Probe probe = new T12Probe() { Label = "Pt100 " + serial, R0 = 100.02, A = 3.9085e-3, B = -5.78e-7, C = -4.2e-12 };
			// The store lists the files in its folder and opens each as folder + "\\" + name: one path on
			// Windows, two here.
			string name = probe.Label + " " + probe.GUID + ".T12Probe";
			FileSerializerBase.SerializeObject(probe, Path.Combine(StaticHelper.T12ProbesPath, name));
			FileSerializerBase.SerializeObject(probe, StaticHelper.T12ProbesPath + "\\" + name);
			MT12ChannelConfiguration config = new MT12ChannelConfiguration();
			config.ProbeNames[0] = probe.Label + " " + probe.GUID;
			config.ProbeNames[1] = "Gone 123";
			StaticHelper.SaveT12ChannelConfiguration(config, serial);
			_storedFiles.AddRange(new[] { Path.Combine(StaticHelper.T12ProbesPath, name), StaticHelper.T12ProbesPath + "\\" + name, StaticHelper.FileNameChannels(serial) });
			return probe;
		}

		public void Dispose()
		{
			foreach (string file in _storedFiles)
			{
				File.Delete(file);
			}
			// The store's folders are beside the test host (the program's start folder).
			foreach (string dir in new[] { StaticHelper.T12ProbesBackupPath, StaticHelper.T12ProbesPath, StaticHelper.T12Path })
			{
				if (!Directory.EnumerateFileSystemEntries(dir).Any())
				{
					Directory.Delete(dir);
				}
			}
		}

		private static MMBWT12mk2Reader Connect(T12Device device, string serial, int readTimeoutInMs = 2000)
		{
			SerialCommunication ic = (SerialCommunication)InstrumentCommunications.GetSerialIC(InstrumentCommunications.KeyE.MBWT12mk2);
			ic.ReadTimeOut = readTimeoutInMs;
			MMBWT12mk2Reader reader = MMBWT12mk2Reader.CreateObject(new ConcreteCommunication(ic, device.ProgramEnd, "T12S", serial), new MVVM.Basic.MBasicInstrumentData(), false);
			Assert.NotNull(reader);
			return reader;
		}

		[Fact]
		public void T12_ReadsItsProbeChannels_WithTheConfiguredProbesCoefficients()
		{
			using (T12Device device = new T12Device())
			{
				T12Probe probe = StoreProbeOnChannel1("T12-0001");
				device.Ohms[1] = 109.73;
				MMBWT12mk2Reader reader = Connect(device, "T12-0001");
				try
				{
					// The reference resistors are read when connecting.
					Assert.Equal((60.0012, 139.9987), (reader.T12SettingsObj.RefOhmsLo, reader.T12SettingsObj.RefOhmsHi));

					double expected = CvdAboveZero(109.73, probe.R0, probe.A, probe.B);
					Assert.True(Until(reader, () => Math.Abs(reader.Data.GetValueInUnitSI("Temperature CH 01") - expected) < 1e-9, 15), "CH 01: " + reader.Data.GetValueInUnitSI("Temperature CH 01"));
					Assert.Equal(109.73, reader.Data.GetValueInUnitUser("Resistance CH 01"));
					Assert.Equal("0.0039085", device.Coefficients["CH1.LEGACY.CVD.A"]);
					Assert.Equal("-4.2E-12", device.Coefficients["CH1.LEGACY.CVD.C"]);
				}
				finally
				{
					reader.Stop();
				}
			}
		}

		[Fact]
		public void BoardWithSeveralChannels_IsAskedOncePerCycle()
		{
			// Beside the instrument's own channel, two channels of the board T12_7.
			FileSerializerBase.Serialize(new GenericChannels()
			{
				ChannelList =
				{
					new GenericChannel("Resistance CH 01", true, "ch1.ohms?", Physics.UnitE.DimensionlessInOhms),
					new GenericChannel("Board CH 01", true, "@EldeTra;T12_7@ch1.ohms?", Physics.UnitE.DimensionlessInOhms),
					new GenericChannel("Board CH 02", true, "@EldeTra;T12_7@ch2.ohms?", Physics.UnitE.DimensionlessInOhms),
				}
			}, GenericChannels.GetFilePath(InstrumentCommunications.KeyE.MBWT12mk2.ToString()));
			using (T12Device device = new T12Device())
			{
				device.Boards["T12_7"] = "Scanner";
				device.Ohms[2] = 110.5;
				MMBWT12mk2Reader reader = Connect(device, "T12-0005");
				try
				{
					Assert.True(Until(reader, () => reader.Data.GetValueInUnitUser("Board CH 02") == 110.5 && device.GetParams.Count(r => !r.StartsWith("@")) >= 3, 15), string.Join(" | ", device.GetParams));
				}
				finally
				{
					reader.Stop();
				}
				// Each cycle asks the instrument, then the board.
				int own = device.GetParams.Count(r => !r.StartsWith("@"));
				Assert.InRange(device.GetParams.Count(r => r.StartsWith("@EldeTra;T12_7@|Q|GetParams(ch1.ohms,ch2.ohms)")), own - 1, own);
			}
		}

		[Fact]
		public void BoardNotAnsweringItsLabel_IsListedByItsId_AndTheOtherBoardsStill()
		{
			using (T12Device device = new T12Device())
			{
				device.Boards["T12_3"] = null;
				device.Boards["T12_4"] = "Outlet";
				MMBWT12mk2Reader reader = Connect(device, "T12-0006", 300);
				try
				{
					var boards = (TelegramCommunication.Instruments)typeof(MVVM.Instruments.DRASATIX.PF20.MMBWPF20Reader).GetField("_connectedInstruments", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(reader);
					Assert.Equal(new[] { "T12_3 T12_3", "T12_4 Outlet" }, boards.Select(b => b.Destination + " " + b.BoardLabel).OrderBy(b => b));
				}
				finally
				{
					reader.Stop();
				}
			}
		}

		[Fact]
		public void BoardWhoseIdIsInAnotherBoardsId_IsAskedForItsOwnChannelsOnly_BesideAChannelWithoutCode()
		{
			FileSerializerBase.Serialize(new GenericChannels()
			{
				ChannelList =
				{
					new GenericChannel("Resistance CH 01", true, "ch1.ohms?", Physics.UnitE.DimensionlessInOhms),
					new GenericChannel("Board 1 CH 01", true, "@EldeTra;T12_1@ch1.ohms?", Physics.UnitE.DimensionlessInOhms),
					new GenericChannel("Board 11 CH 02", true, "@EldeTra;T12_11@ch2.ohms?", Physics.UnitE.DimensionlessInOhms),
					new GenericChannel("No code", true, null, Physics.UnitE.DimensionlessInOhms),
				}
			}, GenericChannels.GetFilePath(InstrumentCommunications.KeyE.MBWT12mk2.ToString()));
			using (T12Device device = new T12Device())
			{
				MMBWT12mk2Reader reader = Connect(device, "T12-0007");
				try
				{
					Assert.True(Until(reader, () => device.GetParams.Contains("@EldeTra;T12_1@|Q|GetParams(ch1.ohms)") && device.GetParams.Contains("@EldeTra;T12_11@|Q|GetParams(ch2.ohms)"), 15), string.Join(" | ", device.GetParams));
					Assert.DoesNotContain(device.GetParams, r => r.Contains("ch1.ohms,ch2.ohms"));
				}
				finally
				{
					reader.Stop();
				}
			}
		}

		[Fact]
		public void CvdProbe_ConvertsResistanceToTemperature_ByCallendarVanDusen()
		{
			T12Channel channel = new T12Channel() { Probe = new T12Probe() { R0 = 100.02, A = 3.9085e-3, B = -5.78e-7, C = -4.2e-12 } };
			foreach (double t in new[] { -195.0, -40.0, 0.0, 25.0, 419.527, 660.323 })
			{
				channel.Ohms = CvdResistance(t, 100.02, 3.9085e-3, -5.78e-7, -4.2e-12);
				Assert.Equal(t, channel.Temperature, 6);
			}

			// The -999 marker of a failed reading is passed on, not converted.
			channel.Ohms = -999;
			Assert.Equal(-999, channel.Temperature);
		}

		[Fact]
		public void Its90Probe_ConvertsResistanceToTemperature_ByTheReferenceFunctionAndDeviation()
		{
			// An SPRT with R(TPW) 25.5 Ω: range 4 deviation below the triple point of water, the a, b, c
			// deviation above it; sub-range 5 (Hg to Ga) with a5, b5 on both sides.
			T12Probe probe = new T12Probe() { TemperatureCalculationMode = CalculationMode.ITS90, RTPW = 25.5, A4 = -1.1e-4, B4 = 1.3e-5, Ax = -1.2e-4, Bx = -1.5e-5, Cx = 2.0e-6 };
			T12Channel channel = new T12Channel() { Probe = probe };
			foreach (double t in new[] { -189.3442, -38.8344, 0.01, 29.7646, 156.5985, 419.527, 660.323 })
			{
				channel.Ohms = Its90Resistance(t, 25.5, w => w < 1 ? -1.1e-4 * (w - 1) + 1.3e-5 * (w - 1) * Math.Log(w) : -1.2e-4 * (w - 1) - 1.5e-5 * Math.Pow(w - 1, 2) + 2.0e-6 * Math.Pow(w - 1, 3));
				// The inverse reference functions agree with the reference functions to 0.13 mK.
				Assert.True(Math.Abs(channel.Temperature - t) < 2e-4, $"{t} °C: {channel.Temperature}");
			}

			probe.TemperatureCalculationMode = CalculationMode.ITS90SubRange5;
			probe.A5 = 2.1e-5;
			probe.B5 = -3.4e-6;
			foreach (double t in new[] { -38.8344, 0.01, 29.7646 })
			{
				channel.Ohms = Its90Resistance(t, 25.5, w => 2.1e-5 * (w - 1) - 3.4e-6 * (w - 1) * (w - 1));
				Assert.True(Math.Abs(channel.Temperature - t) < 2e-4, $"{t} °C: {channel.Temperature}");
			}
		}

		[Fact]
		public void ChannelConfiguration_PutsStoredProbesOnTheirChannels_AndAProbeEditedInTheEditorIsWrittenAndSaved()
		{
			using (T12Device device = new T12Device())
			{
				T12Probe stored = StoreProbeOnChannel1("T12-0002");
				device.Ohms[1] = 109.73;
				MMBWT12mk2Reader reader = Connect(device, "T12-0002");
				try
				{
					// The probe stored as "Label GUID" sits on channel 1; a name not in the store leaves
					// channel 2 with a new probe.
					T12Probe probe = reader.ChannelsForDisplay[0].Probe;
					Assert.Equal(stored.GUID, probe.GUID);
					Assert.Equal(stored.A, probe.A);
					Assert.Equal("new Probe", reader.ChannelsForDisplay[1].Probe.Label);
					// A temperature by the stored coefficients comes after a cycle that described the channels.
					double before = CvdAboveZero(109.73, 100.02, stored.A, stored.B);
					Assert.True(Until(reader, () => Math.Abs(reader.Data.GetValueInUnitSI("Temperature CH 01") - before) < 1e-9, 15));

					// The editor reports an edit of a probe picked from its list for each channel with that
					// probe, and saves the probe and the channel configuration, every channel's probe name at its
					// channel's index.
					reader.ChannelsForDisplay[2].Probe = probe;
					List<int> reported = new List<int>();
					VMT12ChannelConfiguration config = new VMT12ChannelConfiguration(reader, reader, (nr, p) => reported.Add(nr));
					config.SelectedProbe = config.Probes.Single(p => p.GUID == stored.GUID);
					config.SelectedProbe.R0 = 99.98;
					Assert.Equal(new[] { 1, 3 }, reported.Distinct().OrderBy(nr => nr));
					Assert.Equal(99.98, StaticHelper.LoadT12Probe(Path.Combine(StaticHelper.T12ProbesPath, stored.Label + " " + stored.GUID + ".T12Probe")).R0);
					string name = stored.Label + " " + stored.GUID;
					Assert.Equal(new[] { name, "Gone 123", name }, StaticHelper.LoadT12ChannelConfiguration("T12-0002").ProbeNames.Take(3));

					// The reader sees the probe changed and writes its coefficients again.
					double expected = CvdAboveZero(109.73, 99.98, stored.A, stored.B);
					Assert.True(Until(reader, () => Math.Abs(reader.Data.GetValueInUnitSI("Temperature CH 01") - expected) < 1e-9, 15), "CH 01: " + reader.Data.GetValueInUnitSI("Temperature CH 01"));
					Assert.Equal("99.98", device.Coefficients["CH1.LEGACY.CVD.R0"]);
				}
				finally
				{
					reader.Stop();
				}
			}
		}

		[Fact]
		public void ProbeInTheOldFormat_IsConvertedWhenLoaded_AndTheOldFileKeptAside()
		{
			string dir = Path.Combine(Path.GetTempPath(), "eldetra-probes-" + Guid.NewGuid().ToString("N").Substring(0, 8));
			string file = Path.Combine(dir, "SPRT 7 abc.T12Probe");
			var old = new MVVM.Instruments.DRASATIX.T12.T12ProbeOldFormat() { Label = "SPRT 7", GUID = "abc", RTPW = 25.5, A4 = -1.1e-4, B4 = 1.3e-5, A7 = -1.2e-4, B7 = -1.5e-5, C7 = 2.0e-6, TemperatureCalculationMode = MVVM.Instruments.DRASATIX.T12.CalculationMode.ITS90 };
			FileSerializerBase.SerializeObject(old, file);
			try
			{
				T12Probe probe = StaticHelper.LoadT12Probe(file);

				Assert.NotNull(probe);
				Assert.Equal(("SPRT 7", "abc", CalculationMode.ITS90), (probe.Label, probe.GUID, probe.TemperatureCalculationMode));
				Assert.Equal(new[] { 25.5, -1.1e-4, 1.3e-5, -1.2e-4, -1.5e-5, 2.0e-6 }, new[] { probe.RTPW, probe.A4, probe.B4, probe.Ax, probe.Bx, probe.Cx });
				// The old file is kept aside, the probe is stored again in the new format.
				Assert.True(File.Exists(Path.Combine(dir, "OldFormat", "SPRT 7 abc.T12Probe.V00")));
				Assert.IsType<T12Probe>(FileSerializerBase.DeserializeObject(file));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void Parameter_WithoutAnswerIsNull_AndAnErrorAnswerIsNoSuccess()
		{
			using (T12Device device = new T12Device())
			{
				MMBWT12mk2Reader reader = Connect(device, "T12-0003", 300);
				try
				{
					Assert.Null(reader.ReadParameter("silent?", "test"));
					Assert.False(reader.WriteParameter("silent", "test"));
					Assert.False(reader.WriteParameter("bogus=1", "test"));
					Assert.True(reader.WriteParameter("rrl=60.5", "test"));
					Assert.Equal("60.0012", reader.ReadParameter("rrl?", "test"));
				}
				finally
				{
					reader.Stop();
				}
			}
		}

		[Fact]
		public void SmartDevices_ReadAll_GetsTheProbesOfTheBoardsTheReaderFound_OverTelegrams()
		{
			using (T12Device device = new T12Device())
			{
				device.Boards["T12_7"] = "Scanner";
				device.SmartProbes["ui1"] = new Dictionary<string, string> { { "model", "Pt100s" }, { "serialnumber", "SP-11" }, { "customfield1", "L-7" } };
				device.SmartProbes["ui2"] = new Dictionary<string, string> { { "model", "Pt100s" }, { "serialnumber", "SP-12" } };
				device.SmartProbes["ui3"] = new Dictionary<string, string> { { "model", "Pt100s" }, { "serialnumber", "SP-13" } };
				device.PortWithoutParameterList = "ui3";
				MMBWT12mk2Reader reader = Connect(device, "T12-0004");
				try
				{
					// As the reader's smart-device window sets it up.
					MSmartDevices smartDevices = new MSmartDevices();
					smartDevices.SetCommunication(reader.Comm);
					smartDevices.SetSource(DRASATIX.WPF.Tools.Environment.Helper.GetUniqueGeckoName());
					smartDevices.SetDestinations((TelegramCommunication.Instruments)typeof(MVVM.Instruments.DRASATIX.PF20.MMBWPF20Reader).GetField("_connectedInstruments", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(reader));
					TelegramCommunication.ProgressMessages messages = new TelegramCommunication.ProgressMessages();

					Assert.True(smartDevices.ReadAll(messages, false));
					TelegramCommunication.Instrument board = smartDevices.Instruments.Single();
					Assert.Equal(("T12_7", "Scanner"), (board.Destination, board.BoardLabel));
					Assert.Equal(new[] { "ui1 SP-11", "ui2 SP-12", "ui3 SP-13" }, board.SmartDevices.Select(d => d.Port + " " + d.Serial));
					Assert.Equal("L-7", board.SmartDevices[0].Parameters.Single(p => p.Name == "customfield1").Value);
					Assert.Equal(2, board.SmartDevices[1].Parameters.Count);
					// A probe whose info comes without a parameter list has none, read together or alone.
					Assert.Empty(board.SmartDevices[2].Parameters);
					Assert.True(smartDevices.Read("T12_7", "Scanner", "ui3", messages, true, false));
					Assert.Equal("Pt100s", smartDevices.GetArchitectures("T12_7").Single().Model);
				}
				finally
				{
					reader.Stop();
				}
			}
		}

		[Fact]
		public void ProbeSynchronization_RemovesAProbeDeletedOnTheServer_AndAnUnreachableServerFails()
		{
			string root = Path.Combine(Path.GetTempPath(), "eldetra-sync-" + Guid.NewGuid().ToString("N").Substring(0, 8));
			string local = Path.Combine(root, "local");
			string server = Path.Combine(root, "server");
			T12Probe probe = new T12Probe() { Label = "Pt100 gone" };
			string name = probe.Label + " " + probe.GUID + ".T12Probe";
			FileSerializerBase.SerializeObject(probe, Path.Combine(local, name));
			// The server's Delete folder holds the mark of a probe deleted elsewhere.
			FileSerializerBase.SerializeObject(probe, Path.Combine(Path.Combine(server, @"Delete\"), name));
			try
			{
				Assert.True(FileHandlingT12Probe.Synchronize(local, server));
				Assert.False(File.Exists(Path.Combine(local, name)));
				Assert.False(File.Exists(Path.Combine(server, name)));

				// A server folder that can't be made (below a file) is a failed run.
				File.WriteAllText(Path.Combine(root, "file"), "");
				Assert.False(FileHandlingT12Probe.Synchronize(local, Path.Combine(root, "file", "server")));
			}
			finally
			{
				Directory.Delete(root, true);
			}
		}

		[Fact]
		public void X73_CoefficientRead_ANonNumericReplyLeavesThePortFree()
		{
			using (X73Device device = new X73Device())
			{
				var reader = MVVM.Instruments.DRASATIX.x73.MX73Reader.CreateObject(new ConcreteCommunication(InstrumentCommunications.GetSerialIC(InstrumentCommunications.KeyE.DRASATIX473), device.ProgramEnd, "473", "473-0001", ""), new MVVM.Basic.MBasicInstrumentData(), false);
				try
				{
					// The coefficient dialog's Read (the dialog itself is WPF), on a thread of its own
					// as the window's.
					MethodInfo read = typeof(MVVM.Instruments.DRASATIX.x73.MX73Reader).GetMethod("ReadFromInstrumentMirrorPt100", BindingFlags.NonPublic | BindingFlags.Instance);
					Exception thrown = null;
					System.Threading.Thread window = new System.Threading.Thread(() =>
					{
						try { read.Invoke(reader, null); }
						catch (TargetInvocationException ex) { thrown = ex.InnerException; }
					});
					window.Start();
					window.Join();

					Assert.IsType<FormatException>(thrown);
					Assert.True(reader.SerialPort.TryLock("test", 1000));
					reader.SerialPort.Unlock("test");
				}
				finally
				{
					reader.Stop();
				}
			}
		}
	}
}
