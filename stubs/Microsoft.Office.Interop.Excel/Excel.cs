// Stand-in for the Excel automation interop types (Microsoft.Office.Interop.Excel), which no
// package serves. Excel is a host program that cannot be started here: creating Application throws
// the COMException "class not registered", so the DPM373 export takes its own catch and writes
// nothing. The interfaces only describe the members that export calls; nothing implements them.
// The tree's embedded copy of _Worksheet (005_EldeTra/src/Microsoft) cannot serve the export: its
// Range indexer cannot be reached as worksheet.Range[...] from C# source, so this stand-in declares
// _Worksheet too.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Platform of a text file opened as a workbook.
    /// </summary>
    public enum XlPlatform
    {
        xlWindows
    }

    /// <summary>
    /// Vertical alignment in a cell.
    /// </summary>
    public enum XlVAlign
    {
        xlVAlignCenter
    }

    /// <summary>
    /// Kind of cells SpecialCells selects.
    /// </summary>
    public enum XlCellType
    {
        xlCellTypeLastCell
    }

    /// <summary>
    /// File format of SaveAs.
    /// </summary>
    public enum XlFileFormat
    {
        xlOpenXMLWorkbook
    }

    /// <summary>
    /// Access mode of SaveAs.
    /// </summary>
    public enum XlSaveAsAccessMode
    {
        xlNoChange
    }

    /// <summary>
    /// A running Excel.
    /// </summary>
    public interface _Application
    {
        /// <summary>
        /// Excel's window shown.
        /// </summary>
        bool Visible { get; set; }

        /// <summary>
        /// Prompts and alerts shown.
        /// </summary>
        bool DisplayAlerts { get; set; }

        /// <summary>
        /// Excel stays open when the program lets it go.
        /// </summary>
        bool UserControl { get; set; }

        /// <summary>
        /// The open workbooks.
        /// </summary>
        Workbooks Workbooks { get; }
    }

    /// <summary>
    /// Starts Excel; throws, since Excel is not installed here.
    /// </summary>
    public class Application : _Application
    {
        /// <summary>
        /// Starts Excel; throws the COMException "class not registered".
        /// </summary>
        public Application()
        {
            throw new COMException("Excel is not installed: the Excel application class is not registered.", unchecked((int)0x80040154));
        }

        /// <inheritdoc/>
        public bool Visible { get; set; }

        /// <inheritdoc/>
        public bool DisplayAlerts { get; set; }

        /// <inheritdoc/>
        public bool UserControl { get; set; }

        /// <inheritdoc/>
        public Workbooks Workbooks { get; }
    }

    /// <summary>
    /// The open workbooks.
    /// </summary>
    public interface Workbooks
    {
        /// <summary>
        /// A new workbook, from the template named (empty for a blank one).
        /// </summary>
        _Workbook Add(object template);

        /// <summary>
        /// Opens the workbook file.
        /// </summary>
        _Workbook Open(string filename, object updateLinks, object readOnly, object format, object password,
                       object writeResPassword, object ignoreReadOnlyRecommended, object origin, object delimiter,
                       object editable, object notify, object converter, object addToMru, object local, object corruptLoad);
    }

    /// <summary>
    /// A workbook.
    /// </summary>
    public interface _Workbook
    {
        /// <summary>
        /// The active sheet (a _Worksheet for a worksheet).
        /// </summary>
        object ActiveSheet { get; }

        /// <summary>
        /// Saves the workbook under the file name.
        /// </summary>
        void SaveAs(object filename, object fileFormat, object password, object writeResPassword, object readOnlyRecommended,
                    object createBackup, XlSaveAsAccessMode accessMode, object conflictResolution, object addToMru,
                    object textCodepage, object textVisualLayout, object local);

        /// <summary>
        /// Closes the workbook.
        /// </summary>
        void Close(object saveChanges, object filename, object routeWorkbook);
    }

    /// <summary>
    /// A worksheet.
    /// </summary>
    public interface _Worksheet
    {
        /// <summary>
        /// All cells, addressed as Cells[row, column].
        /// </summary>
        Range Cells { get; }

        /// <summary>
        /// Ranges by their corner cells: Range["A1", "D1"].
        /// </summary>
        Ranges Range { get; }
    }

    /// <summary>
    /// Ranges of a worksheet by their corner cells.
    /// </summary>
    public interface Ranges
    {
        /// <summary>
        /// The range from cell1 to cell2 (e.g. "A1", "D1").
        /// </summary>
        Range this[object cell1, object cell2] { get; }
    }

    /// <summary>
    /// A range of cells.
    /// </summary>
    public interface Range
    {
        /// <summary>
        /// Value of the cell at row and column inside the range.
        /// </summary>
        object this[object rowIndex, object columnIndex] { get; set; }

        /// <summary>
        /// Font of the range.
        /// </summary>
        Font Font { get; }

        /// <summary>
        /// Vertical alignment of the range.
        /// </summary>
        XlVAlign VerticalAlignment { get; set; }

        /// <summary>
        /// Values of the range, a 2-D array for several cells.
        /// </summary>
        object Value2 { get; set; }

        /// <summary>
        /// Whole columns of the range.
        /// </summary>
        Range EntireColumn { get; }

        /// <summary>
        /// Fits the columns' width to their contents.
        /// </summary>
        void AutoFit();

        /// <summary>
        /// The cells of the kind inside the range.
        /// </summary>
        Range SpecialCells(XlCellType type, object value);

        /// <summary>
        /// Row number of the range's first cell.
        /// </summary>
        int Row { get; }
    }

    /// <summary>
    /// Font of a range.
    /// </summary>
    public interface Font
    {
        /// <summary>
        /// Bold text.
        /// </summary>
        bool Bold { get; set; }
    }
}
