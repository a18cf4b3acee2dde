/*
 * Describes one reported error by device, part, error text, level and value, all strings under
 * lowercase JSON names. The error text is serialised as error while the property is named Err. The
 * copy constructor copies nothing, so it yields an Error with every declared string property null.
 */
#region
using Newtonsoft.Json;
#endregion

namespace TelegramLib
{
	public class Error : DataBase
	{
        #region Properties

        [JsonProperty("device")]
		public string Device { get; set; }

        [JsonProperty("part")]
        public string Part { get; set; }

        [JsonProperty("error")]
        public string Err { get; set; }

        [JsonProperty("level")]
        public string Level { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        public override string Subtype { get; } = nameof(Error);

		#endregion

        // Constructors
        #region Constructors

		public Error()
		{

		}

		public Error(Error origin)
		{
		}
        
		#endregion

        // Methods
        #region Methods
        public virtual string ToSimpleProtocol()
        {
            return $@"*** NOT SUPPORTED ***";
        }

		#endregion

	}
}
