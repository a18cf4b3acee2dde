/*
 * Flattens one or more profiles, each a collection of records, into a single list of Steps. Each
 * step links one record to its profile and to an instrument reader. Profiles are added and removed
 * as whole units, matched by the profile object. NextSteps filters by the status in property 3 and
 * orders by the start time in property 0. It then returns every step that shares the earliest
 * start, so those steps can run in parallel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EldeTra.lib;
using EldeTra.lib.PropertyCollection;
using EldeTra.MVVM.Basic;

namespace EldeTra.MVVM.Profiler
{
    public class MTimeTable
    {
        #region properties
        /// <summary>
        /// Holds steps from every profile in insertion order; NextSteps sorts its own view and
        /// leaves this order unchanged.
        /// </summary>
        public ObservableCollection<Step> Steps { get; set; }
        #endregion

        #region constructors
        /// <summary>
        /// Builds one step per record, the same way Add does.
        /// </summary>
        public MTimeTable(MBasicInstrumentReaderWithProfiler basicInstrumentReader, PropertyRecords<Record<PropertyWithLanguage<PropertyKeysE>>> propertyRecords)
        {
            Steps = new ObservableCollection<Step>();

            foreach (var record in propertyRecords.Records)
            {
                Steps.Add((new Step()
                {
                    Profile = propertyRecords,
                    Reader = basicInstrumentReader,
                    SetPoint = record
                }));
            }
        }
        #endregion
        #region public methods

        /// <summary>
        /// Has no duplicate check: adding the same profile twice gives two steps per record, and
        /// Remove then drops both.
        /// </summary>
        public void Add(PropertyRecords<Record<PropertyWithLanguage<PropertyKeysE>>> profile,
            MBasicInstrumentReaderWithProfiler reader)
        {
            foreach (var record in profile.Records)
            {
                Steps.Add((new Step()
                {
                    SetPoint = record,
                    Profile = profile,
                    Reader = reader
                }));
            }
        }

        public void Remove(PropertyRecords<Record<PropertyWithLanguage<PropertyKeysE>>> profile)
        {
            // Walks backwards so RemoveAt only shifts items already checked; with 5 steps,
            // removing index 2 moves indices 3 and 4, which were visited first.
            for (int i = Steps.Count - 1; i >= 0; i--)
            {
                if (Steps[i].Profile == profile)
                {
                    Steps.RemoveAt(i);
                }
            }
        }


        /// <summary>
        /// Returns one step from the earliest-start group, or null when none has the given status.
        /// </summary>
        public Step NextStep(MSetPointBase.StatusE status)
        {
            // find the step with the earliest start time
            IEnumerable<Step> steps = NextSteps(status);

            
            if (steps == null) return null;
            return steps.FirstOrDefault();
        }

        public IEnumerable<Step> NextSteps(MSetPointBase.StatusE status)
        {
            if (Steps == null) return null;
            // only steps with the correct state are sorted by start 
            IEnumerable<Step> steps = Steps.Where(s => (MSetPointBase.StatusE) s.SetPoint.Properties[3].Value == status)
                .OrderBy(s => (DateTime) s.SetPoint.Properties[0].Value);

            // if no step with that state, return null
            if (steps.Count() == 0) return null;

            // this is the first starttime
            DateTime start = (DateTime)steps.FirstOrDefault().SetPoint.Properties[0].Value;
            // select steps with the same start time, this is a list of actors to be executed in parallel
            steps = steps.Where(s => (DateTime)s.SetPoint.Properties[0].Value == start);
                
            // The query is lazy and runs against Steps each time it is enumerated. Example:
            // Initialized steps starting 10:00, 10:00 and 10:05 yield the two 10:00 steps. The
            // casts throw if property 0 is not a DateTime or property 3 is not a StatusE.
            return steps;
        }
        #endregion




    }
}
