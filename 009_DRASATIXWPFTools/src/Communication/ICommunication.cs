/*
 * Provides an abstract base for instrument communication channels, built from three parts: a
 * per-thread lock, request/response retry helpers, and telegram commands. The lock is a monitor
 * plus a counter that reports whether another thread is trying to lock. The retry helpers wrap the
 * derived SendRequest. The telegram commands cover block-wise file upload and download, file
 * manipulation and validation, boot, clock, parameters and error queries. Each command builds a
 * Telegram whose Control carries the source and destination, wraps a request in MessageV1, sends
 * it through SendRequestWithRepetition, and branches on the type of the reply's Payload.Data. The
 * static Scan methods connect to channels, possibly in parallel, probe them with a serial-number
 * regex, query their boards and collect MInstrument records. They disconnect every channel
 * afterwards.
 */
using static DRASATIX.WPF.Tools.Communication.LockableSerialPort;
using DRASATIX.WPF.Tools.Environment;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using TelegramLib;

namespace DRASATIX.WPF.Tools.Communication
{
    public abstract class ICommunication : ITelegramCommunication
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Lock object offered to derived classes; the Lock, TryLock and Unlock methods here use
        /// _lockMonitorObj, not this object.
        /// </summary>
        protected object _lockObj = new object();
        /// <summary>
        /// Number of threads currently inside Lock or TryLock, incremented on entry and decremented
        /// on return; always read and written under _lockReqMonitorObj.
        /// </summary>
        private int _requiredLocks;
        /// <summary>
        /// Monitor held from a successful Lock or TryLock until Unlock; monitor ownership is per
        /// thread, so Unlock releases it only when called on the locking thread.
        /// </summary>
        private readonly object _lockMonitorObj = new object();
        /// <summary>
        /// Guards only _requiredLocks and is held just for the increment, decrement or read, never
        /// while waiting on _lockMonitorObj, so IsLockRequired never blocks behind a thread that is
        /// waiting for the channel.
        /// </summary>
        private readonly object _lockReqMonitorObj = new object();

        public enum FileTransferStatusE { NotStarted, Running, Success, Error, Cancel, Cancelled }

        public enum PrioE { Fast, Safe }

        /// <summary>
        /// Scan reports Detected for a channel that yielded at least one instrument and NotDetected
        /// otherwise; FileWrite reports Detected before every block it sends.
        /// </summary>
        public enum StatusE { Detected, NotDetected }

        public ICommunication(string description)
        {
            Description = description;
        }

        public FileTransferStatusE FileTransferStatus { get; set; }

        public string Description { get; private set; }

        public abstract string Label { get; }

        /// <summary>
        /// Overwrites the same counter that Lock and TryLock adjust; setting it while those methods
        /// run loses their pending decrement or increment.
        /// </summary>
        protected int RequiredLocks
        {
            get
            {
                lock (_lockReqMonitorObj)
                {
                    return _requiredLocks;
                }
            }
            set
            {
                lock (_lockReqMonitorObj)
                {
                    _requiredLocks = value;
                }
            }
        }

        /// <summary>
        /// Informational label only: it is set on every successful lock and cleared on unlock, but
        /// Unlock never compares it with its own argument.
        /// </summary>
        public string LockOwner { get; internal set; }

        /// <summary>
        /// Blocks until this thread holds the channel monitor and always returns true once it does.
        /// A thread that already holds the monitor does not enter it a second time, so nested Lock
        /// calls on one thread keep a single hold and one Unlock releases it completely.
        /// </summary>
        public virtual bool Lock(string lockOwner)
        {
            bool lockTaken = false;

            // Counted before waiting, so the current holder sees IsLockRequired turn true while
            // this thread is blocked at Monitor.Enter.
            lock (_lockReqMonitorObj) { _requiredLocks++; }
            // Re-entry check: a second Lock on the holding thread succeeds without raising the
            // monitor's recursion count, which keeps the one-Unlock-releases-all rule.
            if (System.Threading.Monitor.IsEntered(_lockMonitorObj))
            {
                lockTaken = true;
            }
            else
            {
                // Waits without limit; lockTaken becomes true only when the monitor was actually
                // entered.
                System.Threading.Monitor.Enter(_lockMonitorObj, ref lockTaken);
            }

            if (lockTaken)
            {
                this.LockOwner = lockOwner;
            }

            // Decrement after the wait ends, so the counter only covers the time a thread spends
            // trying to acquire the lock.
            lock (_lockReqMonitorObj) { _requiredLocks--; }

            return lockTaken;
        }

        /// <summary>
        /// Same counting and re-entry rules as Lock, but with a bounded wait. A negative timeout,
        /// the default -1, calls the no-timeout Monitor.TryEnter, which returns immediately. It
        /// does not wait forever. For example, with another thread holding the channel,
        /// TryLock("a") returns false at once, while TryLock("a", 500) waits up to 500 ms. A
        /// timeout of 0 also returns immediately.
        /// </summary>
        public bool TryLock(string lockOwner, int millisecondsTimeout = -1)
        {
            bool lockTaken = false;

            lock (_lockReqMonitorObj) { _requiredLocks++; }

            if (System.Threading.Monitor.IsEntered(_lockMonitorObj))
            {
                lockTaken = true;
            }
            else if (millisecondsTimeout < 0)
            {
                lockTaken = System.Threading.Monitor.TryEnter(_lockMonitorObj);
            }
            else
            {
                lockTaken = System.Threading.Monitor.TryEnter(_lockMonitorObj, millisecondsTimeout);
            }

            if (lockTaken)
            {
                this.LockOwner = lockOwner;
            }

            lock (_lockReqMonitorObj) { _requiredLocks--; }

            return lockTaken;
        }

        /// <summary>
        /// Releases the monitor if this thread holds it. A thread that does not hold it gets true
        /// and LockOwner is cleared, even though the monitor may be held elsewhere; the lockOwner
        /// argument is not used.
        /// </summary>
        public virtual bool Unlock(string lockOwner)
        {
            bool unlocked = false;
            if (!System.Threading.Monitor.IsEntered(_lockMonitorObj))
            {
                unlocked = true;
            }
            else
            {
                // If Monitor.Exit throws, the exception is swallowed, unlocked stays false and
                // LockOwner keeps its value.
                try
                {
                    // One Exit fully releases the monitor because Lock and TryLock enter it at
                    // most once per thread.
                    System.Threading.Monitor.Exit(_lockMonitorObj);
                    unlocked = true;
                }
                catch (Exception)
                {
                }
            }

            if(unlocked)
            {
                LockOwner=string.Empty;
            }

            return unlocked;
        }

        /// <summary>
        /// True while at least one thread is inside Lock or TryLock; a holder can poll this to
        /// learn that another thread is waiting for the channel.
        /// </summary>
        public bool IsLockRequired
        {
            get
            {
                lock (_lockReqMonitorObj)
                {
                    return _requiredLocks > 0;
                }
            }
        }

