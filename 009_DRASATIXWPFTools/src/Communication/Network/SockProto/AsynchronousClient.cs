using System;
using System.Net.Sockets;
using System.Text;
using NLog;

namespace DRASATIX.WPF.Tools.Communication.Network.SockProto
{
    /// <summary>
    /// A TCP client socket with blocking connect, send and receive calls that take a timeout and
    /// report failure instead of throwing.
    /// </summary>
    public class AsynchronousClient
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public AsynchronousClient()
        {
        }

        /// <summary>
        /// The socket; null until ConnectSync is called.
        /// </summary>
        public Socket Client { get; private set; }

        /// <summary>
        /// Default timeout of ReceiveSync in ms.
        /// </summary>
        public int ReceiveTimeout { get; set; } = 1000;

        public bool DontFragment
        {
            get => Client != null && Client.DontFragment;
            set
            {
                if (Client != null)
                {
                    Client.DontFragment = value;
                }
            }
        }

        /// <summary>
        /// Connects to ipAddr:port, giving up after timeoutInMs.
        /// </summary>
        public bool ConnectSync(string ipAddr, int port, int timeoutInMs)
        {
            try
            {
                Client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                Client.Connect(ipAddr, port, TimeSpan.FromMilliseconds(timeoutInMs));
                return Client.Connected;
            }
            catch (Exception ex)
            {
                Logger.Warn($"Connect to {ipAddr}:{port} failed: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Sends the text as ASCII; false when it could not be sent within timeoutInMs.
        /// </summary>
        public bool SendSync(string text, int timeoutInMs)
        {
            try
            {
                byte[] bytes = Encoding.ASCII.GetBytes(text);
                Client.SendTimeout = timeoutInMs;
                return Client.Send(bytes) == bytes.Length;
            }
            catch (Exception ex)
            {
                Logger.Warn($"Send failed: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Receives at most maxLength characters, waiting up to ReceiveTimeout for the first one.
        /// Returns the number received; 0 with an empty text when nothing came.
        /// </summary>
        public int ReceiveSync(out string text, int maxLength)
        {
            return ReceiveSync(out text, maxLength, ReceiveTimeout);
        }

        public int ReceiveSync(out string text, int maxLength, int timeoutInMs)
        {
            text = string.Empty;
            try
            {
                if (maxLength <= 0 || !Client.Poll(Math.Max(timeoutInMs, 0) * 1000, SelectMode.SelectRead) || Client.Available == 0)
                {
                    return 0;
                }
                byte[] buffer = new byte[Math.Min(maxLength, Client.Available)];
                int count = Client.Receive(buffer);
                text = Encoding.ASCII.GetString(buffer, 0, count);
                return count;
            }
            catch (Exception ex)
            {
                Logger.Warn($"Receive failed: {ex.Message}");
                return 0;
            }
        }

        /// <summary>
        /// Drops everything already received.
        /// </summary>
        public void DiscardBuffer()
        {
            try
            {
                while (Client != null && Client.Available > 0)
                {
                    byte[] buffer = new byte[Client.Available];
                    Client.Receive(buffer);
                }
            }
            catch (Exception ex)
            {
                Logger.Warn($"Discard failed: {ex.Message}");
            }
        }

        public bool Disconnect()
        {
            try
            {
                if (Client != null && Client.Connected)
                {
                    Client.Shutdown(SocketShutdown.Both);
                }
                Client?.Close();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Warn($"Disconnect failed: {ex.Message}");
                return false;
            }
        }
    }

    /// <summary>
    /// Connect with a timeout.
    /// </summary>
    public static class SocketExtensions
    {
        /// <summary>
        /// Connects to host:port; a connect that does not finish within timeout closes the socket
        /// and throws a SocketException (TimedOut).
        /// </summary>
        public static void Connect(this Socket socket, string host, int port, TimeSpan timeout)
        {
            IAsyncResult result = socket.BeginConnect(host, port, null, null);
            if (!result.AsyncWaitHandle.WaitOne(timeout))
            {
                socket.Close();
                throw new SocketException((int)SocketError.TimedOut);
            }
            socket.EndConnect(result);
        }
    }
}
