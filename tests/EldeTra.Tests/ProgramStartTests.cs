using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using DRASATIX.WPF.Tools.Environment;
using DRASATIX.WPF.Tools.Language;
using DRASATIX.WPF.Tools.Physics;
using EldeTra.Core;
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.Lib;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Scripting;
using EldeTra.MVVM.Settings;
using EldeTra.settings;
using Xunit;

namespace EldeTra.Tests
{
	/// <summary>
	/// The program's start without its window: the settings, the data log with its schedules, the
	/// language files and the controller's connection lists, as MainWindow and Controller join them.
	/// </summary>
	[Collection("Controller")]
	public class ProgramStartTests
	{
		/// <summary>
		/// Stand-in Fensor HG-201 on a socat pty pair (also for the chart tests): ":T?" and ":RH?" answer
		/// Temperature (°C) and Humidity (%RH) in tenths, as the instrument does, other requests 0;
		/// while Failing, every request gets "ERR", a reply without a value.
		/// </summary>
		internal sealed class Generator : HumidityFamiliesTests.PtyInstrument
		{
			/// <summary>
			/// Public and read by Answer on the device's thread, so a test can change a value
			/// between two readings, and the next answer carries the new one.
			/// </summary>
			public double Temperature = 20;
			public double Humidity = 35;
			/// <summary>
			/// Set at construction in the logging test, so every reply from the first request
			/// onward is "ERR".
			/// </summary>
			public bool Failing;

			public Generator() : base(9600)
			{
			}

