/*
 * Loads the settings view's XAML markup and, when given a VMBasicInstrumentSettings, binds the
 * view to it.
 */
using EldeTra.MVVM.Basic;
using System.Windows.Controls;

namespace EldeTra.MVVM.Instruments.Basic
{
    /// <summary>
    /// Interaction logic for VUCBasicInstrumentSettings.xaml
    /// </summary>
    public partial class VUCBasicInstrumentSettings : UserControl
    {
        /// <summary>
        /// Without a view model, DataContext is inherited from the parent element.
        /// </summary>
        public VUCBasicInstrumentSettings()
        {
            InitializeComponent();
        }

        public VUCBasicInstrumentSettings(VMBasicInstrumentSettings vm)
        {
            InitializeComponent();
            this.DataContext = vm;
        }
    }
}
