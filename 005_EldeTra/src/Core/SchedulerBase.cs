/*
 * Base for named Quartz jobs driven by a static StdSchedulerFactory. The first SetInterval call
 * runs the subclass's Setup, registers the job with a trigger that never fires, pauses the job and
 * starts the scheduler. Later calls act only when the interval changes: they pause the job, let
 * the subclass replace the trigger through IntervalChanged, and resume it if asked.
 */
using Quartz;
using Quartz.Impl;
using System;
namespace EldeTra.Core
{
    public abstract class SchedulerBase
    {
        private static StdSchedulerFactory schedulerFactory = new StdSchedulerFactory();


        public int MyProperty { get; set; }

        /// <summary>
        /// Asks the static factory for the scheduler on every access instead of storing the result.
        /// </summary>
        protected IScheduler _logScheduler => schedulerFactory.GetScheduler().GetAwaiter().GetResult();




        private JobDataMap _jobDataMap;
        private IJobDetail _jobDetail;
        protected ITrigger _trigger;

        public JobKey JKey { get; private set; }
        public TriggerKey TKey { get; private set; }
        public int IntervalInSec { get { return _intervalInSec; } }

        /// <summary>
        /// -1 means no interval has been set yet, so a first SetInterval(-1) registers the job and
        /// then returns as unchanged.
        /// </summary>
        private int _intervalInSec = -1;

        /// <summary>
        /// Both the job key and the trigger key use the given name, so IntervalChanged can
        /// reschedule by TKey.
        /// </summary>
        public SchedulerBase(string name)
        {
            this.JKey = new JobKey(name);
            TKey = new TriggerKey(name);
        }

        protected abstract void Setup(ref JobDataMap jdm, out IJobDetail jobDetail);
        protected abstract void IntervalChanged(int intervalInSec);

        public void SetInterval(int intervalInSec, bool startImmediately = true)
        {
            // A null map marks the first call; Setup fills the map and returns the job detail to
            // register.
            if (_jobDataMap == null)
            {
                _jobDataMap = new JobDataMap();
                Setup(ref _jobDataMap, out _jobDetail);
                // Placeholder trigger starting at DateTimeOffset.MaxValue so the job is registered once
                // without ever firing; IntervalChanged later replaces it by the same TKey.
                ISimpleTrigger trigger2 = (ISimpleTrigger)TriggerBuilder.Create()
                       .WithIdentity(TKey)
                       .StartAt(DateTimeOffset.MaxValue)
                  .WithSimpleSchedule(x => x.WithIntervalInSeconds(int.MaxValue))
                      .Build();
                _logScheduler.ScheduleJob(_jobDetail, trigger2).GetAwaiter().GetResult();
                // The job is paused before the scheduler starts, so it cannot run until a real
                // interval is applied.
                Pause();
                _logScheduler.Start().GetAwaiter().GetResult();
            }

            if (_intervalInSec != intervalInSec)
            {
                _intervalInSec = intervalInSec;
            }
            else
            {
                return; //no change, no need to restart
            }

            // The job is paused before the trigger changes, so the old schedule stops even when
            // the new interval turns out to be invalid.
            this.Pause();


            // Intervals below 1, such as 0, leave the job paused and the previous trigger in
            // place.
            if (_intervalInSec < 1)
            {
                return;
            }

            IntervalChanged(intervalInSec);

            // With startImmediately false, the new trigger is set but the job waits for Resume.
            if (startImmediately)
            {
                this.Resume();
            }

        }

        public void Start()
        {
            if (_logScheduler != null)
            {
                _logScheduler.Start().GetAwaiter().GetResult();
            }
        }

        public void Pause()
        {
            if (_logScheduler != null && JKey != null)
            {
                _logScheduler.PauseJob(JKey).GetAwaiter().GetResult();
            }
        }

        public void Resume()
        {
            if (_logScheduler != null && JKey != null)
            {
                _logScheduler.ResumeJob(JKey).GetAwaiter().GetResult();
            }
        }

        public void Shutdown()
        {
            if (_logScheduler != null)
            {
                // This shuts down the scheduler returned by the static factory, which all
                // instances of this class use.
                _logScheduler.Shutdown().GetAwaiter().GetResult();
            }
        }
    }
}
