/*
 * WPF code-behind for the control panel. It binds the view model, opens a profiler window on
 * request, and supplies that window's grid columns through a callback. SetupColumnsDictionary
 * fills the edit-mode and running-mode column lists, and feature-set flags in Controller decide
 * which optional columns are added.
 */
using EldeTra.Core;
using EldeTra.MVVM._Lib;
using EldeTra.MVVM.Profiler;
using EldeTra.MVVM.ProfilerNew;
using DRASATIX.WPF.Tools.Controls.DataGrid;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using static EldeTra.MVVM.ProfilerNew.VMProfiler;
using VMProfiler = EldeTra.MVVM.ProfilerNew.VMProfiler;
using VProfiler = EldeTra.MVVM.ProfilerNew.VProfiler;

namespace EldeTra.MVVM.RotronicHygroGen
{
    /// <summary>
    /// Interaction logic for VRotronicHygroGenControl.xaml
    /// </summary>
    public partial class VRotronicHygroGenControl : UserControl
    {
        private VMRotronicHygroGenControl _vm;

        public VRotronicHygroGenControl(VMRotronicHygroGenControl vm)
        {
            this.InitializeComponent();

            this.DataContext = vm; //数据绑定必须在控制组件加载之后
            _vm = vm;
        }

        /// <summary>
        /// Every click creates a new profiler view model and window. They receive the reader and
        /// profiler data from this view's view model, plus SetupColumnsDictionary as the column
        /// callback.
        /// </summary>
        private void ButtonProfiler_Click(object sender, RoutedEventArgs e)
        {
            var p = new VProfiler(new VMProfiler(_vm.Reader, _vm.PData, SetupColumnsDictionary));
            p.Show();
        }

        /// <summary>
        /// This appends to lists that must already exist in the dictionary; its indexer throws
        /// KeyNotFoundException if either key is missing. A property gets the same leading number
        /// in both lists, for example 2 for hours and 7 for temperature.
        /// </summary>
        public void SetupColumnsDictionary(Dictionary<DataGridColumnsE, ObservableCollection<DataGridColumn>> dictionary)
        {
            var cList = dictionary[DataGridColumnsE.ColumnsInEditMode];

            cList.Add(ColumnCreator.CreateTextColumns(2, PropertyKeysE.DurationInHours.ToString()));
            // Minute and second columns appear only when their flags are set. With ShowMinutes on
            // and ShowSeconds off, edit mode gets hours, minutes, temperature and humidity.
            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
            {
                cList.Add(ColumnCreator.CreateTextColumns(3, PropertyKeysE.DurationInMin.ToString()));
            }
            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
            {
                cList.Add(ColumnCreator.CreateTextColumns(4, PropertyKeysE.DurationInSec.ToString()));
            }

            cList.Add(ColumnCreator.CreateTextColumns(7, PropertyKeysE.Temperature.ToString()));
            cList.Add(ColumnCreator.CreateTextColumns(8, PropertyKeysE.Humidity.ToString()));

            // The read-only example column is added only when development example code is enabled.
            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                cList.Add(ColumnCreator.CreateTextColumns(9, "AddReadOnlyText2", new ReadOnlyTextConverter(), null, true));
            }


            // Running mode reuses cList for a second list. It adds a Start column and status
            // columns that edit mode does not have.
            cList = dictionary[DataGridColumnsE.ColumnsInRunningMode];

            cList.Add(ColumnCreator.CreateTextColumns(1, PropertyKeysE.Start.ToString()));


            cList.Add(ColumnCreator.CreateTextColumns(2, PropertyKeysE.DurationInHours.ToString()));
            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
            {
                cList.Add(ColumnCreator.CreateTextColumns(3, PropertyKeysE.DurationInMin.ToString()));
            }
            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
            {
                cList.Add(ColumnCreator.CreateTextColumns(4, PropertyKeysE.DurationInSec.ToString()));
            }
            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                // The Status combobox column depends on the example-code flag, while the
                // StatusString text column below is always added.
                cList.Add(ColumnCreator.CreateComboboxColumns(5, PropertyKeysE.Status.ToString(), typeof(StatusE)));
            }
            cList.Add(ColumnCreator.CreateTextColumns(6, "StatusString"));

            cList.Add(ColumnCreator.CreateTextColumns(7, PropertyKeysE.Temperature.ToString()));
            cList.Add(ColumnCreator.CreateTextColumns(8, PropertyKeysE.Humidity.ToString()));

            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                cList.Add(ColumnCreator.CreateTextColumns(9, "AddReadOnlyText2", new ReadOnlyTextConverter(), null, true));
            }

        }
    }
}
