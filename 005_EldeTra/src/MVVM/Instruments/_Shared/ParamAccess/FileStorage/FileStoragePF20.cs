/*
 * Backs up the parameter descriptions of the instruments matched below into files on disk.
 * ShowSettings opens a modal view, keeps its arguments in a private Data object and subscribes to
 * the view model's read and cancel events. The read handler runs the private ReadConfigAsync,
 * which locks the communication, asks for serial number and board list, then for each board and
 * each selected persistency runs BackgroundTask on a worker thread. BackgroundTask fetches the
 * descriptions and writes JSON, text and CSV files. Cancellation is the shared _cancelTransfer
 * flag, set by the cancel event and polled between steps and, through IsCancelled, inside the
 * fetch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using DRASATIX.WPF.Tools.Communication;

using Newtonsoft.Json;

using static DRASATIX.WPF.Tools.Communication.ICommunication;

using TelegramLib;

namespace EldeTra.MVVM.Instruments._Shared.ParamAccess.FileStorage
{
    public class FileStoragePF20 : FileStorageBase
    {
        /// <summary>
        /// Context captured by ShowSettings for the event handlers; it is null until ShowSettings
        /// runs, so the handlers depend on that call coming first.
        /// </summary>
        private Data _data = null;

        /// <summary>
        /// Shared cancel flag: set by the cancel event, cleared at the start of each read, and read
        /// between steps and by GetParamDescription on the worker thread.
        /// </summary>
        private  bool _cancelTransfer = false;

        /// <summary>
        /// Outcome of the last completed read, returned by ShowSettings once the dialog closes; it
        /// stays null if no read finished before that.
        /// </summary>
        private string _result = null;

        public FileStoragePF20 (string idCommand, string id, string sn) : base(idCommand, id, sn)
        {
            
        }

        protected override bool IsInstrument(string id)
        {
            return IsInstrumentStatic(id);
        }

        /// <summary>
        /// Case-sensitive substring match, so any id containing "T12mk2" or "CV180" qualifies, for
        /// example "X-CV180-1"; id must not be null.
        /// </summary>
        public static bool IsInstrumentStatic(string id)
        {
            return id.Contains("T12mk2") || id.Contains("CV180");
        }

        public static List<string> GetSupportedInstrumentsStatic()
        {
            return new List<string>() { "DRASATIX T12mk2", "DRASATIX CV180" };
        }

        public override string ShowSettings(IFileStorage fileStorage, ICommunication comm,
            string terminatorSend, string terminatorReceive, string instrumentConfigBackupDirectory,
            bool showInCommandView = false, bool showInMonitor = false, int writeReadDelayInMs = 50)
        {
            // The view is built with the single PF20 control, whose data context is then used as
            // the view model.
            var sv = new VFileStorage(new List<UserControlsE>() { UserControlsE.FileStoragePF20 });

            // UserControl's DataContext is the same as VFileStorage's content
            VMFileStoragePF20 vm = sv.GetData() as VMFileStoragePF20;

            // The read event only carries output directory and preset, so the communication and
            // terminator settings are kept here for the handler.
            _data = new Data(fileStorage, vm, comm,
                terminatorSend, terminatorReceive, instrumentConfigBackupDirectory,
                showInCommandView, showInMonitor, writeReadDelayInMs);

            vm.ReadConfigEvent += Vm_ReadConfigEvent;

            vm.CancelTransferEvent += Vm_CancelTransferEvent; ;

            // Blocks until the window closes; reads started meanwhile run through the event
            // handlers on the UI thread.
            sv.ShowDialog(); // Modal

            return _result;
        }

        /// <summary>
        /// Automation Event
        /// </summary>
        private async void Vm_ReadConfigEvent(object sender, GoEventArgs e)
        {
            // Start New Data Transfer
            _cancelTransfer = false;

            // The flag was cleared just above so that an earlier cancel does not stop this new
            // read; output directory and preset come from the event, the rest from _data.
            _result = await ReadConfigAsync(_data.FileStorage, _data.ViewModel, 
                _data.Comm, _data.TerminatorSend, _data.TerminatorReceive,
                e.OutputDirectory, e.Parameters, 
                _data.ShowInCommandView, _data.ShowInMonitor, _data.WriteReadDelayInMs);
        }

        /// <summary>
        /// Additional button - Cancel transfer
        /// </summary>
        private async void Vm_CancelTransferEvent(object sender, EventArgs e)
        {            
            // Only sets the flag; the running read stops before its next board or persistency
            // step, or earlier if GetParamDescription polls IsCancelled.
            _cancelTransfer = true;
        }

        private async Task<string> ReadConfigAsync(IFileStorage fileStorage, IVMFileStorageBase vm, ICommunication comm,
            string terminatorSend, string terminatorReceive, string instrumentConfigBackupDirectory, Preset parameters,
            bool showInCommandView, bool showInMonitor, int writeReadDelayInMs = 50)
        {
            // The progress callback below needs the PF20 view model's Progress, so other view
            // models are rejected.
            if (!(vm is VMFileStoragePF20))
            {
                return "Wrong VMFileStorage";
            }

            // Reset indication
            VMFileStoragePF20 viewModel = vm as VMFileStoragePF20;

            bool isSuccessful = false;

            // Start Go
            _data.ViewModel.NotifyGoStarted();

            // Taken under the "MiniTerm" name and released after the try/catch, so the unlock also
            // runs when an exception is caught.
            comm.Lock("MiniTerm");

            try
            {
                // Placeholder only; it is replaced from the device reply when the query succeeds.
                List<string> boards = new List<string>() { "" };

                DataBase data = null;

                // Get serial number and boards
                List<TelegramCommunication.Parameter> values = TelegramCommunication.GetParameters("", "", "",
                    new List<string>() { "sn", "boards" }, (ITelegramCommunication)comm,
                    new TelegramCommunication.ProgressMessages(), ref data);

                // Exactly two values are expected, serial number first and board list second; any
                // other reply marks the transfer as Error and skips the backup.
                if (values == null || values.Count != 2)
                {
                    isSuccessful = false;
                    comm.FileTransferStatus = FileTransferStatusE.Error;
                }
                else
                {
                    Sn = values[0].Value;

                    // Semicolon-separated, so "A;B" gives two boards; an empty value gives one
                    // empty entry, which below means the instrument itself with empty source and
                    // destination.
                    boards = values[1].Value.Split(';').ToList();

                    string backupDirectory = GetBackupDirectory(instrumentConfigBackupDirectory, true, true);

                    // Captured by the callback and updated before every step, so the progress text
                    // always names the current step.
                    string runningPersistency = "";
                    int runningStep = 0;
                    int stepsTotal = 0;

                    // Invoked from the worker thread during each fetch; the incoming message is
                    // replaced by step text, e.g. with 2 boards and 2 persistencies the third step
                    // shows "Step 3/4: Save <board>: '<persistency>' parameters".
                    CallbackProgress eventCallback = (min, max, value, timeoutInMs, message, telegram) =>
                    {
                        if (fileStorage != null)
                        {
                            // Show progress at the right footer
                            fileStorage.FileTransferProgress($"{value}/{max} seconds");
                        }

                        // Show progress
                        message = $"Step {runningStep}/{stepsTotal}: {runningPersistency}";
                        viewModel.Progress.SetProgress(min, max, value, message);
                    };

                    comm.FileTransferStatus = FileTransferStatusE.InProgress;

                    List<ParamDescription> response = null;

                    // Total steps are boards times persistencies, e.g. 2 boards and 3
                    // persistencies give 6.
                    stepsTotal = boards.Count * parameters.Persistencies.Count;

                    // Stays true only while every step returns a non-null response.
                    bool allSuccessful = true;

                    foreach (string board in boards)
                    {
                        // A named board is addressed as destination, with a unique source name
                        // from the helper; an empty board uses empty source and destination.
                        string source = string.IsNullOrEmpty(board) ? "" : DRASATIX.WPF.Tools.Environment.Helper.GetUniqueGeckoName();
                        string destination = string.IsNullOrEmpty(board) ? "" : board;

                        foreach (DataGetParamDescriptionReqV1.PersistencyE persistency in parameters.Persistencies)
                        {
                            // Checked before each step so a cancel prevents the next request; the
                            // outer check then leaves the board loop too.
                            if (_cancelTransfer)
                            {
                                break;
                            }

                            runningStep++;

                            runningPersistency = string.IsNullOrEmpty(board)
                                ? "Save '" + DataGetParamDescriptionReqV1.PersistencyToString(persistency) + "' parameters"
                                : "Save " + board + ": '" + DataGetParamDescriptionReqV1.PersistencyToString(persistency) + "' parameters";

                            // The blocking request and file writes run off the UI thread; response
                            // is handed back through the out parameter when the task ends.
                            await Task.Run(() => BackgroundTask(source: source, destination: destination, boardLabel: "",
                                backupDirectory: backupDirectory, paramFullCode: parameters.FullCode,
                                recursive: parameters.Recursive, content: parameters.Content, persistency: persistency,
                                mode: parameters.Mode, userPassword: parameters.UserPassword, communication: comm,
                                messages: null, eventCallback: eventCallback, response: out response));

                            allSuccessful &= response != null;
                        }

                        if (_cancelTransfer)
                        {
                            break;
                        }
                    }

                    // Cancellation overrides success: even if every completed step succeeded, the
                    // result is false and the status Cancelled.
                    if (_cancelTransfer)
                    {
                        isSuccessful = false;
                        comm.FileTransferStatus = FileTransferStatusE.Cancelled;
                    }
                    else
                    {
                        isSuccessful = allSuccessful;
                        comm.FileTransferStatus = FileTransferStatusE.Finished;
                    }
                }
            }
            catch (Exception)
            {
            }

            comm.Unlock("MiniTerm");

            // Any status other than Cancelled, including Error, is shown as "Finished".
            if (fileStorage != null)
            {
                if (comm.FileTransferStatus == FileTransferStatusE.Cancelled)
                {
                    fileStorage.Status = "Cancelled";

                }
                else
                {
                    fileStorage.Status = "Finished";
                }

                fileStorage.Progress = "";
            }

            // Success is reported only here through the view model; the returned string is empty
            // in both cases.
            _data.ViewModel.NotifyGoFinished(isSuccessful, isSuccessful ? "Data stored." : "Please try again!");

            return "";
        }

        /// <summary>
        /// Locks the communication, reads the serial number with "sn?", opens a non-modal PF20 view
        /// with a progress callback, reads its preset and sets the status to Finished; it returns
        /// "x" when no exception occurred before that point, otherwise "".
        /// </summary>
        public override async Task<string> ReadConfigAsync(IFileStorage fileStorage, ICommunication comm,
            string terminatorSend, string terminatorReceive, string instrumentConfigBackupDirectory,
            bool showInCommandView, bool showInMonitor, int writeReadDelayInMs = 50)
        {
            string result = "";

            comm.Lock("MiniTerm");

            try
            {
                // Get serial number
                Sn = comm.WriteAndRead("sn?", terminatorSend, terminatorReceive, 2, writeReadDelayInMs,
                    LockableSerialPort.ExceptionHandlingE.Throw, true, false);

                // Show Progress
                var vp = new VFileStorage(new List<UserControlsE>() { UserControlsE.FileStoragePF20 });
                // Show returns at once, so the preset below is read right after the view opens.
                vp.Show();

                CallbackProgress eventCallback = (min, max, value, timeoutInMs, message, telegram) =>
                {
                    if (fileStorage != null)
                    {
                        // Show progress at the right footer
                        fileStorage.FileTransferProgress($"{value}/{max} seconds");
                    }

                    // Show progress
                    (vp.GetData() as IVMFileStoragePF20).Progress.SetProgress(min, max, value, message);
                };

                comm.FileTransferStatus = FileTransferStatusE.InProgress;

                var vm2 = vp.GetData() as IVMFileStoragePF20;

                Preset p = vm2.GetResult();

                List<ParamDescription> response = null;

                comm.FileTransferStatus = FileTransferStatusE.Finished;

                // The result is returned after the unlock and status updates below.
                result = "x";
            }
            catch (Exception)
            {
            }

            comm.Unlock("MiniTerm");

            // fileStorage is used here without a null check, so callers must pass one.
            if (comm.FileTransferStatus == FileTransferStatusE.Cancelled)
            {
                fileStorage.Status = "Cancelled";

            }
            else
            {
                fileStorage.Status = "Finished";
            }

            fileStorage.Progress = "";

            return result;
        }

        /// <summary>
        /// Passed as the isCancelled delegate so the fetch can poll the shared flag from the worker
        /// thread.
        /// </summary>
        private bool IsCancelled()
        {
            return _cancelTransfer;
        }

        /// <summary>
        /// Fetches the descriptions for one source, destination and persistency and writes three
        /// files sharing one base name: "&lt;Id&gt;_&lt;Sn&gt;_Parameters_&lt;persistency&gt;" for
        /// the instrument itself or "&lt;destination&gt;_Parameters_&lt;persistency&gt;" for a
        /// board, with extensions json, txt and csv.
        /// </summary>
        private void BackgroundTask(
            string source, string destination, string boardLabel, string backupDirectory,
            string paramFullCode, bool recursive, DataGetParamDescriptionReqV1.ContentE content,
            DataGetParamDescriptionReqV1.PersistencyE persistency, DataGetParamDescriptionReqV1.ModeE mode,
            string userPassword,
            ITelegramCommunication communication, TelegramCommunication.ProgressMessages messages, CallbackProgress eventCallback,
            out List<ParamDescription> response)
        {
            // Get Complete Backup
            response = TelegramLib.TelegramCommunication.GetParamDescription(
                source: source, destination: destination, bootLoaderPassword: "",
                paramFullCode: paramFullCode, recursive: recursive, content: content, persistency: persistency,
                mode: mode, userPassword: userPassword,
                communication: communication, messages: null, eventCallback: eventCallback, isCancelled: IsCancelled);

            // Null members are left out of the JSON; the response null check below is what decides
            // whether any file is written.
            string str = JsonConvert.SerializeObject(response, Formatting.Indented,
                new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

            // A null response writes nothing, and the caller counts that step as failed.
            if (response != null && !string.IsNullOrEmpty(str))
            {
                String sPersistency = DataGetParamDescriptionReqV1.PersistencyToString(persistency);

                // JSON output
                if (string.IsNullOrEmpty(destination))
                {
                    CreateFile(Path.Combine(backupDirectory, Id + "_" + Sn + "_Parameters_" + sPersistency + ".json"), str);
                }
                else
                {
                    CreateFile(Path.Combine(backupDirectory, destination + "_Parameters_" + sPersistency + ".json"), str);
                }

                // TEXT output (Parameter Full Codes and Actual Values)
                string str2 = "";
                foreach (ParamDescription p in response)
                {
                    // One "FullCode=Value" line per parameter.
                    str2 += p.FullCode + "=" + p.Value + Environment.NewLine;
                }
                if (string.IsNullOrEmpty(destination))
                {
                    CreateFile(Path.Combine(backupDirectory, Id + "_" + Sn + "_Parameters_" + sPersistency + ".txt"), str2);
                }
                else
                {
                    CreateFile(Path.Combine(backupDirectory, destination + "_Parameters_" + sPersistency + ".txt"), str2);
                }

                // CSV output
                string str3 = "";
                // The header comes from the first description only, so an empty list yields an
                // empty CSV file.
                var first = true;
                foreach (ParamDescription p in response) 
                { 
                    if (first) 
                    { 
                        str3 = p.GetHeader() + Environment.NewLine; 
                        first = false; 
                        
                    } 
                    str3 += p.GetRecord() + Environment.NewLine; 
                }
                if (string.IsNullOrEmpty(destination))
                {
                    CreateFile(Path.Combine(backupDirectory, Id + "_" + Sn + "_Parameters_" + sPersistency + ".csv"), str3);
                }
                else
                {
                    CreateFile(Path.Combine(backupDirectory, destination + "_Parameters_" + sPersistency + ".csv"), str3);
                }
            }
        }


        /// <summary>
        /// Holds the ShowSettings arguments for as long as the dialog is open, so the event
        /// handlers can reach them.
        /// </summary>
        private class Data
        {
            public IFileStorage FileStorage { get; set; }

            public ICommunication Comm { get; set; }

            public string TerminatorSend { get; set; }

            public string TerminatorReceive { get; set; }

            public bool ShowInCommandView { get; set; }

            public bool ShowInMonitor { get; set; }

            public int WriteReadDelayInMs { get; set; }

            public VMFileStoragePF20 ViewModel { get; set; }

            public Data(IFileStorage fileStorage, VMFileStoragePF20 viewModel, ICommunication comm, string terminatorSend, 
                string terminatorReceive, string instrumentConfigBackupDirectory,
                bool showInCommandView, bool showInMonitor, int writeReadDelayInMs = 50)
            {
                FileStorage = fileStorage;
                ViewModel = viewModel;

                Comm = comm;

                TerminatorSend = terminatorSend;
                TerminatorReceive = terminatorReceive;

                ShowInCommandView = showInCommandView;
                ShowInMonitor = showInMonitor;

                WriteReadDelayInMs = writeReadDelayInMs;

                ViewModel = viewModel;
            }
        }
    }
}
