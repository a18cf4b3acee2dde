using System;
using System.Threading;
using System.Windows;
using System.Windows.Interop;

namespace DRASATIX.WPF.Tools.WindowExt
{
    /// <summary>
    /// Lets a worker thread wait for a modeless window shown on the UI thread.
    /// </summary>
    public static class WaitableModelessWindow
    {
        /// <summary>
        /// Blocks until the shown window is closed; call it from a thread other than the window's.
        /// A window that is already closed (no handle any more) returns at once.
        /// </summary>
        public static void WaitUntilClosed(Window window)
        {
            using (ManualResetEventSlim closed = new ManualResetEventSlim(false))
            {
                window.Dispatcher.Invoke(() =>
                {
                    window.Closed += (s, e) => closed.Set();
                    if (new WindowInteropHelper(window).Handle == IntPtr.Zero)
                    {
                        closed.Set();
                    }
                });
                closed.Wait();
            }
        }
    }
}
