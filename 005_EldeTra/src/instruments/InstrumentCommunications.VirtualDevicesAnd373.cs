/*
 * Builds the communication profiles for six virtual devices and two serial dew point mirror
 * models, each as a private InstrumentBase subclass nested in InstrumentCommunications. Every
 * subclass overrides Key and IdnConfirm with fixed values and implements GetIC. GetIC creates a
 * new profile on each call, copies Key and IdnConfirm into it and returns it as a one-element
 * list. The virtual profiles carry only identification and labels, with AutoDiscover set to 0. The
 * two serial profiles also set port parameters, query strings and a table of single-read channels,
 * and they add three more channels when a debug feature flag is set at the time of the call.
 */
using System.Collections.Generic;
using System.Resources;
using System.Xml.Serialization;
using EldeTra.Core;
using EldeTra.instruments;
using DRASATIX.WPF.Tools.Physics;
// ReSharper disable IdentifierTypo

// ReSharper disable InconsistentNaming

namespace EldeTra.instruments
{
    public partial class InstrumentCommunications
    {
        #region =|= InstrumentBase =|=  
        /// <summary>
        /// Virtual profile for the LRS calibration device. Its initializer does not set IsEnabled,
        /// unlike the serial profiles below, which set it to true.
        /// </summary>
        private class InstrumentVirtualDeviceLRScal : InstrumentBase
        {
            internal override List<InstrumentCommunication> GetIC()
            {
                // The key goes to the constructor because InstrumentKey is get-only. IdnConfirm is
                // read from this class's own override, so the key and the confirm text for each
                // device are defined once, in the overridden properties at the end of the class.
                VirtualCommunication result = new VirtualCommunication(this.Key)
                {
                    AutoDiscover = 0, // disabled

                    IdnConfirmRegex = "",
                    IdnConfirm = this.IdnConfirm,

                    Label = "LRS Calibration",
                    Company = "DRASATIX"
                };
                // The caller receives a list even though this device has a single profile, so
                // virtual and serial instruments return the same shape.
                return new List<InstrumentCommunication> { result };
            }

            /// <summary>
            /// Key and IdnConfirm are overrides with protected setters, so a further derived type
            /// could reassign them. GetIC reads whatever values they hold when it runs.
            /// </summary>
            public override KeyE Key { get; protected set; } = KeyE.VirtualDeviceLRScal;
            public override string IdnConfirm { get; protected set; } = "VirtualDeviceLRScal";
        }


        /// <summary>
        /// Same shape as the LRS calibration profile. Only the key, the confirm text and the label
        /// differ.
        /// </summary>
        private class InstrumentVirtualDeviceLRS2cal : InstrumentBase
        {
            internal override List<InstrumentCommunication> GetIC()
            {
                // Auto-discover is given the value 0 here, as in every virtual profile in this
                // file, and the confirm regex is set to an empty string rather than left null.
                VirtualCommunication result = new VirtualCommunication(this.Key)
                {
                    AutoDiscover = 0, // disabled

                    IdnConfirmRegex = "",
                    IdnConfirm = this.IdnConfirm,

                    Label = "LRS2 Calibration",
                    Company = "DRASATIX"
                };
                return new List<InstrumentCommunication> { result };
            }

            public override KeyE Key { get; protected set; } = KeyE.VirtualDeviceLRS2cal;
            public override string IdnConfirm { get; protected set; } = "VirtualDeviceLRS2cal";
        }

        /// <summary>
        /// Virtual calibration device profile, built exactly like the two LRS profiles above apart
        /// from its identifiers and its label "VD Calibration".
        /// </summary>
        private class InstrumentVirtualDeviceCalibration : InstrumentBase
        {
            internal override List<InstrumentCommunication> GetIC()
            {
                VirtualCommunication result = new VirtualCommunication(this.Key)
                {
                    AutoDiscover = 0, // disabled

                    IdnConfirmRegex = "",
                    IdnConfirm = this.IdnConfirm,

                    Label = "VD Calibration",
                    Company = "DRASATIX"
                };
                return new List<InstrumentCommunication> { result };
            }

            public override KeyE Key { get; protected set; } = KeyE.VirtualDeviceCalibration;
            public override string IdnConfirm { get; protected set; } = "VirtualDeviceCalibration";
        }

