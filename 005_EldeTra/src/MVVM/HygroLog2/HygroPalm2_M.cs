/*
 * Queries an instrument over a serial port with the command "{ 99RDD}" and reads three fields of
 * its semicolon-separated reply into relative-humidity, temperature and FP_DP channels. The
 * constructor reconfigures and reopens the port, reads the identity fields from a first reply, and
 * registers the channels. DoAdditionalWork repeats the same query on each call and stores the
 * values.
 */
using System;
using EldeTra.DataView;
using EldeTra.MVVM.Basic;

using DRASATIX.WPF.Tools.Communication;
using DRASATIX.WPF.Tools.Physics;

using NLog;

namespace EldeTra.MVVM.HygroLog2
{
    internal class HygroPalm2_M : MBasicInstrumentReader
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns the reader only if its State ends up Ready. A State still Undefined after
        /// construction is promoted to Ready, and any other state yields null.
        /// </summary>
        public static HygroPalm2_M CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
        {
            var r = new HygroPalm2_M(iosp, data, debugMode);
            if (r.State == StateE.Undefined)
            {
                r.State = StateE.Ready;
            }
            if (r.State != StateE.Ready) return null;

            return r;
        }
        
        private HygroPalm2_M(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
            : base(data, iosp, debugMode, false, false)
        {
            // The port is closed before its settings change and reopened afterwards, so the 19200
            // baud 8N1 settings are in force before the first query.
            SerialPort.Close(nameof(HygroPalm2_M));
            SerialPort.BaudRate = 19200;
            SerialPort.DataBits = 8;
            SerialPort.StopBits = System.IO.Ports.StopBits.One;
            SerialPort.Parity = System.IO.Ports.Parity.None;
            SerialPort.Open(nameof(HygroPalm2_M),true);
            // Must follow Open, because it sends the first query; it fills ConcreteComm.Serial and
            // LabelExt, which the next two lines copy back into the caller's iosp.
            SetIdentification();

            iosp.Serial = ConcreteComm.Serial;
            iosp.LabelExt = ConcreteComm.LabelExt;

            // Channels are added in the order RH, TEMP, FP_DP, each with the same display and
            // machine unit; DoAdditionalWork writes to them by these key names.
            data.Channels.Add(new MBasicInstrumentChannel(instruments.InstrumentVaisalaHMT330Key.RH.ToString(), new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPercent, Physics.UnitE.DimensionlessInPercent, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
            data.Channels.Add(new MBasicInstrumentChannel(instruments.InstrumentVaisalaHMT330Key.TEMP.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
            data.Channels.Add(new MBasicInstrumentChannel(instruments.InstrumentVaisalaHMT330Key.FP_DP.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
        }

        private void SetIdentification()
        {
            // Both buffers are cleared first so that the reply read back belongs to this query.
            SerialPort.DiscardBuffer(true, true);
            var r = SerialPort.WriteAndRead("{ 99RDD}",
                                            ConcreteComm.Communication.TerminatorSend,
                                            ConcreteComm.Communication.TerminatorReceive,
                                            3, 1000,
                                            LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty, true, false);
            Console.WriteLine(r);
            // Field 16 becomes the serial number, and field 17, without trailing spaces, is
            // appended to LabelExt after a dash; e.g. LabelExt "X" and field "AB  " give "X-AB".
            var v = r.Split(';');
            ConcreteComm.Serial = v[16];
            ConcreteComm.LabelExt = ConcreteComm.LabelExt + "-" + v[17].TrimEnd(' ');
        }

        protected override void DoAdditionalWork()
        {
            var r = SerialPort.WriteAndRead("{ 99RDD}", 
                                            ConcreteComm.Communication.TerminatorSend, 
                                            ConcreteComm.Communication.TerminatorReceive, 
                                            3, 1000,
                                            LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty, true, false);

            // Fields 1, 5 and 10 hold RH, temperature and FP_DP. An empty reply splits into one
            // element, so v[1] throws, and that or any parse error is swallowed, leaving the
            // earlier values in place. Values are written one at a time, so a failure on field 5
            // still keeps the new RH.
            var v = r.Split(';');
            try
            {
                _data.SetValueInUnitMachine(instruments.InstrumentVaisalaHMT330Key.RH.ToString(), Convert.ToDouble(v[1]));
                _data.SetValueInUnitMachine(instruments.InstrumentVaisalaHMT330Key.TEMP.ToString(), Convert.ToDouble(v[5]));
                _data.SetValueInUnitMachine(instruments.InstrumentVaisalaHMT330Key.FP_DP.ToString(), Convert.ToDouble(v[10]));
            }
            catch (Exception)
            {
            }
        }

    }
}
