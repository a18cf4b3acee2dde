/*
 * Binds the controller's reader to the user interface. After each completed data update it copies
 * the measured temperature, the cached set point and the temperature unit into bindable properties
 * in the user's unit. Its set-temperature command opens a value dialog, converts the confirmed
 * value to SI, stores it on the reader and sends it with ExecuteCommand.
 */
using System;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Physics;
using EldeTra.MVVM.Basic;
using EldeTra.instruments;
using static DRASATIX.WPF.Tools.Physics.Physics;
using DRASATIX.WPF.Tools.UserControls.WindowValueInput;

namespace EldeTra.MVVM.KT4R
{
    public class VmKT4RInstrument : VMBasicInstrument
    {
        private readonly MKT4RReader _tbReader;
        public MKT4RReader KT4RReader { get => _tbReader; }

        private string _action;
        public string Action
        {
            get { return _action; }
            set { _action = value; RaisePropertyChanged("Action"); }
        }

        private string _status;
        public string Status
        {
            get { return _status; }
            set { _status = value; RaisePropertyChanged("Status"); }
        }

        private double _temperatureSetPt;
        public double TemperatureSetPt
        {
            get { return _temperatureSetPt; }
            set { _temperatureSetPt = value; RaisePropertyChanged("TemperatureSetPt"); }
        }

        private double _temperature;
        public double Temperature
        {
            get { return _temperature; }
            set { _temperature = value; RaisePropertyChanged("Temperature"); }
        }



        private string _temperatureUnit;
        public string TemperatureUnit
        {
            get { return _temperatureUnit; }
            set { _temperatureUnit = value; RaisePropertyChanged("TemperatureUnit"); }
        }


        public RelayCommand RelayCommandSetTemperature { get; private set; }
        public RelayCommand<string> RelayCommandStartStop { get; private set; }

        public VmKT4RInstrument(MKT4RReader reader) : base(reader, true)
        {
            _tbReader = reader;
            // Because of this subscription, the displayed values change only after the reader
            // finishes a poll.
            _tbReader.EvtDataUpdateComplete += tbReader_EvtDataUpdateComplete;
            RelayCommandSetTemperature = new RelayCommand(OnRunRelayCommandSetTemperature, CanExecuteRelayCommandSetTemperature);

        }


        private void OnRunRelayCommandSetTemperature()
        {
            // The dialog is seeded with the displayed set point in the set-point channel's user
            // unit and receives double.MinValue and double.MaxValue as its bounds.
            VMValueSetter vm = new VMValueSetter("Temperature", TemperatureSetPt, _tbReader.Data.GetUnitUser(InstrumentKT4RKey.TemperatureSetLocal.ToString()), double.MinValue, double.MaxValue, false, "0.00");
            if (VMValueSetter.ExecuteValueSetter(vm))
            {
                // The value is converted to SI before it is stored, because
                // tbReader_EvtDataUpdateComplete reads the reader's cache back as SI.
                _tbReader.TemperatureSetPt = UnitMan.Instance.ToSI(vm.Value.Content, vm.ValueUnit.Content);
                _tbReader.ExecuteCommand(MKT4RReader.KT4RCommands.SetTemperature);
            }

        }

        private bool CanExecuteRelayCommandSetTemperature()
        {
            return true;
        }


        private void tbReader_EvtDataUpdateComplete()
        {
            Temperature = _tbReader.Data.GetValueInUnitUser(InstrumentKT4RKey.Temperature.ToString());
            // The set point comes from the reader's cache rather than from a channel and is
            // converted from SI to the set-point channel's user unit, while the unit string shown
            // is the Temperature channel's.
            TemperatureSetPt = UnitMan.Instance.FromSI(_tbReader.TemperatureSetPt, _tbReader.Data.GetUnitUser(InstrumentKT4RKey.TemperatureSetLocal.ToString()));
            TemperatureUnit = _tbReader.Data.GetStringUnitUser(InstrumentKT4RKey.Temperature.ToString());
        }


        public void UpdateDescriptions()
        {
        }

        public override void UpdateKeyList()
        {
            base.UpdateKeyList();
            UpdateDescriptions();
        }

    }
}
