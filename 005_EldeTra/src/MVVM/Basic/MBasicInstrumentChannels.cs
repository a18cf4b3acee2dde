using System;
using System.Collections.ObjectModel;
using DRASATIX.WPF.Tools.Command;
using System.Windows;
using NLog;
using EldeTra.Core;
using EldeTra.Configuration;
using EldeTra.MVVM.Settings;

namespace EldeTra.MVVM.Basic
{
    public class MBasicInstrumentChannels : ObservableCollection<MBasicInstrumentChannel>
    {
        /// <summary>
        /// Enables or disables channels based on their access level and the current user's access level
        /// </summary>
        /// <param name="accessLevel">Current user's access level</param>
        public void UpdateIsEnable(MBasicInstrumentChannel.AccessLevelE accessLevel)
        {
            // Without the main window (the tests) there is no WPF application either; the WPF
            // part is in a method of its own, so this also runs where WPF is absent.
            if (!Controller.Instance.HasMainWindow)
            {
                return;
            }
            UpdateIsEnableOnUiThread(accessLevel);
        }

        private void UpdateIsEnableOnUiThread(MBasicInstrumentChannel.AccessLevelE accessLevel)
        {
            // may be null, when method is called before GUI initialization has finished (i.e. mainWindow.Resources not available yet!)
            // --> if called during startcheck!
            if (Application.Current == null)
            {
                // Returns without changes when no WPF application exists yet, e.g. during the
                // start check before the GUI is up.
                return;
            }

            // Runs later on the UI thread, since IsEnabled changes raise notices that bound
            // controls must get on that thread.
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                foreach (MBasicInstrumentChannel tmp in this)
                {
                    // Undefined as user level enables everything; a Disabled channel or a Disabled
                    // user level turns the channel off; otherwise the channel is on when its level
                    // is at most the user's.
                    if (accessLevel == MBasicInstrumentChannel.AccessLevelE.Undefined ||
                        (tmp.AccessLevel != MBasicInstrumentChannel.AccessLevelE.Disabled &&
                         accessLevel != MBasicInstrumentChannel.AccessLevelE.Disabled &&
                         tmp.AccessLevel <= accessLevel))
                    {
                        tmp.IsEnabled = true;
                    }
                    else
                    {
                        tmp.IsEnabled = false;
                    }
                }
            }));
        }
    }
}
