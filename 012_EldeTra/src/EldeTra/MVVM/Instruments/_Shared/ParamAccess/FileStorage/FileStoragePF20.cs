/*
 * Saves parameter descriptions of telegram-based instruments as JSON and text files, one pair per
 * board and persistency. ShowSettings opens a modal dialog and keeps the call's arguments in
 * _data, because the dialog's ReadConfigEvent and CancelTransferEvent handlers receive only event
 * arguments. A read request clears _cancelTransfer and runs the private ReadConfigAsync. That
 * method asks the instrument for its serial number and board list, then runs BackgroundTask on a
 * worker thread for every board and persistency. The cancel flag is checked between steps and is
 * also given to the library through IsCancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DRASATIX.WPF.Tools.Environment;
using DRASATIX.WPF.Tools.Communication;
using TelegramLib;
using Newtonsoft.Json;
using System.IO;

namespace EldeTra.MVVM.Instruments._Shared.ParamAccess.FileStorage
{
    public class FileStoragePF20 : FileStorageBase
    {
        /// <summary>
        /// Bundles the dialog's view model with the communication settings so the event handlers
        /// can rebuild a full ReadConfigAsync call.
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

            public Data(IFileStorage fileStorage, VMFileStoragePF20 viewModel, ICommunication comm, string terminatorSend, string terminatorReceive, string instrumentConfigBackupDirectory, bool showInCommandView, bool showInMonitor, int writeReadDelayInMs = 50)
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
                // The folder the reader hands over replaces the dialog's placeholder.
                if (!string.IsNullOrEmpty(instrumentConfigBackupDirectory))
                {
                    ViewModel.InstrumentConfigBackupDirectory = instrumentConfigBackupDirectory;
                }
            }
        }
        /// <summary>
        /// Set by ShowSettings before the handlers are subscribed, so every handler call finds it
        /// filled.
        /// </summary>
        private Data _data;
        /// <summary>
        /// Written by the cancel handler and polled by the step loops, and through IsCancelled by
        /// the library during a transfer.
        /// </summary>
        private bool _cancelTransfer;
        /// <summary>
        /// Holds the last read's return value: empty after a run, or "Wrong VMFileStorage" when the
        /// view model type did not match. ShowSettings does not reset it, so a dialog closed
        /// without a completed read returns the previous value, null at first.
        /// </summary>
        private string _result;

        public FileStoragePF20(string idCommand, string id, string sn) : base(idCommand, id, sn)
        {
        }
        override protected bool IsInstrument(string id)
        {
            return IsInstrumentStatic(id);
        }

        new public static bool IsInstrumentStatic(string id)
        {
            return (id.Contains("T12mk2")) || (id.Contains("CV180"));
        }

        new public static List<string> GetSupportedInstrumentsStatic()
        {
            return ["Contoso T12mk2", "Contoso CV180"];
        }

        public override string ShowSettings(IFileStorage fileStorage, ICommunication comm, string terminatorSend, string terminatorReceive, string instrumentConfigBackupDirectory, bool showInCommandView = false, bool showInMonitor = false, int writeReadDelayInMs = 50)
        {
            // fileStorage may be null here; GeckoMT is then passed as null, and the read later
            // skips every fileStorage update.
            var v = new VFileStorage(new() { UserControlsE.FileStoragePF20 },fileStorage?.GeckoMT);
            var vm = v.GetViewModel() as VMFileStoragePF20;
            _data = new Data(fileStorage, vm, comm, terminatorSend, terminatorReceive, instrumentConfigBackupDirectory, showInCommandView, showInMonitor, writeReadDelayInMs);
            // Handlers are attached before ShowDialog because ShowDialog blocks until the window
            // closes and the events are raised while it is open.
            vm.ReadConfigEvent += Vm_ReadConfigEvent;
            vm.CancelTransferEvent += Vm_CancelTransferEvent;
            v.ShowDialog();
            return _result;
        }

        private async void Vm_ReadConfigEvent(object? sender, GoEventArgs e)
        {
            // Cleared so a cancel from an earlier run in the same dialog does not stop this one at
            // once.
            _cancelTransfer = false;
            // The output directory and the Preset come from the dialog's event arguments;
            // everything else comes from _data.
            _result = await ReadConfigAsync(_data.FileStorage, _data.ViewModel, _data.Comm, _data.TerminatorSend, _data.TerminatorReceive, e.OutputDirectory, e.Parameters, _data.ShowInCommandView, _data.ShowInMonitor, _data.WriteReadDelayInMs);
        }

        private async void Vm_CancelTransferEvent(System.Object? sender, System.EventArgs e)
        {
            // Only raises the flag. A running step stops when the library polls IsCancelled, and
            // the loops stop before the next step.
            _cancelTransfer = true;
        }

        private async Task<string> ReadConfigAsync(IFileStorage? fileStorage, IVMFileStorageBase vm, ICommunication comm, string terminatorSend, string terminatorReceive, string instrumentConfigBackupDirectory, Preset parameters, bool showInCommandView, bool showInMonitor, int writeReadDelayInMs = 50)
        {
            // Checked before locking, so a view model of another type causes nothing to be sent.
            if (!(vm is VMFileStoragePF20 viewModel))
            {
                return "Wrong VMFileStorage";
            }
            bool ok = false;
            _data.ViewModel.NotifyGoStarted();
            comm.Lock("MiniTerm");
            try
            {
                DataBase telegram = null;
                List<string> names = ["sn", "boards"];
                // Reads "sn" and "boards" in one request. Any result other than exactly two values
                // marks the transfer as Error and skips the backup.
                List<TelegramCommunication.Parameter> param = TelegramCommunication.GetParameters("", "", "", names, (ITelegramCommunication)comm, new TelegramCommunication.ProgressMessages(), out telegram);
                if ((param != null) && (param.Count == 2))
                {
                    Sn = param[0].Value;
                    // Board labels are separated by ';', so "A;B" gives two boards. An empty value
                    // gives a single empty label, which runs with empty source and destination and
                    // names its files after Id and Sn.
                    List<string> boards = param[1].Value.Split(';').ToList();
                    string backupDirectory = GetBackupDirectory(instrumentConfigBackupDirectory, true, true);
                    string runningPersistency = "";
                    int runningStep = 0; ;
                    int stepsTotal = 0;
                    // Replaces the library's message with the step text, for example "Step 2/6:
                    // Save B: '<persistency>' parameters". runningStep and runningPersistency are
                    // captured, so the text always follows the current step.
                    TelegramLib.CallbackProgress eventCallback = (int min, int max, int value, int timeoutInMs, string message, Telegram telegram) =>
                    {
                        if (fileStorage != null)
                        {
                            fileStorage?.FileTransferProgress($"{value}/{max} seconds", null);
                        }
                        message = $"Step {runningStep}/{stepsTotal}: {runningPersistency}";
                        viewModel.Progress.SetProgress(min, max, value, message);
                    };

                    comm.FileTransferStatus = ICommunication.FileTransferStatusE.Running;
                    List<TelegramLib.ParamDescription> response = null;
                    runningStep = 0;
                    // One step per board and persistency: 2 boards with 3 persistencies give 6
                    // steps.
                    stepsTotal = boards.Count * parameters.Persistencies.Count;
                    bool allStored = true;
                    foreach (var boardLabel in boards)
                    {
                        // Only a labelled board gets a source name from Helper.GetUniqueGeckoName
                        // and its label as destination.
                        var source = string.IsNullOrEmpty(boardLabel) ? "" : Helper.GetUniqueGeckoName();
                        var destination = string.IsNullOrEmpty(boardLabel) ? "" : boardLabel;
                        foreach (var persistency in parameters.Persistencies)
                        {
                            if (_cancelTransfer == true)
                            {
                                break;
                            }
                            runningStep++;
                            runningPersistency = string.IsNullOrEmpty(boardLabel) ? $"Save '{DataGetParamDescriptionReqV1.PersistencyToString(persistency)}' parameters" : $"Save {boardLabel}: '{DataGetParamDescriptionReqV1.PersistencyToString(persistency)}' parameters";
                            // The library call blocks, so it runs on a worker thread while the
                            // dialog stays responsive. Its response comes back through the
                            // captured local.
                            await Task.Run(() =>
                            {
                                BackgroundTask(source, destination, "", backupDirectory, parameters.FullCode, parameters.Recursive, parameters.Content, persistency, parameters.Mode, parameters.UserPassword, comm, null, eventCallback, out response);
                            });

                            // A single step without a response makes the whole run report failure,
                            // but the later steps still run.
                            allStored = allStored && (response != null);
                        }
                        if (_cancelTransfer == true)
                        {
                            break;
                        }
                    }
                    // A cancel overrides the step results: ok stays false and the status is
                    // Cancelled. Otherwise the status is Success, and ok only says whether every
                    // step returned a response.
                    if (_cancelTransfer == true)
                    {
                        ok = false;
                        comm.FileTransferStatus = ICommunication.FileTransferStatusE.Cancelled;
                    }
                    else
                    {
                        ok = allStored;
                        comm.FileTransferStatus = ICommunication.FileTransferStatusE.Success;
                    }
                }
                else
                {
                    ok = false;
                    comm.FileTransferStatus = ICommunication.FileTransferStatusE.Error;
                }
            }
            catch (Exception)
            {
            }
            // Placed after the catch so the lock is freed even when the library throws.
            comm.Unlock("MiniTerm");

            // Skipped when the dialog was opened without a file storage. The status text only
            // separates Cancelled from every other outcome.
            if (fileStorage != null)
            {
                if (comm.FileTransferStatus != ICommunication.FileTransferStatusE.Cancelled)
                {
                    fileStorage.Status = "Finished";
                }
                else
                {
                    fileStorage.Status = "Cancelled";
                }
                fileStorage.Progress = "";
            }
            // The dialog shows "Data stored." only when every step returned a response and nothing
            // was cancelled.
            _data.ViewModel.NotifyGoFinished(ok, ok ? "Data stored." : "Please try again!");
            return "";
        }

        /// <summary>
        /// Passed as a delegate to GetParamDescription so the library can stop a step in progress.
        /// </summary>
        private bool IsCancelled()
        {
            return _cancelTransfer;
        }

        public override async Task<string> ReadConfigAsync(IFileStorage fileStorage, ICommunication comm, string terminatorSend, string terminatorReceive, string instrumentConfigBackupDirectory, bool showInCommandView, bool showInMonitor, int writeReadDelayInMs = 50)
        {
            string result = "";
            comm.Lock("MiniTerm");
            try
            {
                Sn = comm.WriteAndRead("sn?", terminatorSend, terminatorReceive, 2, writeReadDelayInMs);
                VFileStorage v = new VFileStorage(new() { UserControlsE.FileStoragePF20 }, fileStorage.GeckoMT);
                v.Show();
                void eventCallback(int min, int max, int value, int timeoutInMs, string message, Telegram telegram)
                {
                    fileStorage?.FileTransferProgress($"{value}/{max} seconds", null);
                    (v.GetViewModel() as IVMFileStoragePF20).Progress.SetProgress(min, max, value, message);
                }
                comm.FileTransferStatus = ICommunication.FileTransferStatusE.Running;

                IVMFileStoragePF20 viewModel = v.GetViewModel() as IVMFileStoragePF20;
                Preset parameters = viewModel.GetResult(); 
                List<TelegramLib.ParamDescription> response = null;

                comm.FileTransferStatus = ICommunication.FileTransferStatusE.Success;
                result = "x";
            }
            catch (Exception)
            {
            }
            comm.Unlock("MiniTerm");

            if (comm.FileTransferStatus != ICommunication.FileTransferStatusE.Cancelled)
            {
                fileStorage.Status = "Finished";
            }
            else
            {
                fileStorage.Status = "Cancelled";
            }
            fileStorage.Progress = "";
            return result;
        }

        /// <summary>
        /// Fetches one persistency level through the library, then writes it twice: as indented
        /// JSON with null values left out, and as a text file with one "FullCode=Value" line per
        /// parameter.
        /// </summary>
        private void BackgroundTask(string source, string destination, string boardLabel, string backupDirectory, string paramFullCode, bool recursive, DataGetParamDescriptionReqV1.ContentE content, DataGetParamDescriptionReqV1.PersistencyE persistency, DataGetParamDescriptionReqV1.ModeE mode, string userPassword, ITelegramCommunication communication, TelegramLib.TelegramCommunication.ProgressMessages messages, TelegramLib.CallbackProgress eventCallback, out List<TelegramLib.ParamDescription> response)
        {
            response = TelegramLib.TelegramCommunication.GetParamDescription(source, destination, "", paramFullCode, recursive, content, persistency, mode, userPassword, communication, null, eventCallback, IsCancelled);
            var serializeOptions = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
            };
            var json = JsonConvert.SerializeObject(response, Formatting.Indented, serializeOptions);
            // Newtonsoft serializes a null response as the text "null", so the response itself is
            // tested before any file is written.
            if ((response != null) && (string.IsNullOrEmpty(json) == false))
            {
                string perName = DataGetParamDescriptionReqV1.PersistencyToString(persistency);
                // An unlabelled instrument's files are named after Id and Sn, and a board's files
                // after its label. Board "B1" with persistency text "P" gives
                // "B1_Parameters_P.json" and "B1_Parameters_P.txt".
                if (string.IsNullOrEmpty(destination))
                {
                    CreateFile(Path.Combine(backupDirectory, Id + "_" + Sn + "_Parameters_" + perName + ".json"), json);
                }
                else
                {
                    CreateFile(Path.Combine(backupDirectory, destination + "_Parameters_" + perName + ".json"), json);
                }
                string txt = "";
                foreach (var param in response)
                {
                    txt += param.FullCode + "=" + param.Value + Environment.NewLine;
                }
                if (string.IsNullOrEmpty(destination))
                {
                    CreateFile(Path.Combine(backupDirectory, Id + "_" + Sn + "_Parameters_" + perName + ".txt"), txt);
                }
                else
                {
                    CreateFile(Path.Combine(backupDirectory, destination + "_Parameters_" + perName + ".txt"), txt);
                }
            }
        }
    }
}
