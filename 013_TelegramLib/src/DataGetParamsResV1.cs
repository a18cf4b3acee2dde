#region
using System.Collections.Generic;
using Newtonsoft.Json;
#endregion

namespace TelegramLib
{
	/// <summary>
	/// Response to a get request for several parameters; it echoes the codes and adds the values
	/// in the same order.
	/// </summary>
	public class DataGetParamsResV1 : DataGetParamsReqV1
	{
		#region Parameters

		public override string Subtype { get; } = nameof(DataGetParamsResV1);

		[JsonProperty("result", Order = 1)]
		public DataGetParamsResResult Result { get; set; }

		public class DataGetParamsResResult
		{
			/// <summary>
			/// One value per requested code, by index.
			/// </summary>
			[JsonProperty("result")]
			public List<string> Result { get; set; }
		}

		#endregion
	}
}
