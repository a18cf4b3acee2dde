/*
 * Code-behind for a flow-controller panel. It binds to its view model and opens profiler windows
 * fed with that model's reader and PData. SetupColumnsDictionary is handed to each profiler as a
 * callback and fills the edit-mode and running-mode column sets, with Flow and Pressure as the
 * set-point columns. The optional duration, status and example columns depend on
 * Controller.Instance feature flags, which are read each time the callback runs.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using EldeTra.MVVM.MBWFPC;
using DRASATIX.WPF.Tools.Controls.DataGrid;
using EldeTra.MVVM.Profiler;
using EldeTra.Core;
using EldeTra.MVVM.ProfilerNew;
using static EldeTra.MVVM.ProfilerNew.VMProfiler;

namespace EldeTra.MVVM.Instruments.MBWFPC
{
    /// <summary>
    /// Interaktionslogik für VMBWFPCControl.xaml
    /// </summary>
    public partial class VMBWFPCControl : UserControl
    {
        /// <summary>
        /// Holds the view model whose reader and profile data go to every profiler this control
        /// opens.
        /// </summary>
        readonly VMMBWFPCControl _vm;

        public VMBWFPCControl(VMMBWFPCControl vm)
        {
            InitializeComponent();
            DataContext = vm;
            _vm = vm;
        }
        /// <summary>
        /// A new VMProfiler and window are created on each click, and Show opens the window
        /// modelessly, so more than one profiler can be open at a time.
        /// </summary>
        private void ButtonProfiler_Click(object sender, RoutedEventArgs e)
        {
            VProfiler p = new VProfiler(new VMProfiler(
                _vm.MBWFPCreader,
                _vm.PData,
                SetupColumnsDictionary));
            p.Show();
        }

        /// <summary>
        /// Both dictionary keys must exist, or the indexer throws KeyNotFoundException. Each column
        /// has a fixed recordIndex, so skipped optional columns leave gaps instead of shifting
        /// later ones. For example, with minutes and seconds off, the edit-mode indices are 2, 7
        /// and 8.
        /// </summary>
        public void SetupColumnsDictionary(Dictionary<DataGridColumnsE, ObservableCollection<DataGridColumn>> dictionary)
        {
            ObservableCollection<DataGridColumn> columnsInEditMode = dictionary[DataGridColumnsE.ColumnsInEditMode];
            columnsInEditMode.Add(ColumnCreator.CreateTextColumns(
                recordIndex: 2,
                columnKey: PropertyKeysE.DurationInHours.ToString()));
            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
            {
                columnsInEditMode.Add(ColumnCreator.CreateTextColumns(
                    recordIndex: 3,
                    columnKey: PropertyKeysE.DurationInMin.ToString()));
            }
            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
            {
                columnsInEditMode.Add(ColumnCreator.CreateTextColumns(
                    recordIndex: 4,
                    columnKey: PropertyKeysE.DurationInSec.ToString()));
            }
            // Flow at index 7 and Pressure at index 8 are always editable and come after the
            // optional duration columns.
            columnsInEditMode.Add(ColumnCreator.CreateTextColumns(
                recordIndex: 7,
                columnKey: PropertyKeysE.Flow.ToString()));
            columnsInEditMode.Add(ColumnCreator.CreateTextColumns(
                recordIndex: 8,
                columnKey: PropertyKeysE.Pressure.ToString()));
            // The read-only example column at index 9 uses ReadOnlyTextConverter. It appears in
            // both modes, but only when example code is enabled.
            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                columnsInEditMode.Add(ColumnCreator.CreateTextColumns(
                    recordIndex: 9,
                    columnKey: "AddReadOnlyText2",
                    converter: new ReadOnlyTextConverter(),
                    isReadOnly: true));
            }

            ObservableCollection<DataGridColumn> columnsInRunningMode = dictionary[DataGridColumnsE.ColumnsInRunningMode];
            // In running mode, Start at 1 comes before the durations, and StatusString at 6 is
            // always shown. The Status combobox at 5 appears only with example code enabled. With
            // every flag on, the indices run from 1 through 9 without gaps.
            columnsInRunningMode.Add(ColumnCreator.CreateTextColumns(
                recordIndex: 1,
                columnKey: PropertyKeysE.Start.ToString()));
            columnsInRunningMode.Add(ColumnCreator.CreateTextColumns(
                recordIndex: 2,
                columnKey: PropertyKeysE.DurationInHours.ToString()));
            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
            {
                columnsInRunningMode.Add(ColumnCreator.CreateTextColumns(
                    recordIndex: 3,
                    columnKey: PropertyKeysE.DurationInMin.ToString()));
            }
            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
            {
                columnsInRunningMode.Add(ColumnCreator.CreateTextColumns(
                    recordIndex: 4,
                    columnKey: PropertyKeysE.DurationInSec.ToString()));
            }
            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                columnsInRunningMode.Add(ColumnCreator.CreateComboboxColumns(
                    recordIndex: 5,
                    columnKey: PropertyKeysE.Status.ToString(),
                    enumType: typeof(StatusE)
                ));
            }
            columnsInRunningMode.Add(ColumnCreator.CreateTextColumns(
                recordIndex: 6,
                columnKey: "StatusString"));
            columnsInRunningMode.Add(ColumnCreator.CreateTextColumns(
                recordIndex: 7,
                columnKey: PropertyKeysE.Flow.ToString()));
            columnsInRunningMode.Add(ColumnCreator.CreateTextColumns(
                recordIndex: 8,
                columnKey: PropertyKeysE.Pressure.ToString()));
            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                columnsInRunningMode.Add(ColumnCreator.CreateTextColumns(
                    recordIndex: 9,
                    columnKey: "AddReadOnlyText2",
                    converter: new ReadOnlyTextConverter(),
                    isReadOnly: true));
            }
        }
    }
}
