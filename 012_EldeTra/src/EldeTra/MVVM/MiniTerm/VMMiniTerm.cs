/*
 * Runs a serial terminal and script runner whose view model drives a tool window, a formatted
 * monitor document and a log file. One instance can be built standalone, with settings in
 * DRASATIXTerminal.cfg and a script path that the command line can override. It can also be built
 * around a Gecko4ScriptNRun reader or an ICommunicator. Each path goes through the same private
 * Initialize, which fills Comm, loads the send history and command tree and creates the relay
 * commands. Sending goes through WriteToCOM, which locks the port, logs TX and RX and formats both
 * for the monitor. A script runs on a worker thread through DoProcessing and reports back through
 * an IProgress callback into WriteResponse and ToLogFile. Whether the standalone flag is set
 * decides the title, where logs are written and whether settings are saved.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using EldeTra.MVVM.Instruments._Shared.MiniTerm;
using EldeTra.MVVM.Instruments._Shared.ParamAccess;
using EldeTra.MVVM.Instruments._Shared.ParamAccess.FileStorage;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Communication;
using DRASATIX.WPF.Tools.Controls;
using DRASATIX.WPF.Tools.Environment;
using DRASATIX.WPF.Tools.Interfaces;
using ScriptNRunLib;
using ScriptNRunLib.MiniTerm.NotepadPlus;
using DRASATIX.WPF.Tools.UserControls.MiniTerm;
using MMiniTerm = DRASATIX.WPF.Tools.UserControls.MiniTerm.MMiniTerm;
using Command = EldeTra.MVVM.Instruments._Shared.MiniTerm.MMiniTermCommands.Command;

namespace EldeTra.MVVM.MiniTerm
{
	/// <summary>
	/// Many properties raise change notifications by literal name. Renaming a property without
	/// updating its string silently breaks the binding.
	/// </summary>
	public class VMMiniTerm : ObservableClass, IScript, IFileStorage, IScriptNRun
	{
        /// <summary>
        /// Loaded only by the parameterless constructor, so it stays null otherwise; SaveConfig
        /// only touches it when the instance is standalone.
        /// </summary>
        private MiniTermConfig _config;
        /// <summary>
        /// The command tree model read from _miniTermDataPath; ExecuteSave writes the whole object
        /// back to the same file.
        /// </summary>
        private global::DRASATIX.WPF.Tools.UserControls.MiniTerm.MMiniTerm _miniTermData;

        /// <summary>
        /// Initialize runs before _standalone is set, so at that point the instance is still
        /// treated as embedded and _isLargeView is still false.
        /// </summary>
        public VMMiniTerm(List<Command> commands = null)
        {
            Initialize(commands);
            _standalone = true;

            _config = MiniTermConfig.Load("DRASATIXTerminal.cfg");

            _isScriptEnabled = _config.IsScriptEnabled;
            _scriptFilePath = _config.ScriptFilePath;
            // Index 0 is the executable itself, so a script path can only come from the first real
            // argument.
            string[] args = System.Environment.GetCommandLineArgs();
            if (args.Count() > 1)
            {
                string arg = args[1];
                // The check is case-insensitive and only looks at the ending, so both "run.MTS"
                // and "foomts" pass if the file exists.
                if (arg.ToLower().EndsWith("mts"))
                {
                    if (System.IO.File.Exists(arg))
                    {
                        // Assigning the field instead of ScriptFilePath skips SaveConfig and the
                        // change notification, so the config file is not rewritten during
                        // construction.
                        _scriptFilePath = arg;
                    }
                }
            }
        }

        /// <summary>
        /// Embedded constructor: _standalone stays false, so IsMiniTerm is true and logs go under
        /// the Gecko settings.
        /// </summary>
        public VMMiniTerm(Gecko4ScriptNRun geckoMiniTerm, List<Command> commands = null)
        {
            Initialize(geckoMiniTerm, null, commands);
        }

        /// <summary>
        /// Embedded constructor for an ICommunicator. GeckoMT stays null, and WriteToCOM then
        /// connects and disconnects around each send.
        /// </summary>
        public VMMiniTerm(ICommunicator communicator, List<Command> commands = null)
        {
            Initialize(null, communicator, commands);
        }

        #region Step 2: Call from ScriptNRun.exe (optional if running in Gecko environment) ========================================================

        /// <summary>
        /// Public overloads let a caller rebuild the instance after construction; each one funnels
        /// into the private three-argument version.
        /// </summary>
        public  void Initialize(List<Command> commands = null)
        {
            Initialize(null, null, commands);
        }

        public void Initialize(Gecko4ScriptNRun geckoMiniTerm, List<Command> commands = null)
        {
            Initialize(geckoMiniTerm, null, commands);
        }

        public void Initialize(ICommunicator communicator, List<Command> commands = null)
        {
            Initialize(null, communicator, commands);
        }

        /// <summary>
        /// Sets up the connection sources, loads persistent history and the command tree, and
        /// creates every relay command. Calling it again replaces the commands and reloads storage,
        /// but keeps an existing monitor document.
        /// </summary>
        private void Initialize(Gecko4ScriptNRun geckoMiniTerm, ICommunicator communicator, List<Command> commands = null)
        {
            this.GeckoMT = geckoMiniTerm;

            // Comm is only filled when it is still null, so a value set earlier wins; the Gecko
            // reader is tried before the communicator.
            if (!(Comm != null) && this.GeckoMT != null)
            {
                Comm = this.GeckoMT.Reader.Comm;
            }

            this.Communicator = communicator;

            if (!(Comm != null) && this.Communicator != null)
            {
                Comm = this.Communicator.Comm;
            }

            this.Commands = commands;

            // The history folder is built from the application directory and created on demand, so
            // the first run on a new machine still finds a place to save.
            string historyPath = System.IO.Path.Combine(DRASATIX.WPF.Tools.Environment.Directories.ApplicationDirectory, @"settings\MiniTerm\History");
            if (!Directory.Exists(historyPath))
                Directory.CreateDirectory(historyPath);

            // Each Gecko reader gets its own history file named after its comm key, e.g. "COM3"
            // gives "COM3.mth". Without a Gecko reader, all instances share History.mth.
            string id = (GeckoMT != null) ? GeckoMT.Reader.ConcreteCommKey + ".mth" : "History.mth";

            string fullPath = Path.Combine(historyPath, id);

            // Load must run before History is taken, because the bound collection is the one
            // inside the loaded storage object.
            MiniTermStorage = new MMiniTermStorage(fullPath);
            MiniTermStorage.Load();

            // History refers to the storage's collection itself, so inserts through
            // MiniTermStorage.History show up in the bound list without a separate notification.
            History = MiniTermStorage.History.HistoryCollection;

            // _miniTermDataPath begins with ".\", so it resolves against the current working
            // directory, unlike the history path above.
            _miniTermData = global::DRASATIX.WPF.Tools.UserControls.MiniTerm.MMiniTerm.Deserialize(_miniTermDataPath);
            VmCmdTree = new VmCommandTree(_miniTermData);

            this.SaveCommand = new RelayCommand(this.ExecuteSave, this.CanExecuteSave);
            this.DiscardCommand = new RelayCommand(this.ExecuteDiscard, this.CanExecuteDiscard);

            this.SendCommand = new RelayCommand(this.ExecuteSend, this.CanExecuteSend);

            this.RelayCommandCloseMiniTerm = new RelayCommand(OnRunRelayCommandCloseMiniTerm, CanExecuteRelayCommandCloseMiniTerm);

            this.SelectScriptFileCommand = new RelayCommand(this.ExecuteSelectScriptFileCommand, this.CanExecuteSelectScriptFileCommand);
            this.RunScriptFileCommand = new RelayCommand(this.ExecuteRunScriptFileCommand, this.CanExecuteRunScriptFileCommand);
            this.ClearScriptMonitorCommand = new RelayCommand(this.ExecuteClearScriptMonitorCommand, this.CanExecuteClearScriptMonitorCommand);

            this.RelayCommandSkipAction = new RelayCommand(OnRunRelayCommandSkipAction, CanExecuteRelayCommandSkipAction);

            this.RelayCommandFormatScript = new RelayCommand(this.OnRunRelayCommandFormatScript, this.CanExecuteRelayCommandFormatScript);
            this.RelayCommandNotepadPP = new RelayCommand(this.OnRunRelayCommandNotepadPP, this.CanExecuteRelayCommandNotepadPP);

            // Because the standalone constructor reaches this before any config is read,
            // _isLargeView is still false here and auto-clear starts enabled.
            IsAutoClearEnabled = !_isLargeView;

            // The command that places the tool window and the monitor document are view work,
            // made only where the main window is.
            if (EldeTra.Core.Controller.Instance.HasMainWindow)
            {
                InitializeView();
            }
        }

        private void InitializeView()
        {
            this.RelayCommandShowMiniTerm = new RelayCommand<Control>(OnRunRelayCommandShowMiniTerm, CanExecuteRelayCommandShowMiniTerm);
            // The document is only created when missing, so a repeated Initialize keeps the
            // monitor content already written.
            if (_responseText == null)
            {
                _responseText = new FlowDocument();
            }
        }

        private bool CanExecuteRelayCommandCloseMiniTerm()
        {
            return true;
        }

        private void OnRunRelayCommandCloseMiniTerm()
        {
            // IsLoaded is checked because a closed tool window object still exists but must not be
            // closed again.
            if (_mt != null && ToolWindow.IsLoaded)
            {
                ToolWindow.Close();
            }
        }

        private bool CanExecuteRelayCommandShowMiniTerm(Control control)
        {
            return true;
        }

        public void ShowMiniTerm()
        {
            // A closed window is never reopened; a fresh VMiniTermToolWindow is built instead,
            // otherwise the existing one only gets focus.
            if (_mt == null || (_mt != null && ToolWindow.IsLoaded == false))
            {
                _mt = new VMiniTermToolWindow(this);

                ToolWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

                ToolWindow.Show();
            }
            else
            {
                ToolWindow.Focus();
            }
        }

        private void OnRunRelayCommandShowMiniTerm(Control control)
        {
            // The window is placed under the nearest enclosing UserControl of the clicked control,
            // not under the control itself.
            UserControl tabItemOrExpander = VisualTree.FindParent<UserControl>(control);
            Point uiRelativePosition = tabItemOrExpander.PointToScreen(new Point(0, 0));

            if (_mt == null || (_mt != null && ToolWindow.IsLoaded == false))
            {
                _mt = new VMiniTermToolWindow(this);

                // Sits 19 units below the top of that UserControl and is centred on its width. For
                // example, at X = 100 with width 400 and window width 300, Left = 100 + 200 - 150
                // = 150.
                ToolWindow.Top = uiRelativePosition.Y + 19;
                ToolWindow.Left = uiRelativePosition.X + tabItemOrExpander.ActualWidth / 2 - ToolWindow.Width / 2;

                ToolWindow.Show();
            }
            else
            {
                ToolWindow.Focus();
            }
        }

        #endregion

        #region Step 3: Basic stuff for Script

        public RelayCommand RelayCommandSkipAction { get; private set; }
        public RelayCommand RelayCommandFormatScript { get; private set; }
        public RelayCommand RelayCommandNotepadPP { get; private set; }

        /// <summary>
        /// These four flags are passed straight into Script.FormatScript by the format command.
        /// </summary>
        private bool _ignoreInclude = true;
        public bool IgnoreInclude
        {
            get => _ignoreInclude;
            set
            {
                _ignoreInclude = value;
                RaisePropertyChanged("IgnoreInclude");
            }
        }

        private bool _useMultiline = true;
        public bool UseMultiline
        {
            get => _useMultiline;
            set
            {
                _useMultiline = value;
                RaisePropertyChanged("UseMultiline");
            }
        }

        private bool _useTabs = true;
        public bool UseTabs
        {
            get => _useTabs;
            set
            {
                _useTabs = value;
                RaisePropertyChanged("UseTabs");
            }
        }

        private bool _ignoreEmpties = true;
        public bool IgnoreEmpties
        {
            get => _ignoreEmpties;
            set
            {
                _ignoreEmpties = value;
                RaisePropertyChanged("IgnoreEmpties");
            }
        }
        /// <summary>
        /// When false, script progress reports still go to the log file but not to the monitor.
        /// </summary>
        public bool EnableLogToResponseWindow { get; set; } = true;

        private bool _isEnabled = true;
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                _isEnabled = value;
                RaisePropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// When LimitParagraphs is on, WriteResponse compares MaxParagraphs against the number of
        /// inlines in the single monitor paragraph, that is output lines and spacer runs, not
        /// paragraphs.
        /// </summary>
        private bool _limitParagraphs = false;
        public bool LimitParagraphs
        {
            get => _limitParagraphs;
            set
            {
                _limitParagraphs = value;
                RaisePropertyChanged("LimitParagraphs");
            }
        }

        private int _maxParagraphs = 100;
        public int MaxParagraphs
        {
            get => _maxParagraphs;
            set
            {
                _maxParagraphs = value;
                RaisePropertyChanged("MaxParagraphs");
            }
        }

        // The windows, the monitor document and the command taking a control are held as object: a
        // field of a WPF type keeps the class from loading where WPF is absent.
        private object _miniTermWindow;

        /// <summary>
        /// The window the MiniTerm's dialogs take as their owner.
        /// </summary>
        public Window MiniTermWindow
        {
            get { return (Window)_miniTermWindow; }
            set { _miniTermWindow = value; }
        }

        public MMiniTermStorage MiniTermStorage { get; set; }

        public RelayCommand SaveCommand { get; private set; }
        public RelayCommand DiscardCommand { get; private set; }
        public RelayCommand SendCommand { get; private set; }

        /// <summary>
        /// Read by Initialize and written by ExecuteSave; both use the same relative path.
        /// </summary>
        private string _miniTermDataPath = @".\settings\MiniTerm\MiniTerm.xml";

        private VmCommandTree _vmCmdTree;
        public VmCommandTree VmCmdTree
        {
            get => _vmCmdTree;
            set
            {
                _vmCmdTree = value;
                RaisePropertyChanged("VmCmdTree");
            }
        }

        private bool CanExecuteSave()
        {
            return this.HasChanges();
        }

        private void ExecuteSave()
        {
            // Edits are made on SelectedItemCopy and only copied into the real item here; the
            // whole tree is then written to disk, not just the changed node.
            VmCmdTree.SelectedItem.Modify(VmCmdTree.SelectedItemCopy);
            global::DRASATIX.WPF.Tools.UserControls.MiniTerm.MMiniTerm.Serialize(_miniTermData, _miniTermDataPath);
        }

        private bool CanExecuteDiscard()
        {
            return this.HasChanges();
        }

        private void ExecuteDiscard()
        {
            // Discarding replaces the edited copy with a fresh copy of the unchanged item, which
            // makes HasChanges false again.
            VmCmdTree.SelectedItemCopy = VmCmdTree.SelectedItem.Copy();
        }

        private bool CanExecuteSend()
        {
            // Sending needs an edit copy whose model holds a non-empty command string.
            return (VmCmdTree.SelectedItemCopy != null) && !String.IsNullOrEmpty(VmCmdTree.SelectedItemCopy.Model.Command);
        }

        private void ExecuteSend()
        {
            // The text currently in the send box goes into the history before it is replaced by
            // the selected command.
            MiniTermStorage.History.Insert(SendText);

            TextToJsonConverter c = new TextToJsonConverter();
            // The selected item's stored command is passed through TextToJsonConverter.ConvertBack
            // and becomes the new send text. The text is taken from SelectedItem, not from the
            // edited copy.
            SendText = c.ConvertBack(VmCmdTree.SelectedItem.Model.Command, typeof(string), null, CultureInfo.CurrentCulture).ToString();

            ToolWindow.SelectRequest();
        }

        private ObservableCollection<string> _history;
        public ObservableCollection<string> History
        {
            get => _history;
            set
            {
                _history = value;
                RaisePropertyChanged("History");
            }
        }

        private bool HasChanges()
        {
            // Save and Discard are both enabled only while this reports a difference between the
            // selected item and its edit copy.
            return VmCommand.HasChanges(VmCmdTree.SelectedItem, VmCmdTree.SelectedItemCopy);
        }


        private object _mt;

        /// <summary>
        /// Casts the object field on each access; it is null until a Show command has run.
        /// </summary>
        private VMiniTermToolWindow ToolWindow
        {
            get { return (VMiniTermToolWindow)_mt; }
        }

        private bool _standalone;
        /// <summary>
        /// IsStandalone and IsMiniTerm are two opposite views of the same field, so each setter
        /// raises both notifications to keep bindings to either one consistent.
        /// </summary>
        public bool IsStandalone
        {
            get => _standalone;
            set
            {
                _standalone = value;

                RaisePropertyChanged("IsStandalone");
                RaisePropertyChanged("IsMiniTerm");
            }
        }

        public bool IsMiniTerm
        {
            get => !_standalone;
            set
            {
                _standalone = !value;

                RaisePropertyChanged("IsMiniTerm");
                RaisePropertyChanged("IsStandalone");
            }
        }

        /// <summary>
        /// Set by Stop or by running the run command a second time. DoProcessing checks it after
        /// the script returns, and it can be read through GetStop.
        /// </summary>
        private bool _stop;
        public void Stop()
        {
            _stop = true;
        }

        private bool _isRunning;
        public bool IsRunning
        {
            get => _isRunning;
            set
            {
                _isRunning = value;
                RaisePropertyChanged("IsRunning");
            }
        }

        private bool _showProgress;
        public bool ShowProgress
        {
            get => _showProgress;
            set
            {
                _showProgress = value;
                RaisePropertyChanged("ShowProgress");
            }
        }

        private int _progressValue;
        public int ProgressValue
        {
            get => _progressValue;
            set
            {
                _progressValue = value;
                RaisePropertyChanged("ProgressValue");
            }
        }

        private int _progressMax;
        public int ProgressMax
        {
            get => _progressMax;
            set
            {
                _progressMax = value;
                RaisePropertyChanged("ProgressMax");
            }
        }

        private string _progressText = "Progress text (click to cancel)";
        public string ProgressText
        {
            get => _progressText;
            set
            {
                _progressText = value;
                RaisePropertyChanged("ProgressText");
            }
        }


        #endregion

        #region Step 4: Optional stuff, but does not work without it

        /// <summary>
        /// Only standalone instances persist these values. The IsLargeView, IsScriptEnabled,
        /// ScriptFilePath and Settings setters each call this, so every change rewrites the file.
        /// </summary>
        public void SaveConfig()
        {
            if (_standalone)
            {
                _config.IsLargeView = IsLargeView;
                _config.IsScriptEnabled = IsScriptEnabled;
                _config.ScriptFilePath = ScriptFilePath;

                _config.Serialize("DRASATIXTerminal.cfg");
            }
        }

        public RelayCommand RelayCommandCloseMiniTerm { get; private set; }
        private object _relayCommandShowMiniTerm;
        public RelayCommand<Control> RelayCommandShowMiniTerm
        {
            get { return (RelayCommand<Control>)_relayCommandShowMiniTerm; }
            private set { _relayCommandShowMiniTerm = value; }
        }
        public RelayCommand SelectScriptFileCommand { get; private set; }
        public RelayCommand RunScriptFileCommand { get; private set; }
        public RelayCommand ClearScriptMonitorCommand { get; private set; }
        public ICommunication Comm { get; set; }

        /// <summary>
        /// Used both in the window title and as the owner string passed to each new Script.
        /// </summary>
        private string GetOwner()
        {
            if (!_standalone)
                return "MiniTerm";

            return "ScriptNRun (1.0.0.9/ 2022/02/02) ";
        }

        public Gecko4ScriptNRun GeckoMT { get; set; }
        public ICommunicator Communicator { get; set; }

        public string Title
        {
            get
            {
                string Owner = GetOwner();

                if (_standalone)
                    return Owner;

                // The embedded title reads company, label and serial from GeckoMT.Reader, so it
                // depends on GeckoMT being set.
                return Owner + @": " + GeckoMT.Reader.ConcreteCommCompany + " | " + GeckoMT.Reader.ConcreteCommLabelExt + " | SN " + GeckoMT.Reader.ConcreteCommSerial;
            }
        }

        // Output ==================================================================================

        private string _sendText = "sn?";
        /// <summary>
        /// Initialised to "sn?" and overwritten by ExecuteSend with the selected command.
        /// </summary>
        public string SendText
        {
            get => _sendText;
            set
            {
                _sendText = value;
                RaisePropertyChanged("SendText");
            }
        }

        private object _responseText;
        public FlowDocument ResponseText
        {
            get => (FlowDocument)this._responseText;
            set
            {
                this._responseText = value;
                // The notification name raised here is "Document", while WriteResponse and
                // ClearResponse raise "ResponseText".
                base.RaisePropertyChanged("Document");

                //for scrolling auto
                this.HasNewLine = !this.HasNewLine;
            }
        }

        /// <summary>
        /// Plain report with text only; WriteResponse writes it with default styling.
        /// </summary>
        public class ReportInfoBase
        {
            public string Result { get; set; }

            public ReportInfoBase(string result)
            {
                Result = result;
            }
        }

        /// <summary>
        /// Carries styling as strings that WriteResponse turns into WPF values through
        /// InstructionEcho; each null field leaves that aspect at its default.
        /// </summary>
        public class ReportInfo : ReportInfoBase
        {
            public string Decoration { get; private set; }

            public string Foreground { get; private set; }

            public string Fontweight { get; private set; }

            public string Fontsize { get; private set; }

            public string Fontfamily { get; private set; }

            public string Fontstyle { get; private set; }

            public string SpaceSizeBefore { get; private set; }

            public string SpaceSizeAfter { get; private set; }

            public string ReplaceLastNParagraphs { get; private set; }

            public enum PresetE { DEBUG }

            public ReportInfo(string result, string foreground = null, string decoration = null, string fontweight = null, string fontsize = null, string fontfamily = null, string fontstyle = null, string spaceSizeBefore = null, string spaceSizeAfter = null, string replaceLastNParagraphs = null) : base(result)
            {
                this.Foreground = foreground;
                this.Decoration = decoration;
                this.Fontweight = fontweight;
                this.Fontsize = fontsize;
                this.Fontfamily = fontfamily;
                this.Fontstyle = fontstyle;
                this.SpaceSizeBefore = spaceSizeBefore;
                this.SpaceSizeAfter = spaceSizeAfter;
                this.ReplaceLastNParagraphs = replaceLastNParagraphs;
            }

            /// <summary>
            /// The preset constructor sets only colour and font, leaving every other styling field
            /// null.
            /// </summary>
            public ReportInfo(string result, PresetE preset) : base(result)
            {
                switch (preset)
                {
                    case PresetE.DEBUG:
                        this.Foreground = "Black";
                        this.Fontfamily = "Courier New";
                        break;
                }
            }
        }

        /// <summary>
        /// One NLog logger shared by all instances; it only records exceptions from a script run.
        /// </summary>
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Method-style accessors that follow: the setters go through the properties, so values set
        /// this way still raise change notifications for the progress bar.
        /// </summary>
        public int GetDelayBetweenCommandsInMs()
        {
            return DelayBetweenCommandsInMs;
        }

        /// <summary>
        /// Returns the monitor document as object, so a caller does not need a WPF type in its
        /// signature.
        /// </summary>
        public object GetResponseText()
        {
            return _responseText;
        }

        /// <summary>
        /// Set by the skip command; it can be read and reset through GetSkipAction and
        /// SetSkipAction.
        /// </summary>
        private bool _skipAction = false;

        public bool GetSkipAction()
        {
            return _skipAction;
        }

        public void SetSkipAction(bool value)
        {
            _skipAction = value;
        }

        public int GetProgressValue()
        {
            return ProgressValue;
        }

        public void SetProgressValue(int value)
        {
            ProgressValue = value;
        }

        public int GetProgressMax()
        {
            return ProgressMax;
        }

        public void SetProgressMax(int value)
        {
            ProgressMax = value;
        }

        public string GetProgressText()
        {
            return ProgressText;
        }

        public void SetProgressText(string value)
        {
            ProgressText = value;
        }

        public bool GetShowProgress()
        {
            return ShowProgress;
        }

        public void SetShowProgress(bool value)
        {
            ShowProgress = value;
        }

        public VMMiniTerm GetOwnerVM()
        {
            return this;
        }

        public bool GetStop()
        {
            return _stop;
        }

        public void SetStop(bool value)
        {
            _stop = value;
        }

        /// <summary>
        /// A ReportInfo is broken into its styling fields; any other ReportInfoBase is written with
        /// defaults only.
        /// </summary>
        public void WriteResponse(ReportInfoBase response)
        {
            if (response is ReportInfo)
            {
                ReportInfo responseInfo = (ReportInfo)response;
                WriteResponse(responseInfo.Result, responseInfo.Foreground, responseInfo.Decoration, responseInfo.Fontweight, responseInfo.Fontsize, responseInfo.Fontfamily, responseInfo.Fontstyle, responseInfo.SpaceSizeBefore, responseInfo.SpaceSizeAfter, responseInfo.ReplaceLastNParagraphs);
            }
            else
            {
                WriteResponse(response.Result);
            }
        }

        /// <summary>
        /// The document is cleared on the UI thread because DoProcessing can call this from a
        /// worker thread. The notification and toggle after it run on the calling thread.
        /// </summary>
        public void ClearResponse()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                ResponseText.Blocks.Clear();
            }));

            base.RaisePropertyChanged("ResponseText");

            //for scrolling auto
            HasNewLine = !HasNewLine;
        }

        /// <summary>
        /// Appends text to the first paragraph of the monitor, one Run per input line, with
        /// optional styling, spacing, replacement of earlier lines and trimming of old lines. The
        /// whole edit runs synchronously on the UI dispatcher, so worker-thread callers block until
        /// it is done.
        /// </summary>
        public void WriteResponse(string response, string foreground = null, string decoration = null, string fontweight = null, string fontsize = null, string fontfamily = null, string fontstyle = null, string spaceSizeBefore = null, string spaceSizeAfter = null, string replaceLastNParagraphs = null)
        {
            // A font size of "0" suppresses the write entirely, and a null response is ignored.
            if (fontsize == "0" || response == null)
            {
                return;
            }

            // A font size of "1" means the default size, so it is cleared here and no size is
            // applied.
            if (fontsize == "1")
            {
                fontsize = null;
            }

            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                // TrimEnd removes every trailing CR and LF character, not just one newline. For
                // example "a\r\n\r\n" becomes "a", so blank lines at the end are dropped.
                if (response.EndsWith(Environment.NewLine))
                {
                    response = response.TrimEnd(Environment.NewLine.ToCharArray());
                }

                System.Windows.Documents.Paragraph par = null;
                // Ensures there is a paragraph to write into; all output shares this first block.
                if (ResponseText.Blocks.Count == 0)
                {
                    par = new System.Windows.Documents.Paragraph();
                    ResponseText.Blocks.Add(par);
                }

                // Always writes into the first block, so any later blocks are never touched.
                par = ResponseText.Blocks.FirstBlock as System.Windows.Documents.Paragraph;

                // Splits on CRLF, CR and LF alike and keeps empty entries, so "a\n\nb" gives three
                // runs, the middle one empty.
                foreach (var responseText in response.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None))
                {
                    // Each line is trimmed of surrounding whitespace and gets its own newline, so
                    // leading indentation in the response is lost.
                    Inline inlineText = new System.Windows.Documents.Run(responseText.Trim() + Environment.NewLine);


                    // BrushConverter accepts names like "Red" or "#FF0000". The cast expects a
                    // SolidColorBrush result.
                    if (!String.IsNullOrEmpty(foreground))
                    {
                        inlineText.Foreground = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFromString(foreground);
                    }

                    if (!String.IsNullOrEmpty(decoration))
                    {
                        // Unknown decoration names give null here and leave the run undecorated.
                        System.Windows.TextDecorationCollection textDecorations = InstructionEcho.ToTextDecorationCollection(decoration);

                        if (textDecorations != null)
                        {
                            inlineText.TextDecorations = textDecorations;
                        }
                    }

                    if (!String.IsNullOrEmpty(fontweight))
                    {
                        inlineText.FontWeight = InstructionEcho.ToFontWeight(fontweight);
                    }

                    if (!String.IsNullOrEmpty(fontsize))
                    {
                        // A non-positive size from the converter is ignored, leaving the inherited
                        // font size.
                        double fSize = InstructionEcho.ToFontSize(fontsize);
                        if (fSize > 0)
                        {
                            inlineText.FontSize = fSize;
                        }
                    }

                    if (!String.IsNullOrEmpty(fontfamily))
                    {
                        System.Windows.Media.FontFamily fFamily = InstructionEcho.ToFontFamily(fontfamily);

                        if (fFamily != null)
                        {
                            inlineText.FontFamily = fFamily;
                        }
                    }

                    if (!String.IsNullOrEmpty(fontstyle))
                    {
                        inlineText.FontStyle = InstructionEcho.ToFontStyle(fontstyle);
                    }

                    // The spacer before a line is a run holding a space and a newline at the given
                    // size, so its font size sets the gap height.
                    if (!String.IsNullOrEmpty(spaceSizeBefore))
                    {
                        double sSize = InstructionEcho.ToFontSize(spaceSizeBefore);

                        if (sSize > 0)
                        {
                            Inline spaceText = new System.Windows.Documents.Run(Environment.NewLine);
                            spaceText.FontSize = sSize;
                            ((System.Windows.Documents.Run)spaceText).Text = " " + Environment.NewLine;
                            par.Inlines.Add(spaceText);
                        }
                    }

                    // Runs once per input line, before the new run is added. With 5 inlines and N
                    // = 2, the last 2 are removed and the new line takes their place. With 2
                    // inlines and N = 3, the paragraph is emptied.
                    if (!String.IsNullOrEmpty(replaceLastNParagraphs))
                    {
                        int lastN = InstructionEcho.ToInteger(replaceLastNParagraphs, "ReplaceLastNParagraphs");

                        if (lastN > 0)
                        {
                            if (par.Inlines.Count > 0)
                            {
                                if (par.Inlines.Count > lastN)
                                {
                                    for (int i = 0; i < lastN; i++)
                                    {
                                        par.Inlines.Remove(par.Inlines.Last());
                                    }
                                }
                                else
                                {
                                    par.Inlines.Clear();
                                }
                            }
                        }
                    }


                    // The spacer-after is added after the line itself, so it counts toward
                    // MaxParagraphs as well.
                    par.Inlines.Add(inlineText);

                    if (!String.IsNullOrEmpty(spaceSizeAfter))
                    {
                        double sSize = InstructionEcho.ToFontSize(spaceSizeAfter);

                        if (sSize > 0)
                        {
                            Inline spaceText = new System.Windows.Documents.Run(Environment.NewLine);
                            spaceText.FontSize = sSize;
                            ((System.Windows.Documents.Run)spaceText).Text = " " + Environment.NewLine;
                            par.Inlines.Add(spaceText);
                        }
                    }


                    // Removes the oldest inlines until the count fits. For example, with a limit
                    // of 100 and 105 inlines, the first 5 are dropped.
                    if (LimitParagraphs && MaxParagraphs > 0)
                    {
                        while (par.Inlines.Count > MaxParagraphs)
                        {
                            par.Inlines.Remove(par.Inlines.First());
                        }
                    }
                }

                base.RaisePropertyChanged("ResponseText");

                //for scrolling auto
                HasNewLine = !HasNewLine;
            }));
        }

        /// <summary>
        /// Flipped instead of set to a fixed value, so every write produces a change that the view
        /// can react to by scrolling.
        /// </summary>
        private bool _hasNewLine;
        public bool HasNewLine
        {
            get => this._hasNewLine;
            set
            {
                this._hasNewLine = value;
                base.RaisePropertyChanged("HasNewLine");
            }
        }

        /// <summary>
        /// Selects the "TX;" or "RX;" tag written by LogCom.
        /// </summary>
        public enum DirectionE { TX, RX }

        // ==================================================================================

        private bool _isLargeView;
        /// <summary>
        /// Setting this saves the config at once when standalone.
        /// </summary>
        public bool IsLargeView
        {
            get => _isLargeView;
            set
            {
                _isLargeView = value;

                SaveConfig();

                RaisePropertyChanged("IsLargeView");
            }
        }

        private bool _isAutoClearEnabled;
        public bool IsAutoClearEnabled
        {
            get => _isAutoClearEnabled;
            set
            {
                _isAutoClearEnabled = value;

                RaisePropertyChanged("IsAutoClearEnabled");
            }
        }

        /// <summary>
        /// Loaded from the config by the standalone constructor directly into the field; later
        /// changes go through SaveConfig.
        /// </summary>
        private bool _isScriptEnabled;
        public bool IsScriptEnabled
        {
            get => _isScriptEnabled;
            set
            {
                _isScriptEnabled = value;

                SaveConfig();

                RaisePropertyChanged("IsScriptEnabled");
            }
        }

        /// <summary>
        /// The placeholder text is not an existing file, so the run, format and Notepad++ commands
        /// stay disabled until a real path is chosen.
        /// </summary>
        private string _scriptFilePath = "[Please select]";
        public string ScriptFilePath
        {
            get => _scriptFilePath;
            set
            {
                _scriptFilePath = value;

                SaveConfig();

                RaisePropertyChanged("ScriptFilePath");
            }
        }

        /// <summary>
        /// Its InfoIfScriptFileDoesNotExists value picks the prefix DoProcessing writes when the
        /// script file is missing.
        /// </summary>
        private CustomSettings _settings = new CustomSettings();
        public CustomSettings Settings
        {
            get => _settings;
            set
            {
                _settings = value;

                SaveConfig();

                RaisePropertyChanged("Settings");
            }
        }


        /// <summary>
        /// Returned by GetDelayBetweenCommandsInMs; it is separate from the writeReadDelayInMs
        /// parameter of WriteToCOM.
        /// </summary>
        private int _delayBetweenCommandsInMs = 50;
        public int DelayBetweenCommandsInMs
        {
            get => _delayBetweenCommandsInMs;
            set
            {
                _delayBetweenCommandsInMs = value;
                RaisePropertyChanged("DelayBetweenCommandsInMs");
            }
        }

        private string _instrumentConfigBackupDirectory;
        public string InstrumentConfigBackupDirectory
        {
            get => _instrumentConfigBackupDirectory;
            set
            {
                _instrumentConfigBackupDirectory = value;
                RaisePropertyChanged("InstrumentConfigBackupDirectory");
            }
        }

        /// <summary>
        /// Button caption that ReadConfigAsync switches to "Cancel" for some instruments while a
        /// backup runs and restores afterwards.
        /// </summary>
        private string _saveCancelConfig = "Save (to)";
        public string SaveCancelConfig
        {
            get => _saveCancelConfig;
            set
            {
                _saveCancelConfig = value;
                RaisePropertyChanged("SaveCancelConfig");
            }
        }


        private string _status;
        public string Status
        {
            get => _status;
            set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }

        private string _progress;
        public string Progress
        {
            get => _progress;
            set
            {
                _progress = value;
                RaisePropertyChanged("Progress");
            }
        }

        private bool _isWholeWindowEnabled = true;
        public bool IsWholeWindowEnabled
        {
            get => _isWholeWindowEnabled;
            set
            {
                _isWholeWindowEnabled = value;
                RaisePropertyChanged("IsWholeWindowEnabled");
            }
        }

        public List<Command> Commands { get; set; }
        private string _configDirectoryTooltip = "Open instrument configuration directory";

        /// <summary>
        /// Fills the backup directory on first use: from the last created Script's Gecko settings
        /// if one exists, otherwise from GeckoMT. It then opens that folder in Explorer.
        /// </summary>
        public void OpenConfigDirectory()
        {
            if (String.IsNullOrEmpty(InstrumentConfigBackupDirectory))
            {
                if (ScriptObj != null)
                {
                    InstrumentConfigBackupDirectory = ScriptObj.GeckoMiniTerm.GeckoSettings.CommonInstrumentConfigBackupDirectory;
                }
                else
                {
                    InstrumentConfigBackupDirectory = GeckoMT.GeckoSettings.CommonInstrumentConfigBackupDirectory;
                }

            }

            StandardDialogs.OpenExplorer(InstrumentConfigBackupDirectory);
        }

        /// <summary>
        /// Updates and saves the Gecko settings only on OK. InstrumentConfigBackupDirectory on this
        /// instance is left as it was.
        /// </summary>
        public void ChangeInstrumentConfigBackupDirectory()
        {
            Gecko4ScriptNRun geckoService = null;

            if (ScriptObj != null)
            {
                geckoService = ScriptObj.GeckoMiniTerm;
            }
            else
            {
                geckoService = GeckoMT;
            }

            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.Description = "Please select a directory for the instrument config backup data";
            dialog.SelectedPath = geckoService.GeckoSettings.CommonInstrumentConfigBackupDirectory;

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                geckoService.GeckoSettings.CommonInstrumentConfigBackupDirectory = dialog.SelectedPath;
                geckoService.GeckoSettings.Serialize();
            }
        }

        /// <summary>
        /// Shows the current backup path on a second line when a Gecko reader exists.
        /// </summary>
        public string ConfigDirectoryTooltip
        {
            get
            {
                return GeckoMT != null ? _configDirectoryTooltip + Environment.NewLine + GeckoMT.GeckoSettings.CommonInstrumentConfigBackupDirectory : "Not supported!";
            }
        }

        //FileTransfer functionality ===================================================================
        public bool IsFileTransferRunning()
        {
            // Reads the transfer state from the Gecko reader's connection, not from Comm.
            return (GeckoMT.Reader.Comm.FileTransferStatus == ICommunication.FileTransferStatusE.Running);
        }

        public void StartFileTransfer()
        {
            if (!IsFileTransferRunning())
            {
                // The returned task is not awaited; progress and completion show through Progress,
                // Status and the bound button state.
                ReadConfigAsync(true, true);
            }
        }

        public void StopFileTransfer()
        {
            if (IsFileTransferRunning())
            {
                Progress = "";
                Status = "Cancelling";

                // Cancelling only sets the status flag on the connection. The running transfer has
                // to notice it and stop.
                GeckoMT.Reader.Comm.FileTransferStatus = ICommunication.FileTransferStatusE.Cancel;
            }
        }

        public bool IsSaveConfigSupported
        {
            get
            {
                // Support is decided by the concrete comm id of the Gecko reader; without one the
                // backup is always reported as unsupported.
                return GeckoMT == null ? false : FileStorageBase.IsSupported(GeckoMT.Reader.ConcreteCommId);
            }
        }

        public string SaveConfigSupportedInstruments
        {
            get
            {
                // Falls back to a general help text when the list is null or empty.
                List<string> instruments = FileStorageBase.GetSupportedInstruments();

                return (instruments != null && instruments.Count > 0) ? "Supported instruments:" + Environment.NewLine + string.Join(Environment.NewLine, instruments) : "Backup configuration parameters from the instrument to file. Make sure changed parameters are stored before backup has started!";
            }
        }

        private FileStorageBase _fileStorage = null;

        /// <summary>
        /// Detects the instrument type, switches the UI into a busy state, reads the configuration
        /// into the backup directory and returns the text produced by the storage. It returns an
        /// empty string if the instrument is not supported.
        /// </summary>
        public async Task<string> ReadConfigAsync(bool showInCommandView, bool showInMonitor, int writeReadDelayInMs = 50)
        {
            string result = "";
            List<string> responseHistory = new List<string>();

            // The factory probes the connection with the listed queries and collects the answers
            // in responseHistory; the identified type decides which storage class comes back.
            _fileStorage = FileStorageBase.CreateFileStorage(Comm, GeckoMT.Reader.ConcreteCommTerminatorSend, GeckoMT.Reader.ConcreteCommTerminatorReceive, ref responseHistory, "id?", "idn?", "sn?", 50);

            // A null result and FileStoragePF20 are both treated as unsupported here.
            if (_fileStorage != null && !(_fileStorage is FileStoragePF20))
            {
                // These two types keep the window usable and turn the save button into a cancel
                // button; all other types lock the whole window instead.
                if ((_fileStorage is FileStorageX73) || (_fileStorage is FileStorageHumiGen))
                {
                    SaveCancelConfig = "Cancel";
                }
                else
                {
                    IsWholeWindowEnabled = false;
                }

                // The backup directory is derived from the common setting and stored on the
                // instance so the monitor and the open-folder command show the same path.
                InstrumentConfigBackupDirectory = _fileStorage.GetBackupDirectory(GeckoMT.GeckoSettings.CommonInstrumentConfigBackupDirectory, true, true);

                try
                {
                    result = await _fileStorage.ReadConfigAsync(this, GeckoMT.Reader.Comm, GeckoMT.Reader.ConcreteCommTerminatorSend, GeckoMT.Reader.ConcreteCommTerminatorReceive, InstrumentConfigBackupDirectory, showInCommandView, showInMonitor, writeReadDelayInMs);
                }
                finally
                {
                    // The button text or the window state is restored even if the awaited read
                    // throws.
                    if ((_fileStorage is FileStorageX73) || (_fileStorage is FileStorageHumiGen))
                    {
                        SaveCancelConfig = "Save (to)";
                    }
                    else
                    {
                        IsWholeWindowEnabled = true;
                    }
                }
            }
            else
            {
                MessageBox.Show("Function not supported for this instrument! Supported instruments: DRASATIX x73", "Read configuration error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return result;
        }

        /// <summary>
        /// Progress text is always updated; the data only goes to the monitor when a main window
        /// exists, since the monitor document is made only there.
        /// </summary>
        public void FileTransferProgress(string report, string data)
        {
            Progress = report;
            // The monitor document is view work, made only where the main window is.
            if (EldeTra.Core.Controller.Instance.HasMainWindow)
            {
                WriteResponse(data);
            }
        }

        /// <summary>
        /// Convenience overload that discards the raw response and returns only the formatted TX/RX
        /// text.
        /// </summary>
        public string WriteToCOM(string s, bool showInCommandView, bool showInMonitor, string prefix = "", int writeReadDelayInMs = 50)
        {
            string responseText = "";

            return WriteToCOM(s, showInCommandView, showInMonitor, ref responseText, prefix, writeReadDelayInMs);
        }

        /// <summary>
        /// Appends one line per transfer to a raw traffic log. The file depends on the mode: the
        /// communicator's log folder, the Gecko log path with the serial number when embedded, or a
        /// file in the current directory when standalone.
        /// </summary>
        public void LogCom(DirectionE direction, string message)
        {
            string fullFileName = ".\\DRASATIXTerminal_RS232.log";

            if (Communicator != null)
            {
                fullFileName = System.IO.Path.Combine(Communicator.LogDirectory, "ScriptAndRun_"+Communicator.Label+".log");
            }
            else if(!_standalone)
            {
                fullFileName = System.IO.Path.Combine(GeckoMT.GeckoSettings.CommonLogPathExtended, "MiniTerm_RS232_" + GeckoMT.Reader.ConcreteCommSerial + ".log");
            }

            CreateDirectory(fullFileName, true);

            // Each line looks like "yyyy/MM/dd HH:mm:ss.fff;TX;message", with the message passed
            // through LockableSerialPort.ReplaceChars first.
            string header = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + ";";
            header += direction == DirectionE.TX ? "TX;" : "RX;";

            // The file is opened in append mode and closed for every line, so concurrent calls
            // each reopen it.
            using (StreamWriter sw = new StreamWriter(fullFileName, true))
            {
                sw.Write(header + LockableSerialPort.ReplaceChars(message) + Environment.NewLine);
            }
        }

        /// <summary>
        /// With isFilePath set, only the folder part of the path is created.
        /// </summary>
        private void CreateDirectory(string path, bool isFilePath = false)
        {
            if (isFilePath)
            {
                path = Path.GetDirectoryName(path);
            }

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Sends one command and reads the answer. It returns the TX and RX blocks formatted for
        /// display, passes the raw answer back through responseText, and returns null when no
        /// connection exists.
        /// </summary>
        public string WriteToCOM(string s, bool showInCommandView, bool showInMonitor, ref string responseText, string prefix = "", int writeReadDelayInMs = 50)
        {

            ICommunication iComm = null;
            string sendTerminator = "\r\n";
            string receiveTerminator = "\r\n";
            string result = "";

            try
            {
                // A communicator connection is opened for this call and closed again below, using
                // the default CRLF terminators.
                if (Communicator != null)
                {
                    iComm = Communicator.Comm;
                    iComm.Connect(true);
                }
                else if (GeckoMT != null)
                {
                    iComm = GeckoMT.Reader.Comm;
                    sendTerminator = GeckoMT.Reader.ConcreteCommTerminatorSend;
                    receiveTerminator = GeckoMT.Reader.ConcreteCommTerminatorReceive;
                }
                else
                {
                    // Without any connection the user gets a message box and null is returned
                    // before Lock, so Unlock below is never reached.
                    MessageBox.Show("Cannot send any data: No serial port opened!", "SerialPort error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return null;
                }

                showInCommandView = false;
                showInMonitor = true;
                
                // With prefix "A:", the TX label is "TX\tA:". The RX label below pads the prefix
                // with spaces so both blocks line up.
                string p = "TX\t" + (String.IsNullOrEmpty(prefix) ? "" : prefix);
                string displayText = FormatResponseText(s, p, p.Length, true, true);

                result = displayText;

                // The lock is taken under the name "MiniTerm" and released with the same name
                // after the exchange.
                iComm.Lock("MiniTerm");

                LogCom(DirectionE.TX, s);
                // The raw request and response are logged on both sides of the exchange, so a
                // failed read still leaves its TX line in the log.
                responseText = iComm.WriteAndRead(s, sendTerminator, receiveTerminator, 2, writeReadDelayInMs);
                LogCom(DirectionE.RX, responseText);

                // Spaces of the prefix's length replace the prefix so the RX text lines up under
                // the TX text.
                p = "RX\t" + (!String.IsNullOrEmpty(prefix) ? "".PadLeft(prefix.Length, ' ') : "");
                displayText = FormatResponseText(responseText, p, p.Length, true, true);

                result += displayText;
            }
            catch (Exception)
            {
            }

            // Exceptions from the exchange are swallowed, so result can hold only the TX block.
            // The disconnect for a communicator still runs.
            if (Communicator != null)
            {
                try
                {
                    iComm.Disconnect(true);
                }
                catch { }
            }

            // Unlock runs outside the try, after both the success and the caught-exception paths.
            iComm.Unlock("MiniTerm");

            return result;
        }

        /// <summary>
        /// Builds a header from optional date, optional time and prefix, puts it before the first
        /// line, and indents every further line by the header's length in spaces. Each output line
        /// ends with a newline.
        /// </summary>
        public string FormatResponseText(string s, string prefix, int numOfCharsForPrefix, bool withDate, bool withTime)
        {
            DateTime dt = DateTime.Now;

            // PadRight takes a total width. With "TX\t" (length 3) and a width of 3, the argument
            // is 0 and the prefix is kept unchanged. With an empty prefix, the header gets
            // numOfCharsForPrefix spaces.
            string time = (withDate ? dt.ToString("yyyy-MM-dd") + " " : "") + (withTime ? dt.ToString("HH:mm:ss.fff") + "\t" : "") + (!String.IsNullOrEmpty(prefix) ? prefix.PadRight(numOfCharsForPrefix - prefix.Length) : "".PadRight(numOfCharsForPrefix));
            // With date and time, the header is e.g. "yyyy-MM-dd HH:mm:ss.fff\tTX\t\t": the time
            // tab, the prefix and one more tab.
            time += (time.Length > 0 ? "\t" : "");
            // The continuation indent uses spaces, one for each header character, tabs included,
            // so it may not match the tabbed width on screen.
            string padding = "".PadRight(time.Length);
            // Only Environment.NewLine splits lines here, so a lone LF stays inside a single line.
            var substrings = s.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);


            string result = "";
            for (int i = 0; i < substrings.Length; i++)
            {
                result += (i == 0 ? time : padding) + substrings[i] + System.Environment.NewLine;
            }

            return result;
        }

        /// <summary>
        /// Replaced by each script run and by the format command; OpenConfigDirectory and
        /// ChangeInstrumentConfigBackupDirectory prefer its Gecko settings when set.
        /// </summary>
        public Script ScriptObj { private set; get; }

        private object _lockObj = new object();
        /// <summary>
        /// Serialised with a lock because progress callbacks and other callers can overlap; the
        /// message is written as given, without an added newline.
        /// </summary>
        public void ToLogFile(string message)
        {
            lock (_lockObj)
            {
                // The start time is fixed on the first call, so every later message from this
                // instance goes to the same timestamped file.
                if (_startTime == default(DateTime))
                {
                    _startTime = DateTime.Now;
                }

                string filePath = ".\\DRASATIXTerminal.log";
                string fileDir = ".\\";

                if (Communicator != null)
                {
                    fileDir = Communicator.LogDirectory;

                    filePath = System.IO.Path.Combine(fileDir, "ScriptNRun_" + Communicator.Label + "_" + _startTime.ToString("yyyyMMdd-HHmmss") + ".log");
                }
                else if (!_standalone)
                {
                    fileDir = GeckoMT.GeckoSettings.CommonLogPathExtended;

                    filePath = System.IO.Path.Combine(fileDir, "MiniTerm_" + GeckoMT.Reader.ConcreteCommSerial + "_" + _startTime.ToString("yyyyMMdd-HHmmss") + ".log");
                }


                if (!Directory.Exists(fileDir))
                {
                    Directory.CreateDirectory(fileDir);
                }

                // Opened in append mode per message; the folder is created first so the first
                // write can succeed.
                using (StreamWriter sw = new StreamWriter(filePath, true))
                {
                    sw.Write(message);
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread through Task.Run, which is why every monitor change is
        /// marshalled through Dispatcher.Invoke. IsRunning is reset on both branches. If the script
        /// throws, the calling command resets it.
        /// </summary>
        public void DoProcessing(IProgress<ReportInfoBase> progress)
        {
            // Clearing happens before anything is written, so the start or missing-file message is
            // the first thing the user sees.
            if (this.IsAutoClearEnabled)
            {
                this.ClearResponse();
            }

            if (!File.Exists(ScriptFilePath))
            {
                string header = "";

                // ErrorLevelE.No only removes the prefix; the missing-file message and "Script
                // skipped" are still written.
                switch (Settings.InfoIfScriptFileDoesNotExists)
                {
                    case CustomSettings.ErrorLevelE.No:
                        break;
                    case CustomSettings.ErrorLevelE.Warn:
                        header = @"Warning: ";
                        break;
                    case CustomSettings.ErrorLevelE.Error:
                        header = @"Error: ";
                        break;
                }

                WriteResponse(header + "Script " + System.IO.Path.GetFileName(ScriptFilePath) + " could not be started. File does not exist" + Environment.NewLine + ScriptFilePath + Environment.NewLine);
                WriteResponse("Script skipped" + Environment.NewLine);
            }
             else
            {
                WriteResponse("Script " + System.IO.Path.GetFileName(ScriptFilePath) + " started" + Environment.NewLine);

                // A fixed page size and one column as wide as the page minus padding keep long
                // lines from breaking into several columns in the monitor.
                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    ResponseText.PagePadding = new Thickness(10);
                    ResponseText.ColumnGap = 0.0;
                    ResponseText.PageWidth = 793.7007874015748;
                    ResponseText.PageHeight = 1122.51968503937;
                    ResponseText.ColumnWidth = ResponseText.PageWidth - ResponseText.PagePadding.Left - ResponseText.PagePadding.Right;

                }));

                // A new Script is built for every run with "{", "}" and ":" as its delimiters, and
                // it receives this instance so it can report back.
                ScriptObj = new Script(ScriptFilePath, GeckoMT, GetOwner(), "{", "}", ":");

                bool result = ScriptObj.RunScriptFile(progress, this);

                // The half-second pause lets posted progress reports reach the monitor before the
                // final status line is written.
                System.Threading.Thread.Sleep(500);


                // A stop request takes priority over the run's result, so a stopped run is never
                // reported as successful.
                if (_stop)
                {
                    WriteResponse("Script stopped" + Environment.NewLine);
                }
                else if (result)
                {
                    WriteResponse("Script finished successfully" + Environment.NewLine);
                }
                else
                {
                    WriteResponse("Script aborted because of error(s)" + Environment.NewLine);
                }
            }

            IsRunning = false;

        }

        /// <summary>
        /// Set once by the first ToLogFile call and used in that log's file name.
        /// </summary>
        private DateTime _startTime;

        private bool CanExecuteSelectScriptFileCommand()
        {
            return true;
        }

        /// <summary>
        /// The WinForms dialog is used; choosing a file sets ScriptFilePath, which also saves the
        /// config when standalone.
        /// </summary>
        private void ExecuteSelectScriptFileCommand()
        {
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.RestoreDirectory = false;
            dialog.Title = "Select a file";
            dialog.Multiselect = false;

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ScriptFilePath = dialog.FileName;
            }
        }

        private bool CanExecuteRunScriptFileCommand()
        {
            // The run button is also the stop button, so it stays enabled only while the script
            // file exists.
            return File.Exists(ScriptFilePath);
        }

        /// <summary>
        /// Acts as a toggle: while a run is active it only asks for a stop, otherwise it starts a
        /// new run.
        /// </summary>
        public async void ExecuteRunScriptFileCommand()
        {
            if (IsRunning)
            {
                _stop = true;
            }
            else
            {
                _stop = false;

                IsRunning = true;

                // Standalone runs point Directories' application directory at the script's folder
                // before the run starts, so code reading it during the run sees that folder.
                if(_standalone)
                {
                    Directories.SetApplicationDirectory(Path.GetDirectoryName(_scriptFilePath));
                }

                // Progress is created on the calling UI thread and posts each report back to it,
                // so the callback may touch the monitor directly.
                var progress = new Progress<ReportInfoBase>(result =>
                {

                    if (EnableLogToResponseWindow)
                    {
                        WriteResponse(result);
                    }

                    ToLogFile(result.Result);

                });

                try
                {
                    // DoProcessing blocks its worker thread for the whole script. The await keeps
                    // the UI responsive and brings any exception back here.
                    await Task.Run(() => DoProcessing(progress));
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Script run failed");
                    WriteResponse("Script aborted because of error(s)" + Environment.NewLine);
                }
                finally
                {
                    IsRunning = false;
                }
            }
        }

        /// <summary>
        /// Making a deep copy of FlowDocument
        /// </summary>
        /// <param name="source">The source FlowDocument</param>
        /// <returns>a deep copy of FlowDocument</returns>
        public static FlowDocument CloneContent(FlowDocument source)
        {
            // Copies the document by saving it as XAML into memory and parsing that back, so the
            // result shares no elements with the source.
            using (MemoryStream stream = new MemoryStream())
            {
                System.Windows.Markup.XamlWriter.Save(source, stream);
                // The stream is rewound after writing; without this, XamlReader would start
                // reading at the end.
                stream.Seek(0, SeekOrigin.Begin);
                return (FlowDocument)XamlReader.Load(stream);
            }
        }

        private bool CanExecuteClearScriptMonitorCommand()
        {
            // Clearing is only offered when the monitor holds at least one block.
            return (ResponseText.Blocks.Count > 0);
        }

        private void ExecuteClearScriptMonitorCommand()
        {
            ClearResponse();
        }

        private bool CanExecuteRelayCommandSkipAction()
        {
            return true;
        }

        private void OnRunRelayCommandSkipAction()
        {
            // Only raises the flag; it is read and reset through GetSkipAction and SetSkipAction.
            _skipAction = true;
        }

        private bool CanExecuteRelayCommandFormatScript()
        {
            return File.Exists(ScriptFilePath);
        }

        private void OnRunRelayCommandFormatScript()
        {
            // Formatting builds a fresh Script with the same delimiters as a run and replaces
            // ScriptObj.
            ScriptObj = new Script(ScriptFilePath, GeckoMT, GetOwner(), "{", "}", ":");

            if (ScriptObj.FormatScript(IgnoreInclude, UseMultiline, UseTabs, IgnoreEmpties))
            {
                MessageBox.Show("Success!", "ScriptNRun - Formatting", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show("Error!", "ScriptNRun - Formatting", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private bool CanExecuteRelayCommandNotepadPP()
        {
            return File.Exists(ScriptFilePath);
        }

        private void OnRunRelayCommandNotepadPP()
        {
            // The autocomplete file is written next to the script file under a fixed name.
            string dir = Path.GetDirectoryName(ScriptFilePath);

            if (ScriptNRunLib.MiniTerm.NotepadPlus.Tools.WriteNotepadPPAutoCompleteFile(Path.Combine(dir, "DRASATIXScriptNRunAutocomplete4NotepadPlusPlus.xml")))
            {
                MessageBox.Show("Success!", "ScriptNRun - Notepad++ config file export", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show("Error!", "ScriptNRun - Notepad++ config file export", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion
	}
}
