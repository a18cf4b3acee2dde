/*
 * Holds a list of smart devices for a WPF view model, together with an injected ICommunication, a
 * source string and an instrument set, and runs TelegramLib calls that read, write, initialize and
 * export smart-device parameters. Each public operation takes a shared ProgressMessages, returns
 * false at once if that object already holds errors, and otherwise returns whether it is still
 * free of errors, so several calls can be chained on one messages object. Progress is reported
 * through two nested Progress objects: ProgressInfo steps a head bar for each operation, and
 * SubProgressInfo shows the library's per-call progress callback. Composite operations pass
 * skipHeadProgress = true to their inner calls, so only the outer call sets Working, Success or
 * Error, while the inner steps still advance the shared bar. The Set methods fill in the fields
 * that every operation reads, and while no communication is set, ReadAll, Write and Initialize
 * send nothing to any device.
 */
using DRASATIX.WPF.Tools.Communication;
using Syncfusion.Data.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Xml.Serialization;
using TelegramLib;
using static TelegramLib.TelegramCommunication;

namespace DRASATIX.WPF.Tools.UserControls.SmartDevice
{
    /// <summary>
    /// This is a class for representing a list of SmartDevices
    /// </summary>
    public class MSmartDevices : INotifyPropertyChanged
    {
        /// <summary>
        /// State for one bindable progress bar, using change notifications inherited from its base:
        /// a status, a two-level action text, and a min/max/value range that a timer can zero after
        /// an operation ends.
        /// </summary>
        public class Progress : ProgressMessages
        {
            /// <summary>
            /// Outcome shown on the bar; switching to Ready or Working clears the collected
            /// messages, while Success and Error keep them for display.
            /// </summary>
            public enum StatusE : int
            {
                Ready = 0,
                Working,
                Success,
                Error,
            }

            private string _action = "";
            private string _subAction = "";
            /// <summary>
            /// One-shot timer started by ClearProgressBar; its tick zeroes the range, and the
            /// Update it calls stops the timer again, so it fires only once.
            /// </summary>
            private System.Windows.Threading.DispatcherTimer _clearTimer;
            public Progress(StatusE status = StatusE.Ready, string action = "", string subAction = "", int min = 0, int max = 0, int value = 0)
            {
                _clearTimer = new System.Windows.Threading.DispatcherTimer();
                _clearTimer.Tick += Dt_Tick;

                // The timer is created before this first Update because Update stops it; the
                // defaults give an empty bar in the Ready state.
                Update(status, action, subAction, min, max, value);
            }

            private StatusE _status;
            public StatusE Status
            {
                get
                {
                    return _status;
                }
                set
                {
                    // The early return means that assigning the same status neither clears
                    // messages nor raises a notification.
                    if (_status == value)
                        return;

                    _status = value;
                    // Starting or resetting an operation drops the previous run's messages.
                    if (_status == StatusE.Ready || _status == StatusE.Working)
                        this.ClearMessages();
                    OnPropertyChanged("Status");
                }
            }
            public string Action
            {
                get
                {
                    return _action;
                }

                set
                {
                    _action = value;
                    OnPropertyChanged("Action");
                    // ActionCombined is computed from both texts, so each text setter also raises
                    // it.
                    OnPropertyChanged("ActionCombined");
                }
            }
            public string SubAction
            {
                get
                {
                    return _subAction;
                }

                set
                {
                    _subAction = value;
                    OnPropertyChanged("SubAction");
                    OnPropertyChanged("ActionCombined");
                }
            }
            public string ActionCombined
            {
                get
                {
                    // Example: Action "Read all" and SubAction "Get smart devices" give "Read all
                    // (Get smart devices)"; with an empty SubAction only "Read all" is shown, and
                    // a null Action gives "".
                    if (!string.IsNullOrEmpty(_subAction))
                        return _action + " (" + _subAction + ")";

                    return _action ?? "";
                }
            }
            private int _min;
            public int Min
            {
                get
                {
                    return _min;
                }
                set
                {
                    _min = value;
                    OnPropertyChanged("Min");
                }
            }
            private int _max;
            public int Max
            {
                get
                {
                    return _max;
                }
                set
                {
                    _max = value;
                    OnPropertyChanged("Max");
                }
            }
            private int _value;
            public int Value
            {
                get
                {
                    return _value;
                }
                set
                {
                    _value = value;
                    OnPropertyChanged("Value");
                }
            }

