/*
 * View-model types for the file-storage window: VMFileStorage holds flags that choose which
 * storage panels are visible, plus a StatusInfo and a ProgressInfo that carry status text and
 * progress-bar values. Each class implements INotifyPropertyChanged, and every setter raises the
 * event on each assignment, even when the value is unchanged, so bound views refresh. ShowUC turns
 * flags on from UserControlsE values, and nothing here turns them off.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace EldeTra.MVVM.Instruments._Shared.ParamAccess.FileStorage
{
    /// <summary>
    /// Holds one status string for binding; it starts as an empty string rather than null.
    /// </summary>
    public class StatusInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        string _status = "";
        public string Status
        {
            get => _status;
            set
            {
                _status = value;
                this.OnPropertyChanged(nameof(Status));
            }
        }

    }

    /// <summary>
    /// Progress-bar state whose defaults are hidden, a range of 0 to 1, a value of 0 and a prompt
    /// text.
    /// </summary>
    public class ProgressInfo : INotifyPropertyChanged
    {
        bool _show = false;
        string _text = "Press GO to store instrument configuration";
        int _minimum;
        int _maximum = 1;
        int _value;

        public event PropertyChangedEventHandler PropertyChanged;

        public ProgressInfo(bool show = false)
        {
            Show = show;
        }

        /// <summary>
        /// Assigning through the properties raises PropertyChanged, but no handler can be attached
        /// yet during construction.
        /// </summary>
        public ProgressInfo(bool show, string text, int minimum, int maximum, int value)
        {
            Show = show;
            Text = text;
            Minimum = minimum;
            Maximum = maximum;
            Value = value;
        }

        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public bool Show
        {
            get => _show;
            set
            {
                _show = value;
                this.OnPropertyChanged(nameof(Show));
            }
        }

        public string Text
        {
            get => _text;
            set
            {
                _text = value;
                this.OnPropertyChanged(nameof(Text));
            }
        }

        public int Minimum
        {
            get => _minimum;
            set
            {
                _minimum = value;
                this.OnPropertyChanged(nameof(Minimum));
            }
        }

        public int Maximum
        {
            get => _maximum;
            set
            {
                _maximum = value;
                this.OnPropertyChanged(nameof(Maximum));
            }
        }

        public int Value
        {
            get { return _value; }
            set
            {
                _value = value;
                this.OnPropertyChanged(nameof(Value));
            }
        }

        /// <summary>
        /// Sets Minimum, Maximum, Value and Text in that order and raises one notification per
        /// property, so SetProgress(0, 10, 5, "Saving") fires four events and leaves Value midway
        /// in the range; no check here keeps Value between Minimum and Maximum.
        /// </summary>
        public void SetProgress(int min, int max, int value, string text)
        {
            Minimum = min;
            Maximum = max;
            Value = value;
            Text = text;
        }
    }

    /// <summary>
    /// Only ShowUC raises the visibility flags in this class; ShowStatus has a setter, but nothing
    /// here sets it.
    /// </summary>
    public class VMFileStorage : INotifyPropertyChanged
    {
        bool _showFileStoragePF20;
        bool _showFileStorageXyz;
        bool _showStatus;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool ShowFileStoragePF20
        {
            get => _showFileStoragePF20;
            set
            {
                _showFileStoragePF20 = value;
                this.OnPropertyChanged(nameof(ShowFileStoragePF20));
            }
        }

        public bool ShowFileStorageXyz
        {
            get => _showFileStorageXyz;
            set
            {
                _showFileStorageXyz = value;
                this.OnPropertyChanged(nameof(ShowFileStorageXyz));
            }
        }

        public bool ShowStatus
        {
            get => _showStatus;
            set
            {
                _showStatus = value;
                this.OnPropertyChanged(nameof(ShowStatus));
            }
        }


        /// <summary>
        /// Public field behind Status; writing the field directly skips the PropertyChanged event
        /// that the property setter raises.
        /// </summary>
        public StatusInfo _status = new StatusInfo();
        public StatusInfo Status
        {
            get => _status;
            set
            {
                _status = value;
                this.OnPropertyChanged(nameof(Status));
            }
        }


        /// <summary>
        /// Starts hidden with the default prompt; replacing the whole object notifies bindings on
        /// Progress, while changes to its members notify through ProgressInfo itself.
        /// </summary>
        public ProgressInfo _progress = new ProgressInfo(false);
        public ProgressInfo Progress
        {
            get => _progress;
            set
            {
                _progress = value;
                this.OnPropertyChanged(nameof(Progress));
            }
        }
        /// <summary>
        /// Only ever sets flags to true, so repeated calls add panels and never hide one. An empty
        /// list changes nothing, duplicates are harmless, other enum values are ignored, and a null
        /// list throws in the foreach.
        /// </summary>
        public void ShowUC(List<UserControlsE> ucs)
        {
            foreach (var uc in ucs)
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
        /// Single-value form with the same switch: FileStoragePF20 sets ShowFileStoragePF20 and
        /// FileStorageXyz sets ShowFileStorageXyz.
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
