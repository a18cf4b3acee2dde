/*
 * Keeps settings grouped in sections, backed by a Config object bound to a file name, and loads,
 * resets and saves them. A derived class declares its keys and defaults in Initialize through the
 * Add overloads and reads them with GetSetting. Load(fileName) runs the needed order: bind the
 * file, clear the sections, let Initialize rebuild the defaults, reset every value to its default
 * and then read the file. Add, GetSetting, SetDefault and CreateStdFile use _config directly, so
 * FileName must be set first.
 */
using NLog;
using System;
using System.IO;
using System.Windows;
using EldeTra.Configuration.ZenmeLia;

namespace EldeTra.Configuration
{
    public abstract class ConfigBase
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        private string _fileName = null;
        /// <summary>
        /// Null until FileName is assigned. A new Config replaces it whenever the file name
        /// changes, and the sections held by the old one are dropped.
        /// </summary>
        private Config _config;

        /// <summary>
        /// Initialize all setting keys to their default values and add log settings
        /// </summary>
        abstract protected void Initialize();

        /// <summary>
        /// Get or set default file that stores all settings
        /// </summary>
        public string FileName
        {
            get
            {
                if (_fileName == null)
                {
                    return string.Empty;
                }
                return(_fileName);
            }
            set
            {
                // Assigning the same name again keeps the current Config and its sections. Only a
                // first assignment or a different name builds a new one.
                if (_config == null || (_fileName != value))
                {
                    _config = new Config(value);
                    _fileName = value;
                }
            }
        }

        protected ConfigBase()
        {
            _config = null;
            _fileName = null;
        }

        protected void Add(string section)
        {
            // A section that already exists is left as it is, so Initialize can call Add for each
            // key without tracking which sections exist.
            if (!_config.Sections.ContainsKey(section))
            {
                _config.Sections.Add(section);
            }
        }

        protected void Add(string section, string key)
        {
            Add(section, key, string.Empty);
        }

        protected void Add(string section, string key, string defaultValue)
        {
            Add(section);
            // An existing key keeps its first default. A later call with another default does not
            // change it.
            if (!_config.Sections[section].Settings.ContainsKey(key))
            {
                _config.Sections[section].Settings.Add(key, defaultValue);
            }
        }

        /// <summary>
        /// Returns a keys setting(value, typ, description and default value) 
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        protected Setting GetSetting(string section, string key)
        {
            Setting setting = null;
            // Only the key is checked here, while the section is indexed directly. A missing key
            // shows an error box and returns null, so callers must handle a null Setting.
            if (!_config.Sections[section].Settings.ContainsKey(key))
            {
                MessageBox.Show("No value found for settings key " + section + "." + key, "Settings error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                setting = _config.Sections[section].Settings[key];
            }
            return setting;
        }


        /// <summary>
        /// Load settings from file
        /// </summary>
        /// <returns></returns>
        public bool Load()
        {
            if (String.IsNullOrEmpty(FileName))
            {
                return false;
            }
            // Values are reset to the defaults declared by Initialize before the file is read.
            SetDefault();
            try
            {
                _config.Load();
            }
            catch (System.Exception e)
            {
                // Read errors are written only to the console and reported through the false
                // result.
                Console.WriteLine(e.ToString());
                return (false);
            }
            return true;
        }

        /// <summary>
        /// Load settings from file (overloaded base method function)
        /// </summary>
        /// <param name="fileName">File holding settings (xml)</param>
        public void Load(string fileName)
        {
            FileName = fileName;
            // Sections are cleared before Initialize, so the key set comes only from the current
            // Initialize. This holds even when the file name is unchanged and the old Config is
            // kept.
            _config.Sections.Clear();
            Initialize();
            Load();
        }

        /// <summary>
        /// Write settings to file
        /// </summary>
        public void Save()
        {
            try
            {
                // With no bound file nothing is written. Any exception from writing is swallowed,
                // so Save gives no result either way.
                if (_config != null)
                {
                    _config.Save();
                }
            }
            catch(System.Exception )
            {
            }
        }

        public void SetDefault()
        {
            foreach (Section section in _config.Sections.Values)
            {
                foreach (Setting setting in section.Settings.Values)
                {
                    setting.Value = setting.DefaultValue;
                }
            }
        }

        // create setttings file
        // return false on error
        // return true on success
        internal bool CreateStdFile()
        {
            try
            {
                // Does the same reset as SetDefault and then writes, so the file holds only
                // default values. Any exception returns false.
                foreach (Section section in _config.Sections.Values)
                {
                    foreach (Setting setting in section.Settings.Values)
                    {
                        setting.Value = setting.DefaultValue;
                    }
                }
                _config.Save();
            }
            catch(Exception)
            {
                return false;
            }
            return true;
        }
    }
}
