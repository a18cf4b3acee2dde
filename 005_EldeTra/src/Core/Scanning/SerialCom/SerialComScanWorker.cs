/*
 * Probes one serial port for known instruments on a background worker, either once or repeatedly
 * from a dispatcher timer. Each run reads the port's settings, builds a deduplicated list of
 * identification probes from the known serial communications, and sorts it so 115200 and 9600 baud
 * probes come first. If an instrument is already connected on the port it is reported at once;
 * otherwise the port is locked and each probe reconfigures, opens, writes and reads it until a
 * reply matches a known instrument. A match is refined through FindSubModel, its id and serial
 * number are queried and the result goes out through ReportProgress before the port is closed,
 * disposed and unlocked.
 */
using static EldeTra.Core.FeatureSettings.Common;
using EldeTra.DataView;
using EldeTra.instruments;
using DRASATIX.WPF.Tools.Communication;
using static EldeTra.Core.FeatureSettings.ComSettings;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Threading;
using EldeTra.Core.Scannig;

namespace EldeTra.Core.Scanning.SerialCom
{
    public class SerialComScanWorker : ScanWorkerBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// _data is needed to generate the known instruments ordered list.
        /// This list contains pure copies, but not instances on which
        /// this SerialComScanWorker instance should work, because the respective
        /// instrument could already been found by the SerialComScanWorker of a
        /// different port.
        /// </summary>
        private IInstrumentsOverview _data;

        /// <summary>
        /// Port this worker scans; it keys the port settings lookup, the SerialPortManager entry
        /// and the connected-instrument checks.
        /// </summary>
        private string _portName;

        /// <summary>
        /// Orders the known communications for this port before probes are built; that order
        /// decides which regex or IdnConfirm match wins later in the scan.
        /// </summary>
        private ScanOrder _scanOrder = new ScanOrder();

        /// <summary>
        /// Drives repeated runs; its Tag carries the TimerSettings that timer_Tick reads back, so
        /// Tag must be set before Start.
        /// </summary>
        private DispatcherTimer _timer = new DispatcherTimer();

        public SerialComScanWorker(IInstrumentsOverview data, String portName)
        {
            _data = data;
            _portName = portName;
            // Registered once here, so every RunWorkerAsync call, whether direct or from the
            // timer, runs Worker_DoWork.
            DoWork += Worker_DoWork;
        }

        public override bool Run()
        {
            // A null settings object makes the private overload start the worker a single time
            // without using the timer.
            return Run(null);
        }

        public override bool Run(int intervalInMs, bool firstRunImmediately = true)
        {
            // Once = false keeps the timer ticking; with firstRunImmediately the first tick comes
            // after 100 ms, otherwise after intervalInMs.
            return Run(new TimerSettings { Once = false, IntervalInMs = intervalInMs }, firstRunImmediately);
        }

