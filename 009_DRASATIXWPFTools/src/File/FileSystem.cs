/*
 * Lists files that match several wildcard patterns and turns FileFilter lists into the
 * pipe-separated filter strings used by file dialogs. It also offers small path tests and a helper
 * that empties a directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
namespace DRASATIX.WPF.Tools.File
{
    public class FileSystem
    {
        public class FileFilter
        {
            public bool IsDefault { get; set; }
            public string Label { get; set; } = "All Files (*.*)";
            public string Filter { get; set; } = "*.*";
        }
        public static string[] GetFiles(string sourceFolder, List<FileFilter> filters, System.IO.SearchOption searchOption)
        => GetFiles(sourceFolder, ConvertFilter(filters, false), searchOption);

        /// <summary>
        /// Each pipe-separated pattern is searched separately, and Distinct drops paths matched by
        /// more than one pattern; for example, "*.*|*.txt" returns each .txt file once.
        /// </summary>
        public static string[] GetFiles(string sourceFolder, string filters, System.IO.SearchOption searchOption) =>
            filters.Split('|').SelectMany(filter => System.IO.Directory.GetFiles(sourceFolder, filter, searchOption)).ToArray().Distinct().ToArray();

        public static string ConvertFilter(List<FileFilter> filters, bool withLabel = true)
        {
            string filter = "";
            // With labels, the filters "Text (*.txt)"/"*.txt" and "All"/"*.*" give "Text
            // (*.txt)|*.txt|All|*.*"; without labels they give "*.txt|*.*". The trailing pipe is
            // trimmed.
            foreach (FileFilter fileFilter in filters)
            {
                if (withLabel) filter += fileFilter.Label + "|";
                filter += fileFilter.Filter + "|";
            }
            filter = filter.TrimEnd('|');
            return filter;
        }
        public static bool IsFile(string path)
        {
            bool isFile = false;
            try
            {
                // GetAttributes throws for a missing or inaccessible path; the empty catch turns
                // that into false, so a nonexistent path is neither a file nor a directory.
                FileAttributes fileAttributes = System.IO.File.GetAttributes(path);
                isFile = !fileAttributes.HasFlag(FileAttributes.Directory);
            }
            catch { }
            return isFile;
        }
        public static bool IsDirectory(string path)
        {
            bool isDirectory = false;
            try
            {
                FileAttributes fileAttributes = System.IO.File.GetAttributes(path);
                isDirectory = fileAttributes.HasFlag(FileAttributes.Directory);
            }
            catch { }
            return isDirectory;
        }
        /// <summary>
        /// Plain substring test anywhere in the string, so any text containing "http" or "www"
        /// counts.
        /// </summary>
        public static bool IsWebLink(string path)
        => (path.Contains("http") || path.Contains("www"));
        public static void EmptyDirectory(string directoryPath, bool createIfNotExistent = false)
        {
            if (System.IO.Directory.Exists(directoryPath))
            {
                var di = new DirectoryInfo(directoryPath);

                // Removes only the contents and keeps the directory itself; subdirectories are
                // deleted recursively.
                foreach (var file in di.GetFiles()) file.Delete();
                foreach (var dir in di.GetDirectories()) dir.Delete(true);
            }
            else if(createIfNotExistent) Directory.CreateDirectory(directoryPath);
        }
    }
}
