/*
 * Static path helpers. They return the process working directory or the startup path of the
 * Windows Forms application, keep an application directory in a static field that must be set
 * before it is read, and build timestamped backup folder paths.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace DRASATIX.WPF.Tools.Environment
{
    public class Directories
    {
        private static string _applicationDirectory;

        public static string CurrentDirectory
        {
            get { return Directory.GetCurrentDirectory(); }
        }

        public static string StartupDirectory
        {
            get
            {
                return Application.StartupPath;
            }
        }

        public static string ApplicationDirectory
        {
            get
            {
                // The getter throws until the setter, SetApplicationDirectory_AT_STARTUP or
                // SetApplicationDirectory has stored a non-empty value.
                if (string.IsNullOrEmpty(_applicationDirectory))
                    throw new Exception(
                        "Directories.ApplicationDirectory not set! Please initialize ApplicationDirectory at startup with CurrentDirectory (must be done at startup because CurrentDirectory can change at runtime!");
                return _applicationDirectory;
            }
            set { _applicationDirectory = value; }
        }

        public static void SetApplicationDirectory_AT_STARTUP()
        {
            _applicationDirectory = Directory.GetCurrentDirectory();
        }

        public static void SetApplicationDirectory(string workingDirectory)
        {
            // A relative workingDirectory is resolved against the old working directory. Reading
            // the path back then stores the absolute form.
            Directory.SetCurrentDirectory(workingDirectory);
            _applicationDirectory = Directory.GetCurrentDirectory();
        }

        public static string GetBackupDirectory(string instrumentConfigBackupDirectory, string id, string sn,
            bool createIfNotExistent, bool withSeconds = true)
        {
            if (string.IsNullOrEmpty(id))
                id = "IdUnknown";

            if (string.IsNullOrEmpty(sn))
                sn = "SnUnknown";

            // With withSeconds false, two backups made in the same minute share one folder name.
            string timestamp = DateTime.Now.ToString("yyyyMMdd HHmm");
            if (withSeconds)
                timestamp = DateTime.Now.ToString("yyyyMMdd HHmmss");

            // For id "A1" and serial "42", the result is base\A1\42 followed by a space and the
            // yyyyMMdd HHmmss stamp.
            string ret = Path.Combine(instrumentConfigBackupDirectory, id + "\\" + sn + " " + timestamp);

            if (createIfNotExistent)
                CreateDir(ret);

            return ret;
        }

        public static void CreateDir(string directory)
        {
            // CreateDirectory also creates any missing parent folders, such as the id level of a
            // backup path.
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);
        }

    }
}
