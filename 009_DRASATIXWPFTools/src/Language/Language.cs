using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.File;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

namespace DRASATIX.WPF.Tools.Language
{
    /// <summary>
    /// Holds the translations for a specific language
    /// </summary>
    public class Language
    {
        /// <summary>
        /// Holds the complete list of translations
        /// </summary>
        public ObservableCollection<Translation> Translations { get; set; }

        /// <summary>
        /// Holds the key for a language. 
        /// eq. English
        /// </summary>
        public string LanguageKey { get; set; }

        /// <summary>
        /// Standard constructor
        /// </summary>
        public Language()
        {

        }

        /// <summary>
        /// Custom constructor
        /// </summary>
        /// <param name="languageKey"></param>
        /// <param name="translations"></param>
        public Language(string languageKey, ObservableCollection<Translation> translations)
        {
            LanguageKey = languageKey;
            Translations = translations;
        }

        /// <summary>
        /// Adds this language's keys that the list lacks and returns the same list, so callers can
        /// gather the union across several languages. A null list starts a new one, and duplicates
        /// are skipped.
        /// </summary>
        public List<string> GetKeys(List<string> keys)
        {
            if (keys == null)
            {
                keys = new List<string>();
            }
            foreach (var translation in Translations)
            {
                if (!keys.Contains(translation.Key))
                {
                    keys.Add(translation.Key);
                }
            }
            return keys;

        }

        /// <summary>
        /// Each missing key gets GetText(key), which is "[*]" + key because the key is absent, so
        /// added entries stay marked as untranslated.
        /// </summary>
        public void FillKeys(List<string> keys)
        {
            foreach (var key in keys)
            {
                if (!Translations.Any(t => t.Key == key))
                {
                    Translations.Add(new Translation(key, GetText(key)));
                }
            }
        }

        public bool Exists(string key)
        {
            if (Translations.FirstOrDefault(t => t.Key == key) == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Returns the text for a given key available in the selected language.
        /// If the key was not found a special * is added to the key
        /// </summary>
        /// <param name="key">Key should be unique and only available once.
        /// Usage of [ClassName]/[PropName] is preferred</param>
        /// <returns>Translation of a specific key</returns>
        public string GetText(string key)
        {
            Translation translation = Translations.FirstOrDefault(t => t.Key == key);
            if (translation != null)
            {
                return translation.Text;
            }
            else
            {
                // An unknown key is returned with a marker, e.g. "Main/Title" gives
                // "[*]Main/Title".
                return "[*]" + key;
            }
        }

        /// <summary>
        /// Adds a string text with a given key.
        /// If Key exits already, an Exception will be thrown.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="text"></param>
        public void AddText(string key, string text)
        {
            // Keys must stay unique, because lookups take the first match.
            if (!Translations.Any(t => t.Key == key))
            {
                Translations.Add(new Translation(key, text));
            }
            else
            {
                throw new Exception("Exception in Language.cs method PWFTools.Language.AddText: Key '" + key + "' exists already");

            }
        }

        public void RemoveText(string key)
        {
            var translation = Translations.FirstOrDefault(t => t.Key == key);
            if (translation != null)
            {
                Translations.Remove(translation);
            }
            else
            {
                return;

            }
        }

        /// <summary>
        /// Sorts by key in place with Move rather than replacing the collection, so existing
        /// bindings to Translations keep working.
        /// </summary>
        public void Sort()
        {
            var sortedList = Translations.OrderBy(x => x.Key).ToList();
            int count = sortedList.Count();
            for (int i = 0; i < count; i++)
            {

                // After step i, slots 0..i hold the sorted order. IndexOf compares by reference,
                // and Translation does not override Equals.
                Translations.Move(Translations.IndexOf(sortedList[i]), i);
            }
        }


    }
}
