using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using EldeTra.lib;
using EldeTra.lib.PropertyCollection;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using EldeTra.MVVM.Profiler;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Language;
using NLog;
using StepStatusE = EldeTra.MVVM.Profiler.StatusE;

namespace EldeTra.MVVM.ProfilerNew
{
    public class Profiler : ObservableClass
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private DispatcherTimer _timer;

        private static Profiler instance;


        public class StatusChangedEventArgs : EventArgs
        {
            public StatusE Status { get; set; }
            public int StepIndex { get; set; }
            public StepStatusE StepStatus { get; set; }
        }

        public event StatusChangedEventHandler StatusChangedEvent;
        public delegate void StatusChangedEventHandler(object sender, StatusChangedEventArgs e);

        protected virtual void OnStatusChanged(StatusChangedEventArgs e)
        {
            // Raise the event in a thread-safe manner using the ?. operator.
            StatusChangedEvent?.Invoke(this, e);
        }
        public enum StatusE
        {
            NotReady,
            ProfileLoaded,
            Started,
            Stopped,
            Paused,
            Completed
        }

        public StatusE Status
        {
            get => _status;
            set
            {
                // There is no equality check, so every assignment raises PropertyChanged.
                _status = value;
                RaisePropertyChanged("Status");
            }
        }
        public MTimeTable TimeTable { get; set; }
        /// <summary>
        /// A fresh profiler reports Stopped until a profile is set up.
        /// </summary>
        private StatusE _status = StatusE.Stopped;
        /// <summary>
        /// All callers share one Profiler, created on first use.
        /// </summary>
        public static Profiler Instance => instance ?? (instance = new Profiler());


        public void DoStartAtTime(
            bool enabled, DateTime start, Step beginAfter = null)
        {
            // When the start time is disabled, the steps are timed from now.
            DateTime startDate = DateTime.Now;
            if (enabled)
            {
                startDate = start;
            }

            // Steps up to and including beginAfter keep their start times. Only the steps after it
            // are re-timed. Every step is reset to Initialized.
            var startProfile = beginAfter == null;

            foreach (Step step in TimeTable.Steps)
            {
                // The loop ends at the first step without a SetPoint, so later steps are left
                // untouched.
                if (step.SetPoint == null) return;
                // SetPoint properties are read at their PropertyKeysE positions (start, minutes,
                // seconds, status) throughout this class.
                step.SetPoint.Properties[(int)PropertyKeysE.Status].Value =
                    MSetPointBase.StatusE.Initialized;

                if (!startProfile && step == beginAfter)
                {
                    startProfile = true;
                }
                else if (startProfile)
                {
                    step.SetPoint.Properties[(int)PropertyKeysE.Start].Value =
                            startDate;
                    // Each start is the previous start plus its duration. For example, 10:00:00
                    // with 1 h, 2 min and 30 s gives the next step 11:02:30.
                    startDate = startDate.AddHours(Convert.ToDouble(step.SetPoint.Properties[(int)PropertyKeysE.DurationInHours].Value))
                        .AddMinutes(Convert.ToDouble(step.SetPoint.Properties[(int)PropertyKeysE.DurationInMin].Value))
                        .AddSeconds(Convert.ToDouble(step.SetPoint.Properties[(int)PropertyKeysE.DurationInSec].Value));
                }
            }
        }
        public void UpdateStartTime()
        {
            // Running and queued steps are re-queued in their previous start order and placed back
            // to back from now. A running step therefore starts again.
            var Steps = TimeTable.Steps
                .Where(r => (MSetPointBase.StatusE)r.SetPoint.Properties[(int)PropertyKeysE.Status].Value == MSetPointBase.StatusE.Running ||
            (MSetPointBase.StatusE)r.SetPoint.Properties[(int)PropertyKeysE.Status].Value == MSetPointBase.StatusE.Initialized).OrderBy(r => r.SetPoint.Properties[(int)PropertyKeysE.Start].Value).ToList();
            var startDate = DateTime.Now;
            foreach (var step in Steps)
            {
                step.SetPoint.Properties[(int)PropertyKeysE.Status].Value =
                MSetPointBase.StatusE.Initialized;
                step.SetPoint.Properties[(int)PropertyKeysE.Start].Value =
                        startDate;
                startDate = startDate.AddHours(Convert.ToDouble(step.SetPoint.Properties[(int)PropertyKeysE.DurationInHours].Value))
                        .AddMinutes(Convert.ToDouble(step.SetPoint.Properties[(int)PropertyKeysE.DurationInMin].Value))
                        .AddSeconds(Convert.ToDouble(step.SetPoint.Properties[(int)PropertyKeysE.DurationInSec].Value));
            }
        }

