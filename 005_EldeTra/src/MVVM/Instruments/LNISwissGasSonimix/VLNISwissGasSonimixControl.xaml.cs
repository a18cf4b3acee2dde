/*
 * Code-behind for a gas-mixer instrument panel. The constructor binds the view to its view model.
 * The profiler button opens a new profiler window fed with the view model's reader and PData.
 * SetupColumnsDictionary is passed to that window as a callback and fills two column sets: one for
 * editing a profile and one for watching it run. Which optional columns appear depends on
 * feature-set flags read from Controller.Instance each time the callback runs.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using EldeTra.MVVM.LNISwissGasSonimix;
using DRASATIX.WPF.Tools.Controls.DataGrid;
using EldeTra.MVVM.Profiler;
using EldeTra.Core;
using EldeTra.MVVM.ProfilerNew;
using VMProfiler = EldeTra.MVVM.ProfilerNew.VMProfiler;
using VProfiler = EldeTra.MVVM.ProfilerNew.VProfiler;
using static EldeTra.MVVM.ProfilerNew.VMProfiler;

namespace EldeTra.MVVM.Instruments.LNISwissGasSonimix
{
    /// <summary>
    /// Interaktionslogik für VLNISwissGasSonimixControl.xaml
    /// </summary>
    public partial class VLNISwissGasSonimixControl : UserControl
    {
        /// <summary>
        /// Source of the reader and profile data handed to each profiler window.
        /// </summary>
        private readonly VMLNISwissGasSonimixControl _vm;

        public VLNISwissGasSonimixControl(VMLNISwissGasSonimixControl vm)
        {
            InitializeComponent();
            DataContext = vm;
            _vm = vm;
        }
        /// <summary>
        /// Each click builds a separate profiler view model and window, and Show opens it
        /// modelessly, so several profilers can be open at once.
        /// </summary>
        private void ButtonProfiler_Click(object sender, RoutedEventArgs e)
        {
            VProfiler p = new VProfiler(new VMProfiler(
                _vm.LNISwissGasSonimixreader,
                _vm.PData,
                SetupColumnsDictionary));
            p.Show();
        }

        /// <summary>
        /// Both the edit-mode and running-mode keys must be present, or the dictionary indexer
        /// throws KeyNotFoundException. Columns are appended in ascending recordIndex order.
        /// Optional columns are simply left out, so the indices have gaps instead of being
        /// renumbered.
        /// </summary>
        public void SetupColumnsDictionary(Dictionary<DataGridColumnsE, ObservableCollection<DataGridColumn>> dictionary)
        {
            ObservableCollection<DataGridColumn> columnsInEditMode = dictionary[DataGridColumnsE.ColumnsInEditMode];
            // Edit mode always shows hours and MixValue at index 7, and shows minutes and seconds
            // only when enabled. With example code on, a read-only column at 9 follows. For
            // example, with minutes on and seconds off, the indices are 2, 3 and 7.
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
            columnsInEditMode.Add(ColumnCreator.CreateTextColumns(
                recordIndex: 7,
                columnKey: PropertyKeysE.MixValue.ToString()));
            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                columnsInEditMode.Add(ColumnCreator.CreateTextColumns(
                    recordIndex: 9,
                    columnKey: "AddReadOnlyText2",
                    converter: new ReadOnlyTextConverter(),
                    isReadOnly: true));
            }

            ObservableCollection<DataGridColumn> columnsInRunningMode = dictionary[DataGridColumnsE.ColumnsInRunningMode];
            // Running mode adds Start at 1 and StatusString at 6, which are always shown. The
            // Status combobox at 5 appears only when example code is enabled.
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
                columnKey: PropertyKeysE.MixValue.ToString()));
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
