/*
 * Writes a message to the console and, when a file path is given, to a text file; Log adds no line
 * break, while LogLine ends the line in both places.
 */
using System;
using System.IO;
namespace DRASATIX.WPF.Tools.Environment
{
    public class SimpleLog
    {
        public static void Log(string message, string logFilePath, bool toConsole = true)
        {
            if(toConsole) Console.Write(message);
            if (!string.IsNullOrEmpty(logFilePath)) Append(logFilePath, message, false);
        }

        public static void LogLine(string message, string logFilePath, bool toConsole = true)
        {
            if (toConsole) Console.WriteLine(message);
            if (!string.IsNullOrEmpty(logFilePath)) Append(logFilePath, message, true);
        }
        private static void Append(string filePath, string message, bool withNewLine)
        {
            // A missing file is created holding the message; otherwise the text is appended. The
            // line break is added in a second, separate append.
            if (!System.IO.File.Exists(filePath)) System.IO.File.WriteAllText(filePath, message);
            else System.IO.File.AppendAllText(filePath, message);
            if(withNewLine) System.IO.File.AppendAllText(filePath, System.Environment.NewLine);
        }
    }
}
