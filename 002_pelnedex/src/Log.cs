/*
 * Collects timestamped trace lines in memory and echoes each one to the console. saveLog appends
 * the pending text to a daily file through OutputFile. Text is removed from memory only after a
 * write succeeds.
 */
namespace pelnedex
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    static class Log
    {
        /// <summary>
        /// List of logData during the service running
        /// </summary>
        private static StringBuilder logDataPendingList = new StringBuilder();

        /// <summary>
        /// Holds the most recent trace lines; only ever added to and trimmed here.
        /// </summary>
        private static Queue<String> fifoLog = new Queue<string>();

        public static void addLogDataPendingList(string logData)
        {
            string tempstrLog = DateTime.Now.ToString() + " " + logData;
            logDataPendingList.Append(tempstrLog).Append(Environment.NewLine);
            Console.WriteLine(tempstrLog);
            // The dequeue happens before the enqueue and only when more than ten lines are held,
            // so the queue tops out at eleven: at 11 one is dropped, then the new line brings it
            // back to 11.
            if (fifoLog.Count > 10)
            {
                fifoLog.Dequeue();
            }
            fifoLog.Enqueue(tempstrLog);
        }

        public static async void saveLog()
        {
            string directory = "logs\\";

            string logDataFile = string.Concat("_", "log");
            if (!System.IO.Directory.Exists(directory))
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(directory));
            }

            bool exception = false;
            // This snapshot fixes how much text this save covers, because lines can be appended
            // while the write is awaited.
            System.Text.StringBuilder templogDataPendingList = new System.Text.StringBuilder(logDataPendingList.ToString());
            string logDataFormatted = templogDataPendingList.ToString();
            try
            {
                // With the timestamp flag and a non-empty directory, the file is logs\ + yyyyMMdd
                // + _log + .txt, so there is one file per day.
                await OutputFile.WriteTextAsync(logDataFile, logDataFormatted, true, directory);
            }
            catch (Exception e)
            {
                exception = true;
                addLogDataPendingList(String.Format("Log ErrorMessage: {0}", e.Message));
            }
            finally
            {
                if (exception == false)
                {
                    if (templogDataPendingList.Length <= logDataPendingList.Length)
                    {
                        // Only the written prefix is removed, so lines appended during the await
                        // stay for the next save. After a failed write everything is kept,
                        // including the error line added above.
                        logDataPendingList.Remove(0, templogDataPendingList.Length);
                    }
                }
            }
        }

    }
}
