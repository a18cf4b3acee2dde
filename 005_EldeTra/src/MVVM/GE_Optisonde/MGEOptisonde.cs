/*
 * Parses the instrument's serial text into dewpoint, temperature and relative-humidity channels.
 * Each DoAdditionalWork call takes the text read so far: a block naming Tdew, Tmp and RH is read
 * line by line as key=value pairs, and any other text is searched for a timestamped Tdew line
 * after making sure the port runs at 38400 baud. Values not found stay at -999 and leave their
 * channel untouched, while DataSetComplete is still called once per non-empty read.
 */
using EldeTra.MVVM.Basic;
using DRASATIX.WPF.Tools.Physics;
using NLog;
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace EldeTra.MVVM.GE_Optisonde
{
    public class MGEOptisonde : MBasicInstrumentReader
    {
        public static MGEOptisonde? CreateObject(EldeTra.DataView.ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
        {
            MGEOptisonde p = new MGEOptisonde(iosp, data, debugMode);
            if (p.State == StateE.Undefined)
                p.State = StateE.Ready;

            // Returns null when the base constructor left the reader in a state other than Undefined or
            // Ready, so callers must check for null.
            return p.State == StateE.Ready ? p : null;
        }


        /// <summary>
        /// Registers three channels: dewpoint and temperature in degrees Celsius, and RH
        /// dimensionless without factor, with machine and user units alike.
        /// </summary>
        private MGEOptisonde(EldeTra.DataView.ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode) : base(data, iosp, debugMode, false, false)
        {

            data.Channels.Add(new MBasicInstrumentChannel(instruments.InstrumentGEOptisondeKey.Dewpoint.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1.0,  MBasicInstrumentChannel.TypeE.MeasuredValue));
            data.Channels.Add(new MBasicInstrumentChannel(instruments.InstrumentGEOptisondeKey.Temperature.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));
            data.Channels.Add(new MBasicInstrumentChannel(instruments.InstrumentGEOptisondeKey.RH.ToString(), new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor, false, "", 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));
        }
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        protected override void DoAdditionalWork()
        {
            string capRead = SerialPort.ReadExisting();
            capRead = capRead.Replace("\r", ""); // Remove CR

            // Empty text ends the cycle without touching any channel or calling DataSetComplete.
            if (string.IsNullOrEmpty(capRead))
                return;

            double dewValue = -999;
            double tempValue = -999;
            double rhValue = -999;

            // All three tags must be present in the same read; otherwise the text is handled by
            // the timestamped Tdew format below.
            if (capRead.Contains("Tdew") && capRead.Contains("Tmp") && capRead.Contains("RH"))
            {
                var lines = capRead.Split('\n');
                // The last piece after the final line feed is never parsed:
                // "Tdew=1.2\nTmp=20.5\nRH=40\n" splits into four pieces and only the first three
                // are read.
                for (int i = 0; i < lines.Length - 1; i++)
                {
                    try
                    {
                        if (lines[i].Contains("Tdew"))
                            dewValue = Convert.ToDouble(lines[i].Split('=')[1], CultureInfo.InvariantCulture);
                        if (lines[i].Contains("Tmp"))
                            tempValue = Convert.ToDouble(lines[i].Split('=')[1], CultureInfo.InvariantCulture);
                        if (lines[i].Contains("RH"))
                            rhValue = Convert.ToDouble(lines[i].Split('=')[1], CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else  // Use precise parsing
            {
                // When the port runs at any other rate it is closed, set to 38400 and reopened;
                // the text already read is still parsed below.
                if(SerialPort.BaudRate != 38400) // Workaround
                {
                    SerialPort.Close("xxx");
                    SerialPort.BaudRate = 38400;
                    SerialPort.Open("xxx", true);
                }


                // Matches a date, a time, then Tdew C= and a signed number; a line ending in Tdew
                // C=-12.34 gives -12.34 as the dewpoint.
                Regex rgx = new Regex(@"\d{1,2}\/\d{1,2}\/\d{4}\s*\d{1,2}:\d{1,2}:\d{1,2}\s*Tdew\s*C=(?<value>[+-]*\d*.\d*)\s*");
                var match = rgx.Match(capRead);
                if (match.Success)
                    dewValue = Convert.ToDouble(match.Groups[1].Value, CultureInfo.InvariantCulture);
            }

            if (dewValue != -999)
                _data.SetValueInUnitMachine(instruments.InstrumentGEOptisondeKey.Dewpoint.ToString(), dewValue);
            if (tempValue != -999)
                _data.SetValueInUnitMachine(instruments.InstrumentGEOptisondeKey.Temperature.ToString(), tempValue);
            if (rhValue != -999)
                _data.SetValueInUnitMachine(instruments.InstrumentGEOptisondeKey.RH.ToString(), rhValue);

            // Called even when no value was parsed, as long as some text arrived.
            _data.DataSetComplete();
        }

  
    }
}
