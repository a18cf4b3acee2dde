/*
 * Exercises the shared tool library: unit conversion, language lookup, observable properties,
 * command-tree editing, XML serialisation, file sync, a lockable serial port and JSON telegram
 * exchange over TCP. Serial tests open the program end of a pseudo-terminal pair whose other end
 * is served by SerialDevice, which answers simple text requests. PtyShim installs a process-wide
 * seccomp filter whose listener thread makes the modem-line ioctls on such a pty succeed. TCP
 * tests start a TelegramDevice on loopback that decodes each JSON line and answers from its own
 * parameter table or byte array. Every test that writes files gets a fresh directory from
 * NewTempDir, so no disk state is shared between tests.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Communication;
using DRASATIX.WPF.Tools.Communication.Network;
using DRASATIX.WPF.Tools.File;
using DRASATIX.WPF.Tools.Language;
using DRASATIX.WPF.Tools.UserControls.MiniTerm;
using Newtonsoft.Json;
using TelegramLib;
using Xunit;
using static DRASATIX.WPF.Tools.Physics.Physics;

namespace EldeTra.Tests
{
	public class DrasatixWpfToolsTests
	{
		#region Physics

		/// <summary>
		/// Each row converts from the first unit to the second and compares with the last value: 90
		/// l/h is 1.5 l/min, and 0.5 percent is 0.005, which is 5000 ppm.
		/// </summary>
		[Theory]
		[InlineData(UnitE.TemperatureInFahrenheit, 212.0, UnitE.TemperatureInKelvin, 373.15)]
		[InlineData(UnitE.PressureInBar, 1.013, UnitE.PressureInHectoPascal, 1013.0)]
		[InlineData(UnitE.FlowInLitersPerHour, 90.0, UnitE.FlowInLitersPerMinute, 1.5)]
		[InlineData(UnitE.AbsHumidityInGrammPerLiter, 0.02, UnitE.AbsHumidityInMilliGrammPerMeters3, 20000.0)]
		[InlineData(UnitE.DimensionlessInPercent, 0.5, UnitE.DimensionlessInPPM, 5000.0)]
		[InlineData(UnitE.PowerInWatts, 1.5, UnitE.PowerInMilliWatts, 1500.0)]
		public void UnitMan_ConvertsThroughTheSIUnitOfTheCategory(UnitE from, double value, UnitE to, double expected)
		{
			// The precision argument compares to six decimal places, so rounding in a chain such
			// as 212 °F to 373.15 K does not fail the test.
			Assert.Equal(expected, UnitMan.Instance.FromTo(from, to, value), 6);
		}

		[Fact]
		public void UnitMan_PlaceholderValuesAndUnknownUnit_GiveTheErrorValue_AndForeignUnitsFallBackToSI()
		{
			// double.MinValue counts as a placeholder, so no conversion runs and the error value
			// -999 comes back; an Unknown target unit gives the same value.
			Assert.Equal(-999, UnitMan.Instance.ToSI(double.MinValue, UnitE.PressureInBar));
			Assert.Equal(-999, UnitMan.Instance.FromSI(20, UnitE.Unknown));
			// A pressure unit asked for in the temperature category is rejected, and the
			// category's fallback, degrees Celsius, is returned.
			Assert.Equal(UnitE.TemperatureInCelsius, UnitMan.Instance.Validate(UnitE.PressureInBar, CategoryE.Temperature));
			Assert.Equal(CategoryE.Voltage, UnitMan.Instance.GetCategory(UnitE.VoltageInMilliVolts));
		}

		#endregion

		#region Language

		[Fact]
		public void Language_PushesTheTranslationOfTheKeyToRegisteredTexts_AndMarksMissingKeys()
		{
			// The language is written to disk and read back, so the lookup below runs on a
			// deserialised copy.
			string dir = NewTempDir();
			string file = Path.Combine(dir, "German.lng");
			FileSerializerBase.Serialize(new DRASATIX.WPF.Tools.Language.Language("German", new ObservableCollection<Translation>
			{
				new Translation("Main/Title", "Hauptfenster"),
				new Translation("Save", "Speichern")
			}), file);
			DRASATIX.WPF.Tools.Language.Language german = FileSerializerBase.Deserialize<DRASATIX.WPF.Tools.Language.Language>(file);

			// A Property pairs a translation key with the text used when the language has no entry
			// for that key.
			Property title = new Property("Main/Title", "Main window");
			Property close = new Property("Close", "Close");
			ObservableProperty<string> shownTitle = new ObservableProperty<string>() { Content = "" };
			ObservableProperty<string> shownClose = new ObservableProperty<string>() { Content = "" };
			title.Register(shownTitle);
			close.Register(shownClose);

			// LanguageHasChanged looks the key up in the given language and writes the result into
			// every observable registered on the property.
			title.LanguageHasChanged(german);
			close.LanguageHasChanged(german);

			Assert.Equal("Hauptfenster", shownTitle.Content);
			// "Close" has no translation in the file, so the default text is shown with the "[*]"
			// marker.
			Assert.Equal("[*]Close", shownClose.Content);
		}

		#endregion

		#region Properties and command tree

		[Fact]
		public void ObservableProperty_TextValue_IsParsedIntoAnEnumContent_AndTakenByANewTextProperty()
		{
			ObservableProperty<CategoryE> category = new ObservableProperty<CategoryE>("Category", CategoryE.Temperature);
			LngTxtProperty label = new LngTxtProperty();

			// Assigning the text Value parses it into the enum, so "Pressure" becomes
			// CategoryE.Pressure in Content.
			category.Value = "Pressure";
			label.Value = "Gain";

			Assert.Equal(CategoryE.Pressure, category.Content);
			Assert.Equal("Gain", label.Content);
		}

		[Fact]
		public void CommandTree_CopyOfANewNode_IsEditedAndTakenOver_WithoutADescription()
		{
			VmCommand node = new VmCommand(new MCommand());

			// The copy is edited, and Modify takes its values over, so the node itself is only
			// changed when the edit is accepted.
			VmCommand copy = node.Copy();
			copy.Model.Name = "Reset";
			copy.Model.Description = null;
			node.Modify(copy);

			Assert.Equal("Reset", node.Model.Name);
			// A null description is taken over as null rather than being kept from the original.
			Assert.Null(node.Model.Description);
		}

		[Fact]
		public void MiniTerm_UnreadableCommandFile_GivesAnEmptyTree_ThatIsSavedToTheSamePath()
		{
			string file = Path.Combine(NewTempDir(), "MiniTerm.xml");
			// The XML is cut off after the opening tags, so reading it cannot succeed.
			File.WriteAllText(file, "<MMiniTerm><Groups>");

			// Instead of throwing, Deserialize returns an empty tree that still knows the path it
			// was asked to read.
			MMiniTerm commands = MMiniTerm.Deserialize(file);
			MMiniTerm.Serialize(commands, file);

			// After saving, the file reads back without error and keeps the same FilePath.
			Assert.Equal(file, MMiniTerm.Deserialize(file).FilePath);
		}

		[Fact]
		public void FileSerializer_DamagedFile_GivesTheDefault_AndCanBeWrittenOver()
		{
			string file = Path.Combine(NewTempDir(), "Values.xml");
			File.WriteAllText(file, "<ArrayOfString><string>");

			// The truncated list gives the type's default, an empty list, and the damaged file is
			// then overwritten.
			Assert.Empty(FileSerializerBase.Deserialize<List<string>>(file));
			FileSerializerBase.Serialize(new List<string> { "a" }, file);

			Assert.Equal(new[] { "a" }, FileSerializerBase.Deserialize<List<string>>(file));
		}

		#endregion

		#region File sync

		[Fact]
		public void FileSync_ForceUpdate_BacksUpAChangedWorkingFileOnce_AndTakesTheSharedCopy()
		{
			// Three separate directories: the shared copy, the working copy and the backups.
			string shared = NewTempDir(), working = NewTempDir(), backup = NewTempDir();
			File.WriteAllText(Path.Combine(shared, "plan.xml"), "shared");
			File.WriteAllText(Path.Combine(working, "plan.xml"), "mine");
			File.WriteAllText(Path.Combine(backup, "plan.xml"), "mine");

			// Same content as the plain backup: nothing new is backed up.
			Assert.Equal(FileSync.ErrorE.Success, FileSync.ForceUpdate("plan.xml", shared, working, backup));
			Assert.Equal("shared", File.ReadAllText(Path.Combine(working, "plan.xml")));
			// Only the plain backup is present, so no time-stamped copy was made for unchanged
			// content.
			Assert.Single(Directory.GetFiles(backup));

			// Changed content: the plain backup takes it and a time-stamped copy keeps it.
			File.WriteAllText(Path.Combine(working, "plan.xml"), "edited");
			Assert.Equal(FileSync.ErrorE.Success, FileSync.ForceUpdate("plan.xml", shared, working, backup));
			Assert.Equal("shared", File.ReadAllText(Path.Combine(working, "plan.xml")));
			Assert.Equal("edited", File.ReadAllText(Path.Combine(backup, "plan.xml")));
			// The backup directory now holds two files, the plain backup and a time-stamped copy,
			// both with the edited text.
			Assert.Equal(new[] { "edited", "edited" }, Directory.GetFiles(backup).Select(File.ReadAllText).ToArray());
			// The shared directory has no other.xml, so the update stops with
			// InvalidSharedFilePath.
			Assert.Equal(FileSync.ErrorE.InvalidSharedFilePath, FileSync.ForceUpdate("other.xml", shared, working, backup));
		}

		#endregion

		#region Serial

		/// <summary>
		/// Stand-in instrument on the far end of a socat pty pair: answers "sn?" with its serial
		/// number, "add=a,b" with the sum, "echo=x" with x; "mute?" gets no answer.
		/// </summary>
		private sealed class SerialDevice : PtyDevice
		{
			/// <summary>
			/// The device end runs at 9600 baud, matching the program end opened in OpenProgramEnd.
			/// </summary>
			public SerialDevice() : base("dev", 9600)
			{
			}

			protected override void Serve()
			{
				// ReadTo returns the text before "\r\n" and consumes the terminator, so request
				// holds only the command.
				string request = Port.ReadTo("\r\n");
				string answer = null;
				if (request == "sn?")
					answer = "12-3456";
				else if (request.StartsWith("add="))
					answer = request.Substring(4).Split(',').Select(int.Parse).Sum().ToString();
				else if (request.StartsWith("echo="))
					answer = request.Substring(5);
				// A request with no answer, such as "mute?", writes nothing, so the program end
				// waits until its read times out.
				if (answer != null)
					Port.Write(answer + "\r\n");
			}
		}

		/// <summary>
		/// Mono's SerialPort sets DTR/RTS through the modem-line ioctls, which a pty refuses, so it
		/// cannot open one. This seccomp filter hands those ioctls (TIOCMGET..TIOCMSET) to a thread
		/// of this test process, which answers them with success; everything else is untouched.
		/// Mono makes them right after setting a port's framing. A pty keeps 8 data bits without
		/// parity whatever is asked, and the C library takes a framing that did not take for an
		/// error unless another setting changed with it; so the thread also sets input parity
		/// checking (of no effect on a pty) on the port, which the next framing Mono sets clears:
		/// a port reopened with 7 data bits and even parity (Shinko FCR) opens.
		/// </summary>
		internal static class PtyShim
		{
			/// <summary>
			/// Laid out like a classic BPF instruction: opcode, jump-if-true offset, jump-if-false
			/// offset and constant.
			/// </summary>
			[StructLayout(LayoutKind.Sequential)]
			private struct SockFilter { public ushort Code; public byte Jt; public byte Jf; public uint K; }

			/// <summary>
			/// Length and pointer of the filter program passed to the seccomp call.
			/// </summary>
			[StructLayout(LayoutKind.Sequential)]
			private struct SockFprog { public ushort Len; public IntPtr Filter; }

			/// <summary>
			/// Size = 80 pads the struct to the size the kernel writes on receive; Fd sits where
			/// the first syscall argument, the ioctl's descriptor, is stored.
			/// </summary>
			[StructLayout(LayoutKind.Sequential, Size = 80)]
			private struct Notification { public ulong Id; public uint Tid; public uint Flags; public int Nr; public uint Arch; public ulong Ip; public ulong Fd; }

			/// <summary>
			/// With Val and Error left at zero, the intercepted call returns 0 to its caller
			/// without running in the kernel.
			/// </summary>
			[StructLayout(LayoutKind.Sequential)]
			private struct Response { public ulong Id; public long Val; public int Error; public uint Flags; }

			[DllImport("libc", SetLastError = true)]
			private static extern int prctl(int option, ulong arg2, ulong arg3, ulong arg4, ulong arg5);

			[DllImport("libc", SetLastError = true)]
			private static extern int syscall(long number, uint operation, uint flags, ref SockFprog prog);

			[DllImport("libc", SetLastError = true)]
			private static extern int ioctl(int fd, ulong request, ref Notification notification);

			[DllImport("libc", SetLastError = true)]
			private static extern int ioctl(int fd, ulong request, ref Response response);

			[DllImport("libc", SetLastError = true)]
			private static extern int ioctl(int fd, ulong request, byte[] termios);

			/// <summary>
			/// Installing a second filter would start a second answering thread, so this flag is
			/// set and tested under the lock.
			/// </summary>
			private static bool _installed;

			public static void Install()
			{
				// The lock makes concurrent test classes install the filter once.
				lock (typeof(PtyShim))
				{
					if (_installed)
						return;
					// Every architecture other than Arm64 takes the second set of numbers for the
					// architecture check, the ioctl number and the seccomp call.
					bool arm64 = RuntimeInformation.ProcessArchitecture == Architecture.Arm64;
					uint auditArch = arm64 ? 0xC00000B7u : 0xC000003Eu;
					uint ioctlNr = arm64 ? 29u : 16u;
					// Jumps count from the next instruction: a wrong architecture or syscall jumps
					// to the final allow; a request below 0x5415 jumps from index 5 to allow; one
					// above 0x5418 jumps from index 6 to allow; so only requests 0x5415 to 0x5418
					// reach the notify return.
					SockFilter[] filter =
					{
						new SockFilter { Code = 0x20, K = 4 },                       // load arch
						new SockFilter { Code = 0x15, Jf = 6, K = auditArch },
						new SockFilter { Code = 0x20, K = 0 },                       // load syscall number
						new SockFilter { Code = 0x15, Jf = 4, K = ioctlNr },
						new SockFilter { Code = 0x20, K = 24 },                      // load ioctl request
						new SockFilter { Code = 0x35, Jf = 2, K = 0x5415 },          // >= TIOCMGET
						new SockFilter { Code = 0x25, Jt = 1, K = 0x5418 },          // > TIOCMSET
						new SockFilter { Code = 0x06, K = 0x7fc00000u },             // to the listener
						new SockFilter { Code = 0x06, K = 0x7fff0000u }              // allow
					};
					// The array is pinned so the GC cannot move it while the kernel reads it
					// through the pointer; the kernel copies the program, so the handle can be
					// freed after the call.
					GCHandle handle = GCHandle.Alloc(filter, GCHandleType.Pinned);
					SockFprog prog = new SockFprog { Len = (ushort)filter.Length, Filter = handle.AddrOfPinnedObject() };
					// Setting no_new_privs lets an unprivileged process install a seccomp filter.
					Assert.Equal(0, prctl(38 /* PR_SET_NO_NEW_PRIVS */, 1, 0, 0, 0));
					// Thread synchronisation applies the filter to every existing thread, and new
					// threads inherit it; the listener descriptor it returns receives the
					// intercepted calls.
					int listener = syscall(arm64 ? 277 : 317 /* seccomp */, 1 /* SET_MODE_FILTER */, 1 | 8 | 16 /* TSYNC, NEW_LISTENER, TSYNC_ESRCH */, ref prog);
					Assert.True(listener >= 0);
					handle.Free();
					// The answering thread runs under the filter too, but its own TCGETS, TCSETS
					// and listener ioctls lie outside the filtered range, so it never waits on
					// itself.
					new Thread(() => Answer(listener)) { IsBackground = true }.Start();
					_installed = true;
				}
			}

			private static void Answer(int listener)
			{
				// 36 bytes hold the Linux struct termios; byte 0 is the low byte of the input
				// flags.
				byte[] termios = new byte[36];
				while (true)
				{
					Notification notification = new Notification();
					// Receiving blocks until an intercepted call arrives; a failed receive is
					// simply retried.
					if (ioctl(listener, 0xC0502100 /* SECCOMP_IOCTL_NOTIF_RECV */, ref notification) != 0)
						continue;
					// Child processes inherit the filter; their descriptors are not this process's.
					int fd = (int)notification.Fd;
					// /proc/self/task holds only this process's threads, so a child's call is
					// answered without touching a descriptor number that means something else
					// here.
					if (Directory.Exists("/proc/self/task/" + notification.Tid) && ioctl(fd, 0x5401 /* TCGETS */, termios) == 0)
					{
						termios[0] |= 0x10; // INPCK
						ioctl(fd, 0x5402 /* TCSETS */, termios);
					}
					// The reply carries the notification's id so the kernel resumes the right
					// call.
					Response response = new Response { Id = notification.Id };
					ioctl(listener, 0xC0182101 /* SECCOMP_IOCTL_NOTIF_SEND */, ref response);
				}
			}
		}

		private static LockableSerialPort OpenProgramEnd(SerialDevice device)
		{
			// The port is opened under the owner name "test", and the same name is passed to
			// Dispose.
			LockableSerialPort port = new LockableSerialPort(device.ProgramEnd, 9600, 300, 300);
			Assert.True(port.Open("test"));
			return port;
		}

		[Fact]
		public void LockableSerialPort_WriteAndRead_GetsTheDevicesAnswer_AndKeepsConcurrentExchangesApart()
		{
			using (SerialDevice device = new SerialDevice())
			{
				LockableSerialPort port = OpenProgramEnd(device);
				try
				{
					// The send and answer terminators are both CR LF; by default the returned
					// answer has its terminator removed.
					Assert.Equal("12-3456", port.WriteAndRead("sn?", "\r\n", "\r\n"));
					// The final false keeps the terminator, so the sum comes back as "7\r\n".
					Assert.Equal("7\r\n", port.WriteAndRead("add=3,4", "\r\n", "\r\n", 0, 1000, LockableSerialPort.ExceptionHandlingE.ThrowException, false));

					string[] answers = new string[2];
					// Two threads each make ten echo exchanges; if a write and its read were not
					// kept together, a thread could read the other's echo and record a mismatch.
					Parallel.For(0, 2, t =>
					{
						for (int i = 0; i < 10; i++)
						{
							string text = $"t{t}n{i}";
							if (port.WriteAndRead("echo=" + text, "\r\n", "\r\n") != text)
								answers[t] = "mixed up at " + text;
						}
					});
					// Both entries still null means every echo matched its own request.
					Assert.Equal(new string[2], answers);

					Assert.True(port.Lock("owner"));
					// While "owner" holds the lock, a TryLock from another thread gives up after
					// 200 ms.
					bool otherGotIt = OnOtherThread(() => port.TryLock("other", 200));
					port.Unlock("owner");
					// The second thread unlocks again so the port is free when it is disposed.
					bool otherGotItLater = OnOtherThread(() => { bool l = port.TryLock("other", 200); port.Unlock("other"); return l; });
					Assert.False(otherGotIt);
					Assert.True(otherGotItLater);
				}
				finally
				{
					port.Dispose("test");
				}
			}
		}

		/// <summary>
		/// Runs the call on a thread of its own: a task awaited with .Result may run inline on the
		/// waiting (pool) thread, which already holds the port's lock.
		/// </summary>
		private static bool OnOtherThread(Func<bool> call)
		{
			bool result = false;
			// The lambda writes the captured local, and Join makes that write visible before it is
			// returned.
			Thread thread = new Thread(() => result = call());
			thread.Start();
			thread.Join();
			return result;
		}

		/// <summary>
		/// Each handling mode returns its own value when the device stays silent: null, an empty
		/// string, or "-999.999".
		/// </summary>
		[Theory]
		[InlineData(LockableSerialPort.ExceptionHandlingE.ReturnNullString, null)]
		[InlineData(LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty, "")]
		[InlineData(LockableSerialPort.ExceptionHandlingE.ReturnNegativeDouble, "-999.999")]
		public void LockableSerialPort_NoAnswer_TakesTheExceptionHandlingPath_AndTheNextExchangeWorks(LockableSerialPort.ExceptionHandlingE handling, string expected)
		{
			using (SerialDevice device = new SerialDevice())
			{
				LockableSerialPort port = OpenProgramEnd(device);
				try
				{
					Stopwatch watch = Stopwatch.StartNew();
					Assert.Equal(expected, port.WriteAndRead("mute?", "\r\n", "\r\n", 1, 10, handling));
					// Two reads of 300 ms. No upper bound: Mono restarts a serial read's wait when a
					// garbage collection interrupts it, so under load a read lasts seconds.
					Assert.True(watch.ElapsedMilliseconds >= 500, watch.ElapsedMilliseconds + " ms");
					// With the default handling the same silence raises TimeoutException to the
					// caller.
					Assert.Throws<TimeoutException>(() => port.WriteAndRead("mute?", "\r\n", "\r\n"));
					// A normal exchange after the timeouts proves no stale state is left on the
					// port.
					Assert.Equal("12-3456", port.WriteAndRead("sn?", "\r\n", "\r\n"));
				}
				finally
				{
					port.Dispose("test");
				}
			}
		}

		#endregion

		#region Telegrams over TCP

		/// <summary>
		/// Stand-in instrument on loopback: reads one telegram per line, answers GetParams and
		/// SetParams from its own parameter table (an unknown code gives an error telegram), a file
		/// size request and block reads (hex content with its MD5) from StoredFile, an initialise
		/// request with a stream-mode progress (0.5 s) and, within that wait, a progress line and the
		/// result sent together and, while Mute is set, answers nothing. Empty lines are skipped (Tcp
		/// ends a telegram with its own "\r\n" and the configured request termination).
		/// </summary>
		private sealed class TelegramDevice : IDisposable
		{
			/// <summary>
			/// Port 0 lets the OS choose a free port, which Port reads back after Start.
			/// </summary>
			private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
			private readonly Dictionary<string, string> _params = new Dictionary<string, string> { { "sn", "4711" }, { "ch1.label", "Inlet" } };

			/// <summary>
			/// Set from the test thread after the serving thread has started, so it is volatile.
			/// </summary>
			public volatile bool Mute;

			public byte[] StoredFile = new byte[0];

			public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

			public TelegramDevice()
			{
				// The listener starts before the thread, so a client connecting at once is queued
				// rather than refused.
				_listener.Start();
				new Thread(Serve) { IsBackground = true }.Start();
			}

			private void Serve()
			{
				try
				{
					// Only one client is accepted; when it disconnects, ReadLine returns null and
					// the thread ends.
					using (System.Net.Sockets.TcpClient client = _listener.AcceptTcpClient())
					using (StreamReader reader = new StreamReader(client.GetStream()))
					using (StreamWriter writer = new StreamWriter(client.GetStream()) { NewLine = "\r\n", AutoFlush = true })
					{
						string line;
						while ((line = reader.ReadLine()) != null)
						{
							if (Mute || line.Length == 0)
								continue;
							Telegram request = JsonConvert.DeserializeObject<Telegram>(line);
							// The reply swaps source and destination and copies the key and
							// reference, so the client can match it to its request.
							Func<MessageV1.MsgTypeE, DataBase, string> reply = (type, data) => Telegram.ToJson(new Telegram { Control = new ControlV0_1 { Source = request.Control.Destination, Destination = request.Control.Source }, Payload = new MessageV1(type, request.Payload.Key, data) { Reference = request.Payload.Reference } }, Formatting.None);
							if (request.Payload.Data is DataInitializeSmartDeviceReqV1)
							{
								// The first progress line announces a 500 ms stream-mode wait; the
								// sleep of 600 ms runs past it before the final lines arrive.
								writer.WriteLine(reply(MessageV1.MsgTypeE.Progress, new DataCmnProgressV1 { TimeoutInMs = 500, Stream = true }));
								Thread.Sleep(600);
								// The last progress line and the response go out in one write, so
								// the client must split the lines and take the last as the result.
								writer.Write(reply(MessageV1.MsgTypeE.Progress, new DataCmnProgressV1 { Value = 50 }) + "\r\n" + reply(MessageV1.MsgTypeE.Response, new DataInitializeSmartDeviceResV1()) + "\r\n");
								continue;
							}
							writer.WriteLine(reply(MessageV1.MsgTypeE.Response, Answer(request.Payload.Data)));
						}
					}
				}
				catch (Exception)
				{
				}
			}

			/// <summary>
			/// Only the message types shown get an answer; any other type fails the cast below and
			/// ends the session through Serve's catch.
			/// </summary>
			private DataBase Answer(DataBase data)
			{
				if (data is DataFileManipulationReqV1)
					return new DataFileManipulationSizeResV1 { Size = StoredFile.Length };
				if (data is DataFileReadReqV1 read)
				{
					// Skip and Take stop at the array's end, so the last block is shorter when the
					// file does not divide evenly.
					byte[] block = StoredFile.Skip(read.BlockAddress).Take(read.BlockSize).ToArray();
					using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
						return new DataFileReadResV1(read.BlockNr, block.Length, read.BlocksTotal, read.BlockAddress) { MD5 = string.Concat(md5.ComputeHash(block).Select(b => b.ToString("x2"))), Content = BitConverter.ToString(block).Replace("-", "") };
				}
				IEnumerable<string> codes = data is DataSetParamsReqV1 set ? set.Params.Select(p => p.Code) : ((DataGetParamsReqV1)data).ParamIds;
				List<string> unknown = codes.Where(c => !_params.ContainsKey(c)).ToList();
				// A single unknown code rejects the whole request, so no parameter is written;
				// "ch9.label" gives "Unknown parameter ch9.label".
				if (unknown.Count > 0)
					return new DataCmnErrorV1 { Errors = unknown.Select(c => "Unknown parameter " + c).ToList() };
				if (data is DataSetParamsReqV1 setReq)
				{
					foreach (DataSetParamsReqV1.CodeValue p in setReq.Params)
						_params[p.Code] = p.Value;
					return new DataCmnResultV1();
				}
				DataGetParamsReqV1 getReq = (DataGetParamsReqV1)data;
				// The values are returned in the order the codes were asked for.
				return new DataGetParamsResV1 { ParamIds = getReq.ParamIds, Result = new DataGetParamsResV1.DataGetParamsResResult { Result = getReq.ParamIds.Select(p => _params[p]).ToList() } };
			}

			public void Dispose()
			{
				// Stopping the listener makes a pending AcceptTcpClient throw, which ends the
				// serving thread through its catch.
				_listener.Stop();
			}
		}

		/// <summary>
		/// Under Mono a connect completes through the thread pool, which the parallel test classes
		/// keep busy; the default 250 ms connect timeout is too short for that.
		/// </summary>
		private static TcpConfig Loopback(TelegramDevice device)
		{
			return new TcpConfig("127.0.0.1", device.Port, connectTimeoutInMs: 10000);
		}

		[Fact]
		public void Tcp_SetParameters_ThenGetParameters_ReadsBackTheDevicesNewState_AndAnUnknownCodeIsAFirmwareError()
		{
			using (TelegramDevice device = new TelegramDevice())
			{
				Tcp tcp = new Tcp(Loopback(device));
				Assert.True(tcp.Connect());
				try
				{
					TelegramCommunication.ProgressMessages messages = new TelegramCommunication.ProgressMessages();

					// Parameters are given as code=value text and sent to the destination "G1_1".
					Assert.True(TelegramCommunication.SetParameters("pc", "G1_1", "Main", "ch1.label=Outlet", tcp, messages));
					List<TelegramCommunication.Parameter> values = TelegramCommunication.GetParameters("pc", "G1_1", "Main", "sn,ch1.label", tcp, messages);

					// "sn" keeps its initial value while "ch1.label" shows the value set just
					// before.
					Assert.Equal(new[] { "sn=4711", "ch1.label=Outlet" }, values.Select(v => v.Key + "=" + v.Value));
					Assert.False(messages.HasEntries);

					Assert.False(TelegramCommunication.SetParameters("pc", "G1_1", "Main", "ch9.label=x", tcp, messages));
					// The error text is prefixed with the operation, destination and name, joined
					// by " | " and ": ".
					Assert.Equal("SetParameters: G1_1 | Main: Unknown parameter ch9.label", messages.ErrorsAsString);
				}
				finally
				{
					tcp.Disconnect();
				}
			}
		}

		[Fact]
		public void Tcp_GetParameters_DeviceSilent_ReportsNoResponse()
		{
			using (TelegramDevice device = new TelegramDevice() { Mute = true })
			{
				Tcp tcp = new Tcp(Loopback(device));
				Assert.True(tcp.Connect());
				try
				{
					TelegramCommunication.ProgressMessages messages = new TelegramCommunication.ProgressMessages();

					// The device reads the request but sends nothing, so no parameters come back
					// and an error is recorded.
					List<TelegramCommunication.Parameter> values = TelegramCommunication.GetParameters("pc", "G1_1", "Main", "sn", tcp, messages);

					Assert.Null(values);
					Assert.True(messages.HasErrors);
				}
				finally
				{
					tcp.Disconnect();
				}
			}
		}

		[Fact]
		public void Tcp_SmartDeviceInitialize_SeveralLinesStreamedDuringTheProgressWait_GiveTheLastAsTheResult()
		{
			using (TelegramDevice device = new TelegramDevice())
			{
				Tcp tcp = new Tcp(Loopback(device));
				Assert.True(tcp.Connect());
				try
				{
					TelegramCommunication.ProgressMessages messages = new TelegramCommunication.ProgressMessages();

					// The progress callback does nothing; on failure the collected errors become
					// the assertion message.
					Assert.True(TelegramCommunication.SmartDeviceInitialize("pc", "G1_1", "Main", "p1", "HMP", 1, tcp, messages, out DataBase data, (min, max, value, timeout, message, telegram) => { }), messages.ErrorsAsString);
					Assert.IsType<DataInitializeSmartDeviceResV1>(data);
				}
				finally
				{
					tcp.Disconnect();
				}
			}
		}

		[Fact]
		public void Tcp_FileRead_CopiesTheInstrumentsFileBlockByBlock()
		{
			// i * 7 wraps past 255 when cast to byte, so the 1000 bytes vary and any block written
			// out of place shows up in the comparison.
			byte[] stored = Enumerable.Range(0, 1000).Select(i => (byte)(i * 7)).ToArray();
			using (TelegramDevice device = new TelegramDevice() { StoredFile = stored })
			{
				Tcp tcp = new Tcp(Loopback(device));
				Assert.True(tcp.Connect());
				try
				{
					string local = Path.Combine(NewTempDir(), "log.csv");

					Assert.True(tcp.FileRead("pc", "G1_1", "log.csv", local, 500, 0));
					Assert.Equal(stored, File.ReadAllBytes(local));
				}
				finally
				{
					tcp.Disconnect();
				}
			}
		}

		#endregion

		private static string NewTempDir()
		{
			// The "N" format gives 32 hex digits without dashes, so each call gets a new, unique
			// directory name.
			string dir = Path.Combine(Path.GetTempPath(), "eldetra-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}
	}
}
