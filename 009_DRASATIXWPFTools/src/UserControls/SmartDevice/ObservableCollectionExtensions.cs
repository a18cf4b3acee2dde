/*
 * Adds a RemoveAll to ObservableCollection that removes matching items in place, with each removal
 * raising its own change notification.
 */
using System;
using System.Collections.ObjectModel;

namespace DRASATIX.WPF.Tools.UserControls.SmartDevice
{
    public static class ObservableCollectionExtensions
    {
        public static void RemoveAll<T>(this ObservableCollection<T> collection, Func<T, bool> condition)
        {
            // Walks from the end so that each removal never shifts the indices still to be
            // checked.
            for (int i = collection.Count - 1; i >= 0; i--)
            {
                if (condition(collection[i]))
                    collection.RemoveAt(i); // remove the item at the current index
            }
        }
    }
}
