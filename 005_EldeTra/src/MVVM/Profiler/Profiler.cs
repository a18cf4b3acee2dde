using System;
using System.Linq;
using DRASATIX.WPF.Tools.Command;
using NLog;
using EldeTra.MVVM.Basic;
using System.Threading;
using EldeTra.lib;
using EldeTra.lib.PropertyCollection;

namespace EldeTra.MVVM.Profiler
{
    public class Profiler : ObservableClass
    {
        #region Declarations
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private Timer _timer;
        private StatusE _status = StatusE.Stopped;
        #endregion Declarations

        #region events
        public delegate void StatusChangedEventHandler(object sender, EventArgs e);
        public event StatusChangedEventHandler StatusChangedEvent;
        protected virtual void OnStatusChanged(EventArgs e)
        {
            StatusChangedEvent?.Invoke(this, e);
        }

        #endregion events

        #region Properties
        public StatusE Status
        {
            get => _status;
            // PropertyChanged is raised on every set, even when the value is unchanged.
            set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }
        public MTimeTable TimeTable { get; set; }
        #endregion

        #region Singleton
        private static Profiler instance;
        public static Profiler Instance => instance ?? (instance = new Profiler());
        #endregion

        #region DoStartAtTime

        /// <summary>
        /// Every step is reset to Initialized, but only steps after beginAfter get new start times;
        /// beginAfter and earlier steps keep theirs. With beginAfter null all steps are timed.
        /// </summary>
        public void DoStartAtTime(bool enabled, DateTime start, Step beginAfter = null)
        {
            // Used as the first start time when the start-at-time option is off.
            var nextTime = DateTime.Now;
            if (enabled)
            {
                nextTime = start;
            }

            var found = beginAfter == null;

            foreach (var step in TimeTable.Steps)
            {
                step.SetPoint.Properties[(int)SetPointHeadersE.Status].Value = MSetPointBase.StatusE.Initialized;
                if (!found && step == beginAfter)
                {
                    found = true;
                }
                else if (found)
                {
                    step.SetPoint.Properties[(int)SetPointHeadersE.StartTime].Value = nextTime;
                    // Example: start T with 2 min 30 s gives the next step T + 2:30.
                    nextTime = nextTime.AddMinutes(Convert.ToDouble(step.SetPoint.Properties[(int)SetPointHeadersE.StepTimeMinute].Value)).AddSeconds(Convert.ToDouble(step.SetPoint.Properties[(int)SetPointHeadersE.StepTimeSecond].Value));

                }
            }
        }

        public void UpdateStartTime()
        {
            // Both Initialized and Running steps are reset to Initialized, so a running step is
            // started again at its new time.
            var untouchedSteps = TimeTable.Steps.Where(r => (MSetPointBase.StatusE)r.SetPoint.Properties[(int)SetPointHeadersE.Status].Value == MSetPointBase.StatusE.Initialized || (MSetPointBase.StatusE)r.SetPoint.Properties[(int)SetPointHeadersE.Status].Value == MSetPointBase.StatusE.Running).OrderBy(r => r.SetPoint.Properties[(int)SetPointHeadersE.StartTime].Value).ToList();
            var nextTime = DateTime.Now;

            // Back-to-back layout from now in start-time order. Example: steps of 2 min 30 s and 1
            // min get starts now and now + 2:30.
            foreach (var step in untouchedSteps)
            {
                step.SetPoint.Properties[(int)SetPointHeadersE.Status].Value = MSetPointBase.StatusE.Initialized;
                step.SetPoint.Properties[(int)SetPointHeadersE.StartTime].Value = nextTime;
                nextTime = nextTime.AddMinutes(Convert.ToDouble(step.SetPoint.Properties[(int)SetPointHeadersE.StepTimeMinute].Value)).AddSeconds(Convert.ToDouble(step.SetPoint.Properties[(int)SetPointHeadersE.StepTimeSecond].Value));
            }
        }
        #endregion
        public void Setup(MBasicInstrumentReaderWithProfiler basicInstrumentReader, PropertyRecords<Record<PropertyWithLanguage<PropertyKeysE>>> propertyRecords)
        {
            TimeTable = new MTimeTable(basicInstrumentReader, propertyRecords);
            Status = StatusE.ProfileLoaded;
        }
        public void Start(MBasicInstrumentReaderWithProfiler basicInstrumentReader,
            PropertyRecords<Record<PropertyWithLanguage<PropertyKeysE>>> collection)
        {
            TimeTable = new MTimeTable(basicInstrumentReader, collection);
            
            SetupTimer(Status != StatusE.Paused);
            if (Status != StatusE.Completed)
            {
                Status = StatusE.Started;
            }
        }

