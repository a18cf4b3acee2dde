/*
 * Defines a per-model channel configuration stored as ChannelConfig.xml under the application's
 * settings\Presets\<model> folder, along with the code that creates and loads it. GetChannels
 * first calls SaveDefault so that a file exists; if it is missing, one is written with generated
 * help text and a single example channel. GetChannels then deserializes the file and strips that
 * example entry before returning. A read that throws yields a fresh object with no channels
 * instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Gecko.Lib;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Settings;
using DRASATIX.WPF.Tools.Environment;
using DRASATIX.WPF.Tools.File;
using DRASATIX.WPF.Tools.Language;
using static DRASATIX.WPF.Tools.Physics.Physics;
using NLog;

// ReSharper disable PossibleMultipleEnumeration
namespace EldeTra.MVVM.Instruments.Basic
{
    public class GenericChannel
    {
        private UnitE _unitMachine;
        public string Key { get; set; }
        public bool Enabled { get; set; }
        public string Code { get; set; }
        [XmlIgnore]
        public CategoryE Category { get; set; }

        /// <summary>
        /// The setter recomputes Category on each assignment, including when XmlSerializer sets
        /// UnitMachine while loading, so the XmlIgnore'd Category is restored from the stored unit.
        /// </summary>
        public UnitE UnitMachine
        {
            get => _unitMachine;
            set
            {
                _unitMachine = value;
                Category = UnitMan.Instance.GetCategory(_unitMachine);
            }
        }

        public bool IsHighlighted { get; set; }
        public double Factor { get; set; }
        public string Regex { get; set; }
        public MBasicInstrumentChannel.AccessLevelE AccessLevel { get; set; } = MBasicInstrumentChannel.AccessLevelE.Standard;

        public GenericChannel()
        {

        }

        public GenericChannel(string key, bool enabled, string code, UnitE unitMachine, bool isHighlighted = false, double factor = 1, string regex = null)
        {
            Key = key;
            Enabled = enabled;
            Code = code;
            UnitMachine = unitMachine;
            IsHighlighted = isHighlighted;
            Factor = factor;
            Regex = regex;
        }
    }

    public class GenericChannels
    {
        [XmlArray("Help"), XmlArrayItem("Line")]
        public List<string> Help { get; set; } = new List<string>();
        [XmlArray("GenericChannels"), XmlArrayItem("GenericChannel")]
        public List<GenericChannel> ChannelList { get; set; } = new List<GenericChannel>();

        public GenericChannels()
        {
            Help.Add("No help available");
        }

        /// <summary>
        /// Same splitting as Channels.SetHelp: lines are separated by Environment.NewLine, blank
        /// lines are removed and the list is replaced.
        /// </summary>
        public void SetHelp(string help)
        {
            string[] lines = help.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            Help = lines.ToList();
        }

        private GenericChannel GetChannel(string key)
        {
            return ChannelList.FirstOrDefault(c => c.Key.CompareTo(key) == 0);
        }

        /// <summary>
        /// Key of the sample entry written by SaveDefault; GetChannels removes the first entry with
        /// this key so the sample does not reach callers.
        /// </summary>
        [XmlIgnore]
        public static string ExampleKey = "_CC_Example";

        public static void SaveDefault(string model, bool force)
        {
            var filePath = GetFilePath(model);

            // force overwrites an existing file; without it, an existing file, possibly edited by
            // the user, is left untouched.
            if (force || !System.IO.File.Exists(filePath))
            {
                // ChannelList uses a collection initializer, so the example is added to the list
                // created by the property initializer, while Help is replaced by the generated
                // text.
                var def = new GenericChannels
                {
                    Help = GetHelp(model),
                    ChannelList =
                    {
                        new GenericChannel(ExampleKey, true, "expl?", UnitE.AbsHumidityInGrammPerLiter, false, 1.5, @"([+-]\d*.\d*)")
                    }
                };
                FileSerializerBase.Serialize(def, filePath);
            }
        }

        public static string GetFilePath(string model)
        {
            // Every path lookup creates the folder if needed, so SaveDefault and Serialize can
            // write without checking for it.
            var dir = System.IO.Path.Combine(Directories.ApplicationDirectory, "settings\\Presets", model);

            if (!System.IO.Directory.Exists(dir))
            {
                System.IO.Directory.CreateDirectory(dir);
            }

            return System.IO.Path.Combine(dir, "ChannelConfig.xml");
        }

        public static GenericChannels GetChannels(string model)
        {
            SaveDefault(model, false);

            var file = GetFilePath(model);

            var channels = new GenericChannels();

            // Any exception from deserializing or removing is swallowed, and the instance created
            // above, with no channels and the No help available line, is returned.
            try
            {
                channels = FileSerializerBase.Deserialize<GenericChannels>(file);

                var ex = channels.ChannelList.FirstOrDefault(c => string.Compare(c.Key, ExampleKey) == 0);

                if (ex != null) channels.ChannelList.Remove(ex);
            }
            catch (Exception)
            {
            }
            return channels;
        }

        public static List<string> GetHelp(string model)
        {
            var l = new List<string>();

            l.Add($"{model} - Channel configuration");
            l.Add($"--------------------------------------");
            l.Add($"Channels:");
            l.Add($"  Key: Name of the channel (string type)");
            l.Add($" UnitMachine: Physical unit of the data received from the instrument");
            l.Add($" UnitUser: Physical unit of the data shown in the software");
            l.Add($" Valid values for UnitMachine and UnitUser:");

            // One help line per category lists its units separated by semicolons, so the help
            // reflects the units UnitMan knows at the time the file is written.
            var cats = UnitMan.Instance.GetCategories(true);

            foreach (var cat in cats)
            {
                l.Add($"    {cat}: {UnitMan.Instance.GetUnitsAsCSV(cat, "; ")}");
            }

            l.Add($" CommunicationId: Command used to get data from the instrument");
            l.Add($" RegexPattern: Search pattern for the requested data ");
            l.Add($" Helpful note: Use https://regex101.com/ for regex evaluating");

            return l;
        }
    }

}
