/*
 * Lists four orderings for properties: none, alphabetical, categorized, or categorized then
 * alphabetical.
 */
namespace System.Windows.Controls {
    public enum PropertySort {
        NoSort,
        Alphabetical,
        Categorized,
        CategorizedAlphabetical
    }
}
