/*
 * Reads a Vaisala HMT330 humidity transmitter over a text-based serial link. On construction it
 * asks the device to identify itself, stores its serial number, identity and firmware string on
 * the communication object, and then registers three measured channels: relative humidity in
 * percent, and temperature and FP_DP in degrees Celsius. Each poll sends "SEND", splits the reply
 * on ';' and writes the three numbers into those channels. The poll finds each channel by the same
 * InstrumentVaisalaHMT330Key name that the constructor registered it under, so the two places must
 * use matching keys.
 */
using System;
using System.Linq;
using EldeTra.instruments;
using EldeTra.MVVM.Basic;
using ScriptNRunLib;
using DRASATIX.WPF.Tools.Communication;
using DRASATIX.WPF.Tools.Physics;

namespace EldeTra.MVVM.Vaisala
{
    public class Vaisala_HMT330 : EldeTra.MVVM.Basic.MBasicInstrumentReader
    {
        /// <summary>
        /// Returns the reader only if construction ended in state Ready. An Undefined state counts
        /// as Ready, and any other state, such as one set while the device was being identified,
        /// gives null.
        /// </summary>
        public static Vaisala_HMT330 CreateObject(EldeTra.DataView.ConcreteCommunication iosp, EldeTra.MVVM.Basic.MBasicInstrumentData data, bool debugMode)
        {
            Vaisala_HMT330 reader = new Vaisala_HMT330(iosp, data, debugMode);
            if (reader.State == StateE.Undefined)
            {
                reader.State = MBasicInstrumentReader.StateE.Ready;
            }
            if (reader.State != StateE.Ready)
            {
                return null;
            }
            return reader;
        }

        /// <summary>
        /// Identification runs before any channel is added, so the device must answer "?" and
        /// "VERS" during construction.
        /// </summary>
        private Vaisala_HMT330(EldeTra.DataView.ConcreteCommunication iosp, EldeTra.MVVM.Basic.MBasicInstrumentData data, bool debugMode)
            : base(data, iosp, debugMode, false, false)
        {

            this.SetIdentification();

            data.Channels.Add(new EldeTra.MVVM.Basic.MBasicInstrumentChannel(
                InstrumentVaisalaHMT330Key.RH.ToString(),
                new EldeTra.MVVM.Basic.OwnerInfo(this),
                Physics.CategoryE.Dimensionless,
                Physics.UnitE.DimensionlessInPercent,
                Physics.UnitE.DimensionlessInPercent,
                false,
                "",
                1,
                EldeTra.MVVM.Basic.MBasicInstrumentChannel.TypeE.MeasuredValue));
                
            data.Channels.Add(new EldeTra.MVVM.Basic.MBasicInstrumentChannel(
                            InstrumentVaisalaHMT330Key.TEMP.ToString(),
                            new EldeTra.MVVM.Basic.OwnerInfo(this),
                            Physics.CategoryE.Temperature,
                            Physics.UnitE.TemperatureInCelsius,
                            Physics.UnitE.TemperatureInCelsius,
                            false,
                            "",
                            1,                            
                EldeTra.MVVM.Basic.MBasicInstrumentChannel.TypeE.MeasuredValue));
                

                data.Channels.Add(new EldeTra.MVVM.Basic.MBasicInstrumentChannel(
                            InstrumentVaisalaHMT330Key.FP_DP.ToString(),
                            new EldeTra.MVVM.Basic.OwnerInfo(this),
                            Physics.CategoryE.Temperature,
                            Physics.UnitE.TemperatureInCelsius,
                            Physics.UnitE.TemperatureInCelsius,
                            false,
                            "",
                            1,
                            EldeTra.MVVM.Basic.MBasicInstrumentChannel.TypeE.MeasuredValue));
                

        }
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Sends "?" on emptied buffers and waits 5 seconds. ReadExisting returns only what has
        /// already arrived, so the whole reply must be in the buffer by then. The reply is then
        /// split into lines on '\r'.
        /// </summary>
        private void SetIdentification()
        {

            SerialPort.DiscardBuffer(true, true);
            this.WriteToSerialPort("?");
            System.Threading.Thread.Sleep(5000);
            // Get idn
            var response = SerialPort.ReadExisting().Split('\r');

            foreach (var r in response)
            {
                if (r.Contains("Serial"))
                {
                    // Every line containing "Serial" overwrites Serial, so the last such line
                    // wins. The value stored is the second ':'-separated field with its whitespace
                    // trimmed.
                    ConcreteComm.Serial = r.Split(':')[1].Trim();
                }
            }


            // The identity is the first reply line up to its first '/', or the whole first line if
            // it has no '/'.
            ConcreteComm.Communication.IdnConfirm = response[0].Split('/')[0];

            // Get Device Identification
            ConcreteComm.Id = ConcreteComm.Communication.IdnConfirm;

            // Get Firmware
            ConcreteComm.Version = SerialPort.WriteAndRead("VERS", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 3, 1000, default(LockableSerialPort.ExceptionHandlingE), true, false);

        }

        protected override void DoAdditionalWork()
        {
            // Sends "SEND" and expects one line of ';'-separated "name=value" fields, in the order
            // RH, TEMP, FP_DP.
            string txtOut = SerialPort.WriteAndRead("SEND", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 3, 1000, default(LockableSerialPort.ExceptionHandlingE), true, false);
            string[] dataBlock = txtOut.Split(';');

            // Any exception from a missing field, a missing '=' or a bad number is swallowed.
            // Values written before the failure stay, so a reply with only two fields still
            // updates RH and TEMP.
            try
            {
                // InvariantCulture makes '.' the decimal mark whatever the PC's locale. For
                // example, "RH=45.2" gives 45.2.
                _data.SetValueInUnitMachine(InstrumentVaisalaHMT330Key.RH.ToString(), Convert.ToDouble(dataBlock[0].Split('=')[1], System.Globalization.CultureInfo.InvariantCulture));
                _data.SetValueInUnitMachine(InstrumentVaisalaHMT330Key.TEMP.ToString(), Convert.ToDouble(dataBlock[1].Split('=')[1], System.Globalization.CultureInfo.InvariantCulture));
                _data.SetValueInUnitMachine(InstrumentVaisalaHMT330Key.FP_DP.ToString(), Convert.ToDouble(dataBlock[2].Split('=')[1], System.Globalization.CultureInfo.InvariantCulture));
            }

            catch (Exception) { }

        }

    }
}
