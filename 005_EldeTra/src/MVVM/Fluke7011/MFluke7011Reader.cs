/*
 * Drives a Fluke temperature bath over a lockable serial port for the Fluke2100, Fluke7011 and
 * Fluke7340 keys. The constructor registers an actual-temperature channel and a remotely settable
 * set-point channel, adds the views when a main window exists, and then Initialize sends setup
 * commands and checks the sample and unit replies. Each poll in DoAdditionalWork reads the actual
 * temperature and the bath's set point, and resends the local set point when the two differ.
 * TemperatureSetPt is the shared state that set points, profiler steps and SendSetPt write before
 * ExecuteCommand sends it.
 */
using GalaSoft.MvvmLight.Messaging;
using EldeTra.DataView;
using EldeTra.lib;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using EldeTra.MVVM.Instruments._Shared.Scripting;
using EldeTra.MVVM.Instruments.Fluke7011;
using EldeTra.MVVM.Profiler;
using EldeTra.instruments;
using DRASATIX.WPF.Tools.Communication;
using DRASATIX.WPF.Tools.Physics;
using NLog;
using PCLTools.Navigation;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace EldeTra.MVVM.Fluke7011
{
    public partial class MFluke7011Reader : MBasicInstrumentReaderWithProfiler
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static, so SendSetPt calls from every reader instance are serialized against each other,
        /// not only calls within one bath.
        /// </summary>
        static private object _lockObject = new object();

        /// <summary>
        /// The constructor calls Initialize on this before any views are built.
        /// </summary>
        public IProfilerData PData { get; set; } = new ProfilerDataFluke7011();
        public double TemperatureInstrumentSetPtInSI { get; private set; } = double.MinValue;
        /// <summary>
        /// Backing field for TemperatureSetPt; double.MinValue means the value has not yet been
        /// loaded from the instrument data.
        /// </summary>
        private double _temperatureSetPt;

        public enum ProfilerModeE { TwoChannels, ThreeChannels, FourChannels }
        private MFluke7011Reader.ProfilerModeE _profilerMode = MFluke7011Reader.ProfilerModeE.ThreeChannels;

        /// <summary>
        /// Factory for the private constructor: a reader left Undefined is promoted to Ready, and
        /// any other state that is not Ready makes the method return null, so callers must check
        /// for null.
        /// </summary>
        public static MFluke7011Reader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data,
                                                        InstrumentCommunications.KeyE key,
                                                        bool debugMode,
                                                        ProfilerModeE profilerMode)
        {
            MFluke7011Reader reader = new MFluke7011Reader(iosp, data, key, debugMode, profilerMode);
            if (reader.State == StateE.Undefined)
                reader.State = MBasicInstrumentReader.StateE.Ready;
            if (reader.State != MBasicInstrumentReader.StateE.Ready)
                return null;
            return reader;
        }


        /// <summary>
        /// The two channels are added before anything reads or writes values by their keys.
        /// Initialize comes last and is the first step that talks to the bath over the serial port.
        /// </summary>
        private MFluke7011Reader(ConcreteCommunication iosp, MBasicInstrumentData data, InstrumentCommunications.KeyE key, bool debugMode = false,
                                                            ProfilerModeE profilerMode = ProfilerModeE.ThreeChannels):
                                                                                base(iosp, data, debugMode, true, false, false)
        {
            _profilerMode = profilerMode;

            // Measured channel for the bath temperature; both unit arguments are Celsius, matching
            // the unit check made in Initialize.
            data.Channels.Add(new MBasicInstrumentChannel(Fluke7011Key.ActualTemperature.ToString(),
                        new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1d, MBasicInstrumentChannel.TypeE.MeasuredValue));
            // Set-point channel with remote access; SetPoint, SendSetPt and DoAdditionalWork all
            // use its key.
            data.Channels.Add(new MBasicInstrumentChannel(Fluke7011Key.SetPtTemperature.ToString(),
                        new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, MBasicInstrumentChannel.TypeE.SetPointWithRemoteAccess));

            PData.Initialize();
            // The views exist only where the program's main window is.
            if (Core.Controller.Instance.HasMainWindow)
            {
                AddViews();
            }

            Initialize(key);
        }

        private void AddViews()
        {
            // The content menu built from CreateTree routes its actions to PostActionHandler; the
            // control view is added to the same section after it.
            UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentMenu(UC, this, CreateTree(), null, (r, c, t) => PostActionHandler(r, c, t)));
            UC.AddContent(InstrumentView.ContentSection.Section3, new VFluke7011Control( new VMFluke7011Control( this)), false);
        }


        private void Initialize(InstrumentCommunications.KeyE key)
        {
            // Resetting to double.MinValue makes the next TemperatureSetPt read reload the value
            // from the instrument data. The replies to the three setup commands are not checked;
            // only the later sa and u queries are.
            TemperatureSetPt = double.MinValue;
            SerialPort.Lock("Initialize");
            try
            {
                string r0 = SerialPort.WriteAndRead("sa=0", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, DRASATIX.WPF.Tools.Communication.LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty, true);
                string r1 = SerialPort.WriteAndRead("du=h", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, DRASATIX.WPF.Tools.Communication.LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty, true);
                string r2 = SerialPort.WriteAndRead("u=c", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, DRASATIX.WPF.Tools.Communication.LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty, true);


                // Any other key leaves ConcreteComm.Id unchanged.
                if (key == InstrumentCommunications.KeyE.Fluke2100)
                {
                    ConcreteComm.Id = "2100";
                }
                else if (key == InstrumentCommunications.KeyE.Fluke7011)
                {
                    ConcreteComm.Id = "7011";
                }
                else if (key == InstrumentCommunications.KeyE.Fluke7340)
                {
                    ConcreteComm.Id = "7340";
                }

                string rsample = SerialPort.WriteAndRead("sa", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 500, DRASATIX.WPF.Tools.Communication.LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty, true);
                string runit = SerialPort.WriteAndRead("u", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 500, DRASATIX.WPF.Tools.Communication.LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty, true);

                string errorString = "";
                // Each failed check appends one line, so both problems appear together in a single
                // dialog. An empty reply fails, while a unit reply of C passes because it is
                // lower-cased before the test.
                if (string.IsNullOrEmpty(rsample) || !rsample.Contains("0"))
                {
                    errorString += "sample [sa] not 0" + Environment.NewLine;
                }
                if (string.IsNullOrEmpty(runit) || !runit.ToLower().Contains("c"))
                {
                    errorString += "unit [u] not c (celsius)" + Environment.NewLine;
                }
                if (!string.IsNullOrEmpty(errorString))
                {
                    ShowInitializationError(errorString);
                }

            }
            catch (Exception ex)
            {
            }
            // Unlock follows the try/catch, so the port is released even when a write throws; the
            // thread then pauses 500 ms before the constructor returns.
            SerialPort.Unlock("Initialize");
            Thread.Sleep(500);
        }

        private static void ShowInitializationError(string errorString)
        {
            MessageBox.Show("Could not set initialization parameter(s)" + Environment.NewLine + errorString +
                Environment.NewLine + "In case of communication problems please disconnect and connect bath again",
                "Fluke initialization error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void SendSetPt(Fluke7011Key key, double valueInSI)
        {
            Physics.UnitE unitMachine = _data.Channels.FirstOrDefault(c => c.Key == key.ToString()).UnitMachine;
            Physics.UnitMan.Instance.FromSI(valueInSI, unitMachine);

            lock (_lockObject)
            {
                // Only SetPtTemperature is handled; any other key does nothing inside the lock.
                switch (key)
                {
                    case Fluke7011Key.SetPtTemperature:
                        TemperatureSetPt = valueInSI;
                        ExecuteCommand(Fluke7011Commands.SetTemperature);
                        break;
                }
            }
        }

        /// <summary>
        /// Runs once per poll. It reads the actual temperature and the device set point in the
        /// machine unit, with -999.0 as the default passed to every AskFor, and brings the device
        /// back in line with TemperatureSetPt.
        /// </summary>
        override protected void DoAdditionalWork()
        {
            double setPtTemperature = -999.0d;

            // Captures the number after t: and before C, with an optional sign and either a comma
            // or a dot; for the reply t: 25.50 C the value group is 25.50.
            string patternTemperatures = @".*t:\s*(?<value>[-+]*\d*[,.]*[\d]*)\s*C.*";
            string patternSetPointTemperatures = @".*set:\s*(?<value>[-+]*\d*[,.]*[\d]*)\s*C.*";

            try
            {
                SerialPort.Lock("DoAdditionalWork");

                _data.SetValueInUnitMachine(Fluke7011Key.ActualTemperature.ToString(),
                    SerialPort.AskFor("t" + ConcreteComm.Communication.TerminatorSend, " C\r\n", patternTemperatures, -999.0d, RegexOptions.Multiline | RegexOptions.IgnoreCase));

                setPtTemperature = SerialPort.AskFor("s" + ConcreteComm.Communication.TerminatorSend, " C\r\n", patternSetPointTemperatures, -999.0d, RegexOptions.Multiline | RegexOptions.IgnoreCase);
                var setPtInSI = Physics.UnitMan.Instance.ToSI(setPtTemperature, _data.GetUnitMachine(Fluke7011Key.SetPtTemperature.ToString()));
                // A TemperatureSetPt of -900 or below, such as -999, skips the correction. The
                // comparison is exact, so any difference after unit conversion resends the local
                // value, and the set point is then queried again so the stored value reflects the
                // bath after the change.
                if (TemperatureSetPt > -900)
                {
                    if (TemperatureSetPt.CompareTo(setPtInSI) != 0)
                    {
                        ExecuteCommand(Fluke7011Commands.SetTemperature);
                        setPtTemperature = SerialPort.AskFor("s" + ConcreteComm.Communication.TerminatorSend, " C\r\n", patternSetPointTemperatures, -999.0d, RegexOptions.Multiline | RegexOptions.IgnoreCase);
                    }
                }
                // Stored in the machine unit, unlike TemperatureSetPt, which is held in SI.
                _data.SetValueInUnitMachine(Fluke7011Key.SetPtTemperature.ToString(), setPtTemperature);
            }
            catch (Exception ex)
            {
                Logger.Error("Communication error: " + ex.Message);
            }
            SerialPort.Unlock("DoAdditionalWork");

            // Runs after the port is released, whether or not the poll succeeded.
            OnDataUpdateComplete();
        }


        public void ExecuteCommand(Fluke7011Commands command)
        {
            string cmd = String.Empty;
            SerialPort.Lock("DoAdditionalWork");
            try
            {
                switch (command)
                {
                    case Fluke7011Commands.SetTemperature:
                        // The invariant culture keeps a dot as the decimal separator on any system
                        // locale, so 25.5 is sent as s=25.5 rather than s=25,5.
                        SerialPort.Send(string.Format(System.Globalization.CultureInfo.InvariantCulture, "s={0}", TemperatureSetPt), ConcreteComm.Communication.TerminatorSend);
                        ForceRead = true;
                        break;
                }
            }
            catch (Exception e)
            {
            }
            SerialPort.Unlock("DoAdditionalWork");
        }
    }

}
