/*
 * Presents one G1 instrument to a WPF view: readings, set points and unit labels for saturation
 * temperature, flow and dew point, plus a Start/Stop action label and a status text. Data flows in
 * from an MG1Reader: when the reader raises its data-update event, the handler copies the current
 * values in user units into bindable properties, each of which raises a change notification.
 * Commands flow the other way. A set command opens a value-input dialog seeded with the current
 * set point, stores the accepted value on the reader and then asks the reader to run the matching
 * instrument command. The reader is the shared state, held in one field and exposed read-only.
 */
using System;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.UserControls.WindowValueInput;

namespace EldeTra.MVVM.G1
{
    using Basic;

    public class VMG1Instrument : VMBasicInstrument
    {
        /// <summary>
        /// Reader that supplies all readings and receives all set points and commands. Either
        /// constructor assigns it once with no null check, so every command and the update handler
        /// assume it is non-null.
        /// </summary>
        private MG1Reader tbReader;
        public MG1Reader G1Reader { get { return tbReader; } }

        #region Variables and Property

        /// <summary>
        /// Label for the start/stop control, set to "Start" or "Stop" by the update handler from
        /// the instrument state. Like every property here, its setter raises PropertyChanged
        /// unconditionally, even when the value is unchanged.
        /// </summary>
        private string _action;
        public string Action
        {
            get
            {
                return _action;
            }
            set
            {
                this._action = value;
                RaisePropertyChanged("Action");
            }
        }

        /// <summary>
        /// Text for the instrument state, "ShutDown", "Stopped" or "Running", set together with
        /// Action by the update handler.
        /// </summary>
        private string _status;
        public string Status
        {
            get
            {
                return _status;
            }
            set
            {
                this._status = value;
                RaisePropertyChanged("Status");
            }
        }

        /// <summary>
        /// The set point and reading pairs below hold user-unit values, as the update handler fills
        /// them; each unit string is the matching user-unit label.
        /// </summary>
        private double _satTemperatureSetPt;
        public double SatTemperatureSetPt
        {
            get
            {
                return _satTemperatureSetPt;
            }
            set
            {
                this._satTemperatureSetPt = value;
                RaisePropertyChanged("SatTemperatureSetPt");
            }
        }

        private double _satTemperature;
        public double SatTemperature
        {
            get
            {
                return _satTemperature;
            }
            set
            {
                this._satTemperature = value;
                RaisePropertyChanged("SatTemperature");
            }
        }

        private string _satTemperatureUnit;
        public string SatTemperatureUnit
        {
            get
            {
                return _satTemperatureUnit;
            }
            set
            {
                this._satTemperatureUnit = value;
                RaisePropertyChanged("SatTemperatureUnit");
            }
        }


        private double _flowSetPt;
        public double FlowSetPt
        {
            get
            {
                return _flowSetPt;
            }
            set
            {
                this._flowSetPt = value;
                RaisePropertyChanged("FlowSetPt");
            }
        }

        private double _flow;
        public double Flow
        {
            get
            {
                return _flow;
            }
            set
            {
                this._flow = value;
                RaisePropertyChanged("Flow");
            }
        }

        private string _flowUnit;
        public string FlowUnit
        {
            get
            {
                return _flowUnit;
            }
            set
            {
                this._flowUnit = value;
                RaisePropertyChanged("FlowUnit");
            }
        }

        private double _dewPointSetPt;
        public double DewPointSetPt
        {
            get
            {
                return _dewPointSetPt;
            }
            set
            {
                this._dewPointSetPt = value;
                RaisePropertyChanged("DewPointSetPt");
            }
        }

        private double _dewPoint;
        public double DewPoint
        {
            get
            {
                return _dewPoint;
            }
            set
            {
                this._dewPoint = value;
                RaisePropertyChanged("DewPoint");
            }
        }

        private string _dewPointUnit;
        public string DewPointUnit
        {
            get
            {
                return _dewPointUnit;
            }
            set
            {
                this._dewPointUnit = value;
                RaisePropertyChanged("DewPointUnit");
            }
        }
        #endregion

