/*
 * Generic helpers that parse strings into T and format T as strings under fixed Swiss German or US
 * English culture rules rather than the thread's current culture, creating a new culture object on
 * each call.
 */
using System;
using System.Globalization;
namespace DRASATIX.WPF.Tools.Environment
{
    public class Convert<T>
    {
        // parse culture
        public static T ParseCultureDeCh(string value)
        {
            // ChangeType parses using the culture's number and date formats; with en-US, for
            // example, "1,234.5" as double gives 1234.5. Unsupported target types or unparsable
            // text throw.
            return (T)System.Convert.ChangeType(value, typeof(T), CultureInfo.CreateSpecificCulture("de-CH"));
        }
        public static T ParseCultureEnUs(string value)
        {
            return (T)System.Convert.ChangeType(value, typeof(T), CultureInfo.CreateSpecificCulture("en-US"));
        }

        // convert culture
        public static string ToStringCultureDeCh(T value)
        {
            if (value is IConvertible)
                return ((IConvertible)value).ToString(CultureInfo.CreateSpecificCulture("de-CH"));

            return value.ToString();
        }
        public static string ToStringCultureDeCh(T value, string format)
        {
            // With a non-empty format the value is also treated as IFormattable; with a null or
            // empty format the culture-only ToString is used. Values that are not IConvertible
            // skip both branches and use ToString under the current culture.
            if (value is IConvertible)
            if (string.IsNullOrEmpty(format)) return ((IConvertible)value).ToString(CultureInfo.CreateSpecificCulture("de-CH"));
            else return ((IFormattable)value).ToString(format, new CultureInfo("de-CH"));

            return value.ToString();
        }
        public static string ToStringCultureEnUs(T value)
        {
            if (value is IConvertible)
                return ((IConvertible)value).ToString(CultureInfo.CreateSpecificCulture("en-US"));

            return value.ToString();
        }
        public static string ToStringCultureEnUs(T value, string format)
        {
            // For example, 1234.5 with format "N2" becomes "1,234.50".
            if (value is IConvertible)
                if (string.IsNullOrEmpty(format)) return ((IConvertible)value).ToString(CultureInfo.CreateSpecificCulture("en-US"));
                else return ((IFormattable)value).ToString(format, new CultureInfo("en-US"));

            return value.ToString();
        }
    }
}
