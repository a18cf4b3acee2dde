/*
 * Picks a DataTemplate for each context-menu item by using the item's runtime type name as a key
 * into one shared resource dictionary. That dictionary is loaded once from a XAML file packaged in
 * the assembly. A null item, or a type with no matching entry, gets null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System;

namespace DRASATIX.WPF.Tools.Controls.ContextMenu
{
    public class ContextMenuItemContainerTemplateSelector : ItemContainerTemplateSelector
    {
        private static ResourceDictionary _dictionary;
        /// <summary>
        /// Runs once before first use, and every instance shares the dictionary it loads.
        /// </summary>
        static ContextMenuItemContainerTemplateSelector()
        {
            _dictionary = new ResourceDictionary();
            _dictionary.Source = new Uri("pack://application:,,,/DRASATIX.WPF.Tools;component/Controls/ContextMenu/ContextMenuResources.xaml");
        }
        #region ItemContainerTemplateSelector
        public override DataTemplate SelectTemplate(object item, ItemsControl parentItemsControl)
        {
            // This is the short type name without its namespace. A subclass does not fall back to
            // its base type's entry.
            var key = (item==null) ? null :item.GetType().Name;
            if (key!=null && _dictionary.Contains(key))
            {
                return (DataTemplate)_dictionary[key];
            }
            return null;
        }
        #endregion
    }
}
