/*
 * Keeps the loaded languages in memory, tracks the selected one and pushes translated text into
 * bound ObservableProperty<string> objects through one Property per translation key. Languages are
 * read from and written to .lng XML files via FileSerializerBase, by default in the
 * Settings\Language folder under the application directory. The single Instance loads and selects
 * English when it is created, so English.lng must exist there. GetText and its variants add any
 * unknown key to every loaded language and save all files, and SyncLanguages then gives every file
 * on disk the union of all keys.
 */
using DRASATIX.WPF.Tools.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DRASATIX.WPF.Tools.File;
using System.IO;

namespace DRASATIX.WPF.Tools.Language
{
    #region LanguageMan
    /// <summary>
    /// Singleton class, which could change the language during runtime
    /// </summary>
    public class LanguageMan
    {
        #region definitions
        /// <summary>
        /// Created by the static initializer; if English.lng is missing, LoadLanguage throws inside
        /// the constructor and Instance cannot be obtained.
        /// </summary>
        public static LanguageMan Instance { get; private set; } = new LanguageMan();
        public event LangugageChangedEventHandler LanguageChangedEvent;
        public class LanguageChangedEventArgs : EventArgs
        {
            public string LanguageKey { get; set; }
        }
        /// <summary>
        /// SetLanguage raises this before the registered properties are refreshed, so handlers see
        /// the new SelectedLanguage while bound texts still show the old language.
        /// </summary>
        private void OnLanguageChanged(string languageKey)
        {
            if (LanguageChangedEvent != null)
            {
                var args = new LanguageChangedEventArgs() { LanguageKey = languageKey };
                LanguageChangedEvent(this, args);
            }
        }
        public delegate void LangugageChangedEventHandler(object sender, LanguageChangedEventArgs e);
        #endregion

        #region GetSheet
        public IEnumerable<string> GetLanguageKeysBasedOnFileSystem()
        {

            // Every .lng file is read in full just to get its LanguageKey; EnumerateFiles throws
            // if the folder does not exist.
            var enumerateFiles = Directory.EnumerateFiles(Path.Combine(Environment.Directories.ApplicationDirectory, "Settings\\Language"), "*.lng");
            List<string> list = new List<string>();
            foreach (var filePath in enumerateFiles)
            {
                try
                {
                    var lang = FileSerializerBase.Deserialize<Language>(filePath);
                    list.Add(lang.LanguageKey);
                }
                catch (Exception)
                {
                    continue;
                }
            }
            return list;
        }
        #endregion


        #region properties and initialisation
        public Language SelectedLanguage { get; private set; }

        /// <summary>
        /// Holds one Property per key that appeared in any loaded language or was registered; each
        /// Property carries the observables that display that key's text.
        /// </summary>
        private ObservableCollection<Property> Properties { get; set; } = new ObservableCollection<Property>();
        private Dictionary<ObservableProperty<string>, Property> ObservableOverview = new Dictionary<ObservableProperty<string>, Property>();


        private ObservableCollection<Language> Languages { get; set; } = new ObservableCollection<Language>();

        /// <summary>
        /// Singleton c'tor
        /// </summary>
        private LanguageMan()
        {
            // LoadLanguageByKey only assigns SelectedLanguage; SetLanguage is still needed to
            // raise LanguageChangedEvent and push texts into the properties.
            LoadLanguageByKey("English", true);
            SetLanguage("English");
        }
        #endregion

        #region functions

        public void SetLanguage(string languageKey)
        {
            // Only an already loaded language can be selected; for any other key this throws and
            // SelectedLanguage stays unchanged.
            var lang = Languages.FirstOrDefault(l => l.LanguageKey == languageKey);
            if (lang != null)
            {
                SelectedLanguage = lang;
                OnLanguageChanged(languageKey);


                // Each Property takes its text from lang, or "[*]" plus its key when lang lacks
                // it, and writes that text to every bound observable.
                foreach (Property property in Properties)
                {
                    property.LanguageHasChanged(lang);
                }
            }
            else
            {
                throw new Exception("Exception in Manager.cs method PWFTools.Language.SetLanguage: Key '" + languageKey + "' does not exist");

            }
        }

        public void LoadLanguageByKey(string languageKey, bool selectLanguage = true)
        {
            string filePath = Path.Combine(Environment.Directories.ApplicationDirectory, "Settings\\Language\\" + languageKey + ".lng");
            LoadLanguage(filePath, selectLanguage);
        }

        public void LoadLanguages(string defaultLanguageKey, string folder = "")
        {
            // Every file is loaded without being selected, and then the default is selected;
            // SetLanguage throws if none of the loaded files had that key.
            folder = (string.IsNullOrEmpty(folder)) ? Path.Combine(Environment.Directories.ApplicationDirectory, "Settings\\Language") : folder;
            var enumerate = Directory.EnumerateFiles(folder, "*.lng");
            foreach (var filePath in enumerate)
            {
                LoadLanguage(filePath, false);
            }
            SetLanguage(defaultLanguageKey);
        }