        public void GoAhead(MBasicInstrumentReaderWithProfiler basicInstrumentReader, PropertyRecords<Record<PropertyWithLanguage<PropertyKeysE>>> collection)
        {
            SetupTimer(true);
            if (Status != StatusE.Completed)
            {
                Status = StatusE.Started;
            }
        }

        public void Next()
        {
            // The current timer is dropped and a new one created, so a pending tick does not fire
            // after the skip.
            _timer.Dispose();
            SetupTimer(true, true);
        }

        public void Pause()
        {
            _timer.Dispose();
            Status = StatusE.Paused;
        }

        public void Stop()
        {
            _timer.Dispose();
            Status = StatusE.Stopped;
        }

        private bool SetupTimer(bool startup = false, bool goNext = false)
        {
            if (startup)
            {
                _timer = new Timer(Callback);
            }
            if (goNext)
            {
                // Skipping marks the first Running step Skipped, or, if none is running, the next
                // Initialized step.
                var next = TimeTable.Steps.Where(s => (MSetPointBase.StatusE)s.SetPoint.Properties[(int)SetPointHeadersE.Status].Value == MSetPointBase.StatusE.Running)
                    .FirstOrDefault();

                if (next != null)
                {
                    next.SetPoint.Properties[(int)SetPointHeadersE.Status].Value = MSetPointBase.StatusE.Skipped;
                }
                else
                {
                    next = TimeTable.NextStep(MSetPointBase.StatusE.Initialized);
                    if (next != null) next.SetPoint.Properties[(int)SetPointHeadersE.Status].Value = MSetPointBase.StatusE.Skipped;
                }

                var nextStep = TimeTable.NextStep(MSetPointBase.StatusE.Initialized);
                // While Paused the skip only changes statuses; nothing is rescheduled.
                if (Status != StatusE.Paused)
                {
                    if (nextStep != null)
                    {
                        // Steps left after the skip are packed from now, so the next one starts
                        // without waiting for its old time.
                        Instance.UpdateStartTime();
                        var nextTime = (DateTime)nextStep.SetPoint.Properties[(int)SetPointHeadersE.StartTime].Value;
                        // Clamped to zero because Timer.Change throws on a negative due time other
                        // than -1; an overdue step fires at once.
                        var toWait = nextTime > DateTime.Now ? nextTime - DateTime.Now : new TimeSpan(0);
                        try
                        {
                            // A period of 0 makes the timer one-shot; the callback re-arms it each
                            // time.
                            _timer.Change((long)toWait.TotalMilliseconds, 0);
                        }
                        catch (Exception e)
                        {
                        }
                    }
                    else
                    {
                        Status = StatusE.Completed;
                    }
                }
            }

            else
            {
                // && binds before ||, so this reads as (a Running step while Paused) or (any
                // Initialized step).
                if (TimeTable.Steps.Any(s => (MSetPointBase.StatusE)s.SetPoint.Properties[(int)SetPointHeadersE.Status].Value == MSetPointBase.StatusE.Running) && Status == StatusE.Paused ||
                    TimeTable.Steps.Any(s => (MSetPointBase.StatusE)s.SetPoint.Properties[(int)SetPointHeadersE.Status].Value == MSetPointBase.StatusE.Initialized))
                {
                    var nextStep = TimeTable.NextStep(MSetPointBase.StatusE.Initialized);
                    if (nextStep != null)
                    {
                        var nextTime = (DateTime)nextStep.SetPoint.Properties[(int)SetPointHeadersE.StartTime].Value;
                        var toWait = nextTime > DateTime.Now ? nextTime - DateTime.Now : new TimeSpan(0);
                        try
                        {
                            _timer.Change((long)toWait.TotalMilliseconds, 0);
                        }
                        catch (Exception e)
                        {
                        }
                    }
                    else
                    {
                        Status = StatusE.Completed;
                    }

                }
                else if (TimeTable.Steps.Any(s => (MSetPointBase.StatusE)s.SetPoint.Properties[(int)SetPointHeadersE.Status].Value == MSetPointBase.StatusE.Running))
                {
                    // Reached only with no Initialized step left, so the timer waits for the
                    // running step's end. Example: start T, 1 min 20 s gives an end of T + 1:20.
                    var nextStep = TimeTable.NextStep(MSetPointBase.StatusE.Running);
                    var nextTime = (DateTime)nextStep.SetPoint.Properties[(int)SetPointHeadersE.StartTime].Value;
                    nextTime = nextTime.AddMinutes(Convert.ToDouble(nextStep.SetPoint.Properties[(int)SetPointHeadersE.StepTimeMinute].Value));
                    var finishTime = nextTime.AddSeconds(Convert.ToDouble(nextStep.SetPoint.Properties[(int)SetPointHeadersE.StepTimeSecond].Value));
                    var desired = finishTime > DateTime.Now ? finishTime - DateTime.Now : new TimeSpan(0);
                    try
                    {
                        _timer.Change((long)desired.TotalMilliseconds, 0);
                    }
                    catch (Exception e)
                    {
                    }
                }
                else
                {
                    _timer.Dispose();
                    Status = StatusE.Completed;
                }
            }

            // True when no step is left to run or wait for.
            return Status == StatusE.Completed;
        }

