/*
 * Models the background-read script instruction: an alias, a stop flag, an output file, device
 * channels, calculated channels and a sampling interval, all held as strings. IsCommand has the
 * shared generic parser turn the line into an option map keyed by BackgroundReadE, and the
 * constructor copies that map into the properties. ResolveVariables then substitutes variables, or
 * clears the recording fields when Stop is true. ToScriptLineInternal writes the properties back
 * as a script line, and ConvertChannels and ConvertCalculatedChannels split the channel strings
 * into typed objects.
 */
using System;
using System.Collections.Generic;

namespace EldeTra.MVVM.MiniTerm
{
    public class InstructionBackgroundRead : InstructionBase
    {
        /// <summary>
        /// Option map filled by the generic parser and read by ParseLine; the copy constructor does
        /// not set it.
        /// </summary>
        private Dictionary<BackgroundReadE, string> _optionsMap;

        public static string NAME { get; } = "BackgroundRead";
        /// <summary>
        /// Lines are matched against COMMAND without the '?', while GetCommand and the script
        /// writer emit COMMANDNEW with it.
        /// </summary>
        public static string COMMAND { get { return "!" + NAME.ToLower(); } }
        public static string COMMANDNEW { get { return "!" + NAME.ToLower() + "?"; } }

        protected override string GetCommand()
        {
            return COMMANDNEW;
        }

