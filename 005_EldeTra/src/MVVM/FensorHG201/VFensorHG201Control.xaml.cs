/*
 * Implements a WPF panel and its view model for an instrument with humidity, temperature and
 * on/off control set points. The view binds to the view model and opens a profiler window, handing
 * it the reader, the profiler data and a callback that fills its grid columns. The view model
 * builds three SetPoint objects over the reader's base view model and refreshes them from the
 * reader's data on each NewValues event or sync command. Edits go through a value or selection
 * dialog, and the confirmed value is sent to the reader on a worker thread.
 */
using DRASATIX.WPF.Tools.UserControls.WindowComboboxInput;
using MSetPoint = DRASATIX.WPF.Tools.UserControls.SetPoint.MSetPoint;
using DRASATIX.WPF.Tools.UserControls.WindowValueInput;
using static EldeTra.MVVM._Lib.IntToImageConverter;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.ProfilerNew;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Controls.DataGrid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using static EldeTra.MVVM.Instruments.Generator.GeneratorTools;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using System.Windows.Forms;

namespace EldeTra.MVVM.FensorHG201
{
    public partial class VFensorHG201Control : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Kept so the profiler button can reach the reader and profiler data of the same view
        /// model used as DataContext.
        /// </summary>
        private readonly VMFensorHG201Control _vm;

        public VFensorHG201Control(VMFensorHG201Control vm)
        {
            InitializeComponent();
            this.DataContext = vm;
            _vm = vm;
        }

