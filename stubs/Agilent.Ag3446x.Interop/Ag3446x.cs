// Stand-in for the interop types of the Keysight 34461A IVI-COM driver (Agilent.Ag3446x.Interop),
// which no package serves. The reader creates the driver from its COM class id and casts it to
// Ag3446x; without the driver installed that creation fails in the reader's own try block, so
// these types only describe the members the reader calls. No class here implements them.
namespace Agilent.Ag3446x.Interop
{
    /// <summary>
    /// Auto-zero setting of a measurement.
    /// </summary>
    public enum Ag3446xAutoZeroEnum
    {
        Ag3446xAutoZeroOnce
    }

    /// <summary>
    /// Trigger source.
    /// </summary>
    public enum Ag3446xTriggerSourceEnum
    {
        Ag3446xTriggerSourceImmediate
    }

    /// <summary>
    /// The driver of one 34461A.
    /// </summary>
    public interface Ag3446x
    {
        /// <summary>
        /// Opens the instrument at the VISA resource name.
        /// </summary>
        void Initialize(string resourceName, bool idQuery, bool reset, string optionString);

        /// <summary>
        /// DC voltage function.
        /// </summary>
        IAg3446xDCVoltage DCVoltage { get; }

        /// <summary>
        /// Trigger settings.
        /// </summary>
        IAg3446xTrigger Trigger { get; }

        /// <summary>
        /// Measurement control and readings.
        /// </summary>
        IAg3446xMeasurement Measurement { get; }

        /// <summary>
        /// Error queue access.
        /// </summary>
        IAg3446xUtility Utility { get; }

        /// <summary>
        /// Instrument system functions.
        /// </summary>
        IAg3446xSystem System { get; }
    }

    /// <summary>
    /// DC voltage function.
    /// </summary>
    public interface IAg3446xDCVoltage
    {
        /// <summary>
        /// Sets range and resolution, in volts.
        /// </summary>
        void Configure(double range, double resolution);

        /// <summary>
        /// Auto-zero setting.
        /// </summary>
        Ag3446xAutoZeroEnum AutoZero { get; set; }

        /// <summary>
        /// Integration time in power line cycles.
        /// </summary>
        double NPLC { get; set; }
    }

    /// <summary>
    /// Trigger settings.
    /// </summary>
    public interface IAg3446xTrigger
    {
        /// <summary>
        /// Trigger source.
        /// </summary>
        Ag3446xTriggerSourceEnum Source { get; set; }

        /// <summary>
        /// Triggers accepted per initiate.
        /// </summary>
        int Count { get; set; }

        /// <summary>
        /// Delay after a trigger, in seconds.
        /// </summary>
        double Delay { get; set; }

        /// <summary>
        /// Readings per trigger.
        /// </summary>
        int SampleCount { get; set; }
    }

    /// <summary>
    /// Measurement control and readings.
    /// </summary>
    public interface IAg3446xMeasurement
    {
        /// <summary>
        /// Starts a measurement.
        /// </summary>
        void Initiate();

        /// <summary>
        /// Takes up to count readings out of the reading memory.
        /// </summary>
        double[] RemoveReadings(int count);

        /// <summary>
        /// Returns the reading of the last measurement, waiting up to maxTimeMilliseconds.
        /// </summary>
        double Fetch(int maxTimeMilliseconds);
    }

    /// <summary>
    /// Error queue access.
    /// </summary>
    public interface IAg3446xUtility
    {
        /// <summary>
        /// Takes the oldest entry of the error queue; code 0 means none.
        /// </summary>
        void ErrorQuery(ref int errorCode, ref string errorMessage);
    }

    /// <summary>
    /// Instrument system functions.
    /// </summary>
    public interface IAg3446xSystem
    {
        /// <summary>
        /// Waits until pending operations are done, up to maxTimeMilliseconds.
        /// </summary>
        void WaitForOperationComplete(int maxTimeMilliseconds);
    }
}