        private bool Run(TimerSettings timerSettings, bool firstRunImmediately = true)
        {
            // Returns false without touching the timer while a scan runs, so a second call cannot
            // restart it mid-scan.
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
                // The short 100 ms first interval starts the first scan almost at once; timer_Tick
                // then switches to the configured interval.
                _timer.Interval = firstRunImmediately ? TimeSpan.FromMilliseconds(100) : TimeSpan.FromMilliseconds(timerSettings.IntervalInMs);
                // Removing before adding keeps exactly one timer_Tick subscription, even when Run
                // is called several times.
                _timer.Tick -= timer_Tick;
                _timer.Tick += timer_Tick;
                _timer.Tag = timerSettings;
                _timer.Start();
            }
            return true;
        }

        /// <summary>
        /// Stops further timer ticks and flags cancellation; a running scan ends at its next
        /// CancellationPending check.
        /// </summary>
        public override void Cancel()
        {
            CancelAsync();
            _timer.Stop();
        }

        /// <summary>
        /// Defaults describe a single run with a very long interval; the public Run overload
        /// replaces them with Once = false.
        /// </summary>
        public class TimerSettings
        {
            public bool Once { get; set; } = true;
            public Int32 IntervalInMs { get; set; } = Int32.MaxValue;
        }

        /// <summary>
        /// Mirrors IsBusy, which stays true from RunWorkerAsync until Worker_DoWork returns; an
        /// active timer between scans does not count as running.
        /// </summary>
        public Boolean IsRunning
        {
            get { return IsBusy; }
        }

        /// <summary>
        /// Starts a scan unless one is still running, so a slow scan just skips that tick. After
        /// each tick the interval is set from the Tag's settings, which replaces the 100 ms start
        /// interval; with Once set the timer stops instead.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            if (!IsBusy)
            {
                RunWorkerAsync();
            }
            var timer = sender as DispatcherTimer;
            var ts = timer.Tag as TimerSettings;
            if (ts.Once)
            {
                timer.Stop();
                return;
            }
            timer.Interval = TimeSpan.FromMilliseconds(ts.IntervalInMs);
        }

        /// <summary>
        /// One identification probe: the request string plus the line parameters to send it with.
        /// Idn holds the expected confirm of the communication that created it.
        /// </summary>
        private class ConnectionInfo
        {
            public String IdnRequest { get; set; }
            public String Idn { get; set; }
            public Int32 ReadTimeout { get; set; }
            public Int32 WriteTimeout { get; set; }
            public Int32 Baudrate { get; set; }
            public Boolean DtrEnable { get; set; }
            public String TerminatorSend { get; set; }
            public String TerminatorReceive { get; set; }
            public String ConnectString { get; set; }

            /// <summary>
            /// Adds the IdentRequest of the new serial connection info to the list,
            /// if there is no other request that fits all other properties as well.
            /// </summary>
            /// <param name="infos"></param>
            /// <param name="serCom"></param>
            public static void AddIfNeeded(List<ConnectionInfo> infos, SerialCommunication serCom)
            {
                // A match needs one of serCom's IdnRequests plus the same baud rate, DTR setting,
                // both terminators and connect string; timeouts are not part of the comparison.
                var existingInfos = infos.Where(i => serCom.IdnRequests.Contains(i.IdnRequest) 
                                                        && i.Baudrate == serCom.BaudRate 
                                                        && i.DtrEnable == serCom.DtrEnable 
                                                        && i.TerminatorReceive == serCom.TerminatorReceive 
                                                        && i.TerminatorSend == serCom.TerminatorSend
                                                        && i.ConnectString == serCom.ConnectRequest).ToList();
                // With exactly one match the existing probe is widened to the larger timeouts,
                // e.g. read 500 against 800 keeps 800, and serCom's other requests are not added.
                // With more than one match nothing is added or changed.
                if (existingInfos.Count() <= 1)
                {
                    if (existingInfos.Count() == 1)
                    {
                        if (existingInfos[0].ReadTimeout < serCom.ReadTimeOut)
                        {
                            existingInfos[0].ReadTimeout = serCom.ReadTimeOut;
                        }
                        if (existingInfos[0].WriteTimeout < serCom.WriteTimeOut)
                        {
                            existingInfos[0].WriteTimeout = serCom.WriteTimeOut;
                        }
                        return;
                    }

                    // Add all idn requests (we do not know, which one fits, so we give all).
                    foreach (var idnRequest in serCom.IdnRequests)
                    {
                        // Idn comes from the first communication that adds the probe; later
                        // matching communications only widen its timeouts.
                        infos.Add(new ConnectionInfo
                        {
                            IdnRequest = idnRequest,
                            Idn = serCom.IdnConfirm,
                            Baudrate = serCom.BaudRate,
                            DtrEnable = serCom.DtrEnable,
                            ReadTimeout = serCom.ReadTimeOut,
                            WriteTimeout = serCom.WriteTimeOut,
                            TerminatorSend = serCom.TerminatorSend,
                            TerminatorReceive = serCom.TerminatorReceive,
                            ConnectString = serCom.ConnectRequest
                        });
                    }
                }
            }

            /// <summary>
            /// Final order: 115200 baud entries first, then 9600 baud entries, then the rest, each group
            /// in its given order.
            /// </summary>
            public static void MoveListItemToBegin(List<ConnectionInfo> infos)
            {
                // If 9600 Baud instrument exists, try those before others
                var entries9600 = infos.Where(i => i.Baudrate == 9600).ToList();
                // Walking backwards and inserting each entry at index 0 keeps the group's order:
                // entries A then B are moved as B, then A, ending as A, B at the front.
                for (int j = entries9600.Count - 1; j >= 0; j--)
                {
                    MoveListItemToBegin(infos, entries9600[j]);
                }

                // If 115200 Baud instrument exists, try those even before the 9600 Baud ones
                var entries115200 = infos.Where(i => i.Baudrate == 115200).ToList();
                // Runs after the 9600 pass, so these land ahead of that group, giving 115200, then
                // 9600, then the rest.
                for (int j = entries115200.Count - 1; j >= 0; j--)
                {
                    MoveListItemToBegin(infos, entries115200[j]);
                }
            }

            /// <summary>
            /// Remove compares by reference, since ConnectionInfo does not override Equals; the
            /// item comes from the same list, so it is found.
            /// </summary>
            private static void MoveListItemToBegin(List<ConnectionInfo> infos, ConnectionInfo info)
            {
                infos.Remove(info);
                infos.Insert(0, info);
            }

            public override string ToString()
            {
                return String.Format("{0} | {1} | {2} | {3} | {4} | {5} | {6} | {7}",
                                        this.IdnRequest,
                                        this.Idn,
                                        this.Baudrate,
                                        this.DtrEnable,
                                        this.ReadTimeout,
                                        this.WriteTimeout,
                                        this.TerminatorSend,
                                        this.TerminatorReceive);
            }
        }

        /// <summary>
        /// Runs one scan of _portName; each return sets a Completed ScanResult in e.Result, while
        /// found instruments and failed probes are reported through ReportProgress.
        /// </summary>
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Port-specific settings come from the feature set; a port without an entry falls back
            // to defaults for that name.
            var spi = Controller.Instance.FeatureSet.CommunicationSettings.SerialPortInfos.FirstOrDefault(i => i.PortName == _portName);
            if (spi == null)
            {
                spi = SerialPortInfo.GetDefaults(_portName);
            }
            // A disabled port ends the run before the port is locked, opened or written to.
            if (!spi.Enabled)
            {
                e.Result = new ScanResult(ScanResult.ReasonE.Completed, _portName, null);
                return;
            }
            // Known communications in scan order for this port; this same collection is used later
            // for regex matching, the IdnConfirm lookup and the sub-model search.
            ObservableCollection<InstrumentCommunication> availableSerialKnownInstruments = _scanOrder.Order(_data.KnownCommunications, _portName);
            // Get adds the name to the manager when it is missing, so an unknown port still yields
            // a port object here.
            LockableSerialPort serialPort = SerialPortManager.Instance.Get(_portName);

            List<ConnectionInfo> connectionInfos = new List<ConnectionInfo>();
            // Only serial communications with AutoDiscover non-zero contribute probes; items typed
            // Serial must be SerialCommunication instances, since the foreach casts them.
            foreach (SerialCommunication scomKnown in availableSerialKnownInstruments.Where(
                                                    i => i.CommunicationType == InstrumentCommunicationType.Serial &&
                                                         i.AutoDiscover != 0))
            {
                ConnectionInfo.AddIfNeeded(connectionInfos, scomKnown);
            }
            ConnectionInfo.MoveListItemToBegin(connectionInfos);

            // An instrument already connected on this port short-circuits the scan: the port is
            // tagged with its identity and reported as Connected at 100 percent, and nothing is
            // sent on the line.
            var availableSerialInstrument = _data.InstrumentsConnected.FirstOrDefault(p => p.PortName == _portName);
            if (availableSerialInstrument != null)
            {
                // If an instrument is already known on the entered com port, we should only care about this
                serialPort.SetDevice(availableSerialInstrument.Communication.IdnConfirm, availableSerialInstrument.Serial, LockableSerialPort.DeviceStateE.InUse);
                ReportProgress(100, new ScanResult(ScanResult.ReasonE.Connected, _portName, availableSerialInstrument));
                e.Result = new ScanResult(ScanResult.ReasonE.Completed, _portName, null);
                return;
            }
            // Locked only after the early exits; the unlock comes after the outer catch, so it
            // also runs when the probe loop throws.
            serialPort.Lock("SerialComScanWorker");
            try
            {
                int count = 0;
                int progress = 0;
                // Probes run in list order until one identifies a known instrument; a match or
                // cancellation leaves the loop through break.
                foreach (ConnectionInfo ci in connectionInfos)
                {
                    if (CancellationPending)
                    {
                        break;
                    }
                    string idnRequest = ci.IdnRequest;
                    ConnectionInfo ciLoc = ci;
                    count++;
                    // Integer percentage of probes started, e.g. the 2nd of 8 probes gives 100 * 2
                    // / 8 = 25.
                    progress = 100 * count / connectionInfos.Count;
                    LockableSerialPort slocp = serialPort;
                    try
                    {
                        // Closing before changing settings lets each probe reopen the port with
                        // its own baud rate, DTR and timeouts.
                        slocp.Close("SerialComScanWorker (" + idnRequest + ")");
                        // Effective timeout is factor times the probe timeout plus the summand,
                        // e.g. factor 1.5, 1000 ms and summand 200 give 1700 ms; the cast drops
                        // fractions.
                        slocp.ReadTimeout = (Int32)(spi.ReadTimeoutFactor * ciLoc.ReadTimeout + spi.ReadTimeoutSummand);
                        slocp.WriteTimeout = (Int32)(spi.WriteTimeoutFactor * ciLoc.WriteTimeout + spi.WriteTimeoutSummand);
                        slocp.BaudRate = ciLoc.Baudrate;
                        slocp.DtrEnable = ciLoc.DtrEnable;
                        slocp.Open("SerialComScanWorker (" + idnRequest + ")");
                        // Clears leftover input using the port's configured delay, so the reply
                        // read below belongs to this probe.
                        slocp.DiscardBuffer(spi.ClearingDelayInMs);

                        // A connect string is sent first when present; the 1 s pause lets the
                        // device react, and whatever it answered is discarded before the
                        // identification request.
                        if (!String.IsNullOrEmpty(ciLoc.ConnectString))
                        {
                            slocp.Write(ciLoc.ConnectString + ciLoc.TerminatorSend);
                            Console.Write("----- TX: " + ciLoc.ConnectString + ciLoc.TerminatorSend);
                            if (CancellationPending)
                            {
                                break;
                            }
                            Thread.Sleep(1000);
                            if (CancellationPending)
                            {
                                break;
                            }
                            slocp.DiscardBuffer();
                        }

                        slocp.DiscardBuffer();
                        slocp.Write(idnRequest + ciLoc.TerminatorSend);
                        Console.Write("----- TX: " + idnRequest + ciLoc.TerminatorSend);
                        if (CancellationPending)
                        {
                            break;
                        }
                        // The wait is split into 200 and 500 ms so cancellation is checked in
                        // between; break leaves the probe loop and the cleanup after it closes the
                        // port.
                        Thread.Sleep(200);
                        if (CancellationPending)
                        {
                            break;
                        }
                        Thread.Sleep(500);
                        if (CancellationPending)
                        {
                            break;
                        }
                        // Reads up to the probe's receive terminator; any exception here is caught
                        // below and the loop goes on with the next probe.
                        var idnConfirm = slocp.ReadTo(ciLoc.TerminatorReceive);
                        idnConfirm = idnConfirm.Trim(' ');
                        Thread.Sleep(500);
                        Console.Write("----- RX: " + idnConfirm + Environment.NewLine);

                        // Closed here so FindSubModel and the follow-up queries can reopen the
                        // port with the matched instrument's timeouts.
                        slocp.Close("SerialComScanWorker (" + idnRequest + ")");

                        // The first communication in scan order whose IdnConfirmRegex matches the
                        // reply, ignoring case, replaces the reply with its IdnConfirm; without a
                        // regex match the trimmed raw reply is kept for the exact comparison
                        // below.
                        foreach (var reqScom in availableSerialKnownInstruments.Where(i => !String.IsNullOrEmpty(i.IdnConfirmRegex)))
                        {
                            Regex regexAvailableToReceived = new Regex(reqScom.IdnConfirmRegex, RegexOptions.IgnoreCase);
                            var m = regexAvailableToReceived.Match(idnConfirm);
                            if (m.Success)
                            {
                                idnConfirm = reqScom.IdnConfirm;
                                var value = m.Groups[1].Value;
                                break;
                            }
                        }

                        // Only a reply equal to some known IdnConfirm counts; otherwise this probe
                        // ends with a NoDetection report and the next probe runs.
                        if (!String.IsNullOrEmpty(idnConfirm) && availableSerialKnownInstruments.Any(i => i.IdnConfirm == idnConfirm))
                        {
                            // May replace the group-level confirm with a sub-model's IdnConfirm or
                            // with its matching 2nd-level reply.
                            idnConfirm = FindSubModel(availableSerialKnownInstruments, idnConfirm, slocp, spi);

                            // From here the matched communication, not the probe, supplies
                            // timeouts, terminators and the id and serial number requests.
                            SerialCommunication knownScom = availableSerialKnownInstruments.FirstOrDefault(i => i.IdnConfirm == idnConfirm) as SerialCommunication;
                            slocp.WriteTimeout = (Int32)(spi.WriteTimeoutFactor * knownScom.WriteTimeOut + spi.WriteTimeoutSummand);
                            slocp.ReadTimeout = (Int32)(spi.ReadTimeoutFactor * knownScom.ReadTimeOut + spi.ReadTimeoutSummand);
                            // Baud rate and DTR are not set again here, so the values set for the
                            // probe apply.
                            slocp.Open("SerialComScanWorker (" + idnRequest + ")");
                            slocp.DiscardBuffer();

                            // The connect string is sent again after reopening, with the same
                            // pause and discard as for the probe.
                            if (!String.IsNullOrEmpty(ciLoc.ConnectString))
                            {
                                slocp.Write(ciLoc.ConnectString + ciLoc.TerminatorSend);
                                Console.Write("----- TX: " + ciLoc.ConnectString + ciLoc.TerminatorSend);
                                if (CancellationPending)
                                {
                                    break;
                                }
                                Thread.Sleep(1000);
                                if (CancellationPending)
                                {
                                    break;
                                }
                                slocp.DiscardBuffer();
                            }

                            // Id and serial number stay empty when the instrument defines no
                            // request for them.
                            string id = String.Empty;
                            string sn = String.Empty;
                            if (!String.IsNullOrEmpty(knownScom.IdRequest))
                            {
                                slocp.Write(knownScom.IdRequest + knownScom.TerminatorSend);
                                Console.Write("----- TX: " + knownScom.IdRequest + knownScom.TerminatorSend);
                                id = slocp.ReadTo(knownScom.TerminatorReceive, 2);
                                // With a regex, a match keeps only capture group 1; without a
                                // regex or without a match the whole reply is used.
                                if (!String.IsNullOrEmpty(knownScom.IdConfirmRegex))
                                {
                                    Regex regexAvailableToReceived = new Regex(knownScom.IdConfirmRegex, RegexOptions.IgnoreCase);
                                    var m = regexAvailableToReceived.Match(id);
                                    if (m.Success)
                                    {
                                        id = m.Groups[1].Value;
                                    }
                                }
                            }
                            if (!String.IsNullOrEmpty(knownScom.SnRequest))
                            {
                                slocp.Write(knownScom.SnRequest + knownScom.TerminatorSend);
                                Console.Write("----- TX: " + knownScom.SnRequest + knownScom.TerminatorSend);
                                sn = slocp.ReadTo(knownScom.TerminatorReceive, 2);
                                // Same capture-group rule as for the id.
                                if (!String.IsNullOrEmpty(knownScom.SnConfirmRegex))
                                {
                                    Regex regexAvailableToReceived = new Regex(knownScom.SnConfirmRegex, RegexOptions.IgnoreCase);
                                    var m = regexAvailableToReceived.Match(sn);
                                    if (m.Success)
                                    {
                                        sn = m.Groups[1].Value;
                                    }
                                }
                                Console.Write("----- RX: " + sn + Environment.NewLine);
                            }
                            // Both branches build the same ConcreteCommunication and tag the port
                            // as in use; they differ only in reporting New or Replaced, depending
                            // on whether an available instrument already lists this port.
                            var knownConnectedScom = _data.AvailableInstruments.FirstOrDefault(p => p.PortName == _portName);
                            if (knownConnectedScom == null)
                            {
                                knownConnectedScom = new ConcreteCommunication(knownScom, _portName, id, sn, "");
                                slocp.SetDevice(knownConnectedScom.Communication.IdnConfirm, knownConnectedScom.Serial, LockableSerialPort.DeviceStateE.InUse);
                                ReportProgress(progress, new ScanResult(ScanResult.ReasonE.New, _portName, knownConnectedScom));
                            }
                            else
                            {
                                knownConnectedScom = new ConcreteCommunication(knownScom, _portName, id, sn, "");
                                slocp.SetDevice(knownConnectedScom.Communication.IdnConfirm, knownConnectedScom.Serial, LockableSerialPort.DeviceStateE.InUse);
                                ReportProgress(count, new ScanResult(ScanResult.ReasonE.Replaced, _portName, knownConnectedScom));
                            }
                            // A match ends the probe loop, so the NoDetection report below is
                            // skipped for it.
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure of this probe, such as a read error, is only written to the
                        // console, and the loop continues.
                        Console.WriteLine("---- Worker exception (serial port): " + ex.Message);
                    }
                    Console.WriteLine(("-testing: " + _portName) + " end");

                    // Reached for every probe that ends without break, including after a caught
                    // exception, with the running percentage.
                    ReportProgress(progress, new ScanResult(ScanResult.ReasonE.NoDetection, _portName, null));
                }
            }
            catch (Exception)
            {
            }
            // Runs after the outer catch, so it happens even when the loop throws; the port object
            // stays registered in SerialPortManager.
            serialPort.Close("SerialComScanWorker");
            serialPort.Dispose("SerialComScanWorker");
            serialPort.Unlock("SerialComScanWorker");

            e.Result = new ScanResult(ScanResult.ReasonE.Completed, _portName, null);
        }

        /// <summary>
        /// Takes candidates whose IdnGroup equals the first-level confirm and probes each with its
        /// 2nd-level request; the first expected answer decides the returned confirm, and without
        /// one the input confirm comes back unchanged.
        /// </summary>
        private string FindSubModel(ObservableCollection<InstrumentCommunication> orderedKnownCommunications, string idnConfirm, LockableSerialPort serialPort, SerialPortInfo spi)
        {
            // Now we need to find the submodel of this instrument. We do this by sending
            // the 2nd level detection request and see which one replies.

            foreach (var subScom in orderedKnownCommunications.Where(i => i.IdnGroup == idnConfirm).ToList())
            {
                SerialCommunication subKnownScom = subScom as SerialCommunication;
                // A candidate needs a 2nd-level request and at least one of a plain or regex
                // confirm; others are skipped without touching the port.
                if (String.IsNullOrEmpty(subKnownScom.Detection2ndLevelRequest))
                {
                    continue;
                }
                else
                {
                    if (String.IsNullOrEmpty(subKnownScom.Detection2ndLevelConfirm) && String.IsNullOrEmpty(subKnownScom.Detection2ndLevelConfirmRegex))
                    {
                        continue;
                    }
                }

                // Each candidate opens the port with its own timeouts and closes it after reading,
                // so the caller gets it back closed.
                serialPort.WriteTimeout = (Int32)(spi.WriteTimeoutFactor * subKnownScom.WriteTimeOut + spi.WriteTimeoutSummand);
                serialPort.ReadTimeout = (Int32)(spi.ReadTimeoutFactor * subKnownScom.ReadTimeOut + spi.ReadTimeoutSummand);
                serialPort.Open("SerialComScanWorker (" + subKnownScom.Detection2ndLevelRequest + ")");
                serialPort.DiscardBuffer();

                serialPort.Write(subKnownScom.Detection2ndLevelRequest + subKnownScom.TerminatorSend);
                Console.Write("----- TX: " + subKnownScom.Detection2ndLevelRequest + subKnownScom.TerminatorSend);
                // A cancel here breaks out and returns the confirm received so far, and the caller
                // continues with it.
                if (CancellationPending)
                {
                    break;
                }
                Thread.Sleep(200);
                if (CancellationPending)
                {
                    break;
                }
                Thread.Sleep(500);
                if (CancellationPending)
                {
                    break;
                }
                string subIdnConfirm = serialPort.ReadTo(subKnownScom.TerminatorReceive);
                subIdnConfirm = subIdnConfirm.Trim(' ');
                Thread.Sleep(500);
                Console.Write("----- RX: " + subIdnConfirm + Environment.NewLine);
                serialPort.Close("SerialComScanWorker (" + subKnownScom.Detection2ndLevelRequest + ")");

                // A regex match selects the candidate's IdnConfirm directly, without the
                // comparison below.
                if (!String.IsNullOrEmpty(subKnownScom.Detection2ndLevelConfirmRegex))
                {
                    Regex regexAvailableToReceived = new Regex(subKnownScom.Detection2ndLevelConfirmRegex, RegexOptions.IgnoreCase);
                    var m = regexAvailableToReceived.Match(subIdnConfirm);
                    if (m.Success)
                    {
                        idnConfirm = subKnownScom.IdnConfirm;
                        break;
                    }
                }

                // Plain confirms use an exact, case-sensitive comparison; on success the reply
                // itself becomes the confirm, e.g. expected and received both "X2" return "X2".
                if (!String.IsNullOrEmpty(subIdnConfirm))
                {
                    if (String.Compare(subKnownScom.Detection2ndLevelConfirm, subIdnConfirm) == 0)
                    {
                        // If the 2nd detection request worked we will use this as idnConfirm
                        idnConfirm = subIdnConfirm;
                        break;
                    }
                }
                continue;
            }

            return idnConfirm;
        }
    }
}
