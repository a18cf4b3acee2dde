/*
 * Holds a serializable list of instrument connection presets with XML root PresetConnections,
 * derived from FileSerializerBase. The parameterless constructor, which XmlSerializer needs,
 * starts with an empty list. The bool constructor can add one sample entry. Each InstrumentInfo
 * entry stores model, serial, an enabled flag, connection name, baud rate, IP address, port and a
 * preset file path for one instrument.
 */
using EldeTra.instruments;
using DRASATIX.WPF.Tools.File;
using NLog;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
namespace EldeTra.Configuration
{
    [Serializable]
    [XmlRoot("PresetConnections")]
    public class PresetConnections : FileSerializerBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public List<InstrumentInfo> Infos { get; set; }

        public PresetConnections()
        {
            // Infos is created here, so callers can add entries right after construction.
            Infos = new List<InstrumentInfo>();
        }

        public PresetConnections(bool addDummyData)
        {
            Infos = new List<InstrumentInfo>();

            if (addDummyData)
            {
                InstrumentInfo info = new InstrumentInfo();

                info = new InstrumentInfo();
                info.Company = "DRASATIX";
                info.ConnectionName = "COM100";
                info.BaudRate = 9600;
                info.Model = InstrumentCommunications.KeyE.MBWT12;
                info.Serial = "T12-000";
                Infos.Add(info);
            }
        }

        [Serializable]
        [XmlRoot("InstrumentInfo")]
        public class InstrumentInfo
        {
            public string Company { get; set; }
            public InstrumentCommunications.KeyE Model { get; set; }
            public string Serial { get; set; }
            /// <summary>
            /// XmlSerializer constructs each entry before filling it. These defaults therefore
            /// remain for entries made in code and for XML entries that omit these elements.
            /// </summary>
            public bool Enabled { get; set; } = true;
            public string ConnectionName { get; set; } = "not set";
            public string IPAddress { get; set; } = "";
            public int BaudRate { get; set; }
            public int Port { get; set; }
            public string PresetInstrumentFilePath { get; set; } = "not set";
        }
    }
}
