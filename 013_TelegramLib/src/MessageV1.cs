#region
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
#endregion

namespace TelegramLib
{
	/// <summary>
	/// The payload of a telegram: what kind of message, which request, a reference and the data.
	/// A reply carries the reference of its request, so the transport matches replies by it.
	/// </summary>
	public class MessageV1
	{
		/// <summary>
		/// Member names are the wire values.
		/// </summary>
		public enum MsgTypeE
		{
			Request,
			Response,
			Progress,
		}

		/// <summary>
		/// Member names are the wire values.
		/// </summary>
		public enum KeyE
		{
			GetErrors,
			GetParams,
			GetParamDescription,
			SetParams,
			GetSmartDevices,
			GetSmartDeviceArchitectures,
			GetSmartDeviceInfo,
			InitializeSmartDevice,
			SetSmartDeviceInfo,
			SetDatetimeReq,
			BootReq,
			FileManipulationReq,
			FileValidationReq,
			FileReadPackageReq,
			FileWritePackageReq,
		}

		/// <summary>
		/// Last reference handed out; shared by all messages of the process.
		/// </summary>
		private static int _lastReference;

		#region Parameters

		[JsonProperty("msgtype")]
		[JsonConverter(typeof(StringEnumConverter))]
		public MsgTypeE MsgType { get; set; }

		[JsonProperty("key")]
		[JsonConverter(typeof(StringEnumConverter))]
		public KeyE Key { get; set; }

		[JsonProperty("reference")]
		public int Reference { get; set; }

		[JsonProperty("data")]
		public DataBase Data { get; set; }

		#endregion

		// Constructors
		#region Constructors

		public MessageV1()
		{

		}

		/// <summary>
		/// Each new message gets the next reference, so a resent telegram keeps its reference and a
		/// new request gets another one.
		/// </summary>
		public MessageV1(MsgTypeE msgType, KeyE key, DataBase data)
		{
			MsgType = msgType;
			Key = key;
			Data = data;
			Reference = Interlocked.Increment(ref _lastReference);
		}

		#endregion
	}
}
