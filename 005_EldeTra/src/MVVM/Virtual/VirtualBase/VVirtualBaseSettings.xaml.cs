/*
 * A modal settings window bound to the view model; Okay and Cancel set DialogResult to true or
 * false and close the window, and the caller refreshes only on true.
 */
using System.Windows;
using System.Windows.Controls;

namespace EldeTra.MVVM.Virtual.VirtualBase
{
    /// <summary>
    /// Interaction logic for VVirtualBaseSettings.xaml
    /// </summary>
    public partial class VVirtualBaseSettings : Window
    {
        public VVirtualBaseSettings(VMVirtualBaseSettings vm)
        {
            InitializeComponent();
            DataContext = vm;
        }

        private void ButtonOkay_Click(object sender, RoutedEventArgs e)
        {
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
            // When given a Window instance, GetWindow returns that window itself.
            Window win = Window.GetWindow(this);
            if (win != null)
            {
                win.Close();
            }
        }
    }
}
