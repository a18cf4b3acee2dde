/*
 * Shows a climate-chamber control view bound to its view model and opens a profiler window on
 * request. The click handler passes the view model's CTSC65100reader and profiler data to a new
 * VMProfiler, along with SetupColumnsDictionary as a delegate. That method lays out the grid
 * columns for editing steps and for a running profile. Each column is bound by index into a step
 * record, which here carries temperature at 7, RH at 8 and a sample field at 9. Optional columns
 * depend on feature flags read from Controller.Instance when the method runs.
 */
using EldeTra.Core;
using EldeTra.MVVM.BrooksGF80;
using EldeTra.MVVM.CTSC65100;
using EldeTra.MVVM.Profiler;
using EldeTra.MVVM.ProfilerNew;
using VMProfiler = EldeTra.MVVM.ProfilerNew.VMProfiler;
using VProfiler = EldeTra.MVVM.ProfilerNew.VProfiler;
using DRASATIX.WPF.Tools.Controls.DataGrid;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace EldeTra.MVVM.Instruments.CTSC65100
{
    /// <summary>
    /// Interaktionslogik für VCTSC65100Control.xaml
    /// </summary>
    public partial class VCTSC65100Control : UserControl
    {
        /// <summary>
        /// Index of each column's field in a profiler step record (ProfilerDataBase: Index, Start,
        /// the three durations, Status, StatusString, then the device's own fields).
        /// </summary>
        private enum RowsInCtsProfiler
        {
            CTSSetpointStart = 1,
            CTSSetpointDuration = 2,
            CTSSetpointMinutes = 3,
            CTSSetpointSeconds = 4,
            CTSSetpointStatus = 5,
            CTSSetpointTemperature = 7,
            CTSSetpointReadOnlySample = 9
        }

        /// <summary>
        /// Stored with its concrete type so the click handler can reach CTSC65100reader and PData
        /// without casting DataContext.
        /// </summary>
        private readonly VMCTSC65100Control _vm;

        public VCTSC65100Control(VMCTSC65100Control vm)
        {
            // Runs before DataContext is set so the XAML-declared bindings exist to pick up the
            // view model.
            InitializeComponent();

            DataContext = vm;

            _vm = vm;
        }

        private void ButtonProfiler_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Unlike a generic Reader property, CTSC65100reader is used here. The cast throws
            // InvalidCastException unless it is an MBasicInstrumentReaderWithProfiler.
            var profiler = new VProfiler(new VMProfiler((MVVM.Basic.MBasicInstrumentReaderWithProfiler)_vm.CTSC65100reader, _vm.PData, SetupColumnsDictionary));
            // Each click builds and shows a separate profiler window with its own view model.
            profiler.Show();
        }
        /// <summary>
        /// Both the edit-mode and running-mode keys must already be in the dictionary, or the
        /// indexer throws KeyNotFoundException. Columns are appended in call order after any
        /// already present.
        /// </summary>
        public void SetupColumnsDictionary(Dictionary<VMProfiler.DataGridColumnsE, ObservableCollection<DataGridColumn>> dictionary)
        {
            var collection = dictionary[VMProfiler.DataGridColumnsE.ColumnsInEditMode];

            // Example: with ShowMinutes on, ShowSeconds on and EnableExampleCode off, edit mode
            // gets DurationInHours (2), DurationInMin (3), DurationInSec (4), Temperature (7) and
            // RH (8).
            collection
                .Add(ColumnCreator.CreateTextColumns((int)RowsInCtsProfiler.CTSSetpointDuration, PropertyKeysE.DurationInHours.ToString()));

            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
            {
                collection
                    .Add(ColumnCreator.CreateTextColumns((int)RowsInCtsProfiler.CTSSetpointMinutes, PropertyKeysE.DurationInMin.ToString()));
            }

            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
            {
                collection
                    .Add(ColumnCreator.CreateTextColumns((int)RowsInCtsProfiler.CTSSetpointSeconds, PropertyKeysE.DurationInSec.ToString()));
            }


            collection
                .Add(ColumnCreator.CreateTextColumns((int)RowsInCtsProfiler.CTSSetpointTemperature, PropertyKeysE.Temperature.ToString()));

            // RH is bound by the literal index 8, the field after Temperature (7) that the enum
            // does not name.
            collection
                .Add(ColumnCreator.CreateTextColumns(8, PropertyKeysE.RH.ToString()));

            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                // The read-only sample sits at 9 here, one past RH, and appears only when example
                // code is enabled. It is formatted by its own ReadOnlyTextConverter instance.
                collection
                    .Add(ColumnCreator.CreateTextColumns((int)RowsInCtsProfiler.CTSSetpointReadOnlySample, "AddReadOnlyText2", new ReadOnlyTextConverter(), isReadOnly: true));
            }
            #region ColumnsInRunningMode
            // With the same flags as the edit-mode example, running mode gets Start (1), the three
            // durations (2 to 4), StatusString (6), Temperature (7) and RH (8).
            collection = dictionary[VMProfiler.DataGridColumnsE.ColumnsInRunningMode];

            collection
                .Add(ColumnCreator.CreateTextColumns((int)RowsInCtsProfiler.CTSSetpointStart, PropertyKeysE.Start.ToString()));

            collection
                .Add(ColumnCreator.CreateTextColumns((int)RowsInCtsProfiler.CTSSetpointDuration, PropertyKeysE.DurationInHours.ToString()));

            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
            {
                collection
                    .Add(ColumnCreator.CreateTextColumns((int)RowsInCtsProfiler.CTSSetpointMinutes, PropertyKeysE.DurationInMin.ToString()));
            }

            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
            {
                collection
                    .Add(ColumnCreator.CreateTextColumns((int)RowsInCtsProfiler.CTSSetpointSeconds, PropertyKeysE.DurationInSec.ToString()));
            }

            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                // Status (5) becomes a combobox over StatusE only under EnableExampleCode.
                // Otherwise the state shows only through StatusString.
                collection
                    .Add(ColumnCreator.CreateComboboxColumns((int)RowsInCtsProfiler.CTSSetpointStatus, PropertyKeysE.Status.ToString(), typeof(StatusE)));
            }

            // Index 6 is the literal StatusString field between Status (5) and Temperature (7).
            // Unlike the Status combobox, it is added in every case.
            collection
                .Add(ColumnCreator.CreateTextColumns(6, "StatusString"));

            collection
                .Add(ColumnCreator.CreateTextColumns((int)RowsInCtsProfiler.CTSSetpointTemperature, PropertyKeysE.Temperature.ToString()));

            collection
                .Add(ColumnCreator.CreateTextColumns(8, PropertyKeysE.RH.ToString()));

            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                collection
                    .Add(ColumnCreator.CreateTextColumns((int)RowsInCtsProfiler.CTSSetpointReadOnlySample, "AddReadOnlyText2", new ReadOnlyTextConverter(), isReadOnly: true));
            }
            #endregion
        }
    }
}
