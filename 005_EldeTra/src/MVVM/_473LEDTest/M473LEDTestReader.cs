/*
 * Drives an instrument over a serial port: it registers nine channels, fills them from a single
 * "all?" query and writes setpoints and switch commands. DoAdditionalWork, an override of the base
 * reader, stores each reply field in the shared channel data under its key. The three setpoint
 * properties cache the last value written and fall back to the measured channel value until then.
 * Profiler steps arrive through Profiler_NotificationReceived, which goes through those same
 * setters, so each step sends its commands to the device.
 */
using System;
using System.Globalization;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Communication;
using static DRASATIX.WPF.Tools.Physics.Physics;
using EldeTra.instruments;
using EldeTra.MVVM.Basic;

namespace EldeTra.MVVM._473LEDTest
{
    public class M473LEDTestReader : MBasicInstrumentReaderWithProfiler
    {
        /// <summary>
        /// Double.MinValue marks a setpoint not yet written, which makes the getter load it from
        /// the channel data. The LED current is held in SI units, the heater setpoints in user
        /// units.
        /// </summary>
        private double _userSetptLEDcurrent;
        private double _userSetptLEDHeater;
        private double _userSetptPDHeater;

        /// <summary>
        /// Private, so instances come only from CreateObject, which checks the resulting state.
        /// </summary>
        private M473LEDTestReader(DataView.ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode) : base(iosp, data, debugMode, false, false, false)
        {
            _userSetptLEDcurrent = Double.MinValue;
            _userSetptLEDHeater = Double.MinValue;
            _userSetptPDHeater = Double.MinValue;

            // Each channel is keyed by its enum name as a string, and DoAdditionalWork and the
            // getters look values up by the same strings, so a key must match in every place.
            data.Channels.Add(new MBasicInstrumentChannel(Instrument473LEDTestKey.ILED.ToString(), new OwnerInfo(this), CategoryE.Current, UnitE.CurrentInMilliAmperes, UnitE.CurrentInMilliAmperes, false));
            data.Channels.Add(new MBasicInstrumentChannel(Instrument473LEDTestKey.VPD.ToString(), new OwnerInfo(this), CategoryE.Voltage, UnitE.VoltageInMilliVolts, UnitE.VoltageInMilliVolts, false));
            data.Channels.Add(new MBasicInstrumentChannel(Instrument473LEDTestKey.LEDHTRPIDON.ToString(), new OwnerInfo(this), CategoryE.Dimensionless, UnitE.DimensionlessWithNoFactor, UnitE.DimensionlessWithNoFactor, false));
            data.Channels.Add(new MBasicInstrumentChannel(Instrument473LEDTestKey.LEDHTRPIDSETPT.ToString(), new OwnerInfo(this), CategoryE.Temperature, UnitE.TemperatureInCelsius, UnitE.TemperatureInCelsius, false));
            data.Channels.Add(new MBasicInstrumentChannel(Instrument473LEDTestKey.TLED.ToString(), new OwnerInfo(this), CategoryE.Temperature, UnitE.TemperatureInCelsius, UnitE.TemperatureInCelsius, false));
            data.Channels.Add(new MBasicInstrumentChannel(Instrument473LEDTestKey.PDHTRPIDON.ToString(), new OwnerInfo(this), CategoryE.Dimensionless, UnitE.DimensionlessWithNoFactor, UnitE.DimensionlessWithNoFactor, false));
            data.Channels.Add(new MBasicInstrumentChannel(Instrument473LEDTestKey.PDHTRPIDSETPT.ToString(), new OwnerInfo(this), CategoryE.Temperature, UnitE.TemperatureInCelsius, UnitE.TemperatureInCelsius, false));
            data.Channels.Add(new MBasicInstrumentChannel(Instrument473LEDTestKey.TPD.ToString(), new OwnerInfo(this), CategoryE.Temperature, UnitE.TemperatureInCelsius, UnitE.TemperatureInCelsius, false));
            data.Channels.Add(new MBasicInstrumentChannel(Instrument473LEDTestKey.Adjustlight.ToString(), new OwnerInfo(this), CategoryE.Dimensionless, UnitE.DimensionlessWithNoFactor, UnitE.DimensionlessWithNoFactor, false));

            // The views exist only where the program's main window is.
            if (Core.Controller.Instance.HasMainWindow)
            {
                AddViews();
            }
        }

