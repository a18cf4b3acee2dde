/*
 * Holds a named value of type T and announces changes to Name, Content and Value through
 * ObservableClass's RaisePropertyChanged. Value lets untyped callers assign it: Convert parses a
 * string into the content's type. A failed parse or cast is ignored, but Value still notifies.
 * GetSerializeableString writes "name;content;", optionally followed by the type name. The
 * LngTxtProperty variants are string properties, and one of them carries typed UserData.
 */
using System;

namespace DRASATIX.WPF.Tools.Command
{
    /// <summary>
    /// This class can use for observable properties implementations
    /// </summary>
    public class ObservableProperty<T> : ObservableClass, IObservableProperty
    {
        private string name;
        public string Name
        {
            get => name;
            set
            {
                name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        private T content;
        public T Content
        {
            get => content;
            set
            {
                content = value;
                RaisePropertyChanged(nameof(Content));
            }
        }

        /// <summary>
        /// Reading Value returns the boxed content directly; only the setter goes through Convert.
        /// </summary>
        public object Value
        {
            get => content;
            set
            {
                try
                {
                    Content = Convert(value);
                }
                catch { }
                RaisePropertyChanged(nameof(Value));
            }
        }

        public string ContentType
        {
            get
            {
                return typeof(T).ToString();
            }
        }

        public ObservableProperty() : base() { }

        /// <summary>
        /// The fields are set directly, so no notification fires during construction.
        /// </summary>
        public ObservableProperty(string name, T content) : base()
        {
            this.name = name;
            this.content = content;
        }

        public string GetSerializeableString(bool withType = false)
        {
            if (withType) return Name + ";" + Content?.ToString() + ";" + typeof(T).ToString();
            else return Name + ";" + Content?.ToString() + ";";
        }

        private T Convert(object value)
        {
            object cValue = value;

            // The runtime type of Content decides how the text is parsed; T is used while Content is null.
            Type type = Content != null ? GetContentType() : typeof(T);
            // With T object and Content holding 3.5, the type is double, so "2.25" is parsed to
            // the number 2.25 instead of being stored as a string.
            if (value is string && type != typeof(string))
            {
                if (type == typeof(int))            cValue = int.Parse(value.ToString());
                else if (type == typeof(double))    cValue = double.Parse(value.ToString());
                else if (type.IsEnum)               cValue = Enum.Parse(type, value.ToString());
                else if (type == typeof(string))    cValue = value;
                else { throw new Exception("ObservableProperty: Generic type '" + type.ToString() + "' not supported"); }
            }

            // Non-string input is only cast, so a boxed int given for a double T throws an
            // InvalidCastException, which the Value setter discards.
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
            return Content.GetType();
        }

        public override string ToString()
        {
            // A null Content gives an empty string instead of throwing.
            if (Content != null) return Content.ToString();
            return "";
        }
    }

    public class LngTxtProperty : ObservableProperty<string>
    {
        public LngTxtProperty() { }
    }

    /// <summary>
    /// Content is always a string; T only types the UserData kept alongside it.
    /// </summary>
    public class LngTxtProperty<T> : ObservableProperty<string>
    {
        private T _userData;
        public T UserData
        {
            get => _userData;
            set
            {
                _userData = value;
                RaisePropertyChanged(nameof(UserData));
            }
        }

        public LngTxtProperty() { }
    }
}
