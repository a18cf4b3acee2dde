using System.Windows;

namespace EldeTra.MVVM.Connections
{
    /// <summary>
    /// Window around the connections panel.
    /// </summary>
    public partial class VConnections : Window
    {
        public VConnections()
        {
            InitializeComponent();
        }
    }
}
