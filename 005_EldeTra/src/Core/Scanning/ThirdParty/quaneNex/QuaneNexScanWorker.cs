/*
 * Runs a background scan for quaneNex sensors, either once or repeatedly from a dispatcher timer.
 * Run and the timer start the worker's DoWork. When quaneNex is a known communication, DoWork
 * locks the cleaned serial port list, asks QuaneNexScan for sensor serials and reports each serial
 * not yet held by a virtual communication as a New result. A timer run can tick first after 100
 * ms, then at the set interval, and starts no scan on a tick while the previous one is busy.
 * ConnectionInfo collects serial connection parameters per identification request.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Threading;
using Gecko;
using NLog;

using EldeTra.DataView;
using EldeTra.instruments;
using DRASATIX.WPF.Tools.Communication;
using EldeTra.Core.Scanning.SerialCom;
using EldeTra.Core.Scannig;

namespace EldeTra.Core.Scanning.ThirdParty.quaneNex
{
    /// <summary>
    /// Background scan for quaneNex sensors; each sensor serial not yet known as a virtual
    /// communication is reported as a New result through progress, and the Completed result goes
    /// out as the work result.
    /// </summary>
    public class QuaneNexScanWorker : ScanWorkerBase
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        private IInstrumentsOverview _data;
        private string _portName;
        private ScanOrder _scanOrder = new ScanOrder();
        /// <summary>
        /// DispatcherTimer raises Tick on the dispatcher of the thread that created it, which here
        /// is the constructing thread.
        /// </summary>
        private DispatcherTimer _timer = new DispatcherTimer();
        public class TimerSettings
        {
            /// <summary>
            /// The defaults describe a single run. Run(int, bool) sets Once to false.
            /// </summary>
            public bool Once { get; set; } = true;
            public int IntervalInMs { get; set; } = Int32.MaxValue;
        }

        public QuaneNexScanWorker(IInstrumentsOverview data, string portName)
        {
            _data = data;
            _portName = portName;

            DoWork += Worker_DoWork;
        }

        public override bool Run()
        {
            // A null TimerSettings starts the worker once at once, with no timer.
            return Run(null);
        }

        public override bool Run(int intervalInMs, bool firstRunImmediately = true)
        {
            return Run(new TimerSettings { Once = false, IntervalInMs = intervalInMs }, firstRunImmediately);
        }

        private bool Run(TimerSettings timerSettings, bool firstRunImmediately = true)
        {
            // A run is refused while a scan is busy, and false tells the caller nothing was
            // started.
            if (IsBusy)
            {
                return false;
            }

            CancelAsync();

            if (timerSettings == null)
            {
                RunWorkerAsync();
            }
            else
            {
                _timer.Stop();
                // Example: Run(5000) ticks first after 100 ms, after which timer_Tick sets 5000
                // ms. With firstRunImmediately false, the first tick comes after 5000 ms.
                _timer.Interval = firstRunImmediately ? TimeSpan.FromMilliseconds(100) : TimeSpan.FromMilliseconds(timerSettings.IntervalInMs);
                // Removing the handler before adding it keeps a single handler when Run is called
                // several times.
                _timer.Tick -= timer_Tick;
                _timer.Tick += timer_Tick;
                // timer_Tick reads these settings back from Tag.
                _timer.Tag = timerSettings;
                _timer.Start();
            }
            return true;
        }

        public override void Cancel()
        {
            CancelAsync();
            // Stopping the timer prevents further ticks, while CancelAsync requests cancellation
            // of the worker.
            _timer.Stop();
        }

        public bool IsRunning
        {
            get { return IsBusy; }
        }

        /// <summary>
        /// If the previous scan is still busy when a tick arrives, no new scan is started.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            // On a busy worker this tick starts nothing, but the schedule below still advances.
            if (!IsBusy)
            {
                RunWorkerAsync();
            }

            var dispatcher = sender as DispatcherTimer;
            var settings = dispatcher.Tag as TimerSettings;
            if (settings.Once)
            {
                dispatcher.Stop();
            }
            else
            {
                // Replaces the 100 ms first interval with the set interval.
                dispatcher.Interval = TimeSpan.FromMilliseconds(settings.IntervalInMs);
            }
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The scan runs only when quaneNex is among the known communications; otherwise only the
            // Completed result is produced.
            if (_data.KnownCommunications.Any(i => i.Key == InstrumentCommunications.KeyE.quaneNex))
            {
                // The port list comes from the feature-set cleaning rules, and the used list from
                // the ports of connected instruments. The same two lists are passed to Unlock in
                // finally.
                List<string> portNames = new List<string>(LockableSerialPort.GetPortNamesExtended(Controller.Instance.FeatureSet.CommunicationSettings.SerialPortCommon.PortNamesSimpleCleaning,
                                                                                                  Controller.Instance.FeatureSet.CommunicationSettings.SerialPortCommon.PortNamesRegexCleaning));
                List<string> portNamesUsed = Controller.Instance.InstrumentsConnected.Select(i => i.PortName).ToList();
                // The cleaned port list and the ports of connected instruments are locked for the
                // scan and unlocked with the same lists afterwards. The unlock also runs when
                // FindSensors throws.
                SerialPortManager.Instance.Lock(portNames, portNamesUsed);
                try
                {

                ReportProgress(0, new ScanResult(ScanResult.ReasonE.ProgressOnly, "portName", null));

                // FindSensors reports its own percent through the callback. These progress results
                // carry no communication.
                List<string> sensors = QuaneNexScan.FindSensors((progress) => { ReportProgress(progress, new ScanResult(ScanResult.ReasonE.ProgressOnly, "portName", null)); });

                int progressCnt = 0;
                foreach (string sensor in sensors)
                {
                    progressCnt++;
                    // Only virtual communications are compared, by serial, so a sensor added in an
                    // earlier scan is not reported again.
                    var findings = Controller.Instance.KnownCommunications.Where(i => i.CommunicationType == InstrumentCommunicationType.Virtual);
                    if (findings == null || !findings.Any(i => (i as VirtualCommunication).Serial == sensor))
                    {
                        VirtualCommunication vCom = InstrumentCommunications.GetVirtualIC(InstrumentCommunications.KeyE.quaneNex, true) as VirtualCommunication;
                        vCom.Serial = sensor;
                        // The count includes known sensors and uses integer division: with three
                        // new sensors the reports are 33, 66 and 100. Known sensors produce no
                        // report.
                        ReportProgress(progressCnt * 100 / sensors.Count, new ScanResult(ScanResult.ReasonE.New, "portName", vCom));
                    }
                }

                }
                finally
                {
                    SerialPortManager.Instance.Unlock(portNames, portNamesUsed);
                }
            }
            // Set on every normal return, including when quaneNex is not known or no sensor is
            // found.
            e.Result = new ScanResult(ScanResult.ReasonE.Completed, "portName", null);
        }

        //=============================================================================================================================================================
        private class ConnectionInfo
        {
            public string IdnRequest { get; set; }
            public string Idn { get; set; }

            public int ReadTimeout { get; set; }
            public int WriteTimeout { get; set; }

            public int Baudrate { get; set; }
            public string TerminatorSend { get; set; }
            public string TerminatorReceive { get; set; }

            public string ConnectString { get; set; }

            /// <summary>
            /// Matches entries whose IdnRequest is among serCom's requests and whose baud rate,
            /// terminators and connect string are equal. With one match, that entry's timeouts are
            /// raised to the larger values. With no match, one entry per IdnRequest is added, all
            /// sharing serCom's settings. Two or more matches leave the list unchanged, so a first
            /// call with two requests adds two entries, and a later call with the same settings
            /// finds two and changes nothing.
            /// </summary>
            public static void AddIfNeeded(List<ConnectionInfo> infos, SerialCommunication serCom)
            {
                var findings = infos.Where(i => serCom.IdnRequests.Contains(i.IdnRequest) &&
                                                i.Baudrate == serCom.BaudRate &&
                                                i.TerminatorReceive == serCom.TerminatorReceive &&
                                                i.TerminatorSend == serCom.TerminatorSend &&
                                                i.ConnectString == serCom.ConnectRequest).ToList();
                if (findings.Count() <= 1)
                {
                    if (findings.Count() == 1)
                    {
                        if (findings[0].ReadTimeout < serCom.ReadTimeOut)
                        {
                            findings[0].ReadTimeout = serCom.ReadTimeOut;
                        }
                        if (findings[0].WriteTimeout < serCom.WriteTimeOut)
                        {
                            findings[0].WriteTimeout = serCom.WriteTimeOut;
                        }
                    }
                    else
                    {
                        foreach (string idn in serCom.IdnRequests)
                        {
                            infos.Add(new ConnectionInfo { IdnRequest = idn,
                                                           Idn = serCom.IdnConfirm,
                                                           Baudrate = serCom.BaudRate,
                                                           ReadTimeout = serCom.ReadTimeOut,
                                                           WriteTimeout = serCom.WriteTimeOut,
                                                           TerminatorSend = serCom.TerminatorSend,
                                                           TerminatorReceive = serCom.TerminatorReceive,
                                                           ConnectString = serCom.ConnectRequest
                            });
                        }
                    }
                }
            }
        }
    }
}
