/*
 * Holds one name/value pair that Newtonsoft.Json writes under the keys name and value, and tells
 * bound listeners through PropertyChanged when either one changes.
 */
#region
using System.ComponentModel;
using Newtonsoft.Json;
#endregion

namespace TelegramLib
{
    /// <summary>
    /// One named sensor detail as sent to the instrument: name and value only. Every setter raises
    /// a change notice.
    /// </summary>
    public class SetSmartDeviceInfo : INotifyPropertyChanged
    {
        #region Properties

        public event PropertyChangedEventHandler PropertyChanged;

        [JsonProperty("name")]
        public string Name
        {
            get { return _name; }
            set
            {
                // Assigning the value already held, by string equality, returns before the notice,
                // so setting "a" over "a" raises nothing; null over null does the same.
                if (value == _name)
                    return;
                _name = value;
                OnPropertyChanged("Name");
            }
        }
        protected string _name;

        [JsonProperty("value")]
        public string Value
        {
            get { return _value; }
            set
            {
                if (value == _value)
                    return;
                _value = value;
                OnPropertyChanged("Value");
            }
        }
        protected string _value;

        #endregion

        // Constructors
        #region Constructors

        public SetSmartDeviceInfo()
        {

        }

        /// <summary>
        /// Goes through the setters, but no handler can be attached yet, so these notices reach
        /// nobody.
        /// </summary>
        public SetSmartDeviceInfo(string name, string value)
        {
            Name = name;
            Value = value;
        }

        #endregion

        // Methods
        #region Methods

        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscriber the event is null and nothing is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
