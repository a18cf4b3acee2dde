using System;
using System.Collections.Generic;
using System.IO;
using NLog;

namespace EldeTra.Lib
{
    /// <summary>
    /// Writes the program's semicolon separated text files: one data log file per name (an
    /// instrument's serial, or "AllInstruments") in the log folder, and the report and comment
    /// files of a folder. A file gets a header line when it is created and again whenever the
    /// header changes, e.g. when channels were added, so every line can be read with the header
    /// above it.
    /// </summary>
    public class LogFileWriter
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public const string DATA_LOG_FILE_SUFFIX = "_DataLog.txt";
        public const string REPORT_FILE_NAME = "AllInstrument_Report.txt";
        public const string COMMENT_FILE_NAME = "AllInstrument_Comments.txt";

        /// <summary>
        /// The last header written to each file by this writer, by file path.
        /// </summary>
        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>();
        private readonly object _lockObj = new object();

        /// <summary>
        /// Folder of the data log files; null until InitPath.
        /// </summary>
        public string LogPath { get; private set; }

        public void InitPath(string logPath)
        {
            LogPath = logPath;
        }

        public void AppendToDataLogFile(string name, string header, string line)
        {
            Append(Path.Combine(LogPath, name + DATA_LOG_FILE_SUFFIX), header, line, null);
        }

        public void AppendToCommentFile(string logPath, string timeStamp, string comment)
        {
            Append(Path.Combine(logPath, COMMENT_FILE_NAME), "DateTime;Comment;", timeStamp + ";" + comment + ";", null);
        }

        /// <summary>
        /// Appends a line to the report file of the folder. The comments of the report (e.g.
        /// MReport.CommentData) follow the line, one per line as their text. Returns false when the
        /// file could not be written.
        /// </summary>
        public bool AppendToReportFile(string logPath, string header, string line, IEnumerable<object> comments)
        {
            return AppendToReportFile(logPath, REPORT_FILE_NAME, header, line, comments);
        }

        public bool AppendToReportFile(string logPath, string fileName, string header, string line, IEnumerable<object> comments)
        {
            try
            {
                Append(Path.Combine(logPath, fileName), header, line, comments);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Could not write to report file " + fileName + " in " + logPath + ": " + ex.Message);
                return false;
            }
        }

        private void Append(string filePath, string header, string line, IEnumerable<object> comments)
        {
            lock (_lockObj)
            {
                string directory = Path.GetDirectoryName(filePath);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                string lastHeader;
                bool writeHeader = !File.Exists(filePath) || !_headers.TryGetValue(filePath, out lastHeader) || lastHeader != header;
                using (StreamWriter writer = new StreamWriter(filePath, true))
                {
                    if (writeHeader)
                    {
                        writer.WriteLine(header);
                        _headers[filePath] = header;
                    }
                    writer.WriteLine(line);
                    if (comments != null)
                    {
                        foreach (object comment in comments)
                        {
                            writer.WriteLine(comment.ToString());
                        }
                    }
                }
            }
        }
    }
}
