/*
 * Base for bindable objects: a subclass calls RaisePropertyChanged from a property setter, and the
 * compiler supplies that setter's property name, so listeners such as WPF bindings refresh.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace EldeTra.DataView
{
    //Base class for data binding
    public class ObservableClass : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string caller = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(caller));
        }
    }
}
