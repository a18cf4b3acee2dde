/*
 * Hosts an instrument view model as its data context and opens a profiler window from a button.
 * The profiler view model receives the reader, PData and this control's SetupColumnsDictionary as
 * a callback, so the profiler chooses when the grid columns are built. The method fills the
 * edit-mode and running-mode column collections that the caller supplies, with Temperature as the
 * measured column. Feature flags on Controller, read at call time, decide whether the minutes,
 * seconds and debug example columns appear. The aliases pin VMProfiler and VProfiler to the
 * ProfilerNew namespace, because another imported namespace is also in scope.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using System.Windows;
using System.Windows.Controls;
using EldeTra.Core;

using EldeTra.MVVM.ProfilerNew;
using EldeTra.MVVM.Profiler;
using EldeTra.MVVM.Fluke7011;
using DRASATIX.WPF.Tools.Controls.DataGrid;
using static EldeTra.MVVM.ProfilerNew.VMProfiler;
using VMProfiler = EldeTra.MVVM.ProfilerNew.VMProfiler;
using VProfiler = EldeTra.MVVM.ProfilerNew.VProfiler;

namespace EldeTra.MVVM.Instruments.Fluke7011
{
    /// <summary>
    /// Interaction logic for VFluke7011Control.xaml
    /// </summary>
    public partial class VFluke7011Control : UserControl
    {
        /// <summary>
        /// Holds the same instance as the DataContext, kept typed so the click handler can reach
        /// the reader and PData without a cast.
        /// </summary>
        readonly VMFluke7011Control _vm;

        public VFluke7011Control(VMFluke7011Control vm)
        {
            InitializeComponent();
            // Assigned after InitializeComponent so that the XAML bindings resolve against this
            // view model.
            this.DataContext = vm;
            _vm = vm;
        }

        private void ButtonProfiler_Click(object sender, RoutedEventArgs e)
        {
            // Each click opens a new, non-blocking window, so several profilers can run over the
            // same reader and PData at once.
            var profilerGui = new VProfiler(new VMProfiler(_vm.Fluke7011reader, _vm.PData, SetupColumnsDictionary));
            profilerGui.Show();
        }

        public void SetupColumnsDictionary(Dictionary<DataGridColumnsE, ObservableCollection<DataGridColumn>> dictionary)
        {
            // The indexer throws KeyNotFoundException if this key is missing, so the caller must
            // create both mode collections first.
            var itemsEdit = dictionary[DataGridColumnsE.ColumnsInEditMode];
            itemsEdit.Add(
                ColumnCreator.CreateTextColumns(2, PropertyKeysE.DurationInHours.ToString(), null, null, false, -1, Visibility.Visible));

            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
            {
                itemsEdit.Add(
                    ColumnCreator.CreateTextColumns(3, PropertyKeysE.DurationInMin.ToString(), null, null, false, -1, Visibility.Visible));
            }

            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
            {
                itemsEdit.Add(
                    ColumnCreator.CreateTextColumns(4, PropertyKeysE.DurationInSec.ToString(), null, null, false, -1, Visibility.Visible));
            }

            itemsEdit.Add(
                ColumnCreator.CreateTextColumns(7, PropertyKeysE.Temperature.ToString(), null, null, false, -1, Visibility.Visible));

            // This column passes a converter and true, whereas every other text column here passes
            // null and false.
            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
                itemsEdit.Add(
                    ColumnCreator.CreateTextColumns(9, "AddReadOnlyText2", new ReadOnlyTextConverter(), null, true, -1, Visibility.Visible));

            // Running mode adds Start and StatusString columns that edit mode lacks. Each property
            // keeps the same first argument in both lists, e.g. 7 for Temperature, and columns
            // appear in the order they are added.
            var running = dictionary[DataGridColumnsE.ColumnsInRunningMode];
            running.Add(
                ColumnCreator.CreateTextColumns(1, PropertyKeysE.Start.ToString(), null, null, false, -1, Visibility.Visible));

            running.Add(
                ColumnCreator.CreateTextColumns(2, PropertyKeysE.DurationInHours.ToString(), null, null, false, -1, Visibility.Visible));
            
            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
            {
                running.Add(
                    ColumnCreator.CreateTextColumns(3, PropertyKeysE.DurationInMin.ToString(), null, null, false, -1, Visibility.Visible));
            }

            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
            {
                running.Add(
                    ColumnCreator.CreateTextColumns(4, PropertyKeysE.DurationInSec.ToString(), null, null, false, -1, Visibility.Visible));
            }

            //EXAMPLE
            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
                running.Add(
                    ColumnCreator.CreateComboboxColumns(5, PropertyKeysE.Status.ToString(), typeof(StatusE), null, false, -1, Visibility.Visible));

            // Named by a literal string, unlike the neighbouring columns, which take PropertyKeysE
            // values.
            running.Add(
                ColumnCreator.CreateTextColumns(6, "StatusString", null, null, false, -1, Visibility.Visible));

            running.Add(
                ColumnCreator.CreateTextColumns(7, PropertyKeysE.Temperature.ToString(), null, null, false, -1, Visibility.Visible));

            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
                running.Add(
                    ColumnCreator.CreateTextColumns(9, "AddReadOnlyText2", new ReadOnlyTextConverter(), null, true, -1, Visibility.Visible));
        }
    }
}
