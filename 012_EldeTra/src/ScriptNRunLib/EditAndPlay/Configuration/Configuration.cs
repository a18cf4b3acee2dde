/*
 * Holds an editable script that can be saved as XML: a table of instrument aliases, start and stop
 * settings, and an ordered collection of steps. Each step derives from ConfigBase and carries a
 * StepId plus jump targets (NextStepId, NextStepIdIfFailed and, for Condition and Loop, one extra
 * target). Each step raises change notifications for its fields and its Description. The alias
 * table is not saved per step, so UpdateActions must hand it to every step before Info lookups can
 * resolve an alias. OrderStepIds renumbers the steps to their positions while rewriting jump
 * targets, and CreateInstance turns a step into its runnable ActionBase through the subclass's
 * Initialize.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using DRASATIX.WPF.Tools.Command;
using ScriptNRunLib.EditAndPlay.Action;
using ScriptNRunLib.EditAndPlay.Action.Command;

namespace ScriptNRunLib.EditAndPlay.Configuration
{
    public class Configuration
    {
        /// <summary>
        /// Alias table shared by all steps through UpdateActions. Steps find an alias by exact,
        /// case-sensitive comparison with MappedName.
        /// </summary>
        public ObservableCollection<InstrumentMapping> MappedNames { get; set; }

        public CommonSettings Common { get; set; }

        /// <summary>
        /// Steps in list order. OrderStepIds treats this order as positions 1..n.
        /// </summary>
        public ObservableCollection<ConfigBase> Actions { get; set; }

        /// <summary>
        /// Starts with empty collections and default settings. XmlSerializer needs a public
        /// parameterless constructor like this one to rebuild a saved script.
        /// </summary>
        public Configuration()
        {
            MappedNames = new ObservableCollection<InstrumentMapping>();
            Common = new CommonSettings();
            Actions = new ObservableCollection<ConfigBase>();
        }

        // creates config with dummy data
        public Configuration(bool addDummyData, bool help = true)
        {
            MappedNames = new ObservableCollection<InstrumentMapping>();
            Common = new CommonSettings();
            Actions = new ObservableCollection<ConfigBase>();

            if (addDummyData)
            {
                // Each initializer reads id++ for StepId and then id for NextStepId, so every step
                // points at the one added after it: the first step gets StepId 1 and NextStepId 2.
                int id = 1;

                // A script text such as "[G1][TSSET]" finds G1 through this table.
                MappedNames.Add(new InstrumentMapping() { MappedName = "T12", Info = new InstrumentInfo { Key = $"MBWT12", Serial = "T12-0000" } });
                MappedNames.Add(new InstrumentMapping() { MappedName = "G1", Info = new InstrumentInfo { Key = $"MBWG1", Serial = "G1-0000" } });

                Common = new CommonSettings() { Start = DateTime.Now, Stop = DateTime.Now};

                // help defaults to true, which picks the second sample list. false picks the
                // looping sample.
                if (help == false)
                {
                    // -1 is the unset marker that OrderStepIds later replaces with a default.
                    Actions.Add(new Delete() { StepId = id++, NextStepId = id, NextStepIdIfFailed = -1, FilePath = @".\logs\logfile_scripting.glog" });
                    // id is already 3 here, so the end-of-loops target is 3 + 6 = 9, which is the
                    // first Condition step after the loop body.
                    Actions.Add(new Loop() { StepId = id++, NextStepId = id, NextStepIdIfEndOfLoops = id+ (7-1), NumOfLoops = 5 });
                    Actions.Add(new GetChannel() { StepId = id++, NextStepId = id, NextStepIdIfFailed = -1, Channel = "[G1][TSSET]"});
                    Actions.Add(new SetPt() { StepId = id++, NextStepId = id, NextStepIdIfFailed = -1, Channel = "[G1][TSSET]", Value =  10.0});
                    Actions.Add(new GetPt() { StepId = id++, NextStepId = id, NextStepIdIfFailed = -1, Channel = "[G1][TSSET]" });
                    Actions.Add(new SetPt() { StepId = id++, NextStepId = id, NextStepIdIfFailed = -1, Channel = "[G1][FLOWSET]", Value = 20.0 });
                    Actions.Add(new GetPt() { StepId = id++, NextStepId = id, NextStepIdIfFailed = -1, Channel = "[G1][FLOWSET]"});
                    // The Wait is step 8 and id is now 9, so NextStepId = 9 - 7 = 2 sends control
                    // back to the Loop at step 2, closing the loop body of steps 3 to 8.
                    Actions.Add(new Wait() { StepId = id++, NextStepId = id-(7), NextStepIdIfFailed = -1, WaitInSec = 3 });
                    Actions.Add(new Condition() { StepId = id++, NextStepId = id, NextStepIdIfConditionFalse = 100, NextStepIdIfFailed = -1, Logic = "[G1][SATFLUIDTEMP] < 9999" });
                    Actions.Add(new Condition() { StepId = id++, NextStepId = id, NextStepIdIfConditionFalse = 100, NextStepIdIfFailed = -1, Logic = "[G1][SATFLUIDTEMP.Average] < 9999" });
                    Actions.Add(new Condition() { StepId = id++, NextStepId = id, NextStepIdIfConditionFalse = 100, NextStepIdIfFailed = -1, Logic = "[G1][SATFLUIDTEMP.StdDeviation] < 9999" });
                    Actions.Add(new Log() { StepId = id++, NextStepId = id, NextStepIdIfFailed = -1, FilePath = @"c:\_\output.log", Format = "value 1: [G1][SATFLUIDTEMP.Actual] / value 2: [G1][xyz]" });
                    Actions.Add(new Log() { StepId = id++, NextStepId = id, NextStepIdIfFailed = -1, FilePath = @"c:\_\output.log", Format = "[G1] value 1: [G1][SATFLUIDTEMP] / value 2: [G1][xyz]"});
                }
                else
                {
                    Actions.Add(new Send() { StepId = id++, NextStepId = id, NextStepIdIfFailed = -1, Command = "[T12]sn?" });
                    Actions.Add(new Request() { StepId = id++, NextStepId = id, NextStepIdIfFailed = -1, Command = "[T12]id?", ResponsePattern = "T12" });
                    Actions.Add(new SetPt() { StepId = id++, NextStepId = id, NextStepIdIfFailed = -1, Channel = "[G1][SatTemperature]", Value = 33.44 });
                    Actions.Add(new GetPt() { StepId = id++, NextStepId = id, NextStepIdIfFailed = -1, Channel = "[G1][SatTemperature]" });
                    Actions.Add(new Condition() { StepId = id++, NextStepId = id, NextStepIdIfConditionFalse = 100, NextStepIdIfFailed = -1, Logic = "[G1][SATFLUIDTEMP] < 9999" });
                    Actions.Add(new Condition() { StepId = id++, NextStepId = id, NextStepIdIfConditionFalse = 100, NextStepIdIfFailed = -1, Logic = "[G1][SATFLUIDTEMP.Average] < 9999" });
                    Actions.Add(new Condition() { StepId = id++, NextStepId = id, NextStepIdIfConditionFalse = 100, NextStepIdIfFailed = -1, Logic = "[G1][SATFLUIDTEMP.StdDeviation] < 9999" });
                    Actions.Add(new Log() { StepId = id++, NextStepId = id, NextStepIdIfFailed = -1, FilePath = @".\logs\script_output.log", Format = "value 1: [G1][SATFLUIDTEMP] / value 2: [G1][xyz]" });
                    Actions.Add(new Log() { StepId = id++, NextStepId = id, NextStepIdIfFailed = -1, FilePath = @".\logs\script_output.log", Format = "[G1] value 1: [G1][SATFLUIDTEMP] / value 2: [G1][xyz]" });
                    // The Loop is step 10. After id++ the value of id is 11, so
                    // NextStepIdIfEndOfLoops = 11 - 1 = 10.
                    Actions.Add(new Loop() { StepId = id++, NextStepId = id, NextStepIdIfEndOfLoops = id - 1, NumOfLoops = 5 });
                    Actions.Add(new Wait() { StepId = id++, NextStepId = id, NextStepIdIfFailed = -1, WaitInSec = 5 });
                    Actions.Add(new Delete() { StepId = id++, NextStepId = id, NextStepIdIfFailed = -1, FilePath = @".\logs\logfile_scripting.glog" });
                }
            }
        }

        /// <summary>
        /// Must run after loading a script and before any Info lookup, because
        /// ConfigBase.MappedNames is XmlIgnore and stays null until set. Every step then refers to
        /// this same collection, so later adds or removes in it are seen without another call.
        /// Replacing the MappedNames property itself is not seen.
        /// </summary>
        public void UpdateActions()
        {
            foreach (var action in Actions)
            {
                action.MappedNames = MappedNames;
            }
        }

        // stepIds taken from a interactive session need extra treatment to be ordered
        // otherwise a script won't run
        // this function modifies the stepids so that the script runs
        public void OrderStepIds()
        {
            // Starting above the step count makes the offset larger than every position 1..n, so
            // shifted user ids can never collide with the positions assigned below.
            int counter = Actions.Count + 1;

            // determine the highest custom id
            foreach (var action in Actions)
            {
                counter = (action.StepId > counter) ? action.StepId : counter ;
                counter = (action.NextStepId > counter) ? action.NextStepId : counter;
                counter = (action.NextStepIdIfFailed > counter) ? action.NextStepIdIfFailed : counter;
                // Condition and Loop add their extra target here. Other steps return 0, which
                // never raises the maximum because counter is already at least 1.
                counter = (action.GetHighestCustomStepId() > counter) ? action.GetHighestCustomStepId() : counter;
            }

            // add the highest counter to each step values 
            foreach (var action in Actions)
            {
                // Every positive id is pushed above counter so it cannot be mistaken for a
                // position. Zero or negative ids collapse to -1, which marks them as unset.
                action.StepId = (action.StepId > 0) ? action.StepId + counter : -1;
                action.NextStepId = (action.NextStepId > 0) ? action.NextStepId + counter : -1;
                action.NextStepIdIfFailed = (action.NextStepIdIfFailed > 0) ? action.NextStepIdIfFailed + counter : -1;
                // Custom targets move only when positive. Non-positive ones keep their value and
                // are not given a default later.
                action.ModifyCustomStepId(counter);
            }

            // highest is the offset just used, so any id greater than it came from a positive id
            // the user set.
            int highest = counter;
            counter = 1;

            // order the step ids from lowest (--> 1) to highest
            foreach (var action in Actions)
            {
                // Unset ids get defaults from the step's position: StepId = position, NextStepId =
                // position + 1, and NextStepIdIfFailed = highest. Example: three steps all at -1
                // give counter 4, so they become 1→2, 2→3 and 3→4, each failing to 4.
                action.StepId = (action.StepId <= 0) ? counter : action.StepId;
                action.NextStepId = (action.NextStepId <= 0) ? counter + 1 : action.NextStepId;
                action.NextStepIdIfFailed = (action.NextStepIdIfFailed <= 0) ? highest : action.NextStepIdIfFailed;

                counter++;
            }

            // map the custom id (used in e.g. loop)
            var mapping = new Dictionary<int, int>();
            counter = 1;

            foreach (var action in Actions)
            {
                if (action.StepId > highest)
                {
                    // Two steps with the same positive StepId produce the same key here, and
                    // Dictionary.Add then throws ArgumentException.
                    mapping.Add(action.StepId, counter);
                }
                counter++;
            }

            foreach (var action in Actions)
            {
                // A target is rewritten only when it hits a mapped key. A shifted target that no
                // step carries as its StepId keeps its shifted value, and the default highest is
                // left as it is.
                if (mapping.ContainsKey(action.StepId))
                {
                    action.StepId = mapping[action.StepId];
                }

                if (mapping.ContainsKey(action.NextStepId))
                {
                    action.NextStepId = mapping[action.NextStepId];
                }

                if (mapping.ContainsKey(action.NextStepIdIfFailed))
                {
                    action.NextStepIdIfFailed = mapping[action.NextStepIdIfFailed];
                }

                // Lets Condition and Loop rewrite their extra target with the same table.
                action.ModifyCustomStepId(mapping);
            }
        }


        /// <summary>
        /// Names a physical instrument by key and serial. InstrumentMapping ties it to the alias
        /// used in bracketed script text.
        /// </summary>
        public class InstrumentInfo
        {
            public string Key { get; set; }

            public string Serial { get; set; }
        };

        public class Channel
        {
            public string Info { get; set; }

            public string Key { get; set; }
        }

        public class InstrumentMapping
        {
            public string MappedName { get; set; }

            public InstrumentInfo Info { get; set; }
        }

        /// <summary>
        /// One alias with the channel keys a step uses on it. Lists of these come from
        /// Tools.GetInstrumentChannels in the steps' Initialize methods.
        /// </summary>
        public class InstrumentChannels
        {
            public string MappedName { get; set; }

            public List<string> Keys{ get; set; } = new List<string>();
        }

        public class CommonSettings
        {
            public DateTime Start { get; set; }

            public DateTime Stop { get; set; }
        }



        /// <summary>
        /// XmlType names the element "Action", and each XmlInclude lets XmlSerializer write and
        /// read that subclass inside the ConfigBase collection. A new step type needs its own
        /// XmlInclude here, otherwise serializing a script that contains it throws.
        /// </summary>
        [XmlType ("Action")]
        [XmlInclude(typeof(Send))]
        [XmlInclude(typeof(Request))]
        [XmlInclude(typeof(SetPt))]
        [XmlInclude(typeof(GetPt))]
        [XmlInclude(typeof(GetChannel))]
        [XmlInclude(typeof(Log))]
        [XmlInclude(typeof(Condition))]
        [XmlInclude(typeof(Wait))]
        [XmlInclude(typeof(Loop))]
        [XmlInclude(typeof(Delete))]
        public abstract class ConfigBase : ObservableClass
        {

            /// <summary>
            /// Set by Configuration.UpdateActions and not saved, so it is null until that call.
            /// </summary>
            [XmlIgnore]
            public ObservableCollection<InstrumentMapping> MappedNames { get; set; }

            [XmlIgnore]
            public CommonSettings Common { get; set; }

            /// <summary>
            /// Type tag for display. Each subclass returns a fixed string.
            /// </summary>
            public abstract string Action { get; }

            /// <summary>
            /// Short summary text. Setters of the fields it reads also announce "Description" so
            /// bound views refresh.
            /// </summary>
            public abstract string Description { get; }

            /// <summary>
            /// Alias used by the base Info lookup. Subclasses that override Info parse the alias
            /// from their own text and do not read this.
            /// </summary>
            public string MappedName { get; set; }

            /// <summary>
            /// -1 by default, the value OrderStepIds treats as unset. Changes also announce
            /// Description.
            /// </summary>
            public int StepId
            {
                get
                {
                    return this._stepId;
                }
                set
                {
                    this._stepId = value;
                    this.Notify("StepId", "Description");
                }
            }

            public int NextStepId
            {
                get
                {
                    return this._nextStepId;
                }
                set
                {
                    this._nextStepId = value;
                    this.Notify("NextStepId", "Description");
                }
            }

            public int NextStepIdIfFailed
            {
                get
                {
                    return this._nextStepIdIfFailed;
                }
                set
                {
                    this._nextStepIdIfFailed = value;
                    this.Notify("NextStepIdIfFailed", "Description");
                }
            }

            /// <summary>
            /// Raises PropertyChanged once per name, in the given order, through
            /// RaisePropertyChanged from ObservableClass.
            /// </summary>
            protected void Notify(params string[] names)
            {
                foreach (var name in names)
                {
                    this.RaisePropertyChanged(name);
                }
            }

            // actions like loop have custom steps which also refer to a specific step number
            // we need to "move" that number later if we add actions such as "stop previous command, start scanning, ...
            // these custom ids must be modified as well.
            public virtual int GetHighestCustomStepId()
            {
                // 0 keeps the base case from raising the maximum in OrderStepIds.
                return 0;
            }

            // see comment for GetHighestCustomStepId()
            public virtual void ModifyCustomStepId(int offset)
            {
            }

            // see comment for GetHighestCustomStepId()
            public virtual void ModifyCustomStepId(Dictionary<int, int> mapping)
            {
            }

            /// <summary>
            /// Builds the runnable action through the subclass's Initialize, then sets its Config
            /// to this step so the instance refers to the settings it came from.
            /// </summary>
            public ActionBase CreateInstance()
            {
                var process = this.Initialize();
                process.Config = this;
                return process;
            }

            /// <summary>
            /// Uses name when one is given and the step's own MappedName otherwise. A missing alias
            /// makes FirstOrDefault return null and the .Info access throw, and a null MappedNames
            /// makes FirstOrDefault throw. Both are caught and return null, so callers must expect
            /// null.
            /// </summary>
            public InstrumentInfo GetInstrumentInfo(string name = "")
            {
                // find the instrument info;
                try
                {
                    if (!string.IsNullOrEmpty(name)) 
                    {
                        return this.MappedNames.FirstOrDefault(n => n.MappedName == name).Info;
                    }
                    else
                    { 
                        return this.MappedNames.FirstOrDefault(n => n.MappedName == this.MappedName).Info;
                    }
                }
                catch(Exception)
                {
                    return null; // no info found
                }
            }

            /// <summary>
            /// Base lookup by MappedName. The overrides take the alias from the start of their own
            /// text instead.
            /// </summary>
            public virtual InstrumentInfo Info
            {
                get
                {
                    // default action if derived ist not used or simply doesn't override this
                    return GetInstrumentInfo("");
                }
            }

            // internal use only
            private int _stepId = -1;
            private int _nextStepId = -1;
            private int _nextStepIdIfFailed = -1;

            // returns a tuple MappedName/Key
            protected List <Tuple<string, string>> FindChannels(string text)
            {
                List<Tuple<string, string>> ret = new List<Tuple<string, string>>();

                // Matches a pair of adjacent bracket groups such as [G1][TSSET]. The contents of
                // each group may only hold word characters, '/', '=', '"' and '-'.
                Regex regex = new Regex(@"\[(?:[\w\/=""-]|)*]\[(?:[\w\/=""-]|)*]");

                var match = regex.Match(text);

                while (match.Success)
                {
                    // Splits one pair into alias and key, so "[G1][TSSET]" gives ("G1", "TSSET").
                    Regex regex2 = new Regex(@"\[(?<MappedName>.*)\]\[(?<Key>.*)]");

                    var match2 = regex2.Match(match.Value);

                    ret.Add(new Tuple<string, string>(match2.Groups["MappedName"].Value, match2.Groups["Key"].Value));

                    match = match.NextMatch();
                }

                // Returns null rather than an empty list when nothing matches, so callers must
                // check for null.
                if (ret.Count > 0)
                {
                    return ret;
                }
                else
                {
                    return null;
                }
            }

            // same as above, but only returns single MappedName without channel info
            protected List<string> FindMappedNames(string text)
            {
                List<string> ret = new List<string>();

                // Each single bracket group with the same allowed characters becomes one entry
                // with its brackets stripped, so "[G1][TSSET]" yields "G1" and "TSSET".
                Regex regex = new Regex(@"\[(?:[\w\/=""-]|)*]");

                var match = regex.Match(text);

                while (match.Success)
                {
                    ret.Add(match.Value.Replace("[", "").Replace("]", "") );

                    match = match.NextMatch();
                }

                if (ret.Count > 0)
                {
                    return ret;
                }
                else
                {
                    return null;
                }
            }

            //  e.g.: [g1]xy[g2]z -> "g1"
            protected string FindMappedName(string text, bool startOfString)
            {
                string name = "";

                // With startOfString the text must begin with '['. Without it, the greedy ".*"
                // prefix backs off to the last bracket group, so "[g1]xy[g2]z" yields "g2". The
                // name is one character followed by anything except '[' up to a ']', and no match
                // leaves "".
                Regex regex = new Regex((startOfString ? "^": ".*") + @"\[(?<Name>.[^[]*)\]+?.*");

                var match = regex.Match(text);

                if (match.Success)
                {
                    name = match.Groups["Name"].Value;
                }

                return name;
            }

            protected string RemoveMappedName(string text, bool startOfString)
            {
                var name = FindMappedName(text, startOfString);

                if (!string.IsNullOrEmpty(name))
                {
                    // Replaces every occurrence of the bracketed alias, not just the first.
                    // "[G1][TSSET]" becomes "[TSSET]" and "[T12]sn?" becomes "sn?".
                    return text.Replace("[" + name + "]", "");
                }
                else
                {
                    return text;
                }
            }

            /// <summary>
            /// Each subclass returns its own ActionBase here. CreateInstance calls it and then sets
            /// Config.
            /// </summary>
            protected abstract ActionBase Initialize();

        }

        [XmlType("Communication.Send")]
        public class Send : ConfigBase
        {
            /// <summary>
            /// The alias comes from the leading bracket group of Command, e.g. "T12" for
            /// "[T12]sn?", not from MappedName.
            /// </summary>
            public override InstrumentInfo Info
            {
                get
                {
                    var name = this.FindMappedName(this.Command, true);
                    return GetInstrumentInfo(name);
                }
            }

            private string _command = "";

            public string Command
            {
                get
                {
                    return this._command;
                }
                set
                {
                    this._command = value;
                    // CommandRaw is derived from Command, so it is announced with it.
                    Notify("Command", "CommandRaw", "Description");
                }
            }

            /// <summary>
            /// Command without its bracketed alias.
            /// </summary>
            public string CommandRaw
            {
                get
                {
                    return RemoveMappedName(this.Command, true);
                }
            }

            public override string Action => "Communication.Send";

            public override string Description
            {
                get
                {
                    return this.Command;
                }
            }

            protected override ActionBase Initialize()
            {
                return new ScriptNRunLib.EditAndPlay.Action.Command.ActionSend(this);
            }
        }


        [XmlType("Communication.Request")]
        public class Request : ConfigBase
        {
            public override InstrumentInfo Info
            {
                get
                {
                    var name = this.FindMappedName(this.Command, true);
                    return GetInstrumentInfo(name);
                }
            }

            private string _command = "";

            public string Command
            {
                get
                {
                    return this._command;
                }
                set
                {
                    this._command = value;
                    Notify("Command", "Description");
                }
            }

            private string _responsePattern = "[Regex]";

            public string ResponsePattern
            {
                get
                {
                    return _responsePattern;
                }
                set
                {
                    this._responsePattern = value;
                    Notify("ResponsePattern", "Description");

                }
            }

            public string CommandRaw
            {
                get
                {
                    return RemoveMappedName(this.Command, true);
                }
            }

            public override string Action => "Communication.Request";

            public override string Description
            {
                get
                {
                    // For example "[T12]id? (T12)".
                    return $"{this.Command} ({this.ResponsePattern})";
                }
            }

            protected override ActionBase Initialize()
            {
                return new ScriptNRunLib.EditAndPlay.Action.Command.ActionRequest(this);
            }
        }

        [XmlType("Parameter.SetPt")]
        public class SetPt : ConfigBase
        {
            private double _value = 0.0;

            public override InstrumentInfo Info
            {
                get
                {
                    var name = this.FindMappedName(this.Channel, true);
                    return GetInstrumentInfo(name);
                }
            }

            private string _channel = "";

            public string Channel
            {
                get
                {
                    return this._channel;
                }
                set
                {
                    this._channel = value;
                    Notify("Channel", "ChannelKey", "Description");
                }
            }

            public double Value
            {
                get
                {
                    return this._value;
                }
                set
                {
                    this._value = value;
                    Notify("Value", "Description");
                }
            }

            /// <summary>
            /// Alias and key list for the runnable action. It is a public property, so it is saved
            /// to XML along with the step.
            /// </summary>
            public List<InstrumentChannels> InstrumentsChannels { get; set; }

            /// <summary>
            /// Channel "[G1][TSSET]" gives "[TSSET]", with the key's brackets kept.
            /// </summary>
            public string ChannelKey
            {
                get
                {
                    return this.RemoveMappedName(this.Channel, true);
                }
            }

            public override string Action => "Parameter.SetPt";

            public override string Description
            {
                get
                {
                    // For example "[G1][TSSET] Value: 10".
                    return $"{this.Channel} Value: {Value.ToString()}";
                }
            }

            protected override ActionBase Initialize()
            {
                // A list that is already present, such as one read back from XML, is kept. Only a
                // null or empty list is rebuilt from Channel through Tools.GetInstrumentChannels.
                if (this.InstrumentsChannels == null || this.InstrumentsChannels.Count == 0)
                {
                    this.InstrumentsChannels = Tools.GetInstrumentChannels(this.Channel);
                }

                return new ScriptNRunLib.EditAndPlay.Action.Command.ActionSetPt(this);
            }
        }

        [XmlType("Parameter.GetPt")]
        public class GetPt : ConfigBase
        {
            private ValueTypeE _valueType;

            public override InstrumentInfo Info
            {
                get
                {
                    var name = this.FindMappedName(this.Channel, true);
                    return GetInstrumentInfo(name);
                }
            }

            private string _channel = "";

            public string Channel
            {
                get
                {
                    return this._channel;
                }
                set
                {
                    this._channel = value;
                    Notify("Channel", "ChannelKey", "Description");
                }
            }

            // what to measure - actual/avarage/... value?
            public ValueTypeE ValueType
            {
                get
                {
                    return _valueType;
                }
                set
                {
                    this._valueType = value;
                    Notify("ValueType", "Description");
                }
            }

            public List<InstrumentChannels> InstrumentsChannels { get; set; }


            public string ChannelKey
            {
                get
                {
                    return this.RemoveMappedName(this.Channel, true);
                }
            }

            public override string Action => "Parameter.GetPt";

            public override string Description
            {
                get
                {
                    return $"{this.Channel}";
                }
            }

            protected override ActionBase Initialize()
            {
                // Same rule as SetPt: only a null or empty list is rebuilt from Channel.
                if (this.InstrumentsChannels == null || this.InstrumentsChannels.Count == 0)
                {
                    this.InstrumentsChannels = Tools.GetInstrumentChannels(Channel);
                }

                return new ScriptNRunLib.EditAndPlay.Action.Command.ActionGetPt(this);
            }
        }

        public enum OperationE
        {
            Less,
            LessOrAlmostEqual,
            AlmostEqual,
            GreaterOrAlmostEqual,
            Greater,
            AlmostNotEqual

        }

        [XmlType("Parameter.GetChannel")]
        public class GetChannel : ConfigBase
        {
            private string _channel = "";

            public string Channel
            {
                get
                {
                    return this._channel;
                }
                set
                {
                    this._channel = value;
                    Notify("Channel", "Description");
                }
            }

            public override InstrumentInfo Info
            {
                get
                {
                    var name = this.FindMappedName(this.Channel, true);
                    return GetInstrumentInfo(name);
                }
            }

            public List<InstrumentChannels> InstrumentsChannels { get; set; }

            public string ChannelKey
            {
                get
                {
                    return RemoveMappedName(this.Channel, true);
                }
            }

            public override string Action => "Parameter.GetChannel";

            public override string Description
            {
                get
                {
                    return this.Channel;
                }
            }

            protected override ActionBase Initialize()
            {
                if (this.InstrumentsChannels == null || this.InstrumentsChannels.Count == 0)
                {
                    // Same rule as SetPt: a present list is kept, and a null or empty one is
                    // rebuilt from Channel.
                    this.InstrumentsChannels = Tools.GetInstrumentChannels(Channel);
                }

                return new ScriptNRunLib.EditAndPlay.Action.Command.ActionGetChannel(this);
            }
        }


        [XmlType("Report.Log")]
        public class Log : ConfigBase
        {
            private string _format = "";


            public string Format
            {
                get
                {
                    return this._format;
                }
                set
                {
                    this._format = value;
                    Notify("Format", "Description");
                }
            }

            // file to save the log entry
            private string _filePath = ""; 

            public string FilePath
            {
                get
                {
                    return _filePath;
                }
                set
                {
                    this._filePath = value;
                    Notify("FilePath", "Description");
                }
            }

            public List<InstrumentChannels> InstrumentsChannels { get; set; }


            public override string Action => "Report.Log";

            public override string Description
            {
                get
                {
                    // For example "[G1][SATFLUIDTEMP] (c:\_\output.log)".
                    return $"{this.Format} ({this.FilePath})";
                }
            }

            protected override ActionBase Initialize()
            {
                if (InstrumentsChannels == null || InstrumentsChannels.Count == 0)
                {
                    // Built from the Format text, where placeholders such as [G1][SATFLUIDTEMP]
                    // sit, and only when the list is null or empty.
                    InstrumentsChannels = Tools.GetInstrumentChannels(Format);
                }

                return new ScriptNRunLib.EditAndPlay.Action.Command.ActionLog(this);
            }
        }

        [XmlType("Logic.Condition")]
        public class Condition : ConfigBase
        {
            public List<InstrumentChannels> InstrumentsChannels { get; set; }

            private string _logic = "";

            public string Logic
            {
                get
                {
                    return this._logic;
                }
                set
                {
                    this._logic = value;
                    Notify("Logic", "Description");
                }
            }

            private int _nextStepIdIfConditionFalse = -1;

            public int NextStepIdIfConditionFalse
            {
                get
                {
                    return this._nextStepIdIfConditionFalse;
                }
                set
                {
                    this._nextStepIdIfConditionFalse = value;
                    Notify("NextStepIdIfConditionFalse", "Description");
                }
            }

            public override string Action => "Logic.Condition";

            public override string Description
            {
                get
                {
                    return $"{this.Logic} (NextStepIdIfConditionFalse: {this.NextStepIdIfConditionFalse.ToString()})";
                }
            }

            /// <summary>
            /// Feeds the false-branch target into the maximum that OrderStepIds uses as its offset.
            /// </summary>
            public override int GetHighestCustomStepId()
            {
                return this.NextStepIdIfConditionFalse;
            }

            public override void ModifyCustomStepId(int offset)
            {
                // Only positive targets move: 100 with offset 14 becomes 114. -1 stays -1 and,
                // unlike the base ids, is not given a default later.
                this.NextStepIdIfConditionFalse = (this.NextStepIdIfConditionFalse > 0) ? this.NextStepIdIfConditionFalse + offset : this.NextStepIdIfConditionFalse;
            }

            public override void ModifyCustomStepId(Dictionary<int, int> mapping)
            {
                if (mapping.ContainsKey(NextStepIdIfConditionFalse))
                {
                    // Rewritten only when the shifted target equals a step's shifted user StepId.
                    // Otherwise it keeps the shifted value.
                    this.NextStepIdIfConditionFalse = mapping[NextStepIdIfConditionFalse];
                }

            }

            protected override ActionBase Initialize()
            {
                if (InstrumentsChannels == null || InstrumentsChannels.Count == 0)
                {
                    // Channels come from the Logic text, e.g. "[G1][SATFLUIDTEMP] < 9999".
                    InstrumentsChannels = Tools.GetInstrumentChannels(Logic);
                }

                return new ScriptNRunLib.EditAndPlay.Action.Command.ActionCondition(this);
            }
        }


        [XmlType("Workflow.Loop")]
        public class Loop : ConfigBase
        {
            private int _numOfLoops = 1;

            public int NumOfLoops
            {
                get
                {
                    return _numOfLoops;
                }
                set
                {
                    this._numOfLoops = value;
                    Notify("NumOfLoops", "Description");
                }
            }

            /// <summary>
            /// Starts at 1 rather than -1, so a new Loop counts as having a set target and is
            /// shifted and remapped in OrderStepIds.
            /// </summary>
            private int _nextStepIdIfEndOfLoops = 1;

            public int NextStepIdIfEndOfLoops
            {
                get
                {
                    return _nextStepIdIfEndOfLoops;
                }
                set
                {
                    this._nextStepIdIfEndOfLoops = value;
                    Notify("NextStepIdIfEndOfLoops", "Description");
                }
            }

            public override string Action => "WorkFlow.Loop";

            public override string Description
            {
                get
                {
                    return $"{this.NumOfLoops.ToString()} (NextStepIdIfEndOfLoops: {this.NextStepIdIfEndOfLoops.ToString()})";
                }
            }

            public override int GetHighestCustomStepId()
            {
                // Feeds the end-of-loops target into the maximum used as offset in OrderStepIds.
                return this.NextStepIdIfEndOfLoops;
            }

            public override void ModifyCustomStepId(int offset)
            {
                // A positive target is shifted by the offset like the base ids. A non-positive one
                // is left unchanged.
                this.NextStepIdIfEndOfLoops = (this.NextStepIdIfEndOfLoops > 0) ? this.NextStepIdIfEndOfLoops + offset : this.NextStepIdIfEndOfLoops ;
            }

            public override void ModifyCustomStepId(Dictionary<int, int> mapping)
            {
                if (mapping.ContainsKey(NextStepIdIfEndOfLoops))
                {
                    // Rewritten only when the shifted target matches a mapped StepId.
                    this.NextStepIdIfEndOfLoops = mapping[NextStepIdIfEndOfLoops];
                }

            }

            protected override ActionBase Initialize()
            {
                return new ScriptNRunLib.EditAndPlay.Action.Command.ActionLoop(this);
            }
        }


        [XmlType("Workflow.Wait")]
        public class Wait : ConfigBase
        {
            /// <summary>
            /// The wait is split into four independent fields, and none is normalised, so 90
            /// seconds stays 90 in WaitInSec.
            /// </summary>
            private int _waitInMSec;

            public int WaitInMSec
            {
                get
                {
                    return this._waitInMSec;
                }
                set
                {
                    this._waitInMSec = value;
                    Notify("WaitInMSec", "Description");
                }
            }

            private int _waitInSec;

            public int WaitInSec
            {
                get
                {
                    return this._waitInSec;
                }
                set
                {
                    this._waitInSec = value;
                    Notify("WaitInSec", "Description");
                }
            }

            private int _waitInMin;

            public int WaitInMin
            {
                get
                {
                    return this._waitInMin;
                }
                set
                {
                    this._waitInMin = value;
                    Notify("WaitInMin", "Description");
                }
            }

            private int _waitInHour;

            public int WaitInHour
            {
                get
                {
                    return this._waitInHour;
                }
                set
                {
                    this._waitInHour = value;
                    Notify("WaitInHour", "Description");
                }
            }


            public override string Action => "WorkFlow.Wait";

            public override string Description
            {
                get
                {
                    // WaitInSec = 3 with the other fields at 0 gives "0h0min3s0ms".
                    return $"{this.WaitInHour.ToString()}h{this.WaitInMin.ToString()}min{this.WaitInSec.ToString()}s{this.WaitInMSec.ToString()}ms";
                }
            }
            protected override ActionBase Initialize()
            {
                return new ScriptNRunLib.EditAndPlay.Action.Command.ActionWait(this);
            }
        }

        [XmlType("File.Delete")]
        public class Delete : ConfigBase
        {
            // file to delete
            private string _filePath = "";

            public string FilePath
            {
                get
                {
                    return _filePath;
                }
                set
                {
                    this._filePath = value;
                    Notify("FilePath", "Description");
                }
            }

            public override string Action => "File.Delete";

            public override string Description
            {
                get
                {
                    return $"{this.FilePath}";
                }
            }

            protected override ActionBase Initialize()
            {
                return new ScriptNRunLib.EditAndPlay.Action.Command.ActionFileDelete(this);
            }
        }

    }
}
