/*
 * Provides an in-memory map of named sections, each holding named settings with a default value, a
 * current value and a flag for whether the setting was in the file. Sections and Settings are
 * dictionaries whose Add overloads build the entry from the key. Each stored Name therefore equals
 * its key, and adding an existing name throws as Dictionary.Add does.
 */
using System.Collections.Generic;

namespace EldeTra.Configuration.ZenmeLia
{
    public class Setting
    {
        public string Name;
        public string Value;
        public string DefaultValue;
        public bool WasInFile;
        /// <summary>
        /// Value starts null and WasInFile false; only the name and the default are set here.
        /// </summary>
        public Setting(string name, string defaultValue)
        {
            Name = name;
            DefaultValue = defaultValue;
        }        
    }

    public class Settings : Dictionary<string, Setting>
    {
        public void Add(string settingName, string defaultValue)
        {
            Add(settingName, new Setting(settingName, defaultValue));
        }
    }

    public class Section
    {
        public string Name;
        public Settings Settings;

        public Section(string sectionName)
        {
            Name = sectionName;
            Settings = new Settings();
        }
    }

    public class Sections : Dictionary<string, Section>
    {
        public void Add(string name)
        {
            Add(name, new Section(name));
        }
    }
}
