using System.Windows;
using System.Windows.Media;

namespace DRASATIX.WPF.Tools.Controls
{
    public class VisualTree
    {
        /// <summary>
        /// Walks up and returns the nearest ancestor of type T, never child itself. Returns null
        /// when none exists.
        /// </summary>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            //get parent item
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            //we've reached the end of the tree
            if (parentObject == null) return null;

            //check if the parent matches the type we're looking for
            T parent = parentObject as T;
            if (parent != null)
                return parent;
            
            return FindParent<T>(parentObject);
        }
    }
}
