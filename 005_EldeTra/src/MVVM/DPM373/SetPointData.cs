/*
 * Bindable set point record shared by view models and views. The base class stores an enum key, an
 * untyped value and a label. The generic subclasses put typed Key and Value views over those same
 * fields and can carry a dictionary of extra data.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EldeTra.MVVM.DPM373
{
    /// <summary>
    /// Provides a consistent set point data structure between VMs and Views
    /// </summary>
    public class SetPointDataBase : DRASATIX.WPF.Tools.Command.ObservableClass
    {
        protected Enum _key;
        protected object _value;

        /// <summary>
        /// Unlike Value and Label, setting Key raises no change notification, so bound views do not
        /// see a new key until something else refreshes them.
        /// </summary>
        public Enum Key
        {
            get { return _key; }
            set { _key = value; }
        }

        public object Value
        {
            get { return _value; }
            set
            {
                _value = value;
                RaisePropertyChanged("Value");
            }
        }

        private string _label = "";

        public string Label
        {
            get { return _label; }
            set
            {
                _label = value;
                RaisePropertyChanged("Label");
            }
        }
    }

    /// <summary>
    /// The typed Key and Value hide the base members, so code holding a SetPointDataBase reference
    /// still reads and writes the object forms.
    /// </summary>
    public class SetPointDataGeneric<T, U> : SetPointDataBase
    {
        public new T Key
        {
            get { return (T)Convert.ChangeType(_key, typeof(T)); }
            set { _key = (Enum)Convert.ChangeType(value, typeof(Enum)); }
        }

        public new U Value
        {
            // Each read converts the stored object with Convert.ChangeType, so a stored int 5 read
            // with U as double gives 5.0.
            get { return (U)Convert.ChangeType(_value, typeof(U)); }
            // This setter goes through the base Value setter, so bound views
            // are notified.
            set { base.Value = value; }
        }
    }

    public class SetPointDataGeneric<T, U, V, W> : SetPointDataGeneric<T, U>
    {
        public Dictionary<V, W> CustomData { get; set; }

        public object GetCustomData(V part)
        {
            // Both the dictionary key and the argument are converted to Enum and compared with
            // Equals, so they match only when they share enum type and value. The result is the
            // whole key/value pair, boxed, or a default pair when nothing matches.
            return CustomData.FirstOrDefault(c => Equals((Enum)Convert.ChangeType(c.Key, typeof(Enum)), (Enum)Convert.ChangeType(part, typeof(Enum))));
        }
    }
}
