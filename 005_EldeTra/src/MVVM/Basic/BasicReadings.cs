/*
 * Generates serial strings made of a prefix, a dash and a number padded to at least four digits,
 * and provides the base class for instrument readers that feed a profiler. VirtualSerialNumber
 * either hands out numbers from a counter shared across the process or searches the registered
 * readers for the first label-based serial not yet taken. MBasicInstrumentReaderWithProfiler
 * builds a TemplateRecord of five profiler columns in each constructor and in
 * ForcePropertyRegistering. It then hands control to the derived class's
 * Profiler_RegisterProperties so that class can add its own columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using DRASATIX.WPF.Tools.Language;
using EldeTra.Core;
using ProfilerRecord = EldeTra.lib.PropertyCollection.Record<EldeTra.lib.PropertyWithLanguage<EldeTra.MVVM.Profiler.PropertyKeysE>>;
using ProfilerProperty = EldeTra.lib.PropertyWithLanguage<EldeTra.MVVM.Profiler.PropertyKeysE>;

namespace EldeTra.MVVM.Basic
{
    public class VirtualSerialNumber
    {
        /// <summary>
        /// Post-increments a static counter shared by all callers, so the first call returns
        /// "99-0001" and the second "99-0002"; D4 only pads, so 12345 gives "99-12345".
        /// </summary>
        public static string GetUnique()
        {
            var number = _serialForVirtualInstrument++;
            return "99-" + number.ToString("D4");
        }

        /// <summary>
        /// Counts up from 1 and returns the first label-counter serial no registered reader uses,
        /// filling gaps rather than continuing after the highest: with readers "X-0001" and
        /// "X-0003", label "X" yields "X-0002". The comparison is exact and case-sensitive.
        /// </summary>
        public static string GetUnique(string label)
        {
            // Takes one snapshot of the registered readers; readers added while the loop runs are
            // not checked.
            List<MBasicInstrumentReader> readers = Controller.Instance.BasicReaders.Select(kvp => kvp.Value).ToList();
            int counter = 0;
            string serial = String.Empty;
            do
            {
                counter++;
                serial = label + "-" + counter.ToString("D4");
            } while (readers.FirstOrDefault(r => r.ConcreteComm.Serial == serial) != null);
            return serial;
        }

        /// <summary>
        /// Starts at 1 so the first generated serial ends in 0001, and only GetUnique() changes it.
        /// </summary>
        private static uint _serialForVirtualInstrument = 1;
    }


    /// <summary>
    /// Derived readers supply Profiler_RegisterProperties and Profiler_NotificationReceived; both
    /// constructors and ForcePropertyRegistering build the same five-column template.
    /// </summary>
    public abstract class MBasicInstrumentReaderWithProfiler : MBasicInstrumentReader
    {
        /// <summary>
        /// Start is stamped with the construction time, and the last argument of each property is
        /// its column priority; DurationInSec and Status both use "d".
        /// </summary>
        protected MBasicInstrumentReaderWithProfiler(bool useNewProfiler = false)
        {
            this.UseNewProfiler = useNewProfiler;
            // TemplateRecord must exist before Profiler_RegisterProperties is called, because that
            // override runs here, before the derived constructor body, and can rely only on state
            // already set by field initializers or by this base.
            TemplateRecord = new ProfilerRecord();
            TemplateRecord.AddProperty(new ProfilerProperty(
                 MVVM.Profiler.PropertyKeysE.Start, settings.ConfigLanguage.GetGeneratorControlText("Start"), DateTime.Now.ToString(), "a"));
            TemplateRecord.AddProperty(new ProfilerProperty(
                 MVVM.Profiler.PropertyKeysE.DurationInHours, settings.ConfigLanguage.GetGeneratorControlText("DurationInHours"), "0", "b"));
            TemplateRecord.AddProperty(new ProfilerProperty(
                 MVVM.Profiler.PropertyKeysE.DurationInMin, settings.ConfigLanguage.GetGeneratorControlText("DurationInMin"), "0", "c"));
            TemplateRecord.AddProperty(new ProfilerProperty(
                 MVVM.Profiler.PropertyKeysE.DurationInSec, settings.ConfigLanguage.GetGeneratorControlText("DurationInSec"), "0", "d"));
            TemplateRecord.AddProperty(new ProfilerProperty(
                 MVVM.Profiler.PropertyKeysE.Status, settings.ConfigLanguage.GetGeneratorControlText("Status"), "Initialized", "d"));
            //                                           ^^ this priority indicates where the column is placed
            Profiler_RegisterProperties();
        }

        /// <summary>
        /// Forwards data, communication object and flags to the base reader, then builds the same
        /// template as the parameterless constructor.
        /// </summary>
        protected MBasicInstrumentReaderWithProfiler(DataView.ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode, bool useNewProfiler = false, bool todoCleanSolution_WorkaroundForHGx01 = false, bool suppressCommunication = false)
            : base(data, iosp, debugMode, todoCleanSolution_WorkaroundForHGx01, suppressCommunication)
        {
            this.UseNewProfiler = useNewProfiler;
            TemplateRecord = new ProfilerRecord();
            TemplateRecord.AddProperty(new ProfilerProperty(
                 MVVM.Profiler.PropertyKeysE.Start, settings.ConfigLanguage.GetGeneratorControlText("Start"), DateTime.Now.ToString(), "a"));
            TemplateRecord.AddProperty(new ProfilerProperty(
                 MVVM.Profiler.PropertyKeysE.DurationInHours, settings.ConfigLanguage.GetGeneratorControlText("DurationInHours"), "0", "b"));
            TemplateRecord.AddProperty(new ProfilerProperty(
                 MVVM.Profiler.PropertyKeysE.DurationInMin, settings.ConfigLanguage.GetGeneratorControlText("DurationInMin"), "0", "c"));
            TemplateRecord.AddProperty(new ProfilerProperty(
                 MVVM.Profiler.PropertyKeysE.DurationInSec, settings.ConfigLanguage.GetGeneratorControlText("DurationInSec"), "0", "d"));
            TemplateRecord.AddProperty(new ProfilerProperty(
                 MVVM.Profiler.PropertyKeysE.Status, settings.ConfigLanguage.GetGeneratorControlText("Status"), "Initialized", "d"));
            //                                           ^^ this priority indicates where the column is placed
            Profiler_RegisterProperties();
        }

        /// <summary>
        /// Discards the current template, including any columns a derived class added, and rebuilds
        /// it with a fresh Start time before letting the derived class register its properties
        /// again.
        /// </summary>
        protected void ForcePropertyRegistering()
        {
            TemplateRecord = new ProfilerRecord();
            TemplateRecord.AddProperty(new ProfilerProperty(
                 MVVM.Profiler.PropertyKeysE.Start, settings.ConfigLanguage.GetGeneratorControlText("Start"), DateTime.Now.ToString(), "a"));
            TemplateRecord.AddProperty(new ProfilerProperty(
                 MVVM.Profiler.PropertyKeysE.DurationInHours, settings.ConfigLanguage.GetGeneratorControlText("DurationInHours"), "0", "b"));
            TemplateRecord.AddProperty(new ProfilerProperty(
                 MVVM.Profiler.PropertyKeysE.DurationInMin, settings.ConfigLanguage.GetGeneratorControlText("DurationInMin"), "0", "c"));
            TemplateRecord.AddProperty(new ProfilerProperty(
                 MVVM.Profiler.PropertyKeysE.DurationInSec, settings.ConfigLanguage.GetGeneratorControlText("DurationInSec"), "0", "d"));
            TemplateRecord.AddProperty(new ProfilerProperty(
                 MVVM.Profiler.PropertyKeysE.Status, settings.ConfigLanguage.GetGeneratorControlText("Status"), "Initialized", "d"));
            //                                           ^^ this priority indicates where the column is placed
            Profiler_RegisterProperties();
        }


        
        protected abstract void Profiler_RegisterProperties();
        /// <summary>
        /// Derived readers decide how to act on a profiler record; callers may omit index, which is
        /// then 0, and step, which is then null.
        /// </summary>
        public abstract bool Profiler_NotificationReceived(ProfilerRecord setPoint, int index = 0, MVVM.Profiler.Step step = null);
        public ProfilerRecord TemplateRecord { get; set; }
        
        /// <summary>
        /// Set only by the constructors; ForcePropertyRegistering leaves it unchanged.
        /// </summary>
        public bool UseNewProfiler { get; private set; }
    }
}