        public abstract void Send(System.Object parameter, string termination = "");

        /// <summary>
        /// Raw exchange reading a fixed number of characters; implemented by derived classes.
        /// </summary>
        public abstract string WriteAndRead(string request, int numOfChars, int maxWriteReadDelayInMs = 1000, ExceptionHandlingE exceptionHandling = ExceptionHandlingE.ThrowException, bool avoidDiscardBuffer = false);

        /// <summary>
        /// Raw exchange reading up to a response termination. Scan and IsCommunicationReady call it
        /// with zero repetitions, a 1000 ms delay and ExceptionHandlingE.ReturnStringEmpty, and
        /// pass the returned string straight to Regex.Match and String.Replace.
        /// </summary>
        public abstract string WriteAndRead(string request, string requestTermination, string responseTermination, int repetitionsMax, int maxWriteReadDelayInMs = 1000, ExceptionHandlingE exceptionHandling = ExceptionHandlingE.ThrowException, bool cutTermination = true, bool avoidDiscardBuffer = false);

        /// <summary>
        /// The base versions of this and the following byte-level members throw
        /// NotImplementedException; a channel supports them only when a derived class overrides
        /// them.
        /// </summary>
        public virtual async Task<string> WriteAndReadFileAsync(string request, string requestTermination, string responseTermination, int repetitionsMax, int writeReadDelay = 10, LockableSerialPort.ExceptionHandlingE exceptionHandling = LockableSerialPort.ExceptionHandlingE.ThrowException, bool cutTermination = true, bool avoidDiscardBuffer = false, Action<string, string> Progress = null)
        {
            throw new NotImplementedException();
        }

        public virtual void Clear()
        {
            throw new NotImplementedException();
        }

        public virtual void Write(byte[] buffer, int offset, int count)
        {
            throw new NotImplementedException();
        }

        public virtual int ReadByte(out List<byte> buffer, int readUntilTimeoutInMs)
        {
            throw new NotImplementedException();
        }

        public virtual int ReadByte(out byte singleByte, int readUntilTimeoutInMs)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns whether the channel opened; ConnectUntilSuccess and Scan branch on this result.
        /// </summary>
        public abstract bool Connect(bool logOutput = true);

        /// <summary>
        /// Retries Connect once per second with a console warning naming the destination when one
        /// is given. There is no attempt limit or cancellation, so the method returns only after a
        /// successful connect and its result is always true.
        /// </summary>
        public bool ConnectUntilSuccess(string destination = "", bool logOutput = false)
        {
            while (!Connect(logOutput))
            {
                if (string.IsNullOrEmpty(destination))
                {
                    ConsoleExt.Warning("Try to connect ...");
                }
                else
                {
                    ConsoleExt.Warning("Try to connect to " + destination + " ...");
                }
                Thread.Sleep(1000);
            }
            return true;
        }

        public abstract bool Disconnect(bool logOutput = true);

        /// <summary>
        /// String-level request primitive; the retry helpers below depend on its bool result and on
        /// the response it writes through the ref parameter.
        /// </summary>
        public abstract bool SendRequest(string request, ref string response, int receiveTimeout = 2000, bool logOutput = true, int logMaxLength = 600);

        /// <summary>
        /// Serializes the telegram as single-line JSON with Formatting.None, sends it with retries
        /// and deserializes the reply. Returns null when all attempts failed or when the reply is
        /// not valid JSON; the JSON case is caught and logged with the raw reply. FileWrite,
        /// FileRead and the other commands use this overload.
        /// </summary>
        public TelegramLib.Telegram SendRequestWithRepetition(Telegram tgReq, 
                                                              int repetitions = 3, 
                                                              int sleepBetweenRepetitionsInMs = 1000, 
                                                              int receiveTimeout = 2000, 
                                                              bool logOutput = true, 
                                                              int logMaxLength = 600)
        {
            TelegramLib.Telegram tgRes = null;
            string response = "";

            string request = TelegramLib.Telegram.ToJson(tgReq, Formatting.None);
            if (SendRequestWithRepetition(request, ref response, repetitions, sleepBetweenRepetitionsInMs, receiveTimeout, logOutput, logMaxLength))
            {
                try
                {
                    tgRes = JsonConvert.DeserializeObject<TelegramLib.Telegram>(response);
                }
                catch( Exception )
                {
                    ConsoleExt.Error( "Illegal response (no json format):" + System.Environment.NewLine + response );
                }
            }

            return tgRes;
        }

        /// <summary>
        /// Sends the request string unchanged and deserializes the reply. Unlike the telegram
        /// overload, it does not catch deserialization exceptions, so invalid JSON throws to the
        /// caller; it returns null only when every attempt failed.
        /// </summary>
        public TelegramLib.Telegram SendRequestWithRepetition(string request, 
                                                              int repetitions = 3, 
                                                              int sleepBetweenRepetitionsInMs = 1000, 
                                                              int receiveTimeout = 2000, 
                                                              bool logOutput = true, 
                                                              int logMaxLength = 600)
        {
            TelegramLib.Telegram tgRes = null;
            string response = "";

            if (SendRequestWithRepetition(request, ref response, repetitions, sleepBetweenRepetitionsInMs, receiveTimeout, logOutput, logMaxLength))
            {
                tgRes = JsonConvert.DeserializeObject<TelegramLib.Telegram>(response);
            }

            return tgRes;
        }

        /// <summary>
        /// Tries SendRequest until it succeeds. With repetitions N &gt; 0 there are at most N
        /// attempts, and every failed attempt is followed by a sleep, including the last. With
        /// repetitions 0 there is exactly one attempt and the error message is logged.
        /// </summary>
        public bool SendRequestWithRepetition(string request, ref string response, 
                                              int repetitions = 3, 
                                              int sleepBetweenRepetitionsInMs = 1000, 
                                              int receiveTimeout = 2000, 
                                              bool logOutput = true, 
                                              int logMaxLength = 600)
        {
            bool result = false;

            // Trace for repetitions 3: attempt 1 fails, sleep, counter 2; attempt 2 fails, sleep,
            // counter 1; attempt 3 fails, sleep, counter 0; the loop ends and false is returned
            // without the error message. The response holds whatever the last attempt wrote.
            do
            {
                result = SendRequest(request, ref response, receiveTimeout, logOutput, logMaxLength);
                if (!result)
                {
                    if (repetitions > 0)
                    {
                        Thread.Sleep(sleepBetweenRepetitionsInMs);
                        repetitions--;
                    }
                    else
                    {
                        ConsoleExt.Error("Timeout or error received");
                    }
                }
            } while (!result && repetitions > 0);

            return result;
        }

        public abstract List<Telegram> SendRequestMultipleResponses(Telegram request, int waitInMs, Action<Telegram> eventCallback = null);

        /// <summary>
        /// Typed telegram send with progress callback and timeout, implemented by derived classes;
        /// the command methods here use the string-based retry path instead.
        /// </summary>
        public abstract TelegramLib.Telegram SendRequest(TelegramLib.Telegram request, CallbackProgress eventCallback = null, int timeoutInMs = -1);

