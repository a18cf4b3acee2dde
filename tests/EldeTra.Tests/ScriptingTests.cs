using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using DRASATIX.WPF.Tools.Communication;
using DRASATIX.WPF.Tools.File;
using EldeTra.Core;
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.ParamAccess.FileStorage;
using EldeTra.MVVM.Instruments._Shared.Scripting;
using EldeTra.MVVM.Instruments._Shared.Scripting.Action;
using EldeTra.MVVM.MiniTerm;
using ScriptConfiguration = EldeTra.MVVM.Instruments._Shared.Scripting.Configuration.Configuration;
using Xunit;
using static EldeTra.Tests.InstrumentFamiliesTests;
using static TelegramLib.DataGetParamDescriptionReqV1;

namespace EldeTra.Tests
{
	/// <summary>
	/// Scripting area: scripts reaching a connected instrument's reader, instrument configuration
	/// backup (FileStorage).
	/// </summary>
	[Collection("Controller")]
	public class ScriptingTests
	{
		#region Stand-ins

		/// <summary>
		/// Stand-in instrument on the far end of a socat pty pair: answers "id?", "idn?" and "sn?"
		/// from its settings and "getfile=&lt;path&gt;" with the lines of that file, then goes
		/// silent; an unknown file gets no answer.
		/// </summary>
		private sealed class SerialDevice : PtyDevice
		{
			public string Id { get; set; } = "DRASATIX 373LX";
			public string Sn { get; set; } = "12-3456";
			public Dictionary<string, string[]> Files { get; } = new Dictionary<string, string[]>();
			/// <summary>
			/// Serve adds to this list on the device's own thread, so every access takes a lock on
			/// the list.
			/// </summary>
			public List<string> Requests { get; } = new List<string>();

			public SerialDevice() : base("scr", 9600)
			{
			}

			protected override void Serve()
			{
				// ReadTo blocks until a CRLF arrives or the port's 100 ms read timeout ends this
				// Serve call, and the base class then calls it again.
				string request = Port.ReadTo("\r\n");
				lock (Requests)
				{
					Requests.Add(request);
				}
				// Substring(8) strips "getfile=". An unknown request or file gets no reply at all,
				// so the program's side sees a timeout, as the HumiGen backup test relies on.
				if (request == "id?")
					Port.Write(Id + "\r\n");
				else if (request == "idn?")
					Port.Write(Id + " " + Sn + "\r\n");
				else if (request == "sn?")
					Port.Write(Sn + "\r\n");
				else if (request.StartsWith("getfile=") && Files.TryGetValue(request.Substring(8), out string[] lines))
					foreach (string line in lines)
						Port.Write(line + "\r\n");
			}
		}

		private static LockableSerialPort OpenProgramEnd(SerialDevice device)
		{
			LockableSerialPort port = new LockableSerialPort(device.ProgramEnd, 9600, 300, 300);
			// The "test" passed to Open is the same argument each test passes to port.Dispose in
			// its finally block.
			Assert.True(port.Open("test"));
			return port;
		}

		#endregion

		#region Scripts reaching a reader

