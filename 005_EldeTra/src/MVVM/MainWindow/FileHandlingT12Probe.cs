using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DRASATIX.WPF.Tools.File;
using System.Windows;
using EldeTra.MVVM._Lib;
using DRASATIX.WPF.Tools.UserControls.Progress;
using EldeTra.MVVM.Settings;

namespace EldeTra.MVVM.MainWindow
{
    /// <summary>
    /// Holds only static members; every operation receives its folders as arguments, and the only
    /// state shared between calls is the logger.
    /// </summary>
    public class FileHandlingT12Probe
    {

        #region Globals

        /// <summary>
        /// Records exceptions caught in Synchronize and CanReadFile.
        /// </summary>
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();


        #endregion




        #region Synchronize

        /// <summary>
        /// synchronize T12 probe files
        /// </summary>
        /// <param name="localT12ProbeFolder"></param>
        /// <param name="serverT12ProbeFolder"></param>
        /// <param name="progress"></param>
        /// <param name="waitBeforeClosingWindowInMs"></param>
        public static bool Synchronize(
            string localT12ProbeFolder,
            string serverT12ProbeFolder,
            IProgress<ProgressInfoBase> progress = null,
            int waitBeforeClosingWindowInMs = 0)
        {

            // Starts true and every step is combined with the non-short-circuit &=, so a failing
            // step does not stop the later ones, and the result is false if any step returned
            // false.
            bool ok = true;

            // An exception, for example from creating a folder on an unreachable server path, ends
            // the run at that point: the remaining steps are skipped, the error is logged and
            // false is returned without a completion report.
            try
            {
                // A null or empty argument falls back to a fixed default folder; the local default
                // is relative, so it resolves against the process's current directory.
                string serverFolder = !string.IsNullOrEmpty(serverT12ProbeFolder) ? serverT12ProbeFolder : @"n:\LABOR\___TRANSFER___\tester\Test\TempProbes\";
                string localFolder = !string.IsNullOrEmpty(localT12ProbeFolder) ? localT12ProbeFolder : @".\settings\T12\probes\";

                // Combining with an empty string returns the first path unchanged, so this is the
                // server folder itself; the subfolder names below are resolved inside it.
                string internalFolder = Path.Combine(serverFolder, @"");
                string internalUnreadableFolder = Path.Combine(serverFolder, @"Unreadable\");
                string internalBackupFolder = Path.Combine(serverFolder, @"Backup\");
                string internalDeleteFolder = Path.Combine(serverFolder, @"Delete\");

                string localdFolder = Path.Combine(localFolder, @"");
                string localUnreadableFolder = Path.Combine(localFolder, @"Unreadable\");
                string localBackupFolder = Path.Combine(localFolder, @"Backup\");
                string localDeleteFolder = Path.Combine(localFolder, @"Delete\");

                // Exists only on the local side: ReactivateSingleFile fills it and the
                // reactivation phase below copies its files to the server and then empties it.
                string localReactivationFolder = Path.Combine(localFolder, @"Reactivation\");

                // create folders
                if (!Directory.Exists(internalFolder)) { Directory.CreateDirectory(internalFolder); }
                // Directory.CreateDirectory also creates missing parent folders, so a missing
                // server or local root is built as well; creating all nine folders first lets
                // every later step read from and move into them.
                if (!Directory.Exists(internalUnreadableFolder)) { Directory.CreateDirectory(internalUnreadableFolder); }
                if (!Directory.Exists(internalBackupFolder)) { Directory.CreateDirectory(internalBackupFolder); }
                if (!Directory.Exists(internalDeleteFolder)) { Directory.CreateDirectory(internalDeleteFolder); }
                if (!Directory.Exists(localdFolder)) { Directory.CreateDirectory(localdFolder); }
                if (!Directory.Exists(localUnreadableFolder)) { Directory.CreateDirectory(localUnreadableFolder); }
                if (!Directory.Exists(localBackupFolder)) { Directory.CreateDirectory(localBackupFolder); }
                if (!Directory.Exists(localDeleteFolder)) { Directory.CreateDirectory(localDeleteFolder); }
                if (!Directory.Exists(localReactivationFolder)) { Directory.CreateDirectory(localReactivationFolder); }


                // move unreadable files
                if (progress != null)
                {
                    // Each phase reports a title here, and each step inside it reports its own
                    // action and result.
                    progress.Report(new ProgressInfoTitle() { Message = @"Move unreadable files [label][guid].[ymd-hms].T12Probe" });
                }
                // Runs first so that backups, deletions and copies only see files that passed
                // CanReadFile.
                ok &= MoveUnreadable(internalFolder, internalUnreadableFolder, progress, "  Unreadable [server] -> [server]\\Unreadable");
                ok &= MoveUnreadable(localdFolder, localUnreadableFolder, progress, "  Unreadable [local] -> [local]\\Unreadable");
                // Applies the same readability check to the local Unreadable folder, with the
                // server Unreadable folder as the target.
                ok &= MoveUnreadable(localUnreadableFolder, internalUnreadableFolder, progress, "  Unreadable [local] -> [server]\\Unreadable");


                // backup files first
                if (progress != null)
                {
                    progress.Report(new ProgressInfoTitle() { Message = @"Backup files [label][guid].[ymd-hms].T12Probe" });
                }
                // Runs before any deletion or overwrite, so the current version of each file gets
                // a timestamped copy before a later phase removes or replaces it.
                ok &= Backup(internalFolder, internalBackupFolder, progress, "  Backup [server] -> [server]\\Backup");
                ok &= Backup(localdFolder, localBackupFolder, progress, "  Backup [local] -> [local]\\Backup");


                // reactivate files
                if (progress != null)
                {
                    progress.Report(new ProgressInfoTitle() { Message = @"Reactivate files (move from delete folder)" });
                }
                // Uses the four-argument Delete, so matching files are deleted rather than
                // archived. Removing reactivated files from both Delete folders must happen before
                // the deletion phase; otherwise the name matching there would delete them again
                // from the server and local folders.
                ok &= Delete(localDeleteFolder, localReactivationFolder, progress, "  Delete [local\\Delete] based on [local]\\Reactivation");
                ok &= Delete(internalDeleteFolder, localReactivationFolder, progress, "  Delete  [server\\Delete] based on [local]\\Reactivation");
                // Reactivated files are copied to the server before the Reactivation folder is
                // emptied; the local copy then arrives through the later server-to-local copy.
                ok &= Copy(localReactivationFolder, internalFolder, progress, "  Copy [local]\\Reactivation -> [server]");
                ok &= Cleanup(localReactivationFolder, progress, "  Cleanup [local]\\Reactivation");


                // delete files based on deleted files
                if (progress != null)
                {
                    progress.Report(new ProgressInfoTitle() { Message = @"Delete files" });
                }
                // The five-argument Delete moves every processing-folder file whose name matches a
                // file in the control folder into the archive folder; here the archive is the
                // control folder itself.
                ok &= Delete(localdFolder, localDeleteFolder, localDeleteFolder, progress, "  Delete [local] based on [local]\\Delete");
                ok &= Delete(internalFolder, internalDeleteFolder, internalDeleteFolder, progress, "  Delete [server] based on [server]\\Delete");
                // Deletions recorded only in the local Delete folder are applied to the server,
                // and the matched server files are moved into the server Delete folder.
                ok &= Delete(internalFolder, localDeleteFolder, internalDeleteFolder, progress, "  Delete [server] based on [local]\\Delete");
                // Deletions recorded on the server reach the local folder, and the matched local
                // files land in the local Delete folder.
                ok &= Delete(localdFolder, internalDeleteFolder, localDeleteFolder, progress, "  Delete [local] based on [server]\\Delete");

                // cleanup delete folder
                if (progress != null)
                {
                    progress.Report(new ProgressInfoTitle() { Message = @"Cleanup removes all the files" });
                }
                // Only the local Delete folder is emptied; the server Delete folder keeps its
                // files, so later runs keep applying those deletions to the local folder.
                ok &= Cleanup(localDeleteFolder, progress, "  Cleanup [local]\\Delete");


                // copy files if they are newer
                if (progress != null)
                {
                    progress.Report(new ProgressInfoTitle() { Message = @"Copy files if they are newer" });
                }
                // Local-to-server runs first, so a newer local edit is already on the server when
                // the reverse pass compares timestamps.
                ok &= Copy(localdFolder, internalFolder, progress, "  Copy [local] -> [server]");
                ok &= Copy(internalFolder, localdFolder, progress, "  Copy [server] -> [local]");


                // backup files one more time (in case deleted folder was not emptied)
                if (progress != null)
                {
                    progress.Report(new ProgressInfoTitle() { Message = @"Backup files again" });
                }
                // Repeats the backup so that files that arrived or changed during the copy phase
                // also get a timestamped copy.
                ok &= Backup(internalFolder, internalBackupFolder, progress, "  Backup [server] -> [server]\\Backup");
                ok &= Backup(localdFolder, localBackupFolder, progress, "  Backup [local] -> [local]\\Backup");


                if (progress != null)
                {
                    // Converts the overall success flag into the final title message.
                    progress.Report(new ProgressInfoTitle()
                    {
                        Message = ProgressInfoResult.Convert(ok).Message,
                    });
                }


                // close progress window
                if (ok)
                {
                    // Only a fully successful run sleeps and then sends ProgressInfoCompleted;
                    // after a failure no completion is reported. With the default of 0 the sleep
                    // returns at once, and the sleep blocks the calling thread, which is a worker
                    // thread when called from DoTestAsync.
                    Thread.Sleep(waitBeforeClosingWindowInMs);

                    if (progress != null)
                    {
                        progress.Report(new ProgressInfoCompleted());
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error(@"Synchronize exception: " + exception.Message);
                ok = false;
            }

            return ok;
        }

        /// <summary>
        /// Shows the progress window, runs Synchronize on a thread-pool thread with the default
        /// folders unless paths are given, and hides the window afterwards.
        /// </summary>
        public async static Task<bool> DoTestAsync(
            string localT12ProbeFolder = @"",
            string serverT12ProbeFolder = "")
        {
            // Progress<T> captures the synchronization context of the thread that creates it, so
            // reports sent from the worker thread are handled on the caller's thread, which is
            // where the progress window is updated.
            var progress = new Progress<ProgressInfoBase>(p => ProgressStatic.UpdateProgress(p));
            ProgressStatic.ShowProgress(windowTitle: "Progress",
                                        title: "Synchronise T12 probe configurations (local <-> server)",
                                        min: 0,
                                        max: 12,
                                        value: 0,
                                        parentWindow: null);

            bool ok = false;

            // Synchronize catches its own exceptions, so the awaited task completes normally and
            // the window is hidden after every run.
            bool result = await Task.Run(() =>
            {
                ok = Synchronize(localT12ProbeFolder: localT12ProbeFolder,
                                 serverT12ProbeFolder: serverT12ProbeFolder,
                                 progress: progress);

                return ok;
            });

            ok = result;

            // Runs after the await, on the captured context, whatever the result was.
            ProgressStatic.HideProgressSync();

            return ok;
        }

        #endregion




        #region Move unreadable files

        /// <summary>
        /// check whether file can be loaded
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <returns></returns>
        private static bool CanReadFile(FileHandling.FileInfoBase sourceFile)
        {
            // The as-cast gives null for any object that is not a FileInfoT12Probe, and calling
            // CanLoad on null then throws; the catch turns that, and any exception from CanLoad,
            // into false. Such files are therefore treated as unreadable and moved aside.
            try
            {
                return (sourceFile as FileInfoT12Probe).CanLoad();
            }
            catch (Exception exception)
            {
                Logger.Error(@"CanReadFile exception: " + exception.Message);
            }

            return false;
        }


        /// <summary>
        /// move unreadable
        /// </summary>
        /// <param name="sourceFolder"></param>
        /// <param name="destinationFolder"></param>
        /// <param name="progress"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public static bool MoveUnreadable(
            string sourceFolder,
            string destinationFolder,
            IProgress<ProgressInfoBase> progress = null,
            string description = "")
        {

            // The action line is only reported when there is both a sink and a non-empty
            // description; the result below is reported whenever a sink is present.
            if (progress != null && !string.IsNullOrEmpty(description))
            {
                progress.Report(new ProgressInfoAction() { Message = description });
            }

            bool ok = false;


            // get config files
            var configFileHandling = new FileHandling();
            // A single ToProcess entry for the source folder; only files matching *.T12Probe are
            // listed from it.
            List<FileHandling.PathInfo> listOfPaths = new List<FileHandling.PathInfo>
            {
                new FileHandling.PathInfo()
                {
                    Scope = FileHandling.ScopeE.ToProcess,
                    Purpose = FileHandling.PurposeE.Work,
                    Path = sourceFolder
                },
            };
            configFileHandling.ReadFiles<FileInfoT12Probe>(listOfPaths, @"*.T12Probe");


            // move unreadable files
            ok = FileHandling.MoveUnreadable(filesToProcess: configFileHandling.Files,
                                             moveFolder: destinationFolder,
                                             CanReadFile: CanReadFile,
                                             progress: progress);


            if (progress != null)
            {
                progress.Report(new ProgressInfoResult(ok: ok));
            }

            return ok;
        }

        #endregion




        #region Backup

        /// <summary>
        /// get back up file name
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="backupDir"></param>
        /// <returns></returns>
        private static string GetBackupFilePath(
            FileHandling.FileInfoBase sourceFile,
            string backupDir)
        {
            // Builds the backup name from the file name without its extension, the file's
            // LastModified time formatted as yyyyMMdd-HHmmss, and the original extension. For
            // example, Probe A.T12Probe becomes Probe A.<stamp>.T12Probe, and if that name is
            // taken by different content the next candidates are Probe A.<stamp>V1.T12Probe, Probe
            // A.<stamp>V2.T12Probe and so on.
            FileInfoT12Probe fileInfo = sourceFile as FileInfoT12Probe;

            try
            {
                var x = fileInfo.LastModified;
                var lm = fileInfo.LastModified.ToString(@"yyyyMMdd-HHmmss");
            }
            catch (Exception exception)
            {
            }

            string sourceFileExtension = Path.GetExtension(sourceFile.Path);
            string sourceFilePath = Path.Combine(backupDir, fileInfo.FileNameWithoutExtension + "." + fileInfo.LastModified.ToString(@"yyyyMMdd-HHmmss"));
            string backupFilePath = sourceFilePath + sourceFileExtension;

            // Starts at 1, so the first alternative name carries V1.
            int count = 1;

            // Each taken candidate is compared by content first, so the loop ends either at the
            // first free name or with null as soon as any existing candidate already holds
            // identical content. Running the backup twice on an unchanged file therefore adds no
            // second copy.
            while (File.Exists(backupFilePath))
            {
                // file exist already
                if (FileHandling.HasSameContent(filePath1: sourceFile.Path,
                                               filePath2: backupFilePath))
                {
                    // no backup
                    return null;
                }

                // file exist already but has different content
                backupFilePath = string.Format(@"{0}V{1}{2}", sourceFilePath, count, sourceFileExtension);
                count++;
            }

            return backupFilePath;
        }


        /// <summary>
        /// Backup files
        /// </summary>
        /// <param name="sourceFolder"></param>
        /// <param name="destinationFolder"></param>
        /// <param name="progress"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public static bool Backup(
            string sourceFolder,
            string destinationFolder,
            IProgress<ProgressInfoBase> progress = null,
            string description = "")
        {

            // Has the same structure as MoveUnreadable: list the *.T12Probe files in the source
            // folder, then let FileHandling.Backup process them, with GetBackupFilePath choosing
            // each target name.
            if (progress != null && !string.IsNullOrEmpty(description))
            {
                progress.Report(new ProgressInfoAction() { Message = description });
            }

            bool ok = false;


            // get files
            var fileHandling = new FileHandling();
            List<FileHandling.PathInfo> listOfPaths = new List<FileHandling.PathInfo>
            {
                new FileHandling.PathInfo()
                {
                    Scope = FileHandling.ScopeE.ToProcess,
                    Purpose = FileHandling.PurposeE.Work,
                    Path = sourceFolder
                },
            };
            fileHandling.ReadFiles<FileInfoT12Probe>(listOfPaths, @"*.T12Probe");


            // backup files
            ok = FileHandling.Backup(filesToProcess: fileHandling.Files,
                                     backupFolder: destinationFolder,
                                     GetBackupFilePath: GetBackupFilePath,
                                     progress: progress);


            if (progress != null)
            {
                progress.Report(new ProgressInfoResult(ok: ok));
            }

            return ok;
        }


        /// <summary>
        /// Backup file
        /// </summary>
        /// <param name="sourceFilePath"></param>
        /// <param name="destinationFolder"></param>
        /// <param name="progress"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public static bool BackupSingleFile(
            string sourceFilePath,
            string destinationFolder,
            IProgress<ProgressInfoBase> progress = null,
            string description = "")
        {
            // Backs up one file by path, using the same naming rule as the folder-level Backup, so
            // single-file and folder backups share names and duplicate detection.
            if (progress != null && !string.IsNullOrEmpty(description))
            {
                progress.Report(new ProgressInfoAction() { Message = description });
            }


            // backup files
            bool ok = FileHandling.Backup<FileInfoT12Probe>(sourceFilePath: sourceFilePath,
                                          backupFolder: destinationFolder,
                                          GetBackupFilePath: GetBackupFilePath,
                                          progress: progress);


            if (progress != null)
            {
                progress.Report(new ProgressInfoResult(ok: ok));
            }

            return ok;
        }

        #endregion




        #region Delete files

        /// <summary>
        /// delete T12 probe file with message box
        /// </summary>
        /// <param name="sourceFilePath"></param>
        /// <param name="deleteFolder"></param>
        /// <param name="backupFolder"></param>
        /// <param name="reactivationFolder"></param>
        /// <param name="progress"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public static bool DeleteSingleFileWithMessageBox(
            string sourceFilePath,
            string deleteFolder,
            string backupFolder,
            string reactivationFolder,
            IProgress<ProgressInfoBase> progress = null,
            string description = "")
        {
            // Asks for confirmation, backs the file up, moves it into the Delete folder, and
            // removes any waiting copy from the Reactivation folder. The MessageBox call blocks
            // until the user answers.
            if (progress != null && !string.IsNullOrEmpty(description))
            {
                progress.Report(new ProgressInfoAction() { Message = description });
            }

            // Starts true, so answering No returns true even though nothing was done.
            bool ok = true;

            // Built from the path alone; its Label is used in the prompt and its FileName is the
            // name kept in the Delete and Reactivation folders.
            FileInfoT12Probe fileInfo = new FileInfoT12Probe() { Path = sourceFilePath };

            // show message box
            if (MessageBox.Show(@"Are you sure you want to delete " + fileInfo.Label + @"?", @"Delete T12 probe", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                // backup file
                ok = BackupSingleFile(sourceFilePath: sourceFilePath,
                                      destinationFolder: backupFolder);

                // A failed backup stops the operation before anything is moved.
                if (ok)
                {
                    // move file to deleted folder
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(deleteFolder, fileInfo.FileName)));
                    // The file keeps its name in the Delete folder, which the name-based matching
                    // in Delete relies on during Synchronize.
                    ok = FileHandling.Move(sourceFilePath: sourceFilePath,
                                           destinationFilePath: Path.Combine(deleteFolder, fileInfo.FileName),
                                           progress: progress);


                    // delete old reactivation file if it exists already
                    string reactivationFilePath = Path.Combine(reactivationFolder, fileInfo.FileName);
                    // A copy left in the Reactivation folder would make the next Synchronize
                    // remove this file from the Delete folders and copy it back to the server,
                    // undoing the deletion.
                    if (System.IO.File.Exists(reactivationFilePath))
                    {
                        FileHandling.Delete(file: reactivationFilePath,
                                            progress: progress);
                    }
                }
            }

            return ok;
        }


        /// <summary>
        /// delete files based on another directory's files
        /// </summary>
        /// <param name="processingFolder"></param>
        /// <param name="controlFolder"></param>
        /// <param name="progress"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public static bool Delete(
            string processingFolder,
            string controlFolder,
            IProgress<ProgressInfoBase> progress = null,
            string description = "")
        {
            // Passes a null archive folder, which selects plain deletion in the overload below. A
            // call with a string as the third argument binds to the archiving overload instead.
            return Delete(processingFolder, controlFolder, null, progress, description);
        }


        /// <summary>
        /// delete files based on another directory's files
        /// </summary>
        /// <param name="processingFolder"></param>
        /// <param name="controlFolder"></param>
        /// <param name="archiveFolder"></param>
        /// <param name="progress"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public static bool Delete(
            string processingFolder,
            string controlFolder,
            string archiveFolder,
            IProgress<ProgressInfoBase> progress = null,
            string description = "")
        {

            if (progress != null && !string.IsNullOrEmpty(description))
            {
                progress.Report(new ProgressInfoAction() { Message = description });
            }

            // Lists the control folder's files first, then turns their names into search patterns
            // for the processing folder.
            bool ok = false;


            // get T12 probe files in control and processing folders
            var configFileHandling = new FileHandling();
            List<FileHandling.PathInfo> listOfPaths = new List<FileHandling.PathInfo>
            {
                new FileHandling.PathInfo()
                {
                    Scope = FileHandling.ScopeE.Control,
                    Purpose = FileHandling.PurposeE.ToDelete,
                    Path = controlFolder,
                },
            };
            // The control files are read with Scope Control, which is how they are told apart from
            // the processing files added by the second ReadFiles call on the same instance.
            configFileHandling.ReadFiles<FileInfoT12Probe>(listOfPaths, @"*.T12Probe");

            // The list is reused for the second read, so it is cleared to keep the control folder
            // from being listed again.
            listOfPaths.Clear();
            listOfPaths.Add(new FileHandling.PathInfo()
            {
                Scope = FileHandling.ScopeE.ToProcess,
                Purpose = FileHandling.PurposeE.Work,
                Path = processingFolder
            });
            // Only the file name is kept, so the control folder's location has no effect on
            // matching.
            List<string> filenameSearchPatternList = configFileHandling.Files.Select(f => f.Path).ToList().Select(c =>
            {
                c = Path.GetFileName(c);
                return c;
            }).ToList();

            filenameSearchPatternList = filenameSearchPatternList.Select(c =>
            {
                // Inserts a wildcard before the extension, so Probe A.T12Probe becomes Probe
                // A*.T12Probe and matches Probe A.T12Probe as well as timestamped names such as
                // Probe A.<stamp>.T12Probe in the processing folder. Replace is case-sensitive, so
                // a name with a differently cased extension stays an exact-name pattern.
                c = c.Replace(@".T12Probe", "*.T12Probe");
                return c;
            }).ToList();
            // Drops identical patterns, for example when several control files share a name up to
            // the extension's case.
            filenameSearchPatternList = filenameSearchPatternList.Distinct().ToList();
            configFileHandling.ReadFiles<FileInfoT12Probe>(listOfPaths, filenameSearchPatternList);


            // process files
            IEnumerable<FileHandling.FileInfoBase> files = configFileHandling.Files.Where(f => f.Scope == FileHandling.ScopeE.ToProcess);
            if (archiveFolder != null)
            {
                // The condition accepts every file, so each matched file is moved into the archive
                // folder; in Synchronize the archive is always a Delete folder.
                Func<FileHandling.FileInfoBase, string, bool> compareFiles = (sourceFile, destinationFilePath) =>
                {
                    return true;
                };
                ok = FileHandling.Move(filesToProcess: files, destinationFolder: archiveFolder, OverwriteCondition: compareFiles, progress: progress);
            }
            else
            {
                // Every matched processing file is deleted; this branch is used by the
                // reactivation phase to clear the Delete folders.
                Func<FileHandling.FileInfoBase, bool> isDeletable = (sourceFile) =>
                {
                    return true;
                };
                ok = FileHandling.Delete(files: files, DeleteCondition: isDeletable, progress: progress);
            }


            if (progress != null)
            {
                progress.Report(new ProgressInfoResult(ok: ok));
            }

            return ok;
        }

        /// <summary>
        /// delete file
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="archiveFolder"></param>
        /// <returns></returns>
        public static bool DeleteSingleFile(
            string filePath,
            string archiveFolder,
            IProgress<ProgressInfoBase> progress = null,
            string description = "")
        {

            // The file is moved or deleted by path alone, without listing any folder.
            if (progress != null && !string.IsNullOrEmpty(description))
            {
                progress.Report(new ProgressInfoAction() { Message = description });
            }

            bool ok = true;


            // delete file
            if (archiveFolder != null)
            {
                // archiveFolder is used as the full destination file path: its parent directory is
                // created and the file is moved to that path.
                Directory.CreateDirectory(Path.GetDirectoryName(archiveFolder));
                ok = FileHandling.Move(sourceFilePath: filePath,
                                       destinationFilePath: archiveFolder,
                                       progress: progress);
            }
            else
            {
                ok = FileHandling.Delete(file: filePath,
                                         progress: progress);
            }


            if (progress != null)
            {
                progress.Report(new ProgressInfoResult(ok: ok));
            }

            return ok;
        }

        /// <summary>
        /// cleanup directory
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="progress"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public static bool Cleanup(
            string folder,
            IProgress<ProgressInfoBase> progress = null,
            string description = "")
        {

            // Deletes every *.T12Probe file listed in the folder; Synchronize uses it to empty the
            // Reactivation folder and the local Delete folder.
            if (progress != null && !string.IsNullOrEmpty(description))
            {
                progress.Report(new ProgressInfoAction() { Message = description });
            }

            bool ok = false;


            // get files
            var fileHandling = new FileHandling();
            List<FileHandling.PathInfo> listOfPaths = new List<FileHandling.PathInfo>
            {
                new FileHandling.PathInfo()
                {
                    // Scope ToProcess with Purpose ToDelete; the files are passed to
                    // FileHandling.Delete with a null condition.
                    Scope = FileHandling.ScopeE.ToProcess,
                    Purpose = FileHandling.PurposeE.ToDelete,
                    Path = folder
                },
            };
            fileHandling.ReadFiles<FileInfoT12Probe>(listOfPaths, @"*.T12Probe");


            // delete files
            ok = FileHandling.Delete(files: fileHandling.Files,
                                     DeleteCondition: null,
                                     progress: progress);


            if (progress != null)
            {
                progress.Report(new ProgressInfoResult(ok: ok));
            }

            return ok;
        }

        #endregion




        #region Copy files

        /// <summary>
        /// copy T12 probe file with message box
        /// </summary>
        /// <param name="sourceFilePath"></param>
        /// <param name="destinationFolder"></param>
        /// <param name="backupFolder"></param>
        /// <param name="progress"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public static bool CopySingleFileWithMessageBox(
            string sourceFilePath,
            string destinationFolder,
            string backupFolder,
            IProgress<ProgressInfoBase> progress = null,
            string description = "")
        {

            if (progress != null && !string.IsNullOrEmpty(description))
            {
                progress.Report(new ProgressInfoAction() { Message = description });
            }


            // The destination keeps the source's file name.
            string filenName = Path.GetFileName(sourceFilePath);
            string destinationFilePath = Path.Combine(destinationFolder, filenName);


            // check and ask for overwrite
            if (File.Exists(destinationFilePath))
            {
                // Answering No returns true, so declining to overwrite counts as success and
                // nothing is copied.
                if (System.Windows.MessageBox.Show(@"File exists already" + Environment.NewLine + filenName + Environment.NewLine + "Overwrite?", @"T12 probe import warning!", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                {
                    return true;
                }

                // backup file on overwrite
                BackupSingleFile(destinationFilePath, backupFolder);
            }


            // copy T12 probe file
            Directory.CreateDirectory(Path.GetDirectoryName(destinationFilePath));
            // Returns FileHandling.Copy's result directly, without reporting a result to the
            // progress sink.
            return FileHandling.Copy(sourceFilePath: sourceFilePath,
                                     destinationFilePath: destinationFilePath);
        }

        /// <summary>
        /// copy files if they are newer
        /// </summary>
        /// <param name="sourceFolder"></param>
        /// <param name="destinationFolder"></param>
        /// <param name="progress"></param>
        /// <param name="description"></param>
        public static bool Copy(
            string sourceFolder,
            string destinationFolder,
            IProgress<ProgressInfoBase> progress = null,
            string description = "")
        {

            if (progress != null && !string.IsNullOrEmpty(description))
            {
                progress.Report(new ProgressInfoAction() { Message = description });
            }

            bool ok = false;


            // get files
            var fileHandling = new FileHandling();
            List<FileHandling.PathInfo> listOfPaths = new List<FileHandling.PathInfo>
            {
                new FileHandling.PathInfo()
                {
                    Scope = FileHandling.ScopeE.ToProcess,
                    Purpose = FileHandling.PurposeE.Work,
                    Path = sourceFolder
                },
            };
            fileHandling.ReadFiles<FileInfoT12Probe>(listOfPaths, @"*.T12Probe");


            // copy file only if ...
            Func<FileHandling.FileInfoBase, string, bool> compareFiles = (sourceFile, destinationFilePath) =>
            {
                bool copy = false;

                // ... sourceFile is newer

                FileInfoT12Probe source = sourceFile as FileInfoT12Probe;
                // Built from the destination path alone, so its LastModified is read for that
                // path.
                FileInfoT12Probe destination = new FileInfoT12Probe()
                {
                    Path = destinationFilePath
                };
                // Any exception while reading or comparing the times leaves copy at false, so the
                // destination is kept.
                try
                {
                    if ((source.LastModified != DateTime.MaxValue) &&
                        (destination.LastModified != DateTime.MaxValue))
                    {
                        if (source.LastModified > destination.LastModified)
                        {
                            copy = true;
                        }
                    }
                }
                catch (Exception exception)
                {
                }

                return copy;
            };
            ok = FileHandling.Copy(filesToProcess: fileHandling.Files,
                                   destinationFolder: destinationFolder,
                                   OverwriteCondition: compareFiles,
                                   progress: progress);


            if (progress != null)
            {
                progress.Report(new ProgressInfoResult(ok: ok));
            }

            return ok;
        }

        #endregion




        #region Reactivate

        /// <summary>
        /// Reactivate single file
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="deleteFolder">source folder</param>
        /// <param name="reactivationFolder">target folder</param>
        /// <param name="progress"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public static bool ReactivateSingleFile(
            string filePath,
            string deleteFolder,
            string reactivationFolder,
            IProgress<ProgressInfoBase> progress = null,
            string description = "")
        {

            // Only the file name of filePath is used: the file is looked up in deleteFolder and
            // moved to the same name in reactivationFolder.
            if (progress != null && !string.IsNullOrEmpty(description))
            {
                progress.Report(new ProgressInfoAction() { Message = description });
            }


            bool ok = true;

            string filenName = Path.GetFileName(filePath);
            string deleteFilePath = Path.Combine(deleteFolder, filenName);
            string reactivationFilePath = Path.Combine(reactivationFolder, filenName);

            // move file from deleted folder in reactivation folder
            if (File.Exists(deleteFilePath))
            {
                // Creates the Reactivation folder if needed so the move has a target directory.
                Directory.CreateDirectory(Path.GetDirectoryName(reactivationFilePath));
                ok = FileHandling.Move(sourceFilePath: deleteFilePath,
                                       destinationFilePath: reactivationFilePath,
                                       progress: progress);
            }


            return ok;
        }

        #endregion




        #region Save

        /// <summary>
        /// save T12 probe XML file
        /// </summary>
        /// <param name="probe">probe</param>
        /// <param name="updateTime">change time of probe</param>
        public static void SaveT12Probe(T12.T12Probe probe, DateTime updateTime)
        {
            // A null probe is ignored. Otherwise the probe is serialized to the local probe
            // folder, saved through FileSync, the file under the old label is deleted from the
            // shared folder if the label changed, and the file is committed to the shared folder
            // with backups.
            if (probe != null)
            {
                // update label and t12 probe date in XML T12 probe
                if (probe.IsModified)
                {
                    // Stamping the change time and clearing the flag before serializing means the
                    // saved file carries the new time and a later save without edits keeps it.
                    probe.DateLastChange = updateTime.ToString(@"yyyy-MM-dd HH:mm:ss");
                    probe.IsModified = false;
                }

                // The file name is made of label, a space and GUID, so renaming the label produces
                // a new file name; this is why the file with the old label is deleted below.
                string filenameForSave = probe.Label + " " + probe.GUID + @".T12Probe";
                string fullPathForSave = Path.Combine(StaticHelper.T12ProbesPath, filenameForSave);

                // save T12 probes in Gecko file directory
                FileSerializerBase.SerializeObject(probe, fullPathForSave);

                // immediately save T12 probe on shared paths (if changed/renamed)
                FileSync.Save(fileName: filenameForSave,
                              workingFolder: StaticHelper.T12ProbesPath);

                // do we have to delete/move old files renamed/deleted T12 probe
                if (probe.Label != probe.OldLabel)
                {
                    try
                    {
                        // delete old T12 probe file on shared path
                        FileSync.Delete(fileName: probe.OldLabel + " " + probe.GUID + @".T12Probe",
                                        sharedFolder: MGeckoSettings.Instance.MSettingsData.T12.ProbeSharedPath,
                                        workingFolder: StaticHelper.T12ProbesPath);
                        // OldLabel is only updated when the delete did not throw, so a failed
                        // delete is tried again on the next save.
                        probe.OldLabel = probe.Label;
                    }
                    catch (Exception exception)
                    {
                        // The exception is not rethrown, so the commit below still runs after the
                        // message.
                        ShowMessage(@"Could not delete " + probe.Label);
                    }
                }

                // immediately commit T12 probe so other's can see the changes
                FileSync.Commit(fileName: filenameForSave,
                                sharedFolder: EldeTra.MVVM.Settings.MGeckoSettings.Instance.MSettingsData.T12.ProbeSharedPath,
                                workingFolder: StaticHelper.T12ProbesPath,
                                sharedBackupFolder: MGeckoSettings.Instance.MSettingsData.T12.ProbeSharedBackupPath,
                                workingBackupFolder: StaticHelper.T12ProbesBackupPath);
            }
        }

        /// <summary>
        /// Shown by a method of its own, so saving also runs where WPF is absent.
        /// </summary>
        private static void ShowMessage(string message)
        {
            MessageBox.Show(message);
        }

        #endregion




        /// <summary>
        /// show dialog
        /// </summary>
        /// <param name="fileSync"></param>
        private static void ShowDialog(FileHandling fileSync)
        {
            // Pairs the given FileHandling model with the column list from GetColumns and shows
            // the resulting view.
            List<VMFileSync.ColumnProperty> columns = GetColumns();

            VFileSync vFileSync = new VFileSync(viewModel: new VMFileSync(model: fileSync,
                                                                          columnsToShow: columns));
            vFileSync.Show();
        }


        /// <summary>
        /// get columns
        /// </summary>
        /// <returns></returns>
        private static List<VMFileSync.ColumnProperty> GetColumns()
        {
            // Each entry pairs a PropertyName string with a header Label; only the FileDate column
            // sets a right alignment. PropertyName is a plain string, so the compiler does not
            // catch a renamed property here.
            List<VMFileSync.ColumnProperty> columns = new List<VMFileSync.ColumnProperty>()
            {
                new VMFileSync.ColumnProperty
                {
                    PropertyName = @"Party",
                    Label = "Party",
                },
                new VMFileSync.ColumnProperty
                {
                    PropertyName = @"State",
                    Label = "State",
                },
                new VMFileSync.ColumnProperty
                {
                    PropertyName = @"FileDate",
                    Label = "File date",
                    TextAlignment =  TextAlignment.Right
                },
                new VMFileSync.ColumnProperty
                {
                    PropertyName = @"LastModified",
                    Label = "Last modified",
                },
                new VMFileSync.ColumnProperty
                {
                    PropertyName = @"Occurrence",
                    Label = "Occurrence",
                },
                new VMFileSync.ColumnProperty
                {
                    PropertyName = @"FileName",
                    Label = "Filename",
                },
                new VMFileSync.ColumnProperty
                {
                    PropertyName = @"GUID",
                    Label = "GUID",
                },
                new VMFileSync.ColumnProperty
                {
                    PropertyName = @"R0",
                    Label = "R0",
                },
                new VMFileSync.ColumnProperty
                {
                    PropertyName = @"RTPW",
                    Label = "RTPW",
                },
                new VMFileSync.ColumnProperty
                {
                    PropertyName = @"Directory",
                    Label = "Directory",
                },
            };

            return columns;
        }
    }
}
