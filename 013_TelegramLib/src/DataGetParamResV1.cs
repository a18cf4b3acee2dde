/*
 * Answers a parameter query. It keeps the queried name through the base constructor and adds a
 * nested result made of a status and a result string. This class declares its own private subtype
 * field, so the overridden Subtype reports the response name while base instances keep reporting
 * the request name.
 */
#region
using Newtonsoft.Json;
using TelegramLib.Payload.Data;
#endregion

namespace TelegramLib
{
    public class DataGetParamResV1 : DataGetParamReqV1
    {
        #region Properties
        public override string Subtype
        {
            get { return _subtype; }
        }
        private string _subtype = "DataGetParamResV1";
        #endregion

        #region Properties
        [JsonProperty("result", Order = 1)]
        public DataGetParamResResult Result { get; set; }

        public class DataGetParamResResult
        {
            [JsonProperty("status")]
            public string Status
            {
                get; set;
            }

            [JsonProperty("result")]
            public string Result
            {
                get; set;
            }
        }

        #endregion


        // Constructors
        #region Constructors
        public DataGetParamResV1()
        {

        }

        public DataGetParamResV1(DataGetParamReqV1 req, DataGetParamResResult result)
            :base(req.Param)
        {
            Result = result;
        }
        #endregion
        // Methods
        #region Methods
        public override string ToSimpleProtocol()
        {
            // Returns the inner result text. A missing Result object and a null text both give an
            // empty string.
            return Result?.Result ?? "";
        }
        #endregion

    }
}
