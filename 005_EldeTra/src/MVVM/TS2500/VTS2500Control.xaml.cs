/*
 * A WPF user control for the TS2500 that binds to its view model and opens profiler windows,
 * telling each profiler which grid columns to show. A button click builds a VProfiler around a new
 * VMProfiler from the view model's reader and PData. It passes SetupColumnsDictionary as the
 * callback that fills the edit-mode and running-mode column collections. Feature-set flags decide
 * whether the minute, second, status and example columns are added. The nested ModeConverter shows
 * control modes as localized text and maps edited text back to a mode.
 */
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System;
using System.Collections.Generic;
using DRASATIX.WPF.Tools.Controls.DataGrid;
using EldeTra.Core;
using EldeTra.MVVM.ProfilerNew;
using VMProfiler = EldeTra.MVVM.ProfilerNew.VMProfiler;
using VProfiler = EldeTra.MVVM.ProfilerNew.VProfiler;
using EldeTra.MVVM.Profiler;
using DRASATIX.WPF.Tools.Language;
using System.Linq;
using EldeTra.MVVM.Basic;
using static EldeTra.MVVM.TS2500.MTS2500Reader;

namespace EldeTra.MVVM.TS2500
{
    /// <summary>
    /// Interaktionslogik für VTS2500Control.xaml
    /// </summary>
    public partial class VTS2500Control : UserControl
    {
        /// <summary>
        /// Kept alongside DataContext so handlers can reach the reader and profile data without
        /// casting DataContext.
        /// </summary>
        private readonly VMTS2500Control _vm;

        public VTS2500Control(VMTS2500Control vm)
        {
            InitializeComponent();

            // Bindings in the XAML resolve against the view model passed in.
            DataContext = vm;
            _vm = vm;
        }

        private void ButtonProfiler_Click(object sender, RoutedEventArgs e)
        {
            // Each click opens a new profiler window.
            VProfiler profiler = new VProfiler(new VMProfiler(_vm.TS2500reader, _vm.PData, 
                                               new Action<Dictionary<VMProfiler.DataGridColumnsE, ObservableCollection<DataGridColumn>>>(SetupColumnsDictionary)));
            // Show is modeless, so the call returns at once and several profiler windows can be
            // open together.
            profiler.Show();
        }

        /// <summary>
        /// Both ColumnsInEditMode and ColumnsInRunningMode must already be keys, or the indexer
        /// throws KeyNotFoundException. Columns are appended rather than replaced, so calling this
        /// twice on one dictionary adds them twice.
        /// </summary>
        public void SetupColumnsDictionary(Dictionary<VMProfiler.DataGridColumnsE, ObservableCollection<DataGridColumn>> dictionary)
        {
            var columns = dictionary[VMProfiler.DataGridColumnsE.ColumnsInEditMode];
            // Edit mode has no Start or Status columns and begins with the hours duration.
            columns.Add(ColumnCreator.CreateTextColumns(2, PropertyKeysE.DurationInHours.ToString()));

            // The flags are read on every call, so a profiler opened later picks up the current
            // feature settings.
            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
            {
                columns.Add(ColumnCreator.CreateTextColumns(3, PropertyKeysE.DurationInMin.ToString()));
            }

            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
            {
                columns.Add(ColumnCreator.CreateTextColumns(4, PropertyKeysE.DurationInSec.ToString()));
            }

            // Each call creates a new ModeConverter, and its constructor subscribes it to
            // LanguageChangedEvent.
            columns.Add(ColumnCreator.CreateComboboxColumns(7, PropertyKeysE.ControlMode.ToString(), typeof(TS2500ControlModes), new ModeConverter()));
            columns.Add(ColumnCreator.CreateTextColumns(8, PropertyKeysE.ControlValue.ToString()));
            columns.Add(ColumnCreator.CreateTextColumns(9, PropertyKeysE.SatTemperature.ToString()));
            columns.Add(ColumnCreator.CreateTextColumns(10, PropertyKeysE.Flow.ToString()));

            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                columns.Add(ColumnCreator.CreateTextColumns(11, "AddReadOnlyText2", new ReadOnlyTextConverter(), isReadOnly: true));
            }