        private void AddViews()
        {
            AddMiniTerm();
            UC.AddContent(Basic.InstrumentView.ContentSection.Section3, new V473LEDTest(new VM473LEDTest(this)));
        }

        /// <summary>
        /// Returns null unless the reader ends up Ready; a state still Undefined after construction
        /// is promoted to Ready, so only some other state yields null.
        /// </summary>
        public static M473LEDTestReader CreateObject(DataView.ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
        {
            M473LEDTestReader obj = new M473LEDTestReader(iosp, data, debugMode);
            if (obj.State == MBasicInstrumentReader.StateE.Undefined)
                obj.State = MBasicInstrumentReader.StateE.Ready;
            if (obj.State != MBasicInstrumentReader.StateE.Ready)
                return null;

            return obj;
        }

        protected override void DoAdditionalWork()
        {
            // The reply is expected as nine invariant-culture numbers in the order ILED, VPD,
            // TLED, LEDHTRPIDON, LEDHTRPIDSETPT, TPD, PDHTRPIDON, PDHTRPIDSETPT, Adjustlight. This
            // order differs from the order the channels were added, so indexes must follow the
            // reply.
            string readString = SerialPort.WriteAndRead("all?", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 3, 1000, LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty);
            string[] strings = readString.Split(',');
            _data.SetValueInUnitMachine(Instrument473LEDTestKey.ILED.ToString(), Convert.ToDouble(strings[0], CultureInfo.InvariantCulture));
            _data.SetValueInUnitMachine(Instrument473LEDTestKey.VPD.ToString(), Convert.ToDouble(strings[1], CultureInfo.InvariantCulture));
            _data.SetValueInUnitMachine(Instrument473LEDTestKey.TLED.ToString(), Convert.ToDouble(strings[2], CultureInfo.InvariantCulture));
            _data.SetValueInUnitMachine(Instrument473LEDTestKey.LEDHTRPIDON.ToString(), Convert.ToDouble(strings[3], CultureInfo.InvariantCulture));
            _data.SetValueInUnitMachine(Instrument473LEDTestKey.LEDHTRPIDSETPT.ToString(), Convert.ToDouble(strings[4], CultureInfo.InvariantCulture));
            _data.SetValueInUnitMachine(Instrument473LEDTestKey.TPD.ToString(), Convert.ToDouble(strings[5], CultureInfo.InvariantCulture));
            _data.SetValueInUnitMachine(Instrument473LEDTestKey.PDHTRPIDON.ToString(), Convert.ToDouble(strings[6], CultureInfo.InvariantCulture));
            _data.SetValueInUnitMachine(Instrument473LEDTestKey.PDHTRPIDSETPT.ToString(), Convert.ToDouble(strings[7], CultureInfo.InvariantCulture));
            _data.SetValueInUnitMachine(Instrument473LEDTestKey.Adjustlight.ToString(), Convert.ToDouble(strings[8], CultureInfo.InvariantCulture));
        }

        public double LEDcurrentSetPtUser
        {
            get
            {
                // Until a value is written, the measured ILED value in SI is taken once and kept,
                // so later reads return it even if the measurement changes.
                if (_userSetptLEDcurrent.CompareTo(Double.MinValue) == 0)
                    _userSetptLEDcurrent = _data.GetValueInUnitSI(Instrument473LEDTestKey.ILED.ToString());

                return UnitMan.Instance.FromSI(_userSetptLEDcurrent, UnitE.CurrentInMilliAmperes);
            }
            set
            {
                // Stored in SI form and converted back to milliamperes for the ILED command,
                // matching the milliampere unit of the ILED channel.
                _userSetptLEDcurrent = UnitMan.Instance.ToSI(value, UnitE.CurrentInMilliAmperes);
                WriteToSerialPort("ILED=" + UnitMan.Instance.FromSI(_userSetptLEDcurrent, UnitE.CurrentInMilliAmperes).ToString());
            }
        }

        public double LEDHeaterSetPtUser
        {
            get
            {
                // Same lazy load as the LED current, but read and held in the user unit with no SI
                // conversion.
                if (_userSetptLEDHeater.CompareTo(Double.MinValue) == 0)
                    _userSetptLEDHeater = _data.GetValueInUnitUser(Instrument473LEDTestKey.LEDHTRPIDSETPT.ToString());
                return _userSetptLEDHeater;
            }
            set
            {
                _userSetptLEDHeater = value;
                // The invariant culture is used, so a dot is always sent as the
                // decimal separator.
                WriteToSerialPort("LEDHTRpid.setpt=" + this._userSetptLEDHeater.ToString(CultureInfo.InvariantCulture));
            }
        }

        public double PDHeaterSetPtUser
        {
            get
            {
                if (_userSetptPDHeater.CompareTo(Double.MinValue) == 0)
                    _userSetptPDHeater = _data.GetValueInUnitUser(Instrument473LEDTestKey.PDHTRPIDSETPT.ToString());
                return _userSetptPDHeater;
            }
            set
            {
                // Stored and sent in user units, formatted with the invariant culture like the LED
                // heater setpoint.
                _userSetptPDHeater = value;
                WriteToSerialPort("PDHTRpid.setpt=" + this._userSetptPDHeater.ToString(CultureInfo.InvariantCulture));
            }
        }

        protected override void Profiler_RegisterProperties()
        {
            // Each property defaults to the text 0.0. Heater1 carries the LED heater and Heater2
            // the PD heater temperature, which is how Profiler_NotificationReceived reads them
            // back.
            TemplateRecord.AddProperty(new lib.PropertyWithLanguage<Profiler.PropertyKeysE>(Profiler.PropertyKeysE.LEDcurrent, settings.ConfigLanguage.GetGeneratorControlText("LedCurrent"), "0.0", "AddParameter3"));
            TemplateRecord.AddProperty(new lib.PropertyWithLanguage<Profiler.PropertyKeysE>(Profiler.PropertyKeysE.Heater1, settings.ConfigLanguage.GetGeneratorControlText("LED Heater Temp"), "0.0", "AddParameter4"));
            TemplateRecord.AddProperty(new lib.PropertyWithLanguage<Profiler.PropertyKeysE>(Profiler.PropertyKeysE.Heater2, settings.ConfigLanguage.GetGeneratorControlText("PD Heater Temp"), "0.0", "AddParameter5"));
            TemplateRecord.AddProperty(new lib.PropertyWithLanguage<Profiler.PropertyKeysE>(Profiler.PropertyKeysE.Switch1, settings.ConfigLanguage.GetGeneratorControlText("Adjustlight"), "0.0", "AddParameter6"));
        }

        public override bool Profiler_NotificationReceived(lib.PropertyCollection.Record<lib.PropertyWithLanguage<Profiler.PropertyKeysE>> setPoint, int index, Profiler.Step step)
        {
            lib.PropertyCollection.Record<lib.PropertyWithLanguage<Profiler.PropertyKeysE>> x = setPoint;

            // Each value goes through its setter, so the cached setpoint and the serial command
            // stay in step; commands go out as current, then LED heater, then PD heater.
            LEDcurrentSetPtUser = x.GetDouble<Profiler.PropertyKeysE>(Profiler.PropertyKeysE.LEDcurrent);
            LEDHeaterSetPtUser = x.GetDouble<Profiler.PropertyKeysE>(Profiler.PropertyKeysE.Heater1);
            PDHeaterSetPtUser = x.GetDouble<Profiler.PropertyKeysE>(Profiler.PropertyKeysE.Heater2);
            // Only an exact 1 starts adjust light. Any other value, 0 included, sends nothing, so
            // a profiler step never sends adjustlight=0. The method returns true in every case.
            if (x.GetDouble<Profiler.PropertyKeysE>(Profiler.PropertyKeysE.Switch1) == 1)
            {
                AdjustLight();
            }
            return true;
        }

        /// <summary>
        /// Sends ledhtr=1 or ledhtr=0; the on state is not cached here, and the LEDHTRPIDON channel
        /// reports it when polled.
        /// </summary>
        internal void SwitchLEDHeaterState(bool value)
        {
            if (value)
                WriteToSerialPort("ledhtr=1");
            else
                WriteToSerialPort("ledhtr=0");
        }

        internal void SwitchPDHeaterState(bool value)
        {
            if (value)
                WriteToSerialPort("pdhtr=1");
            else
                WriteToSerialPort("pdhtr=0");
        }

        internal void AdjustLight()
        {
            WriteToSerialPort("adjustlight=1");
        }

        /// <summary>
        /// True reuses the parameterless overload; false sends adjustlight=0, which only this
        /// overload does.
        /// </summary>
        internal void AdjustLight(bool value)
        {
            if (value)
            {
                AdjustLight();
            }
            else
            {
                WriteToSerialPort("adjustlight=0");
            }
        }

    }
}
