/*
 * Event data that carries the list item chosen when a selection changes; the constructor sets it,
 * but the property stays writable afterwards.
 */
using System;
using DRASATIX.WPF.Tools.UserControls.ComboBoxWithFilter;

namespace DRASATIX.WPF.Tools.UserControls.ComboBoxWithFilter
{
	// https://learn.microsoft.com/en-us/dotnet/csharp/programming-guide/events/how-to-raise-and-consume-events

	public class SelectionChangedEventArgs : EventArgs
	{
        public IListItem SelectedItem { get; set; }
      
		public SelectionChangedEventArgs(IListItem selectedItem)
		{
			SelectedItem = selectedItem;
        }
    }
}