        public abstract bool SendRequestLooping(Telegram request, CallbackLooping loopingCallback = null, int timeoutInMs = -1, Func<bool> IsCancelled = null);

        /// <summary>
        /// Convenience overload without progress callback or cancellation; the transfer runs until
        /// the file is sent or a failure stops it.
        /// </summary>
        public bool FileWrite(string src, string dst, string filePath, 
                              string filePathDst, 
                              TelegramLib.DataFileWriteReqV1.ModeE mode, 
                              int packetSizeInBytes = 1000, int packetdelayinms = 100)
        {
            return FileWrite( src, dst, filePath,
                              filePathDst, 
                              mode, 
                              null,
                              null, 
                              packetSizeInBytes , packetdelayinms );
        }

        /// <summary>
        /// Uploads a local file to the instrument in blocks of packetSizeInBytes. Each block
        /// carries its 1-based address, the total block count, its byte offset, the MD5 of its raw
        /// bytes and the bytes as escaped hex text. The result is false when the local file is
        /// missing, when a reply is missing or of unknown type, or when one block collects three
        /// non-address errors. Cancellation ends the loop without changing the result.
        /// </summary>
        public bool FileWrite(string src, string dst, string filePath,
                              string filePathDst,
                              TelegramLib.DataFileWriteReqV1.ModeE mode,
                              Action<ICommunication, // active communication
                                     List<MInstrument>, // list of found instruments
                                     ICommunication.StatusE> FuncScanProgress,
                              ICancelation cancellation,
                              int packetSizeInBytes = 1000, int packetdelayinms = 100)
        {
            if (!System.IO.File.Exists(filePath))
            {
                return false;
            }

            int filePositionCurrent = 0;
            FileInfo fileInfo = new FileInfo(filePath);
            // An empty file gives filePositionMax 0, so the loop never runs, nothing is sent and
            // the method returns true.
            long filePositionMax = fileInfo.Length;
            string fileDirDst = Path.GetDirectoryName(filePathDst);
            // A destination with no directory part is sent with ".\\" as its directory.
            if (string.IsNullOrEmpty(fileDirDst))
            {
                fileDirDst = ".\\";
            }
            string fileNameDst = Path.GetFileName(filePathDst);
            int blockAddress = 1;
            // Example: 2500 bytes with packet size 1000 gives ceil(2.5) = 3 blocks, sent with
            // addresses 1, 2, 3 at offsets 0, 1000, 2000.
            int numberOfBlocks = (int)Math.Ceiling((double)filePositionMax / (double)packetSizeInBytes);
            int blockBaseAddressInBytes = 0;
            string md5Hash = "";

            DateTime start = DateTime.Now;

            bool result = true;
            // Error budget for the current block only; it is reset to 3 whenever a block is
            // accepted.
            int retries = 3;

            // The cancellation flag is checked only here, between blocks, so a block already in
            // flight finishes its retries first.
            while (result && (cancellation == null || !cancellation.Cancel) && filePositionCurrent < filePositionMax)
            {
                // Invoked before every send, including resends of a rejected block, with null
                // channel and list, so it acts as a per-block heartbeat rather than a scan result.
                FuncScanProgress?.Invoke(null, // active communication
                                         null, // list of found instruments
                                         StatusE.Detected);

                // From the second block on, the caller's mode is replaced by Append so later
                // blocks extend the file. A resend of block 1 still uses the original mode,
                // because blockAddress only advances after acceptance.
                if (blockAddress > 1)
                {
                    mode = TelegramLib.DataFileWriteReqV1.ModeE.Append;
                }

                // The block is read at the current offset with the packet size; the hash and the
                // hex text below are both computed from these same bytes.
                byte[] content = DRASATIX.WPF.Tools.File.Tools.ReadFile(filePath, filePositionCurrent, packetSizeInBytes);

                string contentStr = "";
                // An empty hash is only logged; the block is still sent, carrying the empty hash.
                using (MD5 md5 = MD5.Create())
                {
                    md5Hash = DRASATIX.WPF.Tools.Security.Tools.GetMd5Hash(md5, content);
                    if (string.IsNullOrEmpty(md5Hash))
                    {
                        ConsoleExt.Error("Calculated md5 hash empty");
                    }
                }

                // Conversion
                contentStr = DRASATIX.WPF.Tools.String.Tools.EscapeString(DRASATIX.WPF.Tools.String.Tools.BytesToHexString(content));

                // Fresh telegram per block, addressed from src to dst.
                TelegramLib.Telegram tg = new TelegramLib.Telegram();
                tg.Control = new ControlV0_1() { Source = src, Destination = dst };
                DataFileWriteReqV1 d = new DataFileWriteReqV1(
                    fileDirDst, fileNameDst, mode, blockAddress, numberOfBlocks, blockBaseAddressInBytes,
                    md5Hash, contentStr);

                tg.Payload = new MessageV1(
                    MessageV1.MsgTypeE.Request,
                    MessageV1.KeyE.FileWritePackageReq,
                    d);

                // Up to 3 attempts with 1000 ms pauses and a 25000 ms receive timeout each, so one
                // unanswered block can take about 3 × (25 + 1) = 78 s before the transfer stops.
                Telegram tgResponse = SendRequestWithRepetition(tg, 3, 1000, 25000);
                // A missing reply ends the whole transfer at once; the per-block retry budget is
                // not used for this case.
                if (tgResponse == null || tgResponse.Payload == null)
                {
                    ConsoleExt.Error("No answer received");
                    result = false;
                    break;
                }
                else if( tgResponse.Payload.Data is TelegramLib.DataCmnResultV1)
                {
                }
                else if( tgResponse.Payload.Data is TelegramLib.DataCmnErrorV1 )
                {
                    // A plain DataCmnResultV1 reply falls through the empty branch above to the
                    // advance step. An error reply is logged here and then classified below.
                    TelegramLib.DataCmnErrorV1 err = tgResponse.Payload.Data as TelegramLib.DataCmnErrorV1;

                    ConsoleExt.Error(System.Environment.NewLine + err.ErrorsToString());

                    // Workaround, instrument resets block address
                    if ( !( err != null && err.Errors != null &&
                            string.Join(";", err.Errors).Contains("Block address not correct") ) )
                    {
                        // An error whose text contains "Block address not correct" skips this
                        // block and is treated like acceptance, advancing to the next block. Any
                        // other error spends the block's budget: the block is sent up to three
                        // times, each send itself retried, and the third such error ends the
                        // transfer with false.
                        retries--;
                        if (retries == 0)
                        {
                            result = false;
                            ConsoleExt.Error("Error received from instrument. Retry loops exceeded");
                            break;
                        }
                        else
                        {
                            // Skips the advance and the packet delay, so the same block is re-read
                            // and re-sent immediately with an unchanged address and offset.
                            continue;
                        }
                    }
                }
                else
                {
                    // Any other payload type stops the transfer.
                    result = false;
                    ConsoleExt.Error("Unknown response");
                    break;
                }

                // Advance by the full packet size. With 2500 bytes the offset goes 0, 1000, 2000,
                // 3000, and the loop ends because 3000 is not below 2500.
                retries = 3;
                filePositionCurrent += packetSizeInBytes;
                blockAddress++;
                blockBaseAddressInBytes += packetSizeInBytes;

                // The pause follows only accepted or skipped blocks, not resends.
                System.Threading.Thread.Sleep(packetdelayinms);
            }

            ConsoleExt.Trace($"time: {(DateTime.Now - start).TotalSeconds}");

            return result;
        }

