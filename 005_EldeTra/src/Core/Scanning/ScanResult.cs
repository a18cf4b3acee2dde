/*
 * Declares an abstract BackgroundWorker base that scan workers extend by supplying two Run
 * overloads and Cancel. It also declares ScanResult, which carries a reason from ReasonE, a
 * connection name and the instrument object found. InstrumentType gives the runtime type of that
 * instrument, or null when none is set.
 */
using System;
using System.ComponentModel;

namespace EldeTra.Core.Scanning
{
    public abstract class ScanWorkerBase : BackgroundWorker
    {
        public abstract bool Run();
        public abstract bool Run(int intervalInMs, bool firstRunImmediately = true);

        public abstract void Cancel();
    }

    public class ScanResult
    {
        public enum ReasonE
        {
            New,
            Connecting,
            Connected,
            Invalid,
            Replaced,
            ScanInterrupted,
            NoDetection,
            Completed,
            ProgressOnly
        }

        public ReasonE Reason { get; set; }
        public string ConnectionName { get; set; }
        public object Instrument { get; set; }
        public Type InstrumentType
        {
            get
            {
                if(Instrument == null)
                {
                    return null;
                }
                return Instrument.GetType();
            }
        }

        public ScanResult(ReasonE reason, string connectionName, object instrument)
        {
            Reason = reason;
            ConnectionName = connectionName;
            Instrument = instrument;
        }
    }
}
