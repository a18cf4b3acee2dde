/*
 * Shows an instrument's control view bound to its view model and opens a profiler window on
 * request. The button handler builds a VMProfiler from the view model's reader and profiler data.
 * It also passes SetupColumnsDictionary as a delegate, which fills two column collections for the
 * profiler grid: one for editing steps and one for a running profile. Each column binds to a field
 * of a step record by the index given in the private enum. Several columns depend on feature flags
 * read from Controller.Instance each time the method runs.
 */
using EldeTra.Core;
using EldeTra.MVVM.BronkhorstELFlow;
using EldeTra.MVVM.Profiler;
using EldeTra.MVVM.ProfilerNew;
using VMProfiler = EldeTra.MVVM.ProfilerNew.VMProfiler;
using VProfiler = EldeTra.MVVM.ProfilerNew.VProfiler;
using DRASATIX.WPF.Tools.Controls.DataGrid;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace EldeTra.MVVM.Instruments.BronkhorstELFlow
{
    /// <summary>
    /// Interaction logic for VBronkhorstELFlowControl.xaml
    /// </summary>
    public partial class VBronkhorstELFlowControl : UserControl
    {
        /// <summary>
        /// Index of each column's field in a profiler step record (ProfilerDataBase: Index, Start,
        /// the three durations, Status, StatusString, then the device's own fields).
        /// </summary>
        private enum RowsInbronkhorstProfiler
        {
            BronkhorstSetpointStart = 1,
            BronkhorstSetpointDuration = 2,
            BronkhorstSetpointMinutes = 3,
            BronkhorstSetpointSeconds = 4,
            BronkhorstSetpointStatus = 5,
            BronkhorstSetpointFlow = 7,
            BronkhorstSetpointReadOnlySample = 8
        }

        /// <summary>
        /// Kept beside DataContext so the click handler can reach Reader and PData with their
        /// static types instead of casting DataContext.
        /// </summary>
        private readonly VMBronkhorstELFlowControl _vm;

        public VBronkhorstELFlowControl(VMBronkhorstELFlowControl vm)
        {
            InitializeComponent();

            // Set after InitializeComponent so bindings declared in the XAML resolve against this
            // view model.
            DataContext = vm;

            _vm = vm;
        }

        private void ButtonProfiler_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            // The explicit cast throws InvalidCastException unless Reader is an
            // MBasicInstrumentReaderWithProfiler. SetupColumnsDictionary is passed as a method
            // group, not called here, so the profiler view model receives this control's layout
            // logic instead of ready-made columns.
            var profiler = new VProfiler(new VMProfiler((MVVM.Basic.MBasicInstrumentReaderWithProfiler)_vm.Reader, _vm.PData, SetupColumnsDictionary));
            // Each click constructs a fresh view model and window, so repeated clicks give
            // independent profiler windows.
            profiler.Show();
        }

        /// <summary>
        /// Both ColumnsInEditMode and ColumnsInRunningMode must already be keys, or the indexer
        /// throws KeyNotFoundException. Columns are appended, so their display order is the order
        /// of the Add calls, after any columns already in the collections.
        /// </summary>
        public void SetupColumnsDictionary(Dictionary<VMProfiler.DataGridColumnsE, ObservableCollection<DataGridColumn>> dictionary)
        {
            var collection = dictionary[VMProfiler.DataGridColumnsE.ColumnsInEditMode];

            // Edit mode has no Start or StatusString column. Example: with ShowMinutes on,
            // ShowSeconds off and EnableExampleCode off, this section yields DurationInHours (2),
            // DurationInMin (3) and Flow (7).
            collection
                .Add(ColumnCreator.CreateTextColumns((int)RowsInbronkhorstProfiler.BronkhorstSetpointDuration, PropertyKeysE.DurationInHours.ToString()));

            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
            {
                collection
                    .Add(ColumnCreator.CreateTextColumns((int)RowsInbronkhorstProfiler.BronkhorstSetpointMinutes, PropertyKeysE.DurationInMin.ToString()));
            }

            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
            {
                collection
                    .Add(ColumnCreator.CreateTextColumns((int)RowsInbronkhorstProfiler.BronkhorstSetpointSeconds, PropertyKeysE.DurationInSec.ToString()));
            }


            collection
                .Add(ColumnCreator.CreateTextColumns((int)RowsInbronkhorstProfiler.BronkhorstSetpointFlow, PropertyKeysE.Flow.ToString()));

            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                // Field 8 appears only when example code is enabled; it is marked read-only and
                // formatted through its own ReadOnlyTextConverter instance.
                collection
                    .Add(ColumnCreator.CreateTextColumns((int)RowsInbronkhorstProfiler.BronkhorstSetpointReadOnlySample, "AddReadOnlyText2", new ReadOnlyTextConverter(), isReadOnly: true));
            }
            #region ColumnsInRunningMode
            // Running mode starts with Start. With the same flags as the edit-mode example, it
            // yields Start (1), DurationInHours (2), DurationInMin (3), StatusString (6) and Flow
            // (7).
            collection = dictionary[VMProfiler.DataGridColumnsE.ColumnsInRunningMode];

            collection
                .Add(ColumnCreator.CreateTextColumns((int)RowsInbronkhorstProfiler.BronkhorstSetpointStart, PropertyKeysE.Start.ToString()));

            collection
                .Add(ColumnCreator.CreateTextColumns((int)RowsInbronkhorstProfiler.BronkhorstSetpointDuration, PropertyKeysE.DurationInHours.ToString()));

            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
            {
                collection
                    .Add(ColumnCreator.CreateTextColumns((int)RowsInbronkhorstProfiler.BronkhorstSetpointMinutes, PropertyKeysE.DurationInMin.ToString()));
            }

            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
            {
                collection
                    .Add(ColumnCreator.CreateTextColumns((int)RowsInbronkhorstProfiler.BronkhorstSetpointSeconds, PropertyKeysE.DurationInSec.ToString()));
            }

            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                // Status (5) gets a combobox over the StatusE values only under EnableExampleCode.
                // Otherwise the step state shows only as StatusString text.
                collection
                    .Add(ColumnCreator.CreateComboboxColumns((int)RowsInbronkhorstProfiler.BronkhorstSetpointStatus, PropertyKeysE.Status.ToString(), typeof(StatusE)));
            }

            // Index 6 is a literal; it is the field between Status (5) and Flow (7) that the enum
            // leaves out.
            collection
                .Add(ColumnCreator.CreateTextColumns(6, "StatusString"));

            collection
                .Add(ColumnCreator.CreateTextColumns((int)RowsInbronkhorstProfiler.BronkhorstSetpointFlow, PropertyKeysE.Flow.ToString()));

            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                collection
                    .Add(ColumnCreator.CreateTextColumns((int)RowsInbronkhorstProfiler.BronkhorstSetpointReadOnlySample, "AddReadOnlyText2", new ReadOnlyTextConverter(), isReadOnly: true));
            }
            #endregion

        }
    }
}
