/*
 * Opens a folder in Windows Explorer and does nothing when the folder does not exist.
 */
using System;
using System.IO;
using System.Diagnostics;
namespace DRASATIX.WPF.Tools.Environment
{
    public class StandardDialogs
    {
        public static void OpenExplorer(string directory)
        {
            if (Directory.Exists(directory))
                Process.Start("explorer.exe", directory);
        }
    }
}
