/*
 * Window showing the about information, owned by the given window and bound to a fresh VMAbout.
 */
namespace EldeTra.MVVM.About
{
    // Interaktionslogik für VAbout.xaml
    public partial class VAbout : System.Windows.Window
    {
        public VAbout(System.Windows.Window owner)
        {
            InitializeComponent();
            this.Owner = owner;
            this.DataContext = new VMAbout();
        }
    }
}
