/*
 * Keeps a bindable collection of observable properties and looks them up by name, given either as
 * a string or as an enum value. Each lookup takes the first property whose name matches and
 * returns null when none matches.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DRASATIX.WPF.Tools.Command
{
    public class ObservableRecord : ObservableClass
    {
        private ObservableCollection<IObservableProperty> _record = new ObservableCollection<IObservableProperty>();
        public ObservableCollection<IObservableProperty> Record
        {
            get => _record;
            set
            {
                _record = value;
                RaisePropertyChanged(nameof(Record));
            }
        }

        public IObservableProperty GetProperty(string name)
        {
            return Record.Where(f => f.GetName() == name).FirstOrDefault();
        }

        public IObservableProperty GetProperty(Enum key)
        {
            // An enum key matches through ToString, so a value named Fast finds the property named
            // "Fast".
            return Record.Where(f => f.GetName() == key.ToString()).FirstOrDefault();
        }

        public Dictionary<string, IObservableProperty> GetProperties(List<string> keys)
        {
            Dictionary<string, IObservableProperty> dic = new Dictionary<string, IObservableProperty>();
            foreach (string key in keys)
            {
                // Dictionary.Add throws an ArgumentException on a repeated key, and a name with no
                // match is stored with a null value.
                dic.Add(key, GetProperty(key.ToString()));
            }
            return dic;
        }

        public Dictionary<Enum, IObservableProperty> GetProperties(List<Enum> keys)
        {
            Dictionary<Enum, IObservableProperty> dic = new Dictionary<Enum, IObservableProperty>();
            foreach (Enum key in keys)
            {
                dic.Add(key, GetProperty(key));
            }
            return dic;
        }
    }
}
