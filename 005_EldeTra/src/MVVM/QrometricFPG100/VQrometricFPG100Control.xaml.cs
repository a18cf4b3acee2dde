/*
 * Code-behind of the generator control view: it binds the view to the given view model and, on the
 * profiler button, opens a profiler window for the view model's reader and profile data. The
 * window's view model receives SetupColumnsDictionary as a callback. That callback fills the
 * edit-mode and running-mode column lists with duration and temperature columns. It adds minute,
 * second and example columns only when the matching feature settings are on.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using EldeTra.Core;
using EldeTra.MVVM.Profiler;
using EldeTra.MVVM.ProfilerNew;
using VMProfiler = EldeTra.MVVM.ProfilerNew.VMProfiler;
using VProfiler = EldeTra.MVVM.ProfilerNew.VProfiler;
using DRASATIX.WPF.Tools.Controls.DataGrid;

namespace EldeTra.MVVM.QrometricFPG100
{
    /// <summary>
    /// Interaction logic for VQrometricFPG100Control.xaml
    /// </summary>
    public partial class VQrometricFPG100Control : UserControl
    {
        /// <summary>
        /// Kept so the profiler button can reach the reader and profile data.
        /// </summary>
        private readonly VMQrometricFPG100Control _vm;

        public VQrometricFPG100Control(VMQrometricFPG100Control vm)
        {
            this.InitializeComponent();
            this.DataContext = vm;
            this._vm = vm;
        }

        private void ButtonProfiler_Click(object sender, RoutedEventArgs e)
        {
            // Each click builds a new window and opens it with Show, not ShowDialog, so it does
            // not block this view and several profilers can be open at once.
            var localProfilerWindow = new VProfiler(new VMProfiler(this._vm.QrometricFPG100reader, this._vm.PData,
                this.SetupColumnsDictionary));
            localProfilerWindow.Show();
        }

        public void SetupColumnsDictionary(Dictionary<VMProfiler.DataGridColumnsE, ObservableCollection<DataGridColumn>> dictionary)
        {
            // The indexer throws KeyNotFoundException if this key or the running-mode key is
            // missing, so the caller must supply both lists; columns are appended to whatever the
            // lists already hold, never cleared.
            ObservableCollection<DataGridColumn> list = dictionary[VMProfiler.DataGridColumnsE.ColumnsInEditMode];

            list.Add(ColumnCreator.CreateTextColumns(2, PropertyKeysE.DurationInHours.ToString()));

            // Feature settings are read on every call, so a changed setting takes effect for the
            // next profiler window built.
            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
            {
                list.Add(ColumnCreator.CreateTextColumns(3, PropertyKeysE.DurationInMin.ToString()));
            }

            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
            {
                list.Add(ColumnCreator.CreateTextColumns(4, PropertyKeysE.DurationInSec.ToString()));
            }

            list.Add(ColumnCreator.CreateTextColumns(7, PropertyKeysE.Temperature.ToString()));

            if (
                        Controller.Instance.FeatureSet.DebugSettings.Development
                            .EnableExampleCode)
            {
                list.Add(ColumnCreator.CreateTextColumns(8, "AddReadOnlyText2",
                            new ReadOnlyTextConverter(), isReadOnly: true));
            }



            // Running mode adds Start and StatusString columns, plus a status combobox in example
            // mode, on top of the duration and temperature columns used in edit mode.
            list = dictionary[VMProfiler.DataGridColumnsE.ColumnsInRunningMode];
            list.Add(ColumnCreator.CreateTextColumns(1, PropertyKeysE.Start.ToString()));
            list.Add(ColumnCreator.CreateTextColumns(2, PropertyKeysE.DurationInHours.ToString()));

            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
            {
                list.Add(ColumnCreator.CreateTextColumns(3, PropertyKeysE.DurationInMin.ToString()));
            }

            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
            {
                list.Add(ColumnCreator.CreateTextColumns(4, PropertyKeysE.DurationInSec.ToString()));
            }

            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                // The enum type passed here supplies the combobox's choices for the Status
                // property.
                list.Add(ColumnCreator.CreateComboboxColumns(5, PropertyKeysE.Status.ToString(), typeof(StatusE)));
            }

            list.Add(ColumnCreator.CreateTextColumns(6, "StatusString"));
            list.Add(ColumnCreator.CreateTextColumns(7, PropertyKeysE.Temperature.ToString()));

            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                list.Add(ColumnCreator.CreateTextColumns(8, "AddReadOnlyText2",
                    new ReadOnlyTextConverter(), isReadOnly: true));
            }
        }
    }
}