			/// <summary>
			/// Worked example: Temperature 23 gives Math.Round(230) and the reply "230"; 1234.4
			/// gives "12344"; Humidity 35 gives "350"; any other request gives "0".
			/// </summary>
			protected override string Answer(string request)
			{
				double value = request == ":T?" ? Temperature : request == ":RH?" ? Humidity : 0;
				// The invariant culture keeps the reply free of culture-specific formatting.
				// Math.Round rounds an exact half to even, so 0.25 becomes 2 tenths, not 3.
				return Failing ? "ERR" : Math.Round(value * 10).ToString(CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// xUnit builds a new instance for every test, so the application directory is prepared
		/// again before each one.
		/// </summary>
		public ProgramStartTests()
		{
			// What the program's start does: the application directory with the shipped language file.
			InstrumentFamiliesTests.PrepareApplicationDirectory();
		}

		private static string NewTempDir()
		{
			// The first 8 hex characters of a new GUID give each call its own folder, so logs from
			// different tests and runs never share a directory.
			string dir = Path.Combine(Path.GetTempPath(), "eldetra-start-" + Guid.NewGuid().ToString("N").Substring(0, 8));
			Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>
		/// The generator, connected as the program connects an instrument, once its first data set is in.
		/// </summary>
		internal static MBasicInstrumentReader Connect(Generator generator, string serial)
		{
			// The serial passed here becomes the prefix of the log file names and column headers
			// that the logging tests look for, such as "HG-1001".
			var iosp = new ConcreteCommunication(InstrumentCommunications.GetSerialIC(InstrumentCommunications.KeyE.FensorHG201), generator.ProgramEnd, "HG-201", serial);
			MBasicInstrumentReader reader = InstrumentFamiliesTests.Connect(iosp);
			// Fails the test if the reader never stores a data set, even one built from failing
			// replies, as the logging test with Failing relies on.
			Assert.True(InstrumentFamiliesTests.Until(null, () => reader.Data.History.Count > 0), "no data set");
			return reader;
		}

		/// <summary>
		/// Has the reader read once more and waits until it has told its listeners of that data set.
		/// The caller sets a long read interval, so the reader reads only when told.
		/// </summary>
		internal static void ReadOnce(MBasicInstrumentReader reader)
		{
			// Only a data set beyond those already stored counts, so an update event that fires
			// before the forced reading lands does not end the wait early.
			int count = reader.Data.History.Count + 1;
			bool told = false;
			// The |= keeps told true once it has been set, even if a later event sees the same
			// count.
			MBasicInstrumentReader.EventDelegate handler = () => told |= reader.Data.History.Count >= count;
			reader.EvtDataUpdateComplete += handler;
			try
			{
				reader.ForceRead = true;
				Assert.True(InstrumentFamiliesTests.Until(null, () => told), "no reading");
			}
			finally
			{
				// Detached in finally so the closure stops running on the reader's later updates,
				// even when the wait fails.
				reader.EvtDataUpdateComplete -= handler;
			}
		}

		private static string[] Lines(string file)
		{
			// A file the logger has not created yet reads as no lines, so SpinUntil can poll
			// Length before the first write.
			return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
		}

		#region Jobs

		[Fact]
		public void Settings_SavedAndLoadedBack_KeepTheirValues()
		{
			MGeckoSettings settings = MGeckoSettings.Instance;
			MSettingsData.CommonParameters common = settings.MSettingsData.Common;
			int size = common.Size;
			int logInterval = common.WriteToLogInS;
			var mode = common.AverageStddevMode;
			try
			{
				common.Size = 123;
				common.WriteToLogInS = 7;
				common.AverageStddevMode = MSettingsData.CommonParameters.AverageStddevModeE.Use5Minutes;
				// The values are changed in memory after the save, so Deserialize can only restore
				// 123, 7 and Use5Minutes if Serialize wrote them to the file.
				settings.Serialize();

				common.Size = 1;
				common.WriteToLogInS = 1;
				common.AverageStddevMode = MSettingsData.CommonParameters.AverageStddevModeE.Use60Minutes;
				settings.Deserialize();

				Assert.Equal(123, settings.MSettingsData.Common.Size);
				Assert.Equal(7, settings.MSettingsData.Common.WriteToLogInS);
				Assert.Equal(MSettingsData.CommonParameters.AverageStddevModeE.Use5Minutes, settings.MSettingsData.Common.AverageStddevMode);
			}
			finally
			{
				settings.MSettingsData.Common.Size = size;
				settings.MSettingsData.Common.WriteToLogInS = logInterval;
				settings.MSettingsData.Common.AverageStddevMode = mode;
				// Saved again so the file holds the earlier values for the tests that follow.
				settings.Serialize();
			}
		}

		[Fact]
		public void Settings_AppliedUnitsOfTheGeneralPage_ShowTheRegisteredChannelsInThemAtOnce()
		{
			MSettingsData.InstrumentsGeneralParameters units = MGeckoSettings.Instance.MSettingsData.InstrumentsGeneral;
			Physics.UnitE temperatureUnit = units.TemperatureUnit;
			string channel = FensorHG201Key.ActualTemperature.ToString();
			using (var generator = new Generator())
			{
				MBasicInstrumentReader reader = Connect(generator, "HG-4001");
				try
				{
					// The generator's 20.0 °C, then the General page's choice and what its Apply does
					// (Controller.SettingsChanged).
					units.TemperatureUnit = Physics.UnitE.TemperatureInFahrenheit;
					MGeckoSettings.Instance.Serialize();
					// ApplySettings is called after Serialize, as the General page's Apply does.
					Controller.Instance.ApplySettings();

					// 20 °C becomes 20 × 1.8 + 32 = 68 °F, compared to 6 decimal places.
					Assert.Equal(68.0, reader.Data.GetValueInUnitUser(channel), 6);
				}
				finally
				{
					units.TemperatureUnit = temperatureUnit;
					MGeckoSettings.Instance.Serialize();
					// Applied again so the shared controller's readers go back to the earlier unit
					// before the reader is disconnected.
					Controller.Instance.ApplySettings();
					InstrumentFamiliesTests.Disconnect(reader.ConcreteComm);
				}
			}
		}

		[Fact]
		public void DataLog_WritesTheLogAndAReportOfRegisteredData_AndStartsANewLogFolder()
		{
			MSettingsData.CommonParameters common = MGeckoSettings.Instance.MSettingsData.Common;
			string logPath = common.LogPath;
			int logInterval = common.WriteToLogInS;
			double readInterval = common.ReadFromInstrumentInS;
			using (var generator = new Generator())
			{
				// Set before Connect, so the reader reads only at connection and when ReadOnce
				// forces it, which makes the history exactly 20, 20 and 23 °C.
				common.ReadFromInstrumentInS = 3600;
				MBasicInstrumentReader reader = Connect(generator, "HG-1001");
				try
				{
					// Three readings: 20 °C at the connection and once more, then 23 °C.
					ReadOnce(reader);
					generator.Temperature = 23;
					ReadOnce(reader);
					common.LogPath = NewTempDir();
					common.WriteToLogInS = 1;
					// DataLoggerSetup makes a folder under the new LogPath whose name starts with
					// "EldeTra_" and which GetLogPath returns.
					Controller.Instance.DataLoggerSetup();
					string folder = Controller.Instance.GetLogPath();
					Assert.StartsWith(Path.Combine(common.LogPath, "EldeTra_"), folder);

					string log = Path.Combine(folder, "HG-1001" + LogFileWriter.DATA_LOG_FILE_SUFFIX);
					// Two lines are the header and at least one data line written by the 1 s log
					// schedule.
					Assert.True(SpinWait.SpinUntil(() => Lines(log).Length >= 2, 5000), "no log line");
					Assert.StartsWith("DateTime;TimeSinceAppStartInMs;HG-1001 ", Lines(log)[0]);

					Assert.True(Controller.Instance.DataLogger.AddToReport("after run 1", true));
					string[] report = Lines(Path.Combine(folder, LogFileWriter.REPORT_FILE_NAME));
					Assert.Equal(2, report.Length);
					string[] header = report[0].Split(';');
					string[] row = report[1].Split(';');
					string temperature = reader.Data.Channels.Single(c => c.Key == FensorHG201Key.ActualTemperature.ToString()).Description;
					// The first five report columns hold the time and sample fields, indices 0 to
					// 4, so the instrument's Avg column must come after them.
					int avg = Array.IndexOf(header, "HG-1001 " + temperature + " Avg");
					Assert.True(avg > 4, report[0]);
					// The average of the three readings: (20 + 20 + 23) / 3 = 21.
					Assert.Equal(21.0, double.Parse(row[avg]), 6);
					Assert.Equal("after run 1", row[Array.IndexOf(header, "Comment")]);
					Assert.EndsWith(";after run 1;", Lines(Path.Combine(folder, LogFileWriter.COMMENT_FILE_NAME)).Last());

					// The folder is named by the second of its start: the new one starts in a later second.
					SpinWait.SpinUntil(() => !folder.EndsWith(DateTime.Now.ToString("yyyyMMdd-HHmmss")), 2000);
					Controller.Instance.CreateNewLogFolder();
					string newFolder = Controller.Instance.GetLogPath();
					Assert.NotEqual(folder, newFolder);
					Assert.True(SpinWait.SpinUntil(() => File.Exists(Path.Combine(newFolder, "HG-1001" + LogFileWriter.DATA_LOG_FILE_SUFFIX)), 5000), "no log in the new folder");
				}
				finally
				{
					Controller.Instance.DataLogger.SetLogInterval(0);
					InstrumentFamiliesTests.Disconnect(reader.ConcreteComm);
					common.LogPath = logPath;
					common.WriteToLogInS = logInterval;
					common.ReadFromInstrumentInS = readInterval;
				}
			}
		}

		[Fact]
		public void DataLogScheduler_FiresItsJobEveryInterval_IntoTheInstrumentsAndTheCombinedFile()
		{
			string dir = NewTempDir();
			using (var generator = new Generator())
			{
				MBasicInstrumentReader reader = Connect(generator, "HG-2001");
				try
				{
					// Interval 1 s, writing straight into dir: three lines in the combined file
					// mean a header plus two runs of the job.
					Controller.Instance.DataLogger.Setup(1, dir);

					string combined = Path.Combine(dir, "AllInstruments" + LogFileWriter.DATA_LOG_FILE_SUFFIX);
					Assert.True(SpinWait.SpinUntil(() => Lines(combined).Length >= 3, 5000), "the job did not fire twice");
					string[] lines = Lines(combined);
					Assert.StartsWith("DateTime;TimeSinceAppStartInMs;HG-2001 ", lines[0]);
					// The header ends with a semicolon, so Split yields a trailing empty field;
					// the row does the same, so the column counts below stay comparable.
					Assert.EndsWith(";Comment;", lines[0]);
					Assert.Equal(lines[0].Split(';').Length, lines[1].Split(';').Length);
					Assert.True(File.Exists(Path.Combine(dir, "HG-2001" + LogFileWriter.DATA_LOG_FILE_SUFFIX)));
				}
				finally
				{
					Controller.Instance.DataLogger.SetLogInterval(0);
					InstrumentFamiliesTests.Disconnect(reader.ConcreteComm);
				}
			}
		}

		[Fact]
		public void Language_TheShippedFileTranslatesTheStartsKeys_AndTheTextsFileOverridesDefaults()
		{
			Assert.Equal("English", LanguageMan.Instance.SelectedLanguage.LanguageKey);
			// With English selected, a key's text is the key itself.
			Assert.Equal("Do you really want to close Gecko?", LanguageMan.Instance.GetText("Do you really want to close Gecko?"));
			Assert.Equal("Warning", LanguageMan.Instance.GetText("Warning"));

			// What MainWindow.SetLanguage does with the language path of the settings.
			string file = Path.Combine(NewTempDir(), "Gecko_German.lng");
			// The file holds only "Save", so "Open" must come from the defaults.
			File.WriteAllText(file, "<Config><Section Name=\"Controls\"><Setting Name=\"Save\" Value=\"Speichern\" /></Section></Config>");
			Assert.True(ConfigLanguage.Load(file));
			// SaveConfig writes the defaults that were used back into the file, which is why
			// "Open" then appears in it.
			ConfigLanguage.SaveConfig();

			Assert.Equal("Speichern", ConfigLanguage.GetControlsText("Save"));
			Assert.Equal("Open", ConfigLanguage.GetControlsText("Open"));
			Assert.Contains("Name=\"Open\" Value=\"Open\"", File.ReadAllText(file));
		}

		#endregion

		#region Rules and error paths

		[Fact]
		public void Settings_AMissingOrUnreadableFile_GivesTheDefaults_AndIsWrittenAgain()
		{
			MGeckoSettings settings = MGeckoSettings.Instance;
			// Where the program keeps its settings (MGeckoSettings.GetGeckoSettingsPath).
			string file = Directories.ApplicationDirectory + "\\settings\\GeckoSettings.strm";
			// The units of a fresh settings file are set by MGeckoSettings' first load only, so the
			// file the other tests read is put back afterwards.
			byte[] saved = File.ReadAllBytes(file);
			try
			{
				// 55 is set before the file is deleted, so the defaults 200 and 10 show that a
				// reset happened and not a kept value.
				settings.MSettingsData.Common.Size = 55;
				File.Delete(file);
				settings.Deserialize();
				Assert.Equal(200, settings.MSettingsData.Common.Size);
				Assert.Equal(10, settings.MSettingsData.Common.WriteToLogInS);
				Assert.True(File.Exists(file));

				settings.MSettingsData.Common.Size = 55;
				// Text that is not a settings file is handled like a missing one: the defaults are
				// loaded and the file is written again.
				File.WriteAllText(file, "no settings");
				settings.Deserialize();
				Assert.Equal(200, settings.MSettingsData.Common.Size);
				Assert.NotEqual("no settings", File.ReadAllText(file));
			}
			finally
			{
				File.WriteAllBytes(file, saved);
				// Reloads from the restored bytes so the in-memory settings match the file again.
				settings.Deserialize();
			}
		}

		[Fact]
		public void Settings_TheTemporaryLogPathExtension_IsNotSaved()
		{
			MSettingsData.CommonParameters common = MGeckoSettings.Instance.MSettingsData.Common;
			// A GUID marker can match text in the file only if this value was written.
			string marker = "run-" + Guid.NewGuid().ToString("N");
			try
			{
				common.LogPathCustomExtension = marker;
				MGeckoSettings.Instance.Serialize();

				Assert.DoesNotContain(marker, File.ReadAllText(Directories.ApplicationDirectory + "\\settings\\GeckoSettings.strm"));
			}
			finally
			{
				common.LogPathCustomExtension = null;
				MGeckoSettings.Instance.Serialize();
			}
		}

		[Fact]
		public void DataLog_WithoutInstruments_ReportsTheTimeColumnsAndTheComment()
		{
			MSettingsData.CommonParameters common = MGeckoSettings.Instance.MSettingsData.Common;
			string logPath = common.LogPath;
			try
			{
				common.LogPath = NewTempDir();
				// The report is read under LogPathExtended, not LogPath, though only LogPath was
				// set here.
				Assert.True(Controller.Instance.DataLogger.AddToReport("empty", true));

				string[] report = Lines(Path.Combine(common.LogPathExtended, LogFileWriter.REPORT_FILE_NAME));
				// With no instruments, only the five time and sample columns and the Comment
				// column remain; the space before "Comment" is part of the header text.
				Assert.Equal("Datetime;TimeSinceAppStartInMs;Sample mode;Sample size;Sample duration [min]; Comment;", report[0]);
				Assert.EndsWith(";empty;", report[1]);
				Assert.Equal(report[0].Split(';').Length, report[1].Split(';').Length);
			}
			finally
			{
				common.LogPath = logPath;
			}
		}

		[Fact]
		public void DataLog_AutoReport_GivesTheDurationOfItsSamplesInMinutes()
		{
			MSettingsData.CommonParameters common = MGeckoSettings.Instance.MSettingsData.Common;
			string logPath = common.LogPath;
			int size = common.Size;
			try
			{
				common.LogPath = NewTempDir();
				common.Size = 30;
				// 30 samples logged every 6 s span 3 minutes.
				Controller.Instance.DataLogger.Setup(6, NewTempDir());
				// The auto report goes to SteadyState.txt, and its fourth field (index 3) is the
				// duration in minutes.
				Assert.True(Controller.Instance.DataLogger.AddToAutoReport());

				string[] report = Lines(Path.Combine(common.LogPathExtended, "SteadyState.txt"));
				Assert.StartsWith("Datetime;TimeSinceAppStartInMs;Sample size;Duration [min];", report[0]);
				Assert.Equal(3.0, double.Parse(report[1].Split(';')[3]), 6);
			}
			finally
			{
				Controller.Instance.DataLogger.SetLogInterval(0);
				common.LogPath = logPath;
				common.Size = size;
			}
		}

		[Fact]
		public void DataLogScheduler_LeavesOutAnInstrumentWithIncompleteReadings_AndWritesErrorValuesAsConfigured()
		{
			string dir = NewTempDir();
			FeatureSettings.ExtSettings.ExtSetLogging logging = Controller.Instance.FeatureSet.ExtendedSettings.Logging;
			string errorValue = logging.DataLogErrorValue;
			using (var generator = new Generator { Failing = true })
			using (var transmitter = new HumidityFamiliesTests.Hmt330 { Reading = "RH=45.20;T=23.10" })
			{
				MBasicInstrumentReader complete = Connect(generator, "HG-3001");
				// A transmitter whose reading lacks the dew point: its reader stores two of its three channels.
				MBasicInstrumentReader incomplete = InstrumentFamiliesTests.Connect(new ConcreteCommunication(InstrumentCommunications.GetSerialIC(InstrumentCommunications.KeyE.HMT330), transmitter.ProgramEnd, "HMT330"));
				try
				{
					// Set before Setup so the job's first run already writes the failing
					// generator's channels with this error value.
					logging.DataLogErrorValue = "NaN";
					// The transmitter must hold a data set, so its absence from the log comes from
					// its incomplete reading and not from having no data.
					Assert.True(InstrumentFamiliesTests.Until(null, () => incomplete.Data.History.Count > 0), "no data set");

					Controller.Instance.DataLogger.Setup(1, dir);

					string combined = Path.Combine(dir, "AllInstruments" + LogFileWriter.DATA_LOG_FILE_SUFFIX);
					Assert.True(SpinWait.SpinUntil(() => Lines(combined).Length >= 2, 5000), "the job did not fire");
					string[] lines = Lines(combined);
					Assert.Contains("HG-3001 ", lines[0]);
					Assert.DoesNotContain(HumidityFamiliesTests.Hmt330.Serial, lines[0]);
					Assert.False(File.Exists(Path.Combine(dir, HumidityFamiliesTests.Hmt330.Serial + LogFileWriter.DATA_LOG_FILE_SUFFIX)));
					// Every channel of the failing generator is written as "NaN", while the time
					// and comment fields are not, so the count of "NaN" fields equals the channel
					// count.
					Assert.Equal(complete.Data.Channels.Count, lines[1].Split(';').Count(v => v == "NaN"));
				}
				finally
				{
					Controller.Instance.DataLogger.SetLogInterval(0);
					InstrumentFamiliesTests.Disconnect(complete.ConcreteComm);
					InstrumentFamiliesTests.Disconnect(incomplete.ConcreteComm);
					logging.DataLogErrorValue = errorValue;
				}
			}
		}

		[Fact]
		public void StdDeviation_OfATemperatureShownInFahrenheit_IsItsSpreadInFahrenheit()
		{
			MSettingsData.CommonParameters common = MGeckoSettings.Instance.MSettingsData.Common;
			MSettingsData.InstrumentsGeneralParameters units = MGeckoSettings.Instance.MSettingsData.InstrumentsGeneral;
			Physics.UnitE temperatureUnit = units.TemperatureUnit;
			double readInterval = common.ReadFromInstrumentInS;
			using (var generator = new Generator())
			{
				common.ReadFromInstrumentInS = 3600;
				MBasicInstrumentReader reader = Connect(generator, "HG-5001");
				try
				{
					// 20 °C at the connection and once more, then 23 °C: a spread of √2 °C.
					ReadOnce(reader);
					generator.Temperature = 23;
					ReadOnce(reader);
					units.TemperatureUnit = Physics.UnitE.TemperatureInFahrenheit;
					MGeckoSettings.Instance.Serialize();
					Controller.Instance.ApplySettings();

					// Deviations from the mean 21 are −1, −1 and +2, their squares sum to 6, and 6
					// / 3 = 2 gives √2, so the reader divides by the count. In Fahrenheit a spread
					// scales by 1.8 only, because the +32 offset cancels.
					Assert.Equal(Math.Sqrt(2) * 1.8, reader.GetChannelValue(FensorHG201Key.ActualTemperature.ToString(), ValueTypeE.StdDeviation), 6);
				}
				finally
				{
					units.TemperatureUnit = temperatureUnit;
					MGeckoSettings.Instance.Serialize();
					Controller.Instance.ApplySettings();
					InstrumentFamiliesTests.Disconnect(reader.ConcreteComm);
					common.ReadFromInstrumentInS = readInterval;
				}
			}
		}

		[Fact]
		public void DataLogScheduler_WithSignificantDigits_WritesAFourDigitValueAsANumber()
		{
			string dir = NewTempDir();
			FeatureSettings.ExtSettings.ExtSetLogging logging = Controller.Instance.FeatureSet.ExtendedSettings.Logging;
			bool useDigits = logging.DataLogUseSignificantDigits;
			int digits = logging.DataLogNumOfSignificantDigits;
			// The generator replies "12344" in tenths, so the reader stores 1234.4.
			using (var generator = new Generator { Temperature = 1234.4 })
			{
				MBasicInstrumentReader reader = Connect(generator, "HG-6001");
				try
				{
					logging.DataLogUseSignificantDigits = true;
					logging.DataLogNumOfSignificantDigits = 3;
					Controller.Instance.DataLogger.Setup(1, dir);

					string combined = Path.Combine(dir, "AllInstruments" + LogFileWriter.DATA_LOG_FILE_SUFFIX);
					Assert.True(SpinWait.SpinUntil(() => Lines(combined).Length >= 2, 5000), "the job did not fire");
					string[] lines = Lines(combined);
					string temperature = reader.Data.Channels.Single(c => c.Key == FensorHG201Key.ActualTemperature.ToString()).Description;
					int column = Array.IndexOf(lines[0].Split(';'), "HG-6001 " + temperature);
					// Columns 0 and 1 are DateTime and TimeSinceAppStartInMs, so the instrument's
					// column must come later.
					Assert.True(column > 1, lines[0]);
					// Three significant digits cannot show all four integer digits: none after the point.
					Assert.Equal("1234", lines[1].Split(';')[column]);
				}
				finally
				{
					Controller.Instance.DataLogger.SetLogInterval(0);
					InstrumentFamiliesTests.Disconnect(reader.ConcreteComm);
					logging.DataLogUseSignificantDigits = useDigits;
					logging.DataLogNumOfSignificantDigits = digits;
				}
			}
		}

		[Fact]
		public void Language_AnUnknownKeyIsMarked_AndWithoutATextsFileTheDefaultsAnswer()
		{
			// An unknown key comes back marked with "[*]", and the lookup adds it to the selected
			// language, which is what Exists then confirms.
			Assert.Equal("[*]NoSuchStartText", LanguageMan.Instance.GetText("NoSuchStartText"));
			Assert.True(LanguageMan.Instance.SelectedLanguage.Exists("NoSuchStartText"));

			// Load returns false for a file that does not exist, and the built-in defaults still
			// answer: "MenuFile" gives "File", and an unknown key gives itself.
			Assert.False(ConfigLanguage.Load(Path.Combine(NewTempDir(), "missing.lng")));
			Assert.Equal("File", ConfigLanguage.GetControlsText("MenuFile"));
			Assert.Equal("NoSuchControl", ConfigLanguage.GetControlsText("NoSuchControl"));

			// The "-language" argument tags found and missing texts.
			Controller.Instance.DebugLanguage = true;
			try
			{
				Assert.Equal("[LNG] File", ConfigLanguage.GetControlsText("MenuFile"));
				Assert.Equal("[LNG??] NoSuchControl", ConfigLanguage.GetControlsText("NoSuchControl"));
			}
			finally
			{
				// Reset in finally because DebugLanguage lives on the shared Controller and would
				// tag the texts in later tests.
				Controller.Instance.DebugLanguage = false;
			}
		}

		#endregion
	}
}
