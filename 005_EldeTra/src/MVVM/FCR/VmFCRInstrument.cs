/*
 * Wraps an FCR reader for data binding. Each time the reader raises its data-update event, the
 * view model copies three values into properties that raise change notifications: the current
 * temperature, the set point converted from SI into the user unit, and the temperature unit label.
 * The set-temperature command opens a value-entry dialog prefilled with the displayed set point.
 * When the user confirms, the entered value is converted to SI, stored on the reader, and the
 * reader is asked to run the set-temperature command.
 */
using EldeTra.instruments;
using EldeTra.MVVM.Basic;
using DRASATIX.WPF.Tools.Command;
using System;
using DRASATIX.WPF.Tools.UserControls.WindowValueInput;

namespace EldeTra.MVVM.FCR
{
    public class VmFCRInstrument : VMBasicInstrument
    {
        private readonly MFCRReader _tbReader;
        private string _action;
        private string _status;
        private double _temperatureSetPt;
        private double _temperature;
        private string _temperatureUnit;

        public MFCRReader       FCRReader     => _tbReader;
        public string    Action
        {
            get => _action;
            set { _action = value; RaisePropertyChanged(); }
        }
        public string    Status
        {
            get => _status;
            set { _status = value; RaisePropertyChanged(); }
        }
        public double    TemperatureSetPt
        {
            get => _temperatureSetPt;
            set { _temperatureSetPt = value; RaisePropertyChanged(); }
        }
        public double    Temperature
        {
            get => _temperature;
            set { _temperature = value; RaisePropertyChanged(); }
        }
        public string TemperatureUnit
        {
            get => _temperatureUnit;
            set { _temperatureUnit = value; RaisePropertyChanged(); }
        }
        public RelayCommand         RelayCommandSetTemperature { get; private set; }
        public RelayCommand<string> RelayCommandStartStop      { get; private set; }

        public VmFCRInstrument( MFCRReader reader ) : base( reader , true )
        {
            _tbReader = reader;
            // Displayed values refresh only when the reader raises this event. Until then the
            // properties keep their defaults: zero for numbers and null for strings.
            _tbReader.EvtDataUpdateComplete += tbReader_EvtDataUpdateComplete;

            RelayCommandSetTemperature = new RelayCommand( OnRunRelayCommandSetTemperature , CanExecuteRelayCommandSetTemperature );

        }

        private void OnRunRelayCommandSetTemperature()
        {
            // The dialog takes its unit from the user unit of TemperatureSetLocal, which is the
            // same unit the set point is converted into on each update, so the prefilled number
            // and unit agree. The bounds span the whole double range, so any value passes, and the
            // "0.00" format shows two decimals.
            VMValueSetter vvs = new VMValueSetter( "Temperature" , TemperatureSetPt , _tbReader.Data.GetUnitUser( InstrumentFCRKey.TemperatureSetLocal.ToString() ) , double.MinValue , double.MaxValue , false , "0.00" );
            if( VMValueSetter.ExecuteValueSetter( vvs ) )
            {
                // The value is converted with the unit chosen in the dialog, so the reader
                // receives SI even if the user switched units.
                _tbReader.TemperatureSetPt = DRASATIX.WPF.Tools.Physics.Physics.UnitMan.Instance.ToSI( vvs.Value.Content , vvs.ValueUnit.Content );
                _tbReader.ExecuteCommand( MFCRReader.FCRCommands.SetTemperature );
            }
        }
        private bool CanExecuteRelayCommandSetTemperature()
        {
            return true;
        }

        private void tbReader_EvtDataUpdateComplete()
        {
            // The temperature is taken in user units, matching the unit label from the user unit of
            // the same key.
            Temperature       = _tbReader.Data.GetValueInUnitUser( InstrumentFCRKey.Temperature.ToString() );
            TemperatureSetPt  = DRASATIX.WPF.Tools.Physics.Physics.UnitMan.Instance.FromSI( _tbReader.TemperatureSetPt , _tbReader.Data.GetUnitUser( InstrumentFCRKey.TemperatureSetLocal.ToString() ) );
            TemperatureUnit   = _tbReader.Data.GetStringUnitUser( InstrumentFCRKey.Temperature.ToString() );
        }

        public void UpdateDescriptions()
        {
        }

        public override void UpdateKeyList()
        {
            base.UpdateKeyList() ;
            UpdateDescriptions();
        }
    }
}
