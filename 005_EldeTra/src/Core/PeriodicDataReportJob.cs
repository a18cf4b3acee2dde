namespace EldeTra.Core
{
    using System;
    using EldeTra.MVVM.Basic;
    using NLog;
    using Quartz;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using DRASATIX.PCL.Tools;
    using System.Windows;
    using EldeTra.Lib;
    using EldeTra.MVVM;
    using DRASATIX.PCL.Tools.StringManipulation;
    using UserControls.Report;

    /// <summary>
    /// Job-Klasse zum periodischen Befüllen des Reports mit jeweils der aktuellen Messung
    /// </summary>
    public class PeriodicDataReportJob : IJob
    {
        /// <summary>
        /// Statische Logger-Instanz für NLog
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Die bei einem Quartz-Scheduler Event ausgefuehrte Methode
        /// </summary>
        public Task Execute(IJobExecutionContext context)
        {
            try
            {
                // Expects the map keys "BasicInstrumentData" and "DataReport". A key that is
                // missing throws and is only logged as a warning.
                var instrumentDatas = context.JobDetail.JobDataMap["BasicInstrumentData"] as Dictionary<UniqueKey, MBasicInstrumentData>;
                var report = (IDataReport)context.JobDetail.JobDataMap["DataReport"];

                // The report is filled only when there is at least one instrument and a report was
                // supplied.
                if (instrumentDatas.Count > 0 && report != null)
                {
                    report.AddToReport();
                }
            }
            catch (System.Exception ex)
            {
                Logger.Warn(DRASATIX.PCL.Tools.StringManipulation.Exception.LocationAndMessage(ex.Message));
            }
            return Task.CompletedTask;
        }
    }
}
