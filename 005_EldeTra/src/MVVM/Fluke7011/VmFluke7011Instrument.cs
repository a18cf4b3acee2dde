using EldeTra.instruments;
using EldeTra.MVVM.Basic;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.UserControls.WindowValueInput;

namespace EldeTra.MVVM.Fluke7011
{
    /// <summary>
    /// Fluke 7011 view model
    /// </summary>
    public class VmFluke7011Instrument : VMBasicInstrument
    {
        #region Fields
        /// <summary>
        /// Fluke 7011 reader object
        /// </summary>
        private readonly MFluke7011Reader _tbReader;
        private string _action;
        private string _status;

        /// <summary>
        /// Temperature setpoint
        /// </summary>
        private double _temperatureSetPt;

        /// <summary>
        /// Current temperature value
        /// </summary>
        private double _temperature;

        /// <summary>
        /// String of the current temperature unit
        /// </summary>
        private string _temperatureUnit;
        #endregion

        /// <summary>
        /// Relay-command for setting the temperature
        /// </summary>
        public DRASATIX.WPF.Tools.Command.RelayCommand RelayCommandSetTemperature { get; private set; }
        
        /// <summary>
        /// Relay-command for the Start/Stop button
        /// </summary>
        public DRASATIX.WPF.Tools.Command.RelayCommand<string> RelayCommandStartStop { get; private set; }

        /// <summary>
        /// Publish fluke7011Reader
        /// </summary>
        public MFluke7011Reader Fluke7011Reader => _tbReader;

        /// <summary>
        /// Fluke 7011 action
        /// </summary>
        public string Action
        {
            get { return _action; }
            set
            {
                _action = value;
                RaisePropertyChanged("Action");
            }
        }

        /// <summary>
        /// Fluke 7011 status
        /// </summary>
        public string Status
        {
            get { return _status; }
            set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }

        /// <summary>
        /// Temperature setpoint
        /// </summary>
        public double TemperatureSetPt
        {
            get
            {
                return _temperatureSetPt;
            }
            set
            {
                _temperatureSetPt = value;
                RaisePropertyChanged("TemperatureSetPt");
            }
        }

        /// <summary>
        /// Current temperature value
        /// </summary>
        public double Temperature
        {
            get
            {
                return _temperature;
            }
            set
            {
                _temperature = value;
                RaisePropertyChanged("Temperature");
            }
        }

        /// <summary>
        /// String of the current temperature unit
        /// </summary>
        public string TemperatureUnit
        {
            get
            {
                return _temperatureUnit;
            }
            set
            {
                _temperatureUnit = value;
                RaisePropertyChanged("TemperatureUnit");
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="reader"></param>
        public VmFluke7011Instrument(MFluke7011Reader reader) : base(reader, true)
        {
            // The reader is stored for the lifetime of this view model. The subscription below is
            // never removed, so the reader keeps this object alive.
            this._tbReader = reader;
            this._tbReader.EvtDataUpdateComplete += tbReader_EvtDataUpdateComplete;
            // Can always execute; the temperature value itself is checked in the value-setter
            // dialog.
            RelayCommandSetTemperature = new RelayCommand(OnRunRelayCommandSetTemperature, CanExecuteRelayCommandSetTemperature);
        }


        #region Methods

        /// <summary>
        /// Ask for a new temperature setpoint and send it to the instrument
        /// </summary>
        private void OnRunRelayCommandSetTemperature()
        {
            // The dialog starts from the current setpoint and is shown in the user unit of the
            // setpoint key. It has no limits beyond double.MinValue and double.MaxValue and is
            // formatted with two decimals, e.g. 25 shows as "25.00".
            VMValueSetter valueSetter = new VMValueSetter("Temperature", TemperatureSetPt,
                _tbReader.Data.GetUnitUser(Fluke7011Key.SetPtTemperature.ToString()),
                double.MinValue, double.MaxValue, false, "0.00");
            // Nothing is sent if the dialog is cancelled.
            if (VMValueSetter.ExecuteValueSetter(valueSetter))
            {
                // The setpoint must be stored on the reader before SetTemperature runs, because
                // the command is given no value of its own.
                _tbReader.TemperatureSetPt = DRASATIX.WPF.Tools.Physics.Physics.UnitMan.Instance.ToSI(valueSetter.Value.Content, valueSetter.ValueUnit.Content);
                _tbReader.ExecuteCommand(MFluke7011Reader.Fluke7011Commands.SetTemperature);
            }
        }

        private bool CanExecuteRelayCommandSetTemperature()
        {
            return true;
        }

        /// <summary>
        /// tbReader just fired its event
        /// </summary>
        private void tbReader_EvtDataUpdateComplete()
        {
            // The value is taken in the user unit, matching the user unit string held in
            // TemperatureUnit. This handler is raised by the reader and may run off the UI thread.
            Temperature = _tbReader.Data.GetValueInUnitUser(Fluke7011Key.ActualTemperature.ToString());
            // The setpoint is read back from the reader after each update, so the displayed
            // setpoint follows the instrument rather than the last dialog entry.
            TemperatureSetPt = DRASATIX.WPF.Tools.Physics.Physics.UnitMan.Instance.FromSI(_tbReader.TemperatureSetPt, _tbReader.Data.GetUnitUser(Fluke7011Key.SetPtTemperature.ToString()));
            TemperatureUnit = _tbReader.Data.GetStringUnitUser(Fluke7011Key.ActualTemperature.ToString());
        }

        public void UpdateDescriptions()
        {
        }

        public override void UpdateKeyList()
        {
            base.UpdateKeyList();
            // Descriptions are updated after the base key list is rebuilt.
            UpdateDescriptions();
        }
        #endregion
    }
}
