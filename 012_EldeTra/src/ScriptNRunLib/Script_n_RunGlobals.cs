/*
 * Declares three contracts used by the script runner. The controller gives the log path, takes
 * settings-change notices, drives a data logger, and gets or sets channel values by instrument key
 * and serial. The settings object holds size and interval values and can be saved. The basic
 * instrument reader exposes identity, terminators and its communication object.
 */
using System.Collections.Generic;
using ScriptNRunLib.EditAndPlay;
using System.Windows;
using DRASATIX.WPF.Tools.Communication;
using System.Security.Cryptography.X509Certificates;
using static ScriptNRunLib.Gecko4ScriptNRun;

namespace ScriptNRunLib
{
    public interface IController4ScriptNRun
    {
        string GetLogPath();
        /// <summary>
        /// source is the window that reports (a Window) or null; typed as object so that a class
        /// implementing this also loads where WPF is absent.
        /// </summary>
        void SettingsChanged(object source, Reason reason);
        void DataLoggerSetup();
        bool DataLoggerAddToReport(string comment, bool suppressConfirmDialog, out string header, out string line);
        bool ChannelGetInfo(string instrumentKey, string serial, ref string value);
        /// <summary>
        /// Unlike IScripting.GetChannelValue, this takes the value type as a string, returns the
        /// result through the ref value, and reports the outcome as bool.
        /// </summary>
        bool ChannelGet(string instrumentKey, string serial, string key, ref string value, string valueType);
        bool ChannelSet(string instrumentKey, string serial, string key, string value);
        Dictionary<string, ICommunication> Comms
        {
            get;
        }
    }

    public interface IGeckoSettings4ScriptNRun
    {
        void UpdateStartupDateTime();
        void Serialize();
        int CommonSize { get; set; }
        int CommonWriteToLogInS { get; set; }
        int CommonWriteToReportInS { get; set; }
        /// <summary>
        /// This is the only double among the interval settings, so it can hold fractional seconds.
        /// </summary>
        double CommonReadFromInstrumentInS { get; set; }
        int CommonReadTimeLimitInS { get; set; }
        string CommonLogPathExtended { get; }
        string CommonInstrumentConfigBackupDirectory { get; set; }

    }

    public interface IBasicInstrumentReader4ScriptNRun
    {
        string ConcreteCommKey { get; }
        string ConcreteCommId { get; }
        string ConcreteCommCompany { get; }
        string ConcreteCommLabelExt { get; }
        string ConcreteCommSerial { get; }
        string ConcreteCommTerminatorSend { get; }
        string ConcreteCommTerminatorReceive { get; }
        ICommunication Comm { get; }
    }
}
