/*
 * Turns a converter parameter that names a feature flag into a WPF Visibility by reading that flag
 * from the controller singleton's feature set each time it converts. The bound value is ignored,
 * and the conversion works in one direction only.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;
using EldeTra.Core;

namespace EldeTra.MVVM.MainWindow
{
    public class FeatureSettingsToVisibilityConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool bVis = false;

            // A parameter that is not a string, or a name not listed below, leaves bVis false.
            if (parameter is string)
            {
                if (parameter.ToString().CompareTo("EnableAPITester") == 0)
                {
                    bVis = Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAPITester;
                }
                else if (parameter.ToString().CompareTo("EnableScripting") == 0)
                {
                    bVis = Controller.Instance.FeatureSet.CommonSettings.Feature.EnableScripting;
                }
                else if (parameter.ToString().CompareTo("EnablePelnedex") == 0)
                {
                    bVis = Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnablePelnedex;
                }
                else if (parameter.ToString().CompareTo("SelectUnit") == 0)
                {
                    bVis = Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.SelectUnit;
                }
            }

            // A disabled flag yields Hidden rather than Collapsed, so the element keeps its layout
            // space.
            return bVis ? Visibility.Visible : Visibility.Hidden;
            
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
