/*
 * A WPF view and its view model for a temperature-controlled instrument: the view binds to the
 * view model and opens profiler windows whose grid columns it supplies through a callback. The
 * view model reads the run status and temperature setpoint from the reader's data, refreshes them
 * on each NewValues event, and sends setpoint and start/stop requests to the reader on background
 * tasks. A start or stop request records a pending action and sets RunStatus to 1 and
 * IsActionChangeAllowed to false. Later polls clear it once the reported status matches, then flip
 * the button text between Start and Stop.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using DRASATIX.WPF.Tools.Command;
using System.Threading.Tasks;
using static EldeTra.MVVM.Instruments.Generator.GeneratorTools;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using DRASATIX.WPF.Tools.Controls.DataGrid;
using DRASATIX.WPF.Tools.Language;
using EldeTra.MVVM._Lib;
using System.Windows;
using System.Windows.Controls.Primitives;
using EldeTra.MVVM.ProfilerNew;
using VMProfiler = EldeTra.MVVM.ProfilerNew.VMProfiler;
using VProfiler = EldeTra.MVVM.ProfilerNew.VProfiler;
using DRASATIX.WPF.Tools.Physics;
using EldeTra.MVVM.Basic;
using EldeTra.Core;
using EldeTra.instruments;
using EldeTra.MVVM.Profiler;
using System.Collections.ObjectModel;
using DRASATIX.WPF.Tools.UserControls.WindowValueInput;

namespace EldeTra.MVVM.KambicTempBath
{
    /// <summary>
    /// Interaction logic for VKambicTempBathControl.xaml
    /// </summary>
    public partial class VKambicTempBathControl : UserControl
    {
        /// <summary>
        /// Kept so the click handler can hand the reader and profiler data to each new profiler
        /// window.
        /// </summary>
        private readonly VMKambicTempBathControl _vm;

        public VKambicTempBathControl(VMKambicTempBathControl vm)
        {
            InitializeComponent();
            DataContext = vm;
            _vm = vm;
        }

        private void ButtonProfiler_Click(object sender, RoutedEventArgs e)
        {
            // The column setup method is passed as a delegate, so VMProfiler decides when the
            // columns get filled; every window gets its own VMProfiler over the same reader and
            // PData.
            var vm = new VMProfiler(_vm.KambicTempBathreader, _vm.PData, SetupColumnsDictionary);
            VProfiler window = new VProfiler(vm);
            window.Show();
        }


        /// <summary>
        /// Looks up both column lists by key, so a dictionary missing either key throws
        /// KeyNotFoundException. Columns are appended in call order: with ShowMinutes true and
        /// ShowSeconds false, edit mode gets hours, minutes and temperature. Calling it twice on
        /// the same dictionary appends the columns again.
        /// </summary>
        public void SetupColumnsDictionary(Dictionary<VMProfiler.DataGridColumnsE, ObservableCollection<DataGridColumn>> dictionary)
        {
            #region Edit Mode Columns
            var editColumns = dictionary[VMProfiler.DataGridColumnsE.ColumnsInEditMode];

            editColumns.Add(ColumnCreator
                .CreateTextColumns(2, PropertyKeysE.DurationInHours.ToString()));

            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
            {
                editColumns.Add(ColumnCreator
                    .CreateTextColumns(3, PropertyKeysE.DurationInMin.ToString()));
            }

            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
            {
                editColumns.Add(ColumnCreator
                    .CreateTextColumns(4, PropertyKeysE.DurationInSec.ToString()));
            }

            editColumns.Add(ColumnCreator
                .CreateTextColumns(7, PropertyKeysE.Temperature.ToString()));

            #region  Example code   ---------
            // The read-only example column is added only while the development example-code flag
            // is on.
            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                editColumns.Add(ColumnCreator
                    .CreateTextColumns(8, "AddReadOnlyText2", new ReadOnlyTextConverter(), null, true));
            }                
            #endregion

            #endregion

            #region Running Mode Columns            
            // Running mode adds Start and StatusString columns that edit mode lacks. With example
            // code enabled, it also adds a combobox column over the StatusE values.
            var runningColumns = dictionary[VMProfiler.DataGridColumnsE.ColumnsInRunningMode];

            runningColumns.Add(ColumnCreator
                .CreateTextColumns(1, PropertyKeysE.Start.ToString()));

            runningColumns.Add(ColumnCreator
                .CreateTextColumns(2, PropertyKeysE.DurationInHours.ToString()));

            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowMinutes)
            {
                runningColumns.Add(ColumnCreator
                    .CreateTextColumns(3, PropertyKeysE.DurationInMin.ToString()));
            }

            if (Controller.Instance.FeatureSet.WorkflowSettings.Profiler.ShowSeconds)
            {
                runningColumns.Add(ColumnCreator
                    .CreateTextColumns(4, PropertyKeysE.DurationInSec.ToString()));
            }

            #region  Example code   ---------            
            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                runningColumns.Add(ColumnCreator
                    .CreateComboboxColumns(5, PropertyKeysE.Status.ToString(), typeof(StatusE)));
            }
                 
            #endregion

            runningColumns.Add(ColumnCreator
                .CreateTextColumns(6, "StatusString"));

            runningColumns.Add(ColumnCreator
                .CreateTextColumns(7, PropertyKeysE.Temperature.ToString()));


            #region  Example code   ---------
            if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode)
            {
                runningColumns.Add(ColumnCreator
                    .CreateTextColumns(8, "AddReadOnlyText2", new ReadOnlyTextConverter(), null, true));
            }                

            #endregion

            #endregion
        }
    }

    public class VMKambicTempBathControl : ObservableClass
    {
        /// <summary>
        /// Taken from reader.DV and used only to register the temperature setpoint.
        /// </summary>
        VMBasicInstrument baseVM;

        public MKambicTempBathReader KambicTempBathreader { get; private set; }

        /// <summary>
        /// Set to the new language key on every language change, giving bindings a property that
        /// changes when the language does.
        /// </summary>
        public ObservableProperty<string> LanguageChanged { get; set; } = new ObservableProperty<string>() { Content = "" };

        private StatusE _status;
        public StatusE Status 
        { 
            get => _status; 

            set 
            { 
                _status = value;
                RaisePropertyChanged(nameof(Status));
            }
        }

        /// <summary>
        /// Start and Stop name the next button action and a pending request; Idle means no request
        /// is waiting for confirmation.
        /// </summary>
        public enum ActionE
        {
            Start,
            Stop,
            Idle
        }

        /// <summary>
        /// Set to 1 while a start/stop request awaits confirmation and to 2 once the status is
        /// confirmed or force-synced; it stays 0 until one of those happens.
        /// </summary>
        private int _runStatus;
        public int RunStatus
        {
            get => _runStatus;

            set
            {
                _runStatus = value;
                RaisePropertyChanged(nameof(RunStatus));
            }
        }

        /// <summary>
        /// The constructor passes -999 as its last argument, and Sync reloads the setpoint from
        /// instrument data whenever SetPt is at or below -900.
        /// </summary>
        public SetPoint TemperatureSetPoint { get; set; }
        /// <summary>
        /// UserData holds the action the run-state command performs next; it starts as Start to
        /// match the initial "Start" binding.
        /// </summary>
        public LngTxtProperty<ActionE> LngTxtAction { get; set; } = new LngTxtProperty<ActionE>() { UserData = ActionE.Start };
        /// <summary>
        /// False until a forced sync or a confirmed state change sets it.
        /// </summary>
        public ObservableProperty<bool> IsActionChangeAllowed { get; set; } = new ObservableProperty<bool>() { Content = false };

        public VMKambicTempBathControl(MKambicTempBathReader reader)
        {
            PData = reader.PData;

            // Setup commands and buttons
            SyncCommand = new RelayCommand(ExecuteSyncCommand);
            SetPtCommand = new RelayCommand<SetPoint>(ExecutedSetPtCommand, CanExecuteSetPtCommand);
            SetRunStateCommand = new RelayCommand(ExecutedSetRunStateCommand, CanExecuteSetRunStateCommand);

            baseVM = reader.DV;
            KambicTempBathreader = reader;
            // Create/Register TempSetPoint and Delta 
            TemperatureSetPoint = new SetPoint(baseVM, InstrumentKambicKey.SetPtTemperature, InstrumentKambicKey.Temperature, -999);

            // Setup subscribtion to receive latest polldata after it has been analysed
            KambicTempBathreader.Data.NewValues += Data_NewValues;

            // Subscribe to LngTxt
            LanguageMan.Instance.Register("Start");
            // Both texts are registered, and the button starts bound to "Start"; Sync and
            // Data_NewValues rebind it as the status changes.
            LanguageMan.Instance.Register("Stop");
            LanguageMan.Instance.BindProperty("Start", LngTxtAction);

            LanguageMan.Instance.SaveLanguage("", "");

            LanguageMan.Instance.LanguageChangedEvent += LanguageChangedEvent;
        }

        IProfilerData _pData;
        public IProfilerData PData
        {
            get => _pData;
            set => _pData = value;
        }


        #region Sync Command
        /// <summary>
        /// Forced so status, the pending action and the setpoint are all reloaded.
        /// </summary>
        private void ExecuteSyncCommand()
        {
            Sync(true);
        }
        #endregion

        #region SetPoint

        /// <summary>
        /// Marks the setpoint red, then sends its SI value to the instrument under the setpoint's
        /// key.
        /// </summary>
        private void SetPointChangedEvent(object sender, SetPoint.SetPointChangedEventArgs e)
        {
            e.ModifiedSetPoint.UpdateStatus(IntToImageConverter.ReportRowImage.Red);

            KambicTempBathreader.SendSetPt((InstrumentKambicKey)e.ModifiedSetPoint.SetPtKey, e.ModifiedSetPoint.SetPtSI);           
        }
        private void LanguageChangedEvent(object sender, LanguageMan.LanguageChangedEventArgs e)
        {
            LanguageChanged.Content = e.LanguageKey;
        }
        /// <summary>
        /// Without force, only a setpoint still at or below -900 is reloaded, so ordinary polls do
        /// not overwrite a setpoint once it holds a value.
        /// </summary>
        private void Sync(bool force = false)
        {
            if (force)
            {
                // The SI value is cast straight to StatusE: 1.0 gives Running, and a value with no
                // named member, such as 2, still casts without error.
                Status = (StatusE)(KambicTempBathreader.Data.GetValueInUnitSI(InstrumentKambicKey.ActualStatus.ToString()));
                _initiateAction = ActionE.Idle;
                IsActionChangeAllowed.Content = true;
                RunStatus = 2;

                if (Status == StatusE.Running)
                {
                    LanguageMan.Instance.BindProperty("Stop", LngTxtAction, ActionE.Stop);
                }
                else if (Status != StatusE.Running)
                {
                    LanguageMan.Instance.BindProperty("Start", LngTxtAction, ActionE.Start);
                }
            }

            if (force || TemperatureSetPoint.SetPt <= -900)
            {
                var value = KambicTempBathreader.Data.GetValueInUnitSI(InstrumentKambicKey.SetPtTemperature.ToString());
                var unit = KambicTempBathreader.Data.GetUnitUser(InstrumentKambicKey.SetPtTemperature.ToString());
                TemperatureSetPoint.SetValueInSI(value, unit);
            }
        }

        /// <summary>
        /// Runs on each new poll. Sync(false) comes first, then the status is reread before it is
        /// checked against the pending action. For example, after Start the pending action is
        /// Start: a poll reporting Stopped keeps RunStatus 1, and one reporting Running rebinds the
        /// button to Stop and sets RunStatus 2.
        /// </summary>
        private void Data_NewValues(object sender, EventArgs args)
        {
            Sync(false);

            Status = (StatusE)(KambicTempBathreader.Data.GetValueInUnitSI(InstrumentKambicKey.ActualStatus.ToString()));

            if (_initiateAction == ActionE.Start && Status == StatusE.Running)
            {
                _initiateAction = ActionE.Idle;
                LanguageMan.Instance.BindProperty("Stop", LngTxtAction, ActionE.Stop);
                IsActionChangeAllowed.Content = true;
                RunStatus = 2;
            }
            else if (_initiateAction == ActionE.Stop && Status != StatusE.Running)
            {
                _initiateAction = ActionE.Idle;
                LanguageMan.Instance.BindProperty("Start", LngTxtAction, ActionE.Start);
                IsActionChangeAllowed.Content = true;
                RunStatus = 2;
            }
            else if (_initiateAction != ActionE.Idle)
            {
                IsActionChangeAllowed.Content = false;
                RunStatus = 1;
            }

            var value = KambicTempBathreader.Data.GetValueInUnitSI(InstrumentKambicKey.SetPtTemperature.ToString());
            // Passes the instrument's reported setpoint to the SetPoint's status update.
            TemperatureSetPoint.UpdateStatus(value);

        }
        #endregion

        #region SetPt Command
        public RelayCommand SyncCommand { get; set; }

        public RelayCommand<SetPoint> SetPtCommand { get; set; }

        private bool CanExecuteSetPtCommand(SetPoint setPoint)
        {
            return true;
        }

        /// <summary>
        /// Opens a value dialog showing the current setpoint in the user unit, with no range limit
        /// and a "0.00" format. A cancelled dialog changes nothing. On confirm, converting and
        /// sending run off the UI thread.
        /// </summary>
        private async void ExecutedSetPtCommand(SetPoint setPoint)
        {
            var vm = new VMValueSetter(setPoint.SetPtKey.ToString(),
                                        setPoint.SetPt,
                                        KambicTempBathreader.Data.GetUnitUser(setPoint.SetPtKey.ToString()),
                                        double.MinValue,
                                        double.MaxValue,
                                        false,
                                        "0.00");

            if (VMValueSetter.ExecuteValueSetter(vm))
            {
                await Task.Run(() =>
                {
                    setPoint.SetValue(vm.Value.Content, vm.ValueUnit.Content);

                    KambicTempBathreader.SendSetPt((InstrumentKambicKey)setPoint.SetPtKey, setPoint.SetPtSI);
                });

                // Runs after the send completes, marking the setpoint red.
                setPoint.UpdateStatus(IntToImageConverter.ReportRowImage.Red);
            }

        }
        #endregion

        #region SetRunState command
        /// <summary>
        /// Numeric values are compared against the instrument's ActualStatus reading; 2 has no name
        /// here.
        /// </summary>
        public enum StatusE
        {
            Stopped = 0,
            Running = 1,
            Shutdown = 3
        }

        /// <summary>
        /// Its default is Start, the first ActionE member, so before any forced sync or request, a
        /// poll not reporting Running takes the locking branch in Data_NewValues.
        /// </summary>
        private ActionE _initiateAction;

        public RelayCommand SetRunStateCommand { get; set; }

        private bool CanExecuteSetRunStateCommand()
        {
            return true;
        }

        /// <summary>
        /// Start is sent at once. Stop first asks for confirmation in a Windows Forms message box,
        /// and answering No leaves every state unchanged.
        /// </summary>
        private async void ExecutedSetRunStateCommand()
        {
            if (LngTxtAction.UserData == ActionE.Start)
            {
                _initiateAction = ActionE.Start;
                // The button is locked before the request is sent, so a second click cannot queue
                // another request before Data_NewValues confirms the new state.
                RunStatus = 1;
                IsActionChangeAllowed.Content = false;
                await Task.Run(() =>
                {
                    KambicTempBathreader.StartGenerator();
                });
            }
            else
            {
                var arg = System.Windows.Forms.MessageBox.Show("Stop Generator?", "Confirm", System.Windows.Forms.MessageBoxButtons.YesNo);
                if (arg == System.Windows.Forms.DialogResult.Yes) 
                {
                    _initiateAction = ActionE.Stop;
                    RunStatus = 1;
                    IsActionChangeAllowed.Content = false;
                    await Task.Run(() =>
                    {
                    _initiateAction = ActionE.Stop;
                        KambicTempBathreader.StopGenerator();
                    });
                    
                }
            }
        }
        #endregion


    }
}
