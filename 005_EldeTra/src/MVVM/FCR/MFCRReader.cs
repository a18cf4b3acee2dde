/*
 * Drives a temperature controller over a serial port set to 7 data bits and even parity. Each poll
 * in DoAdditionalWork sends two fixed request frames and turns 15-byte replies into the
 * TemperatureSetRead and Temperature channels. While no local set point is known, it takes the one
 * read from the device. New set points come in through the scripting SetPoint class or through
 * profiler notifications, are stored in TemperatureSetPt, and are sent by ExecuteCommand.
 * ExecuteCommand fills four hex digits and a two-digit checksum into a frame. Both the poll and
 * the write bracket their serial exchange between SerialPort.Lock and SerialPort.Unlock, each with
 * its own tag.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using EldeTra.settings;
using EldeTra.DataView;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Profiler;
using NLog;
using DRASATIX.WPF.Tools.Communication;
using DRASATIX.WPF.Tools.Physics;
using System.Text;

namespace EldeTra.MVVM.FCR
{
    public class MFCRReader : MBasicInstrumentReaderWithProfiler
    {
        /// <summary>
        /// Cached set point. double.MinValue marks it as not yet known, and Initialize sets that
        /// marker.
        /// </summary>
        double _temperatureSetPt;

        /// <summary>
        /// Registers one set point key, TemperatureSetLocal, in the inherited SetPoints collection,
        /// backed by a SetPoint that reads and writes this reader.
        /// </summary>
        public override void RegisterSetPoints(Dictionary<string, EldeTra.MVVM.Instruments._Shared.Scripting.ISetPt> setPoints)
        {
            SetPoints.Add(instruments.InstrumentFCRKey.TemperatureSetLocal.ToString(), new SetPoint(instruments.InstrumentFCRKey.TemperatureSetLocal.ToString(), this));
        }

        public double TemperatureSetPt
        {
            // On the MinValue marker the getter loads the set point from the TemperatureSetLocal
            // channel in SI units and caches it, so later reads skip the lookup until the marker
            // is set again.
            get
            {
                if (_temperatureSetPt.CompareTo(double.MinValue) == 0)
                    _temperatureSetPt = _data.GetValueInUnitSI(instruments.InstrumentFCRKey.TemperatureSetLocal.ToString());

                return _temperatureSetPt;
            }
            set
            {
                _temperatureSetPt = value;
            }
        }

        /// <summary>
        /// Passes false to the base constructor, then configures the port and adds the channels
        /// through Initialize; no views are built on this path.
        /// </summary>
        public MFCRReader() : base(false)
        {
            Initialize();
        }
        static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();


        /// <summary>
        /// Returns null unless the new device ends up Ready; Undefined is promoted to Ready before
        /// that check.
        /// </summary>
        public static MFCRReader CreateObject(DataView.ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
        {
            MFCRReader device = new MFCRReader(iosp, data, debugMode);
            if (device.State == StateE.Undefined)
                device.State = StateE.Ready;

            if (device.State != StateE.Ready)
                return null;


            return device;
        }


        /// <summary>
        /// Exposes the reader's temperature set point under a string key; TemperatureSetLocal is
        /// the only key it acts on.
        /// </summary>
        public class SetPoint : MBasicInstrumentReader.AbstractSetPoint
        {
                
            MFCRReader _reader;
            public SetPoint(string key, MFCRReader reader) : base(key)
            {
                _reader = reader;

            }
            /// <summary>
            /// Any key other than TemperatureSetLocal reads as -999.999.
            /// </summary>
            public override double Get()
            {
                double value = -999.999;
                if (Key == instruments.InstrumentFCRKey.TemperatureSetLocal.ToString())
                    value = _reader.TemperatureSetPt;

                return value;
            }
            /// <summary>
            /// Drops the error text of the two-argument overload and keeps only its success flag.
            /// </summary>
            public override bool Set(double value)
            {
                string e = "";
                return Set(value, ref e);

            }
            /// <summary>
            /// For TemperatureSetLocal it stores the value and sends it to the device at once,
            /// returning true whatever the device replies, since ExecuteCommand returns nothing.
            /// Other keys return false and leave error unchanged.
            /// </summary>
            public override bool Set(double value, ref string error)
            {
                bool retVal = true;
                if (Key == instruments.InstrumentFCRKey.TemperatureSetLocal.ToString())
                {
                    _reader.TemperatureSetPt = value;
                    _reader.ExecuteCommand(FCRCommands.SetTemperature);
                }
                else
                {
                    retVal = false;
                }
                return retVal;
            }
        }

        /// <summary>
        /// Builds the view model first, because AddViews needs it, then configures the port and
        /// channels through Initialize.
        /// </summary>
        private MFCRReader(DataView.ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode = false)
           : base(iosp, data, debugMode, false, false, false)
        {
            VmFCRInstrument vm = new VmFCRInstrument(this);

            // The views exist only where the program's main window is.
            if (Core.Controller.Instance.HasMainWindow)
            {
                AddViews(vm);
            }

            Initialize();
        }

        /// <summary>
        /// Puts the control panel into section 3 of a new InstrumentView and adds the mini
        /// terminal.
        /// </summary>
        private void AddViews(VmFCRInstrument vm)
        {
            UC = new InstrumentView(this);

            VmFCRAddContentControlPanel vmUserControl = new VmFCRAddContentControlPanel(vm);

            VFCRAddContentControlPanel vUserControl = new VFCRAddContentControlPanel(vmUserControl);

            UC.AddContent(InstrumentView.ContentSection.Section3, vUserControl);

            AddMiniTerm();
        }
        void Initialize()
        {

            // The port is closed, given even parity and 7 data bits, and opened again under this
            // class's name.
            SerialPort.Close(nameof(MFCRReader));
            SerialPort.Parity = System.IO.Ports.Parity.Even;
            SerialPort.DataBits = 7;
            SerialPort.Open(nameof(MFCRReader), true);

            // Resets the cached set point to the MinValue marker, so the next getter call reloads
            // it from the channel.
            TemperatureSetPt = double.MinValue;

            // Three Celsius channels: the measured temperature, the set point read back from the
            // device, and the local set point, which is the only one created as a set point with
            // remote access.
            _data.Channels.Add(new MBasicInstrumentChannel(instruments.InstrumentFCRKey.Temperature.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
            _data.Channels.Add(new MBasicInstrumentChannel(instruments.InstrumentFCRKey.TemperatureSetRead.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
            _data.Channels.Add(new MBasicInstrumentChannel(instruments.InstrumentFCRKey.TemperatureSetLocal.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, MBasicInstrumentChannel.TypeE.SetPointWithRemoteAccess));

            Thread.Sleep(500);


        }
        /// <summary>
        /// Sums length bytes from startPos with byte wrap-around and returns the two's complement
        /// of the low byte, so sum plus checksum is 0 mod 256. Example: a sum of 0x1C3 keeps 0xC3;
        /// XOR 0xFF gives 0x3C, plus one gives 0x3D. A sum of 0 gives 0xFF plus one, which wraps to
        /// 0.
        /// </summary>
        byte ComputeCRC(byte[] bytes, int startPos, int length)
        {
            byte crc = 0;
            for (int pos = startPos; pos < startPos + length; pos++) { crc += bytes[pos]; }
            crc = (byte)((crc ^ 0xFF) & 0xFF);
            ++crc;
            return crc;
        }

        /// <summary>
        /// Turns a byte into the ASCII codes of its two uppercase hex digits, e.g. 0x3D gives "3D",
        /// which is {0x33, 0x44}.
        /// </summary>
        byte[] HexToAscii(byte crc)
        {
            ASCIIEncoding encod = new ASCIIEncoding();
            var bytes = encod.GetBytes(crc.ToString("X2"));
            string bytestring = encod.GetString(bytes);
            return new byte[] { Convert.ToByte(bytestring[0]), Convert.ToByte(bytestring[1]) };
        }

        /// <summary>
        /// One poll: under the port lock it reads the device's set point and then the measured
        /// temperature. Each channel gets -999 if its reply is missing, throws, or is not 15 bytes
        /// long. After unlocking it marks the data set complete and calls OnDataUpdateComplete.
        /// </summary>
        protected override void DoAdditionalWork()
        {



            SerialPort.Lock("KT4R-DoAdditionalWork");
            byte[] getSetTemp = new byte[] { 0x02, 0x20, 0x21, 0x20, 0x30, 0x30, 0x30, 0x31, 0x44, 0x45, 0x03 };
            byte[] getTemp = new byte[] { 0x02, 0x20, 0x21, 0x20, 0x30, 0x30, 0x38, 0x30, 0x44, 0x37, 0x03 };


            double val = -999;
            val = -999;
            byte[] ret = null;
            try
            {
                // An exception from AskFor is swallowed and leaves ret null, so the channel gets
                // -999.
                ret = SerialPort.AskFor(getSetTemp, (byte)3, 200);
            }
            catch (Exception)
            {
            }

            // Only a 15-byte reply is parsed: the four ASCII hex characters at bytes 8 to 11 give
            // a whole number in 16-bit two's complement ("FFFB" is -5). Any other length leaves
            // -999.
            if (ret != null && ret.Length == 15)
            {
                val = (short)ushort.Parse(
                                System.Convert.ToChar(ret[8]).ToString() +
                                System.Convert.ToChar(ret[9]).ToString() +
                                System.Convert.ToChar(ret[10]).ToString() +
                                System.Convert.ToChar(ret[11]).ToString(), System.Globalization.NumberStyles.AllowHexSpecifier);
            }
            _data.SetValueInUnitMachine(instruments.InstrumentFCRKey.TemperatureSetRead.ToString(), (double)val);

            // A value below -900 means there is no usable local set point, e.g. a failed earlier
            // read left -999. In that case the value just read from the device is adopted, even if
            // it is -999 itself.
            if (TemperatureSetPt < -900)
            {
                TemperatureSetPt = val;
            }
            // The local channel is rewritten from the cached value on every poll, so a value set
            // through the setter shows up here on the next poll.
            _data.SetValueInUnitMachine(instruments.InstrumentFCRKey.TemperatureSetLocal.ToString(), (double)TemperatureSetPt);

            val = -999;
            ret = null;

            try
            {
                ret = SerialPort.AskFor(getTemp, (byte)3, 200);
            }
            catch (Exception)
            {
            }

            if (ret != null && ret.Length == 15)
            {
                val = (short)ushort.Parse(
                                System.Convert.ToChar(ret[8]).ToString() +
                                System.Convert.ToChar(ret[9]).ToString() +
                                System.Convert.ToChar(ret[10]).ToString() +
                                System.Convert.ToChar(ret[11]).ToString(), System.Globalization.NumberStyles.AllowHexSpecifier);
            }

            // The measured temperature uses the same 15-byte parsing and the same -999 fallback as
            // the set point read above.
            _data.SetValueInUnitMachine(instruments.InstrumentFCRKey.Temperature.ToString(), (double)val);
            SerialPort.Unlock("KT4R-DoAdditionalWork");



            // Runs after Unlock, so the data notifications are issued without holding the port.
            _data.DataSetComplete();
            OnDataUpdateComplete();


        }

        public enum FCRCommands
        {
            SetTemperature
        }


        /// <summary>
        /// SetTemperature is the only command. It copies a fixed 15-byte frame and puts the set
        /// point's four hex digits into bytes 8 to 11 and the checksum digits into bytes 12 and 13.
        /// It then sends the frame with 1000 as the last AskFor argument, where polls pass 200, and
        /// ignores the reply.
        /// </summary>
        public void ExecuteCommand(FCRCommands command)
        {
            switch (command)
            {
                case FCRCommands.SetTemperature:
                    {
                        SerialPort.Lock("KT4R-ExecuteCommand");

                        byte[] cmd = new byte[] { 0x02, 0x20, 0x21, 0x50, 0x30, 0x30, 0x30, 0x31, 0x30, 0x30, 0x35, 0x35, 0x45, 0x34, 0x03 };

                        // The set point is truncated to an integer and written as four hex digits,
                        // e.g. 25.7 gives 25, "0019"; negative values in 16-bit two's complement,
                        // e.g. -5 gives "FFFB".
                        int setTempInt = (int)TemperatureSetPt;
                        var setTempHex = ((ushort)setTempInt).ToString("X4");
                        List<byte> setTempAsciiInBytes = new List<byte>();
                        foreach (var chh in setTempHex)
                        {
                            // Convert.ToInt32 on a char yields its code, e.g. '1' becomes 0x31 and
                            // 'F' becomes 0x46.
                            setTempAsciiInBytes.Add((byte)Convert.ToInt32(chh));
                        }

                        cmd[8] = setTempAsciiInBytes[0];
                        cmd[9] = setTempAsciiInBytes[1];
                        cmd[10] = setTempAsciiInBytes[2];
                        cmd[11] = setTempAsciiInBytes[3];
                        // The checksum spans bytes 1 to 11, so it covers the new digits but
                        // neither the first byte nor the checksum slots.
                        byte[] first = HexToAscii(ComputeCRC(cmd, 1, 11));

                        cmd[12] = first[0];
                        cmd[13] = first[1];
                        

                        byte hexCheckSum = (ComputeCRC(cmd, 1, 11));
                        var hexCheckSumHex = hexCheckSum.ToString("X2");
                        List<byte> hexToAscii = new List<byte>();
                        foreach (var chh in hexCheckSumHex)
                        {
                            hexToAscii.Add((byte)Convert.ToInt32(chh));
                        }
                        cmd[12] = hexToAscii[0];
                        cmd[13] = hexToAscii[1];

                        try
                        {
                            var ret = SerialPort.AskFor(cmd, (byte)3, 1000);
                        }
                        catch (Exception)
                        {

                        }

                        // ForceRead is set while the port lock is still held.
                        ForceRead = true;
                        SerialPort.Unlock("KT4R-ExecuteCommand");
                    }

                    break;
            }

        }
        /// <summary>
        /// Adds one profiler column, the temperature set point, with the default text "0.0".
        /// </summary>
        protected override void Profiler_RegisterProperties()
        {
            TemplateRecord.AddProperty(new lib.PropertyWithLanguage<PropertyKeysE>(PropertyKeysE.Temperature, ConfigLanguage.GetGeneratorControlText("TemperatureSetPoint"), "0.0", "AddParameter3"));
        }
        /// <summary>
        /// Each profiler step takes the Temperature value from its record, sends it, and polls at
        /// once so the channels show the change; it always returns true.
        /// </summary>
        public override bool Profiler_NotificationReceived(lib.PropertyCollection.Record<lib.PropertyWithLanguage<PropertyKeysE>> setPoint, int index, Step step)
        {

            TemperatureSetPt = setPoint.GetDouble(PropertyKeysE.Temperature);

            ExecuteCommand(MFCRReader.FCRCommands.SetTemperature);
            DoAdditionalWork();
            return true;

        }



    }
}
