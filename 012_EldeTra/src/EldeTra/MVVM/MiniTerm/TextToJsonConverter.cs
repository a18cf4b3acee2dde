using System;
using System.Globalization;
using System.Windows.Data;
using Newtonsoft.Json;

namespace EldeTra.MVVM.MiniTerm
{
    /// <summary>
    /// Converts a terminal command between its sent form and the JSON string form it is stored in
    /// the command tree, where control characters are escaped (e.g. a line end as \r\n).
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public class TextToJsonConverter : IValueConverter
    {
        /// <summary>
        /// Text to its escaped JSON string form, without the enclosing quotes.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string json = JsonConvert.ToString(value as string ?? "");
            return json.Substring(1, json.Length - 2);
        }

        /// <summary>
        /// Escaped JSON string form (without quotes) back to the text it stands for.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return JsonConvert.DeserializeObject<string>("\"" + (value as string ?? "") + "\"");
        }
    }
}
