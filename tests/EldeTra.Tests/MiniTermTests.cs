using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using EldeTra.Core;
using EldeTra.MVVM.MiniTerm;
using EldeTra.MVVM.Settings;
using Newtonsoft.Json.Linq;
using ScriptNRunLib;
using Xunit;
using static EldeTra.Tests.InstrumentFamiliesTests;

namespace EldeTra.Tests
{
	/// <summary>
	/// MiniTerm / Script-n-Run: a script file parsed and run by Script.RunScriptFile with a
	/// VMMiniTerm host, as the MiniTerm runs it, against a connected instrument (a stand-in bath on
	/// a pty) and the loopback BriraBex REST peer.
	/// </summary>
	[Collection("Controller")]
	public class MiniTermTests
	{
		/// <summary>Writes the lines as a script file in the temp folder.</summary>
		private static string WriteScript(params string[] lines)
		{
			// A fresh GUID in each name keeps repeated or concurrent tests from sharing a script
			// file.
			string file = Path.Combine(Path.GetTempPath(), "eldetra-miniterm-" + Guid.NewGuid().ToString("N") + ".mts");
			File.WriteAllLines(file, lines);
			return file;
		}

		/// <summary>Runs the script file as the MiniTerm of the instrument (or of none) runs it.</summary>
		private static Script Run(string file, Gecko4ScriptNRun gecko = null)
		{
			try
			{
				Script script = new Script(file, gecko);
				// The run must report success; a failed run stops the test here, before any
				// variable is read.
				Assert.True(script.RunScriptFile(null, new VMMiniTerm(gecko)));
				return script;
			}
			finally
			{
				// The script is deleted even when parsing or the assertion throws; the returned
				// Script still holds its parsed instructions and variables.
				File.Delete(file);
			}
		}

		private static string Variable(Script script, string name)
		{
			// Values come back as text, so the tests compare numbers as strings such as "3".
			return script.ExtendedVariableMap[name].Params.GetValue(SetVariableE.Value);
		}

		[Fact]
		public void Script_CountsInALabelLoop_AndSetsTheConnectedBathsSetPointFromTheVariable()
		{
			using (var connected = new ApiTests.ConnectedBath())
			{
				var gecko = new Gecko4ScriptNRun(connected.Reader, Controller.Instance.Host, MGeckoSettings.Instance);
				// N starts at 0, and each pass adds 1 and jumps back to the loop label while N <
				// 3, so N ends at 3. The set point 2[N].5 then becomes 23.5 once the variable is
				// substituted.
				Script script = Run(WriteScript(
					"!setvariable{Name:N}{Value:0}",
					"::loop",
					"!calculate{Expression:[N]+1}{Variable:N}",
					"!ifthenelse{Expression:[N] < 3}{ActionTrue:loop}",
					"!channelset{InstrumentKey:Fluke7011}{Serial:" + ApiTests.ConnectedBath.Serial + "}{Key:SetPtTemperature}{Value:2[N].5}{Variable:SET}"), gecko);

				Assert.Equal("3", Variable(script, "N"));
				// SET receives the channelset result, here "1".
				Assert.Equal("1", Variable(script, "SET"));
				Assert.True(Until(null, () => connected.Bath.SetPoint == 23.5), "bath set point " + connected.Bath.SetPoint);
			}
		}

		[Fact]
		public void Script_LeavesOutALineTheParserRefuses_AndRunsTheOthers()
		{
			// "!parameter" without a parameter's name is refused.
			Script script = Run(WriteScript("!setvariable{Name:A}{Value:1}", "!parameter", "!calculate{Expression:[A]+1}{Variable:A}"));

			Assert.Equal(new[] { 1, 3 }, script.Instructions.Select(i => i.LineNr));
			Assert.Equal("2", Variable(script, "A"));
		}

