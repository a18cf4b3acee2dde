/*
 * Runs a Quartz job of type PeriodicDataReportJob on a fixed interval, handing it the instrument
 * data dictionary and the report object. It fills in SchedulerBase's two hooks: Setup builds the
 * job, and IntervalChanged swaps in a repeating trigger.
 */
using Quartz;
using System;
using System.Collections.Generic;
using EldeTra.MVVM.Basic;

namespace EldeTra.Core
{
    public class DataReportScheduler : SchedulerBase
    {
        private Dictionary<UniqueKey, MBasicInstrumentData> _basicInstrumentDatas;
        private IDataReport _dataReport;
        public DataReportScheduler(Dictionary<UniqueKey, MBasicInstrumentData> basicInstrumentDatas, IDataReport dataReport)
            : base("DataReport")
        {
            _basicInstrumentDatas = basicInstrumentDatas;
            _dataReport = dataReport;
        }

        protected override void Setup(ref JobDataMap jobDataMap, out IJobDetail jobDetail)
        {
            // The job data map holds these references under these names, so the job reads the same
            // dictionary and report this scheduler was built with.
            jobDataMap.Add("BasicInstrumentData", _basicInstrumentDatas);
            jobDataMap.Add("DataReport", _dataReport);
            jobDetail = JobBuilder.Create<PeriodicDataReportJob>().WithIdentity(this.JKey).SetJobData(jobDataMap).Build();
        }

        protected override void IntervalChanged(int intervalInSec)
        {
            var now = DateTime.Now;
            // Midnight of the current local day; a call at 14:35 starts the trigger at 00:00 that
            // day, which is already past.
            var timeOfDay = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);

            ISimpleTrigger trigger = (ISimpleTrigger)TriggerBuilder.Create()
                   .WithIdentity(this.TKey)
                   .StartAt(timeOfDay)
              .WithSimpleSchedule(x => x.WithIntervalInSeconds(intervalInSec).RepeatForever())
              .WithPriority(5)
                  .Build();

            // Replaces the trigger stored under TKey, at first the placeholder from SetInterval,
            // while keeping the same job.
            this._logScheduler.RescheduleJob(this.TKey, trigger).GetAwaiter().GetResult();
        }
    }
}
