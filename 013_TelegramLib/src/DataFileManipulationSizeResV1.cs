#region
using Newtonsoft.Json;
#endregion

namespace TelegramLib
{
	/// <summary>
	/// Reply to a Size manipulation: the file size in bytes.
	/// </summary>
	public class DataFileManipulationSizeResV1 : DataBase
	{
		#region Parameters

		[JsonProperty("size")]
		public long Size { get; set; }

		public override string Subtype { get; } = nameof(DataFileManipulationSizeResV1);

		#endregion
	}
}
