/*
 * View model for a flow and pressure controller reader, exposing readings, set points and units as
 * change-notifying properties. Each time the reader raises EvtDataUpdateComplete, every reading,
 * set point and unit is copied into these properties. Set points are held on the reader in SI
 * units and converted to the user's unit for display. The set commands open a value dialog,
 * convert the entry back to SI, store it on the reader and then ask the reader to execute the
 * matching command.
 */
using System;
using EldeTra.MVVM.Basic;
using DRASATIX.WPF.Tools.Command;
using static EldeTra.MVVM.Instruments.Generator.GeneratorTools;
using EldeTra.MVVM.Profiler;
using EldeTra.instruments;
using DRASATIX.WPF.Tools.UserControls.WindowValueInput;

namespace EldeTra.MVVM.MBWFPC
{
    public class VmMBWFPCInstrument : VMBasicInstrument
    {
        /// <summary>
        /// Assigned once in the constructor; all reads, set points and commands go through this one
        /// reader.
        /// </summary>
        private readonly MMBWFPCReader _tbReader;

        /// <summary>
        /// Backing fields for the bound properties below; each setter raises PropertyChanged on
        /// every assignment, even when the value is unchanged.
        /// </summary>
        private string _action;
        private string _status;
        private double _flowSetPt;
        private double _flow;
        private string _flowUnit;
        private double _pressureSetPt;
        private double _pressure;
        private string _pressureUnit;

        /// <summary>
        /// Gets the reader.
        /// </summary>
        public MMBWFPCReader MBWFPCReader
        {
            get { return _tbReader; }
        }

        public string Action
        {
            get { return _action; }
            set
            {
                _action = value;
                RaisePropertyChanged(@"Action");
            }
        }

        public string Status
        {
            get { return _status; }
            set
            {
                _status = value;
                RaisePropertyChanged(@"Status");
            }
        }

        public double FlowSetPt
        {
            get { return _flowSetPt; }
            set
            {
                _flowSetPt = value;
                RaisePropertyChanged(@"FlowSetPt");
            }
        }

        public double Flow
        {
            get { return _flow; }
            set
            {
                _flow = value;
                RaisePropertyChanged(@"Flow");
            }
        }

        public string FlowUnit
        {
            get { return _flowUnit; }
            set
            {
                _flowUnit = value;
                RaisePropertyChanged(@"FlowUnit");
            }
        }

        public double PressureSetPt
        {
            get { return _pressureSetPt; }
            set
            {
                _pressureSetPt = value;
                RaisePropertyChanged(@"PressureSetPt");
            }
        }

        public double Pressure
        {
            get { return _pressure; }
            set
            {
                _pressure = value;
                RaisePropertyChanged(@"Pressure");
            }
        }

        public string PressureUnit
        {
            get { return _pressureUnit; }
            set
            {
                _pressureUnit = value;
                RaisePropertyChanged(@"PressureUnit");
            }
        }

        public RelayCommand RelayCommandSetFlow { get; private set; }

        public RelayCommand RelayCommandSetPressure { get; private set; }

        public RelayCommand<string> RelayCommandStartStop { get; private set; }

        /// <summary>
        /// The constructor subscribes to the reader's update event and creates both set commands;
        /// the reader must not be null.
        /// </summary>
        public VmMBWFPCInstrument(MMBWFPCReader reader) : base(reader, true)
        {
            _tbReader = reader;

            _tbReader.EvtDataUpdateComplete += tbReader_EvtDataUpdateComplete;


            RelayCommandSetFlow = new RelayCommand(OnRunRelayCommandSetFlow, CanExecuteRelayCommandSetFlow);

            RelayCommandSetPressure = new RelayCommand(OnRunRelayCommandSetPressure, CanExecuteRelayCommandSetPressure);
        }

        private void OnRunRelayCommandSetFlow()
        {
            // The dialog is pre-filled with the displayed set point in the user's unit and has no
            // range limit, since the bounds are double.MinValue and double.MaxValue; values are
            // formatted with two decimals.
            VMValueSetter vm = new VMValueSetter("Flow", FlowSetPt, _tbReader.Data.GetUnitUser(MBWFPCKey.SetPtFlow.ToString()), double.MinValue, double.MaxValue, isInteger: false, formatStr: "0.00");
            // When ExecuteValueSetter returns false, the reader's set point and the instrument are
            // left unchanged.
            if (VMValueSetter.ExecuteValueSetter(vm))
            {
                // The entry is converted to SI from whichever unit the user chose in the dialog,
                // so it may differ from the displayed unit; it is stored on the reader before
                // SetFlow is executed.
                _tbReader.FlowSetPt = DRASATIX.WPF.Tools.Physics.Physics.UnitMan.Instance.ToSI(vm.Value.Content, vm.ValueUnit.Content);
                _tbReader.ExecuteCommand(MMBWFPCReader.MBWFPCCommands.SetFlow);
            }
        }

        private bool CanExecuteRelayCommandSetFlow()
        {
            return true;
        }

        private void OnRunRelayCommandSetPressure()
        {
            // Same flow as setting flow, using the pressure set-point key's user unit and the
            // SetPressure command.
            VMValueSetter vm = new VMValueSetter("Pressure", PressureSetPt, _tbReader.Data.GetUnitUser(MBWFPCKey.SetPtPressure.ToString()), double.MinValue, double.MaxValue, isInteger: false, formatStr: "0.00");
            if (VMValueSetter.ExecuteValueSetter(vm))
            {
                _tbReader.PressureSetPt = DRASATIX.WPF.Tools.Physics.Physics.UnitMan.Instance.ToSI(vm.Value.Content, vm.ValueUnit.Content);
                _tbReader.ExecuteCommand(MMBWFPCReader.MBWFPCCommands.SetPressure);
            }
        }

        private bool CanExecuteRelayCommandSetPressure()
        {
            return true;
        }

        /// <summary>
        /// Set points are converted from SI with the set-point key's user unit, while the unit
        /// strings come from the reading keys. Example: an SI pressure set point of 100000 Pa with
        /// a user unit of bar is shown as 1.
        /// </summary>
        private void tbReader_EvtDataUpdateComplete()
        {
            // Readings, set points and unit strings are all taken in the user's units.
            Flow = _tbReader.Data.GetValueInUnitUser(MBWFPCKey.Flow.ToString());
            FlowSetPt = DRASATIX.WPF.Tools.Physics.Physics.UnitMan.Instance.FromSI(_tbReader.FlowSetPt, _tbReader.Data.GetUnitUser(MBWFPCKey.SetPtFlow.ToString()));
            FlowUnit = _tbReader.Data.GetStringUnitUser(MBWFPCKey.Flow.ToString());

            Pressure = _tbReader.Data.GetValueInUnitUser(MBWFPCKey.Pressure.ToString());
            PressureSetPt = DRASATIX.WPF.Tools.Physics.Physics.UnitMan.Instance.FromSI(_tbReader.PressureSetPt, _tbReader.Data.GetUnitUser(MBWFPCKey.SetPtPressure.ToString()));
            PressureUnit = _tbReader.Data.GetStringUnitUser(MBWFPCKey.Pressure.ToString());
        }

        public void UpdateDescriptions()
        {
        }

        /// <summary>
        /// Update the list of keys to profile.
        /// </summary>
        public override void UpdateKeyList()
        {
            // The base key list is refreshed first so that UpdateDescriptions works on the current
            // keys.
            base.UpdateKeyList();

            UpdateDescriptions();
        }

    }

}
