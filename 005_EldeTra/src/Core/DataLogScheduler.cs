namespace EldeTra.Core
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using EldeTra.Lib;
    using EldeTra.MVVM.Basic;
    using NLog;
    using DRASATIX.PCL.Tools;
    using Quartz;
    using Quartz.Impl;
    using UserControls.Report;

    /// <summary>
    /// Scheduler-Klasse zur Anzeige eines periodischen Logs
    /// </summary>
    public class DataLogScheduler : SchedulerBase, IJobData
    {
        /// <summary>
        /// Privates Attribut zur Speicherung der Log-Datei
        /// </summary>
        private string _logFileText;

        /// <summary>
        /// Privates Attribut zur Speicherung des LogFilesWriters des Sammel-Logs (Alle Geräte)
        /// </summary>
        private LogFileWriter _logFileWriterDataGlobal;

        /// <summary>
        /// Enthält eine Dictionary mit den zu berichtenden BasicInstrumentData Objekten zu.
        /// </summary>
        private Dictionary<UniqueKey, MBasicInstrumentData> _basicInstrumentDatas;

        /// <summary>
        /// Privates Attribut zur Speicherung der Report-Instanz
        /// </summary>
        private MReport _report;

        /// <summary>
        /// Lock-Objekt fuer synchronen Zugriff trotz Multithreading
        /// </summary>
        private readonly object _lockObj = new object();

        /// <summary>
        /// Konstruktor
        /// </summary>
        public DataLogScheduler(
            LogFileWriter logFileWriterDataGlobal,
            Dictionary<UniqueKey, MBasicInstrumentData> basicInstrumentDatas,
            MReport report)
            : base("DataLog")
        {
            _logFileWriterDataGlobal = logFileWriterDataGlobal;
            _basicInstrumentDatas = basicInstrumentDatas;
            _report = report;
        }

        /// <summary>
        /// Adds an operator comment to the text for the next combined log line. A comment that
        /// already occurs in the pending text is dropped, and further comments are joined with " /
        /// ". Example: adding "a", then "b", then "a" gives "a / b".
        /// </summary>
        public void AddLogFileText(string comment)
        {
            try
            {
                // The lock pairs with GetAndClearComment, so a comment added while a job runs is
                // either in that line or kept for the next one.
                lock (_lockObj)
                {
                    if (string.IsNullOrEmpty(_logFileText))
                    {
                        _logFileText = comment;
                    }
                    else
                    {
                        // Contains matches substrings, so a comment that is part of a longer
                        // pending comment is also dropped. Adding "ok" after "not ok" leaves the
                        // text unchanged.
                        if (!_logFileText.Contains(comment))
                        {
                            _logFileText += " / " + comment;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Abstrakte Methode zur Hinzufuegen von benoetigten Daten in den JobDataMap sowie
        /// Instanziieren des JobDetails
        /// </summary>
        protected override void Setup(ref JobDataMap jobDataMap, out IJobDetail jobDetail)
        {
            // The job reads these entries by these exact key names, so a rename here has to be
            // made in PeriodicDataLogJob too.
            jobDataMap.Add("IntervalInSec", this.IntervalInSec);
            jobDataMap.Add("BasicInstrumentData", _basicInstrumentDatas);
            jobDataMap.Add("LogFileWriter", _logFileWriterDataGlobal);
            // The scheduler passes itself, so the job can collect the pending comment through
            // IJobData.
            jobDataMap.Add("CommentGetter", this);
            jobDataMap.Add("Report", _report);

            jobDetail = JobBuilder.Create<PeriodicDataLogJob>()
                .WithIdentity(JKey)
                .SetJobData(jobDataMap)
                .Build();
        }

        /// <summary>
        /// Abstrakte Event-Methode zur Aktualisierung des abgeleiteten Triggers, wenn das Interval zur Laufzeit geändert wird.
        /// </summary>
        protected override void IntervalChanged(int intervalInSec)
        {
            // Anchoring the start at midnight today puts the ticks on a grid counted from midnight
            // instead of from the moment of the change. A 60 second interval fires on whole
            // minutes.
            var now = DateTime.Now;
            var todayMidn = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);

            ISimpleTrigger trigger = (ISimpleTrigger)TriggerBuilder.Create()
                .WithIdentity(TKey)
                .StartAt(todayMidn)
                .WithSimpleSchedule(x =>
                {
                    x.WithIntervalInSeconds(intervalInSec)
                        .RepeatForever();
                })
                .WithPriority(5)
                .Build();
            // The trigger has to keep the TKey identity, because RescheduleJob swaps out the
            // trigger registered under that key.
            _logScheduler.RescheduleJob(this.TKey, trigger).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Returns the pending comment and empties it in one locked step, so each comment goes into
        /// only one combined line. Returns null when nothing is pending.
        /// </summary>
        public string GetAndClearComment()
        {
            string result = null;
            lock (_lockObj)
            {
                if (!string.IsNullOrEmpty(_logFileText))
                {
                    result = string.Copy(_logFileText);
                    _logFileText = null;
                }
            }
            return result;
        }
    }
}
