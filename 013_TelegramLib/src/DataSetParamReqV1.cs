/*
 * Requests writing a value to one parameter. The JSON carries only the parameter key, as an enum
 * name, and the value string. Setting Key, as the deserialiser does, first stores a placeholder
 * parameter. It then replaces that placeholder with the entry Parameters.GetParameter finds in
 * ParameterManager.Instance.ParameterList for the key. The plain-text form is the parameter's
 * code, an equals sign and the value.
 */
#region
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using TelegramLib.Payload.Data;
#endregion

namespace TelegramLib
{
    public class DataSetParamReqV1 : DataBase, IDataGetSetParameter
    {
        #region Properties
        private Parameter _parameter = new Parameter(Parameter.DeviceE.Unknown, Parameter.KeyE.Unknown, "", Parameter.ModeE.Read, Parameter.AccessE.NormalUser);

        [JsonProperty("param")]
        [JsonConverter(typeof(StringEnumConverter))]
        public Parameter.KeyE Key
        {
            get { return _parameter.Key; }
            set
            {
                // The placeholder holds the new key, so the Key getter that UpdateParameter passes
                // to the lookup already returns the new value instead of the previous one.
                _parameter = new Parameter(Parameter.DeviceE.Unknown, value, "", Parameter.ModeE.Read, Parameter.AccessE.NormalUser);
                UpdateParameter();
            }
        }

        [JsonIgnore]
        public Parameter Parameter
        {
            get { return _parameter; }
            set { _parameter = value;}
        }

        public override string Subtype
        {
            get { return _subtype; }
        }
        private string _subtype = "DataSetParamReqV1";

        [JsonProperty("value")]
        public string Value { get; set; } = "Undefined";

        #endregion

        // Constructors
        #region Constructors

        public DataSetParamReqV1()
        {

        }

		public DataSetParamReqV1(Parameter param, string value)
		{
			_parameter = param;
			Value = value;
		}

        #endregion

        // Methods
        #region Methods
        public virtual string ToSimpleProtocol()
        {
            return Parameter.Code + "=" + Value;
        }

        private void UpdateParameter()
        {
            Parameter = Parameters.GetParameter(ParameterManager.Instance.ParameterList, Key);
        }

        #endregion

    }
}