        /// <summary>
        /// Downloads a file from the instrument into filePathDst block by block. It first asks the
        /// instrument for the file size, then requests each block and writes it to the local file
        /// at its offset only if the MD5 check passes. Unlike FileWrite, a failed block does not
        /// stop the loop: every block is still requested, and the result turns false if any block
        /// failed.
        /// </summary>
        public bool FileRead(string src, string dst, string filePath, 
                             string filePathDst, 
                             int packetSizeInBytes = 1000, 
                             int packetdelayinms = 100)
        {
            DateTime start = DateTime.Now;

            bool result = true;
            long filePositionMax = 0;
            // If the instrument answers the size query with a plain result instead of a size,
            // filePositionMax stays at FileManipulation's -1. In that case the loop does not run
            // and the method returns true without writing anything.
            result = FileManipulationSize(src, dst, filePath, ref filePositionMax);

            if (result)
            {
                int filePositionCurrent = 0;
                string fileDirSrc = Path.GetDirectoryName(filePath);
                if (string.IsNullOrEmpty(fileDirSrc))
                {
                    fileDirSrc = ".\\";
                }
                string fileNameSrc = Path.GetFileName(filePath);
                int blockAddress = 1;
                // numberOfBlocks is sent with every request and is not used to bound the loop,
                // which runs on byte offsets.
                int numberOfBlocks = (int)Math.Ceiling((double)filePositionMax / (double)packetSizeInBytes);

                int subpktsizeInBytes = packetSizeInBytes;

                int blockBaseAddressInBytes = 0;

                while (filePositionCurrent < filePositionMax)
                {
                    // Trims the last request to the remaining bytes. For example, a 2500-byte file
                    // with packet size 1000 is requested as 1000, 1000 and 500 bytes at offsets 0,
                    // 1000 and 2000.
                    if (blockBaseAddressInBytes + subpktsizeInBytes > filePositionMax)
                    {
                        subpktsizeInBytes = (int)filePositionMax - blockBaseAddressInBytes;
                    }

                    TelegramLib.Telegram tg = new TelegramLib.Telegram();
                    tg.Control = new ControlV0_1() { Source = src, Destination = dst };
                    DataFileReadReqV1 d = new DataFileReadReqV1(
                        fileDirSrc, 
                        fileNameSrc, 
                        blockAddress, 
                        subpktsizeInBytes, 
                        numberOfBlocks, 
                        blockBaseAddressInBytes);
                    tg.Payload = new MessageV1(
                        MessageV1.MsgTypeE.Request,
                        MessageV1.KeyE.FileReadPackageReq,
                        d);

                    // Default retry settings: 3 attempts, 1000 ms apart, 2000 ms receive timeout.
                    Telegram tgResponse = SendRequestWithRepetition(tg);
                    // A missing reply marks the transfer failed, but the loop still advances and
                    // requests the next block.
                    if (tgResponse == null || tgResponse.Payload == null)
                    {
                        ConsoleExt.Error("No answer received");
                        result = false;
                    }
                    else if (tgResponse.Payload.Data is TelegramLib.DataFileReadResV1)
                    {
                        TelegramLib.DataFileReadResV1 d2 = tgResponse.Payload.Data as TelegramLib.DataFileReadResV1;

                        // The hex text is decoded first; both the hash check and the file write
                        // use these decoded bytes.
                        byte[] content = DRASATIX.WPF.Tools.String.Tools.HexStringToBytes(d2.Content);

                        using (MD5 md5 = MD5.Create())
                        {
                            string md5Hash = DRASATIX.WPF.Tools.Security.Tools.GetMd5Hash(md5, content);

                            // A block is written to disk only if the MD5 sent by the instrument
                            // matches the received bytes. A block that fails the check is skipped,
                            // not retried, and the result turns false.
                            if (DRASATIX.WPF.Tools.Security.Tools.VerifyMd5Hash(md5, content, d2.MD5))
                            {
                                DRASATIX.WPF.Tools.File.Tools.WriteFile(filePathDst, filePositionCurrent, packetSizeInBytes, ref content, d2.BlockAddress == 0);
                            }
                            else
                            {
                                ConsoleExt.Error("Calculated md5 hash empty");
                                result = false;
                            }
                        }
                    }
                    else if (!(tgResponse.Payload.Data is TelegramLib.DataCmnResultV1))
                    {
                        // Reached for any payload that is neither a read result nor a plain
                        // result. A plain DataCmnResultV1 skips the block without writing it and
                        // without failing the transfer.
                        if (tgResponse.Payload.Data is TelegramLib.DataCmnErrorV1)
                        {
                            TelegramLib.DataCmnErrorV1 err = tgResponse.Payload.Data as TelegramLib.DataCmnErrorV1;
                            ConsoleExt.Error(System.Environment.NewLine + err.ErrorsToString());
                            result = false;
                        }
                        else
                        {
                            ConsoleExt.Error("Unknown response");
                            result = false;
                        }
                    }

                    // Advances whether or not the block was written, so a failed block is not
                    // requested again and leaves its range of the local file unwritten.
                    blockAddress++;
                    blockBaseAddressInBytes += packetSizeInBytes;
                    filePositionCurrent += packetSizeInBytes;

                    System.Threading.Thread.Sleep(packetdelayinms);
                }
            }

            // Elapsed seconds for the whole download, including the size query.
            ConsoleExt.Trace($"time: {(DateTime.Now - start).TotalSeconds}");

            return result;
        }

        /// <summary>
        /// Existence is reported only through the return value: a plain result reply gives true,
        /// while an error reply or no reply gives false. The size output is discarded here and in
        /// the Delete, Copy and Move wrappers.
        /// </summary>
        public bool FileManipulationExists(string src, string dst, string filePath)
        {
            long size = 0;
            return FileManipulation(src, dst, DataFileManipulationReqV1.ManipulationE.Exists , filePath, "", ref size);
        }

        public bool FileManipulationDelete(string src, string dst, string filePath)
        {
            long size = 0;
            return FileManipulation(src, dst, DataFileManipulationReqV1.ManipulationE.Delete, filePath, "", ref size);
        }

