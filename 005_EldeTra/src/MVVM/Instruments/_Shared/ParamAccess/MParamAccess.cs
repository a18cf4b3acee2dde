/*
 * Models a list of labelled instrument parameters for binding. MParamBase carries a label and an
 * editable flag and raises change notifications for both. MParamAccess keeps the instrument reader
 * it was built with and an observable collection of parameters. Its constructor can fill that
 * collection with sample entries. The view model reads Params and Reader from here to show the
 * list and reach the serial port.
 */
using System.ComponentModel;
using DRASATIX.WPF.Tools.Physics;
using AlsaRel;
using Xceed.Wpf.Toolkit;
using DRASATIX.WPF.Tools.Command;
using System.Collections.ObjectModel;
using EldeTra.MVVM.Basic;

namespace EldeTra.MVVM.Instruments._Shared.ParamAccess
{
    /// <summary>
    /// Common base for list items, so one collection can hold parameters of different generic value
    /// types.
    /// </summary>
    public class MParamBase : INotifyPropertyChanged
    {
        private string _label;
        private bool _isEditable;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string Label
        {
            get
            {
                return _label;
            }

            set
            {
                // Equal values return early, so bindings get no redundant PropertyChanged event.
                if (value == _label)
                    return;
                _label = value;
                OnPropertyChanged(nameof(Label));
            }
        }

        public bool IsEditable
        {
            get
            {
                return _isEditable;
            }

            set
            {
                if (value == _isEditable)
                    return;
                _isEditable = value;
                OnPropertyChanged(nameof(IsEditable));
            }
        }

        /// <summary>
        /// Writes the field directly, so constructing an item never raises PropertyChanged.
        /// </summary>
        public MParamBase(bool isEditable = false)
        {
            _isEditable = isEditable;
        }
    }
    public class MParamAccess : INotifyPropertyChanged
    {
        /// <summary>
        /// Assigned only in the constructor; Reader has no setter, so the reader cannot be swapped
        /// later.
        /// </summary>
        private MBasicInstrumentReader _reader;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public MBasicInstrumentReader Reader
        {
            get
            {
                return _reader;
            }
        }

        /// <summary>
        /// Starts as an empty collection, so the dummy entries below can be added without a null
        /// check.
        /// </summary>
        private ObservableCollection<MParamBase> _params = new ObservableCollection<MParamBase>();

        public ObservableCollection<MParamBase> Params
        {
            get
            {
                return _params;
            }

            set
            {
                // Reference comparison: only assigning a different collection raises Params;
                // adding to or removing from the current one is reported by the collection itself.
                if (value == _params)
                    return;
                _params = value;
                OnPropertyChanged(nameof(Params));
            }
        }

        public MParamAccess(MBasicInstrumentReader reader, bool useDummyData = false)
        {
            _reader = reader;

            // Sample mode adds three entries, two with a set-point command and one read-only, all
            // with -999 placeholder readings; two share the label FrostPoint.
            if(useDummyData)
            {
                _params.Add(new MParamWithSetPoint<int>() { Label = "AutoMirrorCheck", SetPoint = -999, SetPointCommand = "amc.on=", ActualValue = -999, ActualValueCommand = "amc.on?", Unit = "Unit"});
                _params.Add(new MParamWithSetPoint<double>() { Label = "FrostPoint", SetPoint = -999.999, SetPointCommand = "fp=", ActualValue = -999.999, ActualValueCommand = "fp?", Unit = "Unit"});
                _params.Add(new MParam<double>() { Label = "FrostPoint", ActualValue = -999.999, ActualValueCommand = "fp?", Unit = "Unit"});
            }
        }
    }
}
