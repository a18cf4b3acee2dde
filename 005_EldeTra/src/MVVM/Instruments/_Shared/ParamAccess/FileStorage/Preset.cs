/*
 * Defines data types for parameter file storage: GoEventArgs carries an output directory together
 * with a Preset, Mapping<T> is a selectable key/label entry that can keep selection to a single
 * entry within its shared collection, and Preset is a plain settings record whose content,
 * persistency and mode use the parameter-description request enums from TelegramLib.
 */
using GalaSoft.MvvmLight;
using EldeTra.MVVM._Lib;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TelegramLib;

namespace EldeTra.MVVM.Instruments._Shared.ParamAccess.FileStorage
{
    public class GoEventArgs : System.EventArgs
    {
        public string OutputDirectory { get; set; }
        public Preset Parameters { get; set; }
    }

    public class Mapping<T> : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public T Key { get; set; }
        public string Value { get; set; }
        private bool _isSelected;
        /// <summary>
        /// When the value changes and multi-select is off, every other entry in Collection is
        /// cleared first, on deselecting as well. Each cleared entry runs this setter too, but
        /// entries already false return early, so there is no deeper recursion. Example: with A
        /// selected, setting B true clears A, then marks B.
        /// </summary>
        public bool IsSelected { get => _isSelected; set {
                if (_isSelected != value)
                {
                    if (!IsMultiSelectAllowed && Collection != null)
                    {
                        foreach (var f in Collection)
                            if (!ReferenceEquals(f, this))
                                f.IsSelected = false;
                    }

                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            } }
        public System.Collections.ObjectModel.ObservableCollection<Mapping<T>> Collection { get; set; }
        public bool IsMultiSelectAllowed { get; set; }

        public Mapping(System.Collections.ObjectModel.ObservableCollection<Mapping<T>> collection,
            bool isMultiSelectAllowed,
            T key, 
            string value, bool isSelected = false)
        {
            Key        = key;
            Value      = value;
            // IsSelected is set before Collection, so creating an entry as selected never clears
            // its siblings.
            IsSelected = isSelected;
            Collection = collection;
            IsMultiSelectAllowed = isMultiSelectAllowed;
        }
    }


    /// <summary>
    /// Plain property bag with no change notifications; Persistencies is not created here, so it is
    /// null until assigned.
    /// </summary>
    public class Preset
    {
        public string Label { get; set; }
        public bool IsEditAllowed { get; set; }
        public string FullCode { get; set; }
        public bool Recursive { get; set; }
        public string UserPassword { get; set; }
        public DataGetParamDescriptionReqV1.ContentE Content { get; set; }
        public List<DataGetParamDescriptionReqV1.PersistencyE> Persistencies { get; set; }
        public DataGetParamDescriptionReqV1.ModeE Mode { get; set; }
    }

}