        public bool FileManipulationCopy(string src, string dst, string filePath, string filePathDst)
        {
            long size = 0;
            return FileManipulation(src, dst, DataFileManipulationReqV1.ManipulationE.Copy, filePath, filePathDst, ref size);
        }

        public bool FileManipulationMove(string src, string dst, string filePath, string filePathDst)
        {
            long size = 0;
            return FileManipulation(src, dst, DataFileManipulationReqV1.ManipulationE.Move, filePath, filePathDst, ref size);
        }

        /// <summary>
        /// size is -1 unless the reply carries DataFileManipulationSizeResV1; a plain result reply
        /// returns true with size still -1.
        /// </summary>
        public bool FileManipulationSize(string src, string dst, string filePath, ref long size)
        {
            return FileManipulation(src, dst, DataFileManipulationReqV1.ManipulationE.Size, filePath, "", ref size);
        }

        /// <summary>
        /// Sends one file-manipulation request with default retries and maps the reply to a bool. A
        /// size reply or a plain result reply counts as success; an error reply, an unknown reply
        /// or no reply is logged and gives false.
        /// </summary>
        private bool FileManipulation(string src, string dst,
                                      TelegramLib.DataFileManipulationReqV1.ManipulationE manipulation,
                                      string filePath, string filePathDst, ref long size)
        {
            bool result = false;
            // Reset up front so that every path except a size reply leaves -1.
            size = -1;
            DateTime start = DateTime.Now;

            // A source path without a directory part is sent with ".\\" as its directory.
            string fileDir = Path.GetDirectoryName(filePath);
            if (string.IsNullOrEmpty(fileDir))
            {
                fileDir = ".\\";
            }
            string fileName = Path.GetFileName(filePath);

            // The destination gets no ".\\" default: an empty filePathDst sends empty strings, and
            // a bare file name sends whatever directory Path.GetDirectoryName returns for it.
            string fileDirDst = string.IsNullOrEmpty(filePathDst) ? "" : Path.GetDirectoryName(filePathDst);
            string fileNameDst = string.IsNullOrEmpty(filePathDst) ? "" : Path.GetFileName(filePathDst);

            TelegramLib.Telegram tg = new TelegramLib.Telegram();
            tg.Control = new ControlV0_1() { Source = src, Destination = dst };
            DataFileManipulationReqV1 d = new DataFileManipulationReqV1(
                manipulation, 
                fileDir,
                fileName, 
                fileDirDst, 
                fileNameDst);

            tg.Payload = new MessageV1(
              MessageV1.MsgTypeE.Request,
              MessageV1.KeyE.FileManipulationReq,
              d);

            Telegram tgResponse = SendRequestWithRepetition(tg);
            if (tgResponse == null || tgResponse.Payload == null)
            {
                ConsoleExt.Error("No answer received");
            }
            else if (tgResponse.Payload.Data is TelegramLib.DataFileManipulationSizeResV1)
            {
                TelegramLib.DataFileManipulationSizeResV1 d2 = tgResponse.Payload.Data as TelegramLib.DataFileManipulationSizeResV1;
                // Only this branch sets size; the Size wrapper and FileRead depend on it.
                size = d2.Size;
                result = true;
            }
            else if (tgResponse.Payload.Data is TelegramLib.DataCmnResultV1)
            {
                result = true;
            }
            else
            {
                if (tgResponse.Payload.Data is TelegramLib.DataCmnErrorV1)
                {
                    TelegramLib.DataCmnErrorV1 err = tgResponse.Payload.Data as TelegramLib.DataCmnErrorV1;
                    ConsoleExt.Error(System.Environment.NewLine + err.ErrorsToString());
                }
                else
                {
                    ConsoleExt.Error("Unknown response");
                }
            }

            ConsoleExt.Trace($"time: {(DateTime.Now - start).TotalSeconds}");

            return result;
        }

        /// <summary>
        /// Reads the whole local file into memory, hashes it with MD5 and asks the instrument to
        /// compare that hash with its own file at filePathDst. Returns true only for a plain result
        /// reply. A missing local file returns false without sending anything.
        /// </summary>
        public bool FileValidate(string src, string dst, string filePath, string filePathDst)
        {
            bool result = false;

            if (System.IO.File.Exists(filePath))
            {
                DateTime start = DateTime.Now;

                byte[] content = System.IO.File.ReadAllBytes(filePath);

                string md5Hash = "";
                using (MD5 md5 = MD5.Create())
                {
                    md5Hash = DRASATIX.WPF.Tools.Security.Tools.GetMd5Hash(md5, content);
                    // As in FileWrite, an empty hash is only logged and the request is still sent.
                    if (string.IsNullOrEmpty(md5Hash))
                    {
                        ConsoleExt.Error("Calculated md5 hash empty");
                    }
                }

                // Directory and name come from filePathDst, the instrument-side path, with ".\\"
                // when it has no directory part.
                string fileDirSrc = Path.GetDirectoryName(filePathDst);
                if (string.IsNullOrEmpty(fileDirSrc))
                {
                    fileDirSrc = ".\\";
                }
                string fileNameSrc = Path.GetFileName(filePathDst);
                TelegramLib.Telegram tg = new TelegramLib.Telegram();
                tg.Control = new ControlV0_1() { Source = src, Destination = dst };
                DataFileValidationReqV1 d = new DataFileValidationReqV1(
                    fileDirSrc, 
                    fileNameSrc,
                md5Hash);
                tg.Payload = new MessageV1(
                    MessageV1.MsgTypeE.Request,
                    MessageV1.KeyE.FileValidationReq,
                    d);

                // 10000 ms receive timeout per attempt, longer than the 2000 ms default, across 3
                // attempts.
                Telegram tgResponse = SendRequestWithRepetition(tg, 3, 1000, 10000);
                if (tgResponse == null || tgResponse.Payload == null)
                {
                    ConsoleExt.Error("No answer received");
                }
                else if (tgResponse.Payload.Data is TelegramLib.DataCmnResultV1)
                {
                    result = true;
                }
                else
                {
                    if (tgResponse.Payload.Data is TelegramLib.DataCmnErrorV1)
                    {
                        TelegramLib.DataCmnErrorV1 err = tgResponse.Payload.Data as TelegramLib.DataCmnErrorV1;
                        ConsoleExt.Error(System.Environment.NewLine + err.ErrorsToString());
                    }
                    else
                    {
                        ConsoleExt.Error("Unknown response");
                    }
                }

                ConsoleExt.Trace($"time: {(DateTime.Now - start).TotalSeconds}");
            }

            return result;
        }

