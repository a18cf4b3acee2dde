/*
 * Evaluates a Python script as a calculated value for a virtual Python instrument. DoCalculation
 * collects, as strings keyed by title, the SI value of every selected channel the reader can
 * resolve and the value of every configured constant. It then runs the script file named after the
 * source model's serial in the reader's settings folder and returns its result.
 */
using System;
using System.Collections.Generic;
using DRASATIX.WPF.Tools.Physics;
using NLog;
using NLog.Config;
using NLog.Targets;
using EldeTra.MVVM.Basic;
using EldeTra.lib;
using System.Windows.Threading;
using EldeTra.DataView;
using EldeTra.MVVM.Virtual.VirtualBase;

namespace EldeTra.MVVM.Virtual.VirtualPython
{
    class MVirtualPythonCalculatedValueDeviation : MBasicInstrumentCalculatedValue
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly MVirtualBaseReader _reader;


        public MVirtualPythonCalculatedValueDeviation(MVirtualBaseReader reader, string key) 
            : base(key, reader.Data, String.Empty)
        {
            _reader = reader;
        }


        /// <summary>
        /// Each property looks the channel up on every access, so it can be null when the reader
        /// does not resolve that title.
        /// </summary>
        public MBasicInstrumentChannel Channel1 { get { return _reader.GetChannel("Channel 1"); } }
        public MBasicInstrumentChannel Channel2 { get { return _reader.GetChannel("Channel 2"); } }
        public MBasicInstrumentChannel Channel3 { get { return _reader.GetChannel("Channel 3"); } }
        public MBasicInstrumentChannel Channel4 { get { return _reader.GetChannel("Channel 4"); } }
        public MBasicInstrumentChannel Channel5 { get { return _reader.GetChannel("Channel 5"); } }


        public double? Constant1 { get { return _reader.GetConstant("Constant 1"); } }
        public double? Constant2 { get { return _reader.GetConstant("Constant 2"); } }
        public double? Constant3 { get { return _reader.GetConstant("Constant 3"); } }
        public double? Constant4 { get { return _reader.GetConstant("Constant 4"); } }
        public double? Constant5 { get { return _reader.GetConstant("Constant 5"); } }


        protected override double DoCalculation()
        {
            double result;

            try
            {
                Dictionary<string, string> dict = new Dictionary<string, string>();

                // Add channels
                foreach (MVirtualBaseSettings.Selected channelSelection in ((this.SourceModel.Owner as MVirtualBaseReader).Model.SelectedChannels))
                {
                    // Selected channels the reader cannot resolve are skipped, so the script
                    // receives no entry for them.
                    if (_reader.GetChannel(channelSelection.Title) != null)
                    {
                       // Kanalwert im pyhton script in SI-Einheit zur verfügung stellen
                       string value = _reader.GetChannel(channelSelection.Title).Owner.Reader.Data.GetValueInUnitSI(channelSelection.Channel.Key).ToString();

                        // A second selection with the same title makes Dictionary.Add throw, and
                        // the catch below then returns -999 for the whole calculation.
                        dict.Add(channelSelection.Title, value);
                    }
                }

                // Add values of "Constant"
                foreach (MVirtualBaseSettings.Constant constant in (this.SourceModel.Owner as MVirtualBaseReader).Model.Constants)
                {                  
                    dict.Add(constant.Title, _reader.GetConstant(constant.Title).ToString());
                }

                // Example: a serial of 12 gives the file VDPython_12.py in the settings folder. A
                // reader that is not an MVirtualPythonReader makes the cast yield null; the
                // resulting exception, like any other here, ends in the catch and yields -999.
                result = DRASATIX.WPF.Tools.Scripting.PythonWrapper.ExecuteFile(System.IO.Path.Combine( ( _reader as MVirtualPythonReader).SettingsFolder ,"VDPython_" + this.SourceModel.Serial + ".py"), dict);
            }
            catch(Exception)
            {
                 result = -999;
            }

            return result;
        }
      
    }
}
