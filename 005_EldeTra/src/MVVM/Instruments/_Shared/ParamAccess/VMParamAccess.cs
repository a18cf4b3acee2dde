/*
 * Exposes a bindable command that changes a parameter's set point on the instrument. For a double
 * set-point parameter it opens a value dialog, then sends the set command plus the entered value
 * over the reader's serial port, wrapped in a lock and unlock on a key built from the
 * communication Id and Serial. Any other parameter type is ignored.
 */
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Physics;
using System.ComponentModel;
using DRASATIX.WPF.Tools.UserControls.WindowValueInput;

namespace EldeTra.MVVM.Instruments._Shared.ParamAccess
{
    public class VMParamAccess : INotifyPropertyChanged
    {
        private RelayCommand<MParamBase> _ChangeSetPointCommand;

        private MParamAccess _model;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public RelayCommand<MParamBase> ChangeSetPointCommand
        {
            get
            {
                // Created on first access and cached, so every binding gets the same command
                // instance.
                if (_ChangeSetPointCommand == null)
                {
                    _ChangeSetPointCommand = new RelayCommand<MParamBase>(this.ChangeSetPoint_Execute, this.ChangeSetPoint_CanExecute);
                }
                return _ChangeSetPointCommand;
            }
        }

        private void ChangeSetPoint_Execute(MParamBase param)
        {
            // Only double set points are handled; an int set point such as AutoMirrorCheck does
            // nothing.
            if(param is MParamWithSetPoint<double>)
            {
                MParamWithSetPoint<double> p = (MParamWithSetPoint<double>)param;
                // The dialog gets a fixed percent unit rather than p.Unit, the full double range
                // and a two-decimal display format.
                VMValueSetter setter = new VMValueSetter(p.Label, p.SetPoint, Physics.UnitE.DimensionlessInPercent, double.MinValue, double.MaxValue, false, "0.00");
                // Short-circuit order means the dialog is always shown before the port is checked;
                // nothing is sent when either test fails.
                if (VMValueSetter.ExecuteValueSetter(setter) && Model.Reader.SerialPort != null)
                {
                    // Value can be set and was set
                    Model.Reader.SerialPort.Lock(Model.Reader.ConcreteComm.Id + "_" + Model.Reader.ConcreteComm.Serial); // Lock 
                    double setpoint = setter.Value.Content;
                    // Invariant culture keeps a dot decimal separator, e.g. 12.5 on FrostPoint
                    // sends "fp=12.5" with the configured send terminator.
                    Model.Reader.SerialPort.Send(p.SetPointCommand + setpoint.ToString(System.Globalization.CultureInfo.InvariantCulture), Model.Reader.ConcreteComm.Communication.TerminatorSend);
                    Model.Reader.SerialPort.Unlock(Model.Reader.ConcreteComm.Id + "_" + Model.Reader.ConcreteComm.Serial); // Unlock 
                }
            }
        }

        /// <summary>
        /// Always true, so the command stays enabled even for parameters Execute ignores.
        /// </summary>
        private bool ChangeSetPoint_CanExecute(MParamBase param)
        {
            return true;
        }

        public MParamAccess Model
        {
            get
            {
                return _model;
            }

            set
            {
                if (value == _model)
                    return;
                _model = value;
                OnPropertyChanged(nameof(Model));
            }
        }

        public VMParamAccess(MParamAccess model)
        {
            // Sets the field directly, so construction raises no Model notification.
            _model = model;
        }
    }
}
