/*
 * Turns one test run (script, components, run metadata and a list of expected-versus-tested items)
 * into rows for tables or delimited text. The static Parse overloads build the Item and Component
 * lists from ';'-separated strings whose parts are split on '|'. Every row corresponds to one
 * Item, repeats the run's metadata and appends each component's three fields. ToHeader/ToData and
 * ToCSVHeader/ToCSV share that column order, so a column added to one method must be added to its
 * partner.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;

namespace EldeTra.MVVM.Instruments._Shared.MiniTerm
{
	public class ScriptResult
	{
		/// <summary>
		/// Serialized as element "Result", with Test written as "Tested", matching the elements
		/// ScriptResults.ToFile writes; the header still names the column "Test".
		/// </summary>
		[XmlRoot("Result")]
		[XmlType("Result")]
		public class Item
		{
			public string Label { get; set; }
			public string Expected { get; set; }
			[XmlElement(ElementName = "Tested")]
			public string Test { get; set; }
			public string Extension { get; set; }

			public List<string> ToHeader()
			{
				return new List<string> { "Label", "Expected", "Test", "Extension" };
			}
			public string ToCSVHeader(string delimiter)
			{
				return String.Join(delimiter, ToHeader());
			}

			public List<string> ToData()
			{
				return new List<string> { Label, Expected, Test, Extension };
			}
			/// <summary>
			/// The last field carries no trailing delimiter, so callers append one when more
			/// columns follow.
			/// </summary>
			public string ToCSV(string delimiter)
			{
				return
					ToValidCSV(Label, delimiter, true) +
					ToValidCSV(Expected, delimiter, true) +
					ToValidCSV(Test, delimiter, true) +
					ToValidCSV(Extension, delimiter, false);
			}
		}

		/// <summary>
		/// Every writer puts the columns in the order Label, MBWNR, Version, while Parse reads the
		/// parts as Label|Version|MBWNR.
		/// </summary>
		public class Component
		{
			public string Label { get; set; }
			public string MBWNR { get; set; }
			public string Version { get; set; }

			/// <summary>
			/// A positive index is appended to each name so several components fit in one row; for
			/// example, 2 gives Label2, MBWNR2, Version2, and 0 or less gives the bare names.
			/// </summary>
			public List<string> ToHeader(int index)
			{
				if (index > 0)
					return new List<string> {
					string.Format("Label{0}", index),
					string.Format("MBWNR{0}", index),
					string.Format("Version{0}", index)};
				else
					return new List<string> {
					"Label",
					"MBWNR",
					"Version"};
			}
			public string ToCSVHeader(string delimiter, int index)
			{
				return String.Join(delimiter, ToHeader(index));
			}

			public List<string> ToData()
			{
				return new List<string> { Label, MBWNR, Version };
			}
			public string ToCSV(string delimiter)
			{
				return
					ToValidCSV(Label, delimiter, true) +
					ToValidCSV(MBWNR, delimiter, true) +
					ToValidCSV(Version, delimiter, false);
			}
		}

		public string Script { get; set; }
		public string ScriptVersion { get; set; }
		public List<Component> Components { get; set; }
		[XmlElement(ElementName = "Name")]
		public string TestName { get; set; }
		[XmlElement(ElementName = "ID")]
		public string TestID { get; set; }
		[XmlElement(ElementName = "Description")]
		public string TestDescription { get; set; }
		public string UUT { get; set; }
		public List<Item> Results { get; set; }
		[XmlElement(ElementName = "Status")]
		public string TestStatus { get; set; }
		[XmlElement(ElementName = "Conditions")]
		public string TestConditions { get; set; }
		public string TimeStamp { get; set; }
		public string Duration { get; set; }
		public string DurationUnit { get; set; }
		public string Tester { get; set; }
		public string Remarks { get; set; }

		/// <summary>
		/// Pairs the i-th ';' part of expected with the i-th part of test. An expected part with
		/// two '|' pieces is Label|Expected, one with three is Label|Expected|Extension, and
		/// otherwise its first piece becomes Expected under Label "-". Example: "V|5|mV;I|2"
		/// against "5.1;2.1" gives (V, 5, 5.1, mV) and (I, 2, 2.1, -).
		/// </summary>
		public static List<Item> Parse(string expected, string test, string semicolonSeparator = ";", string pipeSeparator = "|")
		{
			List<Item> results = new List<Item>();

			try
			{
				string[] expectedParts = expected.Split(new[] { semicolonSeparator }, StringSplitOptions.None);
				string[] testParts = test.Split(new[] { semicolonSeparator }, StringSplitOptions.None);
				// On a count mismatch a blocking message box appears, and both raw strings go into
				// a single item.
				if (expectedParts.Count() != testParts.Count())
				{
					MessageBox.Show("ScriptResult error: More or less expected results than test results" + Environment.NewLine + "Expected: " + expected + Environment.NewLine + "Test: " + test);
					results.Add(new Item
					{
						Label = "-",
						Expected = expected,
						Test = test,
						Extension = "-"
					});
				}
				else
				{
					for (int i = 0; i < expectedParts.Count(); i++)
					{
						string[] expectedPart = expectedParts[i].Split(new[] { pipeSeparator }, StringSplitOptions.None);
						if (expectedPart.Count() == 2)
						{
							results.Add(new Item
							{
								Label = expectedPart[0],
								Expected = expectedPart[1],
								Test = testParts[i],
								Extension = "-"
							});
						}
						else if (expectedPart.Count() == 3)
						{
							results.Add(new Item
							{
								Label = expectedPart[0],
								Expected = expectedPart[1],
								Test = testParts[i],
								Extension = expectedPart[2]
							});
						}
						else
						{
							results.Add(new Item
							{
								Label = "-",
								Expected = expectedPart[0],
								Test = testParts[i],
								Extension = "-"
							});
						}
					}
				}
			}
			catch (Exception)
			{
				// Reached when Split throws on a null input. If both inputs are null or empty the
				// list stays empty; otherwise one item marks the format as illegal, with "?"
				// standing in for the empty side.
				if (!String.IsNullOrEmpty(expected) || !String.IsNullOrEmpty(test))
				{
					string expectedError = String.IsNullOrEmpty(expected) ? "?" : expected;
					string testError = String.IsNullOrEmpty(test) ? "?" : test;
					results.Add(new Item
					{
						Label = "Illegal component format",
						Expected = expectedError,
						Test = testError
					});
				}
			}

			return results;
		}

		/// <summary>
		/// Each ';' part becomes one Component: three '|' pieces set Label, Version and MBWNR, two
		/// set Label and Version, and any other count sets only Label. Example: "A|1.2|X9;B" gives
		/// (A, 1.2, X9) and (B, null, null).
		/// </summary>
		public static List<Component> Parse(string components, string semicolonSeparator = ";", string pipeSeparator = "|")
		{
			List<Component> results = new List<Component>();

			try
			{
				string[] componentParts = components.Split(new[] { semicolonSeparator }, StringSplitOptions.None);
				foreach (string componentPart in componentParts)
				{
					Component component = null;
					string[] namePart = componentPart.Split(new[] { pipeSeparator }, StringSplitOptions.None);
					if (namePart.Length == 3)
					{
						component = new Component { Label = namePart[0], Version = namePart[1], MBWNR = namePart[2] };
					}
					else if (namePart.Length == 2)
					{
						component = new Component { Label = namePart[0], Version = namePart[1] };
					}
					else
					{
						component = new Component { Label = namePart[0] };
					}
					results.Add(component);
				}
			}
			catch (Exception)
			{
				// A null input returns an empty list, and a non-empty raw string is kept whole as
				// Label in the fallback.
				if (!String.IsNullOrEmpty(components))
				{
					results.Add(new Component
					{
						Label = components,
						Version = "Illegal component format",
						MBWNR = "Undefined"
					});
				}
			}

			return results;
		}

		/// <summary>
		/// Returns no columns when Results is null or empty. Otherwise the Item columns come from
		/// the first item, and the components, numbered from 1, are enumerated directly, so
		/// Components must be non-null.
		/// </summary>
		public List<string> ToHeader()
		{
			List<string> columns = new List<string>();

			if (this.Results != null && this.Results.Count > 0)
			{
				columns.Add("Script");
				columns.Add("ScriptVersion");
				columns.Add("TestName");
				columns.Add("TestID");
				columns.Add("TestDescription");
				columns.Add("UUT");
				columns.AddRange(this.Results[0].ToHeader());
				columns.Add("TestStatus");
				columns.Add("TestConditions");
				columns.Add("TimeStamp");
				columns.Add("Duration");
				columns.Add("DurationUnit");
				columns.Add("Tester");
				columns.Add("Remarks");
				int i = 1;
				foreach (Component component in this.Components)
				{
					columns.AddRange(component.ToHeader(i++));
				}
			}

			return columns;
		}
		/// <summary>
		/// Produces one identical header line per Item. Each field is followed by the delimiter, so
		/// the line's trailing delimiter matches ToCSV. Results must be non-null.
		/// </summary>
		public List<string> ToCSVHeader(string delimiter = ";")
		{
			List<string> columns = new List<string>();
			foreach (Item item in this.Results)
			{
				string header = "";
				header += "Script" + delimiter;
				header += "ScriptVersion" + delimiter;
				header += "TestName" + delimiter;
				header += "TestID" + delimiter;
				header += "TestDescription" + delimiter;
				header += "UUT" + delimiter;
				header += item.ToCSVHeader(delimiter) + delimiter;
				header += "TestStatus" + delimiter;
				header += "TestConditions" + delimiter;
				header += "TimeStamp" + delimiter;
				header += "Duration" + delimiter;
				header += "DurationUnit" + delimiter;
				header += "Tester" + delimiter;
				header += "Remarks" + delimiter;
				int i = 1;
				foreach (Component component in this.Components)
				{
					header += component.ToCSVHeader(delimiter, i++) + delimiter;
				}
				columns.Add(header);
			}

			return columns;
		}

		/// <summary>
		/// Produces one row per Item in ToHeader's column order, so rows from runs with different
		/// component counts differ in length.
		/// </summary>
		public List<List<string>> ToData()
		{
			List<List<string>> columns = new List<List<string>>();
			foreach (Item item in this.Results)
			{
				List<string> record = new List<string>();
				record.Add(this.Script);
				record.Add(this.ScriptVersion);
				record.Add(this.TestName);
				record.Add(this.TestID);
				record.Add(this.TestDescription);
				record.Add(this.UUT);
				record.AddRange(item.ToData());
				record.Add(this.TestStatus);
				record.Add(this.TestConditions);
				record.Add(this.TimeStamp);
				record.Add(this.Duration);
				record.Add(this.DurationUnit);
				record.Add(this.Tester);
				record.Add(this.Remarks);
				foreach (Component component in this.Components)
				{
					record.AddRange(component.ToData());
				}
				columns.Add(record);
			}

			return columns;
		}
		/// <summary>
		/// Item.ToCSV and Component.ToCSV omit their final delimiter, so one is added after each to
		/// keep the columns aligned.
		/// </summary>
		public List<string> ToCSV(string delimiter = ";")
		{
			List<string> columns = new List<string>();
			foreach (Item item in this.Results)
			{
				string record = "";
				record += ToValidCSV(this.Script, delimiter);
				record += ToValidCSV(this.ScriptVersion, delimiter);
				record += ToValidCSV(this.TestName, delimiter);
				record += ToValidCSV(this.TestID, delimiter);
				record += ToValidCSV(this.TestDescription, delimiter);
				record += ToValidCSV(this.UUT, delimiter);
				record += item.ToCSV(delimiter) + delimiter;
				record += ToValidCSV(this.TestStatus, delimiter);
				record += ToValidCSV(this.TestConditions, delimiter);
				record += ToValidCSV(this.TimeStamp, delimiter);
				record += ToValidCSV(this.Duration, delimiter);
				record += ToValidCSV(this.DurationUnit, delimiter);
				record += ToValidCSV(this.Tester, delimiter);
				record += ToValidCSV(this.Remarks, delimiter);
				foreach (Component component in this.Components)
				{
					record += component.ToCSV(delimiter) + delimiter;
				}
				columns.Add(record);
			}

			return columns;
		}

		/// <summary>
		/// Null becomes an empty field, and a value containing the delimiter is wrapped in double
		/// quotes; for example, a;b with ";" becomes "a;b" in quotes followed by the delimiter. An
		/// empty delimiter quotes every value, since any string contains the empty string.
		/// </summary>
		public static string ToValidCSV(string value, string delimiter, bool appendDelimiter = true)
		{
			string result = value == null ? "" : value;
			if (result.Contains(delimiter)) result = "\"" + result + "\"";
			if (appendDelimiter) return result + delimiter;
			return result;
		}
	}
}