        /// <summary>
        /// Timer callback, run on a thread-pool thread, so step status and start-time writes happen
        /// off the UI thread. Each tick starts due steps, completes finished ones, then re-arms the
        /// one-shot timer through SetupTimer.
        /// </summary>
        private void Callback(object state)
        {
            // Deferred query: it is evaluated while the loop below runs, so each step is checked
            // against the clock at the moment it is reached.
            var toRun = TimeTable.Steps.Where(s => ((MSetPointBase.StatusE)s.SetPoint.Properties[(int)SetPointHeadersE.Status].Value == MSetPointBase.StatusE.Initialized) &&
                                                   (DateTime)s.SetPoint.Properties[(int)SetPointHeadersE.StartTime].Value <= DateTime.Now);
            foreach (var step in toRun)
            {
                step.Reader.Profiler_NotificationReceived(step.SetPoint, 0, null);
                step.SetPoint.Properties[(int)SetPointHeadersE.Status].Value = MSetPointBase.StatusE.Running;
            }
            // Evaluated after the start loop, so a step started in this tick with a zero duration
            // is completed in the same tick.
            var toComplete = TimeTable.Steps.Where(s =>
            {
                if ((MSetPointBase.StatusE)s.SetPoint.Properties[(int)SetPointHeadersE.Status].Value != MSetPointBase.StatusE.Running) return false;
                var startTime = (DateTime)s.SetPoint.Properties[(int)SetPointHeadersE.StartTime].Value;
                var time = startTime.AddMinutes(Convert.ToDouble(s.SetPoint.Properties[(int)SetPointHeadersE.StepTimeMinute].Value));
                return time.AddSeconds(Convert.ToDouble(s.SetPoint.Properties[(int)SetPointHeadersE.StepTimeSecond].Value)) <= DateTime.Now;
            });
            foreach (var step in toComplete)
            {
                step.SetPoint.Properties[(int)SetPointHeadersE.Status].Value = MSetPointBase.StatusE.Completed;
            }

            SetupTimer();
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
    }
}