            /// <summary>
            /// Core overload; every other Update funnels into it and passes the stored values for
            /// whatever it leaves out.
            /// </summary>
            public void Update(StatusE status, string action, string subAction, int min, int max, int value)
            {
                // A pending delayed reset is stopped first, so a clear scheduled by an earlier
                // operation cannot zero the bar of the next one.
                _clearTimer.Stop();

                // Status is set before the texts, so a switch to Ready or Working clears old
                // messages before the new step is shown.
                Status = status;
                Action = action;
                SubAction = subAction;
                Min = min;
                Max = max;
                Value = value;
            }

            /// <summary>
            /// Overloads with increment count on from the stored value: with Value 2, increment
            /// true gives 3 and false keeps 2; Min and Max stay unchanged.
            /// </summary>
            public void Update(StatusE status, string action, string subAction, bool increment) { Update(status, action, subAction, _min, _max, increment ? (_value + 1) : _value); }
            public void Update(StatusE status, string action, string subAction, int value) { Update(status, action, subAction, _min, _max, value); }

            /// <summary>
            /// Overloads without a status keep the current one; the shorter lists below also keep
            /// Action or the range, whichever their parameters leave out.
            /// </summary>
            public void Update(string action, string subAction, int min, int max, int value) { Update(_status, action, subAction, min, max, value); }
            public void Update(string action, string subAction, bool increment) { Update(_status, action, subAction, _min, _max, increment ? (_value + 1) : _value); }
            public void Update(string action, string subAction, int value) { Update(_status, action, subAction, _min, _max, value); }

            public void Update(string subAction, int min, int max, int value) { Update(_status, _action, subAction, min, max, value); }
            public void Update(string subAction, bool increment) { Update(_status, _action, subAction, _min, _max, increment ? (_value + 1) : _value); }
            public void Update(string subAction, int value) { Update(_status, _action, subAction, _min, _max, value); }

            public void Update(int min, int max, int value) { Update(_status, _action, _subAction, min, max, value); }
            public void Update(int value) { Update(_status, _action, _subAction, _min, _max, value); }

            public void Update(StatusE status, string action, string subAction) { Update(status, action, subAction, _min, _max, _value); }
            public void Update(string action, string subAction) { Update(_status, action, subAction, _min, _max, _value); }
            public void Update(string subAction) { Update(_status, _action, subAction, _min, _max, _value); }
            /// <summary>
            /// Optionally fills the bar, then schedules the zeroing tick; the delay is capped at
            /// 1000 ms, so 3000 becomes 1000 while 500 stays 500.
            /// </summary>
            public void ClearProgressBar(bool fill, int delayInMs = 1000) { if (fill) Value = Max; _clearTimer.Interval = new TimeSpan(0, 0, 0, 0, (delayInMs > 1000 ? 1000 : delayInMs)); _clearTimer.Start(); }

            private void Dt_Tick(object sender, EventArgs e)
            {
                // Only the range and value are reset; status and texts stay, so the final outcome
                // remains readable. This call also stops the timer.
                Update(_status, _action, _subAction, 0, 0, 0);
            }
        }
        /// <summary>
        /// Head bar shared by all operations: the outermost call sets Working and a range, each
        /// step adds one, and the call ends in Success or Error.
        /// </summary>
        [XmlIgnore]
        public Progress _progressInfo = new Progress(Progress.StatusE.Ready, "", "", 0, 0, 0);
        [XmlIgnore]
        public Progress ProgressInfo
        {
            get
            {
                return _progressInfo;
            }

            set
            {
                if (_progressInfo == value)
                    return;

                _progressInfo = value;
                OnPropertyChanged("ProgressInfo");
            }
        }

