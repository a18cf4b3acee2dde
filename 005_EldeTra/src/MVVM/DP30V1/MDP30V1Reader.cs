/*
 * Reads dew point values from a serial line. CreateObject builds the reader and returns it only in
 * Ready state. The constructor registers a single dew point channel in degrees Celsius and adds
 * the mini terminal when a main window exists. Each DoAdditionalWork call takes the buffered text,
 * keeps the last value frame in it and writes that frame's number to the channel.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.MVVM.Basic;
using DRASATIX.WPF.Tools.Communication;
using DRASATIX.WPF.Tools.Physics;

namespace EldeTra.MVVM.DP30V1
{
    public class MDP30V1Reader : MBasicInstrumentReader
    {

        public static MDP30V1Reader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
        {
            MDP30V1Reader reader = new MDP30V1Reader(iosp, data, debugMode);
            // A freshly built reader reporting Undefined is treated as usable and set to Ready; any
            // other non-Ready state yields null.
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

        private MDP30V1Reader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode) : base(data, iosp, debugMode, false, false)
        {
     
            // The channel key is the dew point name. Machine and user unit are both Celsius with
            // factor 1.0, so the stored and the shown unit are the same.
            data.Channels.Add(new MBasicInstrumentChannel(
                InstrumentDP30V1Key.DewPoint.ToString(),
                new OwnerInfo(this),
                DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Temperature,
                DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInCelsius,            // Machine
                DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInCelsius,            // User
                false,
                "",
                1.0,
                MBasicInstrumentChannel.TypeE.MeasuredValue
                ));

            // The menu exists only where the program's main window is.
            if (Core.Controller.Instance.HasMainWindow)
            {
                AddMiniTerm();
            }
        }

        protected override void DoAdditionalWork()
        {
            // Everything that has arrived since the last call is taken at once, so the text may
            // hold several frames.
            string readout = SerialPort.ReadExisting();
            Regex regex = new Regex("(\\*[+-]\\d*.\\d*\\\\r)(?!.*\\\\)");
            Match match = regex.Match(readout);
            // RightToLeft makes the match the last frame in the text. For "*+12.50\r*-03.25\r" it
            // finds "*-03.25\r", the replacements turn that into "-03.25", and the parse gives
            // -3.25.
            Regex regex2 = new Regex("\\*[+-]\\d*.\\d*\\r", RegexOptions.RightToLeft);
            string value = regex2.Match(readout).Value.Replace("*", "").Replace("\r", "");
            // When no value is found or parsing fails, nothing is written to the channel.
            double result = -999.999;
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                _data.SetValueInUnitMachine(InstrumentDP30V1Key.DewPoint.ToString(), result);
            }
        }
    }
}
