/*
 * Wraps Newtonsoft.Json conversion, with typed helpers that check only the first character of the
 * text to choose between parsing and a fallback: a new T when the text does not start with "{",
 * null when it does not start with "[".
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DRASATIX.PCL.Tools.DataFormat
{
    public class JSON
    {
        public static string Serialize<T>(T json)
        {
            return JsonConvert.SerializeObject(json);
        }

        public static object Deserialize(string jsonString)
        {
            return JsonConvert.DeserializeObject(jsonString);
        }

        public static T DeserializeObject<T>(string jsonString) where T : new()
        {
            // Leading whitespace counts as not an object, so " {}" yields new T() rather than a
            // parsed value.
            if (jsonString.StartsWith("{"))
            {
                return JsonConvert.DeserializeObject<T>(jsonString);
            }
            else
            {
                return new T();
            }
        }

        public static List<T> DeserializeList<T>(string jsonString)
        {
            if (jsonString.StartsWith("["))
            {
                return JsonConvert.DeserializeObject<List<T>>(jsonString);
            }
            else
            {
                return null;
            }
        }
    }
}
