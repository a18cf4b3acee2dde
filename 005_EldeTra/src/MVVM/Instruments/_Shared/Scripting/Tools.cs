/*
 * Turns script text into instrument readings. Placeholders of the form [MappedName][Key] are found
 * by regex and grouped per mapped name. Each group is matched to a configured instrument and its
 * reader, and every key's reading is stored under both its full and its short placeholder.
 * SolveChannels takes the list built by GetInstrumentChannels, and its result has the shape of the
 * alias map ReplaceAlias takes. ReplaceAlias writes the readings into the text, swaps bare
 * [MappedName] tokens for the instrument's key and serial, and turns the NEWLINE marker into real
 * line breaks.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Collections.ObjectModel;
using NLog;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Scripting.Action;
using EldeTra.Core;
using EldeTra.MVVM.Instruments._Shared.Scripting.Configuration;

namespace EldeTra.MVVM.Instruments._Shared.Scripting
{
    public class Tools
    {
        /// <summary>
        /// Marker that ReplaceAlias turns into Environment.NewLine as its last step.
        /// </summary>
        public static string NEWLINE => "[NewLine]";

        /// <summary>
        /// Searches Controller.Instance.BasicReaders for a reader whose communication key equals
        /// info.Key and whose serial compares equal to info.Serial. The first match wins, and the
        /// result is null when none matches.
        /// </summary>
        public static MBasicInstrumentReader GetReader(EldeTra.MVVM.Instruments._Shared.Scripting.Configuration.Configuration.InstrumentInfo info)
        {
            if (Controller.Instance.BasicReaders.Any(r => r.Value.ConcreteComm.Communication.Key == info.Key &&
              r.Value.ConcreteComm.Serial.CompareTo(info.Serial) == 0))
            {
                var reader = Controller.Instance.BasicReaders.FirstOrDefault(r => r.Value.ConcreteComm.Communication.Key == info.Key &&
                r.Value.ConcreteComm.Serial.CompareTo(info.Serial) == 0);
                if (reader.Value != null)
                {
                    return reader.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// find all channels found in text
        /// find all with regex syntax: \[(?<MappedName>.*)\]\[(?<Key>.*)]
        /// </summary>
        /// <param name="text">text read from file or gui as command string</param>
        public static List<EldeTra.MVVM.Instruments._Shared.Scripting.Configuration.Configuration.InstrumentChannels> GetInstrumentChannels(string text)
        {
            var instruments = new List<EldeTra.MVVM.Instruments._Shared.Scripting.Configuration.Configuration.InstrumentChannels>();

            var substrings = Tools.FindChannels(text);
            // FindChannels reports "no placeholders" with null, which becomes an empty list here.
            if (substrings == null)
            {
                return instruments;
            }

            foreach (var channel in substrings)
            {
                // The first pass makes one entry per distinct mapped name, in order of first
                // appearance, and the second pass adds each key once. Example: "[T1][a] [T1][b]
                // [T2][a] [T1][a]" gives T1 with keys a and b, and T2 with key a.
                if (!instruments.Any(i => i.MappedName == channel.Item1))
                {
                    instruments.Add(new Instruments._Shared.Scripting.Configuration.Configuration.InstrumentChannels { MappedName = channel.Item1 });
                }
            }
            foreach (var channel in substrings)
            {
                var items = instruments.FirstOrDefault(i => i.MappedName == channel.Item1);
                if (!items.Keys.Any(k => k == channel.Item2))
                {
                    items.Keys.Add(channel.Item2);
                }

            }

            return instruments;
        }

        // Find all substrings in text filtered by regex
        private static List<Tuple<string, string>> FindChannels(string text)
        {
            var channels = new List<Tuple<string, string>>();
            // A candidate is two adjacent bracket pairs whose contents are word characters and a
            // few punctuation marks. A space inside either pair means no match, while an empty
            // pair such as "[]" still matches.
            Regex rx333 = new Regex(@"\[(?:[\w\/=\""-]|)*]\[(?:[\w\/=\""-.]|)*]");

            for (Match match = rx333.Match(text); match.Success; match = match.NextMatch())
            {
                // Splits the matched text into its two bracket contents, so "[T1][ch1]" yields
                // MappedName "T1" and Key "ch1".
                Regex rx = new Regex(@"\[(?<MappedName>.*)\]\[(?<Key>.*)]");

                var result = rx.Match(match.Value);
                channels.Add(new Tuple<string, string>(result.Groups["MappedName"].Value, result.Groups["Key"].Value));
            }
            // Returns null rather than an empty list when nothing matched.
            if (channels.Count <= 0)
            {
                return null;
            }
            return channels;
        }

        public static Instruments._Shared.Scripting.Configuration.Configuration.InstrumentInfo GetInstrumentInfo(ObservableCollection<EldeTra.MVVM.Instruments._Shared.Scripting.Configuration.Configuration.InstrumentMapping> mappedNames, string mappedName)
        {
            // Uses string ==, so the name must match exactly and case-sensitively. The result is
            // null when no mapping has that name.
            var mapping = mappedNames.FirstOrDefault(n => n.MappedName == mappedName);
            if(mapping != null)
            {
                return mapping.Info;
            }
            return null;
        }

        /// <summary>
        /// One dictionary is filled across all instruments. Full forms stay distinct as long as
        /// mapped names are distinct, which GetInstrumentChannels guarantees.
        /// </summary>
        public static Dictionary<string, string> SolveChannels(ObservableCollection<EldeTra.MVVM.Instruments._Shared.Scripting.Configuration.Configuration.InstrumentMapping> mappedNames, System.Collections.Generic.List<EldeTra.MVVM.Instruments._Shared.Scripting.Configuration.Configuration.InstrumentChannels> instruments)
        {
            var solvedPairs = new Dictionary<string, string>();


            foreach (var instrument in instruments)
            {
                SolveChannels(Tools.GetInstrumentInfo(mappedNames, instrument.MappedName), instrument.MappedName, instrument.Keys, solvedPairs);
            }
            return solvedPairs;
        }

        /// <summary>
        /// Public entry point for a single instrument; passing null makes the private overload
        /// create a fresh dictionary.
        /// </summary>
        public static Dictionary<string, string> SolveChannels(EldeTra.MVVM.Instruments._Shared.Scripting.Configuration.Configuration.InstrumentInfo info, string mappedName, List<string> keys)
        {
            return Tools.SolveChannels(info, mappedName, keys, null);
        }

        /// <summary>
        /// Each key adds two entries: the full "[name][key]" form and the short "[key]" form.
        /// When two instruments share a key, the short form holds the last value read. The full form
        /// uses Dictionary.Add, which throws on a duplicate, so a caller map that already holds one
        /// makes the call fail.
        /// </summary>
        private static Dictionary<string, string> SolveChannels(EldeTra.MVVM.Instruments._Shared.Scripting.Configuration.Configuration.InstrumentInfo info, string mappedName, List<string> keys, Dictionary<string, string> solvedDictionary)
        {
            Dictionary<string, string> solvedPairs = solvedDictionary != null ? solvedDictionary : new Dictionary<string, string>();
            MBasicInstrumentReader reader = GetReader( info);
            // With no matching reader every key is skipped and the dictionary is returned
            // unchanged.
            if (reader != null)
            {
                foreach (var key in keys)
                {
                    // A ".Average" or ".StdDeviation" suffix (any ValueTypeE) picks the value type.
                    int dot = key.LastIndexOf('.');
                    // Examples: "ch1.Average" reads GetPt("ch1", Average). "ch.1" keeps its whole
                    // key, because "1" is not an enum name. ".Average" also uses the whole key,
                    // because the dot must come after the first character.
                    double value = dot > 0 && Enum.IsDefined(typeof(ValueTypeE), key.Substring(dot + 1))
                        ? reader.GetPt(key.Substring(0, dot), (ValueTypeE)Enum.Parse(typeof(ValueTypeE), key.Substring(dot + 1)))
                        : reader.GetPt(key);
                    // Both entries hold double.ToString(), which formats the number in the current
                    // culture.
                    solvedPairs.Add(CreateSubstituteString(mappedName, key), value.ToString());
                    solvedPairs[CreateSubstituteString(key)] = value.ToString();
                }
            }

            return solvedPairs;
        }

        public static string CreateSubstituteString(string mappedName, string key)
        {
            // ("T1", "ch1") gives "[T1][ch1]", and the one-argument overload below gives "[ch1]".
            return string.Format("[{0}][{1}]", mappedName, key);
        }

        public static string CreateSubstituteString(string key)
        {
            return string.Format("[{0}]", key);
        }

        public static string RemoveFrames(string text)
        {
            // Removes every bracket, not only the outer pair: "[T1][ch1]" becomes "T1ch1".
            text = text.Replace("[", "").Replace("]", "");
            return text;
        }
        public static string ReplaceAlias<T>(string text, Dictionary<string, T> aliasReplacementMap,ObservableCollection<EldeTra.MVVM.Instruments._Shared.Scripting.Configuration.Configuration.InstrumentMapping> mappedNames)
        {
            // Aliases are replaced before mapped names, so a full "[T1][ch1]" placeholder is
            // consumed before the bare "[T1]" pass could break it apart.
            foreach(var item in aliasReplacementMap)
            {
                text = text.Replace(item.Key, item.Value.ToString());
            }
            foreach(var item in mappedNames)
            {
                // Each remaining "[MappedName]" becomes the instrument key followed by its serial
                // in parentheses, for example "[T1]" becomes "K (123)".
                text = text.Replace(Tools.CreateSubstituteString(item.MappedName), item.Info.Key.ToString() +" (" + item.Info.Serial + ")");
            }
            // Runs last, so NEWLINE markers carried in by alias values are converted as well.
            text = text.Replace(NEWLINE, System.Environment.NewLine);

            return text;
        }

        /// <summary>
        /// Script commands
        /// </summary>
        public static string Help()
        {
            // The text contains the NEWLINE marker, which ReplaceAlias converts into a real line
            // break.
            return "Script syntax" + NEWLINE +
                   ": New line" +
                   @"[T12xyz] : Alias for specific instrument (see mapped name)" +
                   @"[T12xyz][Channel1] : Alias for specific instrument (see mapped name) and channel key";
        }

    }
}
