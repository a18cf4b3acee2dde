/*
 * Code-behind of the control view: binds the view model as DataContext and keeps it for the
 * profiler button. Each click opens a new profiler window for the view model's reader and profiler
 * data. SetupColumnsDictionary is handed to VMProfiler as a callback and fills the edit-mode and
 * running-mode grid column sets; feature settings decide whether the minute and second columns
 * appear.
 */
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.ProfilerNew;
using DRASATIX.WPF.Tools.Controls.DataGrid;
using System.Windows;
using System.Windows.Controls;

namespace EldeTra.MVVM.KeysightB2902A
{
    public partial class VKeysightB2902AControl : UserControl
    {
        private readonly VMKeysightB2902AControl _vm;

        public VKeysightB2902AControl(VMKeysightB2902AControl vm)
        {
            InitializeComponent();

            this.DataContext = vm;

            _vm = vm;
        }

        private void ButtonProfiler_Click(object sender, RoutedEventArgs e)
        {
            // The method group SetupColumnsDictionary is passed so that the profiler builds its
            // grid columns through this view.
            VProfiler vPG = new VProfiler(new VMProfiler(_vm._reader, _vm.PData, SetupColumnsDictionary));
            vPG.Show();
        }

        /// <summary>
        /// Both ColumnsInEditMode and ColumnsInRunningMode must already be keys in the dictionary,
        /// or the indexer throws KeyNotFoundException. Columns are appended to the existing
        /// collections.
        /// </summary>
        public void SetupColumnsDictionary(System.Collections.Generic.Dictionary<VMProfiler.DataGridColumnsE, System.Collections.ObjectModel.ObservableCollection<DataGridColumn>> dictionary)
        {
            var Columns = dictionary[VMProfiler.DataGridColumnsE.ColumnsInEditMode];

            Columns.Add(ColumnCreator.CreateTextColumns(
                2,
                EldeTra.MVVM.Profiler.PropertyKeysE.DurationInHours.ToString()));

            if (Core.Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
            {
                Columns.Add(ColumnCreator.CreateTextColumns(
                    3,
                    EldeTra.MVVM.Profiler.PropertyKeysE.DurationInMin.ToString()));
            }

            if (Core.Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
            {
                Columns.Add(ColumnCreator.CreateTextColumns(
                    4,
                    EldeTra.MVVM.Profiler.PropertyKeysE.DurationInSec.ToString()));
            }

            // Edit mode ends with the current set point column; Start and Status appear only in
            // running mode.
            Columns.Add(ColumnCreator.CreateTextColumns(
                7,
                EldeTra.MVVM.Profiler.PropertyKeysE.KeysightCurrentSetPoint.ToString()));

            //Runningmode

            Columns = dictionary[VMProfiler.DataGridColumnsE.ColumnsInRunningMode];

            Columns.Add(ColumnCreator.CreateTextColumns(
                1,
                EldeTra.MVVM.Profiler.PropertyKeysE.Start.ToString()));

            Columns.Add(ColumnCreator.CreateTextColumns(
                2,
                EldeTra.MVVM.Profiler.PropertyKeysE.DurationInHours.ToString()));

            if (Core.Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
            {
                Columns.Add(ColumnCreator.CreateTextColumns(
                      3,
                      EldeTra.MVVM.Profiler.PropertyKeysE.DurationInMin.ToString()));
            }

            if (Core.Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
            {
                Columns.Add(ColumnCreator.CreateTextColumns(
                 4,
                 EldeTra.MVVM.Profiler.PropertyKeysE.DurationInSec.ToString()));
            }


            // This if has no braces, so it covers only the Status combobox column; the
            // StatusString column below is added regardless.
            if (Core.Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)

            Columns.Add(ColumnCreator.CreateComboboxColumns(
                5,
                EldeTra.MVVM.Profiler.PropertyKeysE.Status.ToString(),
                typeof(EldeTra.MVVM.Profiler.StatusE)));

            Columns.Add(ColumnCreator.CreateTextColumns(
                6,
                "StatusString"));

            Columns.Add(ColumnCreator.CreateTextColumns(
                7,
                EldeTra.MVVM.Profiler.PropertyKeysE.KeysightCurrentSetPoint.ToString()));

        }
    }
}
