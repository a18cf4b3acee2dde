/*
 * Turns a TryParse-style method into an expression that returns the parsed value, or default(T) or
 * a given fallback on failure; for example, ParseOrDefault<int>("x", int.TryParse) gives 0.
 */
namespace DRASATIX.PCL.Tools.StringManipulation
{
    public class Parser
    {
        public delegate bool TryParseDelegate<T>(string str, out T value);

        public static T ParseOrDefault<T>(string str, TryParseDelegate<T> parse)
        {
            T value;
            return parse(str, out value) ? value : default(T);
        }

        public static T ParseOrDefault<T>(string str, TryParseDelegate<T> parse, T defaultValue)
        {
            T value;
            return parse(str, out value) ? value : defaultValue;
        }
    }
}
