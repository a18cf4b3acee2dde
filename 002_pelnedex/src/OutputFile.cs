namespace pelnedex
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;

    /// <summary>
    /// File writer used for the daily log; it logs errors and then rethrows them.
    /// </summary>
    static class OutputFile
    {
        /// <summary>
        /// Define the name of file to save log
        /// </summary>
        /// <param name="logPath">Path of log data save</param>
        /// <param name="filename">Filename</param>
        /// <param name="timeStampAdded">Add current date before .txt</param>
        /// <returns>The complete path with filename</returns>
        private static string getNameLogFile(string logPath, string filename, bool timeStampAdded)
        {
            // With a path, the file becomes path + date + name + ".txt"; "logs\\" and "_log" give
            // "logs\\20240101_log.txt" for a sample date.
            if (timeStampAdded)
            {
                // Without a path, the date goes before the last four characters, so the name must
                // already end in a four-character extension such as ".txt".
                if (logPath != string.Empty) return logPath + DateTime.Now.ToString("yyyyMMdd") + filename + ".txt";
                else
                    return filename.Insert(filename.Length - 4, DateTime.Now.ToString("yyyyMMdd"));
            }
            else
            {
                return filename;
            }
        }

        /// <summary>
        /// Async ouput file
        /// </summary>
        /// <param name="filename">filename file with any extension</param>
        /// <param name="data">data information to append to file</param>
        /// <param name="timeStampAddedInFilename">true add timeStamp before last ".txt" of filename</param>
        /// <param name="logPath">the path to file with directorys (optional)</param>
        /// <returns></returns>
        public static async Task WriteTextAsync(string filename, string data, bool timeStampAddedInFilename, string logPath = "")
        {
            // Errors are logged and then rethrown, so the caller can tell a failed write from a
            // successful one.
            try
            {
                // add new line at the end of data
                data += Environment.NewLine;

                // Encoding.Unicode writes UTF-16 LE bytes with no BOM, so readers of the file must
                // expect UTF-16.
                byte[] encodedText = Encoding.Unicode.GetBytes(data);

                // write asynchronously in file
                using (System.IO.FileStream sourceStream = new System.IO.FileStream(getNameLogFile(logPath, filename, timeStampAddedInFilename),
                    System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.None,
                    bufferSize: 4096, useAsync: true))
                {
                    await sourceStream.WriteAsync(encodedText, 0, encodedText.Length);
                };
            }
            catch (Exception ex)
            {
                Log.addLogDataPendingList(String.Format("Output WriteTextAsync. Error Message: {0}", ex.Message));
                throw;
            }
        }
    }
}
