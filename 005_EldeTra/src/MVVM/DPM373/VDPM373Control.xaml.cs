/*
 * Code-behind for the DPM373 user control. The constructor binds the given view model as the
 * DataContext and keeps a reference to it. SetupColumnsDictionary fills the profiler grid's column
 * sets for edit mode and running mode. Which columns appear depends on feature-set flags read from
 * Core.Controller.Instance at the moment of the call.
 */
using EldeTra.MVVM.Instruments._Shared.Profiler;
using EldeTra.MVVM.Profiler;
using DRASATIX.WPF.Tools.Controls.DataGrid;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using static EldeTra.MVVM.ProfilerNew.VMProfiler;

namespace EldeTra.MVVM.DPM373
{
	/// <summary>
	/// Interaction logic for VDPM373Control.xaml
	/// </summary>
	public partial class VDPM373Control : UserControl
	{
        /// <summary>
        /// The same instance that is assigned to DataContext.
        /// </summary>
        private readonly VMDPM373Control _vm;

        public VDPM373Control(VMDPM373Control vm)
        {
            InitializeComponent();

            // XAML bindings in this control resolve against the VMDPM373Control passed in.
            DataContext = vm;
            _vm = vm;
        }

        #region Events

        private void ButtonRecordData_Click(object sender, System.Windows.RoutedEventArgs e)
        {

        }

        #endregion

        /// <summary>
        /// Both the ColumnsInEditMode and ColumnsInRunningMode keys must already be in the
        /// dictionary, or the indexer throws KeyNotFoundException. Columns are appended, not
        /// replaced, so a second call adds duplicates. For example, with ShowMinutes on,
        /// ShowSeconds off and example code off, edit mode gets hours, minutes and humidity (3
        /// columns), and running mode gets start, hours, minutes, StatusString and humidity (5
        /// columns).
        /// </summary>
        public void SetupColumnsDictionary(Dictionary<DataGridColumnsE, ObservableCollection<DataGridColumn>> dictionary)
        {
            ObservableCollection<DataGridColumn> collection = dictionary[DataGridColumnsE.ColumnsInEditMode];

            // Edit mode always gets the hours duration and humidity. Minutes and seconds appear
            // only when the profiler settings ask for them, and the read-only example column only
            // when example code is enabled.
            collection.Add(ColumnCreator.CreateTextColumns(2, PropertyKeysE.DurationInHours.ToString()));
            if (Core.Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes == true)
            {
                collection.Add(ColumnCreator.CreateTextColumns(3, PropertyKeysE.DurationInMin.ToString()));
            }
            if (Core.Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds == true)
            {
                collection.Add(ColumnCreator.CreateTextColumns(4, PropertyKeysE.DurationInSec.ToString()));
            }
            collection.Add(ColumnCreator.CreateTextColumns(7, PropertyKeysE.Humidity.ToString()));
            if (Core.Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode == true)
            {
                collection.Add(ColumnCreator.CreateTextColumns(9, "AddReadOnlyText2", new EldeTra.MVVM.Profiler.ReadOnlyTextConverter(), null, true));
            }


            // The local variable is reused for the running-mode set, which adds Start at the front
            // plus status columns around the same duration and humidity columns.
            collection = dictionary[DataGridColumnsE.ColumnsInRunningMode];

            collection.Add(ColumnCreator.CreateTextColumns(1, PropertyKeysE.Start.ToString()));
            collection.Add(ColumnCreator.CreateTextColumns(2, PropertyKeysE.DurationInHours.ToString()));
            if (Core.Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes == true)
            {
                collection.Add(ColumnCreator.CreateTextColumns(3, PropertyKeysE.DurationInMin.ToString()));
            }
            if (Core.Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds == true)
            {
                collection.Add(ColumnCreator.CreateTextColumns(4, PropertyKeysE.DurationInSec.ToString()));
            }
            if (Core.Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode == true)
            {
                // The status combobox is offered only with example code enabled, while the
                // StatusString text column below is always added.
                collection.Add(ColumnCreator.CreateComboboxColumns(5, PropertyKeysE.Status.ToString(), typeof(StatusE)));
            }
            collection.Add(ColumnCreator.CreateTextColumns(6, "StatusString"));
            collection.Add(ColumnCreator.CreateTextColumns(7, PropertyKeysE.Humidity.ToString()));
            if (Core.Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode == true)
            {
                collection.Add(ColumnCreator.CreateTextColumns(9, "AddReadOnlyText2", new EldeTra.MVVM.Profiler.ReadOnlyTextConverter(), null, true));
            }
        }

	}
}
