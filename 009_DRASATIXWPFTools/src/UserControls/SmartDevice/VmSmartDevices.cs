/*
 * Shows the parameters of smart devices as one flat, bindable list of VmParameter rows, and wraps
 * the device operations of an MSmartDevices model in WPF commands. Each command sets IsReady to
 * false and calls the model, collecting problems in a ProgressMessages instance. It then either
 * rebuilds the rows from Model.SmartDevices or shows the errors, and finally sets IsReady back to
 * true. Read, write, erase and initialize run on a worker task, while clear and export run inline.
 * Selecting a device reloads Architectures, from which SelectedArchitecture is chosen for
 * InitializeCommand.
 */
using DRASATIX.WPF.Tools.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Syncfusion.Data.Extensions;
using TelegramLib;
using static TelegramLib.TelegramCommunication;

namespace DRASATIX.WPF.Tools.UserControls.SmartDevice
{
    public class VmSmartDevices : INotifyPropertyChanged
    {
        #region parameter viewModel class
        /// <summary>
        /// One grid row: a single SmartDeviceInfo tagged with the destination, board label and port
        /// of the device that owns it.
        /// </summary>
        public class VmParameter : INotifyPropertyChanged
        {
            /// <summary>
            /// Row flag; UpdateParameterList resets it to false when it reuses a row, and nothing
            /// here sets it to true.
            /// </summary>
            private bool _old;
            private string _instrument;
            private string _boardLabel;
            private string _port;
            private TelegramLib.SmartDeviceInfo _parameter;

            #region INotifyPropertyChangedMembers
            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// Shared raiser for the setters and for the forwarded names in
            /// Parameter_PropertyChanged.
            /// </summary>
            protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            #endregion

            public bool Old
            {
                get => _old;
                set
                {
                    if (value == _old)
                        return;

                    _old = value;
                    OnPropertyChanged(nameof(Old));
                }
            }

            public string Instrument
            {
                get => _instrument;
                set
                {
                    if (value == _instrument)
                        return;

                    _instrument = value;
                    OnPropertyChanged(nameof(Instrument));
                }
            }

            public string BoardLabel
            {
                get => _boardLabel;
                set
                {
                    if (value == _boardLabel)
                        return;

                    _boardLabel = value;
                    OnPropertyChanged(nameof(BoardLabel));
                }
            }

            public string Port
            {
                get => _port;
                set
                {
                    if (value == _port)
                        return;

                    _port = value;
                    OnPropertyChanged(nameof(Port));
                }
            }

            public TelegramLib.SmartDeviceInfo Parameter
            {
                get => _parameter;
                set
                {
                    // Compares by reference, so assigning a different but equal SmartDeviceInfo
                    // still raises a change.
                    if (ReferenceEquals(value, _parameter))
                        return;

                    _parameter = value;
                    OnPropertyChanged(nameof(Parameter));
                }
            }


            /// <summary>
            /// The parameter argument must not be null, because the constructor subscribes to its
            /// PropertyChanged event straight after assigning it.
            /// </summary>
            public VmParameter(string destination, string boardLabel, string uniqueId, TelegramLib.SmartDeviceInfo parameter)
            {
                Instrument = destination;
                BoardLabel = boardLabel;
                Port = uniqueId;
                Parameter = parameter;

                // The subscription is made on the object passed in here; the setter above does not
                // move it to a later assigned Parameter.
                Parameter.PropertyChanged += Parameter_PropertyChanged;
            }

            /// <summary>
            /// Forwards any change of the wrapped SmartDeviceInfo as notifications for these fixed
            /// names, whatever property actually changed. Bindings keyed on those names then
            /// refresh through the row.
            /// </summary>
            private void Parameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                OnPropertyChanged("Name");
                OnPropertyChanged("Value");
                OnPropertyChanged("DataType");
                OnPropertyChanged("Description");
                OnPropertyChanged("IsReadOnly");
                OnPropertyChanged("IsMandatory");
                OnPropertyChanged("IsOptional");
            }
        }
        #endregion

