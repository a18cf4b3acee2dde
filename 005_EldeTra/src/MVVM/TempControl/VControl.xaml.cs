using System.Windows.Controls;

namespace EldeTra.MVVM.TempControl
{
    /// <summary>
    /// Interaction logic for VControl.xaml
    /// </summary>
    public partial class VControl : UserControl
    {
        /// <summary>
        /// Only InitializeComponent runs here, so the Fill text block exists but nothing fills it.
        /// </summary>
        public VControl()
        {
            InitializeComponent();
        }
    }
}
