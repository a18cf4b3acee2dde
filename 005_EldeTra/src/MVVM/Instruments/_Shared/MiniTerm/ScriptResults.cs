/*
 * Stores test-script results as XML and renders them as HTML. ToFile turns one ScriptResult into a
 * Test element and either starts a new results file with it or appends it after the last stored
 * test, so one file collects every run. ConvertToHtml later reads that file and applies an XSLT
 * stylesheet to produce a report. Both methods are static and default to files in the current
 * working directory.
 */
using EldeTra.MVVM.MiniTerm;
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using System.Collections.Generic;

namespace EldeTra.MVVM.Instruments._Shared.MiniTerm
{
    public class ScriptResults
    {
        #region Properties

        public List<ScriptResult> Results { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Compiles the stylesheet from the XSL file, streams the parsed results file through it
        /// into an in-memory XDocument, and writes the HTML file only after the whole transform has
        /// finished, so a failing stylesheet or input leaves an existing HTML file untouched.
        /// </summary>
        public static void ConvertToHtml(string xmlFilePath = @".\ScriptResults.srt", string htmlFilePath = @".\ScriptResults.html",  string xslFilePath = @".\xml2Html.xsl")
        {
            XDocument html = new XDocument();
            XslCompiledTransform xslt = new XslCompiledTransform();

            string sfhd;
            using (StringReader sr1 = new StringReader(File.ReadAllText(xslFilePath)))
            {
                using (XmlReader xr1 = XmlReader.Create(sr1))
                {
                    xslt.Load(xr1);
                    using (XmlReader xr2 = XDocument.Load(xmlFilePath).CreateReader())
                    {
                        using (XmlWriter xwo = html.CreateWriter())
                        {
                            xslt.Transform(xr2, xwo);
                        }
                    }
                }

                sfhd = html.ToString();
            }
            File.WriteAllText(htmlFilePath, sfhd);
        }

        /// <summary>
        /// The Result and Component child lists are built first so that both the new-file branch
        /// and the append branch embed the same content in an identical Test element.
        /// </summary>
        public static void ToFile(ScriptResult result, string filePath = @".\ScriptResults.srt")
        {
            List<Object> resultList = new List<Object>();

            foreach (ScriptResult.Item item in result.Results)
            {
                resultList.Add(new XElement("Result",
                    new XElement("Label", item.Label),
                    new XElement("Expected", item.Expected),
                    new XElement("Tested", item.Test),
                    new XElement("Extension", item.Extension)));
            }

            List<Object> compList = new List<Object>();

            foreach (ScriptResult.Component uutThis in result.Components)
            {
                compList.Add(new XElement("Component",
                    new XElement("Label", uutThis.Label),
                    new XElement("Version", uutThis.Version)));
            }

            XDocument Doc = null;
            if (File.Exists(filePath))
            {
                // A results file that fails to parse is moved aside with a .corrupt suffix, which
                // makes the following File.Exists check false, so the new result starts a fresh
                // file.
                try
                {
                    Doc = XDocument.Load(filePath); // XML-parse the input
                } catch (Exception)
                {
                    //Corrupt stored in file of previous results, 'rename' and continue
                    File.Move(filePath, filePath+".corrupt");
                }
            }

            // Reached when no file existed or the unreadable one was just moved; the root
            // ScriptResults element is created holding this single Test.
            if (!File.Exists(filePath))
            {
                XDocument xDocument = new XDocument(
               //outest level
               new XElement("ScriptResults",
               new XElement("Test",
               new XElement("Name", result.TestName),
               new XElement("ID", result.TestID),
               new XElement("Description", result.TestDescription),
               new XElement("Script", result.Script),
               new XElement("ScriptVersion", result.ScriptVersion),
               new XElement("Components", compList),
               new XElement("UUT", result.UUT),
               new XElement("Results", resultList),
               new XElement("Status", result.TestStatus),
               new XElement("Conditions", result.TestConditions),
               new XElement("TimeStamp", result.TimeStamp),
               new XElement("Duration", result.Duration),
               new XElement("DurationUnit", result.DurationUnit),
               new XElement("Tester", result.Tester),
               new XElement("Remarks", result.Remarks)
               )));

                xDocument.Save(filePath);
            }
            else
            {
                // Appending needs at least one Test element under ScriptResults, because Last()
                // throws on an empty sequence; the new Test goes directly after the last one
                // found, keeping runs in the order they were written.
                Doc = XDocument.Load(filePath);
                Doc.Element("ScriptResults").Descendants("Test").Last().AddAfterSelf(
               new XElement("Test",
               new XElement("Name", result.TestName),
               new XElement("ID", result.TestID),
               new XElement("Description", result.TestDescription),
               new XElement("Script", result.Script),
               new XElement("ScriptVersion", result.ScriptVersion),
               new XElement("Components", compList),
               new XElement("UUT", result.UUT),
               new XElement("Results", resultList),
               new XElement("Status", result.TestStatus),
               new XElement("Conditions", result.TestConditions),
               new XElement("TimeStamp", result.TimeStamp),
               new XElement("Duration", result.Duration),
               new XElement("DurationUnit", result.DurationUnit),
               new XElement("Tester", result.Tester),
               new XElement("Remarks", result.Remarks)
               ));

                Doc.Save(filePath);
            }
        } //ToFile

    }

    #endregion Methods
}