            // The same variable is reused, so from here on additions go to the running-mode
            // collection.
            columns = dictionary[VMProfiler.DataGridColumnsE.ColumnsInRunningMode];      
            columns.Add(ColumnCreator.CreateTextColumns(1, PropertyKeysE.Start.ToString()));
            columns.Add(ColumnCreator.CreateTextColumns(2, PropertyKeysE.DurationInHours.ToString()));

            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
            {
                columns.Add(ColumnCreator.CreateTextColumns(3, PropertyKeysE.DurationInMin.ToString()));

            }

            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
            {
                columns.Add(ColumnCreator.CreateTextColumns(4, PropertyKeysE.DurationInSec.ToString()));
            }

            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                columns.Add(ColumnCreator.CreateComboboxColumns(5, PropertyKeysE.Status.ToString(), typeof(StatusE)));
            }

            // StatusString is always shown in running mode, while the Status combo box appears
            // only with example code enabled.
            columns.Add(ColumnCreator.CreateTextColumns(6, "StatusString"));

            columns.Add(ColumnCreator.CreateComboboxColumns(7, PropertyKeysE.ControlMode.ToString(), typeof(TS2500ControlModes), new ModeConverter()));
            columns.Add(ColumnCreator.CreateTextColumns(8, PropertyKeysE.ControlValue.ToString()));
            columns.Add(ColumnCreator.CreateTextColumns(9, PropertyKeysE.SatTemperature.ToString()));
            columns.Add(ColumnCreator.CreateTextColumns(10, PropertyKeysE.Flow.ToString()));

            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                columns.Add(ColumnCreator.CreateTextColumns(10, "AddReadOnlyText2", new ReadOnlyTextConverter(), isReadOnly: true));
            }

        }

        /// <summary>
        /// Convert translates through GetText on every call, while ConvertBack searches the cached
        /// translations table.
        /// </summary>
        public class ModeConverter : IValueConverter
        {
            /// <summary>
            /// Maps each mode to its localized text. It stays empty until the first ConvertBack or
            /// a language change fills it.
            /// </summary>
            Dictionary<TS2500ControlModes, string> translations = new Dictionary<TS2500ControlModes, string>();

            public ModeConverter()
            {
                // Rebuilding the table on a language change keeps the reverse lookup in the
                // current language.
                LanguageMan.Instance.LanguageChangedEvent += Instance_LanguageChangedEvent;
            }

            private void Instance_LanguageChangedEvent(object sender, LanguageMan.LanguageChangedEventArgs e)
            {
                Initialize();
            }

            private void Initialize()
            {
                // Clearing first lets a rebuild add every mode again without Add throwing on keys
                // already present.
                translations.Clear();
                foreach (TS2500ControlModes element in Enum.GetValues(typeof(TS2500ControlModes)).Cast<TS2500ControlModes>())
                {
                    translations.Add(element, LanguageMan.Instance.GetText(element.ToString()));
                }
            }

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // Null or empty input is shown as "-". Any other value must be a boxed
                // TS2500ControlModes, or the cast throws.
                if (value == null || String.IsNullOrEmpty(value.ToString()))
                {
                    return ("-");
                }
                else
                {
                    return LanguageMan.Instance.GetText(((TS2500ControlModes)value).ToString());
                }
            }
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (translations.Count == 0)
                {
                    Initialize();
                }
                // Picks the first mode whose translation equals the text under culture-sensitive
                // string comparison. A null value would throw at ToString.
                var match = translations.FirstOrDefault(v => v.Value != null && v.Value.CompareTo(value.ToString()) == 0);
                // With no match, FirstOrDefault returns the default pair, whose Value is null.
                if (match.Value != null)
                {
                    return match.Key;
                }
                else
                {
                    // Unmatched text falls back to ControlModeDP. For example, text that matches
                    // no current translation becomes ControlModeDP rather than an error.
                    return TS2500ControlModes.ControlModeDP;
                }
            }
        }
    }
}
