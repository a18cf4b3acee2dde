using System.Diagnostics;
using System.Windows;
using DRASATIX.WPF.Tools.Environment;

namespace EldeTra
{
    /// <summary>
    /// Interaction logic for App.xaml. StartupUri opens the MainWindow, which initializes the
    /// controller; the application ends when that window closes.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Before the MainWindow opens: the application directory, which the settings files are
        /// found in, is the current directory of the start. Binding trace output goes to the
        /// DebugTraceListener, which discards it.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Directories.SetApplicationDirectory_AT_STARTUP();
            PresentationTraceSources.DataBindingSource.Listeners.Add(new DebugTraceListener());
        }

        /// <summary>
        /// The HTTP API activated by the MainWindow is stopped on exit.
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            EldeTra.API.API.Deactivate();
        }
    }
}
