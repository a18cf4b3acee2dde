/*
 * Opens a profiler window for the instrument's reader and profile data, and supplies the data grid
 * columns that window shows. The click handler builds a VMProfiler from the view model's reader
 * and PData, passing SetupColumnsDictionary as a delegate, then shows the VProfiler without
 * blocking. SetupColumnsDictionary fills an edit-mode list and a running-mode list, each shaped by
 * feature-set flags read from the controller.
 */
using System.Windows;
using System.Windows.Controls;
using EldeTra.MVVM.Profiler;
using EldeTra.MVVM.ProfilerNew;
using VMProfiler = EldeTra.MVVM.ProfilerNew.VMProfiler;
using VProfiler = EldeTra.MVVM.ProfilerNew.VProfiler;
using DRASATIX.WPF.Tools.Controls.DataGrid;
using StatusE = EldeTra.MVVM.Profiler.StatusE;

namespace EldeTra.MVVM.Fluke7011
{
    public partial class VFluke7011AddContentControlPanel : UserControl
    {
        /// <summary>
        /// Kept alongside DataContext so the click handler can reach the instrument and profile
        /// data without a cast.
        /// </summary>
        private readonly VmFluke7011AddContentControlPanel _vm;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="vm"></param>
        public VFluke7011AddContentControlPanel(VmFluke7011AddContentControlPanel vm)
        {
            InitializeComponent();
            DataContext = vm;
            _vm = vm;
        }

        /// <summary>
        /// Each click creates a new view model and window, so several profiler windows can be open
        /// at once.
        /// </summary>
        private void ButtonProfiler_Click(object sender, RoutedEventArgs e)
        {
            // The view model must have been built with an instrument, because its reader is read
            // here without a null check.
            VmFluke7011Instrument vmFluke7011Instrument = _vm.VmFluke7011Instrument;
            VMProfiler vm = new VMProfiler(vmFluke7011Instrument.Fluke7011Reader,
                _vm.PData,
                SetupColumnsDictionary);
            VProfiler w = new VProfiler(vm);
            w.Show();
        }

        public void SetupColumnsDictionary(
            System.Collections.Generic.Dictionary<
                VMProfiler.DataGridColumnsE, 
                System.Collections.ObjectModel.ObservableCollection<System.Windows.Controls.DataGridColumn>> dictionary)
        {
            // Both keys must already be in the dictionary, since the indexer throws if one is
            // missing; columns are appended to the existing lists, not replaced.
            System.Collections.ObjectModel.ObservableCollection<System.Windows.Controls.DataGridColumn> columns =
                dictionary[VMProfiler.DataGridColumnsE.ColumnsInEditMode];

            // A property gets the same first argument in both lists, for example 2 for hours and 7
            // for temperature.
            columns.Add(ColumnCreator.CreateTextColumns(2, PropertyKeysE.DurationInHours.ToString()));
            if (Core.Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
            {
                columns.Add(ColumnCreator.CreateTextColumns(3, PropertyKeysE.DurationInMin.ToString()));
            }

            if (Core.Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
            {
                columns.Add(ColumnCreator.CreateTextColumns(4, PropertyKeysE.DurationInSec.ToString()));
            }

            columns.Add(ColumnCreator.CreateTextColumns(7, PropertyKeysE.Temperature.ToString()));

            if (Core.Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                columns.Add(ColumnCreator.CreateTextColumns(9, "AddReadOnlyText2",
                    new ReadOnlyTextConverter(),
                    null, true));
            }

            // With every flag off the running list gets four columns (Start, hours, StatusString,
            // temperature) and with all on it gets eight, while the edit list gets two or five.
            columns = dictionary[VMProfiler.DataGridColumnsE.ColumnsInRunningMode];

            columns.Add(ColumnCreator.CreateTextColumns(1, PropertyKeysE.Start.ToString()));
            columns.Add(ColumnCreator.CreateTextColumns(2, PropertyKeysE.DurationInHours.ToString()));
            if (Core.Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
            {
                columns.Add(ColumnCreator.CreateTextColumns(3, PropertyKeysE.DurationInMin.ToString()));
            }

            if (Core.Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
            {
                columns.Add(ColumnCreator.CreateTextColumns(4, PropertyKeysE.DurationInSec.ToString()));
            }

            if (Core.Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                // Status as a combo box over StatusE is added only under the example-code flag,
                // whereas its text form below is always added.
                columns.Add(ColumnCreator.CreateComboboxColumns(5, PropertyKeysE.Status.ToString(), typeof(StatusE)));
            }
            columns.Add(ColumnCreator.CreateTextColumns(6, "StatusString"));
            columns.Add(ColumnCreator.CreateTextColumns(7, PropertyKeysE.Temperature.ToString()));

            if (Core.Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                columns.Add(ColumnCreator.CreateTextColumns(9, "AddReadOnlyText2",
                    new ReadOnlyTextConverter(),
                    null, true));
            }
        }
    }
}
