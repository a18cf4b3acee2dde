using System.Windows.Controls;

namespace EldeTra.MVVM.G1P
{
    /// <summary>
    /// Control panel of the G1P: start/stop and sync of the set points, bound to VMG1PControlNew.
    /// </summary>
    public partial class VG1PControlNew : UserControl
    {
        public VG1PControlNew(VMG1PControlNew vm)
        {
            InitializeComponent();

            DataContext = vm;
        }
    }
}
