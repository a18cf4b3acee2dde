/*
 * Helpers for script text that holds tokens such as "[mapped][key]". GetInstrumentChannels finds
 * these tokens and groups their keys under each mapped name. SolveChannels then reads a value for
 * each key from that instrument's reader and fills a substitution dictionary. ReplaceAlias applies
 * that dictionary to the text, writes each mapping's "[mapped]" as the instrument key and serial,
 * and turns the NEWLINE marker into real line breaks.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System;
using ScriptNRunLib.EditAndPlay.Configuration;

namespace ScriptNRunLib.EditAndPlay
{

	public class Tools
	{
		/// <summary>
		/// This marker stands for a line break inside script text. ReplaceAlias swaps it for
		/// Environment.NewLine.
		/// </summary>
		public static string NEWLINE { get { return "[NewLine]"; } }

		public static IMBasicInstrumentReader GetReader(Configuration.Configuration.InstrumentInfo info)
		{
			throw new Exception("IMBasicInstrumentReader GetReader(Configuration.Configuration.InstrumentInfo info): To implement!");
		}

		/// <summary>
		/// Builds one entry per distinct mapped name, with duplicate keys removed. For example,
		/// "[A][x] [A][y] [B][x] [A][x]" gives A:{x,y} and B:{x}. Text with no tokens gives an
		/// empty list, not null.
		/// </summary>
		public static List<Configuration.Configuration.InstrumentChannels> GetInstrumentChannels(string text)
		{
			List<Configuration.Configuration.InstrumentChannels> r = new List<Configuration.Configuration.InstrumentChannels>();
			List<Tuple<string, string>> channels = FindChannels(text);
			if (channels == null)
			{
				return r;
			}
			foreach (Tuple<string,string> channel in channels)
			{
				if (r.Any(i => i.MappedName == channel.Item1) == false)
				{
					r.Add(new Configuration.Configuration.InstrumentChannels { MappedName = channel.Item1 });
				}
			}
			// The second pass can look up every mapped name without a null check, because the
			// first pass already added an entry for each one.
			foreach (Tuple<string, string> channel in channels)
			{
				Configuration.Configuration.InstrumentChannels item = r.FirstOrDefault(i => i.MappedName == channel.Item1);
				if (item.Keys.Any(k => k == channel.Item2) == false)
				{
					item.Keys.Add(channel.Item2);
				}
			}
			return r;
		}

		private static List<Tuple<string,string>> FindChannels(string text)
		{
			List<Tuple<string,string>> r = new List<Tuple<string,string>>();
			// Matches two bracket groups placed back to back. The second group accepts a wider set
			// of characters than the first, and either group may be empty, so "[][]" also matches.
			Regex regex = new Regex(@"\[(?:[\w\/=""-]|)*]\[(?:[\w\/=""-.]|)*]");
			for (Match match = regex.Match(text); match.Success; match = match.NextMatch())
			{
				// Neither character class in the outer pattern admits a bracket, so each match
				// holds exactly one "][". This lets the greedy groups split it cleanly:
				// "[T12][Ch1]" becomes ("T12", "Ch1").
				Regex regexSplit = new Regex(@"\[(?<MappedName>.*)\]\[(?<Key>.*)]");
				Match mSplit = regexSplit.Match(match.Value);
                r.Add(new Tuple<string, string>(mSplit.Groups["MappedName"].Value, mSplit.Groups["Key"].Value));
            }
            // Returns null instead of an empty list when nothing matched. GetInstrumentChannels
            // relies on this to return early.
            return r.Count <= 0 ? null : r;
        }

		public static Configuration.Configuration.InstrumentInfo GetInstrumentInfo(ObservableCollection<Configuration.Configuration.InstrumentMapping> mappedNames, string mappedName)
		{
			// When names repeat, the first matching mapping wins. An unknown name gives null.
			Configuration.Configuration.InstrumentMapping mappedNameFound = mappedNames.FirstOrDefault(n => n.MappedName == mappedName);
            return mappedNameFound == null ? null : mappedNameFound.Info;
		}

		/// <summary>
		/// All instruments write into one shared dictionary. This is why the private overload's
		/// rule on repeated keys applies across instruments.
		/// </summary>
		public static Dictionary<string, string> SolveChannels(ObservableCollection<Configuration.Configuration.InstrumentMapping> mappedNames, List<Configuration.Configuration.InstrumentChannels> instruments)
		{
			Dictionary<string, string> solvedDictionary = new Dictionary<string, string>();
			foreach (Configuration.Configuration.InstrumentChannels instrument in instruments)
			{
				SolveChannels(GetInstrumentInfo(mappedNames, instrument.MappedName), instrument.MappedName, instrument.Keys, solvedDictionary);
			}
			return solvedDictionary;
		}

		public static Dictionary<string, string> SolveChannels(Configuration.Configuration.InstrumentInfo info, string mappedName, List<string> keys)
		{
			return SolveChannels(info, mappedName, keys, null);
		}

		/// <summary>
		/// Each key is stored twice: once under "[mapped][key]" and once under "[key]" alone.
		/// The bare entry keeps the last value written when instruments share a key name;
		/// Dictionary.Add still throws on a repeated "[mapped][key]" entry.
		/// </summary>
		private static Dictionary<string, string> SolveChannels(Configuration.Configuration.InstrumentInfo info, string mappedName, List<string> keys, Dictionary<string, string> solvedDictionary)
		{
			Dictionary<string, string> r = solvedDictionary == null ? new Dictionary<string, string>() : solvedDictionary;
			IMBasicInstrumentReader reader = GetReader(info);

			if (reader != null)
			{
				foreach (string key in keys)
				{
					string value = reader.GetPt(key);
					r.Add(CreateSubstituteString(mappedName, key), value.ToString());
					r[CreateSubstituteString(key)] = value.ToString();
				}
			}

			return r;
		}

		public static string CreateSubstituteString(string mappedName, string key)
		{
			return "[" + mappedName + "][" + key + "]";
		}

		public static string CreateSubstituteString(string key)
		{
			return "[" + key + "]";
		}

		/// <summary>
		/// Strips every square bracket, so "[A][x]" becomes "Ax".
		/// </summary>
		public static string RemoveFrames(string text)
		{
			return text.Replace("[", "").Replace("]", "");
		}

		public static string ReplaceAlias<T>(string text, Dictionary<string, T> aliasReplacementMap, ObservableCollection<Configuration.Configuration.InstrumentMapping> mappedNames)
		{
			// Aliases are replaced before the mapping pass below. If the mapping pass ran first,
			// the "[mapped]" part of a "[mapped][key]" token would be rewritten and the full token
			// would no longer match its alias.
			foreach (KeyValuePair<string, T> pair in aliasReplacementMap)
			{
				text = text.Replace(pair.Key, pair.Value.ToString());
			}

			foreach (Configuration.Configuration.InstrumentMapping mapping in mappedNames)
			{
				text = text.Replace(CreateSubstituteString(mapping.MappedName), mapping.Info.Key + " (" + mapping.Info.Serial + ")");
			}

			return text.Replace(NEWLINE, Environment.NewLine);
		}

		/// <summary>
		/// The returned text still contains the NEWLINE marker. The marker only becomes a line
		/// break if the text is passed through ReplaceAlias.
		/// </summary>
		public static string Help()
		{
			return "Script syntax" + NEWLINE + ": New line"
			+ "[T12xyz] : Alias for specific instrument (see mapped name)"
			+ "[T12xyz][Channel1] : Alias for specific instrument (see mapped name) and channel key";
		}
	}
}