        /// <summary>
        /// Second bar, fed by the library's progress callback during Write and Initialize and
        /// zeroed when that call returns.
        /// </summary>
        [XmlIgnore]
        public Progress _subProgressInfo = new Progress(Progress.StatusE.Ready, "", "", 0, 0, 0);
        [XmlIgnore]
        public Progress SubProgressInfo
        {
            get
            {
                return _subProgressInfo;
            }

            set
            {
                if (_subProgressInfo == value)
                    return;

                _subProgressInfo = value;
                OnPropertyChanged("SubProgressInfo");
            }
        }

        /// <summary>
        /// Gets the instruments the smart devices are attached to
        /// </summary>
        private Instruments _instruments = new Instruments();
        /// <summary>
        /// Get-only; it is replaced by SetDestinations and, because ReadAll passes the field by
        /// ref, possibly by the TelegramLib calls there.
        /// </summary>
        public Instruments Instruments
        {
            get
            {
                return _instruments;
            }
        }

        /// <summary>
        /// Gets the ObservableCollection of SmartDevice: A list of all existing smart devices
        /// </summary>
        private ObservableCollection<TelegramLib.TelegramCommunication.SmartDevice> _smartDevices;
        public ObservableCollection<TelegramLib.TelegramCommunication.SmartDevice> SmartDevices
        {
            get
            {
                return _smartDevices;
            }
            set
            {
                // Assigning the same reference raises nothing; replacing the collection notifies
                // bindings, while Add and Remove are reported by the collection itself.
                if (_smartDevices == value)
                    return;
                _smartDevices = value;
                OnPropertyChanged("SmartDevices");
            }
        }

        /// <summary>
        /// One entry per instrument destination that reported at least one architecture; ReadAll
        /// rebuilds it.
        /// </summary>
        private ObservableCollection<Architecture> _architectures;
        public ObservableCollection<Architecture> Architectures
        {
            get
            {
                return _architectures;
            }

            set
            {
                // Unlike SmartDevices, this setter also notifies when the same collection is
                // assigned again.
                _architectures = value;
                OnPropertyChanged("Architectures");
            }
        }

        /// <summary>
        /// Both collections exist from construction, so operations and bindings need no null
        /// checks; XmlSerializer also relies on this parameterless constructor.
        /// </summary>
        public MSmartDevices()
        {
            _smartDevices = new ObservableCollection<TelegramLib.TelegramCommunication.SmartDevice>();
            _architectures = new ObservableCollection<Architecture>();
        }
        /// <summary>
        /// Source identifier passed as the first argument of every TelegramLib call.
        /// </summary>
        private string _source = "";
        
        /// <summary>
        /// Set the instance of communication
        /// </summary>
        /// <param name="serialPort">Port</param>
        public void SetCommunication(ICommunication serialPort)
        {
            _serialPort = serialPort;
        }
        /// <summary>
        /// Remains null until SetCommunication is called; until then ReadAll, Write and Initialize
        /// skip all device traffic and still report success unless messages already held errors.
        /// </summary>
        private ICommunication _serialPort = null;

        public void SetSource(string source)
        { 
            _source = source; 
        }
        public void SetDestinations(Instruments destinations)
        {
            _instruments = destinations;
        }
        public void SetExportDir(string exportPath)
        {
            _exportDir = exportPath;
        }
        /// <summary>
        /// Identify the main instrument; Export uses both values to build its folder names.
        /// </summary>
        public void SetMainInstrument(string id, string serial)
        {
            _family = id;
            _serialNumber = serial;
        }

        public string ExportDir { get { return _exportDir; } }
        private string _exportDir = "";
        public string Family { get { return _family; } }
        private string _family = "";
        public string SerialNumber { get { return _serialNumber; } }
        private string _serialNumber = "";

        /// <summary>
        /// Collect all architectures
        /// </summary>
        public ObservableCollection<SmartDeviceArchitecture> GetArchitectures(string destination)
        {
            // The destination match ignores case and takes the first entry; when no architectures
            // were read for that destination the result is null, not an empty collection.
            Architecture architecture = Architectures.FirstOrDefault(a => (string.Compare(a.Destination, destination, true) == 0));
            if (architecture == null)
                return null;

            return architecture.Architectures;
        }

