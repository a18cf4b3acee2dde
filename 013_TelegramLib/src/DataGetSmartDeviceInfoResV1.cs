/*
 * Carries the info entries for a port, with the port under the JSON name port and the entries
 * under deviceinfo. The copy constructor shares the origin's list instance. The list constructor
 * sets only the entries and leaves Port null.
 */
#region
using System.Collections.Generic;
using Newtonsoft.Json;
using TelegramLib.Payload.Data;
#endregion

namespace TelegramLib
{
	public class DataGetSmartDeviceInfoResV1 : DataBase
	{
        #region Parameters
        [JsonProperty("port")]
        public string Port { get; set; }
        [JsonProperty("deviceinfo")]
		public List<SmartDeviceInfo> DeviceInfos { get; set; }

        public override string Subtype { get; } = nameof(DataGetSmartDeviceInfoResV1);

		#endregion

        // Constructors
        #region Constructors

		public DataGetSmartDeviceInfoResV1()
		{

		}

		public DataGetSmartDeviceInfoResV1(DataGetSmartDeviceInfoResV1 origin)
		{
		    Port = origin.Port;
		    DeviceInfos = origin.DeviceInfos;
		}

	    public DataGetSmartDeviceInfoResV1(List<SmartDeviceInfo> errors)
	    {
	        DeviceInfos = errors;
	    }
        
		#endregion

        // Methods
        #region Methods
        public virtual string ToSimpleProtocol()
        {
            return $@"ToSimpleProtocol: Not supported";
        }
        /// <summary>
        /// Throws if DeviceInfos is null. Fields are joined with " | " and entries with the
        /// delimiter.
        /// </summary>
        public string ErrorsToString(string delimiter = "\r\n")
        {
            var val = "";
            foreach (var item in DeviceInfos)
            {
                // The delimiter is added only once val already holds text. An empty list therefore
                // gives "", and two entries give the first entry, the delimiter and the second,
                // with no trailing delimiter.
                val += (val.Length > 0 ? delimiter : "") + item.Name + " | " + item.Value + " | " + item.DataType + " | " + item.Description + " | " + item.Attribute;
            }

            return val;
        }
        #endregion

	}
}
