/*
 * Bindable progress state for a transfer: a visibility flag, a status text and a min/max/value
 * range. Every setter raises PropertyChanged for its own property, so a bound view updates as each
 * field changes. SetProgress updates the four data fields together but still raises four separate
 * notifications.
 */
using System.Runtime.CompilerServices;

namespace EldeTra.MVVM.Instruments._Shared.ParamAccess.FileStorage
{
    public class ProgressInfo : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Leaves the text at its prompt default and the range at 0 to 1 with value 0, so a bound
        /// bar starts empty.
        /// </summary>
        public ProgressInfo(bool show = false)
        {
            Show = show;
        }

        public ProgressInfo(bool show, string text, int minimum, int maximum, int value)
        {
            Show = show;
            Text = text;
            Minimum = minimum;
            Maximum = maximum;
            Value = value;
        }

        #region Notigy Property Changed

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Data

        private bool _show;
        public bool Show
        {
            get { return _show; }
            set { _show = value; OnPropertyChanged(nameof(Show)); }
        }

        /// <summary>
        /// Prompt shown until a run reports progress or a result.
        /// </summary>
        private string _text = "Press GO to store instrument configuration";
        public string Text
        {
            get { return _text; }
            set { _text = value; OnPropertyChanged(nameof(Text)); }
        }

        private int _minimum;
        public int Minimum
        {
            get { return _minimum; }
            set { _minimum = value; OnPropertyChanged(nameof(Minimum)); }
        }

        /// <summary>
        /// A default of 1 keeps the range non-empty (0 to 1) until real bounds are supplied.
        /// </summary>
        private int _maximum = 1;
        public int Maximum
        {
            get { return _maximum; }
            set { _maximum = value; OnPropertyChanged(nameof(Maximum)); }
        }

        private int _value = 0;
        public int Value
        {
            get { return _value; }
            set { _value = value; OnPropertyChanged(nameof(Value)); }
        }

        /// <summary>
        /// Minimum and Maximum are assigned before Value, so a bound range control sees the new
        /// bounds before the new position; Text changes last.
        /// </summary>
        public void SetProgress(int min, int max, int value, string text)
        {
            Minimum = min;
            Maximum = max;
            Value = value;
            Text = text;
        }

        #endregion Data
    }
}
