/*
 * Answers a write request by copying all of its fields, content included, through the base copy
 * constructor and adding a result string that defaults to "Undefined". Its plain-text form is that
 * result, or an empty string when the result is null.
 */
#region
using Newtonsoft.Json;
using TelegramLib.Payload.Data;
#endregion

namespace TelegramLib
{
	public class DataFileWriteResV1 : DataFileWriteReqV1
	{

		#region Parameters

		public override string Subtype { get; } = nameof(DataFileWriteResV1);

        [JsonProperty("result", Order = 1)]
		public string Result { get; set; } = "Undefined";

        #endregion

        // Constructors
        #region Constructors

		public DataFileWriteResV1()
		{

		}

		public DataFileWriteResV1(DataFileWriteReqV1 req, string result)
			: base(req)
		{
			Result = result;
		}

		#endregion
        // Methods
        #region Methods
        public override string ToSimpleProtocol()
        {
            return Result ?? "";
        }
        #endregion

	}
}