        // !backgroundread? Alias: BR1 Stop: No File: ${VAR_WORKING_DIRECTORY}/data/bgXP.csv Channels: 0|0658?|DecFix5(Vhca):65;27DE|0658?|DecFix5(Vhca):39;02D9|0658?|DecFix5(Vhca):42 CalculatedChannels: V|${VBatt}*1000||V[4,1];I|${IBatt}*1000||I[4,2];P|${PDC}*1000||P[5,0] IntervalInSecs: 1.0 UseMSecs: True
        public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionBackgroundRead instructionBackgroundRead, string optionStartMark = "{", string optionSeparator = ":", string optionEndMark = "}")
        {
            instructionBackgroundRead = null;

            string command;
            Dictionary<BackgroundReadE, string> map;
            // IsGeneric matches the line against COMMAND and fills map with the options found
            // between the given marks and separator.
            if (IsGeneric<BackgroundReadE>(fx, line, lineNr, COMMAND, out command, out map, optionStartMark, optionSeparator, optionEndMark))
            {
                instructionBackgroundRead = new InstructionBackgroundRead(line, lineNr, map);
            }
            return (instructionBackgroundRead != null);
        }
        /// <summary>
        /// These defaults are kept when the line omits the option, while the other properties stay
        /// null in that case.
        /// </summary>
        public string IntervalInSecs { get; set; } = "1.0";
        public string UseMSecs { get; set; } = "false";
        public InstructionBackgroundRead(string line, int lineNr, Dictionary<BackgroundReadE, string> optionsMap)
            : base("", line, lineNr)
        {
            _optionsMap = optionsMap;
            ParseLine(null);
        }
        public InstructionBackgroundRead(InstructionBackgroundRead origin)
            : base(origin.InstructionName, origin.Line, origin.LineNr)
        {
            this.Alias = origin.Alias;
            this.Stop = origin.Stop;
            this.File = origin.File;
            this.Channels = origin.Channels;
            this.CalculatedChannels = origin.CalculatedChannels;
            this.IntervalInSecs = origin.IntervalInSecs;
            this.UseMSecs = origin.UseMSecs;
        }
        protected override void ParseLine(IScriptFx fx)
        {
            // Only keys present in the map overwrite a property, so absent options keep their
            // default or null.
            if (_optionsMap.ContainsKey(BackgroundReadE.Alias)) this.Alias = _optionsMap[BackgroundReadE.Alias];
            if (_optionsMap.ContainsKey(BackgroundReadE.Stop)) this.Stop = _optionsMap[BackgroundReadE.Stop];
            if (_optionsMap.ContainsKey(BackgroundReadE.File)) this.File = _optionsMap[BackgroundReadE.File];
            if (_optionsMap.ContainsKey(BackgroundReadE.Channels)) this.Channels = _optionsMap[BackgroundReadE.Channels];
            if (_optionsMap.ContainsKey(BackgroundReadE.CalculatedChannels)) this.CalculatedChannels = _optionsMap[BackgroundReadE.CalculatedChannels];
            if (_optionsMap.ContainsKey(BackgroundReadE.IntervalInSecs)) this.IntervalInSecs = _optionsMap[BackgroundReadE.IntervalInSecs];
            if (_optionsMap.ContainsKey(BackgroundReadE.UseMSecs)) this.UseMSecs = _optionsMap[BackgroundReadE.UseMSecs];
        }
        protected override string ToScriptLineInternal(bool multiline = false, bool tab = false, bool ignoreEmpties = false)
        {
            string script = ToScriptCommand(COMMANDNEW, multiline);
            // With ignoreEmpties false every parameter is written, null or empty ones included;
            // with it true only non-empty ones are written, always in this fixed order.
            if (!ignoreEmpties || !string.IsNullOrEmpty(this.Alias)) script += ToScriptParameter(BackgroundReadE.Alias.ToString(), this.Alias, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(this.Stop)) script += ToScriptParameter(BackgroundReadE.Stop.ToString(), this.Stop, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(this.File)) script += ToScriptParameter(BackgroundReadE.File.ToString(), this.File, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(this.Channels)) script += ToScriptParameter(BackgroundReadE.Channels.ToString(), this.Channels, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(this.CalculatedChannels)) script += ToScriptParameter(BackgroundReadE.CalculatedChannels.ToString(), this.CalculatedChannels, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(this.IntervalInSecs)) script += ToScriptParameter(BackgroundReadE.IntervalInSecs.ToString(), this.IntervalInSecs, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(this.UseMSecs)) script += ToScriptParameter(BackgroundReadE.UseMSecs.ToString(), this.UseMSecs, multiline, tab);
            return script;
        }
        protected override void ResolveVariables(IScriptFx fx)
        {
            Alias = fx.ReplaceVariableKeyByVariableValue(Alias, false);
            Stop = fx.ReplaceVariableKeyByVariableValue(Stop, false);
            // The comparison ignores case, so "True" also stops; any other value, null included,
            // takes the recording branch.
            if (string.Compare(Stop, "true", true) != 0)
            {
                // After substitution the file path is adapted against the script directory.
                File = fx.AdaptFilePath(fx.ReplaceVariableKeyByVariableValue(File, false), fx.ScriptDirectory);
                Channels = fx.ReplaceVariableKeyByVariableValue(Channels, false);
                CalculatedChannels = fx.ReplaceVariableKeyByVariableValue(CalculatedChannels, false);
                IntervalInSecs = fx.ReplaceVariableKeyByVariableValue(IntervalInSecs, false);
                UseMSecs = fx.ReplaceVariableKeyByVariableValue(UseMSecs, false);
            }
            else
            {
                // A stop request carries no recording settings, so these fields become empty
                // strings rather than keeping their earlier values.
                File = "";
                Channels = "";
                CalculatedChannels = "";
                IntervalInSecs = "";
                UseMSecs = "";
            }
        }
        public override List<string> ToStringList(bool withHeader = false)
        {
            List<string> parameters = new List<string>();

            if (withHeader) parameters.Add(InstructionName + ": parameters");
            parameters.Add("Alias: " + Alias);
            parameters.Add("Stop: " + Stop);
            parameters.Add("File: " + File);
            parameters.Add("Channels: " + Channels);
            parameters.Add("CalculatedChannels: " + CalculatedChannels);
            parameters.Add("IntervalInSecs: " + IntervalInSecs);
            parameters.Add("UseMSecs: " + UseMSecs);

            return parameters;
        }
        public string Alias { get; set; }
        public string Stop { get; set; }
        public string File { get; set; }
        public string Channels { get; set; }
        public string CalculatedChannels { get; set; }

