/*
 * Exposes a TreeView's selection as a bindable SelectedItem property that works in both
 * directions. The tree's SelectedItemChanged event copies each newly selected item into
 * SelectedItem. Setting SelectedItem from outside marks the value as selected when it is a
 * TreeViewItem. The event handler is hooked in OnAttached and removed in OnDetaching.
 */
using System.Windows;
using System.Windows.Controls;

namespace DRASATIX.WPF.Tools.UserControls.MiniTerm
{
    using System.Windows.Interactivity;
    using System.Windows;
    using System.Windows.Controls;

    public class BindableSelectedItemBehavior : Behavior<TreeView>
    {
        #region SelectedItem Property

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(BindableSelectedItemBehavior), new UIPropertyMetadata(null, OnSelectedItemChanged));

        /// <summary>
        /// Only a TreeViewItem container can be selected from here. A data object bound to
        /// SelectedItem leaves the tree unchanged, and a data-bound tree reports data objects
        /// through its own event.
        /// </summary>
        static void OnSelectedItemChanged(DependencyObject sender,
          DependencyPropertyChangedEventArgs e)
        {
            TreeViewItem item = e.NewValue as TreeViewItem;
            if (item != null)
                item.SetValue(TreeViewItem.IsSelectedProperty, true);
        }
        #endregion //SelectedItem Property

        #region Attach / Detach

        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.SelectedItemChanged += OnTreeViewSelectedItemChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            if (this.AssociatedObject != null)
                this.AssociatedObject.SelectedItemChanged -= OnTreeViewSelectedItemChanged;
        }

        #endregion //Attach / Detach

        #region Helpers

        void OnTreeViewSelectedItemChanged(object sender,
          RoutedPropertyChangedEventArgs<object> e)
        {
            this.SelectedItem = e.NewValue;
        }

        #endregion //Helpers
    }
}
