using System;
using System.ComponentModel;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.UserControls.SetPoint;

namespace DRASATIX.WPF.Tools.UserControls.WindowValueInput
{
    /// <summary>
    /// Base of the modal setter dialogs' view models: the unit of the value and a common way to
    /// show the dialog and read the value as a number.
    /// </summary>
    public abstract class VMSetterBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public NotifyProperty<Physics.Physics.UnitE> ValueUnit { get; set; } = new NotifyProperty<Physics.Physics.UnitE>();

        public abstract double GetValueAsDouble();

        /// <summary>
        /// Shows the dialog of the concrete setter; true when the value was confirmed.
        /// </summary>
        protected abstract bool DerivedExecuteSetter(VMSetterBase vm);

        /// <summary>
        /// Shows the dialog that belongs to vm and blocks until it closes.
        /// </summary>
        public static bool ExecuteSetter(VMSetterBase vm)
        {
            return vm.DerivedExecuteSetter(vm);
        }
    }

    /// <summary>
    /// A setter whose value is a NotifyProperty of T.
    /// </summary>
    public abstract class VMSetterGeneric<T> : VMSetterBase
    {
        public abstract NotifyProperty<T> Value { get; set; }

        /// <summary>
        /// A set point mapping gives its mapped value; anything else is converted as it is.
        /// </summary>
        public override double GetValueAsDouble()
        {
            object content = Value.Content;
            if (content is MSetPoint.Mapping mapping)
            {
                content = mapping.Value;
            }
            return Convert.ToDouble(content);
        }
    }
}
