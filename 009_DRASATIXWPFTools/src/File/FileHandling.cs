/*
 * Collects file paths from folders into a shared list tagged with a scope and purpose, and offers
 * static helpers that delete, copy, move and back up files one at a time or in batches. All
 * instance ReadFiles overloads funnel into one generic worker that appends to Files and recomputes
 * how often each file name occurs across everything read so far. The static side is layered: batch
 * methods loop over single-file methods, which work out a target path and an overwrite or delete
 * decision, and path-level methods do the I/O inside a try block. Those path-level I/O failures
 * become a false result and an optional error report, so batches keep going past a bad file.
 */
using DRASATIX.WPF.Tools.UserControls.Progress;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace DRASATIX.WPF.Tools.File
{
    /// <summary>
    /// A class that provides general file methods like ReadFiles, Move, Copy etc.
    /// </summary>
    public class FileHandling
    {
        #region properties

        /// <summary>
        /// Grows with every ReadFiles call and is never cleared here, so reading a second set of
        /// folders appends to the first and Occurrence counts span both.
        /// </summary>
        public List<FileInfoBase> Files { get; set; } = new List<FileInfoBase>();        

        #endregion

        #region Vars

        /// <summary>
        /// Tags a folder, and every file read from it, with the role it plays; ReadFiles copies it
        /// from the PathInfo onto each FileInfoBase.
        /// </summary>
        public enum ScopeE
        {
            Undefined,
            ToProcess,
            Control
        }

        public enum PurposeE
        {
            Undefined,
            Work,
            Backup,
            ToDelete,
            ToReactivate,
            ToSynchronize
        }

        /// <summary>
        /// Describes a folder to search, or a file in the derived class; only Path is used for I/O,
        /// while Scope and Purpose are carried along as tags.
        /// </summary>
        public class PathInfo
        {
            public string Path { get; set; }
            public ScopeE Scope { get; set; }
            public PurposeE Purpose { get; set; }
        }

        public class FileInfoBase : PathInfo
        {
            /// <summary>
            /// These values are computed from Path on each access, so changing Path changes them
            /// all; FileDate queries the file system on every read rather than caching.
            /// </summary>
            public string Directory => System.IO.Path.GetDirectoryName(Path);
            public string FileNameWithoutExtension => System.IO.Path.GetFileNameWithoutExtension(Path);
            public string FileName => System.IO.Path.GetFileName(Path);
            public DateTime FileDate => System.IO.File.GetLastWriteTime(Path);
            /// <summary>
            /// How many entries in Files share this file name, extension included, regardless of
            /// folder; it stays 0 until DetectOccurrence runs, so objects made by Convert or
            /// Backup&lt;T&gt; keep 0.
            /// </summary>
            public int Occurrence { get; set; } = 0;

            /// <summary>
            /// Produces text such as "ToProcess | Work | 2 | C:\in\a.txt" for display or logging.
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0} | {1} | {2} | {3}",
                        this.Scope,
                        this.Purpose,
                        this.Occurrence,
                        Path);
            }
        }

        /// <summary>
        /// One row of the file sync dialog: a file, the party (location) holding it, its sync state
        /// and how current it is.
        /// </summary>
        public class FileDialogResultInfo : FileInfoBase
        {
            public string Party { get; set; }
            public FileSync.FileStateE State { get; set; }
            public string Actuality { get; set; }
        }

        /// <summary>
        /// The row the file sync dialog shows for this file handling.
        /// </summary>
        public FileDialogResultInfo FileDialogResult { get; set; }

        #endregion

        #region ReadFiles

        /// <summary>
        /// Every ReadFiles overload wraps its arguments into a list of PathInfo and a list of
        /// patterns and ends in ReadFiles&lt;T&gt;(List&lt;PathInfo&gt;, List&lt;string&gt;); the
        /// non-generic ones use FileInfoBase as the element type.
        /// </summary>
        public int ReadFiles(string folder, string filePattern = "*", ScopeE scope = ScopeE.Undefined, PurposeE purpose = PurposeE.Undefined)
        {
            return this.ReadFiles<FileInfoBase>(folder, filePattern, scope, purpose);
        }

        /// <summary>
        /// The type parameter lets callers fill Files with a subclass such as FileDialogResultInfo;
        /// it needs a parameterless constructor because entries are created with new T().
        /// </summary>
        public int ReadFiles<T>(string folder, string filePattern = "*", ScopeE scope = ScopeE.Undefined, PurposeE purpose = PurposeE.Undefined) where T : FileInfoBase, new()
        {
            var folders = new List<PathInfo>() { new PathInfo() { Path = folder, Scope = scope, Purpose = purpose } };
            return ReadFiles<T>(folders, filePattern);
        }

        public int ReadFiles(string folder, List<string> filePatterns, ScopeE scope = ScopeE.Undefined, PurposeE purpose = PurposeE.Undefined)
        {
            return this.ReadFiles<FileInfoBase>(folder, filePatterns, scope, purpose);
        }

        public int ReadFiles<T>(string folder, List<string> filePatterns, ScopeE scope = ScopeE.Undefined, PurposeE purpose = PurposeE.Undefined) where T : FileInfoBase, new()
        {
            var folders = new List<PathInfo>() { new PathInfo() { Path = folder, Scope = scope, Purpose = purpose } };
            return ReadFiles<T>(folders, filePatterns);
        }

        public int ReadFiles(List<string> folders, string filePattern = "*", ScopeE scope = ScopeE.Undefined, PurposeE purpose = PurposeE.Undefined)
        {
            return this.ReadFiles<FileInfoBase>(folders, filePattern, scope, purpose);
        }

        /// <summary>
        /// Every folder in the list gets the same scope and purpose; the List&lt;PathInfo&gt;
        /// overloads are the way to tag folders differently.
        /// </summary>
        public int ReadFiles<T>(List<string> folders, string filePattern = "*", ScopeE scope = ScopeE.Undefined, PurposeE purpose = PurposeE.Undefined) where T : FileInfoBase, new()
        {
            var folderInfos = new List<PathInfo>();
            foreach (var folder in folders) { folderInfos.Add(new PathInfo() { Path = folder, Scope = scope, Purpose = purpose }); }
            return ReadFiles<T>(folderInfos, filePattern);
        }

        public int ReadFiles(List<string> folders, List<string> filePatterns, ScopeE scope = ScopeE.Undefined, PurposeE purpose = PurposeE.Undefined)
        {
            return this.ReadFiles<FileInfoBase>(folders, filePatterns, scope, purpose);
        }

        public int ReadFiles<T>(List<string> folders, List<string> filePatterns, ScopeE scope = ScopeE.Undefined, PurposeE purpose = PurposeE.Undefined) where T : FileInfoBase, new()
        {
            var folderInfos = new List<PathInfo>();
            foreach (var folder in folders) { folderInfos.Add(new PathInfo() { Path = folder, Scope = scope, Purpose = purpose }); }
            return ReadFiles<T>(folderInfos, filePatterns);
        }
        
        public int ReadFiles(List<PathInfo> folders, string filePattern)
        {
            return this.ReadFiles<FileInfoBase>(folders, filePattern);
        }

        public int ReadFiles<T>(List<PathInfo> folders, string filePattern) where T : FileInfoBase, new()
        {
            return ReadFiles<T>(folders, new List<string> { filePattern } );
        }

        public int ReadFiles(List<PathInfo> folders, List<string> filePatterns)
        {
            return this.ReadFiles<FileInfoBase>(folders, filePatterns);
        }

        /// <summary>
        /// Returns the total size of Files after this call, not the number of files just found,
        /// because the list keeps earlier results.
        /// </summary>
        public int ReadFiles<T>(List<PathInfo> folders, List<string> filePatterns) where T : FileInfoBase, new()
        {
            foreach (var folder in folders)
            {
                // The try is per folder: a missing or inaccessible folder or an invalid pattern
                // writes the message to the console and the loop moves on, so the caller only sees
                // a smaller count.
                try
                {
                    foreach (var search in filePatterns)
                    {
                        // Only the folder itself is searched, not subfolders. Patterns are
                        // searched independently, so a.txt matching both "*.txt" and "a*" is added
                        // twice and counted twice by DetectOccurrence.
                        foreach (var filePath in Directory.EnumerateFiles(folder.Path, search, SearchOption.TopDirectoryOnly))
                        {
                            // Entries added before an exception in this folder stay in Files.
                            Files.Add(new T() { Path = filePath, Scope = folder.Scope, Purpose = folder.Purpose });
                        }
                    }

                    // Recomputes Occurrence over the whole list after each folder, so later
                    // folders raise the counts of earlier entries; when a folder throws this is
                    // skipped, and only the next successful folder brings counts up to date.
                    DetectOccurrence();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }

            return Files.Count();
        }

        /// <summary>
        /// Compares every entry with every other by file name and extension using exact,
        /// case-sensitive string equality, so the cost grows with the square of the list size.
        /// Example: C:\in\x.txt and D:\bak\x.txt both get 2, while X.TXT is counted separately.
        /// </summary>
        private void DetectOccurrence()
        {
            foreach (var file in Files)
            {
                var fileNameWithExtension = System.IO.Path.GetFileName(file.Path);
                var occurrence = Files.Count(f => System.IO.Path.GetFileName(f.Path) == fileNameWithExtension);
                file.Occurrence = occurrence;
            }
        }

        /// <summary>
        /// Wraps plain paths as FileInfoBase so the string overloads of Delete, Copy, Move and
        /// Backup can reuse the object-based ones; nothing is checked on disk.
        /// </summary>
        public static List<FileInfoBase> Convert(IEnumerable<string> filePaths, ScopeE scope = ScopeE.Undefined, PurposeE purpose = PurposeE.Undefined)
        {
            var filesInternals = new List<FileHandling.FileInfoBase>();
            foreach (var file in filePaths)
            {
                filesInternals.Add(
                    new FileHandling.FileInfoBase() 
                    { 
                        Path = file, Scope = scope, Purpose = purpose
                    });
            }

            return filesInternals;
        }

        #endregion

        #region Delete

        public static bool Delete(IEnumerable<string> filePaths, Func<FileInfoBase, bool> DeleteCondition = null, IProgress<ProgressInfoBase> progress = null)
        {
            return Delete(Convert(filePaths), DeleteCondition, progress);
        }

        /// <summary>
        /// Tries every file even after a failure and returns false if any one failed; the closing
        /// empty detail report lets a progress display clear the last file name.
        /// </summary>
        public static bool Delete(IEnumerable<FileInfoBase> files, Func<FileInfoBase, bool> DeleteCondition = null, IProgress<ProgressInfoBase> progress = null)
        {
            var result = true;
            foreach (var file in files)
            {
                if (!FileHandling.Delete(file, DeleteCondition, progress))
                {
                    result = false;
                }
            }

            if (progress != null)
                progress.Report(new ProgressInfoDetail() { Message = string.Empty });

            return result;
        }

        /// <summary>
        /// A null DeleteCondition means delete unconditionally; the condition runs before any
        /// existence check and outside any try, so it may see absent paths and its exceptions reach
        /// the caller.
        /// </summary>
        public static bool Delete(FileInfoBase file, Func<FileInfoBase, bool> DeleteCondition, IProgress<ProgressInfoBase> progress = null)
        {
            var check = DeleteCondition == null ? true : DeleteCondition(file);
            return Delete(file.Path, check, progress);
        }

        /// <summary>
        /// Returns true both when the file was deleted and when nothing was done because it is
        /// missing or deleteCondition is false; only an exception from the file system gives false
        /// plus an error report.
        /// </summary>
        public static bool Delete(string file, bool deleteCondition = true, IProgress<ProgressInfoBase> progress = null)
        {
            var result = true;
            string filename = System.IO.Path.GetFileName(file);

            try
            {
                if (progress != null)
                    progress.Report(new ProgressInfoDetail() { Message = filename });

                // The non-short-circuit & still calls File.Exists when deleteCondition is false;
                // the outcome is the same.
                if (System.IO.File.Exists(file) & deleteCondition)
                {
                    System.IO.File.Delete(file);
                }
            }
            catch
            {
                if (progress != null)
                    progress.Report(new ProgressInfoError() { Message = $"!!!Error: Could not delete file {filename} ({file})" });

                result = false;
            }

            return result;
        }

        #endregion

        #region Copy

        public static bool Copy(IEnumerable<string> sourceFilePaths, string destinationFolder, Func<FileInfoBase, string, bool> OverwriteCondition = null, IProgress<ProgressInfoBase> progress = null)
        {
            return Copy(Convert(sourceFilePaths), destinationFolder, OverwriteCondition, progress);
        }

        public static bool Copy(IEnumerable<FileInfoBase> filesToProcess, string destinationFolder, Func<FileInfoBase, string, bool> OverwriteCondition = null, IProgress<ProgressInfoBase> progress = null)
        {
            var result = true;
            foreach (var file in filesToProcess)
            {
                if (!FileHandling.Copy(file, destinationFolder, OverwriteCondition, progress))
                {
                    result = false;
                }
            }

            if (progress != null)
                progress.Report(new ProgressInfoDetail() { Message = string.Empty });

            return result;
        }

        public static bool Copy(FileInfoBase file, string destinationFolder, Func<FileInfoBase, string, bool> OverwriteCondition = null, IProgress<ProgressInfoBase> progress = null)
        {                        
            var destinationFilePath = System.IO.Path.Combine(destinationFolder, System.IO.Path.GetFileName(file.Path));

            var overwriteCondition = true;
            // OverwriteCondition is asked only when the target already exists, and a null callback
            // means overwrite; it runs outside any try, so an exception from it reaches the
            // caller.
            if (System.IO.File.Exists(destinationFilePath))
            {
                overwriteCondition = OverwriteCondition == null ? true : OverwriteCondition(file, destinationFilePath);
            }

            return Copy(file.Path, destinationFilePath, overwriteCondition, progress);
        }

        /// <summary>
        /// Returns true without copying when the source is missing or when the target exists and
        /// overwriting is not allowed.
        /// </summary>
        public static bool Copy(string sourceFilePath, string destinationFilePath, bool overwriteCondition = true, IProgress<ProgressInfoBase> progress = null)
        {
            var result = true;
            string filename = System.IO.Path.GetFileName(sourceFilePath);

            try
            {
                if (progress != null)
                    progress.Report(new ProgressInfoDetail() { Message = filename });

                // Copies when the source exists and either the target is absent or overwriting is
                // allowed; the flag is passed to File.Copy, whose no-overwrite case only arises
                // here when the target was absent at the check.
                if (System.IO.File.Exists(sourceFilePath) & (!System.IO.File.Exists(destinationFilePath) | overwriteCondition))
                {
                    System.IO.File.Copy(sourceFilePath, destinationFilePath, overwriteCondition);
                }
            }
            catch
            {
                if (progress != null)
                    progress.Report(new ProgressInfoError() { Message = $"!!!Error: Could not copy file {filename} ({sourceFilePath}) to {destinationFilePath})" });

                result = false;
            }

            return result;
        }

        #endregion

        #region Move

        public static bool Move(IEnumerable<string> sourceFilePaths, string destinationFolder, Func<FileInfoBase, string, bool> OverwriteCondition = null, IProgress<ProgressInfoBase> progress = null)
        {
            return Move(Convert(sourceFilePaths), destinationFolder, OverwriteCondition, progress);
        }

        public static bool Move(IEnumerable<FileInfoBase> filesToProcess, string destinationFolder, Func<FileInfoBase, string, bool> OverwriteCondition = null, IProgress<ProgressInfoBase> progress = null)
        {
            var result = true;
            foreach (var file in filesToProcess)
            {
                if (!FileHandling.Move(file, destinationFolder, OverwriteCondition, progress))
                {
                    result = false;
                }
            }

            if (progress != null)
                progress.Report(new ProgressInfoDetail() { Message = string.Empty });

            return result;
        }

        public static bool Move(FileInfoBase file, string destinationFolder, Func<FileInfoBase, string, bool> OverwriteCondition = null, IProgress<ProgressInfoBase> progress = null)
        {            
            // Builds the target path and asks OverwriteCondition exactly as the single-file Copy
            // does.
            var destinationFilePath = System.IO.Path.Combine(destinationFolder, System.IO.Path.GetFileName(file.Path));

            var overwriteCondition = true;
            if (System.IO.File.Exists(destinationFilePath))
            {
                overwriteCondition = OverwriteCondition == null ? true : OverwriteCondition(file, destinationFilePath);
            }
            
            return Move(file.Path, destinationFilePath, overwriteCondition, progress);
        }

        public static bool Move(string sourceFilePath, string destinationFilePath, bool overwriteCondition = true, IProgress<ProgressInfoBase> progress = null)
        {
            var result = true;            
            string filename = System.IO.Path.GetFileName(sourceFilePath);

            try
            {
                if (progress != null)
                    progress.Report(new ProgressInfoDetail() { Message = filename });

                // An existing target is deleted first when overwriting is allowed, because
                // File.Move is called without an overwrite option; if overwriting is not allowed
                // the move is skipped, the source stays put and the method still returns true.
                if (System.IO.File.Exists(sourceFilePath))
                {
                    if (System.IO.File.Exists(destinationFilePath) & overwriteCondition)
                    {
                        System.IO.File.Delete(destinationFilePath);
                    }
                    // Checked again so the move runs either after a successful delete or when the
                    // target never existed.
                    if (!System.IO.File.Exists(destinationFilePath))
                    {
                        System.IO.File.Move(sourceFilePath, destinationFilePath);
                    }
                }
            }
            catch
            {
                if (progress != null)
                    progress.Report(new ProgressInfoError() { Message = $"!!!Error: Could not move file {filename} ({sourceFilePath}) to {destinationFilePath})" });

                result = false;
            }

            return result;
        }

        #endregion

        #region MoveUnreadable

        /// <summary>
        /// Calls CanReadFile for each file and moves the ones it rejects into moveFolder under
        /// their own name, passing overwrite straight to Move; files it accepts are left where they
        /// are.
        /// </summary>
        public static bool MoveUnreadable(IEnumerable<FileInfoBase> filesToProcess, string moveFolder, Func<FileInfoBase, bool> CanReadFile, bool overwrite = true, IProgress<ProgressInfoBase> progress = null)
        {
            var result = true;
            foreach (var file in filesToProcess)
            {
                if (!CanReadFile(file))
                {
                    // Move reports its own progress and any error message for this file.
                    Move(file.Path, Path.Combine(moveFolder, file.FileName), overwrite, progress);
                }
            }

            if (progress != null)
                progress.Report(new ProgressInfoDetail() { Message = string.Empty });

            return result;
        }

        #endregion

        #region Backup

        public static bool Backup(IEnumerable<string> sourceFilePaths, string backupFolder, Func<FileInfoBase, string, string> GetBackupFilePath, bool overwrite = true, IProgress<ProgressInfoBase> progress = null)
        {
            return Backup(Convert(sourceFilePaths), backupFolder, GetBackupFilePath, overwrite, progress);
        }

        /// <summary>
        /// GetBackupFilePath receives each file and backupFolder and returns the full target path;
        /// returning null skips that file without counting as a failure.
        /// </summary>
        public static bool Backup(IEnumerable<FileInfoBase> filesToProcess, string backupFolder, Func<FileInfoBase, string, string> GetBackupFilePath, bool overwrite = true, IProgress<ProgressInfoBase> progress = null)
        {
            var result = true;
            foreach (var file in filesToProcess)
            {
                if (!FileHandling.Backup(file, backupFolder, GetBackupFilePath, overwrite, progress))
                {
                    result = false;
                }
            }

            if (progress != null)
                progress.Report(new ProgressInfoDetail() { Message = string.Empty });

            return result;
        }

        public static bool Backup(FileInfoBase file, string backupFolder, Func<FileInfoBase, string, string> GetBackupFilePath, bool overwrite = true, IProgress<ProgressInfoBase> progress = null)
        {
            var destinationFilePath = GetBackupFilePath(file, backupFolder);
            return Backup(file.Path, destinationFilePath, overwrite, progress);
        }

        /// <summary>
        /// Builds a T from the path so the callback can receive a subclass; only Path is set, so
        /// Scope and Purpose are Undefined and Occurrence is 0.
        /// </summary>
        public static bool Backup<T>(string sourceFilePath, string backupFolder, Func<FileInfoBase, string, string> GetBackupFilePath, bool overwrite = true, IProgress<ProgressInfoBase> progress = null) where T : FileInfoBase, new()
        {
            T fileInfoBase = new T() { Path = sourceFilePath };
            var backupFilePath = GetBackupFilePath(fileInfoBase, backupFolder);
            return Backup(fileInfoBase.Path, backupFilePath, overwrite, progress);
        }

        public static bool Backup(string sourceFilePath, string backupFilePath, bool overwrite = true, IProgress<ProgressInfoBase> progress = null)
        {
            var result = true;
            string filename = System.IO.Path.GetFileName(sourceFilePath);
            if (progress != null)
                progress.Report(new ProgressInfoDetail() { Message = filename });

            // Copy gets no progress object, so only this method's messages appear; with overwrite
            // false and an existing backup, Copy leaves it and returns true, so no error is
            // reported.
            if (backupFilePath != null && !Copy(sourceFilePath, backupFilePath, overwrite))
            {
                if (progress != null)
                    progress.Report(new ProgressInfoError() { Message = $"!!!Error: Could not backup file {filename} ({sourceFilePath}) to {backupFilePath})" });

                result = false;
            }

            return result;
        }

        #endregion

        #region Compare

        /// <summary>
        /// Loads both files fully into memory and compares them byte by byte, so files of different
        /// length are unequal; I/O errors such as a missing file propagate instead of yielding
        /// false.
        /// </summary>
        public static bool HasSameContent(string filePath1, string filePath2)
        {
            return System.IO.File.ReadAllBytes(filePath1).SequenceEqual(System.IO.File.ReadAllBytes(filePath2));
        }

        #endregion

        #region Examples

        /// <summary>
        /// Shows a two-step read: first the working files in source, then copies of them in
        /// destination, all gathered in one Files list.
        /// </summary>
        public static void Example_ReadFiles()
        {
            var source = @".\source";
            var destination = @".\destination";

            var fileHandling = new FileHandling();

            // search relevant files
            List<PathInfo> folders = new List<PathInfo>();

            folders.Add(new PathInfo() { Scope = FileHandling.ScopeE.ToProcess, Purpose = FileHandling.PurposeE.Work, Path = source });
            fileHandling.ReadFiles<FileInfoBase>(folders, "*.ExtXYZ");

            folders.Clear();
            folders.Add(new PathInfo() { Scope = FileHandling.ScopeE.Control, Purpose = FileHandling.PurposeE.Backup, Path = destination });

            var backupPattern = new List<string>();
            // Reduces every found path to its bare file name, e.g. C:\src\report.ExtXYZ to
            // report.ExtXYZ.
            backupPattern = fileHandling.Files.Select(f => f.Path).ToList().Select(c => { c = System.IO.Path.GetFileName(c); return c; }).ToList();
            // Widens each name into a pattern, so report.ExtXYZ becomes report*.ExtXYZ and matches
            // both report.ExtXYZ and report_1.ExtXYZ in destination.
            backupPattern = backupPattern.Select(c => { c = c.Replace(".ExtXYZ", "*.ExtXYZ"); return c; }).ToList();
            // Identical names would otherwise search the same pattern twice and add the same
            // destination files twice.
            backupPattern = backupPattern.Distinct().ToList();

            // Appends the destination matches as Control/Backup; Occurrence counts exact names
            // only, so report.ExtXYZ in both folders gets 2 while report_1.ExtXYZ gets 1. With no
            // source files the pattern list is empty and nothing is added.
            fileHandling.ReadFiles<FileInfoBase>(folders, backupPattern);
        }

        #endregion
    }
}
