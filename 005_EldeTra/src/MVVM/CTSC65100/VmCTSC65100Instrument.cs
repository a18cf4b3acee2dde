/*
 * View model for the chamber that shows its actual temperature, set point and unit text, and lets
 * the user set a new temperature. It derives from VMBasicInstrument. The constructor subscribes to
 * the reader's data-update event; each update refreshes the three bound properties from the
 * reader. The set-temperature command asks for a value in the user unit, stores it on the reader
 * in SI, then has the reader send the command. Each property setter raises a change notification
 * under its own name, including when the value is unchanged.
 */
using EldeTra.instruments;
using EldeTra.MVVM.Basic;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Physics;
using DRASATIX.WPF.Tools.UserControls.WindowValueInput;

namespace EldeTra.MVVM.CTSC65100
{
    public class VmCTSC65100Instrument : VMBasicInstrument
    {
        /// <summary>
        /// Holds the reader passed to the constructor; all reads and commands go through it.
        /// </summary>
        private readonly MCTSC65100Reader _tbReader;
        private string _action;
        private string _status;
        private double _temperatureSetPt;
        private double _temperature;
        private string _temperatureUnit;


        public MCTSC65100Reader CTSC65100Reader
        {
            get { return _tbReader; }
        }

        public string Action
        {
            get { return _action; }
            set
            {
                _action = value;
                RaisePropertyChanged("Action");
            }
        }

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
        /// Held in the user unit, not SI; the data-update handler converts it from the reader's SI
        /// value.
        /// </summary>
        public double TemperatureSetPt
        {
            get { return _temperatureSetPt; }
            set
            {
                _temperatureSetPt = value;
                RaisePropertyChanged("TemperatureSetPt");
            }
        }

		public double Temperature
		{
			get { return _temperature; }
			set
			{
				_temperature = value;
				RaisePropertyChanged("Temperature");
			}
		}


		public string TemperatureUnit
		{
			get { return _temperatureUnit; }
			set
			{
				_temperatureUnit = value;
				RaisePropertyChanged("TemperatureUnit");
			}
		}




		public RelayCommand RelayCommandSetTemperature { get; private set; }
        public RelayCommand<string> RelayCommandStartStop { get; private set; }

        #region Constructors
        /// <summary>
        /// The true flag is passed straight to the base constructor.
        /// </summary>
        public VmCTSC65100Instrument(MCTSC65100Reader reader)
            : base(reader, true)
        {
            _tbReader = reader;
            // After this, every completed data update refreshes Temperature, TemperatureSetPt and
            // TemperatureUnit.
            _tbReader.EvtDataUpdateComplete += tbReader_EvtDataUpdateComplete;
            RelayCommandSetTemperature = new RelayCommand(OnRunRelayCommandSetTemperature, CanExecuteRelayCommandSetTemperature);
        }
        #endregion //Constructors

        #region RelayCommands


        private void OnRunRelayCommandSetTemperature()
        {
			// The dialog starts from the displayed set point, which is in the user unit of
			// SetPtTemperature, so the starting value and unit agree.
			VMValueSetter vm = new VMValueSetter(
			   "Temperature",
			   TemperatureSetPt,
			   _tbReader.Data.GetUnitUser(CTSC65100Key.SetPtTemperature.ToString()),
			   double.MinValue,
			   double.MaxValue, false, "0.00");

			// Anything other than true (for example a cancelled dialog) skips both the store and
			// the send.
			if (VMValueSetter.ExecuteValueSetter(vm) == true)
			{
				// The reader property must be set before ExecuteCommand, since the set-temperature
				// command is sent after it. The entry is in the dialog's unit, the reader holds SI
				// (Celsius, the chamber's own unit).
				_tbReader.TemperatureSetPt = Physics.UnitMan.Instance.ToSI(vm.Value.Content, vm.ValueUnit.Content);
				_tbReader.ExecuteCommand(MCTSC65100Reader.CTSC65100Commands.SetTemperature);
			}
		}

		private bool CanExecuteRelayCommandSetTemperature()
		{
			return true;
		}
		
		#endregion //RelayCommands


		#region MVVM

		/// <summary>
		/// Temperature and setpoint are shown in the user unit, matching the unit text, so the
		/// numbers and the label are in the same unit.
		/// </summary>
		void tbReader_EvtDataUpdateComplete()
		{
			Temperature = _tbReader.Data.GetValueInUnitUser(CTSC65100Key.ActualTemperature.ToString());
			// The set point comes from the reader's stored SI property, not from Data, and is
			// converted to the user unit of the SetPtTemperature key.
			TemperatureSetPt = Physics.UnitMan.Instance.FromSI(_tbReader.TemperatureSetPt, _tbReader.Data.GetUnitUser(CTSC65100Key.SetPtTemperature.ToString()));
			// The unit text is taken from the ActualTemperature key, while the set point above
			// uses the SetPtTemperature key's unit.
			TemperatureUnit = _tbReader.Data.GetStringUnitUser(CTSC65100Key.ActualTemperature.ToString());
		}


        public void UpdateDescriptions()
        {
        }


		/// <summary>
		/// Refreshes the base key list first and then calls UpdateDescriptions, which currently has
		/// an empty body.
		/// </summary>
		public override void UpdateKeyList()
		{
			base.UpdateKeyList();
			UpdateDescriptions();
		}



		#endregion //MVVM
	}
}
