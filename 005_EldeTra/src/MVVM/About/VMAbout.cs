/*
 * Gathers the about window's values once, in the constructor: the application directory, the entry
 * assembly's version and a build date. The build date is read from the PE header of an assembly
 * file on disk. A command passes a link string straight to Process.Start.
 */
using System;
using System.IO;
using System.Reflection;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Environment;

namespace EldeTra.MVVM.About
{
    public class VMAbout : ObservableClass
    {
        public RelayCommand<string> RelayCommandOpenLink { get; private set; }
        public string ApplicationPath { get; internal set; }
        public string Version { get; internal set; }
        public string Date { get; internal set; }

        public VMAbout()
        {
            RelayCommandOpenLink = new RelayCommand<string>(OnRunRelayCommandOpenLink);
            ApplicationPath = Directories.ApplicationDirectory;
            Version = Assembly.GetEntryAssembly().GetName().Version.ToString();
            Date = RetrieveLinkerTimestamp().ToShortDateString();
        }

        protected void OnRunRelayCommandOpenLink(string link)
        {
            System.Diagnostics.Process.Start(link);
        }

        /// <summary>
        /// Reads the first 2048 bytes of the calling assembly's file. In the PE format, byte 60
        /// holds the offset of the PE header, and the linker timestamp lies 8 bytes after that
        /// offset. The timestamp counts seconds since 1970 UTC and is returned in local time.
        /// </summary>
        private DateTime RetrieveLinkerTimestamp()
        {
            string filePath = System.Reflection.Assembly.GetCallingAssembly().Location;
            const int c_PeHeaderOffset = 60;
            const int c_LinkerTimestampOffset = 8;

            byte[] b = new byte[2048];
            Stream s = null;

            try
            {
                s = new FileStream(filePath, FileMode.Open,  FileAccess.Read);
                s.Read(b, 0, 2048);
            }
            finally
            {
                if (s != null)
                {
                    s.Close();
                }
            }

            // If the header offset plus 8 lands past byte 2044 of the buffer, BitConverter.ToInt32
            // throws ArgumentOutOfRangeException.
            int i = BitConverter.ToInt32(b, c_PeHeaderOffset);
            int secondsSince1970 = BitConverter.ToInt32(b, i + c_LinkerTimestampOffset);
            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            dt = dt.AddSeconds(secondsSince1970);
            dt = dt.ToLocalTime();
            return dt;
        }
    }
}
