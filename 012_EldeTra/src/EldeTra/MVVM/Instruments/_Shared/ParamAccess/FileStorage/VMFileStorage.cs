/*
 * Top-level view model for the file-storage area. It exposes flags that decide which storage
 * panels are visible, plus shared status and progress objects. ShowUC turns panels on by enum
 * value, but it only ever sets flags to true, so hiding a panel needs a direct property
 * assignment. Replacing Status or Progress raises a change notification so bindings switch to the
 * new object.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace EldeTra.MVVM.Instruments._Shared.ParamAccess.FileStorage
{
    public class VMFileStorage : System.ComponentModel.INotifyPropertyChanged
    {
        #region Notigy Property Changed

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Data

        private bool _showFileStoragePF20;
        public bool ShowFileStoragePF20
        {
            get { return _showFileStoragePF20; }
            set { _showFileStoragePF20 = value; OnPropertyChanged(nameof(ShowFileStoragePF20)); }
        }

        private bool _showFileStorageXyz;
        public bool ShowFileStorageXyz
        {
            get { return _showFileStorageXyz; }
            set { _showFileStorageXyz = value; OnPropertyChanged(nameof(ShowFileStorageXyz)); }
        }

        private bool _showStatus;
        public bool ShowStatus
        {
            get { return _showStatus; }
            set { _showStatus = value; OnPropertyChanged(nameof(ShowStatus)); }
        }

        /// <summary>
        /// The public field and the property refer to the same object; assigning the field directly
        /// skips the change notification.
        /// </summary>
        public StatusInfo _status = new StatusInfo();
        public StatusInfo Status
        {
            get { return _status; }
            set { _status = value; OnPropertyChanged(nameof(Status)); }
        }

        /// <summary>
        /// Starts hidden. ShowUC does not touch it, so making progress visible is left to the
        /// caller.
        /// </summary>
        public ProgressInfo _progress = new ProgressInfo(false);
        public ProgressInfo Progress
        {
            get { return _progress; }
            set { _progress = value; OnPropertyChanged(nameof(Progress)); }
        }


        public VMFileStorage()
        { }

        #endregion Data

        /// <summary>
        /// Each listed value turns on its panel. Values without a case are ignored, duplicates just
        /// set the same flag again, and an empty list changes nothing.
        /// </summary>
        public void ShowUC(List<UserControlsE> ucs)
        {
            foreach (UserControlsE uc in ucs)
            {
                switch (uc)
                {
                    case UserControlsE.FileStoragePF20:
                        ShowFileStoragePF20 = true;
                        break;
                    case UserControlsE.FileStorageXyz:
                        ShowFileStorageXyz = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Single-value form of the list overload, with the same cases.
        /// </summary>
        public void ShowUC(UserControlsE uc)
        {
            switch (uc)
            {
                case UserControlsE.FileStoragePF20:
                    ShowFileStoragePF20 = true;
                    break;
                case UserControlsE.FileStorageXyz:
                    ShowFileStorageXyz = true;
                    break;
            }
        }
    }
}