        #region Events (& triggers)
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Members
        /// <summary>
        /// Backing field for Model; SelectedSmartDevice reads it directly when loading
        /// architectures.
        /// </summary>
        private MSmartDevices _model;
        private ObservableCollection<SmartDeviceArchitecture> _architectures;
        private TelegramLib.TelegramCommunication.SmartDevice _selectedSmartDevice;
        #endregion

        #region Properties
        /// <summary>
        /// Gate shared by every CanExecute method. Each setter call raises the change and asks WPF
        /// to requery commands, so buttons disable while an operation runs and enable again once it
        /// finishes.
        /// </summary>
        public bool IsReady { get { return _isReady; } set { _isReady = value; OnPropertyChanged(nameof(IsReady)); CommandManager.InvalidateRequerySuggested(); } }
        public MSmartDevices Model
        {
            get { return _model; }
            set
            {
                // No equality check, so every assignment raises a change, even when the same
                // instance is set again.
                _model = value;
                OnPropertyChanged(nameof(Model));
            }
        }
        public ObservableCollection<SmartDeviceArchitecture> Architectures 
        { 
            get { return _architectures; } 
            set 
            { 
                _architectures = value;
                OnPropertyChanged(nameof(Architectures));
            } 
        }
        public TelegramLib.TelegramCommunication.SmartDevice SelectedSmartDevice 
        {
            get { return _selectedSmartDevice; }
            set
            {
                _selectedSmartDevice = value;
                // Needs _model to be set whenever a non-null device is selected. Clearing the
                // selection sets Architectures to null rather than to an empty collection.
                Architectures = (_selectedSmartDevice != null) ? _model.GetArchitectures(_selectedSmartDevice.Destination) : null;

                OnPropertyChanged(nameof(SelectedSmartDevice));
            }
        }

        /// <summary>
        /// Plain auto-property that raises no change; CanExecuteInitialize reads it when commands
        /// are requeried.
        /// </summary>
        public SmartDeviceArchitecture SelectedArchitecture { get; set; }

        #region Commands

        #region Read all

        public RelayCommand<string> ReadAllCommand { get; set; }

        protected bool CanExecuteReadAll(string obj)
        {
            return (IsReady) && (Model != null);
        }

        /// <summary>
        /// Whole-model read that always passes false for skipHeadProgress.
        /// </summary>
        protected async void ExecuteReadAll(string obj)
        {
            ExecuteReadAll(obj, false);
        }

        private async void ExecuteReadAll(string obj, bool skipHeadProgress)
        {
            IsReady = false;

            ProgressMessages messages = new ProgressMessages();
            // The model call runs on a thread-pool task; the code after the await builds the rows
            // and shows messages.
            await Task.Run(() => { Model.ReadAll(messages, skipHeadProgress); });

            // On success, the rows are rebuilt from the model's fresh device list. On failure, the
            // rows are left as they were and only the messages are shown.
            if (!messages.HasErrors)
            {
                UpdateParameterList();
            }
            else
            {
                Model.ProgressInfo.ShowMessageBox(messages);
            }

            IsReady = true;
        }
        #endregion

        #region Read

        public RelayCommand<string> ReadCommand { get; set; }

        protected bool CanExecuteRead(string obj)
        {
            // Also requires a selected device, since the read targets its destination, board label
            // and port.
            return (_isReady) && (Model != null) && (SelectedSmartDevice != null);
        }

        protected async void ExecuteRead(string obj)
        {
            IsReady = false;

            ProgressMessages messages = new ProgressMessages();

            // The two trailing flags are passed as false here, while the write, erase and
            // initialize calls pass true and false.
            await Task.Run(() => { Model.Read(SelectedSmartDevice.Destination, SelectedSmartDevice.BoardLabel, SelectedSmartDevice.Port, messages, false, false); });

            // Only rows of the selected device are refreshed or added; rows of other devices are
            // left alone.
            if (!messages.HasErrors)
            {
                UpdateParameterListSingleDevice();
            }

            if (messages.HasErrors)
            {
                Model.ProgressInfo.ShowMessageBox(messages);
            }

            IsReady = true;
        }
        #endregion

        #region Write all
        public RelayCommand<string> WriteAllCommand { get; set; }

