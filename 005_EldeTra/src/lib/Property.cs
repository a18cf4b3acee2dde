/*
 * Defines observable label and value pairs for data binding. Property holds a string label and an
 * untyped value, Property<T> adds a typed key, and PropertyWithLanguage<T> adds an extra parameter
 * string and an optional key-to-text dictionary that can override the label. Every setter stores
 * its field and then calls RaisePropertyChanged with the property name, so bound views can
 * refresh. Copy constructors chain down the hierarchy, and each level copies only its own fields
 * from the source.
 */
using DRASATIX.WPF.Tools.Command;
using NLog;

namespace EldeTra.lib
{
    /// <summary>
    /// Adds key-based label lookup: when Language is set, Label returns the dictionary entry for
    /// Key instead of the stored label.
    /// </summary>
    public class PropertyWithLanguage<T> : Property<T>
    {
        private string _addParameter;

        /// <summary>
        /// Gets or sets the language.
        /// </summary>
        /// <value>The language.</value>
        [System.Xml.Serialization.XmlIgnore]
        public System.Collections.Generic.Dictionary<T, string> Language { get; set; }

        /// <summary>
        /// Starts with no dictionary and an empty extra parameter, so Label falls back to the
        /// stored label.
        /// </summary>
        protected PropertyWithLanguage()
        {
            Language = null;
            _addParameter = string.Empty;
        }

        public PropertyWithLanguage(T key, string label, string value, string addParameter)
            : base(key, label, value)
        {
            Language = null;
            _addParameter = addParameter;
        }

        public PropertyWithLanguage(Property<T> property)
            : base(property)
        {
            // The dictionary is shared with the source, not copied, so edits to it are visible
            // through both objects.
            Language = (property as PropertyWithLanguage<T>).Language;
            // String.Clone returns the same instance, and since strings are immutable this acts as
            // a plain copy.
            _addParameter = (property as PropertyWithLanguage<T>).AddParameter.Clone() as string;
        }

        /// <summary>
        /// Gets or sets the additional parameter.
        /// </summary>
        /// <value>The additional parameter.</value>
        public string AddParameter
        {
            set
            {
                _addParameter = value;
                this.RaisePropertyChanged("AddParameter");
            }
            get
            {
                return _addParameter;
            }
        }
        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        /// <value>The label.</value>
        public new string Label
        {
            set
            {
                // The base setter already raises Label, so this call raises it a second time.
                base.Label = value;
                this.RaisePropertyChanged("Label");
            }
            // This Label hides the base one with new, so code holding the object as Property or
            // Property<T> gets the stored label, never the translated one.
            get
            {
                // Falls back to the stored label. For example, Key 2 with a dictionary holding
                // only keys 1 and 3 throws KeyNotFoundException, which the empty catch swallows,
                // so the base label is returned.
                var result = base.Label;
                try
                {
                    if (Language != null)
                    {
                        result = Language[Key];
                    }
                }
                catch (System.Exception)
                {
                }
                return result;
            }
        }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    }

    /// <summary>
    /// The untyped base class: a string label and an object value, both raising change notification
    /// when set.
    /// </summary>
    public class Property : ObservableClass

    {
        private object _value;
        private string _label;

        public Property()
        {
            _label = string.Empty;
            _value = null;
        }

        public Property(string value)
        {
            _label = string.Empty;
            _value = value;
        }
        public Property(string label, string value)
        {
            _label = label;
            _value = value;
        }
        public Property(Property property)
        {
            // MemberwiseClone makes a shallow copy, so Value ends up referencing the same object
            // as the source's Value.
            Property temp = (Property)property.MemberwiseClone();
            _label = temp._label;
            _value = temp._value;
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public object Value
        {
            set
            {
                _value = value;
                this.RaisePropertyChanged("Value");
            }
            get
            {
                return _value;
            }
        }
        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        /// <value>The label.</value>
        public string Label
        {
            set
            {
                _label = value;
                this.RaisePropertyChanged("Label");
            }
            get
            {
                return _label;
            }
        }
    }

    #region Generic Classes

    /// <summary>
    /// Adds a typed key. The base copy does not include it, so each constructor here sets it.
    /// </summary>
    public class Property<T> : Property
    {
        private T _key;

        public Property()
        {
        }

        public Property(T key, string value) : base(value)
        {
            _key = key;
        }
        public Property(T key, string label, string value) : base(label, value)
        {
            _key = key;
        }
        public Property(Property<T> property) : base(property)
        {
            // Reads the key from a shallow clone of the source, which gives the same value as
            // property.Key.
            _key = (property.MemberwiseClone() as Property<T>).Key;
        }

        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        /// <value>The key.</value>
        public T Key
        {
            set
            {
                _key = value;
                this.RaisePropertyChanged("Key");
            }
            get
            {
                return _key;
            }
        }
    }

    #endregion // Generic Classes
}
