/*
 * Requests one parameter by name, serialised as param, with the subtype string held in a private
 * field. In the plain-text protocol the query is the name followed by a question mark: a name
 * "abc" becomes "abc?", and a null name becomes just "?".
 */
#region
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using TelegramLib.Payload.Data;
#endregion

namespace TelegramLib
{
    public class DataGetParamReqV1 : DataBase, IDataGetSetParameter
    { 
        #region Parameters

        [JsonProperty("param")]
        public string Param
        {
            get; set;
        }

        public override string Subtype
        {
            get { return _subtype; }
        }
        private string _subtype = "DataGetParamReqV1";


        #endregion

		// Constructors
		#region Constructors
		public DataGetParamReqV1()
        {

        }

		public DataGetParamReqV1(string param)
		{
			Param = param;
        } 
        #endregion

        // Methods
        #region Methods
        public virtual string ToSimpleProtocol()
        {
            return Param+"?";
        }

		#endregion

	}
}
