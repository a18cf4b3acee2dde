/*
 * Bindable holder for a single status string that starts empty and raises PropertyChanged on every
 * assignment, even when the new text equals the old one.
 */
using System.Runtime.CompilerServices;

namespace EldeTra.MVVM.Instruments._Shared.ParamAccess.FileStorage
{
    public class StatusInfo : System.ComponentModel.INotifyPropertyChanged
    {
        public StatusInfo() { }

        #region Notigy Property Changed

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Data

        /// <summary>
        /// Starts as an empty string rather than null, so bindings read an empty text before the
        /// first status arrives.
        /// </summary>
        private string _status = "";
        public string Status
        {
            get { return _status; }
            set { _status = value; OnPropertyChanged(nameof(Status)); }
        }

        #endregion Data
    }
}
