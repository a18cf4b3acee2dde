using System;
using System.Diagnostics;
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
		/// Owner of the channel data the tests hand the data log: an instrument whose channels come from
		/// its descriptor (Fensor HG-201), reached through no port, so the tests set its values (the
		/// chart tests too).
		/// </summary>
		internal sealed class HandedReader : MBasicInstrumentReader
		{
			public HandedReader(MBasicInstrumentData data, ConcreteCommunication iosp)
				: base(data, iosp, false, false, true)
			{
			}
		}

		public ProgramStartTests()
		{
			// What the program's start does: the application directory with the shipped language file.
			InstrumentFamiliesTests.PrepareApplicationDirectory();
		}

		private static string NewTempDir()
		{
			string dir = Path.Combine(Path.GetTempPath(), "eldetra-start-" + Guid.NewGuid().ToString("N").Substring(0, 8));
			Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>
		/// Channel data of an instrument, registered as Controller.ConnectNewInstrument does.
		/// </summary>
		private static UniqueKey Register(string serial, out MBasicInstrumentData data)
		{
			var iosp = new ConcreteCommunication(InstrumentCommunications.GetSerialIC(InstrumentCommunications.KeyE.FensorHG201), "none", "HG-201", serial);
			data = new MBasicInstrumentData();
			new HandedReader(data, iosp);
			UniqueKey key = UniqueKey.Get(InstrumentCommunications.KeyE.FensorHG201, serial);
			Controller.Instance.BasicDatas[key] = data;
			return key;
		}

		/// <summary>
		/// Registered channel data with two complete readings of each channel: first, then first + 2.
		/// </summary>
		private static UniqueKey Register(string serial, double first)
		{
			MBasicInstrumentData data;
			UniqueKey key = Register(serial, out data);
			foreach (double value in new[] { first, first + 2 })
			{
				foreach (MBasicInstrumentChannel channel in data.Channels)
				{
					data.SetValueInUnitUser(channel.Key, value);
				}
				data.DataSetComplete();
			}
			return key;
		}

		private static string[] Lines(string file)
		{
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
				settings.Serialize();
			}
		}

		[Fact]
		public void Settings_AppliedUnitsOfTheGeneralPage_ShowTheRegisteredChannelsInThemAtOnce()
		{
			MSettingsData.InstrumentsGeneralParameters units = MGeckoSettings.Instance.MSettingsData.InstrumentsGeneral;
			Physics.UnitE temperatureUnit = units.TemperatureUnit;
			MBasicInstrumentData data;
			UniqueKey key = Register("HG-4001", out data);
			string channel = FensorHG201Key.ActualTemperature.ToString();
			try
			{
				data.SetValueInUnitSI(channel, 20.0);
				// The General page's choice, then what its Apply does (Controller.SettingsChanged).
				units.TemperatureUnit = Physics.UnitE.TemperatureInFahrenheit;
				MGeckoSettings.Instance.Serialize();
				Controller.Instance.ApplySettings();

				Assert.Equal(68.0, data.GetValueInUnitUser(channel), 6);
			}
			finally
			{
				units.TemperatureUnit = temperatureUnit;
				MGeckoSettings.Instance.Serialize();
				Controller.Instance.ApplySettings();
				Controller.Instance.BasicDatas.Remove(key);
			}
		}

		[Fact]
		public void DataLog_WritesTheLogAndAReportOfRegisteredData_AndStartsANewLogFolder()
		{
			MSettingsData.CommonParameters common = MGeckoSettings.Instance.MSettingsData.Common;
			string logPath = common.LogPath;
			int logInterval = common.WriteToLogInS;
			UniqueKey key = Register("HG-1001", 20.0);
			try
			{
				common.LogPath = NewTempDir();
				common.WriteToLogInS = 1;
				Controller.Instance.DataLoggerSetup();
				string folder = Controller.Instance.GetLogPath();
				Assert.StartsWith(Path.Combine(common.LogPath, "EldeTra_"), folder);

				string log = Path.Combine(folder, "HG-1001" + LogFileWriter.DATA_LOG_FILE_SUFFIX);
				Assert.True(SpinWait.SpinUntil(() => Lines(log).Length >= 2, 5000), "no log line");
				Assert.StartsWith("DateTime;TimeSinceAppStartInMs;HG-1001 ", Lines(log)[0]);

				Assert.True(Controller.Instance.DataLogger.AddToReport("after run 1", true));
				string[] report = Lines(Path.Combine(folder, LogFileWriter.REPORT_FILE_NAME));
				Assert.Equal(2, report.Length);
				string[] header = report[0].Split(';');
				string[] row = report[1].Split(';');
				int avg = Array.FindIndex(header, h => h.StartsWith("HG-1001 ") && h.EndsWith(" Avg"));
				Assert.True(avg > 4, report[0]);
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
				Controller.Instance.BasicDatas.Remove(key);
				common.LogPath = logPath;
				common.WriteToLogInS = logInterval;
			}
		}

		[Fact]
		public void DataLogScheduler_FiresItsJobEveryInterval_IntoTheInstrumentsAndTheCombinedFile()
		{
			string dir = NewTempDir();
			UniqueKey key = Register("HG-2001", 10.0);
			try
			{
				Controller.Instance.DataLogger.Setup(1, dir);

				string combined = Path.Combine(dir, "AllInstruments" + LogFileWriter.DATA_LOG_FILE_SUFFIX);
				Assert.True(SpinWait.SpinUntil(() => Lines(combined).Length >= 3, 5000), "the job did not fire twice");
				string[] lines = Lines(combined);
				Assert.StartsWith("DateTime;TimeSinceAppStartInMs;HG-2001 ", lines[0]);
				Assert.EndsWith(";Comment;", lines[0]);
				Assert.Equal(lines[0].Split(';').Length, lines[1].Split(';').Length);
				Assert.True(File.Exists(Path.Combine(dir, "HG-2001" + LogFileWriter.DATA_LOG_FILE_SUFFIX)));
			}
			finally
			{
				Controller.Instance.DataLogger.SetLogInterval(0);
				Controller.Instance.BasicDatas.Remove(key);
			}
		}

		[Fact]
		public void Language_TheShippedFileTranslatesTheStartsKeys_AndTheTextsFileOverridesDefaults()
		{
			Assert.Equal("English", LanguageMan.Instance.SelectedLanguage.LanguageKey);
			Assert.Equal("Do you really want to close Gecko?", LanguageMan.Instance.GetText("Do you really want to close Gecko?"));
			Assert.Equal("Warning", LanguageMan.Instance.GetText("Warning"));

			// What MainWindow.SetLanguage does with the language path of the settings.
			string file = Path.Combine(NewTempDir(), "Gecko_German.lng");
			File.WriteAllText(file, "<Config><Section Name=\"Controls\"><Setting Name=\"Save\" Value=\"Speichern\" /></Section></Config>");
			Assert.True(ConfigLanguage.Load(file));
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
				settings.MSettingsData.Common.Size = 55;
				File.Delete(file);
				settings.Deserialize();
				Assert.Equal(200, settings.MSettingsData.Common.Size);
				Assert.Equal(10, settings.MSettingsData.Common.WriteToLogInS);
				Assert.True(File.Exists(file));

				settings.MSettingsData.Common.Size = 55;
				File.WriteAllText(file, "no settings");
				settings.Deserialize();
				Assert.Equal(200, settings.MSettingsData.Common.Size);
				Assert.NotEqual("no settings", File.ReadAllText(file));
			}
			finally
			{
				File.WriteAllBytes(file, saved);
				settings.Deserialize();
			}
		}

		[Fact]
		public void Settings_TheTemporaryLogPathExtension_IsNotSaved()
		{
			MSettingsData.CommonParameters common = MGeckoSettings.Instance.MSettingsData.Common;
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
				Assert.True(Controller.Instance.DataLogger.AddToReport("empty", true));

				string[] report = Lines(Path.Combine(common.LogPathExtended, LogFileWriter.REPORT_FILE_NAME));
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
		public void DataLogScheduler_LeavesOutAnInstrumentWithIncompleteReadings_AndWritesErrorValuesAsConfigured()
		{
			string dir = NewTempDir();
			FeatureSettings.ExtSettings.ExtSetLogging logging = Controller.Instance.FeatureSet.ExtendedSettings.Logging;
			string errorValue = logging.DataLogErrorValue;
			MBasicInstrumentData complete, incomplete;
			UniqueKey completeKey = Register("HG-3001", out complete);
			UniqueKey incompleteKey = Register("HG-3002", out incomplete);
			try
			{
				logging.DataLogErrorValue = "NaN";
				foreach (MBasicInstrumentChannel channel in complete.Channels)
				{
					complete.SetValueInUnitSI(channel.Key, -999);
				}
				complete.DataSetComplete();
				incomplete.SetValueInUnitSI(incomplete.Channels.First().Key, 1.0);
				incomplete.DataSetComplete();

				Controller.Instance.DataLogger.Setup(1, dir);

				string combined = Path.Combine(dir, "AllInstruments" + LogFileWriter.DATA_LOG_FILE_SUFFIX);
				Assert.True(SpinWait.SpinUntil(() => Lines(combined).Length >= 2, 5000), "the job did not fire");
				string[] lines = Lines(combined);
				Assert.Contains("HG-3001 ", lines[0]);
				Assert.DoesNotContain("HG-3002", lines[0]);
				Assert.False(File.Exists(Path.Combine(dir, "HG-3002" + LogFileWriter.DATA_LOG_FILE_SUFFIX)));
				Assert.Equal(complete.Channels.Count, lines[1].Split(';').Count(v => v == "NaN"));
			}
			finally
			{
				Controller.Instance.DataLogger.SetLogInterval(0);
				Controller.Instance.BasicDatas.Remove(completeKey);
				Controller.Instance.BasicDatas.Remove(incompleteKey);
				logging.DataLogErrorValue = errorValue;
			}
		}

		[Fact]
		public void Language_AnUnknownKeyIsMarked_AndWithoutATextsFileTheDefaultsAnswer()
		{
			Assert.Equal("[*]NoSuchStartText", LanguageMan.Instance.GetText("NoSuchStartText"));
			Assert.True(LanguageMan.Instance.SelectedLanguage.Exists("NoSuchStartText"));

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
				Controller.Instance.DebugLanguage = false;
			}
		}

		#endregion
	}
}
