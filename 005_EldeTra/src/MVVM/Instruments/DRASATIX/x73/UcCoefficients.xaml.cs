/*
 * WPF code-behind for the coefficient editor. Its three buttons call the read, test and save
 * delegates of the VmCoefficients model held in DataContext, such as the PT100 methods that
 * MX73Reader assigns.
 */
using System.Windows;
using System.Windows.Controls;

namespace EldeTra.MVVM.Instruments.DRASATIX.x73
{
    /// <summary>
    /// Interaction logic for UcCoefficients.xaml
    /// </summary>
    public partial class UcCoefficients : UserControl
    {
        public UcCoefficients()
        {
            InitializeComponent();
            this.DataContext = new VmCoefficients();
        }

        public UcCoefficients(VmCoefficients vm)
        {
            InitializeComponent();
            this.DataContext = vm;
        }

        /// <summary>
        /// Nothing happens when DataContext is not a VmCoefficients or the delegate is null; the
        /// Test and Save buttons below work the same way with SaveVolatile and SavePersistent.
        /// </summary>
        private void Button_ClickRead(object sender, RoutedEventArgs e)
        {
            if (DataContext != null && DataContext is VmCoefficients)
            {
                (DataContext as VmCoefficients).Model.ReadFromInstrument?.Invoke();
            }
        }

        private void Button_ClickTest(object sender, RoutedEventArgs e)
        {
            if (DataContext != null && DataContext is VmCoefficients)
            {
                (DataContext as VmCoefficients).Model.SaveVolatile?.Invoke();
            }
        }

        private void Button_ClickSave(object sender, RoutedEventArgs e)
        {
            if (DataContext != null && DataContext is VmCoefficients)
            {
                (DataContext as VmCoefficients).Model.SavePersistent?.Invoke();
            }
        }

    }
}
