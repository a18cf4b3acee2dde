/*
 * Describes an instrument script as data: named instrument mappings, a common start and stop time,
 * and an ordered list of step configurations. XmlSerializer can write and read all of these
 * through the XmlType and XmlInclude attributes. Each step class derives from ConfigBase, carries
 * a StepId plus links to the next step on success and on failure, and turns itself into a runnable
 * ActionBase through CreateInstance. Steps find their instrument by parsing a bracketed name such
 * as "[G1]" from their text and looking it up in MappedNames. That collection is not serialized
 * per step and reaches each step only through UpdateActions. OrderStepIds renumbers all steps to
 * their list positions while keeping the links between them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using System.Xml.Serialization;
using ExpressionEvaluator;
using static EldeTra.instruments.InstrumentCommunications;
using EldeTra.MVVM.Instruments._Shared.Scripting.Action;
using EldeTra.MVVM.Instruments._Shared.Scripting.Action.Command;
using DRASATIX.WPF.Tools.Command;
using NLog;

namespace EldeTra.MVVM.Instruments._Shared.Scripting.Configuration
{
    public class Configuration
    {
        /// <summary>
        /// Identifies one instrument by its KeyE value and serial number; an InstrumentMapping
        /// attaches it to the short name used in script text.
        /// </summary>
        public class InstrumentInfo
        {
            public KeyE Key { get; set; }
            public string Serial { get; set; }
        }

        public class Channel
        {
            public string Info { get; set; }
            public string Key { get; set; }
        }

        /// <summary>
        /// Links the short name written in brackets in step text, such as "G1" in "[G1][TSSET]", to
        /// its instrument; GetInstrumentInfo compares MappedName with ==, so the lookup is
        /// case-sensitive.
        /// </summary>
        public class InstrumentMapping
        {
            public string MappedName { get; set; }
            public InstrumentInfo Info { get; set; }
        }

        /// <summary>
        /// Groups channel keys under one mapped name; Keys starts as an empty list, so a new
        /// instance never holds null there.
        /// </summary>
        public class InstrumentChannels
        {
            public string MappedName { get; set; }
            public List<string> Keys { get; set; } = new List<string>();
        }

        public class CommonSettings
        {
            public DateTime Start { get; set; }
            public DateTime Stop { get; set; }
        }

        /// <summary>
        /// The explicit numbers fix each member's integer value, so casts to and from int stay the
        /// same if members are reordered.
        /// </summary>
        public enum OperationE
        {
            Less = 0,
            LessOrAlmostEqual = 1,
            AlmostEqual = 2,
            GreaterOrAlmostEqual = 3,
            Greater = 4,
            AlmostNotEqual = 5
        }

        /// <summary>
        /// Base of every step. The XmlInclude list names all ten step classes, so XmlSerializer can
        /// write each entry of the ConfigBase-typed Actions collection under its own XmlType name
        /// and read it back as the right subclass. A new step class needs its own XmlInclude here,
        /// or serializing it through this base throws.
        /// </summary>
        [XmlType("Action")]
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
            /// Step ids start at -1, meaning unset; OrderStepIds treats any value of zero or below
            /// as free and fills it from the step's position.
            /// </summary>
            private int _stepId = -1;
            private int _nextStepId = -1;
            private int _nextStepIdIfFailed = -1;
            /// <summary>
            /// Get-only, so XmlSerializer does not write Action or Description; each subclass
            /// returns a fixed name or builds the text from its own fields.
            /// </summary>
            public abstract string Action { get; }
            public abstract string Description { get; }

            /// <summary>
            /// Marked XmlIgnore, so after deserialization this is null until
            /// Configuration.UpdateActions assigns the shared collection; GetInstrumentInfo returns
            /// null until then.
            /// </summary>
            [XmlIgnore]
            public ObservableCollection<InstrumentMapping> MappedNames { get; set; }

            /// <summary>
            /// Not serialized either, and UpdateActions does not copy Configuration.Common into it.
            /// </summary>
            [XmlIgnore]
            public CommonSettings Common { get; set; }

            /// <summary>
            /// Fallback instrument name: GetInstrumentInfo uses it when called with an empty name,
            /// which is what the Info overrides pass when their text has no leading bracket.
            /// </summary>
            public string MappedName { get; set; }

            /// <summary>
            /// Each id setter notifies Description as well as its own name, so anything bound to
            /// either value is refreshed.
            /// </summary>
            public int StepId
            {
                get => _stepId;
                set
                {
                    _stepId = value;
                    Notify("StepId", "Description");
                }
            }

            public int NextStepId
            {
                get => _nextStepId;
                set
                {
                    _nextStepId = value;
                    Notify("NextStepId", "Description");
                }
            }

            public int NextStepIdIfFailed
            {
                get => _nextStepIdIfFailed;
                set
                {
                    _nextStepIdIfFailed = value;
                    Notify("NextStepIdIfFailed", "Description");
                }
            }

            /// <summary>
            /// Raises PropertyChanged once per name in the order given; setters pass their own name
            /// first, then each computed property that reads the field.
            /// </summary>
            protected void Notify(params string[] names)
            {
                foreach (var n in names) RaisePropertyChanged(n);
            }

            /// <summary>
            /// Returns the largest step id held in subclass-specific jump fields, so OrderStepIds
            /// includes those jumps when it looks for the highest id; the base value 0 never raises
            /// that maximum, since the search starts at Actions.Count + 1.
            /// </summary>
            public virtual int GetHighestCustomStepId()
            {
                return 0;
            }

            /// <summary>
            /// Shifts subclass-specific jumps by the offset in OrderStepIds' second pass; steps
            /// without such jumps do nothing.
            /// </summary>
            public virtual void ModifyCustomStepId(int offset)
            {
            }

            /// <summary>
            /// Rewrites subclass-specific jumps through the old-id-to-position map in OrderStepIds'
            /// last pass; steps without such jumps do nothing.
            /// </summary>
            public virtual void ModifyCustomStepId(Dictionary<int, int> mapping)
            {
            }

            /// <summary>
            /// Builds the runnable action through the subclass's Initialize, then sets its Config
            /// to this step, so the returned action's Config refers to this same object.
            /// </summary>
            public ActionBase CreateInstance()
            {
                var instance = Initialize();
                instance.Config = this;
                return instance;
            }

            /// <summary>
            /// Each subclass returns its own ActionBase type; the channel-based steps fill
            /// InstrumentsChannels before constructing it.
            /// </summary>
            protected abstract ActionBase Initialize();

            /// <summary>
            /// Looks up the mapping whose MappedName equals name, or this step's MappedName when
            /// name is null or empty. If MappedNames is null or nothing matches, the exception from
            /// FirstOrDefault or from reading Info on a null result is caught and null is returned,
            /// so callers must handle a null InstrumentInfo.
            /// </summary>
            public InstrumentInfo GetInstrumentInfo(string name = "")
            {
                try
                {
                    return !string.IsNullOrEmpty(name)
                        ? MappedNames.FirstOrDefault(n => n.MappedName == name).Info
                        : MappedNames.FirstOrDefault(n => n.MappedName == MappedName).Info;
                }
                catch (Exception)
                {
                    return null;
                }
            }

            /// <summary>
            /// The base rule uses MappedName; step types whose text starts with a bracketed name
            /// override this to use that name instead.
            /// </summary>
            public virtual InstrumentInfo Info => GetInstrumentInfo();

            /// <summary>
            /// Collects each pair of adjacent bracket groups, such as "[G1][TSSET]", as a (mapped
            /// name, key) tuple in order of appearance. The outer pattern accepts only word
            /// characters, slash, equals, double quote and hyphen inside each bracket, so brackets
            /// holding any other character are not matched. Returns null, not an empty list, when
            /// nothing matches.
            /// </summary>
            protected List<Tuple<string, string>> FindChannels(string text)
            {
                var channels = new List<Tuple<string, string>>();
                var r = new Regex(@"\[(?:[\w\/=""-]|)*]\[(?:[\w\/=""-]|)*]");
                for (var m = r.Match(text); m.Success; m = m.NextMatch())
                {
                    // Splits one matched pair; the greedy groups still meet at the single "][" in
                    // the match, so "[G1][TSSET]" gives MappedName "G1" and Key "TSSET".
                    var r1 = new Regex(@"\[(?<MappedName>.*)\]\[(?<Key>.*)]");
                    var m1 = r1.Match(m.Value);
                    channels.Add(new Tuple<string, string>(m1.Groups["MappedName"].Value, m1.Groups["Key"].Value));
                }

                return channels.Count > 0 ? channels : null;
            }

            /// <summary>
            /// Returns the text of every single bracket group without its brackets, so
            /// "[G1][TSSET]" yields "G1" and "TSSET" as two entries; like FindChannels, it returns
            /// null on no match.
            /// </summary>
            protected List<string> FindMappedNames(string text)
            {
                var mappedNames = new List<string>();
                var r = new Regex(@"\[(?:[\w\/=""-]|)*]");
                for (var m = r.Match(text); m.Success; m = m.NextMatch())
                    mappedNames.Add(m.Value.Replace("[", "").Replace("]", ""));

                return mappedNames.Count > 0 ? mappedNames : null;
            }

            /// <summary>
            /// With startOfString, the text must begin with "[" and the first bracket group is
            /// returned: "[T12]sn?" gives "T12" and "[G1][TSSET]" gives "G1", because the name part
            /// cannot cross a "[". Without it, the greedy leading ".*" pushes the match to the last
            /// bracket group, so "[G1][TSSET]" gives "TSSET". No match gives an empty string.
            /// </summary>
            protected string FindMappedName(string text, bool startOfString)
            {
                string mappedName = "";
                var r = new Regex((startOfString ? "^" : ".*") + @"\[(?<Name>.[^[]*)\]+?.*");
                var m = r.Match(text);
                if (m.Success) mappedName = m.Groups["Name"].Value;
                return mappedName;
            }

            /// <summary>
            /// Removes every occurrence of "[name]", not only the leading one: "[T12]sn?" becomes
            /// "sn?" and "[G1][TSSET]" becomes "[TSSET]". Text without a found name comes back
            /// unchanged.
            /// </summary>
            protected string RemoveMappedName(string text, bool startOfString)
            {
                var mappedName = FindMappedName(text, startOfString);
                if (!string.IsNullOrEmpty(mappedName))
                    return text.Replace("[" + mappedName + "]", "");
                return text;
            }
        }

        /// <summary>
        /// Step whose Command starts with the instrument name in brackets, e.g. "[T12]sn?";
        /// CommandRaw is the same text with that name removed.
        /// </summary>
        [XmlType("Communication.Send")]
        public class Send : ConfigBase
        {
            private string _command = "";

            /// <summary>
            /// Takes the instrument from Command's leading bracket; when Command has none,
            /// FindMappedName gives "" and GetInstrumentInfo falls back to MappedName.
            /// </summary>
            public override InstrumentInfo Info
            {
                get
                {
                    var mappedName = FindMappedName(Command, true);
                    return GetInstrumentInfo(mappedName);
                }
            }

            public string Command
            {
                get => _command;
                set
                {
                    _command = value;
                    // CommandRaw and Description are computed from Command, so they are notified
                    // together with it.
                    Notify("Command", "CommandRaw", "Description");
                }
            }

            public string CommandRaw => RemoveMappedName(Command, true);

            public override string Action => "Communication.Send";
            public override string Description => Command;

            protected override ActionBase Initialize()
            {
                return new ActionSend(this);
            }
        }

        /// <summary>
        /// Like Send, but also holds a ResponsePattern; Description joins both, e.g. "[T12]id?
        /// (T12)" for the help script's request.
        /// </summary>
        [XmlType("Communication.Request")]
        public class Request : ConfigBase
        {
            private string _command = "";
            private string _responsePattern = "[Regex]";

            public override InstrumentInfo Info
            {
                get
                {
                    var mappedName = FindMappedName(Command, true);
                    return GetInstrumentInfo(mappedName);
                }
            }

            public string Command
            {
                get => _command;
                set
                {
                    _command = value;
                    Notify("Command", "Description");
                }
            }

            public string ResponsePattern
            {
                get => _responsePattern;
                set
                {
                    _responsePattern = value;
                    Notify("ResponsePattern", "Description");
                }
            }

            public string CommandRaw => RemoveMappedName(Command, true);

            public override string Action => "Communication.Request";
            public override string Description => Command + " (" + ResponsePattern + ")";

            protected override ActionBase Initialize()
            {
                return new ActionRequest(this);
            }
        }

        /// <summary>
        /// Step holding a bracketed channel such as "[G1][TSSET]" and a numeric Value; with Value
        /// 10, Description reads "[G1][TSSET] Value: 10".
        /// </summary>
        [XmlType("Parameter.SetPt")]
        public class SetPt : ConfigBase
        {
            private string _channel = "";
            private double _value;

            public override InstrumentInfo Info
            {
                get
                {
                    var mappedName = FindMappedName(Channel, true);
                    return GetInstrumentInfo(mappedName);
                }
            }

            public string Channel
            {
                get => _channel;
                set
                {
                    _channel = value;
                    Notify("Channel", "ChannelKey", "Description");
                }
            }

            public double Value
            {
                get => _value;
                set
                {
                    _value = value;
                    Notify("Value", "Description");
                }
            }

            /// <summary>
            /// Public and read-write, so XmlSerializer writes it. Initialize fills it from Channel
            /// only when it is null or empty, so a list loaded from file or built by an earlier
            /// call is kept even if Channel has changed since.
            /// </summary>
            public List<InstrumentChannels> InstrumentsChannels { get; set; }

            /// <summary>
            /// Channel with its first bracket group's name removed; "[G1][TSSET]" gives "[TSSET]",
            /// which keeps the key's brackets.
            /// </summary>
            public string ChannelKey => RemoveMappedName(Channel, true);

            public override string Action => "Parameter.SetPt";
            public override string Description => Channel + " Value: " + Value;

            protected override ActionBase Initialize()
            {
                // Channel lists are derived here, before the action is constructed, and only when
                // none exist yet.
                if (InstrumentsChannels == null || InstrumentsChannels.Count == 0)
                    InstrumentsChannels = Tools.GetInstrumentChannels(Channel);
                return new ActionSetPt(this);
            }
        }

        /// <summary>
        /// Same channel handling as SetPt, with a ValueTypeE in place of a value; Description is
        /// just Channel.
        /// </summary>
        [XmlType("Parameter.GetPt")]
        public class GetPt : ConfigBase
        {
            private string _channel = "";
            private ValueTypeE _valueType;

            public override InstrumentInfo Info
            {
                get
                {
                    var mappedName = FindMappedName(Channel, true);
                    return GetInstrumentInfo(mappedName);
                }
            }

            public string Channel
            {
                get => _channel;
                set
                {
                    _channel = value;
                    Notify("Channel", "ChannelKey", "Description");
                }
            }

            public ValueTypeE ValueType
            {
                get => _valueType;
                set
                {
                    _valueType = value;
                    Notify("ValueType", "Description");
                }
            }

            public List<InstrumentChannels> InstrumentsChannels { get; set; }

            public string ChannelKey => RemoveMappedName(Channel, true);

            public override string Action => "Parameter.GetPt";
            public override string Description => Channel;

            protected override ActionBase Initialize()
            {
                if (InstrumentsChannels == null || InstrumentsChannels.Count == 0)
                    InstrumentsChannels = Tools.GetInstrumentChannels(Channel);
                return new ActionGetPt(this);
            }
        }

        /// <summary>
        /// Holds only a channel; its Info, ChannelKey and channel-list handling follow SetPt.
        /// </summary>
        [XmlType("Parameter.GetChannel")]
        public class GetChannel : ConfigBase
        {
            private string _channel = "";

            public string Channel
            {
                get => _channel;
                set
                {
                    _channel = value;
                    Notify("Channel", "Description");
                }
            }

            public override InstrumentInfo Info
            {
                get
                {
                    var mappedName = FindMappedName(Channel, true);
                    return GetInstrumentInfo(mappedName);
                }
            }

            public List<InstrumentChannels> InstrumentsChannels { get; set; }

            public string ChannelKey => RemoveMappedName(Channel, true);

            public override string Action => "Parameter.GetChannel";
            public override string Description => Channel;

            protected override ActionBase Initialize()
            {
                if (InstrumentsChannels == null || InstrumentsChannels.Count == 0)
                    InstrumentsChannels = Tools.GetInstrumentChannels(Channel);
                return new ActionGetChannel(this);
            }
        }

        /// <summary>
        /// Step holding a Format text with bracketed channels and a FilePath. Initialize passes the
        /// whole Format text to Tools.GetInstrumentChannels. With no Info override, Info uses
        /// MappedName.
        /// </summary>
        [XmlType("Report.Log")]
        public class Log : ConfigBase
        {
            private string _format = "";
            private string _filePath = "";

            public string Format
            {
                get => _format;
                set
                {
                    _format = value;
                    Notify("Format", "Description");
                }
            }

            public string FilePath
            {
                get => _filePath;
                set
                {
                    _filePath = value;
                    Notify("FilePath", "Description");
                }
            }

            public List<InstrumentChannels> InstrumentsChannels { get; set; }

            public override string Action => "Report.Log";
            public override string Description => Format + " (" + FilePath + ")";


            protected override ActionBase Initialize()
            {
                if (InstrumentsChannels == null || InstrumentsChannels.Count == 0)
                    InstrumentsChannels = Tools.GetInstrumentChannels(Format);
                return new ActionLog(this);
            }
        }

        /// <summary>
        /// Step with a Logic expression over bracketed channels, such as "[G1][SATFLUIDTEMP] &lt;
        /// 9999", plus an extra jump NextStepIdIfConditionFalse alongside the base links.
        /// </summary>
        [XmlType("Logic.Condition")]
        public class Condition : ConfigBase
        {
            private string _logic = "";

            /// <summary>
            /// The default -1 marks the jump as unset; unlike the base ids, OrderStepIds never
            /// replaces a non-positive value here.
            /// </summary>
            private int _nextStepIdIfConditionFalse = -1;

            public List<InstrumentChannels> InstrumentsChannels { get; set; }

            public string Logic
            {
                get => _logic;
                set
                {
                    _logic = value;
                    Notify("Logic", "Description");
                }
            }

            public int NextStepIdIfConditionFalse
            {
                get => _nextStepIdIfConditionFalse;
                set
                {
                    _nextStepIdIfConditionFalse = value;
                    Notify("NextStepIdIfConditionFalse", "Description");
                }
            }

            public override string Action => "Logic.Condition";
            public override string Description =>
                Logic + " (NextStepIdIfConditionFalse: " + NextStepIdIfConditionFalse + ")";

            public override int GetHighestCustomStepId()
            {
                return NextStepIdIfConditionFalse;
            }

            /// <summary>
            /// Shifts only positive targets, so -1 stays -1; for example, 100 with offset 14
            /// becomes 114.
            /// </summary>
            public override void ModifyCustomStepId(int offset)
            {
                NextStepIdIfConditionFalse = NextStepIdIfConditionFalse > 0
                    ? NextStepIdIfConditionFalse + offset
                    : NextStepIdIfConditionFalse;
            }

            /// <summary>
            /// Replaces the target only when the map holds it; a target that names no step, like
            /// the example scripts' 100, keeps its shifted value.
            /// </summary>
            public override void ModifyCustomStepId(Dictionary<int, int> mapping)
            {
                if (mapping.ContainsKey(NextStepIdIfConditionFalse))
                    NextStepIdIfConditionFalse = mapping[NextStepIdIfConditionFalse];
            }

            protected override ActionBase Initialize()
            {
                if (InstrumentsChannels == null || InstrumentsChannels.Count == 0)
                    InstrumentsChannels = Tools.GetInstrumentChannels(Logic);

                return new ActionCondition(this);
            }
        }

        /// <summary>
        /// Step carrying NumOfLoops and a second jump NextStepIdIfEndOfLoops; OrderStepIds treats
        /// that jump the same way as Condition's extra jump.
        /// </summary>
        [XmlType("Workflow.Loop")]
        public class Loop : ConfigBase
        {
            private int _numOfLoops = 1;

            /// <summary>
            /// Starts at 1 rather than -1, so a new Loop's end jump already counts as set and is
            /// shifted and remapped like any positive id.
            /// </summary>
            private int _nextStepIdIfEndOfLoops = 1;

            public int NumOfLoops
            {
                get => _numOfLoops;
                set
                {
                    _numOfLoops = value;
                    Notify("NumOfLoops", "Description");
                }
            }

            public int NextStepIdIfEndOfLoops
            {
                get => _nextStepIdIfEndOfLoops;
                set
                {
                    _nextStepIdIfEndOfLoops = value;
                    Notify("NextStepIdIfEndOfLoops", "Description");
                }
            }

            public override string Action => "WorkFlow.Loop";
            public override string Description =>
                NumOfLoops + " (NextStepIdIfEndOfLoops: " + NextStepIdIfEndOfLoops + ")";

            public override int GetHighestCustomStepId()
            {
                return NextStepIdIfEndOfLoops;
            }

            public override void ModifyCustomStepId(int offset)
            {
                NextStepIdIfEndOfLoops = NextStepIdIfEndOfLoops > 0
                    ? NextStepIdIfEndOfLoops + offset
                    : NextStepIdIfEndOfLoops;
            }

            public override void ModifyCustomStepId(Dictionary<int, int> mapping)
            {
                if (mapping.ContainsKey(NextStepIdIfEndOfLoops))
                    NextStepIdIfEndOfLoops = mapping[NextStepIdIfEndOfLoops];
            }

            protected override ActionBase Initialize()
            {
                return new ActionLoop(this);
            }
        }

        /// <summary>
        /// Holds a delay as separate hour, minute, second and millisecond parts, which are not
        /// combined here; Description lists them in that order, e.g. WaitInSec 3 alone gives
        /// "0h0min3s0ms".
        /// </summary>
        [XmlType("Workflow.Wait")]
        public class Wait : ConfigBase
        {
            private int _waitInMSec;
            private int _waitInSec;
            private int _waitInMin;
            private int _waitInHour;


            public int WaitInMSec
            {
                get => _waitInMSec;
                set
                {
                    _waitInMSec = value;
                    Notify("WaitInMSec", "Description");
                }
            }

            public int WaitInSec
            {
                get => _waitInSec;
                set
                {
                    _waitInSec = value;
                    Notify("WaitInSec", "Description");
                }
            }

            public int WaitInMin
            {
                get => _waitInMin;
                set
                {
                    _waitInMin = value;
                    Notify("WaitInMin", "Description");
                }
            }

            public int WaitInHour
            {
                get => _waitInHour;
                set
                {
                    _waitInHour = value;
                    Notify("WaitInHour", "Description");
                }
            }

            public override string Action => "WorkFlow.Wait";

            public override string Description =>
                WaitInHour + "h" + WaitInMin + "min" + WaitInSec + "s" + WaitInMSec + "ms";

            protected override ActionBase Initialize()
            {
                return new ActionWait(this);
            }
        }

        /// <summary>
        /// Step holding a single FilePath; with no instrument text, its Info falls back to
        /// MappedName.
        /// </summary>
        [XmlType("File.Delete")]
        public class Delete : ConfigBase
        {
            private string _filePath = "";

            public string FilePath
            {
                get => _filePath;
                set
                {
                    _filePath = value;
                    Notify("FilePath", "Description");
                }
            }

            public override string Action => "File.Delete";
            public override string Description => FilePath;

            protected override ActionBase Initialize()
            {
                return new ActionFileDelete(this);
            }
        }

        /// <summary>
        /// Serialized contents of the script; steps receive MappedNames only through UpdateActions.
        /// </summary>
        public ObservableCollection<InstrumentMapping> MappedNames { get; set; }
        public CommonSettings Common { get; set; }
        public ObservableCollection<ConfigBase> Actions { get; set; }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create the object while reading;
        /// it leaves all three collections empty rather than null.
        /// </summary>
        public Configuration()
        {
            MappedNames = new ObservableCollection<InstrumentMapping>();
            Common = new CommonSettings();
            Actions = new ObservableCollection<ConfigBase>();
        }

        /// <summary>
        /// Builds an example script when addDummyData is set: two mappings, T12 and G1, then either
        /// the help list (help true, the default) or a longer loop demo. Without addDummyData, the
        /// result matches the parameterless constructor.
        /// </summary>
        public Configuration(bool addDummyData, bool help = true)
        {
            MappedNames = new ObservableCollection<InstrumentMapping>();
            Common = new CommonSettings();
            Actions = new ObservableCollection<ConfigBase>();
            if (addDummyData)
            {
                // Object initializers run in order, so "StepId = s++, NextStepId = s" gives each
                // step the current number and links it to the following one; the first step gets 1
                // and points to 2.
                var s = 1; //StepId

                MappedNames.Add(new InstrumentMapping
                {
                    MappedName = "T12",
                    Info = new InstrumentInfo
                    {
                        Key = KeyE.MBWT12,
                        Serial = "T12-0000"
                    }
                });
                MappedNames.Add(new InstrumentMapping
                {
                    MappedName = "G1",
                    Info = new InstrumentInfo
                    {
                        Key = KeyE.MBWG1,
                        Serial = "G1-0000"
                    }
                });

                Common = new CommonSettings
                {
                    Start = DateTime.Now,
                    Stop = DateTime.Now
                };

                if (!help)
                {
                    Actions.Add(new Delete
                    {
                        StepId = s++,
                        NextStepId = s,
                        NextStepIdIfFailed = -1,
                        FilePath = @".\logs\logfile_scripting.glog"
                    });

                    // StepId takes 2 and leaves s at 3, so NextStepIdIfEndOfLoops is 3 + 6 = 9,
                    // the first Condition step.
                    Actions.Add(new Loop
                    {
                        StepId = s++,
                        NextStepId = s,
                        NextStepIdIfEndOfLoops = s + 6,
                        NumOfLoops = 5
                    });

                    Actions.Add(new GetChannel
                    {
                        StepId = s++,
                        NextStepId = s,
                        NextStepIdIfFailed = -1,
                        Channel = "[G1][TSSET]"
                    });

                    Actions.Add(new SetPt
                    {
                        StepId = s++,
                        NextStepId = s,
                        NextStepIdIfFailed = -1,
                        Channel = "[G1][TSSET]",
                        Value = 10
                    });

                    Actions.Add(new GetPt
                    {
                        StepId = s++,
                        NextStepId = s,
                        NextStepIdIfFailed = -1,
                        Channel = "[G1][TSSET]"
                    });

                    Actions.Add(new SetPt
                    {
                        StepId = s++,
                        NextStepId = s,
                        NextStepIdIfFailed = -1,
                        Channel = "[G1][FLOWSET]",
                        Value = 20
                    });

                    Actions.Add(new GetPt
                    {
                        StepId = s++,
                        NextStepId = s,
                        NextStepIdIfFailed = -1,
                        Channel = "[G1][FLOWSET]"
                    });

                    // This step gets StepId 8 and leaves s at 9, so NextStepId is 9 - 7 = 2,
                    // jumping back to the Loop step around a body of steps 3 to 8.
                    Actions.Add(new Wait
                    {
                        StepId = s++,
                        NextStepId = s - 7,
                        NextStepIdIfFailed = -1,
                        WaitInSec = 3
                    });

                    // The false branch targets 100, which no step in this list has; the last Log,
                    // step 13, links to 14, one past the end.
                    Actions.Add(new Condition
                    {
                        StepId = s++,
                        NextStepId = s,
                        NextStepIdIfConditionFalse = 100,
                        NextStepIdIfFailed = -1,
                        Logic = "[G1][SATFLUIDTEMP] < 9999"
                    });

                    Actions.Add(new Condition
                    {
                        StepId = s++,
                        NextStepId = s,
                        NextStepIdIfConditionFalse = 100,
                        NextStepIdIfFailed = -1,
                        Logic = "[G1][SATFLUIDTEMP.Average] < 9999"
                    });

                    Actions.Add(new Condition
                    {
                        StepId = s++,
                        NextStepId = s,
                        NextStepIdIfConditionFalse = 100,
                        NextStepIdIfFailed = -1,
                        Logic = "[G1][SATFLUIDTEMP.StdDeviation] < 9999"
                    });

                    Actions.Add(new Log
                    {
                        StepId = s++,
                        NextStepId = s,
                        NextStepIdIfFailed = -1,
                        FilePath = @"c:\_\output.log",
                        Format = "value 1: [G1][SATFLUIDTEMP.Actual] / value 2: [G1][xyz]"
                    });

                    Actions.Add(new Log
                    {
                        StepId = s++,
                        NextStepId = s,
                        NextStepIdIfFailed = -1,
                        FilePath = @"c:\_\output.log",
                        Format = "[G1] value 1: [G1][SATFLUIDTEMP] / value 2: [G1][xyz]"
                    });
                }
                else
                {
                    // Help list: Send is step 1 and Request step 2, counting on up to Delete at
                    // 12, whose NextStepId 13 is past the last step.
                    Actions.Add(new Send
                    {
                        StepId = s++,
                        NextStepId = s,
                        NextStepIdIfFailed = -1,
                        Command = "[T12]sn?"
                    });

                    Actions.Add(new Request
                    {
                        StepId = s++,
                        NextStepId = s,
                        NextStepIdIfFailed = -1,
                        Command = "[T12]id?",
                        ResponsePattern = @"T12"
                    });

                    Actions.Add(new SetPt
                    {
                        StepId = s++,
                        NextStepId = s,
                        NextStepIdIfFailed = -1,
                        Channel = "[G1][SatTemperature]",
                        Value = 33.44
                    });

                    Actions.Add(new GetPt
                    {
                        StepId = s++,
                        NextStepId = s,
                        NextStepIdIfFailed = -1,
                        Channel = "[G1][SatTemperature]"
                    });

                    Actions.Add(new Condition
                    {
                        StepId = s++,
                        NextStepId = s,
                        NextStepIdIfConditionFalse = 100,
                        NextStepIdIfFailed = -1,
                        Logic = "[G1][SATFLUIDTEMP] < 9999"
                    });

                    Actions.Add(new Condition
                    {
                        StepId = s++,
                        NextStepId = s,
                        NextStepIdIfConditionFalse = 100,
                        NextStepIdIfFailed = -1,
                        Logic = "[G1][SATFLUIDTEMP.Average] < 9999"
                    });

                    Actions.Add(new Condition
                    {
                        StepId = s++,
                        NextStepId = s,
                        NextStepIdIfConditionFalse = 100,
                        NextStepIdIfFailed = -1,
                        Logic = "[G1][SATFLUIDTEMP.StdDeviation] < 9999"
                    });

                    Actions.Add(new Log
                    {
                        StepId = s++,
                        NextStepId = s,
                        NextStepIdIfFailed = -1,
                        FilePath = @".\logs\script_output.log",
                        Format = "value 1: [G1][SATFLUIDTEMP] / value 2: [G1][xyz]"
                    });

                    Actions.Add(new Log
                    {
                        StepId = s++,
                        NextStepId = s,
                        NextStepIdIfFailed = -1,
                        FilePath = @".\logs\script_output.log",
                        Format = "[G1] value 1: [G1][SATFLUIDTEMP] / value 2: [G1][xyz]"
                    });

                    // The Loop gets StepId 10 and leaves s at 11, so NextStepIdIfEndOfLoops is 11
                    // - 1 = 10, its own id.
                    Actions.Add(new Loop
                    {
                        StepId = s++,
                        NextStepId = s,
                        NextStepIdIfEndOfLoops = s - 1,
                        NumOfLoops = 5
                    });

                    Actions.Add(new Wait
                    {
                        StepId = s++,
                        NextStepId = s,
                        NextStepIdIfFailed = -1,
                        WaitInSec = 5
                    });

                    Actions.Add(new Delete
                    {
                        StepId = s++,
                        NextStepId = s,
                        NextStepIdIfFailed = -1,
                        FilePath = @".\logs\logfile_scripting.glog"
                    });
                }
            }
        }

        /// <summary>
        /// Must run after loading or after MappedNames is replaced, since ConfigBase.MappedNames is
        /// not serialized. Every step gets a reference to this same collection, so items added to
        /// it later are seen by all steps without another call.
        /// </summary>
        public void UpdateActions()
        {
            foreach (var action in Actions) action.MappedNames = MappedNames;
        }

        //Es wird die höchste StepId gesucht. 
        //Alle StepIds welcher größer 0 sind erhalten diese StepId als Offset.
        //StepIds kleiner 0 erhalten den Wert -1.
        public void OrderStepIds()
        {
            //Search Higher StepIds
            var h = Actions.Count + 1; // above the highest position, so a failure link set to h names no step
            // First pass: h becomes the largest of Actions.Count + 1 and every id and custom jump
            // in the list. So h is never a list position, and every positive id plus h lies above
            // it.
            foreach (var a in Actions)
            {
                h = a.StepId > h ? a.StepId : h;

                h = a.NextStepId > h ? a.NextStepId : h;
                h = a.NextStepIdIfFailed > h ? a.NextStepIdIfFailed : h;
                h = a.GetHighestCustomStepId() > h ? a.GetHighestCustomStepId() : h;
            }

            //Offset stepIds
            foreach (var a in Actions)
            {
                // Second pass moves every id above 0 to above h and sets ids of 0 or below to -1.
                // Example with three steps A(10→20), B(20→-1), C(-1→10): h is 20, giving A(30→40),
                // B(40→-1), C(-1→30).
                a.StepId = a.StepId > 0 ? a.StepId + h : -1;

                a.NextStepId = a.NextStepId > 0 ? a.NextStepId + h : -1;
                a.NextStepIdIfFailed = a.NextStepIdIfFailed > 0 ? a.NextStepIdIfFailed + h : -1;
                // Custom jumps go through their own override, which leaves non-positive values
                // untouched instead of setting -1.
                a.ModifyCustomStepId(h);
            }

            //Setting free step ids by position
            var i = 1;
            foreach (var a in Actions)
            {
                // Third pass fills what is still unset. A missing StepId takes the step's 1-based
                // position, a missing NextStepId the following position (Count + 1 for the last
                // step), and a missing failure link h, which matches neither a position nor a
                // shifted id. In the example, C gets StepId 3, B gets NextStepId 3, and all
                // failure links become 20.
                a.StepId = a.StepId <= 0 ? i : a.StepId;
                a.NextStepId = a.NextStepId <= 0 ? i + 1 : a.NextStepId;
                a.NextStepIdIfFailed = a.NextStepIdIfFailed <= 0 ? h : a.NextStepIdIfFailed;
                i++;
            }

            var knownIndexes = new Dictionary<int, int>();
            i = 1;
            foreach (var a in Actions)
            {
                // Maps each shifted StepId to its position; only ids above h can be shifted ones.
                // Two steps with the same positive StepId make Add throw ArgumentException.
                if (a.StepId > h)
                    knownIndexes.Add(a.StepId, i);
                i++;
            }

            foreach (var a in Actions)
            {
                // Last pass rewrites every link found in the map, so ids become positions while
                // links still reach the same steps: the example ends as A(1→2), B(2→3), C(3→1).
                // Links whose target was never a StepId, such as a Condition's 100, keep their
                // shifted value, and failure links set to h stay h.
                if (knownIndexes.ContainsKey(a.StepId))
                    a.StepId = knownIndexes[a.StepId];
                if (knownIndexes.ContainsKey(a.NextStepId))
                    a.NextStepId = knownIndexes[a.NextStepId];
                if (knownIndexes.ContainsKey(a.NextStepIdIfFailed))
                    a.NextStepIdIfFailed = knownIndexes[a.NextStepIdIfFailed];
                // Condition and Loop remap their extra jump through the same map; other steps
                // ignore it.
                a.ModifyCustomStepId(knownIndexes);
            }
        }
    }
}
