namespace EldeTra.MVVM.Instruments._Shared.MiniTerm {
    using System;
    using System.IO;
    using System.Xml.Serialization;

    /// <summary>
    /// Terminal settings stored as XML. The default file name is relative, so it resolves against
    /// the current working directory.
    /// </summary>
    public class MiniTermConfig {

        /// <summary>
        /// Large vs. small window size: Defines the size of the window and the visibility of all UI elements which are optional.
        /// </summary>
        public bool IsLargeView { get; set; }

        /// <summary>
        /// Define the path to the file which contains all commands for the combobox above the messages.
        /// </summary>
        public string ScriptFilePath { get; set; }

        /// <summary>
        /// Is there also a script for the device type
        /// </summary>
        public Boolean IsScriptEnabled { get; set; }

        /// <summary>
        /// Replaces any existing file.
        /// </summary>
        public void Serialize(string fileName = "DRASATIXTerminal.cfg") {
            using (StreamWriter writer = new StreamWriter(fileName)) {
                XmlSerializer serializer = new XmlSerializer(GetType());
                serializer.Serialize(writer, this);
                writer.Flush();
            }
        }

        /// <summary>
        /// A missing or unreadable file is replaced with defaults, and ScriptFilePath defaults to
        /// this same file name.
        /// </summary>
        public static MiniTermConfig Load(string fileName = "DRASATIXTerminal.cfg") {

            if (File.Exists(fileName)) {
                try {
                    using (Stream reader = File.OpenRead(fileName)) {
                        XmlSerializer serializer = new XmlSerializer(typeof(MiniTermConfig));
                        return serializer.Deserialize(reader) as MiniTermConfig;
                    }
                } catch (Exception) {
                }
            }
            
            var config = new MiniTermConfig {
                                                    IsLargeView = true,
                                                    IsScriptEnabled = true,
                                                    ScriptFilePath = fileName
                                            };
            config.Serialize(fileName);
            return config;
        }
    }
}
