// Stand-in for the VISA instrument bus library (NationalInstruments.Visa and the Ivi.Visa
// interfaces), which no package serves. The GPIB/USB/LAN buses and the VISA driver behind them
// cannot be reached here: ResourceManager.Open refuses every resource with an exception naming
// it, so the readers that use VISA (HP 3458A, Fluke 8558A) take their own "could not open" path
// and stay without a session. Nothing is sent to or read from any instrument.
using System;

namespace Ivi.Visa
{
    /// <summary>
    /// Raw byte/text access to a message-based instrument.
    /// </summary>
    public interface IMessageBasedRawIO
    {
        /// <summary>
        /// Sends the text to the instrument.
        /// </summary>
        void Write(string buffer);

        /// <summary>
        /// Reads up to count characters from the instrument.
        /// </summary>
        string ReadString(long count);
    }
}

namespace NationalInstruments.Visa
{
    /// <summary>
    /// Opens sessions to VISA resources ("GPIB0::22::INSTR", "USB0::...::INSTR", ...).
    /// </summary>
    public class ResourceManager : IDisposable
    {
        /// <summary>
        /// Opens a session to the resource. The stand-in reaches no instrument bus and throws.
        /// </summary>
        public object Open(string resourceName)
        {
            throw new InvalidOperationException("VISA resource " + resourceName + " cannot be opened: no VISA instrument bus is available.");
        }

        /// <summary>
        /// Releases the resource manager.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Session to a message-based instrument. The stand-in's ResourceManager opens none.
    /// </summary>
    public class MessageBasedSession : IDisposable
    {
        private MessageBasedSession()
        {
        }

        /// <summary>
        /// Raw text access to the instrument.
        /// </summary>
        public Ivi.Visa.IMessageBasedRawIO RawIO { get; }

        /// <summary>
        /// Closes the session.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