        /// <summary>
        /// Sends one boot request carrying the given action and returns true only for a plain
        /// result reply; error and unknown replies are logged and give false.
        /// </summary>
        public bool Boot(string src, string dst, DataBootReqV1.BootE action)
        {
            bool result = false;

            DateTime start = DateTime.Now;

            TelegramLib.Telegram tg = new TelegramLib.Telegram();
            tg.Control = new ControlV0_1() { Source = src, Destination = dst };

            DataBootReqV1 d = new DataBootReqV1(action);

            tg.Payload = new MessageV1(
                MessageV1.MsgTypeE.Request,
                MessageV1.KeyE.BootReq,
                d);

            Telegram tgResponse = SendRequestWithRepetition(tg);
            if (tgResponse == null || tgResponse.Payload == null)
            {
                ConsoleExt.Error("No answer received");
            }
            else if (tgResponse.Payload.Data is TelegramLib.DataCmnResultV1)
            {
                result = true;
            }
            else if (tgResponse.Payload.Data is TelegramLib.DataCmnErrorV1)
            {
                DataCmnErrorV1 err = tgResponse.Payload.Data as TelegramLib.DataCmnErrorV1;
                ConsoleExt.Error(System.Environment.NewLine + err.ErrorsToString());
            }
            else
            {
                ConsoleExt.Error("Unknown response");
            }

            ConsoleExt.Trace($"time: {(DateTime.Now - start).TotalSeconds}");

            return result;
        }

        /// <summary>
        /// Sends the given DateTime to the instrument in one request; true only for a plain result
        /// reply.
        /// </summary>
        public bool SetDateTime(string src, string dst, DateTime dateTime)
        {
            bool result = false;

            DateTime start = DateTime.Now;

            TelegramLib.Telegram tg = new TelegramLib.Telegram();
            tg.Control = new ControlV0_1() { Source = src, Destination = dst };

            DataSetDateTimeReqV1 d = new DataSetDateTimeReqV1(dateTime);

            tg.Payload = new MessageV1(
                MessageV1.MsgTypeE.Request,
                MessageV1.KeyE.SetDatetimeReq,
                d);

            Telegram tgResponse = SendRequestWithRepetition(tg);
            if (tgResponse == null || tgResponse.Payload == null)
            {
                ConsoleExt.Error("No answer received");
            }
            else if (tgResponse.Payload.Data is TelegramLib.DataCmnResultV1)
            {
                result = true;
            }
            else if (tgResponse.Payload.Data is TelegramLib.DataCmnErrorV1)
            {
                DataCmnErrorV1 err = tgResponse.Payload.Data as TelegramLib.DataCmnErrorV1;
                ConsoleExt.Error(System.Environment.NewLine + err.ErrorsToString());
            }
            else
            {
                ConsoleExt.Error("Unknown response");
            }

            ConsoleExt.Trace($"time: {(DateTime.Now - start).TotalSeconds}");

            return result;
        }

        /// <summary>
        /// Parses the parameter string with DataSetParamsReqV1.StringToParams and discards the
        /// reply payload.
        /// </summary>
        public bool SetParameters(string src, string dst, string paramIdsAsString)
        {
            List<TelegramLib.DataSetParamsReqV1.CodeValue> p = TelegramLib.DataSetParamsReqV1.StringToParams(paramIdsAsString);

            TelegramLib.DataBase pl;

            return SetParameters(src, dst, p, out pl);
        }

        /// <summary>
        /// Same as the main overload but discards the reply payload.
        /// </summary>
        public bool SetParameters(string src, string dst, List<DataSetParamsReqV1.CodeValue> parameters)
        {
            TelegramLib.DataBase pl;

            return SetParameters(src, dst, parameters, out pl);
        }