        /// <summary>
        /// Virtual STS system profile. Like the other virtual profiles it has no requests,
        /// terminators or channels, only identification and labels.
        /// </summary>
        private class InstrumentVirtualDeviceSTSSystem : InstrumentBase
        {
            internal override List<InstrumentCommunication> GetIC()
            {
                VirtualCommunication result = new VirtualCommunication(this.Key)
                {
                    AutoDiscover = 0, // disabled

                    IdnConfirmRegex = "",
                    IdnConfirm = this.IdnConfirm,

                    Label = "VD STS System",
                    Company = "DRASATIX"
                };
                return new List<InstrumentCommunication> { result };
            }

            public override KeyE Key { get; protected set; } = KeyE.VirtualDeviceSTSSystem;
            /// <summary>
            /// This confirm text is "VirtualSTSSystem". Unlike the other virtual devices, it does
            /// not repeat the enum member name of the key, so anything compared against IdnConfirm
            /// for this device must use this exact string.
            /// </summary>
            public override string IdnConfirm { get; protected set; } = "VirtualSTSSystem";
        }


        /// <summary>
        /// Virtual profile for the primary high-RH calibration device. Its key name and its confirm
        /// text are the same string, as in most of the virtual devices.
        /// </summary>
        private class InstrumentVirtualDevicePrimaryCalibHighRH : InstrumentBase
        {
            internal override List<InstrumentCommunication> GetIC()
            {
                VirtualCommunication result = new VirtualCommunication(this.Key)
                {
                    AutoDiscover = 0, // disabled

                    IdnConfirmRegex = "",
                    IdnConfirm = this.IdnConfirm,

                    Label = "VD PrimaryCalibHighRH",
                    Company = "DRASATIX"
                };
                return new List<InstrumentCommunication> { result };
            }

            public override KeyE Key { get; protected set; } = KeyE.VirtualDevicePrimaryCalibHighRH;
            public override string IdnConfirm { get; protected set; } = "VirtualDevicePrimaryCalibHighRH";
        }

        /// <summary>
        /// Virtual Python device profile, the last of the six virtual devices. Each returns one
        /// VirtualCommunication with the same fixed settings and its own label.
        /// </summary>
        private class InstrumentVirtualDevicePython : InstrumentBase
        {
            internal override List<InstrumentCommunication> GetIC()
            {
                VirtualCommunication result = new VirtualCommunication(this.Key)
                {
                    AutoDiscover = 0, // disabled

                    IdnConfirmRegex = "",
                    IdnConfirm = this.IdnConfirm,

                    Label = "VD Python",
                    Company = "DRASATIX"
                };
                return new List<InstrumentCommunication> { result };
            }

            public override KeyE Key { get; protected set; } = KeyE.VirtualDevicePython;
            public override string IdnConfirm { get; protected set; } = "VirtualDevicePython";
        }


