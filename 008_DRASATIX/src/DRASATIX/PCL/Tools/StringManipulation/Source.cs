/*
 * Returns the caller's file path, line and member as one string, filled in by the compiler.
 */
using System.Runtime.CompilerServices;

namespace DRASATIX.PCL.Tools.StringManipulation
{
    public class Source
    {
        public static string Info([CallerFilePath] string filePath = "", [CallerLineNumber]int lineNumber = 0, [CallerMemberName]  string member = "")
        {
            return filePath + " (Line: " + lineNumber + "/ Method: " + member + ")";
        }
    }
}