		/// <summary>
		/// An action script (what VMScripting loads and runs) and ScriptNRun's channel instructions
		/// (ChannelSet/ChannelGet, which ControllerHost hands to the controller) both reach the set
		/// point the connected instrument's reader registered.
		/// </summary>
		[Fact]
		public void Scripts_SetAConnectedInstrumentsSetPoint_ThroughItsReader()
		{
			// Prepared here too, so these tests do not depend on another test class having run
			// first.
			PrepareApplicationDirectory();
			using (var bath = new ApiTests.FlukeBath())
			{
				var iosp = new ConcreteCommunication(InstrumentCommunications.GetSerialIC(InstrumentCommunications.KeyE.Fluke7011), bath.ProgramEnd, "7011", "F7011-S");
				Controller.Instance.ConnectNewInstrument(iosp);
				string file = Path.Combine(Path.GetTempPath(), "eldetra-script-" + Guid.NewGuid().ToString("N") + ".xml");
				try
				{
					MBasicInstrumentReader reader;
					// The controller files each reader under UniqueKey.Get(communication key,
					// serial); the script mapping and ChannelSet find it by the same key and
					// serial.
					Assert.True(Controller.Instance.BasicReaders.TryGetValue(UniqueKey.Get(iosp.Communication.Key, iosp.Serial), out reader));
					Assert.True(reader.SetPoints.ContainsKey("SetPtTemperature"));

					// VMScripting: the script file is loaded (LoadConfig) and its sequence run (the worker).
					var config = new ScriptConfiguration();
					config.MappedNames.Add(new ScriptConfiguration.InstrumentMapping { MappedName = "Bath", Info = new ScriptConfiguration.InstrumentInfo { Key = InstrumentCommunications.KeyE.Fluke7011, Serial = "F7011-S" } });
					config.Actions.Add(new ScriptConfiguration.SetPt { StepId = 1, NextStepId = 2, Channel = "[Bath][SetPtTemperature]", Value = 35.5 });
					// Written to a file and read back, then OrderStepIds and UpdateActions are run
					// before the sequence is built, as VMScripting does on loading.
					FileSerializerBase.Serialize(config, file);
					ScriptConfiguration loaded = FileSerializerBase.Deserialize<ScriptConfiguration>(file);
					loaded.OrderStepIds();
					loaded.UpdateActions();
					var sequence = new ActionSequence(loaded);
					// Execute runs on the test's thread and returns when the run ends, so the
					// states can be checked right after it.
					sequence.Execute();

					Assert.Equal(ActionBase.StateE.Completed, sequence.State.Content);
					Assert.Equal(ActionBase.StateE.Completed, sequence.ActionList.Single().State.Content);
					Assert.True(Until(null, () => bath.SetPoint == 35.5), "bath set point " + bath.SetPoint);

					// ScriptNRun: "ChannelSet" and "ChannelGet" by instrument key and serial.
					Assert.True(Controller.Instance.ChannelSet("Fluke7011", "F7011-S", "SetPtTemperature", 21.5.ToString()));
					Assert.True(Until(null, () => bath.SetPoint == 21.5), "bath set point " + bath.SetPoint);
					// No reader is connected with serial "F7011-X", so the call is refused.
					Assert.False(Controller.Instance.ChannelSet("Fluke7011", "F7011-X", "SetPtTemperature", "1"));
					// "ChannelGet" reads the reader's channel; a channel the instrument lacks is refused.
					string value = "";
					Assert.True(Controller.Instance.ChannelGet("Fluke7011", "F7011-S", "SetPtTemperature", ref value, "Actual"));
					// The text is compared with ToString of the reader's value in the current
					// culture.
					Assert.Equal(reader.GetChannelValue("SetPtTemperature").ToString(), value);
					Assert.False(Controller.Instance.ChannelGet("Fluke7011", "F7011-S", "NoSuchChannel", ref value, "Actual"));
				}
				finally
				{
					Controller.Instance.DisconnectInstrument(UniqueKey.Get(iosp.Communication.Key, iosp.Serial));
					// Both calls leave the shared controller without this instrument for the tests
					// that follow.
					Controller.Instance.AvailableInstruments.Remove(iosp);
					File.Delete(file);
				}
			}
		}