        /// <summary>
        /// Read all smart devices at once, collects parameters for all existing interfaces
        /// </summary>
        /// <returns>False if something went wrong</returns>
        public bool ReadAll(ProgressMessages messages, bool skipHeadProgress)
        {
            // Shared guard: a null messages gets a local collection, so errors still decide the
            // return value but the caller never sees them; a collection that already holds errors
            // stops the call at once with false.
            if (messages == null)
                messages = new ProgressMessages();
            else if (messages.HasErrors)
                return !messages.HasErrors;

            // Range 0..4: each of the three steps below adds one and the final status update adds
            // the fourth, so a full run ends at 4 of 4.
            if (skipHeadProgress == false)
                ProgressInfo.Update(Progress.StatusE.Working, "Read all", "", 0, 4, 0);

            // The sub-steps advance ProgressInfo even when skipHeadProgress is true, and this is
            // how WriteAll counts them into its own range.
            if (_serialPort != null)
            {
                if (!messages.HasErrors)
                {
                    ProgressInfo.Update("Get smart devices", true);
                    // Passed by ref, so the call can fill or replace the instrument set that the
                    // next two steps use.
                    TelegramCommunication.GetSmartDevices(_source, ref _instruments, _serialPort, messages);
                }

                // Each step runs only if no earlier step added an error, so a failed device list
                // skips the parameter and architecture reads.
                if (!messages.HasErrors)
                {
                    ProgressInfo.Update("Get smart device parameters", true);
                    TelegramCommunication.GetSmartDeviceParmeters(_source, ref _instruments, _serialPort, messages);
                }

                if (!messages.HasErrors)
                {
                    ProgressInfo.Update("Get smart device architectures", true);
                    // Cleared before the loop, so instruments that now report nothing drop out of
                    // the list; ReadAll leaves SmartDevices itself untouched.
                    Architectures.Clear();
                    foreach (Instrument instrument in _instruments)
                    {
                        var readLock = new object();
                        List<SmartDeviceArchitecture> architectures = TelegramCommunication.GetArchitectures(_source, instrument.Destination, instrument.BoardLabel, _serialPort, messages);
                        // Instruments with a null or empty architecture list get no entry, so
                        // GetArchitectures returns null for them.
                        if(architectures != null && architectures.Count > 0)
                        {
                            lock (readLock)
                            {
                                Architecture architecture = new Architecture() {Destination = instrument.Destination};
                                architectures.ForEach(a => architecture.Architectures.Add(a));
                                Architectures.Add(architecture);
                            }
                        }
                    }
                }
            }

            // The final status step also advances the value; the bar is then filled and zeroed
            // after at most a second.
            if (skipHeadProgress == false)
            {
                if (!messages.HasErrors)
                    ProgressInfo.Update(Progress.StatusE.Success, "Read all", "", true);
                else
                    ProgressInfo.Update(Progress.StatusE.Error, "Read all", "", true);

                ProgressInfo.ClearProgressBar(true);
            }
            return !messages.HasErrors;
        }

