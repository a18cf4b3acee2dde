/*
 * Reads flow, pressure, temperature and Reynolds number from an instrument on a serial line. The
 * constructor closes the port, sets the line parameters, reopens the port and empties its buffers,
 * then queries identification and sets the flow unit. It then copies the serial number into the
 * passed communication object, registers six measured channels and adds the mini terminal. Each
 * DoAdditionalWork call sends RE and ALLR while holding the port lock. It parses the Reynolds
 * number from the first reply and the other five values from the second with a regular expression,
 * converting kPa to Pa.
 */
using System;
using System.Linq;
using System.Windows;
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.MVVM.Basic;
using DRASATIX.WPF.Tools.Communication;
using DRASATIX.WPF.Tools.Physics;
using NLog;

namespace EldeTra.MVVM.DTI_Molbloc
{
    using System.Globalization;
    using System.IO.Ports;
    using System.Text.RegularExpressions;

    class MdhiMolbloc : MBasicInstrumentReader
    {

        /// <summary>
        /// An Undefined state counts as Ready, as in the other readers, and any other non-Ready
        /// state gives null.
        /// </summary>
        public static MdhiMolbloc CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
        {
            MdhiMolbloc reader = new MdhiMolbloc(iosp, data, debugMode);
            if (reader.State == StateE.Undefined)
            {
                reader.State = StateE.Ready;
            }
            if (reader.State != StateE.Ready)
            {
                return null;
            }
            return reader;
        }

        private MdhiMolbloc(ConcreteCommunication iosp, MBasicInstrumentData data,
            bool debugMode) : base(data, iosp, debugMode, false, false)
        {
            // The port is closed before its line settings are changed. An error from closing is
            // ignored, so the reconfiguration below always runs.
            try
            {
                this.SerialPort.Close("MdhiMolbloc (" + this.ConcreteComm.Id + ")"); // Close port
            }
            catch (Exception)
            {
            }
            // The instrument line runs at 2400 baud with 7 data bits, even parity, one stop bit
            // and no handshake.
            SerialPort.BaudRate = 2400;
            SerialPort.DataBits = 7;
            SerialPort.Parity = Parity.Even;
            SerialPort.StopBits = StopBits.One;
            SerialPort.Handshake = Handshake.None;
            SerialPort.ReadTimeout = 1500;                 // timeout after which result of readlines method is returned
            SerialPort.Open("BasicInstrumentReader" + this.ConcreteComm.Id, true);      // Open port
            // Both buffers are emptied so that bytes received before reopening don't end up in the
            // first reply.
            SerialPort.DiscardBuffer(true, true);

            // Read identification.Needed for xtendData
            try
            {
                // Any exception from the identification exchange, including a failed WriteAndRead,
                // is shown in a message box and construction continues, so the channels are still
                // added.
                SetIdentification();
            }
            catch (Exception)
            {
                {
                    MessageBox.Show("Error on connecting DHI: SetIdentification");
                }
            }
            // update ConcreteCommunication with identification
            iosp.Serial = this.ConcreteComm.Serial;

            #region Channels

            // Flow arrives in slm and is stored as liters per minute, then shown to the user in
            // mL/min.
            data.Channels.Add(new MBasicInstrumentChannel(
            DHI.Flow.ToString(),
            new OwnerInfo(this),
            Physics.CategoryE.Flow,
            Physics.UnitE.FlowInLitersPerMinute,            // Machine
            Physics.UnitE.FlowInMilliLitersPerMinute,           // User
            false,
            "",
            1.0,
            MBasicInstrumentChannel.TypeE.MeasuredValue
            ));

            data.Channels.Add(new MBasicInstrumentChannel(
            DHI.Temperature.ToString(),
            new OwnerInfo(this),
            Physics.CategoryE.Temperature,
            Physics.UnitE.TemperatureInCelsius,            // Machine
            Physics.UnitE.TemperatureInCelsius,            // User
            false,
            "",
            1.0,
            MBasicInstrumentChannel.TypeE.MeasuredValue
            ));

            data.Channels.Add(new MBasicInstrumentChannel(
            DHI.Reynolds.ToString(),
            new OwnerInfo(this),
            Physics.CategoryE.Density,
            Physics.UnitE.DimensionlessWithNoFactor,            // Machine
            Physics.UnitE.DimensionlessWithNoFactor,          // User
            false,
            "",
            1.0,
            MBasicInstrumentChannel.TypeE.MeasuredValue
            ));

            // The three pressure channels are stored in pascal; DoAdditionalWork multiplies the
            // kPa readings by 1000.
            data.Channels.Add(new MBasicInstrumentChannel(
                DHI.PressureAvg.ToString(),
                new OwnerInfo(this),
                Physics.CategoryE.Pressure,
                Physics.UnitE.PressureInPascal,            // Machine
                Physics.UnitE.PressureInPascal,            // User
                false,
                "",
                1.0,
                MBasicInstrumentChannel.TypeE.MeasuredValue
                ));

            data.Channels.Add(new MBasicInstrumentChannel(
            DHI.PressureUP.ToString(),
            new OwnerInfo(this),
            Physics.CategoryE.Pressure,
            Physics.UnitE.PressureInPascal,            // Machine
            Physics.UnitE.PressureInPascal,            // User
            false,
            "",
            1.0,
            MBasicInstrumentChannel.TypeE.MeasuredValue
            ));

            data.Channels.Add(new MBasicInstrumentChannel(
                DHI.PressureDOWN.ToString(),
                new OwnerInfo(this),
                Physics.CategoryE.Pressure,
                Physics.UnitE.PressureInPascal,            // Machine
                Physics.UnitE.PressureInPascal,            // User
                false,
                "",
                1.0,
                MBasicInstrumentChannel.TypeE.MeasuredValue
                ));

            #endregion Channels

            // Added here without the main-window check that MDP30V1Reader makes.
            this.AddMiniTerm();
        }


