/*
 * Writes formatted console output: colored, prefixed status lines and banner headings framed by
 * rules of equals signs or dashes, each resetting the color so the next write starts plain. The
 * nested OutputCapture redirects Console.Out to itself when constructed. It then forwards every
 * write both to the original console writer and to an in-memory StringWriter, so output still
 * appears on screen while a copy builds up in Captured.
 */
using System;
namespace DRASATIX.WPF.Tools.Environment
{
    public class ConsoleExt
    {
        /// <summary>
        /// Tee writer: once constructed, console output goes through it. TextWriter overloads not
        /// overridden here fall back in the base class to Write(char) or Write(string), so their
        /// text reaches both targets as well.
        /// </summary>
        public class OutputCapture : System.IO.TextWriter
        {
            /// <summary>
            /// Console.Out as it was before this instance took over; kept so output still reaches
            /// the screen.
            /// </summary>
            System.IO.TextWriter stdOutWriter;

            public System.IO.TextWriter Captured {get;private set;}

            public override System.Text.Encoding Encoding {
                get {return System.Text.Encoding.ASCII; }
            }
            public OutputCapture()
            {
                // Console.Out must be read before SetOut replaces it, or the instance would
                // forward writes to itself.
                stdOutWriter = Console.Out;
                Console.SetOut(this);
                Captured = new System.IO.StringWriter();
            }

            public override void Write(char value)
            {
                Captured.Write(value);
                stdOutWriter.Write(value);
            }
            public override void Write(string output)
            {
                Captured.Write(output);
                stdOutWriter.Write(output);
            }
            public override void WriteLine(string output)
            {
                Captured.WriteLine(output);
                stdOutWriter.WriteLine(output);
            }
        }

        public static void Title(string message, bool nlBefore = true, bool nlAfter = false)
        {
            Console.ResetColor();
            // WriteLine of NewLine emits two line breaks: the NewLine text plus WriteLine's own
            // terminator.
            if (nlBefore) Console.WriteLine(System.Environment.NewLine);
            Console.WriteLine("================================================================");
            // ToUpper uses the current culture, so casing can differ by locale.
            Console.WriteLine(message.ToUpper());
            Console.WriteLine("================================================================");
            if (nlAfter) Console.WriteLine(System.Environment.NewLine);
        }
        public static void SubTitle(string message, bool nlBefore = true, bool nlAfter = false)
        {
            Console.ResetColor();
            if (nlBefore) Console.WriteLine(System.Environment.NewLine);
            Console.WriteLine("----------------------------------------------------------------");
            Console.WriteLine(message);
            Console.WriteLine("----------------------------------------------------------------");
            if (nlAfter) Console.WriteLine(System.Environment.NewLine);
        }
        public static void Line()
        {
            Console.ResetColor();
            Console.WriteLine("----------------------------------------------------------------");
        }
        public static void Error(string message)
        {
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine("Error: " + message);
            // Resetting after the line keeps the red color from carrying over into later console
            // output.
            Console.ResetColor();
        }
        public static void Warning(string message)
        {
            Console.ForegroundColor = ConsoleColor.DarkYellow;
            Console.WriteLine("Warning: " + message);
            Console.ResetColor();
        }
        public static void Success(string message)
        {
            Console.ForegroundColor = ConsoleColor.DarkGreen;
            Console.WriteLine("Success: " + message);
            Console.ResetColor();
        }
        public static void Skip(string message)
        {
            Console.ForegroundColor = ConsoleColor.Blue;
            Console.WriteLine("Skip: " + message);
            Console.ResetColor();
        }
        public static void Trace(string message)
        {
            Console.ForegroundColor = ConsoleColor.Gray;
            Console.WriteLine("Trace: " + message);
            Console.ResetColor();
        }
        public static void Info(string message)
        {
            // Info resets before writing rather than after, so it prints in the default color even
            // if an earlier caller left a color set.
            Console.ResetColor();
            Console.WriteLine("Info: " + message);
        }
    }
}
