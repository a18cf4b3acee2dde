using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NLog;
using TelegramLib;

namespace DRASATIX.WPF.Tools.Communication
{
    /// <summary>
    /// A serial port (System.IO.Ports) as ICommunication. Users take the port with Lock/Unlock;
    /// the line settings are kept while the port is closed and applied at Open, so a port can be
    /// closed, reconfigured and opened again, also after Dispose.
    /// </summary>
    public class LockableSerialPort : ICommunication
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// What a read that gets no (complete) reply hands back. The numeric values are used by
        /// callers that cast from int.
        /// </summary>
        public enum ExceptionHandlingE
        {
            ThrowException,
            ReturnStringEmpty,
            ReturnNegativeInt,
            ReturnNegativeDouble,
            ReturnNullString
        }

        public enum DeviceStateE
        {
            InUse
        }

        private SerialPort _port;
        private int _baudRate = 9600;
        private int _dataBits = 8;
        private Parity _parity = Parity.None;
        private StopBits _stopBits = StopBits.One;
        private Handshake _handshake = Handshake.None;
        private bool _dtrEnable;
        private bool _rtsEnable;
        private int _readTimeout = SerialPort.InfiniteTimeout;
        private int _writeTimeout = SerialPort.InfiniteTimeout;
        private Encoding _encoding = Encoding.ASCII;

        public LockableSerialPort(string portName) : base(portName)
        {
            PortName = portName;
        }

        /// <summary>
        /// A baud rate of 0 keeps the default of 9600 until BaudRate is set.
        /// </summary>
        public LockableSerialPort(string portName, int baudRate, int readTimeout, int writeTimeout) : this(portName)
        {
            if (baudRate > 0)
            {
                _baudRate = baudRate;
            }
            _readTimeout = readTimeout;
            _writeTimeout = writeTimeout;
        }

        #region Properties

        public string PortName { get; private set; }

        public override string Label => PortName;

        public bool IsOpen => _port != null && _port.IsOpen;

        /// <summary>
        /// The instrument found on this port by the scan.
        /// </summary>
        public string IdnConfirm { get; private set; }

        public string Serial { get; private set; }

        public DeviceStateE DeviceState { get; private set; }

        public int BaudRate
        {
            get => _baudRate;
            set { _baudRate = value; if (IsOpen) _port.BaudRate = value; }
        }

        public int DataBits
        {
            get => _dataBits;
            set { _dataBits = value; if (IsOpen) _port.DataBits = value; }
        }

        public Parity Parity
        {
            get => _parity;
            set { _parity = value; if (IsOpen) _port.Parity = value; }
        }

        public StopBits StopBits
        {
            get => _stopBits;
            set { _stopBits = value; if (IsOpen) _port.StopBits = value; }
        }

        public Handshake Handshake
        {
            get => _handshake;
            set { _handshake = value; if (IsOpen) _port.Handshake = value; }
        }

        public bool DtrEnable
        {
            get => _dtrEnable;
            set { _dtrEnable = value; if (IsOpen) _port.DtrEnable = value; }
        }

        public bool RtsEnable
        {
            get => _rtsEnable;
            set { _rtsEnable = value; if (IsOpen) _port.RtsEnable = value; }
        }

        /// <summary>
        /// Timeout of a single read in ms.
        /// </summary>
        public int ReadTimeout
        {
            get => _readTimeout;
            set { _readTimeout = value; if (IsOpen) _port.ReadTimeout = value; }
        }

        public int WriteTimeout
        {
            get => _writeTimeout;
            set { _writeTimeout = value; if (IsOpen) _port.WriteTimeout = value; }
        }

        #endregion

        #region Port names

        /// <summary>
        /// The serial port names of this machine. Simple cleaning drops control and non-ASCII
        /// characters (some drivers report names like "COM3\0"); a regex keeps only its first
        /// group of each matching name, e.g. "(COM\d*)" turns "COM12ab" into "COM12".
        /// </summary>
        public static string[] GetPortNamesExtended(bool simpleCleaning, string regexCleaning)
        {
            IEnumerable<string> names = SerialPort.GetPortNames();
            if (simpleCleaning)
            {
                names = names.Select(n => new string(n.Where(c => c > ' ' && c < 127).ToArray()));
            }
            if (!string.IsNullOrEmpty(regexCleaning))
            {
                Regex regex = new Regex(regexCleaning);
                names = names.Select(n => { Match m = regex.Match(n); return m.Success && m.Groups.Count > 1 ? m.Groups[1].Value : n; });
            }
            return names.Where(n => !string.IsNullOrEmpty(n)).Distinct().ToArray();
        }

