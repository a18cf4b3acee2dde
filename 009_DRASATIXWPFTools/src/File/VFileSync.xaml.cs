/*
 * Window that hosts the file sync user control and hands it the view model.
 */
using System.Windows;

namespace DRASATIX.WPF.Tools.File
{
    /// <summary>
    /// Interaktionslogik für VFileSync.xaml
    /// </summary>
    public partial class VFileSync : Window
    {
        VFileSync()
        {
            InitializeComponent();
         }

        public VFileSync(VMFileSync viewModel)
        {
            InitializeComponent();
            // The control, not the window, builds columns and sets the data context.
            UserControlFileSync.Initialize(viewModel);
        }
    }
}
