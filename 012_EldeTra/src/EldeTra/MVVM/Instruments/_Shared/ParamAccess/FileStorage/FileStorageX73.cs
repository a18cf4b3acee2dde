/*
 * Backs up the configuration files of instruments whose id contains "73" or "SLX". It fetches
 * cfg.ini, cal.ini and pid.ini with "getfile=" commands and stores each under its own name in the
 * backup directory. The constructor fixes _variant from the id, and ReadConfigAsync picks the
 * command set from it while holding the communication lock. DoTransfer reads the shared
 * comm.FileTransferStatus, so once the run is Cancelled the remaining files are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DRASATIX.WPF.Tools.Communication;

namespace EldeTra.MVVM.Instruments._Shared.ParamAccess.FileStorage
{
    public class FileStorageX73 : FileStorageBase
    {
        private enum VariantE
        {
            Undefined,
            x73,
            Gen
        }

        /// <summary>
        /// Stays Undefined when the id does not match; ReadConfigAsync then sends nothing and still
        /// reports Finished.
        /// </summary>
        VariantE _variant = VariantE.Undefined;

        public FileStorageX73(string idCommand, string id, string sn) : base(idCommand, id, sn)
        {
            // Same test as IsInstrumentStatic, and any substring counts, so an id such as "SN1730"
            // matches through "73".
            if ((id.Contains("73")) || (id.Contains("SLX")))
            {
                _variant = VariantE.x73;
            }
        }
        override protected bool IsInstrument(string id)
        {
            return IsInstrumentStatic(id);
        }

        new public static bool IsInstrumentStatic(string id)
        {
            return (id.Contains("73")) || (id.Contains("SLX"));
        }

        new public static List<string> GetSupportedInstrumentsStatic()
        {
            return ["Contoso *73", "Contoso *SLX"];
        }

        /// <summary>
        /// Returns true only when a non-empty reply was saved, and a Cancelled status makes it send
        /// nothing. The file name serves as the status text while the file is fetched.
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
            comm.Lock("FileStorageX73_ReadConfigAsync");
            try
            {
                comm.FileTransferStatus = ICommunication.FileTransferStatusE.Running;
                if (_variant == VariantE.x73)
                {
                    // The files are fetched in a fixed order; if one throws, the rest are skipped
                    // and the catch below ends the run.
                    await DoTransfer(fileStorage, comm, terminatorSend, terminatorReceive, instrumentConfigBackupDirectory, "getfile=cfg/cfg.ini", "cfg.ini", writeReadDelayInMs);
                    await DoTransfer(fileStorage, comm, terminatorSend, terminatorReceive, instrumentConfigBackupDirectory, "getfile=cfg/cal.ini", "cal.ini", writeReadDelayInMs);
                    await DoTransfer(fileStorage, comm, terminatorSend, terminatorReceive, instrumentConfigBackupDirectory, "getfile=cfg/pid.ini", "pid.ini", writeReadDelayInMs);
                }
                else if (_variant == VariantE.Gen)
                {
                    await DoTransfer(fileStorage, comm, terminatorSend, terminatorReceive, instrumentConfigBackupDirectory, "printallvalues?", "printallvalues.txt", writeReadDelayInMs);
                    await DoTransfer(fileStorage, comm, terminatorSend, terminatorReceive, instrumentConfigBackupDirectory, "printallconfig?", "printallconfig.txt", writeReadDelayInMs);
                }
            }
            catch (Exception) // This is expected when there is no file configured
            {
            }

            // Placed after the catch so a failed transfer still frees the lock.
            comm.Unlock("FileStorageX73_ReadConfigAsync");

            // The status text only separates Cancelled from every other outcome, and the progress
            // text is cleared either way.
            if (comm.FileTransferStatus != ICommunication.FileTransferStatusE.Cancelled)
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
