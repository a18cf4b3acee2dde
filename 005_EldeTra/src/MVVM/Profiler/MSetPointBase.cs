/*
 * Model for one set point row: a start time, a duration in minutes and in seconds, and a run
 * status, all marked for XmlSerializer. Each setter stores the value and raises a change event
 * under the property's own name, so bound views refresh. No setter compares old and new values, so
 * every assignment raises an event.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Language;
using System.Dynamic;

namespace EldeTra.MVVM.Profiler
{
    #region MSetPointBase

    /// <summary>
    /// MSetPointsBase is the model for a Row in the Datagrid
    /// </summary>
    [Serializable]
    public class MSetPointBase : ObservableClass
    {
        #region enums

        /// <summary>
        /// MTimeTable.NextSteps casts a record's fourth property to this enum when it picks which
        /// steps to run next.
        /// </summary>
        public enum StatusE
        {
            Initialized,
            Running,
            Completed,
            Skipped
        }
        #endregion
        
        #region members
        /// <summary>
        /// Set to local time when the object is constructed, so a new row starts at its creation
        /// moment until Start is assigned.
        /// </summary>
        private DateTime _start = DateTime.Now;
        private uint _durationInMin;
        private uint _durationInSec;
        /// <summary>
        /// Defaults to Initialized, the first member with value 0.
        /// </summary>
        private StatusE _status;
        #endregion

        #region profile properties
        
        [XmlElement("")]
        public DateTime Start
        {
            get => _start;
            set
            {
                _start = value; 
                RaisePropertyChanged("Start");
            }
        }

        [XmlElement("DurationInMin")]
        public uint DurationInMin
        {
            get => _durationInMin;
            set
            {
                _durationInMin = value; 
                RaisePropertyChanged("DurationInMin");
            }
        }

        [XmlElement("DurationInSec")]
        public uint DurationInSec
        {
            get => _durationInSec;
            set
            {
                _durationInSec = value; 
                RaisePropertyChanged("DurationInSec");
            }
        }

        [XmlElement("Status")]
        public StatusE Status
        {
            get => _status;
            set
            {
                _status = value; 
                RaisePropertyChanged("Status");
            }
        }
       
        #endregion
    }

    #endregion
}
