/*
 * Describes one measurement channel of a smart device and, through the nested CustomData, writes a
 * probe's CVD coefficients to that channel over a communication link. Update overwrites the
 * channel's flags and identifier strings in one call. Label joins whichever identifiers are not
 * "N/A". CustomData reads its owner's Channel to build each command, so the owner's channel should
 * be set before Handle is called. Once a write succeeds, DataHandled stays true and later Handle
 * calls send nothing.
 */
using DRASATIX.WPF.Tools;
using System;
using DRASATIX.WPF.Tools.Communication;
using System.Globalization;
using EldeTra.MVVM.Basic;
using NLog;
using EldeTra.MVVM.T12;

namespace EldeTra.MVVM.Instruments.DRASATIX.PF20.T12mk2
{
    public class SmartDeviceInfo
    {
        /// <summary>
        /// Carries an arbitrary payload for its owning channel. Handle acts only on a T12Probe
        /// payload whose calculation mode is CVD.
        /// </summary>
        public class CustomData
        {
            public SmartDeviceInfo Owner { get; private set; }
            public int HashCode { get; set; }
            /// <summary>
            /// Set true only after all four coefficient writes report success. A failed attempt
            /// leaves it false, so the next Handle call sends the whole set again.
            /// </summary>
            public bool DataHandled { get; private set; } = false;
            public object Data { get; set; } = null;

            public CustomData(SmartDeviceInfo owner)
            {
                Owner = owner;
            }
            public void Handle(ICommunication serialPort, string txTermination, string rxTermination)
            {
                if (!DataHandled && Data is T12Probe)
                {
                    T12Probe probe = Data as T12Probe;
                    // Any other calculation mode, or any payload that is not a T12Probe, returns
                    // without touching the device or DataHandled.
                    if (probe.TemperatureCalculationMode == CalculationMode.CVD)
                    {
                        bool handled = true;

                        // Each coefficient is sent as key=value; for example, channel 2 with R0 of
                        // 100 gives "CH2.LEGACY.CVD.R0=100". The value is then checked with the
                        // same key plus "?" against the expected value. The en-US culture keeps a
                        // dot as the decimal separator whatever the machine's locale is.
                        string cmd = string.Format("CH{0}.LEGACY.CVD.R0", Owner.Channel);
                        string tx = cmd + "=" + Convert.ToString(probe.R0, System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                        // Because &= does not short-circuit, all four writes are attempted even
                        // after one fails. The result stays true only if every WriteAndValidate
                        // call returned true.
                        handled &= serialPort.WriteAndValidate(ICommunication.PrioE.Fast, tx, txTermination, cmd + "?", (probe.R0), PrecisionModeE.FixPrecision, rxTermination, rxTermination, 1000, 0, 100);

                        cmd = string.Format("CH{0}.LEGACY.CVD.A", Owner.Channel);
                        tx = cmd + "=" + Convert.ToString(probe.A, System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                        handled &= serialPort.WriteAndValidate(ICommunication.PrioE.Fast, tx, txTermination, cmd + "?", (probe.A), PrecisionModeE.FixPrecision, rxTermination, rxTermination, 1000, 0, 100);

                        cmd = string.Format("CH{0}.LEGACY.CVD.B", Owner.Channel);
                        tx = cmd + "=" + Convert.ToString(probe.B, System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                        handled &= serialPort.WriteAndValidate(ICommunication.PrioE.Fast, tx, txTermination, cmd + "?", (probe.B), PrecisionModeE.FixPrecision, rxTermination, rxTermination, 1000, 0, 100);

                        cmd = string.Format("CH{0}.LEGACY.CVD.C", Owner.Channel);
                        tx = cmd + "=" + Convert.ToString(probe.C, System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                        handled &= serialPort.WriteAndValidate(ICommunication.PrioE.Fast, tx, txTermination, cmd + "?", (probe.C), PrecisionModeE.FixPrecision, rxTermination, rxTermination, 1000, 0, 100);

                        if (handled == true)
                        {
                            DataHandled = true;
                            return;
                        }
                        else
                        {
                            DataHandled = false;
                        }
                    }
                }
                return;
            }
        }

        /// <summary>
        /// Marks an identifier the device did not report; Label skips any field equal to it.
        /// </summary>
        public const string NOT_AVAILABLE = "N/A";

        public CustomData CustomerData { get; set; }
        public int Channel { get; set; }
        public bool IsEnabled { get; set; } = false;
        public bool IsSmart { get; set; } = false;
        public bool AllowLegacy { get; set; } = false;
        public string HwRegNumber { get; set; } = NOT_AVAILABLE;
        public string SerialNumber { get; set; } = NOT_AVAILABLE;
        public string CustomField1LabNr { get; set; } = NOT_AVAILABLE;
        public bool IsConnected { get; set; } = false;

        /// <summary>
        /// Joins HwRegNumber, SerialNumber and CustomField1LabNr in that order with underscores,
        /// skipping any equal to "N/A". For example, "H7", "N/A" and "L3" give "H7_L3". If all
        /// three are unavailable, the result is an empty string.
        /// </summary>
        public string Label
        {
            get
            {
                string str = "";
                if (HwRegNumber != NOT_AVAILABLE)
                {
                    if (str.Length > 0) str += "_";
                    str += HwRegNumber;
                }
                if (SerialNumber != NOT_AVAILABLE)
                {
                    if (str.Length > 0) str += "_";
                    str += SerialNumber;
                }
                if (CustomField1LabNr != NOT_AVAILABLE)
                {
                    if (str.Length > 0) str += "_";
                    str += CustomField1LabNr;
                }
                return str;
            }
        }

        public SmartDeviceInfo() { }

        /// <summary>
        /// Replaces every status and identifier field at once and checks none of the values.
        /// CustomerData is left unchanged.
        /// </summary>
        public void Update(int channel, bool isEnabled, bool isSmart, bool allowLegacy, bool isConnected, string hwRegNumber, string serialNumber, string laborNumber)
        {
            Channel = channel;
            IsEnabled = isEnabled;
            IsSmart = isSmart;
            AllowLegacy = allowLegacy;
            IsConnected = isConnected;
            HwRegNumber = hwRegNumber;
            SerialNumber = serialNumber;
            CustomField1LabNr = laborNumber;
        }
    }
}