        private void ButtonProfiler_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The cast throws InvalidCastException if the reader does not derive from
            // MBasicInstrumentReaderWithProfiler. SetupColumnsDictionary is passed as a delegate
            // so the profiler view model gets this instrument's column layout.
            ProfilerNew.VProfiler profiler = new ProfilerNew.VProfiler(new VMProfiler((EldeTra.MVVM.Basic.MBasicInstrumentReaderWithProfiler)this._vm.FensorHG201reader, this._vm.PData, new Action<Dictionary<VMProfiler.DataGridColumnsE, ObservableCollection<System.Windows.Controls.DataGridColumn>>>(this.SetupColumnsDictionary)));
            profiler.Show();
        }

        /// <summary>
        /// Fills the edit-mode and running-mode column lists; the indexer throws
        /// KeyNotFoundException if either key is missing. The leading integer is the same for a
        /// property in both lists (2 hours, 7 humidity, 8 temperature), and columns are added in
        /// ascending order of it. Feature flags are read on each call, so a setting change only
        /// affects profilers created afterwards.
        /// </summary>
        public void SetupColumnsDictionary(Dictionary<VMProfiler.DataGridColumnsE, ObservableCollection<System.Windows.Controls.DataGridColumn>> dictionary)
        {
            ObservableCollection<DataGridColumn> item = dictionary[VMProfiler.DataGridColumnsE.ColumnsInEditMode];
            item.Add(ColumnCreator.CreateTextColumns(2, Profiler.PropertyKeysE.DurationInHours.ToString(), null, null, false, -1, Visibility.Visible));
            if (Core.Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
            {
                item.Add(ColumnCreator.CreateTextColumns(3, Profiler.PropertyKeysE.DurationInMin.ToString(), null, null, false, -1, Visibility.Visible));
            }
            if (Core.Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
            {
                item.Add(ColumnCreator.CreateTextColumns(4, Profiler.PropertyKeysE.DurationInSec.ToString(), null, null, false, -1, Visibility.Visible));
            }
            item.Add(ColumnCreator.CreateTextColumns(7, Profiler.PropertyKeysE.Humidity.ToString(), null, null, false, -1, Visibility.Visible));
            item.Add(ColumnCreator.CreateTextColumns(8, Profiler.PropertyKeysE.Temperature.ToString(), null, null, false, -1, Visibility.Visible));
            if (Core.Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                // Only this column passes a converter and true for the fifth argument, unlike
                // every other column here.
                item.Add(ColumnCreator.CreateTextColumns(9, "AddReadOnlyText2", new Profiler.ReadOnlyTextConverter(), null, true, -1, Visibility.Visible));
            }
            // Running mode adds Start and the status columns, which edit mode does not show.
            item = dictionary[VMProfiler.DataGridColumnsE.ColumnsInRunningMode];
            item.Add(ColumnCreator.CreateTextColumns(1, Profiler.PropertyKeysE.Start.ToString(), null, null, false, -1, Visibility.Visible));
            item.Add(ColumnCreator.CreateTextColumns(2, Profiler.PropertyKeysE.DurationInHours.ToString(), null, null, false, -1, Visibility.Visible));
            if (Core.Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
            {
                item.Add(ColumnCreator.CreateTextColumns(3, Profiler.PropertyKeysE.DurationInMin.ToString(), null, null, false, -1, Visibility.Visible));
            }
            if (Core.Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
            {
                item.Add(ColumnCreator.CreateTextColumns(4, Profiler.PropertyKeysE.DurationInSec.ToString(), null, null, false, -1, Visibility.Visible));
            }
            if (Core.Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                // The Status combobox appears only with example code enabled, while the
                // StatusString text column below is always added.
                item.Add(ColumnCreator.CreateComboboxColumns(5, Profiler.PropertyKeysE.Status.ToString(), typeof(EldeTra.MVVM.Profiler.StatusE), null, false, -1, Visibility.Visible));
            }
            item.Add(ColumnCreator.CreateTextColumns(6, "StatusString", null, null, false, -1, Visibility.Visible));
            item.Add(ColumnCreator.CreateTextColumns(7, Profiler.PropertyKeysE.Humidity.ToString(), null, null, false, -1, Visibility.Visible));
            item.Add(ColumnCreator.CreateTextColumns(8, Profiler.PropertyKeysE.Temperature.ToString(), null, null, false, -1, Visibility.Visible));
            if (Core.Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                item.Add(ColumnCreator.CreateTextColumns(9, "AddReadOnlyText2", new Profiler.ReadOnlyTextConverter(), null, true, -1, Visibility.Visible));
            }
        }
    }

    public class VMFensorHG201Control : ObservableClass
    {

        /// <summary>
        /// Taken from the reader's DV and shared by all three set points.
        /// </summary>
        MVVM.Basic.VMBasicInstrument baseVM;

        /// <summary>
        /// Holds the latest language key so bindings on it re-evaluate when the language changes.
        /// </summary>
        public ObservableProperty<string> LanguageChanged { get; set; } = new ObservableProperty<string>() { Content = "" };
        /// <summary>
        /// Starts false and is never changed in this class.
        /// </summary>
        public ObservableProperty<bool> IsActionChangeAllowed { get; set; } = new ObservableProperty<bool>() { Content = false };

        public MFensorHG201Reader FensorHG201reader { get; private set; }
        public SetPoint HumiditySetPoint { get; set; }
        public SetPoint TemperatureSetPoint { get; set; }
        public SetPoint ControlSetPoint { get; set; }

        public IProfilerData PData { get; set; }

        public VMFensorHG201Control(MFensorHG201Reader reader)
        {
            this.PData = reader.PData;
            this.SyncCommand = new RelayCommand(this.ExecuteSyncCommand);
            this.SetPtCommand = new RelayCommand<SetPoint>(ExecutedSetPtCommand, CanExecuteSetPtCommand);
            this.SetPtControlCommand = new RelayCommand<SetPoint>(ExecutedSetPtControlCommand, CanExecuteSetPtControlCommand);

            // Must be assigned before the SetPoint objects below are created, since each receives
            // it.
            baseVM = reader.DV;

            FensorHG201reader = reader;
            HumiditySetPoint = new SetPoint(baseVM, instruments.FensorHG201Key.SetPtHumidity, instruments.FensorHG201Key.ActualHumidity);
            TemperatureSetPoint = new SetPoint(baseVM, instruments.FensorHG201Key.SetPtTemperature, instruments.FensorHG201Key.ActualTemperature);
            ObservableCollection<MSetPoint.Mapping> mappings = new ObservableCollection<MSetPoint.Mapping>();
            // Selection choices for the control set point: Off maps to 0 and On to 1.
            mappings.Add(new MSetPoint.Mapping() { Label = "Off", Value = 0 });
            mappings.Add(new MSetPoint.Mapping() { Label = "On", Value = 1 });
            // The -999 passed here lies in the range Sync treats as needing refresh, which is at
            // or below -900.
            ControlSetPoint = new SetPoint(baseVM, instruments.FensorHG201Key.SetPtControl, instruments.FensorHG201Key.ActualControl, -999, mappings);

            // Both handlers run for the lifetime of the subscriptions; neither is removed in this
            // class.
            FensorHG201reader.Data.NewValues += Data_NewValues;
            DRASATIX.WPF.Tools.Language.LanguageMan.Instance.LanguageChangedEvent += LanguageChangedEvent;
        }
        private void ExecuteSyncCommand()
        {
            Sync(true);
        }
        private void LanguageChangedEvent(object sender, DRASATIX.WPF.Tools.Language.LanguageMan.LanguageChangedEventArgs e)
        {
            LanguageChanged.Content = e.LanguageKey;
        }
        /// <summary>
        /// For each set point, reads the SI value and the user unit from the reader's data and
        /// pushes them into the SetPoint. Without force, only a set point at or below -900 is
        /// refreshed, e.g. SetPt -999 gets updated and SetPt 20 is left alone. Both callers here
        /// pass true, so every call refreshes all three.
        /// </summary>
        private void Sync(bool force = false)
        {
            if (force || HumiditySetPoint.SetPt <= -900)
            {
                double val = FensorHG201reader.Data.GetValueInUnitSI(instruments.FensorHG201Key.SetPtHumidity.ToString());
                DRASATIX.WPF.Tools.Physics.Physics.UnitE unit = FensorHG201reader.Data.GetUnitUser(instruments.FensorHG201Key.SetPtHumidity.ToString());
                HumiditySetPoint.SetValueInSI(val, unit);
            }

            if (force || TemperatureSetPoint.SetPt <= -900)
            {
                double val = FensorHG201reader.Data.GetValueInUnitSI(instruments.FensorHG201Key.SetPtTemperature.ToString());
                DRASATIX.WPF.Tools.Physics.Physics.UnitE unit = FensorHG201reader.Data.GetUnitUser(instruments.FensorHG201Key.SetPtTemperature.ToString());
                TemperatureSetPoint.SetValueInSI(val, unit);
            }

            if (force || ControlSetPoint.SetPt <= -900)
            {
                double val = FensorHG201reader.Data.GetValueInUnitSI(instruments.FensorHG201Key.SetPtControl.ToString());
                DRASATIX.WPF.Tools.Physics.Physics.UnitE unit = FensorHG201reader.Data.GetUnitUser(instruments.FensorHG201Key.SetPtControl.ToString());
                ControlSetPoint.SetValueInSI(val, unit);
            }
        }
        /// <summary>
        /// Each new batch of reader values overwrites all three displayed set points with what the
        /// reader reports.
        /// </summary>
        private void Data_NewValues(object sender, EventArgs args)
        {
            Sync(true);
        }


        #region Set Point Commands

        public RelayCommand SyncCommand { get; set; }

        public RelayCommand<SetPoint> SetPtCommand { get; set; }

        /// <summary>
        /// Always true, so the command is never disabled.
        /// </summary>
        private bool CanExecuteSetPtCommand(SetPoint setPoint)
        {
            return true;
        }

        /// <summary>
        /// Opens the value dialog prefilled with the current set point and the reader's user unit,
        /// with no range limit and two decimals. SetValue must run before SendSetPt because
        /// SendSetPt reads SetPtSI, which SetValue updates; both run off the UI thread.
        /// </summary>
        private async void ExecutedSetPtCommand(SetPoint setPoint)
        {
            VMValueSetter vm = new VMValueSetter(setPoint.SetPtKey.ToString(), setPoint.SetPt, FensorHG201reader.Data.GetUnitUser(setPoint.SetPtKey.ToString()), double.MinValue, double.MaxValue, false, "0.00");
            if (VMValueSetter.ExecuteValueSetter(vm))
            {
                await Task.Run(() =>
                {
                    setPoint.SetValue(vm.Value.Content, vm.ValueUnit.Content);
                    FensorHG201reader.SendSetPt((instruments.FensorHG201Key)setPoint.SetPtKey, setPoint.SetPtSI);
                });
                // Runs after the background work finishes, back on the captured context; the red
                // status remains until something else updates it.
                setPoint.UpdateStatus(ReportRowImage.Red);
            }
        }

        public RelayCommand<SetPoint> SetPtControlCommand { get; set; }

        private bool CanExecuteSetPtControlCommand(SetPoint setPoint)
        {
            return true;
        }

        private async void ExecutedSetPtControlCommand(SetPoint setPoint)
        {
            // Exact double comparison picks the mapping matching the current value: SetPt 1
            // selects On, while a value such as 0.5 matches nothing and preselects null.
            MSetPoint.Mapping m = setPoint.Mappings.FirstOrDefault(s => (Convert.ToDouble(s.Value) == setPoint.SetPt));
            VMSelectionSetter svm = new VMSelectionSetter(setPoint.SetPtKey.ToString(), m, FensorHG201reader.Data.GetUnitUser(setPoint.SetPtKey.ToString()), setPoint.Mappings);
            if (VMSelectionSetter.ExecuteSelectionSetter(svm))
            {
                await Task.Run(() =>
                {
                    // The chosen mapping's Value is converted to double, so Off sends 0 and On
                    // sends 1 in the chosen unit.
                    setPoint.SetValue(Convert.ToDouble(svm.Value.Content.Value), svm.ValueUnit.Content);
                    FensorHG201reader.SendSetPt((instruments.FensorHG201Key)setPoint.SetPtKey, setPoint.SetPtSI);
                });
                // Same red status marking as the numeric set point path after sending.
                setPoint.UpdateStatus(ReportRowImage.Red);
            }
        } 
        #endregion
    }
}
