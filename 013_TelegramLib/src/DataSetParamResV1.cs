/*
 * Answers a set-parameter request. It passes the request's Parameter object and value to the base
 * constructor, which stores them directly without a key lookup, and adds a result string that
 * defaults to "Undefined". Its own private subtype field makes Subtype report the response name,
 * and ToSimpleProtocol returns an empty string.
 */
#region
using Newtonsoft.Json;
using TelegramLib.Payload.Data;
#endregion

namespace TelegramLib
{
    public class DataSetParamResV1 : DataSetParamReqV1
    {
        #region Properties
        public override string Subtype
        {
            get { return _subtype; }
        }
        private string _subtype = "DataSetParamResV1";


        [JsonProperty("result", Order = 1)]
        public string Result { get; set; } = "Undefined";

        #endregion

        // Constructors
        #region Constructors

        public DataSetParamResV1()
        {

        }

        public DataSetParamResV1(DataSetParamReqV1 req, string result)
            :base(req.Parameter, req.Value)
        {
            Result = result;
        }

        #endregion
        // Methods
        #region Methods
        public override string ToSimpleProtocol()
        {
            return "";
        }
        #endregion

    }
}
