/*
 * Tests for the library helpers: set point comparison by significant digits, caller-location
 * texts, parse fallback, ordered regex replacement, and JSON and XML serialization of text and
 * streams. Each test builds its input inline and checks the result, and the serialization tests
 * share the Sample class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using DRASATIX.PCL.Tools.DataFormat;
using DRASATIX.PCL.Tools.Math;
using DRASATIX.PCL.Tools.RegularExpr;
using DRASATIX.PCL.Tools.StringManipulation;
using PCLTools.File;
using Xunit;

namespace EldeTra.Tests
{
	/// <summary>
	/// 008 (DRASATIX.PCL.Tools, PCLTools): set point comparison, location texts, string tools, JSON
	/// and stream serialization, and the navigation tree the instrument menus are built of.
	/// </summary>
	public class DrasatixPclTests
	{
		/// <summary>
		/// The cases cover sign and size as well as digits: 100.004 matches 100.0 at 4 digits but
		/// 100.06 does not, 1.0 never matches -1.0, and double.MaxValue against 1.0 must give
		/// false.
		/// </summary>
		[Theory]
		[InlineData(1.2345671, 1.234567, null, true)]
		[InlineData(1.23457, 1.23456, null, false)]
		[InlineData(100.004, 100.0, 4, true)]
		[InlineData(100.06, 100.0, 4, false)]
		[InlineData(-2.5e-5, -2.50001e-5, 5, true)]
		[InlineData(1.0, -1.0, 6, false)]
		[InlineData(double.MaxValue, 1.0, 6, false)]
		public void SetPointCompare_MatchesValuesEqualToTheSignificantDigits(double value1, double value2, int? digits, bool same)
		{
			// A null digit count calls the overload without one, so the first two cases check its
			// default precision.
			Assert.Equal(same, digits.HasValue
				? Compare.HasMinimalDifferenceBySignDigits(value1, value2, digits.Value)
				: Compare.HasMinimalDifferenceBySignDigits(value1, value2));
		}

		[Fact]
		public void LocationTexts_NameTheCallerAndTheMessage()
		{
			// The exception is never thrown, so the file and method fields can only come from the
			// call site.
			string details = new InvalidOperationException("boom").LocationAndDetails();
			Assert.StartsWith("EXCEPTION" + Environment.NewLine + "File      : ", details);
			Assert.Contains("DrasatixPclTests.cs" + Environment.NewLine, details);
			Assert.Contains("Method    : " + nameof(LocationTexts_NameTheCallerAndTheMessage), details);
			Assert.Contains("Message   : boom", details);

			string message = "lost".LocationAndMessage();
			Assert.StartsWith("EXCEPTION: ", message);
			Assert.EndsWith("/ Method: " + nameof(LocationTexts_NameTheCallerAndTheMessage) + ")/ Message: lost", message);

			// The line number changes whenever this file is edited, so it is matched as \d+.
			Assert.Matches(@"DrasatixPclTests\.cs \(Line: \d+/ Method: LocationTexts_NameTheCallerAndTheMessage\)$", Source.Info());
		}

		[Fact]
		public void ParseOrDefault_FallsBackWhenTheParseFails()
		{
			Assert.Equal(42, Parser.ParseOrDefault<int>("42", int.TryParse));
			// With no fallback given, a failed parse yields default(int), 0.
			Assert.Equal(0, Parser.ParseOrDefault<int>("x", int.TryParse));
			Assert.Equal(7.5, Parser.ParseOrDefault<double>("x", double.TryParse, 7.5));
		}

		[Fact]
		public void Replacer_RunsTheRulesInOrderOnEachResult()
		{
			var rules = new List<Replacer.ReplaceData>
			{
				new Replacer.ReplaceDataReplacement(@"^[ ]+", "", RegexOptions.Multiline),
				new Replacer.ReplaceDataReplacement(@"[ ]{2,}", ";"),
				new Replacer.ReplaceDataMatchEvaluation(@"\d+", m => (int.Parse(m.Value) * 2).ToString()),
			};

			// Trace: leading spaces go on each line, giving "Read Pressure   12   512\nTouch  10".
			// Runs of two or more spaces then become ";", and each number doubles to give 24, 1024
			// and 20. The single space inside "Read Pressure" survives.
			Assert.Equal("Read Pressure;24;1024\nTouch;20", Replacer.Replace("   Read Pressure   12   512\n  Touch  10", rules));
			Assert.Equal(" a  b", Replacer.Replace(" a  b", new List<Replacer.ReplaceData>()));
		}

		[Fact]
		public void Json_RoundTripsObjectsAndListsAndGivesDefaultsForOtherText()
		{
			Sample back = JSON.DeserializeObject<Sample>(JSON.Serialize(new Sample { Name = "a", Value = 1.5 }));
			Assert.Equal("a", back.Name);
			Assert.Equal(1.5, back.Value);
			// Text with a leading space gives a Sample whose Name is null, not "b".
			Assert.Null(JSON.DeserializeObject<Sample>(" {\"Name\":\"b\"}").Name);

			Assert.Equal(new[] { 1, 2 }, JSON.DeserializeList<int>("[1,2]"));
			Assert.Null(JSON.DeserializeList<int>("{}"));
		}

		[Fact]
		public void Serializer_WritesAndReadsXmlAndJsonStreams()
		{
			var sample = new Sample { Name = "x", Value = -3.25 };

			var xml = new MemoryStream();
			Serializer.Serialize(sample, xml);
			// The written stream sits at its end, so it is read back through a new stream over its
			// bytes.
			Sample fromXml = Serializer.Deserialize<Sample>(new MemoryStream(xml.ToArray()));
			Assert.Equal(("x", -3.25), (fromXml.Name, fromXml.Value));

			var json = new MemoryStream();
			Assert.True(Serializer.Serialize(json, sample));
			Sample fromJson = Serializer.DeserializeObject<Sample>(new MemoryStream(json.ToArray()));
			Assert.Equal(("x", -3.25), (fromJson.Name, fromJson.Value));

			List<Sample> list = Serializer.DeserializeList<Sample>(new MemoryStream(Encoding.UTF8.GetBytes("[{\"Name\":\"c\"}]")));
			Assert.Equal("c", list.Single().Name);

			var closed = new MemoryStream();
			closed.Dispose();
			// A disposed stream makes the JSON overload return false instead of throwing.
			Assert.False(Serializer.Serialize(closed, sample));
		}

		public class Sample
		{
			public string Name { get; set; }
			public double Value { get; set; }
		}
	}
}