        public void UpdateStartTime2()
        {
            var Steps = TimeTable.Steps
                .Where(r =>
            (StepStatusE)r.Record.GetProperty(PropertyKeysE.Status).Value == StepStatusE.Running ||
            (StepStatusE)r.Record.GetProperty(PropertyKeysE.Status).Value == StepStatusE.Initialized)
                .OrderBy(r => r.Record.GetProperty(PropertyKeysE.Start).Value)
                .ToList();
            var startDate = DateTime.Now;
            foreach (var step in Steps)
            {
                step.Record.GetProperty(PropertyKeysE.Status).Value = StepStatusE.Initialized;
                step.Record.GetProperty(PropertyKeysE.StatusString.ToString()).Value =
                    LanguageMan.Instance.GetText(StepStatusE.Initialized.ToString());
                step.Record.GetProperty(PropertyKeysE.Start).Value =
                        startDate;
                // Durations here come from separate hours, minutes and seconds fields.
                startDate = startDate.AddHours(Convert.ToDouble(step.Record.GetProperty(PropertyKeysE.DurationInHours).Value)).
                    AddMinutes(Convert.ToDouble(step.Record.GetProperty(PropertyKeysE.DurationInMin).Value)).
                    AddSeconds(Convert.ToDouble(step.Record.GetProperty(PropertyKeysE.DurationInSec).Value));
            }
        }

        public void Setup(MBasicInstrumentReaderWithProfiler basicInstrumentReader, PropertyRecords<Record<PropertyWithLanguage<PropertyKeysE>>> propertyRecords, IProfilerData profilerData = null)
        {
            TimeTable = new MTimeTable(basicInstrumentReader, propertyRecords, profilerData);
            Status = StatusE.ProfileLoaded;
        }
        public void Start(MBasicInstrumentReaderWithProfiler basicInstrumentReader, PropertyRecords<Record<PropertyWithLanguage<PropertyKeysE>>> collection, IProfilerData profilerData = null)
        {
            TimeTable = new MTimeTable(basicInstrumentReader, collection, profilerData);
            // When resuming from Paused, startup is false and the existing timer is reused.
            SetupTimer(Status != StatusE.Paused);
            // SetupTimer may already have set Completed, so Started is set only when work remains.
            if (Status != StatusE.Completed) Status = StatusE.Started;
        }
        /// <summary>
        /// This continues with the current time table and rebuilds nothing.
        /// </summary>
        public void GoAhead(MBasicInstrumentReaderWithProfiler basicInstrumentReader,
            PropertyRecords<Record<PropertyWithLanguage<PropertyKeysE>>> collection,
            IProfilerData profilerData = null)
        {
            SetupTimer(true);
            if (Status != StatusE.Completed) Status = StatusE.Started;
        }

        /// <summary>
        /// This requires Start or GoAhead to have created the timer first.
        /// </summary>
        public void Next()
        {
            _timer.Stop();
            SetupTimer(true, true);
        }

        /// <summary>
        /// The timer must exist before this is called. The step statuses are kept so that the
        /// profile can be continued.
        /// </summary>
        public void Pause()
        {
            _timer.Stop();
            Status = StatusE.Paused;
        }

        public void Stop()
        {
            _timer.Stop();
            Status = StatusE.Stopped;
        }