        /// <summary>
        /// Shows CR and LF as "\r" and "\n".
        /// </summary>
        public static string ReplaceChars(string text)
        {
            return Network.Tcp.ReplaceChars(text);
        }

        #endregion

        #region Open, close, device

        /// <summary>
        /// Opens the port with the current settings; an open port stays as it is. A failure
        /// returns false, or throws when throwException is set.
        /// </summary>
        public bool Open(string owner, bool throwException = false)
        {
            lock (_lockObj)
            {
                try
                {
                    if (IsOpen)
                    {
                        return true;
                    }
                    _port = new SerialPort(PortName, _baudRate, _parity, _dataBits, _stopBits)
                    {
                        Handshake = _handshake,
                        DtrEnable = _dtrEnable,
                        RtsEnable = _rtsEnable,
                        ReadTimeout = _readTimeout,
                        WriteTimeout = _writeTimeout,
                        Encoding = _encoding
                    };
                    _port.Open();
                    Logger.Debug($"{PortName} opened ({owner})");
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.Warn($"{PortName} could not be opened ({owner}): {ex.Message}");
                    _port = null;
                    if (throwException)
                    {
                        throw;
                    }
                    return false;
                }
            }
        }

        public bool Close(string owner)
        {
            lock (_lockObj)
            {
                try
                {
                    if (IsOpen)
                    {
                        _port.Close();
                        Logger.Debug($"{PortName} closed ({owner})");
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.Warn($"{PortName} could not be closed ({owner}): {ex.Message}");
                    return false;
                }
            }
        }

        /// <summary>
        /// Closes the port and releases it; a later Open creates it anew.
        /// </summary>
        public void Dispose(string owner)
        {
            lock (_lockObj)
            {
                Close(owner);
                _port?.Dispose();
                _port = null;
            }
        }

        public void SetDevice(string idnConfirm, string serial, DeviceStateE deviceState)
        {
            IdnConfirm = idnConfirm;
            Serial = serial;
            DeviceState = deviceState;
        }

        public override bool Connect(bool logOutput = true)
        {
            return Open(Label);
        }

        public override bool Disconnect(bool logOutput = true)
        {
            return Close(Label);
        }

        public override void SetEncoding(Encoding encoding)
        {
            lock (_lockObj)
            {
                _encoding = encoding;
                if (_port != null)
                {
                    _port.Encoding = encoding;
                }
            }
        }

        #endregion

        #region Raw read and write

        /// <summary>
        /// Waits clearingDelayInMs for late bytes, then drops what was received and not yet sent.
        /// </summary>
        public void DiscardBuffer(int clearingDelayInMs = 0)
        {
            if (clearingDelayInMs > 0)
            {
                Thread.Sleep(clearingDelayInMs);
            }
            DiscardBuffer(true, true);
        }

        public void DiscardBuffer(bool inBuffer, bool outBuffer)
        {
            lock (_lockObj)
            {
                if (IsOpen)
                {
                    if (inBuffer) _port.DiscardInBuffer();
                    if (outBuffer) _port.DiscardOutBuffer();
                }
            }
        }

        public override void Clear()
        {
            DiscardBuffer(true, true);
        }

        public void Write(string text, int blockingAfterWriteInMs = 0)
        {
            lock (_lockObj)
            {
                _port.Write(text);
                Logger.Trace($"{PortName} TX: {ReplaceChars(text)}");
            }
            if (blockingAfterWriteInMs > 0)
            {
                Thread.Sleep(blockingAfterWriteInMs);
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (_lockObj)
            {
                _port.Write(buffer, offset, count);
            }
        }

        public override void Send(object parameter, string termination = "")
        {
            Write(parameter + termination);
        }

        /// <summary>
        /// What has come in and not been read yet; empty when nothing has (Mono's SerialPort would
        /// wait for the read timeout and throw).
        /// </summary>
        public string ReadExisting()
        {
            lock (_lockObj)
            {
                return IsOpen && _port.BytesToRead > 0 ? _port.ReadExisting() : string.Empty;
            }
        }

        /// <summary>
        /// Reads up to the value, which is cut off; throws TimeoutException after ReadTimeout.
        /// </summary>
        public string ReadTo(string value)
        {
            lock (_lockObj)
            {
                string received = _port.ReadTo(value);
                Logger.Trace($"{PortName} RX: {ReplaceChars(received)}");
                return received;
            }
        }

        /// <summary>
        /// Reads up to the termination, trying again up to repetitionsMax times after a timeout;
        /// when the last try fails too, exceptionHandling decides. An empty termination returns
        /// what is waiting. The buffer is not discarded after a failed read.
        /// </summary>
        public string ReadTo(string termination, int repetitionsMax, ExceptionHandlingE exceptionHandling = ExceptionHandlingE.ThrowException, bool cutTermination = true, bool avoidDiscardBuffer = true, bool test = false)
        {
            lock (_lockObj)
            {
                if (string.IsNullOrEmpty(termination))
                {
                    return ReadExisting();
                }
                for (int repetitions = 0; ; repetitions++)
                {
                    try
                    {
                        string ret = ReadTo(termination);
                        return cutTermination ? ret : ret + termination;
                    }
                    catch (Exception ex)
                    {
                        Logger.Debug($"{PortName} RX: ReadTo exception ({ex.Message})");
                        if (repetitions >= repetitionsMax)
                        {
                            if (exceptionHandling == ExceptionHandlingE.ThrowException)
                            {
                                throw;
                            }
                            return FailureResult(exceptionHandling);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads one byte; throws TimeoutException after ReadTimeout.
        /// </summary>
        public int ReadByte()
        {
            lock (_lockObj)
            {
                return _port.ReadByte();
            }
        }

        /// <summary>
        /// Reads count bytes into buffer at offset and returns how many came before a timeout;
        /// throws TimeoutException when none came.
        /// </summary>
        public int ReadByte(byte[] buffer, int offset, int count)
        {
            lock (_lockObj)
            {
                int read = 0;
                try
                {
                    while (read < count)
                    {
                        read += _port.Read(buffer, offset + read, count - read);
                    }
                }
                catch (TimeoutException)
                {
                    if (read == 0)
                    {
                        throw;
                    }
                }
                return read;
            }
        }

        /// <summary>
        /// Reads one byte, waiting up to readUntilTimeoutInMs; returns 1, or 0 when none came.
        /// </summary>
        public override int ReadByte(out byte singleByte, int readUntilTimeoutInMs)
        {
            singleByte = 0;
            lock (_lockObj)
            {
                DateTime endTime = DateTime.Now.AddMilliseconds(readUntilTimeoutInMs);
                while (_port.BytesToRead == 0 && DateTime.Now < endTime)
                {
                    Thread.Sleep(1);
                }
                if (_port.BytesToRead == 0)
                {
                    return 0;
                }
                singleByte = (byte)_port.ReadByte();
                return 1;
            }
        }

        #endregion

        #region Write and read

        /// <summary>
        /// Writes the request and waits up to maxWriteReadDelayInMs for the reply to start, then
        /// reads up to responseTermination (each try bounded by ReadTimeout, repetitionsMax more
        /// tries). The pending input is dropped first unless avoidDiscardBuffer is set.
        /// </summary>
        public override string WriteAndRead(string request, string requestTermination, string responseTermination, int repetitionsMax = 0, int maxWriteReadDelayInMs = 1000, ExceptionHandlingE exceptionHandling = ExceptionHandlingE.ThrowException, bool cutTermination = true, bool avoidDiscardBuffer = false)
        {
            lock (_lockObj)
            {
                try
                {
                    if (!avoidDiscardBuffer)
                    {
                        DiscardBuffer(true, false);
                    }
                    Write(request + requestTermination);
                    WaitForReply(maxWriteReadDelayInMs);
                }
                catch (Exception ex)
                {
                    Logger.Warn($"{PortName} WriteAndRead: {ex.Message}");
                    if (exceptionHandling == ExceptionHandlingE.ThrowException)
                    {
                        throw;
                    }
                    return FailureResult(exceptionHandling);
                }
                return ReadTo(responseTermination, repetitionsMax, exceptionHandling, cutTermination);
            }
        }

        /// <summary>
        /// Writes the request and reads exactly numOfChars characters; a reply that stays short
        /// (ReadTimeout, at least maxWriteReadDelayInMs) takes the exceptionHandling path.
        /// </summary>
        public override string WriteAndRead(string request, int numOfChars, int maxWriteReadDelayInMs = 1000, ExceptionHandlingE exceptionHandling = ExceptionHandlingE.ThrowException, bool avoidDiscardBuffer = false)
        {
            lock (_lockObj)
            {
                try
                {
                    if (!avoidDiscardBuffer)
                    {
                        DiscardBuffer(true, false);
                    }
                    Write(request);
                    WaitForReply(maxWriteReadDelayInMs);
                    StringBuilder ret = new StringBuilder();
                    char[] buffer = new char[numOfChars];
                    while (ret.Length < numOfChars)
                    {
                        int read = _port.Read(buffer, 0, numOfChars - ret.Length);
                        ret.Append(buffer, 0, read);
                    }
                    return ret.ToString();
                }
                catch (Exception ex)
                {
                    Logger.Debug($"{PortName} WriteAndRead: {ex.Message}");
                    if (exceptionHandling == ExceptionHandlingE.ThrowException)
                    {
                        throw;
                    }
                    return FailureResult(exceptionHandling);
                }
            }
        }

        /// <summary>
        /// Sends the request and reads the reply up to and including responseTermination (the
        /// callers' patterns may match in it, e.g. the unit " C"), then parses the named
        /// group "value" of pattern as a number ('.' or ',' as decimal mark). No reply, no match or
        /// no number gives defaultValue.
        /// </summary>
        public double AskFor(string request, string responseTermination, string pattern, double defaultValue, RegexOptions options, string caller = "")
        {
            string reply = WriteAndRead(request, "", responseTermination, 0, 0, ExceptionHandlingE.ReturnNullString, false);
            if (reply != null)
            {
                Match m = Regex.Match(reply, pattern, options);
                if (m.Success && double.TryParse(m.Groups["value"].Value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                {
                    return value;
                }
            }
            Logger.Debug($"{PortName} AskFor {caller}: no value in reply '{ReplaceChars(reply)}'");
            return defaultValue;
        }

        /// <summary>
        /// Sends the bytes and returns the reply up to and including endByte; throws
        /// TimeoutException when endByte has not come within timeoutInMs.
        /// </summary>
        public byte[] AskFor(byte[] request, byte endByte, int timeoutInMs)
        {
            lock (_lockObj)
            {
                DiscardBuffer(true, false);
                Write(request, 0, request.Length);
                List<byte> reply = new List<byte>();
                DateTime endTime = DateTime.Now.AddMilliseconds(timeoutInMs);
                while (reply.Count == 0 || reply[reply.Count - 1] != endByte)
                {
                    if (_port.BytesToRead > 0)
                    {
                        reply.Add((byte)_port.ReadByte());
                    }
                    else if (DateTime.Now < endTime)
                    {
                        Thread.Sleep(1);
                    }
                    else
                    {
                        throw new TimeoutException($"{PortName}: no reply end within {timeoutInMs} ms");
                    }
                }
                return reply.ToArray();
            }
        }

        /// <summary>
        /// Sends a frame of a protocol that marks its frames with one delimiter byte (e.g. 0x7E,
        /// with that byte stuffed inside the frame) and returns the reply frame up to and
        /// including the delimiter that ends it. With startsWithDelimiter the reply opens with the
        /// delimiter too: bytes before it are skipped and the frame ends at the next one.
        /// cutDelimiters drops the delimiters from the reply. No request, or no complete reply
        /// within timeoutInMs, gives an empty array. The pending input is dropped first unless
        /// avoidDiscardBuffer is set.
        /// </summary>
        public byte[] WriteAndRead(byte[] request, byte delimiter, bool startsWithDelimiter, int timeoutInMs, bool cutDelimiters = false, bool avoidDiscardBuffer = false)
        {
            List<byte> reply = new List<byte>();
            if (request == null || request.Length == 0)
            {
                return reply.ToArray();
            }
            lock (_lockObj)
            {
                try
                {
                    if (!avoidDiscardBuffer)
                    {
                        DiscardBuffer(true, false);
                    }
                    Write(request, 0, request.Length);
                    DateTime endTime = DateTime.Now.AddMilliseconds(timeoutInMs);
                    bool started = !startsWithDelimiter;
                    while (true)
                    {
                        if (_port.BytesToRead > 0)
                        {
                            byte b = (byte)_port.ReadByte();
                            if (!started)
                            {
                                started = b == delimiter;
                                if (started)
                                {
                                    reply.Add(b);
                                }
                                continue;
                            }
                            reply.Add(b);
                            if (b == delimiter)
                            {
                                break;
                            }
                        }
                        else if (DateTime.Now < endTime)
                        {
                            Thread.Sleep(1);
                        }
                        else
                        {
                            Logger.Debug($"{PortName} WriteAndRead: no reply frame within {timeoutInMs} ms ({reply.Count} bytes)");
                            return new byte[0];
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Warn($"{PortName} WriteAndRead: {ex.Message}");
                    return new byte[0];
                }
            }
            if (cutDelimiters)
            {
                reply.RemoveAt(reply.Count - 1);
                if (startsWithDelimiter)
                {
                    reply.RemoveAt(0);
                }
            }
            return reply.ToArray();
        }

        /// <summary>
        /// Reads a text the instrument sends in lines after the request until it stops sending:
        /// repetitionsMax + 1 read timeouts in a row end it. Each line is reported to Progress;
        /// setting FileTransferStatus to Cancel stops the transfer (Cancelled).
        /// </summary>
        public override async Task<string> WriteAndReadFileAsync(string request, string requestTermination, string responseTermination, int repetitionsMax, int writeReadDelay = 10, ExceptionHandlingE exceptionHandling = ExceptionHandlingE.ThrowException, bool cutTermination = true, bool avoidDiscardBuffer = false, Action<string, string> Progress = null)
        {
            return await Task.Run(() =>
            {
                lock (_lockObj)
                {
                    FileTransferStatus = FileTransferStatusE.Running;
                    if (!avoidDiscardBuffer)
                    {
                        DiscardBuffer(true, false);
                    }
                    Write(request + requestTermination, writeReadDelay);

                    StringBuilder content = new StringBuilder();
                    int lines = 0;
                    int timeouts = 0;
                    while (timeouts <= repetitionsMax)
                    {
                        if (FileTransferStatus == FileTransferStatusE.Cancel)
                        {
                            FileTransferStatus = FileTransferStatusE.Cancelled;
                            return content.ToString();
                        }
                        string line = ReadTo(responseTermination, 0, ExceptionHandlingE.ReturnNullString, cutTermination);
                        if (line == null)
                        {
                            timeouts++;
                            continue;
                        }
                        timeouts = 0;
                        lines++;
                        content.Append(line);
                        if (cutTermination)
                        {
                            content.AppendLine();
                        }
                        Progress?.Invoke($"{lines} lines", line);
                    }

                    if (lines == 0)
                    {
                        FileTransferStatus = FileTransferStatusE.Error;
                        if (exceptionHandling == ExceptionHandlingE.ThrowException)
                        {
                            throw new TimeoutException($"{PortName}: no reply to {ReplaceChars(request)}");
                        }
                        return FailureResult(exceptionHandling);
                    }
                    FileTransferStatus = FileTransferStatusE.Success;
                    return content.ToString();
                }
            });
        }

        /// <summary>
        /// Writes and reads back until the reply is valid or timeoutInMs has passed. Safe writes
        /// the command and checks the reply to readCommand; Fast checks the reply to the write
        /// command itself.
        /// </summary>
        public override bool WriteAndValidate(PrioE prio,
                                              string writeCommand, string writeTxTermination,
                                              string readCommand, IExpectedResponse expectedResponse, string readTxTermination, string readRxTermination,
                                              int timeoutInMs = 5000, int waitAfterWriteInMs = 0, int waitBeforeDiscard = 1000)
        {
            bool success = false;
            DateTime breakTime = DateTime.Now.AddMilliseconds(timeoutInMs);
            lock (_lockObj)
            {
                while (!success && DateTime.Now <= breakTime)
                {
                    string checkCmd = readCommand;
                    string checkTerm = readTxTermination;
                    if (prio == PrioE.Safe)
                    {
                        Write(writeCommand + writeTxTermination, waitAfterWriteInMs);
                        DiscardBuffer(true, false);
                    }
                    else
                    {
                        checkCmd = writeCommand;
                        checkTerm = writeTxTermination;
                    }
                    string reply = WriteAndRead(checkCmd, checkTerm, readRxTermination, 0, 0, ExceptionHandlingE.ReturnNullString);
                    success = expectedResponse.IsValid(reply);
                    if (!success)
                    {
                        Thread.Sleep(waitBeforeDiscard);
                        DiscardBuffer(true, false);
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Waits until the first reply byte is there or maxWaitInMs has passed.
        /// </summary>
        private void WaitForReply(int maxWaitInMs)
        {
            DateTime endTime = DateTime.Now.AddMilliseconds(maxWaitInMs);
            while (_port.BytesToRead == 0 && DateTime.Now < endTime)
            {
                Thread.Sleep(1);
            }
        }

        internal static string FailureResult(ExceptionHandlingE exceptionHandling)
        {
            switch (exceptionHandling)
            {
                case ExceptionHandlingE.ReturnStringEmpty:
                    return string.Empty;
                case ExceptionHandlingE.ReturnNegativeInt:
                    return "-999";
                case ExceptionHandlingE.ReturnNegativeDouble:
                    return "-999.999";
                default:
                    return null;
            }
        }

        #endregion

        #region Telegrams

        /// <summary>
        /// Sends the request as one "\r\n" line and reads one line back within receiveTimeout.
        /// </summary>
        public override bool SendRequest(string request, ref string response, int receiveTimeout = 2000, bool logOutput = true, int logMaxLength = 600)
        {
            response = "";
            lock (_lockObj)
            {
                int readTimeout = ReadTimeout;
                try
                {
                    if (logOutput)
                    {
                        Logger.Info($"{PortName} request: {(request.Length > logMaxLength ? request.Substring(0, logMaxLength) + "..." : request)}");
                    }
                    ReadTimeout = receiveTimeout;
                    response = WriteAndRead(request, "\r\n", "\r\n", 0, 0, ExceptionHandlingE.ReturnStringEmpty) ?? "";
                }
                catch (Exception ex)
                {
                    Logger.Warn($"{PortName} SendRequest: {ex.Message}");
                }
                finally
                {
                    ReadTimeout = readTimeout;
                }
            }
            return response.Length > 0;
        }

        /// <summary>
        /// Sends the telegram (one retry) and returns the answer. Progress answers are handed to
        /// eventCallback and the next line is awaited, up to the progress' own timeout (plus one
        /// second) or else timeoutInMs or ReadTimeout; null when no answer comes.
        /// </summary>
        public override Telegram SendRequest(Telegram request, CallbackProgress eventCallback = null, int timeoutInMs = -1)
        {
            lock (_lockObj)
            {
                Telegram ret = SendRequestWithRepetition(request, 1, 1000, timeoutInMs > 0 ? timeoutInMs : 2000, false);
                while (ret?.Payload?.MsgType == MessageV1.MsgTypeE.Progress)
                {
                    DataCmnProgressV1 progress = ret.Payload.Data as DataCmnProgressV1;
                    if (progress != null)
                    {
                        eventCallback?.Invoke(progress.MinValue, progress.MaxValue, progress.Value, progress.TimeoutInMs, progress.Message, ret);
                    }
                    int readTimeout = ReadTimeout;
                    try
                    {
                        ReadTimeout = progress != null && progress.TimeoutInMs > 0 ? progress.TimeoutInMs + 1000 : (timeoutInMs > 0 ? timeoutInMs : readTimeout);
                        string line = ReadTo("\r\n", 0, ExceptionHandlingE.ReturnNullString);
                        ret = string.IsNullOrEmpty(line) ? null : JsonConvert.DeserializeObject<Telegram>(line);
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn($"{PortName} SendRequest: {ex.Message}");
                        ret = null;
                    }
                    finally
                    {
                        ReadTimeout = readTimeout;
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Asks for the packages of a looping request one after another until the last one
        /// (PackageNr == PackagesTotal - 1) has come, timeoutInMs has passed or IsCancelled says
        /// so. Answers for another reference or another package are asked for again; an error
        /// answer starts over.
        /// </summary>
        public override bool SendRequestLooping(Telegram request, CallbackLooping loopingCallback = null, int timeoutInMs = -1, Func<bool> IsCancelled = null)
        {
            MessageV1 reqMsg = request?.Payload;
            DataReqResLoopingBase data = reqMsg?.Data as DataReqResLoopingBase;
            if (data == null)
            {
                return false;
            }

            bool ready = false;
            data.PackageNr = -1;
            data.PackagesTotal = -1;
            data.PackageSize = -1;
            DateTime timeout = timeoutInMs < 0 ? DateTime.MaxValue : DateTime.Now.AddMilliseconds(timeoutInMs);
            lock (_lockObj)
            {
                while (!ready && DateTime.Now <= timeout && (IsCancelled == null || !IsCancelled()))
                {
                    Telegram response = SendRequestWithRepetition(request, 0, 0, logOutput: false);
                    MessageV1 rspMsg = response?.Payload;
                    if (rspMsg == null || rspMsg.MsgType != MessageV1.MsgTypeE.Response || rspMsg.Data == null)
                    {
                        continue;
                    }
                    if (rspMsg.Data is DataReqResLoopingBase rspData)
                    {
                        if (reqMsg.Reference != rspMsg.Reference
                            || (data.PackageNr >= 0 && data.PackageNr != rspData.PackageNr)
                            || (data.PackagesTotal >= 0 && data.PackagesTotal != rspData.PackagesTotal)
                            || (data.PackageSize >= 0 && data.PackageSize != rspData.PackageSize))
                        {
                            continue;
                        }
                        loopingCallback?.Invoke(rspData.PackageNr, rspData.PackagesTotal, rspData.PackageSize, timeoutInMs, rspData.Label, response);
                        if (rspData.PackageNr == rspData.PackagesTotal - 1)
                        {
                            ready = true;
                        }
                        else
                        {
                            data.PackageNr = rspData.PackageNr + 1;
                            data.PackagesTotal = rspData.PackagesTotal;
                            data.PackageSize = rspData.PackageSize;
                        }
                    }
                    else if (rspMsg.Data is DataCmnErrorV1)
                    {
                        data.PackageNr = -1;
                        data.PackagesTotal = -1;
                        data.PackageSize = -1;
                    }
                }
            }
            return ready;
        }

        /// <summary>
        /// Sends the telegram once and collects every telegram line that arrives within waitInMs;
        /// lines that are no valid telegram are skipped.
        /// </summary>
        public override List<Telegram> SendRequestMultipleResponses(Telegram request, int waitInMs, Action<Telegram> eventCallback = null)
        {
            List<Telegram> responses = new List<Telegram>();
            lock (_lockObj)
            {
                DiscardBuffer(true, false);
                Write(Telegram.ToJson(request, Formatting.None) + "\r\n");
                string received = "";
                DateTime endTime = DateTime.Now.AddMilliseconds(waitInMs);
                while (DateTime.Now < endTime)
                {
                    received += ReadExisting();
                    int end;
                    while ((end = received.IndexOf("\r\n", StringComparison.Ordinal)) >= 0)
                    {
                        string line = received.Substring(0, end);
                        received = received.Substring(end + 2);
                        try
                        {
                            Telegram tg = JsonConvert.DeserializeObject<Telegram>(line);
                            if (tg != null)
                            {
                                responses.Add(tg);
                                eventCallback?.Invoke(tg);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    Thread.Sleep(10);
                }
            }
            return responses;
        }

        #endregion
    }
}