		/// <summary>
		/// An action script's links and texts: a step whose instrument is not connected follows its
		/// "if failed" link; a Condition's Logic and a Log's Format edited after the sequence was
		/// built take effect, "[Bath][Channel.Average]" and ".StdDeviation" give the reader's
		/// statistics; Stop during a Wait ends the run at once.
		/// </summary>
		[Fact]
		public void ActionScript_FollowsFailedLinks_UsesEditedTextsAndStopsDuringAWait()
		{
			PrepareApplicationDirectory();
			using (var bath = new ApiTests.FlukeBath())
			{
				var iosp = new ConcreteCommunication(InstrumentCommunications.GetSerialIC(InstrumentCommunications.KeyE.Fluke7011), bath.ProgramEnd, "7011", "F7011-S");
				MBasicInstrumentReader reader = Connect(iosp);
				string file = Path.Combine(Path.GetTempPath(), "eldetra-log-" + Guid.NewGuid().ToString("N") + ".txt");
				try
				{
					// Waiting for the steady 21.5 °C keeps the average and standard deviation
					// unchanged while the log step writes them.
					Assert.True(Until(reader, () => reader.GetChannelValue("ActualTemperature") == 21.5), "no temperature");
					var config = new ScriptConfiguration();
					config.MappedNames.Add(new ScriptConfiguration.InstrumentMapping { MappedName = "Bath", Info = new ScriptConfiguration.InstrumentInfo { Key = InstrumentCommunications.KeyE.Fluke7011, Serial = "F7011-S" } });
					config.MappedNames.Add(new ScriptConfiguration.InstrumentMapping { MappedName = "Absent", Info = new ScriptConfiguration.InstrumentInfo { Key = InstrumentCommunications.KeyE.Fluke7011, Serial = "F7011-X" } });
					// "Absent" maps to a serial no reader has, so this step fails and takes its
					// failed link to step 2, not step 9.
					config.Actions.Add(new ScriptConfiguration.SetPt { StepId = 1, NextStepId = 9, NextStepIdIfFailed = 2, Channel = "[Absent][SetPtTemperature]", Value = 30 });
					var condition = new ScriptConfiguration.Condition { StepId = 2, NextStepId = 3, NextStepIdIfFailed = 9, NextStepIdIfConditionFalse = 9, Logic = "[Bath][ActualTemperature] > 100" };
					var log = new ScriptConfiguration.Log { StepId = 3, NextStepId = 4, NextStepIdIfFailed = 9, FilePath = file, Format = "[Bath][ActualTemperature]" };
					config.Actions.Add(condition);
					config.Actions.Add(log);
					config.Actions.Add(new ScriptConfiguration.Wait { StepId = 4, NextStepId = 9, NextStepIdIfFailed = 9, WaitInMin = 10 });
					config.UpdateActions();
					var sequence = new ActionSequence(config);
					// Edited in the open window after the steps were built.
					condition.Logic = "[Bath][SetPtTemperature] < 25";
					log.Format = "[Bath][ActualTemperature.Average] [Bath][ActualTemperature.StdDeviation]";

					// Runs on a background thread because the Wait lasts 10 minutes, and the test
					// cancels it from here.
					var worker = new System.Threading.Thread(() => sequence.Execute()) { IsBackground = true };
					worker.Start();
					// Actions keep the order they were added in, so index 3 is the Wait.
					ActionBase wait = sequence.ActionList[3];
					Assert.True(Until(null, () => wait.State.Content == ActionBase.StateE.Running), "wait not reached: " + string.Join(",", sequence.ActionList.Select(a => a.State.Content)));
					// The bath stays at 21.5 °C, so the statistics stand still.
					Assert.Equal(new[] { reader.GetChannelValue("ActualTemperature", ValueTypeE.Average) + " " + reader.GetChannelValue("ActualTemperature", ValueTypeE.StdDeviation) }, File.ReadAllLines(file));
					sequence.Cancel();
					// Three seconds against a 10-minute wait: the join succeeds only if Cancel cut
					// the wait short.
					Assert.True(worker.Join(3000), "the run sleeps out the wait");
					Assert.Equal(new[] { ActionBase.StateE.Erroneous, ActionBase.StateE.Completed, ActionBase.StateE.Completed, ActionBase.StateE.Cancelled }, sequence.ActionList.Select(a => a.State.Content).ToArray());
					Assert.Equal(ActionBase.StateE.Cancelled, sequence.State.Content);
				}
				finally
				{
					Disconnect(iosp);
					File.Delete(file);
				}
			}
		}

		/// <summary>
		/// A script whose steps carry no numbers (VMScripting numbers them by position on loading):
		/// a step that fails and has no "if failed" link ends the run; the last step does not run.
		/// </summary>
		[Fact]
		public void ActionScript_OfUnnumberedSteps_EndsWhereAStepWithoutAFailedLinkFails()
		{
			PrepareApplicationDirectory();
			string file = Path.Combine(Path.GetTempPath(), "eldetra-log-" + Guid.NewGuid().ToString("N") + ".txt");
			try
			{
				var config = new ScriptConfiguration();
				config.MappedNames.Add(new ScriptConfiguration.InstrumentMapping { MappedName = "Absent", Info = new ScriptConfiguration.InstrumentInfo { Key = InstrumentCommunications.KeyE.Fluke7011, Serial = "F7011-X" } });
				// No step ids are given; OrderStepIds numbers these two by position, 1 and 2.
				config.Actions.Add(new ScriptConfiguration.SetPt { Channel = "[Absent][SetPtTemperature]", Value = 30 });
				config.Actions.Add(new ScriptConfiguration.Log { FilePath = file, Format = "after the set point" });
				config.OrderStepIds();
				config.UpdateActions();
				var sequence = new ActionSequence(config);
				sequence.Execute();

				Assert.Equal(ActionBase.StateE.Erroneous, sequence.ActionList[0].State.Content);
				Assert.False(File.Exists(file), "the last step ran after the failed one");
				// The whole sequence still ends as Completed although its first step is Erroneous.
				Assert.Equal(ActionBase.StateE.Completed, sequence.State.Content);
			}
			finally
			{
				File.Delete(file);
			}
		}

