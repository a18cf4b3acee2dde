using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using DRASATIX.WPF.Tools.File;

namespace DRASATIX.WPF.Tools.Communication
{
    public class CommonSettings
    {
        /// <summary>
        /// Communication info like packet size
        /// </summary>
        public Comm Communication
        {
            get;
            set;
        }

        /// <summary>
        /// Places where to find the T12s and which files to upload
        /// </summary>
        public Instrument T12S
        {
            get;
            set;
        }

        /// <summary>
        /// Places where to find the CV180 and which files to upload
        /// </summary>
        public Instrument CV180
        {
            get;
            set;
        }

        public CommonSettings()
        {
            Communication = new Comm();
            T12S = new Instrument()
            {
                SearchDirectory = @"n:\Entwicklung\SoftwareReleases\T12mk2\Release",
                FirmwareFile = ""
            };
            CV180 = new Instrument()
            {
                SearchDirectory = @"n:\Entwicklung\SoftwareReleases\CV180\Release",
                FirmwareFile = ""
            };
        }

        /// <summary>
        /// Based on the instrument typ, the search expression is used to update the list of files found
        /// </summary>
        public List<Instrument.FileDetail> UpdateFirmwareFiles(string instrumentId, string directory)
        {
            // Instrument ids are matched by substring, so CV180 is tested first; an id matching
            // neither family returns null instead of an empty list.
            if (instrumentId.Contains("CV180"))
            {
                return UpdateFirmwareFiles(CV180, directory);
            }
            if (instrumentId.Contains("T12S") || instrumentId.Contains("T12-S") || instrumentId.Contains("T12mk2"))
            {
                return UpdateFirmwareFiles(T12S, directory);
            }
            return null;
        }

        /// <summary>
        /// Overwrites the instrument's SearchDirectory with the given directory and rebuilds its
        /// FirmwareFiles list, returning that same list instance.
        /// </summary>
        private List<Instrument.FileDetail> UpdateFirmwareFiles(Instrument instrument, string directory)
        {
            instrument.SearchDirectory = directory;
            // Only released names pass, e.g. "update_n1020_no1_V7-2_20240620-063716.tar.gz" or one
            // with "_RC3" after the version; the timestamp must start with 20.
            var regex = new Regex(@".*update.*_V\d+-\d+(|_RC\d+)_20\d{2}\d{2}\d{2}-\d{2}\d{2}\d{2}.tar.gz$");
            // The wildcard is wider than the regex and recurses into subdirectories, so the regex
            // does the real filtering.
            var files = FileSystem.GetFiles(instrument.SearchDirectory, "update*.tar*.gz", System.IO.SearchOption.AllDirectories);
            // Cleared after the search call, so if GetFiles throws, the previous list is left
            // untouched.
            instrument.FirmwareFiles.Clear();
            foreach (string path in files)
            {
                // The regex runs on the full path, so a leading ".*" is needed to match past the
                // directory part.
                if (regex.Match(path).Success)
                {
                    var filename = System.IO.Path.GetFileName(path);
                    // GetFileNameWithoutExtension strips only ".gz", so the result still ends in
                    // ".tar".
                    var filenameNoExt = System.IO.Path.GetFileNameWithoutExtension(path);
                    instrument.FirmwareFiles.Add(new Instrument.FileDetail()
                    {
                        FileName = filename,
                        FileNameWithoutExtension = filenameNoExt,
                        FilePath = path
                    });
                }
            }
            return instrument.FirmwareFiles;
        }
        
        public class Comm
        {
            /// <summary>
            /// Default sizes used when no saved settings override them; the network link takes
            /// larger packets than the serial one.
            /// </summary>
            public int TcpPacketSize { get; set; } = 50000;
            public int UartPacketSize { get; set; } = 10000;
        }

        public class Instrument
        {
            /// <summary>
            /// Location of the firmware image
            /// </summary>
            [XmlIgnore]
            public string FirmwareRemotePath { get { return RemoteDirectory + "/" + FirmwareFile; } }
            /// <summary>
            /// Directory searched for firmware images
            /// </summary>
            public string SearchDirectory { get; set; } = ".\\";
            [XmlIgnore]
            /// <summary>
            /// Search expression for firmware image ie *tar.gz
            /// </summary>
            public string FirmwareFile { get; set; } = "*tar.gz";
            [XmlIgnore]
            /// <summary>
            /// List of file names that follow a released update pattern like "update_n1020_no1_V7-2_20240620-063716.tar.gz"
            /// </summary>
            public List<FileDetail> FirmwareFiles { get; set; } = new List<FileDetail>();
            [XmlIgnore]
            /// <summary>
            /// Location of the firmware image
            /// </summary>
            public string FirmwareLocalPath { get; set; } = "*tar.gz";
            /// <summary>
            /// Release update files on the instrument will be copied into this directory. 
            /// </summary>
            [XmlIgnore]
            public string RemoteDirectory { get; set; } = "/var/update/";
            /// <summary>
            /// One matched release file: its name, name without the last extension, and full local
            /// path.
            /// </summary>
            public class FileDetail
            {
                public string FileName { get; set; }
                public string FileNameWithoutExtension { get; set; }
                public string FilePath { get; set; }
            }
        }

    }
}
