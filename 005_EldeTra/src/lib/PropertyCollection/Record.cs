/*
 * Holds an observable list of items that can be looked up by an enum key. Each lookup casts every
 * item to Property<TU> and returns the first whose Key equals the given key; the typed getters
 * pass the found Value through Convert. The copy constructor builds new items instead of sharing
 * the source's items.
 */
using System;
using System.Linq;
using DRASATIX.WPF.Tools.Command;

namespace EldeTra.lib.PropertyCollection
{
    [Serializable()]
    public class Record<T> : ObservableClass
    {
        private System.Collections.ObjectModel.ObservableCollection<T> _properties = new System.Collections.ObjectModel.ObservableCollection<T>();

        public Record()
        {
            this.Properties = new System.Collections.ObjectModel.ObservableCollection<T>();
        }
        public Record(params T[] properties) 
        {
            foreach (var item in properties)
            {
                this.Properties.Add(item);
            }
        }
        //Copy Constructor
        public Record(Record<T> record) 
        {
            foreach (var item in record.Properties)
            {
                // Each item is copied by calling T's constructor that takes one argument of the
                // item's type. Activator throws if T has no such constructor.
                T copiedItem = (T)Activator.CreateInstance(typeof(T), new object[] { item });
                this.Properties.Add(copiedItem);
            }
        }

        public void AddProperty(T property) 
        {
            this.Properties.Add(property);
        }
        public void AddProperties(params T[] properties)
        {
            foreach (var item in properties)
            {
                this.Properties.Add(item);
            }
        }

         [System.Xml.Serialization.XmlElement("Properties")]
        public System.Collections.ObjectModel.ObservableCollection<T> Properties 
        {
            get { return _properties; }
            set
            {
                _properties = value;
                // Replacing the whole collection raises Properties, so bindings can switch to the
                // new list.
                RaisePropertyChanged("Properties");
            }
        }

        public T Get<TU>(TU key)
        {
            // First throws InvalidOperationException when no item matches. An item that is not a
            // Property<TU> becomes null through the cast, and reading its Key then throws.
            return _properties.First(p => Object.Equals(((p as Property<TU>).Key as Enum), (key as Enum)));
        }
        public Object GetValue<TU>(TU key)
        {
            return (_properties.First(p => Object.Equals(((p as Property<TU>).Key as Enum), (key as Enum))) as Property).Value;
        }
        public Object GetValue(Enum key)
        {
            // The key is compared directly here, so each item must be a Property<Enum>.
            return (_properties.First(p => Object.Equals((p as Property<Enum>).Key, key)) as Property).Value;
        }
        
        public Boolean GetBool<TU>(TU key)
        {
            // The typed getters return Convert's default for a null value and throw for values it
            // cannot convert.
            return Convert.ToBoolean(GetValue<TU>(key));
        }
        public Double GetDouble<TU>(TU key)
        {
            return Convert.ToDouble(GetValue<TU>(key));
        }
        public Int16 GetInt16<TU>(TU key)
        {
            return Convert.ToInt16(GetValue<TU>(key));
        }
        public Int32 GetInt32<TU>(TU key)
        {
            return Convert.ToInt32(GetValue<TU>(key));
        }
        public Int64 GetInt64<TU>(TU key)
        {
            return Convert.ToInt64(GetValue<TU>(key));
        }
        public UInt16 GetUInt16<TU>(TU key)
        {
            return Convert.ToUInt16(GetValue<TU>(key));
        }
        public UInt32 GetUInt32<TU>(TU key)
        {
            return Convert.ToUInt32(GetValue<TU>(key));
        }
        public UInt64 GetUInt64<TU>(TU key)
        {
            return Convert.ToUInt64(GetValue<TU>(key));
        }
        public String GetLabel<TU>(TU key)
        {
            return (_properties.First(p => Object.Equals(((p as Property<TU>).Key as Enum), (key as Enum))) as Property).Label;

        }
     
       
    }
}
