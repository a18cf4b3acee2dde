#region
using System.Collections.Generic;
using Newtonsoft.Json;
#endregion

namespace TelegramLib
{
	/// <summary>
	/// Common reply of the instrument when a request failed: the error texts.
	/// </summary>
	public class DataCmnErrorV1 : DataBase
	{
		#region Parameters

		[JsonProperty("errors")]
		public List<string> Errors { get; set; } = new List<string>();

		public override string Subtype { get; } = nameof(DataCmnErrorV1);

		#endregion

		// Methods
		#region Methods

		/// <summary>
		/// The error texts, one per line.
		/// </summary>
		public string ErrorsToString(string delimiter = "\r\n")
		{
			return string.Join(delimiter, Errors);
		}

		#endregion
	}
}
