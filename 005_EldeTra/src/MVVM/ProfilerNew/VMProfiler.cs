/*
 * Backs a profiler editor window: it exposes step tables, run-state flags and commands, and
 * forwards start, pause, next and stop to the shared Profiler singleton. Profiler status changes
 * come back through Instance_PropertyChanged, which switches the grid between edit and running
 * column sets and updates visibility flags and the last-run text. With IProfilerData supplied, a
 * caller-given action fills both column collections, and a context menu edits the PData rows. Save
 * and Open write or read two files per profile: the set-point records at the chosen path, and the
 * adapter data at that path plus ".newprofilerversion".
 */
using EldeTra.MVVM.Basic;
using EldeTra.lib;
using EldeTra.lib.PropertyCollection;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using EldeTra.MVVM.Profiler;
using EldeTra.settings;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Controls.ContextMenu;
using DRASATIX.WPF.Tools.Converters;
using DRASATIX.WPF.Tools.Language;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace EldeTra.MVVM.ProfilerNew
{
    /// <summary>
    /// 
    /// Class VM Profiler
    /// 
    /// </summary>
    public class VMProfiler : ObservableClass
    {
        #region Private variables
        /// <summary>
        /// Set-point rows; each row's Properties list is indexed by PropertyKeysE values (see
        /// ClearStatus).
        /// </summary>
        private PropertyRecords<Record<PropertyWithLanguage<PropertyKeysE>>> _propertyRecords = new PropertyRecords<Record<PropertyWithLanguage<PropertyKeysE>>>();
        private bool _useOldProfiler = true;
        private bool _useNewProfiler;
        private string _descriptionHeight = "0";
        private bool _showHelp;
        private bool _isRunning;
        private Color _statusColor = Color.DeepSkyBlue;
        private Visibility _showStartTime = Visibility.Collapsed;
        private Visibility _showStatus = Visibility.Collapsed;
        private bool _doStartAtTime;
        private DateTime _startAtTime = DateTime.Now;
        private string _lastRunInfo = ConfigLanguage.GetControlsText("LastRun") + ": -";
        private EventBindingCommand<System.Windows.Controls.InitializingNewItemEventArgs> _relayCommandInitializingNewItem = null;
        /// <summary>
        /// Supplied by the caller; it fills the empty edit-mode and running-mode collections that
        /// SetupColumnsDictionary creates.
        /// </summary>
        private Action<Dictionary<DataGridColumnsE, ObservableCollection<DataGridColumn>>> _setupColumnsDictionaryAction;
        /// <summary>
        /// Selects which of the two column sets SetupColumnsDictionary publishes as
        /// ColumnCollection; defaults to edit mode.
        /// </summary>
        private DataGridColumnsE _dialogMode;
        private Dictionary<DataGridColumnsE, ObservableCollection<DataGridColumn>> _dataGridColumnsDictionary;
        private ObservableCollection<DataGridColumn> _columns;
        #endregion
        #region Proerties
        private MSetPointsBase Collection = new MSetPointsBase();
        /// <summary>
        /// Its Content is set to the new language key on each language change, so bindings to it
        /// are notified.
        /// </summary>
        public ObservableProperty<string> LanguageChanged { get; set; } = new ObservableProperty<string>() { Content = "" };
        public enum DataGridColumnsE
        {
            ColumnsInEditMode,
            ColumnsInRunningMode,
        }
        public PropertyRecords<Record<PropertyWithLanguage<PropertyKeysE>>> PropertyRecords
        {
            get { return _propertyRecords; }
            set
            {
                _propertyRecords = value;
                RaisePropertyChanged(nameof(PropertyRecords));
            }
        }

        public bool UseOldProfiler
        {
            get { return _useOldProfiler; }
            set
            {
                _useOldProfiler = value;
                RaisePropertyChanged(nameof(UseOldProfiler));
            }
        }

        public bool UseNewProfiler
        {
            get { return _useNewProfiler; }
            set
            {
                _useNewProfiler = value;
                RaisePropertyChanged(nameof(UseNewProfiler));
            }
        }

        public string OP_DescriptionHeight
        {
            get
            {
                return _descriptionHeight;
            }
            set { _descriptionHeight = value; RaisePropertyChanged(nameof(OP_DescriptionHeight)); }
        }

        public bool OP_ShowHelp
        {
            get
            {
                return _showHelp;
            }
            // Setting this also sets OP_DescriptionHeight, to "Auto" when true and to "0" when
            // false, so the description area opens or closes with help.
            set
            {
                _showHelp = value;
                OP_DescriptionHeight = _showHelp == true ? "Auto" : "0";
                RaisePropertyChanged(nameof(OP_ShowHelp));
            }
        }

        public bool OP_IsRunning
        {
            get
            {
                return _isRunning;
            }
            set { _isRunning = value; RaisePropertyChanged(nameof(OP_IsRunning)); }
        }

        public Color StatusColor
        {
            get
            {
                return _statusColor;
            }
            set { _statusColor = value; RaisePropertyChanged(nameof(StatusColor)); }
        }

        public Visibility ShowStartTime
        {
            get
            {
                return _showStartTime;
            }
            set { _showStartTime = value; RaisePropertyChanged(nameof(ShowStartTime)); }
        }
        public Visibility ShowStatus
        {
            get
            {
                return _showStatus;
            }
            set { _showStatus = value; RaisePropertyChanged(nameof(ShowStatus)); }
        }
        public bool DoStartAtTime
        {
            get { return _doStartAtTime; }
            set { _doStartAtTime = value; RaisePropertyChanged(nameof(DoStartAtTime)); }
        }
        public DateTime StartAtTime
        {
            get { return _startAtTime; }
            set { _startAtTime = value; RaisePropertyChanged(nameof(StartAtTime)); }
        }

        public string LastRunInfo
        {
            get
            {
                return _lastRunInfo;
            }
            // Null or empty is stored as is; Started uses string.Empty to clear the text. Any
            // other value is wrapped as the localized "LastRun" label, the value, and then
            // StartAtTime and the current time in parentheses, both as yyyy-MM-dd HH:mm:ss.
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _lastRunInfo = value;
                }
                else
                {
                    _lastRunInfo = ConfigLanguage.GetControlsText("LastRun") + ": " + value + " (" + StartAtTime.ToString("yyyy-MM-dd HH:mm:ss") + " - " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ")";
                }
                RaisePropertyChanged(nameof(LastRunInfo));
            }
        }
        public RelayCommand RelayCommandHelp { get; private set; }
        public RelayCommand RelayCommandSave { get; private set; }
        public RelayCommand RelayCommandOpen { get; private set; }
        public RelayCommand RelayCommandAdd { get; private set; }
        /// <summary>
        /// Created on first access and reused afterwards; it routes the grid's new-item event to
        /// CellEditEndingHandler.
        /// </summary>
        public EventBindingCommand<System.Windows.Controls.InitializingNewItemEventArgs> RelayCommandInitializingNewItem
        {
            get
            {
                return _relayCommandInitializingNewItem ?? (_relayCommandInitializingNewItem = new EventBindingCommand<System.Windows.Controls.InitializingNewItemEventArgs>(this.CellEditEndingHandler));
            }
        }
        /// <summary>
        /// Fills a freshly added grid item with the properties of a default record from
        /// PData.CreateDefault, so the new row has the same property set as the other rows.
        /// </summary>
        public void CellEditEndingHandler(object sender, System.Windows.Controls.InitializingNewItemEventArgs e)
        {
            ObservableRecord rec = PData.CreateDefault(99);

            ObservableRecord newItemRec = e.NewItem as ObservableRecord;
            foreach (IObservableProperty newProp in rec.Record)
            {
                newItemRec.Record.Add(newProp);
            }
        }

        public RelayCommand RelayCommandStart { get; private set; }
        public RelayCommand RelayCommandNext { get; private set; }
        public RelayCommand RelayCommandPause { get; private set; }
        public RelayCommand RelayCommandStop { get; private set; }
        public MBasicInstrumentReaderWithProfiler BasicInstrumentReader { get; set; }
        public IProfilerData PData { get; set; }
        #endregion
        #region Methods
        /// <summary>
        /// Picks the profiler variant from the reader, wires the commands and listens for language
        /// changes. PData stays null here, so RefreshColumns and the context menu do nothing and
        /// Save checks PropertyRecords instead.
        /// </summary>
        public VMProfiler(MBasicInstrumentReaderWithProfiler basicInstrumentReader)
        {

            if (basicInstrumentReader.UseNewProfiler)
            {
                UseNewProfiler = true;
                UseOldProfiler = false;
            }

            BasicInstrumentReader = basicInstrumentReader;
            Init();
            DRASATIX.WPF.Tools.Language.LanguageMan.Instance.LanguageChangedEvent += Instance_LanguageChangedEvent;
        }
        public string Description { get; set; }

        /// <summary>
        /// When the profiler is already Started or Paused, running mode is chosen before PData is
        /// set. RefreshColumns therefore does nothing yet, but SetupColumnsDictionary later
        /// publishes the running-mode columns. With pd given, the columns are built before
        /// PData.Initialize runs, and the context menu is built last.
        /// </summary>
        public VMProfiler(MBasicInstrumentReaderWithProfiler basicInstrumentReader, IProfilerData pd = null, Action<Dictionary<DataGridColumnsE, ObservableCollection<DataGridColumn>>> setupColumnsDictionaryAction = null)
        {

            if (basicInstrumentReader.UseNewProfiler)
            {
                UseNewProfiler = true;
                UseOldProfiler = false;
            }

            BasicInstrumentReader = basicInstrumentReader;
            Init();


            if (Profiler.Instance.Status == Profiler.StatusE.Paused
                || Profiler.Instance.Status == Profiler.StatusE.Started)
            {
                ChangeDialogMode(DataGridColumnsE.ColumnsInRunningMode);
            }

                DRASATIX.WPF.Tools.Language.LanguageMan.Instance.LanguageChangedEvent += Instance_LanguageChangedEvent;
            if (pd != null)
            {
                PData = pd;

                _setupColumnsDictionaryAction = setupColumnsDictionaryAction;
                SetupColumnsDictionary();

                PData.Initialize(null,false);
                InitializeContextMenu();
            }

            // Help text shown by the Help command.
            Description = "Use SI-Units as profiler input" + Environment.NewLine;
            Description = Description + "Temperature\tCelsius\t\t\t[°C]" + Environment.NewLine;
            Description = Description + "Pressure\t\tPascal\t\t\t[Pa]" + Environment.NewLine;
            Description = Description + "Flow\t\tLiters per minute\t\t[l/min]" + Environment.NewLine;
            Description = Description + "AbsHumidity\tGramm per meters3\t\t[g/m3]" + Environment.NewLine;
            Description = Description + "Resistance\t\tOhm\t\t\t[]" + Environment.NewLine;
            Description = Description + "Voltage\t\tVolt\t\t\t[V]" + Environment.NewLine;
            Description = Description + "Current\t\tAmpere\t\t\t[A]" + Environment.NewLine;
            Description = Description + "---" + Environment.NewLine;
            Description = Description + "Rel.humidity\tPercent\t\t\t[%]" + Environment.NewLine;
            Description = Description + "Ratio\t\tNo factor (0.0-1.0)\t\t[-]" + Environment.NewLine;
        }

        /// <summary>
        /// Only wires the commands and the status listener; there is no reader, no PData and no
        /// language subscription.
        /// </summary>
        private VMProfiler()
        {
            Init();
        }

        /// <summary>
        /// Every command's can-execute check reads Profiler.Instance.Status. The PropertyChanged
        /// subscription keeps this view model in step with the status of the shared Profiler.
        /// </summary>
        private void Init()
        {
            RelayCommandHelp = new RelayCommand(OnRunRelayCommandHelp, CanExecuteRelayCommandHelp);
            RelayCommandSave = new RelayCommand(OnRunRelayCommandSave, CanExecuteRelayCommandSave);
            RelayCommandOpen = new RelayCommand(OnRunRelayCommandOpen, CanExecuteRelayCommandOpen);
            RelayCommandAdd = new RelayCommand(OnRunRelayCommandAdd);

            RelayCommandStart = new RelayCommand(OnRunRelayCommandStart, CanExecuteRelayCommandStart);
            RelayCommandNext = new RelayCommand(OnRunRelayCommandNext, CanExecuteRelayCommandNext);
            RelayCommandPause = new RelayCommand(OnRunRelayCommandPause, CanExecuteRelayCommandPause);
            RelayCommandStop = new RelayCommand(OnRunRelayCommandStop, CanExecuteRelayCommandStop);

            Profiler.Instance.PropertyChanged += Instance_PropertyChanged;
        }

   

        private bool CanExecuteRelayCommandStop()
        {
            return Profiler.Instance.Status == Profiler.StatusE.Started || Profiler.Instance.Status == Profiler.StatusE.Paused;
        }

        private bool CanExecuteRelayCommandPause()
        {
            return Profiler.Instance.Status == Profiler.StatusE.Started;
        }

        private bool CanExecuteRelayCommandNext()
        {
            return Profiler.Instance.Status == Profiler.StatusE.Started || Profiler.Instance.Status == Profiler.StatusE.Paused;
        }

        /// <summary>
        /// Start is allowed in Completed, Paused, ProfileLoaded and Stopped, but not in NotReady or
        /// Started. In Paused it acts as resume (see OnRunRelayCommandStart).
        /// </summary>
        private bool CanExecuteRelayCommandStart()
        {
            return Profiler.Instance.Status == Profiler.StatusE.Completed || Profiler.Instance.Status == Profiler.StatusE.Paused || Profiler.Instance.Status == Profiler.StatusE.ProfileLoaded || Profiler.Instance.Status == Profiler.StatusE.Stopped;
        }
        /// <summary>
        /// Sets OP_IsRunning only when entering running mode; it is never cleared here. The Stopped
        /// and Completed status handlers clear it.
        /// </summary>
        public void ChangeDialogMode(DataGridColumnsE mode)
        {
            _dialogMode = mode;
            RefreshColumns();
            if (_dialogMode == DataGridColumnsE.ColumnsInRunningMode)
            {
                OP_IsRunning = true;
            }
        }

        /// <summary>
        /// Reacts only to the "Status" property. Stopped and Completed both return to edit mode,
        /// reset row status and set LastRunInfo to a localized word. Started switches to running
        /// mode. Paused only shows the time and status areas and keeps the current mode. NotReady
        /// changes nothing. _dialogMode is set before RefreshColumns so the matching column set is
        /// published.
        /// </summary>
        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Status")
            {
                switch (Profiler.Instance.Status)
                {
                    case Profiler.StatusE.NotReady:
                        break;
                    case Profiler.StatusE.ProfileLoaded:
                        ClearStatus();
                        break;
                    case Profiler.StatusE.Stopped:
                        ShowStartTime = Visibility.Collapsed;
                        ShowStatus = Visibility.Collapsed;
                        LastRunInfo = ConfigLanguage.GetControlsText("Cancelled");
                        ClearStatus();

                        _dialogMode = DataGridColumnsE.ColumnsInEditMode;
                        OP_IsRunning = false;
                        RefreshColumns();

                        break;
                    case Profiler.StatusE.Started:
                        ShowStartTime = Visibility.Visible;
                        ShowStatus = Visibility.Visible;
                        LastRunInfo = string.Empty;

                        _dialogMode = DataGridColumnsE.ColumnsInRunningMode;
                        OP_IsRunning = true;
                        RefreshColumns();

                        break;
                    case Profiler.StatusE.Paused:
                        ShowStartTime = Visibility.Visible;
                        ShowStatus = Visibility.Visible;

                        break;
                    case Profiler.StatusE.Completed:
                        ShowStartTime = Visibility.Collapsed;
                        ShowStatus = Visibility.Collapsed;
                        LastRunInfo = ConfigLanguage.GetControlsText("Successfully");
                        ClearStatus();

                        _dialogMode = DataGridColumnsE.ColumnsInEditMode;
                        OP_IsRunning = false;
                        RefreshColumns();

                        break;
                }
            }
        }

        private void OnRunRelayCommandHelp()
        {
            MessageBox.Show(Description, "Profiler help", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private bool CanExecuteRelayCommandHelp()
        {
            return true;
        }

        /// <summary>
        /// The dialog result is not checked; an empty FileName stands for a cancelled dialog.
        /// Before writing, the start-at-time choice is passed to PData and the shared Profiler, and
        /// the Profiler is set up with the current data. Then both files are written.
        /// </summary>
        private void OnRunRelayCommandSave()
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "Profiler file|*.prf|All files (*.*)|*.*";
            dlg.Title = "Save a Profiler file";
            dlg.ShowDialog();

            if (dlg.FileName != "")
            {
                PData?.DoStartAtTime(DoStartAtTime, StartAtTime, -1);

                Profiler.Instance.Setup(BasicInstrumentReader, PropertyRecords, PData);

                Profiler.Instance.DoStartAtTime(DoStartAtTime, StartAtTime, null);

                PropertyRecords.Serialize(dlg.FileName);

                PData?.Serialize(dlg.FileName + ".newprofilerversion");
            }
        }

        /// <summary>
        /// Save needs at least one step row.
        /// </summary>
        private bool CanExecuteRelayCommandSave()
        {
            // Without adapter data (1-argument constructor) the step rows are the property records.
            return PData != null ? PData.Records.Records.Count > 0 : PropertyRecords.Records.Count > 0;
        }

        /// <summary>
        /// The set-point records are read from the chosen file, and the adapter data from the file
        /// of the same name plus ".newprofilerversion". The Profiler is then set up with the loaded
        /// data.
        /// </summary>
        private void OnRunRelayCommandOpen()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Profiler file|*.prf|All files (*.*)|*.*";
            dlg.Title = "Open a Profiler file";
            dlg.ShowDialog();

            if (dlg.FileName != "")
            {
                PropertyRecords.Deserialize(dlg.FileName);

                PData?.Deserialize(dlg.FileName + ".newprofilerversion");

                Profiler.Instance.Setup(BasicInstrumentReader, PropertyRecords, PData);
            }
        }

        /// <summary>
        /// Reads the backing field, so Open is disabled while OP_IsRunning is true.
        /// </summary>
        private bool CanExecuteRelayCommandOpen()
        {
            return !_isRunning;
        }

        /// <summary>
        /// Adds only to PropertyRecords, not to PData. The new row is built from the last row when
        /// one exists, otherwise it is an empty record.
        /// </summary>
        private void OnRunRelayCommandAdd()
        {
            if (PropertyRecords.Records.Any())
            {
                PropertyRecords.Records.Add(new Record<PropertyWithLanguage<PropertyKeysE>>(PropertyRecords.Records.Last()));
            }
            else
            {
                PropertyRecords.Records.Add(new Record<PropertyWithLanguage<PropertyKeysE>>());
            }
        }

        /// <summary>
        /// Any status other than Paused means a fresh start. If no scheduled start is set,
        /// StartAtTime becomes now, so LastRunInfo later shows the real start time. The Profiler is
        /// set up before Start. A paused run is resumed instead through GoAhead.
        /// </summary>
        private void OnRunRelayCommandStart()
        {
            if (Profiler.Instance.Status != Profiler.StatusE.Paused)
            {
                if (!DoStartAtTime)
                {
                    StartAtTime = DateTime.Now;
                }
                PData?.DoStartAtTime(DoStartAtTime, StartAtTime, -1);

                Profiler.Instance.Setup(BasicInstrumentReader, PropertyRecords, PData);

                Profiler.Instance.DoStartAtTime(DoStartAtTime, StartAtTime, null);

                ShowStartTime = Visibility.Visible;
                ShowStatus = Visibility.Visible;

                Profiler.Instance.Start(BasicInstrumentReader, PropertyRecords, PData);
            }
            else
            {
                // Adapter steps are re-timed from their records, set-point steps from their rows.
                if (PData != null) Profiler.Instance.UpdateStartTime2(); else Profiler.Instance.UpdateStartTime();

                ShowStartTime = Visibility.Visible;
                ShowStatus = Visibility.Visible;

                Profiler.Instance.GoAhead(BasicInstrumentReader, PropertyRecords, null);
            }
        }

        private void OnRunRelayCommandNext()
        {

            Profiler.Instance.Next();
        }

        private void OnRunRelayCommandPause()
        {

            Profiler.Instance.Pause();
        }


        /// <summary>
        /// The time and status areas are hidden at once. The Stopped status handler then resets the
        /// rows and the mode.
        /// </summary>
        private void OnRunRelayCommandStop()
        {
            ShowStartTime = Visibility.Collapsed;
            ShowStatus = Visibility.Collapsed;

            Profiler.Instance.Stop();
        }

        /// <summary>
        /// Resets every set-point row to Initialized. The Status property is taken by its enum
        /// value as a list index, so that key's position in each row must match its number.
        /// </summary>
        private void ClearStatus()
        {
            foreach (Record<PropertyWithLanguage<PropertyKeysE>> prop in PropertyRecords.Records)
            {


                prop.Properties[(int)PropertyKeysE.Status].Value = MSetPointBase.StatusE.Initialized;
                // The status text has no fixed position in a row; rows without one are left as they are.
                var statusText = prop.Properties.FirstOrDefault(p => p.Key == PropertyKeysE.StatusString);
                if (statusText != null) statusText.Value = LanguageMan.Instance.GetText(EldeTra.MVVM.Profiler.StatusE.Initialized.ToString());
            }
        }

        #endregion

        #region NewProfiler
        public ObservableCollection<DataGridColumn> ColumnCollection
        {
            get { return _columns; }
            set { _columns = value; RaisePropertyChanged(nameof(ColumnCollection)); }
        }

        /// <summary>
        /// Rebuilt by InitializeContextMenu with five command items and two separators. All items
        /// share one execute and one can-execute handler, which tell them apart by name.
        /// </summary>
        public List<ICommandItem> ContextItems { get; set; }
        public RelayCommand<object> ContextMenuCommand { get; set; }

        public void InitializeContextMenu()
        {
            ContextItems = new List<ICommandItem>
            {
                    new SimpleCommandItem("Delete")
                    {
                        Text = "Delete",
                        ToolTip = "Delete tooltip",
                        Command = new RelayCommand<object>(ExecuteContextMenuCommand, CanExecuteContextMenuCommand)
                    },
                    new SeparatorCommandItem(),
                    new SimpleCommandItem("AddBefore")
                    {
                        Text = "AddBefore",
                        ToolTip = "Add before tooltip",
                        Command = new RelayCommand<object>(ExecuteContextMenuCommand, CanExecuteContextMenuCommand)
                    },
                    new SimpleCommandItem("AddAfter")
                    {
                        Text = "AddAfter",
                        ToolTip = "Add after tooltip",
                        Command = new RelayCommand<object>(ExecuteContextMenuCommand, CanExecuteContextMenuCommand)
                    },
                    new SeparatorCommandItem(),
                    new SimpleCommandItem("MoveUp")
                    {
                        Text = "MoveUp",
                        ToolTip = "Move up tooltip",
                        Command = new RelayCommand<object>(ExecuteContextMenuCommand, CanExecuteContextMenuCommand)
                    },
                    new SimpleCommandItem("MoveDown")
                    {
                        Text = "MoveDown",
                        ToolTip = "Move down tooltip",
                        Command = new RelayCommand<object>(ExecuteContextMenuCommand, CanExecuteContextMenuCommand)
                    },
            };
        }
        /// <summary>
        /// The parameter is an object array: element 0 is the item name and element 2 is the row
        /// index. An unset index becomes -999 and fails the range check. MoveUp is refused on the
        /// first row and MoveDown on the last, so the Insert in ExecuteContextMenuCommand stays in
        /// range. For example, with 4 rows, MoveDown at index 3 is refused.
        /// </summary>
        private bool CanExecuteContextMenuCommand(object obj)
        {
            if (obj == null) { return false; }

            object[] items = obj as object[];
            string type = items[0].ToString();
            int index = items[2] == DependencyProperty.UnsetValue ? -999 : int.Parse(items[2].ToString());
            if (index < 0 || index >= PData.Records.Records.Count) { return false; }

            if (type == "MoveUp" || type == "MoveDown")
            {
                switch (type)
                {
                    case "MoveUp":
                        if (index == 0) { return false; }
                        break;

                    case "MoveDown":
                        if (index == PData.Records.Records.Count - 1) { return false; }
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Parameters use the same layout as CanExecuteContextMenuCommand. AddBefore puts a default
        /// record at the index and pushes the current row down; AddAfter puts it at index+1. For
        /// example, with 5 rows and index 2, AddBefore leaves the new row at 2 and the old row at
        /// 3.
        /// </summary>
        private void ExecuteContextMenuCommand(object obj)
        {
            object[] items = obj as object[];
            string type = items[0].ToString();
            int index = int.Parse(items[2].ToString());
            if (type == "AddBefore" || type == "AddAfter")
            {
                ObservableRecord record = PData.CreateDefault(9);
                switch (type)
                {
                    case "AddBefore":
                        PData.Records.Records.Insert(index, record);
                        break;

                    case "AddAfter":
                        PData.Records.Records.Insert(index+1, record);
                        break;
                }
            }

            if (type == "MoveUp" || type == "MoveDown")
            {
                // get item and remove it
                ObservableRecord item = PData.Records.Records.ElementAt(index);
                switch (type)
                {
                    case "MoveUp":
                        PData.Records.Records.RemoveAt(index);
                        PData.Records.Records.Insert(index - 1, item);
                        break;

                    case "MoveDown":
                        PData.Records.Records.RemoveAt(index);
                        PData.Records.Records.Insert(index + 1, item);
                        break;
                }
                return;
            }
            if (type == "Delete")
            {
                PData.Records.Records.RemoveAt(index);
                return;
            }
        }

        /// <summary>
        /// Rebuilds the columns and context menu, then publishes the language key through
        /// LanguageChanged.
        /// </summary>
        private void Instance_LanguageChangedEvent(object sender, LanguageMan.LanguageChangedEventArgs e)
        {

            RefreshColumns();
            LanguageChanged.Content = e.LanguageKey;

        }

        /// <summary>
        /// Does nothing without PData. Otherwise it rebuilds the columns for the current
        /// _dialogMode, reinitializes PData and recreates the context menu, in the same order as
        /// the constructor.
        /// </summary>
        private void RefreshColumns()
        {
            if (PData != null)
            {
                SetupColumnsDictionary();
                PData.Initialize(null,false);
                InitializeContextMenu();
            }
        }

        /// <summary>
        /// A new dictionary is made on each call with empty collections for both modes, so the
        /// caller's action always fills fresh collections. Both keys exist, so the lookup by
        /// _dialogMode always finds an entry.
        /// </summary>
        private void SetupColumnsDictionary()
        {
            _dataGridColumnsDictionary = new Dictionary<DataGridColumnsE, ObservableCollection<DataGridColumn>>();
            _dataGridColumnsDictionary[DataGridColumnsE.ColumnsInEditMode] = new ObservableCollection<DataGridColumn>();
            _dataGridColumnsDictionary[DataGridColumnsE.ColumnsInRunningMode] = new ObservableCollection<DataGridColumn>();
            _setupColumnsDictionaryAction.Invoke(_dataGridColumnsDictionary);

            ColumnCollection = _dataGridColumnsDictionary[_dialogMode];
        }
        #endregion

    }
}
