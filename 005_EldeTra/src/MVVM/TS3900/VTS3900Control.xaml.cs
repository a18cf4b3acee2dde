/*
 * Hosts the TS3900 control view and opens a profiler window for it. The profiler gets a callback
 * that fills its data grid column sets. The constructor binds the given view model as DataContext.
 * The profiler button builds a VMProfiler from the view model's reader, its PData and
 * SetupColumnsDictionary, then shows it in a VProfiler. SetupColumnsDictionary fills the edit-mode
 * and running-mode column collections, with some columns switched on or off by feature settings
 * read from Controller.Instance. ModeConverter shows control-mode enum values as localized text in
 * the combobox columns and maps the chosen text back to the enum through a cache that is rebuilt
 * on each language change.
 */
using EldeTra.Core;
using EldeTra.MVVM.Profiler;
using EldeTra.MVVM.ProfilerNew;
using VMProfiler = EldeTra.MVVM.ProfilerNew.VMProfiler;
using VProfiler = EldeTra.MVVM.ProfilerNew.VProfiler;
using DRASATIX.WPF.Tools.Controls.DataGrid;
using DRASATIX.WPF.Tools.Language;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace EldeTra.MVVM.TS3900
{
    /// <summary>
    /// Interaction logic for VTS3900Control.xaml
    /// </summary>
    public partial class VTS3900Control : UserControl
    {
        /// <summary>
        /// Kept alongside DataContext so the profiler button can reach the reader and PData without
        /// casting DataContext.
        /// </summary>
        private readonly VMTS3900Control _vm;

        public VTS3900Control(VMTS3900Control vm)
        {
            InitializeComponent();
            DataContext = vm;
            _vm = vm;
        }

        private void ButtonProfiler_Click(object sender, RoutedEventArgs e)
        {
            // SetupColumnsDictionary is passed as a method group and not invoked here, so this
            // control only supplies the column layout and the profiler decides when to apply it.
            var profilerVMTS3900 = new VMProfiler(_vm.TS3900reader, _vm.PData, SetupColumnsDictionary);
            var profilerVTS3900 = new VProfiler(profilerVMTS3900);
            profilerVTS3900.Show();
        }

        /// <summary>
        /// Both ColumnsInEditMode and ColumnsInRunningMode must already be in the dictionary, since
        /// the indexer throws KeyNotFoundException for a missing key. A property gets the same
        /// leading number in both modes, for example DurationInHours is 2 in each.
        /// </summary>
        public void SetupColumnsDictionary(Dictionary<VMProfiler.DataGridColumnsE, ObservableCollection<DataGridColumn>> dictionary)
        {
            var colEditMode = dictionary[VMProfiler.DataGridColumnsE.ColumnsInEditMode];
            // Edit mode has no Start column (1) and no status columns (5, 6). Hours is always
            // added, while minutes and seconds are added only when the profiler settings enable
            // them.
            colEditMode.Add(ColumnCreator.CreateTextColumns(2, PropertyKeysE.DurationInHours.ToString()));
            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
            {
                colEditMode.Add(ColumnCreator.CreateTextColumns(3, PropertyKeysE.DurationInMin.ToString()));
            }

            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
            {
                colEditMode.Add(ColumnCreator.CreateTextColumns(4, PropertyKeysE.DurationInSec.ToString()));
            }

            #region common

            // Each call creates a new ModeConverter, and each instance subscribes to language
            // changes on its own.
            colEditMode.Add(ColumnCreator.CreateComboboxColumns(7, PropertyKeysE.ControlMode.ToString(), typeof(MTS3900Reader.TS3900ControlModes), new ModeConverter()));
            colEditMode.Add(ColumnCreator.CreateTextColumns(8, PropertyKeysE.ControlValue.ToString()));
            colEditMode.Add(ColumnCreator.CreateTextColumns(9, PropertyKeysE.SatTemperature.ToString()));
            colEditMode.Add(ColumnCreator.CreateTextColumns(10, PropertyKeysE.Flow.ToString()));

            #endregion common

            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                // This read-only column is added only when development example code is enabled.
                colEditMode.Add(ColumnCreator.CreateTextColumns(11, "AddReadOnlyText2", new ReadOnlyTextConverter(), null, true, -1, Visibility.Visible));
            }

            var colRunningMode = dictionary[VMProfiler.DataGridColumnsE.ColumnsInRunningMode];
            colRunningMode.Add(ColumnCreator.CreateTextColumns(1, PropertyKeysE.Start.ToString()));
            colRunningMode.Add(ColumnCreator.CreateTextColumns(2, PropertyKeysE.DurationInHours.ToString()));
            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
            {
                colRunningMode.Add(ColumnCreator.CreateTextColumns(3, PropertyKeysE.DurationInMin.ToString()));
            }

            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
            {
                colRunningMode.Add(ColumnCreator.CreateTextColumns(4, PropertyKeysE.DurationInSec.ToString()));
            }

            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                // The raw Status combobox appears only with example code enabled, while the
                // StatusString text column below is always added.
                colRunningMode.Add(ColumnCreator.CreateComboboxColumns(5, PropertyKeysE.Status.ToString(), typeof(StatusE)));
            }

            colRunningMode.Add(ColumnCreator.CreateTextColumns(6, "StatusString"));

            #region common

            colRunningMode.Add(ColumnCreator.CreateComboboxColumns(7, PropertyKeysE.ControlMode.ToString(), typeof(MTS3900Reader.TS3900ControlModes), new ModeConverter()));
            colRunningMode.Add(ColumnCreator.CreateTextColumns(8, PropertyKeysE.ControlValue.ToString()));
            colRunningMode.Add(ColumnCreator.CreateTextColumns(9, PropertyKeysE.SatTemperature.ToString()));
            colRunningMode.Add(ColumnCreator.CreateTextColumns(10, PropertyKeysE.Flow.ToString()));

            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                colRunningMode.Add(ColumnCreator.CreateTextColumns(10, "AddReadOnlyText2", new ReadOnlyTextConverter(), null, true, -1, Visibility.Visible));
            }

            #endregion common
        }

        public class ModeConverter : IValueConverter
        {
            /// <summary>
            /// Maps each enum value to its translated text and is read only by ConvertBack, because
            /// Convert asks LanguageMan directly on every call.
            /// </summary>
            private Dictionary<MTS3900Reader.TS3900ControlModes, string> translations = new Dictionary<MTS3900Reader.TS3900ControlModes, string>();

            public ModeConverter()
            {
                // Rebuilds the cache on every language change, so ConvertBack compares the chosen
                // text against names in the current language.
                LanguageMan.Instance.LanguageChangedEvent += Instance_LanguageChangedEvent;
            }

            private void Instance_LanguageChangedEvent(object sender, LanguageMan.LanguageChangedEventArgs e)
            {
                Initialize();
            }

            private void Initialize()
            {
                // The cache is cleared first because Dictionary.Add throws on a key that is
                // already there when rebuilding.
                translations.Clear();
                foreach (MTS3900Reader.TS3900ControlModes v in Enum.GetValues(typeof(MTS3900Reader.TS3900ControlModes)).Cast<MTS3900Reader.TS3900ControlModes>())
                {
                    translations.Add(v, LanguageMan.Instance.GetText(v.ToString()));
                }
            }

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // An empty string value is shown as a dash, which skips the enum cast below that a
                // string value could not pass.
                if (string.IsNullOrEmpty(value.ToString()))
                {
                    return "-";
                }
                return LanguageMan.Instance.GetText(((MTS3900Reader.TS3900ControlModes)value).ToString());
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // Fills the cache on first use when no language change has happened yet to build
                // it.
                if (translations.Count == 0)
                    Initialize();
                // Picks the enum value whose translated text equals the chosen text under a
                // culture-sensitive CompareTo. For example, if ControlModeDP currently translates
                // to "X", choosing "X" returns ControlModeDP.
                var match = translations.First(v => v.Value.CompareTo(value.ToString()) == 0);
                if (!match.Equals(default(KeyValuePair<MTS3900Reader.TS3900ControlModes, string>)))
                {
                    return match.Key;
                }
                else
                {
                    return MTS3900Reader.TS3900ControlModes.ControlModeDP;
                }
            }
        }
    }
}
