#region
using System.Collections.Generic;
using Newtonsoft.Json;
#endregion

namespace TelegramLib
{
	/// <summary>
	/// Reads several parameters by their codes in one request.
	/// </summary>
	public class DataGetParamsReqV1 : DataBase
	{
		#region Parameters

		[JsonProperty("params")]
		public List<string> ParamIds { get; set; }

		public override string Subtype { get; } = nameof(DataGetParamsReqV1);

		#endregion

		// Constructors
		#region Constructors

		public DataGetParamsReqV1()
		{

		}

		public DataGetParamsReqV1(List<string> paramIds)
		{
			ParamIds = paramIds;
		}

		#endregion
	}
}
