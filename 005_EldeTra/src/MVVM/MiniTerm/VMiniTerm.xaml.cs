/*
 * A WPF user control whose constructor builds its XAML content first, then binds to the given view
 * model and also keeps that model in a field.
 */
using EldeTra.MVVM.Basic;
using System.Windows;
using System.Windows.Controls;

namespace EldeTra.MVVM.MiniTerm
{
    /// <summary>
    /// Interaction logic for MiniTerm.xaml
    /// </summary>
    public partial class VMiniTerm : UserControl
    {
		VMMiniTerm _vm;

        public VMiniTerm(VMMiniTerm vm)
        {
            InitializeComponent();
            this.DataContext = vm;
			this._vm = vm;
        }
	}
}
