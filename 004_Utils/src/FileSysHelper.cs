/*
 * Collects every file and directory below a path, recursively and depth-first, into one flat
 * array.
 */
using System.Collections.Generic;
using System.IO;

namespace Utils {
    public class FileSysHelper {

        public static int GetFileSystemEntriesSubDirCount(string path) { return GetFileSystemEntriesSubDir(path).Length; }
        public static string[] GetFileSystemEntriesSubDir(string path) { return GetFileSystemEntriesSubDir(path, false); }
        public static string[] GetFileSystemEntriesSubDir(string path, bool addSelf) {
            List<string> mDirList = new List<string>(1024);
            if (addSelf) mDirList.Add(path);
            try {
                string[] tmpDirs = Directory.GetFileSystemEntries(path);
                foreach (string dir in tmpDirs) {
                    // Each entry is added before its own contents. For a file path,
                    // GetFileSystemEntries throws, and the empty catch leaves just that path;
                    // unreadable directories are handled the same way.
                    mDirList.AddRange(GetFileSystemEntriesSubDir(dir, true));
                }
            }
            catch {}
            return mDirList.ToArray();
        }

    }
}