        #region RelayCommand
        public RelayCommand RelayCommandSetSatTemperature
        {
            get;
            private set;
        }

        public RelayCommand RelayCommandSetFlow
        {
            get;
            private set;
        }

        public RelayCommand RelayCommandSetDewPoint
        {
            get;
            private set;
        }

        public RelayCommand<string> RelayCommandStartStop
        {
            get;
            private set;
        }
        #endregion

        /// <summary>
        /// Sets up only the reader and the commands, using the base's parameterless constructor. It
        /// does not subscribe to EvtDataUpdateComplete, so tbReader_EvtDataUpdateComplete is never
        /// attached for an instance built this way.
        /// </summary>
        public VMG1Instrument(MG1Reader reader, bool isTest)
        {
            tbReader = reader;
            RelayCommandSetSatTemperature = new RelayCommand(OnRunRelayCommandSetSatTemperature, CanExecuteRelayCommandSetSatTemperature);
            RelayCommandSetFlow = new RelayCommand(OnRunRelayCommandSetFlow, CanExecuteRelayCommandSetFlow);
            RelayCommandSetDewPoint = new RelayCommand(OnRunRelayCommandSetDewPoint, CanExecuteRelayCommandSetDewPoint);
            RelayCommandStartStop = new RelayCommand<string>(OnRunRelayCommandStartStop, CanExecuteRelayCommandStartStop);        
        }

        /// <summary>
        /// Passes the reader to the base with true, then subscribes the update handler before
        /// creating the commands. Nothing here unsubscribes, so the reader's event keeps this
        /// instance referenced while the reader lives.
        /// </summary>
        public VMG1Instrument(MG1Reader reader) : base(reader, true)
        {
            tbReader = reader;
            this.tbReader.EvtDataUpdateComplete += tbReader_EvtDataUpdateComplete;
            RelayCommandSetSatTemperature = new RelayCommand(OnRunRelayCommandSetSatTemperature, CanExecuteRelayCommandSetSatTemperature);
            RelayCommandSetFlow = new RelayCommand(OnRunRelayCommandSetFlow, CanExecuteRelayCommandSetFlow);
            RelayCommandSetDewPoint = new RelayCommand(OnRunRelayCommandSetDewPoint, CanExecuteRelayCommandSetDewPoint);
            RelayCommandStartStop = new RelayCommand<string>(OnRunRelayCommandStartStop, CanExecuteRelayCommandStartStop);
        }

        #region Relay Command implementation
        /// <summary>
        /// Opens the value dialog seeded with the current set point, the SatTemperature user unit,
        /// bounds of double.MinValue and double.MaxValue (no practical range limit) and a "0.00"
        /// format. If the dialog is not confirmed, nothing is stored or sent. On confirm, the value
        /// is stored on the reader first and SetSatTemperature is executed after it, so the command
        /// runs with the new set point already in place.
        /// </summary>
        void OnRunRelayCommandSetSatTemperature()
        {
            VMValueSetter valuesetter = new VMValueSetter("SatTemperature", SatTemperatureSetPt, tbReader.Data.GetUnitUser("SatTemperature"), double.MinValue, double.MaxValue, false,"0.00");

            if (VMValueSetter.ExecuteValueSetter(valuesetter))
            {
                tbReader.SatTemperatureSetPtUser = valuesetter.Value.Content;
                tbReader.ExecuteCommand(MG1Reader.G1Commands.SetSatTemperature);
            }
        }
        /// <summary>
        /// Always true, so the command is enabled whatever the instrument state.
        /// </summary>
        bool CanExecuteRelayCommandSetSatTemperature()
        {
            return true;
        }

        /// <summary>
        /// Same sequence as the saturation temperature command, using the Flow unit, FlowSetPtUser
        /// and SetFlow.
        /// </summary>
        void OnRunRelayCommandSetFlow()
        {
            VMValueSetter valuesetter = new VMValueSetter("Flow", FlowSetPt, tbReader.Data.GetUnitUser("Flow"), double.MinValue, double.MaxValue, false, "0.00");

            if (VMValueSetter.ExecuteValueSetter(valuesetter))
            {
                tbReader.FlowSetPtUser = valuesetter.Value.Content;
                tbReader.ExecuteCommand(MG1Reader.G1Commands.SetFlow);
            }
        }
        /// <summary>
        /// Always enabled.
        /// </summary>
        bool CanExecuteRelayCommandSetFlow()
        {
            return true;
        }