        protected bool CanExecuteWriteAll(string obj)
        {
            // Requires at least one smart device in the model, so an empty model disables
            // WriteAll.
            return (IsReady) && (Model != null) && (Model.SmartDevices.Count > 0);
        }

        protected async void ExecuteWriteAll(string obj)
        {
            // Unlike the other commands, the message collector is created before IsReady is
            // cleared; the order makes no difference here.
            ProgressMessages messages = new ProgressMessages();
            IsReady = false;

            await Task.Run(() => { Model.WriteAll(messages, true, false); });

            if (!messages.HasErrors)
            {
                UpdateParameterList();
            }
            else
            {
                Model.ProgressInfo.ShowMessageBox(messages);
            }

            IsReady = true;
        }
        #endregion

        #region Write
        public RelayCommand<string> WriteCommand { get; set; }

        protected bool CanExecuteWrite(string obj)
        {
            return (_isReady) && (Model != null) && (SelectedSmartDevice != null);
        }

        protected async void ExecuteWrite(string obj)
        {
            IsReady = false;
            ProgressMessages messages = new ProgressMessages();

            // The whole device object is handed to the model, not just its identifying strings.
            await Task.Run(() => { Model.Write(SelectedSmartDevice, messages, true, false); });

            if (!messages.HasErrors)
            {
                UpdateParameterListSingleDevice();
            }
            else
            {
                Model.ProgressInfo.ShowMessageBox(messages);
            }

            IsReady = true;
        }
        #endregion

        #region Erase
        public RelayCommand<string> EraseCommand { get; set; }

        protected bool CanExecuteErase(string obj)
        {
            return (_isReady) && (Model != null) && (SelectedSmartDevice != null);
        }

        protected async void ExecuteErase(string obj)
        {
            IsReady = false;
            ProgressMessages messages = new ProgressMessages();

            // Drops the device's rows and clears its model parameter list before the erase. The UI
            // loses them even if the erase later fails.
            RemoveParameters(SelectedSmartDevice.Port);

            await Task.Run(() =>
            {
                // Erase re-initializes the device with an architecture whose model is
                // "EmptySmartDevice" and whose version is 0.
                SmartDeviceArchitecture emptyArchitecture = new SmartDeviceArchitecture()
                {
                    Model = "EmptySmartDevice",
                    Version = 0
                };

                Model.Initialize(SelectedSmartDevice, emptyArchitecture, messages, true, false);
            });

            if (!messages.HasErrors)
            {
                UpdateParameterListSingleDevice();
            }
            else
            {
                Model.ProgressInfo.ShowMessageBox(messages);
            }

            IsReady = true;
        }
        #endregion

        #region Clear
        public RelayCommand<string> ClearCommand { get; set; }

        protected bool CanExecuteClear(string obj)
        {
            // Clear and Export are enabled by row count and require Model.
            return (IsReady) && (Model != null) && (Parameters.Count > 0);
        }

        /// <summary>
        /// Runs inline on the calling thread. Parameters is emptied even when Model.Clear reports
        /// errors, and those errors are shown afterwards.
        /// </summary>
        protected void ExecuteClear(string obj)
        {
            ProgressMessages messages = new ProgressMessages();

            IsReady = false;

            Model.Clear(messages, false);
            Parameters.Clear();

            if (messages.HasErrors)
            {
                Model.ProgressInfo.ShowMessageBox(messages);
            }

            IsReady = true;
        }
        #endregion

        #region Export commands
        public RelayCommand<string> ExportCommand { get; set; }

        protected bool CanExecuteExport(string obj)
        {
            // Same gate as Clear: there must be at least one row to export.
            return (IsReady) && (Model != null) && (Parameters.Count > 0);
        }

