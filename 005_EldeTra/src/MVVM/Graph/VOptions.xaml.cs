/*
 * Code-behind for the graph options panel, bound to a new VMGraphOptions. Reset reloads the stored
 * settings and rebuilds the view model. Cancel resets and closes the hosting window, and Okay
 * saves the settings, rescales and closes.
 */
using System.Windows;
using System.Windows.Controls;
using EldeTra.MVVM.Settings;
using EldeTra.Properties;

namespace EldeTra.MVVM.Graph
{
    public partial class OptionsView : UserControl
    {
        public OptionsView()
        {
            InitializeComponent();
            this.DataContext = new VMGraphOptions();
        }

        public void Initialize()
        {
        }

        #region Private 

        private void CloseWindow()
        {
            // close window
            Window window = Window.GetWindow(this);
            // GetWindow gives null when the control isn't hosted in a window, and then nothing is
            // closed.
            if (window != null)
            {
                window.Close();
            }
        }

        private void Reset()
        {
            // The settings are reloaded before the view model is rebuilt, which drops edits that
            // weren't saved.
            MGeckoSettings.Instance.Deserialize();
            this.DataContext = new VMGraphOptions();
            (this.DataContext as VMGraphOptions).Rescale();
        }
        private void ButtonReset_Click(object sender, RoutedEventArgs e)
        {
            Reset();
        }
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Reset();
            CloseWindow();
        }

        private void ButtonOkay_Click(object sender, RoutedEventArgs e)
        {
            VMGraphOptions vm = this.DataContext as VMGraphOptions;
            // Saved before the rescale and close; the rescale runs only if the data context is a
            // VMGraphOptions.
            MGeckoSettings.Instance.Serialize();
            if (vm != null)
            {
                vm.Rescale();    
            }
            CloseWindow();
        }
        #endregion Private
    }
}
