/*
 * Answers a validation request by taking its directory, file name and md5 through the base copy
 * constructor and adding a result string that defaults to "Undefined". Its plain-text form is just
 * that result, or an empty string when the result is null.
 */
#region
using Newtonsoft.Json;
using TelegramLib.Payload.Data;
#endregion

namespace TelegramLib
{
	public class DataFileValidationResV1 : DataFileValidationReqV1
	{

		#region Parameters

		public override string Subtype { get; } = nameof(DataFileValidationResV1);

        [JsonProperty("result", Order = 1)]
		public string Result { get; set; } = "Undefined";

        #endregion

        // Constructors
        #region Constructors

		public DataFileValidationResV1()
		{

		}

		public DataFileValidationResV1(DataFileValidationReqV1 req, string result)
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
