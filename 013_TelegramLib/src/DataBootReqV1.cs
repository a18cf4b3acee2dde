#region
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
#endregion

namespace TelegramLib
{
	/// <summary>
	/// Restarts or shuts down the instrument.
	/// </summary>
	public class DataBootReqV1 : DataBase
	{
		/// <summary>
		/// Member names are the wire values.
		/// </summary>
		public enum BootE
		{
			restart,
			shutdown,
		}

		#region Parameters

		[JsonProperty("action")]
		[JsonConverter(typeof(StringEnumConverter))]
		public BootE Action { get; set; }

		public override string Subtype { get; } = nameof(DataBootReqV1);

		#endregion

		// Constructors
		#region Constructors

		public DataBootReqV1()
		{

		}

		public DataBootReqV1(BootE action)
		{
			Action = action;
		}

		#endregion
	}
}
