/*
 * Hosts the user control for the virtual STS system reader and opens profiler windows for it. The
 * control uses the view model it is given as its data context. The profiler button passes that
 * view model's reader and PData to a new VMProfiler, with SetupColumnsDictionary as a callback.
 * SetupColumnsDictionary fills one column collection for edit mode and one for running mode, and
 * feature-set flags decide which optional columns appear. The nested ModeConverter turns
 * control-mode enum values into translated text and maps translated text back to a mode.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using EldeTra.MVVM.Virtual.VirtualSTSSystem;
using EldeTra.MVVM.Profiler;
using EldeTra.Core;
using System.Windows.Controls.Primitives;
using System.Windows;
using EldeTra.MVVM.ProfilerNew;
using VMProfiler = EldeTra.MVVM.ProfilerNew.VMProfiler;
using VProfiler = EldeTra.MVVM.ProfilerNew.VProfiler;
using DRASATIX.WPF.Tools.Controls.DataGrid;
using DRASATIX.WPF.Tools.Language;

namespace EldeTra.MVVM.VirtualSTSSystem
{
    /// <summary>
    /// Interaktionslogik für VVirtualSTSSystemReader.xaml
    /// </summary>
    public partial class VVirtualSTSSystemReader : UserControl
    {
        /// <summary>
        /// Kept so the click handler can reach the reader and PData with their real type, since
        /// DataContext holds the same object only as object.
        /// </summary>
        private readonly VMVirtualSTSSystemReader _vm;

        public VVirtualSTSSystemReader(VMVirtualSTSSystemReader vm)
        {
            InitializeComponent();
            DataContext = vm;
            _vm = vm;
        }

        private void ButtonProfiler_Click(object sender, RoutedEventArgs e)
        {
            // Each click builds a fresh view model and window, and Show returns at once, so
            // several profiler windows can be open together.
            VProfiler window = new VProfiler(new VMProfiler(_vm.VirtualSTSSystemReader, _vm.PData, SetupColumnsDictionary));
            window.Show();
        }

        /// <summary>
        /// The dictionary must already hold both the ColumnsInEditMode and the ColumnsInRunningMode
        /// keys, because its indexer throws KeyNotFoundException otherwise. Columns are only
        /// appended, so a second call on the same collections would add every column twice. For
        /// example, with ShowMinutes on and both ShowSeconds and EnableExampleCode off, edit mode
        /// gets 7 columns and running mode gets 9.
        /// </summary>
        public void SetupColumnsDictionary(Dictionary<VMProfiler.DataGridColumnsE, ObservableCollection<DataGridColumn>> dictionary)
        {
            ObservableCollection<DataGridColumn> collection = dictionary[VMProfiler.DataGridColumnsE.ColumnsInEditMode];
            collection.Add(ColumnCreator.CreateTextColumns(2, PropertyKeysE.DurationInHours.ToString()));

            // The minute and second columns are independent of each other, so either, both or
            // neither can follow the hour column.
            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
            {
                collection.Add(ColumnCreator.CreateTextColumns(3, PropertyKeysE.DurationInMin.ToString()));
            }

            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
            {
                collection.Add(ColumnCreator.CreateTextColumns(4, PropertyKeysE.DurationInSec.ToString()));
            }

            collection.Add(ColumnCreator.CreateComboboxColumns(7, PropertyKeysE.ControlMode.ToString(), typeof(MVirtualSTSSystemReader.VirtualSTSSystemModes), new ModeConverter()));

            collection.Add(ColumnCreator.CreateTextColumns(8, PropertyKeysE.ControlValue.ToString()));
            collection.Add(ColumnCreator.CreateTextColumns(9, PropertyKeysE.Use2Pressure.ToString()));
            collection.Add(ColumnCreator.CreateTextColumns(10, PropertyKeysE.BathSatTemperature.ToString()));
            collection.Add(ColumnCreator.CreateTextColumns(11, PropertyKeysE.Flow.ToString()));

            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                // This read-only example column appears only when example code is enabled.
                collection.Add(ColumnCreator.CreateTextColumns(12, "AddReadOnlyText2", new ReadOnlyTextConverter(), isReadOnly: true));
            }

            #region Running Mode Columns
            // Running mode repeats the edit-mode columns with the same leading numbers. It adds
            // Start (1) and StatusString (6), plus the Status combobox (5) when example code is
            // on. Its columns are created separately, so a column added to one mode must be added
            // to the other by hand.
            collection = dictionary[VMProfiler.DataGridColumnsE.ColumnsInRunningMode];

            collection.Add(ColumnCreator.CreateTextColumns(1, PropertyKeysE.Start.ToString()));
            collection.Add(ColumnCreator.CreateTextColumns(2, PropertyKeysE.DurationInHours.ToString()));

            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
            {
                collection.Add(ColumnCreator.CreateTextColumns(3, PropertyKeysE.DurationInMin.ToString()));
            }

            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
            {
                collection.Add(ColumnCreator.CreateTextColumns(4, PropertyKeysE.DurationInSec.ToString()));
            }

            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                collection.Add(ColumnCreator.CreateComboboxColumns(5, PropertyKeysE.Status.ToString(), typeof(StatusE)));
            }
            // StatusString is given as a literal name rather than a PropertyKeysE name, and it is
            // added whatever the example-code flag says.
            collection.Add(ColumnCreator.CreateTextColumns(6, "StatusString"));
            collection.Add(ColumnCreator.CreateComboboxColumns(7, PropertyKeysE.ControlMode.ToString(), typeof(MVirtualSTSSystemReader.VirtualSTSSystemModes), new ModeConverter()));

            collection.Add(ColumnCreator.CreateTextColumns(8, PropertyKeysE.ControlValue.ToString()));
            collection.Add(ColumnCreator.CreateTextColumns(9, PropertyKeysE.Use2Pressure.ToString()));
            collection.Add(ColumnCreator.CreateTextColumns(10, PropertyKeysE.BathSatTemperature.ToString()));
            collection.Add(ColumnCreator.CreateTextColumns(11, PropertyKeysE.Flow.ToString()));

            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                collection.Add(ColumnCreator.CreateTextColumns(12, "AddReadOnlyText2", new ReadOnlyTextConverter(), isReadOnly: true));
            }
            #endregion
        }

        /// <summary>
        /// Convert translates through LanguageMan on every call, while ConvertBack searches a
        /// cached table of translations. That table starts empty, is filled on the first
        /// ConvertBack, and is rebuilt on each language change.
        /// </summary>
        public class ModeConverter : IValueConverter
        {
            private Dictionary<MVirtualSTSSystemReader.VirtualSTSSystemModes, string> translations = new Dictionary<MVirtualSTSSystemReader.VirtualSTSSystemModes, string>();

            public ModeConverter()
            {
                // The subscription keeps the reverse table in step with the current language, but
                // the table is not filled here.
                LanguageMan.Instance.LanguageChangedEvent += Instance_LanguageChangedEvent;
            }

            private void Instance_LanguageChangedEvent(object sender, LanguageMan.LanguageChangedEventArgs e)
            {
                Initialize();
            }

            private void Initialize()
            {
                // Clearing first is needed because Add throws on a key that is already present,
                // and each language change refills this same dictionary.
                translations.Clear();

                foreach (MVirtualSTSSystemReader.VirtualSTSSystemModes val in Enum.GetValues(typeof(MVirtualSTSSystemReader.VirtualSTSSystemModes)).Cast<MVirtualSTSSystemReader.VirtualSTSSystemModes>())
                {
                    translations.Add(val, LanguageMan.Instance.GetText(val.ToString()));
                }
            }

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // A value whose text is empty shows as a dash. Any other value is cast to the mode
                // enum, so the bound property must hold that enum type.
                if (string.IsNullOrEmpty(value.ToString()))
                {
                    return "-";
                }
                return LanguageMan.Instance.GetText(((MVirtualSTSSystemReader.VirtualSTSSystemModes)value).ToString());
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // An empty table means that no language change has happened since construction, so
                // the table is filled here when first needed.
                if (translations.Count == 0)
                {
                    Initialize();
                }
                // CompareTo returns 0 for equal strings. If no translation matches, FirstOrDefault
                // yields a default pair whose Value is null. If two modes share the same text, the
                // first match found wins.
                var kvp = translations.FirstOrDefault(v => { return v.Value.CompareTo(value.ToString()) == 0; });

                if (!kvp.Equals(default(KeyValuePair<MVirtualSTSSystemReader.VirtualSTSSystemModes, string>)))
                {
                    return kvp.Key;
                }

                // Text that matches no translation, such as text left over from a language that is
                // no longer active, falls back to ControlModeDP.
                return MVirtualSTSSystemReader.VirtualSTSSystemModes.ControlModeDP;
            }
        }
    }
}
