/*
 * Trace listener whose Write and WriteLine overrides discard every message.
 */
namespace EldeTra
{
    public class DebugTraceListener : System.Diagnostics.TraceListener
    {
        public override void Write(string message)
        {
        }

        public override void WriteLine(string message)
        {
        }
    }
}
