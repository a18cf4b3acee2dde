/*
 * Code-behind for a panel whose view model is used both as its binding source and as the source of
 * the reader and profiler data. Its one button opens a profiler window, passing
 * SetupColumnsDictionary as a callback that fills that window's column sets. The method fills two
 * column collections, one for edit mode and one for running mode, and reads feature flags from the
 * global controller to decide which optional columns appear. Column order follows the order of the
 * Add calls.
 */
using System.Windows;
using EldeTra.MVVM.Profiler;
using EldeTra.MVVM.ProfilerNew;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using DRASATIX.WPF.Tools.Controls.DataGrid;
using Core = EldeTra.Core;
using ColumnType = System.Windows.Controls.DataGridColumn;
using VProfiler = EldeTra.MVVM.ProfilerNew.VProfiler;
using VMProfiler = EldeTra.MVVM.ProfilerNew.VMProfiler;


namespace EldeTra.MVVM.MBWFPC
{
    /// <summary>
    /// Interaktionslogik für VMBWFPCAddContentControlPanel.xaml
    /// </summary>
    public partial class VMBWFPCAddContentControlPanel
    {
        /// <summary>
        /// Kept so the click handler can reach the instrument reader and profiler data without
        /// casting DataContext back.
        /// </summary>
        private readonly VmMBWFPCAddContentControlPanel _vm;


        public VMBWFPCAddContentControlPanel(VmMBWFPCAddContentControlPanel vm)

        {

            InitializeComponent();

            // Binding source and stored reference are the same object, so the XAML bindings and
            // the click handler always see the same view model.
            this.DataContext = vm;

            _vm = vm;
        }


        /// <summary>
        /// A new VMProfiler and window are created on every click, so several profiler windows can
        /// be open at once.
        /// </summary>
        private void ButtonProfiler_Click(object sender, RoutedEventArgs e)
        {
            VProfiler window = new VProfiler(new VMProfiler(_vm.VmMBWFPCInstrument.MBWFPCReader, _vm.PData, SetupColumnsDictionary));
            window.Show();
        }


        /// <summary>
        /// Both dictionary lookups use the indexer, which throws KeyNotFoundException if the
        /// dictionary lacks ColumnsInEditMode or ColumnsInRunningMode. Example: with ShowMinutes
        /// on, ShowSeconds off and example code off, edit mode gets hours, minutes, flow and
        /// pressure, and running mode gets start, hours, minutes, StatusString, flow and pressure.
        /// </summary>
        public void SetupColumnsDictionary(Dictionary<VMProfiler.DataGridColumnsE, ObservableCollection<ColumnType>> dictionary)
        {
            var _readOnlyCollection = dictionary[VMProfiler.DataGridColumnsE.ColumnsInEditMode];


            // Binding paths are the enum member names, so each must match a property name on the
            // row objects.
            var bindingPath = PropertyKeysE.DurationInHours.ToString();
            _readOnlyCollection.Add(ColumnCreator.CreateTextColumns((int)ColumnsE.DurationInHours, bindingPath));


            // Feature flags are read each time this runs, so they take effect for windows opened
            // afterwards.
            if (Core.Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
            {
                bindingPath = PropertyKeysE.DurationInMin.ToString();
                _readOnlyCollection.Add(ColumnCreator.CreateTextColumns((int)ColumnsE.DurationInMin, bindingPath));
            }


            if (Core.Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
            {
                bindingPath = PropertyKeysE.DurationInSec.ToString();
                _readOnlyCollection.Add(ColumnCreator.CreateTextColumns((int)ColumnsE.DurationInSec, bindingPath));
            }

            bindingPath = PropertyKeysE.Flow.ToString();
            _readOnlyCollection.Add(ColumnCreator.CreateTextColumns((int)ColumnsE.Flow, bindingPath));


            bindingPath = PropertyKeysE.Pressure.ToString();
            _readOnlyCollection.Add(ColumnCreator.CreateTextColumns((int)ColumnsE.Pressure, bindingPath));


            if (Core.Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                bindingPath = "AddReadOnlyText2";
                _readOnlyCollection.Add(ColumnCreator.CreateTextColumns((int)ColumnsE.READONLY, bindingPath, new ReadOnlyTextConverter(),
                    isReadOnly: true));
            }

            // Same local now points at the running-mode collection, which adds Start first and the
            // status columns.
            _readOnlyCollection = dictionary[VMProfiler.DataGridColumnsE.ColumnsInRunningMode];

            bindingPath = PropertyKeysE.Start.ToString();
            _readOnlyCollection.Add(ColumnCreator.CreateTextColumns((int)ColumnsE.Start, bindingPath));


            bindingPath = PropertyKeysE.DurationInHours.ToString();
            _readOnlyCollection.Add(ColumnCreator.CreateTextColumns((int)ColumnsE.DurationInHours, bindingPath));

            if (Core.Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
            {
                bindingPath = PropertyKeysE.DurationInMin.ToString();
                _readOnlyCollection.Add(ColumnCreator.CreateTextColumns((int)ColumnsE.DurationInMin, bindingPath));
            }


            if (Core.Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)

            {
                bindingPath = PropertyKeysE.DurationInSec.ToString();
                _readOnlyCollection.Add(ColumnCreator.CreateTextColumns((int)ColumnsE.DurationInSec, bindingPath));

            }
            


            if (Core.Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                bindingPath = PropertyKeysE.Status.ToString();
                // Editable status drop-down whose choices come from StatusE, added only with
                // example code enabled.
                _readOnlyCollection.Add(ColumnCreator.CreateComboboxColumns((int)ColumnsE.Status, bindingPath, typeof(StatusE)));
            }

            // Bound by a literal name rather than PropertyKeysE, so renaming that row property
            // breaks this column silently.
            bindingPath = "StatusString";
            _readOnlyCollection.Add(ColumnCreator.CreateTextColumns((int)ColumnsE.StatusString, bindingPath));


            bindingPath = PropertyKeysE.Flow.ToString();
            _readOnlyCollection.Add(ColumnCreator.CreateTextColumns((int)ColumnsE.Flow, bindingPath));


            bindingPath = PropertyKeysE.Pressure.ToString();
            _readOnlyCollection.Add(ColumnCreator.CreateTextColumns((int)ColumnsE.Pressure, bindingPath));


            if (Core.Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                bindingPath = "AddReadOnlyText2";
                _readOnlyCollection.Add(ColumnCreator.CreateTextColumns((int)ColumnsE.READONLY, bindingPath, new ReadOnlyTextConverter(),
                    isReadOnly: true));
            }
        }







    }
}
