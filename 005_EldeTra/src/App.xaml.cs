using System.Diagnostics;
using System.Windows;

namespace EldeTra
{
    /// <summary>
    /// Interaction logic for App.xaml. StartupUri opens the MainWindow, which initializes the
    /// controller; the application ends when that window closes.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Binding trace output goes to the DebugTraceListener, which discards it.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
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