        /// <summary>
        /// This rearms the timer for the next start or end and returns true when the profile is
        /// Completed. A first step without a SetPoint selects the duration-only mode that reads
        /// record properties. Otherwise the SetPoint properties are used.
        /// </summary>
        private bool SetupTimer(bool startup = false, bool goNext = false)
        {
            // The timer is created only on a startup call. The other callers rely on it already
            // existing.
            if (startup && _timer == null)
            {
                _timer = new DispatcherTimer();
                _timer.Tick += _timer_Tick;
            }

            // Check if the profile is without a Timestamp and with only Duration
            if (TimeTable.Steps.Count > 0 && TimeTable.Steps[0].SetPoint == null)
            {

                // if give user orders to go Forward
                if (goNext)
                {
                    //check if there is Any workingStep as last working step
                    var workingStep = TimeTable.Steps.Where(s =>
                                (StepStatusE)s.Record.GetProperty(PropertyKeysE.Status).Value == StepStatusE.Running).FirstOrDefault();
                    // Next always skips exactly one step when there is one. It skips the running
                    // step if there is one, otherwise the first step still queued.
                    if (workingStep != null)
                    {
                        workingStep.Record.GetProperty(PropertyKeysE.Status).Value = StepStatusE.Skipped;
                        workingStep.Record.GetProperty(PropertyKeysE.StatusString.ToString()).Value =
                            LanguageMan.Instance.GetText(StepStatusE.Skipped.ToString());
                    }
                    else
                    {
                        //Check if there is Any Step in the queue
                        workingStep = TimeTable.NextStep(StepStatusE.Initialized);
                        if (workingStep != null)
                        {
                            workingStep.Record.GetProperty(PropertyKeysE.Status).Value = StepStatusE.Skipped;
                            workingStep.Record.GetProperty("StatusString").Value =
                                LanguageMan.Instance.GetText(StepStatusE.Skipped.ToString());
                        }
                    }
                    var nextStep = TimeTable.NextStep(StepStatusE.Initialized);
                    // While paused, the skip is recorded but the timer is not rearmed, and Status
                    // stays Paused until the profile is continued.
                    if (Status != StatusE.Paused)
                    {
                        if (nextStep != null)
                        {
                            // After a skip, the remaining steps are re-timed back to back from
                            // now, so the first queued step gets a start of now and the interval
                            // comes out near zero.
                            Instance.UpdateStartTime2();
                            DateTime time = (DateTime)nextStep.Record.GetProperty(PropertyKeysE.Start).Value;
                            var NumberofDaysToNextAction = time > DateTime.Now ? time - DateTime.Now : new TimeSpan(0);
                            try
                            {
                                // DispatcherTimer rejects intervals above Int32.MaxValue
                                // milliseconds (about 24.8 days). If the interval is rejected,
                                // Start is never reached and the timer stays stopped.
                                _timer.Stop();
                                // The delay is the time left until the step's start, or zero once
                                // that start has passed. For example, a start at 10:05:00 with the
                                // clock at 10:04:30 gives 30000 ms. The cast to long drops
                                // fractional milliseconds.
                                _timer.Interval = TimeSpan.FromMilliseconds((long)NumberofDaysToNextAction.TotalMilliseconds);
                                _timer.Start();
                            }
                            catch (Exception) { }
                        }
                        else
                        {
                            Status = StatusE.Completed;
                        }
                    }
                    return Status == StatusE.Completed;
                }
                // if give user orders to Pause or Stop
                if (
                    // If any running
                    (TimeTable.Steps.Any(s =>
                         (StepStatusE)s.Record.GetProperty(PropertyKeysE.Status).Value == StepStatusE.Running) &&
                     Status == StatusE.Paused) ||
                    // Or There is Any Step to Do
                    TimeTable.Steps.Any(s =>
                        (StepStatusE)s.Record.GetProperty(PropertyKeysE.Status).Value == StepStatusE.Initialized))
                {
                    var step = TimeTable.NextStep(StepStatusE.Initialized);
                    if (step != null)
                    {
                        DateTime time = (DateTime)step.Record.GetProperty(PropertyKeysE.Start).Value;
                        var NumberofDaysToNextAction = time > DateTime.Now ? time - DateTime.Now : new TimeSpan(0);
                        try
                        {
                            _timer.Stop();
                            _timer.Interval = TimeSpan.FromMilliseconds((long)NumberofDaysToNextAction.TotalMilliseconds);
                            _timer.Start();
                        }
                        catch (Exception) { }
                    }
                    else
                    {
                        Status = StatusE.Completed;
                    }

                }
                //There is no step to do but there is one running
                else if (TimeTable.Steps
                 .Any(s => (StepStatusE)s.Record.GetProperty(PropertyKeysE.Status).Value == StepStatusE.Running))
                {
                    // With nothing queued, the timer is aimed at the end of the running step so
                    // that the next tick can complete it.
                    var step = TimeTable.NextStep(StepStatusE.Running);
                    // Calculate the due time
                    DateTime time =
                            (DateTime)step.Record.GetProperty(PropertyKeysE.Start).Value;
                    time = time.AddHours(Convert.ToDouble(step.Record.GetProperty(PropertyKeysE.DurationInHours).Value)).AddMinutes(
                        Convert.ToDouble(step.Record.GetProperty(PropertyKeysE.DurationInMin).Value)
                    )
                        .AddSeconds(
                            Convert.ToDouble(step.Record.GetProperty(PropertyKeysE.DurationInSec).Value));
                    // calculate the Time to set the timer
                    var NumberofDaysToNextAction = time > DateTime.Now ? time - DateTime.Now : new TimeSpan(0);
                    //Set the Timer
                    try
                    {
                        _timer.Stop();
                        _timer.Interval = TimeSpan.FromMilliseconds((long)NumberofDaysToNextAction.TotalMilliseconds);
                        _timer.Start();
                    }
                    catch (Exception) { }
                }
                // it is Nowhere to do or to Wait to.
                else
                {
                    // With nothing queued or running, the profile is finished and the timer stays
                    // stopped.
                    _timer.Stop();
                    Status = StatusE.Completed;
                }
            }
            // case if the profile was with a Timestamp
            else
            {
                // if give user orders to go Forward
                if (goNext)
                {
                    var workingStep = TimeTable.Steps.Where(s =>
                                (int)s.SetPoint.Properties[(int)PropertyKeysE.Status].Value == (int)MSetPointBase.StatusE.Running)
                        .FirstOrDefault();

                    if (workingStep != null)
                    {
                        workingStep.SetPoint.Properties[(int)PropertyKeysE.Status].Value =
                                MSetPointBase.StatusE.Skipped;
                    }
                    else
                    {
                        workingStep = TimeTable.NextStep(MSetPointBase.StatusE.Initialized);
                        if (workingStep != null)
                            workingStep.SetPoint.Properties[(int)PropertyKeysE.Status].Value =
                                MSetPointBase.StatusE.Skipped;
                    }
                    var nextStep = TimeTable.NextStep(MSetPointBase.StatusE.Initialized);
                    if (Status != StatusE.Paused)
                    {
                        if (nextStep != null)
                        {
                            Instance.UpdateStartTime();
                            DateTime time = (DateTime)nextStep.SetPoint.Properties[(int)PropertyKeysE.Start].Value;
                            var NumberofDaysToNextAction = time > DateTime.Now ? time - DateTime.Now : new TimeSpan(0);
                            try
                            {
                                _timer.Stop();
                                _timer.Interval = TimeSpan.FromMilliseconds((long)NumberofDaysToNextAction.TotalMilliseconds);
                                _timer.Start();
                            }
                            catch (Exception) { }
                        }
                        else
                        {
                            Status = StatusE.Completed;
                        }

                    }
                    return Status == StatusE.Completed;
                }


                // if give user orders to Pause or Stop
                if (
                    // If any running
                    (TimeTable.Steps.Any(s =>
                         (int)s.SetPoint.Properties[(int)PropertyKeysE.Status].Value == (int)MSetPointBase.StatusE.Running) &&
                     Status == StatusE.Paused) ||
                    // Or There is Any Step to Do
                    TimeTable.Steps.Any(s =>
                        (int)s.SetPoint.Properties[(int)PropertyKeysE.Status].Value == (int)MSetPointBase.StatusE.Initialized))
                {
                    var step = TimeTable.NextStep(MSetPointBase.StatusE.Initialized);
                    if (step != null)
                    {
                        DateTime time = (DateTime)step.SetPoint.Properties[(int)PropertyKeysE.Start].Value;
                        var NumberofDaysToNextAction = time > DateTime.Now ? time - DateTime.Now : new TimeSpan(0);
                        try
                        {
                            _timer.Stop();
                            _timer.Interval = TimeSpan.FromMilliseconds((long)NumberofDaysToNextAction.TotalMilliseconds);
                            _timer.Start();
                        }
                        catch (Exception) { }
                    }
                    else
                    {
                        Status = StatusE.Completed;
                    }

                }
                // if there is Nothing to do but wait 
                else if (TimeTable.Steps
                    .Any(s => (int)s.SetPoint.Properties[(int)PropertyKeysE.Status].Value == (int)MSetPointBase.StatusE.Running))
                {
                    var step = TimeTable.NextStep(MSetPointBase.StatusE.Running);
                    // Calculate the due time or reactivation time
                    DateTime time =
                            (DateTime)step.SetPoint.Properties[(int)PropertyKeysE.Start].Value;
                    time = time.AddHours(Convert.ToDouble(step.SetPoint.Properties[(int)PropertyKeysE.DurationInHours].Value)).AddMinutes(
                        Convert.ToDouble(step.SetPoint.Properties[(int)PropertyKeysE.DurationInMin].Value)
                    )
                        .AddSeconds(
                            Convert.ToDouble(step.SetPoint.Properties[(int)PropertyKeysE.DurationInSec].Value));
                    var NumberofDaysToNextAction = time > DateTime.Now ? time - DateTime.Now : new TimeSpan(0);
                    //Set Up the timer
                    try
                    {
                        _timer.Stop();
                        _timer.Interval = TimeSpan.FromMilliseconds((long)NumberofDaysToNextAction.TotalMilliseconds);
                        _timer.Start();
                    }
                    catch (Exception) { }
                }
                // No steps to do or to wait for
                else
                {
                    _timer.Stop();
                    Status = StatusE.Completed;
                }
            }

            return Status == StatusE.Completed;
        }
        private async void _timer_Tick(object sender, EventArgs e)
        {
            // The timer waits while this tick tells the readers; the SetupTimer call at the end
            // rearms it. Otherwise it keeps firing during the awaits below and a later tick
            // would run alongside this one.
            _timer.Stop();
            // Check if the profile is without a Timestamp and with only Duration
            if (TimeTable.Steps.Count > 0 && TimeTable.Steps[0].SetPoint == null)
            {
                //Mark as completed
                var stepsToComplete = TimeTable.Steps.Where(s =>
                {
                    if ((StepStatusE)s.Record.GetProperty(PropertyKeysE.Status).Value == StepStatusE.Running)
                    {
                        // The end time is start plus hours, minutes and seconds. For example,
                        // 10:00:00 with 1 h, 30 min and 15 s ends at 11:30:15.
                        DateTime finishTime =
                        (DateTime)s.Record.GetProperty(PropertyKeysE.Start).Value;
                        finishTime = finishTime.AddHours(Convert.ToDouble(s.Record.GetProperty(PropertyKeysE.DurationInHours).Value)).AddMinutes(
                             Convert.ToDouble(s.Record.GetProperty(PropertyKeysE.DurationInMin).Value)
                         )
                             .AddSeconds(
                                 Convert.ToDouble(s.Record.GetProperty(PropertyKeysE.DurationInSec).Value));

                        return finishTime <= DateTime.Now;
                    }
                    return false;
                });
                foreach (var step in stepsToComplete)
                {
                    int index = TimeTable.Steps.IndexOf(step);
                    step.Record.GetProperty(PropertyKeysE.Status).Value = StepStatusE.Completed;
                    step.Record.GetProperty(PropertyKeysE.StatusString.ToString()).Value =
                        LanguageMan.Instance.GetText(StepStatusE.Completed.ToString());
                }

                //Find All the step to Do
                // Taken as a list here: a step that falls due while the reader is told waits for
                // the next tick (which a Pause or Stop meanwhile holds back).
                stepsToComplete = TimeTable.Steps.Where(s => (StepStatusE)s.Record.GetProperty(PropertyKeysE.Status).Value == StepStatusE.Initialized
                                     && (DateTime)s.Record.GetProperty(PropertyKeysE.Start).Value <= DateTime.Now).ToList();
                foreach (var step in stepsToComplete)
                {


                    // save the index of the step and  update the value of the step
                    int index = TimeTable.Steps.IndexOf(step);
                    step.Record.GetProperty(PropertyKeysE.Status).Value = StepStatusE.Running;
                    step.Record.GetProperty(PropertyKeysE.StatusString.ToString()).Value =
                        LanguageMan.Instance.GetText(StepStatusE.Running.ToString());
                    // connect
                    await Task.Run(() => step.Reader.Profiler_NotificationReceived(step.SetPoint, index, step));
                }
            }
            // If it has a Timestamp
            else
            {
                // Ends and starts are judged at the same moment: a step's end and the next step's
                // start share one time, and a clock read in between could start the next step
                // while the previous one still runs.
                DateTime now = DateTime.Now;

                //Check for Steps to stop if it's completely elapsed time
                // Ended steps are completed before the next ones start (as for adapter steps), so
                // a step's end notification never reaches the reader after the next step's start.
                var stepsToStart = TimeTable.Steps.Where(s =>
                {
                    if ((int)s.SetPoint.Properties[(int)PropertyKeysE.Status].Value == (int)MSetPointBase.StatusE.Running)
                    {
                        DateTime reactivationTime =
                                    (DateTime)s.SetPoint.Properties[(int)PropertyKeysE.Start].Value;
                        reactivationTime = reactivationTime.AddHours(Convert.ToDouble(s.SetPoint.Properties[(int)PropertyKeysE.DurationInHours].Value)).AddMinutes(
                                    Convert.ToDouble(s.SetPoint.Properties[(int)PropertyKeysE.DurationInMin].Value)
                                )
                                    .AddSeconds(
                                        Convert.ToDouble(s.SetPoint.Properties[(int)PropertyKeysE.DurationInSec].Value));
                        return reactivationTime <= now;
                    }
                    return false;
                });
                foreach (var step in stepsToStart)
                {
                    // save the index of the step and  update the value of the step
                    int index = TimeTable.Steps.IndexOf(step);
                    // Set-point steps carry no adapter record (MTimeTable leaves Record null).
                    if (step.Record != null)
                    {
                        step.Record.GetProperty(PropertyKeysE.Status).Value = StepStatusE.Completed;
                        step.Record.GetProperty(PropertyKeysE.StatusString.ToString()).Value =
                            LanguageMan.Instance.GetText(StepStatusE.Completed.ToString());
                    }
                    step.SetPoint.Properties[(int)PropertyKeysE.Status].Value = MSetPointBase.StatusE.Completed;
                    // connect
                    await Task.Run(() => step.Reader.Profiler_NotificationReceived(step.SetPoint, index, step));
                }
                //Find All the step to Do
                stepsToStart = TimeTable.Steps.Where(s =>
                    (int)s.SetPoint.Properties[(int)PropertyKeysE.Status].Value == (int)MSetPointBase.StatusE.Initialized
                    && (DateTime)s.SetPoint.Properties[(int)PropertyKeysE.Start].Value <= now);
                foreach (var step in stepsToStart)
                {
                    // save the index of the step and  update the value of the step
                    int index = TimeTable.Steps.IndexOf(step);
                    // Set-point steps carry no adapter record (MTimeTable leaves Record null).
                    if (step.Record != null)
                    {
                        step.Record.GetProperty(PropertyKeysE.Status).Value = StepStatusE.Running;
                        step.Record.GetProperty(PropertyKeysE.StatusString.ToString()).Value =
                            LanguageMan.Instance.GetText(StepStatusE.Running.ToString());
                    }
                    // The status moves on before the reader is notified (as the record's does), so
                    // no later pass takes the step for one still queued and starts it again.
                    step.SetPoint.Properties[(int)PropertyKeysE.Status].Value = MSetPointBase.StatusE.Running;
                    // connect
                    await Task.Run(() => step.Reader.Profiler_NotificationReceived(step.SetPoint, index, step));
                }
            }

            // Each tick rearms the timer for the next start or end, or stops it once nothing is
            // queued or running. A Pause or Stop made while the readers were being told keeps the
            // timer stopped.
            if (Status == StatusE.Started) SetupTimer();

        }
    }
}
