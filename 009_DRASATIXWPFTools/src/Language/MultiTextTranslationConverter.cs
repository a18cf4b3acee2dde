using System;
using System.Windows.Data;

namespace DRASATIX.WPF.Tools.Language
{
    public class MultiTextTranslationConverter : IMultiValueConverter
    {
        /// <summary>
        /// Converter to support translations of strings inside the GUI
        /// 
        /// Parameters:
        /// {0}: Empty, not used at all
        /// {1}: Name of the element to replace
        /// {2}: A more descriptive help text (tooltip), or optional default value if {1} not is found or
        ///      Overriden by a next optional parameter
        /// {3}: Bool; use {2} as fallback, not as preferred
        /// Example of use:
        /// <TextBox ToolTip="{Binding Converter={StaticResource MultiTr}, ConverterParameter={}{0}${StringToBeReplaced}; Choose a string wisely"/>
        ///
        /// With StringToBeReplaced being the code of the text you wish to translate
        /// 
        /// See also <DRASATIX.WPF.Tools.Language.TextTranslationConverter>
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object text = values[1];
            object fallback = ((values.Length > 2) ? values[2] : "");
            // Defaults to translating when there is no fourth value. A non-bool in values[3]
            // throws InvalidCastException.
            bool fallbackFirst = ((values.Length > 3) ? (bool)values[3] : true);
            // A null values[4] throws here, because ToString is called before the empty check.
            string buildCode = ((values.Length > 4) && !string.IsNullOrEmpty(values[4].ToString()) ? 
                System.Environment.NewLine + "Code: " + values[4] : "");

            // The fallback is returned only when fallbackFirst is false; the translated text is
            // never compared against a missing translation. The build code is appended in both
            // cases.
            return (fallbackFirst ? LanguageMan.Instance.GetText(text.ToString()) : 
                                    (fallback != null ? fallback.ToString() : null)) + buildCode;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
