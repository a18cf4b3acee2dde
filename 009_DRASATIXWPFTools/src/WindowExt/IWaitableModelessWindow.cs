/*
 * Tracks a window's lifecycle state (Constructed, Open or Closed) and provides handlers with the
 * signatures of the window's Loaded and Closed events.
 */
using System;
using System.Windows;

namespace DRASATIX.WPF.Tools.WindowExt
{
    public enum WaitableModelessWindowStateE { Constructed, Open, Closed }
    public interface IWaitableModelessWindow
    {
        WaitableModelessWindowStateE State { get; set; }

        void WaitableModelessWindowLoaded(object sender, RoutedEventArgs e);

        void WaitableModelessWindowClosed(object sender, EventArgs e);
    }

}
