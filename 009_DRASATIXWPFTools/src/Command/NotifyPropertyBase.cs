using System;

namespace DRASATIX.WPF.Tools.Command
{
    /// <summary>
    /// The INotifyProperty face of ObservablePropertyBase: untyped Value, content type fixed at
    /// construction.
    /// </summary>
    public abstract class NotifyPropertyBase : ObservablePropertyBase, INotifyProperty
    {
        public NotifyPropertyBase() { }

        public NotifyPropertyBase(string name, Type contentType, object value = null) : base(name, contentType, value) { }

        protected void OnPropertyChanged(string propertyName)
        {
            RaisePropertyChanged(propertyName);
        }
    }

    /// <summary>
    /// A ComplexClass seen through IComplexNotifyProperty.
    /// </summary>
    public class ComplexNotifyClass : ComplexClass, IComplexNotifyProperty
    {
    }
}
