/*
 * Code-behind for a channel list view. It creates its own VMGraphChannelConfig as the DataContext,
 * and it sorts the ListView when a column header is clicked by editing the view's
 * SortDescriptions.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace EldeTra.MVVM.Graph
{
    /// <summary>
    /// Interaction logic for VGraphChannelConfig.xaml
    /// </summary>
    public partial class ChannelConfigView : UserControl
    {
        /// <summary>
        /// Created once in the constructor; XAML bindings reach it only through DataContext.
        /// </summary>
        VMGraphChannelConfig viewModel;

        public ChannelConfigView()
        {
            InitializeComponent();

            viewModel = new VMGraphChannelConfig();
            this.DataContext = viewModel;
        }

        /// <summary>
        /// A header takes part only if its Tag is set; the Tag text is used as the sort property
        /// name. The first click sorts ascending and each later click on the same header flips the
        /// direction. Sorts on other columns are kept behind the new one.
        /// </summary>
        private void listViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            //http://stackoverflow.com/questions/6448749/in-wpf-is-there-a-way-to-sort-a-listview-by-a-column-without-using-virtualize-f/11720761

            if (sender is ListView && e.OriginalSource is GridViewColumnHeader && (e.OriginalSource as GridViewColumnHeader).Tag != null)
            {
                ListView lv = sender as ListView;
                // Tag holds the sort property name, so headers without a Tag are not sortable.
                string sProp = (e.OriginalSource as GridViewColumnHeader).Tag.ToString();
                ListSortDirection sortDir = ListSortDirection.Ascending;
                // SortDescription is a struct and can't be null, so this placeholder name means
                // that no existing sort on sProp was found.
                SortDescription currSort = new SortDescription("dummy", ListSortDirection.Ascending);

                foreach (SortDescription sort in lv.Items.SortDescriptions)
                {
                    if (sort.PropertyName == sProp)
                    {
                        currSort = sort;
                        // Example: an existing Label Ascending becomes Label Descending, and
                        // Descending becomes Ascending.
                        sortDir = (sort.Direction == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending;
                        break;
                    }
                }
                if (currSort.PropertyName != "dummy")
                {
                    lv.Items.SortDescriptions.Remove(currSort);
                }

                SortDescription newSort = new SortDescription(sProp, sortDir);

                // Inserting at index 0 makes this the primary sort. Sorts added earlier for other
                // columns stay and act as tie-breakers.
                lv.Items.SortDescriptions.Insert(0, newSort);
            }
        }
    }
}
