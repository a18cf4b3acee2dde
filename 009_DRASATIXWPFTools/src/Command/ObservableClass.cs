using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace DRASATIX.WPF.Tools.Command
{
    /// <summary>
    /// Base class for data binding: raises PropertyChanged by name, by the calling member's name
    /// or by a property expression.
    /// </summary>
    public class ObservableClass : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableClass()
        { }

        /// <summary>
        /// CallerMemberName fills in the calling member's name, so a property setter can call this
        /// without arguments.
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises the change for the property the expression names, e.g. () => PortName.
        /// </summary>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            MemberExpression member = propertyExpression.Body as MemberExpression;
            RaisePropertyChanged(member?.Member.Name ?? "");
        }
    }
}