        /// <summary>
        /// Sends a parameter-set request. A DataSetParamsResV1 reply or a plain result reply counts
        /// as success. payloadData returns the reply's data whatever its type, or null when there
        /// was no reply, so callers can inspect echoed values or errors.
        /// </summary>
        public bool SetParameters(string src, string dst, List<DataSetParamsReqV1.CodeValue> parameters, out TelegramLib.DataBase payloadData)
        {
            TelegramLib.Telegram tg = new TelegramLib.Telegram();
            tg.Control = new ControlV0_1() { Source = src, Destination = dst };

            payloadData = null;

            bool result = false;

            DataSetParamsReqV1 d = new DataSetParamsReqV1(parameters);

            tg.Payload = new MessageV1(
                MessageV1.MsgTypeE.Request,
                MessageV1.KeyE.SetParams,
                d);

            Telegram tgResponse = SendRequestWithRepetition(tg);
            if (tgResponse == null || tgResponse.Payload == null)
            {
                ConsoleExt.Error("No answer received");
            }
            else
            {
                payloadData = tgResponse.Payload.Data;

                // Interferometer
                if (payloadData is TelegramLib.DataSetParamsResV1)
                {
                    TelegramLib.DataSetParamsResV1 d2 = payloadData as TelegramLib.DataSetParamsResV1;
                    payloadData = d2;
                    result = true;
                }
                // all other instruments
                else if (payloadData is TelegramLib.DataCmnResultV1)
                {
                    result = true;
                }
                else
                {
                    if (payloadData is TelegramLib.DataCmnErrorV1)
                    {
                        DataCmnErrorV1 err = payloadData as TelegramLib.DataCmnErrorV1;
                        // A non-empty error list is logged and shown in a modal MessageBox that
                        // blocks the calling thread until closed; an empty list is logged as an
                        // unknown response.
                        if (err.Errors.Count > 0)
                        {
                            string msg = "SetParameters error: " + string.Join("/", err.Errors);

                            DRASATIX.WPF.Tools.Environment.ConsoleExt.Error(msg);
                            System.Windows.MessageBox.Show(msg);
                        }
                        else
                        {
                            DRASATIX.WPF.Tools.Environment.ConsoleExt.Error("Unknown response");
                        }
                    }
                    else
                    {
                        DRASATIX.WPF.Tools.Environment.ConsoleExt.Error("Unknown response");
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Queries the instrument's error list and only logs it. The method returns true in every
        /// case, including no reply, so callers learn nothing from the return value.
        /// </summary>
        public bool GetErrors(string src, string dst)
        {

            DateTime start = DateTime.Now;

            TelegramLib.Telegram tg = new TelegramLib.Telegram();
            tg.Control = new ControlV0_1() { Source = src, Destination = dst };

            DataGetErrorsReqV1 d = new DataGetErrorsReqV1();

            tg.Payload = new MessageV1(
                MessageV1.MsgTypeE.Request,
                MessageV1.KeyE.GetErrors,
                d);

            Telegram tgResponse = SendRequestWithRepetition(tg);
            if (tgResponse == null || tgResponse.Payload == null)
            {
                ConsoleExt.Error("No answer received");
            }
            else if (tgResponse.Payload.Data is TelegramLib.DataGetErrorsResV1)
            {
                TelegramLib.DataGetErrorsResV1 d2 = tgResponse.Payload.Data as TelegramLib.DataGetErrorsResV1;
                // An empty list is logged as info "No errors"; a non-empty list is logged as
                // errors.
                if (d2.Errors.Count() > 0)
                {
                    ConsoleExt.Error(System.Environment.NewLine + d2.ErrorsToString());
                }
                else
                {
                    ConsoleExt.Info(System.Environment.NewLine + "No errors");
                }
            }
            else if (!(tgResponse.Payload.Data is TelegramLib.DataCmnResultV1))
            {
                if (tgResponse.Payload.Data is TelegramLib.DataCmnErrorV1)
                {
                    DataCmnErrorV1 err = tgResponse.Payload.Data as TelegramLib.DataCmnErrorV1;
                    ConsoleExt.Error(System.Environment.NewLine + err.ErrorsToString());
                }
                else
                {
                    ConsoleExt.Error("Unknown response");
                }
            }

            ConsoleExt.Trace($"time: {(DateTime.Now - start).TotalSeconds}");

            return true;
        }

        /// <summary>
        /// Writes a command, then reads back with readCommand and checks the reply against
        /// expectedResponse; implemented by derived classes. The overloads below only wrap their
        /// expected value in the matching IExpectedResponse type and delegate here.
        /// </summary>
        public abstract bool WriteAndValidate(ICommunication.PrioE prio,
                                              string writeCommand, string writeTxTermination,
                                              string readCommand, IExpectedResponse expectedResponse, string readTxTermination, string readRxTermination,
                                              int timeoutInMs = 5000, int waitAfterWriteInMs = 0, int waitBeforeDiscard = 1000);

        /// <summary>
        /// String expectation wrapped in ExpectedResponseString.
        /// </summary>
        public bool WriteAndValidate(ICommunication.PrioE prio,
                                     string writeCommand, string writeTxTermination,
                                     string readCommand, string expectedResponse, string readTxTermination, string readRxTermination,
                                     int timeoutInMs = 5000, int waitAfterWriteInMs = 0, int waitBeforeDiscard = 1000)
        {
            ExpectedResponseString s = new ExpectedResponseString(expectedResponse);
            return WriteAndValidate(prio, writeCommand, writeTxTermination, readCommand, s, readTxTermination, readRxTermination, timeoutInMs, waitAfterWriteInMs, waitBeforeDiscard);
        }

        /// <summary>
        /// Integer expectation wrapped in ExpectedResponseInt.
        /// </summary>
        public bool WriteAndValidate(ICommunication.PrioE prio,
                                     string writeCommand, string writeTxTermination,
                                     string readCommand, int expectedResponse, string readTxTermination, string readRxTermination,
                                     int timeoutInMs = 5000, int waitAfterWriteInMs = 0, int waitBeforeDiscard = 1000)
        {
            ExpectedResponseInt s = new ExpectedResponseInt(expectedResponse);
            return WriteAndValidate(prio, writeCommand, writeTxTermination, readCommand, s, readTxTermination, readRxTermination, timeoutInMs, waitAfterWriteInMs, waitBeforeDiscard);
        }

        /// <summary>
        /// Double expectation compared according to a PrecisionModeE.
        /// </summary>
        public bool WriteAndValidate(ICommunication.PrioE prio,
                                     string writeCommand, string writeTxTermination,
                                     string readCommand, double expectedResponse, PrecisionModeE precisionMode, string readTxTermination, string readRxTermination,
                                     int timeoutInMs = 5000, int waitAfterWriteInMs = 0, int waitBeforeDiscard = 1000)
        {
            ExpectedResponseDouble d = new ExpectedResponseDouble(expectedResponse, precisionMode);
            return WriteAndValidate(prio, writeCommand, writeTxTermination, readCommand, d, readTxTermination, readRxTermination, timeoutInMs, waitAfterWriteInMs, waitBeforeDiscard);
        }

        /// <summary>
        /// Double expectation compared with an explicit numeric precision instead of a mode.
        /// </summary>
        public bool WriteAndValidate(ICommunication.PrioE prio,
                                     string writeCommand, string writeTxTermination,
                                     string readCommand, double expectedResponse, double precision, string readTxTermination, string readRxTermination,
                                     int timeoutInMs = 5000, int waitAfterWriteInMs = 0, int waitBeforeDiscard = 1000)
        {
            ExpectedResponseDouble d = new ExpectedResponseDouble(expectedResponse, precision);
            return WriteAndValidate(prio, writeCommand, writeTxTermination, readCommand, d, readTxTermination, readRxTermination, timeoutInMs, waitAfterWriteInMs, waitBeforeDiscard);
        }

        /// <summary>
        /// Text encoding for the channel; implemented by derived classes.
        /// </summary>
        public abstract void SetEncoding(System.Text.Encoding encoding);

        /// <summary>
        /// Scans many channels in parallel. Each worker runs the single-channel scan, which
        /// connects, checks the serial-number reply, reads the boards and disconnects. Found
        /// instruments are collected in a ConcurrentBag and appended to instruments only after all
        /// workers finish, in no set order. Any exception, including cancellation, returns false
        /// and appends nothing. The token source is disposed before returning, so it cannot be
        /// reused.
        /// </summary>
        public static bool Scan(ref List<ICommunication> communications, ref List<MInstrument> instruments, 
                                CommonSettings settings, 
                                Action<ICommunication, //active communication
                                       List<MInstrument>, //list of found instruments
                                       StatusE> FuncScanProgress,
                                CancellationTokenSource cancellationTokenSource,
                                int numOfParallelJobs = -1,
                                string command = "sn?",
                                string regexPattern = @"(^\d\d-\d\d\d\d$|^PA\d\d\d\d\d\d\.\d\d-\d\d\d\d$|^\d\d\d\d\d\d\d\d\d\d-\d\d\d\d$)")
        {
            bool result = true;

            // A null list is replaced so found instruments can be appended; the list is passed by
            // ref for this reason.
            if (instruments == null)
            {
                instruments = new List<MInstrument>();
            }

            try
            {
                ParallelOptions po = new ParallelOptions();
                po.CancellationToken = cancellationTokenSource.Token;
                // A value of zero or less uses one job per processor, for example 8 parallel
                // channels on an 8-core machine.
                po.MaxDegreeOfParallelism = numOfParallelJobs <= 0 ? System.Environment.ProcessorCount : numOfParallelJobs;

                ConcurrentBag<MInstrument> concurrentInstruments = new ConcurrentBag<MInstrument>();

                System.Threading.Tasks.Parallel.ForEach(communications, po,
                                                        (communication) =>
                                                        {
                                                            // command serves only as the readiness probe; board
                                                            // queries always use the fixed "boards?", "id?",
                                                            // "option?", "sn?" and "fwVer?" commands.
                                                            List<MInstrument> localInstruments = Scan(communication, command, regexPattern);

                                                            foreach (var instrument in localInstruments)
                                                            {
                                                                // Settings is assigned first, so it is already in
                                                                // place when FirmwareUpdateConfig.Update receives
                                                                // the instrument.
                                                                instrument.Settings = settings;

                                                                instrument.FirmwareUpdateConfig.Update(instrument, communication);
                                                                concurrentInstruments.Add(instrument);
                                                            }

                                                            // Runs on a Parallel.ForEach worker thread, possibly
                                                            // at the same time for different channels, so a
                                                            // callback that touches UI must marshal to the UI
                                                            // thread.
                                                            if (FuncScanProgress != null)
                                                            {
                                                                FuncScanProgress(communication,
                                                                                 localInstruments,
                                                                                 (localInstruments.Count > 0 ? StatusE.Detected : StatusE.NotDetected));
                                                            }

                                                            // Cancellation is checked after each channel's work
                                                            // as well as by Parallel.ForEach itself; either way
                                                            // OperationCanceledException reaches the catch
                                                            // below.
                                                            po.CancellationToken.ThrowIfCancellationRequested();

                                                            return;
                                                        }
                                                        );

                // Single-threaded merge after all workers have finished, so the plain List is
                // never touched concurrently.
                foreach (var item in concurrentInstruments)
                {
                    instruments.Add(item);
                }
            }
            catch (Exception)
            {
                // Any failure also discards instruments already found by other workers, because
                // nothing has been appended yet.
                result = false;
            }
            finally
            {
                // Disposed on every path, including success.
                cancellationTokenSource.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Scans this channel with the default serial-number pattern. The channel is always
        /// disconnected afterwards, even if it was connected before the call.
        /// </summary>
        public bool Scan(ref List<MInstrument> instruments)
        {
            return Scan(this, ref instruments, command: "sn?");
        }

        /// <summary>
        /// Returns the list filled by the bool overload and ignores that overload's result. The
        /// list can hold entries added before an exception, or be empty.
        /// </summary>
        private static List<MInstrument> Scan(ICommunication communication,
                                      string command = "sn?",
                                      string regexPattern = @"(^\d\d-\d\d\d\d$|^PA\d\d\d\d\d\d\.\d\d-\d\d\d\d$|^\d\d\d\d\d\d\d\d\d\d-\d\d\d\d$)")
        {
            List<MInstrument> instruments = new List<MInstrument>();
            Scan(communication, ref instruments, command, regexPattern);

            return instruments;
        }

        /// <summary>
        /// Sends command up to 3 times, without delay between tries, and returns true on the first
        /// reply matching regexPattern. Because the alternatives are anchored with ^ and $, the
        /// whole reply must match; for example "12-3456" matches the first alternative, while "SN
        /// 12-3456" matches none.
        /// </summary>
        public static bool IsCommunicationReady(ICommunication communication,
                                                string command = "sn?",
                                                string regexPattern = @"(^\d\d-\d\d\d\d$|^PA\d\d\d\d\d\d\.\d\d-\d\d\d\d$|^\d\d\d\d\d\d\d\d\d\d-\d\d\d\d$)",
                                                string txTermination = "\r\n", string rxTermination = "\r\n")
        {
            int retries = 3;
            bool result = false;

            while (!result && retries > 0)
            {
                // cutTermination is true, so the termination is removed before the anchored regex
                // is applied; with ReturnStringEmpty a failed read yields a string that simply
                // fails the match.
                string response = communication.WriteAndRead(command, txTermination, rxTermination, 0, 1000, ExceptionHandlingE.ReturnStringEmpty, true);
                Regex regex = new Regex(regexPattern);
                Match match = regex.Match(response);

                if (match.Success)
                {
                    result = true;
                }
                else
                {
                    retries--;
                }
            }

            return result;
        }

        /// <summary>
        /// Connects, checks that the channel answers with a valid serial number, then asks
        /// "boards?" and adds one MInstrument per semicolon-separated entry. result becomes true
        /// once at least one board is added. If the channel passes the check but "boards?" returns
        /// empty, the result is false and no instrument is added.
        /// </summary>
        private static bool Scan(ICommunication communication, ref List<MInstrument> instruments,
                              string command = "sn?",
                              string regexPattern = @"(^\d\d-\d\d\d\d$|^PA\d\d\d\d\d\d\.\d\d-\d\d\d\d$|^\d\d\d\d\d\d\d\d\d\d-\d\d\d\d$)")
        {
            bool result = false;

            if (instruments == null)
            {
                instruments = new List<MInstrument>();
            }

            try
            {
                // Connect uses its default logging; a failed connect skips everything and still
                // runs the Disconnect in finally.
                if (communication.Connect())
                {
                    if (IsCommunicationReady(communication, command, regexPattern))
                    {
                        // Try to detect multiple instruments connected to one communication
                        // boards? //@fwupdater;@fwupdater;board_sim_1;board_sim_2@fwupdater;
                        string boards = communication.WriteAndRead("boards?", "\r\n", "\r\n", 0, 1000, ExceptionHandlingE.ReturnStringEmpty);
                        if (!string.IsNullOrEmpty(boards))
                        {
                            // Split keeps empty entries, so a trailing ';' yields an empty board
                            // name that is still queried and added as an instrument.
                            string[] boardList = boards.Split(new Char[] { ';' });
                            foreach (var item in boardList)
                            {
                                // Each query is addressed with this prefix. For example, board
                                // "board_sim_1" gets "@fwupdater;board_sim_1@sn?".
                                string target = "@fwupdater;" + item + "@";

                                string id = communication.WriteAndRead(target + "id?", "\r\n", "\r\n", 0, 1000, ExceptionHandlingE.ReturnStringEmpty);
                                string option = communication.WriteAndRead(target + "option?", "\r\n", "\r\n", 0, 1000, ExceptionHandlingE.ReturnStringEmpty);
                                string serialNumber = communication.WriteAndRead(target + "sn?", "\r\n", "\r\n", 0, 1000, ExceptionHandlingE.ReturnStringEmpty);
                                string firmwareVersion = communication.WriteAndRead(target + "fwVer?", "\r\n", "\r\n", 0, 1000, ExceptionHandlingE.ReturnStringEmpty);

                                // Strips the reply's mirrored address. For example,
                                // "@board_sim_1;fwupdater@12-3456" becomes "12-3456"; a reply
                                // without that prefix is kept unchanged.
                                id = id.Replace(@"@" + item + ";fwupdater@", "");
                                option = option.Replace(@"@" + item + ";fwupdater@", "");
                                serialNumber = serialNumber.Replace(@"@" + item + ";fwupdater@", "");
                                firmwareVersion = firmwareVersion.Replace(@"@" + item + ";fwupdater@", "");

                                // Comm keeps a reference to the channel, which is disconnected
                                // when this method returns.
                                instruments.Add(new MInstrument()
                                {
                                    Id = id,
                                    Option = option,
                                    Sn = serialNumber,
                                    FwVer = firmwareVersion,
                                    Communication = communication.Description,
                                    Comm = communication
                                });
                                result = true;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Instruments added before the exception stay in the list even though false is
                // returned.
                result = false;
            }
            finally
            {
                try
                {
                    // Disconnect always runs and its exceptions are swallowed, so a scan never
                    // leaves the channel connected on purpose and never fails because of the
                    // disconnect.
                    communication.Disconnect();
                }
                catch { }
            }

            return result;
        }
    }
}
