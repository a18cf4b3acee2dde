/*
 * Builds diagnostic strings, prefixed with "EXCEPTION", that name the calling source file, line
 * and member. The Caller* attributes make the compiler fill these in at each call site. The string
 * and System.Exception extensions add a message, and LocationAndDetails lists the fields one per
 * line with the stack trace.
 */
using System;
using System.Runtime.CompilerServices;

namespace DRASATIX.PCL.Tools.StringManipulation
{
    /// <summary>
    /// Shares its name with System.Exception, so the parameters below spell out System.Exception to
    /// mean the framework type.
    /// </summary>
    public static class Exception
    {
        public static string Location([CallerFilePath] string filePath = "", [CallerLineNumber]int lineNumber = 0, [CallerMemberName]  string member = "")
        {
            return "EXCEPTION: " + filePath + " (Line: " + lineNumber + "/ Method: " + member + ")";
        }

        public static string LocationAndMessage(this string message, [CallerFilePath] string filePath = "", [CallerLineNumber]int lineNumber = 0, [CallerMemberName]  string member = "")
        {
            return "EXCEPTION: " + filePath + " (Line: " + lineNumber + "/ Method: " + member + ")/ Message: " + message;
        }

        public static string LocationAndMessage(this System.Exception exception, [CallerFilePath] string filePath = "", [CallerLineNumber]int lineNumber = 0, [CallerMemberName]  string member = "")
        {
            return "EXCEPTION: " + filePath + " (Line: " + lineNumber + "/ Method: " + member + ")/ Message: " + exception.Message;
        }

        /// <summary>
        /// StackTrace is null for an exception that was never thrown, and concatenation then leaves
        /// that field empty.
        /// </summary>
        public static string LocationAndDetails(this System.Exception exception, [CallerFilePath] string filePath = "", [CallerLineNumber]int lineNumber = 0, [CallerMemberName]  string member = "")
        {
            return "EXCEPTION" + Environment.NewLine +
                "File      : " + filePath + Environment.NewLine +
                "Line      : " + lineNumber + Environment.NewLine +
                "Method    : " + member + Environment.NewLine +
                "Message   : " + exception.Message + Environment.NewLine +
                "StackTrace: " + exception.StackTrace;


        }
    }
}
