/*
 * Code-behind for a WPF panel that binds to a view model and opens a profiler window from a
 * button. The click handler builds a profiler view model from the instrument's reader, the panel's
 * profile data and SetupColumnsDictionary, which is passed as a callback. That callback fills the
 * edit-mode and running-mode column sets. Which columns appear depends on feature-set flags, read
 * each time the callback runs.
 */
using System.Windows;
using System.Windows.Controls;
using EldeTra.Core;
using EldeTra.MVVM.Profiler;
using EldeTra.MVVM.ProfilerNew;
using VMProfiler = EldeTra.MVVM.ProfilerNew.VMProfiler;
using VProfiler = EldeTra.MVVM.ProfilerNew.VProfiler;
using DRASATIX.WPF.Tools.Controls.DataGrid;

namespace EldeTra.MVVM.LNISwissGasSonimix {
    public partial class VLNISwissGasSonimixAddContentControlPanel {
        /// <summary>
        /// Kept so the click handler can reach the instrument's reader and the profile data after
        /// construction.
        /// </summary>
        private readonly VmLNISwissGasSonimixAddContentControlPanel _vm;

        public VLNISwissGasSonimixAddContentControlPanel(VmLNISwissGasSonimixAddContentControlPanel vm) {
            InitializeComponent();

            // Bindings declared in XAML resolve against this view model once it is the data
            // context.
            DataContext = vm;
            _vm = vm;
        }


        /// <summary>
        /// Each click builds a new profiler window and view model. Show returns at once, so several
        /// profiler windows can be open side by side.
        /// </summary>
        private void ButtonProfiler_Click(object sender, RoutedEventArgs e) {
            VProfiler myProfiler = new VProfiler(
                new VMProfiler(
                    _vm.VmLNISwissGasSonimixInstrument.LNISwissGasSonimixReader,
                    _vm.PData,
                    SetupColumnsDictionary
                )
            );
            myProfiler.Show();
        }

        /// <summary>
        /// Reads both collections with the dictionary indexer, so both keys must already be
        /// present, or a KeyNotFoundException is thrown. Columns are appended in call order. For
        /// example, with ShowMinutes and ShowSeconds off and example code off, the edit set gets
        /// DurationInHours then Temperature, and the running set gets Start, DurationInHours,
        /// StatusString, Temperature.
        /// </summary>
        public void SetupColumnsDictionary(
            System.Collections.Generic.Dictionary<VMProfiler.DataGridColumnsE,
                System.Collections.ObjectModel.ObservableCollection<System.Windows.Controls.DataGridColumn>>
                dictionary
        ) {
            System.Collections.ObjectModel.ObservableCollection<System.Windows.Controls.DataGridColumn> columns =
                dictionary[VMProfiler.DataGridColumnsE.ColumnsInEditMode];

            columns.Add(ColumnCreator.CreateTextColumns(2,
                PropertyKeysE.DurationInHours.ToString()));
            // Flags are read from the controller's feature set on every call, so a changed setting
            // affects the next profiler window opened.
            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes) {
                columns.Add(ColumnCreator.CreateTextColumns(3,
                    PropertyKeysE.DurationInMin.ToString()));
            }

            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds) {
                columns.Add(ColumnCreator.CreateTextColumns(4,
                    PropertyKeysE.DurationInSec.ToString()));
            }

            columns.Add(ColumnCreator.CreateTextColumns(7,
                PropertyKeysE.Temperature.ToString()));
            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode) {
                columns.Add(ColumnCreator.CreateTextColumns(9, "AddReadOnlyText2",
                    new ReadOnlyTextConverter(), null, true));
            }


            // The same local is reused for the running-mode set, which adds the Start column ahead
            // of the durations.
            columns = dictionary[VMProfiler.DataGridColumnsE.ColumnsInRunningMode];
            columns.Add(ColumnCreator.CreateTextColumns(
                1,
                PropertyKeysE.Start.ToString()));

            columns.Add(ColumnCreator.CreateTextColumns(2,
                PropertyKeysE.DurationInHours.ToString()));
            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes) {
                columns.Add(ColumnCreator.CreateTextColumns(3,
                    PropertyKeysE.DurationInMin.ToString()));
            }

            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds) {
                columns.Add(ColumnCreator.CreateTextColumns(4,
                    PropertyKeysE.DurationInSec.ToString()));
            }


            // The Status combo column, built from the StatusE enum, exists only with example code
            // enabled. The StatusString text column below is added in every case.
            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode) {
                columns.Add(
                    ColumnCreator.CreateComboboxColumns
                    (5,
                        PropertyKeysE.Status.ToString(),
                        typeof(StatusE)));
            }

            columns.Add(ColumnCreator.CreateTextColumns(6,
                "StatusString"));


            columns.Add(ColumnCreator.CreateTextColumns(7,
                PropertyKeysE.Temperature.ToString()));
            // Same read-only example column as in the edit set, with its own converter instance.
            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode) {
                columns.Add(ColumnCreator.CreateTextColumns(9, "AddReadOnlyText2",
                    new ReadOnlyTextConverter(), null, true));
            }
        }
    }
}
