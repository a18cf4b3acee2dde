/*
 * Describes the XML-serializable channel configuration for an instrument connection. A Channels
 * root holds help lines, request/response Communication entries and Channel entries; each Channel
 * names a unit pair plus a communication id and a regex used to pick a value from a response.
 * Channels derives from FileSerializerBase, and the XmlArray/XmlArrayItem attributes fix the
 * element names in the file. The parameterless constructors serve XML deserialization; the others
 * fill values in code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using DRASATIX.WPF.Tools.Environment;
using DRASATIX.WPF.Tools.File;
using DRASATIX.WPF.Tools.Language;
using static DRASATIX.WPF.Tools.Physics.Physics;

namespace EldeTra.MVVM.Ahlborn.AlmemoX
{
    /// <summary>
    /// Pairs a communication id with a regex pattern; Channels keeps one of these as its Serial
    /// entry.
    /// </summary>
    public class Data
    {
        public string CommunicationId
        {
            get;
            set;
        }

        public string RegexPattern
        {
            get;
            set;
        }

        public Data()
        {

        }

        public Data(string communicationId = null, string regexPattern = null)
        {
            CommunicationId = communicationId;
            RegexPattern = regexPattern;
        }
    }

    public class Channel
    {
        public string Key
        {
            get;
            set;
        }

        /// <summary>
        /// Not written to or read from XML; only the parameterized constructor derives it from
        /// UnitMachine through UnitMan, so a deserialized Channel keeps the property's initial
        /// default.
        /// </summary>
        [XmlIgnore]
        public CategoryE Category { get; set; }
        public UnitE UnitMachine { get; set; }
        public UnitE UnitUser { get; set; }

        public string CommunicationId
        {
            get;
            set;
        }

        public string RegexPattern
        {
            get;
            set;
        }

        public Channel()
        {

        }

        public Channel(string key, UnitE unitMachine, UnitE unitUser, string communicationId = null, string regexPattern = null)
        {
            Key = key;
            Category = UnitMan.Instance.GetCategory(unitMachine);
            UnitMachine = unitMachine;
            UnitUser = unitUser;
            CommunicationId = communicationId;
            RegexPattern = regexPattern;
        }

    }

    public class Communication
    {
        /// <summary>
        /// Each property defaults to its own name as literal text, so a Communication built with
        /// the empty constructor still serializes non-null values.
        /// </summary>
        public string Id
        {
            get;
            set;
        } = "Id";

        public string Request
        {
            get;
            set;
        } = "Request";

        public string ExpectedResponse
        {
            get;
            set;
        } = "ExpectedResponse";

        public Communication()
        {

        }

        public Communication(string id, string request, string expectedResponse)
        {
            Id = id;
            Request = request;
            ExpectedResponse = expectedResponse;
        }
    }

    public class Channels : FileSerializerBase
    {
        public Data Serial
        {
            get;
            set;
        }

        [XmlArray("Help"), XmlArrayItem("Line")]
        public List<string> Help { get; set; } = new List<string>();

        [XmlArray("Communications"), XmlArrayItem("Communication")]
        public List<Communication> CommunicationList { get; set; } = new List<Communication>();

        [XmlArray("Channels"), XmlArrayItem("Channel")]
        public List<Channel> ChannelList { get; set; } = new List<Channel>();

        public Channels()
        {
            Help.Add("No help available");

            // In a verbatim string, \\r\\n makes the regex match a literal backslash-r-backslash-n
            // sequence; the single capture group takes the text after SN. up to the next such
            // sequence that precedes BR:.
            Serial = new Data("Serial", @".*\\r\\nSN\.(.*)\\r\\nBR:.*");
        }

        /// <summary>
        /// Splits on Environment.NewLine, drops empty entries and replaces the whole list; "a" +
        /// NewLine + NewLine + "b" gives two lines, a and b.
        /// </summary>
        public void SetHelp(string help)
        {
            string[] lines = help.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            Help = lines.ToList();
        }

        /// <summary>
        /// Case- and culture-sensitive exact match on Key; returns null when no channel matches.
        /// </summary>
        private Channel GetChannel(string key)
        {
            return ChannelList.FirstOrDefault(c => c.Key.CompareTo(key) == 0);
        }
    }
}