        /// <summary>
        /// Shared fields filled by the two Convert methods below: Format gets the third '|' part of
        /// a definition, and Key gets the fourth part, or the label when that part is blank.
        /// </summary>
        public class ChannelBase
        {
            public string Label { get; set; }
            public string Format { get; set; }
            public string Key { get; set; }
        }

        public class Channel : ChannelBase
        {
            public string Alias { get; set; }
            public string Code { get; set; }
            public override string ToString()
            {
                // Emits parts in the order Label, Alias, Code, Format, which differs from the
                // input order alias|code|format|key.
                return Label + "|" + Alias + "|" + Code + "|" + Format;
            }
        }

        public class CalculatedChannel : ChannelBase
        {
            public string Formula { get; set; }
            public override string ToString()
            {
                return Label + "|" + Formula + "|" + Format;
            }
        }

        #region convert channels

        /// <summary>
        /// Splits entries on ';' and parts on '|' as alias|code|format[|key], grouping channels by
        /// alias in input order. For example, "0|0658?|DecFix5(Vhca):65" gives Alias "0", Code
        /// "0658?", Label "0658" with the question mark removed, Format "DecFix5(Vhca):65", and Key
        /// "0658" because there is no fourth part.
        /// </summary>
        public Dictionary<string, List<Channel>> ConvertChannels(string convertedChannelString)
        {
            Dictionary<string, List<Channel>> channels = new Dictionary<string, List<Channel>>();

            foreach (string channelString in convertedChannelString.Split(';'))
            {
                string[] details = channelString.Split('|');
                string alias = details[0];
                // Every entry needs at least two parts or this throws IndexOutOfRangeException; an
                // empty input splits into one empty entry and throws here too.
                string code = details[1];
                string formatAndKey = (details.Length > 2) ? details[2] : "";
                string format = (details.Length > 3) ? details[3] : "";

                if (!channels.ContainsKey(alias))
                {
                    channels.Add(alias, new List<Channel>());
                }
                List<Channel> targetListOfChannels = channels[alias];
                string label = code.Replace("?", "");
                // Key falls back to the label when the fourth part is missing, empty or
                // whitespace.
                targetListOfChannels.Add(new Channel() { Alias = alias, Label = label, Code = code, Format = formatAndKey, Key = String.IsNullOrWhiteSpace(format) ? label : format });
            }
            return channels;
        }

        /// <summary>
        /// Uses the same splitting as ConvertChannels but returns a flat list of
        /// label|formula|format[|key] entries; null or empty input gives an empty list. For
        /// example, "V|${VBatt}*1000||V[4,1]" gives Label "V", Formula "${VBatt}*1000", an empty
        /// Format and Key "V[4,1]".
        /// </summary>
        public List<CalculatedChannel> ConvertCalculatedChannels(string convertedCalculatedChannelString)
        {
            List<CalculatedChannel> channels = new List<CalculatedChannel>();
            if (!String.IsNullOrEmpty(convertedCalculatedChannelString))
            {
                foreach (string calcedChannelString in convertedCalculatedChannelString.Split(';'))
                {
                    string[] details = calcedChannelString.Split('|');
                    string label = details[0];
                    // Each entry needs at least two parts or this throws IndexOutOfRangeException.
                    string formula = details[1];
                    string formatAndKey = (details.Length > 2) ? details[2] : "";
                    string format = (details.Length > 3) ? details[3] : "";

                    channels.Add(new CalculatedChannel() { Label = label, Formula = formula, Format = formatAndKey, Key = String.IsNullOrWhiteSpace(format) ? label : format });
                }
            }
            return channels;
        }

        #endregion convert channels
    }
}
