using System.Windows;
using System.Windows.Controls;
using EldeTra.Core;

namespace EldeTra.MVVM.Connections
{
    /// <summary>
    /// Interaction logic for VUcConnections.xaml
    /// </summary>
    public partial class VUcConnections : UserControl
    {
        public VUcConnections()
        {
            InitializeComponent();
            // Each list's first synchronization clears the sample rows that true loads, so the
            // panel shows the controller's lists.
            DataContext = new VMConnections(true);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Closing goes through the controller's shared view model, not through this control's
            // DataContext.
            Controller.Instance.Dataview.VmConnectionsObj.HideDialog();
        }
    }
}