        public void LoadLanguage(string filePath = "", bool selectLanguage = true)
        {
            // Saving the current selection first writes its in-memory additions to disk and merges
            // keys across the files before another language is read.
            if (SelectedLanguage != null)
            {
                SaveLanguageByKey(SelectedLanguage.LanguageKey);
            }
            filePath = (string.IsNullOrEmpty(filePath)) ? Path.Combine(Environment.Directories.ApplicationDirectory, "Settings\\Language\\English.lng") : filePath;

            if (!System.IO.File.Exists(filePath))
            {
                throw new Exception("Exception in Manager.cs method WPFTools.Language.LoadLanguage: Filepath '" + filePath + "' does not exist");
            }
            var language = FileSerializerBase.Deserialize<Language>(filePath);

            // A language keyed "Development" gets "[+]" before every text that does not already
            // start with it, so "Save" becomes "[+]Save".
            if (language.LanguageKey == "Development")
            {
                foreach (Translation item in language.Translations)
                {
                    if (!item.Text.StartsWith("[+]"))
                    {
                        item.Text = "[+]" + item.Text;
                    }
                }
            }


            // Reloading a key replaces the earlier instance; only this method adds to Languages,
            // so the collection holds at most one language per key.
            var existingLanguage = Languages.FirstOrDefault(l => l.LanguageKey == language.LanguageKey);
            if (existingLanguage != null)
            {
                Languages.Remove(existingLanguage);
            }
            Languages.Add(language);

            // Property texts follow whichever language was loaded last, selected or not; bound
            // observables are not updated here, only through LanguageHasChanged.
            foreach (var translation in language.Translations)
            {
                var property = Properties.FirstOrDefault(p => p.Key == translation.Key);
                if (property != null)
                {
                    property.Text = translation.Text;
                }
                else
                {
                    Properties.Add(new Property(translation.Key, translation.Text));
                }

            }
            // This assigns SelectedLanguage without raising the event or refreshing properties;
            // SetLanguage does both.
            if (selectLanguage == true)
                SelectedLanguage = language;
        }

        public void UnloadLanguage(string languageKey)
        {
            var existingLanguage = Languages.FirstOrDefault(l => l.LanguageKey == languageKey);
            if (existingLanguage != null)
            {
                Languages.Remove(existingLanguage);
            }
        }

        public void SaveLanguageByKey(string languageKey)
        {
            if (!string.IsNullOrEmpty(languageKey))
            {
                // Only the selected language is saved this way, and any other key is ignored;
                // string.Compare is case-sensitive, so "english" does not match "English".
                if (string.Compare(SelectedLanguage.LanguageKey, languageKey) == 0)
                {
                    var filename = languageKey + ".lng";
                    var resourcesFolder = Path.Combine(Environment.Directories.ApplicationDirectory, "Settings\\Language");
                    if (!System.IO.Directory.Exists(resourcesFolder))
                    {
                        System.IO.Directory.CreateDirectory(resourcesFolder);
                    }

                    var filepath = Path.Combine(resourcesFolder, filename);


                    // The first sync merges keys among the files on disk, then the selected
                    // language is sorted and written, and the second sync spreads its keys to the
                    // other files. For example, if English in memory has A and B while English.lng
                    // and German.lng hold only B, German.lng gains A with the text "[*]A".
                    SyncLanguages();
                    SelectedLanguage.Sort();
                    FileSerializerBase.Serialize(SelectedLanguage, filepath);
                    SyncLanguages();
                }
            }
        }

        public void SaveLanguage(string path = "", string languageKey = "")
        {
            foreach (var lang in Languages)
            {
                var filename = lang.LanguageKey + ".lng";
                // The default folder is set on the first pass only; later passes find path
                // non-empty and keep it.
                path = (string.IsNullOrEmpty(path)) ? Path.Combine(Environment.Directories.ApplicationDirectory, "Settings\\Language") : path;
                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }

                var filepath = Path.Combine(path, filename);


                // An empty languageKey saves every loaded language, otherwise only the match.
                // SyncLanguages runs after each write and always uses the Settings\Language folder
                // under the application directory, even when path points elsewhere.
                if (string.IsNullOrEmpty(languageKey) || string.Compare(lang.LanguageKey, languageKey) == 0)
                {
                    lang.Sort();
                    FileSerializerBase.Serialize(lang, filepath);
                    SyncLanguages();
                }
            }
        }

