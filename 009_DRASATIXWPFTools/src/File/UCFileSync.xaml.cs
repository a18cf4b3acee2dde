/*
 * Fills the Syncfusion grid with one text column per entry of the view model's column list, then
 * sets that view model as data context.
 */
using Syncfusion.UI.Xaml.Grid;
using System.Windows.Controls;

namespace DRASATIX.WPF.Tools.File
{
    /// <summary>
    /// Interaktionslogik für UCFileSync.xaml
    /// </summary>
    public partial class UCFileSync : UserControl
    {
        public UCFileSync()
        {
            InitializeComponent();            
        }

        public UCFileSync(VMFileSync viewModel)
        {
            InitializeComponent();
            Initialize(viewModel);
        }

        /// <summary>
        /// The parameterless constructor skips this, so the grid stays empty until it is called;
        /// each call appends columns without clearing earlier ones.
        /// </summary>
        public void Initialize(VMFileSync viewModel)
        {
            foreach (var c in viewModel.ColumnPropertiesToShow)
            {
                var col = new GridTextColumn() { HeaderText = c.Label, MappingName = c.PropertyName, TextAlignment = c.TextAlignment };
                syncgrid.Columns.Add(col);
            }
            DataContext = viewModel;
        }
    }
}
