/*
 * Requests information about the smart device on one port, sent under the JSON name port. Only the
 * copy constructor sets the port, so a default-constructed request holds null until Port is
 * assigned. The plain-text form is the not-supported marker.
 */
#region
using Newtonsoft.Json;
using TelegramLib.Payload.Data;
#endregion

namespace TelegramLib
{
	public class DataGetSmartDeviceInfoReqV1 : DataBase, IDataGetSetParameter
    {

        #region Parameters
        [JsonProperty("port")]
        public string Port { get; set; }

        public override string Subtype { get; } = nameof(DataGetSmartDeviceInfoReqV1);

		#endregion

        // Constructors
        #region Constructors

		public DataGetSmartDeviceInfoReqV1()
		{

		}

		public DataGetSmartDeviceInfoReqV1(DataGetSmartDeviceInfoReqV1 origin)
		{
			Port = origin.Port;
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
