/*
 * Drives a serial-connected instrument that has saturation-temperature, flow and dew-point set
 * points, and a run state. Each set point is cached in a field. The marker double.MinValue makes
 * the getter load the value once from the instrument data. After each data update,
 * DoAdditionalWork compares the cached values with the values the device reports and resends any
 * that differ. ExecuteCommand builds the "key=value" command and writes it. The nested SetPoint
 * adapter and the profiler hooks change the cached values and then call ExecuteCommand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DRASATIX.WPF.Tools.Communication;
using EldeTra.DataView;
using EldeTra.lib;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Scripting;
using EldeTra.MVVM.Profiler;
using EldeTra.MVVM.T12;
using NLog;



namespace EldeTra.MVVM.G1
{
    public class MG1Reader : MBasicInstrumentReaderWithProfiler
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A field holding double.MinValue means "not read yet". The matching getter then fills it
        /// from the instrument data and keeps that value until it is set again.
        /// </summary>
        private double _satTemperatureSetPtUser;
        private double _flowSetPtUserUser;
        private double _dewPointSetPtUser;
        private double _deviceState;

        private InstrumentView uc;

        /// <summary>
        /// Adds two adapters under the keys "SatTemperature" and "Flow". Dew point has no adapter
        /// here; only the profiler and DoAdditionalWork reach it.
        /// </summary>
        public override void RegisterSetPoints(Dictionary<string, ISetPt> setPoints)
        {
            SetPoints.Add("SatTemperature", new SetPoint("SatTemperature", this));
            SetPoints.Add("Flow", new SetPoint("Flow", this));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Wraps the property name in event args and raises PropertyChanged through the overridable
        /// OnPropertyChanged.
        /// </summary>
        protected virtual void RaisePropertyChanged(String propertyName)
        {
            PropertyChangedEventArgs args = new PropertyChangedEventArgs(propertyName);
            OnPropertyChanged(args);
        }

        public double SatTemperatureSetPtUser
        {
            get
            {
                // The CompareTo check is an exact match against the "not read yet" marker. After
                // the first load, the getter returns the cached value and does not re-read the
                // device.
                if (_satTemperatureSetPtUser.CompareTo(double.MinValue) == 0)
                {
                    _satTemperatureSetPtUser = _data.GetValueInUnitSI("SatTemperature [tsset]");
                }

                return _satTemperatureSetPtUser;
            }
            set
            {
                _satTemperatureSetPtUser = value;
            }
        }

        public double FlowSetPtUser
        {
            get
            {
                if (_flowSetPtUserUser.CompareTo(double.MinValue) == 0)
                {
                    _flowSetPtUserUser = _data.GetValueInUnitSI("Flow [flowset]");
                }

                return _flowSetPtUserUser;
            }
            set
            {
                _flowSetPtUserUser = value;
            }
        }

        public double DewPointSetPtUser
        {
            get
            {
                if (_dewPointSetPtUser.CompareTo(double.MinValue) == 0)
                {
                    _dewPointSetPtUser = _data.GetValueInUnitSI("DewPoint [dpset]");
                }

                return _dewPointSetPtUser;
            }
            set
            {
                _dewPointSetPtUser = value;
            }
        }

        /// <summary>
        /// This uses the same lazy load as the set points, reading the "State" value. StartStop
        /// sends this value.
        /// </summary>
        public double DeviceState
        {
            get
            {
                if (_deviceState.CompareTo(double.MinValue) == 0)
                {
                    _deviceState = _data.GetValueInUnitSI("State");
                }

                return _deviceState;
            }
            set
            {
                _deviceState = value;
            }
        }

        public InstrumentView UC
        {
            get { return uc; }
        }

        private double[] CntA = new double[16];
        private double[] CntB = new double[16];

        public MT12ChannelConfiguration ChannelConfiguration = new MT12ChannelConfiguration();

        /// <summary>
        /// Resets all four cached values to the marker, so the first read of each comes from the
        /// instrument data.
        /// </summary>
        protected MG1Reader() : base(false)
        {
            DeviceState = double.MinValue;
            SatTemperatureSetPtUser = double.MinValue;
            FlowSetPtUser = double.MinValue;
            DewPointSetPtUser = double.MinValue;
        }

        /// <summary>
        /// A base constructor that leaves State Undefined counts as success and is moved to Ready.
        /// Any other state that is not Ready makes the factory return null instead of the instance.
        /// </summary>
        public static MG1Reader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
        {
            MG1Reader inst = new MG1Reader(iosp, data, debugMode);

            if (inst.State == StateE.Undefined)
                inst.State = StateE.Ready;

            return inst.State == StateE.Ready ? inst : null;
        }

        private MG1Reader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
            : base(iosp, data, debugMode, false, false, false)
        {
            // The view model, the view and the control panel in Section3 are wired here, before
            // the mini terminal is added.
            VMG1Instrument VMG1Instrument = new VMG1Instrument(this);

            uc = new InstrumentView(this);

            VMG1AddContentControlPanel AddContentControlPanel = new VMG1AddContentControlPanel(VMG1Instrument);

            uc.AddContent(InstrumentView.ContentSection.Section3, new VG1AddContentControlPanel(AddContentControlPanel));

            AddMiniTerm();

            // The markers are set last, so each set point starts as "not read yet" once
            // construction is complete.
            DeviceState = double.MinValue;
            SatTemperatureSetPtUser = double.MinValue;
            FlowSetPtUser = double.MinValue;
            DewPointSetPtUser = double.MinValue;
        }

        public void AddKeys()
        {
            _data.History.Clear();
            DV.HistoryCleared();
        }

        /// <summary>
        /// Clears SingleRead, the history and the channels. The DV view is told that the history
        /// was emptied, so it stays in step with the cleared data.
        /// </summary>
        private void ClearDataKeys()
        {
            SingleRead.Clear();
            _data.History.Clear();
            DV.HistoryCleared();
            _data.Channels.Clear();
        }

        /// <summary>
        /// OnDataUpdateComplete runs before the set-point checks.
        /// </summary>
        protected override void DoAdditionalWork()
        {
            OnDataUpdateComplete();

            DeviceState.CompareTo(_data.GetValueInUnitSI("State"));

            // On the first pass, the getter loads the same key it is compared with, so nothing is
            // sent. The comparison is exact. For example, a user flow of 2.5 against a reported
            // 2.0 sends "flowset=2.5", and the command repeats on each pass until the reported
            // value equals 2.5.
            if (SatTemperatureSetPtUser.CompareTo(_data.GetValueInUnitSI("SatTemperature [tsset]")) != 0)
            {
                ExecuteCommand(G1Commands.SetSatTemperature);
            }

            if (FlowSetPtUser.CompareTo(_data.GetValueInUnitSI("Flow [flowset]")) != 0)
            {
                ExecuteCommand(G1Commands.SetFlow);
            }

            if (DewPointSetPtUser.CompareTo(_data.GetValueInUnitSI("DewPoint [dpset]")) != 0)
            {
                ExecuteCommand(G1Commands.SetDewPoint);
            }
        }

        /// <summary>
        /// The query is "C", then one hex digit for the wired channel, then "A". For example,
        /// channel 3 maps to internal 6 and gives "C6A". A failed read gives 0.
        /// </summary>
        private double ReadA(int channel)
        {
            try
            {
               return GetCount("C" + IntToHex(channel) + "A");
            }
            catch (Exception e)
            {
            }

            return 0.0;
        }

        private double ReadB(int channel)
        {
            try
            {
                // The B count is returned as 4194304 minus the reply. For example, a reply of
                // 4194000 gives 304.
                return 4194304.0 - GetCount("C" + IntToHex(channel) + "B");
            }
            catch (Exception e)
            {
            }

            return 0.0;
        }

        /// <summary>
        /// Sends the query with the configured send and receive terminators and converts the reply
        /// to a double. On any exception, it writes the query to the console and returns 0, so a
        /// failed read looks the same as a zero count.
        /// </summary>
        private double GetCount(string s)
        {
            try
            {
                return System.Convert.ToDouble(SerialPort.WriteAndRead(s, ConcreteComm.Communication.TerminatorSend,
                    ConcreteComm.Communication.TerminatorReceive));
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetCount Exception: " + s);
                return 0.0;
            }
        }

        /// <summary>
        /// Maps the external channel number to its internal one, then to a single lowercase hex
        /// digit. ExternalToInternalWiring only returns 0 to 15, so every result here is one
        /// character.
        /// </summary>
        private string IntToHex(int number)
        {
            number = ExternalToInternalWiring(number);

            if (number < 10 && number > -1)
            {
                return number.ToString();
            }

            if (number == 10)
            {
                return "a";
            }

            if (number == 11)
            {
                return "b";
            }

            if (number == 12)
            {
                return "c";
            }

            if (number == 13)
            {
                return "d";
            }

            if (number == 14)
            {
                return "e";
            }

            if (number == 15)
            {
                return "f";
            }

            return "";
        }

        /// <summary>
        /// Uses a fixed one-to-one table for inputs 0 to 15. Any other input maps to 0, the same
        /// result as external 4. For example, external 7 becomes internal 15, which gives "f".
        /// </summary>
        private int ExternalToInternalWiring(int number)
        {
            switch (number)
            {
                case 7: return 15;
                case 6: return 13;
                case 2: return 4;
                case 3: return 6;
                case 4: return 0;
                case 5: return 2;
                case 1: return 14;
                case 0: return 12;
                case 8: return 5;
                case 9: return 7;
                case 10: return 1;
                case 11: return 3;
                case 12: return 8;
                case 13: return 9;
                case 14: return 10;
                case 15: return 11;
                default:
                    return 0;
            }
        }

        public enum G1Commands
        {
            SetSatTemperature,
            SetFlow,
            SetDewPoint,
            StartStop,
            Start,
            Stop
        }

        /// <summary>
        /// Each set command reads the cached set point through its getter. If the value is still
        /// the marker, the getter first loads it from the instrument data.
        /// </summary>
        public void ExecuteCommand(G1Commands command)
        {
            var s = string.Empty;

            switch (command)
            {
                case G1Commands.SetSatTemperature:
                    // The invariant culture keeps the decimal point in the command whatever the
                    // machine's settings are.
                    s = "tsset=" + SatTemperatureSetPtUser.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case G1Commands.SetFlow:
                    s = "flowset=" + FlowSetPtUser.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case G1Commands.SetDewPoint:
                    s = "dpset=" + DewPointSetPtUser.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case G1Commands.Start:
                    s = "run=" + 1;
                    break;
                case G1Commands.Stop:
                    s = "run=" + 0;
                    break;
                case G1Commands.StartStop:
                    // A negative state sends nothing. Otherwise the state is appended with the
                    // current culture's formatting, so 1 gives "run=1".
                    if (DeviceState >= 0)
                    {
                        s = "run=" + DeviceState;
                    }
                    break;
                default:
                    break;
            }

            // If no command string was built, nothing is written. ForceRead is set only after a
            // write.
            if (!string.IsNullOrEmpty(s))
            {
                WriteToSerialPort(s);
                ForceRead = true;
            }
        }

        /// <summary>
        /// Gives outside callers access to one set point by key. Only "SatTemperature" and "Flow"
        /// are handled.
        /// </summary>
        public class SetPoint : AbstractSetPoint
        {
            private MG1Reader _reader;

            public SetPoint(string key, MG1Reader reader) : base(key)
            {
                _reader = reader;
            }

            public override double Get()
            {
                // Any other key returns -999.999.
                double v = -999.999;

                switch (Key)
                {
                    case "SatTemperature":
                        v = _reader.SatTemperatureSetPtUser;
                        break;
                    case "Flow":
                        v = _reader.FlowSetPtUser;
                        break;
                }

                return v;
            }

            public override bool Set(double value)
            {
                String error = "";
                // A local empty string is passed as the error argument. This method reports only
                // the success flag.
                return Set(value, ref error);
            }

            /// <summary>
            /// A known key stores the value and sends the command at once. An unknown key changes
            /// nothing and returns false. The error argument is not written here.
            /// </summary>
            public override bool Set(double value, ref String error)
            {
                bool b = true;

                switch (Key)
                {
                    case "SatTemperature":
                        _reader.SatTemperatureSetPtUser = value;
                        _reader.ExecuteCommand(MG1Reader.G1Commands.SetSatTemperature);
                        break;
                    case "Flow":
                        _reader.FlowSetPtUser = value;
                        _reader.ExecuteCommand(MG1Reader.G1Commands.SetFlow);
                        break;
                    default:
                        b = false;
                        break;
                }

                return b;
            }
        }

        /// <summary>
        /// Adds three profiler properties, each with "0.0" as its default text.
        /// </summary>
        protected override void Profiler_RegisterProperties()
        {
            TemplateRecord.AddProperty(new PropertyWithLanguage<PropertyKeysE>(PropertyKeysE.SatTemperature, "Label SatTemperature", "0.0", "AddParameter3"));
            TemplateRecord.AddProperty(new PropertyWithLanguage<PropertyKeysE>(PropertyKeysE.DewPoint, "Label DewPoint", "0.0", "AddParameter4"));
            TemplateRecord.AddProperty(new PropertyWithLanguage<PropertyKeysE>(PropertyKeysE.Flow, "Label Flow", "0.0", "AddParameter4"));
        }

        /// <summary>
        /// Copies all three values from the profiler record, then sends them in the order
        /// saturation temperature, dew point, flow. DoAdditionalWork then runs its usual update and
        /// comparison against the instrument data. The method always returns true.
        /// </summary>
        public override bool Profiler_NotificationReceived(lib.PropertyCollection.Record<PropertyWithLanguage<PropertyKeysE>> setPoint, int index, Step step)
        {
            var setPt = setPoint;
            SatTemperatureSetPtUser = setPt.GetDouble(PropertyKeysE.SatTemperature);
            DewPointSetPtUser = setPt.GetDouble(PropertyKeysE.DewPoint);
            FlowSetPtUser = setPt.GetDouble(PropertyKeysE.Flow);

            ExecuteCommand(G1Commands.SetSatTemperature);
            ExecuteCommand(G1Commands.SetDewPoint);
            ExecuteCommand(G1Commands.SetFlow);
            DoAdditionalWork();

            return true;
        }
    }
}
