/*
 * Runs on each trigger of the Quartz job that DataLogScheduler sets up and appends
 * semicolon-separated lines: one per instrument and one combined line for all instruments. It
 * reads its inputs from the job data map under the keys the scheduler added, takes and clears the
 * pending comment, then walks the instrument dictionary. Instruments whose value dictionary
 * validates add their header and values; the others are logged as warnings. Every exception is
 * logged and swallowed, so each run ends with a completed task.
 */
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
    using System.Linq;
    using UserControls.Report;

    /// <summary>
    /// Job-Klasse zur Anzeige eines periodischen Logs
    /// </summary>
    public class PeriodicDataLogJob : IJob
    {
        /// <summary>
        /// The format comes from the extended logging settings and is read again on each access, so
        /// the per-instrument and combined lines each take their own timestamp.
        /// </summary>
        public string TimeStampNow { get { return DateTime.Now.ToString(Controller.Instance.FeatureSet.ExtendedSettings.Logging.DataLogTimeStampFormat); } }
        /// <summary>
        /// Milliseconds since the process started, as the text of a double, so fractions can
        /// appear.
        /// </summary>
        public string ElapsedTimeSinceAppStart { get { return (DateTime.Now - System.Diagnostics.Process.GetCurrentProcess().StartTime).TotalMilliseconds.ToString(); } }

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
                DateTime now = DateTime.Now;

                Console.Write(now.ToString("dd/MM/yyyy hh:mm:ss.fff") + Environment.NewLine);

                int intervalInSec = (int)context.JobDetail.JobDataMap["IntervalInSec"];
                var instrumentDatas = context.JobDetail.JobDataMap["BasicInstrumentData"] as Dictionary<UniqueKey, MBasicInstrumentData>;
                LogFileWriter logFileWriterDataGlobal = context.JobDetail.JobDataMap["LogFileWriter"] as LogFileWriter;
                // The comment is fetched and cleared at the start of every run. Text added while
                // the run is still going is left for the next run.
                string comment = (context.JobDetail.JobDataMap["CommentGetter"] as IJobData).GetAndClearComment();
                var report = context.JobDetail.JobDataMap["Report"];

                string header = string.Empty;
                string values = string.Empty;

                foreach (KeyValuePair<UniqueKey, MBasicInstrumentData> item in instrumentDatas)
                {
                    // A separator is added only once something has been collected. For example, a
                    // first instrument with "a;b" followed by one with "c" gives "a;b;c".
                    if (header != string.Empty) { 
                        header += ";"; 
                        values += ";"; 
                    }

                    List<string> missingChannels = new List<string>();

                    if (item.Value.ValidateValueDictionary(ref missingChannels))
                    {
                        string hdr, val;
                        item.Value.GetDataHeaderAndValues(item.Value.Serial, out hdr, out val);
                        header += hdr; 
                        values += val;
                        // Each instrument also gets its own file, named by serial, with the
                        // DateTime and TimeSinceAppStartInMs columns placed in front of its own
                        // columns.
                        logFileWriterDataGlobal.AppendToDataLogFile(item.Value.Serial, "DateTime;TimeSinceAppStartInMs;" + hdr, TimeStampNow + ";" + ElapsedTimeSinceAppStart + ";" + val);
                    }
                    else
                    {
                        if (Controller.Instance.FeatureSet.DebugSettings.Logging.ShowMissingChannels && missingChannels.Count > 0)
                        {
                            ShowMissingChannels(missingChannels);
                        }

                        Logger.Warn("Log info: Instrument with SN " + item.Value.Serial + 
                            " with incomplete value reading. Waiting for next read interval " +
                            "to complete value dictionary >> " + 
                            "Please check \\settings\\Presets\\[Model]\\ChannelConfig.xml for " + 
                            "duplicate channels (multiple occurrences of the same value of property 'Code') " +
                            ">> Erroneous channels: " + string.Join("|", missingChannels));
                    }
                }

                // The combined line is written only when at least one instrument added a header
                // during this run.
                if (instrumentDatas.Count > 0 && !string.IsNullOrEmpty(header))
                {
                    // The Comment column closes both header and values, so they keep the same
                    // column count. A null comment is written as an empty field.
                    header += ";Comment;";
                    values = values + ";" + comment + ";";
                    logFileWriterDataGlobal.AppendToDataLogFile("AllInstruments", "DateTime;TimeSinceAppStartInMs;" + header, TimeStampNow + ";" + ElapsedTimeSinceAppStart + ";" + values);
                }

                comment = "";
            }
            catch (System.Exception e) 
            {
                Logger.Warn(DRASATIX.PCL.Tools.StringManipulation.Exception.LocationAndMessage(e.Message));
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// The dialog is shown by a method of its own, so Execute also runs where WPF is absent
        /// (the tests).
        /// </summary>
        private static void ShowMissingChannels(List<string> missingChannels)
        {
            MessageBox.Show(string.Join(Environment.NewLine, missingChannels.ToArray()));
        }
    }
}
