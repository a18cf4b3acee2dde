/*
 * Holds the errors array that the API's JSON replies can carry; every DataResponse class derives
 * from it and can turn each entry into a line in a caller's error list.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Reflection;

namespace BriraBex.Command
{
    public class DataResponseBase
    {
        [JsonProperty(PropertyName = "errors")]
        public Error[] Errors { get; set; }

        public bool CheckForErrors(ref List<string> errors)
        {
            bool ret = false;
            if (Errors != null)
            {
                foreach (Error error in Errors)
                {
                    // Each line starts with BriraBex.Command.DataResponseBase.CheckForErrors():
                    // because GetCurrentMethod names this method; a null or empty Errors array
                    // returns false and adds nothing.
                    errors.Add(MethodBase.GetCurrentMethod().ReflectedType.FullName + "." + MethodBase.GetCurrentMethod().Name + "(): " + "Detail: " + error.Detail + "/ ErrorMessage: " + error.ErrorMessage );
                    ret = true;
                }
            }

            return ret;
        }

        public class Error
        {
            [JsonProperty(PropertyName = "detail")]
            public string Detail { get; set; } = "";

            [JsonProperty(PropertyName = "errormessage")]
            public string ErrorMessage { get; set; } = "";        
        }
    }
}
