/*
 * Provides a virtual LRS instrument that takes saturator temperature, ambient pressure and
 * absolute saturator pressure from channels of other instruments, adds a pressure correction
 * constant, and publishes a reference frost point. The constructor registers the source channels
 * and the correction constant, then defines this reader's own channels under matching keys plus
 * the output channel with its CVrefFP calculation. DoAdditionalWork copies the source readings
 * into those own channels and stores the corrected pressure, which CVrefFP reads together with
 * temperature and ambient pressure.
 */
using System;
using System.Windows.Threading;
using EldeTra.DataView;
using EldeTra.MVVM.Basic;
using EldeTra.instruments;
using DRASATIX.WPF.Tools.Physics;
using NLog;
using NLog.Config;
using NLog.Targets;
using ServiceStack;
using EldeTra.lib;
using EldeTra.MVVM.Virtual.VirtualBase;
using Physics = DRASATIX.WPF.Tools.Physics.Physics;

namespace EldeTra.MVVM.Virtual.VirtualLRS
{
    internal class MVirtualLRSReader : MVirtualBaseReader
    {
        /// <summary>
        /// Erstellt das Objekt
        /// </summary>
        public new static MVirtualLRSReader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data,
                                                                    bool debugMode = false)
        {
            var reader = new MVirtualLRSReader(iosp, data, debugMode);
            // A virtual device has nothing to configure, so Undefined is promoted to
            // Ready. Any other state makes CreateObject return null.
            if (reader.State == StateE.Undefined)
                reader.State = StateE.Ready;

            return reader.State != StateE.Ready ? null : reader;
        }

        /// <summary>
        /// Two sets of keys are defined here. AddChannel registers the source channels that
        /// GetChannel looks up in DoAdditionalWork, and Data.Channels.Add creates the reader's own
        /// channels that receive the copied values. The source key "Saturator Pressure abs."
        /// differs from the own key "Saturator Pressure", so a rename must be kept in step with
        /// DoAdditionalWork.
        /// </summary>
        public MVirtualLRSReader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
            : base(iosp, data, debugMode)
        {
            
            // ---------------------------------------
            // Definition of integral channels
            // ---------------------------------------

            // Saturator Temperature
            AddChannel(Physics.CategoryE.Temperature, "Saturator Temperature");

            // Ambient Pressure
            AddChannel(Physics.CategoryE.Pressure, "Ambient Pressure");

            // Saturator Pressure
            AddChannel(Physics.CategoryE.Pressure, "Saturator Pressure abs.");

            // Saturator Pressure Correction
            AddConstantChannel("Sat Pressure Correction", Physics.UnitMan.Instance.GetUnitString(Physics.UnitE.PressureInMilliBar), 0);


            // ---------------------------------------
            // Definition of all channels
            // ---------------------------------------
            String key;

            // ------------------- Inputs >

            // Saturator Temperature
            key = "Saturator Temperature";
            this.Data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Temperature,
                                                               Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1.0,
                                                               MBasicInstrumentChannel.TypeE.MeasuredValue));

            // Ambient Pressure
            key = "Ambient Pressure";
            this.Data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Pressure,
                                                               Physics.UnitE.PressureInMilliBar, Physics.UnitE.PressureInMilliBar, false, "", 1.0,
                                                               MBasicInstrumentChannel.TypeE.MeasuredValue));

            // Saturator Pressure
            key = "Saturator Pressure";
            this.Data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Pressure,
                                                               Physics.UnitE.PressureInMilliBar, Physics.UnitE.PressureInMilliBar, false, "", 1.0,
                                                               MBasicInstrumentChannel.TypeE.MeasuredValue));

            // Saturator Pressure corrected
            key = "Saturator Pressure Corrected";
            // This channel has no source channel. DoAdditionalWork fills it from the measured
            // pressure plus the correction, and CVrefFP reads it by this exact key.
            this.Data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Pressure,
                                                               Physics.UnitE.PressureInMilliBar, Physics.UnitE.PressureInMilliBar, false, "", 1.0,
                                                               MBasicInstrumentChannel.TypeE.MeasuredValue));

            // ------------------- Outputs >
            key = CommonChannelKey.ReferenceFrostpoint.ToString();
            // The key variable still holds the frost point key when CVrefFP is added just below,
            // so the calculated value is bound to this output channel.
            this.Data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Temperature,
                                                               Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1.0,
                                                               MBasicInstrumentChannel.TypeE.MeasuredValue));

            // Calculated Channels
            this.Data.AddCalculatedValue(new CVrefFP(this, key));
        }

        /// <summary>
        /// Each source reading falls back to -999 when its channel is not found. The corrected
        /// saturator pressure is computed only when both the measured pressure and the converted
        /// correction are above -999.
        /// </summary>
        protected override void DoAdditionalWork()
        {
            const double InvalidValue = -999;

            MBasicInstrumentChannel channel;
            double temperature = InvalidValue;
            double ambPressure = InvalidValue;
            double satPressure = InvalidValue;
            double presCorrection;

            // Read observed values   
            channel = GetChannel("Saturator Temperature");
            // The value is taken, in SI units, from the data of the reader that owns the source
            // channel, under that channel's key.
            temperature = (channel != null) ? channel.Owner.Reader.Data.GetValueInUnitSI(channel.Key) : InvalidValue;
            channel = GetChannel("Ambient Pressure");
            ambPressure = (channel != null) ? channel.Owner.Reader.Data.GetValueInUnitSI(channel.Key) : InvalidValue;
            channel = GetChannel("Saturator Pressure abs.");
            satPressure = (channel != null) ? channel.Owner.Reader.Data.GetValueInUnitSI(channel.Key) : InvalidValue;

            // Read Constants; the correction is entered in mbar, the pressures are in SI (Pa).
            presCorrection = Physics.UnitMan.Instance.ToSI((double)GetConstant("Sat Pressure Correction").Value, Physics.UnitE.PressureInMilliBar);

            // Correct Saturator Pressure
            var satPressureCorrected = (satPressure > InvalidValue) && (presCorrection > InvalidValue) ?
                                        satPressure + presCorrection : InvalidValue;

            // Write corrected values
            this.Data.SetValueInUnitSI("Saturator Temperature", temperature);
            this.Data.SetValueInUnitSI("Ambient Pressure", ambPressure);
            this.Data.SetValueInUnitSI("Saturator Pressure", satPressure);
            // Example: an absolute saturator pressure of 101325 Pa with a correction of 5 mbar,
            // converted to 500 Pa, gives 101825 Pa. If the source channel is missing, -999 is
            // stored instead.
            this.Data.SetValueInUnitSI("Saturator Pressure Corrected", satPressureCorrected);

        }
        
    }
}