        /// <summary>
        /// Sends *idn? and takes the model and serial number from the comma-separated reply, then
        /// sets the flow unit with FUNIT=slm, which is sent and checked twice. WriteAndRead is told
        /// to throw on failure, so a failed exchange leaves this method and reaches the
        /// constructor's handler. Only the splitting of the id reply is caught here.
        /// </summary>
        private void SetIdentification()
        {
            string s_id;

            // Clear serial interface
            SerialPort.DiscardBuffer(true, true);

            // Read Id
            s_id = SerialPort.WriteAndRead("*idn?", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 3, 1000, LockableSerialPort.ExceptionHandlingE.ThrowException, true, false);
            System.Console.WriteLine(s_id);
            // Set id
            try
            {
                // Field 1 is taken as the model and field 2 as the serial: "A,B,C,D" gives Id "B"
                // and Serial "C". A reply with fewer than three fields throws, and only the
                // message box appears.
                string[] splitstring = s_id.Split(',');
                this.ConcreteComm.Serial = splitstring[2];  // S/N
                this.ConcreteComm.Id = splitstring[1];      // Model
                this.ConcreteComm.Communication.IdnConfirm = splitstring[1];
            }
            catch (Exception)
            {
                MessageBox.Show("Error: Could not get id (*idn?)");
            }


            s_id = SerialPort.WriteAndRead("FUNIT=slm", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 3, 1000, LockableSerialPort.ExceptionHandlingE.ThrowException, true, false);
            System.Console.WriteLine(s_id);

            // A reply counts as confirmation when it contains "slm"; a mismatch only shows a
            // message.
            if (!s_id.Contains("slm"))
            {
                MessageBox.Show("Error: Could not set FUNIT=slm");
            }

            s_id = SerialPort.WriteAndRead("FUNIT=slm", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 3, 1000, LockableSerialPort.ExceptionHandlingE.ThrowException, true, false);
            System.Console.WriteLine(s_id);
            if (!s_id.Contains("slm"))
            {
                MessageBox.Show("Error: Could not set FUNIT=slm");
            }
        }


        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();


        protected override void DoAdditionalWork()
        { 
            // The lock spans both exchanges, so no other lock holder can send on the port between
            // a command and its reply.
            SerialPort.Lock("DHIMolbloc-DoAdditionalWork");
            string str_Re, str;
            try
            {
                str_Re = SerialPort.WriteAndRead("RE", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 3, 1000, LockableSerialPort.ExceptionHandlingE.ThrowException, true, false);
                str = SerialPort.WriteAndRead("ALLR", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 3, 1000, LockableSerialPort.ExceptionHandlingE.ThrowException, true, false);
            }
            finally
            {
                // Also when either command times out or the port fails.
                SerialPort.Unlock("DHIMolbloc-DoAdditionalWork");
            }
            double result;
            // The whole RE reply is parsed as the Reynolds number. A reply that isn't a plain
            // number leaves the channel as it was.
            if (double.TryParse(str_Re, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                _data.SetValueInUnitMachine(DHI.Reynolds.ToString(), result);
            }

            // Named groups are numbered left to right after group 0, so Groups[1..5] are Flow,
            // Pressure1, Pressure3, Pressure and Temperature, and a successful match always has
            // six groups. The greedy \d.+ may keep a trailing space, which NumberStyles.Float
            // accepts.
            string pattern = @"N*RP*\s*(?<Flow>\d.+)\s*slm,\s*(?<Pressure1>\d.+)\s*kPa a,\s*(?<Pressure3>\d.+)\s*kPa a,\s*(?<Pressure>\d.+)\s*kPa a,\s*(?<Temperature>\d.+)\s*C";

            /* Get data with a regular expression */
            Regex TheRegEx = new Regex(pattern);
            Match m = TheRegEx.Match(str);
            // flow in [slm] Standard Liters per Minute, pressures in kPa
            if (m.Success && m.Groups.Count == 6)
            {
                if (double.TryParse(m.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                {
                    _data.SetValueInUnitMachine(DHI.Flow.ToString(), result);
                }

                if (double.TryParse(m.Groups[2].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                {
                    // Pressure1 goes to PressureAvg, Pressure3 to PressureUP and Pressure to
                    // PressureDOWN. Each kPa value is multiplied by 1000, so 101.3 kPa is stored
                    // as 101300 Pa.
                    _data.SetValueInUnitMachine(DHI.PressureAvg.ToString(), result * 1000);
                }

                if (double.TryParse(m.Groups[3].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                {
                    _data.SetValueInUnitMachine(DHI.PressureUP.ToString(), result * 1000);
                }

                if (double.TryParse(m.Groups[4].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                {
                    _data.SetValueInUnitMachine(DHI.PressureDOWN.ToString(), result * 1000);
                }

                if (double.TryParse(m.Groups[5].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                {
                    // Temperature is stored as read, in Celsius.
                    _data.SetValueInUnitMachine(DHI.Temperature.ToString(), result);
                }
            }
        }
    }
}