		/// <summary>
		/// What the scripting window's checks ask of a sequence just built from its script (both
		/// copies of the sequence): the checks of its steps, totalled in the sequence's result.
		/// </summary>
		[Fact]
		public void ActionScript_ANewSequence_ChecksItsStepsIntoItsResult()
		{
			var config = new ScriptConfiguration();
			config.Actions.Add(new ScriptConfiguration.Wait { StepId = 1, NextStepId = 2, WaitInMSec = 1 });
			config.UpdateActions();
			// CanExecute and CheckExecution each run on a freshly built sequence, as the window
			// checks a new one.
			ActionResult checkedResult = new ActionSequence(config).CanExecute();
			Assert.Equal(ActionResult.StateE.Success, checkedResult.State);
			Assert.Empty(checkedResult.Errors);
			Assert.Equal(ActionResult.StateE.Success, new ActionSequence(config).CheckExecution().State);

			// The same checks on ScriptNRunLib's copy of the configuration and action classes.
			var config12 = new ScriptNRunLib.EditAndPlay.Configuration.Configuration();
			config12.Actions.Add(new ScriptNRunLib.EditAndPlay.Configuration.Configuration.Wait { StepId = 1, NextStepId = 2, WaitInMSec = 1 });
			config12.UpdateActions();
			ScriptNRunLib.EditAndPlay.Action.ActionResult checked12 = new ScriptNRunLib.EditAndPlay.Action.ActionSequence(config12).CanExecute();
			Assert.Equal(ScriptNRunLib.EditAndPlay.Action.ActionResult.StateE.Success, checked12.State);
			Assert.Empty(checked12.Errors);
			Assert.Equal(ScriptNRunLib.EditAndPlay.Action.ActionResult.StateE.Success, new ScriptNRunLib.EditAndPlay.Action.ActionSequence(config12).CheckExecution().State);
		}

		#endregion

		#region FileStorage

