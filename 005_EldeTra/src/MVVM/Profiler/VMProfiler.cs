/*
 * View model for the profiler window. It holds the editable list of property records and exposes
 * commands to save, open, add, start, step, pause and stop, each forwarding to the shared
 * Profiler.Instance together with BasicInstrumentReader and PropertyRecords. Status changes raised
 * by that singleton are turned into button enable flags, visibility of the start-time and status
 * areas, the last-run text and a reset of every record's status. Open and a fresh Start call Setup
 * on the profiler before it runs, so the reader has to be assigned before those commands are used.
 */
using System;
using System.Linq;
using EldeTra.lib;
using DRASATIX.WPF.Tools.Command;
using System.Windows;
using EldeTra.lib.PropertyCollection;
using EldeTra.MVVM.Basic;
using EldeTra.settings;
using System.ComponentModel;

namespace EldeTra.MVVM.Profiler
{
    public class VMProfiler : ObservableClass
    {
        #region Properties

        /// <summary>
        /// Record list edited in the view, written to and read from .prf files and handed to the
        /// profiler. The setter replaces the whole instance and notifies the binding.
        /// </summary>
        private PropertyRecords<Record<PropertyWithLanguage<PropertyKeysE>>> _propertyRecords = new PropertyRecords<Record<PropertyWithLanguage<PropertyKeysE>>>();
        public PropertyRecords<Record<PropertyWithLanguage<PropertyKeysE>>> PropertyRecords
        {
            get
            {
                return _propertyRecords;
            }
            set
            {
                _propertyRecords = value;
                RaisePropertyChanged("PropertyRecords");
            }
        }

        /// <summary>
        /// Starts as DeepSkyBlue; no code in this class changes it.
        /// </summary>
        private System.Drawing.Color _statusColor = System.Drawing.Color.DeepSkyBlue;
        public System.Drawing.Color StatusColor
        {
            get
            {
                return _statusColor;
            }
            set
            {
                _statusColor = value;
                RaisePropertyChanged("StatusColor");
            }
        }

        /// <summary>
        /// Only Start is enabled at construction; the other three flags stay false until the
        /// profiler reports a Status change.
        /// </summary>
        private bool _isStartEnabled = true;
        public bool IsStartEnabled
        {
            get
            {
                return _isStartEnabled;
            }
            set
            {
                _isStartEnabled = value;
                RaisePropertyChanged("IsStartEnabled");
            }
        }

        private bool _isNextStepEnabled;
        public bool IsNextStepEnabled
        {
            get
            {
                return _isNextStepEnabled;
            }
            set
            {
                _isNextStepEnabled = value;
                RaisePropertyChanged("IsNextStepEnabled");
            }
        }

        private bool _isPauseEnabled;
        public bool IsPauseEnabled
        {
            get
            {
                return _isPauseEnabled;
            }
            set
            {
                _isPauseEnabled = value;
                RaisePropertyChanged("IsPauseEnabled");
            }
        }

        private bool _isStopEnabled;
        public bool IsStopEnabled
        {
            get
            {
                return _isStopEnabled;
            }
            set
            {
                _isStopEnabled = value;
                RaisePropertyChanged("IsStopEnabled");
            }
        }

        /// <summary>
        /// Start time and status areas stay collapsed until a run is started.
        /// </summary>
        private Visibility _showStartTime = Visibility.Collapsed;
        public Visibility ShowStartTime
        {
            get
            {
                return _showStartTime;
            }
            set
            {
                _showStartTime = value;
                RaisePropertyChanged("ShowStartTime");
            }
        }

        private Visibility _showStatus = Visibility.Collapsed;
        public Visibility ShowStatus
        {
            get
            {
                return _showStatus;
            }
            set
            {
                _showStatus = value;
                RaisePropertyChanged("ShowStatus");
            }
        }

        /// <summary>
        /// When false, Start overwrites StartAtTime with the click moment, so the profiler starts
        /// right away.
        /// </summary>
        private bool _doStartAtTime = false;
        public bool DoStartAtTime
        {
            get
            {
                return _doStartAtTime;
            }
            set
            {
                _doStartAtTime = value;
                RaisePropertyChanged("DoStartAtTime");
            }
        }

        /// <summary>
        /// Initialised at construction and also read by the LastRunInfo setter to show when the
        /// last run began.
        /// </summary>
        private DateTime _startAtTime = DateTime.Now;
        public DateTime StartAtTime
        {
            get
            {
                return _startAtTime;
            }
            set
            {
                _startAtTime = value;
                RaisePropertyChanged("StartAtTime");
            }
        }

