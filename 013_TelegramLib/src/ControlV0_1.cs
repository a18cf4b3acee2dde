#region
using Newtonsoft.Json;
#endregion

namespace TelegramLib
{
	/// <summary>
	/// Addressing of a telegram. Empty strings address the instrument at the other end of the line
	/// itself; a board is addressed as "Id_Sn".
	/// </summary>
	public class ControlV0_1
	{
		#region Parameters

		[JsonProperty("source")]
		public string Source { get; set; }

		[JsonProperty("destination")]
		public string Destination { get; set; }

		#endregion
	}
}
