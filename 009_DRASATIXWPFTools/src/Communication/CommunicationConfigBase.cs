/*
 * Holds the settings for one connection over either TCP or RS-232. The base class stores which of
 * the two transports is meant, plus a request and a response termination string. Each subclass
 * adds its own endpoint settings and passes its fixed transport kind to the base constructor.
 * Every property except the TCP connect timeout is set only in a constructor.
 */
namespace DRASATIX.WPF.Tools.Communication
{
    public class CommunicationConfigBase
    {
        public enum CommunicationE
        {
            Tcp=0,
            Rs232=1,
        }

        /// <summary>
        /// Set only by the base constructor, and each subclass passes its own kind, so this always
        /// matches the concrete type.
        /// </summary>
        public CommunicationConfigBase.CommunicationE Communication { get; private set; }
        public string ReqTermination { get; private set; }
        public string ResTermination { get; private set; }

        public CommunicationConfigBase(CommunicationConfigBase.CommunicationE communication, string reqTermination, string resTermination)
        {
            Communication = communication;
            ReqTermination = reqTermination;
            ResTermination = resTermination;


        }
    }

    public class TcpConfig : CommunicationConfigBase
    {

        public string TcpAddress { get; private set; } = "192.168.192.133";
        public int TcpPort { get; private set; } = 1231;
        /// <summary>
        /// This is the only setting with a public setter, so it can still be changed after the
        /// object is built.
        /// </summary>
        public int ConnectTimeoutInMs { get; set; } = 250;

        /// <summary>
        /// Both terminations default to CR LF and the timeout defaults to 250 ms. The kind is fixed
        /// to Tcp here.
        /// </summary>
        public TcpConfig(string tcpAddress, int tcpPort, string reqTermination = "\r\n", string resTermination =  "\r\n", int connectTimeoutInMs = 250) : base(CommunicationE.Tcp, reqTermination, resTermination)
        {

            TcpAddress = tcpAddress;
            TcpPort = tcpPort;
            ConnectTimeoutInMs = connectTimeoutInMs;
        }
    }

    public class Rs232Config : CommunicationConfigBase
    {

        public string ComPort { get; private set; } = "COM1";
        public int Baudrate { get; private set; } = 115200;

        /// <summary>
        /// Fixes the kind to Rs232, and both terminations default to CR LF.
        /// </summary>
        public Rs232Config(string comPort, int baudrate, string reqTermination = "\r\n", string resTermination = "\r\n") : base(CommunicationE.Rs232, reqTermination, resTermination)
        {

            ComPort = comPort;
            Baudrate = baudrate;
        }


     
    }



}
