/*
 * Modal settings window that takes its size from the view model, centres itself in the screen work
 * area and returns the user's choice through DialogResult. Okay calls the view model's
 * HandleUnselected before accepting, and Cancel sets false without calling it. The caller reads
 * DialogResult after ShowDialog returns.
 */
using System.Windows;
using System.Windows.Controls;

namespace EldeTra.MVVM.Basic
{
    /// <summary>
    /// Interaction logic for VBasicInstrumentSettings.xaml
    /// </summary>
    public partial class VBasicInstrumentSettings : Window
    {
        private VMBasicInstrumentSettings _vm;

        public VBasicInstrumentSettings(VMBasicInstrumentSettings vm)
        {
            InitializeComponent();
            Height = vm.WindowHeight;
            Width = vm.WindowWidth;
            _vm = vm;
            DataContext = vm;
        }

        private void ButtonOkay_Click(object sender, RoutedEventArgs e)
        {
            // This runs before DialogResult is set, so it happens only on accept and before the
            // caller saves.
            _vm.HandleUnselected();
            DialogResult = true;
            CloseWindow();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            CloseWindow();
        }

        private void CloseWindow()
        {
            var disp = GetWindow(this);

            if (disp != null)
            {
                disp.Close();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Note that we need the work area to calculate the position.
            double height = SystemParameters.WorkArea.Height;
            double width = SystemParameters.WorkArea.Width;
            // For example, a work area 1040 high and a window 600 high give a Top of 220. Width is
            // handled the same way for Left.
            Top = (height - this.Height) / 2;
            Left = (width - this.Width) / 2;
        }
    }
}
