// Stand-in for Syncfusion's WPF data grid (Syncfusion.UI.Xaml.Grid): SfDataGrid is a plain WPF
// DataGrid with its columns given by the caller; GridTextColumn is a text column bound to the
// property named by MappingName.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.UI.Xaml.Grid")]

namespace Syncfusion.UI.Xaml.Grid
{
    /// <summary>
    /// A data grid whose columns are added by code.
    /// </summary>
    public class SfDataGrid : DataGrid
    {
        public SfDataGrid()
        {
            AutoGenerateColumns = false;
            IsReadOnly = true;
        }
    }

    /// <summary>
    /// A read-only text column.
    /// </summary>
    public class GridTextColumn : DataGridTextColumn
    {
        private string _mappingName;
        private TextAlignment _textAlignment;

        public string HeaderText
        {
            get { return Header as string; }
            set { Header = value; }
        }

        /// <summary>
        /// Name of the row object's property shown in this column.
        /// </summary>
        public string MappingName
        {
            get { return _mappingName; }
            set
            {
                _mappingName = value;
                Binding = new Binding(value);
            }
        }

        public TextAlignment TextAlignment
        {
            get { return _textAlignment; }
            set
            {
                _textAlignment = value;
                Style style = new Style(typeof(TextBlock));
                style.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, value));
                ElementStyle = style;
            }
        }
    }
}
