/*
 * Hosts the chamber view model as its data context and opens a profiler window on demand. Each
 * profiler button click builds a new profiler view model from the chamber's reader and profiler
 * data. It also hands over SetupColumnsDictionary, which fills separate column lists for edit mode
 * and running mode according to the feature flags.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using DRASATIX.WPF.Tools.Controls.DataGrid;
using EldeTra.MVVM.ProfilerNew;
using EldeTra.MVVM.Profiler;
using EldeTra.Core;

namespace EldeTra.MVVM.KambicTempChamber
{
    /// <summary>
    /// Interaction logic for VKambicTempChamberControl.xaml
    /// </summary>
    public partial class VKambicTempChamberControl : UserControl
    {
        private readonly VMKambicTempChamberControl _vm;

        public VKambicTempChamberControl(VMKambicTempChamberControl vm)
        {
            this.InitializeComponent();
            // Set the view model as the view's data context
            DataContext = vm;
            // Kept as a typed field so the click handler can reach the reader and PData without
            // casting DataContext.
            _vm = vm;
        }


        /// <summary>
        /// Opens the profiler
        /// </summary>
        private void ButtonProfiler_Click(object sender, RoutedEventArgs e)
        {
            // Open profiler
            ProfilerNew.VProfiler vProfiler = new ProfilerNew.VProfiler(new ProfilerNew.VMProfiler(_vm.KambicTempChamberreader, _vm.PData, SetupColumnsDictionary));
            // Every click builds a fresh profiler view model and window, passing
            // SetupColumnsDictionary as a delegate so the profiler decides when the column lists
            // are filled.
            vProfiler.Show();
        }

        /// <summary>
        /// Setups the columns dictionary.
        /// </summary>
        /// <param name="dictionary">The dictionary.</param>
        public void SetupColumnsDictionary(Dictionary<ProfilerNew.VMProfiler.DataGridColumnsE, ObservableCollection<DataGridColumn>> dictionary)
        {
            // ColumnsInEditMode
            ObservableCollection<DataGridColumn> TempDataGridColumns = dictionary[ProfilerNew.VMProfiler.DataGridColumnsE.ColumnsInEditMode];
            // The dictionary indexer throws KeyNotFoundException unless the profiler has already
            // put a ColumnsInEditMode list in it. The leading integers rise with each added column
            // (2, 3, 4, 7, 8), and a disabled flag skips its number instead of renumbering the
            // rest.
            TempDataGridColumns.Add(ColumnCreator.CreateTextColumns(2, PropertyKeysE.DurationInHours.ToString()));
            // The flags are read from Controller.Instance at the moment the profiler calls this
            // method, so later flag changes do not alter columns already built.
            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
            {
                TempDataGridColumns.Add(ColumnCreator.CreateTextColumns(3, PropertyKeysE.DurationInMin.ToString()));
            }
            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
            {
                TempDataGridColumns.Add(ColumnCreator.CreateTextColumns(4, PropertyKeysE.DurationInSec.ToString()));
            }
            TempDataGridColumns.Add(ColumnCreator.CreateTextColumns(7, PropertyKeysE.Temperature.ToString()));
            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                // Only with the example-code flag: a text column built with a
                // ReadOnlyTextConverter and extra arguments, unlike the plain text columns above.
                TempDataGridColumns.Add(ColumnCreator.CreateTextColumns(8, "AddReadOnlyText2", new ReadOnlyTextConverter(), null, true));
            }
            // ColumnsInRunningMode
            TempDataGridColumns = dictionary[ProfilerNew.VMProfiler.DataGridColumnsE.ColumnsInRunningMode];
            // Running mode adds a Start column (1) and status columns (5, 6) that edit mode does
            // not have, but otherwise mirrors the edit-mode flag checks.
            TempDataGridColumns.Add(ColumnCreator.CreateTextColumns(1, PropertyKeysE.Start.ToString()));
            TempDataGridColumns.Add(ColumnCreator.CreateTextColumns(2, PropertyKeysE.DurationInHours.ToString()));
            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
            {
                TempDataGridColumns.Add(ColumnCreator.CreateTextColumns(3, PropertyKeysE.DurationInMin.ToString()));
            }
            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
            {
                TempDataGridColumns.Add(ColumnCreator.CreateTextColumns(4, PropertyKeysE.DurationInSec.ToString()));
            }
            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                // The combobox takes its values from Profiler.StatusE, not from the chamber view
                // model's own StatusE enum.
                TempDataGridColumns.Add(ColumnCreator.CreateComboboxColumns(5, PropertyKeysE.Status.ToString(), typeof(Profiler.StatusE)));
            }
            // The StatusString column is added unconditionally, so running mode always shows a
            // status even without the example-code combobox.
            TempDataGridColumns.Add(ColumnCreator.CreateTextColumns(6, "StatusString"));
            TempDataGridColumns.Add(ColumnCreator.CreateTextColumns(7, PropertyKeysE.Temperature.ToString()));
            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                TempDataGridColumns.Add(ColumnCreator.CreateTextColumns(8, "AddReadOnlyText2", new ReadOnlyTextConverter(), null, true));
            }
        }
    }
}
