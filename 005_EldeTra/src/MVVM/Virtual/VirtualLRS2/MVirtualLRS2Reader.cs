/*
 * Provides a virtual LRS2 instrument that gathers several readings from channels of other
 * instruments: two saturator temperatures, ambient absolute pressure, relative saturator pressure,
 * the frost point shown by the unit under test and a second PRT. Two pressure drop constants
 * default to zero. DoAdditionalWork copies the readings into this reader's own channels and picks
 * the higher valid saturator temperature. It makes the saturator pressure absolute by adding
 * ambient pressure and the saturator drop, and forms the head pressure from ambient pressure plus
 * the head drop. Two CVFPcalc instances read these corrected values to produce the reference frost
 * point and dew point.
 */
using System;
using System.Windows.Threading;
using EldeTra.DataView;
using EldeTra.MVVM.Basic;
using EldeTra.instruments;
using EldeTra.MVVM.Virtual.VirtualBase;
using DRASATIX.WPF.Tools.Physics;
using NLog;
using NLog.Config;
using NLog.Targets;
using Physics = DRASATIX.WPF.Tools.Physics.Physics;
using ServiceStack;






namespace EldeTra.MVVM.Virtual.VirtualLRS2

{
    internal class MVirtualLRS2Reader : MVirtualBaseReader
    {


        /// <summary>
        /// The output channels and the two CVFPcalc instances both use these properties, which
        /// keeps their keys identical.
        /// </summary>
        public static String KeyReferenceFrostPoint { get { return CommonChannelKey.ReferenceFrostpoint.ToString();  } }
        public static String KeyReferenceDewPoint { get { return CommonChannelKey.ReferenceDewpoint.ToString(); } }

        #region Erstellen/Konstruktor


        /// <summary>
        /// Erstellt das Objekt
        /// </summary>
        public new static MVirtualLRS2Reader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data,
                                                                 bool debugMode = false)
        {
            // A virtual device has nothing to configure, so Undefined is promoted to
            // Ready. Any other state makes CreateObject return null.
            var reader = new MVirtualLRS2Reader(iosp, data, debugMode);
            if (reader.State == StateE.Undefined)
                reader.State = StateE.Ready;

            return reader.State != StateE.Ready ? null : reader;
        }



