/*
 * ObservablePropertyBase gives untyped observable properties a common base. It stores the name,
 * the value and a declared content type as plain fields, and leaves serialization and content
 * assignment to subclasses. ObservablePropertyComplexClass is such a subclass for ComplexClass. It
 * exposes the stored value as a typed Content and places ComplexClass's own "_;"-joined text
 * inside the usual "name;content;" layout.
 */
using System;
using System.Runtime.CompilerServices;

namespace DRASATIX.WPF.Tools.Command
{
    public interface IObservableProperty
    {
        string GetSerializeableString(bool withType = false);
        string GetName();
        object Value { get; set; }
        Type GetContentType();
    }
    public abstract class ObservablePropertyBase : ObservableClass, IObservableProperty
    {
        private string _name;
        private object _value;
        /// <summary>
        /// This field is set only by the constructor. GetContentType returns this declared type,
        /// not the runtime type of the value, unlike ObservableProperty.
        /// </summary>
        private Type _contentType;

        public ObservablePropertyBase() { }

        public ObservablePropertyBase(string name, Type contentType, object value = null)
        {
            _name = name;
            _contentType = contentType;
            _value = value;
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        public object Value
        {
            get => _value;
            set
            {
                _value = value;
                RaisePropertyChanged(nameof(Value));
            }
        }

        public string ContentType
        {
            get {
                // Throws when the parameterless constructor was used, because _contentType is then
                // null.
                return _contentType.ToString();
            }
        }

        public abstract string GetSerializeableString(bool withType = false);
        
        public string GetName() { return Name; }

        public object GetContent() { return Value; }

        public abstract void SetContent(object content);

        public Type GetContentType() { return _contentType; }
    }

    public class ObservablePropertyComplexClass : ObservablePropertyBase
    {
        public ObservablePropertyComplexClass() : base("", typeof(ComplexClass)) { }

        public ObservablePropertyComplexClass(string name, ComplexClass content) : base(name, typeof(ComplexClass), content) { }

        public ComplexClass Content
        {
            get { return Value as ComplexClass; }
            // Setting Content raises two changes: Value first, from the base setter, and then
            // Content.
            set
            {
                Value = value;
                RaisePropertyChanged(nameof(Content));
            }
        }
        public override string GetSerializeableString(bool withType=false)
        {
            // Content must not be null, because its ToSerializeableString is called directly.
            if(withType) return Name + ";" + Content.ToSerializeableString() + ";" + typeof(ComplexClass).ToString();
            else return Name + ";" + Content.ToSerializeableString() + ";" ;
        }

        public override void SetContent(object content)
        {
            Content = content as ComplexClass;
        }
    }

}
