using System;
using System.Windows;
using System.Diagnostics;
namespace DRASATIX.WPF.Tools.Environment
{
    public class Report
    {
        /// <summary>
        /// ex must have been thrown so its stack trace has a frame. Frame 0 is the method that
        /// threw, and file and line need debug symbols; without them they are null and 0.
        /// </summary>
        public void ShowMessage(Exception ex)
		{
			// Get stack trace for the exception with source file information
			var st = new StackTrace(ex, true);
			// Get the top stack frame
			var frame = st.GetFrame(0);
			// Get the line number from the stack frame
			var line = frame.GetFileLineNumber();
			// Get the file
			var file = frame.GetFileName();
			MessageBox.Show(string.Format(
					"Please send the following information to the Gecko developer{0}File: {1}{2}Line: {3}{4}", System.Environment.NewLine, file, System.Environment.NewLine, line, ex.Message),
				"Exception occurred", MessageBoxButton.OK, MessageBoxImage.Warning);
		}
    }
}
