using System;
using System.ComponentModel;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace EldeTra.MVVM.T12
{
    /// <summary>
    /// Property-grid view of a probe with its main settings and options; the subclasses add the
    /// coefficients of one calculation mode. Every value is read from and written straight to the
    /// wrapped probe.
    /// </summary>
    [Serializable]
    [CategoryOrder("Main settings", 1)]
    [CategoryOrder("Options", 7)]
    public class T12ProbeHeader : INotifyPropertyChanged
    {
        protected T12Probe _t12Probe;

        public T12ProbeHeader(T12Probe t12Probe)
        {
            _t12Probe = t12Probe;
        }

        [Category("Main settings")]
        public string Label
        {
            get
            {
                return _t12Probe.Label;
            }
            set
            {
                // The probe raises its own IsModified when the label differs.
                _t12Probe.Label = value;
                RaisePropertyChanged("Label");
            }
        }

        [Category("Main settings")]
        [Browsable(true)]
        [DisplayName("Calculation mode")]
        [ItemsSource(typeof(T12Probe.CalcualtionModeItemsSource))]
        public CalculationMode TemperatureCalculationMode
        {
            get
            {
                return _t12Probe.TemperatureCalculationMode;
            }
            set
            {
                _t12Probe.TemperatureCalculationMode = value;
                RaisePropertyChanged("TemperatureCalculationMode");
            }
        }

        [Category("Options")]
        [ReadOnly(true)]
        public string DateLastChange
        {
            get
            {
                return _t12Probe.DateLastChange;
            }
            set
            {
                _t12Probe.DateLastChange = value;
                RaisePropertyChanged("DateLastChange");
            }
        }

        [Category("Options")]
        [Browsable(true)]
        public bool IsModified
        {
            get
            {
                return _t12Probe.IsModified;
            }
            set
            {
                _t12Probe.IsModified = value;
                RaisePropertyChanged("IsModified");
            }
        }

        /// <summary>
        /// Kept out of serialization so subscribers are not serialized along with the view.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
