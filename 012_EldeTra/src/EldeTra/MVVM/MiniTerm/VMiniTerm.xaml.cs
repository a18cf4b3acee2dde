/*
 * Holds a VMMiniTerm both as DataContext and in its own _vm field.
 */
using System.Windows;
using System.Windows.Controls;

namespace EldeTra.MVVM.MiniTerm
{
    public partial class VMiniTerm : UserControl
    {
        private VMMiniTerm _vm;
        public VMiniTerm(VMMiniTerm vm)
        {
            InitializeComponent();
            this.DataContext = vm;
            _vm = vm;
        }
    }
}
