using System;
using System.Windows.Data;

namespace DRASATIX.WPF.Tools.Language
{
    public class TextTranslationConverter : IValueConverter
    {
        /// <summary>
        /// Converter to support translations of strings inside the GUI
        /// 
        /// Example of use:
        /// <button Content="{Binding Converter={StaticResource Tr}, ConverterParameter=StringToBeReplaced}" ... />
        /// 
        /// With StringToBeReplaced being the code of the text you wish to translate
        /// 
        /// See also <DRASATIX.WPF.Tools.Language.MultiTextTranslationConverter>
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The ConverterParameter is the text code and the bound value is ignored. A missing
            // parameter throws on ToString.
            return LanguageMan.Instance.GetText(parameter.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