        /// <summary>
        /// Works on the files alone: the in-memory Languages are neither read nor updated, so they
        /// can differ from the rewritten files.
        /// </summary>
        public void SyncLanguages()
        {
            var lngFolder = Path.Combine(Environment.Directories.ApplicationDirectory, "Settings\\Language");
            var enumerable = Directory.EnumerateFiles(lngFolder, "*.lng");
            var list = new List<Language>();
            var keys = new List<string>();
            foreach (var filePath in enumerable)
            {
                try
                {
                    list.Add(FileSerializerBase.Deserialize<Language>(filePath));
                }
                catch (Exception)
                {
                    continue;
                }
            }

            // GetKeys appends each language's keys to the shared list and skips duplicates, which
            // builds the union of all keys across the files.
            foreach (var lang in list)
            {
                keys = lang.GetKeys(keys);
            }

            foreach (var lang in list)
            {
                // FillKeys gives each missing key the text "[*]" plus the key, because
                // Language.GetText returns that for an absent key.
                lang.FillKeys(keys);
            }

            foreach (var lang in list)
            {
                lang.Sort();
            }

            foreach (var lang in list)
            {
                var filename = lang.LanguageKey + ".lng";
                // Each file is written under the name of its LanguageKey, changed or not; a file
                // whose name differs from its key is therefore written to a second file, and the
                // first one stays.
                FileSerializerBase.Serialize(lang, Path.Combine(lngFolder, filename));
            }
        }


        public void Register(string propertyKey, ObservableProperty<string> observableProperty = null)
        {
            // An existing key only gains the observable when one is passed, and that observable
            // receives the selected language's text at once; with no observable, nothing happens.
            var property = Properties.FirstOrDefault(l => l.Key == propertyKey);
            if (property != null)
            {
                if (observableProperty != null)
                {
                    property.Register(observableProperty);
                    property.LanguageHasChanged(SelectedLanguage);
                }
            }
            else
            {
                // A new key starts as "[+]" plus the key when English is selected, and as "[*]"
                // plus the key otherwise; for example, "Btn/Save" becomes "[+]Btn/Save" under
                // English.
                var text = (string.Compare(SelectedLanguage.LanguageKey, "English") == 0) ? "[+]" + propertyKey : "[*]" + propertyKey;
                Property newProperty = new Property(propertyKey, text);
                if (observableProperty != null)
                {
                    newProperty.Register(observableProperty);
                }
                Properties.Add(newProperty);

                // The placeholder is added to each loaded language that lacks the key, in memory
                // only; nothing is written to disk here.
                foreach (var language in Languages)
                {
                    if (!language.Exists(propertyKey))
                    {
                        language.AddText(propertyKey, text);
                    }

                }
                newProperty.LanguageHasChanged(SelectedLanguage);
            }
        }

        public void Unregister(string propertyKey, ObservableProperty<string> observableProperty)
        {
            var property = Properties.FirstOrDefault(l => l.Key == propertyKey);
            if (property != null)
            {
                if (property.ObservableProperties.Contains(observableProperty))
                {
                    property.ObservableProperties.Remove(observableProperty);
                }
            }
        }

        public void BindProperty(string propertyKey, ObservableProperty<string> observableProperty)
        {
            // Unbinding first detaches the observable from any other key, so each observable
            // follows one key at a time.
            UnbindProperty(observableProperty);
            Register(propertyKey, observableProperty);
        }

        public void BindProperty<T>(string propertyKey, LngTxtProperty<T> observableProperty, T userData)
        {
            UnbindProperty(observableProperty);
            // UserData is set before Register pushes the first text into the observable.
            observableProperty.UserData = userData;
            Register(propertyKey, observableProperty);
        }

        public void UnbindProperty(ObservableProperty<string> observableProperty)
        {

            // The loop removes from each Property's own collection and not from Properties, which
            // the lazy Where is enumerating.
            var properties = Properties.Where(x => x.ObservableProperties.Any(o => o == observableProperty));
            foreach (var property in properties)
            {
                property.ObservableProperties.Remove(observableProperty);
            }
        }
        #endregion

        public void AddIfNotExistent(string key)
        {
            // Only the selected language decides. If it lacks the key, every loaded language
            // missing it gets "[*]" plus the key, and SaveLanguage writes all languages and syncs
            // the files.
            if (!SelectedLanguage.Exists(key))
            {
                foreach (var language in Languages)
                {
                    if (!language.Exists(key))
                    {
                        language.AddText(key, "[*]" + key);
                    }
                }
                SaveLanguage();
            }
        }


        #region TranslationMethods
        /// <summary>
        /// The enum member's name is the key, so a value named Save looks up "Save".
        /// </summary>
        public string GetText(Enum key)
        {
            return GetText(key.ToString());
        }

        public string GetText(string key)
        {
            // Because the key is added first, an unknown key is created and saved, and the text
            // returned is "[*]" plus the key.
            AddIfNotExistent(key);
            return SelectedLanguage.GetText(key);

        }

        public string GetAbbreviation(string key)
        {
            // For example, the key "Save" looks up "Save_Abbr", and GetDetail uses "Save_Detail"
            // in the same way.
            string newKey = key + "_Abbr";
            AddIfNotExistent(newKey);
            return SelectedLanguage.GetText(newKey);
        }

        public string GetDetail(string key)
        {
            string newKey = key + "_Detail";
            AddIfNotExistent(newKey);
            return SelectedLanguage.GetText(newKey);
        }

        #endregion



    }
    #endregion
}
