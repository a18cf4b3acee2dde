/*
 * Manages copies of a named file in a shared folder and a working folder, with optional backup
 * folders, and reports missing folders through ErrorE codes instead of exceptions. ForceUpdate
 * first hands the working copy to Backup, which moves it into the backup folder under a
 * timestamped name when the backup differs. It then copies the shared file over the working path.
 * Delete and Rename act on each folder independently and skip files that are absent. Load leaves
 * the actual reading to a deserializer supplied by the caller.
 */
using System;
using System.IO;
namespace DRASATIX.WPF.Tools.File
{
    public class FileSync
    {
        public enum ErrorE { Success, InvalidFileName, InvalidExportFolder, InvalidExportFilePath, InvalidUnsynchedFilePath, InvalidSharedFolder, InvalidSharedFilePath, InvalidSharedBackupFolder, InvalidWorkingFolder, InvalidWorkingFilePath, InvalidWorkingBackupFolder }
        /// <summary>
        /// Each state describes the second file relative to the reference file; for example,
        /// SecondIsNewer means the second file was written later.
        /// </summary>
        public enum FileStateE { NoneExists, ReferenceNotExistent, SecondNotExistent, SecondIsNewer, SecondIsOlder, Equal }
        public static object Load(string fileName, string workingFolder, Func<string, string, object> deserializer)
        => deserializer(fileName, workingFolder);
        public static object Load(string fileName, string workingFolder, Func<string, object> deserializer)
        {
            string path = Path.Combine(workingFolder, fileName);
            return deserializer(path);
        }
        public static ErrorE Delete(string fileName, string sharedFolder, string workingFolder, string sharedBackupFolder = null, string workingBackupFolder = null)
        {
            // Each folder is optional: a null or empty folder, or a folder without the file, is
            // skipped, so Success only means that no deletion threw.
            if (string.IsNullOrEmpty(fileName)) return ErrorE.InvalidFileName;
            if (!string.IsNullOrEmpty(sharedFolder) && System.IO.File.Exists(Path.Combine(sharedFolder, fileName))) System.IO.File.Delete(Path.Combine(sharedFolder, fileName));
            if (!string.IsNullOrEmpty(workingFolder) && System.IO.File.Exists(Path.Combine(workingFolder, fileName))) System.IO.File.Delete(Path.Combine(workingFolder, fileName));
            if (!string.IsNullOrEmpty(sharedBackupFolder) && System.IO.File.Exists(Path.Combine(sharedBackupFolder, fileName))) System.IO.File.Delete(Path.Combine(sharedBackupFolder, fileName));
            if (!string.IsNullOrEmpty(workingBackupFolder) && System.IO.File.Exists(Path.Combine(workingBackupFolder, fileName))) System.IO.File.Delete(Path.Combine(workingBackupFolder, fileName));
            return ErrorE.Success;
        }
        public static ErrorE ForceUpdate(string fileName, string sharedFolder, string workingFolder = null, string workingBackupFolder = null)
        {
            // All three folders must exist. Directory.Exists returns false for null, so omitting
            // the optional working folders yields InvalidWorkingFolder or
            // InvalidWorkingBackupFolder.
            if (!Directory.Exists(sharedFolder)) return ErrorE.InvalidSharedFolder;
            if (!Directory.Exists(workingFolder)) return ErrorE.InvalidWorkingFolder;
            if (!Directory.Exists(workingBackupFolder)) return ErrorE.InvalidWorkingBackupFolder;
            string sharedFilePath = Path.Combine(sharedFolder, fileName);
            string workingFilePath = Path.Combine(workingFolder, fileName);
            string workingBackupFilePath = Path.Combine(workingBackupFolder, fileName);
            if (!System.IO.File.Exists(sharedFilePath)) return ErrorE.InvalidSharedFilePath;
            // Backup runs before the copy so the old working file is archived before File.Copy
            // overwrites the working path.
            Backup(fileName, workingFolder, workingBackupFolder);
            System.IO.File.Copy(sharedFilePath, workingFilePath, true);
            return ErrorE.Success;
        }
        /// <summary>
        /// Archives originFolder/fileName only when the origin file exists, the backup folder
        /// exists, and the backup copy is missing or FileCompare.CompareFilesWithHash returns
        /// false. It refreshes the copy under the plain name and moves the origin to a timestamped
        /// name, so the file leaves originFolder. It always returns Success.
        /// </summary>
        static ErrorE Backup(string fileName, string originFolder, string backupFolder)
        {
            string originFilePath = Path.Combine(originFolder, fileName);
            string backupFilePath = Path.Combine(backupFolder, fileName);
            if (System.IO.File.Exists(originFilePath) && !string.IsNullOrEmpty(backupFolder) && Directory.Exists(backupFolder))
            {
                if (!System.IO.File.Exists(backupFilePath) || !FileCompare.CompareFilesWithHash(originFilePath, Path.Combine(backupFolder, fileName)))
                {
                    // ChangeExtension replaces the extension with stamp plus extension, so
                    // "data.xml" becomes "data.yyyyMMdd-HHmmss.xml" in local time, and a name
                    // without an extension just gains ".yyyyMMdd-HHmmss".
                    string timestampedFileName = Path.ChangeExtension(fileName, System.DateTime.Now.ToString("yyyyMMdd-HHmmss") + Path.GetExtension(fileName));
                    // Copy must come before Move: the copy refreshes the untimestamped backup, and
                    // the move then takes the origin out of its folder.
                    System.IO.File.Copy(originFilePath, Path.Combine(backupFolder, fileName), true);
                    System.IO.File.Move(originFilePath, Path.Combine(backupFolder, timestampedFileName));
                }
            }
            return ErrorE.Success;
        }
        public static ErrorE Save(string fileName, string workingFolder)
        {
            if (!Directory.Exists(workingFolder)) return ErrorE.InvalidWorkingFolder;
            if (!System.IO.File.Exists(Path.Combine(workingFolder, fileName))) return ErrorE.InvalidWorkingFilePath;


            return ErrorE.Success;
        }
        public static ErrorE Rename(string oldFileName, string newFileName, string workingFolder, string sharedFolder)
        {
            if (!Directory.Exists(workingFolder)) return ErrorE.InvalidWorkingFolder;
            if (!Directory.Exists(sharedFolder)) return ErrorE.InvalidSharedFolder;
            // Renames by copy and delete, first in the working folder and then in the shared
            // folder. File.Copy without overwrite throws if the new name already exists, which
            // leaves the old file in place.
            string oldFilePath = Path.Combine(workingFolder, oldFileName);
            if (System.IO.File.Exists(oldFilePath))
            {
                string newFilePath = Path.Combine(workingFolder, newFileName);
                System.IO.File.Copy(oldFilePath, newFilePath);
                System.IO.File.Delete(oldFilePath);
            }
            oldFilePath = Path.Combine(sharedFolder, oldFileName);
            if (System.IO.File.Exists(oldFilePath))
            {
                string newFilePath = Path.Combine(sharedFolder, newFileName);
                System.IO.File.Copy(oldFilePath, newFilePath);
                System.IO.File.Delete(oldFilePath);
            }

            return ErrorE.Success;
        }
        public static ErrorE Commit(string fileName, string sharedFolder, string workingFolder, string sharedBackupFolder = null, string workingBackupFolder = null)
        {
            if (!Directory.Exists(sharedFolder)) return ErrorE.InvalidSharedFolder;
            if (!Directory.Exists(workingFolder)) return ErrorE.InvalidWorkingFolder;

            // Backup folders are optional: a null or empty value skips the check, but a named
            // folder must exist.
            if (!string.IsNullOrEmpty(sharedBackupFolder) && !Directory.Exists(sharedBackupFolder)) return ErrorE.InvalidSharedBackupFolder;
            if (!string.IsNullOrEmpty(workingBackupFolder) && !Directory.Exists(workingBackupFolder)) return ErrorE.InvalidWorkingBackupFolder;

            string sharedFilePath = Path.Combine(sharedFolder, fileName);
            string workingFilePath = Path.Combine(workingFolder, fileName);

            return ErrorE.Success;
        }
        static FileStateE CheckVersionByLastWriteTime(string referenceFilePath, string secondFilePath)
        {
            // Checking this case first reports both files missing as NoneExists rather than
            // ReferenceNotExistent.
            if (!System.IO.File.Exists(referenceFilePath) && !System.IO.File.Exists(secondFilePath)) return FileStateE.NoneExists;
            if (!System.IO.File.Exists(referenceFilePath)) return FileStateE.ReferenceNotExistent;
            if (!System.IO.File.Exists(secondFilePath)) return FileStateE.SecondNotExistent;


            FileInfo referenceFile = new FileInfo(referenceFilePath);
            FileInfo secondFile = new FileInfo(secondFilePath);

            // Comparing UTC times keeps daylight-saving shifts out of the result; a reference
            // written later than the second file gives SecondIsOlder.
            if (referenceFile.LastWriteTimeUtc > secondFile.LastWriteTimeUtc) return FileStateE.SecondIsOlder;
            if (referenceFile.LastWriteTimeUtc < secondFile.LastWriteTimeUtc) return FileStateE.SecondIsNewer;
            return FileStateE.Equal;
        }
    }
}