		[Fact]
		public void Script_FormatScript_WritesAParameterLineWithItsNameAndValue()
		{
			string file = WriteScript("!parameter? Size 5");
			// FormatScript writes beside the source file with "_formatted" before the extension;
			// the path is built here so finally can delete it.
			string formatted = Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file) + "_formatted.mts");
			try
			{
				Assert.True(new Script(file, null).FormatScript(false, false, false, false));

				Assert.Equal(new[] { "!parameter? Size 5" }, File.ReadAllLines(formatted));
			}
			finally
			{
				File.Delete(file);
				File.Delete(formatted);
			}
		}

		[Fact]
		public void Script_RS232WithTwoStopBits_OpensThePortWithTwoStopBits()
		{
			using (var bath = new ApiTests.FlukeBath())
			{
				Script script = Run(WriteScript("!rs232{Alias:P}{ComPort:" + bath.ProgramEnd + "}{BaudRate:2400}{DataBits:8}{StopBits:Two}{Variable:R}"));

				Assert.Equal("SUCCESS", Variable(script, "R"));
				// stty -a lists the port's flags, with cstopb for two stop bits and -cstopb for
				// one; splitting on whitespace keeps "-cstopb" from matching.
				Process stty = Process.Start(new ProcessStartInfo("stty", "-F " + bath.ProgramEnd + " -a") { UseShellExecute = false, RedirectStandardOutput = true });
				string settings = stty.StandardOutput.ReadToEnd();
				stty.WaitForExit();
				Assert.Contains("cstopb", settings.Split());
			}
		}

		[Fact]
		public void Script_RunTwice_RunsEachLineOncePerRun()
		{
			string log = Path.Combine(Path.GetTempPath(), "eldetra-miniterm-" + Guid.NewGuid().ToString("N") + ".txt");
			string file = WriteScript("!filewrite{FilePath:" + log + "}{Content:run}{Append:true}");
			try
			{
				Script script = new Script(file, null);
				// The same Script object runs twice with fresh hosts, and the appending write must
				// add exactly one line per run.
				Assert.True(script.RunScriptFile(null, new VMMiniTerm((Gecko4ScriptNRun)null)));
				Assert.True(script.RunScriptFile(null, new VMMiniTerm((Gecko4ScriptNRun)null)));

				Assert.Equal(new[] { "run", "run" }, File.ReadAllLines(log));
			}
			finally
			{
				File.Delete(file);
				File.Delete(log);
			}
		}

		[Fact]
		public void Script_DirectoryExistsWithCreate_OnAnExistingDirectory_IsTrue()
		{
			string directory = Path.Combine(Path.GetTempPath(), "eldetra-miniterm-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(directory);
			try
			{
				// The directory already exists, and with Create true the result must still be
				// "true".
				Script script = Run(WriteScript("!directoryexists{DirectoryPath:" + directory + "}{Create:true}{Variable:D}"));

				Assert.Equal("true", Variable(script, "D"));
			}
			finally
			{
				Directory.Delete(directory);
			}
		}

		[Fact]
		public void Script_DBCreateEquipmentChannelsAndChannelCoeffsLines_PostTheirRecords()
		{
			using (var server = new BriraBexTests.FakeBriraBexServer())
			{
				// CH receives the created channel's id, and [CH] passes it into the coefficient
				// line, which links the second record to the first.
				Script script = Run(WriteScript(
					"!dbcreateequipmentchannels{ApiServerUrl:" + server.Url + "}{EquipmentChannelName:Ohms}{EquipmentChannelTypeID:2}{EquipmentID:5}{Variable:CH}",
					"!dbcreateequipmentchannelcoeffs{ApiServerUrl:" + server.Url + "}{EquipmentChannelCoeffName:Fit}{EquipmentChannelID:[CH]}{Coeff1:1.5}{Variable:CO}"));

				JObject channel = server.Records["equipmentchannels"].Single();
				Assert.Equal("Ohms", (string)channel["EquipmentChannelName"]);
				Assert.Equal(2, (int)channel["EquipmentChannelTypeID"]);
				Assert.Equal(5, (int)channel["EquipmentID"]);
				Assert.Equal((string)channel["EquipmentChannelID"], Variable(script, "CH"));
				JObject coeffs = server.Records["equipmentchannelcoeffs"].Single();
				// The posted coefficient record uses the key names EquipmentChannelCoefName, Coef1
				// and EquipmentChannelCoefID, unlike the script's parameter names.
				Assert.Equal("Fit", (string)coeffs["EquipmentChannelCoefName"]);
				Assert.Equal((int)channel["EquipmentChannelID"], (int)coeffs["EquipmentChannelID"]);
				Assert.Equal(1.5, (double)coeffs["Coef1"]);
				Assert.Equal((string)coeffs["EquipmentChannelCoefID"], Variable(script, "CO"));
			}
		}
	}
}