        /// <summary>
        //  Collects parameters for an existing interface
        /// </summary>
        /// <param name="port">Port (e.g. ui1)</param>
        /// <returns>False if something went wrong</returns>
        public bool Read(string destination, string boardLabel, string port, ProgressMessages messages, bool reInitSmartDevices, bool skipHeadProgress)
        {
            // Same null and pre-existing-error guard as ReadAll.
            if (messages == null)
                messages = new ProgressMessages();
            else if (messages.HasErrors)
                return !messages.HasErrors;

            // Range 0..2: the parameter read and the final status update each add one.
            if (skipHeadProgress == false)
                ProgressInfo.Update(Progress.StatusE.Working, "Read", "", 0, 2, 0);

            // A null or empty port reads nothing, yet the call still reports Success when messages
            // has no errors.
            if (!string.IsNullOrEmpty(port))
            {
                // The port match ignores case and takes the first device with that port, whatever
                // its destination.
                TelegramLib.TelegramCommunication.SmartDevice smartDevice = SmartDevices.FirstOrDefault(d => (string.Compare(d.Port, port, true) == 0));
                // With reInitSmartDevices set, the old entry is removed and appended again with
                // refreshed parameters at the end of the list, or a fresh one is appended if none
                // existed. If the read then fails, the removed entry is
                // not restored. Without it, a device with this port must already be in
                // SmartDevices, and its Parameters are refilled in place so the bound object stays
                // the same.
                if (reInitSmartDevices == true && smartDevice != null)
                    SmartDevices.Remove(smartDevice);

                var readLock = new object();

                // Advances the shared bar even when Write or Initialize call this with
                // skipHeadProgress true.
                ProgressInfo.Update("Read parameters", true);
                DataGetSmartDeviceInfoResV1 res = TelegramCommunication.GetSmartDeviceInfo(_source,  destination, boardLabel, port, _serialPort, messages);
                // Apart from the removal above, SmartDevices stays unchanged when the response is
                // null or errors were recorded.
                if (res != null && !messages.HasErrors)
                {
                    lock (readLock)
                    {
                        // The new entry takes Destination and Port from the arguments and builds
                        // its parameters from the response; a null DeviceInfos list gives an empty
                        // parameter set.
                        TelegramLib.TelegramCommunication.SmartDevice nSmartDevice = new TelegramLib.TelegramCommunication.SmartDevice() { Destination = destination, Port = port, Parameters = new ObservableCollection<SmartDeviceInfo>() };
                        foreach (SmartDeviceInfo info in res.DeviceInfos ?? new List<SmartDeviceInfo>())
                            nSmartDevice.Parameters.Add(new SmartDeviceInfo(info));

                        // The new object is kept only when reInitSmartDevices found no old entry;
                        // otherwise just its parameters are copied into the old object.
                        if (reInitSmartDevices && smartDevice == null)
                            SmartDevices.Add(nSmartDevice);
                        else
                        {
                            // Calling Clear and then Add on the old object's collection lets
                            // bindings on its Parameters see the refreshed values.
                            smartDevice.Parameters.Clear();
                            foreach (SmartDeviceInfo info in nSmartDevice.Parameters)
                                smartDevice.Parameters.Add(info);
                            // Appended again after the earlier Remove, so a reinitialized device
                            // moves to the end of the list.
                            if (reInitSmartDevices)
                                SmartDevices.Add(smartDevice);
                        }
                    }
                }
            }

            if (skipHeadProgress == false)
            {
                if (!messages.HasErrors)
                    ProgressInfo.Update(Progress.StatusE.Success, "Read", "", true);
                else
                    ProgressInfo.Update(Progress.StatusE.Error, "Read", "", true);

                ProgressInfo.ClearProgressBar(true);
            }
            return !messages.HasErrors;
        }

        /// <summary>
        /// Clears the smart devices from the control
        /// </summary>
        /// <returns>False if something went wrong</returns>
        public bool Clear(ProgressMessages messages, bool skipHeadProgress)
        {
            // Same guard as the other operations.
            if (messages == null)
                messages = new ProgressMessages();
            else if (messages.HasErrors)
                return !messages.HasErrors;

            // Only the device list is emptied; Instruments, Architectures and the configured
            // source and export settings remain.
            SmartDevices.Clear();
            // Setting Ready clears ProgressInfo's messages only if the status was something else
            // before.
            if (skipHeadProgress == false)
                ProgressInfo.Update(Progress.StatusE.Ready, "", "");

            return !messages.HasErrors;
        }

        /// <summary>
        /// Writes the parameters of each device as two text files into a timestamped folder, and
        /// returns that run folder through exportDirWithoutSD.
        /// </summary>
        public bool Export(ProgressMessages messages, bool skipHeadProgress, out string exportDirWithoutSD)
        {
            // Assigned first, so the out parameter holds "" when the guard below returns early.
            exportDirWithoutSD = "";
            if (messages == null)
                messages = new ProgressMessages();
            else if (messages.HasErrors)
                return !messages.HasErrors;

            FolderBrowserDialog dialog = new FolderBrowserDialog();
            dialog.Description = "Please select a directory for the instrument config backup data";
            dialog.SelectedPath = _exportDir;

            // Cancelling the dialog keeps the previous export directory, and the export still goes
            // there.
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                _exportDir = dialog.SelectedPath;
            }
            // The time is taken once, so every device lands in the same run folder.
            DateTime now = DateTime.Now;
            // Example: export dir D, family F and serial 123 are combined with "123 <yyyyMMdd
            // HHmmss> SmartDevices", and each device then gets a subfolder named Id_Sn inside it.
            exportDirWithoutSD = Path.Combine(_exportDir, _family, _serialNumber + " " + now.ToString("yyyyMMdd HHmmss") + " SmartDevices");

