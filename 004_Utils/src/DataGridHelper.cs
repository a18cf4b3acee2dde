/*
 * Copies the scroll position of a scrolled control onto one or more DataGrids by reading each
 * grid's non-public InternalScrollHost through reflection and moving that ScrollViewer. The
 * single-grid overload wraps its target in an array.
 */
using System;
using System.Windows.Controls;
using System.Reflection;

namespace Utils
{
  public class DataGridHelper
  {
    public static void DataGridSyncScrollbars(object sender,
                                              ScrollChangedEventArgs e,
                                              DataGrid[] targets,
                                              bool hSync, bool vSync)
    {
      // Events with no change in either direction are skipped.
      if (e.HorizontalChange != 0 || e.VerticalChange != 0)
      {
        ScrollViewer scroll = null;
        Type type = sender.GetType();
        foreach (DataGrid dg in targets)
        {
          // The property is looked up on the sender's type but read from each target grid.
          scroll = type.InvokeMember("InternalScrollHost",
                                     BindingFlags.NonPublic |
                                       BindingFlags.Instance |
                                       BindingFlags.GetProperty,
                                     null, dg, null) as ScrollViewer;

          // hSync and vSync act independently; both false moves nothing.
          if (hSync)
            scroll.ScrollToHorizontalOffset(e.HorizontalOffset);
          if (vSync)
            scroll.ScrollToVerticalOffset(e.VerticalOffset);
        }
      }
    }
    public static void DataGridSyncScrollbars(object sender,
                                              ScrollChangedEventArgs e,
                                              DataGrid target,
                                              bool hSync, bool vSync)
    {
      DataGridSyncScrollbars(sender, e, new DataGrid[] { target }, hSync, vSync);
    }
  }
}
