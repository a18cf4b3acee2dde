/*
 * WPF code-behind for the virtual primary-calibration high-RH reader view; it binds the view to
 * its view model and opens a profiler window for that reader. The Profiler button creates a
 * VMProfiler with the reader, its profile data and SetupColumnsDictionary as a callback, then
 * shows the profiler dialog without blocking. SetupColumnsDictionary fills the edit-mode and
 * running-mode grid column sets, and feature settings decide which duration, status and example
 * columns appear. ModeConverter shows the reader's control modes as localized text in the mode
 * combobox columns and maps edited text back to a mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using DRASATIX.WPF.Tools.Controls.DataGrid;
using DRASATIX.WPF.Tools.Language;
using EldeTra.MVVM.Profiler;
using EldeTra.MVVM.ProfilerNew;
using VMProfiler = EldeTra.MVVM.ProfilerNew.VMProfiler;
using VProfiler = EldeTra.MVVM.ProfilerNew.VProfiler;
using EldeTra.MVVM.Virtual.VirtualPrimaryCalibHighRH;

namespace EldeTra.MVVM.VirtualPrimaryCalibHighRH
{
    /// <summary>
    /// Interaktionslogik für VVirtualPrimaryCalibHighRHReader.xaml
    /// </summary>
    public partial class VVirtualPrimaryCalibHighRHReader
    {
        private readonly VMVirtualPrimaryCalibHighRHReader _vm;

        public VVirtualPrimaryCalibHighRHReader(VMVirtualPrimaryCalibHighRHReader vm)
        {
            InitializeComponent();
            // The view model is the binding source, and it is also kept in _vm for the profiler
            // button.
            DataContext = vm;
            _vm = vm;
        }

        #region Profiler

        private void ButtonProfiler_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Each click builds a new view model and window; SetupColumnsDictionary is passed as a
            // delegate, so the columns are built when the profiler invokes it.
            var vMProfiler = new VMProfiler(_vm.VirtualPrimaryCalibHighRHReader, _vm.PData, SetupColumnsDictionary);
            var profDialog = new VProfiler(vMProfiler);
            // Show returns at once, so several profiler windows can be open side by side.
            profDialog.Show();
        }

        /// <summary>
        /// The dictionary must already hold both ColumnsInEditMode and ColumnsInRunningMode
        /// entries, otherwise the indexer throws KeyNotFoundException. Columns are appended, so
        /// calling this twice on the same dictionary adds them twice.
        /// </summary>
        public void SetupColumnsDictionary(Dictionary<VMProfiler.DataGridColumnsE, System.Collections.ObjectModel.ObservableCollection<System.Windows.Controls.DataGridColumn>> dictionary)
        {
            var collection = dictionary[VMProfiler.DataGridColumnsE.ColumnsInEditMode];
            // Edit mode has no Start, Status or StatusString columns; hours always appear, while
            // minutes and seconds appear only when the profiler settings enable them.
            collection.Add(ColumnCreator.CreateTextColumns(2, PropertyKeysE.DurationInHours.ToString()));
            if (Core.Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
            {
                collection.Add(ColumnCreator.CreateTextColumns(3, PropertyKeysE.DurationInMin.ToString()));

            }
            if (Core.Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
            {
                collection.Add(ColumnCreator.CreateTextColumns(4, PropertyKeysE.DurationInSec.ToString()));

            }

            // The mode combobox lists VirtualPrimaryCalibHighRHModes and uses ModeConverter for
            // its displayed text; the running-mode set below gets its own converter instance.
            collection.Add(ColumnCreator.CreateComboboxColumns(7, PropertyKeysE.ControlMode.ToString(), typeof(MVirtualPrimaryCalibHighRHReader.VirtualPrimaryCalibHighRHModes), new ModeConverter()));
            collection.Add(ColumnCreator.CreateTextColumns(8, PropertyKeysE.ControlValue.ToString()));
            collection.Add(ColumnCreator.CreateTextColumns(9, PropertyKeysE.SatTemperature.ToString()));
            collection.Add(ColumnCreator.CreateTextColumns(10, PropertyKeysE.Flow.ToString()));

            if (Core.Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                collection.Add(ColumnCreator.CreateTextColumns(11, "AddReadOnlyText2", new ReadOnlyTextConverter(), isReadOnly: true));
            }

            collection = dictionary[VMProfiler.DataGridColumnsE.ColumnsInRunningMode];
            // Running mode repeats the edit-mode columns and adds Start, the StatusString text
            // and, when example code is enabled, a Status combobox.
            collection.Add(ColumnCreator.CreateTextColumns(1, PropertyKeysE.Start.ToString()));
            collection.Add(ColumnCreator.CreateTextColumns(2, PropertyKeysE.DurationInHours.ToString()));
            if (Core.Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
            {
                collection.Add(ColumnCreator.CreateTextColumns(3, PropertyKeysE.DurationInMin.ToString()));
            }
            if (Core.Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
            {
                collection.Add(ColumnCreator.CreateTextColumns(4, PropertyKeysE.DurationInSec.ToString()));
            }
            if (Core.Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                collection.Add(ColumnCreator.CreateComboboxColumns(5, PropertyKeysE.Status.ToString(), typeof(StatusE)));
            }
            collection.Add(ColumnCreator.CreateTextColumns(6, "StatusString"));
            collection.Add(ColumnCreator.CreateComboboxColumns(7, PropertyKeysE.ControlMode.ToString(), typeof(MVirtualPrimaryCalibHighRHReader.VirtualPrimaryCalibHighRHModes), new ModeConverter()));
            collection.Add(ColumnCreator.CreateTextColumns(8, PropertyKeysE.ControlValue.ToString()));
            collection.Add(ColumnCreator.CreateTextColumns(9, PropertyKeysE.SatTemperature.ToString()));
            collection.Add(ColumnCreator.CreateTextColumns(10, PropertyKeysE.Flow.ToString()));
            if (Core.Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                collection.Add(ColumnCreator.CreateTextColumns(10, "AddReadOnlyText2", new ReadOnlyTextConverter(), isReadOnly: true));
            }
        }
        public class ModeConverter : IValueConverter
        {
            /// <summary>
            /// Localized text for each mode. The first ConvertBack fills it, and every language
            /// change rebuilds it through the handler subscribed in the constructor; Convert does
            /// not use it.
            /// </summary>
            readonly Dictionary<MVirtualPrimaryCalibHighRHReader.VirtualPrimaryCalibHighRHModes, string> translations = new Dictionary<MVirtualPrimaryCalibHighRHReader.VirtualPrimaryCalibHighRHModes, string>();

            public ModeConverter()
            {
                LanguageMan.Instance.LanguageChangedEvent += Instance_LanguageChangedEvent;
            }

            void Instance_LanguageChangedEvent(object sender, LanguageMan.LanguageChangedEventArgs e)
            {
                Initialize();
            }

            void Initialize()
            {
                // Cleared first so that a rebuild after a language change replaces the old texts
                // instead of failing on duplicate keys in Add.
                translations.Clear();
                foreach (var enumDescription in Enum.GetValues(typeof(MVirtualPrimaryCalibHighRHReader.VirtualPrimaryCalibHighRHModes)).Cast<MVirtualPrimaryCalibHighRHReader.VirtualPrimaryCalibHighRHModes>())
                {
                    translations.Add(enumDescription, LanguageMan.Instance.GetText(enumDescription.ToString()));
                }
            }

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // A null value throws here, so "-" is returned only when the value's text is
                // empty. Any other value must be a VirtualPrimaryCalibHighRHModes or the cast
                // throws. Each call translates afresh, so the text follows the current language
                // without the cache.
                if (string.IsNullOrEmpty(value.ToString()))
                    return "-";
                return LanguageMan.Instance.GetText(((MVirtualPrimaryCalibHighRHReader.VirtualPrimaryCalibHighRHModes)value).ToString());
            }
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (translations.Count == 0)
                {
                    Initialize();
                }

                // Looks for the mode whose translation equals the edited text under
                // string.CompareTo, which compares by culture; the first match found wins.
                var kvp =
                    translations.FirstOrDefault(v => v.Value.CompareTo(value.ToString()) == 0);
                // When nothing matches, FirstOrDefault returns a default KeyValuePair whose Value
                // is null, and that is how "not found" is detected.
                if (kvp.Value != null)
                {
                    return kvp.Key;
                }

                // Text matching no current translation falls back to ControlModeDP, e.g. a mode
                // name typed in a language other than the active one.
                return MVirtualPrimaryCalibHighRHReader.VirtualPrimaryCalibHighRHModes.ControlModeDP;
            }
        }
        #endregion

    }
}