        private string _lastRunInfo = string.Empty;
        public string LastRunInfo
        {
            get
            {
                return _lastRunInfo;
            }
            // Null or empty is stored unchanged so the text can be cleared. Any other value is
            // wrapped as "<localized LastRun>: value (StartAtTime - now)", both times as
            // yyyy-MM-dd HH:mm:ss, so the interval covers the last start up to the moment the
            // outcome is set.
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    _lastRunInfo = value;
                }
                else
                {
                    _lastRunInfo = $@"{ConfigLanguage.GetControlsText("LastRun")}: {value} ({StartAtTime.ToString("yyyy-MM-dd HH:mm:ss")} - {DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")})";
                }

                RaisePropertyChanged("LastRunInfo");
            }
        }

        /// <summary>
        /// Gets the RelayCommandSave.
        /// </summary>
        public RelayCommand RelayCommandSave { get; private set; }
        /// <summary>
        /// Gets the RelayCommandOpen.
        /// </summary>
        public RelayCommand RelayCommandOpen { get; private set; }
        /// <summary>
        /// Gets the RelayCommandAdd.
        /// </summary>
        public RelayCommand RelayCommandAdd { get; private set; }
        /// <summary>
        /// Gets the RelayCommandStart.
        /// </summary>
        public RelayCommand RelayCommandStart { get; private set; }
        /// <summary>
        /// Gets the RelayCommandNext.
        /// </summary>
        public RelayCommand RelayCommandNext { get; private set; }
        /// <summary>
        /// Gets the RelayCommandPause.
        /// </summary>
        public RelayCommand RelayCommandPause { get; private set; }
        /// <summary>
        /// Gets the RelayCommandStop.
        /// </summary>
        public RelayCommand RelayCommandStop { get; private set; }

        /// <summary>
        /// Passed to Setup, Start and GoAhead; stays null when the parameterless constructor is
        /// used.
        /// </summary>
        public MBasicInstrumentReaderWithProfiler BasicInstrumentReader { get; set; } = null;

        MSetPointsBase Collection = new MSetPointsBase();

        #endregion

        /// <summary>
        /// Stores the reader before Init so the command handlers can pass it on.
        /// </summary>
        public VMProfiler(MBasicInstrumentReaderWithProfiler basicInstrumentReader)
        {
            this.BasicInstrumentReader = basicInstrumentReader;
            Init();
        }

        /// <summary>
        /// Leaves BasicInstrumentReader null; only Init runs.
        /// </summary>
        private VMProfiler()
        {
            Init();
        }

        /// <summary>
        /// Builds all commands; only Save and Open get a CanExecute check. The subscription to the
        /// singleton is what keeps the buttons in step with the profiler's state.
        /// </summary>
        private void Init()
        {
            // Init Commands
            RelayCommandSave = new RelayCommand(OnRunRelayCommandSave, CanExecuteRelayCommandSave);
            RelayCommandOpen = new RelayCommand(OnRunRelayCommandOpen, CanExecuteRelayCommandOpen);
            RelayCommandAdd = new RelayCommand(OnRunRelayCommandAdd);
            RelayCommandStart = new RelayCommand(OnRunRelayCommandStart);
            RelayCommandNext = new RelayCommand(OnRunRelayCommandNext);
            RelayCommandPause = new RelayCommand(OnRunRelayCommandPause);
            RelayCommandStop = new RelayCommand(OnRunRelayCommandStop);

            Profiler.Instance.PropertyChanged += Instance_PropertyChanged;
        }

        /// <summary>
        /// Reacts only to "Status". Each case sets the full button state for that status, and the
        /// end states also reset every record's status.
        /// </summary>
        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Status")
            {
                switch (Profiler.Instance.Status)
                {
                    // NotReady leaves IsStartEnabled and both visibilities as they were.
                    case Profiler.StatusE.NotReady:
                        IsNextStepEnabled = false;
                        IsPauseEnabled = false;
                        IsStopEnabled = false;
                        break;
                    // A freshly loaded profile resets record statuses but does not touch
                    // LastRunInfo.
                    case Profiler.StatusE.ProfileLoaded:
                        IsStartEnabled = true;
                        IsNextStepEnabled = false;
                        IsPauseEnabled = false;
                        IsStopEnabled = false;

                        ClearStatus();
                        break;
                    // The localized "Cancelled" text goes through the LastRunInfo setter, which
                    // adds the start time and the current time.
                    case Profiler.StatusE.Stopped:
                        ShowStartTime = Visibility.Collapsed;
                        ShowStatus = Visibility.Collapsed;
                        IsStartEnabled = true;
                        IsNextStepEnabled = false;
                        IsPauseEnabled = false;
                        IsStopEnabled = false;

                        LastRunInfo = ConfigLanguage.GetControlsText("Cancelled");
                        ClearStatus();
                        break;
                    // The empty string bypasses the formatting in the setter and clears the
                    // last-run line while running.
                    case Profiler.StatusE.Started:
                        ShowStartTime = Visibility.Visible;
                        ShowStatus = Visibility.Visible;
                        IsStartEnabled = false;
                        IsNextStepEnabled = true;
                        IsPauseEnabled = true;
                        IsStopEnabled = true;

                        LastRunInfo = string.Empty;
                        break;
                    // Start is enabled again here because it resumes a paused run.
                    case Profiler.StatusE.Paused:
                        ShowStartTime = Visibility.Visible;
                        ShowStatus = Visibility.Visible;
                        IsStartEnabled = true;
                        IsNextStepEnabled = true;
                        IsPauseEnabled = false;
                        IsStopEnabled = true;
                        break;
                    // Same button layout as Stopped, but reports the localized "Successfully"
                    // text.
                    case Profiler.StatusE.Completed:
                        ShowStartTime = Visibility.Collapsed;
                        ShowStatus = Visibility.Collapsed;
                        IsStartEnabled = true;
                        IsNextStepEnabled = false;
                        IsPauseEnabled = false;
                        IsStopEnabled = false;

                        LastRunInfo = ConfigLanguage.GetControlsText("Successfully");

                        ClearStatus();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// The return value of ShowDialog is ignored. A new dialog starts with an empty FileName,
        /// so the check skips saving when the user cancels.
        /// </summary>
        private void OnRunRelayCommandSave()
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = "Profiler file|*.prf|All files (*.*)|*.*";
            dlg.Title = "Save a Profiler file";
            dlg.ShowDialog();
            if (dlg.FileName != "")
            {
                PropertyRecords.Serialize(dlg.FileName);
            }
        }

        /// <summary>
        /// Save is offered only when at least one record exists.
        /// </summary>
        private bool CanExecuteRelayCommandSave()
        {
            return PropertyRecords.Records.Count > 0;
        }

        /// <summary>
        /// Deserializes into the existing collection, then calls Setup so the profiler works on the
        /// loaded records; a cancelled dialog leaves both untouched.
        /// </summary>
        private void OnRunRelayCommandOpen()
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Profiler file|*.prf|All files (*.*)|*.*";
            dlg.Title = "Open a Profiler file";
            dlg.ShowDialog();
            if (dlg.FileName != "")
            {
                PropertyRecords.Deserialize(dlg.FileName);
                Profiler.Instance.Setup(BasicInstrumentReader, PropertyRecords);
            }
        }

        private bool CanExecuteRelayCommandOpen()
        {
            return true;
        }

        /// <summary>
        /// If records exist, the new record is built from the last one; otherwise it is a default
        /// record.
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
        /// Two paths depend on the profiler's status. Any status other than Paused runs a fresh
        /// Setup, then applies the schedule, then starts. From Paused the run continues through
        /// UpdateStartTime and GoAhead, without calling Setup again.
        /// </summary>
        private void OnRunRelayCommandStart()
        {
            if (Profiler.Instance.Status != Profiler.StatusE.Paused)
            {
                Profiler.Instance.Setup(BasicInstrumentReader, PropertyRecords);
                // Without a scheduled time, StartAtTime becomes now. The profiler and the later
                // LastRunInfo text then both use the click moment.
                if (!DoStartAtTime)
                {
                    StartAtTime = DateTime.Now;
                }
                // Passes the schedule flag and time before Start, so Start sees the chosen start
                // time.
                Profiler.Instance.DoStartAtTime(DoStartAtTime, StartAtTime, null);
                ShowStartTime = Visibility.Visible;
                ShowStatus = Visibility.Visible;
                Profiler.Instance.Start(BasicInstrumentReader, PropertyRecords);
            }
            else
            {
                Profiler.Instance.UpdateStartTime();
                ShowStartTime = Visibility.Visible;
                ShowStatus = Visibility.Visible;
                Profiler.Instance.GoAhead(BasicInstrumentReader, PropertyRecords);
            }
        }

        /// <summary>
        /// Advances the running profile by one step; enabled only while Started or Paused.
        /// </summary>
        private void OnRunRelayCommandNext()
        {
            Profiler.Instance.Next();
        }

        private void OnRunRelayCommandPause()
        {
            Profiler.Instance.Pause();
        }

        /// <summary>
        /// Hides the areas at once; the Stopped status handler hides them again and sets the
        /// cancelled text.
        /// </summary>
        private void OnRunRelayCommandStop()
        {
            ShowStartTime = Visibility.Collapsed;
            ShowStatus = Visibility.Collapsed;
            Profiler.Instance.Stop();
        }

        /// <summary>
        /// Puts every record's Status property back to Initialized. The index is the PropertyKeysE
        /// value cast to int, so each record's Properties must follow that enum's order.
        /// </summary>
        private void ClearStatus()
        {
            foreach (var record in PropertyRecords.Records)
            {
                record.Properties[(int)PropertyKeysE.Status].Value = MSetPointBase.StatusE.Initialized;
            }
        }
    }
}