        /// <summary>
        /// Serial profile for the 373 dew point mirror. It is enabled and auto-discover is set to
        /// 1, the only two profiles in this file set up that way.
        /// </summary>
        private class Instrument373 : InstrumentBase
        {
            internal override List<InstrumentCommunication> GetIC()
            {
                // Port settings are 9600 baud with both timeouts set to 100. ConnectRequest and
                // SnRequest both send "sn?", so the connection probe is the serial-number query.
                // IdnRequests adds "idn?" to the list the base class creates. Commands end in a
                // carriage return, while replies are expected to end in carriage return plus line
                // feed, a two-character receive terminator against a one-character send
                // terminator.
                SerialCommunication result = new SerialCommunication(this.Key)
                {
                    IsEnabled = true,
                    AutoDiscover = 1, // enabled
                
                    BaudRate = 9600,
                    WriteTimeOut = 100,
                    ReadTimeOut = 100,

                    ConnectRequest = "sn?",
                    SnRequest = "sn?",
                    SnConfirmRegex = "",

                    IdnRequests = { "idn?" },

                    IdRequest = "id?",
                    IdConfirmRegex = "",

                    TerminatorSend = "\r",
                    TerminatorReceive = "\r\n",

                    VersionRequest = "version?",

                    IdnConfirmRegex = "",
                    IdnConfirm = this.IdnConfirm,

                    Label = "373 Dew Point Mirror",
                    Company = "DRASATIX"
                };

                // Each channel is entered under one key in up to four dictionaries: the query
                // text, the physical category, the unit and, for FrostPoint alone, a highlight
                // flag. The key is nameof a DPM373Key member, so it is the member's name as a
                // string, for example "FrostPoint". Assigning through the indexer adds the entry
                // or overwrites an existing one, so a repeated key keeps the last value written.
                result.SingleReadStrings[nameof(DPM373Key.FrostPoint)] = "fp?";
                result.SingleReadTypes[nameof(DPM373Key.FrostPoint)] = Physics.CategoryE.Temperature;
                result.SingleReadUnits[nameof(DPM373Key.FrostPoint)] = Physics.UnitE.TemperatureInCelsius;
                result.SingleReadIsHighlighted[nameof(DPM373Key.FrostPoint)] = true;

                // DewPoint sits beside FrostPoint with the same category and unit but a different
                // query ("dp?") and no highlight entry.
                result.SingleReadStrings[nameof(DPM373Key.DewPoint)] = "dp?";
                result.SingleReadTypes[nameof(DPM373Key.DewPoint)] = Physics.CategoryE.Temperature;
                result.SingleReadUnits[nameof(DPM373Key.DewPoint)] = Physics.UnitE.TemperatureInCelsius;

                // HeadPressure and AmbientPressure use different queries ("p?" and "pa?") but
                // report in the same millibar unit.
                result.SingleReadStrings[nameof(DPM373Key.HeadPressure)] = "p?";
                result.SingleReadTypes[nameof(DPM373Key.HeadPressure)] = Physics.CategoryE.Pressure;
                result.SingleReadUnits[nameof(DPM373Key.HeadPressure)] = Physics.UnitE.PressureInMilliBar;

                result.SingleReadStrings[nameof(DPM373Key.AmbientPressure)] = "pa?";
                result.SingleReadTypes[nameof(DPM373Key.AmbientPressure)] = Physics.CategoryE.Pressure;
                result.SingleReadUnits[nameof(DPM373Key.AmbientPressure)] = Physics.UnitE.PressureInMilliBar;

                result.SingleReadStrings[nameof(DPM373Key.MirrorTemp)] = "tm?";
                result.SingleReadTypes[nameof(DPM373Key.MirrorTemp)] = Physics.CategoryE.Temperature;
                result.SingleReadUnits[nameof(DPM373Key.MirrorTemp)] = Physics.UnitE.TemperatureInCelsius;

                // The resistance readings are filed under the Dimensionless category with an ohms
                // unit, not under a category of their own.
                result.SingleReadStrings[nameof(DPM373Key.MirrorOhms)] = "om?";
                result.SingleReadTypes[nameof(DPM373Key.MirrorOhms)] = Physics.CategoryE.Dimensionless;
                result.SingleReadUnits[nameof(DPM373Key.MirrorOhms)] = Physics.UnitE.DimensionlessInOhms;


                // ExternalTemp and ExternalOhms mirror the MirrorTemp and MirrorOhms pair, using
                // "tx?" and "ox?" in place of "tm?" and "om?".
                result.SingleReadStrings[nameof(DPM373Key.ExternalTemp)] = "tx?";
                result.SingleReadTypes[nameof(DPM373Key.ExternalTemp)] = Physics.CategoryE.Temperature;
                result.SingleReadUnits[nameof(DPM373Key.ExternalTemp)] = Physics.UnitE.TemperatureInCelsius;

                result.SingleReadStrings[nameof(DPM373Key.ExternalOhms)] = "ox?";
                result.SingleReadTypes[nameof(DPM373Key.ExternalOhms)] = Physics.CategoryE.Dimensionless;
                result.SingleReadUnits[nameof(DPM373Key.ExternalOhms)] = Physics.UnitE.DimensionlessInOhms;


                // Flow is the only channel in this table in the Flow category, reported in liters
                // per minute.
                result.SingleReadStrings[nameof(DPM373Key.Flow)] = "flow?";
                result.SingleReadTypes[nameof(DPM373Key.Flow)] = Physics.CategoryE.Flow;
                result.SingleReadUnits[nameof(DPM373Key.Flow)] = Physics.UnitE.FlowInLitersPerMinute;


                result.SingleReadStrings[nameof(DPM373Key.PreCoolerTemp)] = "tp?";
                result.SingleReadTypes[nameof(DPM373Key.PreCoolerTemp)] = Physics.CategoryE.Temperature;
                result.SingleReadUnits[nameof(DPM373Key.PreCoolerTemp)] = Physics.UnitE.TemperatureInCelsius;

                // RH and RHw share the Dimensionless category and the percent unit. They differ
                // only in the query sent.
                result.SingleReadStrings[nameof(DPM373Key.RH)] = "RH?";
                result.SingleReadTypes[nameof(DPM373Key.RH)] = Physics.CategoryE.Dimensionless;
                result.SingleReadUnits[nameof(DPM373Key.RH)] = Physics.UnitE.DimensionlessInPercent;

                result.SingleReadStrings[nameof(DPM373Key.RHw)] = "RHw?";
                result.SingleReadTypes[nameof(DPM373Key.RHw)] = Physics.CategoryE.Dimensionless;
                result.SingleReadUnits[nameof(DPM373Key.RHw)] = Physics.UnitE.DimensionlessInPercent;

                result.SingleReadStrings[nameof(DPM373Key.PPMv)] = "ppmv?";
                result.SingleReadTypes[nameof(DPM373Key.PPMv)] = Physics.CategoryE.Dimensionless;
                result.SingleReadUnits[nameof(DPM373Key.PPMv)] = Physics.UnitE.DimensionlessInPPM;

                result.SingleReadStrings[nameof(DPM373Key.HeadTemp)] = "th?";
                result.SingleReadTypes[nameof(DPM373Key.HeadTemp)] = Physics.CategoryE.Temperature;
                result.SingleReadUnits[nameof(DPM373Key.HeadTemp)] = Physics.UnitE.TemperatureInCelsius;

                // The photodiode channel sends "ldrpid.currentX?" but is recorded as a voltage in
                // millivolts, the same category and unit as the lamp voltage channel that follows.
                result.SingleReadStrings[nameof(DPM373Key.Photodiode)] = "ldrpid.currentX?";
                result.SingleReadTypes[nameof(DPM373Key.Photodiode)] = Physics.CategoryE.Voltage;
                result.SingleReadUnits[nameof(DPM373Key.Photodiode)] = Physics.UnitE.VoltageInMilliVolts;

                result.SingleReadStrings[nameof(DPM373Key.Lampvoltage)] = "lampvoltage?";
                result.SingleReadTypes[nameof(DPM373Key.Lampvoltage)] = Physics.CategoryE.Voltage;
                result.SingleReadUnits[nameof(DPM373Key.Lampvoltage)] = Physics.UnitE.VoltageInMilliVolts;

                result.SingleReadStrings[nameof(DPM373Key.Stable)] = "stable?";
                result.SingleReadTypes[nameof(DPM373Key.Stable)] = Physics.CategoryE.Dimensionless;
                result.SingleReadUnits[nameof(DPM373Key.Stable)] = Physics.UnitE.DimensionlessInPPM;

                result.SingleReadStrings[nameof(DPM373Key.PPMw)] = "ppmw?";
                result.SingleReadTypes[nameof(DPM373Key.PPMw)] = Physics.CategoryE.Dimensionless;
                result.SingleReadUnits[nameof(DPM373Key.PPMw)] = Physics.UnitE.DimensionlessInPPM;

                // AbsoluteHumidity and SpecificHumidity carry the same category and unit and
                // differ only in their queries ("ah?" and "sh?").
                result.SingleReadStrings[nameof(DPM373Key.AbsoluteHumidity)] = "ah?";
                result.SingleReadTypes[nameof(DPM373Key.AbsoluteHumidity)] = Physics.CategoryE.AbsHumidity;
                result.SingleReadUnits[nameof(DPM373Key.AbsoluteHumidity)] = Physics.UnitE.AbsHumidityInGrammPerMeters3;

                result.SingleReadStrings[nameof(DPM373Key.SpecificHumidity)] = "sh?";
                result.SingleReadTypes[nameof(DPM373Key.SpecificHumidity)] = Physics.CategoryE.AbsHumidity;
                result.SingleReadUnits[nameof(DPM373Key.SpecificHumidity)] = Physics.UnitE.AbsHumidityInGrammPerMeters3;

                result.SingleReadStrings[nameof(DPM373Key.VaporPressure)] = "vp?";
                result.SingleReadTypes[nameof(DPM373Key.VaporPressure)] = Physics.CategoryE.Pressure;
                result.SingleReadUnits[nameof(DPM373Key.VaporPressure)] = Physics.UnitE.PressureInMilliBar;

                // The flag is read through the controller singleton on each GetIC call, so whether
                // LDRPIDOutput, MirrorTempPidOutput and PostEvapTemp appear depends on the setting
                // at that moment. This method does not revisit a profile it built earlier.
                if (Core.Controller.Instance.FeatureSet.DebugSettings.InternalFeatures.ShowAdditionalChannels)
                {
                    result.SingleReadStrings[nameof(DPM373Key.LDRPIDOutput)] = "LDRPID.output?";
                    result.SingleReadTypes[nameof(DPM373Key.LDRPIDOutput)] = Physics.CategoryE.Dimensionless;
                    result.SingleReadUnits[nameof(DPM373Key.LDRPIDOutput)] = Physics.UnitE.DimensionlessInPPM;

                    result.SingleReadStrings[nameof(DPM373Key.MirrorTempPidOutput)] = "MirrorTempPid.output?";
                    result.SingleReadTypes[nameof(DPM373Key.MirrorTempPidOutput)] = Physics.CategoryE.Dimensionless;
                    result.SingleReadUnits[nameof(DPM373Key.MirrorTempPidOutput)] = Physics.UnitE.DimensionlessInPPM;

                    result.SingleReadStrings[nameof(DPM373Key.PostEvapTemp)] = "tpe?";
                    result.SingleReadTypes[nameof(DPM373Key.PostEvapTemp)] = Physics.CategoryE.Temperature;
                    result.SingleReadUnits[nameof(DPM373Key.PostEvapTemp)] = Physics.UnitE.TemperatureInCelsius;
                }


                // Returns a list holding the single serial profile, the same shape as the virtual
                // devices' GetIC.
                return new List<InstrumentCommunication>() { result };
            }

