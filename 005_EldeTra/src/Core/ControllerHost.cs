using System;
using System.Collections.Generic;
using System.Windows;
using DRASATIX.WPF.Tools.Communication;
using EldeTra.MVVM.Settings;
using ScriptNRunLib;

namespace EldeTra.Core
{
    /// <summary>
    /// Serves the interfaces whose members take a window for the controller: the settings views
    /// (ISettingsNotification) and ScriptNRun (IController4ScriptNRun) report to it, and it hands
    /// every call on to the controller. They take the window as object, so this host also loads
    /// where WPF is absent (a MiniTerm script reaching the instruments).
    /// </summary>
    internal class ControllerHost : ISettingsNotification, IController4ScriptNRun
    {
        private readonly Controller _controller;

        public ControllerHost(Controller controller)
        {
            _controller = controller;
        }

        public void SettingsChanged(object source, Reason reason)
        {
            _controller.SettingsChanged((Window)source, reason);
        }

        /// <summary>
        /// ScriptNRun's reasons carry the names of the settings' reasons.
        /// </summary>
        public void SettingsChanged(object source, Gecko4ScriptNRun.Reason reason)
        {
            _controller.SettingsChanged((Window)source, (Reason)Enum.Parse(typeof(Reason), reason.ToString()));
        }

        public string GetLogPath()
        {
            return _controller.GetLogPath();
        }

        public void DataLoggerSetup()
        {
            _controller.DataLoggerSetup();
        }

        public bool DataLoggerAddToReport(string comment, bool suppressConfirmDialog, out string header, out string line)
        {
            return _controller.DataLoggerAddToReport(comment, suppressConfirmDialog, out header, out line);
        }

        public bool ChannelGetInfo(string instrumentKey, string serial, ref string value)
        {
            return _controller.ChannelGetInfo(instrumentKey, serial, ref value);
        }

        public bool ChannelGet(string instrumentKey, string serial, string key, ref string value, string valueType)
        {
            return _controller.ChannelGet(instrumentKey, serial, key, ref value, valueType);
        }

        public bool ChannelSet(string instrumentKey, string serial, string key, string value)
        {
            return _controller.ChannelSet(instrumentKey, serial, key, value);
        }

        public Dictionary<string, ICommunication> Comms
        {
            get
            {
                return _controller.Comms;
            }
        }
    }
}