		[Fact]
		public void FileStorage_X73Backup_WritesTheInstrumentsConfigFilesIntoItsBackupFolder()
		{
			using (SerialDevice device = new SerialDevice())
			{
				device.Files["cfg/cfg.ini"] = new[] { "[Common]", "Unit=degC", "Interval=2" };
				device.Files["cfg/cal.ini"] = new[] { "[Cal]", "A=1.0125" };
				device.Files["cfg/pid.ini"] = new[] { "[PID]", "P=4", "I=0.5" };
				LockableSerialPort port = OpenProgramEnd(device);
				string baseDirectory = Path.Combine(Path.GetTempPath(), "eldetra-backup-" + Guid.NewGuid().ToString("N"));
				try
				{
					List<string> history = new List<string>();
					// The history holds each request together with its answer; the id and serial
					// chosen here select FileStorageX73.
					FileStorageBase storage = FileStorageBase.CreateFileStorage(port, "\r\n", "\r\n", ref history, "id?", "idn?", "sn?", 50);
					Assert.IsType<FileStorageX73>(storage);
					Assert.Equal(new[] { "id? DRASATIX 373LX", "sn? 12-3456" }, history);

					// With both flags true, the folder is the base folder plus "<id>_<serial>", as
					// checked below.
					string directory = storage.GetBackupDirectory(baseDirectory, true, true);
					// The MiniTerm's side of the backup: its status and progress texts.
					VMMiniTerm host = new VMMiniTerm((ScriptNRunLib.Gecko4ScriptNRun)null);
					List<string> progress = new List<string>();
					host.PropertyChanged += (sender, e) => { if (e.PropertyName == "Progress") progress.Add(host.Progress); };
					// Wait blocks until the asynchronous read has fetched every file and set the
					// host's final status.
					storage.ReadConfigAsync(host, port, "\r\n", "\r\n", directory, false, false).Wait();

					Assert.Equal(Path.Combine(baseDirectory, "DRASATIX 373LX_12-3456"), directory);
					foreach (KeyValuePair<string, string[]> file in device.Files)
					{
						string written = File.ReadAllText(Path.Combine(directory, Path.GetFileName(file.Key)));
						// Splitting on CR and LF with empty entries removed makes the check
						// independent of the line endings written.
						Assert.Equal(file.Value, written.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
					}
					Assert.Equal("Finished", host.Status);
					// One "n lines" text per received line, counted afresh for each file (3, 2 and
					// 3 lines), then an empty text at the end.
					Assert.Equal(new[] { "1 lines", "2 lines", "3 lines", "1 lines", "2 lines", "1 lines", "2 lines", "3 lines", "" }, progress);
				}
				finally
				{
					port.Dispose("test");
					if (Directory.Exists(baseDirectory))
						Directory.Delete(baseDirectory, true);
				}
			}
		}

		[Fact]
		public void FileStorage_HumiGenBackup_ShowsAnErrorWhenTheGeneratorDoesNotAnswer()
		{
			// The stand-in answers id?, idn? and sn? but not printallvalues?, so the first transfer times out.
			using (SerialDevice device = new SerialDevice() { Id = "G2" })
			{
				LockableSerialPort port = OpenProgramEnd(device);
				string baseDirectory = Path.Combine(Path.GetTempPath(), "eldetra-backup-" + Guid.NewGuid().ToString("N"));
				try
				{
					List<string> history = new List<string>();
					FileStorageBase storage = FileStorageBase.CreateFileStorage(port, "\r\n", "\r\n", ref history, "id?", "idn?", "sn?", 50);
					string directory = storage.GetBackupDirectory(baseDirectory, true, true);
					VMMiniTerm host = new VMMiniTerm((ScriptNRunLib.Gecko4ScriptNRun)null);
					storage.ReadConfigAsync(host, port, "\r\n", "\r\n", directory, false, false).Wait();

					// The backup folder exists but stays empty, and the host's status shows the
					// failure.
					Assert.Empty(Directory.GetFiles(directory));
					Assert.Equal("Error", host.Status);
				}
				finally
				{
					port.Dispose("test");
					if (Directory.Exists(baseDirectory))
						Directory.Delete(baseDirectory, true);
				}
			}
		}

		[Fact]
		public void FileStorage_Mapping_ANewSelectedEntryOfASingleSelectList_TakesTheSelection()
		{
			ObservableCollection<Mapping<ModeE>> modes = new ObservableCollection<Mapping<ModeE>>();
			// Both entries are added as selected; afterwards only the newer one is, so the list
			// keeps a single selection.
			modes.Add(new Mapping<ModeE>(modes, false, ModeE.All, "All", true));
			modes.Add(new Mapping<ModeE>(modes, false, ModeE.Read, "Read", true));

			Assert.Equal(new[] { false, true }, modes.Select(m => m.IsSelected));
		}

		/// <summary>
		/// An id that no storage handles yields null from CreateFileStorage and false from
		/// IsSupported.
		/// </summary>
		[Theory]
		[InlineData("T12mk2", typeof(FileStoragePF20))]
		[InlineData("G2", typeof(FileStorageHumiGen))]
		[InlineData("Fluke 7011", null)]
		public void FileStorage_CreateFileStorage_ChoosesTheStorageByTheInstrumentsId(string id, Type expected)
		{
			using (SerialDevice device = new SerialDevice() { Id = id })
			{
				LockableSerialPort port = OpenProgramEnd(device);
				try
				{
					List<string> history = new List<string>();
					FileStorageBase storage = FileStorageBase.CreateFileStorage(port, "\r\n", "\r\n", ref history, "id?", "idn?", "sn?", 50);
					// storage?.GetType() lets the null case compare equal to a null expected type.
					Assert.Equal(expected, storage?.GetType());
					Assert.Equal(expected != null, FileStorageBase.IsSupported(id));
					if (storage is FileStorageHumiGen)
					{
						// The generator's storage takes the id from its answer to "idn?".
						Assert.Equal("G2 12-3456", storage.Id);
					}
				}
				finally
				{
					port.Dispose("test");
				}
			}
		}

		#endregion
	}
}
