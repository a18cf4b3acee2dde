using DRASATIX.WPF.Tools.Command;

namespace EldeTra.MVVM.Basic
{
    /// <summary>
    /// Observable double class for use as list row in DataGrid
    /// </summary>
    public class ObservableDouble : ObservableClass
    {
        /// <summary>
        /// One value per row, so a DataGrid can bind and edit each entry on its own.
        /// </summary>
        private double _value;

        /// <summary>
        /// The value
        /// </summary>
        public double Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                RaisePropertyChanged("Value");
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ObservableDouble()
        {
        }
    }
}
