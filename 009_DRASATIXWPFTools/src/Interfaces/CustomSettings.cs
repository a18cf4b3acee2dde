/*
 * Holds a single ErrorLevelE setting whose three levels are No, Warn and Error.
 */
namespace DRASATIX.WPF.Tools.Interfaces
{
    public class CustomSettings
    {
        public ErrorLevelE InfoIfScriptFileDoesNotExists { get; set; }
        public enum ErrorLevelE
        {
            No,
            Warn,
            Error,
        }
    }
}
