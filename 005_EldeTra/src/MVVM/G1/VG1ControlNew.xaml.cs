/*
 * Hosts the G1 control view. Its profiler button builds a profiler view model from the view
 * model's G1Reader and PData and hands it SetupColumnsDictionary as the callback that fills the
 * grid columns. That callback appends columns for edit mode and for running mode. The minute,
 * second and example columns are switched on or off by the feature set read from
 * Controller.Instance. ModeConverter turns control-mode enum values into translated text, and that
 * text back into modes, for the combobox columns.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using EldeTra.Core;
using EldeTra.MVVM;
using EldeTra.MVVM.Profiler;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Controls.DataGrid;
using DRASATIX.WPF.Tools.Converters;
using DRASATIX.WPF.Tools.Language;

namespace EldeTra.MVVM.G1
{
    /// <summary>
    ///     Interaction logic for VG1ControlNew.xaml
    /// </summary>
    public partial class VG1ControlNew : UserControl
    {
        private readonly VMG1ControlNew _vm;

        public VG1ControlNew(VMG1ControlNew vm)
        {
            InitializeComponent();

            DataContext = vm;

            _vm = vm;
        }

        private void ButtonProfiler_Click(object sender, RoutedEventArgs e)
        {
            // A fresh profiler view model and window are built on every click, so each window gets
            // its own view model.
            var profilerVm = new ProfilerNew.VMProfiler(_vm.G1Reader, _vm.PData, SetupColumnsDictionary);
            var profilerView = new ProfilerNew.VProfiler(profilerVm);
            profilerView.Show();
        }



        /// <summary>
        /// Both ColumnsInEditMode and ColumnsInRunningMode must already be keys in the dictionary,
        /// since the indexer throws KeyNotFoundException for a missing key. Columns are appended,
        /// so running this twice on the same dictionary duplicates them.
        /// </summary>
        public void SetupColumnsDictionary(
            Dictionary<ProfilerNew.VMProfiler.DataGridColumnsE, ObservableCollection<DataGridColumn>>
                dictionary)
        {
            #region Display Indication Mode


            var displayColumns =
                dictionary[ProfilerNew.VMProfiler.DataGridColumnsE.ColumnsInEditMode];

            // For example, with ShowMinutes on and ShowSeconds off, this section adds columns
            // numbered 2, 3, 7, 8, 9 and 10, plus 11 when example code is enabled. Unlike running
            // mode, it has no Start, Status or StatusString columns.
            displayColumns.Add(
                ColumnCreator.CreateTextColumns(2, PropertyKeysE.DurationInHours.ToString(), null, null,
                    false, -1, Visibility.Visible));

            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
                displayColumns.Add(
                    ColumnCreator.CreateTextColumns(3, PropertyKeysE.DurationInMin.ToString(), null, null,
                        false, -1, Visibility.Visible));

            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
                displayColumns.Add(
                    ColumnCreator.CreateTextColumns(4, PropertyKeysE.DurationInSec.ToString(), null, null,
                        false, -1, Visibility.Visible));

            // Each combobox column gets its own ModeConverter, and each converter subscribes to
            // LanguageMan's event when it is constructed.
            displayColumns.Add(
                ColumnCreator.CreateComboboxColumns(7, PropertyKeysE.ControlMode.ToString(),
                    typeof(MG1ReaderNew.G1ControlModes),
                    new ModeConverter(), null, false, -1, Visibility.Visible));


            displayColumns.Add(ColumnCreator.CreateTextColumns(8, PropertyKeysE.ControlValue.ToString(),
                null, null, false, -1, Visibility.Visible));


            displayColumns.Add(ColumnCreator.CreateTextColumns(9, PropertyKeysE.SatTemperature.ToString(),
                null, null, false, -1, Visibility.Visible));

            displayColumns.Add(ColumnCreator.CreateTextColumns(10, PropertyKeysE.Flow.ToString(),
                null, null, false, -1, Visibility.Visible));

            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
                displayColumns.Add(ColumnCreator.CreateTextColumns(11, "AddReadOnlyText2",
                    new ReadOnlyTextConverter(), null, true, -1, Visibility.Visible));

            #endregion

            #region Running Mode

            // The same variable is reused for the running-mode collection, so everything below
            // lands there.
            displayColumns = dictionary[ProfilerNew.VMProfiler.DataGridColumnsE.ColumnsInRunningMode];


            displayColumns.Add(
                ColumnCreator.CreateTextColumns(1, PropertyKeysE.Start.ToString(), null, null,
                    false, -1, Visibility.Visible));

            displayColumns.Add(
                ColumnCreator.CreateTextColumns(2, PropertyKeysE.DurationInHours.ToString(), null, null,
                    false, -1, Visibility.Visible));

            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
                displayColumns.Add(
                    ColumnCreator.CreateTextColumns(3, PropertyKeysE.DurationInMin.ToString(), null, null,
                        false, -1, Visibility.Visible));

            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
                displayColumns.Add(
                    ColumnCreator.CreateTextColumns(4, PropertyKeysE.DurationInSec.ToString(), null, null,
                        false, -1, Visibility.Visible));

            // The Status combobox appears only with example code enabled and gets no converter,
            // while StatusString is added unconditionally.
            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
                displayColumns.Add(
                    ColumnCreator.CreateComboboxColumns(5, PropertyKeysE.Status.ToString(),
                        typeof(StatusE), null, false, -1, Visibility.Visible));

            displayColumns.Add(
                ColumnCreator.CreateTextColumns(6, "StatusString", null, null, false, -1,
                    Visibility.Visible));

            displayColumns.Add(
                ColumnCreator.CreateComboboxColumns(7, PropertyKeysE.ControlMode.ToString(),
                    typeof(MG1ReaderNew.G1ControlModes),
                    new ModeConverter(), null, false, -1, Visibility.Visible));


            displayColumns.Add(
                ColumnCreator.CreateTextColumns(8, PropertyKeysE.ControlValue.ToString(), null,
                    null, false, -1, Visibility.Visible));


            displayColumns.Add(ColumnCreator.CreateTextColumns(9, PropertyKeysE.SatTemperature.ToString(),
                null, null, false, -1, Visibility.Visible));

            displayColumns.Add(ColumnCreator.CreateTextColumns(10, PropertyKeysE.Flow.ToString(),
                null, null, false, -1, Visibility.Visible));

            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
                displayColumns.Add(ColumnCreator.CreateTextColumns(10, "AddReadOnlyText2",
                    new ReadOnlyTextConverter(), null, true, -1, Visibility.Visible));

            #endregion
        }



        /// <summary>
        /// Convert asks LanguageMan for the text on every call. ConvertBack searches a cached map
        /// from mode to translated text, which is rebuilt whenever the language changes.
        /// </summary>
        public class ModeConverter : IValueConverter
        {
            private Dictionary<MG1ReaderNew.G1ControlModes, string> translations =
                new Dictionary<MG1ReaderNew.G1ControlModes, string>();

            public ModeConverter()
            {
                // The subscription makes LanguageMan.Instance hold a reference to this converter,
                // keeping it reachable for as long as the event keeps the handler.
                LanguageMan.Instance.LanguageChangedEvent += Instance_LanguageChangedEvent;
            }

            private void Instance_LanguageChangedEvent(object sender,
                LanguageMan.LanguageChangedEventArgs e)
            {
                Initialize();
            }

            private void Initialize()
            {
                // Clearing first lets this run again after a language change without Add throwing
                // on a key that is already present.
                translations.Clear();

                foreach (MG1ReaderNew.G1ControlModes mode in Enum.GetValues(typeof(MG1ReaderNew.G1ControlModes))
                    .Cast<MG1ReaderNew.G1ControlModes>())
                    translations.Add(mode, LanguageMan.Instance.GetText(mode.ToString()));
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // A value whose string form is empty is shown as a dash. Otherwise the value must
                // unbox as G1ControlModes, and value.ToString() is called before any null check.
                return string.IsNullOrEmpty(value.ToString()) ? "-" : LanguageMan.Instance.GetText(((MG1ReaderNew.G1ControlModes)value).ToString());
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The map is filled lazily, so a ConvertBack that comes before any language change
                // builds it here.
                if (translations.Count == 0) Initialize();

                // CompareTo on strings uses the current culture. If two modes share a translation,
                // the first matching entry in the map wins.
                var t = (from v in translations where (v.Value.CompareTo(value.ToString()) == 0) select v)
                    .FirstOrDefault();

                // A match always has a non-null Value equal to the input text, so it differs from
                // the default pair, whose Value is null; this test tells found from not found.
                if (!t.Equals(default(KeyValuePair<MG1ReaderNew.G1ControlModes, string>))) return t.Key;

                // Text that matches no translation falls back to ControlModeDP.
                return MG1ReaderNew.G1ControlModes.ControlModeDP;
            }
        }
    }
}
