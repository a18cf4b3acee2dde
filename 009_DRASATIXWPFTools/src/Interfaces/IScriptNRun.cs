/*
 * Describes a runner for a script file at a given path that can be stopped, reports whether it is
 * running, and holds settings.
 */
namespace DRASATIX.WPF.Tools.Interfaces
{
    public interface IScriptNRun
    {
        void ExecuteRunScriptFileCommand();
        string ScriptFilePath { get; set; }
        void Stop();
        bool IsRunning { get; }
        bool IsAutoClearEnabled { get; set; }
        CustomSettings Settings { get; set; }
    }
}
