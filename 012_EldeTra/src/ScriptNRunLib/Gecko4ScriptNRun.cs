/*
 * Bundles the instrument reader, controller and settings handed to script-and-run code. All three
 * are set once in the constructor and are read-only afterwards. IsValid is true only when none of
 * them is null.
 */
namespace ScriptNRunLib
{
    public class Gecko4ScriptNRun
    {
        public enum Reason { Unknown, Cancel, Discard, Apply, Okay };

        public IBasicInstrumentReader4ScriptNRun Reader { get; private set; }

        public IController4ScriptNRun Controller { get; private set; }

        public IGeckoSettings4ScriptNRun GeckoSettings { get; private set; }

        public bool IsValid => Reader != null && Controller != null && GeckoSettings != null;

        public Gecko4ScriptNRun(IBasicInstrumentReader4ScriptNRun reader, IController4ScriptNRun controller, IGeckoSettings4ScriptNRun geckoSettings)
        {
            Reader = reader;
            Controller = controller;
            GeckoSettings = geckoSettings;
        }
    }
}
