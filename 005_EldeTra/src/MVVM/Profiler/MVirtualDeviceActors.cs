/*
 * Observable model with a step counter and a start and stop time, each raising a change event when
 * set. A new instance starts at step 0, begins now and stops sixty minutes later.
 */
using System;
using DRASATIX.WPF.Tools.Command;

namespace EldeTra.MVVM.Profiler
{
    public class MVirtualDeviceActors : ObservableClass
    {
        #region members
        private int _step;
        private DateTime _startTime;
        private DateTime _stopTime;
        #endregion

        #region properties
        public int Step
        {
            get => _step;
            set
            {
                _step = value; 
                RaisePropertyChanged("Step");
            }
        }
        
        public DateTime StartTime
        {
            get => _startTime;
            set
            {
                _startTime = value; 
                RaisePropertyChanged("StartTime");
            }
        }
        
        public DateTime StopTime
        {
            get => _stopTime;
            set
            {
                _stopTime = value; 
                RaisePropertyChanged("StopTime");
            }
        }
        #endregion

        #region constructors

        public MVirtualDeviceActors()
        {
            _step = 0;
            _startTime = DateTime.Now;
            // Derived from the same captured value, so the gap is exactly 60 minutes; the setters
            // do not keep StopTime after StartTime.
            _stopTime = _startTime.AddMinutes(60);
        }
        #endregion

    }
}
