/*
 * Bundles a socket, a fixed 256-byte byte buffer and a StringBuilder into one publicly mutable
 * state holder.
 */
using System.Net.Sockets;
using System.Text;

namespace DRASATIX.WPF.Tools.Communication.Network
{
    public class StateObject
    {
        public Socket workSocket = null;
        public const int BufferSize = 256;
        public byte[] buffer = new byte[BufferSize];
        public StringBuilder sb = new StringBuilder();
    }
}
