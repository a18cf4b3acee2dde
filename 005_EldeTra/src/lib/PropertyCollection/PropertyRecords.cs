 /*
  * Keeps a typed, observable list of records and saves it to or loads it from an XML file.
  * Serialize writes only the Records collection, not this wrapper, and Deserialize expects a file
  * with that same shape. Replacing Records raises a change notification.
  */
 using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;
using DRASATIX.WPF.Tools.Command;

namespace EldeTra.lib.PropertyCollection
{
    [Serializable]
    public class PropertyRecords<T> : ObservableClass
    {
        private ObservableCollection<T> _records = new ObservableCollection<T>();

        [XmlElement("Records")]
        public ObservableCollection<T> Records
        {
            get { return _records; }
            set
            {
                _records = value;
                RaisePropertyChanged("Records");
            }
        }

        public PropertyRecords()
        {
            _records = new ObservableCollection<T>();
        }

        /// <summary>
        /// StreamWriter(path) overwrites any existing file. This method always returns true; file
        /// or serializer errors come out as exceptions.
        /// </summary>
        public virtual bool Serialize(string path)
        {
            var serializer = new XmlSerializer(Records.GetType());
            using (var writer = new StreamWriter(path))
            {
                serializer.Serialize(writer, Records);
            }
            return true;
        }

        public virtual void Deserialize(string path)
        {
            // Records is first reset to a new empty collection, which raises one change
            // notification, and the loaded collection then raises a second one.
            Records = new ObservableCollection<T>();
            var serializer = new XmlSerializer(Records.GetType());
            using (var reader = new StreamReader(path))
            {
                Records = serializer.Deserialize(reader) as ObservableCollection<T>;
            }
        }
    }
}
