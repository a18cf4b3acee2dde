/*
 * Requests initialisation of the smart device on a port, with a given architecture and version.
 * All three are strings under the JSON names port, architecture and version. The copy constructor
 * and the full constructor both set all three, while the default constructor leaves them null.
 * ToSimpleProtocol returns only the not-supported marker.
 */
#region
using Newtonsoft.Json;
using TelegramLib.Payload.Data;
#endregion

namespace TelegramLib
{
	public class DataInitializeSmartDeviceReqV1 : DataBase, IDataGetSetParameter
    {
        #region Parameters

        [JsonProperty("port")]
        public string Port { get; set; }
        [JsonProperty("architecture")]
        public string Architecture { get; set; }
        [JsonProperty("version")]
        public string Version { get; set; }


        public override string Subtype { get; } = nameof(DataInitializeSmartDeviceReqV1);

		#endregion

        // Constructors
        #region Constructors

		public DataInitializeSmartDeviceReqV1()
		{

		}

		public DataInitializeSmartDeviceReqV1(DataInitializeSmartDeviceReqV1 origin)
		{
		    Port = origin.Port;
		    Architecture = origin.Architecture;
		    Version = origin.Version;
		}

	    public DataInitializeSmartDeviceReqV1(string port, string architecture, string version)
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
            return $@"*** NOT SUPPORTED ***";
        }
		#endregion

	}
}
