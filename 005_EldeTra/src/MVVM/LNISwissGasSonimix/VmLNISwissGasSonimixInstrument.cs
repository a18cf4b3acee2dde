/*
 * Instrument view model that mirrors reader values into bindable properties and offers a command
 * to edit the mix setpoint. Each EvtDataUpdateComplete from the reader copies the actual mix
 * value, its unit string and the reader's stored setpoint into properties. The command opens a
 * dialog seeded with the cached setpoint, stores the accepted number on the reader and issues
 * SetMixValue. The next update then copies the reader's setpoint back.
 */
using System;
using EldeTra.MVVM.Basic;
using EldeTra.instruments;
using EldeTra.Core;
using DRASATIX.WPF.Tools.Command;
using EldeTra.MVVM.Profiler;
using DRASATIX.WPF.Tools.UserControls.WindowValueInput;

namespace EldeTra.MVVM.LNISwissGasSonimix
{
    public class VmLNISwissGasSonimixInstrument : VMBasicInstrument
    {
        /// <summary>
        /// Same reader that is passed to the base constructor, held for the object's lifetime.
        /// </summary>
        private readonly MLNISwissGasSonimixReader _tbReader;

        public MLNISwissGasSonimixReader LNISwissGasSonimixReader => _tbReader;

        /// <summary>
        /// Action
        /// </summary>
        private string _action;
        /// <summary>
        /// Setters here and below raise PropertyChanged on every assignment, even when the value is
        /// unchanged. So each data update notifies bindings for all three mix properties.
        /// </summary>
        public string Action
        {
            get => _action;
            set
            {
                _action = value;
                RaisePropertyChanged("Action");
            }
        }

        /// <summary>
        /// Status
        /// </summary>
        private string _status;
        public string Status
        {
            get => _status;
            set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }

        /// <summary>
        /// Mix value set point
        /// </summary>
        private double _mixValueSetPt;
        public double MixValueSetPt
        {
            get => _mixValueSetPt;
            set
            {
                _mixValueSetPt = value;
                RaisePropertyChanged("MixValueSetPt");
            }
        }
        /// <summary>
        /// Mix value
        /// </summary>
        private double _mixValue;
        public double MixValue
        {
            get => _mixValue;
            set
            {
                _mixValue = value;
                RaisePropertyChanged("MixValue");
            }
        }
        /// <summary>
        /// Mix value unit
        /// </summary>
        private string _mixValueUnit;
        public string MixValueUnit
        {
            get => _mixValueUnit;
            set
            {
                _mixValueUnit = value;
                RaisePropertyChanged("MixValueUnit");
            }
        }

        public RelayCommand RelayCommandSetMixValue { get; private set; }
        public RelayCommand<string> RelayCommandStartStop { get; private set; }

        /// <summary>
        /// class constructor
        /// </summary>
        public VmLNISwissGasSonimixInstrument(MLNISwissGasSonimixReader reader)
            : base(reader, true)
        {
            _tbReader = reader;
            _tbReader.EvtDataUpdateComplete += tbReader_EvtDataUpdateComplete;

            RelayCommandSetMixValue = new RelayCommand(OnRunRelayCommandSetMixValue,
               CanExecuteRelayCommandSetMixValue);
        }

        /// <summary>
        /// The dialog starts from MixValueSetPt, which is whatever the last update copied from the
        /// reader, with the unit of the SetPtMixValue key. Only vm.Value.Content is copied back to
        /// the reader.
        /// </summary>
        private void OnRunRelayCommandSetMixValue()
        {
            var vm = new VMValueSetter("MixValue"
                , MixValueSetPt
                , _tbReader.Data.GetUnitUser(LNISwissGasSonimixKey.SetPtMixValue.ToString()),
                double.MinValue
                , double.MaxValue
                , false
                , "0.00");
            if (VMValueSetter.ExecuteValueSetter(vm))
            {
                // The reader holds the new setpoint before the SetMixValue command is issued.
                _tbReader.MixValueSetPt = vm.Value.Content;
                _tbReader.ExecuteCommand(MLNISwissGasSonimixReader.LNISwissGasSonimixCommands.SetMixValue);
            }
        }

        private bool CanExecuteRelayCommandSetMixValue()
        {
            return true;
        }

        /// <summary>
        /// The actual value and its unit string come from the ActualMixValue key in user units. The
        /// setpoint comes from the reader's property, not from the data keys.
        /// </summary>
        private void tbReader_EvtDataUpdateComplete()
        {
            MixValue = _tbReader.Data.GetValueInUnitUser(LNISwissGasSonimixKey.ActualMixValue.ToString());
            MixValueSetPt = _tbReader.MixValueSetPt;
            MixValueUnit = _tbReader.Data.GetStringUnitUser(LNISwissGasSonimixKey.ActualMixValue.ToString());
        }

        public void UpdateDescriptions()
        {
        }

        /// <summary>
        /// Runs the base key-list refresh first, then UpdateDescriptions, which has an empty body
        /// here.
        /// </summary>
        public override void UpdateKeyList()
        {
            base.UpdateKeyList();

            UpdateDescriptions();
        }

    }
}
