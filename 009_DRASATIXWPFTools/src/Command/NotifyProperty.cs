/*
 * Wraps a named value of type T so that bindings get PropertyChanged when the name or the content
 * changes. Value is the untyped entry point: Convert parses a string into an int, a double or an
 * enum before it is stored in Content. If parsing fails, the error is swallowed and Content keeps
 * its old value, but a Value change is still raised. GetSerializeableString joins the name, the
 * content text and, optionally, the type name with semicolons. NotifyPropertyComplexNotifyClass
 * keeps a ComplexNotifyClass in the base Value and serializes it through that object's own text
 * form. The LngTxt types are string properties, and one of them also carries typed UserData.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DRASATIX.WPF.Tools.Command
{
    /// <summary>
    /// INotifyPropertyChanged is supported with generic content type
    /// </summary>
    public class NotifyProperty<T> : INotifyProperty, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public NotifyProperty()
        { }

        /// <summary>
        /// The fields are assigned directly, so construction raises no PropertyChanged.
        /// </summary>
        public NotifyProperty(string name, T content)
        {
            this.name = name;
            this.content = content;
        }

        private string name;
        public string Name
        {
            get { return name; }
            // With no argument, CallerMemberName supplies "Name" as the property name.
            set { name = value; OnPropertyChanged(); }
        }

        private T content;
        public T Content
        {
            get { return content; }
            set { content = value; OnPropertyChanged(nameof(Content)); }
        }
        public object Value
        {
            get { return content; }
            set
            {
                // A parse or cast failure is discarded: Content keeps its old value, yet Value
                // still raises a change, so a bound view rereads the unchanged content.
                try
                {
                    Content = Convert(value);
                }
                catch { }
                OnPropertyChanged(nameof(Value));
            }
        }
        public string ContentType
        {
            get
            {
                return typeof(T).ToString();
            }
        }

        public string GetSerializeableString(bool withType = false)
        {
            // A null Content becomes an empty middle field; for example, name "Speed" with content
            // 12 gives "Speed;12;" without the type and "Speed;12;System.Int32" with it.
            if (withType) return Name + ";" + Content?.ToString() + ";" + typeof(T).ToString();
            else return Name + ";" + Content?.ToString() + ";";
        }

        private T Convert(object value)
        {
            object cValue = value;

            // Takes the runtime type of Content; T is used while Content is null.
            Type type = Content != null ? GetContentType() : typeof(T);
            // Only string input is parsed, and any other value goes straight to the cast below.
            // With T int, "42" becomes 42, while "4.2" throws a FormatException that the Value
            // setter swallows.
            if (value is string && type != typeof(string))
            {
                if(type== typeof(int))       cValue = int.Parse(value.ToString());
                else if(type == typeof(double))     cValue = double.Parse(value.ToString());
                else if(type.IsEnum)       cValue = Enum.Parse(type, value.ToString());
                else if(type == typeof(string))     cValue = value;
                else { throw new Exception("NotifyProperty: Generic type '" + type.ToString() + "' not supported"); }
            }

            // The runtime type wins over T: with T object and Content holding an int, the text "7"
            // is stored as a boxed int.
            return (T)cValue;
        }

        public string GetName()
        {
            return Name;
        }

        public object GetContent()
        {
            return Content;
        }
        public void SetContent(object content)
        {
            Content = (T)content;
        }

        public Type GetContentType()
        {
            // Throws when Content is null; Convert calls this only after checking for null.
            return Content.GetType();
        }

        public override string ToString()
        {
            // Throws when Content is null, unlike ObservableProperty's ToString.
            return Content.ToString();
        }
    }

    /// <summary>
    /// Content reads the base Value with as, so a Value of any other type reads back as null.
    /// </summary>
    public class NotifyPropertyComplexNotifyClass : NotifyPropertyBase
    {

        public NotifyPropertyComplexNotifyClass() : base("", typeof(ComplexNotifyClass)) { }
        public NotifyPropertyComplexNotifyClass(string name, ComplexNotifyClass content) : base(name, typeof(ComplexNotifyClass), content) { }

        public ComplexNotifyClass Content
        {
            get { return Value as ComplexNotifyClass; }
            set
            {
                Value = value;
                OnPropertyChanged(nameof(Content));
            }
        }
        public override string GetSerializeableString(bool withType = false)
        {
            // Content must be non-null here, because its ToSerializeableString is called directly.
            if (withType) return Name + ";" + Content.ToSerializeableString() + ";" + typeof(ComplexNotifyClass).ToString();
            else return Name + ";" + Content.ToSerializeableString() + ";";
        }

        public override void SetContent(object content)
        {
            // Input that is not a ComplexNotifyClass is stored as null instead of throwing.
            Content = content as ComplexNotifyClass;
        }
    }

    public class LngTxtNotifyProperty : NotifyProperty<string>
    {
        public LngTxtNotifyProperty() {}
    }

    /// <summary>
    /// Content stays a string whatever T is; T only types the attached UserData.
    /// </summary>
    public class LngTxtNotifyProperty<T> : NotifyProperty<string>
    {
        private T _userData;
        public T UserData
        {
            get { return _userData; }
            set
            {
                _userData = value;
                OnPropertyChanged(nameof(UserData));
            }
        }

        public LngTxtNotifyProperty() { }
    }
}
