#region
using System.Collections.Generic;
using Newtonsoft.Json;
#endregion

namespace TelegramLib
{
	/// <summary>
	/// One package of parameter descriptions; PackageNr and PackagesTotal tell where it belongs.
	/// </summary>
	public class DataGetParamDescriptionResV1 : DataReqResLoopingBase
	{
		#region Parameters

		[JsonProperty("parameters")]
		public List<ParamDescription> Parameters { get; set; }

		public override string Subtype { get; } = nameof(DataGetParamDescriptionResV1);

		#endregion
	}
}