        protected void ExecuteExport(string obj)
        {
            ProgressMessages messages = new ProgressMessages();

            IsReady = false;

            // The model reports the path it wrote to through filename, and the success box shows
            // that path.
            Model.Export(messages, false, out string filename);

            if (!messages.HasErrors)
            {
                MessageBox.Show("Successfully written to:" + System.Environment.NewLine + filename,
                    "Export SmartDevice parameters", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                Model.ProgressInfo.ShowMessageBox(messages);
            }

            IsReady = true;
        }
        #endregion

        #region Initialize

        public RelayCommand<string> InitializeCommand { get; set; }
        protected bool CanExecuteInitialize(string obj)
        {
            // The only command that also needs SelectedArchitecture. That property raises no
            // change, so the button state follows the next requery, such as the one from the
            // IsReady setter.
            return (_isReady) && (Model != null) && (SelectedSmartDevice != null) && (SelectedArchitecture != null);
        }
        protected async void ExecuteInitialize(string obj)
        {
            IsReady = false;
            ProgressMessages messages = new ProgressMessages();
            // Same pre-clear as erase, so the device's old parameters disappear before the new
            // architecture is applied.
            RemoveParameters(SelectedSmartDevice.Port);
            await Task.Run(() => { Model.Initialize(SelectedSmartDevice, SelectedArchitecture, messages, true, false); });

            if (!messages.HasErrors)
            {
                // Removes the device's rows again after the model call, then re-adds them from the
                // model and re-sorts. Rows of the initialized device therefore move after the rows
                // of other devices before sorting puts ports back in order.
                RemoveParametersInListSingleDevice();
                UpdateParameterListSingleDevice();
                SortParameterList();
            }
            else
            {
                Model.ProgressInfo.ShowMessageBox(messages);
            }

            IsReady = true;
        }
        #endregion

        #endregion

        /// <summary>
        /// Initialized at construction and never replaced in the code shown, so bindings keep the
        /// same collection. All updates go through Clear, Add and Remove.
        /// </summary>
        public ObservableCollection<VmParameter> Parameters { get; set; } = new ObservableCollection<VmParameter>();

        #endregion

        #region Constructors
        public VmSmartDevices()
        {
            Initialize();
        }

        /// <summary>
        /// Fills the rows from several models but does not assign Model. Every command that
        /// requires Model therefore stays disabled until Model is set.
        /// </summary>
        public VmSmartDevices(List<MSmartDevices> smartDevices)
        {
            Initialize();

            ToFlat(smartDevices);
        }
        #endregion

        /// <summary>
        /// Wires each RelayCommand to its execute and can-execute pair; both constructors call it
        /// before anything else.
        /// </summary>
        private void Initialize()
        {
            ReadAllCommand = new RelayCommand<string>(ExecuteReadAll, CanExecuteReadAll);
            WriteAllCommand = new RelayCommand<string>(ExecuteWriteAll, CanExecuteWriteAll);
            ClearCommand = new RelayCommand<string>(ExecuteClear, CanExecuteClear);
            ExportCommand = new RelayCommand<string>(ExecuteExport, CanExecuteExport);
            ReadCommand = new RelayCommand<string>(ExecuteRead, CanExecuteRead);
            WriteCommand = new RelayCommand<string>(ExecuteWrite, CanExecuteWrite);
            EraseCommand = new RelayCommand<string>(ExecuteErase, CanExecuteErase);
            InitializeCommand = new RelayCommand<string>(ExecuteInitialize, CanExecuteInitialize);
        }

        /// <summary>
        /// Produces one row per parameter per device per model, in input order, so a list with two
        /// models of three devices with four parameters each yields 24 rows.
        /// </summary>
        private void ToFlat(List<MSmartDevices> smartDevices)
        {
            Parameters.Clear();

            foreach (MSmartDevices i in smartDevices)
            {
                foreach (TelegramLib.TelegramCommunication.SmartDevice sd in i.SmartDevices)
                {
                    foreach (TelegramLib.SmartDeviceInfo p in sd.Parameters)
                    {
                        Parameters.Add(new VmParameter(sd.Destination, sd.BoardLabel, sd.Port, p));
                    }
                }
            }
        }







        /// <summary>
        /// Rebuilds everything. It first refills Model.SmartDevices from the instruments' flat
        /// device list, then adds a row for each parameter.
        /// </summary>
        private void UpdateParameterList()
        {
            Parameters.Clear();

            Model.SmartDevices.Clear();
            Model.Instruments.GetFlatListOfSmartDevices().ForEach(d => Model.SmartDevices.Add(d));

            foreach (TelegramLib.TelegramCommunication.SmartDevice smartDevice in Model.SmartDevices)
            {
                foreach (TelegramLib.SmartDeviceInfo parameter in smartDevice.Parameters)
                {
                    // Because Parameters was cleared first, a match is found only when the same
                    // port and parameter name occur twice in the new data. The later
                    // SmartDeviceInfo then replaces the earlier row's Parameter and no extra row
                    // is added.
                    VmParameter update = Parameters.FirstOrDefault(p => p.Port == smartDevice.Port && p.Parameter.Name == parameter.Name);
                    if (update != null)
                    {
                        update.Parameter = parameter;
                        update.Old = false;
                    }
                    else
                    {
                        VmParameter newParameter = new VmParameter(smartDevice.Destination, smartDevice.BoardLabel, smartDevice.Port, parameter);
                        Parameters.Add(newParameter);
                    }
                }
            }
        }

        /// <summary>
        /// Port matching here is exact, whereas the two single-device helpers below find the device
        /// with a case-insensitive comparison.
        /// </summary>
        private void RemoveParameters(string port)
        {
            // ToList snapshots the matches so that removing from the ObservableCollection does not
            // disturb the enumeration.
            foreach (VmParameter i in Parameters.Where(p => p.Port == port).ToList())
            {
                Parameters.Remove(i);
            }

            TelegramLib.TelegramCommunication.SmartDevice sd = Model.SmartDevices.FirstOrDefault(d => d.Port == port);
            if (sd != null)
            {
                // Empties the model's own parameter list for that port, so a later refresh has
                // nothing stale to re-add.
                sd.Parameters.Clear();
            }
        }

        private void RemoveParametersInListSingleDevice()
        {
            // The device is looked up ignoring case. If the model has no device with that port, no
            // rows are removed.
            TelegramLib.TelegramCommunication.SmartDevice sd = Model.SmartDevices.FirstOrDefault(d => string.Compare(d.Port, SelectedSmartDevice.Port, true) == 0);
            if (sd != null)
            {
                // Walks backward so that removing an item does not shift indexes still to be
                // visited.
                for (int i = Parameters.Count - 1; i >= 0; i--)
                {
                    if (Parameters[i].Port == sd.Port)
                    {
                        Parameters.Remove(Parameters[i]);
                    }
                }
            }
        }


        /// <summary>
        /// Merges one device's parameters into the existing rows by port and name. A matching row
        /// gets the new SmartDeviceInfo but keeps its Old flag; any other parameter is appended at
        /// the end.
        /// </summary>
        private void UpdateParameterListSingleDevice()
        {
            TelegramLib.TelegramCommunication.SmartDevice sd = Model.SmartDevices.FirstOrDefault(d => string.Compare(d.Port, SelectedSmartDevice.Port, true) == 0);
            if (sd != null)
            {
                foreach (TelegramLib.SmartDeviceInfo parameter in sd.Parameters)
                {
                    VmParameter update = Parameters.FirstOrDefault(p => p.Port == sd.Port && p.Parameter.Name == parameter.Name);
                    if (update != null)
                    {
                        update.Parameter = parameter;
                    }
                    else
                    {
                        VmParameter newParameter = new VmParameter(sd.Destination, sd.BoardLabel, sd.Port, parameter);
                        Parameters.Add(newParameter);
                    }
                }
            }
        }


        private void SortParameterList()
        {
            // OrderBy uses the default string comparer and is stable, so rows with ports "B1",
            // "A1", "B2" (in that order, where the last two share port B) come out as A1, B1, B2.
            // Parameters is refilled in place rather than replaced.
            ObservableCollection<VmParameter> sortedList = new ObservableCollection<VmParameter>(Parameters.OrderBy(p => p.Port));
            Parameters.Clear();
            sortedList.ForEach(i => Parameters.Add(i));
        }

        /// <summary>
        /// Starts true so commands are available as soon as the view model is constructed.
        /// </summary>
        private bool _isReady = true;
    }
}
