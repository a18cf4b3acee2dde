/*
 * Describes a labelled list item that reports whether it meets given criteria.
 */
namespace DRASATIX.WPF.Tools.UserControls.ComboBoxWithFilter
{
    public interface IListItem
    {
        string Label { get;  }

        bool IsComplied(ICriteria criteria);
    }
}