        /// <summary>
        /// Source channels are registered with AddChannel and looked up again by GetChannel in
        /// DoAdditionalWork. Each source key also gets an own channel through Data.Channels.Add,
        /// where the observed values are written. The own channels for the constants and the
        /// corrected values have no source channel and are filled only by DoAdditionalWork.
        /// </summary>
        public MVirtualLRS2Reader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
            : base(iosp, data, debugMode)
        {

            // ---------------------------------------
            // Definition of integral channels
            // ---------------------------------------

            // Saturator Temperature 1
            AddChannel(Physics.CategoryE.Temperature, VirtualLRS2Key.SaturatorTemperature1.ToString());

            // Saturator Temperature 2
            AddChannel(Physics.CategoryE.Temperature, VirtualLRS2Key.SaturatorTemperature2.ToString());

            // Ambient Pressure
            AddChannel(Physics.CategoryE.Pressure, VirtualLRS2Key.AmbientPressureAbsolute .ToString());

            // Saturator Pressure
            AddChannel(Physics.CategoryE.Pressure, VirtualLRS2Key.SaturatorPressureRelative  .ToString());

            // Frostpoint UUT display
            AddChannel(Physics.CategoryE.Temperature, VirtualLRS2Key.UUTDisplayFP.ToString());

            // PRT 2
            AddChannel(Physics.CategoryE.Temperature, VirtualLRS2Key.UUTPRT2 .ToString());



            // ---------------------------------------
            // Definition of all channels
            // ---------------------------------------

            // Variable for temporary Keys
            String key;

            // ** Constants
            AddConstantChannel(VirtualLRS2Key.HeadPressureDrop.ToString(),  Physics.UnitMan.Instance.GetUnitString(Physics.UnitE.PressureInMilliBar),  0);
            // Both drop constants start at 0 with a millibar unit string, so until they are set
            // the corrections add nothing to the pressures.
            AddConstantChannel(VirtualLRS2Key.SaturatorPressureDrop.ToString(), Physics.UnitMan.Instance.GetUnitString(Physics.UnitE.PressureInMilliBar), 0);

            // ------------------- Inputs >
           
            // Saturator Temperature 1
            key = VirtualLRS2Key.SaturatorTemperature1 .ToString();
            this.Data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Temperature,
                                                               Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1.0,
                                                               MBasicInstrumentChannel.TypeE.MeasuredValue));

            // Saturator Temperature 2
            key = VirtualLRS2Key.SaturatorTemperature2.ToString();
            this.Data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Temperature,
                                                               Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1.0,
                                                               MBasicInstrumentChannel.TypeE.MeasuredValue));

            // Ambient Pressure
            key = VirtualLRS2Key.AmbientPressureAbsolute .ToString();
            this.Data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Pressure,
                                                               Physics.UnitE.PressureInMilliBar, Physics.UnitE.PressureInMilliBar, false, "", 1.0,
                                                               MBasicInstrumentChannel.TypeE.MeasuredValue));

            // Saturator Pressure
            key = VirtualLRS2Key.SaturatorPressureRelative.ToString();
            // This channel keeps the relative saturator pressure as read. Only
            // SaturatorPressureCorrected holds the absolute value.
            this.Data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Pressure,
                                                               Physics.UnitE.PressureInMilliBar, Physics.UnitE.PressureInMilliBar, false, "", 1.0,
                                                               MBasicInstrumentChannel.TypeE.MeasuredValue));

            // Frostpoint UUT display
            key = VirtualLRS2Key.UUTDisplayFP.ToString();
            this.Data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Temperature,
                                                               Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1.0,
                                                               MBasicInstrumentChannel.TypeE.MeasuredValue));

            // PRT 2
            key = VirtualLRS2Key.UUTPRT2.ToString();
            this.Data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Temperature,
                                                               Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1.0,
                                                               MBasicInstrumentChannel.TypeE.MeasuredValue));


            // ------------------- Outputs >


            key = VirtualLRS2Key.HeadPressureDrop.ToString();
            // These two channels mirror the constants. DoAdditionalWork writes the constant values
            // into them on each call, so the drops in use are stored with the other values.
            this.Data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Pressure,
                                                               Physics.UnitE.PressureInMilliBar, Physics.UnitE.PressureInMilliBar, false, "", 1.0,
                                                               MBasicInstrumentChannel.TypeE.MeasuredValue));

            key = VirtualLRS2Key.SaturatorPressureDrop.ToString();
            this.Data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Pressure,
                                                               Physics.UnitE.PressureInMilliBar, Physics.UnitE.PressureInMilliBar, false, "", 1.0,
                                                               MBasicInstrumentChannel.TypeE.MeasuredValue));

            // This channel and the next two corrected channels are the inputs of CVFPcalc:
            // temperature, saturator pressure and head pressure, read back in SI units.
            key = VirtualLRS2Key.SaturatorTemperatureCorrected.ToString();
            this.Data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Temperature,
               Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1.0,
               MBasicInstrumentChannel.TypeE.MeasuredValue));

            // Saturator Pressure corrected
            key = VirtualLRS2Key.SaturatorPressureCorrected.ToString();
            this.Data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Pressure,
               Physics.UnitE.PressureInMilliBar, Physics.UnitE.PressureInMilliBar, false, "", 1.0,
               MBasicInstrumentChannel.TypeE.MeasuredValue));


            // Absolutdruck im Kopf korrigiert
            key = VirtualLRS2Key.HeadPressureUUTCorrected.ToString();
            // CVFPcalc passes this head pressure of the unit under test as the ambient pressure
            // argument of the humidity calculation.
            this.Data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Pressure,
               Physics.UnitE.PressureInMilliBar, Physics.UnitE.PressureInMilliBar, false, "", 1.0,
               MBasicInstrumentChannel.TypeE.MeasuredValue));


            // The frost point and dew point outputs are plain temperature channels in °C. Their
            // values come from the calculated values added below.
            key = KeyReferenceFrostPoint;
            this.Data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Temperature,
                                                               Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1.0,
                                                               MBasicInstrumentChannel.TypeE.MeasuredValue));

            key = KeyReferenceDewPoint ;
            this.Data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Temperature,
                                                               Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1.0,
                                                               MBasicInstrumentChannel.TypeE.MeasuredValue));


            // Calculated Channels
            this.Data.AddCalculatedValue(new CVFPcalc(this, KeyReferenceFrostPoint,true));
            // The dew point instance passes false, so CVFPcalc uses its dew point branch. The
            // frost point instance above passes true and recomputes over water when its result is
            // positive.
            this.Data.AddCalculatedValue(new CVFPcalc(this, KeyReferenceDewPoint,false));
        }



        #endregion
        #region Methoden

        /// <summary>
        /// Reads all source channels, derives the corrected values and writes everything into this
        /// reader's own channels. The value -999 marks anything that could not be read or derived,
        /// and each derived value checks its inputs against that marker before using them.
        /// </summary>
        protected override void DoAdditionalWork()
        {
            const double InvalidValue = -999;

            MBasicInstrumentChannel channel;
            double temperature1 = InvalidValue;
            double temperature2 = InvalidValue;
            double ambPressure = InvalidValue;
            double satPressure = InvalidValue;

            double frostPoint = InvalidValue;
            double prt2 = InvalidValue;

            // Read observed values   
            channel = GetChannel(VirtualLRS2Key.SaturatorTemperature1.ToString());
            // A missing source channel leaves -999. Otherwise the value comes from the owning
            // reader's data in SI units.
            temperature1 = (channel != null) ? channel.Owner.Reader.Data.GetValueInUnitSI(channel.Key) : InvalidValue;
            channel = GetChannel(VirtualLRS2Key.SaturatorTemperature2.ToString());
            temperature2 = (channel != null) ? channel.Owner.Reader.Data.GetValueInUnitSI(channel.Key) : InvalidValue;
            channel = GetChannel(VirtualLRS2Key.AmbientPressureAbsolute .ToString());
            ambPressure = (channel != null) ? channel.Owner.Reader.Data.GetValueInUnitSI(channel.Key) : InvalidValue;
            channel = GetChannel(VirtualLRS2Key.SaturatorPressureRelative  .ToString());
            satPressure = (channel != null) ? channel.Owner.Reader.Data.GetValueInUnitSI(channel.Key) : InvalidValue;
            channel = GetChannel(VirtualLRS2Key.UUTDisplayFP.ToString());
            // The displayed frost point and PRT 2 are only copied through and enter none of the
            // corrections below.
            frostPoint = (channel != null) ? channel.Owner.Reader.Data.GetValueInUnitSI(channel.Key) : InvalidValue;
            channel = GetChannel(VirtualLRS2Key.UUTPRT2 .ToString());
            prt2 = (channel != null) ? channel.Owner.Reader.Data.GetValueInUnitSI(channel.Key) : InvalidValue;

            // Read Constants
            double d_head = (double)GetConstant(VirtualLRS2Key.HeadPressureDrop.ToString()).Value;
            // Casting the nullable constant value to double throws InvalidOperationException if
            // the constant has no value, and this method has no catch around it.
            double d_sat = (double)GetConstant(VirtualLRS2Key.SaturatorPressureDrop.ToString()).Value;

            // Correct Saturator Temperature
            // Solange wir nur einen Saturator haben wird die größte der Temperaturen übernommen
            double satTempCorrected = InvalidValue;
            // In effect the result is the higher of the readings above -999, or -999 if neither is
            // valid. Example: readings of 20.4 and 20.6 give 20.6, and 20.4 with a missing second
            // sensor gives 20.4.
            if (temperature1 > InvalidValue && temperature1 > InvalidValue)
            {
                satTempCorrected = temperature1 > temperature2 ? temperature1 : temperature2; 
            }
            else if (temperature1 > InvalidValue) satTempCorrected = temperature1; 
            else if (temperature2 > InvalidValue) satTempCorrected = temperature2;

            // Correct Saturator Pressure
            double satPresCorrected = InvalidValue;
            // The relative saturator pressure becomes absolute by adding the ambient pressure and
            // the saturator drop. Example: 100000 Pa ambient, 25000 Pa relative and a drop of 0
            // give 125000 Pa. A missing ambient or saturator reading gives -999.
            if ((ambPressure > InvalidValue) && (satPressure > InvalidValue))
                satPresCorrected = ambPressure + satPressure + d_sat;


            // HeadPressure + Barometer
            double headPresCorrected = InvalidValue;
            // d_head is compared with -999 like a reading, so a constant of -999 or below also
            // yields -999 here. Example: 100000 Pa ambient and a drop of 0 give 100000 Pa.
            if ((ambPressure > InvalidValue) && (d_head > InvalidValue))
                headPresCorrected = ambPressure + d_head;


            // Write observed values
            this.Data.SetValueInUnitSI(VirtualLRS2Key.SaturatorTemperature1.ToString(), temperature1);
            this.Data.SetValueInUnitSI(VirtualLRS2Key.SaturatorTemperature2.ToString(), temperature2);
            this.Data.SetValueInUnitSI(VirtualLRS2Key.AmbientPressureAbsolute .ToString(), ambPressure);
            this.Data.SetValueInUnitSI(VirtualLRS2Key.SaturatorPressureRelative.ToString(), satPressure);
            this.Data.SetValueInUnitSI(VirtualLRS2Key.UUTDisplayFP.ToString(), frostPoint);
            this.Data.SetValueInUnitSI(VirtualLRS2Key.UUTPRT2.ToString(), prt2);

            // Write Constants
            this.Data.SetValueInUnitSI(VirtualLRS2Key.HeadPressureDrop.ToString(), d_head);
            this.Data.SetValueInUnitSI(VirtualLRS2Key.SaturatorPressureDrop.ToString(), d_sat);

            // Writer corrected values
            this.Data.SetValueInUnitSI(VirtualLRS2Key.SaturatorTemperatureCorrected.ToString(), satTempCorrected);
            this.Data.SetValueInUnitSI(VirtualLRS2Key.SaturatorPressureCorrected.ToString(), satPresCorrected);
            this.Data.SetValueInUnitSI(VirtualLRS2Key.HeadPressureUUTCorrected.ToString(), headPresCorrected);

        }
        #endregion
    }
}
