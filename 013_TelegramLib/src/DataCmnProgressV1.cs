#region
using Newtonsoft.Json;
#endregion

namespace TelegramLib
{
	/// <summary>
	/// Sent by the instrument with MsgType Progress while a request is still running; the final
	/// reply follows.
	/// </summary>
	public class DataCmnProgressV1 : DataBase
	{
		#region Parameters

		[JsonProperty("minvalue")]
		public int MinValue { get; set; }

		[JsonProperty("maxvalue")]
		public int MaxValue { get; set; }

		[JsonProperty("value")]
		public int Value { get; set; }

		/// <summary>
		/// When above zero, the instrument needs up to this long before it answers again.
		/// </summary>
		[JsonProperty("timeoutinms")]
		public int TimeoutInMs { get; set; }

		[JsonProperty("message")]
		public string Message { get; set; }

		/// <summary>
		/// True when the instrument streams its reply during the wait.
		/// </summary>
		[JsonProperty("stream")]
		public bool Stream { get; set; }

		public override string Subtype { get; } = nameof(DataCmnProgressV1);

		#endregion
	}
}
