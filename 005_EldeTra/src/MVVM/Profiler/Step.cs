/*
 * Plain holder linking one set point record to the profile it came from and to a reader.
 * MTimeTable matches steps on Profile for removal and reads SetPoint for scheduling.
 */
using EldeTra.lib;
using EldeTra.lib.PropertyCollection;
using EldeTra.MVVM.Basic;
using DRASATIX.WPF.Tools.Command;

namespace EldeTra.MVVM.Profiler
{
    #region class Step

    public class Step
    {
        #region public
        public Record<PropertyWithLanguage<PropertyKeysE>> SetPoint { get; set; }
        public PropertyRecords<Record<PropertyWithLanguage<PropertyKeysE>>> Profile { get; set; }
        public MBasicInstrumentReaderWithProfiler Reader { get; set; }
        /// <summary>
        /// MTimeTable never assigns this property, so it stays null for steps built there.
        /// </summary>
        public ObservableRecord Record { get; set; }
        #endregion
    }

    #endregion
}
