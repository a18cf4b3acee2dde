#region
using System.Collections.Generic;
using Newtonsoft.Json;
#endregion

namespace TelegramLib
{
	/// <summary>
	/// Sets several parameters, each given by code and value, in one request.
	/// </summary>
	public class DataSetParamsReqV1 : DataBase
	{
		/// <summary>
		/// One parameter to be set.
		/// </summary>
		public class CodeValue
		{
			[JsonProperty("code")]
			public string Code { get; set; }

			[JsonProperty("value")]
			public string Value { get; set; }
		}

		#region Parameters

		[JsonProperty("params")]
		public List<CodeValue> Params { get; set; }

		public override string Subtype { get; } = nameof(DataSetParamsReqV1);

		#endregion

		// Constructors
		#region Constructors

		public DataSetParamsReqV1()
		{

		}

		public DataSetParamsReqV1(List<CodeValue> parameters)
		{
			Params = parameters;
		}

		#endregion

		// Methods
		#region Methods

		/// <summary>
		/// Parses "code=value" entries separated by commas, e.g. "a=1,b=2". The value is all after
		/// the first '='; an entry without '=' is left out.
		/// </summary>
		public static List<CodeValue> StringToParams(string paramsAsString)
		{
			List<CodeValue> parameters = new List<CodeValue>();
			foreach (string entry in paramsAsString.Split(','))
			{
				int i = entry.IndexOf('=');
				if (i >= 0)
				{
					parameters.Add(new CodeValue() { Code = entry.Substring(0, i), Value = entry.Substring(i + 1) });
				}
			}
			return parameters;
		}

		#endregion
	}
}
