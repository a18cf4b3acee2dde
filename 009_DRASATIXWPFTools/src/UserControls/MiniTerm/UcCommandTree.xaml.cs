/*
 * Code-behind for a command tree control. A constructor or a later Initialize call wraps the given
 * MMiniTerm in a VmCommandTree, and pressing Return in the search box runs that view model's
 * SearchCommand.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DRASATIX.WPF.Tools.UserControls.MiniTerm
{
    /// <summary>
    /// Interaction logic for UcCommandTree.xaml
    /// </summary>
    public partial class UcCommandTree : UserControl
    {
        private VmCommandTree _familyTree;

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(object), typeof(UcCommandTree),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ItemsSourcePropertyChanged));

        private static void ItemsSourcePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The property is registered as object, but this getter uses as string, so any non-string
        /// value reads back as null.
        /// </summary>
        public string ItemsSource
        {
            get { return GetValue(ItemsSourceProperty) as string; }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public UcCommandTree()
        {
            Initialize(null);
        }

        public UcCommandTree(MMiniTerm commands)
        {
            Initialize(commands);
        }

        /// <summary>
        /// InitializeComponent runs on every call, but the view model is only created for a
        /// non-null command set. After the parameterless constructor, Return in the search box does
        /// nothing until Initialize is called with data.
        /// </summary>
        public void Initialize(MMiniTerm commands)
        {
            InitializeComponent();

            if (commands == null) return;
            _familyTree = new VmCommandTree(commands);
        }

        private void searchTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (_familyTree == null) return;

            if (e.Key == Key.Return)
            {
                _familyTree.SearchCommand.Execute(null);
            }
        }

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }
    }
}