            foreach (var sd in SmartDevices)
            {
                string exportDir = Path.Combine(_exportDir, Family, SerialNumber + " " + now.ToString("yyyyMMdd HHmmss") + " SmartDevices", sd.Id + "_" + sd.Sn);
                // CreateDirectory also creates any missing parent folders, so the run folder needs
                // no separate step.
                if (!Directory.Exists(exportDir))
                    Directory.CreateDirectory(exportDir);
                // Files are named after the port, e.g. ui1.txt with all columns and "ui1
                // KeyValue.txt" with Name=Value lines; WriteAllText replaces any existing file of
                // that name.
                string file = Path.Combine(exportDir, sd.Port + ".txt");
                string keyValueFile = Path.Combine(exportDir, sd.Port + " KeyValue.txt");

                // Header of a semicolon-separated table; each parameter below adds one row in the
                // same column order, with booleans in their default string form.
                string export = "Name;Value;Attribute;DataType;IsMandatory;IsOptional;IsReadOnly;Description" + System.Environment.NewLine;
                string keyValueExport = "Name=Value" + System.Environment.NewLine;
                foreach (SmartDeviceInfo param in sd.Parameters)
                {
                    export += param.Name + ";" + param.Value + ";" + param.Attribute + ";" + param.DataType + ";" + param.IsMandatory + ";" + param.IsOptional + ";" + param.IsReadOnly + ";" + param.Description + System.Environment.NewLine;
                    keyValueExport += param.Name + "=" + param.Value + System.Environment.NewLine;
                }
                System.IO.File.WriteAllText(file, export);
                System.IO.File.WriteAllText(keyValueFile, keyValueExport);
            }

            // Export sets no Working or Success status; it only returns the bar to Ready.
            if (skipHeadProgress == false)
                ProgressInfo.Update(Progress.StatusE.Ready, "", "");

            return !messages.HasErrors;
        }

        /// <summary>
        /// Writes all current smart devices (with their current properties) 
        /// </summary>
        /// <returns>False if something went wrong</returns>
        public bool WriteAll(ProgressMessages messages, bool readAfterWrite, bool skipHeadProgress)
        {
            // Same guard as the other operations.
            if (messages == null)
                messages = new ProgressMessages();
            else if (messages.HasErrors)
                return !messages.HasErrors;

            if (skipHeadProgress == false)
            {
                // One step for each device plus ReadAll's three and the final status step, so 3
                // devices give 7; with readAfterWrite, the Read inside each Write adds one more
                // step per device.
                int max = SmartDevices.Count + 4;
                ProgressInfo.Update(Progress.StatusE.Working, "Write all", "", 0, max, 0);
            }

            foreach (TelegramLib.TelegramCommunication.SmartDevice sd in SmartDevices)
            {
                // Inner calls skip their own status so only this method reports the outcome; once
                // one Write records an error, the remaining Writes and the ReadAll below return at
                // once.
                Write(sd, messages, readAfterWrite, true);
            }

            // Refreshes instruments and architectures after writing, whatever readAfterWrite is;
            // device parameters are refreshed only through readAfterWrite.
            ReadAll(messages, true);

            if (skipHeadProgress == false)
            {
                if (!messages.HasErrors)
                    ProgressInfo.Update(Progress.StatusE.Success, "Write all", "", true);
                else
                    ProgressInfo.Update(Progress.StatusE.Error, "Write all", "", true);

                ProgressInfo.ClearProgressBar(true);
            }

            return !messages.HasErrors;
        }

