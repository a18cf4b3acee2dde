/*
 * Code-behind for the file-selector view; the parameterless constructor builds its own view model
 * around a new model.
 */
namespace DRASATIX.WPF.Tools.Controls.FileSelector
{
    public partial class VFileSelector
    {
        public VFileSelector()
        {
            InitializeComponent();
            DataContext = new VMFileSeletor(new MFileSelector());
        }

        public VFileSelector(VMFileSeletor viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
