/*
 * Backs up a humidity generator's settings by asking it for two text dumps, "printallvalues?" and
 * then "printallconfig?", and saving each reply as a file. Each file is named from the serial
 * number and one shared timestamp. ReadConfigAsync holds the communication lock for both transfers
 * and drives the shared comm.FileTransferStatus. DoTransfer reads that status to skip its work
 * once the run is Cancelled, and the final Status text is derived from it after the lock is
 * released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DRASATIX.WPF.Tools.Communication;

namespace EldeTra.MVVM.Instruments._Shared.ParamAccess.FileStorage
{
    public class FileStorageHumiGen : FileStorageBase
    {
        private enum VariantE
        {
            Undefined,
            Gen
        }

        /// <summary>
        /// Uses the same substring test as IsInstrumentStatic. On a match the instrument is asked
        /// again with idnCommand and its reply replaces the Id set by the base constructor;
        /// otherwise Id keeps the id passed in.
        /// </summary>
        public FileStorageHumiGen(ICommunication comm, string terminatorSend, string terminatorReceive, string idCommand, string idnCommand, string id, string sn, int writeReadDelayInMs) : base(idCommand, id, sn)
        {
            if ((id.Contains("HumidityGenerator")) || (id.Contains("G1")) || (id.Contains("G1P")) || (id.Contains("G2")) || (id.Contains("HB1")))
            {
                Id = comm.WriteAndRead(idnCommand, terminatorSend, terminatorReceive, 2, writeReadDelayInMs);
            }
        }
        override protected bool IsInstrument(string id)
        {
            return IsInstrumentStatic(id);
        }

        new public static bool IsInstrumentStatic(string id)
        {
            // Case-sensitive substring test anywhere in the id, so "xxG2-01" matches through "G2".
            return (id.Contains("HumidityGenerator") || (id.Contains("G1")) || (id.Contains("G1P")) || (id.Contains("G2")) || (id.Contains("HB1")));
        }

        new public static List<string> GetSupportedInstrumentsStatic()
        {
            return ["HumidityGenerator", "G1", "G1P", "G2", "HB1"];
        }

        /// <summary>
        /// Returns true only when a non-empty reply was written to the backup directory. When the
        /// status is already Cancelled it sends nothing and returns false. The file name is shown
        /// as Status while the dump runs.
        /// </summary>
        async Task<bool> DoTransfer(IFileStorage fileStorage, ICommunication comm, string terminatorSend, string terminatorReceive, string instrumentConfigBackupDirectory, string command, string fileName, int writeReadDelayInMs = 50)
        {
            bool ok = false;
            if (comm.FileTransferStatus != ICommunication.FileTransferStatusE.Cancelled)
            {
                fileStorage.Status = fileName;
                string cfg = await comm.WriteAndReadFileAsync(command, terminatorSend, terminatorReceive, 2, writeReadDelayInMs, LockableSerialPort.ExceptionHandlingE.ThrowException, true, false, fileStorage.FileTransferProgress);
                if (string.IsNullOrEmpty(cfg) == false)
                {
                    CreateFile(System.IO.Path.Combine(instrumentConfigBackupDirectory, fileName), cfg);
                    ok = true;
                }
            }
            return ok;
        }

        public override async Task<string> ReadConfigAsync(IFileStorage fileStorage, ICommunication comm, string terminatorSend, string terminatorReceive, string instrumentConfigBackupDirectory, bool showInCommandView, bool showInMonitor, int writeReadDelayInMs = 50)
        {
            comm.Lock("FileStorageHumiGen_ReadConfigAsync");
            try
            {
                // One timestamp serves both files so the two dumps pair up: with Sn "123" they
                // become "123 val <timestamp>.txt" and "123 cfg <timestamp>.txt".
                string timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
                comm.FileTransferStatus = ICommunication.FileTransferStatusE.Running;
                // Values are fetched first; if this call throws, the config dump is skipped and
                // the run ends as Error.
                await DoTransfer(fileStorage, comm, terminatorSend, terminatorReceive, instrumentConfigBackupDirectory, "printallvalues?", Sn + " val " + timestamp + ".txt", writeReadDelayInMs);
                await DoTransfer(fileStorage, comm, terminatorSend, terminatorReceive, instrumentConfigBackupDirectory, "printallconfig?", Sn + " cfg " + timestamp + ".txt", writeReadDelayInMs);
            }
            catch (Exception) // A communication error or timeout fails the backup
            {
                comm.FileTransferStatus = ICommunication.FileTransferStatusE.Error;
            }
            // Placed after the catch so the lock is freed even when a transfer threw.
            comm.Unlock("FileStorageHumiGen_ReadConfigAsync");

            // A transfer that threw is reported as "Error" and a cancelled one as "Cancelled".
            if (comm.FileTransferStatus == ICommunication.FileTransferStatusE.Error)
            {
                fileStorage.Status = "Error";
            }
            else if (comm.FileTransferStatus != ICommunication.FileTransferStatusE.Cancelled)
            {
                fileStorage.Status = "Finished";
            }
            else
            {
                fileStorage.Status = "Cancelled";
            }
            fileStorage.Progress = "";
            return "";
        }
    }
}
