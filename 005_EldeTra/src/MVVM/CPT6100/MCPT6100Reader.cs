/*
 * Reads a digital pressure sensor over a locked serial port and publishes its readings as a raw
 * and an offset-corrected pressure channel. Construction identifies the device, reads its pressure
 * unit and adds both channels only when that unit is recognized, then places a control view in the
 * instrument's third section. Each DoAdditionalWork poll requests one reading, stores it as
 * Pressure and derives Corrected Pressure by adding Offset, which AutoZero sets from the latest
 * reading. Every serial exchange runs between Lock and Unlock with the same owner string.
 */
using System;
using System.Globalization;
using EldeTra.DataView;
using EldeTra.MVVM.Basic;
using DRASATIX.WPF.Tools.Communication;
using DRASATIX.WPF.Tools.Physics;
using NLog;
using System.Windows;
using EldeTra.MVVM.CPT6100;
using System.Linq;
using static EldeTra.MVVM.Basic.MBasicInstrumentChannel;

namespace EldeTra.MVVM.CPT6100
{
    public class MCPT6100Reader : MBasicInstrumentReader
    {

        /// <summary>
        /// Stays Unknown unless the unit query returns code 14, 15 or 23; while it is Unknown, no
        /// channels are created and polled readings are not stored.
        /// </summary>
        private DRASATIX.WPF.Tools.Physics.Physics.UnitE _pressureMachineUnit = DRASATIX.WPF.Tools.Physics.Physics.UnitE.Unknown;

        /// <summary>
        /// Pascal value added to the SI pressure to form Corrected Pressure; at zero the corrected
        /// channel equals the raw one.
        /// </summary>
        public double Offset = 0;
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns the reader only when it ends up Ready: an Undefined state after construction is
        /// promoted to Ready, and any other state yields null.
        /// </summary>
        public static MCPT6100Reader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
        {
            MCPT6100Reader reader = new MCPT6100Reader(iosp, data, debugMode);
            if (reader.State == MBasicInstrumentReader.StateE.Undefined)
            {
                reader.State = MBasicInstrumentReader.StateE.Ready;
            }

            if (reader.State != MBasicInstrumentReader.StateE.Ready)
            {
                return null;
            }
            return reader;
        }

        private MCPT6100Reader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode) :
            base(data, iosp, debugMode, false, false)
        {

            // Identification must run before the check below, because it is what sets
            // _pressureMachineUnit.
            SetIdentification();
            if (_pressureMachineUnit != Physics.UnitE.Unknown)
            {
                string key = "Pressure";
                // The raw channel uses the unit the device reported as its machine unit, so the
                // poll can store readings with SetValueInUnitMachine without converting them.
                data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Pressure, _pressureMachineUnit, Physics.UnitE.PressureInPascal, false, "", factor: 1.0));

