/*
 * Carries the smart devices returned for that request under the JSON name devices. Both
 * non-default constructors keep the given list instance rather than copying it.
 */
#region
using System.Collections.Generic;
using Newtonsoft.Json;
using TelegramLib.Payload.Data;
#endregion

namespace TelegramLib
{
	public class DataGetSmartDevicesResV1 : DataBase
	{
        #region Parameters

        [JsonProperty("devices")]
		public List<SmartDevice> Devices { get; set; }

        public override string Subtype { get; } = nameof(DataGetSmartDevicesResV1);

        #endregion

        // Constructors
        #region Constructors

        public DataGetSmartDevicesResV1()
		{

		}

		public DataGetSmartDevicesResV1(DataGetSmartDevicesResV1 origin)
		{
		    Devices = origin.Devices;
		}

	    public DataGetSmartDevicesResV1(List<SmartDevice> devices)
	    {
	        Devices = devices;
	    }
        
		#endregion

        // Methods
        #region Methods
        public virtual string ToSimpleProtocol()
        {
            return $@"ToSimpleProtocol: Not supported";
        }
        /// <summary>
        /// Renders each device as model, serial, description and port joined by " | ", and leaves
        /// out State. The delimiter goes only between entries, so an empty list gives "", and a
        /// null Devices throws in the loop.
        /// </summary>
        public string ErrorsToString(string delimiter = "\r\n")
        {
            var val = "";
            foreach (var item in Devices)
            {
                val += (val.Length > 0 ? delimiter : "") + item.Model + " | " + item.Serial + " | " + item.Description + " | " + item.Port;
            }

            return val;
        }
        #endregion

	}
}