        /// <summary>
        /// Same sequence again, using the DewPoint unit, DewPointSetPtUser and SetDewPoint.
        /// </summary>
        void OnRunRelayCommandSetDewPoint()
        {
            VMValueSetter valuesetter = new VMValueSetter("DewPoint", DewPointSetPt, tbReader.Data.GetUnitUser("DewPoint"), double.MinValue, double.MaxValue, false, "0.00");

            if (VMValueSetter.ExecuteValueSetter(valuesetter))
            {
                tbReader.DewPointSetPtUser = valuesetter.Value.Content;
                tbReader.ExecuteCommand(MG1Reader.G1Commands.SetDewPoint);
            }
        }
        /// <summary>
        /// Always enabled.
        /// </summary>
        bool CanExecuteRelayCommandSetDewPoint()
        {
            return true;
        }



        /// <summary>
        /// Only the exact string "Start" sends Start. Any other value sends Stop, including
        /// "start", "Stop", an empty string or null.
        /// </summary>
        void OnRunRelayCommandStartStop(string action)
        {
            if (action == "Start")
            {
                tbReader.ExecuteCommand(MG1Reader.G1Commands.Start);
            }
            else
            {
                tbReader.ExecuteCommand(MG1Reader.G1Commands.Stop);
            }
        }
        /// <summary>
        /// Always enabled, whatever the action string.
        /// </summary>
        bool CanExecuteRelayCommandStartStop(string action)
        {
            return true;
        }


        #endregion

        /// <summary>
        /// Runs on each reader data-update event. The State value in SI units is cast to int, which
        /// truncates it, and is compared with the reader's InstrumentState values. If the state
        /// matches none of Error, Off or On, Action and Status keep their previous values. For
        /// example, Error gives Action "Start" and Status "ShutDown", the same action as Off but a
        /// different status.
        /// </summary>
        void tbReader_EvtDataUpdateComplete()
        {
            switch ((int)tbReader.Data.GetValueInUnitSI("State"))
            {
                case (int)EldeTra.MVVM.Basic.MBasicInstrumentReader.InstrumentState.Error:
                    Action = "Start";
                    Status = "ShutDown";
                    break;
                case (int)EldeTra.MVVM.Basic.MBasicInstrumentReader.InstrumentState.Off:
                    Action = "Start";
                    Status = "Stopped";
                    break;
                case (int)EldeTra.MVVM.Basic.MBasicInstrumentReader.InstrumentState.On:
                    Action = "Stop";
                    Status = "Running";
                    break;
            }
            // Readings, set points and unit labels are all taken in user units.
            SatTemperature = tbReader.Data.GetValueInUnitUser("SatTemperature");
            // The set point is read from the reader's stored user-unit value, not from the Data
            // readings. It therefore shows whatever the reader currently holds, including a value
            // just stored by a set command.
            SatTemperatureSetPt = tbReader.SatTemperatureSetPtUser;
            SatTemperatureUnit = tbReader.Data.GetStringUnitUser("SatTemperature");
            
            Flow = tbReader.Data.GetValueInUnitUser("Flow");
            FlowSetPt = tbReader.FlowSetPtUser;
            FlowUnit = tbReader.Data.GetStringUnitUser("Flow");

            DewPoint = tbReader.Data.GetValueInUnitUser("DewPoint");
            DewPointSetPt = tbReader.DewPointSetPtUser;
            DewPointUnit = tbReader.Data.GetStringUnitUser("DewPoint");
        }

        public void UpdateDescriptions()
        {
        }


        /// <summary>
        /// Refreshes the base key list first, then calls UpdateDescriptions.
        /// </summary>
        public override void UpdateKeyList()
        {
            base.UpdateKeyList();
            UpdateDescriptions();
        }
    }
}
