/*
 * Runs a firmware update through an ICommunication instance as a fixed chain of steps: connect,
 * query id and sn, apply pre-upload parameters or a script, upload the firmware to a temporary
 * path, validate it and swap it into the final path, optionally read it back and send boot
 * shutdown and restart, then apply post-upload parameters or a script, set the date and time, get
 * errors and disconnect. The Steps dictionary only switches steps on or off, and the order comes
 * from the sequence of if-blocks in Execute. A single ret flag threads through all blocks, so the
 * first failure or a cancel request skips everything after it. Progress goes out through the
 * inherited _progressData and config.NotifyProgress, and the outcome is written to config.Status.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;

namespace DRASATIX.WPF.Tools.Communication.TelegramSequences
{
    /// <summary>
    /// The step switches are per instance. Each Execute call starts a fresh SequenceProgress, so
    /// repeated runs do not share progress counts.
    /// </summary>
    public class SequenceFirmwareUpdate : SequenceBase
    {
        #region Constructors
        /// <summary>
        /// Registers every step with its default on/off flag. Insertion order here has no effect,
        /// because Execute runs the steps in its own fixed order and only reads each flag.
        /// </summary>
        public SequenceFirmwareUpdate()
        {
            try
            {
                // Dictionary.Add throws ArgumentException on a duplicate key, which lands in the
                // catch below and leaves every later step unregistered. Execute reads several
                // flags through the indexer without ContainsKey, so a missing key there throws
                // KeyNotFoundException and ends the run as an error.
                Steps.Add(StepE.StepConnect, true);
                Steps.Add(StepE.StepSendRequest_GetId, true);
                Steps.Add(StepE.StepSendRequest_GetSn, true);
                Steps.Add(StepE.StepSetParameters_Pre, true);
                Steps.Add(StepE.StepFileStatus, true);
                Steps.Add(StepE.StepFileWrite_DeleteTmp, true);
                Steps.Add(StepE.StepFileWrite, true);
                Steps.Add(StepE.StepFileWrite_Validation, true);
                Steps.Add(StepE.StepFileWrite_Delete, true);
                Steps.Add(StepE.StepFileWrite_Rename, true);
                // Read-back, its validation and both boot steps are off by default. A default run
                // therefore goes from the rename straight to the post-upload parameters.
                Steps.Add(StepE.StepFileRead, false);
                Steps.Add(StepE.StepFileRead_Validation, false);
                Steps.Add(StepE.StepBoot_Shutdown, false);
                Steps.Add(StepE.StepBoot_Restart, false);
                Steps.Add(StepE.StepSetParameters_Post, true);
                Steps.Add(StepE.StepSetDateTime, true);
                Steps.Add(StepE.StepGetErrors, true);
                Steps.Add(StepE.StepSendRequest_Disconnect, true);
            }
            catch (Exception)
            {
                MessageBox.Show("Firmware updater: Invalid process step added. Please correct the software!", "Firmware Updater", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion Constructors

        #region Definitions
        /// <summary>
        /// Declaration order differs from execution order and is not used anywhere in this code.
        /// The values serve only as dictionary keys.
        /// </summary>
        public enum StepE
        {
            StepConnect,
            StepSendRequest_GetId,
            StepSendRequest_GetSn,
            StepFileStatus,
            StepFileWrite,
            StepFileWrite_Validation,
            StepFileWrite_DeleteTmp,
            StepFileWrite_Delete,
            StepFileWrite_Rename,
            StepFileRead,
            StepFileRead_Validation,
            StepBoot_Shutdown,
            StepBoot_Restart,
            StepSetDateTime,
            StepGetErrors,
            StepSendRequest_Disconnect,
            StepSetParameters_Pre,
            StepSetParameters_Post
        }
        #endregion Definitions

        #region Fields
        /// <summary>
        /// Maps each step to whether it runs. A step whose flag is false is skipped without
        /// breaking the chain.
        /// </summary>
        Dictionary<StepE, bool> Steps = new Dictionary<StepE, bool>();
        #endregion Fields

        #region Methods
        #region Public
        /// <summary>
        /// Returns ret, which is true unless a step that feeds ret returned false or an exception
        /// was caught. config.Status ends as Cancelled, Success or Error. scriptNRun is optional:
        /// without it, the script branches run no script but still call Connect again.
        /// </summary>
        public bool Execute(ICommunication communication, SequenceFirmwareUpdateConfig config, Interfaces.IScriptNRun scriptNRun = null)
        {
            config.Status = SequenceConfigBase.StatusE.Running;

            bool ret = true;
            string response = "";

            // A new SequenceProgress is created for each call, so Max, Value and Sub from an
            // earlier run do not carry over.
            _progressData = new SequenceProgress();
            config.NotifyProgress(_progressData);
            _progressData.Info = "FW update: RUNNING";
            foreach (var step in Steps)
            {
                // Max counts the enabled flags. With the defaults, 14 of the 18 entries are true,
                // so Max is 14.
                _progressData.Max += step.Value ? 1 : 0;
            }
            try
            {
                //---------------------------------------------------------               
                if (ret && Steps[StepE.StepConnect] && !config.Cancel)
                {
                    // Value is advanced before the step runs, so it marks the step in progress
                    // rather than a completed step.
                    _progressData.Value++;
                    config.NotifyProgress(_progressData);

                    Environment.ConsoleExt.SubTitle("Connect");

                    ret &= communication.Connect(true);

                    if (ret)
                        Environment.ConsoleExt.Success("Connect");
                    else
                        Environment.ConsoleExt.Error("Connect");
                }

                //---------------------------------------------------------     
                if (ret && Steps[StepE.StepSendRequest_GetId] && !config.Cancel)
                {
                    _progressData.Value++;
                    config.NotifyProgress(_progressData);

                    Environment.ConsoleExt.SubTitle("SendRequest");

                    // The request text is config.SrcDst followed by the query. The reply is
                    // written into response, which the next query reuses.
                    ret &= communication.SendRequest(config.SrcDst + "id?", ref response, 2000, true, 600);

                    if (ret)
                        Environment.ConsoleExt.Success("SendRequest: id=" + response.Replace(config.DstSrc, ""));
                    else
                        Environment.ConsoleExt.Error("SendRequest");
                }

                //---------------------------------------------------------               
                if (ret && Steps[StepE.StepSendRequest_GetSn] && !config.Cancel)
                {
                    _progressData.Value++;
                    config.NotifyProgress(_progressData);

                    Environment.ConsoleExt.SubTitle("SendRequest");

                    ret &= communication.SendRequest(config.SrcDst + "sn?", ref response, 2000, true, 600);

                    if (ret)
                        Environment.ConsoleExt.Success("SendRequest: sn=" + response.Replace(config.DstSrc, ""));
                    else
                        Environment.ConsoleExt.Error("SendRequest");
                }

                //---------------------------------------------------------
                if (ret && Steps[StepE.StepSetParameters_Pre] && !config.Cancel)
                {
                    _progressData.Value++;
                    config.NotifyProgress(_progressData);

                    Environment.ConsoleExt.SubTitle("SetParameters_Pre");

                    // The pre-upload parameter and script files are looked up in the folder of
                    // config.FirmwareFilePathSrc.
                    string dir = System.IO.Path.GetDirectoryName(config.FirmwareFilePathSrc);
                    string filePath = System.IO.Path.Combine(dir, "preupload.params");

                    string scriptFilePath = System.IO.Path.Combine(dir, "preupload.srs");
                    // The parameter file is used only when it exists and no script sits beside it,
                    // so a present script takes precedence. When neither file exists, control
                    // still goes to the script branch.
                    if (!System.IO.File.Exists(scriptFilePath) && System.IO.File.Exists(filePath))
                    {
                        var kvps = ReadParamFile(filePath);

                        // An empty or unparseable file sends nothing, leaves ret unchanged and
                        // logs "0 parameters written".
                        if (kvps.Count > 0)
                        {
                            ret &= communication.SetParameters(config.Source, config.Destination, kvps);
                        }

                        if (ret)
                            Environment.ConsoleExt.Success($"SetParameters_Pre: {kvps.Count} parameters written");
                        else
                            Environment.ConsoleExt.Error("SetParameters_Pre");
                    }
                    else
                    {
                        // Points the runner at preupload.srs with auto-clear on and a warning
                        // level for a missing script file, then starts it.
                        if (scriptNRun != null)
                        {
                            scriptNRun.ScriptFilePath = scriptFilePath;
                            scriptNRun.IsAutoClearEnabled = true;
                            scriptNRun.Settings.InfoIfScriptFileDoesNotExists = Interfaces.CustomSettings.ErrorLevelE.Warn;
                            scriptNRun.ExecuteRunScriptFileCommand();

                            // Polls every 250 ms until the script stops. There is no timeout and
                            // config.Cancel is not checked here, so this thread blocks for as long
                            // as the script runs.
                            while (scriptNRun.IsRunning)
                            {
                                Thread.Sleep(250);
                            }
                        }

                        // Connect is called again whenever ret is still true, even if no script
                        // ran. Its result decides whether this step succeeds.
                        if(ret)
                        { ret &= communication.Connect(true); }

                        if (ret)
                            Environment.ConsoleExt.Success("ScriptBeforeUpload");
                        else
                            Environment.ConsoleExt.Error("ScriptBeforeUpload");
                    }
                }

                //---------------------------------------------------------         
                if (ret && Steps[StepE.StepFileWrite_DeleteTmp] && !config.Cancel)
                {
                    _progressData.Value++;
                    config.NotifyProgress(_progressData);

                    Environment.ConsoleExt.SubTitle("FileManipulation_Delete");

                    // Deletes the temporary destination path before the upload. A failed delete
                    // only logs a warning and leaves ret untouched, so the sequence continues.
                    if (communication.FileManipulationDelete(config.Source, config.Destination, config.FirmwareFilePathDstTmp))
                    {
                        Environment.ConsoleExt.Success("FileManipulation_Delete: " + config.FirmwareFilePathDstTmp);
                    }
                    else
                    { Environment.ConsoleExt.Warning("FileManipulation_Delete: " + config.FirmwareFilePathDstTmp); }
                }

                //---------------------------------------------------------         
                if (ret && Steps.ContainsKey(StepE.StepFileWrite) && Steps[StepE.StepFileWrite] && !config.Cancel)
                {
                    // The local file-status check lives inside this block; StepFileStatus has no
                    // separate block of its own.
                    long srcFileSize = 0;

                    //FileStatus
                    Environment.ConsoleExt.SubTitle("FileStatus");

                    // srcFileSize stays 0 when the local firmware file is absent.
                    if (System.IO.File.Exists(config.FirmwareFile.FilePath))
                    {
                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(config.FirmwareFile.FilePath);

                        srcFileSize = fileInfo.Length;
                        ret = true;
                    }

                    if (ret)
                    {
                        Environment.ConsoleExt.Success($"FileStatus: {config.FirmwareFile.FilePath}: Length={srcFileSize}");
                        // Sub.Max becomes the packet count, which is the size divided by
                        // PacketSize and rounded up. For example, 1000 bytes at PacketSize 256
                        // give 3 full packets plus 1 for the 232-byte remainder, so Sub.Max is 4.
                        _progressData.Sub.Max += (int)(srcFileSize / config.PacketSize + (srcFileSize % config.PacketSize == 0 ? 0 : 1));
                    }
                    else
                    { Environment.ConsoleExt.Error("FileStatus: " + config.FirmwareFile.FilePath); }
                    
                    _progressData.Value++;
                    config.NotifyProgress(_progressData);

                    Environment.ConsoleExt.SubTitle("FileWrite");

                    // Uploads to FirmwareFilePathDstTmp rather than the final path, so the
                    // existing destination file stays untouched until the validation, delete and
                    // rename steps run.
                    ret &= communication.FileWrite(config.Source, config.Destination, config.FirmwareFile.FilePath, config.FirmwareFilePathDstTmp, config.Mode,
                        (source, result, status) =>
                        {
                            // Each call advances Sub.Value by one and republishes progress. The
                            // source, result and status arguments are ignored.
                            _progressData.Sub.Value++;
                            config.NotifyProgress(_progressData);
                        }, config, config.PacketSize, config.PacketDelayInMs);

                    if (ret)
                        Environment.ConsoleExt.Success("FileWrite: " + config.FirmwareFile.FilePath);
                    else
                        Environment.ConsoleExt.Error("FileWrite: " + config.FirmwareFile.FilePath);

                    // Clears the sub-progress after the upload, whether it succeeded or not, so
                    // later notifications carry no packet progress.
                    _progressData.Sub.Value = 0;
                    _progressData.Sub.Max = 0;
                    config.NotifyProgress(_progressData);
                }

                //---------------------------------------------------------               
                if (ret && Steps.ContainsKey(StepE.StepFileRead_Validation) && Steps[StepE.StepFileWrite_Validation] && !config.Cancel)
                {
                    _progressData.Value++;
                    config.NotifyProgress(_progressData);

                    Environment.ConsoleExt.SubTitle("FileValidate");

                    ret &= communication.FileValidate(config.Source, config.Destination, config.FirmwareFile.FilePath, config.FirmwareFilePathDstTmp);

                    if (ret)
                        Environment.ConsoleExt.Success("FileValidate: " + config.FirmwareFile.FilePath);
                    else
                        Environment.ConsoleExt.Error("FileValidate: " + config.FirmwareFile.FilePath);
                }

                //---------------------------------------------------------         
                if (ret && Steps.ContainsKey(StepE.StepFileWrite_Delete) && Steps[StepE.StepFileWrite_Delete] && !config.Cancel)
                {
                    _progressData.Value++;
                    config.NotifyProgress(_progressData);

                    Environment.ConsoleExt.SubTitle("FileManipulation_Delete");

                    // Deletes the existing file at the final path before the move. A failure here
                    // is only a warning, and the move below still runs.
                    if (communication.FileManipulationDelete(config.Source, config.Destination, config.FirmwareFilePathDst))
                    {
                        Environment.ConsoleExt.Success("FileManipulation_Delete: " + config.FirmwareFilePathDst);
                    }
                    else
                    { Environment.ConsoleExt.Warning("FileManipulation_Delete: " + config.FirmwareFilePathDst); }
                }

                //---------------------------------------------------------                
                if (ret && Steps.ContainsKey(StepE.StepFileWrite_Rename) && Steps[StepE.StepFileWrite_Rename] && !config.Cancel)
                {
                    _progressData.Value++;
                    config.NotifyProgress(_progressData);

                    Environment.ConsoleExt.SubTitle("FileManipulation_Rename");

                    // Moves the temporary file to FirmwareFilePathDst. Unlike the deletes, a
                    // failure here sets ret false and stops the rest of the chain.
                    ret &= communication.FileManipulationMove(config.Source, config.Destination, config.FirmwareFilePathDstTmp, config.FirmwareFilePathDst);

                    if (ret)
                        Environment.ConsoleExt.Success("FileManipulation_Rename: " + config.FirmwareFilePathDstTmp);
                    else
                        Environment.ConsoleExt.Error("FileManipulation_Rename: " + config.FirmwareFilePathDstTmp);
                }

                //---------------------------------------------------------               
                if (ret && Steps.ContainsKey(StepE.StepFileRead) && Steps[StepE.StepFileRead] && !config.Cancel)
                {
                    _progressData.Value++;
                    config.NotifyProgress(_progressData);

                    Environment.ConsoleExt.SubTitle("FileRead");

                    // Off by default. Reads the installed file back using the same packet size and
                    // delay as the upload, passing a second path formed by appending .read to the
                    // destination path.
                    ret &= communication.FileRead(config.Source, config.Destination, config.FirmwareFilePathDst, config.FirmwareFilePathDst + ".read", config.PacketSize, config.PacketDelayInMs);

                    if (ret)
                        Environment.ConsoleExt.Success("FileRead: " + config.FirmwareFilePathDst);
                    else
                        Environment.ConsoleExt.Error("FileRead: " + config.FirmwareFilePathDst);
                }

                //---------------------------------------------------------               
                if (ret && Steps.ContainsKey(StepE.StepFileRead_Validation) && Steps[StepE.StepFileRead_Validation] && !config.Cancel)
                {
                    _progressData.Value++;
                    config.NotifyProgress(_progressData);

                    Environment.ConsoleExt.SubTitle("FileValidate");

                    // Compares the local firmware with the final destination path, where the
                    // rename step placed it.
                    ret &= communication.FileValidate(config.Source, config.Destination, config.FirmwareFile.FilePath, config.FirmwareFilePathDst);

                    if (ret)
                        Environment.ConsoleExt.Success("FileValidate: " + config.FirmwareFile.FilePath);
                    else
                        Environment.ConsoleExt.Error("FileValidate: " + config.FirmwareFile.FilePath);
                }

                //--------------------------------------------------------- 
                if (ret && Steps.ContainsKey(StepE.StepBoot_Shutdown) && Steps[StepE.StepBoot_Shutdown] && !config.Cancel)
                {
                    _progressData.Value++;
                    config.NotifyProgress(_progressData);

                    Environment.ConsoleExt.SubTitle("Boot - Shutdown");

                    // Shutdown and restart are separate steps, both off by default. If both were
                    // enabled, restart would run only when shutdown returned true.
                    ret &= communication.Boot(config.Source, config.Destination, TelegramLib.DataBootReqV1.BootE.shutdown);

                    if (ret)
                        Environment.ConsoleExt.Success("Boot - Shutdown");
                    else
                        Environment.ConsoleExt.Error("Boot - Shutdown");
                }

                //---------------------------------------------------------
                if (ret && Steps[StepE.StepBoot_Restart] && !config.Cancel)
                {
                    _progressData.Value++;
                    config.NotifyProgress(_progressData);

                    Environment.ConsoleExt.SubTitle("Boot - Restart");

                    ret &= communication.Boot(config.Source, config.Destination, TelegramLib.DataBootReqV1.BootE.restart);

                    if (ret)
                        Environment.ConsoleExt.Success("Boot - Restart");
                    else
                        Environment.ConsoleExt.Error("Boot - Restart");
                }

                //---------------------------------------------------------
                if (ret && Steps[StepE.StepSetParameters_Post] && !config.Cancel)
                {
                    _progressData.Value++;
                    config.NotifyProgress(_progressData);

                    Environment.ConsoleExt.SubTitle("SetParameters_Post");

                    // Same logic as the pre-upload block, but it uses the postupload files and
                    // runs the script with auto-clear off.
                    string dir = System.IO.Path.GetDirectoryName(config.FirmwareFilePathSrc);
                    string filePath = System.IO.Path.Combine(dir, "postupload.params");

                    string scriptFilePath = System.IO.Path.Combine(dir, "postupload.srs");
                    if (!System.IO.File.Exists(scriptFilePath) && System.IO.File.Exists(filePath))
                    {
                        var kvps = ReadParamFile(filePath);

                        if (kvps.Count > 0)
                        {
                            ret &= communication.SetParameters(config.Source, config.Destination, kvps);
                        }

                        if (ret)
                            Environment.ConsoleExt.Success($"SetParameters_Post: {kvps.Count} parameters written");
                        else
                            Environment.ConsoleExt.Error("SetParameters_Post");
                    }
                    else
                    {
                        if (scriptNRun != null)
                        {
                            scriptNRun.ScriptFilePath = scriptFilePath;
                            scriptNRun.IsAutoClearEnabled = false;
                            scriptNRun.Settings.InfoIfScriptFileDoesNotExists = Interfaces.CustomSettings.ErrorLevelE.Warn;
                            scriptNRun.ExecuteRunScriptFileCommand();

                            // Same 250 ms poll as before the upload, with no timeout and no cancel
                            // check.
                            while (scriptNRun.IsRunning)
                            {
                                Thread.Sleep(250);
                            }
                        }

                        // As in the pre-upload branch, Connect runs again even when no script ran.
                        if(ret)
                        { ret &= communication.Connect(true); }

                        if (ret)
                            Environment.ConsoleExt.Success("ScriptAfterUpload");
                        else
                            Environment.ConsoleExt.Error("ScriptAfterUpload");
                    }
                }

                //---------------------------------------------------------
                if (ret && Steps[StepE.StepSetDateTime] && !config.Cancel)
                {
                    _progressData.Value++;
                    config.NotifyProgress(_progressData);

                    Environment.ConsoleExt.SubTitle("SetDateTime");

                    // Sends the PC's local time from DateTime.Now, not UTC.
                    ret &= communication.SetDateTime(config.Source, config.Destination, DateTime.Now);

                    if (ret)
                        Environment.ConsoleExt.Success("SetDateTime");
                    else
                        Environment.ConsoleExt.Error("SetDateTime");
                }

                //---------------------------------------------------------
                if (ret && Steps[StepE.StepGetErrors] && !config.Cancel)
                {
                    _progressData.Value++;
                    config.NotifyProgress(_progressData);

                    Environment.ConsoleExt.SubTitle("GetErrors");

                    // Only the boolean result is used here; nothing the call returns besides that
                    // is read in this method.
                    ret &= communication.GetErrors(config.Source, config.Destination);

                    if (ret)
                        Environment.ConsoleExt.Success("GetErrors");
                    else
                        Environment.ConsoleExt.Error("GetErrors");
                }

                //---------------------------------------------------------         
                if (ret && Steps[StepE.StepSendRequest_Disconnect] && !config.Cancel)
                {
                    _progressData.Value++;
                    config.NotifyProgress(_progressData);

                    Environment.ConsoleExt.SubTitle("Disconnect");
                    
                    // Runs only if every earlier step succeeded. After a failure the connection is
                    // not closed on this path, because only the exception path calls Disconnect.
                    ret &= communication.Disconnect(true);

                    if (ret)
                        Environment.ConsoleExt.Success("Disconnect");
                    else
                        Environment.ConsoleExt.Error("Disconnect");
                }
            }
            catch (Exception)
            {
                //Disconnect on error          
                ret = false;
                // Any exception from a step ends the run here, including KeyNotFoundException for
                // a missing flag. Disconnect is attempted, and the message box appears only if it
                // returns true. ret is false either way.
                if (communication.Disconnect(true))
                {
                    MessageBox.Show("Exception: Disconnect connection and cancelling sequence!", "FirmwareUpdater: Exception", MessageBoxButton.OK, MessageBoxImage.Error);
                    ret = false;
                }
            }

            // The main progress counters are reset before the final notification; Sub is not reset
            // here.
            _progressData.Max = 0;
            _progressData.Value = 0;

            // Cancel is checked first, so a cancelled run reports Cancelled even when ret is still
            // true and the method returns true.
            if (config.Cancel)
            {
                config.Status = SequenceConfigBase.StatusE.Cancelled;
                _progressData.Info = "FW update: CANCELLED";
            }
            else if (ret == true)
            {
                config.Status = SequenceConfigBase.StatusE.Success;
                _progressData.Info = "FW update: SUCCESS";
            }
            else
            {
                config.Status = SequenceConfigBase.StatusE.Error;
                _progressData.Info = "FW update: ERROR";
            }
            config.NotifyProgress(_progressData);

            return ret;
        }
        #endregion Public

        #region Private
        /// <summary>
        /// Builds the parameter list from a text file, one parameter per non-empty line. Returns an
        /// empty list when the file is missing.
        /// </summary>
        private List<TelegramLib.DataSetParamsReqV1.CodeValue> ReadParamFile(string filePath)
        {
            List<TelegramLib.DataSetParamsReqV1.CodeValue> ret = new List<TelegramLib.DataSetParamsReqV1.CodeValue>();

            if (System.IO.File.Exists(filePath))
            {
                string[] lines = System.IO.File.ReadAllLines(filePath);

                foreach (var line in lines)
                {
                    // Only empty lines are skipped; whitespace-only lines still go to the parser.
                    if (string.IsNullOrEmpty(line))
                        continue;

                    var tmpList = TelegramLib.DataSetParamsReqV1.StringToParams(line);

                    // Only the first entry parsed from a line is kept. Lines that parse to null or
                    // to no entries are dropped silently.
                    if(tmpList != null && tmpList.Count>0)
                    { ret.Add(tmpList[0]); }
                }
            }

            return ret;
        }
        #endregion Private
        #endregion Methods
    }
}
