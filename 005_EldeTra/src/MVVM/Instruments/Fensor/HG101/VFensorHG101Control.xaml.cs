/*
 * Hosts an instrument view model as its data context and opens a profiler window when asked. The
 * button handler builds a new profiler view model from the view model's reader and PData. It also
 * hands over SetupColumnsDictionary as a callback, so the profiler decides when the grid columns
 * get built. SetupColumnsDictionary fills two column collections that the caller supplies, one for
 * edit mode and one for running mode. Which text and combo-box columns it adds depends on
 * Controller feature flags that it reads each time it runs.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using System.Windows;
using System.Windows.Controls;
using EldeTra.Core;

using EldeTra.MVVM.ProfilerNew;
using EldeTra.MVVM.Profiler;
using EldeTra.MVVM.FensorHG101;
using DRASATIX.WPF.Tools.Controls.DataGrid;
using static EldeTra.MVVM.ProfilerNew.VMProfiler;

namespace EldeTra.MVVM.Instruments.Fensor.HG101
{
    /// <summary>
    /// Interaction logic for VFensorHG101Control.xaml
    /// </summary>
    public partial class VFensorHG101Control : UserControl
    {
        /// <summary>
        /// Holds the same instance as the DataContext, kept typed so the click handler can reach
        /// the reader and PData without a cast.
        /// </summary>
        readonly VMFensorHG101Control _vm;

        public VFensorHG101Control(VMFensorHG101Control vm)
        {
            InitializeComponent();
            // Set after InitializeComponent so that bindings declared in the XAML resolve against
            // the supplied view model.
            this.DataContext = vm;
            _vm = vm;
        }

        private void ButtonProfiler_Click(object sender, RoutedEventArgs e)
        {
            // Each click creates a separate window, and Show does not block, so several profiler
            // windows can be open over the same reader and PData at once.
            var profilerGui = new VProfiler(new VMProfiler(
                _vm.FensorHG101reader, _vm.PData, SetupColumnsDictionary));
            profilerGui.Show();
        }

        public void SetupColumnsDictionary(Dictionary<DataGridColumnsE, ObservableCollection<DataGridColumn>> dictionary)
        {
            // The indexer throws KeyNotFoundException if the dictionary lacks this key, so the
            // caller must supply both mode keys before the call.
            var itemsEdit = dictionary[DataGridColumnsE.ColumnsInEditMode];
            itemsEdit.Add(
                ColumnCreator.CreateTextColumns(2, PropertyKeysE.DurationInHours.ToString(), null, null, false, -1, Visibility.Visible));

            // The flags are read on every call, so a change affects only the columns built after
            // it.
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
                ColumnCreator.CreateTextColumns(7, PropertyKeysE.Humidity.ToString(), null, null, false, -1, Visibility.Visible));

            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
                itemsEdit.Add(
                    ColumnCreator.CreateTextColumns(9, "AddReadOnlyText2", new ReadOnlyTextConverter(), null, true, -1, Visibility.Visible));

            // Running mode adds Start and StatusString columns that edit mode lacks. Columns
            // appear in the order they are added, and each property keeps the same first argument
            // in both lists, e.g. 2 for DurationInHours.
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

            running.Add(
                ColumnCreator.CreateTextColumns(6, "StatusString", null, null, false, -1, Visibility.Visible));

            running.Add(
                ColumnCreator.CreateTextColumns(7, PropertyKeysE.Humidity.ToString(), null, null, false, -1, Visibility.Visible));

            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
                running.Add(
                    ColumnCreator.CreateTextColumns(9, "AddReadOnlyText2", new ReadOnlyTextConverter(), null, true, -1, Visibility.Visible));
        }
    }
}
