/*
 * Carries the error list returned for an errors request under the JSON name errors, and can render
 * that list as text. The copy constructor shares the origin's list instance rather than copying
 * its items.
 */
#region
using System.Collections.Generic;
using Newtonsoft.Json;
using TelegramLib.Payload.Data;
#endregion

namespace TelegramLib
{
	public class DataGetErrorsResV1 : DataBase
	{
        #region Parameters

        [JsonProperty("errors")]
		public List<Error> Errors { get; set; }

        public override string Subtype { get; } = nameof(DataGetErrorsResV1);

        #endregion

        // Constructors
        #region Constructors

        public DataGetErrorsResV1()
		{

		}

		public DataGetErrorsResV1(DataGetErrorsResV1 origin)
		{
		    Errors = origin.Errors;
		}

	    public DataGetErrorsResV1(List<Error> errors)
	    {
	        Errors = errors;
	    }
        
		#endregion

        // Methods
        #region Methods
        public virtual string ToSimpleProtocol()
        {
            return $@"ToSimpleProtocol: Not supported";
        }
        /// <summary>
        /// Writes each error as device, part, level, error and value, separated by " | ", with the
        /// delimiter placed only between entries. Level comes before the error text here. An empty
        /// list gives "", and a null list throws.
        /// </summary>
        public string ErrorsToString(string delimiter = "\r\n")
        {
            var val = "";
            foreach (var item in Errors)
            {
                val += (val.Length > 0 ? delimiter : "") + item.Device + " | " + item.Part + " | " + item.Level + " | " + item.Err + " | " + item.Value;
            }

            return val;
        }
        #endregion

	}
}
