using System.Windows.Controls;

namespace EldeTra.MVVM.G1P
{
    /// <summary>
    /// Control panel of the G1P: start/stop and sync of the set points, bound to VMG1PControl.
    /// </summary>
    public partial class VG1PControl : UserControl
    {
        public VG1PControl(VMG1PControl vm)
        {
            InitializeComponent();

            DataContext = vm;
        }
    }
}
