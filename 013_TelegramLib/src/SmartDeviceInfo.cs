/*
 * Describes one device info entry: it adds a data type, a description and an attribute to the
 * inherited name and value, and raises OnPropertyChanged when each of these changes. Setting
 * Attribute also derives the three flags IsReadOnly, IsMandatory and IsOptional from its text.
 * Setting Description first rewrites a few known phrasings. Both non-default constructors go
 * through Initialize, which assigns through the setters, so these rules also apply during
 * construction.
 */
#region
using System;
using Newtonsoft.Json;
#endregion

namespace TelegramLib
{
    public class SmartDeviceInfo : SetSmartDeviceInfo
    {
        #region Properties
        [JsonProperty("datatype")]
        public string DataType
        {
            get { return _dataType; }
            set
            {
                // Returns early on an equal value, so no notification fires when nothing changed.
                if (value == _dataType)
                    return;
                _dataType = value;
                OnPropertyChanged("DataType");
            }
        }
        private string _dataType;

        [JsonProperty("description")]
        public string Description
        {
            get { return _description; }
            set
            {

                // The rewrite runs before the equality check, so the stored text is compared in
                // its rewritten form. Setting either phrasing of the same entry again raises no
                // second notification.
                string desc = DoWorkaround(value);


                if (desc == _description)
                    return;
                _description = desc;
                OnPropertyChanged("Description");
            }
        }

        private string _description;

        /// <summary>
        /// Maps seven exact, case-sensitive strings to their forms without "due". Any other value,
        /// null included, passes through unchanged.
        /// </summary>
        private string DoWorkaround(string value)
        {
            string str = value;

            // Align the description names with the Set names by dropping 'due'
            if (str == "last calibration due date")
                str = "last calibration date";
            else if (str == "next calibration due date")
                str = "next calibration date";
            else if (str == "last calibration due date with recommend validity period in day")
                str = "last calibration date with recommend validity period in day";
            else if (str == "last calibration due Year")
                str = "last calibration Year";
            else if (str == "last calibration due month")
                str = "last calibration month";
            else if (str == "last calibration due day")
                str = "last calibration day";
            else if (str == "recommend validity period from last calibration due in day")
                str = "recommend validity period from last calibration in day";

            return str;
        }
        

        [JsonProperty("attribute")]
        public string Attribute
        {
            get { return _attribute; }
            set
            {
                if (value == _attribute)
                    return;
                _attribute = value;
                // Each flag comes from a case-insensitive full match, so at most one of the three
                // is true. For example, "readonly" sets IsReadOnly, while any other text, or null,
                // clears all three.
                IsReadOnly = string.Compare(_attribute, "ReadOnly", true) == 0;
                IsMandatory = string.Compare(_attribute, "Mandatory", true) == 0;
                IsOptional = string.Compare(_attribute, "Optional", true) == 0;
                OnPropertyChanged("Attribute");
            }
        }
        private string _attribute;
        private static int ctr;

        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                _isReadOnly = value;
                OnPropertyChanged("IsReadOnly");
            }
        }

        /// <summary>
        /// Starts true. A default-constructed entry, or one built with a null attribute, therefore
        /// stays read-only, because the Attribute setter returns early on null without recomputing
        /// the flags.
        /// </summary>
        private bool _isReadOnly = true;

        public bool IsMandatory
        {
            get { return _isMandatory; }
            set
            {
                _isMandatory = value;
                OnPropertyChanged("IsMandatory");
            }
        }

        private bool _isMandatory;

        public bool IsOptional
        {
            get { return _isOptional; }
            set
            {
                _isOptional = value;
                OnPropertyChanged("IsOptional");
            }
        }

        private bool _isOptional;

        #endregion

        // Constructors
        #region Constructors

        public SmartDeviceInfo()
        {

        }

        public SmartDeviceInfo(SmartDeviceInfo origin)
        {
            // Reads the origin through its public properties, so its description passes through
            // the rewrite again, which leaves already rewritten text as it is.
            Initialize(origin.Name, origin.Value, origin.DataType, origin.Description, origin.Attribute);
        }

        public SmartDeviceInfo(string name, string value, string dataType, string description, string attribute)
        {
            Initialize(name, value, dataType, description, attribute);
        }

        private void Initialize(string name, string value, string dataType, string description, string attribute)
        {
            this.Name = name;
            this.Value = value;
            this.DataType = dataType;
            this.Description = description;
            this.Attribute = attribute;

        }

        #endregion

        // Methods
        #region Methods
        public virtual string ToSimpleProtocol()
        {
            return $@"*** NOT SUPPORTED ***";
        }
        public override string ToString()
        {
            // Builds up to three lines. The first is the value, or "Parameter " plus the name when
            // the value is empty. Then "Get: " plus the name and the data type, and "Set: " plus
            // the name and the description, each only when non-empty and joined directly with no
            // space: name "x" and data type "int" give "Get: xint".
            return ((String.IsNullOrEmpty(_value) ? "Parameter " + _name : _value) +
                (String.IsNullOrEmpty(_dataType) ? "" : System.Environment.NewLine + "Get: " + _name + _dataType) +
                (String.IsNullOrEmpty(_description) ? "" : System.Environment.NewLine + "Set: " + _name + _description));
        }


        #endregion
    }
}
