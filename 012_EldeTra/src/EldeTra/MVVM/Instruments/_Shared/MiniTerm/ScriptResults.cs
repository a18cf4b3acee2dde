/*
 * Keeps a growing XML log of test runs and reads it back. ToFile appends one Test element per
 * ScriptResult, creating the file when it is missing and renaming an unreadable one to ".corrupt".
 * Deserialize reads the same layout through XmlSerializer, whose attribute names (Test, Result,
 * Tested) match the elements ToFile writes. ConvertToHtml renders such a file through an XSLT
 * stylesheet, and the two ByTest helpers turn a loaded log into header and data rows for tabular
 * export.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.Xsl;
 
namespace EldeTra.MVVM.Instruments._Shared.MiniTerm
{
	public class ScriptResults
	{
		[XmlElement(ElementName = "Test")]
		public List<ScriptResult> Results { get; set; }

		/// <summary>
		/// Loads the stylesheet from its text and transforms the XML file into an in-memory
		/// document. That document's text is then written to the HTML path, replacing any existing
		/// file.
		/// </summary>
		public static void ConvertToHtml(string xmlFilePath = @".\ScriptResults.srt", string htmlFilePath = @".\ScriptResults.html", string xslFilePath = @".\xml2Html.xsl")
		{
			XDocument transformedResult = new XDocument();

			using (StringReader stylesheet = new StringReader(File.ReadAllText(xslFilePath)))
			using (XmlReader xsltReader = XmlReader.Create(stylesheet))
			{
				XslCompiledTransform xslTransform = new XslCompiledTransform();
				xslTransform.Load(xsltReader);
				using (var reader = XDocument.Load(xmlFilePath).CreateReader())
				using (var writer = transformedResult.CreateWriter())
					xslTransform.Transform(reader, writer);
			}
			string html = transformedResult.ToString();
			File.WriteAllText(htmlFilePath, html);
		}

		public static void ToFile(ScriptResult result, string filePath = @".\ScriptResults.srt")
		{
			List<object> results = new List<object>();
			foreach(ScriptResult.Item item in result.Results)
			{
				results.Add(new XElement("Result", new object[] 
						{ 
							new XElement("Label", item.Label),
							new XElement("Expected", item.Expected),
							new XElement("Tested", item.Test),
							new XElement("Extension", item.Extension)
						}));
			}

			List<object> components = new List<object>();
			foreach (ScriptResult.Component component in result.Components)
			{
				components.Add(new XElement("Component", new object[]
						{
							new XElement("Label", component.Label),
							new XElement("Version", component.Version),
							new XElement("MBWNR", component.MBWNR)
						}));
			}

			XDocument doc = null;
			if (File.Exists(filePath))
			{
				try
				{
					doc = XDocument.Load(filePath);
				}
				catch (Exception)
				{
					// An unparsable log is renamed, so the check below sees no file and starts a
					// fresh log.
					File.Move(filePath, filePath + ".corrupt");
				}
			}
			 
			if (!File.Exists(filePath))
			{
				var newResult = new XDocument(
					new XElement("ScriptResults", new XElement("Test",
						new XElement("Name", result.TestName),
						new XElement("ID", result.TestID),
						new XElement("Description", result.TestDescription),
						new XElement("Script", result.Script),
						new XElement("ScriptVersion", result.ScriptVersion),
						new XElement("Components", components),
						new XElement("UUT", result.UUT),
						new XElement("Results", results),
						new XElement("Status", result.TestStatus),
						new XElement("Conditions", result.TestConditions),
						new XElement("TimeStamp", result.TimeStamp),
						new XElement("Duration", result.Duration),
						new XElement("DurationUnit", result.DurationUnit),
						new XElement("Tester", result.Tester),
						new XElement("Remarks", result.Remarks)
					))
				);
				newResult.Save(filePath);
			}
			else
			{
				doc = XDocument.Load(filePath);
				// The existing log must hold a ScriptResults root with at least one Test, since
				// Last throws on an empty sequence; the new Test is inserted after the last one.
				doc.Element("ScriptResults").Descendants("Test").Last()
				.AddAfterSelf(
					new XElement("Test",
						new XElement("Name", result.TestName),
						new XElement("ID", result.TestID),
						new XElement("Description", result.TestDescription),
						new XElement("Script", result.Script),
						new XElement("ScriptVersion", result.ScriptVersion),
						new XElement("Components", components),
						new XElement("UUT", result.UUT),
						new XElement("Results", results),
						new XElement("Status", result.TestStatus),
						new XElement("Conditions", result.TestConditions),
						new XElement("TimeStamp", result.TimeStamp),
						new XElement("Duration", result.Duration),
						new XElement("DurationUnit", result.DurationUnit),
						new XElement("Tester", result.Tester),
						new XElement("Remarks", result.Remarks)
					)
				);
				doc.Save(filePath);
			}
		}

		/// <summary>
		/// FileMode.Open requires the file to exist, and the root is read as ScriptResults with
		/// Test children.
		/// </summary>
		public static ScriptResults Deserialize(string filePath)
		{
			ScriptResults results = null;
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(ScriptResults));
			using (Stream reader = new FileStream(filePath, FileMode.Open))
			{
				results = (ScriptResults)xmlSerializer.Deserialize(reader);
			}
			return results;
		}

		/// <summary>
		/// Collects distinct header layouts keyed by their ';'-joined text and keeps only the
		/// longest of any chain of string prefixes. Example: with key "P;A;B" stored, a new
		/// "P;A;B;C" replaces it, and a later "P;A" is ignored because a stored key starts with it.
		/// preColumns is put in front of every header and must be non-null, and records is created
		/// when passed as null.
		/// </summary>
		public static void ToHeaderRecordsByTest(ScriptResults sr, ref Dictionary<string, List<string>> records, ref List<string> preColumns)
		{
			if (records == null) records = new Dictionary<string, List<string>>();
			foreach (ScriptResult result in sr.Results)
			{
				List<string> columns = result.ToHeader();
				columns.InsertRange(0, preColumns);
				string headerAsString = String.Join(";", columns);
				if (records.Count == 0)
				{
					records.Add(headerAsString, columns);
				}
				else if (!records.Any(h => h.Key.StartsWith(headerAsString)))
				{
					var include = records.Where(h => headerAsString.Length > h.Key.Length && headerAsString.StartsWith(h.Key));
					if (include != null)
					{
						foreach (var item in include.ToList()) records.Remove(item.Key);
						records.Add(headerAsString, columns);
					}
				}
			}
		}
		/// <summary>
		/// Concatenates every run's rows into one list; row lengths vary with each run's component
		/// count.
		/// </summary>
		public static List<List<string>> ToDataRecordsByTest(ScriptResults sr)
		{
			List<List<string>> records = new List<List<string>>();
			foreach (ScriptResult result in sr.Results)
			{
				records.AddRange(result.ToData());
			}
			return records;
		}
	}
}
