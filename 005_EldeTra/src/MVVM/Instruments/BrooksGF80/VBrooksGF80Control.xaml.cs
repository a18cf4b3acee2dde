/*
 * Shows a mass-flow instrument's control view bound to its view model and opens a profiler window
 * when its button is clicked. The click handler hands the view model's reader and profiler data to
 * a new VMProfiler, together with SetupColumnsDictionary as a delegate. That method describes the
 * grid columns for step editing and for a running profile. It binds each column to a step-record
 * field by the index from the private enum. Optional columns follow the profiler and development
 * flags on Controller.Instance.
 */
using EldeTra.Core;
using EldeTra.MVVM.BrooksGF80;
using EldeTra.MVVM.Profiler;
using EldeTra.MVVM.ProfilerNew;
using VMProfiler = EldeTra.MVVM.ProfilerNew.VMProfiler;
using VProfiler = EldeTra.MVVM.ProfilerNew.VProfiler;
using DRASATIX.WPF.Tools.Controls.DataGrid;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace EldeTra.MVVM.Instruments.BrooksGF80
{
    /// <summary>
    /// Interaktionslogik für VBrooksGF80Control.xaml
    /// </summary>
    public partial class VBrooksGF80Control : UserControl
    {
        /// <summary>
        /// Index of each column's field in a profiler step record (ProfilerDataBase: Index, Start,
        /// the three durations, Status, StatusString, then the device's own fields).
        /// </summary>
        private enum RowsInBrooksGF80Profiler
        {
            BrooksSetpointStart = 1,
            BrooksSetpointDuration = 2,
            BrooksSetpointMinutes = 3,
            BrooksSetpointSeconds = 4,
            BrooksSetpointStatus = 5,
            BrooksSetpointFlow = 7,
            BrooksSetpointReadOnlySample = 8
        }

        /// <summary>
        /// Holds the view model with its static type so the click handler can read Reader and PData
        /// directly.
        /// </summary>
        private readonly VMBrooksGF80Control _vm;

        public VBrooksGF80Control(VMBrooksGF80Control vm)
        {
            // InitializeComponent runs first so the XAML bindings exist before DataContext gives
            // them a source.
            InitializeComponent();

            DataContext = vm;

            _vm = vm;
        }
        private void ButtonProfiler_Click(object sender, System.Windows.RoutedEventArgs e)
        {
           
           // The cast throws InvalidCastException if Reader is not an
           // MBasicInstrumentReaderWithProfiler. The method group passes the column layout as
           // logic for the profiler view model rather than as finished columns.
           var profiler = new VProfiler(new VMProfiler((MVVM.Basic.MBasicInstrumentReaderWithProfiler)_vm.Reader, _vm.PData, SetupColumnsDictionary));
            // A new VProfiler and VMProfiler are built on every click, so no window or profiler
            // state is reused between clicks.
            profiler.Show();
        }

        /// <summary>
        /// The dictionary must contain both the edit-mode and running-mode keys, or the indexer
        /// throws KeyNotFoundException. Columns are appended, so the order of the Add calls is the
        /// order shown. Flags are read on each call.
        /// </summary>
        public void SetupColumnsDictionary(Dictionary<VMProfiler.DataGridColumnsE, ObservableCollection<DataGridColumn>> dictionary)
        {
            var collection = dictionary[VMProfiler.DataGridColumnsE.ColumnsInEditMode];

            // Example: with ShowMinutes off, ShowSeconds on and EnableExampleCode on, edit mode
            // gets DurationInHours (2), DurationInSec (4), Flow (7) and the read-only sample (8).
            collection
                .Add(ColumnCreator.CreateTextColumns((int)RowsInBrooksGF80Profiler.BrooksSetpointDuration, PropertyKeysE.DurationInHours.ToString()));

            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
            {
                collection
                    .Add(ColumnCreator.CreateTextColumns((int)RowsInBrooksGF80Profiler.BrooksSetpointMinutes, PropertyKeysE.DurationInMin.ToString()));
            }

            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
            {
                collection
                    .Add(ColumnCreator.CreateTextColumns((int)RowsInBrooksGF80Profiler.BrooksSetpointSeconds, PropertyKeysE.DurationInSec.ToString()));
            }


            collection
                .Add(ColumnCreator.CreateTextColumns((int)RowsInBrooksGF80Profiler.BrooksSetpointFlow, PropertyKeysE.Flow.ToString()));

            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                // The sample column is read-only and uses its own ReadOnlyTextConverter instance;
                // it exists only while example code is enabled.
                collection
                    .Add(ColumnCreator.CreateTextColumns((int)RowsInBrooksGF80Profiler.BrooksSetpointReadOnlySample, "AddReadOnlyText2", new ReadOnlyTextConverter(), isReadOnly: true));
            }
            #region ColumnsInRunningMode
            // Same flags as the edit-mode example: running mode gets Start (1), DurationInHours
            // (2), DurationInSec (4), the Status combobox (5), StatusString (6), Flow (7) and the
            // sample (8).
            collection = dictionary[VMProfiler.DataGridColumnsE.ColumnsInRunningMode];

            collection
                .Add(ColumnCreator.CreateTextColumns((int)RowsInBrooksGF80Profiler.BrooksSetpointStart, PropertyKeysE.Start.ToString()));

            collection
                .Add(ColumnCreator.CreateTextColumns((int)RowsInBrooksGF80Profiler.BrooksSetpointDuration, PropertyKeysE.DurationInHours.ToString()));

            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
            {
                collection
                    .Add(ColumnCreator.CreateTextColumns((int)RowsInBrooksGF80Profiler.BrooksSetpointMinutes, PropertyKeysE.DurationInMin.ToString()));
            }

            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
            {
                collection
                    .Add(ColumnCreator.CreateTextColumns((int)RowsInBrooksGF80Profiler.BrooksSetpointSeconds, PropertyKeysE.DurationInSec.ToString()));
            }

            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                // The Status field is edited through a combobox of StatusE values, only when
                // example code is enabled.
                collection
                    .Add(ColumnCreator.CreateComboboxColumns((int)RowsInBrooksGF80Profiler.BrooksSetpointStatus, PropertyKeysE.Status.ToString(), typeof(StatusE)));
            }

            // The literal 6 addresses the field the enum skips between Status (5) and Flow (7); it
            // is added in every case, so the state always shows as text.
            collection
                .Add(ColumnCreator.CreateTextColumns(6, "StatusString"));

            collection
                .Add(ColumnCreator.CreateTextColumns((int)RowsInBrooksGF80Profiler.BrooksSetpointFlow, PropertyKeysE.Flow.ToString()));

            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                collection
                    .Add(ColumnCreator.CreateTextColumns((int)RowsInBrooksGF80Profiler.BrooksSetpointReadOnlySample, "AddReadOnlyText2", new ReadOnlyTextConverter(), isReadOnly: true));
            }
            #endregion

        }
    }
}