        /// <summary>
        /// Write parameters for an existing interface
        /// </summary>
        /// <param name="smartDevice">Communication objcet with port (e.g. ui1) and parameters</param>
        /// <returns>False if something went wrong</returns>
        public bool Write(TelegramLib.TelegramCommunication.SmartDevice smartDevice, ProgressMessages messages, bool readAfterWrite, bool skipHeadProgress)
        {
            // Same guard as the other operations.
            if (messages == null)
                messages = new ProgressMessages();
            else if (messages.HasErrors)
                return !messages.HasErrors;

            // Range 0..2: the write step and the final status update.
            if (skipHeadProgress == false)
                ProgressInfo.Update(Progress.StatusE.Working, "Write", "", 0, 2, 0);

            if (_serialPort != null)
            {
                // The device's parameters are gathered, in order, into the library's Parameters
                // collection for the set call.
                Parameters parameters = new Parameters();
                smartDevice.Parameters.ForEach(p => parameters.Add(p));

                ProgressInfo.Update(smartDevice.Port + ": Write parameters", true);
                // Library progress goes only to SubProgressInfo: the message becomes its
                // sub-action and the range its bar; the timeout and telegram arguments are not
                // used.
                CallbackProgress callbackProgress = (int min, int max, int value, int timeoutInMs, string message, Telegram telegram) => { SubProgressInfo.Update(message, min, max, value); };
                TelegramCommunication.SetSmartDeviceInfo(_source, smartDevice.Destination, smartDevice.BoardLabel, smartDevice.Port, parameters, _serialPort, messages, callbackProgress);
                // Zeroes the sub bar once the call returns, whether it succeeded or not.
                SubProgressInfo.Update(0, 0, 0);

                // Read refills this port's existing entry in place; it returns at once if the
                // write recorded errors, so nothing is read again after a failed write.
                if (readAfterWrite)
                    Read(smartDevice.Destination, smartDevice.BoardLabel, smartDevice.Port, messages, false, true);
            }

            if (skipHeadProgress == false)
            {
                if (!messages.HasErrors)
                    ProgressInfo.Update(Progress.StatusE.Success, "Write", "", true);
                else
                    ProgressInfo.Update(Progress.StatusE.Error, "Write", "", true);

                ProgressInfo.ClearProgressBar(true);
            }

            return !messages.HasErrors;
        }

        /// <summary>
        /// Initializes an existing interface with the given architecture
        /// </summary>
        /// <param name="selectedSmartDevice">Communication objcet with port (e.g. ui1) and parameters</param>
        /// <returns>False if something went wrong</returns>
        public bool Initialize(TelegramLib.TelegramCommunication.SmartDevice selectedSmartDevice, SmartDeviceArchitecture architecture, ProgressMessages messages, bool readAfterWrite, bool skipHeadProgress)
        {
            // Same guard as the other operations.
            if (messages == null)
                messages = new ProgressMessages();
            else if (messages.HasErrors)
                return !messages.HasErrors;

            if (skipHeadProgress == false)
                ProgressInfo.Update(Progress.StatusE.Working, "Initialize", "", 0, 2, 0);

            if (_serialPort != null)
            {
                // Step counted in the 0..2 range set above; the reread adds one more step when
                // readAfterWrite is set.
                ProgressInfo.Update(selectedSmartDevice.Port + ": Initialze", true);
                CallbackProgress callbackProgress = (int min, int max, int value, int timeoutInMs, string message, Telegram telegram) => { SubProgressInfo.Update(message, min, max, value); };
                // Of the architecture, only its Model and Version are sent.
                TelegramCommunication.SmartDeviceInitialize(_source, selectedSmartDevice.Destination, selectedSmartDevice.BoardLabel, selectedSmartDevice.Port, architecture.Model, architecture.Version, _serialPort, messages, callbackProgress);
                SubProgressInfo.Update(0, 0, 0);

                // Rereads only after an error-free initialize, keeping the device object and
                // refilling its parameters.
                if (messages.HasErrors == false && readAfterWrite)
                    Read(selectedSmartDevice.Destination, selectedSmartDevice.BoardLabel, selectedSmartDevice.Port, messages, false, true);
            }

            if (skipHeadProgress == false)
            {
                if (!messages.HasErrors)
                    ProgressInfo.Update(Progress.StatusE.Success, "Initialize", "", true);
                else
                    ProgressInfo.Update(Progress.StatusE.Error, "Initialize", "", true);

                ProgressInfo.ClearProgressBar(true);
            }

            return !messages.HasErrors;
        }

