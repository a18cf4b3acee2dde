/*
 * Reports the outcome of an initialisation with the same port, architecture and version fields and
 * JSON names as the request. It derives from DataBase directly rather than from the request, so it
 * does not implement IDataGetSetParameter and has its own copy constructor. Both non-default
 * constructors set all three values, and ToSimpleProtocol returns a fixed not-supported text.
 */
#region
using Newtonsoft.Json;
using TelegramLib.Payload.Data;
#endregion

namespace TelegramLib
{
	public class DataInitializeSmartDeviceResV1 : DataBase
	{
        #region Parameters

        [JsonProperty("port")]
        public string Port { get; set; }
        [JsonProperty("architecture")]
        public string Architecture { get; set; }
        [JsonProperty("version")]
        public string Version { get; set; }

        public override string Subtype { get; } = nameof(DataInitializeSmartDeviceResV1);

        #endregion

        // Constructors
        #region Constructors

        public DataInitializeSmartDeviceResV1()
		{

		}

		public DataInitializeSmartDeviceResV1(DataInitializeSmartDeviceResV1 origin)
		{
            Port = origin.Port;
            Architecture = origin.Architecture;
            Version = origin.Version;
        }

        public DataInitializeSmartDeviceResV1(string port, string architecture, string version)
	    {
            Port = port;
            Architecture = architecture;
            Version = version;
        }
        
		#endregion

        // Methods
        #region Methods
        public virtual string ToSimpleProtocol()
        {
            return $@"ToSimpleProtocol: Not supported";
        }

		#endregion

	}
}
