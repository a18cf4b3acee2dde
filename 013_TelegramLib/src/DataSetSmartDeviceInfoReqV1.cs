#region
using System.Collections.Generic;
using Newtonsoft.Json;
#endregion

namespace TelegramLib
{
	/// <summary>
	/// Writes name/value details to the sensor on Port.
	/// </summary>
	public class DataSetSmartDeviceInfoReqV1 : DataBase
	{
		#region Parameters

		[JsonProperty("port")]
		public string Port { get; set; }

		[JsonProperty("deviceinfo")]
		public List<SetSmartDeviceInfo> DeviceInfos { get; set; }

		public override string Subtype { get; } = nameof(DataSetSmartDeviceInfoReqV1);

		#endregion
	}
}