        /// <summary>
        /// Serialize the Object MSmartDevices
        /// </summary>
        /// <param name="smartDevices">the object to serialize</param>
        /// <param name="filePath">the resulting file path</param>
        public static void Serialize(MSmartDevices smartDevices, string filePath)
        {
            // Only public read-write members without XmlIgnore are written, such as SmartDevices
            // and Architectures; the get-only ExportDir, Family and SerialNumber and both progress
            // bars are left out.
            XmlSerializer serializer = new XmlSerializer(typeof(MSmartDevices));
            // StreamWriter creates the file, or overwrites it if it exists.
            TextWriter WriteFileStream = new StreamWriter(filePath);
            serializer.Serialize(WriteFileStream, smartDevices);
            WriteFileStream.Close();
        }
        /// <summary>
        /// Builds a sample with three devices on ports ui1 to ui3, each with five parameters marked
        /// mandatory, optional or read-only, writes it to a fixed file path and returns it.
        /// </summary>
        public static MSmartDevices GetDummyData()
        {
            MSmartDevices mSmartDevices = new MSmartDevices()
            {
                SmartDevices = new ObservableCollection<TelegramLib.TelegramCommunication.SmartDevice>()
                {
                    new TelegramLib.TelegramCommunication.SmartDevice()
                    {
                        Port = "ui1",
                        Parameters = new ObservableCollection<SmartDeviceInfo>()
                        {
                            new SmartDeviceInfo("name1_1", "value1_1", "dataType1_1", "description1_1", "Mandatory"),
                            new SmartDeviceInfo("name1_2", "value1_2", "dataType1_2", "description1_2", "Optional"),
                            new SmartDeviceInfo("name1_3", "value1_3", "dataType1_3", "description1_3", "ReadOnly"),
                            new SmartDeviceInfo("name1_4", "value1_4", "dataType1_4", "description1_4", "Mandatory"),
                            new SmartDeviceInfo("name1_5", "value1_5", "dataType1_5", "description1_5", "Optional")
                        }
                    },
                    new TelegramLib.TelegramCommunication.SmartDevice()
                    {
                        Port = "ui2",
                        Parameters = new ObservableCollection<SmartDeviceInfo>()
                        {
                            new SmartDeviceInfo("name2_1", "value2_1", "dataType2_1", "description2_1", "Mandatory"),
                            new SmartDeviceInfo("name2_2", "value2_2", "dataType2_2", "description2_2", "Optional"),
                            new SmartDeviceInfo("name2_3", "value2_3", "dataType2_3", "description2_3", "ReadOnly"),
                            new SmartDeviceInfo("name2_4", "value2_4", "dataType2_4", "description2_4", "Mandatory"),
                            new SmartDeviceInfo("name2_5", "value2_5", "dataType2_5", "description2_5", "Optional")
                        }
                    },
                    new TelegramLib.TelegramCommunication.SmartDevice()
                    {
                        Port = "ui3",
                        Parameters = new ObservableCollection<SmartDeviceInfo>()
                        {
                            new SmartDeviceInfo("name3_1", "value3_1", "dataType3_1", "description3_1", "Mandatory"),
                            new SmartDeviceInfo("name3_2", "value3_2", "dataType3_2", "description3_2", "Optional"),
                            new SmartDeviceInfo("name3_3", "value3_3", "dataType3_3", "description3_3", "ReadOnly"),
                            new SmartDeviceInfo("name3_4", "value3_4", "dataType3_4", "description3_4", "Mandatory"),
                            new SmartDeviceInfo("name3_5", "value3_5", "dataType3_5", "description3_5", "Optional")
                        }
                    }
                }
            };
            Serialize(mSmartDevices, "c:\\temp\\smartdevice.xml");
            return mSmartDevices;
        }

        /// <summary>
        /// Raised by the property setters of this class; the nested Progress raises its own
        /// notifications through its base.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Callers pass the names explicitly; CallerMemberName fills in the name only when a
        /// property calls this without one.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
