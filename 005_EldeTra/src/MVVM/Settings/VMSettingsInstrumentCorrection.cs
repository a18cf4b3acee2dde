using System.Collections.ObjectModel;
using System.Linq;
using DRASATIX.WPF.Tools.Command;
using EldeTra.Core;
using EldeTra.instruments;

namespace EldeTra.MVVM.Settings
{
    /// <summary>
    /// View model of one channel correction of the settings: the instrument type (an instrument's
    /// Id), serial and channel key it applies to, and its coefficients. Save writes it to its file
    /// in the correction folder and shows it in the settings tree; Delete removes both.
    /// </summary>
    public class VMSettingsInstrumentCorrection : ObservableClass
    {
        private readonly object _view;
        private InstrumentCommunication _selectedInstrumentType;
        private bool _isEdited;

        public MSettingsInstrumentCorrection Model { get; private set; }

        /// <summary>
        /// True when the correction was read from its file.
        /// </summary>
        public bool IsSaved { get; private set; }

        /// <summary>
        /// True when the correction has changes that are not saved.
        /// </summary>
        public bool IsEdited
        {
            get { return _isEdited; }
            set { _isEdited = value; RaisePropertyChanged(nameof(IsEdited)); }
        }

        /// <summary>
        /// The instruments the program knows.
        /// </summary>
        public ObservableCollection<InstrumentCommunication> InstrumentTypes { get; private set; }

        public InstrumentCommunication SelectedInstrumentType
        {
            get
            {
                return _selectedInstrumentType;
            }
            set
            {
                _selectedInstrumentType = value;
                if (Model != null && value != null)
                {
                    Model.InstrumentType = value.Id;
                }
                RaisePropertyChanged(nameof(SelectedInstrumentType));
            }
        }

        public RelayCommand RelayCommandSave { get; private set; }
        public RelayCommand RelayCommandDelete { get; private set; }

        /// <param name="view">the settings view (SettingsView) whose tree shows the corrections, held as
        /// object so that the view model also loads where WPF is absent; null where no view is</param>
        /// <param name="model">the correction; null before one is chosen</param>
        /// <param name="isSaved">the correction was read from its file</param>
        public VMSettingsInstrumentCorrection(object view, MSettingsInstrumentCorrection model, bool isSaved)
        {
            _view = view;
            Model = model;
            IsSaved = isSaved;
            InstrumentTypes = Controller.Instance.KnownCommunications;
            if (model != null)
            {
                _selectedInstrumentType = InstrumentTypes.FirstOrDefault(i => i.Id == model.InstrumentType);
            }
            RelayCommandSave = new RelayCommand(OnRunRelayCommandSave, CanExecuteRelayCommandSave);
            RelayCommandDelete = new RelayCommand(OnRunRelayCommandDelete, CanExecuteRelayCommandDelete);
        }

        /// <summary>
        /// The correction of the file; a new one when the file cannot be read.
        /// </summary>
        public MSettingsInstrumentCorrection LoadModel(string path)
        {
            return MSettingsInstrumentCorrection.Deserialize(path);
        }

        /// <summary>
        /// A correction needs its instrument type, serial and key to name its file.
        /// </summary>
        private bool CanExecuteRelayCommandSave()
        {
            return Model != null && !string.IsNullOrEmpty(Model.InstrumentType) && !string.IsNullOrEmpty(Model.SN) && !string.IsNullOrEmpty(Model.Key);
        }

        private void OnRunRelayCommandSave()
        {
            Model.Serialize();
            IsSaved = true;
            IsEdited = false;
            MGeckoSettings.Instance.MSettingsData.LoadInstrumentCorrections();
            if (_view != null)
            {
                ShowSaved();
            }
        }

        private void ShowSaved()
        {
            SettingsView view = (SettingsView)_view;
            view.UpdateTreeItems();
            view.SelectCorrection(Model.InstrumentType, Model.SN, Model.Key);
        }

        private bool CanExecuteRelayCommandDelete()
        {
            return Model != null && IsSaved;
        }

        private void OnRunRelayCommandDelete()
        {
            if (Model.Delete())
            {
                IsSaved = false;
                MGeckoSettings.Instance.MSettingsData.LoadInstrumentCorrections();
                ((SettingsView)_view).RemoveItem(new string[] { "Instruments", "Channel corrections", Model.InstrumentType, Model.SN, Model.Key }, true, "Channel corrections");
            }
        }
    }
}
