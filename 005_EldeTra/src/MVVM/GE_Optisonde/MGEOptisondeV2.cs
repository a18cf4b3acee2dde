/*
 * Polls a dew-point sensor over a serial line and publishes three readings: dew point, temperature
 * and relative humidity. Each poll waits, appends whatever text has arrived to a buffer, and
 * parses the newest complete carriage-return-terminated line for three decimal numbers. The
 * readings go to three channels created in the constructor, but only when that parse succeeds. The
 * data set is marked complete on every poll. The buffer and the detected mode carry over between
 * polls, and the factory hands out an instance only when it ends up in the Ready state.
 */
using EldeTra.DataView;
using EldeTra.instruments;
using DRASATIX.WPF.Tools.Physics;
using NLog;
using NLog.Fluent;

using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace EldeTra.MVVM.GE_Optisonde
{
    public class MGEOptisondeV2 : Basic.MBasicInstrumentReader
    {
        //for nlog
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Promotes an Undefined state to Ready after construction; any state other than Ready
        /// makes the factory return null, so callers must check the result.
        /// </summary>
        public static MGEOptisondeV2 CreateObject(ConcreteCommunication iosp, Basic.MBasicInstrumentData data, Boolean debugMode)
        {
            var obj = new MGEOptisondeV2(iosp, data, debugMode);

            if (obj.State == StateE.Undefined)
                obj.State = StateE.Ready;

            if (obj.State != StateE.Ready)
                return null;

            return obj;
        }

        /// <summary>
        /// Records which reply format the last parse recognised; the polling path only ever sets
        /// Undefined or ValueTab, and Undefined means the last poll produced no usable line.
        /// </summary>
        private enum ModeE
        {
            Undefined = 0,
            ValueTab = 1,
            Lines = 2,
            DateValueTab = 3
        }
        private ModeE _mode;
        private int _originBaudRate;
        private int _errorCounter = 0, _changeBaudRateAfterErrors = 5;
        /// <summary>
        /// Collects text across polls; after each poll only the text after the last line break,
        /// a line still being received, is kept.
        /// </summary>
        private string _readData = "";

        /// <summary>
        /// Adds dew point and temperature channels in degrees Celsius and a relative-humidity
        /// channel in percent, named by the key enum's text; DoAdditionalWork writes to them by the
        /// same names, so the two must stay in step.
        /// </summary>
        private MGEOptisondeV2(ConcreteCommunication iosp, Basic.MBasicInstrumentData data, Boolean debugMode)
            : base(data, iosp, debugMode, false, false)
        {
            data.Channels.Add(new Basic.MBasicInstrumentChannel(InstrumentGEOptisondeKey.Dewpoint.ToString(), new Basic.OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1.0, Basic.MBasicInstrumentChannel.TypeE.MeasuredValue));
            data.Channels.Add(new Basic.MBasicInstrumentChannel(InstrumentGEOptisondeKey.Temperature.ToString(), new Basic.OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1.0, Basic.MBasicInstrumentChannel.TypeE.MeasuredValue));
            data.Channels.Add(new Basic.MBasicInstrumentChannel(InstrumentGEOptisondeKey.RH.ToString(), new Basic.OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPercent, Physics.UnitE.DimensionlessInPercent, false, "", 1.0, Basic.MBasicInstrumentChannel.TypeE.MeasuredValue));
        }

        protected override void DoAdditionalWork()
        {
            // Placeholders that are never published, because the channels are written only after
            // all three numbers have parsed.
            double dp = -999.0;
            double t = -999.0;
            double rh = -999.0;

            if (_originBaudRate == 0)
            {
                _originBaudRate = this.SerialPort.BaudRate;
            }
            // The half-second pause lets the sensor's output pile up, so ReadExisting is more
            // likely to return at least one whole line.
            Thread.Sleep(500);

            _readData += this.SerialPort.ReadExisting();

            // The mode here is always Undefined or ValueTab, so the parse runs on every poll;
            // DetectTabValue resets the mode first, so a poll without a valid complete line drops
            // back to Undefined and publishes nothing.
            if (_mode == ModeE.Undefined || 
                _mode == ModeE.ValueTab)
            {
                this.DetectTabValue(_readData, ref dp, ref t, ref rh, ref _mode);
            }

            // Values are published only on a successful parse. DataSetComplete is called on every
            // poll regardless.
            if (_mode == ModeE.ValueTab)
            {
                _data.SetValueInUnitMachine(InstrumentGEOptisondeKey.Dewpoint.ToString(), dp);
                _data.SetValueInUnitMachine(InstrumentGEOptisondeKey.Temperature.ToString(), t);
                _data.SetValueInUnitMachine(InstrumentGEOptisondeKey.RH.ToString(), rh);
            } 

            // Keeps only the text after the last carriage return, for example 'x\r12.3' becomes
            // '12.3'; with no carriage return LastIndexOf gives -1 and the whole buffer is kept
            // for the next poll.
            _readData = _readData.Substring(_readData.LastIndexOf('\r') + 1);

            _data.DataSetComplete();
        }

        /// <summary>
        /// Splits on carriage returns and scans backwards from the second-to-last piece, since the
        /// last piece is an unterminated line; for 'a\rb\rc' it starts at 'b'. Only the newest line
        /// that passes the length test is tried, and the loop stops there whether or not its
        /// numbers convert.
        /// </summary>
        private void DetectTabValue(string s, ref double dp, ref double t, ref double rh, ref ModeE mode)
        {
            mode = ModeE.Undefined;
            // A number must contain a decimal point, with an optional sign and digits on either
            // side, so '.5' and '12.' also match.
            Regex rex = new Regex(@"([+-]?\d*\.\d*)");
            string[] lines;
            lines = s.Split('\r');

            for (int i = lines.Length - 2; i >= 0; i--)
            {
                string line = lines[i].Trim();
                Match m = rex.Match(line);

                // m.Length is the length of the line's first matched number, sign and point
                // included: '-12.34' (six characters) qualifies, '-5.3' does not.
                if (m.Length == 6)
                {
                    // If the line holds fewer than three numbers, NextMatch returns an empty match
                    // whose empty value fails to convert. The exception is swallowed, the mode
                    // stays Undefined, and any values already written to dp or t are ignored by
                    // the caller.
                    try
                    {
                        dp = Convert.ToDouble(m.Groups[0].Value, CultureInfo.InvariantCulture);
                        m = m.NextMatch();
                        t = Convert.ToDouble(m.Groups[0].Value, CultureInfo.InvariantCulture);
                        m = m.NextMatch();
                        rh = Convert.ToDouble(m.Groups[0].Value, CultureInfo.InvariantCulture);

                        mode = ModeE.ValueTab;
                    }
                    catch (Exception) { }

                    break;
                }
            }
        }

        private void DetectLines(string s, ref double dp, ref double t, ref double rh, ref ModeE mode)
        {
            int index;
            mode = ModeE.Undefined;

            s = s.Replace("\r", "");
            if (String.IsNullOrEmpty(s))
            {
                return;
            }
            string[] lines = s.Split('\n');
            for (index = 0; index < lines.Length - 1; index++)
            {
                try
                {
                    if (lines[index].Contains("Tdew"))
                    {
                        dp = Convert.ToDouble(lines[index].Split('=')[1]);
                    }
                    if (lines[index].Contains("Tmp"))
                    {
                        t = Convert.ToDouble(lines[index].Split('=')[1]);
                    }
                    if (lines[index].Contains("RH"))
                    {
                        rh = Convert.ToDouble(lines[index].Split('=')[1]);
                    }

                    mode = ModeE.Lines;
                }
                catch (Exception) { }
            }
        }

        private void DetectDateTabValue(string s, ref double dp, ref ModeE mode)
        {
            mode = ModeE.Undefined;

            s = s.Replace("\r", "");
            if (String.IsNullOrEmpty(s))
            {
                return;
            }
            Regex rex = new Regex(@"\d{1,2}\/\d{1,2}\/\d{4}\s*\d{1,2}:\d{1,2}:\d{1,2}\s*Tdew\s*C=(?<value>[+-]*\d*.\d*)\s*");
            Match m = rex.Match(s);
            if (m.Success)
            {
                dp = Convert.ToDouble(m.Groups[1].Value);

                mode = ModeE.DateValueTab;
            }
        }

        private void ChangeBaudRate(int baudRate)
        {
            if (this.SerialPort.BaudRate != baudRate)
            {
                this.SerialPort.Close("xxx");
                this.SerialPort.BaudRate = baudRate;
                this.SerialPort.Open("xxx", true);
            }
        }
    }
}
