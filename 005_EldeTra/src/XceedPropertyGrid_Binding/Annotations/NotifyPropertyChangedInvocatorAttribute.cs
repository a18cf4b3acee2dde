using System;

namespace XceedPropertyGrid_Binding.Annotations {
    /// <summary>
    /// Marks the method that raises PropertyChanged for a class implementing INotifyPropertyChanged;
    /// a hint for code analysis, without effect at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute {
        public NotifyPropertyChangedInvocatorAttribute() { }

        public NotifyPropertyChangedInvocatorAttribute(string parameterName) {
            ParameterName = parameterName;
        }

        public string ParameterName { get; private set; }
    }
}
