/*
 * Finds instruments by running background scan workers: an optional quaneNex worker and one worker
 * per serial port name that survives an encoding round-trip. Run builds the workers and two maps
 * keyed by connection name, one for progress and one for completion, then starts the workers. Each
 * progress report adds or replaces entries in AvailableInstruments or the controller's known
 * communications, then raises ProgressEvent with the summed percentage. The completion handler
 * sends a final ProgressEvent once every map entry is done. The IInstrumentsOverview members move
 * instruments between the available and connected collections and record auto-discovered ones in
 * the scan order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using EldeTra.Core.Scannig;
using EldeTra.DataView;
using EldeTra.instruments;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Communication;
using EldeTra.Core.Scanning.SerialCom;
using EldeTra.Core.Scanning.ThirdParty.quaneNex;

namespace EldeTra.Core.Scanning
{
    internal class Scanner : ObservableClass, IInstrumentsOverview
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        #region ProgressEventHandler stuff

        /// <summary>
        /// Subscribers get IsRunning true with a summed value and maximum while scanning, and
        /// IsRunning false with -1 for both when every worker has completed.
        /// </summary>
        public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);
        public event ProgressEventHandler ProgressEvent;

        public class ProgressEventArgs : EventArgs
        {
            public bool IsRunning { get; set; }
            public int ProgressValue { get; set; }
            public int ProgressMax { get; set; }

        }

        #endregion

        #region InstrumentDetected
        /// <summary>
        /// Raised by OnInstrumentDetected after each progress report that brings a new, invalid or
        /// replaced instrument.
        /// </summary>
        public event EventHandler InstrumentDetected;

        #endregion

        /// <summary>
        /// Rebuilt on each Run; the count sets ProgressMax, so every worker here needs matching
        /// entries in both maps.
        /// </summary>
        private List<ScanWorkerBase> _workers = new List<ScanWorkerBase>();

        /// <summary>
        /// Main entry point
        /// </summary>
        public void Run()
        {
            // If any worker from the previous scan is still busy, Run does nothing, so a running
            // scan's workers and maps are not cleared while their events can still arrive.
            foreach (var workers in _workers)
            { 
                if (workers.IsBusy)
                {
                    return;
                }
            }

            _workers.Clear();
            _percentageMap.Clear();
            _completedMap.Clear();

            // The two flags below decide which worker kinds are created; with both off, no worker
            // starts and no ProgressEvent is raised.
            var workflow = Controller.Instance.FeatureSet.WorkflowSettings.Scanner;

            if (workflow.EnableQuaneNexScan)
            {
                // The quaneNex worker uses this fixed key in the progress maps; a serial port with
                // the same name would clash with it.
                var portName = "portName";
                var worker = new QuaneNexScanWorker(this, portName);
                worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
                worker.ProgressChanged += Worker_ProgressChanged;
                // Both flags are set before the worker is started in the loop at the end of Run,
                // because a BackgroundWorker rejects ReportProgress and CancelAsync when they are
                // off.
                worker.WorkerReportsProgress = true;
                worker.WorkerSupportsCancellation = true;
                _workers.Add(worker);
                _percentageMap.Add(portName, 0);
                _completedMap.Add(portName, false);
            }

            if (workflow.EnableSerialComScan)
            {
                var onCleaningInvalid = false;
                var portList = LockableSerialPort.GetPortNamesExtended(Controller.Instance.FeatureSet.CommunicationSettings.SerialPortCommon.PortNamesSimpleCleaning, Controller.Instance.FeatureSet.CommunicationSettings.SerialPortCommon.PortNamesRegexCleaning);
                if (portList != null)
                {
                    foreach (var portName in portList)
                    {
                        try
                        {
                            // Encodes the name with the encoding returned for code page 0 and
                            // decodes it again; a name with characters that encoding cannot hold
                            // comes back different and is skipped.
                            var decodedString = Encoding.GetEncoding(0).GetString(Encoding.GetEncoding(0).GetBytes(portName));
                            if (decodedString != portName)
                            {
                                
                                var bytes = Encoding.ASCII.GetBytes(portName);
                                var validCOM = new string ( Encoding.ASCII.GetChars(bytes));
                                onCleaningInvalid = true;
                                continue;
                            }
                            var worker = new SerialComScanWorker(this, portName);
                            worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
                            worker.ProgressChanged += Worker_ProgressChanged;
                            worker.WorkerReportsProgress = true;
                            worker.WorkerSupportsCancellation = true;
                            _workers.Add(worker);
                            // Dictionary.Add throws on a name already present; the catch below
                            // reports it in a message box and the loop moves on to the next port.
                            _percentageMap.Add(portName, 0);
                            _completedMap.Add(portName, false);
                        }
                        catch (Exception ex)
                        {
                            ShowMessage("Setup scanner for port " + portName + ". Exception: " + ex.Message);
                        }
                    }
                }
                // One warning covers all skipped names, so the user sees a single dialog however
                // many ports failed the check.
                if (onCleaningInvalid)
                {
                    ShowWarning(
                        "Unicode characters in COM portname detected! Unable to scan this serial port" + Environment.NewLine +
                          "Please" + Environment.NewLine +
                         "- open instrument connection dialog and select COM listbox to view invalid portname" + Environment.NewLine +
                         "- Open .\\Settings\\FeatureSettings.xml and modify SerialPortCommon options" + Environment.NewLine +
                         "to modify invalid COM portname (or disable serial port scanning).", "EldeTra: Serial port scanner warning");
                }
            }

            // Workers are started only after all of them are registered, so every connection name
            // is already in both maps when the first event arrives.
            foreach (var workers in _workers)
            {
                workers.Run();
            }
        }

        private static void ShowMessage(string text)
        {
            System.Windows.MessageBox.Show(text);
        }

        private static void ShowWarning(string text, string caption)
        {
            System.Windows.MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Main exit point
        /// </summary>
        public void Cancel()
        {
            // Forwards cancellation to every worker of the current scan; an empty list makes this
            // a no-op.
            foreach (var workers in _workers)
            {
                workers.Cancel();
            }
        }

        /// <summary>
        /// Raise ProgressEvent
        /// </summary>
        /// <param name="e"></param>
        private void OnProgress(ProgressEventArgs e)
        {
            if (ProgressEvent != null)
                ProgressEvent(this, e);
        }

        #region IInstrumentsOverview

        /// <summary>
        /// Exposed through IInstrumentsOverview and never filled inside this class.
        /// </summary>
        public ObservableCollection<InstrumentCommunication> KnownCommunications { get; internal set; } = new ObservableCollection<InstrumentCommunication>();

        /// <summary>
        /// Instruments moved here by InstrumentHasBeenConnected and taken out by
        /// InstrumentHasBeenDisconnected.
        /// </summary>
        public ObservableCollection<ConcreteCommunication> InstrumentsConnected { get; internal set; } = new ObservableCollection<ConcreteCommunication>();

        /// <summary>
        /// Filled by new scan results, and entries are replaced by connection name on invalid or
        /// replaced results.
        /// </summary>
        public ObservableCollection<ConcreteCommunication> AvailableInstruments { get; internal set; } = new ObservableCollection<ConcreteCommunication>();

        public void OnInstrumentDetected()
        {
            Logger.Debug("OnInstrumentDetected");
            // The scan-order update below runs only when the event has a subscriber.
            if (InstrumentDetected != null)
            {
                InstrumentDetected(this, EventArgs.Empty);
                foreach (ConcreteCommunication iosp in AvailableInstruments)
                { 
                    // For example, a serial instrument whose AutoDiscover is nonzero has its key
                    // and port marked true in the scan order, while a non-serial or zero entry is
                    // left alone.
                    if (iosp.Communication.CommunicationType == InstrumentCommunicationType.Serial)
                    {
                        var ios = iosp;
                        if (ios.Communication.AutoDiscover != 0)
                        {
                            _scanOrder.Update(ios.Communication.Key, ios.PortName, true);
                        }
                    }
                }
            }
        }

        public void InstrumentHasBeenConnected(ConcreteCommunication iosp)
        {
            // Matches by port name rather than by reference, so a different object for the same
            // port still removes the available entry before the new one is added to the connected
            // list.
            var component = AvailableInstruments.FirstOrDefault(i => i.PortName == iosp.PortName);
            if (component != null)
            {
                AvailableInstruments.Remove(component);
                
            }
            // The property name is only a signal for bound views to reload; there is no property
            // of that name here.
            RaisePropertyChanged("UpdateList");

            InstrumentsConnected.Add(iosp);
            if (iosp.Communication.AutoDiscover != 0)
                _scanOrder.Update(iosp.Communication.Key, iosp.PortName, true);

            Logger.Debug("InstrumentHasBeenConnected");
            // Builds a list such as "COM3/ COM4/ " only for the debug log below.
            string s = string.Empty;
            foreach (var ioss in InstrumentsConnected)
            {
                s += ioss.PortName + "/ ";
            }
            Logger.Debug("Num of InstrumentsConnected: " + InstrumentsConnected.Count.ToString() + "(" + s + ")");
            Logger.Debug("Num of KnownCommunications: " + KnownCommunications.Count.ToString());
            Logger.Debug("Num of AvailableInstruments: " + AvailableInstruments.Count.ToString());
        }


        public void InstrumentHasBeenDisconnected(ConcreteCommunication iosp)
        {
            // Moves the instrument back to the available list; it is added without checking
            // whether an entry for the same port is already there.
            AvailableInstruments.Add(iosp);
            RaisePropertyChanged("UpdateList");

            InstrumentsConnected.Remove(iosp);

            Logger.Debug("InstrumentHasBeenDisconnected");
            string s = string.Empty;
            foreach (var ioss in InstrumentsConnected)
            {
                s += ioss.PortName + "/ ";
            }
            Logger.Debug("Num of InstrumentsConnected: " + InstrumentsConnected.Count.ToString() + "(" + s + ")");
            Logger.Debug("Num of KnownCommunications: " + KnownCommunications.Count.ToString());
            Logger.Debug("Num of AvailableInstruments: " + AvailableInstruments.Count.ToString());
        }

        #endregion

        /// <summary>
        /// Scan order shared by OnInstrumentDetected and InstrumentHasBeenConnected; both call
        /// Update with key, port name and true.
        /// </summary>
        private ScanOrder _scanOrder = new ScanOrder();

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A result without a ScanResult leaves its map entries unchanged, so the final
            // ProgressEvent waits until some later completion finds no false left.
            ScanResult result = e.Result as ScanResult;
            if (result != null)
            {
                _percentageMap[result.ConnectionName] = 100;
                _completedMap[result.ConnectionName] = true;
            }

            // For example, with three workers and two completed, one false remains and nothing is
            // raised; the third completion raises IsRunning false.
            if (!_completedMap.ContainsValue(false))
            {
                OnProgress(new ProgressEventArgs { IsRunning = false, ProgressValue = -1, ProgressMax = -1 });
            }
        }

        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            var result = e.UserState as ScanResult;
            // The total is the sum of the last percentage from every worker, including completed
            // ones pinned at 100.
            _percentageMap[result.ConnectionName] = e.ProgressPercentage;
            var numApplicableCommunication = 0;
            foreach (var kvp in _percentageMap)
            {
                numApplicableCommunication += kvp.Value;
            }
            // For example, two workers at 50 and 100 give a value of 150 against a maximum of 200.
            var numMax = 100 * _workers.Count;

            if (result.Reason == ScanResult.ReasonE.New)
            {
                // A concrete result joins AvailableInstruments, while a virtual result goes into
                // the controller's KnownCommunications, not this class's collection.
                if (result.Instrument is EldeTra.DataView.ConcreteCommunication)
                {
                    AvailableInstruments.Add(result.Instrument as ConcreteCommunication);
                }
                else if (result.Instrument is VirtualCommunication)
                {
                    Controller.Instance.KnownCommunications.Add(result.Instrument as VirtualCommunication);
                }
                OnInstrumentDetected();
                RaisePropertyChanged("UpdateInstrumentList");

            }
            else if (result.Reason == ScanResult.ReasonE.Invalid || result.Reason == ScanResult.ReasonE.Replaced)
            {
                if (result.Instrument is ConcreteCommunication)
                {
                    // Replaces the entry whose port equals the connection name; if none matches,
                    // Remove gets null and removes nothing, and the new instrument is still added.
                    var instrument = AvailableInstruments.FirstOrDefault(i => i.PortName == result.ConnectionName);
                    AvailableInstruments.Remove(instrument);
                    AvailableInstruments.Add(result.Instrument as ConcreteCommunication);
                }
                if (result.Instrument is VirtualCommunication)
                {
                    Controller.Instance.KnownCommunications.Remove(result.Instrument as VirtualCommunication);
                }
                OnInstrumentDetected();
                RaisePropertyChanged("UpdateInstrumentList");

            }

            // Raised after every report, even one with no new or changed instrument.
            OnProgress(new ProgressEventArgs { IsRunning = true, ProgressValue = numApplicableCommunication, ProgressMax = numMax});
        }

        /// <summary>
        /// Both maps are keyed by connection name: the port name for serial workers, the fixed key
        /// for quaneNex.
        /// </summary>
        private Dictionary<string, bool> _completedMap = new Dictionary<string, bool>();
        /// <summary>
        /// Reset at the start of Run, filled with 0 or false per worker, and set to 100 or true on
        /// completion.
        /// </summary>
        private Dictionary<string, int> _percentageMap = new Dictionary<string, int>();

    }
}
