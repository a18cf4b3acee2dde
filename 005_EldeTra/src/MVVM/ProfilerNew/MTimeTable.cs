/*
 * Holds the profile steps and picks the ones that run next. Steps come either from set-point
 * property records (SetPoint filled) or from an IProfilerData's ObservableRecords (Record filled,
 * SetPoint null). Each NextStep/NextSteps pair reads only one of those two sources, keyed by its
 * own status enum. NextSteps returns every step with the given status that shares the earliest
 * start time.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

using EldeTra.lib.PropertyCollection;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using EldeTra.MVVM.Profiler;

using DRASATIX.WPF.Tools.Command;

namespace EldeTra.MVVM.ProfilerNew
{
    public class MTimeTable
    {
        public ObservableCollection<Step> Steps { get; set; }

        public MTimeTable(MBasicInstrumentReaderWithProfiler basicInstrumentReader, PropertyRecords<Record<lib.PropertyWithLanguage<PropertyKeysE>>> propertyRecords, IProfilerData profilerData = null)
        {
            Steps = new ObservableCollection<Step>();

            // Without profilerData, each property record becomes a step. With it, profilerData's
            // records are used instead, and propertyRecords only serves as each step's Profile.
            if (profilerData == null)
            {
                foreach (var r in propertyRecords.Records)
                    Steps.Add(new Step { Profile = propertyRecords, Reader = basicInstrumentReader, SetPoint = r });
            }
            else
            {
                foreach (ObservableRecord r in profilerData.Records.Records)
                {
                    Steps.Add(new Step { Profile = propertyRecords, Reader = basicInstrumentReader, SetPoint = null, Record = r });
                }
            }
        }

        /// <summary>
        /// Appends one step per record of the profile. Adding the same profile twice gives
        /// duplicate steps, and Remove then drops both sets.
        /// </summary>
        public void Add(PropertyRecords<Record<lib.PropertyWithLanguage<PropertyKeysE>>> profile, MBasicInstrumentReaderWithProfiler reader)
        {
            foreach (var r in profile.Records)
            {
                Steps.Add(new Step { SetPoint = r, Profile = profile, Reader = reader });
            }

        }

        public void Remove(PropertyRecords<Record<lib.PropertyWithLanguage<PropertyKeysE>>> profile)
        {
            // Walks backwards so that RemoveAt does not shift unchecked items into an index
            // already passed.
            for (int i = Steps.Count - 1; i >= 0; i--)
            {
                if (Steps[i].Profile == profile)
                {
                    Steps.RemoveAt(i);
                }
            }
        }

        public Step NextStep(MSetPointBase.StatusE status)
        {
            var ns = NextSteps(status);
            // Gives null when no step matches, via ?. on the null that NextSteps returns.
            return ns?.FirstOrDefault();
        }

        // liefert IEnumarable mit allen Steps mit derselben Time (zeitgleich)
        public System.Collections.Generic.IEnumerable<Step> NextSteps(MSetPointBase.StatusE status)
        {
            // Example: matching steps starting at 10:00, 10:00 and 10:05 give the two 10:00 steps.
            // The method returns null, not an empty sequence, when nothing matches.
            if (Steps is null)
                return null;
            // Reads the start time and the status at their PropertyKeysE positions; steps without a
            // SetPoint throw here.
            System.Collections.Generic.IEnumerable<Step> newsteps = Steps.Where(s => (int)s.SetPoint.Properties[(int)PropertyKeysE.Status].Value == (int)status).OrderBy(s => (DateTime)s.SetPoint.Properties[(int)PropertyKeysE.Start].Value);
            if (newsteps.Count() == 0) return null;

            var time = (DateTime)newsteps.FirstOrDefault().SetPoint.Properties[(int)PropertyKeysE.Start].Value;
            // The result stays a deferred query that is filtered again when enumerated. A step
            // whose status or start changes before then drops out, while the compared time stays
            // fixed.
            newsteps = newsteps.Where(s => (DateTime)s.SetPoint.Properties[(int)PropertyKeysE.Start].Value == time);

            return newsteps;
        }

        public Step NextStep(StatusE status)
        {
            var ns = NextSteps(status);
            return ns?.FirstOrDefault();
        }

        // liefert IEnumarable mit allen Steps mit derselben Time (zeitgleich)
        public System.Collections.Generic.IEnumerable<Step> NextSteps(StatusE status)
        {
            if (Steps is null)
                return null;
            // Same selection as the overload above, but status and start are read through each
            // step's Record, which matches steps built from profilerData.
            System.Collections.Generic.IEnumerable<Step> newsteps = Steps.Where(s => (StatusE)s.Record.GetProperty(PropertyKeysE.Status).Value == status).OrderBy(s => (DateTime)s.Record.GetProperty(PropertyKeysE.Start).Value);
            if (newsteps.Count() == 0) return null;

            var time = (DateTime)newsteps.FirstOrDefault().Record.GetProperty(PropertyKeysE.Start).Value;
            newsteps = newsteps.Where(s => (DateTime)s.Record.GetProperty(PropertyKeysE.Start).Value == time);

            return newsteps;
        }

    }
}
