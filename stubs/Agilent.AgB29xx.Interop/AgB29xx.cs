// Stand-in for the interop types of the Keysight B2900 source/measure unit's IVI-COM driver
// (Agilent.AgB29xx.Interop), which no package serves. The driver is a COM class that is not
// registered here: creating AgB29xx throws the COMException "class not registered", so the
// B2902A reader keeps no driver and publishes its placeholder values. The interfaces only describe
// the members the reader calls; no class here implements them. The tree's embedded copy of part
// of these types (005_EldeTra/src/Agilent) cannot serve the reader: its indexed properties
// (Measurements.Item[...]) cannot be reached from C# source, so this stand-in declares them all.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Agilent.AgB29xx.Interop
{
    /// <summary>
    /// What a measurement returns.
    /// </summary>
    public enum AgB29xxMeasurementTypeEnum
    {
        AgB29xxMeasurementTypeCurrent,
        AgB29xxMeasurementTypeVoltage,
        AgB29xxMeasurementTypeResistance,
        AgB29xxMeasurementTypeAll,
    }

    /// <summary>
    /// Low terminal of an output: floating or grounded.
    /// </summary>
    public enum AgB29xxOutputLowTerminalStateEnum
    {
        AgB29xxOutputLowTerminalStateFloat,
        AgB29xxOutputLowTerminalStateGround,
    }

    /// <summary>
    /// What an output sources.
    /// </summary>
    public enum AgB29xxOutputTypeEnum
    {
        AgB29xxOutputTypeCurrent,
        AgB29xxOutputTypeVoltage,
    }

    /// <summary>
    /// The driver of one B2900 unit.
    /// </summary>
    public class AgB29xx
    {
        /// <summary>
        /// Creates the driver's COM object; throws, since the driver is not installed here.
        /// </summary>
        public AgB29xx()
        {
            throw new COMException("The AgB29xx driver class is not registered.", unchecked((int)0x80040154));
        }

        /// <summary>
        /// Opens the instrument at the resource name.
        /// </summary>
        public void Initialize(string resourceName, bool idQuery, bool reset, string optionString)
        {
        }

        /// <summary>
        /// The source outputs.
        /// </summary>
        public IAgB29xxOutputs Outputs { get; }

        /// <summary>
        /// The measurement channels.
        /// </summary>
        public IAgB29xxMeasurements Measurements { get; }

        /// <summary>
        /// Trigger control.
        /// </summary>
        public IAgB29xxTrigger Trigger { get; }

        /// <summary>
        /// Error queue access.
        /// </summary>
        public IAgB29xxUtility Utility { get; }
    }

    /// <summary>
    /// The source outputs, by name.
    /// </summary>
    public interface IAgB29xxOutputs
    {
        /// <summary>
        /// Output names by 1-based index: Name[1].
        /// </summary>
        IAgB29xxNames Name { get; }

        /// <summary>
        /// The output of that name.
        /// </summary>
        IAgB29xxOutput this[string name] { get; }
    }

    /// <summary>
    /// Names of outputs or measurements by 1-based index.
    /// </summary>
    public interface IAgB29xxNames
    {
        /// <summary>
        /// The name at the index.
        /// </summary>
        string this[int index] { get; }
    }

    /// <summary>
    /// One source output.
    /// </summary>
    public interface IAgB29xxOutput
    {
        /// <summary>
        /// Whether it sources voltage or current.
        /// </summary>
        AgB29xxOutputTypeEnum Type { get; set; }

        /// <summary>
        /// Voltage source settings.
        /// </summary>
        IAgB29xxOutputLevel Voltage { get; }

        /// <summary>
        /// Current source settings.
        /// </summary>
        IAgB29xxOutputLevel Current { get; }

        /// <summary>
        /// Floating or grounded low terminal.
        /// </summary>
        AgB29xxOutputLowTerminalStateEnum LowTerminalState { get; set; }

        /// <summary>
        /// Output switched on.
        /// </summary>
        bool Enabled { get; set; }
    }

    /// <summary>
    /// Range and level of a voltage or current source.
    /// </summary>
    public interface IAgB29xxOutputLevel
    {
        /// <summary>
        /// Automatic range selection.
        /// </summary>
        bool AutoRangeEnabled { get; set; }

        /// <summary>
        /// Fixed range.
        /// </summary>
        double Range { get; set; }

        /// <summary>
        /// Output level.
        /// </summary>
        double Level { get; set; }
    }

    /// <summary>
    /// The measurement channels.
    /// </summary>
    public interface IAgB29xxMeasurements
    {
        /// <summary>
        /// Measurement name by 1-based index; named Name so that Item stays free.
        /// </summary>
        [IndexerName("Name")]
        string this[int index] { get; }

        /// <summary>
        /// Measurements by name: Item[name].
        /// </summary>
        IAgB29xxMeasurementItems Item { get; }

        /// <summary>
        /// Results of the last measurement of the channels in chanList, e.g. "(@1,2)".
        /// </summary>
        double[] GetResults(AgB29xxMeasurementTypeEnum measurementType, string chanList);
    }

    /// <summary>
    /// Measurements by name.
    /// </summary>
    public interface IAgB29xxMeasurementItems
    {
        /// <summary>
        /// The measurement of that name.
        /// </summary>
        IAgB29xxMeasurement this[string name] { get; }
    }

    /// <summary>
    /// One measurement channel.
    /// </summary>
    public interface IAgB29xxMeasurement
    {
        /// <summary>
        /// Voltage measurement settings.
        /// </summary>
        IAgB29xxMeasurementVoltage Voltage { get; }
    }

    /// <summary>
    /// Voltage measurement settings.
    /// </summary>
    public interface IAgB29xxMeasurementVoltage
    {
        /// <summary>
        /// Voltage limit while sourcing current.
        /// </summary>
        double ComplianceValue { get; set; }
    }

    /// <summary>
    /// Trigger control.
    /// </summary>
    public interface IAgB29xxTrigger
    {
        /// <summary>
        /// Starts the trigger system of the channels, e.g. "1,2".
        /// </summary>
        void Initiate(string channels);
    }

    /// <summary>
    /// Error queue access.
    /// </summary>
    public interface IAgB29xxUtility
    {
        /// <summary>
        /// Takes the oldest entry of the error queue; code 0 means none.
        /// </summary>
        void ErrorQuery(ref int errorCode, ref string errorMessage);
    }
}