                key = "Corrected Pressure";
                data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Pressure, Physics.UnitE.PressureInPascal, Physics.UnitE.PressureInPascal, false, "", factor: 1.0));

            }

            UC.AddContent(InstrumentView.ContentSection.Section3, new VCPT6100(new VMCPT6100(this)));

        }


        internal void AutoZero()
        {
            // Stores the negated current SI pressure so the next Corrected Pressure reads about
            // zero; for a raw reading of 120 Pa, Offset becomes -120 and 120 + (-120) = 0.
            Offset = 0 - _data.GetValueInUnitSI("Pressure");
        }

        private void SetIdentification()
        {
            // The port is held for the whole identification so the ID and unit queries are not
            // interleaved with polling; the catch below lets Unlock be reached after a failed
            // exchange.
            this.SerialPort.Lock("WikaCPT6100");
            try
            {
                string info = this.SerialPort.WriteAndRead("#*ID?", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 3, 1000, LockableSerialPort.ExceptionHandlingE.ThrowException);
                // The ID reply is split on commas, and fields 1, 2 and 3 become Id, Serial and
                // Version. A reply with fewer than four fields throws and ends in the catch below.
                string[] strings = info.Split(',');
                ConcreteComm.Id = strings[1].Trim();
                ConcreteComm.Communication.IdnConfirm = ConcreteComm.Id;
                ConcreteComm.Serial = strings[2].Trim();
                ConcreteComm.Version = strings[3].Trim();

                string result = this.SerialPort.WriteAndRead("#*U?", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 3, 1000, LockableSerialPort.ExceptionHandlingE.ThrowException);
                if (String.IsNullOrEmpty(result))
                {
                    MessageBox.Show("Could not read unit from device (command: \"#*U?\"). Please try again...", "Error connecting Mensor CPT6100", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    // startPos must be greater than zero, so a reply that begins with "U" is not
                    // parsed; the digits after the first "U" are read as the unit code.
                    int startPos = result.IndexOf("U");
                    if (startPos > 0)
                    {
                        int unit = -1;
                        if (Int32.TryParse(result.Substring(startPos + 1), out unit))
                        {
                            // Only codes 14 (bar), 15 (millibar) and 23 (pascal) are mapped; any
                            // other code leaves the unit Unknown.
                            if (unit == 14)
                            {
                                _pressureMachineUnit = Physics.UnitE.PressureInBar;
                            }
                            else if (unit == 15)
                            {
                                _pressureMachineUnit = Physics.UnitE.PressureInMilliBar;
                            }
                            else if (unit == 23)
                            {
                                _pressureMachineUnit = Physics.UnitE.PressureInPascal;
                            }
                        }
                    }
                    if (_pressureMachineUnit == Physics.UnitE.Unknown)
                    {
                        MessageBox.Show("Unsupported unit code read from device (command \"#*U?\" -> " + result + "). Gecko software has to be modified!", "Error connecting Mensor CPT6100", MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                }
            }
            catch (Exception)
            {
                MessageBox.Show("Problem to connect instrument. Please check cable and power and try again.", "Mensor 6100 - Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            this.SerialPort.Unlock("WikaCPT6100");
        }

        //'#00 +4.437 '
        protected override void DoAdditionalWork()
        {
            this.SerialPort.Lock("WikaCPT6100");

            try
            {
                string result = this.SerialPort.WriteAndRead("#*?", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 3, 1000, LockableSerialPort.ExceptionHandlingE.ThrowException);
                string valueString = result.Substring(result.IndexOf(' '), result.Length - result.IndexOf(' '));
                Console.WriteLine(result + "-->" + valueString);

                // Readings are dropped while the unit is Unknown, because the Pressure channel was
                // never created.
                if (_pressureMachineUnit != Physics.UnitE.Unknown)
                {
                    try
                    {
                        // Devices 0355824089 and 0355824103 report the pressure in bar; it is converted to pascal here.
                        if ((ConcreteComm.Serial.Contains("824103")) || (ConcreteComm.Serial.Contains("824089")))
                        {
                            _data.SetValueInUnitSI("Pressure", (Convert.ToDouble(valueString, CultureInfo.CreateSpecificCulture("en-US"))) * 100000);
                        }
                        else
                        {
                            _data.SetValueInUnitMachine("Pressure", Convert.ToDouble(valueString, CultureInfo.CreateSpecificCulture("en-US")));
                        }

                        string key = "Corrected Pressure";
                        // Built from the SI value just stored plus Offset; a reading of 101325 Pa
                        // with Offset -325 gives 101000 Pa. A parse failure is swallowed and
                        // leaves both channels unchanged for this poll.
                        _data.SetValueInUnitSI(key, _data.GetValueInUnitSI("Pressure") + Offset);
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            catch (Exception)
            {

            }
            // Unlock follows both catch blocks, so the port is also released after a failed poll.
            this.SerialPort.Unlock("WikaCPT6100");

        }

    }
}
