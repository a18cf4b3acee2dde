#region
using Newtonsoft.Json;
#endregion

namespace TelegramLib
{
	/// <summary>
	/// One parameter as described by the instrument.
	/// </summary>
	public class ParamDescription
	{
		#region Parameters

		[JsonProperty("fullcode")]
		public string FullCode { get; set; }

		[JsonProperty("value")]
		public string Value { get; set; }

		#endregion

		// Methods
		#region Methods

		/// <summary>
		/// CSV header line matching GetRecord.
		/// </summary>
		public string GetHeader()
		{
			return "FullCode;Value";
		}

		/// <summary>
		/// This description as one CSV line, e.g. "ch1.label;Inlet".
		/// </summary>
		public string GetRecord()
		{
			return FullCode + ";" + Value;
		}

		#endregion
	}
}
