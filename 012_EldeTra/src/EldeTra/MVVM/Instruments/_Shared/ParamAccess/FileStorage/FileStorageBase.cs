using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using DRASATIX.WPF.Tools.Communication;

namespace EldeTra.MVVM.Instruments._Shared.ParamAccess.FileStorage
{
    /// <summary>
    /// Common part of the instrument configuration backups: the instrument's id and serial number,
    /// the backup directory and file writing, and the choice of the storage class that fits an
    /// instrument's id.
    /// </summary>
    public abstract class FileStorageBase
    {
        /// <summary>
        /// The command that asked the instrument for its id.
        /// </summary>
        public string IdCommand { get; protected set; }

        /// <summary>
        /// The instrument's id; the file names start with it.
        /// </summary>
        public string Id { get; protected set; }

        /// <summary>
        /// The instrument's serial number; the file names and the backup folder carry it.
        /// </summary>
        public string Sn { get; protected set; }

        protected FileStorageBase(string idCommand, string id, string sn)
        {
            IdCommand = idCommand;
            Id = id;
            Sn = sn;
        }

        /// <summary>
        /// True when this storage class handles the instrument with the given id.
        /// </summary>
        protected abstract bool IsInstrument(string id);

        /// <summary>
        /// The base class handles no instrument; each storage class names its own.
        /// </summary>
        public static bool IsInstrumentStatic(string id)
        {
            return false;
        }

        /// <summary>
        /// The base class handles no instrument; each storage class lists its own.
        /// </summary>
        public static List<string> GetSupportedInstrumentsStatic()
        {
            return new List<string>();
        }

        /// <summary>
        /// True when one of the storage classes handles the instrument with the given id.
        /// </summary>
        public static bool IsSupported(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }
            return FileStoragePF20.IsInstrumentStatic(id) || FileStorageX73.IsInstrumentStatic(id) || FileStorageHumiGen.IsInstrumentStatic(id);
        }

        /// <summary>
        /// The instruments of all storage classes, for display.
        /// </summary>
        public static List<string> GetSupportedInstruments()
        {
            List<string> instruments = new List<string>();
            instruments.AddRange(FileStoragePF20.GetSupportedInstrumentsStatic());
            instruments.AddRange(FileStorageX73.GetSupportedInstrumentsStatic());
            instruments.AddRange(FileStorageHumiGen.GetSupportedInstrumentsStatic());
            return instruments;
        }

        /// <summary>
        /// Asks the instrument for its id and serial number and returns the storage class that
        /// handles it, or null when none does. Each command and reply is added to responseHistory.
        /// </summary>
        public static FileStorageBase CreateFileStorage(ICommunication comm, string terminatorSend, string terminatorReceive, ref List<string> responseHistory, string idCommand, string idnCommand, string snCommand, int writeReadDelayInMs = 50)
        {
            string id = comm.WriteAndRead(idCommand, terminatorSend, terminatorReceive, 2, writeReadDelayInMs);
            responseHistory.Add(idCommand + " " + id);
            string sn = comm.WriteAndRead(snCommand, terminatorSend, terminatorReceive, 2, writeReadDelayInMs);
            responseHistory.Add(snCommand + " " + sn);

            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            if (FileStoragePF20.IsInstrumentStatic(id))
            {
                return new FileStoragePF20(idCommand, id, sn);
            }
            if (FileStorageX73.IsInstrumentStatic(id))
            {
                return new FileStorageX73(idCommand, id, sn);
            }
            if (FileStorageHumiGen.IsInstrumentStatic(id))
            {
                return new FileStorageHumiGen(comm, terminatorSend, terminatorReceive, idCommand, idnCommand, id, sn, writeReadDelayInMs);
            }
            return null;
        }

        /// <summary>
        /// The directory the files of this instrument go to: the given directory, or with
        /// addInstrumentFolder its sub folder "Id_Sn"; created when createIfNotExistent is set.
        /// </summary>
        public string GetBackupDirectory(string directory, bool addInstrumentFolder, bool createIfNotExistent)
        {
            string backupDirectory = addInstrumentFolder ? Path.Combine(directory, Id + "_" + Sn) : directory;
            if (createIfNotExistent && Directory.Exists(backupDirectory) == false)
            {
                Directory.CreateDirectory(backupDirectory);
            }
            return backupDirectory;
        }

        /// <summary>
        /// Writes content to filePath, replacing an existing file.
        /// </summary>
        protected void CreateFile(string filePath, string content)
        {
            File.WriteAllText(filePath, content);
        }

        /// <summary>
        /// Shows the storage class's settings dialog and returns the result of the transfer
        /// started from it, or null when none ran. The base class has no dialog.
        /// </summary>
        public virtual string ShowSettings(IFileStorage fileStorage, ICommunication comm, string terminatorSend, string terminatorReceive, string instrumentConfigBackupDirectory, bool showInCommandView = false, bool showInMonitor = false, int writeReadDelayInMs = 50)
        {
            return null;
        }

        /// <summary>
        /// Reads the instrument's configuration into files in instrumentConfigBackupDirectory.
        /// </summary>
        public abstract Task<string> ReadConfigAsync(IFileStorage fileStorage, ICommunication comm, string terminatorSend, string terminatorReceive, string instrumentConfigBackupDirectory, bool showInCommandView, bool showInMonitor, int writeReadDelayInMs = 50);
    }
}
