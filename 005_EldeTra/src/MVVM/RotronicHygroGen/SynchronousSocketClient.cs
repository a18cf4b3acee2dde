using System;
using System.Net.Sockets;
using System.Text;
using NLog;

namespace EldeTra.MVVM.RotronicHygroGen
{
    /// <summary>
    /// A blocking TCP client for line based instruments: every request is answered by one line
    /// ending with CR LF. Failures are reported by the return value, not thrown.
    /// </summary>
    public class SynchronousSocketClient
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private const string Terminator = "\r\n";

        /// <summary>
        /// Time to wait for the complete reply to a request.
        /// </summary>
        private static readonly TimeSpan ReceiveTimeOut = new TimeSpan(0, 0, 2);

        private Socket _socket;
        private readonly StringBuilder _received = new StringBuilder();

        /// <summary>
        /// One exchange at a time: the reading cycle and a set point written from another thread
        /// share the socket and the receive buffer.
        /// </summary>
        private readonly object _exchange = new object();

        /// <summary>
        /// True while the connection is open.
        /// </summary>
        public bool IsConnected
        {
            get { return _socket != null && _socket.Connected; }
        }

        /// <summary>
        /// Opens the connection; false when it could not be opened within connectTimeOut.
        /// </summary>
        public bool Connect(string ipAddress, int port, TimeSpan connectTimeOut)
        {
            try
            {
                _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IAsyncResult result = _socket.BeginConnect(ipAddress, port, null, null);
                if (!result.AsyncWaitHandle.WaitOne(connectTimeOut))
                {
                    _socket.Close();
                    return false;
                }
                _socket.EndConnect(result);
                return _socket.Connected;
            }
            catch (Exception ex)
            {
                Logger.Warn($"Connect to {ipAddress}:{port} failed: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Closes the connection, after an exchange that is under way.
        /// </summary>
        public void Close()
        {
            lock (_exchange)
            {
                if (_socket != null)
                {
                    _socket.Close();
                }
            }
        }

        /// <summary>
        /// Sends the request as it is and waits for one reply line; the reply comes without its
        /// terminator. False when nothing could be sent or no complete line came in time.
        /// </summary>
        public bool SendAndReceive(string request, ref string response)
        {
            lock (_exchange)
            {
                return Exchange(request, ref response);
            }
        }

        private bool Exchange(string request, ref string response)
        {
            if (!IsConnected)
            {
                return false;
            }

            try
            {
                // Drops what a late reply to an earlier request left behind.
                while (_socket.Available > 0)
                {
                    _socket.Receive(new byte[_socket.Available]);
                }
                _received.Clear();

                _socket.Send(Encoding.ASCII.GetBytes(request));

                DateTime end = DateTime.Now + ReceiveTimeOut;
                byte[] buffer = new byte[1024];
                while (true)
                {
                    string text = _received.ToString();
                    int index = text.IndexOf(Terminator, StringComparison.Ordinal);
                    if (index >= 0)
                    {
                        response = text.Substring(0, index);
                        return true;
                    }

                    int remainingInMs = (int)(end - DateTime.Now).TotalMilliseconds;
                    if (remainingInMs <= 0 || !_socket.Poll(remainingInMs * 1000, SelectMode.SelectRead))
                    {
                        return false;
                    }

                    int count = _socket.Receive(buffer);
                    if (count == 0)
                    {
                        // closed by the instrument
                        _socket.Close();
                        return false;
                    }
                    _received.Append(Encoding.ASCII.GetString(buffer, 0, count));
                }
            }
            catch (Exception ex)
            {
                Logger.Warn($"Request '{request.Trim()}' failed: {ex.Message}");
                return false;
            }
        }
    }
}