            /// <summary>
            /// The key DRASATIX373 and the literal confirm text "373" are copied into the profile,
            /// where IdnConfirm sits next to the "idn?" request.
            /// </summary>
            public override KeyE Key { get; protected set; } = KeyE.DRASATIX373;
            public override string IdnConfirm { get; protected set; } = "373";
        }


        /// <summary>
        /// Profile for the 373HPHX model. Apart from its key, confirm text and label, the port
        /// settings, queries and channel table match Instrument373 entry for entry, so keeping the
        /// two models alike means repeating any change in both methods.
        /// </summary>
        private class Instrument373HPHX : InstrumentBase
        {
            internal override List<InstrumentCommunication> GetIC()
            {
                // Same serial settings as the 373 profile: 9600 baud, 100 for both timeouts, "sn?"
                // as both connect and serial-number request, and "\r" out with "\r\n" back.
                SerialCommunication result = new SerialCommunication(this.Key)
                {
                    IsEnabled = true,
                    AutoDiscover = 1, // enabled

                    BaudRate = 9600,
                    WriteTimeOut = 100,
                    ReadTimeOut = 100,

                    ConnectRequest = "sn?",
                    SnRequest = "sn?",
                    SnConfirmRegex = "",

                    IdnRequests = { "idn?" },

                    IdRequest = "id?",
                    IdConfirmRegex = "",

                    TerminatorSend = "\r",
                    TerminatorReceive = "\r\n",

                    VersionRequest = "version?",

                    IdnConfirmRegex = "",
                    IdnConfirm = this.IdnConfirm,

                    Label = "373HPHX Dew Point Mirror",
                    Company = "DRASATIX"
                };

                // Same channel table as the 373 profile, keyed by the same DPM373Key member names,
                // so both models' readings share channel names.
                result.SingleReadStrings[nameof(DPM373Key.FrostPoint)] = "fp?";
                result.SingleReadTypes[nameof(DPM373Key.FrostPoint)] = Physics.CategoryE.Temperature;
                result.SingleReadUnits[nameof(DPM373Key.FrostPoint)] = Physics.UnitE.TemperatureInCelsius;
                result.SingleReadIsHighlighted[nameof(DPM373Key.FrostPoint)] = true;

                result.SingleReadStrings[nameof(DPM373Key.DewPoint)] = "dp?";
                result.SingleReadTypes[nameof(DPM373Key.DewPoint)] = Physics.CategoryE.Temperature;
                result.SingleReadUnits[nameof(DPM373Key.DewPoint)] = Physics.UnitE.TemperatureInCelsius;

                result.SingleReadStrings[nameof(DPM373Key.HeadPressure)] = "p?";
                result.SingleReadTypes[nameof(DPM373Key.HeadPressure)] = Physics.CategoryE.Pressure;
                result.SingleReadUnits[nameof(DPM373Key.HeadPressure)] = Physics.UnitE.PressureInMilliBar;

                result.SingleReadStrings[nameof(DPM373Key.AmbientPressure)] = "pa?";
                result.SingleReadTypes[nameof(DPM373Key.AmbientPressure)] = Physics.CategoryE.Pressure;
                result.SingleReadUnits[nameof(DPM373Key.AmbientPressure)] = Physics.UnitE.PressureInMilliBar;

                result.SingleReadStrings[nameof(DPM373Key.MirrorTemp)] = "tm?";
                result.SingleReadTypes[nameof(DPM373Key.MirrorTemp)] = Physics.CategoryE.Temperature;
                result.SingleReadUnits[nameof(DPM373Key.MirrorTemp)] = Physics.UnitE.TemperatureInCelsius;

                result.SingleReadStrings[nameof(DPM373Key.MirrorOhms)] = "om?";
                result.SingleReadTypes[nameof(DPM373Key.MirrorOhms)] = Physics.CategoryE.Dimensionless;
                result.SingleReadUnits[nameof(DPM373Key.MirrorOhms)] = Physics.UnitE.DimensionlessInOhms;


                result.SingleReadStrings[nameof(DPM373Key.ExternalTemp)] = "tx?";
                result.SingleReadTypes[nameof(DPM373Key.ExternalTemp)] = Physics.CategoryE.Temperature;
                result.SingleReadUnits[nameof(DPM373Key.ExternalTemp)] = Physics.UnitE.TemperatureInCelsius;

                result.SingleReadStrings[nameof(DPM373Key.ExternalOhms)] = "ox?";
                result.SingleReadTypes[nameof(DPM373Key.ExternalOhms)] = Physics.CategoryE.Dimensionless;
                result.SingleReadUnits[nameof(DPM373Key.ExternalOhms)] = Physics.UnitE.DimensionlessInOhms;


                result.SingleReadStrings[nameof(DPM373Key.Flow)] = "flow?";
                result.SingleReadTypes[nameof(DPM373Key.Flow)] = Physics.CategoryE.Flow;
                result.SingleReadUnits[nameof(DPM373Key.Flow)] = Physics.UnitE.FlowInLitersPerMinute;


                result.SingleReadStrings[nameof(DPM373Key.PreCoolerTemp)] = "tp?";
                result.SingleReadTypes[nameof(DPM373Key.PreCoolerTemp)] = Physics.CategoryE.Temperature;
                result.SingleReadUnits[nameof(DPM373Key.PreCoolerTemp)] = Physics.UnitE.TemperatureInCelsius;

                result.SingleReadStrings[nameof(DPM373Key.RH)] = "RH?";
                result.SingleReadTypes[nameof(DPM373Key.RH)] = Physics.CategoryE.Dimensionless;
                result.SingleReadUnits[nameof(DPM373Key.RH)] = Physics.UnitE.DimensionlessInPercent;

                result.SingleReadStrings[nameof(DPM373Key.RHw)] = "RHw?";
                result.SingleReadTypes[nameof(DPM373Key.RHw)] = Physics.CategoryE.Dimensionless;
                result.SingleReadUnits[nameof(DPM373Key.RHw)] = Physics.UnitE.DimensionlessInPercent;

                result.SingleReadStrings[nameof(DPM373Key.PPMv)] = "ppmv?";
                result.SingleReadTypes[nameof(DPM373Key.PPMv)] = Physics.CategoryE.Dimensionless;
                result.SingleReadUnits[nameof(DPM373Key.PPMv)] = Physics.UnitE.DimensionlessInPPM;

                result.SingleReadStrings[nameof(DPM373Key.HeadTemp)] = "th?";
                result.SingleReadTypes[nameof(DPM373Key.HeadTemp)] = Physics.CategoryE.Temperature;
                result.SingleReadUnits[nameof(DPM373Key.HeadTemp)] = Physics.UnitE.TemperatureInCelsius;

                result.SingleReadStrings[nameof(DPM373Key.Photodiode)] = "ldrpid.currentX?";
                result.SingleReadTypes[nameof(DPM373Key.Photodiode)] = Physics.CategoryE.Voltage;
                result.SingleReadUnits[nameof(DPM373Key.Photodiode)] = Physics.UnitE.VoltageInMilliVolts;

                result.SingleReadStrings[nameof(DPM373Key.Lampvoltage)] = "lampvoltage?";
                result.SingleReadTypes[nameof(DPM373Key.Lampvoltage)] = Physics.CategoryE.Voltage;
                result.SingleReadUnits[nameof(DPM373Key.Lampvoltage)] = Physics.UnitE.VoltageInMilliVolts;

                result.SingleReadStrings[nameof(DPM373Key.Stable)] = "stable?";
                result.SingleReadTypes[nameof(DPM373Key.Stable)] = Physics.CategoryE.Dimensionless;
                result.SingleReadUnits[nameof(DPM373Key.Stable)] = Physics.UnitE.DimensionlessInPPM;

                result.SingleReadStrings[nameof(DPM373Key.PPMw)] = "ppmw?";
                result.SingleReadTypes[nameof(DPM373Key.PPMw)] = Physics.CategoryE.Dimensionless;
                result.SingleReadUnits[nameof(DPM373Key.PPMw)] = Physics.UnitE.DimensionlessInPPM;

                result.SingleReadStrings[nameof(DPM373Key.AbsoluteHumidity)] = "ah?";
                result.SingleReadTypes[nameof(DPM373Key.AbsoluteHumidity)] = Physics.CategoryE.AbsHumidity;
                result.SingleReadUnits[nameof(DPM373Key.AbsoluteHumidity)] = Physics.UnitE.AbsHumidityInGrammPerMeters3;

                result.SingleReadStrings[nameof(DPM373Key.SpecificHumidity)] = "sh?";
                result.SingleReadTypes[nameof(DPM373Key.SpecificHumidity)] = Physics.CategoryE.AbsHumidity;
                result.SingleReadUnits[nameof(DPM373Key.SpecificHumidity)] = Physics.UnitE.AbsHumidityInGrammPerMeters3;

                result.SingleReadStrings[nameof(DPM373Key.VaporPressure)] = "vp?";
                result.SingleReadTypes[nameof(DPM373Key.VaporPressure)] = Physics.CategoryE.Pressure;
                result.SingleReadUnits[nameof(DPM373Key.VaporPressure)] = Physics.UnitE.PressureInMilliBar;

                // Same debug-flag gate as the 373 profile, evaluated when this GetIC runs, and
                // adding the same three extra channels with the same queries.
                if (Core.Controller.Instance.FeatureSet.DebugSettings.InternalFeatures.ShowAdditionalChannels)
                {
                    result.SingleReadStrings[nameof(DPM373Key.LDRPIDOutput)] = "LDRPID.output?";
                    result.SingleReadTypes[nameof(DPM373Key.LDRPIDOutput)] = Physics.CategoryE.Dimensionless;
                    result.SingleReadUnits[nameof(DPM373Key.LDRPIDOutput)] = Physics.UnitE.DimensionlessInPPM;

                    result.SingleReadStrings[nameof(DPM373Key.MirrorTempPidOutput)] = "MirrorTempPid.output?";
                    result.SingleReadTypes[nameof(DPM373Key.MirrorTempPidOutput)] = Physics.CategoryE.Dimensionless;
                    result.SingleReadUnits[nameof(DPM373Key.MirrorTempPidOutput)] = Physics.UnitE.DimensionlessInPPM;

                    result.SingleReadStrings[nameof(DPM373Key.PostEvapTemp)] = "tpe?";
                    result.SingleReadTypes[nameof(DPM373Key.PostEvapTemp)] = Physics.CategoryE.Temperature;
                    result.SingleReadUnits[nameof(DPM373Key.PostEvapTemp)] = Physics.UnitE.TemperatureInCelsius;
                }

                // One serial profile per call, returned as a one-element list like every other
                // GetIC in this file.
                return new List<InstrumentCommunication>() { result };
            }

            /// <summary>
            /// The key DRASATIX373HPHX, the confirm text "373HPHX" and the label are the only
            /// values that set this profile apart from Instrument373.
            /// </summary>
            public override KeyE Key { get; protected set; } = KeyE.DRASATIX373HPHX;
            public override string IdnConfirm { get; protected set; } = "373HPHX";
        }


        #endregion
    }



}
